/*
 * Messenger message with one payload flag: IsVMClosed is stored as IsClosed, which only the
 * constructor can assign.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core
{
    public class CanNavRoadsideAssistanceSelectPageMessage : MvxMessage
    {
        public CanNavRoadsideAssistanceSelectPageMessage(object sender, bool IsVMClosed) : base(sender)
        {
            IsClosed = IsVMClosed;
        }

        public bool IsClosed { get; private set; }
    }
}
