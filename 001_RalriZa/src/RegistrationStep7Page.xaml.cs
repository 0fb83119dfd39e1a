/*
 * Copies the privacy and user-agreement switch states into the bound view model's AgreePrivacy and
 * AgreeUser, and sets CanGoAcceptPolicies to true when the page appears and when it disappears.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;

namespace RalriZa
{
	public partial class RegistrationStep7Page : ContentPage
	{

		RegistrationStep7ViewModel vm;

		public RegistrationStep7Page()
		{
			InitializeComponent();
			// Device.OnPlatform takes iOS, Android and Windows Phone values, so only iOS gets a
			// 20-unit top inset.
			Padding = Device.OnPlatform(new Thickness(0, 20, 0, 0), new Thickness(0), new Thickness(0));

			privacySwitch.Toggled += (object sender, ToggledEventArgs e) => 
			{
				// BindingContext is read again on each toggle, so the handler writes to whichever
				// view model is bound at that moment.
				vm = BindingContext as RegistrationStep7ViewModel;
				vm.AgreePrivacy = e.Value;
			};

			userAgreementSwitch.Toggled += (object sender, ToggledEventArgs e) => 
			{
				vm = BindingContext as RegistrationStep7ViewModel;
				vm.AgreeUser = e.Value;
			};


		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			NavigationPage.SetHasNavigationBar(this, false);

			vm = BindingContext as RegistrationStep7ViewModel;
			if (vm != null)
			{
				vm.CanGoAcceptPolicies = true;
			}        
		}

		protected override void OnDisappearing()
		{
			// vm is the instance cached by the last OnAppearing or toggle.
			if (vm != null)
			{
				vm.CanGoAcceptPolicies = true;
			}
			base.OnDisappearing();
		}
	}
}
