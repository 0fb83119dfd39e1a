/*
 * View model for a screen where the user picks the current vehicle's mileage before opening the
 * maintenance guide. Start loads picker options through the vehicle service, refreshes the option
 * bindings and copies the vehicle's stored mileage text into MileageText. The MileageText setter
 * writes each non-null value back onto the current Vehicle. BottomCommand copies the choice onto
 * the matching vehicle in VehicleList, uploads it when logged in, then opens the guide; GoBack
 * publishes a message and closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using MvvmCross.Core.ViewModels;

using RalriZa.Core.Services;
using RalriZa.Core.Entities;
using System.Collections.ObjectModel;
using RalriZa.Core.Helpers;
using Acr.UserDialogs;
using MvvmCross.Plugins.Messenger;

namespace RalriZa.Core.ViewModels
{
	public class MaintenanceGuideMileageViewModel : ViewModelBase
	{
		private readonly IVehicleService _vehicleservice;
		private readonly IMileageService _mileageservice;
		private readonly IUserDialogs _dialogservice;
		private readonly IMvxMessenger _messenger;

		private string _status;
		private bool _isbusy;
	    private ObservableCollection<ServiceInterval> _mileageintervals;
	    private string _mileagetext;
	    private string _mileage;
		private MvxCommand _goBack;
		private MvxCommand _gomaintenanceguide;

		public MaintenanceGuideMileageViewModel(IVehicleService vehicleService, IMileageService mileageservice, IMvxMessenger messenger) 
		{
			this._vehicleservice = vehicleService;
			this._mileageservice = mileageservice;
			// The dialog service comes from the static UserDialogs.Instance, not from the
			// constructor's parameters.
			this._dialogservice = UserDialogs.Instance;
			this._messenger = messenger;
		}

		/// <summary>
		/// Being async void, Start returns to its caller at the first await, before the options
		/// have loaded.
		/// </summary>
		public override async void Start()
		{
			base.Start();
			// IsBusy goes back to false once the options have loaded.
			IsBusy = true;
			await GetMileageOptions();
			IsBusy = false;
		}

		public string Status
		{ 
			get { return _status; }
			set { _status = value; RaisePropertyChanged(() => Status); }
		}

		/// <summary>
		/// Read from the service on every access, so it always reflects the service's current
		/// vehicle; null only when no service was supplied.
		/// </summary>
		public Vehicle Vehicle
		{
			get
			{
				if (this._vehicleservice != null)
				{
					return _vehicleservice.Vehicle;
				}
				return null;
			}
		}

		public bool IsBusy
		{
			get { return this._isbusy; }
			set { this._isbusy = value; RaisePropertyChanged(() => IsBusy); }
		}

        public ObservableCollection<ServiceInterval> MileageIntervals
        {
            get { return _mileageintervals; }
            set 
            {
                if (_mileageintervals != value)
                {
                    _mileageintervals = value;
                    // MileageOptions is notified along with MileageIntervals, so bindings to
                    // either property re-read their values.
                    RaisePropertyChanged(() => MileageOptions);
                    RaisePropertyChanged(() => MileageIntervals);
                }
            }
        }

        public string MileageText
        {
            get { return _mileagetext; }
            set 
            {
                if (_mileagetext != value)
                {
                    _mileagetext = value;
                    RaisePropertyChanged(() => MileageText);
                    // A null value is kept here but not copied onto Vehicle, which then keeps its
                    // previous text.
                    if (_mileagetext != null)
                    {
                        Vehicle.MileageText = _mileagetext;
                    }
                }

            }
        }

        public string Mileage
        {
            get { return _mileage; }
            set 
            { 
                if (_mileage != value)
                {
                    _mileage = value;
                    RaisePropertyChanged(() => Mileage);
                }
                    
            }
        }

        public string back
        {
            get { return Resources.back; }
        }

		public List<string> MileageOptions
		{
			get 
            {
                if (Vehicle == null)
                {
                    return null;
                }
				return Vehicle.MileageOptions; 
            }
		}

        public string maintenanceGuide
        {
            get { return Resources.maintenanceGuide; }
        }

        public string beforeMaintenanceGuide
        {
            get { return Resources.beforeMaintenanceGuide; }
        }

        public string continueString
        {
            get { return Resources.continueString; }
        }

        public string send
        {
            get { return Resources.send; }
        }
			
		public IMvxCommand GoBack
		{
			get
			{
				// The command is built on first access and cached, so every later read returns the
				// same instance.
				this._goBack = this._goBack ?? new MvxCommand(() => 
					{
						_messenger.Publish(new CanGoMaintenanceGuideExecutedMessage(this, true));
						Close(this);
					});
				return this._goBack;
			}
		}

        public IMvxCommand BottomCommand
        {
            get 
            {
                this._gomaintenanceguide = this._gomaintenanceguide ?? new MvxCommand(async () => 
                    {
                        // Empty or whitespace text, or the literal "(mileage)", counts as no
                        // selection: nothing is saved and no navigation happens.
                        if (string.IsNullOrWhiteSpace(MileageText) || MileageText.Equals("(mileage)"))
                        {
                            return;
                        }
                        // First throws InvalidOperationException if no vehicle in VehicleList has
                        // the current vehicle's Vin.
                        var vehicle = _vehicleservice.VehicleList.First(v => v.Vin == Vehicle.Vin);
                        vehicle.MileageText = MileageText;

                        if (HelperBase.IsLoggedIn())
                        {
                            // The callback receives a failure message: a connection-lost message
                            // is silently ignored and any other is shown in an alert. Either way
                            // the guide still opens after the await.
                            await _mileageservice.UpdateServerMileage(Vehicle, failure => 
                                { 
                                    if (failure != Resources.connectionLost)
                                    {
                                        _dialogservice.Alert(failure);
                                    }
                                });
                        }

                        // display Maintenance Guide details
                        ShowViewModel<MaintenanceGuideViewModel>();
                    });
                return this._gomaintenanceguide;
            }
        }

		/// <summary>
		/// Options are fetched only when logged in, but both notifications are raised either way,
		/// so bindings refresh with whatever Vehicle already holds.
		/// </summary>
		async Task GetMileageOptions()
		{
            if (HelperBase.IsLoggedIn())
            {
                await _vehicleservice.GetVehicleMileagePickerOptions(Vehicle);
            }
            RaisePropertyChanged(() => MileageOptions);
            RaisePropertyChanged(() => MileageIntervals);

            if (HelperBase.IsLoggedIn() && Vehicle != null)
            {
                // Going through the setter raises MileageText's change notification and writes the
                // same text back onto Vehicle.
                MileageText = Vehicle.MileageText;
            }
		}
    }
}
