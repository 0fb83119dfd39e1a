/*
 * Drives the app's services straight from the Mvx container, with no pages involved, and checks
 * their callbacks, return values and what they leave on disk or on the server. Each test first
 * signs a test user in through Harness.LaunchSignedIn, sometimes against its own server from
 * Harness.NewServer, and some then call Harness.PointAt so that every request gets one canned
 * reply. CallEachWebService runs ten web calls one after another and reduces each to "name code".
 * The failure tests compare that array with EachFailedUnknown, which expects code 0 from every
 * call in the same order. Connectivity and the token URL are process-wide state that a test can
 * change for the tests after it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Platform;
using Plugin.Connectivity;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Services;
using Xunit;

namespace RalriZa.Tests
{
    /// <summary>The services as App.Initialize registers them, against the back-end stand-in.</summary>
    public class ServiceTests
    {
        /// <summary>
        /// The tests find the signed-in user's vehicle by this VIN in VehicleList, so it must be in
        /// the list the server returns.
        /// </summary>
        private const string MariesVin = "1VRAS16E2GA000303";

        [Fact]
        public async Task TheVehicleListRoundTripsThroughTheEncryptedFileAndAFreshListKeepsTheLocalMileage()
        {
            Harness.LaunchSignedIn("marie", registrationComplete: true);
            var vehicles = Mvx.Resolve<IVehicleService>();
            // Any failure string fails the test at once, so VehicleList is filled when the next
            // line runs.
            await vehicles.GetVehicleList(failure => Assert.Fail(failure));
            vehicles.VehicleList.Single(v => v.Vin == MariesVin).MileageText = "24,000 km";
            await vehicles.PersistVehicleList();

            // With the in-memory list cleared, the mileage checked next can only come from the
            // persisted file.
            vehicles.VehicleList = null;
            var rehydrated = await vehicles.RehydrateVehicleList();
            Assert.Equal("24,000 km", rehydrated.Single(v => v.Vin == MariesVin).MileageText);
            // The raw file bytes are decoded as UTF-16 and must not contain the VIN, so the list
            // is not stored as readable UTF-16 text.
            Assert.DoesNotContain(MariesVin, System.Text.Encoding.Unicode.GetString(System.IO.File.ReadAllBytes(
                Mvx.Resolve<MvvmCross.Plugins.File.IMvxFileStore>().NativePath(Constants.VehicleListJson))));

            // A fetch on top of the rehydrated list must keep the local "24,000 km" rather than
            // replace it with what the server returns.
            vehicles.VehicleList = rehydrated;
            await vehicles.GetVehicleList(failure => Assert.Fail(failure));
            Assert.Equal("24,000 km", vehicles.VehicleList.Single(v => v.Vin == MariesVin).MileageText);
        }

        [Fact]
        public async Task OfflineACallFailsWithEmptyCodeAndMessageAndSendsNothing()
        {
            var (url, _) = Harness.NewServer();
            Harness.LaunchSignedIn("marie", registrationComplete: true, serverUrl: url);
            var vehicles = Mvx.Resolve<IVehicleService>();
            var failures = new List<string>();
            // The flag is set back in the finally block, so a failed assertion does not leave
            // later tests offline.
            CrossConnectivity.Implementation.IsConnected = false;
            try
            {
                // Offline, the removal must return null, must never reach the success callback,
                // and must report through the failure callback. The code and message are joined,
                // so an empty code and an empty message give one "" entry.
                var result = await vehicles.RemoveVinOwnership(MariesVin, "D", status => Assert.Fail(status), (code, message) => failures.Add(code + message));
                Assert.Null(result);
            }
            finally
            {
                CrossConnectivity.Implementation.IsConnected = true;
            }
            Assert.Equal(new[] { "" }, failures);
            // Back online, the vehicle is still not formerly owned, which shows that the offline
            // removal sent nothing to the server.
            await vehicles.GetVehicleList(failure => Assert.Fail(failure));
            Assert.False(vehicles.VehicleList.Single(v => v.Vin == MariesVin).FormerlyOwned);
        }

        [Fact]
        public async Task AVehicleRemovedAsNoLongerOwnedComesBackFormerlyOwned()
        {
            var (url, _) = Harness.NewServer();
            Harness.LaunchSignedIn("marie", registrationComplete: true, serverUrl: url);
            var vehicles = Mvx.Resolve<IVehicleService>();
            // Here the removal has to succeed: a failure callback fails the test, and the status
            // callback is ignored.
            await vehicles.RemoveVinOwnership(MariesVin, "D", status => { }, (code, message) => Assert.Fail(message));
            await vehicles.GetVehicleList(failure => Assert.Fail(failure));
            Assert.True(vehicles.VehicleList.Single(v => v.Vin == MariesVin).FormerlyOwned);
        }

        [Fact]
        public async Task AnUnknownVinFailsValidationWithTheServersMessage()
        {
            Harness.LaunchSignedIn("marie", registrationComplete: true);
            string failure = null;
            await Mvx.Resolve<IRegistrationService>().ValidateVIN("1VRZZ99Z9ZZ999999", status => Assert.Fail(status), (code, message) => failure = code + " " + message);
            // Only the code is fixed: "SCI_0003" plus the space added above. The server's message
            // text after it is not checked.
            Assert.StartsWith("SCI_0003 ", failure);
        }

        [Fact]
        public async Task AnExpiredTokenIsRefreshedOnceAndTheCallRetried()
        {
            var (url, store) = Harness.NewServer();
            Harness.LaunchSignedIn("marie", registrationComplete: true, serverUrl: url);
            var expired = HelperBase.SocialMediaToken.Token;
            // The server store now refuses the token currently held, so the next call must refresh
            // it before it can succeed.
            store.Expire(expired);
            var users = new TaskCompletionSource<User>();
            // The callbacks feed a TaskCompletionSource. The Wait below turns a missing callback
            // into a timeout instead of a hang.
            await Mvx.Resolve<ICustomerService>().GetCustomerWithWebService(user => users.TrySetResult(user), (code, message) => users.TrySetException(new System.Exception(message)));
            Assert.Equal("Marie", (await users.Task.WaitAsync(System.TimeSpan.FromSeconds(10))).FirstName);
            // A different token afterwards shows that a refresh happened, not just a retry with
            // the old token.
            Assert.NotEqual(expired, HelperBase.SocialMediaToken.Token);
        }

        /// <summary>
        /// Every web call of the customer, dealer, recall, salutation, registration and roadside services,
        /// one after another: "name code" for each (code "ok" on success, "hangs" when the task or the
        /// callbacks stay silent).
        /// </summary>
        private static async Task<string[]> CallEachWebService()
        {
            var customer = Mvx.Resolve<ICustomerService>();
            var dealers = Mvx.Resolve<IDealerService>();
            var registration = Mvx.Resolve<IRegistrationService>();
            // Each entry takes a report callback. Success paths report "ok" and failure paths
            // report the failure code, so a call reduces to one word.
            var calls = new (string name, System.Func<System.Action<string>, Task> call)[]
            {
                ("GetCustomer", report => customer.GetCustomerWithWebService(user => report("ok"), (code, message) => report(code))),
                ("UpdateCustomer", report => customer.UpdateCustomer(new User(), status => report("ok"), (code, message) => report(code))),
                ("SendCase", report => customer.SendCustomerServiceRequest("Marie", "Roy", "H2X 1Y4", "", MariesVin, "", "", "", "", status => report("ok"), (code, message) => report(code))),
                ("GetDealer", report => dealers.GetDealer(1, list => report("ok"), (code, message) => report(code))),
                ("SetPreferredDealer", report => dealers.SetPreferredDealer(MariesVin, "1", "1", status => report("ok"), (code, message) => report(code))),
                ("GetRecalls", report => Mvx.Resolve<IRecallService>().GetRecallsWithWebService(MariesVin, list => report("ok"), (code, message) => report(code))),
                ("GetSalutations", report => Mvx.Resolve<ISalutationService>().GetSalutationsWithWebService(list => report("ok"), (code, message) => report(code))),
                ("ValidateVIN", report => registration.ValidateVIN(MariesVin, status => report("ok"), (code, message) => report(code))),
                ("ValidateKeyCode", report => registration.ValidateKeyCode(MariesVin, "1234", status => report("ok"), (code, message) => report(code))),
                ("GetContacts", report => Mvx.Resolve<IRoadSideAssistanceService>().GetContactsWithWebService(contacts => report("ok"), (code, message) => report(code))),
            };
            var outcomes = new List<string>();
            foreach (var (name, call) in calls)
            {
                // Continuations run asynchronously, so this loop does not resume inside the
                // service's callback on the service's thread.
                var outcome = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                try
                {
                    // A leaked throttle slot holds the thread that asks for a request, so each call runs off this one.
                    await Task.Run(() => call(code => outcome.TrySetResult(code))).WaitAsync(System.TimeSpan.FromSeconds(10));
                    // Two separate ten-second limits apply: one on the call's task and one on the
                    // first report. TrySetResult keeps only the first report. Either timeout
                    // throws TimeoutException and records "hangs".
                    outcomes.Add(name + " " + await outcome.Task.WaitAsync(System.TimeSpan.FromSeconds(10)));
                }
                catch (System.TimeoutException)
                {
                    outcomes.Add(name + " hangs");
                }
            }
            return outcomes.ToArray();
        }

        /// <summary>
        /// The names must stay in the same order as the calls array, because Assert.Equal compares
        /// the arrays element by element. "0" is the code that every call must report here.
        /// </summary>
        private static string[] EachFailedUnknown() =>
            new[] { "GetCustomer", "UpdateCustomer", "SendCase", "GetDealer", "SetPreferredDealer", "GetRecalls", "GetSalutations", "ValidateVIN", "ValidateKeyCode", "GetContacts" }
                .Select(name => name + " 0").ToArray();

        [Fact]
        public async Task AReplyThatIsNotJsonFailsEveryCallAndFreesItsThrottleSlot()
        {
            Harness.LaunchSignedIn("marie", registrationComplete: true);
            // A non-JSON body must fail every call with code 0, both on 200 and on 502. The second
            // pass repeats all ten calls after the first, so a call that stays stuck after the
            // first pass would show up there as "hangs".
            foreach (var status in new[] { 200, 502 })
            {
                Harness.PointAt(Harness.Answering(status, "<html>bad gateway</html>"));
                Assert.Equal(EachFailedUnknown(), await CallEachWebService());
            }
        }

        [Fact]
        public async Task AnErrorReplyWithoutAnErrorObjectFailsEveryCall()
        {
            Harness.LaunchSignedIn("marie", registrationComplete: true);
            // A 400 whose JSON has no error object must still end each call in a failure with code
            // 0.
            Harness.PointAt(Harness.Answering(400, "{}"));
            Assert.Equal(EachFailedUnknown(), await CallEachWebService());
        }

        [Fact]
        public async Task ACallStillRefusedAfterATokenRefreshFailsInsteadOfRetryingAgain()
        {
            Harness.LaunchSignedIn("marie", registrationComplete: true);
            // A 401 is refreshed once and then refused again, so each call has to stop with code 0
            // rather than loop.
            Harness.PointAt(Harness.Answering(401, "{}"));
            Assert.Equal(EachFailedUnknown(), await CallEachWebService());

            // An update refused with SCI_0000 is refreshed and retried once, so it reports two failures and stops.
            Harness.PointAt(Harness.Answering(400, "{\"error\":{\"id\":\"SCI_0000\",\"error\":\"expired\",\"description\":\"expired\"}}"));
            var failures = 0;
            // The failure callback can run on another thread, so the count is incremented with
            // Interlocked.
            await Mvx.Resolve<ICustomerService>().UpdateCustomer(new User(), status => { }, (code, message) => Interlocked.Increment(ref failures));
            // The pause gives any further retry time to report, so a count above 2 would be
            // caught.
            await Task.Delay(1000);
            Assert.Equal(2, failures);
        }

        [Fact]
        public async Task ARefreshThatFailsEndsEveryCallInAFailure()
        {
            Harness.LaunchSignedIn("marie", registrationComplete: true);
            Harness.PointAt(Harness.Answering(401, "{}"));
            // The token endpoint itself now refuses, so the refresh fails. Each call must still
            // end in a code-0 failure instead of waiting on the refresh.
            AzureADB2CAuthenticator.Instance.OAuthSettings.TokenUrl = Harness.Answering(400, "{\"error\":\"invalid_grant\"}");
            Assert.Equal(EachFailedUnknown(), await CallEachWebService());
        }
    }
}
