/*
 * MvvmCross message with no data beyond its sender; publishing the message is the whole
 * notification.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core.Messages
{
    public class NeedCameraMessage : MvxMessage
    {
        public NeedCameraMessage(object sender) : base(sender)
        {
            
        }
    }
}
