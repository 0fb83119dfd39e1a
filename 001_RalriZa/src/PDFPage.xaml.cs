/*
 * Page bound to a PDFViewModel that hides the navigation bar and routes the hardware back button
 * to the view model's GoBack command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriZa.Core.ViewModels;

namespace RalriZa
{
    public partial class PDFPage : ContentPage
    {
        PDFViewModel vm;

        public PDFPage()
        {
            InitializeComponent();
            Padding = Device.OnPlatform(new Thickness(0, 20, 0, 0), new Thickness(0), new Thickness(0));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm = BindingContext as PDFViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            vm.GoBack.Execute();
            // Returning true marks the back press as handled, so GoBack alone decides the
            // navigation.
            return true;
        }
    }
}
