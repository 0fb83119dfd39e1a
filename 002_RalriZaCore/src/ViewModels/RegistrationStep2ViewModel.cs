/*
 * Handles the VIN step of registration. Assigning Vin stores the value on the registration service
 * and opens RegistrationStep3ConfirmBarcodeViewModel. A separate command opens
 * RegistrationStep3CannotBarcodeViewModel instead.
 */
using RalriZa.Core.Services;
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.ViewModels
{
	public class RegistrationStep2ViewModel : ViewModelBase
	{
		private readonly IRegistrationService _registrationservice;

		public RegistrationStep2ViewModel(IRegistrationService registrationservice)
		{
			_registrationservice = registrationservice;
		}

		public override void Start()
		{
			base.Start();
		}

		private string _vin;
		public string Vin {
			get { return _vin; }
			set { 
				_vin = value; 
				// A value of exactly 18 characters loses its first character and is stored as 17
				// characters; other lengths are kept as given.
				if(_vin != null && _vin.Length == 18) {
					_vin = _vin.Substring(1);
				}
				RaisePropertyChanged(() => Vin); 
				// Each non-empty assignment, even of the same value, stores the VIN and navigates
				// again. A null or empty value only raises the change.
				if(!string.IsNullOrEmpty(_vin)) {
					_registrationservice.VIN = _vin;
					ShowViewModel<RegistrationStep3ConfirmBarcodeViewModel>();
				}
			}
		}

		public string back {
			get { return Resources.back; }
		}

		public string registration {
			get { return Resources.registration; }
		}

		public string registrationStep2 {
			get { return Resources.registrationStep2; }
		}

		public string pleaseUse {
			get { return Resources.pleaseUse; }
		}

		public string iAmUnable {
			get { return Resources.iAmUnable; }
		}

		public string launchCamera {
			get { return Resources.launchCamera; }
		}

		private MvxCommand _goBack;
		public IMvxCommand GoBack
		{
			get {
				_goBack = _goBack ?? new MvxCommand(() => Close(this));
				return _goBack;
			}
		}

		private MvxCommand _goRegistrationStep3CannotBarcode;
		public IMvxCommand GoRegistrationStep3CannotBarcode
		{
			get {
				_goRegistrationStep3CannotBarcode = _goRegistrationStep3CannotBarcode ?? new MvxCommand(() => ShowViewModel<RegistrationStep3CannotBarcodeViewModel>());
				return _goRegistrationStep3CannotBarcode;
			}
		}
	}
}
