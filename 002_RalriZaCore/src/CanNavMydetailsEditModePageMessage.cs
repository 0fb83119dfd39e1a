/*
 * MvvmCross message carrying one bool: the constructor stores IsVMClosed as IsClosed for
 * subscribers to read.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core
{
    public class CanNavMydetailsEditModePageMessage : MvxMessage
    {
        public CanNavMydetailsEditModePageMessage(object sender, bool IsVMClosed) : base(sender)
        {
            IsClosed = IsVMClosed;
        }

        public bool IsClosed { get; private set; }
    }
}
