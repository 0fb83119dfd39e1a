/*
 * Checks HelperBase's static helpers: the two-way mappings between province, state, country and
 * gender codes and their display names, start-up rehydration of cached data, and what happens to a
 * stored refresh token when the token server fails or rejects it. The last two tests first sign a
 * user in with Harness.LaunchSignedIn, then call the helpers directly.
 */
using System.Threading.Tasks;
using MvvmCross.Platform;
using RalriZa.Core;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Services;
using Xunit;

namespace RalriZa.Tests
{
    public class HelperBaseTests
    {
        /// <summary>
        /// Holds 13 Canadian and 51 US codes, DC included; each one must round-trip through both
        /// mappings.
        /// </summary>
        private static readonly string[] Codes =
        {
            "AB", "BC", "MB", "NB", "NL", "NT", "NS", "NU", "ON", "PE", "QC", "SK", "YT",
            "AL", "AK", "AZ", "AR", "CA", "CO", "CT", "DE", "DC", "FL", "GA", "HI", "ID", "IL", "IN", "IA", "KS",
            "KY", "LA", "ME", "MD", "MA", "MI", "MN", "MS", "MO", "MT", "NE", "NV", "NH", "NJ", "NM", "NY", "NC",
            "ND", "OH", "OK", "OR", "PA", "RI", "SC", "SD", "TN", "TX", "UT", "VT", "VA", "WA", "WV", "WI", "WY",
        };

        [Fact]
        public void EveryProvinceAndStateMapsToItsNameAndBack()
        {
            foreach (var code in Codes)
            {
                // The code goes in lower-cased and the name comes back upper-cased, so the round
                // trip only holds if both lookups ignore case.
                var name = HelperBase.MapAbbreviationToFullProvinceOrState(code.ToLowerInvariant());
                Assert.False(string.IsNullOrEmpty(name), code);
                Assert.Equal(code, HelperBase.MapFullProvinceOrStateToAbbreviation(name.ToUpperInvariant()));
            }
            // An unknown code or name on either side maps to the empty string, not to null.
            Assert.Equal("", HelperBase.MapAbbreviationToFullProvinceOrState("ZZ"));
            Assert.Equal("", HelperBase.MapFullProvinceOrStateToAbbreviation("Atlantis"));
        }

        [Fact]
        public void CountryAndGenderMapToTheServerValuesAndBack()
        {
            // Country names round-trip to the three-letter server values whatever the input case;
            // MEX maps to nothing.
            Assert.Equal("USA", HelperBase.MapFullCountryToAbbreviation(HelperBase.MapAbbreviationToFullCountry("usa")));
            Assert.Equal("CAN", HelperBase.MapFullCountryToAbbreviation(HelperBase.MapAbbreviationToFullCountry("CAN")));
            Assert.Equal("", HelperBase.MapAbbreviationToFullCountry("MEX"));

            // Gender takes the server's "0" as well as names in more than one language, and
            // returns the localized resource text.
            Assert.Equal(Resources.doNotDisclose, HelperBase.GenderToSpecificLocale("0"));
            Assert.Equal(Resources.female, HelperBase.GenderToSpecificLocale("Féminin"));
            Assert.Equal(Resources.male, HelperBase.GenderToSpecificLocale("Male"));
        }

        [Fact]
        public async Task StartupRehydrationReturnsWithTheCachedCustomerAndRoadsideContactsLoaded()
        {
            Harness.LaunchSignedIn("marie", registrationComplete: true).Settle();
            var customers = Mvx.Resolve<ICustomerService>();
            var roadside = Mvx.Resolve<IRoadSideAssistanceService>();
            // With both cached values cleared, only StartupRehydration can fill them again.
            customers.User = null;
            roadside.Contacts = null;
            await HelperBase.StartupRehydration();
            Assert.NotNull(customers.User);
            Assert.NotNull(roadside.Contacts);
        }

        [Fact]
        public async Task ARefreshTokenOutlivesAnUnreachableOrFailingTokenServerButNotARejection()
        {
            // Uses a private server, because store.Expire at the end invalidates a token that
            // other tests would otherwise read.
            var (url, store) = Harness.NewServer();
            Harness.LaunchSignedIn("marie", registrationComplete: true, url).Settle();
            var token = HelperBase.SocialMediaToken;
            var refresh = token.RefreshToken;
            var oAuthSettings = Mvx.Resolve<IOAuthSettings>();
            var tokenUrl = oAuthSettings.TokenUrl;
            // Two failures are tried: a 502 gateway with an HTML body, and an address where
            // nothing answers. After each one the user must still be logged in with the same
            // persisted refresh token.
            foreach (var failing in new[] { Harness.Answering(502, "<html>bad gateway</html>"), "http://127.0.0.1:9/oauth2/v2.0/token" })
            {
                oAuthSettings.TokenUrl = failing;
                await HelperBase.TryTokenRefresh();
                Assert.True(HelperBase.IsLoggedIn());
                Assert.Equal(refresh, HelperBase.GetPersistedSMT().RefreshToken);
            }
            // A logout while a refresh waits on a failing token server.
            oAuthSettings.TokenUrl = Harness.Answering(502, "", late: true);
            // The refresh is started but not awaited, and the token is cleared while the late
            // gateway holds its answer, so the refresh must not bring the session back.
            var refreshing = HelperBase.TryTokenRefresh();
            HelperBase.SocialMediaToken = null;
            await refreshing;
            Assert.False(HelperBase.IsLoggedIn());
            // With the real token address restored and the refresh token expired on the server,
            // the rejection makes RefreshOAuthToken return false and drop the refresh token both
            // in memory and in storage.
            oAuthSettings.TokenUrl = tokenUrl;
            store.Expire(refresh);
            Assert.False(await token.RefreshOAuthToken());
            Assert.Null(token.RefreshToken);
            Assert.Null(HelperBase.GetPersistedSMT().RefreshToken);
        }
    }
}
