/*
 * Drives a screen where a vehicle identification number is typed by hand. A typed value is first
 * checked locally for 17 trimmed letters or digits, then sent to the registration service, and
 * success moves on to step 4. Both checks share the service's FailedAttempts counter, which
 * construction resets to zero: the second failure reveals the customer-support link and the third
 * resets the counter and opens the barcode error screen. Messenger subscriptions let other screens
 * set the busy flag and re-enable the support command.
 */
using System;
using Acr.UserDialogs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using System.Threading.Tasks;
using RestSharp;
using RalriZa.Core.Services;
using RalriZa.Core.Helpers;
using Plugin.Connectivity;
using RalriZa.Core.Messages;

namespace RalriZa.Core.ViewModels
{
    public class RegistrationStep3CannotBarcodeViewModel : ViewModelBase
    {
		private readonly IUserDialogs _dialogservice;
		private readonly IRegistrationService _registrationservice;
		private IMvxMessenger _messenger;
		private MvxSubscriptionToken _busyindicatorchanged;
		private MvxSubscriptionToken _cangocustomerSupportToken;
		private bool _isbusy;
		private string _status;
		private string _vin;
		private bool _isCustomerSupportVisible;
		private MvxCommand _goBack;
		private MvxCommand _goRegistrationStep3;
		private bool _canGoCustomerSupport;
		private MvxCommand _goCustomerSupport;

		public RegistrationStep3CannotBarcodeViewModel(IRegistrationService registrationservice)
        {
			_registrationservice = registrationservice;
			_dialogservice = UserDialogs.Instance;
			_messenger = Mvx.Resolve<IMvxMessenger>();
			// The token is kept so GoBack can end this subscription when the screen closes.
			_busyindicatorchanged = _messenger.Subscribe<ClearBusyIndicator>(OnMessageReceived);
			IsCustomerSupportVisible = false;
			CanGoCustomerSupport = true;
			_registrationservice.FailedAttempts = 0;
			// Another screen re-enables the support command by sending IsClosed as true.
			_cangocustomerSupportToken = _messenger.Subscribe<CangocustomerSupportMessage> ((message) => {
				CanGoCustomerSupport = message.IsClosed;
			});
        }


		private void OnMessageReceived(ClearBusyIndicator message){
			this.IsBusy = message.IsBusy;
		}

		public override void Start()
		{
			base.Start();
			// Prefills the field with any VIN already held by the service, such as the trimmed,
			// upper-cased value saved on a second or third failure.
			if (_registrationservice.VIN != null) {
				Vin = _registrationservice.VIN;
			}
		}

		public bool IsBusy
		{
			get { return _isbusy; }
			set
			{			
				_isbusy = value;
				RaisePropertyChanged(()=>IsBusy);
			}
		}

		public string Status {
			get{ return _status; }
			set{ _status = value; RaisePropertyChanged (() => Status); }
		}

		public string Vin {
			get{ return _vin; }
			set { if (_vin != value) { _vin = value; RaisePropertyChanged (() => Vin); } }
		}

		public bool IsCustomerSupportVisible {
			get{ return _isCustomerSupportVisible; }
			set { if (_isCustomerSupportVisible != value) { _isCustomerSupportVisible = value; RaisePropertyChanged (() => IsCustomerSupportVisible); } }
		}

		public string back { get{ return Resources.back; }}
		public string registration {get{ return Resources.registration; }}
		public string registrationStep3Cannot {get{ return Resources.registrationStep3Cannot; }}
		public string ifYouCannotBarcode {get{ return Resources.ifYouCannotBarcode; }}
		public string pleaseEnterVin {get{ return Resources.pleaseEnterVin; }}
		public string yourVin {get{ return Resources.yourVin; }}
		public string next { get{ return Resources.next; }}
		public string loadingText { get{ return Resources.loadingTextVin; }}
		public string linkToCustomer { get{ return Resources.linkToCustomer; }}

		public IMvxCommand GoBack {
			get { 
				_goBack = _goBack ?? new MvxCommand (()=> {
					this.Close(this);
					// Unsubscribing after closing stops the closed view model from receiving
					// busy-indicator messages.
					_messenger.Unsubscribe<ClearBusyIndicator>(_busyindicatorchanged);
				});
				return _goBack;
			}
		}
		public MvxCommand BottomCommand {
			get { 
				_goRegistrationStep3 = _goRegistrationStep3 ?? new MvxCommand (async () => {
					if (LocalValidate()){
						IsBusy = true;
						ServiceResponse response = await ServerValidate();
						// Busy is cleared here only when an error message exists; on success it
						// stays set during navigation, and on a third server failure the callback
						// already cleared it and left the message null, so no alert appears.
						if (!response.success && !String.IsNullOrWhiteSpace(response.errorMessage))
						{
							IsBusy = false;
							//show alert dialog popup
							_dialogservice.Alert(response.errorMessage);
						}
						if (response.success) {
							ShowViewModel<RegistrationStep4ViewModel> ();
						}
					}
					else{
						//show alert dialog popup
						_dialogservice.Alert(Resources.invalidVinLocal);
					}
				});
				return _goRegistrationStep3;
			}
		}

		public bool CanGoCustomerSupport {
			get{ return _canGoCustomerSupport; }
			set { _canGoCustomerSupport = value; RaisePropertyChanged (() => CanGoCustomerSupport); }
		}

		public IMvxCommand GoCustomerSupportCommand {
			get {
				_goCustomerSupport = _goCustomerSupport ?? new MvxCommand (() => {
					// Disabling first stops a second tap from opening the support screen twice; it
					// is re-enabled here only when offline, otherwise through
					// CangocustomerSupportMessage.
					CanGoCustomerSupport = false;
					if (!CrossConnectivity.Current.IsConnected) {
						_dialogservice.Alert(Resources.connectionLost);
						CanGoCustomerSupport = true;
					}else{
						ShowViewModel<ContactCustomerSupportViewModel>();
					}
				}, () => CanGoCustomerSupport);
				return _goCustomerSupport;
			}
		}

		private bool LocalValidate()
		{
			// For example, a 16-character entry, or 17 characters with a dash, fails and counts as
			// an attempt before any server call.
			if (string.IsNullOrWhiteSpace (Vin) || Vin.Trim().Length != 17 || !AlphanumericString()) {
				//counting failure attempts
				_registrationservice.FailedAttempts++;
				// The first failure only counts; the second shows the support link and saves the
				// normalized VIN; the third resets the counter to zero, so a fourth failure
				// behaves like a first.
				if (_registrationservice.FailedAttempts == 2) {
					IsCustomerSupportVisible = true;
					_registrationservice.VIN = Vin == null ? null : Vin.Trim().ToUpper();
				}else if (_registrationservice.FailedAttempts >= 3) {
					IsBusy = false;
					_registrationservice.FailedAttempts = 0;
					_registrationservice.VIN = Vin == null ? null : Vin.Trim().ToUpper();
					ShowViewModel<BarcodeErrorViewModel>();
				}
				return false;
			}
			return true;
		}

		private bool AlphanumericString(){
			if (Vin == null) {
				return false;
			}
			string testing = Vin.Trim();
			foreach (char c in testing) {
				// Char.IsLetterOrDigit accepts any Unicode letter or digit, not just ASCII ones.
				if (!Char.IsLetterOrDigit(c)) {
					return false;
				}
			}
			return true;
		}

		private async Task<ServiceResponse> ServerValidate()
		{
			// Whichever callback ValidateVIN invokes fills this object, which is returned after
			// the await.
			ServiceResponse response = new ServiceResponse {success = false, errorMessage = null};
			var result = await _registrationservice.ValidateVIN(Vin, (s)=>{
				Status = s;
				_registrationservice.VIN = Vin.Trim().ToUpper();
				response.success =  true;
			}, (code,message)=>{
				string errorMessage = string.Format("{0} ({1}) - {2}",Resources.error,code,message);
				// Empty code and message are treated as a lost connection and shown without
				// counting an attempt.
				if (String.IsNullOrEmpty(code) && String.IsNullOrEmpty(message)) {
					response.errorMessage = Resources.connectionLost;
				}else{
					_registrationservice.FailedAttempts++;
					if (_registrationservice.FailedAttempts == 2) {
						IsCustomerSupportVisible = true;
						_registrationservice.VIN = Vin.Trim().ToUpper();
						response.errorMessage = Resources.invalidVinVelrenia;
					}
					else if (_registrationservice.FailedAttempts >= 3) {
						IsBusy = false;
						_registrationservice.FailedAttempts = 0;
						_registrationservice.VIN = Vin.Trim().ToUpper();
						ShowViewModel<BarcodeErrorViewModel>();
					}else{
						response.errorMessage = Resources.invalidVinVelrenia;
					}
				}
				
			});
			return response;
		}
	}
}
