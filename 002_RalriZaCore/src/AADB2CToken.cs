/*
 * Holds the fields of a token response as settable strings behind a parameterless constructor; the
 * expiry fields are strings too, so callers must parse them before any time comparison.
 */
namespace RalriZa.Core
{
    public class AADB2CToken
    {
        public AADB2CToken()
        {
        }

        public string not_before { get; set; }

        public string token_type { get; set; }

        public string id_token { get; set; }

        public string scope { get; set; }

        public string id_token_expires_in { get; set; }

        public string profile_info { get; set; }

        public string refresh_token { get; set; }

        public string refresh_token_expires_in { get; set; }
    }
}
