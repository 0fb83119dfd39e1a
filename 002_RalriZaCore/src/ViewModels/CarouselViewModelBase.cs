using System;
using System.Collections.Generic;
using System.Linq;
using RalriZa.Core.Entities;
using Xamarin.Forms;
using System.Windows.Input;

namespace RalriZa.Core.ViewModels
{
	/// <summary>
	/// Carousel over vehicles that wraps around at both ends.
	/// </summary>
	public class CarouselViewModelBase : ViewModelBase
	{
		private IEnumerable<Vehicle> _pages;
		private Vehicle _currentPage;
		private int _selectedIndex;
		private int _scrollToIndex;

		public CarouselViewModelBase()
		{
			CarouselPages = new List<Vehicle>();
			SwitchCarouselForwardCommand = new Command(SwitchCarouselForward);
			SwitchCarouselBackwardCommand = new Command(SwitchCarouselBackward);
		}

		public IEnumerable<Vehicle> CarouselPages
		{
			get { return _pages; }
			set { SetProperty(ref _pages, value); }
		}

		/// <summary>
		/// Stored even when equal by VIN to the page held: a reloaded list brings other objects, and
		/// the carousel looks for this very object among its pages.
		/// </summary>
		public Vehicle CurrentCarouselPage
		{
			get { return _currentPage; }
			set { _currentPage = value; RaisePropertyChanged(() => CurrentCarouselPage); }
		}

		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set { SetProperty(ref _selectedIndex, value); }
		}

		public int ScrollToIndex
		{
			get { return _scrollToIndex; }
			set { SetProperty(ref _scrollToIndex, value); }
		}

		/// <summary>
		/// Wrapping sets CurrentCarouselPage directly instead of ScrollToIndex. For example, with 3
		/// pages, forward from index 2 selects the first page and backward from 0 selects the last.
		/// Any other move scrolls to SelectedIndex + step.
		/// </summary>
		private void SwitchCarousel(int step)
		{
			if (step < 0 && SelectedIndex == 0)
			{
				CurrentCarouselPage = CarouselPages.LastOrDefault();
				return;
			}

			// With no pages, Count() - 1 is -1, so forward from index 0 also wraps (to no page)
			// instead of scrolling to a nonexistent index 1.
			if (step > 0 && SelectedIndex >= CarouselPages.Count() - 1)
			{
				CurrentCarouselPage = CarouselPages.FirstOrDefault();
				return;
			}

			ScrollToIndex = SelectedIndex + step;
		}

		public ICommand SwitchCarouselForwardCommand { get; set; }

		private void SwitchCarouselForward()
		{
			SwitchCarousel(1);
		}


		public ICommand SwitchCarouselBackwardCommand { get; set; }

		private void SwitchCarouselBackward()
		{
			SwitchCarousel(-1);
		}

	}
}
