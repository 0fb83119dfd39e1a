/*
 * Backs a registration error screen that only exposes Resources strings for binding and a GoBack
 * command. That command is created on first use, then cached, and closes this view model.
 */
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.ViewModels
{
	public class RegistrationSocialErrorViewModel : ViewModelBase
	{
		public RegistrationSocialErrorViewModel()
		{
		}

		public override void Start()
		{
			base.Start();
		}

		public string registration {
			get { return Resources.registration; }
		}

		public string couldNotAccess {
			get { return Resources.couldNotAccess; }
		}

		public string yourRegistration {
			get { return Resources.yourRegistration; }
		}

		public string pleaseTryAgain {
			get { return Resources.pleaseTryAgain; }
		}

		public string back {
			get { return Resources.back; }
		}

		private MvxCommand _goBack;
		public IMvxCommand GoBack
		{
			get {
				_goBack = _goBack ?? new MvxCommand(() => Close(this));
				return _goBack;
			}
		}
	}
}
