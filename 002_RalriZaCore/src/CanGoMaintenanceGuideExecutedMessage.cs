/*
 * Messenger message carrying one flag: the IsVMClosed argument, stored as IsClosed and readable by
 * subscribers.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core
{
    public class CanGoMaintenanceGuideExecutedMessage : MvxMessage
    {
        public CanGoMaintenanceGuideExecutedMessage(object sender, bool IsVMClosed) : base(sender)
        {
            IsClosed = IsVMClosed;
        }

        public bool IsClosed { get; private set; }
    }
}
