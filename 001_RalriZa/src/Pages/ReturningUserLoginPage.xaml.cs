/*
 * On each appearance this page hides its navigation bar, sets PageLoaded on a
 * ReturningUserLoginViewModel binding context when one is present, and resolves the MvvmCross
 * messenger.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;
using RalriZa.Core.ViewModels;

namespace RalriZa.Pages
{
	public partial class ReturningUserLoginPage : ContentPage
	{
		IMvxMessenger _messenger;
		ReturningUserLoginViewModel vm;
		public ReturningUserLoginPage()
		{
			InitializeComponent();
			Padding = Device.OnPlatform(new Thickness(0, 20, 0, 0), new Thickness(0), new Thickness(0));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			NavigationPage.SetHasNavigationBar(this, false);
			vm = BindingContext as ReturningUserLoginViewModel;
			if (vm != null)
			{
				vm.PageLoaded = true;
			}
			// The messenger is resolved on appearance rather than in the constructor, so
			// _messenger stays null until the page first appears.
			_messenger = Mvx.Resolve<IMvxMessenger>();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

		}
	}
}
