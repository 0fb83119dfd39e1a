/*
 * An empty view model that adds nothing to ViewModelBase: no state, commands or logic.
 */
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.ViewModels
{
	class MicrosoftViewModel : ViewModelBase
	{
		public MicrosoftViewModel ()
		{
		}
	}
}
