/*
 * Each time this page appears it hides the navigation bar and sets PageLoaded on a
 * DealershipInformationViewModel binding context. On hardware back it publishes a message carrying
 * this page and true.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;
using RalriZa.Core.ViewModels;

namespace RalriZa
{
	public partial class DealershipInformationPage : ContentPage
	{
		IMvxMessenger _messenger;
		DealershipInformationViewModel vm;
		public DealershipInformationPage()
		{
			InitializeComponent();
			_messenger = Mvx.Resolve<IMvxMessenger>();
			Padding = Device.OnPlatform(new Thickness(0, 20, 0, 0), new Thickness(0), new Thickness(0));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			NavigationPage.SetHasNavigationBar(this, false);
			// The as-cast gives null for a missing or different binding context, and in that case
			// PageLoaded is left alone.
			vm = BindingContext as DealershipInformationViewModel;
			if (vm != null)
			{
				vm.PageLoaded = true;
			}

		}
		protected override bool OnBackButtonPressed()
		{

			_messenger.Publish(new CanGoDealershipExecutedMessage(this, true));
			return base.OnBackButtonPressed();
		}
	}
}
