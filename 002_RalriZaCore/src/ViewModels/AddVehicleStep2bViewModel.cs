/*
 * Backs the manual VIN entry step of adding a vehicle. The next command checks connectivity and
 * runs a local format check (17 characters, letters and digits only), then asks the registration
 * service to validate the VIN on the server. Local and server failures both add to the
 * registration service's FailedAttempts: the second failure reveals the customer support link, and
 * the third resets the count and opens the barcode error screen. Messenger subscriptions let other
 * screens clear the busy indicator and re-enable the customer support command.
 */
using Acr.UserDialogs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using RalriZa.Core.Helpers;
using RalriZa.Core.Services;
using System;
using System.Threading.Tasks;

namespace RalriZa.Core.ViewModels
{
	public class AddVehicleStep2bViewModel : ViewModelBase
	{
		readonly IUserDialogs _dialogservice;
		readonly IRegistrationService _registrationservice;

		private IMvxMessenger _messenger;
		private readonly MvxSubscriptionToken _busyindicatorchanged;
		private MvxSubscriptionToken _cangocustomerSupportToken;

		private bool _isbusy;
		private string _status, _vin;
		private bool _isCustomerSupportVisible;
		private MvxCommand _goBack, _goAddVehicleStep3;

		bool _canGoCustomerSupport;
		private MvxCommand _goCustomerSupport;

		public AddVehicleStep2bViewModel(IRegistrationService registrationservice)
		{		
			_registrationservice = registrationservice;
			this._dialogservice = UserDialogs.Instance;

			this._messenger = Mvx.Resolve<IMvxMessenger>();
			this._busyindicatorchanged = this._messenger.Subscribe<ClearBusyIndicator>(OnMessageReceived);

			CanGoCustomerSupport = true;
			// The failure count lives on the shared registration service, so it is reset here and
			// each new instance of this step starts at zero.
			_registrationservice.FailedAttempts = 0;
			// The support command disables itself when tapped, and only this message turns it back
			// on, using whatever IsClosed carries.
			_cangocustomerSupportToken = _messenger.Subscribe<Messages.CangocustomerSupportMessage>(message => CanGoCustomerSupport = message.IsClosed);
		}

		private void OnMessageReceived(ClearBusyIndicator message)
		{
			this.IsBusy = message.IsBusy;
		}

		#region Lifecycle Methods

		public override void Start()
		{
			base.Start();
		}

		#endregion

		#region Properties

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

		#endregion

		#region Resource Properties

		public string loadingText
		{
			get { return Resources.loadingTextVin; }
		}

		public string back
		{
			get { return Resources.back; }
		}

		public string addAVehicle
		{
			get { return Resources.addAVehicle; }
		}

		public string addVehicleStep2Cannot
		{
			get { return Resources.addVehicleStep2Cannot; }
		}
		public string ifYouCannotBarcode
		{
			get { return Resources.ifYouCannotBarcode; }
		}
		public string pleaseEnterVin
		{
			get { return Resources.pleaseEnterVin; }
		}
		public string yourVin
		{
			get { return Resources.yourVin; }
		}
		public string next
		{
			get { return Resources.next; }
		}
		public string linkToCustomer
		{
			get { return Resources.linkToCustomer; }
		}

		#endregion

		#region Commands

		public IMvxCommand GoBack
		{
			get
			{
				_goBack = _goBack ?? new MvxCommand(() =>
				{
					Close(this);
					// After closing, ClearBusyIndicator messages no longer reach this instance.
					_messenger.Unsubscribe<ClearBusyIndicator>(_busyindicatorchanged);
				});
				return _goBack;
			}
		}

		public IMvxCommand BottomCommand
		{
			get
			{
				_goAddVehicleStep3 = _goAddVehicleStep3 ?? new MvxCommand(async () =>
				{
					if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
					{
						_dialogservice.Alert(Resources.connectionLost);
						return;
					}
					
					// The third failure resets the counter and opens the error screen, with no alert over it.
					if (!Validate())
					{
						if (_registrationservice.FailedAttempts != 0)
							_dialogservice.Alert(Resources.invalidVinLocal);
						return;
					}
					
					// IsBusy is cleared below only when an error message exists; on success it
					// stays set while navigating, and a third server failure clears it inside
					// ServerValidate instead.
					IsBusy = true;
					{						
						var result = await ServerValidate();
						if (!result.success && !string.IsNullOrWhiteSpace(result.errorMessage))
						{		
							IsBusy = false;					
							_dialogservice.Alert(result.errorMessage);
						}
						// Only a reported success moves on to step 3; a failure without a message,
						// such as the third server rejection, has already navigated to the barcode
						// error screen.
						if (result.success) { ShowViewModel<AddVehicleStep3ViewModel>(); }						
					}					
				});
				return _goAddVehicleStep3;
			}
		}

		public bool CanGoCustomerSupport
		{
			get
			{
				return _canGoCustomerSupport;
			}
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
				_goCustomerSupport = _goCustomerSupport ?? new MvxCommand(
				                    	() =>
				                     	{				                    		
				                     		// Disabling at once blocks repeated taps, because the
				                     		// can-execute predicate below reads this same flag.
				                     		CanGoCustomerSupport = false;

                                   			if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
											{
												_dialogservice.Alert(Resources.connectionLost);
												// Offline, the command is re-enabled straight away
												// since no support screen opened that could later
												// send the re-enabling message.
												CanGoCustomerSupport = true;
												return;
											}
                                   			ShowViewModel<ContactCustomerSupportViewModel>();
				                     	},
				                     	() => CanGoCustomerSupport);
				return _goCustomerSupport;
			}
		}

		#endregion

		#region Methods

		private bool Validate()
		{
			// Length is measured on the trimmed VIN, but AlphanumericString checks the raw value,
			// so 17 valid characters with a leading space still fail on the space.
			if (string.IsNullOrWhiteSpace(Vin) || Vin.Trim().Length != 17 || !AlphanumericString())
			{
				_registrationservice.FailedAttempts += 1;
				if (_registrationservice.FailedAttempts == 2)
				{
					IsCustomerSupportVisible = true;
					// Vin may be null on this path, hence the empty fallback before the VIN is
					// stored for later screens.
					_registrationservice.VIN = (Vin ?? string.Empty).Trim().ToUpper();

				}
				else if (_registrationservice.FailedAttempts >= 3)
				{
					IsBusy = false;
					_registrationservice.FailedAttempts = 0;
					_registrationservice.VIN = (Vin ?? string.Empty).Trim().ToUpper();
					ShowViewModel<BarcodeErrorViewModel>();                    
                    
					return false;
				}
				return false;
			}
			return true;
		}



		/// <summary>
		/// Char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII, and an empty
		/// string passes this check.
		/// </summary>
		private bool AlphanumericString()
		{
			if (Vin == null)
				return false;

			foreach (char c in Vin.ToCharArray())
			{
				if (!Char.IsLetterOrDigit(c))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The handlers write into the shared response object, which is read after the service task
		/// is awaited; if neither handler has run by then, the result is failure with no message
		/// and no alert.
		/// </summary>
		private async Task<ServiceResponse> ServerValidate()
		{
			var response = new ServiceResponse { success = false, errorMessage = null };

			var success_handler = new Action<string>((result) =>
			{
				Status = result;
				// Vin is non-null here because Validate already rejected null and blank input.
				_registrationservice.VIN = Vin.Trim().ToUpper();
				response.success = true;
			});

			var error_handler = new Action<string, string>((code, message) =>
			{
				string error = String.Format("{0} ({1}) - {2}", Resources.error, code, message);

				// This should be a system error and not a registration error
				// so we are catching it at this point.
				if (String.IsNullOrWhiteSpace(code) && String.IsNullOrEmpty(message)) //network not arrive server
				{
					response.errorMessage = Resources.connectionLost;
				}
				else
				{
					// Server rejections share the counter with local failures: one bad local entry
					// followed by one server rejection reaches 2 and shows the support link.
					_registrationservice.FailedAttempts += 1;

					if (_registrationservice.FailedAttempts == 2)
					{
						IsCustomerSupportVisible = true;
						_registrationservice.VIN = Vin.Trim().ToUpper();
						response.errorMessage = Resources.invalidVinVelrenia;
					}
					else if (_registrationservice.FailedAttempts >= 3)
					{
						IsBusy = false;
						_registrationservice.FailedAttempts = 0;
						_registrationservice.VIN = Vin.Trim().ToUpper();
						// No errorMessage is set on this path, so BottomCommand shows no alert;
						// IsBusy is cleared here because that command only clears it alongside an
						// alert.
						ShowViewModel<BarcodeErrorViewModel>();

					}
					else
					{
						response.errorMessage = Resources.invalidVinVelrenia;
					}
				}
			});

			var newregistrationservice = _registrationservice.ValidateVIN(Vin, success_handler, error_handler);
			await newregistrationservice;

			return response;
		}
		#endregion
	}
}
