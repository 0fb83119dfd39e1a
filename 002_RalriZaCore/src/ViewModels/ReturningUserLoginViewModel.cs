/*
 * Shows the user's vehicles in a carousel and offers login, owner's manual and roadside
 * assistance. The constructor seeds the carousel with a placeholder vehicle and subscribes to
 * messages that re-enable the two feature commands. Start subscribes to carousel index changes,
 * which write the selected vehicle into the shared vehicle service. Start then runs StartupSync,
 * which rehydrates data, narrows the list to currently owned vehicles when any exist, loads images
 * and replaces the carousel pages. Vehicle, FormerlyOwnedOpacity and BottomButtonsEnabled all read
 * the service's current vehicle, so they follow whatever the carousel last selected.
 */
using System;
using MvvmCross.Core.ViewModels;
using RalriZa.Core.Entities;
using RalriZa.Core.Messages;
using System.Collections.ObjectModel;
using System.Linq;
using Plugin.Connectivity;
using Acr.UserDialogs;
using MvvmCross.Platform;
using System.Threading.Tasks;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Services;
using System.Collections.Generic;
using RalriZa.Core.Helpers;
using Xamarin.Forms;

namespace RalriZa.Core.ViewModels
{
	public class ReturningUserLoginViewModel : CarouselViewModelBase
	{
		readonly IVehicleService _vehicleservice;
		readonly IMileageService _mileageservice;
		readonly IUserDialogs _dialogservice;
		readonly IOwnersManualService _ownersmanualservice;

		IMvxMessenger _messenger;
		MvxSubscriptionToken _selecteditemchanged;
		MvxSubscriptionToken _canGoOwnersManualVMToken;
		MvxSubscriptionToken _canGoMaintenanceGuideVMToken;
		MvxSubscriptionToken _canGoRoadsideAssistanceVMToken;

		bool _pageloaded;
		bool _isbusy;
		string _status;
		ObservableCollection<Vehicle> _vehiclesowned;
		Vehicle _vehicle;

		public ReturningUserLoginViewModel(IVehicleService vehicleservice, IMileageService mileageservice, IOwnersManualService ownersmanualservice)
		{
            _vehicleservice = vehicleservice;
			_mileageservice = mileageservice;
			_ownersmanualservice = ownersmanualservice;
			_dialogservice = UserDialogs.Instance;
			Carousel = this;

			// Must run after _vehicleservice is assigned, because SetCarouselPages reads the
			// service's current vehicle.
			InitializeCarousel();

			_messenger = Mvx.Resolve<IMvxMessenger>();

			// Both flags start true so the commands can run; each command clears its flag when
			// run, and the matching message later restores it from IsClosed.
			CanGoOwnersManualExecuted = true;
			CanGoRoadsideAssistanceExecuted = true;

			_canGoOwnersManualVMToken = _messenger.Subscribe<CanGoOwnersManualExecutedMessage>((Message) =>
				{
					CanGoOwnersManualExecuted = Message.IsClosed;
				});

			_canGoRoadsideAssistanceVMToken = _messenger.Subscribe<CanGoRoadsideAssistanceExecutedMessage>((Message) =>
				{
					CanGoRoadsideAssistanceExecuted = Message.IsClosed;
				});
        }

		void HandleAction()
		{
		}

		public override async void Start()
		{
			base.Start();

			// The MvvmCross messenger keeps weak references by default, so the token is held in a
			// field to keep this subscription alive.
			_selecteditemchanged = _messenger.Subscribe<CarouselItemChangedMessage>((message) => {
				RaiseCarouselPropertyChanges(message.SelectedIndex);
			});

			// The index subscription exists before the sync starts, so carousel swipes during
			// loading already update the service's vehicle.
			await StartupSync();
        }

		public bool PageLoaded
		{
			get { return _pageloaded; }
			set
			{
				_pageloaded = value;
				RaisePropertyChanged(() => PageLoaded);
				// Loads images for the service's full, unfiltered list; the call is not awaited,
				// so the setter returns before loading finishes.
				if (_pageloaded && _vehicleservice.VehicleList != null)
				{
					_vehicleservice.LoadImages(_vehicleservice.VehicleList);
				}
			}
		}

		public ReturningUserLoginViewModel Carousel
		{
			get;
			set;
		}

		public bool IsConnected
		{
			// Read live from the connectivity plugin on every get; no change notification is
			// raised for it.
			get { return CrossConnectivity.Current.IsConnected; }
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
			get { return _status; }
			set
			{
				_status = value;
				RaisePropertyChanged(() => Status);
			}
		}

		public ObservableCollection<Vehicle> VehiclesOwned
		{
			get { return _vehiclesowned; }
			set
			{
				_vehiclesowned = value;
				RaisePropertyChanged(() => VehiclesOwned);
			}
		}

		public Vehicle Vehicle
		{
			// Returns null when no vehicle service was injected; otherwise returns whatever
			// vehicle the service currently holds.
			get { return _vehicleservice != null ? _vehicleservice.Vehicle : null; }

		} 

		public double FormerlyOwnedOpacity 
		{
			// A formerly owned vehicle is dimmed to 0.4; no vehicle or a currently owned one gives
			// 1.
			get { return Vehicle != null && Vehicle.FormerlyOwned ? 0.4 : 1; }
		}

		public bool BottomButtonsEnabled
		{
			// False only when a current vehicle exists and is formerly owned.
			get { return Vehicle != null && Vehicle.FormerlyOwned ? false : true; }
		}

		public int LabelFontSize
		{
			get 
			{
				// An iPhone gets size 8; an iPad and every other platform get 9.
				if (Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Phone)
				{
					return 8;
				}
				else 
				{
					return 9;
				}
			}
		}
        #region Lang Properties

		public string ralriZa { get { return Resources.ralriZa; } }
		public string ownersManual { get { return Resources.ownersManual; } }
		public string maintenanceGuide { get { return Resources.maintenanceGuide; } }
		public string warrantyRecalls { get { return Resources.warrantyRecalls; } }
		public string dealershipInformation { get { return Resources.dealershipInformation; } }
		public string roadsideAssistance { get { return Resources.roadsideAssistance; } }
		public string login { get { return Resources.loginForFull; } }

		#endregion

		#region LoginCommand

		MvxCommand _goLogIn;
		public IMvxCommand GoLogIn
		{
			get
			{
				_goLogIn = _goLogIn ?? new MvxCommand(() => 
				{
					// Connectivity is checked each time the command runs; when offline, an alert
					// with the connectionLost text is shown and no navigation happens.
					if (!CrossConnectivity.Current.IsConnected) 
					{
							IUserDialogs router = Mvx.Resolve<IUserDialogs>();
							router.Alert(Resources.connectionLost);
					} 
					else 
					{
						ShowViewModel<AzureADB2CAuthenticatorViewModel>();
					}
				});
				return _goLogIn;
			}
		}

		#endregion

		bool _canGoOwnersManualExecuted;
		public bool CanGoOwnersManualExecuted
		{
			get { return _canGoOwnersManualExecuted; }
			set
			{
				_canGoOwnersManualExecuted = value;
				RaisePropertyChanged(() => CanGoOwnersManualExecuted);
			}
		}

		MvxCommand _goOwnersManual;
		public IMvxCommand GoOwnersManual
		{
			get
			{
				_goOwnersManual = _goOwnersManual ?? new MvxCommand(() => 
				{
					// The flag is cleared before navigating so the can-execute delegate returns
					// false until a CanGoOwnersManualExecutedMessage sets it back.
					CanGoOwnersManualExecuted = false;
					ShowViewModel<OwnersManualViewModel>();
				}, 
				() => 
					CanGoOwnersManualExecuted);
				return _goOwnersManual;
			}
		}

		bool _canGoRoadsideAssistanceExecuted;
		public bool CanGoRoadsideAssistanceExecuted
		{
			get { return _canGoRoadsideAssistanceExecuted; }
			set
			{
				_canGoRoadsideAssistanceExecuted = value;
				RaisePropertyChanged(() => CanGoRoadsideAssistanceExecuted);
			}
		}

		MvxCommand _goRoadsideAssistance;
		public IMvxCommand GoRoadsideAssistance
		{
			get
			{
				_goRoadsideAssistance = _goRoadsideAssistance ?? new MvxCommand(() => 
				{
					// For a formerly owned vehicle the command returns early, leaving the flag
					// untouched and not navigating.
					if (!BottomButtonsEnabled)
					{
						return;
					}
					CanGoRoadsideAssistanceExecuted = false;
					ShowViewModel<RoadsideAssistanceViewModel>();
				}, 
				() => 
					CanGoRoadsideAssistanceExecuted);
				return _goRoadsideAssistance;
			}
		}

		/// <summary>
		/// Gives the carousel exactly one page before any data exists, so CarouselPages.First() in
		/// SetCarouselPages has an element.
		/// </summary>
		void InitializeCarousel()
		{
			// Add a dummy page first so that there are no crashes while we load
			// vehicle list.
			List<Vehicle> dummyCarouselPages = new List<Vehicle>();
			Vehicle dummyVehicle = new Vehicle();
			dummyVehicle.Name = string.Empty;
			dummyVehicle.Vin = string.Empty; 
			dummyVehicle.Mileage = string.Empty; 
			dummyCarouselPages.Add(dummyVehicle);

			CarouselPages = dummyCarouselPages;

			SetCarouselPages();
		}

		/// <summary>
		/// The service's vehicle can be chosen even though, at construction, CarouselPages holds
		/// only the placeholder.
		/// </summary>
		void SetCarouselPages()
		{
			// If the last selected vehicle is not formerlyowned, use that.  Otherwise use the first vehicle in the list.
			if (_vehicleservice.Vehicle != null && !_vehicleservice.Vehicle.FormerlyOwned)
			{
				CurrentCarouselPage = _vehicleservice.Vehicle;
			}
			else
			{
				CurrentCarouselPage = CarouselPages.First();
			}
		}

		public void RaiseCarouselPropertyChanges(int index)
		{
			// A null or empty list and a negative index are ignored; an index past the end clamps
			// to the last vehicle, e.g. three vehicles and index 5 select the third.
			if (VehiclesOwned != null && VehiclesOwned.Count > 0 && index >= 0)
			{
				if (index < VehiclesOwned.Count)
				{
					_vehicleservice.Vehicle = VehiclesOwned.ElementAt(index);
				}
				else
				{
					_vehicleservice.Vehicle = VehiclesOwned.Last();
				}

				// Only the opacity is re-raised here; the other properties derived from Vehicle
				// are not.
				RaisePropertyChanged(() => FormerlyOwnedOpacity);
			}
		}

		async Task StartupSync()
		{
			// Stays true across rehydration and either the image load or the background sync.
			IsBusy = true;

			await HelperBase.StartupRehydration();
			// The list is read after rehydration so it reflects the restored data.
			VehiclesOwned = GetVehicleList(_vehicleservice.VehicleList);
            
			if (VehiclesOwned != null && VehiclesOwned.Count > 0)
			{
				// The global Vehicle property becomes the listed vehicle of the same VIN, or the first
				// element returned when it is null or not listed (e.g. a formerly owned vehicle).
				_vehicleservice.Vehicle = VehiclesOwned.FirstOrDefault(v => _vehicleservice.Vehicle != null && v.Vin == _vehicleservice.Vehicle.Vin) ?? VehiclesOwned.First();

				// Images are loaded before the pages are swapped, so the carousel receives
				// vehicles whose images are already loaded.
				await _vehicleservice.LoadImages(VehiclesOwned);

				CarouselPages = VehiclesOwned;
				// The carousel opens on the service's current vehicle.
				CurrentCarouselPage = _vehicleservice.Vehicle;
			}
			else
			{
				// With no vehicles, the placeholder page stays and a background sync runs instead.
				await HelperBase.BackgroundSync();
			}

			IsBusy = false;
		}

		/// <summary>
		/// Returns a new collection of only the currently owned vehicles when at least one exists,
		/// otherwise the same instance passed in. For example, [A owned, B former, C owned] gives a
		/// new [A, C], while [B former] comes back as the original list.
		/// </summary>
		ObservableCollection<Vehicle> GetVehicleList(ObservableCollection<Vehicle> vehicles)
		{
			// vehicles should never be null, but just in case.
			if (vehicles == null)
			{
				return vehicles;
			}

			ObservableCollection<Vehicle> vehicleList = null;
			if (HasActiveVehicles(vehicles))
			{
				vehicleList = new ObservableCollection<Vehicle>();
				foreach (Vehicle vehicle in vehicles)
				{
					if (!vehicle.FormerlyOwned)
					{
						vehicleList.Add(vehicle);
					}
				}
			}
			else
			{
				vehicleList = vehicles;
			}

			return vehicleList;
		}

		/// <summary>
		/// Stops at the first vehicle that is not formerly owned; a null or empty collection gives
		/// false.
		/// </summary>
		bool HasActiveVehicles(ObservableCollection<Vehicle> vehicles)
		{
			if (vehicles != null)
			{
				foreach (Vehicle vehicle in vehicles)
				{
					if (!vehicle.FormerlyOwned)
					{
						return true;
					}
				}
			}

			return false;
		}

	}
}
