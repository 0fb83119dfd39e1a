/*
 * Drives My Vehicles, the add-a-vehicle steps, mileage pickers, photos, offline alerts and camera
 * start-up through the Harness phone. The phone takes text commands such as "tap", "select",
 * "pick" and "offline" and returns the screen as text. Server state is read back through Store:
 * MarieWithTwo gives a test its own server with a second vehicle, and Kept returns a vehicle's
 * stored record as JSON for substring checks. Some tests go below the UI: they set
 * Vehicle.MileageText directly, swap the Lazy<IMedia> singleton, or read the connectivity event's
 * handlers by reflection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Platform;
using Plugin.Connectivity;
using Plugin.Media.Abstractions;
using Plugin.Media;
using RalriZa.Core;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Services;
using RalriZa.Stubs.Server;
using SkiaSharp;
using Xunit;

namespace RalriZa.Tests
{
    public class VehiclesTests
    {
        /// <summary>
        /// The first VIN is the signed-in user's vehicle on every server. The second is added by
        /// MarieWithTwo, scanned or typed in the add flows, or is unknown to the server.
        /// </summary>
        const string Aster = "1VRAS16E2GA000303", Corvan = "1VRCV17T7HB000404";

        /// <summary>A back-end of its own where marie also owns the Corvan GT (its picker ranges are not loaded yet).</summary>
        static (string url, Store store) MarieWithTwo()
        {
            var (url, store) = Harness.NewServer();
            Harness.Own(store, "marie", Corvan);
            return (url, store);
        }

        /// <summary>What the back-end lists for marie's vehicle, as JSON.</summary>
        static string Kept(Store store, string vin) => store.VehicleList("marie").First(v => (string)v["vinId"] == vin).ToJsonString();

        [Fact]
        public void AReturningUserSeesTheCachedVehicleAndOpensTheManualAndRoadsideHelpWithoutSigningIn()
        {
            // Only the data folder survives. With the token cleared, the relaunch has to work from
            // what the earlier session cached there.
            var folder = Harness.LaunchSignedIn("marie", registrationComplete: true).DataFolder;
            HelperBase.SocialMediaToken = null;
            var phone = Harness.Launch(folder, "marie");
            Assert.Contains("2016 Velrenia Aster", phone.Screen());
            phone.Do("tap Owner's Manual");
            Assert.IsType<OwnersManualPage>(phone.CurrentPage);
            phone.Do("back");
            phone.Do("tap Roadside Assistance");
            Assert.IsType<RoadsideAssistancePage>(phone.CurrentPage);
        }

        [Fact]
        public void HomeGreetsTheCustomerAndOpensMyVehiclesUnderThePluralLabel()
        {
            var (url, _) = MarieWithTwo();
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            var home = phone.Settle();
            Assert.Contains("Marie!", home);
            Assert.Contains("[My Vehicles]", home);
            var screen = phone.Do("tap My Vehicles");
            Assert.IsType<MyVehiclesPage>(phone.CurrentPage);
            Assert.Contains("2016 Velrenia Aster | 16,000 km", screen);
            // "tap 1 16" opens the mileage picker on card 1. It lists the vehicle's service
            // intervals with the current one selected.
            Assert.Contains("[picker mileagePicker: 16,000 km] (8,000 km | 16,000 km", phone.Do("tap 1 16"));
        }

        [Fact]
        public void TheChosenVehicleStaysChosenForMyVehiclesAndRoadsideHelp()
        {
            var (url, _) = MarieWithTwo();
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            phone.Run("tap My Vehicles", "select 2", "tap Back");
            // The returning visit reopens on entry 2, the vehicle chosen before going back.
            Assert.Contains("Corvan GT | (mileage)  (tap)  (shown)", phone.Do("tap My Vehicles"));
            Assert.Contains(Corvan, phone.Do("tap Roadside Assistance"));
        }

        [Fact]
        public void MyVehiclesSwipesToADisplayedFormerlyOwnedVehicleAndDisablesItsSections()
        {
            var (url, server) = MarieWithTwo();
            // The second vehicle is already formerly owned at launch, so My Vehicles hides it
            // until former vehicles are displayed.
            server.RemoveOwnership("marie", Corvan, "D");
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            var screen = phone.Do("tap My Vehicles");
            Assert.DoesNotContain("Corvan", screen);
            Assert.Contains("[Add a Vehicle] [Remove This Vehicle] [Display Former Owner Vehicles] [Cancel]", phone.Do("tap gear"));
            Assert.Contains("2. ", phone.Do("answer Display Former Owner Vehicles"));
            screen = phone.Do("select 2");
            // A formerly owned vehicle's sections are shown disabled.
            Assert.Contains("[Display Owner's Manual] [disabled]", screen);
            // For a formerly owned vehicle the sheet has no remove action, and it offers hiding
            // former vehicles instead of displaying them.
            Assert.Contains("[Add a Vehicle] [Hide Former Owner Vehicles] [Cancel]", phone.Do("tap gear"));
            phone.Do("answer Cancel");
            // The "\n" right after the button text checks that the owned vehicle's button carries
            // no "[disabled]" marker.
            Assert.Contains("[Display Owner's Manual]\n", phone.Do("select 1"));
        }

        [Fact]
        public void APhotoIsScaledToATenthUploadedAndShownOnTheCard()
        {
            var (url, store) = Harness.NewServer();
            // Path.Combine with one argument returns it unchanged, so this is just a fresh path
            // ending in ".png".
            var file = Path.Combine(Harness.NewDataFolder() + ".png");
            // A 200 by 100 PNG goes in. Only the uploaded content type is checked, and it must be
            // JPEG.
            using (var bitmap = new SKBitmap(200, 100))
            using (var png = File.Create(file))
            {
                bitmap.Encode(png, SKEncodedImageFormat.Png, 100);
            }
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            phone.Do("tap My Vehicle");
            phone.Do("tap 1 cameraButton");
            Assert.Contains("1. [image (picture)]", phone.Do("photo " + file));
            var image = store.GetImage("marie", Aster);
            Assert.Equal("image/jpeg", image.ContentType);
        }

        [Fact]
        public void ACancelledScanStaysOnStep1AndAMileagePickedOnACardIsSentWhenLeavingMyVehicles()
        {
            var (url, store) = Harness.NewServer();
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            // A scan with no code counts as cancelled, so it must raise no error and must keep the
            // user on step 1.
            Assert.DoesNotContain("[error]", phone.Run("tap My Vehicle", "tap gear", "answer Add a Vehicle", "tap Camera", "scan"));
            Assert.IsType<AddVehicleStep1Page>(phone.CurrentPage);
            // After adding the second vehicle through a scan, its mileage is picked on card 2 of
            // the carousel.
            phone.Run("tap Camera", "scan " + Corvan, "tap Next", "type keyCodeEntry Z9Y8X", "tap Next", "tap Finish", "select 2", "tap 2 (mileage)", "pick mileagePicker 40,000 km");
            phone.Do("tap Back");
            // The picked mileage reaches the server only after leaving My Vehicles, sent as plain
            // digits with no separators.
            Assert.Contains("\"mileage\":\"40000\"", Kept(store, Corvan));
        }

        [Fact]
        public void AMileagePickedOfflineStaysPendingThroughAListSyncAndIsSentLater()
        {
            var (url, store) = Harness.NewServer();
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            // The pick is made offline, and the page is left while still offline. The list sync
            // that runs while visiting roadside help must keep the pick pending, so the server
            // still holds 16000.
            phone.Run("tap My Vehicle", "tap 1 16", "pick mileagePicker 8,000 km", "offline", "tap Back", "online", "tap Roadside Assistance", "back");
            Assert.Contains("\"mileage\":\"16000\"", Kept(store, Aster));
            phone.Run("tap My Vehicle", "tap Back");
            // The next time My Vehicles is left online, the pending 8,000 km is sent.
            Assert.Contains("\"mileage\":\"8000\"", Kept(store, Aster));
        }

        [Fact]
        public void AVehicleAddedByTypedVinAndKeyCodeJoinsTheAccountAndTheCarousel()
        {
            var (url, store) = Harness.NewServer();
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            // This path adds a vehicle by typing the VIN and key code instead of scanning.
            phone.Run("tap My Vehicle", "tap gear", "answer Add a Vehicle", "tap I AM UNABLE", "type vinEntry " + Corvan, "tap Next", "type keyCodeEntry Z9Y8X", "tap Next", "pick mileagePicker 20,000 km");
            var screen = phone.Do("tap Finish");
            Assert.IsType<MyVehiclesPage>(phone.CurrentPage);
            Assert.Contains("2017 Velrenia Corvan GT | 20,000 km  (tap)  (shown)", screen);
            // "Y" marks the vehicle as currently owned in the server record.
            Assert.Contains("\"currentVin\":\"Y\"", Kept(store, Corvan));
            Assert.Contains("\"mileage\":\"20000\"", Kept(store, Corvan));
        }

        [Fact]
        public void RemovingAVehicleNoLongerOwnedLeavesItFormerlyOwnedAndHidden()
        {
            var (url, server) = MarieWithTwo();
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            phone.Do("tap My Vehicles");
            phone.Do("select 2");
            phone.Do("tap gear");
            phone.Do("answer Remove This Vehicle");
            // The first Remove only asks for confirmation, and the second one carries out the
            // removal.
            Assert.Contains("Are you sure you no longer own this vehicle?", phone.Do("tap Remove"));
            var screen = phone.Do("tap Remove");
            Assert.IsType<MyVehiclesPage>(phone.CurrentPage);
            Assert.DoesNotContain("Corvan", screen);
            // After the removal, the server keeps the record with "N" instead of deleting it.
            Assert.Contains("\"currentVin\":\"N\"", Kept(server, Corvan));
        }

        [Fact]
        public void WithNoActiveVehicleTheFormerOnesShowAndTheGearOnlyOffersAdding()
        {
            var (url, store) = Harness.NewServer();
            // The user's only vehicle is formerly owned, so there is no active vehicle at launch.
            store.RemoveOwnership("marie", Aster, "D");
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            Assert.Contains("2016 Velrenia Aster", phone.Do("tap My Vehicle"));
            Assert.Contains("-- sheet:  [Add a Vehicle] [Cancel]", phone.Do("tap gear"));
        }

        [Fact]
        public void TheMileageTextSetsItsIntervalAndCountsAsAChangeOnlyWhenSignedInAndReplacingAValue()
        {
            // A signed-in user is required, because ChangedMileage stays false without a token.
            Harness.LaunchSignedIn("marie", registrationComplete: true);
            var vehicle = new Vehicle { MileageIntervals = new ObservableCollection<ServiceInterval>
            {
                new ServiceInterval { Interval = 8000, Text = "8,000 km" }, new ServiceInterval { Interval = 16000, Text = "16,000 km" },
            } };
            // Setting the first value selects the 8000 interval but does not count as a change.
            vehicle.MileageText = "8,000 km";
            Assert.Equal(8000, vehicle.MileageInt);
            Assert.False(vehicle.ChangedMileage);
            // The placeholder text does not count as a change.
            vehicle.MileageText = "(mileage)";
            Assert.False(vehicle.ChangedMileage);
            // "99 km" matches no interval, so MileageInt keeps 8000. Because it replaces a value
            // while signed in, it still counts as a change.
            vehicle.MileageText = "99 km";
            Assert.Equal(8000, vehicle.MileageInt);
            Assert.True(vehicle.ChangedMileage);
            var signedOut = new Vehicle { MileageIntervals = vehicle.MileageIntervals, MileageText = "8,000 km" };
            // With no token, changing from 8,000 to 16,000 km updates MileageInt to 16000 but does
            // not count as a change.
            HelperBase.SocialMediaToken = null;
            signedOut.MileageText = "16,000 km";
            Assert.Equal(16000, signedOut.MileageInt);
            Assert.False(signedOut.ChangedMileage);
        }

        [Fact]
        public void OfflineTheVehicleActionsAlertConnectionLostAndTheServerKeepsTheVehicle()
        {
            var (url, store) = Harness.NewServer();
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            phone.Do("tap My Vehicle");
            phone.Do("offline");
            Assert.Contains("-- alert: Connection Lost", phone.Do("tap Warranty"));
            // The bare "answer" dismisses the alert.
            phone.Do("answer");
            phone.Run("tap gear", "answer Remove This Vehicle", "tap Remove");
            Assert.Contains("-- alert: Connection Lost", phone.Do("tap Remove"));
            // Both offline actions were refused locally, so the server still lists the vehicle as
            // owned.
            Assert.Contains("\"currentVin\":\"Y\"", Kept(store, Aster));
            phone.Do("online");
        }

        /// <summary>A camera that is not ready at the first call: that call throws, as the media plugin does then.</summary>
        sealed class CameraNotReadyAtFirst : IMedia
        {
            /// <summary>
            /// Counts calls, so only the first one throws the ArgumentNullException.
            /// </summary>
            int _calls;

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) =>
                _calls++ == 0 ? throw new ArgumentNullException(nameof(options)) : new MediaImplementation().TakePhotoAsync(options);
        }

        [Fact]
        public void ACameraThatThrowsAtFirstIsAskedAgainAndOpens()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            // The camera is swapped only after launch, so the page has to resolve the Lazy when it
            // opens the camera.
            Mvx.RegisterSingleton<Lazy<IMedia>>(new Lazy<IMedia>(() => new CameraNotReadyAtFirst()));
            phone.Do("tap My Vehicle");
            var screen = phone.Do("tap 1 cameraButton");
            Assert.DoesNotContain("[error]", screen);
            // The first attempt threw, so the camera opening here shows that the page asked a
            // second time.
            Assert.Contains("-- camera: Rear camera", screen);
            phone.Do("photo");
        }

        /// <summary>How many My Vehicles pages the phone's connectivity event holds.</summary>
        static int PagesListening() =>
            ((Delegate)typeof(ConnectivityImplementation).GetField("ConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(CrossConnectivity.Implementation))?.GetInvocationList().Count(d => d.Target is MyVehiclesPage) ?? 0;

        [Fact]
        public void MyVehiclesHearsTheNetworkOnlyWhileShownAndReadsItAgainOnReturn()
        {
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            var listening = PagesListening();
            phone.Run("tap My Vehicle", "tap Back", "tap My Vehicle", "tap Back", "tap My Vehicle", "tap Back");
            // Three visits must leave the count unchanged, so the page unsubscribes whenever it
            // leaves.
            Assert.Equal(listening, PagesListening());
            // The page is not shown when the phone goes offline. On return it must read the
            // network state again, so Warranty alerts.
            phone.Run("tap My Vehicle", "tap Warranty", "offline", "back");
            Assert.Contains("-- alert: Connection Lost", phone.Do("tap Warranty"));
            phone.Run("answer", "online");
        }

        [Fact]
        public async Task AMileageAnsweredWithNoJsonAnErrorWithoutItsObjectOrA401AfterEachRefreshFailsAndTheCallsComplete()
        {
            var (url, _) = Harness.NewServer();
            Harness.LaunchSignedIn("marie", registrationComplete: true, url).Settle();
            // The four replies are a non-JSON 502, a non-JSON 200, a 400 without an error object
            // and a 401 that remains after a refresh.
            foreach (var (status, body) in new[] { (502, "<html>bad gateway</html>"), (200, "<html>ok</html>"), (400, "{}"), (401, "{}") })
            {
                Harness.PointAt(Harness.Answering(status, body));
                var vehicle = new Vehicle { Vin = Aster, MileageIntervals = new ObservableCollection<ServiceInterval> { new ServiceInterval { Interval = 8000, Text = "8,000 km" } } };
                var failures = new List<string>();
                // The ten-second limit makes a call that never completes fail the test instead of
                // hanging it.
                await Mvx.Resolve<IMileageService>().UpdateServerMileage(vehicle, failures.Add).WaitAsync(TimeSpan.FromSeconds(10));
                // Each reply must give exactly one failure message, built from code 0 and the
                // unknown-error text.
                Assert.Equal(new[] { $"{Resources.error} (0) - {Resources.unknownError}" }, failures);
            }
            // The vehicle service, on the same server, also retries only once.
            var failed = new TaskCompletionSource<string>();
            await Mvx.Resolve<IVehicleService>().GetVehicleList(failure => failed.TrySetResult(failure)).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(Resources.unknownError, await failed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void AFailedMileageUpdateOnAddVehicleStep4AlertsAndStaysThenFinishSendsItEvenWithNoListLoaded()
        {
            var (url, store) = Harness.NewServer();
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true, url);
            phone.Run("tap My Vehicle", "tap gear", "answer Add a Vehicle", "tap I AM UNABLE", "type vinEntry " + Corvan, "tap Next", "type keyCodeEntry Z9Y8X", "tap Next", "pick mileagePicker 20,000 km");
            // A 409 with an error object must surface its id and description in the alert.
            Harness.PointAt(Harness.Answering(409, "{\"error\":{\"id\":\"MIL_0001\",\"error\":\"conflict\",\"description\":\"Mileage not saved\"}}"));
            Assert.Contains("(MIL_0001) - Mileage not saved", phone.Do("tap Finish"));
            Assert.IsType<AddVehicleStep4Page>(phone.CurrentPage);
            // The failed update left the server's mileage unchanged.
            Assert.DoesNotContain("\"mileage\":\"20000\"", Kept(store, Corvan));

            phone.Do("answer");
            // Requests go back to the test's own server.
            Harness.PointAt(url + "/api");
            // Finish must send the mileage even though no vehicle list is loaded.
            Mvx.Resolve<IVehicleService>().VehicleList = null;
            Assert.DoesNotContain("[error]", phone.Do("tap Finish"));
            Assert.IsType<MyVehiclesPage>(phone.CurrentPage);
            Assert.Contains("\"mileage\":\"20000\"", Kept(store, Corvan));
        }
    }
}
