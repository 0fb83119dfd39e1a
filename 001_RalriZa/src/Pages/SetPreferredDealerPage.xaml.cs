/*
 * Flags PageLoaded when the page appears and SiteLoaded after each web navigation. It hands the
 * URL to the view model once that URL names a chosen dealer.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriZa.Core.ViewModels;

namespace RalriZa.Pages
{
	public partial class SetPreferredDealerPage : ContentPage
	{
		SetPreferredDealerViewModel vm;
		public SetPreferredDealerPage()
		{
			InitializeComponent();
			Padding = Device.OnPlatform(new Thickness(0, 20, 0, 0), new Thickness(0), new Thickness(0));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			vm = BindingContext as SetPreferredDealerViewModel;
			NavigationPage.SetHasNavigationBar(this, false);
			if (vm != null)
			{
				vm.PageLoaded = true;
			}
		}

		async void PageNavigated(object sender, WebNavigatedEventArgs e)
		{
			vm = BindingContext as SetPreferredDealerViewModel;
			if (vm != null)
			{
				vm.SiteLoaded = true;
				// The check ignores case: a URL like .../SelectDealer?DealerId=5 contains both
				// substrings once lowered, so it is stored and PageNavigated is set.
				if (e.Url.ToLower().Contains("selectdealer") && e.Url.ToLower().Contains("dealerid"))
				{
					vm.Url = e.Url;
					vm.PageNavigated = true;
				}
			}
		}
	}
}
