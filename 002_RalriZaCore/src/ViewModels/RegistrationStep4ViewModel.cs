/*
 * Drives the registration step where the user enters a five-character key code for the VIN held by
 * the registration service. Start resets the failure counter and loads the VIN and any stored key
 * code. The bottom command checks the code locally, then asks the service to validate it, and the
 * service reports through a success callback or a failure callback. Success stores the normalized
 * code and opens step five. A third rejection opens a barcode error screen instead, and other
 * failures give an error text that the command shows in an alert.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using RalriZa.Core.Messages;
using RalriZa.Core.Services;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Core.ViewModels;
using RestSharp;
using RalriZa.Core.Helpers;
using MvvmCross.Plugins.Messenger;
using Plugin.Connectivity;

namespace RalriZa.Core.ViewModels
{
    public class RegistrationStep4ViewModel : ViewModelBase
    {
        private readonly IRegistrationService _registrationservice;
        private readonly IUserDialogs _dialogservice;
        /// <summary>
        /// Keeping the subscription tokens in fields keeps the subscriptions alive, since the
        /// MvvmCross messenger holds subscribers weakly and drops one once its token is collected.
        /// </summary>
        private IMvxMessenger _messenger;
        private MvxSubscriptionToken _busyindicatorchanged;
        private MvxSubscriptionToken _canNavStep5Token;
        private MvxSubscriptionToken _cangocustomerSupportToken;

        private bool _isbusy;
        private string _status; 
        private string _keyCode;
        private string _vin;

        public RegistrationStep4ViewModel(IRegistrationService registrationservice)
        {
            _registrationservice = registrationservice;
            _dialogservice = UserDialogs.Instance;
            _messenger = Mvx.Resolve<IMvxMessenger>();
            // Both navigation flags start enabled. Messages from other screens set them back from
            // their IsClosed value after this screen has turned them off.
            CanNavRegistrationStep5 = true;
            _busyindicatorchanged = _messenger.Subscribe<ClearKeyCodeBusyIndicator>(OnMessageReceived);
            _canNavStep5Token = _messenger.Subscribe<CanNavRegistrationStep5Message>(Message => { this.CanNavRegistrationStep5 = Message.IsClosed; });
            CanGoCustomerSupport = true;
            _cangocustomerSupportToken = _messenger.Subscribe<CangocustomerSupportMessage>(message => {CanGoCustomerSupport = message.IsClosed;});
        }

        private void OnMessageReceived(ClearKeyCodeBusyIndicator message)
        {
            IsBusy = message.IsBusy;
        }

        public override void Start()
        {
            base.Start();
            // The counter restarts at zero each time the screen starts, so the three-rejection
            // limit counts attempts within one visit.
            _registrationservice.FailedAttempts = 0;
            Vin = _registrationservice.VIN;
            KeyCode = string.Empty;
            // A code stored on an earlier pass, for example before going on to step five, is shown
            // again. Otherwise the field starts empty rather than null.
            if (_registrationservice.KeyCode != null)
            {
                KeyCode = _registrationservice.KeyCode;
            }
        }

        // Properties
        public bool IsBusy
        {
            get { return _isbusy; }
            set
            {
                _isbusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public string KeyCode
        {
            get { return _keyCode; }
            set
            {
                // Skipping an unchanged value avoids a redundant change notification when the
                // binding writes back the same text.
                if (_keyCode != value)
                {
                    _keyCode = value;
                    RaisePropertyChanged(() => KeyCode);
                }
            }
        }

        public string Vin {
            get { return _vin; }
            set 
            { 
                _vin = value;
                RaisePropertyChanged(() => Vin);
            }
        }

        public String loadingText
        {
            get { return Resources.loadingTextKey; }
        }

        public String back
        {
            get { return Resources.back; }
        }

        public String registration
        {
            get { return Resources.registration; }
        }

        public String registrationStep4
        {
            get { return Resources.registrationStep4; }
        }

        public String pleaseEnterKeyCode
        {
            get { return Resources.pleaseEnterKeyCode; }
        }

        public String pleaseEnterKey
        {
            get { return Resources.pleaseEnterKey; }
        }

        public String next
        {
            get { return Resources.next; }
        }

        public String linkToCustomer
        {
            get { return Resources.linkToCustomer; }
        }

        private MvxCommand _goBack;
        public IMvxCommand GoBack
        {
            get
            {
                // The command is built once and reused. It clears the shared busy indicator first,
                // then closes this screen. Only the busy-indicator subscription is released here,
                // while the two navigation-flag subscriptions stay registered.
                _goBack = _goBack ?? new MvxCommand(() =>
                {
                    _messenger.Publish<ClearBusyIndicator>(new ClearBusyIndicator(this, false));
                    Close(this);
                    _messenger.Unsubscribe<ClearKeyCodeBusyIndicator>(_busyindicatorchanged);
                    //Message for Initial Registration CustomerSupport Nav
                    _messenger.Publish<CangocustomerSupportMessage>(new CangocustomerSupportMessage(this, true));
                });
                return _goBack;
            }
        }

        private bool _canNavRegistrationStep5;
        public bool CanNavRegistrationStep5
        {
            get { return _canNavRegistrationStep5; }
            set
            {
                _canNavRegistrationStep5 = value;
                RaisePropertyChanged(() => CanNavRegistrationStep5);
            }
        }

        private MvxCommand _goRegistrationStep4;
        public IMvxCommand BottomCommand
        {
            get
            {
                // The async lambda runs without being awaited by its caller. The canExecute
                // delegate ties the button to CanNavRegistrationStep5, which is set false once the
                // server step navigates away.
                _goRegistrationStep4 = _goRegistrationStep4 ?? new MvxCommand(async () =>
                {
                    if (!LocalValidate())
                    {
						_dialogservice.Alert(Resources.invalidKeyCodeLocal);
                        return;
                    }
                    IsBusy = true;
                    // Server Validate
					ServiceResponse response = await ServerValidate();
                    // The busy flag is reset and an alert shown only for a failure that carries a
                    // message. After a success the flag stays set. On the third rejection the
                    // error callback has already cleared it and left the message null, so no alert
                    // appears.
                    if (!response.success && !string.IsNullOrWhiteSpace(response.errorMessage))
                    {
						IsBusy = false;
						_dialogservice.Alert(response.errorMessage);
                    }
                }, () => CanNavRegistrationStep5);
                return _goRegistrationStep4;
            }
        }

        private bool _canGoCustomerSupport;
        public bool CanGoCustomerSupport
        {
            get { return _canGoCustomerSupport; }
            set
            {
                _canGoCustomerSupport = value;
                RaisePropertyChanged(() => CanGoCustomerSupport);
            }
        }

        private MvxCommand _goCustomerSupport;
        public IMvxCommand GoCustomerSupportCommand
        {
            get
            {
                _goCustomerSupport = _goCustomerSupport ?? new MvxCommand(() =>
                {
                    // The flag is lowered before the connectivity check so repeated taps cannot
                    // open the support screen twice. It is restored here only when there is no
                    // connection. After a successful navigation it stays false until a
                    // CangocustomerSupportMessage resets it.
                    CanGoCustomerSupport = false;
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        _dialogservice.Alert(Resources.connectionLost);
                        CanGoCustomerSupport = true;
                        return;
                    }
                    ShowViewModel<ContactCustomerSupportViewModel>();
                }, () => CanGoCustomerSupport);
                return _goCustomerSupport;
            }
        }

        #region Helpers
        private bool LocalValidate()
        {
            // Trimming happens before the length and character checks. For example, " ab12c "
            // passes with five characters, while "ab-1c" fails on the hyphen. The untrimmed text
            // is what ServerValidate sends to the service.
            if (string.IsNullOrEmpty(KeyCode) || KeyCode.Trim().Length != 5 || !IsAlphanumericString())
            {
                return false;
            }
            return true;
        }   
        
        private bool IsAlphanumericString()
        {
            if (KeyCode == null)
            {
                return false;
            }
            foreach (char c in KeyCode.Trim())
            {
                // char.IsLetterOrDigit accepts Unicode letters and digits, not just ASCII ones, so
                // a code such as "é1234" passes the local check.
                if (!char.IsLetterOrDigit(c))
                    return false;
            }
            return true;
        }

        private async Task<ServiceResponse> ServerValidate()
        {
            // The response starts as a failure with no message. The callbacks fill it in, and the
            // command reads it after the awaited service call returns.
            ServiceResponse response = new ServiceResponse { success = false, errorMessage = null };

            await _registrationservice.ValidateKeyCode(Vin, KeyCode,
                result =>
                {
                    Status = result;
                    // The stored code is trimmed and upper-cased, so " ab12c " is kept as "AB12C".
                    _registrationservice.KeyCode = KeyCode.Trim().ToUpper();
                    response.success = true;
                    ShowViewModel<RegistrationStep5ViewModel>();
                    //Message to Disable When ViewModel is not Selected
                    CanNavRegistrationStep5 = false;
                },
                (code, message) =>
                {
                    // A rejection is a failure that carries a code or a message. A failure with
                    // both empty is reported as a lost connection and does not count as an
                    // attempt.
                    if (!string.IsNullOrEmpty(code) || !string.IsNullOrEmpty(message))
                    {

                        _registrationservice.FailedAttempts++;
                        // The first two rejections produce the invalid-code message. On the third,
                        // the counter goes back to zero and the entered code is still stored, and
                        // the user is sent to the barcode error screen.
                        if (_registrationservice.FailedAttempts >= 3)
                        {
                            IsBusy = false;
                            _registrationservice.FailedAttempts = 0;
                            _registrationservice.KeyCode = KeyCode.Trim().ToUpper();
                            ShowViewModel<BarcodeErrorViewModel>();
                            //Message to Disable When ViewModel is not Selected
                            CanNavRegistrationStep5 = false;
                        }
                        else
                        {
                            response.errorMessage = Resources.invalidKeyCodeVelrenia;
                        }

                    }
                    else 
                    {
                        response.errorMessage = Resources.connectionLost;
                    }
                });
            return response;
        }
        #endregion Helpers
    }
}
