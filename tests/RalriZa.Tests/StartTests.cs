/*
 * Checks which page the app opens at launch, based on the stored token and on whether registration
 * is complete. It also checks how the first start generates the "CryptoKey" setting and which
 * vehicle the returning-user flow shows. Each test drives the phone from Harness and reads either
 * the current page type or the rendered screen text. Clearing HelperBase.SocialMediaToken and
 * relaunching on the same DataFolder simulates a returning user whose session is gone.
 */
using System.Collections.Generic;
using System.Linq;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Platform;
using RalriZa.Core.Helpers;
using Xunit;

namespace RalriZa.Tests
{
    public class StartTests
    {
        [Fact]
        public void AFirstStartShowsTheLoginPage()
        {
            var phone = Harness.Launch();
            Assert.StartsWith("== LoginPage", phone.Screen());
        }

        [Fact]
        public void AStoredTokenOfARegisteredUserOpensHomeWithTheirName()
        {
            // Launching a registered user with a stored token must land on the home page, and its
            // settled text greets the user by first name.
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            Assert.IsType<HomeScreenPage>(phone.CurrentPage);
            Assert.Contains("Marie!", phone.Settle());
        }

        [Fact]
        public void ARegisteredUserWithoutATokenGetsTheReturningUserScreen()
        {
            // Only the data folder is kept. The token is cleared before relaunching, but the
            // registration recorded in that folder remains.
            var folder = Harness.LaunchSignedIn("marie", registrationComplete: true).DataFolder;
            HelperBase.SocialMediaToken = null;
            var phone = Harness.Launch(folder);
            Assert.IsType<Pages.ReturningUserLoginPage>(phone.CurrentPage);
        }

        [Fact]
        public void AStaleTokenWithoutRegistrationIsDroppedAndSendsTheUserToLogin()
        {
            // The token belongs to a user whose registration is not complete, so launching must
            // discard it as well as show the login page.
            var phone = Harness.LaunchSignedIn("alice", registrationComplete: false);
            Assert.IsType<LoginPage>(phone.CurrentPage);
            Assert.Null(HelperBase.SocialMediaToken);
        }

        [Fact]
        public void EachFirstStartMakesA16HexDigitKeyWithNoFixedDigits()
        {
            Harness.Launch();
            var settings = Mvx.Resolve<ISettings>();
            var keys = new List<string>();
            for (var i = 0; i < 8; i++)
            {
                // Blanking the key makes the next Initialize generate a new one, so each pass of
                // the loop yields a fresh key.
                settings.AddOrUpdateValue("CryptoKey", "");
                new Core.App().Initialize();
                keys.Add(settings.GetValue<string>("CryptoKey", ""));
                // Each key is 16 lowercase hex digits.
                Assert.Matches("^[0-9a-f]{16}$", keys[i]);
            }
            // A key cut from a GUID always has its version digit 4 at index 4.
            Assert.True(keys.Select(k => k[4]).Distinct().Count() > 1, string.Join(" ", keys));
        }

        [Fact]
        public void TheReturningUserScreenOpensOnTheChosenVehicleOrTheFirstWhenTheChosenOneIsFormerlyOwned()
        {
            const string Aster = "1VRAS16E2GA000303", Corvan = "1VRCV17T7HB000404";
            var (url, store) = Harness.NewServer();
            // The user now owns a second vehicle, which becomes entry 2 on the carousel.
            Harness.Own(store, "marie", Corvan);
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            // Choosing entry 2 and going back makes that vehicle the chosen one for the screens
            // reached next.
            phone.Run("tap My Vehicles", "select 2", "tap Back");
            Assert.Contains("Corvan GT | (mileage)  (shown)", phone.Do("tap Are you sure"));
            Assert.Contains(Corvan, phone.Do("tap Roadside Assistance"));

            // The chosen vehicle becomes formerly owned on the server before the relaunch, which
            // tests the fallback to the first vehicle.
            store.RemoveOwnership("marie", Corvan, "D");
            phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            // Former vehicles must be displayed before entry 2 can be selected again.
            phone.Run("tap My Vehicles", "tap gear", "answer Display Former Owner Vehicles", "select 2", "tap Back");
            var screen = phone.Do("tap Are you sure");
            // The chosen vehicle is formerly owned, so the first vehicle is shown in its place and
            // roadside help uses it.
            Assert.Contains("Aster | 16,000 km  (shown)", screen);
            Assert.DoesNotContain("Corvan", screen);
            Assert.Contains(Aster, phone.Do("tap Roadside Assistance"));
        }
    }
}
