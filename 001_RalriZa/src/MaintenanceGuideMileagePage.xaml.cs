using Xamarin.Forms;
using RalriZa.Core.ViewModels;

namespace RalriZa
{
	public partial class MaintenanceGuideMileagePage : ContentPage
	{
		public MaintenanceGuideMileagePage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Back goes through the view model's GoBack, which tells My Vehicles the guide can open again.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			(BindingContext as MaintenanceGuideMileageViewModel)?.GoBack.Execute();
			return true;
		}
	}
}
