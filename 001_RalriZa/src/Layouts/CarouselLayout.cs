using System.Collections;
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Messages;
using Xamarin.Forms;

namespace RalriZa.Layouts
{
	/// <summary>
	/// The vehicle carousel: a swipe to another item publishes CarouselItemChangedMessage with the index shown.
	/// Position and CurrentItem follow each other, so the view model may set either.
	/// </summary>
	public class CarouselLayout : CarouselView
	{
		protected override void OnPositionChanged(PositionChangedEventArgs args)
		{
			base.OnPositionChanged(args);
			var items = ItemsSource?.Cast<object>().ToList();
			if (items != null && args.CurrentPosition >= 0 && args.CurrentPosition < items.Count && !Equals(CurrentItem, items[args.CurrentPosition]))
			{
				CurrentItem = items[args.CurrentPosition];
			}
			Mvx.Resolve<IMvxMessenger>().Publish(new CarouselItemChangedMessage(this, args.CurrentPosition));
		}

		protected override void OnCurrentItemChanged(System.EventArgs args)
		{
			base.OnCurrentItemChanged(args);
			var index = ItemsSource?.Cast<object>().ToList().IndexOf(CurrentItem) ?? -1;
			if (index >= 0 && index != Position)
			{
				Position = index;
			}
		}
	}
}
