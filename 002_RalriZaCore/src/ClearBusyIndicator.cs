/*
 * MvvmCross messenger message carrying one IsBusy flag, which the publisher fixes at construction.
 */
using MvvmCross.Plugins.Messenger;
namespace RalriZa.Core
{
	public class ClearBusyIndicator : MvxMessage
	{
		public ClearBusyIndicator(object sender, bool isBusy) : base(sender)
		{
			IsBusy = isBusy;
		}

		public bool IsBusy { get; private set; }
	}
}
