// Stand-in for the Forms platform of a phone (what Xamarin.Forms.Forms.Init does on Android): one UI thread
// with its own synchronization context, timers, opening addresses, and the system resources.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RalriZa.Stubs.Phone
{
    /// <summary>The phone's UI thread: runs posted work in order, on one thread.</summary>
    public sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread _thread;

        public UiThread()
        {
            _thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state) in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        Error(e);
                    }
                }
            }) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>What happens to an exception that posted work throws (an app crash on a phone).</summary>
        public Action<Exception> Error { get; set; } = e => Console.WriteLine($"[error] {e}");

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            Invoke(() => d(state));
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
            {
                return func();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Waits until the work posted so far (and the work it posts in turn, once) has run.</summary>
        public void Drain()
        {
            Invoke(() => { });
            Invoke(() => { });
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>The Forms platform services of the phone stand-in, with Android as the platform.</summary>
    public sealed class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly UiThread _ui;

        public PlatformServices(UiThread ui)
        {
            _ui = ui;
        }

        /// <summary>What Device.OpenUri hands to the phone; by default printed.</summary>
        public Action<Uri> OpenUri { get; set; } = uri => Console.WriteLine($"[open] {uri}");

        public bool IsInvokeRequired => !_ui.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new UiTicker(_ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the phone stand-in");

        public void OpenUriAction(Uri uri) => OpenUri(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _ui.Post(__ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null), null, interval, interval);
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        private sealed class UiTicker : Ticker
        {
            private readonly UiThread _ui;
            private Timer _timer;

            public UiTicker(UiThread ui)
            {
                _ui = ui;
            }

            protected override void EnableTimer() => _timer = new Timer(_ => _ui.Post(__ => SendSignals(), null), null, 16, 16);

            protected override void DisableTimer() => _timer?.Dispose();
        }
    }

    /// <summary>The system resources the Forms application asks the platform for.</summary>
    public sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
