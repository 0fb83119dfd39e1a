/*
 * Forms page that sets its view model's PageLoaded flag each time the page appears, and announces
 * a hardware back press over the messenger it resolves once at construction.
 */
using Xamarin.Forms;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;
using RalriZa.Core.ViewModels;

namespace RalriZa
{
	public partial class MyDetailsEditModePage : ContentPage
	{
		IMvxMessenger _messenger;

		public MyDetailsEditModePage()
		{
			InitializeComponent();
			_messenger = Mvx.Resolve<IMvxMessenger>();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			var vm = BindingContext as MyDetailsEditModeViewModel;
			if (vm != null)
			{
				vm.PageLoaded = true;
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// The message carries true, and the base call then keeps the default back behaviour.
			_messenger.Publish(new CanNavMydetailsEditModePageMessage(this, true));
			return base.OnBackButtonPressed();
		}
	}
}
