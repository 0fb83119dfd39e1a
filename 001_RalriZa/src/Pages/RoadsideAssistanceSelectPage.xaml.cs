/*
 * A list page that hides the navigation bar, clears each list selection as soon as it is made, and
 * publishes a CanNavRoadsideAssistanceSelectPageMessage with true when the hardware back button is
 * pressed.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;

namespace RalriZa.Pages
{
	public partial class RoadsideAssistanceSelectPage : ContentPage
	{
		private IMvxMessenger _messenger;

		public RoadsideAssistanceSelectPage ()
		{
			InitializeComponent ();
			_messenger = Mvx.Resolve<IMvxMessenger> ();
			Padding = Device.OnPlatform(new Thickness (0, 20, 0, 0), new Thickness(0), new Thickness(0));
			// Resetting SelectedItem lets the same row be chosen again, since ItemSelected fires
			// only when the selection changes.
			listView.ItemSelected += (sender, e) => {
				((ListView)sender).SelectedItem = null;
			};
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();
			NavigationPage.SetHasNavigationBar(this,false);
		}


		protected override bool OnBackButtonPressed ()
		{
			_messenger.Publish<CanNavRoadsideAssistanceSelectPageMessage>(new CanNavRoadsideAssistanceSelectPageMessage (this, true));
			return base.OnBackButtonPressed ();
		}
	}
}
