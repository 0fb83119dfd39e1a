/*
 * A registration page that sets iOS-only top padding and hides the navigation bar each time it
 * appears.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;

namespace RalriZa
{
	public partial class RegistrationStep1Page : ContentPage
	{
		public RegistrationStep1Page ()
		{
			InitializeComponent ();
			// Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so only
			// iOS gets the 20-unit top inset.
			Padding = Device.OnPlatform (new Thickness (0, 20, 0, 0), new Thickness (0), new Thickness (0));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();
			NavigationPage.SetHasNavigationBar (this, false);
		}
	}
}
