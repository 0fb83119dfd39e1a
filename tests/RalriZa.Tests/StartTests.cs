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
            var phone = Harness.LaunchSignedIn("marie", registrationComplete: true);
            Assert.IsType<HomeScreenPage>(phone.CurrentPage);
            Assert.Contains("Marie!", phone.Settle());
        }

        [Fact]
        public void ARegisteredUserWithoutATokenGetsTheReturningUserScreen()
        {
            var folder = Harness.LaunchSignedIn("marie", registrationComplete: true).DataFolder;
            HelperBase.SocialMediaToken = null;
            var phone = Harness.Launch(folder);
            Assert.IsType<Pages.ReturningUserLoginPage>(phone.CurrentPage);
        }

        [Fact]
        public void AStaleTokenWithoutRegistrationIsDroppedAndSendsTheUserToLogin()
        {
            var phone = Harness.LaunchSignedIn("alice", registrationComplete: false);
            Assert.IsType<LoginPage>(phone.CurrentPage);
            Assert.Null(HelperBase.SocialMediaToken);
        }
    }
}
