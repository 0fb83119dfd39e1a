/*
 * View model for the third step of adding a vehicle. It loads the customer's details on start and
 * collects a five-character key code. It checks the code locally, then on the server, then adds
 * the vehicle and syncs the vehicle list before opening step four. Messenger subscriptions made in
 * the constructor let other screens set the busy state and whether customer support can be opened.
 * Server rejections add to a failed-attempt counter kept on the registration service, and the
 * third rejection resets it and opens the barcode error screen.
 */
using Acr.DeviceInfo;
using Acr.UserDialogs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Messages;
using RalriZa.Core.Services;
using System;
using System.Threading.Tasks;
using Plugin.Connectivity;

namespace RalriZa.Core.ViewModels
{
    public class AddVehicleStep3ViewModel : ViewModelBase
    {
        private readonly IUserDialogs _dialogservice;
        private readonly IRegistrationService _registrationservice;
        private readonly IVehicleService _vehicleservice;
        private readonly ICustomerService _customerservice;
        /// <summary>
        /// MvvmCross messenger subscriptions are weak by default, so these tokens must stay
        /// referenced for the handlers to keep firing.
        /// </summary>
        IMvxMessenger _messenger;
        MvxSubscriptionToken _busyindicatorchanged;
        private MvxSubscriptionToken _cangocustomerSupportToken;

        public AddVehicleStep3ViewModel(IRegistrationService registrationservice, IVehicleService vehicleservice, ICustomerService customerService)
        {
            _registrationservice = registrationservice;
            _dialogservice = UserDialogs.Instance;
            _vehicleservice = vehicleservice;
            _customerservice = customerService;

            _messenger = Mvx.Resolve<IMvxMessenger>();
            // Any ClearKeyCodeBusyIndicator publisher can set IsBusy here. GoBack removes only
            // this subscription.
            _busyindicatorchanged = _messenger.Subscribe<ClearKeyCodeBusyIndicator>(OnMessageReceived);

            // Support is available by default until a CangocustomerSupportMessage says otherwise.
            CanGoCustomerSupport = true;
            _cangocustomerSupportToken = _messenger.Subscribe<CangocustomerSupportMessage>(message =>
            {
                // The message's IsClosed flag becomes the value that GoCustomerSupportCommand's
                // can-execute check returns.
                CanGoCustomerSupport = message.IsClosed;
            });
        }

        private void OnMessageReceived(ClearKeyCodeBusyIndicator message)
        {
            IsBusy = message.IsBusy;
        }

        /// <summary>
        /// Start returns to its caller before the customer lookup finishes, and KeyCode is cleared
        /// only after it completes. If BottomCommand runs before then, User is still null and
        /// AddVehicle fails without a message.
        /// </summary>
        public override async void Start()
        {
            base.Start();

            await GetCustomerDetails();
            KeyCode = string.Empty;
        }

        private bool _pageloaded;
        public bool PageLoaded
        {
            get { return _pageloaded; }
            set
            {
                _pageloaded = value;
                this.RaisePropertyChanged(() => PageLoaded);
                // A pending alert is shown only once the page is loaded. Whitespace-only messages
                // are dropped, and PendingAlert is cleared either way, so setting PageLoaded to
                // true again does not repeat the alert.
                if (_pageloaded && PendingAlert != null && PendingAlert.Pending)
                {
                    if (PendingAlert.Message != null && !string.IsNullOrWhiteSpace(PendingAlert.Message))
                    {
                        _dialogservice.Alert(PendingAlert.Message, null, null);
                    }
                    PendingAlert = null;
                }
            }
        }

        private PendingAlert _pendingalert;
        public PendingAlert PendingAlert
        {
            get { return _pendingalert; }
            set { _pendingalert = value; this.RaisePropertyChanged(() => PendingAlert); }
        }

        private User _user;
        public User User
        {
            get { return _user; }
            set { _user = value; this.RaisePropertyChanged(() => User); }
        }

        private bool _isbusy;
        public bool IsBusy
        {
            get { return _isbusy; }
            set { _isbusy = value; this.RaisePropertyChanged(() => IsBusy); }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set { _status = value; this.RaisePropertyChanged(() => Status); }
        }

        private string _keyCode;
        public string KeyCode
        {
            get
            {
                return _keyCode;
            }
            set
            {
                // The equality check stops a binding that writes back the same text from raising
                // another change notification.
                if (_keyCode != value)
                {
                    _keyCode = value;
                    RaisePropertyChanged(() => KeyCode);
                }
                
            }
        }

        private Vehicle _vehicle;
        public Vehicle Vehicle
        {
            get { return _vehicle; }
            set
            {
                if (_vehicle != value)
                {
                    _vehicle = value;
                    this.RaisePropertyChanged(() => Vehicle);
                }
            }
        }

        #region resources
        public string loadingText { get { return Resources.loadingTextKey; } }
        public string back { get { return Resources.back; } }
        public string addAVehicle { get { return Resources.addAVehicle; } }
        public string addVehicleStep3 { get { return Resources.addVehicleStep3; } }
        public string pleaseEnterKeyCode { get { return Resources.pleaseEnterKeyCode; } }
        public string pleaseEnterKey { get { return Resources.pleaseEnterKey; } }
        public string next { get { return Resources.next; } }
        public string linkToCustomer { get { return Resources.linkToCustomer; } }
        #endregion

        MvxCommand _goBack;
        public IMvxCommand GoBack
        {
            get
            {
                // The command is built on first access and then reused.
                _goBack = _goBack ?? new MvxCommand(() =>
                {
                    // The busy indicator is cleared and this view closed first. Only then is the
                    // key-code busy subscription dropped and support re-enabled for the view.
                    _messenger.Publish(new ClearBusyIndicator(this, false));
                    Close(this);
                    _messenger.Unsubscribe<ClearKeyCodeBusyIndicator>(_busyindicatorchanged);
                    // publish message to view so back button works
                    _messenger.Publish(new CangocustomerSupportMessage(this, true));
                });
                return _goBack;
            }
        }

        MvxCommand _goAddVehicleStep4;
        public IMvxCommand BottomCommand
        {
            get
            {
                // The steps run in order: connectivity, then local format, then server key-code
                // check, then adding the vehicle, then the list sync. Each early return after
                // IsBusy is set puts it back to false, but the success path leaves it true through
                // navigation. An empty error message means no alert, as when ServerValidate has
                // already opened the barcode error screen.
                _goAddVehicleStep4 = _goAddVehicleStep4 ?? new MvxCommand(async () =>
                {
                    // No Internet
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        _dialogservice.Alert(Resources.connectionLost);
                        return;
                    }

                    if (!Validate())
                    {
                        _dialogservice.Alert(Resources.invalidKeyCodeLocal);
                        return;
                    }


                    IsBusy = true;

                    var serverValid = await ServerValidate();
                    if (!serverValid.success)
                    {
                        IsBusy = false;
                        if (!string.IsNullOrWhiteSpace(serverValid.errorMessage))
                        {
                            _dialogservice.Alert(serverValid.errorMessage);
                        }

                        return;
                    }

                    var vehicleAdded = await AddVehicle();
                    if (!vehicleAdded.success)
                    {
                        IsBusy = false;
                        if (!string.IsNullOrWhiteSpace(vehicleAdded.errorMessage))
                        {
                            _dialogservice.Alert(vehicleAdded.errorMessage);
                        }

                        return;
                    }

                    // The failure callback does nothing, so step four opens whatever the sync
                    // result.
                    await _vehicleservice.RegistrationVehicleListSync( failure => { });

                    ShowViewModel<AddVehicleStep4ViewModel>();
                });
                return _goAddVehicleStep4;
            }
        }

        private bool _canGoCustomerSupport;
        public bool CanGoCustomerSupport
        {
            get
            {
                return _canGoCustomerSupport;
            }
            set
            {
                _canGoCustomerSupport = value;
                this.RaisePropertyChanged(() => CanGoCustomerSupport);
            }
        }

        MvxCommand _goCustomerSupport;
        public IMvxCommand GoCustomerSupportCommand
        {
            get
            {
                _goCustomerSupport = _goCustomerSupport ?? new MvxCommand(() =>
                {
                    // The flag is cleared before any check. The offline path restores it, while
                    // the navigation path leaves it false until a CangocustomerSupportMessage sets
                    // it again.
                    CanGoCustomerSupport = false;
                    // No Internet
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        _dialogservice.Alert(Resources.connectionLost);
                        CanGoCustomerSupport = true;
                        return;
                    }
                    ShowViewModel<ContactCustomerSupportViewModel>();
                }, () =>
                {
                    return CanGoCustomerSupport;
                });
                return _goCustomerSupport;
            }
        }

        bool Validate()
        {
            // For example, "AB12C" passes, "AB12" fails on length, and "AB-12" fails the character
            // check. The code is not trimmed here, so " AB12" is five characters long but fails
            // because the space is not a letter or digit.
            if (string.IsNullOrWhiteSpace(KeyCode) || KeyCode.Length != 5 || !AlphanumericString())
            {
                return false;
            }
            return true;
        }

        bool AlphanumericString()
        {
            if (KeyCode == null) return false;
            foreach (char c in KeyCode)
            {
                // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII, so
                // "ÄB12C" passes.
                if (!char.IsLetterOrDigit(c)) return false;
            }
            return true;
        }

        /// <summary>
        /// Passed to the customer lookup as its failure callback. The message waits in PendingAlert
        /// until PageLoaded is set.
        /// </summary>
        private void SetPendingAlert(string failure)
        {
            PendingAlert = new PendingAlert() { Pending = true, Message = failure };
        }

        private async Task<ServiceResponse> ServerValidate()
        {
            // The callbacks change this object, and it is read only after the awaited call
            // returns. If neither callback has run by then, the result is failure with no message,
            // so BottomCommand shows no alert.
            var response = new ServiceResponse { success = false, errorMessage = null };
            await _registrationservice.ValidateKeyCode(_registrationservice.VIN, KeyCode, result =>
            {
                Status = result;
                response.success = true;
                // The accepted code is stored trimmed and upper-cased, so "ab12c" becomes "AB12C".
                // AddVehicle later reads it from the registration service, not from KeyCode.
                _registrationservice.KeyCode = KeyCode.Trim().ToUpper();
            }, (code, message) =>
            {
                var error = $"{Resources.error} ({code}) - {message}";
                // A failure with neither a code nor a message is treated as a lost connection and
                // does not count as a failed attempt.
                if (string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(message))
                {
                    response.errorMessage = Resources.connectionLost;
                }
                else
                {
                    _registrationservice.FailedAttempts += 1;
                    // The counter lives on the registration service and is shared with
                    // AddVehicle's failures. With two earlier rejections the count reaches 3 here.
                    // It is then reset to 0, the code is saved, and the barcode error screen
                    // opens, while errorMessage stays null so no alert is added on top.
                    if (_registrationservice.FailedAttempts >= 3)
                    {
                        IsBusy = false;
                        _registrationservice.FailedAttempts = 0;
                        _registrationservice.KeyCode = KeyCode.Trim().ToUpper();

                        ShowViewModel<BarcodeErrorViewModel>();
                    }
                    else
                    {
                        response.errorMessage = Resources.invalidKeyCodeVelrenia;
                    }
                }
            });
            return response;
        }

        private async Task<ServiceResponse> AddVehicle()
        {
            var response = new ServiceResponse { success = false, errorMessage = null };
            // With no User loaded, the result is failure with a null message, so BottomCommand
            // clears the busy state without an alert.
            if (User != null)
            {
                // The VIN and key code come from the registration service, the latter set by a
                // successful ServerValidate. The postal code is upper-cased and trimmed, so " a1b
                // " becomes "A1B".
                await _vehicleservice.AddVehicle(_registrationservice.VIN, _registrationservice.KeyCode, User.FirstName.Trim(), User.LastName.Trim(),
                    User.PostalCode.ToUpper().Trim(), true, result =>
                {
                    Status = result;
                    response.success = true;
                }, (code, message) =>
                {
                    var error = $"{Resources.error} ({code}) - {message}";
                    // As in ServerValidate, a failure with an empty code and message counts as a
                    // lost connection and not as an attempt.
                    if (string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(message))
                    {
                        response.errorMessage = Resources.connectionLost;
                    }
                    else
                    {
                        _registrationservice.FailedAttempts += 1;
                        // This shares the same counter and threshold as the key-code check. Here
                        // the key code is not stored again before the barcode error screen opens.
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
            }
            return response;
        }

        private async Task GetCustomerDetails()
        {
            // User is copied from the service only after the lookup completes. Any failure text
            // the lookup passes back goes through SetPendingAlert and is shown once the page is
            // loaded.
            await _customerservice.GetCustomerDetails(SetPendingAlert);
            User = _customerservice.User;
        }
    }
}
