/*
 * Full-screen page with no navigation bar; when hardware back is pressed it publishes two messages
 * carrying this page and true through the messenger resolved at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;
using RalriZa.Core.Messages;

namespace RalriZa
{
	public partial class ContactCustomerSupportPage : ContentPage
	{
		IMvxMessenger _messenger;

		public ContactCustomerSupportPage()
		{
			InitializeComponent();
			_messenger = Mvx.Resolve<IMvxMessenger>();

			// Device.OnPlatform takes its values in the order iOS, Android, Windows Phone, so only
			// iOS gets the 20-unit top inset.
			Padding = Device.OnPlatform(new Thickness(0, 20, 0, 0), new Thickness(0), new Thickness(0));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			NavigationPage.SetHasNavigationBar(this, false);
		}

		protected override bool OnBackButtonPressed()
		{
			// Both messages are published before the base handler's result is returned.
			_messenger.Publish(new CanNavCustomSupportPageMessage(this, true));
			_messenger.Publish(new CangocustomerSupportMessage(this, true));

			return base.OnBackButtonPressed();
		}

	}
}
