// Stand-in for the phone's devices and system dialogs: the dialer, the VIN barcode scanner, the cameras, the
// share sheet, opening addresses, the network, the device's language (Acr.DeviceInfo), the loading indicator,
// alerts, confirms and action sheets.
// Whatever waits for the user (a dialog, the scanner, the camera) is an open Dialog until the screen answers it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using Acr.DeviceInfo;
using Acr.UserDialogs;
using MvvmCross.Plugins.PictureChooser;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Share;
using RalriZa.Core.Services;
using RalriZa.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RalriZa.Stubs.Phone
{
    /// <summary>Something on the screen that waits for the user. Close gets the chosen button (or value); null cancels.</summary>
    public sealed class Dialog
    {
        public string Kind { get; set; } // alert, confirm, sheet, scanner, camera

        public string Title { get; set; }

        public string Message { get; set; }

        public string[] Buttons { get; set; } = new string[0];

        public Action<string> Close { get; set; }

        public override string ToString() =>
            $"-- {Kind}: " + string.Join(": ", new[] { Title, Message }.Where(s => !string.IsNullOrEmpty(s)))
            + string.Concat(Buttons.Select(b => $" [{b}]"));
    }

    public static class Devices
    {
        private static readonly object Gate = new object();
        private static readonly List<Dialog> Open = new List<Dialog>();
        private static readonly List<string> Events = new List<string>();
        private static readonly object Subscriber = new object(); // MessagingCenter holds subscribers weakly

        /// <summary>The loading indicator's title while it is shown, else null.</summary>
        public static string Loading { get; private set; }

        /// <summary>
        /// The device's language as its settings give it (like "fr-CA"), which the app reads through IApp; null
        /// follows the process's culture. Changing it while the app runs is changing it in the phone's settings.
        /// </summary>
        public static string Locale { get; set; }

        /// <summary>The open dialogs, the newest (on top) last.</summary>
        public static Dialog[] Dialogs { get { lock (Gate) return Open.ToArray(); } }

        /// <summary>Connects the device stand-ins to the app's hooks; once per process.</summary>
        public static void Register(PlatformServices platform)
        {
            DependencyService.Register<Dialer>();
            DependencyService.Register<Scanner>();
            Acr.DeviceInfo.DeviceInfo.App = new DeviceLanguage();
            platform.OpenUri = uri => Say($"[open] {uri}");
            CrossShare.OnShare = (text, title) => { Say($"[share] {text}"); return Task.CompletedTask; };
            MvxPictureChooserTask.Camera = () => Show(new Dialog { Kind = "camera", Message = "type: photo <file>, or photo to cancel" });
            MediaImplementation.Camera = options => Show(new Dialog { Kind = "camera", Message = $"{options.DefaultCamera} camera; type: photo <file>, or photo to cancel" });
            UserDialogs.OnShowLoading = title => Loading = title ?? "";
            UserDialogs.OnHideLoading = () => Loading = null;
            UserDialogs.OnAlert = (message, title) => Show(new Dialog { Kind = "alert", Title = title, Message = message, Buttons = new[] { "OK" } });
            UserDialogs.OnConfirm = async (message, title) =>
                await Show(new Dialog { Kind = "confirm", Title = title, Message = message, Buttons = new[] { "OK", "Cancel" } }) == "OK";
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, "Xamarin.SendAlert", (page, a) =>
            {
                var buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray();
                Add(new Dialog { Kind = "alert", Title = a.Title, Message = a.Message, Buttons = buttons, Close = b => a.SetResult(b != null && b == a.Accept) });
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, "Xamarin.ShowActionSheet", (page, a) =>
            {
                var buttons = (a.Buttons ?? new string[0]).Append(a.Destruction).Append(a.Cancel).Where(b => b != null).ToArray();
                Add(new Dialog { Kind = "sheet", Title = a.Title, Buttons = buttons, Close = a.SetResult });
            });
        }

        /// <summary>A new launch: cancels what is still open, forgets the events, and goes online.</summary>
        public static void Reset()
        {
            foreach (var dialog in Dialogs)
            {
                Answer(dialog, null);
            }
            TakeEvents();
            Loading = null;
            Locale = null;
            CrossConnectivity.Implementation.IsConnected = true;
        }

        /// <summary>Something the phone did that the screen does not show (dialed, shared, opened an address).</summary>
        public static void Say(string line)
        {
            lock (Gate) Events.Add(line);
        }

        public static string[] TakeEvents()
        {
            lock (Gate)
            {
                var events = Events.ToArray();
                Events.Clear();
                return events;
            }
        }

        /// <summary>The newest open dialog of one of the kinds (any kind when none given).</summary>
        public static Dialog Top(params string[] kinds) => Dialogs.LastOrDefault(d => kinds.Length == 0 || kinds.Contains(d.Kind));

        /// <summary>Closes the dialog with the button or value; null cancels.</summary>
        public static void Answer(Dialog dialog, string value)
        {
            lock (Gate)
            {
                if (!Open.Remove(dialog))
                {
                    return;
                }
            }
            dialog.Close?.Invoke(value);
        }

        private static void Add(Dialog dialog)
        {
            lock (Gate) Open.Add(dialog);
        }

        private static Task<string> Show(Dialog dialog)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            dialog.Close = value => answer.TrySetResult(value);
            Add(dialog);
            return answer.Task;
        }

        private sealed class Dialer : IDialer
        {
            public bool Dial(string number)
            {
                Say($"[dial] {number}");
                return true;
            }
        }

        private sealed class DeviceLanguage : IApp
        {
            private readonly IApp _process = new AppImplementation();

            public string LocaleString => Devices.Locale ?? _process.LocaleString;

            public CultureInfo Locale => Devices.Locale == null ? _process.Locale : new CultureInfo(Devices.Locale);
        }

        private sealed class Scanner : IScannerService
        {
            public Task<string> Scan() => Show(new Dialog { Kind = "scanner", Message = "type: scan <vin>, or scan to cancel" });
        }
    }
}
