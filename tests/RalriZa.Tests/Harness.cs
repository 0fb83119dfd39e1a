// Shared set-up: one back-end stand-in for the test run, and the app started on the phone stand-in.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Cheesebaron.MvxPlugins.Settings;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Stubs.Phone;
using RalriZa.Stubs.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalriZa.Tests
{
    public static class Harness
    {
        private static readonly Lazy<(WebApplication app, string url)> Server =
            new Lazy<(WebApplication, string)>(() => BackEnd.StartAsync().GetAwaiter().GetResult());

        private static Phone _current;

        public static string ServerUrl => Server.Value.url;

        public static Store Store => BackEnd.StoreOf(Server.Value.app);

        public static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "ralriza-tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Launches the app on the phone, as a new process would: the statics a launch sets up are cleared.
        /// online false starts the phone without network.
        /// </summary>
        public static Phone Launch(string dataFolder = null, string user = "driver", string serverUrl = null, bool online = true)
        {
            _current?.Settle();
            foreach (var name in new[] { "_messenger", "_filesystem", "_settings", "_socialmediatoken" })
            {
                typeof(HelperBase).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            HelperBase.refreshingToken = false;
            dataFolder = dataFolder ?? NewDataFolder();
            // Every launch shares one key, so work a previous launch left running still reads its files.
            new JsonFileSettings(Path.Combine(dataFolder, "settings.json")).AddOrUpdateValue("CryptoKey", "5f0c2a9d4e7b1c38");
            _current = Phone.Start(dataFolder, serverUrl ?? ServerUrl, user, online);
            // The token address is read once per process; a launch on another server moves it there.
            AzureADB2CAuthenticator.Instance.OAuthSettings.TokenUrl = (serverUrl ?? ServerUrl) + "/oauth2/v2.0/token";
            return _current;
        }

        /// <summary>Launches once, then stores a signed-in token for the user and the registration flag, and launches again.</summary>
        public static Phone LaunchSignedIn(string user, bool registrationComplete, string serverUrl = null)
        {
            var folder = NewDataFolder();
            Launch(folder, user, serverUrl);
            var tokens = SignIn.Tokens(AzureADB2CAuthenticator.Instance.OAuthSettings, user).GetAwaiter().GetResult();
            HelperBase.SocialMediaToken = new SocialMediaToken { Token = tokens.id_token, RefreshToken = tokens.refresh_token };
            MvvmCross.Platform.Mvx.Resolve<ISettings>().AddOrUpdateValue("RegistrationComplete", registrationComplete);
            return Launch(folder, user, serverUrl);
        }

        /// <summary>Runs the commands one after another, as the user types them; returns what the last one showed.</summary>
        public static string Run(this Phone phone, params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
            {
                screen = phone.Do(command);
            }
            return screen;
        }

        /// <summary>A back-end of its own, freshly seeded, for a test that changes what others read.</summary>
        public static (string url, Store store) NewServer()
        {
            var (app, url) = BackEnd.StartAsync().GetAwaiter().GetResult();
            return (url, BackEnd.StoreOf(app));
        }

        /// <summary>Points the app's API address (the setting "Url") at that server.</summary>
        public static void PointAt(string url) => MvvmCross.Platform.Mvx.Resolve<ISettings>().AddOrUpdateValue("Url", url);

        /// <summary>
        /// A server that answers every request with this status and body, as a failing gateway would;
        /// late: each answer comes half a second late, after the page has appeared.
        /// </summary>
        public static string Answering(int status, string body, bool late = false)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var app = builder.Build();
            app.Run(async context =>
            {
                await Task.Delay(late ? 500 : 0);
                context.Response.StatusCode = status;
                await context.Response.WriteAsync(body);
            });
            app.StartAsync().GetAwaiter().GetResult();
            return BackEnd.BaseUrlOf(app);
        }

        /// <summary>Registers vehicles of record to the user on that store, as their owner of record would.</summary>
        public static void Own(Store store, string user, params string[] vins)
        {
            foreach (var vin in vins)
            {
                var record = store.Vehicle(vin);
                store.AddVehicle(user, vin, record.KeyCode, record.Owner.FirstName, record.Owner.LastName, record.Owner.PostalCode, true);
            }
        }
    }
}
