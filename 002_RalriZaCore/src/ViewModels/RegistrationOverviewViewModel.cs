/*
 * Drives the registration overview screen, which shows at most one help overlay at a time, for the
 * key code or for the VIN. The help commands switch the two flags, and ShowOverlay is derived from
 * them. The bottom command first dismisses an open overlay. With none open, it checks connectivity
 * and then opens AzureADB2CAuthenticatorViewModel.
 */
using Acr.UserDialogs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Plugin.Connectivity;


namespace RalriZa.Core.ViewModels
{
	public class RegistrationOverviewViewModel : ViewModelBase
	{
		public RegistrationOverviewViewModel()
		{
		}
		public override void Start()
		{
			base.Start();
		}

		private bool _showkeycode;
		public bool ShowKeyCode
		{
			get { return _showkeycode; }
			set {  
				// The equality check stops repeated change notices. ShowOverlay is raised as well
				// because its value reads this flag.
				if (_showkeycode != value) {
					_showkeycode = value;
					RaisePropertyChanged(() => ShowKeyCode); 
					RaisePropertyChanged (() => ShowOverlay); 
				}
			}
		}

		private bool _showvin;
		public bool ShowVin
		{
			get { return _showvin; }
			set {  
				if (_showvin != value) {
					_showvin = value;
					RaisePropertyChanged (() => ShowOverlay); 
					RaisePropertyChanged(() => ShowVin); 
				}
			}
		}

		public bool ShowOverlay 
		{
			get { return ShowKeyCode || ShowVin; }
		}

		public string toLogin {
			get { return Resources.toRegister; }
		}

		public string back {
			get { return Resources.back; }
		}

		public string register {
			get { return Resources.register; }
		}

		public string toRegister {
			get { return Resources.toRegister; }
		}

		public string snapshot {
			get { return Resources.snapshot; }
		}

		public string yourKeyCode {
			get { return Resources.yourKeyCode; }
		}

		public string aSocialID {
			get { return Resources.aSocialID; }
		}

		public string continueString {
			get { return Resources.continueString; }
		}

		public string returnToOverview {
			get { return Resources.returnToOverview; }
		}

		private MvxCommand _goBack;
		public IMvxCommand GoBack
		{
			get {
				_goBack = _goBack ?? new MvxCommand(() => Close(this));
				return _goBack;
			}
		}

		private MvxCommand _goRegistrationStep1;
		public IMvxCommand BottomCommand
		{
			get {
				_goRegistrationStep1 = _goRegistrationStep1 ?? new MvxCommand(() => {
					// Checked in order: an open key-code overlay is closed by this press, then an
					// open VIN overlay. Only with neither open does it test the connection, and it
					// shows the connectionLost alert instead of navigating when offline.
					if (ShowKeyCode) {
						ShowKeyCode = false;
					} else if (ShowVin) {
						ShowVin = false;
					} else if(!CrossConnectivity.Current.IsConnected) {
						IUserDialogs dialog = Mvx.Resolve<IUserDialogs>();
						dialog.Alert(Resources.connectionLost);
					} else {
						ShowViewModel<AzureADB2CAuthenticatorViewModel>();
					}
				});
				return _goRegistrationStep1;
			}
		}

		private MvxCommand _helpVin;
		public IMvxCommand HelpVin
		{
			get {
				_helpVin = _helpVin ?? new MvxCommand(() => { 
					// The other flag is cleared first, so after this command both overlays are
					// never true together. HelpKeyCode does the same in reverse order.
					ShowKeyCode = false;
					ShowVin = true;
				});
				return _helpVin;
			}
		}


		private MvxCommand _helpKeyCode;
		public IMvxCommand HelpKeyCode
		{
			get {
				_helpKeyCode = _helpKeyCode ?? new MvxCommand(() => {
					ShowVin = false;
					ShowKeyCode = true;
				});
				return _helpKeyCode;
			}
		}
	}
}
