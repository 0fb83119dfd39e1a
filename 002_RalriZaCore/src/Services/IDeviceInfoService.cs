/*
 * Contract for shared screen dimensions, both held as doubles that callers can read and set.
 */
namespace RalriZa.Core.Services
{
    public interface IDeviceInfoService
    {
        double ScreenHeight { get; set; }

        double ScreenWidth { get; set; }
    }
}
