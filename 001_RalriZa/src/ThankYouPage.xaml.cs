/*
 * At runtime this page only hides the navigation bar when it appears and applies a 20-unit top
 * padding on iOS.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriZa
{
	public partial class ThankYouPage : ContentPage
	{
		public ThankYouPage()
		{
			InitializeComponent();
			Padding = Device.OnPlatform(new Thickness(0, 20, 0, 0), new Thickness(0), new Thickness(0));
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			NavigationPage.SetHasNavigationBar(this, false);

		}
	}
}
