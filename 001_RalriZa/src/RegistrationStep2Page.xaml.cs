/*
 * A registration page that pads the top on iOS, hides the navigation bar when it appears, and
 * swallows the hardware back button.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;

namespace RalriZa
{
	public partial class RegistrationStep2Page : ContentPage
	{
		public RegistrationStep2Page ()
		{
			InitializeComponent ();
			Padding = Device.OnPlatform (new Thickness (0, 20, 0, 0), new Thickness (0), new Thickness (0));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();
			NavigationPage.SetHasNavigationBar (this, false);
		}

		/// <summary>
		/// Returning true marks the press as handled, so the platform never navigates back from
		/// this page.
		/// </summary>
		protected override bool OnBackButtonPressed ()
		{
			return true;
		}
	}
}
