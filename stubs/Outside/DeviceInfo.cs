// Stand-in for Acr.DeviceInfo: the app's locale, taken from the current culture.
using System.Globalization;

namespace Acr.DeviceInfo
{
    public interface IApp
    {
        /// <summary>Like "en-US".</summary>
        string LocaleString { get; }

        CultureInfo Locale { get; }
    }

    public static class DeviceInfo
    {
        public static IApp App { get; set; } = new AppImplementation();
    }

    public class AppImplementation : IApp
    {
        private const string Fallback = "en-US";

        // The invariant culture has no name; a phone always has a locale, so it reads as en-US.
        public string LocaleString
        {
            get
            {
                var name = CultureInfo.CurrentCulture.Name;
                return string.IsNullOrEmpty(name) ? Fallback : name.Replace('_', '-');
            }
        }

        public CultureInfo Locale
        {
            get
            {
                var current = CultureInfo.CurrentCulture;
                if (!string.IsNullOrEmpty(current.Name))
                {
                    return current;
                }
                try
                {
                    return new CultureInfo(Fallback);
                }
                catch (CultureNotFoundException)
                {
                    return current;
                }
            }
        }
    }
}
