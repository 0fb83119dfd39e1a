using System.Threading.Tasks;

namespace RalriZa.Interfaces
{
	/// <summary>
	/// Scans a VIN barcode; the platform registers it with the DependencyService. Null when cancelled.
	/// </summary>
	public interface IScannerService
	{
		Task<string> Scan();
	}
}
