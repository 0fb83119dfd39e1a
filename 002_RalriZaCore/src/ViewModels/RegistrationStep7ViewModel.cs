/*
 * Drives the agreement step of registration. The user must tick both the privacy and
 * user-agreement boxes, and BottomCommand then registers the vehicle with the server. The accept
 * flow runs Validate, then a connectivity check, then ServerValidate, which sends the registration
 * service's VIN, key code, names and postal code to the vehicle service. On success it syncs the
 * vehicle list and opens RegistrationStep6ViewModel. CanGoAcceptPolicies gates the command: it is
 * cleared when a tap starts, set back on each failure path, and otherwise changed only by
 * CanGoAcceptPoliciesMessage.
 */
using System;
using MvvmCross.Core.ViewModels;
using System.Threading.Tasks;
using Acr.UserDialogs;
using RalriZa.Core.Services;
using MvvmCross.Plugins.Messenger;
using Plugin.Connectivity;
using RalriZa.Core.Helpers;

namespace RalriZa.Core.ViewModels
{
    public class RegistrationStep7ViewModel : ViewModelBase
    {
		private readonly ICustomerService _customerservice;
		private readonly IRegistrationService _registrationservice;
		private readonly IRoadSideAssistanceService _roadsideassistanceservice;
		private readonly IOwnersManualService _ownersmanualservice;
		private readonly IVehicleService _vehicleservice;
		private readonly IUserDialogs _dialogservice;
		private IMvxMessenger _messenger;
		private MvxSubscriptionToken _canGoAcceptPoliciesToken;

		public RegistrationStep7ViewModel(ICustomerService customerservice, IRegistrationService registrationservice, 
			IRoadSideAssistanceService roadsideassistanceservice, IOwnersManualService ownersmanualservice, 
			IVehicleService vehicleservice, IMvxMessenger messenger)
		{
			_customerservice = customerservice;
			_registrationservice = registrationservice;
			_roadsideassistanceservice = roadsideassistanceservice;
			_ownersmanualservice = ownersmanualservice;
			_vehicleservice = vehicleservice;
			_dialogservice = UserDialogs.Instance;
			_messenger = messenger;

			// Starts enabled so the first tap can run.
			CanGoAcceptPolicies = true;
			// Another screen reports through this message whether the accept button may be used
			// again; the token is kept in a field, so the subscription lives as long as this view model.
			_canGoAcceptPoliciesToken = _messenger.Subscribe<CanGoAcceptPoliciesMessage>((message) =>
			{
				CanGoAcceptPolicies = message.IsClosed;
			});
		}

		public override void Start ()
		{
			base.Start ();
		}

		bool _isbusy;
		public bool IsBusy {
			get {
				return _isbusy;
			}
			set { 
				_isbusy = value; 
				RaisePropertyChanged (() => IsBusy); 
			}
		}

		bool _agreeprivacy;
		public bool AgreePrivacy {
			get {
				return _agreeprivacy;
			}
			set { 
				_agreeprivacy = value; 
				RaisePropertyChanged (() => AgreePrivacy); 
			}
		}

		bool _agreeuser;
		public bool AgreeUser {
			get {
				return _agreeuser;
			}
			set { 
				_agreeuser = value; 
				RaisePropertyChanged (() => AgreeUser); 
			}
		}

		string _status;
		public string Status {
			get {
				return _status;
			}
			set { 
				_status = value; 
				RaisePropertyChanged (() => Status); 
			}
		}

		string _loadingtext;
		public string loadingText {
			get {
				return _loadingtext;
			}
			set { 
				_loadingtext = value; 
				RaisePropertyChanged (() => loadingText); 
			}
		}

		public string back {
			get {
				return Resources.back;
			}
		}

		public string registration {
			get {
				return Resources.registration;
			}
		}

		public string registrationStep6 {
			get {
				return Resources.registrationStep6;
			}
		}

		public string registrationStep7 {
			get {
				return Resources.registrationStep7;
			}
		}

		public string iHaveReadPrivacy {
			get {
				return Resources.iHaveReadPrivacy;
			}
		}

		public string iHaveReadUser {
			get {
				return Resources.iHaveReadUser;
			}
		}

		public string privacyPolicyCaps {
			get {
				return Resources.privacyPolicyCaps;
			}
		}

		public string userAgreementCaps {
			get {
				return Resources.userAgreementCaps;
			}
		}

		public string accept {
			get {
				return Resources.accept;
			}
		}


		MvxCommand _goBack;
		public IMvxCommand GoBack {
			get {
				_goBack = _goBack ?? new MvxCommand (() => {
					// Subscribers receive the true flag before this view model closes.
					_messenger.Publish<CanNavRegistrationStep7Message>(new CanNavRegistrationStep7Message(this, true));
					Close(this);
				});
				return _goBack;
			}
		}
		MvxCommand __goToPrivacyPolicy;
		public IMvxCommand GoToPrivacyPolicy {
			get {
				__goToPrivacyPolicy = __goToPrivacyPolicy ?? new MvxCommand (() => {
					// With no connection, only an alert is shown and no page opens; the user
					// agreement command makes the same check.
					if (!CrossConnectivity.Current.IsConnected)
					{
						_dialogservice.Alert (Resources.connectionLost, null, null);
						return;
					}
						
					ShowViewModel<PrivacyPolicyViewModel> ();
				});
				return __goToPrivacyPolicy;
			}
		}

		MvxCommand _goToUserAgreement;
		public IMvxCommand GoToUserAgreement {
			get {
				_goToUserAgreement = _goToUserAgreement ?? new MvxCommand (() => {
					if (!CrossConnectivity.Current.IsConnected)
					{
						_dialogservice.Alert (Resources.connectionLost, null, null);
						return;
					}

					ShowViewModel<UserAgreementViewModel> ();
				});
				return _goToUserAgreement;
			}
		}

		bool _canGoAcceptPolicies;
		public bool CanGoAcceptPolicies {
			get {
				return _canGoAcceptPolicies;
			}
			set { 
				_canGoAcceptPolicies = value; 
				RaisePropertyChanged (() => CanGoAcceptPolicies); 
			}
		}

		MvxCommand _acceptPolicies;
		public IMvxCommand BottomCommand {
			get {
				_acceptPolicies = _acceptPolicies ?? new MvxCommand (async() => {
					// Cleared first so the can-execute delegate below reports false while the
					// attempt runs. Each early return sets it back to true before showing its
					// alert.
					CanGoAcceptPolicies = false;

					if (!Validate())
					{
						CanGoAcceptPolicies = true;
						_dialogservice.Alert (Resources.mustAgree, null, null);

						return;
					}
					if(!CrossConnectivity.Current.IsConnected)
					{
						CanGoAcceptPolicies = true;
						_dialogservice.Alert (Resources.connectionLost, null, null);
						return;
					}

					IsBusy = true;

					// IsBusy stays true across both the server call and the list sync. It is
					// cleared on the failure return and again before navigating.
					ServiceResponse serverResult = await ServerValidate ();
					if (!serverResult.success)
					{
						CanGoAcceptPolicies = true;
						// A failure with no message shows no alert here. That includes the third
						// failed attempt, which opens the barcode error screen inside
						// ServerValidate.
						if(!String.IsNullOrWhiteSpace(serverResult.errorMessage))
							_dialogservice.Alert (serverResult.errorMessage, null, null);
						IsBusy = false;
						return;
					}

					await _vehicleservice.RegistrationVehicleListSync((failure) =>
					{
						//not doing anything with the error because this is non-blocking.
					});

					// On success CanGoAcceptPolicies is left false, so the command stays disabled
					// until a CanGoAcceptPoliciesMessage sets it.
					IsBusy = false;
					ShowViewModel<RegistrationStep6ViewModel>();
				}, () => CanGoAcceptPolicies);
				return _acceptPolicies;
			}
		}

		bool Validate()
		{
			// True only when both boxes are ticked; if either is false the result is false.
			if (AgreeUser && AgreePrivacy) return true;
			return false;
		}

		async Task<ServiceResponse> ServerValidate()
		{
			// Starts as a failure with no message, and the AddVehicle callbacks change it. It is
			// returned after the awaited call completes, so a call that runs neither callback
			// gives a failure that shows no alert.
			ServiceResponse response = new ServiceResponse(){ success = false, errorMessage = null };
			// Names are trimmed, and the postal code is upper-cased and trimmed, before sending.
			await _vehicleservice.AddVehicle(_registrationservice.VIN, _registrationservice.KeyCode, _registrationservice.FirstName.Trim(), _registrationservice.LastName.Trim(), _registrationservice.PostalCode.ToUpper().Trim(), true     ,(result) =>
			{
				Status = result;
				response.success = true;
			}, (code, message) =>
			{
            	// An empty code together with an empty message counts as a lost connection, not as
            	// a failed attempt.
            	if (String.IsNullOrEmpty(code) && String.IsNullOrEmpty(message))
            	{
                	response.errorMessage = Resources.connectionLost;
            	}
            	else
            	{
                	_registrationservice.FailedAttempts++;
                	// For example, the first and second server rejections each set
                	// invalidRegistrationServer. The third resets the count to 0, clears IsBusy
                	// and opens BarcodeErrorViewModel, leaving errorMessage null.
                	if (_registrationservice.FailedAttempts >= 3)
                	{
						IsBusy = false;
						_registrationservice.FailedAttempts = 0;
                    	ShowViewModel<BarcodeErrorViewModel>();
                	}
                	else
                	{
                    	response.errorMessage = Resources.invalidRegistrationServer;
                	}
            	}
			});
			return response;
		}
    }
}
