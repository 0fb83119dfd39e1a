/*
 * Holds the OAuth client settings: client id, scope, authorize and redirect URLs, and an optional
 * extra parameter. These are fixed at construction, while TokenUrl stays publicly settable
 * afterwards. The two constructors differ only in Parameter, which stays null when the
 * four-argument one is used.
 */
namespace RalriZa.Core.Entities
{
    public class OAuthSettings : IOAuthSettings
    {
        public OAuthSettings(string clientId, string scope, string authorizeUrl, string redirectUrl)
        {
            ClientId = clientId;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl;
        }
        public OAuthSettings(string clientId, string scope, string authorizeUrl, string redirectUrl, string parameter)
        {
            ClientId = clientId;
            Scope = scope;
            RedirectUrl = redirectUrl;
            AuthorizeUrl = authorizeUrl;
            Parameter = parameter;
        }
        public string ClientId { get; private set; }           // get the Client Id
        public string Scope { get; private set; }
        public string AuthorizeUrl { get; private set; }       // get the Authorization url
        public string RedirectUrl { get; private set; }        // get the redirect url
        public string Parameter { get; private set; }
        /// <summary>
        /// Neither constructor sets this, so it is null until a caller assigns it.
        /// </summary>
        public string TokenUrl { get; set; }                   // URI for requesting and refreshing tokens
    }
}
