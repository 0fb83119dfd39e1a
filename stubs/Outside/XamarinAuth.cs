// Stand-in for Xamarin.Auth's WebUtilities: application/x-www-form-urlencoded encoding.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Auth
{
    public static class WebUtilities
    {
        public static string FormEncode(IDictionary<string, string> inputs)
        {
            return string.Join("&", inputs.Select(pair =>
                System.Uri.EscapeDataString(pair.Key) + "=" + System.Uri.EscapeDataString(pair.Value ?? string.Empty)));
        }
    }
}
