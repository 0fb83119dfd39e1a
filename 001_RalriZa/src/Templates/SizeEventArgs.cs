/*
 * Event data carrying a height and width, set by the constructor and still publicly writable
 * afterwards.
 */
using Xamarin.Forms;
using RalriZa.Core.Services;

using RalriZa.Core.Helpers;
using RalriZa.Core.Entities;


namespace RalriZa.Templates
{
	public class SizeEventArgs : System.EventArgs
	{
		public SizeEventArgs(double height, double width)
		{
			Height = height;
			Width = width;
		}

		public double Height { get; set; }

		public double Width { get; set; }

	}
}
