/*
 * Drives registration end to end through the phone, one typed command at a time: the overview and
 * its help, sign-in, the VIN by scan or by hand, the key code, the owner's names and postal code,
 * the two agreements and the mileage, ending on the home screen. Each test launches under its own
 * user name. The test that completes a registration uses NewServer, since it adds a vehicle to the
 * store that others read. The assertions read the rendered screen text, the current page type, or
 * the settings and store the app wrote.
 */
using System;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;
using RalriZa.Core.Helpers;
using RalriZa.Core.ViewModels;
using Xunit;

namespace RalriZa.Tests
{
    public class RegistrationTests
    {
        // Alice Tremblay's and Bob Smith's vehicles of record (seed.json).
        private const string AliceVin = "1VRAS16E0GA000101", AliceKey = "K7Q2M", BobVin = "1VRCV17T5HB000202", BobKey = "3RX9P";

        [Fact]
        public void ANewUserReadsTheOverviewAndItsHelpThenSignsInToStep2()
        {
            var phone = Harness.Launch(user: "reg-newcomer");
            Assert.Contains("A Social ID is required", phone.Do("tap Log In"));
            Assert.Contains("[Return to Overview]", phone.Do("tap SNAPSHOT"));
            // The key-code help's Continue leads back to the overview page, which must not show a
            // Return to Overview link of its own.
            phone.Run("tap YOUR KEY CODE", "tap Continue");
            Assert.IsType<RegistrationOverviewPage>(phone.CurrentPage);
            Assert.DoesNotContain("Return to Overview", phone.Screen());
            // While offline, Continue raises the Connection Lost alert instead of opening sign-in.
            // The alert has to be answered and the network restored before Continue reaches step
            // 2.
            Assert.Contains("-- alert: Connection Lost", phone.Run("offline", "tap Continue"));

            phone.Run("answer", "online", "tap Continue");
            Assert.IsType<RegistrationStep2Page>(phone.CurrentPage);
        }

        [Fact]
        public void SigningInSavesTheTokensAndARegisteredUserGoesHomeWhileAFailedSignInGoesBack()
        {
            var phone = Harness.Launch(user: "marie");
            // The user name given to Launch is the one the sign-in submits. For a user who already
            // has a registration, the app lands on home with a greeting, a stored refresh token
            // and RegistrationComplete set to true.
            Assert.Contains("Marie!", phone.Run("tap Log In", "tap Continue"));
            Assert.IsType<HomeScreenPage>(phone.CurrentPage);
            Assert.NotNull(HelperBase.SocialMediaToken.RefreshToken);
            Assert.True(Mvx.Resolve<ISettings>().GetValue("RegistrationComplete", false));

            // The token endpoint refuses a sign-in without a user name.
            phone = Harness.Launch(user: "");
            // The refused sign-in leaves the app on LoginPage with SocialMediaToken null, so no
            // partial session is kept.
            phone.Run("tap Log In", "tap Continue");
            Assert.IsType<LoginPage>(phone.CurrentPage);
            Assert.Null(HelperBase.SocialMediaToken);
        }

        [Fact]
        public void AScannedVinIsConfirmedThenTheKeyCodeOpensStep5()
        {
            var phone = Harness.Launch(user: "reg-scanner");
            phone.Run("tap Log In", "tap Continue", "tap Camera");
            // An 18-character scan loses its first character.
            Assert.Contains($"[entry Please enter your VIN.: {AliceVin}]", phone.Do("scan X" + AliceVin));
            // The key code is typed in lower case and still accepted. A matching VIN and key go
            // straight on to step 5.
            phone.Run("tap Next", "type Please enter your key " + AliceKey.ToLower(), "tap Next");
            Assert.IsType<RegistrationStep5Page>(phone.CurrentPage);
        }

        [Fact]
        public void RegisteringWithNamesAgreementsAndMileageOpensHome()
        {
            // Uses a private server, because a completed registration adds a vehicle to the user's
            // record in the store.
            var (url, store) = Harness.NewServer();
            var phone = Harness.Launch(user: "reg-alice", serverUrl: url);
            // The postal code is typed in lower case, and the picked range "16,000 km" reaches the
            // server as the digits 16000.
            var screen = phone.Run("tap Log In", "tap Continue", "tap I AM UNABLE", "type Please enter your VIN " + AliceVin, "tap Next",
                "type Please enter your key " + AliceKey, "tap Next",
                "type First Name Alice", "type Last Name Tremblay", "type Postal Code k1a0b1", "tap Next",
                "toggle privacySwitch", "toggle userAgreementSwitch", "tap Accept", "pick Select a range 16,000 km", "tap Next");
            Assert.Contains("Alice!", screen);
            Assert.IsType<HomeScreenPage>(phone.CurrentPage);
            Assert.True(Mvx.Resolve<ISettings>().GetValue("RegistrationComplete", false));
            // The registered VIN is now the first entry in the user's vehicle list on the server.
            Assert.Equal(AliceVin, (string)store.VehicleList("reg-alice")[0]["vinId"]);
            Assert.Equal("16000", (string)store.VehicleList("reg-alice")[0]["mileage"]);
        }

        [Fact]
        public void TheThirdFailedVinOpensTheErrorScreenWhichGoesBackOrOnToSupport()
        {
            var phone = Harness.Launch(user: "reg-unlucky");
            // This VIN has 16 characters, so it fails the local format check with the "incorrect"
            // message. The next one has 17 characters but no record, and the server reply comes
            // with a link to an existing customer.
            phone.Run("tap Log In", "tap Continue", "tap I AM UNABLE", "type Please enter your VIN 1VRAS16E0GA00010", "tap Next");
            Assert.Contains("The VIN number that you entered is incorrect", phone.Screen());
            var second = phone.Run("answer", "type Please enter your VIN 1VRAS16E0GA999999", "tap Next");
            Assert.Contains("does not match our records", second);
            Assert.Contains("[Link to existing Customer]", second);

            // Tapping Next again with the unmatched VIN is the third failure, which opens the
            // barcode error page instead of another alert.
            phone.Run("answer", "tap Next");
            Assert.IsType<BarcodeErrorPage>(phone.CurrentPage);
            phone.Do("tap Customer Support");
            Assert.IsType<ContactCustomerSupportPage>(phone.CurrentPage);
            // The phone's back from support, then the error page's own Back button, return to the
            // manual VIN entry page.
            phone.Run("back", "tap Back");
            Assert.IsType<RegistrationStep3CannotBarcodePage>(phone.CurrentPage);
        }

        [Fact]
        public void TheVinMustBe17LettersOrDigitsAndTheKeyCode5WhoseLocalFailuresAreNotCounted()
        {
            var phone = Harness.Launch(user: "reg-typist");
            // Sixteen characters plus a hyphen make 17, but they are not all letters or digits, so
            // the format check rejects the VIN before any request.
            phone.Run("tap Log In", "tap Continue", "tap I AM UNABLE", "type Please enter your VIN 1VRAS16E0GA00010-", "tap Next");
            Assert.Contains("The VIN number that you entered is incorrect", phone.Screen());
            // Surrounding spaces are trimmed and the VIN is kept upper-cased.
            phone.Run("answer", $"type Please enter your VIN \" {AliceVin.ToLower()} \"", "tap Next");
            Assert.Contains(AliceVin, phone.Screen());

            // Four characters, six characters, and a hyphen each fail locally and are not counted
            // as failures. So the fourth try, a well-formed but wrong key, still goes to the
            // server and the page stays on step 4 instead of the error screen.
            foreach (var key in new[] { "K7Q2", "K7Q2M5", "K7Q-2" })
            {
                Assert.Contains("The key code that you entered did not match", phone.Run("type Please enter your key " + key, "tap Next"));
                phone.Do("answer");
            }
            Assert.Contains("does not match our records", phone.Run("type Please enter your key ZZZZZ", "tap Next"));
            Assert.IsType<RegistrationStep4Page>(phone.CurrentPage);
        }

        [Fact]
        public void NamesAreRequiredAndThePostalCodeMustHaveTheCanadianOrUsForm()
        {
            // Only a postal code is typed before Next, so the empty names block the step. Tapping
            // the First Name field afterwards says which entry is missing.
            var phone = Harness.Launch(user: "reg-bob");
            phone.Run("tap Log In", "tap Continue", "tap I AM UNABLE", "type Please enter your VIN " + BobVin, "tap Next",
                "type Please enter your key " + BobKey, "tap Next", "type Postal Code 10001", "tap Next");
            Assert.Contains("We are unable to proceed.", phone.Screen());
            Assert.Contains("First name is required", phone.Do("tap First Name"));

            phone.Run("answer", "type First Name Bob", "type Last Name Smith");
            // Each of these is refused: four digits, a Canadian-form code starting with D, and a
            // Canadian code with a double space. The ZIP+4 form 10001-1234 is then accepted and
            // step 7 opens.
            foreach (var postal in new[] { "1000", "D1A 1A1", "K1A  0B1" })
            {
                Assert.Contains("Invalid postal code", phone.Run("type Postal Code " + postal, "tap Next", "tap Postal Code"));
                phone.Do("answer");
            }
            phone.Run("type Postal Code 10001-1234", "tap Next");
            Assert.IsType<RegistrationStep7Page>(phone.CurrentPage);
        }

        [Fact]
        public void BothAgreementsMustBeAcceptedAndStep7StillHearsThatAcceptMayBeUsedAgainAfterAGarbageCollection()
        {
            var phone = Harness.Launch(user: "reg-reader");
            phone.Run("tap Log In", "tap Continue", "tap I AM UNABLE", "type Please enter your VIN " + BobVin, "tap Next",
                "type Please enter your key " + BobKey, "tap Next",
                "type First Name Bob", "type Last Name Smith", "type Postal Code 10001", "tap Next");
            // The view model is captured before a forced collection. The Publish at the end only
            // reaches step 7 if its messenger subscription survived that collection.
            var step7 = Assert.IsType<RegistrationStep7ViewModel>(phone.CurrentPage.BindingContext);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Either switch alone fails. First only privacy is on; then privacy is toggled off and
            // the user agreement on. Accept says "You must agree." both times and stays on step 7.
            Assert.Contains("You must agree.", phone.Run("toggle privacySwitch", "tap Accept"));
            Assert.Contains("You must agree.", phone.Run("answer", "toggle privacySwitch", "toggle userAgreementSwitch", "tap Accept"));
            Assert.IsType<RegistrationStep7Page>(phone.CurrentPage);
            // Accept turns the button off; Step 6's Back turns it on again through the message.
            step7.CanGoAcceptPolicies = false;
            // The message is published from outside the page, and it has to turn the flag back on
            // by itself.
            Mvx.Resolve<IMvxMessenger>().Publish(new CanGoAcceptPoliciesMessage(this, true));
            Assert.True(step7.CanGoAcceptPolicies);
        }
    }
}
