/*
 * Page whose content is built from its XAML by InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriZa.Pages
{
	public partial class MicrosoftPage : ContentPage
	{
		public MicrosoftPage()
		{
			InitializeComponent();
		}
	}
}
