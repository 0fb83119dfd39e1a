/*
 * MvvmCross message carrying a single IsClosed flag that the publisher fixes when it constructs
 * the message for subscribers.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core
{
    public class CanNavSetPreferredDealerPageMessage : MvxMessage
    {
        public CanNavSetPreferredDealerPageMessage(object sender, bool IsVMClosed) : base(sender)
        {
            IsClosed = IsVMClosed;
        }

        public bool IsClosed { get; private set; }
    }
}
