/*
 * A registration page that pads the top on iOS, stores its view model when it appears, and on
 * hardware back publishes ClearKeyCodeBusyIndicator with false before allowing default navigation.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;

namespace RalriZa
{
	public partial class RegistrationStep5Page : ContentPage
	{
		RegistrationStep5ViewModel vm;
		private IMvxMessenger _messenger;

		public RegistrationStep5Page ()
		{
			InitializeComponent ();
			Padding = Device.OnPlatform(new Thickness (0,20,0,0), new Thickness(0), new Thickness(0));
			_messenger = Mvx.Resolve<IMvxMessenger> ();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();
			NavigationPage.SetHasNavigationBar(this,false);
			vm = BindingContext as RegistrationStep5ViewModel;
		}

		protected override bool OnBackButtonPressed ()
		{
			base.OnBackButtonPressed ();
			// The base result is ignored, so back navigation is always left to the platform.
			_messenger.Publish<ClearKeyCodeBusyIndicator>(new ClearKeyCodeBusyIndicator (this, false));
			return false;
		}

	}
}
