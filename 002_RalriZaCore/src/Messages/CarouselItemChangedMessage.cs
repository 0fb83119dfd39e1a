using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core.Messages
{
    /// <summary>
    /// The carousel shows another item; SelectedIndex is its index among the vehicles shown.
    /// </summary>
    public class CarouselItemChangedMessage : MvxMessage
    {
        public CarouselItemChangedMessage(object sender, int selectedIndex) : base(sender)
        {
            SelectedIndex = selectedIndex;
        }

        public int SelectedIndex { get; private set; }
    }
}
