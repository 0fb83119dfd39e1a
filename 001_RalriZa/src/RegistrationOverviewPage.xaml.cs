/*
 * Code-behind for a Forms page that only builds its XAML layout.
 */
using Xamarin.Forms;

namespace RalriZa
{
	public partial class RegistrationOverviewPage : ContentPage
	{
		public RegistrationOverviewPage()
		{
			InitializeComponent();
		}
	}
}
