/*
 * Backs the roadside assistance screen. On Start it copies the current vehicle's name and VIN and
 * decides whether the charges note shows. For a logged-in user it then asks the roadside service
 * for contact numbers, and in every case it takes whatever contacts the service holds afterwards.
 * A failure from that request is queued in PendingAlert and shown only once the view reports
 * PageLoaded, so no alert is raised before the page can display it. Label text comes from
 * Resources, with vinNo and pleaseNoteCharges varying by login state and coverage; commands dial a
 * contact, toggle the VIN location overlay, or publish a message and close.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Entities;
using RalriZa.Core.Services;
using RalriZa.Core.Helpers;
using Xamarin.Forms;

namespace RalriZa.Core.ViewModels
{
    public class RoadsideAssistanceViewModel : ViewModelBase
    {
        readonly IRoadSideAssistanceService _roadsideassistanceservice;
        readonly IUserDialogs _dialogservice;
        readonly IVehicleService _vehicleservice;
        readonly ICustomerService _customerservice;
        IMvxMessenger _messenger;

        bool _pageloaded;
        /// <summary>
        /// Holds a failure message from the contacts request until PageLoaded becomes true; the
        /// setter of PageLoaded clears it once handled.
        /// </summary>
        PendingAlert _pendingalert;

        string _vin, _vehicleName;
        bool _isbusy;

        /// <summary>
        /// Starts true, so the charges note shows until PopulateVehicleFields finds a vehicle and
        /// decides otherwise.
        /// </summary>
        bool _roadsideChargesMessageVisible = true;

        Contacts _contacts;
        string _contactanumber, _contactbnumber;

        bool _showoverlay = false;

        MvxCommand _contactaphonecall;
        MvxCommand _contactbphonecall;
        MvxCommand _goBack;
        MvxCommand _returntoroadsideassistance;
        MvxCommand _showvinlocationcommmand;

        public RoadsideAssistanceViewModel(IRoadSideAssistanceService roadsideassistanceservice, IVehicleService vehicleservice, ICustomerService customerservice, IMvxMessenger messenger)
        {
            _roadsideassistanceservice = roadsideassistanceservice;
            _vehicleservice = vehicleservice;
            _customerservice = customerservice;
            _dialogservice = UserDialogs.Instance;

            _messenger = messenger;
        }


        public override async void Start()
        {
            base.Start();

            // IsBusy stays true across the whole contacts request; GetContacts sets it true again,
            // but only Start clears it.
            IsBusy = true;

            // Runs synchronously before the request, using whatever vehicle the vehicle service
            // currently holds.
            PopulateVehicleFields();
            await GetContacts();
            // The page may have loaded while the contacts were fetched; a queued alert then shows now.
            if (PageLoaded)
                PageLoaded = true;
            // pleaseNoteCharges and LoggedIn are computed getters with no setters, so the view
            // only re-reads them when told; this happens once vehicle and contacts are in place.
            RaisePropertyChanged(() => pleaseNoteCharges);
            RaisePropertyChanged(() => LoggedIn); 

            IsBusy = false;
            
        }

        public bool PageLoaded
        {
            get { return _pageloaded; }
            set
            {
                _pageloaded = value;
                RaisePropertyChanged(() => PageLoaded);

                // An alert is handled at most once: the pending entry is cleared after this block
                // even when its message is null or blank and nothing is shown.
                if (_pageloaded && PendingAlert != null && PendingAlert.Pending)
                {
                    if (PendingAlert.Message != null && !string.IsNullOrWhiteSpace(PendingAlert.Message))
                    {
                        _dialogservice.Alert(PendingAlert.Message);
                    }

                    PendingAlert = null;
                }
            }
        }

        public PendingAlert PendingAlert
        {
            get { return _pendingalert; }
            set
            {
                _pendingalert = value;
                RaisePropertyChanged(() => PendingAlert);
            }
        }

        public Vehicle Vehicle
        {
            // Read through the service on every access, so it reflects whichever vehicle the
            // service holds at that moment.
            get { return _vehicleservice != null ? _vehicleservice.Vehicle : null; }
        }

        public string VIN
        {
            get { return _vin; }
            set
            {
                if (_vin != value)
                {
                    _vin = value;
                    RaisePropertyChanged(() => VIN);
                }
            }
        }

        public string VehicleName
        {
            get { return Vehicle != null ? Vehicle.Name : string.Empty; }
            set
            {
                if (_vehicleName != value)
                {
                    _vehicleName = value;
                    RaisePropertyChanged(() => VehicleName);
                }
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

        public Contacts Contacts
        {
            get { return _contacts; }
            set
            {
                // The two number getters read from Contacts, so raising them here lets bound
                // number labels refresh together with the contacts.
                _contacts = value;
                RaisePropertyChanged(() => Contacts);
                RaisePropertyChanged(() => ContactANumber);
                RaisePropertyChanged(() => ContactBNumber);
            }
        }

        public string ContactANumber
        {
            get
            {
                // Returns null until contacts are loaded, then reads ContactA from them on each
                // access; ContactBNumber does the same with ContactB.
                if (Contacts == null)
                    return null;

                _contactanumber = Contacts.ContactA;
                return _contactanumber;
            }
            set
            {
                _contactanumber = value;
                RaisePropertyChanged(() => ContactANumber);
            }
        }

        public string ContactBNumber
        {
            get
            {
                if (Contacts == null)
                    return null;

                _contactbnumber = Contacts.ContactB;
                return _contactbnumber;
            }
            set
            {
                _contactbnumber = value;
                RaisePropertyChanged(() => ContactBNumber);
            }
        }

        public bool LoggedIn
        {
			// Evaluated on every read, not cached.
			get { return Helpers.HelperBase.IsLoggedIn(); }
        }

        public bool NotLoggedIn
        {
            get { return !LoggedIn; }
        }

        public bool ShowOverlay
        {
            get
            {
                return _showoverlay;
            }

            set
            {
                _showoverlay = value;
                RaisePropertyChanged(() => ShowOverlay);
            }
        }

		public bool RoadsideChargesMessageVisible {
			get {
				return _roadsideChargesMessageVisible;
			}
			set {
				_roadsideChargesMessageVisible = value;
				RaisePropertyChanged (() => RoadsideChargesMessageVisible);
			}
		}

		#region language
		public string back
		{
			get { return Resources.back; }
		}

        public string roadsideAssistance
		{
            get { return Resources.roadsideAssistance; }
		}

        public string pleaseHaveReady
		{
            get { return Resources.pleaseHaveReady; }
		}

        public string carModel
		{
            get { return Resources.carModel; }
		}

        public string vinNo
		{
            get {
                // Signed-out users see a different label for the same VIN field.
                if (NotLoggedIn) {
                    return Resources.vehicleIDNumber;
                }
                return Resources.vinNo;
            }
		}

        public string contactA
		{
            get { return Resources.contactA; }
		}

        public string contactB
		{
            get { return Resources.contactB; }
		}

		public string pleaseNoteCharges
		{
			get { 
				// Signed-out users always get the general charges note. A signed-in user whose
				// coverage contains the letter N anywhere, such as "N" or "NY", gets
				// pleaseNoteCAA. Any other coverage, an empty one or no vehicle falls back to the
				// general note.
				if (NotLoggedIn) {
					return Resources.pleaseNoteCharges;
				}
				if (Vehicle != null) {
					if(!string.IsNullOrEmpty(Vehicle.RoadsideCoverage)  && Vehicle.RoadsideCoverage.Contains ("N")){
						return Resources.pleaseNoteCAA;
					} else {
						return Resources.pleaseNoteCharges;
					}
				} else {
					return Resources.pleaseNoteCharges;
				}
			}
		}

        public string returnToOverview
		{
            get { return Resources.returnToOverview; }
		}

        #endregion

        #region commands
        public IMvxCommand ContactAPhoneCall
        {
            get
            {
                // Built on first read and reused afterwards; does nothing while Contacts is still
                // null.
                _contactaphonecall = _contactaphonecall ?? new MvxCommand(() =>
                    {
                        if (Contacts != null)
                        {
                            CallContact(Contacts.ContactA);
                        }
                    });

                return _contactaphonecall;
            }
        }

        public IMvxCommand ContactBPhoneCall
        {
            get
            {
                _contactbphonecall = _contactbphonecall ?? new MvxCommand(() =>
                    {
                        if (Contacts != null)
                        {
                            CallContact(Contacts.ContactB);
                        }
                    });

                return _contactbphonecall;
            }
        }

        public IMvxCommand GoBack
        {
            get
            {
                _goBack = _goBack ?? new MvxCommand(() =>
                    {
                        // The message carries true as its flag and is published before Close,
                        // while this view model is still open and is the sender.
                        _messenger.Publish<CanGoRoadsideAssistanceExecutedMessage>(new CanGoRoadsideAssistanceExecutedMessage(this, true));
                        Close(this);
                    });
                return _goBack;
            }
        }

        public IMvxCommand BottomCommand
        {
            get
            {
                // Pairs with ShowVINLocationCommand: that command sets ShowOverlay true, and this
                // one sets it back to false.
                _returntoroadsideassistance = _returntoroadsideassistance ?? new MvxCommand(() =>
                                                         {
                                                             ShowOverlay = false;
                                                         });
                return _returntoroadsideassistance;
            }
        }

        public IMvxCommand ShowVINLocationCommand
        {
            get
            {
                _showvinlocationcommmand = _showvinlocationcommmand ?? new MvxCommand(() =>
                                                         {
                                                             ShowOverlay = true;
                                                         });
                return _showvinlocationcommmand;
            }
        }

        #endregion




        #region helper methods

        void CallContact(string number)
        {
            // A blank number or no registered IDialer both end silently, with no call placed.
            if (!string.IsNullOrWhiteSpace(number))
            {
                var dialer = DependencyService.Get<IDialer>();

                if (dialer != null)
                {
                    dialer.Dial(number);
                }
            }
        }

        async Task GetContacts()
        {
            IsBusy = true;

			// Signed-out users get no request. Contacts is still taken from the service, so it
			// holds whatever the service already had, possibly null.
			if (Helpers.HelperBase.IsLoggedIn())
            {
                // The failure callback only queues the message; PageLoaded decides when it is
                // shown.
                await _roadsideassistanceservice.GetRoadsideAssistanceContacts((failure) => { PendingAlert = new PendingAlert(){ Pending = true, Message = failure }; });
                
            }
            Contacts = _roadsideassistanceservice.Contacts;
            
        }

        void PopulateVehicleFields()
        {
            // With no vehicle nothing here runs, so VIN, name and the charges note keep their
            // earlier values.
            if (Vehicle != null)
            {
                if (!string.IsNullOrEmpty(Vehicle.Name))
                {
                    VehicleName = Vehicle.Name;
                }
                if (!string.IsNullOrEmpty(Vehicle.Vin))
                {
                    VIN = Vehicle.Vin;
                }
                // The note is hidden only for a signed-in user whose coverage is exactly "Y"; "y",
                // "YES" or a signed-out user keep it visible.
                if (HelperBase.IsLoggedIn() && Vehicle.RoadsideCoverage == "Y")
                {
                    RoadsideChargesMessageVisible = false;
                }
                else
                {
                    RoadsideChargesMessageVisible = true;
                }

            }

        }

        #endregion
    }
}
