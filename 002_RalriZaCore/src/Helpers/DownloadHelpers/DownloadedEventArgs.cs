using System;
namespace RalriZa.Core.Helpers.DownloadHelpers
{
	/// <summary>
	/// Downloaded event arguments.
	/// </summary>
	public class DownloadedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DownloadedEventArgs"/>
		/// class.
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="downloadPath">Download path.</param>
		public DownloadedEventArgs (string url, string downloadPath)
		{
			// Both values are fixed at construction. The private setters keep event handlers from
			// changing what the raiser reported.
			DownloadPath = downloadPath;
			Url = url;
		}

		/// <summary>
		/// Gets the URL.
		/// </summary>
		/// <value>The URL.</value>
		public string Url { get; private set;}

		/// <summary>
		/// Gets the download path.
		/// </summary>
		/// <value>The download path.</value>
		public string DownloadPath { get; private set; }
	}
}
