/*
 * Backs a privacy policy screen. Its title, back label and URL come from Resources, and GoBack
 * closes this view model; that command is created once and then cached.
 */
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.ViewModels
{
	public class PrivacyPolicyViewModel : ViewModelBase
	{
		public PrivacyPolicyViewModel()
		{
		}

		public override void Start()
		{
			base.Start();
		}

		public string back {
			get { return Resources.back; }
		}

		public string privacyPolicy {
			get { return Resources.privacyPolicy; }
		}

		public string privacyPolicyURL {
			get { return Resources.privacyPolicyURL; }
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
