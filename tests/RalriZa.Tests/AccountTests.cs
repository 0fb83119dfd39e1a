/*
 * Drives a scripted phone through the account screens of a signed-in user and checks what each
 * screen shows and what reaches the back end. The screens covered are customer support, profile
 * view and edit, the legal pages, logout, the forced logout after a failed token refresh, the
 * French language switch, the social links, the offline cache and the login pickers. Each test
 * launches a phone through Harness and sends text commands with phone.Do, which returns the
 * rendered screen as text. Assertions look at that text, at the current page type, and at what the
 * shared Harness.Store or a per-test server kept. HelperBase.SocialMediaToken and
 * Resources.Culture are static, so the French test resets the culture when it finishes.
 */
using System;
using System.IO;
using System.Linq;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using RalriZa.Core;
using RalriZa.Core.Helpers;
using RalriZa.Core.Services;
using RalriZa.Core.ViewModels;
using RalriZa.Stubs.Phone;
using SkiaSharp;
using Xunit;

namespace RalriZa.Tests
{
    /// <summary>
    /// Every test starts from a fresh signed-in launch, but Harness.Store is shared, so a test
    /// reads its own case as the newest entry in Store.Cases.
    /// </summary>
    public class AccountTests
    {
        // Shows a view model the way the app's ShowViewModel does: through the presenter, on the UI thread.
        private static string Show(Phone phone, Type viewModel)
        {
            Phone.Ui.Invoke(() => Mvx.Resolve<IMvxViewPresenter>().Show(viewModel));
            // Returns the settled screen text, which callers check for the same "== Page" prefix
            // that Do returns.
            return phone.Settle();
        }

        [Fact]
        public void CustomerSupportFromHomeSendsTheRequestAndShowsTheCaseNumber()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            phone.Do("tap Customer Support");
            phone.Do("type Compose a message My key fob stopped working");
            var screen = phone.Do("tap Send");
            // The case just sent is read as the last entry, so nothing else may add cases between
            // Send and this line.
            var sent = Harness.Store.Cases.Last();
            Assert.IsType<ThankYouPage>(phone.CurrentPage);
            // Framing the number with newlines makes it match only as a whole screen line, not as
            // part of a longer number.
            Assert.Contains("\n" + sent.Number + "\n", screen);
            // Nothing but the message was typed, so the name and phone here come from the
            // signed-in profile, with the phone stored as bare digits.
            Assert.Equal(("Marie", "Gagnon", "5145550303", "My key fob stopped working"),
                (sent.Fields["firstName"], sent.Fields["lastName"], sent.Fields["phone"], sent.Fields["notes"]));
        }

        [Fact]
        public void MyDetailsShowsTheProfileWithItsCodesAsLabels()
        {
            var screen = Harness.LaunchSignedIn("marie", registrationComplete: true).Do("tap My Details");
            // The stored profile holds codes, and the view shows the matching labels instead.
            Assert.Contains("Gender\nFemale\nPreferred language\nFrench\n", screen);
            Assert.Contains("Province or State\nQuebec\nCountry\nCAN\nPostal Code\nH2X 1Y4\n", screen);
            Assert.Contains("Preferred Phone Type\nHome\n", screen);
        }

        [Fact]
        public void SavedDetailsGoToTheServerAsCodesAndComeBackAsLabels()
        {
            // A dedicated server keeps its own store, so CustomerJson reads only what this test
            // saved.
            var (url, store) = Harness.NewServer();
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            phone.Do("tap My Details");
            phone.Do("tap gear");
            phone.Do("pick Gender Not Disclosed / Unknown");
            phone.Do("pick Province or State New York");
            phone.Do("type Postal Code 10001");
            phone.Do("type Cell Phone (212) 555-0144");
            phone.Do("pick Preferred Phone Type Cell");
            phone.Do("toggle Contact for Sales");
            var screen = phone.Do("tap Save");
            Assert.IsType<MyDetailsPage>(phone.CurrentPage);
            Assert.Contains("Gender\nNot Disclosed / Unknown\n", screen);
            // Picking a US state also switches Country to USA and renames the Postal Code label to
            // ZIP Code.
            Assert.Contains("Province or State\nNew York\nCountry\nUSA\nZIP Code\n10001\n", screen);
            Assert.Contains("Preferred Phone Type\nCell\n", screen);
            var kept = store.CustomerJson("marie");
            // The labels picked above go out as codes: "Not Disclosed / Unknown" as "0", New York
            // as "NY", Cell as "C", and the toggled sales flag as "Yes".
            Assert.Equal(new[] { "0", "NY", "USA", "10001", "C", "Yes" },
                new[] { "gender", "province", "country", "postalCode", "preferredPhone", "contactSalesMarketing" }.Select(k => (string)kept[k]));
        }

        [Fact]
        public void ProfileChecksFollowTheCountryThePreferredPhoneAndTheChangedEmail()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            phone.Do("tap My Details");
            phone.Do("tap gear");
            // A US state moves Country to USA, so the Canadian postal code already in the profile
            // no longer passes.
            phone.Do("pick Province or State New York");
            // An extension with a letter in it is rejected.
            phone.Do("type Extension 12a");
            // Choosing Work as the preferred phone makes the Work Phone field required.
            phone.Do("pick Preferred Phone Type Work");
            // Changing the e-mail makes Confirm E-Mail required.
            phone.Do("type E-Mail marie@example.org");
            var screen = phone.Do("tap Save");
            Assert.Contains("[picker Country: USA]", screen);
            foreach (var error in new[] { "[Postal Code]", "[Extension]", "[Work Phone]", "[Confirm E-Mail]" })
            {
                Assert.Contains(error, screen);
            }
            // Tapping a field marked in error shows its message as an alert, which the next line
            // dismisses.
            Assert.Contains("-- alert: " + Resources.invalidZipCode, phone.Do("tap Postal Code"));
            phone.Do("answer");

            phone.Do("type Postal Code 10001");
            phone.Do("type Extension 12");
            phone.Do("type Work Phone (212) 555-0101");
            // The confirmation differs from the new e-mail, so that error is expected to remain
            // while the other three clear.
            phone.Do("type confirmEmail marie@example.com");
            screen = phone.Do("tap Save");
            Assert.DoesNotContain("[Postal Code]", screen);
            Assert.DoesNotContain("[Extension]", screen);
            Assert.DoesNotContain("[Work Phone]", screen);
            Assert.Contains("[Confirm E-Mail]", screen);

            // Going back to a Canadian province flips Country to CAN, and the US ZIP now fails the
            // postal check, so Save leaves the edit page open.
            phone.Do("pick Province or State Quebec");
            screen = phone.Do("tap Save");
            Assert.Contains("[picker Country: CAN]", screen);
            Assert.Contains("[Postal Code]", screen);
            Assert.IsType<MyDetailsEditModePage>(phone.CurrentPage);
        }

        [Fact]
        public void SupportFormChecksTheMessageTheNameAndThePhoneOrEmail()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            phone.Do("tap Customer Support");
            // A name made only of spaces counts as missing.
            phone.Do("type Your name  ");
            // A number in this leading-1 form fails the phone check.
            phone.Do("type Phone Number 1-212-555-1234");
            phone.Do("type E-Mail Address marie@");
            var screen = phone.Do("tap Send");
            foreach (var error in new[] { "[COMPOSE A MESSAGE]", "[YOUR NAME]", "[Phone Number]", "[E-Mail Address]" })
            {
                Assert.Contains(error, screen);
            }
            // When the form is opened from home, the ownership photo is not required.
            Assert.DoesNotContain("[" + Resources.ownershipPhotoRequired + "]", screen);

            phone.Do("type Phone Number  ");
            phone.Do("type E-Mail Address  ");
            screen = phone.Do("tap Send");
            // With both phone and e-mail blank, a single "provide a contact" error replaces the
            // per-field phone error.
            Assert.Contains("[" + Resources.pleaseProvideContact + "]", screen);
            Assert.DoesNotContain("[Phone Number]", screen);

            screen = phone.Do("type Compose a message " + new string('x', 1005));
            // The 1005 typed characters are cut to 1000, and the counter below the editor shows 0
            // left.
            Assert.Contains("[editor COMPOSE A MESSAGE: " + new string('x', 1000) + "]\n(0)\n", screen);
            // The first word becomes the first name and the rest becomes the last name, as the
            // assertion below shows.
            phone.Do("type Your name Marie Anne Gagnon");
            phone.Do("type Phone Number (212) 555-1234");
            phone.Do("tap Send");
            var sent = Harness.Store.Cases.Last();
            Assert.IsType<ThankYouPage>(phone.CurrentPage);
            // The formatted phone is sent as bare digits, and the blank e-mail is sent as an empty
            // string.
            Assert.Equal(("Marie", "Anne Gagnon", "2125551234", ""), (sent.Fields["firstName"], sent.Fields["lastName"], sent.Fields["phone"], sent.Fields["email"]));
        }

        [Fact]
        public void OffHomeTheSupportRequestNeedsTheOwnershipPhotoAndSendsItScaledWithTheVehicle()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            // A 200 × 120 PNG is written into the phone's data folder so the photo command can
            // pick it.
            var photo = Path.Combine(phone.DataFolder, "ownership.png");
            using (var bitmap = new SKBitmap(200, 120))
            using (var file = File.Create(photo))
            {
                bitmap.Erase(SKColors.Teal);
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            }
            // Setting a VIN and a key code on the registration service, then showing the support
            // form through the presenter rather than from home, gives the off-home form that asks
            // for the ownership photo.
            var registration = Mvx.Resolve<IRegistrationService>();
            registration.VIN = "1VRAS16E2GA000303";
            registration.KeyCode = "M4T8W";
            Show(phone, typeof(ContactCustomerSupportViewModel));
            phone.Do("type Compose a message I cannot find my key code");
            var screen = phone.Do("tap Send");
            Assert.Contains("[" + Resources.ownershipPhotoRequired + "]", screen);
            Assert.IsType<ContactCustomerSupportPage>(phone.CurrentPage);

            phone.Do("tap " + Resources.includeAPhotoOfOwnership);
            // The photo command hands the file to the picker that the previous tap opened.
            screen = phone.Do("photo " + photo);
            Assert.DoesNotContain("[" + Resources.includeAPhotoOfOwnership + "]", screen);
            phone.Do("tap Send");
            var sent = Harness.Store.Cases.Last();
            Assert.IsType<ThankYouPage>(phone.CurrentPage);
            Assert.Equal(("1VRAS16E2GA000303", "M4T8W"), (sent.Fields["vinNo"], sent.Fields["keyCode"]));
            using (var image = SKBitmap.Decode(sent.Image))
            {
                // The image arrives at 20 × 12, one tenth of 200 × 120 on each side, so the aspect
                // ratio is kept.
                Assert.Equal((20, 12), (image.Width, image.Height));
            }
        }

        [Fact]
        public void ThePrivacyPolicyAndTheUserAgreementShowTheirAddresses()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            phone.Do("tap My Details");
            Assert.Contains("[web " + Resources.privacyPolicyURL + "]", phone.Do("tap Privacy Policy"));
            // The device back returns to My Details, as does the on-page Back button used below.
            phone.Do("back");
            Assert.Contains("[web " + Resources.userAgreementURL + "]", phone.Do("tap User Agreement"));
            phone.Do("tap Back");
            Assert.IsType<MyDetailsPage>(phone.CurrentPage);
        }

        [Fact]
        public void LoggingOutFromHomeOpensTheReturningUserScreenAgainOnTheNextStart()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            // Tapping the confirmation text logs out straight to the returning-user screen.
            phone.Do("tap Are you sure you want to log out");
            Assert.IsType<Pages.ReturningUserLoginPage>(phone.CurrentPage);
            // Relaunching on the same data folder shows that the logout was persisted, not only
            // held in memory.
            phone = Harness.Launch(phone.DataFolder, "marie");
            Assert.IsType<Pages.ReturningUserLoginPage>(phone.CurrentPage);
        }

        [Fact]
        public void AFailedTokenRefreshLogsOutWithTheAlert()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            // Both the access token and the refresh token are expired, so the refresh attempt also
            // fails.
            Harness.Store.Expire(HelperBase.SocialMediaToken.Token);
            Harness.Store.Expire(HelperBase.SocialMediaToken.RefreshToken);
            phone.Do("tap My Details");
            // Opening the edit page makes the server call that triggers the refresh.
            var screen = phone.Do("tap gear");
            Assert.IsType<Pages.ReturningUserLoginPage>(phone.CurrentPage);
            // The refused call reports its own error too, which may show above the logout alert.
            if (!screen.Contains("-- alert: " + Resources.forceLogoutMessage))
            {
                Assert.Contains("-- alert: " + Resources.error + " (0) - " + Resources.unknownError, screen);
                screen = phone.Do("answer");
            }
            Assert.Contains("-- alert: " + Resources.forceLogoutMessage, screen);
            // The forced logout clears the static token.
            Assert.Null(HelperBase.SocialMediaToken);
        }

        [Fact]
        public void AFrenchDeviceLanguageSwitchesTheAppToFrenchOnceAndBringsFrenchData()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            try
            {
                // The device locale is set to France, yet the app switches to fr-CA, as checked
                // below.
                phone.Do("locale fr-FR");
                // The switch is announced by the next navigation, not by the locale change itself.
                Assert.Contains("-- alert: Langue modifiée. Veuillez vous reconnecter.", phone.Do("tap Customer Support"));
                Assert.Equal("fr-CA", Resources.Culture.Name);
                phone.Do("answer");
                phone.Do("tap Retour");
                phone.Do("tap My Details");
                var screen = phone.Do("tap gear");
                // No second language alert appears, so the switch happens only once.
                Assert.DoesNotContain("-- alert", screen);
                // The French list keeps the profile's stored "Mrs." as its own item, alongside the
                // French options.
                Assert.Contains("[picker Titre de civilité: Mrs.] (  | M. | Mme | Mlle | Dr | Mrs.)", screen);
                Assert.Contains("[picker Sexe: Féminin]", screen);
                Assert.Contains("[picker Langue de préférence: Français]", screen);
            }
            finally
            {
                // Culture is static, so it is reset here even when an assertion fails, which keeps
                // later tests in the default language.
                HelperBase.SetCulture(null);
            }
        }

        [Fact]
        public void TheSocialAndWebLinksOpenTheirAddresses()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            foreach (var (button, address) in new[] { ("Facebook", "http://www.facebook.com/examplebrand"), ("Twitter", "http://www.twitter.com/examplebrand"), ("YouTube", Resources.youtubeLink), ("The Web", "http://m.brand.example/WebPage.aspx?WebSiteID=282") })
            {
                // The open command is the first line of the screen each tap returns.
                Assert.StartsWith("[open] " + address + "\n", phone.Do("tap " + button));
            }
        }

        [Fact]
        public void AStartWithoutNetworkShowsTheCachedEncryptedData()
        {
            // The first, online launch leaves the cached profile in this folder for the offline
            // launch to reuse.
            var folder = Harness.LaunchSignedIn("marie", registrationComplete: true).DataFolder;
            var phone = Harness.Launch(folder, "marie", online: false);
            var screen = phone.Do("tap My Details");
            Assert.Contains("(offline)", screen);
            Assert.Contains("Last Name\nGagnon\n", screen);
            // The cached file on disk must not hold the last name in plain text.
            Assert.DoesNotContain("Gagnon", File.ReadAllText(Path.Combine(folder, "customer.json")));
        }

        [Fact]
        public void TheOlderProviderPickersOpenAndTheirButtonsGoWhereTheirCommandsSay()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            Show(phone, typeof(SelectLoginViewModel));
            foreach (var (button, page) in new[] { ("Twitter", "TwitterPage"), ("LinkedIn", "LinkedinPage"), ("Connect with Microsoft", "MicrosoftPage"), ("Facebook", "HomeScreenPage") })
            {
                // Each round first checks that back returned to the picker screen.
                Assert.StartsWith("== SelectLoginPage: Log In\n", phone.Do("show"));
                // Each button leads to the page named beside it, and Facebook leads to
                // HomeScreenPage.
                Assert.StartsWith("== " + page, phone.Do("tap " + button));
                phone.Do("back");
            }
            Show(phone, typeof(RegistrationStep1ViewModel));
            Assert.Contains("Log into My Velrenia", phone.Screen());
            Assert.StartsWith("== ReturningUserLoginPage", phone.Do("tap Connect with Google"));
            foreach (var name in new[] { "FacebookViewModel", "GoogleViewModel" })
            {
                // These view models are looked up by name in the Core assembly, and the expected
                // page name is built by replacing ViewModel with Page.
                Assert.StartsWith("== " + name.Replace("ViewModel", "Page"), Show(phone, typeof(ViewModelBase).Assembly.GetType("RalriZa.Core.ViewModels." + name)));
            }
        }

        [Fact]
        public void AProfileWithoutAMiddleNameOrAPreferredPhoneIsShownAndSaved()
        {
            var (url, store) = Harness.NewServer();
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            // A profile as a back-end sends it without these two fields.
            var user = Mvx.Resolve<ICustomerService>().User;
            user.MiddleName = null;
            user.PreferredPhone = null;
            var screen = phone.Do("tap My Details");
            Assert.Contains("Last Name\nGagnon\n", screen);
            // No busy marker remains, so the null fields did not leave the details load hanging.
            Assert.DoesNotContain("[busy]", screen);
            phone.Do("tap gear");
            phone.Do("type City Laval");
            phone.Do("pick Preferred Phone Type Home");
            screen = phone.Do("tap Save");
            Assert.IsType<MyDetailsPage>(phone.CurrentPage);
            Assert.Contains("City\nLaval\n", screen);
            var kept = store.CustomerJson("marie");
            // The null middle name is saved as an empty string, and Home is saved as "H".
            Assert.Equal(new[] { "", "Laval", "H" }, new[] { "middleName", "city", "preferredPhone" }.Select(k => (string)kept[k]));
        }

        [Fact]
        public void ASalutationRequestThatFailsAfterTheEditPageLoadedIsShown()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            phone.Do("tap My Details");
            // The harness is pointed at a server that answers 500 late, so the failure arrives
            // after the edit page has loaded.
            Harness.PointAt(Harness.Answering(500, SectionsTests.ServiceDown, late: true));
            // The alert shows the error code from the server body, and the user stays on the edit
            // page.
            Assert.Contains("-- alert: " + Resources.error + " (SCI_0500) - The service is down.", phone.Do("tap gear"));
            Assert.IsType<MyDetailsEditModePage>(phone.CurrentPage);
        }
    }
}
