/*
 * Confirms and carries out removal of the vehicle held by the shared vehicle service. It reads the
 * selected vehicle and its SelectedNoLongerOwn flag from IVehicleService, exposes localized labels
 * and a prompt with the vehicle name in bold, and offers a back command and a confirm command.
 * Confirming checks connectivity, sets IsBusy and calls the service's RemoveVinOwnership with a
 * success callback and an error callback. On success the vehicle list is resynced before IsBusy is
 * cleared and MyVehiclesViewModel is shown; on error IsBusy is cleared and an alert is raised.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using Acr.UserDialogs;
using RalriZa.Core.Services;

namespace RalriZa.Core.ViewModels
{
    public class MyVehiclesRemoveAreYouSureViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the selected vehicle and the SelectedNoLongerOwn flag, which decide both the
        /// text shown and the type code sent on confirm.
        /// </summary>
        private readonly IVehicleService _vehicleservice;
        private readonly IUserDialogs _dialogservice;

        public MyVehiclesRemoveAreYouSureViewModel(IVehicleService vehicleservice)
        {
            _vehicleservice = vehicleservice;
            // Dialogs come from the static UserDialogs instance, not from the constructor.
            _dialogservice = UserDialogs.Instance;
        }

        public override void Start()
        {
            base.Start();
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        private bool _isbusy;
        /// <summary>
        /// True from the start of a removal request until one of the service callbacks runs.
        /// </summary>
        public bool IsBusy
        {
            get { return _isbusy; }
            set
            {
                _isbusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// This and IStillOwnVisible are opposites while the service exists, and both are false
        /// when it is null; they read the flag on each get and raise no change notification.
        /// </summary>
        public bool NoLongerOwnVisible 
        {
            get 
            {
                if (_vehicleservice != null)
                    return _vehicleservice.SelectedNoLongerOwn;

                return false;
            }
        }

        public bool IStillOwnVisible
        {
            get 
            {
                if (_vehicleservice != null)
                    return !_vehicleservice.SelectedNoLongerOwn;

                return false;
            }
        }

        /// <summary>
        /// Null when there is no service or no selected vehicle, which leaves the bold span in
        /// areYouSure empty.
        /// </summary>
        public string VehicleName
        {
            get
            {
                if (_vehicleservice != null && _vehicleservice.Vehicle != null)
                    return _vehicleservice.Vehicle.Name;

                return null;
            }
        }

        public Xamarin.Forms.FormattedString areYouSure
        {
            get
            {
                // A new FormattedString is built on each read, in the order areYouSureRemove,
                // space, bold vehicle name, space, fromYour.
                return new Xamarin.Forms.FormattedString() {
                    Spans = {new Xamarin.Forms.Span() {
                        Text = Resources.areYouSureRemove
                        },
                        new Xamarin.Forms.Span() {
                            Text = " "
                        },
                        new Xamarin.Forms.Span() {
                            Text = VehicleName,
                            FontAttributes = Xamarin.Forms.FontAttributes.Bold
                        },
                        new Xamarin.Forms.Span() {
                            Text = " "
                        },
                        new Xamarin.Forms.Span() {
                            Text = Resources.fromYour
                        }
                    }
                };
            }
        }

        public string cancel
        {
            get
            {
                return Resources.cancel;
            }
        }

        public string loadingText
        {
            get
            {
                return Resources.removingVehicle;
            }
        }

        public string back
        {
            get
            {
                return Resources.back;
            }
        }

        public string removeVehicle
        {
            get
            {
                return Resources.removeVehicle;
            }
        }

        public string areYouSureRemove
        {
            get
            {
                return Resources.areYouSureRemove;
            }
        }

        public string fromYour
        {
            get
            {
                return Resources.fromYour;
            }
        }

        public string areYouSureYouNoLongerOwn
        {
            get
            {
                return Resources.areYouSureYouNoLongerOwn;
            }
        }

        public string remove
        {
            get
            {
                return Resources.remove;
            }
        }

        MvxCommand _cancelVehicleRemove;
        public IMvxCommand GoBack
        {
            get
            {
                // Created on first read and then cached, so every binding gets the same command
                // instance.
                _cancelVehicleRemove = _cancelVehicleRemove ?? new MvxCommand(() =>
                    {
                        Close(this);
                    });

                return _cancelVehicleRemove;
            }
        }

        MvxCommand _confirmVehicleRemove;
        public IMvxCommand BottomCommand
        {
            get
            {
                _confirmVehicleRemove = _confirmVehicleRemove ?? new MvxCommand(async () =>
                    {
                        // The connectivity check comes before IsBusy is set, so an offline tap
                        // only shows an alert and leaves the view unchanged.
                        if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                        {
                            _dialogservice.Alert(Resources.connectionLost);
                            return;
                        }
                        else if (_vehicleservice.SelectedNoLongerOwn)
                        {
                            // The one-letter type code sent to the service depends only on
                            // SelectedNoLongerOwn.
                            await RemoveVinOwnership("D");
                        }
                        else 
                        {
                            await RemoveVinOwnership("H");
                        }
                    });
                return _confirmVehicleRemove;
            }
        }

        private async Task RemoveVinOwnership(string type)
        {
            IsBusy = true;
            // Success and failure arrive through the callbacks, not through the awaited task, so
            // IsBusy is cleared only there; Vehicle must be set, because its Vin is read without a
            // null check.
            await _vehicleservice.RemoveVinOwnership(_vehicleservice.Vehicle.Vin, type, OnVinOwnershipRemoved, (code, message) => { Handler(code, message); }
            );
        }

        private async void OnVinOwnershipRemoved(string status)
        {
            // Keeps the status string that the service passed to the success callback.
            Status = status;
            //after success, reload (go and get all vehicle data again)
            await _vehicleservice.VehicleListDownstreamSync();
            // Cleared only after the downstream sync finishes, so the busy state also covers the
            // reload.
            IsBusy = false;
            ShowViewModel<MyVehiclesViewModel>();
        }

        void Handler(string code, string message)
        {
            IsBusy = false;
            // With code "500" and message "Server" this gives the error resource, then " (500) -
            // Server".
            var newmessage = string.Format("{0} ({1}) - {2}", Resources.error, code, message);
            // When both parts are empty, the lost-connection text is shown instead of the
            // formatted message.
            if (string.IsNullOrEmpty(code) && string.IsNullOrEmpty(message))
            {
                _dialogservice.Alert(Resources.connectionLost);
            }
            else
            {
                _dialogservice.Alert(newmessage);
            }
        }
    }
}
