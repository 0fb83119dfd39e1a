using RalriZa.Core;
using RalriZa.Core.Helpers;
using Xunit;

namespace RalriZa.Tests
{
    public class HelperBaseTests
    {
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
                var name = HelperBase.MapAbbreviationToFullProvinceOrState(code.ToLowerInvariant());
                Assert.False(string.IsNullOrEmpty(name), code);
                Assert.Equal(code, HelperBase.MapFullProvinceOrStateToAbbreviation(name.ToUpperInvariant()));
            }
            Assert.Equal("", HelperBase.MapAbbreviationToFullProvinceOrState("ZZ"));
            Assert.Equal("", HelperBase.MapFullProvinceOrStateToAbbreviation("Atlantis"));
        }

        [Fact]
        public void CountryAndGenderMapToTheServerValuesAndBack()
        {
            Assert.Equal("USA", HelperBase.MapFullCountryToAbbreviation(HelperBase.MapAbbreviationToFullCountry("usa")));
            Assert.Equal("CAN", HelperBase.MapFullCountryToAbbreviation(HelperBase.MapAbbreviationToFullCountry("CAN")));
            Assert.Equal("", HelperBase.MapAbbreviationToFullCountry("MEX"));

            Assert.Equal(Resources.doNotDisclose, HelperBase.GenderToSpecificLocale("0"));
            Assert.Equal(Resources.female, HelperBase.GenderToSpecificLocale("Féminin"));
            Assert.Equal(Resources.male, HelperBase.GenderToSpecificLocale("Male"));
        }
    }
}
