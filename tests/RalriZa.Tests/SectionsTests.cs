/*
 * Exercises the My Vehicle sections on a signed-in phone: the maintenance guide and its mileage
 * picker, the owner's manuals with PDF download and share, warranty recalls, roadside assistance,
 * and dealership information with choosing a preferred dealer. Tests that change the store or need
 * particular vehicles start a private server with NewServer and register vehicles with
 * Harness.Own; the rest use the shared server and its seeded user. Later tests point the app's API
 * address at servers from Harness.Answering to see how empty, malformed, failing or late replies
 * are shown. Two tests call the services directly instead of going through the screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Services;
using RalriZa.Core.ViewModels;
using RalriZa.Core;
using Xunit;

namespace RalriZa.Tests
{
    /// <summary>The My Vehicle sections: maintenance guide, owner's manual, recalls, roadside help and dealers (jobs 14 to 19).</summary>
    public class SectionsTests
    {
        /// <summary>
        /// These are VINs of record on the seeded server. Aster and Corvan are registered to fresh
        /// users through Harness.Own. MarieAster is the vehicle the signed-in seeded user sees in
        /// the manual and roadside tests.
        /// </summary>
        private const string Aster = "1VRAS16E0GA000101", Corvan = "1VRCV17T5HB000202", MarieAster = "1VRAS16E2GA000303", MarieCorvan = "1VRCV17T7HB000404";

        /// <summary>
        /// Returns the mileage the server holds for the guide user's first vehicle, as text, so a
        /// test can see whether a pick was written back.
        /// </summary>
        private static string Mileage(RalriZa.Stubs.Server.Store store) => store.VehicleList("guide14")[0]["mileage"].ToString();

        [Fact]
        public void MaintenanceGuideAsksForTheMileageThenShowsTheServiceForIt()
        {
            // Uses a private server, because confirming a mileage writes it to the vehicle record.
            var (url, store) = Harness.NewServer();
            Harness.Own(store, "guide14", Aster);
            var phone = Harness.LaunchSignedIn("guide14", true, url);
            phone.Do("tap My Vehicle");
            // The picker starts empty, so the guide first asks for a mileage before it shows a
            // service.
            Assert.Contains("[picker MileagePicker: ]", phone.Do("tap Maintenance Menu"));
            phone.Do("pick MileagePicker 48,000 km");
            var guide = phone.Do("tap Continue");
            Assert.IsType<MaintenanceGuidePage>(phone.CurrentPage);
            Assert.Contains("48,000 km / 36 Months", guide);
            Assert.Contains("Replace spark plugs", guide);
            // Continue stores 48000 on the server. The later pick on the guide page only changes
            // the service shown and leaves the stored value at 48000.
            Assert.Equal("48000", Mileage(store));
            guide = phone.Do("pick MileagePicker 8,000 km");
            Assert.Contains("8,000 km / 6 Months", guide);
            Assert.Contains("Rotate tires", guide);
            Assert.Equal("48000", Mileage(store));
        }

        [Fact]
        public void TheServiceItemIsTheLastOneAtOrBelowTheMileage()
        {
            var (url, store) = Harness.NewServer();
            // The schedule is edited in the store before launch, so the app reads the changed list
            // from the server.
            var schedule = store.Maintenance(2016, "Aster", 4, false).Schedule.ServiceItems;
            schedule.RemoveAt(0);
            schedule.Last().Interval = 40000; // items 16000 and 40000
            var phone = Harness.LaunchSignedIn("marie", true, url);
            phone.Do("tap My Vehicle");
            phone.Do("tap Maintenance Menu");
            // At 8,000 km nothing is at or below the mileage, since 16,000 is now the lowest
            // interval. The guide then shows an empty "0 km / 0 Months" entry with no service
            // text. At 24,000 km the item chosen is 16,000; at 48,000 km it is 40,000.
            var below = phone.Do("pick MileagePicker 8,000 km");
            Assert.Contains("0 km / 0 Months", below);
            Assert.DoesNotContain("Change engine oil", below);
            Assert.Contains("16,000 km / 12 Months", phone.Do("pick MileagePicker 24,000 km"));
            Assert.Contains("40,000 km / 36 Months", phone.Do("pick MileagePicker 48,000 km"));
        }

        [Fact]
        public void OwnersManualOpensTheDownloadedPdfAndSharesTheLink()
        {
            var phone = Harness.LaunchSignedIn("marie", true);
            phone.Do("tap My Vehicle");
            var list = phone.Do("tap Display Owner's Manual");
            Assert.Contains("1. Owner's Manual", list);
            Assert.Contains("2. Warranty Guide", list);
            // The pattern checks that the local file is named from the VIN, the manual id and the
            // language, and that it holds at least one byte.
            Assert.Matches(@"\[pdf " + MarieAster + @"_1601_ownersmanual_en\.pdf [1-9]\d* bytes\]", phone.Do("tap 1 View PDF"));
            phone.Do("back");
            // Share gives out the manual's server address, not the local file.
            Assert.StartsWith($"[share] {Harness.ServerUrl}/files/manuals/1602-en.pdf", phone.Do("tap 2 Share"));
        }

        [Fact]
        public void WarrantyRecallsListTheOpenRecallAndLeadToTheServiceDealer()
        {
            var phone = Harness.LaunchSignedIn("marie", true);
            phone.Do("tap My Vehicle");
            // The seeded vehicle has an open recall, and the contact link opens the dealership
            // page with the service dealer on it.
            Assert.Contains("Recall Code: R16A01", phone.Do("tap Warranty & Recalls"));
            Assert.Contains("Velrenia Montreal", phone.Do("tap You can also contact your preferred service dealership"));
            Assert.IsType<DealershipInformationPage>(phone.CurrentPage);
        }

        [Fact]
        public void CompletedRecallsAreLeftOutAndAVehicleWithoutRecallsIsNoError()
        {
            // Each new user owns one vehicle, so every screen below shows only that vehicle's
            // recalls.
            var (url, store) = Harness.NewServer();
            Harness.Own(store, "recalls8a", Aster);
            Harness.Own(store, "recalls8b", Corvan);
            var phone = Harness.LaunchSignedIn("recalls8a", true, url);
            phone.Do("tap My Vehicle");
            var open = phone.Do("tap Warranty & Recalls");
            // The open recall is listed, the completed one is not, and the empty-list text does
            // not appear.
            Assert.Contains("R16A01", open);
            Assert.DoesNotContain("R16B02", open);
            Assert.DoesNotContain("No recalls found", open);
            phone = Harness.LaunchSignedIn("recalls8b", true, url);
            phone.Do("tap My Vehicle");
            var none = phone.Do("tap Warranty & Recalls");
            // When a vehicle has no recalls, the empty-list text is shown and no alert, so an
            // empty reply is not treated as a failure.
            Assert.Contains("No recalls found for this vehicle.", none);
            Assert.DoesNotContain("-- alert", none);
        }

        [Fact]
        public void RoadsideAssistanceForOneOfSeveralVehiclesCallsAndShowsWhereTheVinIs()
        {
            var (url, store) = Harness.NewServer();
            // The vehicles are registered in one order and listed in the other: Aster with its
            // year comes first.
            Harness.Own(store, "roadside8", Corvan, Aster);
            var phone = Harness.LaunchSignedIn("roadside8", true, url);
            var select = phone.Do("tap Roadside Assistance");
            Assert.Contains("1. 2016 Velrenia Aster | " + Aster, select);
            Assert.Contains("2. 2017 Velrenia Corvan GT | " + Corvan, select);
            // Selecting the second entry opens help for that VIN with its roadside provider, and
            // tapping the listed number dials it.
            var help = phone.Do("select 2");
            Assert.Contains(Corvan, help);
            Assert.Contains("CAA", help);
            Assert.StartsWith("[dial] 1-800-555-0143", phone.Do("tap 1-800-555-0143"));
            // The help page has no Return to Overview link. Tapping VIN opens the page that shows
            // where the VIN is, and that page has the link.
            Assert.DoesNotContain("[Return to Overview]", help);
            Assert.Contains("[Return to Overview]", phone.Do("tap VIN"));
        }

        [Fact]
        public void RoadsideAssistanceForASingleCoveredVehicleOpensDirectlyWithoutTheChargesNote()
        {
            // With one covered vehicle there is no selection list: the help page opens at once and
            // leaves out the charges note.
            var phone = Harness.LaunchSignedIn("marie", true);
            var help = phone.Do("tap Roadside Assistance");
            Assert.IsType<RoadsideAssistancePage>(phone.CurrentPage);
            Assert.Contains(MarieAster, help);
            Assert.DoesNotContain("Charges may apply", help);
        }

        [Fact]
        public void DealershipInformationShowsBothDealersAndCallsTheirNumbers()
        {
            var (url, store) = Harness.NewServer();
            Harness.Own(store, "dealers8", Aster);
            var phone = Harness.LaunchSignedIn("dealers8", true, url);
            phone.Do("tap My Vehicle");
            var dealers = phone.Do("tap Dealership Information");
            Assert.Contains("[Capital Velrenia]", dealers);
            Assert.Contains("[Rideau Velrenia]", dealers);
            // Tapping a formatted number dials only its digits; the parentheses, space and hyphen
            // are dropped.
            Assert.StartsWith("[dial] 6135550111", phone.Do("tap (613) 555-0111"));
            Assert.StartsWith("[dial] 6135550120", phone.Do("tap (613) 555-0120"));
        }

        [Fact]
        public void ADealerIdThatIsNotANumberShowsNoDealer()
        {
            var (url, store) = Harness.NewServer();
            Harness.Own(store, "nodealer8", MarieCorvan); // no selling dealer of record
            // The sales side falls back to the no-preference text without an alert, while the
            // servicing dealer is still shown.
            var phone = Harness.LaunchSignedIn("nodealer8", true, url);
            phone.Do("tap My Vehicle");
            var dealers = phone.Do("tap Dealership Information");
            Assert.Contains("[Velrenia Montreal]", dealers);
            Assert.Contains("You do not have a sales preference selected.", dealers);
            Assert.DoesNotContain("service preference", dealers);
            Assert.DoesNotContain("-- alert", dealers);
        }

        [Fact]
        public void ChoosingAPreferredDealerStoresItAndOpensItsMap()
        {
            // Uses a private server, because choosing a dealer writes the dealer id to the vehicle
            // record.
            var (url, store) = Harness.NewServer();
            var phone = Harness.LaunchSignedIn("marie", true, url);
            phone.Do("tap My Vehicle");
            phone.Do("tap Dealership Information");
            // The preferred-dealer button opens the dealer portal in a web view. The choice comes
            // back when the view navigates to a select-dealer address that carries dealerid=201.
            Assert.Contains("[web http://m.dealer-portal.example/", phone.Do("tap Preferred Sales Dealer"));
            var dealers = phone.Do("navigate http://m.dealer-portal.example/selectdealer.aspx?dealerid=201");
            Assert.IsType<DealershipInformationPage>(phone.CurrentPage);
            Assert.Contains("[Manhattan Velrenia]", dealers);
            // Only the sales choice changes; the servicing dealer keeps its earlier value of 301.
            Assert.Equal("201", store.VehicleList("marie")[0]["sellingDealer"].ToString());
            Assert.Equal("301", store.VehicleList("marie")[0]["servicingDealer"].ToString());
            // Tapping the chosen dealer opens the map page, and the dealer's id is in the map
            // address.
            Assert.Contains("&DealerID=201]", phone.Do("tap Manhattan Velrenia"));
            Assert.IsType<Pages.DealerMapPage>(phone.CurrentPage);
        }

        [Fact]
        public void TheDealerChoiceIsTheDigitsOfTheQueryOfASelectDealerAddress()
        {
            var (url, store) = Harness.NewServer();
            var phone = Harness.LaunchSignedIn("marie", true, url);
            phone.Do("tap My Vehicle");
            phone.Do("tap Dealership Information");
            phone.Do("tap Preferred Service Dealer");
            // This address carries a dealerid but is not a select-dealer page, so the web page
            // stays open and nothing is stored.
            phone.Do("navigate http://m.dealer-portal.example/dealers.aspx?dealerid=102");
            Assert.IsType<Pages.SetPreferredDealerPage>(phone.CurrentPage);
            // The page name and query key may differ in case and carry extra characters.
            // SelectDealer7.aspx with DealerID=102 still counts and stores 102 as the servicing
            // dealer.
            var dealers = phone.Do("navigate http://m.dealer-portal.example/SelectDealer7.aspx?DealerID=102");
            Assert.Contains("[Rideau Velrenia]", dealers);
            Assert.Equal("102", store.VehicleList("marie")[0]["servicingDealer"].ToString());
        }

        [Fact]
        public async Task OwnersManualRepliesThatAreNoJsonOrKeepSaying401FailAndAnExpiredTokenStillBringsTheManuals()
        {
            // Uses a private server, because the id token is expired on it at the end.
            var (url, store) = Harness.NewServer();
            Harness.LaunchSignedIn("marie", true, url).Settle();
            var service = Mvx.Resolve<IOwnersManualService>();
            // Three bad replies are tried: HTML with status 200, a 502 gateway page, and 401 on
            // every request. Each must end in a single failure callback with code 0 and the
            // unknown-error text, and never in success.
            foreach (var (status, body) in new[] { (200, "<html>ok</html>"), (502, "<html>bad gateway</html>"), (401, "{}") })
            {
                Harness.PointAt(Harness.Answering(status, body));
                var failures = new List<string>();
                // WaitAsync caps each call at ten seconds, so a retry loop fails the test instead
                // of stalling it.
                await service.GetOwnersManualsWithWebService(2016, "Aster", manuals => failures.Add("success"), (code, message) => failures.Add(code + " " + message))
                    .WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal(new[] { "0 " + Resources.unknownError }, failures);
            }
            // Back on the real API, with the id token expired on the server, GetOwnersManuals must
            // still return manuals 1601 and 1602 in that order.
            Harness.PointAt(url + "/api");
            store.Expire(HelperBase.SocialMediaToken.Token);
            var vehicle = Mvx.Resolve<IVehicleService>().VehicleList.Single(v => v.Vin == MarieAster);
            var found = await service.GetOwnersManuals(vehicle, failure => { }).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(new[] { 1601, 1602 }, found.Select(m => m.Id));
        }

        [Fact]
        public async Task APdfSyncGoesPastAManualThatFailsAndKeepsTheDefaultLanguagePdfOfAManualWithoutTheSystemLanguage()
        {
            Harness.LaunchSignedIn("marie", true).Settle();
            var files = Mvx.Resolve<IMvxFileStore>();
            var english = new List<string> { "en" };
            // Both manuals ask for French but list only English. The first is the one whose PDF
            // must not end up on disk.
            var missing = new OwnersManual { Id = 1699, Url = Harness.ServerUrl + "/files/manuals/1699-en.pdf", Language = "fr", AllAvailableLanguages = english };
            var manual = new OwnersManual { Id = 1601, Url = Harness.ServerUrl + "/files/manuals/1601-en.pdf", Language = "fr", AllAvailableLanguages = english };
            var vehicles = new ObservableCollection<Vehicle> { new Vehicle { Vin = Aster, OwnersManuals = new ObservableCollection<OwnersManual> { missing, manual } } };
            // Under a French culture the system language is missing from every manual, so the
            // English default must be used. The finally block resets the culture so that later
            // tests do not inherit it.
            HelperBase.SetCulture(new CultureInfo("fr-CA"));
            try
            {
                await Mvx.Resolve<IOwnersManualService>().OwnersManualPDFCheck(vehicles);
                // The sync went past the failing manual and saved the other one under its English
                // file name.
                Assert.Equal(Aster + "_1601_ownersmanual_en.pdf", manual.FilePath);
                Assert.True(files.Exists(manual.FilePath));
                Assert.False(files.Exists(Aster + "_1699_ownersmanual_en.pdf"));
                // With FilePath cleared, a second sync leaves it null even though the file is
                // already on disk.
                manual.FilePath = null;
                await Mvx.Resolve<IOwnersManualService>().OwnersManualPDFCheck(vehicles);
                Assert.Null(manual.FilePath);
            }
            finally
            {
                HelperBase.SetCulture(null);
            }
        }

        /// <summary>
        /// An error body with an id and a description. The alerts below expect it shown as
        /// "(SCI_0500) - The service is down.".
        /// </summary>
        internal const string ServiceDown = "{\"error\":{\"id\":\"SCI_0500\",\"error\":\"The service is down.\",\"description\":\"The service is down.\"}}";

        [Fact]
        public void ADealerReplyWithoutADealerShowsNoDealer()
        {
            var phone = Harness.LaunchSignedIn("marie", true);
            phone.Do("tap My Vehicle");
            // An empty dealer array and an object with no dealer both count as no dealer. Both
            // no-preference texts appear, with neither the busy marker nor an alert.
            foreach (var reply in new[] { "{\"dealer\":[]}", "{}" })
            {
                Harness.PointAt(Harness.Answering(200, reply));
                var dealers = phone.Do("tap Dealership Information");
                Assert.Contains("You do not have a service preference selected.", dealers);
                Assert.Contains("You do not have a sales preference selected.", dealers);
                Assert.DoesNotContain("[busy]", dealers);
                Assert.DoesNotContain("-- alert", dealers);
                // Leaving the page makes the next pass open it fresh against the next reply.
                phone.Do("tap Back");
            }
        }

        [Fact]
        public void AFailedDealerLookupIsShownAndTheMapButtonsLookTheDealerUpAgain()
        {
            var phone = Harness.LaunchSignedIn("marie", true);
            phone.Do("tap My Vehicle");
            // The late 500 reply arrives after the page has appeared, so the page's own load has
            // to report it.
            Harness.PointAt(Harness.Answering(500, ServiceDown, late: true));
            var dealers = phone.Do("tap Dealership Information");
            Assert.Contains("-- alert: " + Resources.error + " (SCI_0500) - The service is down.", dealers);
            Assert.Contains("You do not have a service preference selected.", dealers);
            phone.Do("answer");
            // The API address is pointed back at the real server before the map commands run. Each
            // command then has to look its dealer up again instead of reusing the failed result.
            Harness.PointAt(Harness.ServerUrl + "/api");
            var page = (DealershipInformationViewModel)phone.CurrentPage.BindingContext;
            foreach (var map in new[] { page.PreferredServiceMap, page.PreferredSalesMap })
            {
                // The commands are run through Phone.Ui.Invoke, the way a tap would run them, and
                // Settle returns the screen once the work ends.
                RalriZa.Stubs.Phone.Phone.Ui.Invoke(() => map.Execute(null));
                Assert.Contains("&DealerID=", phone.Settle());
                Assert.IsType<Pages.DealerMapPage>(phone.CurrentPage);
                phone.Do("back");
            }
            // Back on the dealership page, the service dealer from the new lookup is now shown.
            Assert.Contains("[Velrenia Montreal]", phone.Settle());
        }

        [Fact]
        public void ARecallRequestThatFailsAfterThePageLoadedIsShown()
        {
            var phone = Harness.LaunchSignedIn("marie", true);
            phone.Do("tap My Vehicle");
            // As with the dealers, the failing reply comes after the recalls page has loaded, and
            // it must still raise the alert.
            Harness.PointAt(Harness.Answering(500, ServiceDown, late: true));
            Assert.Contains("-- alert: " + Resources.error + " (SCI_0500) - The service is down.", phone.Do("tap Warranty & Recalls"));
        }

        [Fact]
        public void TheOwnersManualWithoutACurrentVehicleShowsTheGenericError()
        {
            // The first signed-in launch prepares the data folder. Clearing the token and
            // relaunching offline then opens the returning-user login page, where no vehicle is
            // current.
            var folder = Harness.LaunchSignedIn("nomanual10", true).DataFolder;
            HelperBase.SocialMediaToken = null;
            var phone = Harness.Launch(folder, "nomanual10", online: false);
            Assert.IsType<Pages.ReturningUserLoginPage>(phone.CurrentPage);
            // Opening the manuals from there must show the generic error and leave no busy marker
            // on screen.
            var manuals = phone.Do("tap Display Owner's Manual");
            Assert.IsType<OwnersManualPage>(phone.CurrentPage);
            Assert.Contains(Resources.unknownError, manuals);
            Assert.DoesNotContain("[busy]", manuals);
        }
    }
}
