/*
 * Static class that only scopes the Source enum; IDealerService.QuerySource holds one of its two
 * values.
 */
namespace RalriZa.Core.Helpers
{
    public static class DealerQuerySource
    {
        public enum Source
        {
            Service,
            Sales
        }
    }
}
