/*
 * Defines an internal view model with no members beyond an empty constructor.
 */
using MvvmCross.Core.ViewModels;


namespace RalriZa.Core.ViewModels
{
	class GoogleViewModel : ViewModelBase
	{
		#region === Constructors ===
		public GoogleViewModel()
		{
		}
		#endregion
	}
}
