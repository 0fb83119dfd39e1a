using Xamarin.Forms;
using RalriZa.Core.ViewModels;

namespace RalriZa
{
	public partial class MaintenanceGuidePage : ContentPage
	{
		public MaintenanceGuidePage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Back goes through the view model's GoBack, which tells My Vehicles the guide can open again.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			(BindingContext as MaintenanceGuideViewModel)?.GoBack.Execute();
			return true;
		}
	}
}
