using RalriZa.Core.Helpers;
namespace RalriZa.Core.Services
{
    /// <summary>
    /// Platform hook that returns the current orientation as one of the two OrientationType values.
    /// </summary>
    public interface IOrientation
    {
        OrientationType GetCurrentOrientation();
    }
}
