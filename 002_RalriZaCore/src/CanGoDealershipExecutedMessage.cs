/*
 * MvvmCross messenger message whose only payload, IsClosed, is copied from the IsVMClosed
 * constructor argument.
 */
using MvvmCross.Plugins.Messenger;

namespace RalriZa.Core
{
    public class CanGoDealershipExecutedMessage : MvxMessage
    {
        /// <summary>
        /// The private setter means subscribers can read IsClosed but cannot change it after
        /// publishing.
        /// </summary>
        public CanGoDealershipExecutedMessage(object sender, bool IsVMClosed) : base(sender)
        {
            IsClosed = IsVMClosed;
        }

        public bool IsClosed { get; private set; }
    }
}
