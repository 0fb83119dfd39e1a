/*
 * A registration page that adds 20 units of top padding on iOS only and hides the navigation bar
 * each time it appears.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;

namespace RalriZa
{
	public partial class RegistrationStep3CannotBarcodePage : ContentPage
	{
		public RegistrationStep3CannotBarcodePage ()
		{
			InitializeComponent ();
			Padding = Device.OnPlatform(new Thickness (0,20,0,0), new Thickness(0), new Thickness(0));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();
			NavigationPage.SetHasNavigationBar(this,false);
		}

	}
}
