/*
 * Runs the registration screen where the user confirms or types a VIN, then submits it. The bottom
 * command first checks the VIN locally: after trimming it must be 17 characters of letters or
 * digits. It then asks the registration service to validate it and moves to step 4 when the
 * service accepts it. Local and server rejections both raise a failure counter kept on the
 * registration service: the second failure shows the customer-support link and stores the VIN, and
 * the third resets the counter and opens the barcode error screen. A messenger subscription
 * re-enables the customer-support command when a message reports that screen closed.
 */
using System;
using System.Threading.Tasks;

using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

using Acr.UserDialogs;

using RalriZa.Core.Messages;
using RalriZa.Core.Helpers;
using RalriZa.Core.Services;

using MvvmCross.Platform;
using Plugin.Connectivity;
using Acr.DeviceInfo;
using RestSharp;
using System.Net.Http;

namespace RalriZa.Core.ViewModels
{
    public class RegistrationStep3ConfirmBarcodeViewModel : ViewModelBase
    {
        private readonly IRegistrationService _registrationservice;
        private readonly IUserDialogs _dialogservice;

        private IMvxMessenger _messenger;
        /// <summary>
        /// The token is kept in a field because the MvvmCross messenger holds subscriptions weakly
        /// by default, so dropping the token would end the subscription.
        /// </summary>
        private MvxSubscriptionToken _cangocustomerSupportToken;

        public RegistrationStep3ConfirmBarcodeViewModel(IRegistrationService registrationservice)
        {
            _registrationservice = registrationservice;
            _dialogservice = UserDialogs.Instance;
            _messenger = Mvx.Resolve<IMvxMessenger>();

            CanGoCustomerSupport = true;
            // The counter is zeroed each time this view model is built, so failures are counted
            // afresh on every visit to the screen.
            _registrationservice.FailedAttempts = 0;
            _cangocustomerSupportToken = _messenger.Subscribe<CangocustomerSupportMessage>(message =>
            {
                CanGoCustomerSupport = message.IsClosed;
            });
        }

        public override void Start()
        {
            base.Start();

            // Copies a VIN already stored on the service, for example one saved after an earlier
            // failure, into the bound field; a null service value leaves the field as it is.
            if (_registrationservice.VIN != null)
                Vin = _registrationservice.VIN;
        }

        #region bindable properties
        private bool _isbusy;
        public bool IsBusy
        {
            get { return _isbusy; }
            set
            {
                _isbusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        private string _vin;
        public string Vin
        {
            get { return _vin; }
            set
            {
                // Skipping equal values avoids raising a change notification when the binding
                // writes back the same text.
                if (_vin != value)
                {
                    _vin = value;
                    RaisePropertyChanged(() => Vin);
                }
            }
        }

        private bool _isCustomerSupportVisible;
        public bool IsCustomerSupportVisible
        {
            get { return _isCustomerSupportVisible; }
            set
            {
                if (_isCustomerSupportVisible != value)
                {
                    _isCustomerSupportVisible = value;
                    RaisePropertyChanged(() => IsCustomerSupportVisible);
                    
                }
            }
        }
        #endregion

        #region static localization
        public string loadingText { get { return Resources.loadingTextVin; } }
        public string back { get { return Resources.back; } }
        public string registration { get { return Resources.registration; } }
        public string registrationStep3Confirm { get { return Resources.registrationStep3Confirm; } }
        public string pleaseEnterVin { get { return Resources.pleaseEnterVin; } }
        public string pleaseConfirmVIN { get { return Resources.pleaseConfirmVIN; } }
        public string next { get { return Resources.next; } }
        public string linkToCustomer { get { return Resources.linkToCustomer; } }
        #endregion

        #region Command Actions

        private MvxCommand _goBack;
        public IMvxCommand GoBack
        {
            get
            {

                // The command is created on first access and then reused, so every binding gets
                // the same instance.
                _goBack = _goBack ?? new MvxCommand(() =>
                    {
                        Close(this);
                    });

                return _goBack;
            }
        }

        private MvxCommand _goRegistrationStep3;
        public IMvxCommand BottomCommand
        {
            get
            {
                _goRegistrationStep3 = _goRegistrationStep3 ?? new MvxCommand(async () =>
                    {
                        // A local rejection returns before IsBusy is set. On the third failure
                        // Validate has already navigated to the error screen, and the alert is
                        // still shown.
                        if (!Validate())
                        {
                            _dialogservice.Alert(Resources.invalidVinLocal);
                            return;
                        }
                            
                        IsBusy = true;

                        // Navigation to step 4 happens inside the service's success callback, not
                        // here; this only inspects the outcome for an error to show.
                        ServiceResponse result = await ServerValidate();
                        // No alert appears when errorMessage stays null, which is the case on a
                        // third server rejection, where the error screen is shown instead.
                        if (!result.success && !string.IsNullOrWhiteSpace(result.errorMessage))
                        {
                            _dialogservice.Alert(result.errorMessage);
                        }
                        IsBusy = false;
                    });

                return _goRegistrationStep3;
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
                        // Disabling the command first blocks repeat taps. It is re-enabled here
                        // only when offline; otherwise it stays disabled until a
                        // CangocustomerSupportMessage arrives with IsClosed true.
                        CanGoCustomerSupport = false;
                        if (!CrossConnectivity.Current.IsConnected)
                        {
                            _dialogservice.Alert(Resources.connectionLost, null, null);
                            CanGoCustomerSupport = true;
                        }
                        else
                        {
                            ShowViewModel<ContactCustomerSupportViewModel>();
                        }
                    }, () => CanGoCustomerSupport);
                return _goCustomerSupport;
            }
        }
        #endregion

        #region Private methods
        
        /// <summary>
        /// Example: a 16-character entry fails the length test, so it counts as a failure just as
        /// an entry containing a dash does.
        /// </summary>
        private bool Validate()
        {
            //simple validation
            if (string.IsNullOrWhiteSpace(Vin) || Vin.Trim().Length != 17 || !AlphanumericString())
            {
                _registrationservice.FailedAttempts++;

                // Trace: the first failure sets the count to 1 and only returns false; the second
                // shows the support link; the third resets the count to 0 and opens the barcode
                // error screen.
                if (_registrationservice.FailedAttempts == 2)
                {
                    IsCustomerSupportVisible = true;
                    // Vin can still be null on this path, so it is replaced with an empty string
                    // before trimming.
                    _registrationservice.VIN = (Vin ?? string.Empty).Trim().ToUpper();
                }
                else if (_registrationservice.FailedAttempts >= 3)
                {
                    IsBusy = false;
                    _registrationservice.FailedAttempts = 0;
                    _registrationservice.VIN = (Vin ?? string.Empty).Trim().ToUpper();
                    ShowViewModel<BarcodeErrorViewModel>();
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Char.IsLetterOrDigit accepts any Unicode letter or digit, so this test checks character
        /// classes only, not a particular alphabet.
        /// </summary>
        private bool AlphanumericString()
        {
            if (Vin == null)
                return false;

            foreach (char c in Vin.Trim())
            {
                if (!Char.IsLetterOrDigit(c))
                    return false;
            }
            return true;
        }

        private async Task<ServiceResponse> ServerValidate()
        {
            // The response starts as a failure with no message. The two callbacks change it, and
            // it is returned once the awaited service call has finished.
            ServiceResponse response = new ServiceResponse
            {
                success = false,
                errorMessage = null
            };

            await _registrationservice.ValidateVIN(Vin, (result) =>
            {
                Status = result;
                // Vin is non-null here because local validation already passed before this call.
                _registrationservice.VIN = Vin.Trim().ToUpper();
                response.success = true;
                ShowViewModel<RegistrationStep4ViewModel>();
            }, (code, message) =>
            {
                // A rejection with neither a code nor a message is reported as a lost connection
                // and does not raise the failure counter.
                if ((string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(message)))
                {
                    response.errorMessage = Resources.connectionLost;
                }
                else
                {
                    // This is the same counter local validation uses, so one local rejection
                    // followed by one server rejection already reaches 2.
                    _registrationservice.FailedAttempts++;
                    if (_registrationservice.FailedAttempts == 2)
                    {
                        IsCustomerSupportVisible = true;
                        _registrationservice.VIN = Vin.Trim().ToUpper();
                        response.errorMessage = Resources.invalidVinVelrenia;
                    }
                    else if (_registrationservice.FailedAttempts >= 3)
                    {
                        // No errorMessage is set on this branch, so the caller shows no alert
                        // while the error screen opens.
                        IsBusy = false;
                        _registrationservice.FailedAttempts = 0;
                        _registrationservice.VIN = Vin.Trim().ToUpper();
                        ShowViewModel<BarcodeErrorViewModel>();
                    }
                    else
                        response.errorMessage = Resources.invalidVinVelrenia;
                }
            });
            return response;
        }
        #endregion
    }
}
