namespace RalriZa.Core.Helpers
{
	/// <summary>
	/// Device helper.
	/// </summary>

	public static class DeviceHelper
	{

		/// <summary>
		/// Starts empty rather than null and stays empty until a caller sets it.
		/// </summary>
		static string _deviceName = string.Empty;

		/// <summary>
		/// Gets or sets the name of the device.
		/// </summary>
		/// <value>The name of the device.</value>
		public static string DeviceName{
			get { return _deviceName; }
			set { _deviceName = value; }
		}

	}
}
