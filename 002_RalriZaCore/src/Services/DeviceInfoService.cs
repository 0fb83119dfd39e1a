/*
 * Plain settable store for screen height and width; both stay 0 until a caller assigns them.
 */
namespace RalriZa.Core.Services
{
    public class DeviceInfoService : IDeviceInfoService
    {
        public DeviceInfoService()
        {
        }

        public double ScreenHeight { get; set; }

        public double ScreenWidth { get; set; }
    }
}
