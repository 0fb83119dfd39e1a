/*
 * Declares an empty view model with no state, commands or overrides of its own.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Services;

namespace RalriZa.Core.ViewModels
{
    class TwitterViewModel : ViewModelBase
    {
		
		public TwitterViewModel ()
		{

		}
    }
}
