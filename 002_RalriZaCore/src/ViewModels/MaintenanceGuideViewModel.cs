/*
 * Shows the maintenance work due at a selected mileage for the vehicle held by the vehicle
 * service. Start sets IsBusy, loads the mileage picker options and then the maintenance schedule,
 * and clears IsBusy. Setting MileageText maps the text to a numeric interval and picks the
 * matching ServiceItem from the schedule. That item feeds MaintenanceElements and MileageAndMonth.
 * When loading the schedule fails, Error, IsErrorVisible and IsListVisible switch the view from
 * the list to a message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using RalriZa.Core.Services;
using RalriZa.Core.Entities;
using Plugin.Connectivity;
using Acr.UserDialogs;
using Newtonsoft.Json;
using System.Net.Http;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Plugins.Messenger;


namespace RalriZa.Core.ViewModels
{
    public class MaintenanceGuideViewModel : ViewModelBase
    {
        private readonly IVehicleService _vehicleservice;
        private readonly IMileageService _mileageservice;
        readonly IUserDialogs _dialogservice;
        private readonly IMvxMessenger _messenger;

        private bool _isbusy;
        private string _status;
        private string _mileage;
        private ObservableCollection<string> _maintenanceElements;
        private ServiceItem _serviceitem;
        private Vehicle _vehicle;
        string _mileagetext;
        private string _error;
        bool _isErrorVisible;
        bool _isListVisible;
        MvxCommand _goBack;

        public MaintenanceGuideViewModel(IVehicleService vehicleservice, IMileageService mileageservice, IMvxMessenger messenger)
        {
            _vehicleservice = vehicleservice;
            _mileageservice = mileageservice;
            // The dialog service comes from the static UserDialogs.Instance rather than from the
            // constructor.
            _dialogservice = UserDialogs.Instance;
            _messenger = messenger;
        }


        /// <summary>
        /// The order matters: GetMileageOptions sets MileageText, but its lookup only runs once
        /// Vehicle.Schedule exists, so GetElements reruns the lookup after the schedule has loaded.
        /// </summary>
        public override async void Start()
        {
            base.Start();
            IsBusy = true;

            await GetMileageOptions();

            await GetElements();

            IsBusy = false;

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

        /// <summary>
        /// With Interval 15000 and Months 12, N0 formats the interval with the current culture's
        /// group separator, giving for example "15,000 km / 12 " followed by Resources.months.
        /// </summary>
        public string MileageAndMonth
        {
            get
            {
                if (ServiceItem != null)
                {
                    return string.Format("{0:N0} km / {1} {2}", ServiceItem.Interval, ServiceItem.Months, Resources.months);
                }
                else
                {
                    return string.Empty;
                }
            }

        }

        public ObservableCollection<string> MaintenanceElements
        {
            get { return _maintenanceElements; }
            set
            {
                if (_maintenanceElements != value)
                {
                    _maintenanceElements = value;
                    RaisePropertyChanged(() => MaintenanceElements);
                }
            }
        }

        /// <summary>
        /// A null value is ignored, so the previous item and its elements stay in place.
        /// MileageAndMonth is raised too because it is derived from this item.
        /// </summary>
        public ServiceItem ServiceItem
        {
            get { return _serviceitem; }
            set
            {
                if (value != null)
                {
                    _serviceitem = value;

                    RaisePropertyChanged(() => ServiceItem);
                    RaisePropertyChanged(() => MileageAndMonth);

                    MaintenanceElements = _serviceitem.Elements;
                }
            }
        }

        /// <summary>
        /// Read live from the service on every access, so the view model holds no vehicle of its
        /// own.
        /// </summary>
        public Vehicle Vehicle
        {
            get { return _vehicleservice != null ? _vehicleservice.Vehicle : null; }
        }

        public String VehicleName
        {
            get { return Vehicle.Name; }
        }

        /// <summary>
        /// The lookup runs only when the text actually changes, is non-null and the vehicle already
        /// has a schedule.
        /// </summary>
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

                    if (_mileagetext != null && Vehicle.Schedule != null)
                    {
                        FindCorrespondingServiceElement();
                    }
                }
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        public bool IsErrorVisible
        {
            get { return _isErrorVisible; }
            set
            {
                _isErrorVisible = value;
                RaisePropertyChanged(() => IsErrorVisible);
            }
        }

        public bool IsListVisible
        {
            get { return _isListVisible; }
            set
            {
                _isListVisible = value;
                RaisePropertyChanged(() => IsListVisible);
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

        /// <summary>
        /// Uses the same condition as the column span below, so on iOS or a device whose name
        /// contains "Nexus" the picker takes column 4 with span 1, and otherwise column 3 with span
        /// 2.
        /// </summary>
        public int MileageOptionsBindablePickerColumn
        {
            get
            {
                if (Device.OS == TargetPlatform.iOS || RalriZa.Core.Helpers.DeviceHelper.DeviceName.Contains("Nexus"))
                {
                    return 4;
                }
                return 3;
            }
        }

        public int MileageOptionsBindablePickerColumnSpan
        {
            get
            {
                if (Device.OS == TargetPlatform.iOS || RalriZa.Core.Helpers.DeviceHelper.DeviceName.Contains("Nexus"))
                {
                    return 1;
                }
                return 2;
            }
        }

        /// <summary>
        /// Created on first access and cached. The message carrying true is published before the
        /// view model closes itself.
        /// </summary>
        public IMvxCommand GoBack
        {
            get
            {
                _goBack = _goBack ?? new MvxCommand(() =>
                {
                    _messenger.Publish<CanGoMaintenanceGuideExecutedMessage>(new CanGoMaintenanceGuideExecutedMessage(this, true));
                    Close(this);

                }
                );
                return _goBack;
            }
        }

        /// <summary>
        /// Options are fetched only for a logged-in user, but the change notification is raised
        /// either way so the picker re-reads the list. The vehicle's stored MileageText is then
        /// passed through the setter.
        /// </summary>
        async Task GetMileageOptions()
        {
            if (RalriZa.Core.Helpers.HelperBase.IsLoggedIn())
            {
                await _vehicleservice.GetVehicleMileagePickerOptions(Vehicle);
            }
            RaisePropertyChanged(() => MileageOptions);
            if (Vehicle != null)
            {
                MileageText = Vehicle.MileageText;
            }
        }

        /// <summary>
        /// Error sources are checked in order: the vehicle's missing-schedule message, then the
        /// service vehicle's message (copied onto Vehicle), then a failed response with a non-blank
        /// error. The first one that applies hides the list.
        /// </summary>
        async Task GetElements()
        {
            if (RalriZa.Core.Helpers.HelperBase.IsLoggedIn())
            {
                this.IsErrorVisible = false;
                this.IsListVisible = true;

                var response = await _vehicleservice.GetVehicleMaintenanceElements(Vehicle);

                if (!string.IsNullOrEmpty(this.Vehicle.MiissingSchedulesmsg))
                {
                    this.Error = this.Vehicle.MiissingSchedulesmsg;
                    this.IsErrorVisible = true;
                    this.IsListVisible = false;
                }
                else if (!string.IsNullOrEmpty(_vehicleservice.Vehicle.MiissingSchedulesmsg))
                {
                    this.Error = _vehicleservice.Vehicle.MiissingSchedulesmsg;
                    this.Vehicle.MiissingSchedulesmsg = _vehicleservice.Vehicle.MiissingSchedulesmsg;
                    this.IsErrorVisible = true;
                    this.IsListVisible = false;
                }
                else if (!response.success && !string.IsNullOrWhiteSpace(response.errorMessage))
                {
                    this.Error = response.errorMessage;
                    this.IsErrorVisible = true;
                    this.IsListVisible = false;
                }
            }

            // Runs even when the user is not logged in, so any schedule already on the vehicle is
            // still matched.
            FindCorrespondingServiceElement();
        }

        /// <summary>
        /// Works only while the device is connected. First throws if no vehicle in VehicleList has
        /// the same Vin. Server failures are shown as an alert through the callback.
        /// </summary>
        async Task UpdateServerMileage()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                _vehicleservice.VehicleList.First(v => v.Vin == Vehicle.Vin).MileageText = MileageText;
                if (RalriZa.Core.Helpers.HelperBase.IsLoggedIn())
                {
                    await _mileageservice.UpdateServerMileage(Vehicle, (failure) =>
                    {
                        _dialogservice.Alert(failure);
                    });
                }
            }
        }

        #region Helpers
        /// <summary>
        /// Works in two steps. First, MileageText is matched exactly against the vehicle's interval
        /// texts, and without a match the interval stays 0. Second, a bracket search runs over the
        /// schedule items by Interval. For example, with items at 10000, 20000 and 40000, a mileage
        /// of 25000 selects the 20000 item.
        /// </summary>
        void FindCorrespondingServiceElement()
        {
            int closestMilageInterval = 0;

            if (Vehicle != null && Vehicle.MileageIntervals != null)
            {
                foreach (var interval in Vehicle.MileageIntervals)
                {
                    if (interval.Text.Equals(MileageText))
                    {
                        closestMilageInterval = interval.Interval;
                        break;
                    }
                }
            }

            if (Vehicle != null && Vehicle.Schedule != null && Vehicle.Schedule.ServiceItems != null)
            {
                bool exitTrigger = false;

                // A mileage below the first item, including an unmatched text that left 0, yields
                // an empty ServiceItem whose null Elements clears the list.
                if (closestMilageInterval < Vehicle.Schedule.ServiceItems.First().Interval)
                {
                    ServiceItem = new ServiceItem { Elements = null };
                    return;
                }

                // Stops at Count - 2 so ElementAt(i + 1) stays in range. Each pass tests the
                // half-open range from item i up to item i + 1.
                for (int i = 0; i < Vehicle.Schedule.ServiceItems.Count - 1; i++)
                {
                    if (closestMilageInterval >= Vehicle.Schedule.ServiceItems.ElementAt(i).Interval && closestMilageInterval < Vehicle.Schedule.ServiceItems.ElementAt(i + 1).Interval)
                    {
                        ServiceItem = Vehicle.Schedule.ServiceItems.ElementAt(i);
                        exitTrigger = true;
                        break;
                    }
                }

                // No bracket matched, so the mileage is at or above the last item, for example
                // 50000 in the example above, and the last item is used.
                if (!exitTrigger)
                {
                    ServiceItem = Vehicle.Schedule.ServiceItems.Last();
                }
            }
            else
            {
                // The ServiceItem setter drops this null, so the view keeps whatever it showed
                // before.
                ServiceItem = null;
                return;
            }
        }

        #endregion
    }
}
