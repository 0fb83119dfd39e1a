/*
 * A messenger message whose IsClosed flag carries the constructor's IsVMClosed value unchanged.
 */
using MvvmCross.Plugins.Messenger;

namespace RalriZa.Core
{
    public class CanGoAcceptPoliciesMessage : MvxMessage
    {
        public CanGoAcceptPoliciesMessage(object sender, bool IsVMClosed) : base(sender)
        {
            IsClosed = IsVMClosed;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public bool IsClosed { get; private set; }
    }
}
