/*
 * A registration page with iOS-only top padding that, on hardware back, publishes
 * CanGoAcceptPoliciesMessage with true and then defers to the base handler.
 */
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;
using Xamarin.Forms;

namespace RalriZa
{
	public partial class RegistrationStep6Page : ContentPage
	{
		public RegistrationStep6Page()
		{
			InitializeComponent ();
			Padding = Device.OnPlatform(new Thickness (0,20,0,0), new Thickness(0), new Thickness(0));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();
			NavigationPage.SetHasNavigationBar(this,false);
		}
		protected override bool OnBackButtonPressed()
		{
			// The messenger is resolved from the MvvmCross container on each press rather than
			// kept in a field.
			var _messenger = Mvx.Resolve<IMvxMessenger>();
			_messenger.Publish<CanGoAcceptPoliciesMessage>(new CanGoAcceptPoliciesMessage(this, true));
			return base.OnBackButtonPressed();
		}

	}
}
