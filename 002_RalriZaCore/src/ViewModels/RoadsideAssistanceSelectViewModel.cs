/*
 * Lets the user pick one of their current vehicles for roadside assistance. Start copies the
 * vehicle service's list into VehicleList, leaving out formerly owned vehicles. Choosing an item
 * makes it the service's current vehicle and opens RoadsideAssistanceViewModel, unless the same
 * VIN was the previous choice. CanGoRoadsideAssistanceExecutedMessage clears the remembered VIN,
 * and GoBack drops that subscription before closing. An alert held in PendingAlert is shown once
 * the page reports itself loaded.
 */
using MvvmCross.Core.ViewModels;
using RalriZa.Core.Entities;
using RalriZa.Core.Services;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using MvvmCross.Plugins.Messenger;
using System;
using RalriZa.Core.Helpers;

namespace RalriZa.Core.ViewModels
{
    public class RoadsideAssistanceSelectViewModel : ViewModelBase
	{
		private readonly IVehicleService _vehicleservice;
		private readonly IUserDialogs _dialogservice;
		private IMvxMessenger _messenger;
		private Vehicle _preSelectedVehicle = null;
		private MvxSubscriptionToken _closeRoadsideAssistanceVM;

		public RoadsideAssistanceSelectViewModel(IVehicleService vehicleservice, IMvxMessenger messenger)
		{
			_vehicleservice = vehicleservice;
			_dialogservice = UserDialogs.Instance;
			_messenger = messenger;

			// Clearing the remembered vehicle lets the next selection, even of the same VIN, open
			// the assistance screen again.
			_closeRoadsideAssistanceVM = _messenger.Subscribe<CanGoRoadsideAssistanceExecutedMessage>((CanGoRoadsideAssistanceExecutedMessage Message) =>
			{
				_preSelectedVehicle = null;
			});
		}

		public override void Start ()
		{
			base.Start ();

			GetVehicleList ();
		}

		bool _pageloaded;
		public bool PageLoaded {
			get {
				return _pageloaded;
			}
			set { 
				_pageloaded = value; 
				RaisePropertyChanged (() => PageLoaded); 

				//place pending alerts here
				if (_pageloaded && PendingAlert != null && PendingAlert.Pending)
				{
					if (PendingAlert.Message != null && !String.IsNullOrWhiteSpace(PendingAlert.Message))
					{
						_dialogservice.Alert (PendingAlert.Message);
					}		

					PendingAlert = null;
				}
			}
		}

		PendingAlert _pendingalert;
		public PendingAlert PendingAlert {
			get {
				return _pendingalert;
			}
			set { 
				_pendingalert = value; 
				RaisePropertyChanged (() => PendingAlert); 
			}
		}

		Vehicle _selectedvehicle;
		public Vehicle SelectedVehicle {
			get {
				return _selectedvehicle;
			}
			set { 
				_selectedvehicle = value; 
				RaisePropertyChanged (() => SelectedVehicle); 

				//switch vehicles if a vehicle is selected
				if (_selectedvehicle != null) 
				{
					_vehicleservice.Vehicle = _selectedvehicle;

					// For example, choosing VIN A opens the screen, choosing A again does not, and
					// choosing B after that does.
					if (_preSelectedVehicle == null)
					{
						ShowViewModel<RoadsideAssistanceViewModel>();
					}

					else if (!_preSelectedVehicle.Vin.Equals(_selectedvehicle.Vin))
					{
						ShowViewModel<RoadsideAssistanceViewModel>();
					}

					// Only the VIN is kept, in a new Vehicle. The backing field is then cleared
					// without a change notification, so the getter returns null and the same item
					// can be set again.
					_preSelectedVehicle = new Vehicle();
					_preSelectedVehicle.Vin = _selectedvehicle.Vin;
					_selectedvehicle = null;
				}
			}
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

		ObservableCollection<Vehicle> _vehiclelist;
		public ObservableCollection<Vehicle> VehicleList {
			get {
				return _vehiclelist;
			}
			set { 
				_vehiclelist = value; 
				RaisePropertyChanged (() => VehicleList); 
			}
		}

		public string back {
			get {
				return Resources.back;
			}
		}

		public string roadsideAssistance {
			get {
				return Resources.roadsideAssistance;
			}
		}

		public string pleaseSelectVehicle {
			get {
				return Resources.pleaseSelectVehicle;
			}
		}

		MvxCommand _goBack;
		public IMvxCommand GoBack {
			get {
				_goBack = _goBack ?? new MvxCommand (() => {
					_messenger.Publish<CanNavRoadsideAssistanceSelectPageMessage>(new CanNavRoadsideAssistanceSelectPageMessage(this, true));
					_messenger.Unsubscribe<CanGoRoadsideAssistanceExecutedMessage>(_closeRoadsideAssistanceVM);

					Close(this);
				});
				return _goBack;
			}
		}

		void GetVehicleList()
		{
			IsBusy = true;
			// When the service's list is null or empty, VehicleList keeps its previous value,
			// which is null on a first start.
			if (_vehicleservice.VehicleList != null && _vehicleservice.VehicleList.Count > 0)
			{
				// Sorted by ModelYear, then by Model within the same year.
				VehicleList = new ObservableCollection<Vehicle> (_vehicleservice.VehicleList.Where (v => !v.FormerlyOwned).OrderBy(y => y.ModelYear).ThenBy(m => m.Model));
				_vehicleservice.LoadImages (VehicleList);
			}

			IsBusy = false;
		}
    }
}
