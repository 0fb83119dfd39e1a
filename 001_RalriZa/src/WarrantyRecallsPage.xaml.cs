/*
 * A list page that clears each selection, sets PageLoaded on its WarrantyRecallsViewModel when it
 * appears, and publishes CanGoWarrantyRecallsExecutedMessage with true before normal back
 * handling.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;

namespace RalriZa
{
	public partial class WarrantyRecallsPage : ContentPage
	{
		private IMvxMessenger _messenger;
		WarrantyRecallsViewModel vm;

		public WarrantyRecallsPage()
		{
			InitializeComponent ();
			_messenger = Mvx.Resolve<IMvxMessenger> ();
			// Nulling SelectedItem removes the highlight and lets the same recall be tapped again;
			// the nested event sees null and sets nothing new.
			listView.ItemSelected += (sender, e) => {
				((ListView)sender).SelectedItem = null;
			};
			Padding = Device.OnPlatform(new Thickness (0, 20, 0, 0), new Thickness(0), new Thickness(0));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();
			NavigationPage.SetHasNavigationBar(this,false);
			vm = BindingContext as WarrantyRecallsViewModel;
			if (vm != null) {
				vm.PageLoaded = true;
			}
		}

		protected override bool OnBackButtonPressed ()
		{
			_messenger.Publish<CanGoWarrantyRecallsExecutedMessage>(new CanGoWarrantyRecallsExecutedMessage (this, true));
			return base.OnBackButtonPressed ();
		}
	}
}
