/*
 * Code-behind for a Forms page that only builds its XAML layout.
 */
using Xamarin.Forms;

namespace RalriZa
{
	public partial class AddVehicleStep2aPage : ContentPage
	{
		public AddVehicleStep2aPage()
		{
			InitializeComponent();
		}
	}
}
