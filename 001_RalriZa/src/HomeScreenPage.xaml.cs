/*
 * Shows the view model's FirstName in LblMyName when the page appears, and again each time
 * IsBusyUpdating changes, by subscribing to PropertyChanged on appear and unsubscribing on
 * disappear.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriZa.Core.ViewModels;

namespace RalriZa
{
	public partial class HomeScreenPage : ContentPage
	{
		HomeScreenViewModel vm;
		public HomeScreenPage()
		{
			InitializeComponent();
			Padding = Device.OnPlatform(new Thickness(0, 20, 0, 0), new Thickness(0), new Thickness(0));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			NavigationPage.SetHasNavigationBar(this, false);
			vm = BindingContext as HomeScreenViewModel;
			var name = vm.FirstName;
			LblMyName.Text = vm.FirstName;
			// This is paired with the removal in OnDisappearing, so each appear/disappear cycle
			// adds and then removes one handler.
			vm.PropertyChanged += ViewModel_PropertyChanged;
		}
		void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(HomeScreenViewModel.IsBusyUpdating))
			{
				LblMyName.Text = vm.FirstName;
			}
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			vm.PropertyChanged -= ViewModel_PropertyChanged;
		}
	}
}
