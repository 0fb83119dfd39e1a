/*
 * Second step of adding a vehicle, where the user confirms or edits the VIN that step 1 left in
 * the registration service. BottomCommand checks connectivity, runs a local format check and then
 * server validation, and opens step 3 only on server success. Local and server failures share one
 * counter in the service: the second failure shows the customer support link, and the third resets
 * the counter and opens the barcode error screen. A messenger subscription lets that error screen
 * re-enable the customer support command.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.DeviceInfo;
using Acr.UserDialogs;
using RalriZa.Core.Helpers;
using RalriZa.Core.Messages;
using RalriZa.Core.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Plugin.Connectivity;

namespace RalriZa.Core.ViewModels
{
	public class AddVehicleStep2aViewModel : ViewModelBase
	{
		private readonly IUserDialogs _dialogservice;
		private readonly IRegistrationService _registrationservice;
		/// <summary>
		/// The token is kept in a field because the MvvmCross messenger drops a subscription once
		/// its token is garbage collected.
		/// </summary>
		private MvxSubscriptionToken _cangocustomerSupportToken;

		/* View Properties */
		private bool _isbusy;
		private string _status;
		private string _vin;
		private bool _isCustomerSupportVisible;
		private bool _canGoCustomerSupport;
		private IMvxMessenger _messenger;

		//Field declarations are named with camel casing and an underscore _ at the start of the name.
		private MvxCommand _goBack,
						   _goAddVehicleStep3,
						   _goCustomerSupport;

		public AddVehicleStep2aViewModel(IRegistrationService registrationservice)
		{
			_registrationservice = registrationservice;
			_dialogservice = UserDialogs.Instance;

			//Receives message from BarcodeErrorViewModel that determines whether or not private _goCustomerSupport can execute
			_messenger = MvvmCross.Platform.Mvx.Resolve<IMvxMessenger>();
			CanGoCustomerSupport = true;
			// Every new instance starts counting from zero, whatever count the shared service kept
			// from an earlier visit.
			_registrationservice.FailedAttempts = 0;
			_cangocustomerSupportToken = _messenger.Subscribe<CangocustomerSupportMessage>((message) =>
			{
				// IsClosed is copied as is, so a true message makes the customer support command
				// available again after GoCustomerSupportCommand disabled it.
				CanGoCustomerSupport = message.IsClosed;
			});
		}

		public override void Start()
		{
			base.Start();
			//binding vin to property
			if (_registrationservice.VIN != null)
			{
				// Holds step 1's input, or a trimmed, upper-cased copy saved by an earlier failure
				// or success.
				Vin = _registrationservice.VIN;
			}
		}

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
			get {	return _status;	}
			set {
				_status = value;
				RaisePropertyChanged(() => Status);
			}
		}

		public string Vin
		{
			get { return _vin; }
			set
			{
				if (_vin != value)
				{
					_vin = value;
					RaisePropertyChanged(() => Vin);
				}
			}
		}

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

        #region Resource Strings
        public string loadingText => Resources.loadingTextVin;
        public string back => Resources.back;
        public string addAVehicle => Resources.addAVehicle;
        public string addVehicleStep2Confirm => Resources.addVehicleStep2Confirm;
        public string pleaseConfirmVIN => Resources.pleaseConfirmVIN;
        public string next => Resources.next;
        public string linkToCustomer => Resources.linkToCustomer;
        #endregion

		public IMvxCommand GoBack
		{
			get
			{
				_goBack = _goBack ?? new MvvmCross.Core.ViewModels.MvxCommand(() =>
				{
					//GoBack to the previous Step
					Close(this);
				});
				return _goBack;
			}
		}

		public IMvxCommand BottomCommand
		{
			get
			{
				_goAddVehicleStep3 = _goAddVehicleStep3 ?? new MvvmCross.Core.ViewModels.MvxCommand(async () =>
				{
					// Returning before Validate means taps made offline never count as failed
					// attempts.
					if (!CrossConnectivity.Current.IsConnected)
					{
						_dialogservice.Alert(Resources.connectionLost);
						return;
					}

					// The third failure resets the counter and opens the error screen, with no alert over it.
					if (!Validate())
					{
							// After a first or second failure the counter is 1 or 2, so the alert
							// shows.
							if (_registrationservice.FailedAttempts != 0)
								_dialogservice.Alert(Resources.invalidVinLocal);
							return;
					}

					IsBusy = true;
					// A third server failure clears IsBusy and navigates inside the failure
					// callback, leaving success false and errorMessage null, so no alert follows.
					var response = await ServerValidate();

					if (!response.success && !String.IsNullOrWhiteSpace(response.errorMessage))
					{
						_dialogservice.Alert(response.errorMessage);
					}

					IsBusy = false;
					if (response.success)
					{
						ShowViewModel<AddVehicleStep3ViewModel>();
					}
				});
				return _goAddVehicleStep3;
			}
		}

		public bool CanGoCustomerSupport
		{
			get { return _canGoCustomerSupport; }
			set
			{
				_canGoCustomerSupport = value;
				RaisePropertyChanged(() => CanGoCustomerSupport);
			}
		}

		public IMvxCommand GoCustomerSupportCommand
		{
			get
			{
                _goCustomerSupport = _goCustomerSupport ?? new MvvmCross.Core.ViewModels.MvxCommand(
                    () =>
                {
                    // Disabled before navigating so repeated taps don't open the screen twice. It
                    // is restored here only when offline, otherwise by the messenger message.
                    CanGoCustomerSupport = false;
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        _dialogservice.Alert(Resources.connectionLost);
                        CanGoCustomerSupport = true;
                        return;
                    }
                    ShowViewModel<ContactCustomerSupportViewModel>();
                },
                () => CanGoCustomerSupport);
				return _goCustomerSupport;
			}
		}

		//This method will validate that the VIN is not null or empty,
		//is 17 characters in length after trimming
		//and contains only letters and digits
		private bool Validate()
		{
			// Length is measured after trimming, so " 1ABCDEFGH12345678 " with 17 inner characters
			// passes. Any failure here adds to the same counter as server failures, so one local
			// and one server failure together reach 2.
			if (String.IsNullOrWhiteSpace(Vin) || Vin.Trim().Length != 17 ||
				!AlphanumericString())
			{
				_registrationservice.FailedAttempts++;
				if (_registrationservice.FailedAttempts == 2)
				{
					IsCustomerSupportVisible = true;
					// Saved trimmed and upper-cased so later screens see the rejected VIN.
					_registrationservice.VIN = Vin.Trim().ToUpper();
				}
				else if (_registrationservice.FailedAttempts >= 3)
				{
					IsBusy = false;
					_registrationservice.FailedAttempts = 0;
					_registrationservice.VIN = Vin.Trim().ToUpper();
					ShowViewModel<BarcodeErrorViewModel>();
				}
				return false;
			}

			return true;
		}

		private bool AlphanumericString()
		{
			if (Vin == null)
				return false;

			// char.IsLetterOrDigit accepts any Unicode letter or digit, so 'é' passes as well as
			// ASCII.
			foreach (char c in Vin.Trim())
			{
				if (!char.IsLetterOrDigit(c))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Sends Vin as entered to ValidateVIN. The callbacks fill in the local response, which is
		/// returned after the call completes.
		/// </summary>
		private async Task<ServiceResponse> ServerValidate()
		{
			//Always validate VIN - no client caching
			var response = new ServiceResponse{success = false, errorMessage = null};
			await _registrationservice.ValidateVIN(Vin,
				success: (result) => {
					Status = result;
					_registrationservice.VIN = Vin.Trim().ToUpper();
					response.success = true;
				}, failure: (code,message) =>
					{
						//No errors, some app error occured
						if (String.IsNullOrWhiteSpace(code) && String.IsNullOrEmpty(message))
						{
							response.errorMessage = Resources.connectionLost;
							return;
						}

						//Track failed attempts
						_registrationservice.FailedAttempts++;
						
						//After 2 invalid attempts, display the customer support button
						if (_registrationservice.FailedAttempts == 2)
						{
							IsCustomerSupportVisible = true;
							_registrationservice.VIN = Vin.Trim().ToUpper();
							response.errorMessage = Resources.invalidVinVelrenia;
							return;
						}

						// 3 Invalid attempts, move to the Scenario C screens
						if (_registrationservice.FailedAttempts >= 3)
						{
							IsBusy = false;
							_registrationservice.FailedAttempts = 0; //Reset the counter
							_registrationservice.VIN = Vin.Trim().ToUpper();
							ShowViewModel<BarcodeErrorViewModel>();
							return;
						}

						// Reached on a first server failure (counter 1), or when an earlier local
						// failure was reset by reaching the error screen.
						response.errorMessage = Resources.invalidVinVelrenia;
				});
			return response;
		}
	}
}
