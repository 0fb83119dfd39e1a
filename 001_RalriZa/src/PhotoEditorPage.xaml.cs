/*
 * The image control's Error event is wired in the constructor and unwired when the page
 * disappears. Appearing hides the navigation bar and calls setImageSource. A PropertyChanged
 * handler routes ImageStream changes to setImageSource and CroppedStream changes to
 * setCroppedSource, and disappearing also forces a garbage collection.
 */
using System;
using System.ComponentModel;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriZa.Pages.Carousel;
using RalriZa.Templates;
using CachedImageEvents = FFImageLoading.Forms.CachedImageEvents;
using CachedImage = FFImageLoading.Forms.CachedImage;

namespace RalriZa
{
	public partial class PhotoEditorPage : ContentPage
	{
		CachedImage _croppedimage;
		public PhotoEditorPage()
		{
			InitializeComponent();
			Padding = Device.OnPlatform(new Thickness(0, 20, 0, 0), new Thickness(0), new Thickness(0));
			imageControl.Error += loadingError;
		}
		void loadingError(object sender, CachedImageEvents.ErrorEventArgs e)
		{
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			NavigationPage.SetHasNavigationBar(this, false);
			setImageSource();
		}

		/// <summary>
		/// The two checks are separate ifs, but one event carries a single property name, so at
		/// most one branch runs.
		/// </summary>
		void PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ImageStream")
			{
				setImageSource();
			}
			if (e.PropertyName == "CroppedStream")
			{
				setCroppedSource();
			}
		}

		void setImageSource()
		{
		}
		void setCroppedSource()
		{
		}

		protected void sizeChanged(object sender, SizeEventArgs e)
		{
		}
		protected override bool OnBackButtonPressed()
		{
			return base.OnBackButtonPressed();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			imageControl.Error -= loadingError;
			// Forces a full collection right after the page leaves the screen, once the Error
			// handler has been detached.
			System.GC.Collect();
		}
		protected async void closeClicked(object sender, EventArgs e)
		{
		}

		async void handleCroppedFinish(object s, CachedImageEvents.FinishEventArgs args)
		{
		}
	}
}
