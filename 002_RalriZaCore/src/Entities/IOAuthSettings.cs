/*
 * Contract for OAuth client settings: every member is read-only except TokenUrl, which
 * implementations must also let callers assign.
 */
namespace RalriZa.Core.Entities
{
    public interface IOAuthSettings
    {
        string ClientId { get; }

        string Scope { get; }

        string AuthorizeUrl { get; }

        string RedirectUrl { get; }

        string Parameter { get; }

        string TokenUrl { get; set; }
    }
}
