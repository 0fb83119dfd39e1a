using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core.Messages
{
    /// <summary>
    /// The token refresh failed; the refresh result is the sender.
    /// </summary>
    public class AuthRefreshError : MvxMessage
    {
        public AuthRefreshError(object sender) : base(sender)
        {

        }
    }
}
