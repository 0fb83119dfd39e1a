/*
 * A page whose code does nothing beyond loading its markup.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;

namespace RalriZa.Pages
{
	public partial class TwitterPage : ContentPage
	{



		public TwitterPage()
		{
			InitializeComponent ();

		}
	}
}
