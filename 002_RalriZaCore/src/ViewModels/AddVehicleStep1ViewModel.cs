/*
 * First step of adding a vehicle, where a VIN arrives through the bound Vin property, for example
 * from a camera scan. Setting a non-blank VIN stores it in the shared registration service and
 * opens step 2a, which reads it back from that service in its Start. The two commands either close
 * this step or open the manual alternative, step 2b.
 */
using System;
using RalriZa.Core.Messages;
using Acr.UserDialogs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Plugin.Connectivity;
using RalriZa.Core.Services;
using System.Resources; 
using RalriZa.Core.Helpers;

namespace RalriZa.Core.ViewModels
{
	public class AddVehicleStep1ViewModel : ViewModelBase
	{
		private readonly IRegistrationService _registrationservice;
		private string _vin;
        private MvxCommand _goBack,
                           _goAddVehicleStep2b;

		public AddVehicleStep1ViewModel (IRegistrationService registrationservice)
		{
			_registrationservice = registrationservice;
        }

		public override void Start ()
		{
			base.Start ();
		}

		public string Vin{
			get {
				return _vin;
			}
			set {
                // Null (a cancelled scan) is kept as is and opens nothing.
                _vin = value;
                // An 18-character value loses its first character, so an 18-character scan becomes
                // the 17 characters that step 2a checks for; other lengths pass through unchanged.
                if (_vin != null && _vin.Length == 18)
                    _vin = _vin.Substring(1);

				RaisePropertyChanged (() => Vin);
				// Empty or whitespace text is stored and announced but opens nothing, and each
				// non-blank assignment opens step 2a again.
				if (!String.IsNullOrWhiteSpace(_vin)) {
					// Must come before navigation because step 2a copies the VIN from the service
					// when it starts.
					_registrationservice.VIN = _vin;
					ShowViewModel<AddVehicleStep2aViewModel> ();
				}
			}
		}

        #region Resource Strings
        public string back => Resources.back;
        public string addAVehicle => Resources.addAVehicle;
        public string addVehicleStep1 => Resources.addVehicleStep1;
        public string pleaseUse => Resources.pleaseUse;
        public string iAmUnable => Resources.iAmUnable;
        public string launchCamera => Resources.launchCamera;
        #endregion

		public IMvxCommand GoBack
		{
			get {
				_goBack = _goBack ?? new MvvmCross.Core.ViewModels.MvxCommand(() => {
                    Close(this);
				});
				return _goBack;
			}
		}

        public IMvxCommand GoAddVehicleStep2b
        {
            get
            {
                // Created on first access and reused on later reads.
                _goAddVehicleStep2b = _goAddVehicleStep2b ?? new MvvmCross.Core.ViewModels.MvxCommand(() => {
                    ShowViewModel<AddVehicleStep2bViewModel>();
                });
                return _goAddVehicleStep2b;
            }
        }
	}
}
