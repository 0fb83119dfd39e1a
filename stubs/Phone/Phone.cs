// Stand-in for the phone itself: it does what MainActivity does on Android (the Forms platform, the device
// stand-ins, the settings that point the app at a server, loading the application) and keeps the
// device's state that the text screen and the tests work with.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Cheesebaron.MvxPlugins.Settings;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace RalriZa.Stubs.Phone
{
    public sealed class Phone
    {
        private static readonly object StartLock = new object();
        private static UiThread _ui;
        private static PlatformServices _platform;
        private static Phone _current;
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Page, object> SignInStarted = new System.Runtime.CompilerServices.ConditionalWeakTable<Page, object>();
        private static int _signingIn;

        private Phone(string dataFolder, string serverUrl, string user)
        {
            DataFolder = dataFolder;
            ServerUrl = serverUrl;
            User = user;
        }

        public static UiThread Ui => _ui;

        public static PlatformServices Platform => _platform;

        public string DataFolder { get; }

        public string ServerUrl { get; }

        /// <summary>The account the sign-in stand-in signs in.</summary>
        public string User { get; set; }

        public Application Application => Application.Current;

        /// <summary>The page on top: of the modal stack, else of the main page's navigation stack.</summary>
        public Page CurrentPage => Ui.Invoke(Top);

        /// <summary>
        /// Starts the app on this phone: its files and settings in dataFolder, the back-end at serverUrl, with
        /// the network on or (online false) off.
        /// </summary>
        public static Phone Start(string dataFolder, string serverUrl, string user, bool online = true)
        {
            lock (StartLock)
            {
                if (_ui == null)
                {
                    _ui = new UiThread();
                    _platform = new PlatformServices(_ui);
                    Device.PlatformServices = _platform;
                    DependencyService.Register<SystemResources>();
                    Devices.Register(_platform);
                    _ui.Error = e => Devices.Say($"[error] {e}");
                    DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
                }
            }
            Devices.Reset();
            CrossConnectivity.Implementation.IsConnected = online;

            Directory.CreateDirectory(dataFolder);
            var settings = new JsonFileSettings(Path.Combine(dataFolder, "settings.json"));
            settings.AddOrUpdateValue("Url", serverUrl.TrimEnd('/') + "/api");
            settings.AddOrUpdateValue("TokenUrl", serverUrl.TrimEnd('/') + "/oauth2/v2.0/token?p=B2C_1_AllProviders");

            var phone = new Phone(dataFolder, serverUrl, user);
            _current = phone;
            App.DataFolder = dataFolder;
            Ui.Invoke(() =>
            {
                // The first start creates the application, whose constructor runs the setup; a later
                // start in the same process (tests) is a new launch on another data folder.
                var loaded = Application.Current is AzureADB2CAuthenticator;
                var app = AzureADB2CAuthenticator.Instance;
                if (loaded)
                {
                    app.MainPage = new ContentPage();
                    app.Setup();
                }
                Application.Current = app;
                app.SendStart();
            });
            phone.Settle();
            return phone;
        }

        /// <summary>The screen as it is now: the page on top, the loading indicator and the open dialog.</summary>
        public string Screen() => Ui.Invoke(() => TextScreen.Render(Top()));

        /// <summary>
        /// Runs one command line as the user would, waits until the app settles and returns what the phone did
        /// ([dial], [share], [open], [?], [error] lines) followed by the screen.
        /// </summary>
        public string Do(string command)
        {
            var line = (command ?? "").Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var args = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                var message = Ui.Invoke(() => Run(verb, args));
                if (message != null)
                {
                    Devices.Say(message);
                }
            }
            catch (Exception e)
            {
                Devices.Say($"[error] {e}");
            }
            var screen = Settle();
            return string.Join("\n", Devices.TakeEvents().Append(screen));
        }

        /// <summary>
        /// Waits until the app settles: no HTTP request of this process in flight, no work waiting for a thread of the
        /// pool (a request waits there before it starts) and the screen unchanged, all for 300 ms (100 ms while a
        /// dialog, the scanner or the camera waits for the user, 1 s while the loading indicator shows), and no busy
        /// indicator runs; at most 15 s.
        /// Meanwhile it does the renderer's part (appearing pages, dialogs, web views). Returns the screen.
        /// </summary>
        public string Settle()
        {
            if (Ui.IsCurrent)
            {
                throw new InvalidOperationException("Settle waits for the UI thread: call it from another thread.");
            }
            var clock = Stopwatch.StartNew();
            string last = null;
            long since = 0;
            while (true)
            {
                Ui.Drain();
                var now = Ui.Invoke(() => { Sync(); return TextScreen.Render(Top()); });
                if (now != last || HttpWatch.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0)
                {
                    last = now;
                    since = clock.ElapsedMilliseconds;
                }
                else if (Volatile.Read(ref _signingIn) == 0 && !now.Contains("[busy]") && clock.ElapsedMilliseconds - since >= (Devices.Dialogs.Length > 0 ? 100 : Devices.Loading != null ? 1000 : 300))
                {
                    return now;
                }
                if (clock.ElapsedMilliseconds > 15000)
                {
                    return now;
                }
                Thread.Sleep(20);
            }
        }

        // The commands for dialogs, devices and navigation; the page's elements are handled by the screen.
        private static string Run(string verb, string args)
        {
            var dialog = Devices.Top("alert", "confirm", "sheet");
            switch (verb)
            {
                case "":
                case "show":
                case "quit":
                    return null;
                case "answer":
                    if (dialog == null)
                    {
                        return "[?] no dialog is open";
                    }
                    var button = TextScreen.Find(dialog.Buttons, args, b => b);
                    // An alert that asks nothing (one button at most) is dismissed by any "answer" or "answer OK".
                    if (button == null && !(dialog.Kind == "alert" && dialog.Buttons.Length <= 1 && (args.Length == 0 || args.Equals("ok", StringComparison.OrdinalIgnoreCase))))
                    {
                        return $"[?] answer one of: {string.Join(" | ", dialog.Buttons)}";
                    }
                    Devices.Answer(dialog, button ?? dialog.Buttons.FirstOrDefault());
                    return null;
                case "scan":
                case "photo":
                    var device = Devices.Top(verb == "scan" ? "scanner" : "camera");
                    if (device == null)
                    {
                        return $"[?] the {(verb == "scan" ? "scanner" : "camera")} is not open";
                    }
                    if (verb == "photo" && args.Length > 0 && !File.Exists(args))
                    {
                        return $"[?] no file {args}";
                    }
                    Devices.Answer(device, args.Length == 0 ? null : verb == "photo" ? Path.GetFullPath(args) : args);
                    return null;
                case "locale":
                    Devices.Locale = args.Length == 0 ? null : new CultureInfo(args).Name;
                    return null;
                case "offline":
                case "online":
                    CrossConnectivity.Implementation.IsConnected = verb == "online";
                    return null;
                case "back":
                    // Android's back key closes what is on top: a dialog, the scanner or camera, then the page.
                    var top = Devices.Top();
                    if (top != null)
                    {
                        Devices.Answer(top, null);
                        return null;
                    }
                    var main = Application.Current?.MainPage;
                    if (main != null && main.Navigation.ModalStack.Count > 0)
                    {
                        if (!main.Navigation.ModalStack.Last().SendBackButtonPressed())
                        {
                            main.Navigation.PopModalAsync();
                        }
                        return null;
                    }
                    return main == null || main.SendBackButtonPressed() ? null : "[back] nothing to go back to: the app would close";
            }
            var open = Devices.Top();
            if (open != null)
            {
                return $"[?] the {open.Kind} is open: answer it first (or back)";
            }
            return TextScreen.Run(Top(), verb, args);
        }

        /// <summary>The page on top: of the modal stack, else of the main page (inside navigation pages).</summary>
        private static Page Top()
        {
            var main = Application.Current?.MainPage;
            var page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (true)
            {
                switch (page)
                {
                    case IPageContainer<Page> container when container.CurrentPage != null: page = container.CurrentPage; break;
                    case FlyoutPage flyout when flyout.Detail != null: page = flyout.Detail; break;
                    default: return page;
                }
            }
        }

        private static Page _shownMain, _shownTop;

        // The renderer's part: pages appear and disappear as they come on top, are laid out on a 360x640
        // screen, may show their dialogs (IsPlatformEnabled), and their web views load.
        private static void Sync()
        {
            var main = Application.Current?.MainPage;
            var top = Top();
            foreach (var page in new[] { main }.Concat(main?.Navigation.ModalStack ?? new Page[0]).Concat(main?.Navigation.NavigationStack ?? new Page[0]))
            {
                if (page != null)
                {
                    page.IsPlatformEnabled = true;
                }
            }
            Guard(() =>
            {
                if (main != _shownMain)
                {
                    _shownMain?.SendDisappearing();
                    _shownMain = main;
                    _shownTop = top;
                    main?.SendAppearing();
                }
                if (top != _shownTop)
                {
                    _shownTop?.SendDisappearing();
                    _shownTop = top;
                    top?.SendAppearing();
                }
            });
            if (top != null && top.Width <= 0)
            {
                Guard(() => top.Layout(new Rectangle(0, 0, 360, 640)));
            }
            Guard(() => TextScreen.LoadWebViews(top));
            if (top is AzureADB2CAuthenticatorPage signInPage && !SignInStarted.TryGetValue(signInPage, out _))
            {
                SignInStarted.Add(signInPage, null);
                StartSignIn(signInPage);
            }
        }

        // The web sign-in renderer's part: the browser sign-in runs off the UI thread for the phone's user, and
        // its outcome goes back to the page on the UI thread.
        private static void StartSignIn(AzureADB2CAuthenticatorPage page)
        {
            var settings = AzureADB2CAuthenticator.Instance.OAuthSettings;
            var user = _current?.User;
            Interlocked.Increment(ref _signingIn);
            System.Threading.Tasks.Task.Run(async () =>
            {
                RalriZa.Core.AADB2CToken tokens = null;
                try
                {
                    tokens = await SignIn.Tokens(settings, user);
                }
                catch (Exception e)
                {
                    Devices.Say($"[sign-in] {e.Message}");
                }
                Ui.Post(_ =>
                {
                    Interlocked.Decrement(ref _signingIn);
                    if (tokens?.id_token != null)
                    {
                        page.SignedIn(tokens.id_token, tokens.refresh_token);
                    }
                    else
                    {
                        page.SignInFailed();
                    }
                }, null);
            });
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Devices.Say($"[error] {e}");
            }
        }

        /// <summary>Counts this process's HTTP requests in flight (HttpClient's diagnostic events).</summary>
        private sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            private static int _inFlight;

            public static int InFlight => Volatile.Read(ref _inFlight);

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
                }
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                {
                    Interlocked.Increment(ref _inFlight);
                }
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                {
                    Interlocked.Decrement(ref _inFlight);
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
