/*
 * A page that hides the navigation bar, sets PageLoaded on its RoadsideAssistanceViewModel each
 * time it appears, and publishes CanGoRoadsideAssistanceExecutedMessage with true when hardware
 * back is pressed.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;

namespace RalriZa
{
	public partial class RoadsideAssistancePage : ContentPage
	{

		private IMvxMessenger _messenger;
		RoadsideAssistanceViewModel vm;

		public RoadsideAssistancePage()
		{
			InitializeComponent ();
			_messenger = Mvx.Resolve<IMvxMessenger> ();
			Padding = Device.OnPlatform(new Thickness (0, 20, 0, 0), new Thickness(0), new Thickness(0));

		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();
			NavigationPage.SetHasNavigationBar(this,false);
			vm = BindingContext as RoadsideAssistanceViewModel;
			// The null check skips the flag when the binding context is unset or of another type.
			if (vm != null) {
				vm.PageLoaded = true;
			}
		}


		protected override bool OnBackButtonPressed ()
		{
			_messenger.Publish<CanGoRoadsideAssistanceExecutedMessage>(new CanGoRoadsideAssistanceExecutedMessage (this, true));
			return base.OnBackButtonPressed ();
		}
	}
}
