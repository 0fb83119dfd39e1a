using System.Collections.Generic;
using System.Linq;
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
        private const string MariesVin = "1VRAS16E2GA000303";

        [Fact]
        public async Task TheVehicleListRoundTripsThroughTheEncryptedFileAndAFreshListKeepsTheLocalMileage()
        {
            Harness.LaunchSignedIn("marie", registrationComplete: true);
            var vehicles = Mvx.Resolve<IVehicleService>();
            await vehicles.GetVehicleList(failure => Assert.Fail(failure));
            vehicles.VehicleList.Single(v => v.Vin == MariesVin).MileageText = "24,000 km";
            await vehicles.PersistVehicleList();

            vehicles.VehicleList = null;
            var rehydrated = await vehicles.RehydrateVehicleList();
            Assert.Equal("24,000 km", rehydrated.Single(v => v.Vin == MariesVin).MileageText);
            Assert.DoesNotContain(MariesVin, System.Text.Encoding.Unicode.GetString(System.IO.File.ReadAllBytes(
                Mvx.Resolve<MvvmCross.Plugins.File.IMvxFileStore>().NativePath(Constants.VehicleListJson))));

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
            CrossConnectivity.Implementation.IsConnected = false;
            try
            {
                var result = await vehicles.RemoveVinOwnership(MariesVin, "D", status => Assert.Fail(status), (code, message) => failures.Add(code + message));
                Assert.Null(result);
            }
            finally
            {
                CrossConnectivity.Implementation.IsConnected = true;
            }
            Assert.Equal(new[] { "" }, failures);
            await vehicles.GetVehicleList(failure => Assert.Fail(failure));
            Assert.False(vehicles.VehicleList.Single(v => v.Vin == MariesVin).FormerlyOwned);
        }

        [Fact]
        public async Task AVehicleRemovedAsNoLongerOwnedComesBackFormerlyOwned()
        {
            var (url, _) = Harness.NewServer();
            Harness.LaunchSignedIn("marie", registrationComplete: true, serverUrl: url);
            var vehicles = Mvx.Resolve<IVehicleService>();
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
            Assert.StartsWith("SCI_0003 ", failure);
        }

        [Fact]
        public async Task AnExpiredTokenIsRefreshedOnceAndTheCallRetried()
        {
            var (url, store) = Harness.NewServer();
            Harness.LaunchSignedIn("marie", registrationComplete: true, serverUrl: url);
            var expired = HelperBase.SocialMediaToken.Token;
            store.Expire(expired);
            var users = new TaskCompletionSource<User>();
            await Mvx.Resolve<ICustomerService>().GetCustomerWithWebService(user => users.TrySetResult(user), (code, message) => users.TrySetException(new System.Exception(message)));
            Assert.Equal("Marie", (await users.Task.WaitAsync(System.TimeSpan.FromSeconds(10))).FirstName);
            Assert.NotEqual(expired, HelperBase.SocialMediaToken.Token);
        }
    }
}
