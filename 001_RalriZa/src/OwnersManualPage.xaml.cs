/*
 * Shows the owner's manual list for an OwnersManualViewModel, marks it loaded on appearing, and
 * publishes a message on the back button.
 */
using RalriZa.Core;
using RalriZa.Core.ViewModels;
using RalriZa.Core.Messages;
using MvvmCross.Plugins.Messenger;
using Xamarin.Forms;
using MvvmCross.Platform;

namespace RalriZa
{
	public partial class OwnersManualPage : ContentPage
	{
		private IMvxMessenger _messenger;
		private OwnersManualViewModel vm;

		public OwnersManualPage()
		{
			InitializeComponent();

			_messenger = Mvx.Resolve<IMvxMessenger>();

			// ItemSelected fires only when the selection changes, so clearing it lets the same row
			// react when tapped again.
			listView.ItemSelected += (sender, e) =>
			{
				((ListView)sender).SelectedItem = null; // de-select 
			};

			Padding = Device.OnPlatform(
				iOS: new Thickness(0, 20, 0, 0)
				, Android: new Thickness(0)
				, WinPhone: new Thickness(0));

		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            NavigationPage.SetHasNavigationBar(this, false);

			vm = BindingContext as OwnersManualViewModel;
			if (vm != null)
			{
				vm.PageLoaded = true;
			}
        }

        protected override bool OnBackButtonPressed()
        {

			// The message is published before the base back handling runs.
			_messenger.Publish(new CanGoOwnersManualExecutedMessage(this, true));

			return base.OnBackButtonPressed();
        }
	}
}
