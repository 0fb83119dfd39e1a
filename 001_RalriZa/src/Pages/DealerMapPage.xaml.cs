/*
 * Hides its navigation bar each time it appears and pads its top by 20 units on iOS only.
 */
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriZa.Pages
{
	public partial class DealerMapPage : ContentPage
	{
		public DealerMapPage()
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
