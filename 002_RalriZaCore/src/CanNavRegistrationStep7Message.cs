/*
 * MvvmCross messenger message whose IsClosed flag is copied from IsVMClosed once, at construction
 * time.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core
{
    public class CanNavRegistrationStep7Message : MvxMessage
    {
        public CanNavRegistrationStep7Message(object sender, bool IsVMClosed) : base(sender)
        {
            IsClosed = IsVMClosed;
        }

        public bool IsClosed { get; private set; }
    }
}
