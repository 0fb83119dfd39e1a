using Xamarin.Forms;
using RalriZa.Core.ViewModels;

namespace RalriZa
{
	public partial class AddVehicleStep3Page : ContentPage
	{
		public AddVehicleStep3Page()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// A failure to load the customer waits as a pending alert until the page is shown.
			var vm = BindingContext as AddVehicleStep3ViewModel;
			if (vm != null)
			{
				vm.PageLoaded = true;
			}
		}
	}
}
