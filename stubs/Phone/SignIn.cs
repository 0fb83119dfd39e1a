// Stand-in for the phone's web sign-in with a social account (Azure AD B2C in a browser): it asks the
// token endpoint of the settings it is handed for the tokens of the phone's user.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RalriZa.Core;
using RalriZa.Core.Entities;

namespace RalriZa.Stubs.Phone
{
    public static class SignIn
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>The user's id token and refresh token, or null when the sign-in is refused.</summary>
        public static async Task<AADB2CToken> Tokens(OAuthSettings settings, string user)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["username"] = user,
                ["client_id"] = settings.ClientId,
                ["scope"] = settings.Scope,
                ["redirect_uri"] = settings.RedirectUrl,
            });
            var response = await Http.PostAsync(settings.TokenUrl, form);
            return response.IsSuccessStatusCode
                ? JsonConvert.DeserializeObject<AADB2CToken>(await response.Content.ReadAsStringAsync())
                : null;
        }
    }
}
