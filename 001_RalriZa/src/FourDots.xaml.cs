/*
 * A content view whose code does nothing beyond loading its markup.
 */
using Xamarin.Forms;

namespace RalriZa
{
	public partial class FourDots : ContentView
	{
		public FourDots ()
		{
			InitializeComponent ();
		}
	}
}
