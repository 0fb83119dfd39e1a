/*
 * A page that hides the navigation bar and, on iOS, loads the view model's agreement address into
 * the web view whenever layout gives it a landscape size.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;

namespace RalriZa
{
	public partial class UserAgreementPage : ContentPage
	{



		public UserAgreementPage ()
		{
			InitializeComponent ();
			Padding = Device.OnPlatform(new Thickness (0, 20, 0, 0), new Thickness(0), new Thickness(0));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();
			NavigationPage.SetHasNavigationBar(this,false);
		}

		protected override void OnSizeAllocated (double width, double height)
		{
			base.OnSizeAllocated (width, height);
			// For example, 667 by 375 loads the address, while 375 by 667, or any size on Android,
			// leaves the source unchanged.
			if (Device.OS == TargetPlatform.iOS && width > height) {
				webView.Source = ((UserAgreementViewModel)BindingContext).userAgreementURL;
			}
		}

	}
}
