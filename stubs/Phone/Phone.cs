// Stand-in for the phone itself: it does what MainActivity does on Android (the Forms platform, the device
// stand-ins, the settings that point the app at a server, loading the application) and keeps the
// device's state that the text screen and the tests work with.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Cheesebaron.MvxPlugins.Settings;
using MvvmCross.Core.Views;
using MvvmCross.Forms.Presenters;
using MvvmCross.Platform;
using Xamarin.Forms;

namespace RalriZa.Stubs.Phone
{
    public sealed class Phone
    {
        private static readonly object StartLock = new object();
        private static UiThread _ui;
        private static PlatformServices _platform;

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

        /// <summary>The page on top of the navigation stack.</summary>
        public Page CurrentPage => Ui.Invoke(() => (Mvx.Resolve<IMvxViewPresenter>() as MvxFormsPagePresenter)?.CurrentPage);

        /// <summary>
        /// Starts the app on this phone: its files and settings in dataFolder, the back-end at serverUrl.
        /// </summary>
        public static Phone Start(string dataFolder, string serverUrl, string user)
        {
            lock (StartLock)
            {
                if (_ui == null)
                {
                    _ui = new UiThread();
                    _platform = new PlatformServices(_ui);
                    Device.PlatformServices = _platform;
                    DependencyService.Register<SystemResources>();
                }
            }

            Directory.CreateDirectory(dataFolder);
            var settings = new JsonFileSettings(Path.Combine(dataFolder, "settings.json"));
            settings.AddOrUpdateValue("Url", serverUrl.TrimEnd('/') + "/api");
            settings.AddOrUpdateValue("TokenUrl", serverUrl.TrimEnd('/') + "/oauth2/v2.0/token?p=B2C_1_AllProviders");

            var phone = new Phone(dataFolder, serverUrl, user);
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
            Ui.Drain();
            return phone;
        }
    }
}
