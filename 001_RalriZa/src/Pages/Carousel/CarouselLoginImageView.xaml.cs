/*
 * Content view whose layout and bindings come entirely from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriZa.Pages.Carousel
{
	public partial class CarouselLoginImageView : ContentView
	{
		public CarouselLoginImageView()
		{
			InitializeComponent();
		}
	}
}
