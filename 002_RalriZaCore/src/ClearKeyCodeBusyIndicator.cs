/*
 * Messenger message with a single IsBusy flag, copied from the constructor argument and
 * unchangeable by subscribers.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core
{
    public class ClearKeyCodeBusyIndicator : MvxMessage
    {
        public ClearKeyCodeBusyIndicator(object sender, bool isBusy) : base(sender)
        {
            IsBusy = isBusy;
        }

        public bool IsBusy { get; private set; } 
    }
}
