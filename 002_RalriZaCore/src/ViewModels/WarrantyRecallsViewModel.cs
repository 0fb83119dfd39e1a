/*
 * Loads the recalls for the current vehicle and lists only those whose status is not "complete".
 * Any error alert is deferred until the page reports it has loaded. Start marks the model busy and
 * awaits UpdateRecalls. UpdateRecalls passes success and error callbacks to the recall service,
 * and these fill one shared ServiceResponse along with WarrantyRecalls and MoreRecalls. A failure
 * with a message becomes a PendingAlert, and the PageLoaded setter shows it once. Messenger
 * messages re-enable the dealership command that BottomCommand disables after use, and GoBack
 * publishes its own message and unsubscribes before closing.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using System.Collections.ObjectModel;
using RalriZa.Core.Services;
using RalriZa.Core.Entities;
using RestSharp;
using Acr.UserDialogs;
using RalriZa.Core.Helpers;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using MvvmCross.Plugins.Messenger;
using Acr.DeviceInfo;
using MvvmCross.Platform;

namespace RalriZa.Core.ViewModels
{
	public class WarrantyRecallsViewModel : ViewModelBase
	{
		private readonly IVehicleService _vehicleservice = null;
		private readonly IRecallService _recallservice = null;
		private readonly IUserDialogs _dialogservice = null;
		private readonly IMvxMessenger _messenger = null;

		private MvxSubscriptionToken _canGoDealerShipToken;

		public WarrantyRecallsViewModel(IVehicleService vehicleService, IRecallService recallservice, IMvxMessenger messgenger)
		{
			_vehicleservice = vehicleService;
			_recallservice = recallservice;
			// The dialog service comes from the static UserDialogs.Instance, not from the
			// constructor parameters.
			_dialogservice = UserDialogs.Instance;
			_messenger = messgenger;
			CanGoDealershipInformation = true;
			// The token is kept so that GoBack can unsubscribe. Each message sets the dealership
			// flag to its IsClosed value.
			_canGoDealerShipToken = _messenger.Subscribe<CanGoDealershipExecutedMessage>((Message) =>
			{
				CanGoDealershipInformation = Message.IsClosed;
			});
		}

		public override async void Start()
		{
			base.Start();
			// Reset before loading. While IsBusy is true, NoMoreRecallsVisible is false, so the
			// "no recalls" text stays hidden during the fetch.
			MoreRecalls = false;
			IsBusy = true;

			var result = await UpdateRecalls();
			IsBusy = false;

			// Only a failure that carries a non-blank message raises an alert. A missing vehicle,
			// or the SCI_0009 code, produces none.
			if (!result.success && !string.IsNullOrWhiteSpace(result.errorMessage))
			{
				PendingAlert = new PendingAlert
				{
					Pending = true,
					Message = result.errorMessage
				};
				// The page may have loaded while the recalls were fetched; the alert then shows now.
				if (PageLoaded)
					PageLoaded = true;
			}
		}

		private async Task<ServiceResponse> UpdateRecalls()
		{
			// Starts as a failure with no message. If Vehicle is null, it is returned unchanged,
			// so Start shows no alert.
			var response = new ServiceResponse { success = false, errorMessage = null };
			if (Vehicle != null)
			{
				// The response is read right after this await, so only changes the callbacks make
				// before the task completes are seen.
				await _recallservice.GetRecallsWithWebService(
					Vehicle.Vin,
					result =>
					{
						response.success = true;


						bool hasMoreRecalls = false;
                        var filteredResults = new ObservableCollection<Recall>();
						if (result != null)
						{
							foreach (Recall re in result)
							{
								// Case is ignored when comparing, so "Complete" and "COMPLETE" are
								// both filtered out. Any other status is kept and marks that more
								// recalls exist.
								if (!re.Status.ToLower().Equals("complete"))
								{
									hasMoreRecalls = true;
									MoreRecalls = true;
									filteredResults.Add(re);
								}
							}
						}
						// With no open recalls, including a null result, MoreRecalls becomes false
						// and WarrantyRecalls becomes an empty collection rather than null.
						if (!hasMoreRecalls)
							MoreRecalls = false;
						WarrantyRecalls = filteredResults;
					},
					(code, message) =>
					{
						// This code counts as success with no open recalls. WarrantyRecalls is
						// left as it was, and no error message is set.
						if (code == "SCI_0009")
						{
							response.success = true;
							MoreRecalls = false;
						}
						else
						{
						    // For code "X1" and message "bad" this yields the localized error word
						    // followed by " (X1) - bad".
						    var errorMessage =
						        string.Format(
						            "{0} ({1}) - {2}",
						            Resources.error,
						            code,
						            message);
						    // When both code and message are empty, the connection-lost text is
						    // used in place of the formatted message.
						    if (string.IsNullOrEmpty(code) && string.IsNullOrEmpty(message))
						        response.errorMessage = Resources.connectionLost;
						    else
						        response.errorMessage = errorMessage;
								
						}
					});
			}

			return response;
		}

		bool _pageloaded = false;
		public bool PageLoaded
		{ 
			get { return _pageloaded; }
			set 
			{ 
				_pageloaded = value; 
				RaisePropertyChanged(() => PageLoaded);
				// The alert shows only once the page is loaded and an alert is pending. Clearing
				// PendingAlert afterwards means it shows at most once.
				if (_pageloaded && PendingAlert != null && PendingAlert.Pending)
				{
					if (PendingAlert.Message != null && !string.IsNullOrWhiteSpace(PendingAlert.Message)) {
							_dialogservice.Alert (PendingAlert.Message);
					}
					PendingAlert = null;
				}
			}
		}

		PendingAlert _pendingalert = null;
		public PendingAlert PendingAlert
		{
			get { return _pendingalert; }
			set { 
				_pendingalert = value; 
				RaisePropertyChanged(() => PendingAlert);
			}
		}

		bool _isbusy = false;
		public bool IsBusy
		{
			get { return _isbusy; }
			set
			{
				_isbusy = value;
				RaisePropertyChanged(() => IsBusy);
				// NoMoreRecallsVisible is derived from IsBusy and MoreRecalls, so both setters
				// raise it.
				RaisePropertyChanged(() => NoMoreRecallsVisible);
			}
		}

		public Vehicle Vehicle
		{
			get
			{
				// Read from the service on every access rather than cached, so it reflects the
				// service's current vehicle.
				return (_vehicleservice != null) ? _vehicleservice.Vehicle : null;
			}
		}

		public string VehicleName
		{
			get
			{
				return Vehicle != null ? Vehicle.Name : null;
			}
		}

		bool _morerecalls = false;
		public bool MoreRecalls
		{
			get { return _morerecalls; }
			set
			{ 
				_morerecalls = value;
				RaisePropertyChanged(() => MoreRecalls);
				RaisePropertyChanged(() => NoMoreRecallsVisible);
			}
		}

		/// <summary>
		/// True only after loading finishes with no open recall: IsBusy false and MoreRecalls false
		/// give true.
		/// </summary>
		public bool NoMoreRecallsVisible { get { return (!MoreRecalls && !IsBusy); } }

		ObservableCollection<Recall> _warrantyrecalls = null;
		public ObservableCollection<Recall> WarrantyRecalls
		{
			get { return _warrantyrecalls; }
			set
			{
				_warrantyrecalls = value;
				RaisePropertyChanged(() => WarrantyRecalls);
			}
		}

		/// <summary>
		/// Localized label strings exposed for binding; each getter reads the resource on every
		/// access.
		/// </summary>
		public string back
		{
			get { return Resources.back; }
		}

		public string warrantyRecalls
		{
			get { return Resources.warrantyRecalls; }
		}

		public string contactServiceDealer
		{
			get { return Resources.contactServiceDealer; }
		}

		public string noMoreRecalls
		{
			get { return Resources.noRecalls; }
		}

		private MvxCommand _goBack;
		public IMvxCommand GoBack
		{
			get
			{
				_goBack = _goBack ?? new MvxCommand(() =>
					{
						// Publishes with true before unsubscribing and closing, so listeners learn
						// that this screen is going away.
						_messenger.Publish<CanGoWarrantyRecallsExecutedMessage>(new CanGoWarrantyRecallsExecutedMessage(this, true));
						_messenger.Unsubscribe<CanGoDealershipExecutedMessage>(_canGoDealerShipToken);
						Close(this);
					});
				return _goBack;
			}
		}
		bool _canGoDealershipInformation = false;

		public bool CanGoDealershipInformation
		{
			get
			{
				return _canGoDealershipInformation;
			}

			set
			{
				_canGoDealershipInformation = value;
				RaisePropertyChanged(() => CanGoDealershipInformation);
			} 
		}

		private MvxCommand _godealershipinformation;
		/// <summary>
		/// Typed IMvxCommand, so the base NotifyCommands scan, which matches MvxCommand exactly,
		/// does not include it.
		/// </summary>
		public IMvxCommand BottomCommand
		{
			get
			{
				// Running the command opens the dealership screen and turns its own CanExecute
				// false. A CanGoDealershipExecutedMessage carrying IsClosed true turns it back on.
				_godealershipinformation = _godealershipinformation ?? new MvxCommand(() =>
					{

						ShowViewModel<DealershipInformationViewModel>();
						CanGoDealershipInformation = false;
					},
					() => { return CanGoDealershipInformation;});
				return _godealershipinformation;
			}
		}
	}
}
