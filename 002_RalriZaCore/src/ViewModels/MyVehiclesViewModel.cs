/*
 * Backs a vehicle carousel screen whose current vehicle and vehicle list live in the vehicle
 * service, shared with the screens it opens. The constructor seeds a one-page placeholder carousel
 * and subscribes to five messages that re-enable the navigation commands. Start loads the real
 * list, which the VehiclesOwned setter filters to hide formerly owned vehicles unless they are
 * being displayed. After Start, carousel index messages set the service's current vehicle. Before
 * leaving or after navigating, changed mileages are uploaded, and GoBack closes the screen and
 * then drops every subscription.
 */
using Acr.DeviceInfo;
using Acr.UserDialogs;
using RalriZa.Core.Entities;
using RalriZa.Core.Messages;
using RalriZa.Core.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using Plugin.Connectivity;
using MvvmCross.Platform;
using Cirrious.MvvmCross.Plugins.PictureChooser;
using Plugin.Media.Abstractions;
using RalriZa.Core.Helpers;
using Plugin.Share;
using System.Net.Http;

namespace RalriZa.Core.ViewModels
{
	/// <summary>
	/// Inherits CarouselPages and CurrentCarouselPage from its base; this class decides which
	/// vehicles fill them and which one is current.
	/// </summary>
	public class MyVehiclesViewModel
		: CarouselViewModelBase
	{
		readonly IVehicleService _vehicleservice;
		readonly IMileageService _mileageservice;
		readonly IUserDialogs _dialogservice;
		readonly ICustomerService _customerservice;
		IMvxMessenger _messenger;

		/// <summary>
		/// Set in Start and released in Dispose; until Start runs, carousel index messages are not
		/// handled.
		/// </summary>
		MvxSubscriptionToken _selecteditemchanged;
		readonly IDeviceInfoService _deviceinfo;
		/// <summary>
		/// The five tokens below hold the constructor's subscriptions that turn the navigation
		/// commands back on; Dispose releases them.
		/// </summary>
		MvxSubscriptionToken _closeOwnersManualVM;
		MvxSubscriptionToken _closeMaintenanceGuideVM;
		MvxSubscriptionToken _closeWarrantyRecallsVM;
		MvxSubscriptionToken _closeDealershipInformationVM;
		MvxSubscriptionToken _closeRoadsideAssistanceVM;

		public MyVehiclesViewModel (IVehicleService vehicleservice, IMileageService mileageservice, IMvxMessenger messenger)
		{
			_vehicleservice = vehicleservice;
			_mileageservice = mileageservice;
			_dialogservice = UserDialogs.Instance;
			_messenger = Mvx.Resolve<IMvxMessenger> ();
			_deviceinfo = Mvx.Resolve<IDeviceInfoService> ();
			_customerservice = Mvx.Resolve<ICustomerService> ();
			// The injected messenger replaces the resolved one, so every Subscribe, Publish and
			// Unsubscribe in this class uses the constructor argument.
			_messenger = messenger;

			// Gives the carousel one blank page to bind to before Start supplies the real list.
			InitializeCarousel ();

			// Each command's execute sets its flag false, and the matching message's IsClosed
			// value later sets it again.
			CanGoOwnersManualExecuted = true;
			CanGoMaintenanceGuideExecuted = true;
			CanGoWarrantyRecallsExecuted = true;
			CanGoDealershipInformationExecuted = true;
			CanGoRoadsideAssistanceExecuted = true;

			_closeOwnersManualVM = _messenger.Subscribe<CanGoOwnersManualExecutedMessage> ((CanGoOwnersManualExecutedMessage Message) => {
				CanGoOwnersManualExecuted = Message.IsClosed;
			});
			_closeMaintenanceGuideVM = _messenger.Subscribe<CanGoMaintenanceGuideExecutedMessage> ((CanGoMaintenanceGuideExecutedMessage Message) => {
				CanGoMaintenanceGuideExecuted = Message.IsClosed;
			});
			_closeWarrantyRecallsVM = _messenger.Subscribe<CanGoWarrantyRecallsExecutedMessage> ((CanGoWarrantyRecallsExecutedMessage Message) => {
				CanGoWarrantyRecallsExecuted = Message.IsClosed;
			});
			_closeDealershipInformationVM = _messenger.Subscribe<CanGoDealershipExecutedMessage> ((CanGoDealershipExecutedMessage Message) => {
				CanGoDealershipInformationExecuted = Message.IsClosed;
			});
			_closeRoadsideAssistanceVM = _messenger.Subscribe<CanGoRoadsideAssistanceExecutedMessage> ((CanGoRoadsideAssistanceExecutedMessage Message) => {
				CanGoRoadsideAssistanceExecuted = Message.IsClosed;
			});
		}

		public override void Start ()
		{
			base.Start ();

			IsConnected = CrossConnectivity.Current.IsConnected;

			// Copies the user's preference into the service before the VehiclesOwned setter reads
			// DisplayingFormerlyOwned below.
			if (_customerservice.User != null)
				_vehicleservice.DisplayingFormerlyOwned = _customerservice.User.DisplayFormerlyOwned;

			if (_vehicleservice.VehicleList != null)
			{
				// If the current vehicle is formerly owned while those are hidden, the first
				// vehicle of the full list becomes current.
				if(!DisplayingFormerlyOwned && _vehicleservice.Vehicle.FormerlyOwned)
				{
					_vehicleservice.Vehicle = _vehicleservice.VehicleList.First ();
				}
				// The setter filters the list, fills the carousel pages and picks the current
				// page.
				VehiclesOwned = _vehicleservice.VehicleList;
				_vehicleservice.LoadImages (VehiclesOwned);
			}

			// The carousel binding points back at this view model itself.
			Carousel = this;

			// The carousel reports its selected index; RaiseCarouselPropertyChanges turns it into
			// the service's current vehicle.
			_selecteditemchanged = _messenger.Subscribe<CarouselItemChangedMessage> ((CarouselItemChangedMessage message) => {
				RaiseCarouselPropertyChanges (message.SelectedIndex);
			});
		}

		public int MaxVehicles
		{
			get{ return 25; }
		}

		bool _pageloaded;
		public bool PageLoaded
		{
			get{ return _pageloaded; }
			set
			{
				_pageloaded = value;
				RaisePropertyChanged (() => PageLoaded);

				// Images are reloaded each time the page is marked loaded, not only the first
				// time.
				if (_pageloaded && _vehicleservice.VehicleList != null)
					_vehicleservice.LoadImages (_vehicleservice.VehicleList);
			}
		}

		public MyVehiclesViewModel Carousel {
			get;
			set;
		}

		string _menuaction;
		/// <summary>
		/// Incoming values are compared with the localized menu strings below; null is ignored, and
		/// an unrecognized value is still stored and raised without any action.
		/// </summary>
		public string MenuAction
		{
			get{ return _menuaction; }
			set
			{
				if (value == null)
					return;
				if (value.Equals(addAVehicle))
				{
					_menuaction = value;
					RaisePropertyChanged (() => MenuAction);
					ShowViewModel<AddVehicleStep1ViewModel> ();
				}
				else if (value.Equals (removeThisVehicle))
				{
					_menuaction = value;
					RaisePropertyChanged (() => MenuAction);
					ShowViewModel<MyVehiclesRemoveConfirmViewModel> ();
				}
				else if (value.Equals (displayFormerlyOwned))
				{
					_menuaction = value;
					RaisePropertyChanged (() => MenuAction);
					_vehicleservice.DisplayingFormerlyOwned = true;
					// Reassigning the full list reruns the setter's filter with the new flag.
					VehiclesOwned = _vehicleservice.VehicleList;
				}
				else if (value.Equals (hideFormerlyOwned))
				{
					_menuaction = value;
					RaisePropertyChanged (() => MenuAction);
					_vehicleservice.DisplayingFormerlyOwned = false;
					VehiclesOwned = _vehicleservice.VehicleList;
				}
				else
				{
					_menuaction = value;
					RaisePropertyChanged (() => MenuAction);
				}
			}
		}

		bool _isconnected;
		public bool IsConnected {
			get { return _isconnected; }
			set { 
				_isconnected = value; 
				RaisePropertyChanged (() => IsConnected);
			}
		}

		bool _isbusy;
		public bool IsBusy {
			get{ return _isbusy; }
			set { 
				_isbusy = value;
				RaisePropertyChanged (() => IsBusy);
			}
		}

		string _status;
		public string Status {
			get{ return _status; }
			set { 
				_status = value;
				RaisePropertyChanged (() => Status);
			}
		}

		/// <summary>
		/// Returns true when no vehicle in the list is active, whatever the service flag says; for
		/// example, two vehicles both with ActiveVehicle false give true. VehicleList must be
		/// non-null here, or Any throws.
		/// </summary>
		public bool DisplayingFormerlyOwned
		{
			get
			{ 
				if (_vehicleservice == null)
					return false;
				
				if(!_vehicleservice.VehicleList.Any(v => v.ActiveVehicle))
					return true;
				
				return _vehicleservice.DisplayingFormerlyOwned;
			}
		}

		ObservableCollection<Vehicle> _vehiclesowned;
		public ObservableCollection<Vehicle> VehiclesOwned
		{
			get{ return _vehiclesowned; }
			set
			{ 
				_vehiclesowned = value;

				// A null or empty list leaves the carousel pages and current page as they were and
				// only raises the change.
				if(_vehiclesowned != null && _vehiclesowned.Count > 0)
				{
					if(!DisplayingFormerlyOwned)
					{
						// The field keeps this filtered copy, so VehiclesOwned and the carousel
						// indices refer to non-formerly-owned vehicles only.
						var temp = new ObservableCollection<Vehicle>(_vehiclesowned.Where(v => !v.FormerlyOwned));
						CarouselPages = temp;
						_vehiclesowned = temp;
						
						_vehicleservice.LoadImages (_vehiclesowned);
						
						// For a full list [A, B formerly owned, C] with B current, both the page
						// and the service's vehicle move to C, the last one kept.
						if(_vehicleservice.Vehicle.FormerlyOwned)
						{
							CurrentCarouselPage = _vehicleservice.VehicleList.Where (v => !v.FormerlyOwned).Last ();
							_vehicleservice.Vehicle = _vehicleservice.VehicleList.Where(v => !v.FormerlyOwned).Last();
						}
					}
					else
					{
						CarouselPages = _vehiclesowned;
						_vehicleservice.LoadImages (_vehiclesowned);
					}
					// Runs after CarouselPages is assigned, because it can fall back to the first
					// page.
					SetCarouselPages();
				}

				RaisePropertyChanged (() => VehiclesOwned);
			}
		}

		public ObservableCollection<Vehicle> FullVehicleList
		{
			get
			{ 
				if (_vehicleservice != null && _vehicleservice.VehicleList != null)
					return _vehicleservice.VehicleList;
				
				return null;
			}
		}

		public Vehicle Vehicle
		{
			get
			{ 
				if (_vehicleservice != null)
					return _vehicleservice.Vehicle;
				
				return null;
			}
		}

		public double FormerlyOwnedOpacity
		{
			get
			{ 
				// Dims a formerly owned vehicle to 0.4 opacity; no vehicle counts as fully opaque.
				if (Vehicle != null && Vehicle.FormerlyOwned)
					return 0.4;
				
				return 1.0;
			}
		}

		public bool BottomButtonsEnabled
		{
			get
			{
				// Expects a current vehicle; formerly owned vehicles disable the bottom buttons,
				// which the commands below also check.
				if (Vehicle.FormerlyOwned)
					return false;
				
				return true;
			}
		}

		public int LabelFontSize
		{
			// 8 on an iOS phone, 9 on every other platform or idiom.
			get{ return Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Phone ? 8 : 9; }
		}
		public string back
		{
			get { return Resources.back; }
		}

		public string myVehicles
		{
			get
			{
				// The plural title is used only when the list holds more than one vehicle.
				if (_vehicleservice.VehicleList != null && _vehicleservice.VehicleList.Count > 1)
					return Resources.myVehicles;
				
				return Resources.myVehicle;
			}
		}

		public string ownersManual
		{
			get { return Resources.ownersManual; }
		}

		public string maintenanceGuide
		{
			get { return Resources.maintenanceGuide; }
		}

		public string warrantyRecalls
		{
			get { return Resources.warrantyRecalls; }
		}

		public string dealershipInformation
		{
			get { return Resources.dealershipInformation; }
		}

		public string roadsideAssistance
		{
			get { return Resources.roadsideAssistance; }
		}

		public string addAVehicle
		{
			get { return Resources.addAVehicle; }
		}

		public string removeThisVehicle
		{
			get { return Resources.removeThisVehicle; }
		}

		public string displayFormerlyOwned
		{
			get { return Resources.displayFormerlyOwned; }
		}

		public string hideFormerlyOwned
		{
			get { return Resources.hideFormerlyOwned; }
		}

		public string cancel
		{
			get { return Resources.cancel; }
		}

		public string myVehiclesMenu
		{
			get { 
				if(_vehicleservice.VehicleList != null && _vehicleservice.VehicleList.Count > 1)
					return Resources.myVehiclesMenu;
				
				return Resources.myVehicleMenu;
			}
		}
			
		MvxCommand _goBack;
		public IMvxCommand GoBack
		{
			get
			{
				// Publishes the navigation message first, waits for the mileage uploads, then
				// closes; Dispose follows Close so the subscriptions end with the screen.
				_goBack = _goBack ?? new MvxCommand (async () =>
				{
					_messenger.Publish<CanNavMyVehiclePageMessage> (new 
						CanNavMyVehiclePageMessage (this, true));
					
					await CheckIfMileageHasChanged();

					Close (this);
					Dispose ();
				});
				return _goBack;
			}
		}
			
		/// <summary>
		/// When offline, returns without uploading. Otherwise starts one upload per vehicle in
		/// VehiclesOwned with ChangedMileage set, running in parallel, so hidden formerly owned
		/// vehicles are skipped; the list is persisted once, after all uploads finish, and only if
		/// at least one vehicle had changed.
		/// </summary>
		private async Task CheckIfMileageHasChanged()
		{
			if (!CrossConnectivity.Current.IsConnected)
				return;

			var hasChangedMileage = false;
			var tasks = new List<Task> ();
			if(VehiclesOwned != null)
			{
				foreach (Vehicle v in VehiclesOwned)
				{
					if(v.ChangedMileage)
					{
						hasChangedMileage = true;
						tasks.Add (UpdateServerMileage(v));
					}
				}
			}
			await Task.WhenAll (tasks);
			if(hasChangedMileage)
			{
				await _vehicleservice.PersistVehicleList ();
			}
		}

		private async Task UpdateServerMileage(Vehicle vehicle)
		{
			// Connectivity is checked again for each vehicle; the failure callback does nothing,
			// so a failed upload does not stop the other uploads or the persist.
			if (!CrossConnectivity.Current.IsConnected)
				return;

			await _mileageservice.UpdateServerMileage (vehicle, failure =>
			{});
		}

		bool _canGoOwnersManualExecuted;
		public bool CanGoOwnersManualExecuted
		{
			get { return _canGoOwnersManualExecuted; }
			set
			{
				_canGoOwnersManualExecuted = value;
				RaisePropertyChanged (() => CanGoOwnersManualExecuted);
			}
		}  

		MvxCommand _goOwnersManual;
		public IMvxCommand GoOwnersManual
		{
			get
			{
				// The command disables itself before navigating and reads the same flag as
				// CanExecute, so repeated taps see it off until the message's IsClosed value sets
				// it again.
				_goOwnersManual = _goOwnersManual ?? new MvxCommand (async () =>
				{
					CanGoOwnersManualExecuted = false;

					ShowViewModel<OwnersManualViewModel> ();
					
					await CheckIfMileageHasChanged();
				},
					() => CanGoOwnersManualExecuted);
				return _goOwnersManual;
			}
		}

		bool _canGoMaintenanceGuideExecuted;
		public bool CanGoMaintenanceGuideExecuted
		{
			get { return _canGoMaintenanceGuideExecuted; }
			set
			{
				_canGoMaintenanceGuideExecuted = value;
				RaisePropertyChanged (() => CanGoMaintenanceGuideExecuted);
			}
		}  

		MvxCommand _goMaintenanceGuide;
		public IMvxCommand GoMaintenanceGuide
		{
			get
			{
				_goMaintenanceGuide = _goMaintenanceGuide ?? new MvxCommand (async () =>
				{
					// Unlike the other commands, this one uploads mileage before navigating, then
					// picks the screen from the current vehicle's mileage.
					if (!BottomButtonsEnabled)
						return;
					
					CanGoMaintenanceGuideExecuted = false;

					await CheckIfMileageHasChanged();

					// An empty MileageText or the "(mileage)" placeholder opens the mileage entry
					// screen first.
					if (string.IsNullOrEmpty (Vehicle.MileageText) 
						|| Vehicle.MileageText.Equals ("(mileage)"))
						ShowViewModel<MaintenanceGuideMileageViewModel> ();
					else
						ShowViewModel<MaintenanceGuideViewModel> ();
				},
					() => CanGoMaintenanceGuideExecuted);
				return _goMaintenanceGuide;
			}
		}

		bool _canGoWarrantyRecallsExecuted;
		public bool CanGoWarrantyRecallsExecuted
		{
			get { return _canGoWarrantyRecallsExecuted; }
			set
			{
				_canGoWarrantyRecallsExecuted = value;
				RaisePropertyChanged (() => CanGoWarrantyRecallsExecuted);
			}
		}  

		MvxCommand _goWarrantyRecalls;
		public IMvxCommand GoWarrantyRecalls
		{
			get
			{
				_goWarrantyRecalls = _goWarrantyRecalls ?? new MvxCommand (async () =>
				{
					if (!BottomButtonsEnabled)
						return;
					
					// Uses the cached IsConnected, refreshed only by Start and
					// ConnectivityChanged; when it is false, an alert is shown and the command
					// stays enabled.
					if (!IsConnected) 
					{
						_dialogservice.Alert (Resources.connectionLost);
						return;
					}

					CanGoWarrantyRecallsExecuted = false;

					ShowViewModel<WarrantyRecallsViewModel> ();
					
					await CheckIfMileageHasChanged();
				},
					() => CanGoWarrantyRecallsExecuted);
				return _goWarrantyRecalls;
			}
		}

		bool _canGoDealershipInformationExecuted;
		public bool CanGoDealershipInformationExecuted
		{
			get { return _canGoDealershipInformationExecuted; }
			set
			{
				_canGoDealershipInformationExecuted = value;
				RaisePropertyChanged (() => CanGoDealershipInformationExecuted);
			}
		}  

		MvxCommand _goDealershipInformation;
		public IMvxCommand GoDealershipInformation
		{
			get
			{
				_goDealershipInformation = _goDealershipInformation ?? new MvxCommand (async () =>
				{
					if (!BottomButtonsEnabled)
						return;
					
					if (!IsConnected) 
					{
						_dialogservice.Alert (Resources.connectionLost);
						return;
					}

					CanGoDealershipInformationExecuted = false;

					ShowViewModel<DealershipInformationViewModel> ();

					await CheckIfMileageHasChanged();
				},
					() => CanGoDealershipInformationExecuted);
				return _goDealershipInformation;
			}
		}

		bool _canGoRoadsideAssistanceExecuted;
		public bool CanGoRoadsideAssistanceExecuted
		{
			get { return _canGoRoadsideAssistanceExecuted; }
			set
			{
				_canGoRoadsideAssistanceExecuted = value;
				RaisePropertyChanged (() => CanGoRoadsideAssistanceExecuted);
			}
		}  

		MvxCommand _goRoadsideAssistance;
		public IMvxCommand GoRoadsideAssistance
		{
			get
			{
				_goRoadsideAssistance = _goRoadsideAssistance ?? new MvxCommand (async () =>
				{
					// This command has no connectivity check.
					if (!BottomButtonsEnabled)
						return;
					
					CanGoRoadsideAssistanceExecuted = false;

					ShowViewModel<RoadsideAssistanceViewModel> ();
					
					await CheckIfMileageHasChanged();
				},
					() => CanGoRoadsideAssistanceExecuted);
				return _goRoadsideAssistance;
			}
		}

		
		private void InitializeCarousel()
		{
			var temp = new List<Vehicle>();
			// Blank strings keep the placeholder page's bindings non-null.
			temp.Add (new Vehicle{ Name = string.Empty, Vin = string.Empty, Mileage = string.Empty });
			CarouselPages = temp;
		}

		/// <summary>
		/// Chooses the service's vehicle as the current page unless it is formerly owned while
		/// those are hidden; that case, or no vehicle, falls back to the first page. With hidden
		/// formerly owned vehicles and current vehicle B formerly owned, the first remaining page
		/// is chosen.
		/// </summary>
		private void SetCarouselPages()
		{
			if (_vehicleservice.Vehicle != null)
			{
				if(!DisplayingFormerlyOwned)
				{
					if (_vehicleservice.Vehicle.FormerlyOwned)
					{
					} else {
						CurrentCarouselPage = _vehicleservice.Vehicle;
						return;
					}
				}
				else
				{
					CurrentCarouselPage = _vehicleservice.Vehicle;
					return;
				}
			} 

			CurrentCarouselPage = CarouselPages.First ();
		}

		public void RaiseCarouselPropertyChanges (int index)
		{
			// A negative index or an empty list changes nothing; an index past the end clamps to
			// the last vehicle, so index 5 with three vehicles selects the third.
			if (VehiclesOwned != null && VehiclesOwned.Count > 0 && index >= 0) 
			{
				if (index < VehiclesOwned.Count) {
					_vehicleservice.Vehicle = VehiclesOwned.ElementAt (index);
				} else {
					_vehicleservice.Vehicle = VehiclesOwned.Last();
				}
				// Both properties derive from the current vehicle, so they are raised after it
				// changes.
				RaisePropertyChanged (() => FormerlyOwnedOpacity);
				RaisePropertyChanged (() => BottomButtonsEnabled);
			}
		}

		public void ConnectivityChanged()
		{
			// Reads connectivity again when called; IsConnected is not updated by any other member
			// after Start.
			IsConnected = CrossConnectivity.Current.IsConnected;
		}

		private void Dispose()
		{
			// Setting VehiclesOwned to null skips the filtering and only raises the change.
			VehiclesOwned = null;
			Carousel = null;
			CarouselPages = null;
			CurrentCarouselPage = null;

			_messenger.Unsubscribe<CarouselItemChangedMessage>(_selecteditemchanged);
			_messenger.Unsubscribe<CanGoOwnersManualExecutedMessage> (_closeOwnersManualVM);
			_messenger.Unsubscribe<CanGoMaintenanceGuideExecutedMessage> (_closeMaintenanceGuideVM);
			_messenger.Unsubscribe<CanGoWarrantyRecallsExecutedMessage> (_closeWarrantyRecallsVM);
			_messenger.Unsubscribe<CanGoDealershipExecutedMessage> (_closeDealershipInformationVM);
			_messenger.Unsubscribe<CanGoRoadsideAssistanceExecutedMessage> (_closeRoadsideAssistanceVM);
		}
	}
}
