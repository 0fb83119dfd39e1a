/*
 * Messenger message that carries nothing but its sender; subscribers must read any new height from
 * elsewhere.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core
{
	public class ScreenHeightChangedMessage : MvxMessage
	{
		public ScreenHeightChangedMessage(object sender) : base(sender)
		{
		}
	}
}
