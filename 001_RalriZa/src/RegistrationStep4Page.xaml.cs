/*
 * A registration page that stores its view model on appearing and, on hardware back, publishes a
 * ClearBusyIndicator message carrying false after the base handler has run.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;

namespace RalriZa
{
	public partial class RegistrationStep4Page : ContentPage
	{
		private IMvxMessenger _messenger;
		RegistrationStep4ViewModel vm;
		readonly ScrollView sview = new ScrollView ();

		public RegistrationStep4Page ()
		{
			InitializeComponent ();
			sview.HorizontalOptions = LayoutOptions.FillAndExpand;
			Padding = Device.OnPlatform(new Thickness (0,20,0,0), new Thickness(0), new Thickness(0));
			_messenger = Mvx.Resolve<IMvxMessenger> ();

		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();
			NavigationPage.SetHasNavigationBar(this,false);
			vm = BindingContext as RegistrationStep4ViewModel;

		}

		protected override bool OnBackButtonPressed ()
		{
			base.OnBackButtonPressed ();
			// The result of the base call is ignored, and the false return lets the platform carry
			// out its default back navigation after the message is sent.
			_messenger.Publish<ClearBusyIndicator>(new ClearBusyIndicator (this, false));
			return false;
		}
	}
}
