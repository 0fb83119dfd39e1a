/*
 * MvvmCross message whose IsClosed flag is copied once from the constructor argument and then read
 * by subscribers.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core
{
    public class CanNavCustomSupportPageMessage : MvxMessage
    {
        public CanNavCustomSupportPageMessage(object sender, bool IsVMClosed) : base(sender)
        {
            IsClosed = IsVMClosed;
        }

        public bool IsClosed { get; private set; }
    }
}
