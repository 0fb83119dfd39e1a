/*
 * Forms page that sets PageLoaded on its view model whenever it appears, and tells messenger
 * subscribers when the hardware back button is pressed.
 */
using Xamarin.Forms;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;
using RalriZa.Core.ViewModels;

namespace RalriZa
{
	public partial class MyDetailsPage : ContentPage
	{
		IMvxMessenger _messenger;

		public MyDetailsPage()
		{
			InitializeComponent();
			_messenger = Mvx.Resolve<IMvxMessenger>();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			var vm = BindingContext as MyDetailsViewModel;
			if (vm != null)
			{
				vm.PageLoaded = true;
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// The message carries true, and the default back handling still runs after it.
			_messenger.Publish(new CanNavMydetailsPageMessage(this, true));
			return base.OnBackButtonPressed();
		}
	}
}
