using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core.Messages
{
    /// <summary>
    /// The token refresh succeeded; the refresh result is the sender.
    /// </summary>
    public class AuthRefreshSuccessful : MvxMessage
    {
        public AuthRefreshSuccessful(object sender) : base(sender)
        {

        }
    }
}
