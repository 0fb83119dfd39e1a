/*
 * Runs the sixth registration step, where the user confirms or picks a mileage range for the
 * vehicle being registered. Start finds the vehicle whose Vin matches the registration service's
 * VIN, makes it the vehicle service's current vehicle and loads its mileage picker options.
 * MileageText is bound to the page and written through to that vehicle. The bottom command sends a
 * changed mileage to the server, runs InitialSync (three background syncs in parallel, then
 * owners' manuals), sets the RegistrationComplete setting and shows the home screen. GoBack
 * publishes a message and closes this view model.
 */
using Acr.UserDialogs;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Entities;
using RalriZa.Core.Services;
using Plugin.Connectivity;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace RalriZa.Core.ViewModels
{
    public class RegistrationStep6ViewModel : ViewModelBase
    {
        private readonly IVehicleService _vehicleservice;
        private readonly IMileageService _mileageservice;
        private readonly IRegistrationService _registrationservice;
        private readonly ICustomerService _customerservice;
        private readonly IRoadSideAssistanceService _roadsideassistanceservice;
        private readonly IOwnersManualService _ownersmanualservice;
        private readonly IUserDialogs _dialogservice;
        private readonly IMvxMessenger _messenger;

        private bool _isbusy;
        private string _status;
        private Vehicle _vehicle;
        private ObservableCollection<Vehicle> _vehiclelist;
        private ObservableCollection<ServiceInterval> _mileageintervals;
        private string _mileagetext;
        private string _loadingtext;

        public RegistrationStep6ViewModel(IMileageService mileageservice, IVehicleService vehicleservice, IRegistrationService registrationservice, ICustomerService customerservice, IRoadSideAssistanceService roadsideassistanceservice, IOwnersManualService ownersmanualservice, IMvxMessenger messenger)
        {
            _mileageservice = mileageservice;
            _vehicleservice = vehicleservice;
            // The dialog service comes from the static UserDialogs instance, not from the
            // constructor parameters.
            _dialogservice = UserDialogs.Instance;
            _registrationservice = registrationservice;
            _customerservice = customerservice;
            _roadsideassistanceservice = roadsideassistanceservice;
            _ownersmanualservice = ownersmanualservice;
            _messenger = messenger;
            
        }
        public override async void Start()
        {
            base.Start();

            IsBusy = true;

            // VehicleList must hold a vehicle whose Vin equals the registration VIN, because First
            // throws when nothing matches.
            _vehicleservice.Vehicle = _vehicleservice.VehicleList.First(v => v.Vin.Equals(_registrationservice.VIN));

            Vehicle = _vehicleservice.Vehicle;

            // IsBusy stays true until the mileage options have been fetched.
            await GetMileageOptions();

            IsBusy = false;
        }
        public bool IsBusy
        {
            get { return _isbusy; }
            set { _isbusy = value; RaisePropertyChanged(() => IsBusy); }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; RaisePropertyChanged(() => Status); }
        }

        public Vehicle Vehicle
        {
            get { return _vehicle; }
            set { _vehicle = value; RaisePropertyChanged(() => Vehicle); }
        }

        public ObservableCollection<Vehicle> VehicleList
        {
            get { return _vehiclelist; }
            set { _vehiclelist = value;  RaisePropertyChanged(() => VehicleList);  }
        }

        #region Page Properties and Methods
        /// <summary>
        /// MileageOptions is derived from Vehicle, not from this field, so the setter also raises a
        /// change for it to make bindings reread both.
        /// </summary>
        public ObservableCollection<ServiceInterval> MileageIntervals
        {
            get { return _mileageintervals; }
            set
            {
                if (_mileageintervals == value)
                    return;

                _mileageintervals = value;
                RaisePropertyChanged(() => MileageOptions);
                RaisePropertyChanged(() => MileageIntervals);
            }
        }

        public string MileageText
        {
            get { return _mileagetext; }
            set
            {
                // Vehicle must be set before this setter runs with a non-null value. A null value
                // updates the binding but leaves Vehicle.MileageText unchanged.
                if (_mileagetext != value)
                {
                   _mileagetext = value;
                   RaisePropertyChanged(() => MileageText);
                    if(_mileagetext != null)
                        Vehicle.MileageText = _mileagetext;
                }
            }
        }
        #endregion
        #region Loading Properties
        /// <summary>
        /// Progress text shown while InitialSync runs. It is set to the please-wait text and then
        /// to the downloading-manuals text.
        /// </summary>
        public string loadingText
        {
            get { return _loadingtext; }
            set { _loadingtext = value;
                RaisePropertyChanged(() => loadingText);
            }
        }


        #endregion
        #region Language Properties
        /// <summary>
        /// The language properties below return localized strings from Resources for the page to
        /// bind to.
        /// </summary>
        public string back
        {
            get
            {
                return Resources.back;
            }
        }

        public string registration
        {
            get
            {
                return Resources.registration;
            }
        }

        public string registrationStep6
        {
            get
            {
                return Resources.registrationStep6;
            }
        }

        public string registrationStep7
        {
            get
            {
                return Resources.registrationStep7;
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

        public List<string> MileageOptions
        {
            // This is null until Start assigns Vehicle. It reflects whatever
            // GetVehicleMileagePickerOptions stored on the vehicle.
            get { return Vehicle == null ? null : Vehicle.MileageOptions; }
        }
        

        public string next
        {
            get
            {
                return Resources.next;
            }
        }
        #endregion
        #region Go Back and Next Command
        MvxCommand _goBack;
        public IMvxCommand GoBack
        {
            get
            {
                // The command is created on first access and reused afterwards.
                _goBack = _goBack ?? new MvxCommand((() =>
                {
                    // Subscribers are told, with a flag of true, that they can return to the
                    // accept-policies step, and then this view model is closed.
                    _messenger.Publish<CanGoAcceptPoliciesMessage>(new CanGoAcceptPoliciesMessage(this, true));
                    Close(this);
                }));
                return _goBack;
            }
        }

        MvxCommand _goRegistrationStep6;
        public IMvxCommand BottomCommand
        {
            get
            {
                // MvxCommand runs this async lambda without awaiting it, so Execute returns at the
                // first await. IsBusy is what tells the page that work is still in progress.
                _goRegistrationStep6 = _goRegistrationStep6 ?? new MvxCommand((async () =>
                {
                    IsBusy = true;

                    //make sure we have connectivity
                    if (Vehicle.ChangedMileage && !CrossConnectivity.Current.IsConnected)
                    {
                        // The connectivity check only applies when the mileage changed. An
                        // unchanged mileage goes straight to InitialSync.
                        _dialogservice.Alert(Resources.connectionLost);
                        IsBusy = false;
                        return;
                    }

                   if(Vehicle.ChangedMileage){
                        // The text is copied onto the list entry with the same Vin, so the vehicle
                        // list holds the chosen mileage text before the server update.
                        _vehicleservice.VehicleList.First(v => v.Vin.Equals(Vehicle.Vin)).MileageText = MileageText;

                        // A failure alerts, clears IsBusy and keeps the mileage pending on this
                        // step, so registration completes only once Next has sent it.
                        bool updated = true;
                        await _mileageservice.UpdateServerMileage(Vehicle, failure =>
                        {
                            _dialogservice.Alert(failure);
                            IsBusy = false;
                            Vehicle.ChangedMileage = true;
                            updated = false;
                        });
                        if (!updated)
                            return;

                        // The sync runs only after the server accepted the mileage, because a
                        // failure returns early above.
                        await InitialSync();

                        IsBusy = false;

                        // The registration VIN and KeyCode are cleared only on this path. The
                        // unchanged-mileage branch leaves them set.
                        _registrationservice.VIN = null;
                        _registrationservice.KeyCode = null;
                        // Saving true under "RegistrationComplete" records that registration has
                        // finished before the home screen is shown.
                        Mvx.Resolve<ISettings>().AddOrUpdateValue("RegistrationComplete", true);
                        ShowViewModel<HomeScreenViewModel>();
                    }else{
                        await InitialSync();
                        IsBusy = false;
                        Mvx.Resolve<ISettings>().AddOrUpdateValue("RegistrationComplete", true);
                        ShowViewModel<HomeScreenViewModel>();
                    }
                }));
                return _goRegistrationStep6;
            }
        }
        #endregion
        /// <summary>
        /// The current vehicle is passed to the service to fill its picker options, and then change
        /// notifications make the page reread them. Copying Vehicle.MileageText into MileageText
        /// afterwards shows the vehicle's existing value. Because the setter compares against the
        /// stored text, an unchanged value raises no notification.
        /// </summary>
        private async Task GetMileageOptions()
        {

            await _vehicleservice.GetVehicleMileagePickerOptions(Vehicle);

            RaisePropertyChanged(() => MileageOptions);
            RaisePropertyChanged(() => MileageIntervals);

            if(Vehicle != null)
                 MileageText = Vehicle.MileageText;
        }
        async Task InitialSync()
        {
            loadingText = Resources.pleaseWait;
            // Listing the three calls starts all three syncs before any is awaited, so they run
            // concurrently.
            List<Task> syncs = new List<Task>
            {
                _customerservice.CustomerDetailsBackgroundSync(),
                _roadsideassistanceservice.RoadsideAssistanceBackgroundSync(),
                _vehicleservice.VehicleListDownstreamSync()
            };

            // WhenAll waits for every sync. If any of them faults, the await rethrows after all
            // three have finished, and the manuals step is skipped.
            await Task.WhenAll(syncs);

            // Manuals are only downloaded when the vehicle list is non-null after the downstream
            // sync.
            if (_vehicleservice.VehicleList != null)
            {
                loadingText = Resources.downloadingManuals;
                await _ownersmanualservice.OwnersManualsSync();
            }
        }
    }
}
