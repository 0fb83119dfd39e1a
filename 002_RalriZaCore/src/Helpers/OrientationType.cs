/*
 * Two-value enum returned by IOrientation; Portrait is the default, 0, for any uninitialized
 * field.
 */
namespace RalriZa.Core.Helpers
{
    public enum OrientationType
    {
        Portrait,
        Landscape
    }
}
