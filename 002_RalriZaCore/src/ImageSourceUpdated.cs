/*
 * Messenger message with no payload, so subscribers receive only the sender and the arrival itself
 * is the signal.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core
{
    public class ImageSourceUpdated : MvxMessage
    {
        public ImageSourceUpdated(object sender) : base(sender)
        {

        }
    }
}
