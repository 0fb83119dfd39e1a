/*
 * Collects a first name, last name and postal or ZIP code for one registration step, checks them
 * locally, then submits them with the VIN and key code held by the registration service through
 * the vehicle service. On success the trimmed entries are stored in the registration service and
 * RegistrationStep7ViewModel is shown; after repeated server rejections BarcodeErrorViewModel is
 * shown instead. The registration service is the state shared across steps: it supplies prefilled
 * values in Start and keeps a failed-attempt counter. Navigation to the next step is gated by a
 * flag that this class turns off after navigating and that a messenger subscription turns back on.
 */
using RalriZa.Core.Services;
using MvvmCross.Platform;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using RalriZa.Core.Helpers;
using RalriZa.Core.Entities;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using RestSharp;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Messages;
using Xamarin.Forms;

namespace RalriZa.Core.ViewModels
{
    public class RegistrationStep5ViewModel : ViewModelBase
    {
		private readonly IRegistrationService _registrationservice;
        private readonly IUserDialogs _dialogservice;
		private readonly IVehicleService _vehicleservice;
        /// <summary>
        /// Resolved from the MvvmCross container rather than injected; used both to listen for the
        /// step-7 message and to publish messages when going back.
        /// </summary>
        IMvxMessenger _messenger;
        /// <summary>
        /// The token is kept in a field because MvvmCross messenger subscriptions stay alive only
        /// while their token is referenced.
        /// </summary>
        MvxSubscriptionToken _canNavSetp7Token;

        public RegistrationStep5ViewModel(IRegistrationService registrationservice, IVehicleService vehicleservice)
		{
			_registrationservice = registrationservice;
			_vehicleservice = vehicleservice;
            _dialogservice = UserDialogs.Instance;

            _messenger = Mvx.Resolve<IMvxMessenger>();
            // Starts enabled so the bottom command can run on first display; the subscription
            // below sets it from each message's IsClosed value.
            CanNavRegistrationStep7 = true;
            _canNavSetp7Token = _messenger.Subscribe<CanNavRegistrationStep7Message>((message) =>
            {
                this.CanNavRegistrationStep7 = message.IsClosed;
            });
        }

		public override void Start()
		{
			base.Start();

			// Resetting here means the three-failure limit in ServerValidate counts only attempts
			// made since this screen last started.
			_registrationservice.FailedAttempts = 0;

			// All error flags are cleared so a revisited screen shows no stale highlighting; the
			// setters skip notification when the value is already false.
			EntryError = false;
			ValidationError = false;
			FirstNameError = false;
			LastNameError = false;
			PostalCodeError = false;

			//if we are not at the top of the registration stack ... pre-populate the users 
			//first name, last name and postal code from the registration model.
			if (_registrationservice.FirstName != null)
			{
				FirstName = _registrationservice.FirstName;
			}

			if (_registrationservice.LastName != null)
			{
				LastName = _registrationservice.LastName;
			}

			if(_registrationservice.PostalCode != null)
			{
				PostalOrZipCode = _registrationservice.PostalCode;
			}

		}

		string _status;
		public string Status
		{
			get { return _status; }
			set
			{
				_status = value;
				RaisePropertyChanged(() => Status);
			}
		}

		bool _isbusy;
		public bool IsBusy
		{
			get { return _isbusy; }
			set
			{
				_isbusy = value;
				RaisePropertyChanged(() => IsBusy);
			}
		}

		bool _validationError;
		public bool ValidationError
		{
			get { return _validationError; }
			set
			{
				// The equality guard avoids raising PropertyChanged when Validate reassigns the
				// same value.
				if (_validationError == value)
					return;
				_validationError = value;
				RaisePropertyChanged(() => ValidationError);
			}
		}

		bool _entryerror;
		public bool EntryError
		{
			get { return _entryerror; }
			set
			{
				if (_entryerror == value)
					return;
				_entryerror = value;
				RaisePropertyChanged(() => EntryError);
			}
		}

		bool _firstNameError;
		public bool FirstNameError
		{
			get { return _firstNameError; }
			set
			{
				if (_firstNameError == value)
					return;
				_firstNameError = value;
				RaisePropertyChanged(() => FirstNameError);
			}
		}

		bool _lastNameError;
		public bool LastNameError
		{
			get { return _lastNameError; }
			set
			{
				if (_lastNameError == value)
					return;
				_lastNameError = value;
				RaisePropertyChanged(() => LastNameError);
			}
		}

		bool _postalCodeError;

		public bool PostalCodeError
		{
			get { return _postalCodeError; }
			set
			{
				if (_postalCodeError == value)
					return;
				_postalCodeError = value;
				RaisePropertyChanged(() => PostalCodeError);
			}
		}

		bool _lookuperror;
		public bool LookupError
		{
			get { return _lookuperror; }
			set
			{
				_lookuperror = value;
				RaisePropertyChanged(() => LookupError);
			}
		}

		RalriZa.Core.Entities.User _user;
		public RalriZa.Core.Entities.User User
		{
			get { return _user; }
			set
			{
				if (_user == value)
					return;
				_user = value;
				RaisePropertyChanged(() => User);
			}
		}

        public string loadingText
        {
            get { return Resources.loadingTextPersonal; }
        }
        public string back
        {
            get { return Resources.back; }
        }
        public string registration
        {
            get { return Resources.registration; }
        }
        public string couldNotProceed
        {
            get { return Resources.couldNotProceed; }
        }
        public string registrationStep5
        {
            get { return Resources.registrationStep5; }
        }

		string _firstName;
        public string FirstName
		{
			get { return _firstName; }
			set
			{
				if (_firstName == value)
					return;
				_firstName = value;
				RaisePropertyChanged(() => FirstName);
			}
		}

        public string firstNameCaps
        {
            get { return Resources.firstNameCaps; }
        }

        /// <summary>
        /// Device.OnPlatform runs only the action for the current platform, so the placeholder is
        /// the caps label on Android and an empty string elsewhere.
        /// </summary>
        public string firstNamePlaceholderCaps
        {
            get
            {
                var placeholdervalue = string.Empty;

                Device.OnPlatform(
                    Android: () =>
                    {
                        placeholdervalue = Resources.firstNameCaps;
                    });

                return placeholdervalue;
            }
        }

		string _lastname;
		public string LastName
		{
			get { return _lastname; }
			set
			{
				if (_lastname == value)
					return;
				_lastname = value;
				RaisePropertyChanged(() => LastName);
			}
		}

        public string lastNameCaps
        {
            get { return Resources.lastNameCaps; }
        }

        public string lastNamePlaceholderCaps
        {
            get
            {
                var placeholdervalue = string.Empty;

                Device.OnPlatform(
                    Android: () =>
                    {
                        placeholdervalue = Resources.lastNameCaps;
                    });

                return placeholdervalue;
            }
        }

        string _postalcode;
		public string PostalOrZipCode
		{
			get { return _postalcode; }
			set
			{
				if (_postalcode == value)
					return;
				_postalcode = value;
				RaisePropertyChanged(() => PostalOrZipCode);
			}
		}

        public string postalCodeCaps
        {
            get { return Resources.postalCodeCaps; }
        }

        public string postalCodePlaceholderCaps
        {
            get
            {
                var placeholdervalue = string.Empty;

                Device.OnPlatform(
                    Android: () =>
                    {
                        placeholdervalue = Resources.postalCodeCaps;
                    });

                return placeholdervalue;
            }
        }

        public string next
        {
            get { return Resources.next; }
        }

        #region Alert commands

        private MvxCommand _firstnamealert;
        public IMvxCommand FirstNameAlert
        {
            get
            {
                // Created once on first access and reused, so bindings always see the same command
                // instance.
                _firstnamealert = _firstnamealert ?? new MvxCommand(async () =>
                {
                    await _dialogservice.AlertAsync(Resources.firstNameRequiredToRegister);
                });

                return _firstnamealert;
            }
        }

        private MvxCommand _lastnamealert;
        public IMvxCommand LastNameAlert
        {
            get
            {
                _lastnamealert = _lastnamealert ?? new MvxCommand(async () =>
                {
                    await _dialogservice.AlertAsync(Resources.lastNameRequiredToRegister);
                });

                return _lastnamealert;
            }
        }

        private MvxCommand _postalcodealert;
        public IMvxCommand PostalCodeAlert
        {
            get
            {
                _postalcodealert = _postalcodealert ?? new MvxCommand(async () =>
                {
                    // PostalMessage picks between the missing and the invalid text at the moment
                    // the alert is shown.
                    await _dialogservice.AlertAsync(PostalMessage());
                });

                return _postalcodealert;
            }
        }

        #endregion

        private MvxCommand _goBack;
        public IMvxCommand GoBack
        {
            get
            {
                _goBack = _goBack ?? new MvxCommand(() =>
                {

                    // These messages are published before Close so other screens can restore their
                    // navigation and busy states.
                    _messenger.Publish(new CanNavRegistrationStep5Message(this, true));
                    _messenger.Publish(new CangocustomerSupportMessage(this, true));
                    _messenger.Publish(new ClearKeyCodeBusyIndicator(this, false));

                    Close(this);
				});

                return _goBack;
            }
        }

        private bool _canNavRegistrationStep7;
        public bool CanNavRegistrationStep7
        {
            get
            {
                return _canNavRegistrationStep7;
            }

            set
            {
                _canNavRegistrationStep7 = value;
                RaisePropertyChanged(() => CanNavRegistrationStep7);
            }
        }

        private MvxCommand _goregistrationstep6;
        public IMvxCommand BottomCommand
        {
            get
            {
                // The can-execute delegate reads CanNavRegistrationStep7, which is how a completed
                // navigation disables this command.
                _goregistrationstep6 = _goregistrationstep6 ?? new MvxCommand(async () =>
                {

                    // Validate also sets the per-field error flags that the view binds to, so
                    // returning early still shows which field failed.
                    if (!Validate())
                        return;

                    IsBusy = true;

                    //validate against server here ...
                    ServiceResponse response = await ServerValidate();

                    if(!response.success)
                    {
                        // A blank message means no alert; this is the case when ServerValidate has
                        // already navigated to BarcodeErrorViewModel.
                        if(!string.IsNullOrWhiteSpace(response.errorMessage))
                            _dialogservice.Alert(response.errorMessage);
                        
                        IsBusy = false;
                        return;
                    }
                
                    IsBusy = false;
					ShowViewModel<RegistrationStep7ViewModel>();
					// Cleared after navigating so a second tap cannot push another step 7 until a
					// CanNavRegistrationStep7Message arrives with IsClosed true.
					CanNavRegistrationStep7 = false;
				}, () => CanNavRegistrationStep7);

                return _goregistrationstep6;
            }
        }

        #region private methods

        private void SaveEntryValues()
        {
			// Trim would throw on null; this runs only from the success callback, after Validate
			// has rejected null or blank fields.
			_registrationservice.FirstName = FirstName.Trim();
			_registrationservice.LastName = LastName.Trim();
			_registrationservice.PostalCode = PostalOrZipCode.Trim();
		}

		private bool Validate()
		{
            // A name of only spaces is in error too, since it would be sent trimmed to empty.
            FirstNameError = String.IsNullOrWhiteSpace(FirstName);
            LastNameError = String.IsNullOrWhiteSpace(LastName);
			// The field is in error only when neither format matches: "k1a 0b6" passes as a postal
			// code, "12345-6789" as a ZIP code, "1234" fails both.
			PostalCodeError = (!ValidPostalCode() && !ValidZipCode());
			EntryError = FirstNameError || LastNameError || PostalCodeError;

            return !EntryError;
		}

		private bool ValidPostalCode()
		{
			if (string.IsNullOrEmpty(PostalOrZipCode))
				return false;

			// Input is trimmed and upper-cased first, so lower-case entries match; the space
			// between the two halves is optional, and the first letter excludes D, F, I, O, Q, U,
			// W and Z.
			return System.Text.RegularExpressions.Regex.IsMatch(PostalOrZipCode.Trim().ToUpper(), "^[ABCEGHJKLMNPRSTVXY][0-9][ABCEGHJKLMNPRSTVWXYZ] ?[0-9][ABCEGHJKLMNPRSTVWXYZ][0-9]$");
		}

		private bool ValidZipCode()
		{
			if (string.IsNullOrEmpty(PostalOrZipCode))
				return false;

			// Accepts five digits, optionally followed by a hyphen or whitespace character and
			// four more digits.
			return System.Text.RegularExpressions.Regex.IsMatch(PostalOrZipCode.Trim().ToUpper(), @"^\d{5}(?:[-\s]\d{4})?$");
		}

		private async Task<ServiceResponse> ServerValidate()
		{
			// Starts as a failure with no message, so unless the success callback has run by the
			// time the await returns, the caller stops without an alert.
			var response = new ServiceResponse { success = false, errorMessage = null };

            // The server receives the postal code upper-cased, while SaveEntryValues stores it
            // only trimmed, keeping the user's casing.
            var result = await _vehicleservice.AddVehicle(_registrationservice.VIN, _registrationservice.KeyCode, FirstName.Trim(), LastName.Trim(), PostalOrZipCode.ToUpper().Trim(), false, 
                (result_json) =>
                {
                    Status = result_json;
                    response.success = true;
                    SaveEntryValues();
                },
                (code, message) =>
                {
                    // This formatted text goes only to debug output; the user sees one of the
                    // resource messages set below.
                    var errorMsg = string.Format("{0} ({1}) - {2}", Resources.error, code, message);
                    Debug.WriteLine(errorMsg);
                    // Empty code and message together are treated as a lost connection and do not
                    // count toward the failed-attempt limit.
                    if(string.IsNullOrEmpty(code) && string.IsNullOrEmpty(message))
                    {
                        response.errorMessage = Resources.connectionLost;
                    }
                    else
                    {
                        // On the third counted rejection (counter 3) the counter resets to 0, the
                        // entries are stored, and BarcodeErrorViewModel is shown with errorMessage
                        // left null, so the caller shows no alert.
                        _registrationservice.FailedAttempts += 1;
                        if (_registrationservice.FailedAttempts >= 3)
                        {
                            IsBusy = false;
                            _registrationservice.FailedAttempts = 0; //reset failed attempts
                            _registrationservice.FirstName = FirstName.Trim();
						    _registrationservice.LastName = LastName.Trim();
						    _registrationservice.PostalCode = PostalOrZipCode.Trim();
                            ShowViewModel<BarcodeErrorViewModel>();
                            CanNavRegistrationStep7 = false;
                        }
                        else
                        {
                            response.errorMessage = Resources.invalidRegistrationServer; 
                        }
                    }
                });

            return response;
		}

        /// <summary>
        /// Null or empty input gets the required text; anything else, including whitespace only,
        /// gets the invalid-format text.
        /// </summary>
        private string PostalMessage()
        {
            if (string.IsNullOrEmpty(PostalOrZipCode))
                return Resources.postalCodeRequiredToRegister;

            return Resources.invalidPostalCodeRegistration;
        }

        #endregion private methods
    }
}
