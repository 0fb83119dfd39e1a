/*
 * A registration page that gives iOS a 20-unit top inset, with none on Android or Windows Phone,
 * and hides the navigation bar whenever it appears.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;

namespace RalriZa
{
	public partial class RegistrationStep3ConfirmBarcodePage : ContentPage
	{
		public RegistrationStep3ConfirmBarcodePage ()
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
