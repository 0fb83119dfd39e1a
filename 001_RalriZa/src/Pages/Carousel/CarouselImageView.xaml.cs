/*
 * Carousel cell bound to a Vehicle. Whenever its binding context changes, it subscribes on the
 * main thread to ImageSourceUpdated messages and reloads imageView from the vehicle's
 * ImageFilePath. AppWidth exposes the main page width and is re-announced on every size change so
 * bindings re-read it.
 */
using System;
using FFImageLoading.Forms;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core;
using RalriZa.Core.Entities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriZa.Pages.Carousel
{
	public partial class CarouselImageView : ContentView
	{
		TapGestureRecognizer tap = null;
		Vehicle _vm;
		IMvxMessenger _messenger;
		/// <summary>
		/// Holding the token keeps the subscription alive, because MvvmCross messenger
		/// subscriptions are weak by default and are dropped once their token is collected.
		/// </summary>
		MvxSubscriptionToken _imagesourceupdated;

		public CarouselImageView()
		{
			InitializeComponent();
			_messenger = Mvx.Resolve<IMvxMessenger>();

			SizeChanged += (sender, e) =>
			{
				OnPropertyChanged("AppWidth");
			};
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();

		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			_vm = BindingContext as Vehicle;

			_imagesourceupdated = _messenger.SubscribeOnMainThread<ImageSourceUpdated>(Message =>
			{
				if (_vm != null && imageView != null)
				{
					imageView.Source = _vm.ImageFilePath;
				}
			});
		}

		#region Mileage cell methods
		void EditMileageTapped(object sender, EventArgs e)
		{
		}

		public void UnwireGestureHandlers()
		{
			if (tap != null)
			{
				tap.Tapped -= EditMileageTapped;
			}
			tap = null;

		}

		public double AppWidth
		{
			get
			{
				return Xamarin.Forms.Application.Current.MainPage.Width;
			}
		}
		#endregion
	}
}
