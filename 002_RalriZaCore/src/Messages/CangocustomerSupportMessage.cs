using MvvmCross.Plugins.Messenger;

namespace RalriZa.Core.Messages
{
    /// <summary>
    /// IsClosed carries the constructor's isClosed value unchanged.
    /// </summary>
    public class CangocustomerSupportMessage : MvxMessage
    {
        public CangocustomerSupportMessage(object sender, bool isClosed) : base(sender)
        {
            IsClosed = isClosed;
        }

        public bool IsClosed { get; private set; }
    }
}
