/*
 * MvvmCross message that carries one bool, IsClosed, fixed by the publisher when the message is
 * constructed.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core
{
    public class CanGoOwnersManualExecutedMessage : MvxMessage
    { 
        public CanGoOwnersManualExecutedMessage(object sender, bool IsVMClosed) : base(sender)
        {
            IsClosed = IsVMClosed;
        }

        public bool IsClosed { get; private set; }
    }
}
