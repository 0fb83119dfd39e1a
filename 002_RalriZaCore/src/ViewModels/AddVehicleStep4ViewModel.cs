/*
 * Drives the last add-vehicle step. Start picks the vehicle matching the registration VIN from the
 * vehicle service's cached list, or keeps the service's current vehicle when no list is loaded,
 * and then has the service load mileage picker options into it. A range the user chooses passes
 * through MileageText into that vehicle. The bottom command checks connectivity, sends a changed
 * range to the server, syncs the vehicle list and owner's manuals, clears VIN and key code, and
 * then shows the vehicles list. IsBusyLoading and IsBusyUpdating together form IsBusy, and the
 * bottom command can run only while IsBusy is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Platform;
using Acr.UserDialogs;
using Plugin.Connectivity;
using RalriZa.Core.Services;
using RalriZa.Core.Entities;
using System.Collections.ObjectModel;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Core.ViewModels;


namespace RalriZa.Core.ViewModels
{
	public class AddVehicleStep4ViewModel: ViewModelBase
	{

		readonly IUserDialogs _dialogservice;
		readonly IMileageService _mileageservice;
		readonly IRegistrationService _registrationservice;
		readonly IOwnersManualService _ownersmanualservice;
		readonly IVehicleService _vehicleservice;
		readonly ICustomerService _customerservice;

		IMvxMessenger _messenger;


		public AddVehicleStep4ViewModel(
			IMileageService mileageservice,
			IRegistrationService registrationservice,
			IVehicleService vehicleservice,
			ICustomerService customerservice,
			IOwnersManualService ownersmanualservice
			)
		{
			_mileageservice = mileageservice;
			_registrationservice = registrationservice;
			_vehicleservice = vehicleservice;
			_customerservice = customerservice;
			_ownersmanualservice = ownersmanualservice;
			_dialogservice = UserDialogs.Instance;
			_messenger = Mvx.Resolve<IMvxMessenger>();
		}

		string _status;

		/// <summary>
		/// Start is async void, so its caller does not wait for the options to load. When a list is
		/// loaded, First throws unless some vehicle's Vin equals the registration VIN.
		/// </summary>
		public override async void Start()
		{
			base.Start(); 

			if (_vehicleservice.VehicleList != null)
				_vehicleservice.Vehicle = _vehicleservice.VehicleList.First(v => v.Vin.Equals(_registrationservice.VIN));

			Vehicle = _vehicleservice.Vehicle;

			await GetMileageOptions();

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

		/// <summary>
		/// IsBusy has no field of its own. The setters of both flags below raise its change
		/// notification, and the bottom command's can-execute check reads it.
		/// </summary>
		public bool IsBusy
		{
			get
			{ 
				return IsBusyUpdating || IsBusyLoading;
			}
		}

		bool _isbusyupdating;

		public bool IsBusyUpdating
		{
			get
			{ 
				return _isbusyupdating;
			}
			set{
				_isbusyupdating = value;
				RaisePropertyChanged(() => IsBusyUpdating);
				RaisePropertyChanged(() => IsBusy);
			}
		}

		bool _isbusyloading;

		public bool IsBusyLoading
		{
			get
			{ 
				return _isbusyloading;
			}
			set{
				_isbusyloading = value;
				RaisePropertyChanged(() => IsBusyLoading);
				RaisePropertyChanged(() => IsBusy);
			}
		}

		User _user;

		public User User
		{ 
			get { return _user; }
			set
			{
				_user = value;
				RaisePropertyChanged(() => User);
			}
		}

		Vehicle _vehicle;

		public Vehicle Vehicle
		{ 
			get { return _vehicle; }
			set
			{
				if(_vehicle != value)
				{
					_vehicle = value;
					RaisePropertyChanged(() => Vehicle);
				}
			}
		}

		string _mileagetext;
		public string MileageText
		{
			get
			{
				return _mileagetext;
			}
			set
			{
				if (_mileagetext != value)
				{
					_mileagetext = value;

					RaisePropertyChanged(() => MileageText);

					// A null value is stored and announced but not copied into Vehicle, so the
					// vehicle keeps its previous range. A non-null value needs Vehicle to be set.
					if (_mileagetext != null)
						Vehicle.MileageText = _mileagetext;
				}
			}
		}

		ObservableCollection<ServiceInterval> _mileageintervals;
		public ObservableCollection<ServiceInterval> MileageIntervals
		{
			get {
				return _mileageintervals;
			}
			set
			{
				if (_mileageintervals != value)
				{
					_mileageintervals = value;
					RaisePropertyChanged(() => MileageOptions);
					RaisePropertyChanged(() => MileageIntervals);
				}
			}
		}


		public string back
		{
			get
			{
				return Resources.back;
			}
		}

		public string addAVehicle
		{
			get
			{
				return Resources.addAVehicle;
			}
		}

		public string addVehicleStep4
		{
			get
			{
				return Resources.addVehicleStep4;
			}
		}

		public string pleaseEnterMileage
		{
			get
			{
				return Resources.pleaseEnterMileage;
			}
		}

		public string selectARange
		{
			get
			{
				return Resources.selectARange;
			}
		}

		/// <summary>
		/// The list is read straight from Vehicle, so it is null when there is no vehicle. Bindings
		/// reread it only when a notification is raised, as in GetMileageOptions or the
		/// MileageIntervals setter.
		/// </summary>
		public List<string> MileageOptions { get { return (Vehicle == null) ? null : Vehicle.MileageOptions; } }

		public string finish
		{
			get
			{
				return Resources.finish;
			}
		}

		public string send
		{
			get
			{
				return Resources.next;
			}
		}

		string _loadingtext;

		public string loadingText
		{
			get
			{
				// An empty or whitespace value falls back to the please-wait text on every read,
				// so the label is never blank.
				if (string.IsNullOrWhiteSpace(_loadingtext))
				{
					_loadingtext = Resources.pleaseWait;
				}
				return _loadingtext;
			}
			set
			{
				_loadingtext = value;
				RaisePropertyChanged(() => loadingText);
			}
		}




		/// <summary>
		/// The service fills the picker options into Vehicle instead of returning them. The
		/// notifications afterwards make bindings reread both lists, and RaiseCanExecuteChanged
		/// lets the bottom command re-check IsBusy now that loading is done.
		/// </summary>
		async Task GetMileageOptions()
		{

			IsBusyLoading = true;

			await _vehicleservice.GetVehicleMileagePickerOptions(Vehicle);

			IsBusyLoading = false;

			RaisePropertyChanged(() => MileageOptions);
			RaisePropertyChanged(() => MileageIntervals);
			BottomCommand.RaiseCanExecuteChanged();

		}

		MvxCommand _goBack;

		public IMvxCommand GoBack
		{
			get
			{
				// The command is built once and then reused. It publishes the two messages before
				// closing this view model.
				_goBack = _goBack ?? new MvxCommand(() =>
				 {

					 _messenger.Publish(new ClearKeyCodeBusyIndicator(this, false));
					 _messenger.Publish(new Messages.CangocustomerSupportMessage(this, true));
					 base.Close(this);
				 });
				return _goBack;
			}
		}

		MvxCommand _goMyVehicles;

		public IMvxCommand BottomCommand
		{
			get
			{
				// The async lambda runs as async void, so Execute returns before the syncs finish.
				// IsBusyUpdating marks that work in progress.
				_goMyVehicles = _goMyVehicles ?? new MvxCommand(async () =>
				 {
					 
					 // When offline, only the alert is shown and no busy flag is set.
					 if (!CrossConnectivity.Current.IsConnected)
					 {
						 _dialogservice.Alert(Resources.connectionLost);
						 return;
					 }

					 IsBusyUpdating = true;

					 loadingText = Resources.pleaseWait;

					 // Server mileage is sent only when the range changed. The cached list entry,
					 // when a list is loaded, is updated first, so the stored list carries the new range.
					 if (Vehicle.ChangedMileage)
					 {

						if (_vehicleservice.VehicleList != null)
							_vehicleservice.VehicleList.First(v => v.Vin == Vehicle.Vin).MileageText = MileageText;

						// A failure is shown once and keeps the range pending on this step, so Finish
						// sends it again.
						bool updated = true;
						await _mileageservice.UpdateServerMileage(Vehicle, failure =>
						{
							if (updated)
								_dialogservice.Alert(failure);
							Vehicle.ChangedMileage = true;
							updated = false;
						});
						if (!updated)
						{
							IsBusyUpdating = false;
							return;
						}
					 }

					// This point is reached when the range did not change, or when the server
					// update reported no failure.
					loadingText = Resources.downloadingManuals;

					await _vehicleservice.VehicleListDownstreamSync();

					await _ownersmanualservice.OwnersManualsSync();

					// VIN and key code are cleared only after both syncs. A later Start on this
					// step would need a new VIN for its lookup.
					_registrationservice.VIN = null;

					_registrationservice.KeyCode = null;

					IsBusyUpdating = false;

					ShowViewModel<MyVehiclesViewModel>();

				}, () => !IsBusy);
				return _goMyVehicles;
			}
		}




	}
}
