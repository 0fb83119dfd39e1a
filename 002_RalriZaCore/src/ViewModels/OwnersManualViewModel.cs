/*
 * Loads and shows the owner's manuals for the vehicle held by the vehicle service. Start marks the
 * screen busy, awaits GetOwnersManuals, then uses IsErrorVisible and IsListVisible to choose
 * between the list and an error text. Logged-in users get manuals from the owners manual service;
 * otherwise they come from the vehicle's own OwnersManuals. A loaded list gets alternating row
 * colours. A messenger subscription and the OwnersManuals setter both set each manual's CanGoPDF
 * flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace RalriZa.Core.ViewModels
{
	public class OwnersManualViewModel : ViewModelBase
	{
		private readonly IVehicleService _vehicleservice;
		private readonly IOwnersManualService _ownersmanualservice;

		private readonly IUserDialogs _dialogservice;
		private readonly IMvxMessenger _messenger;
		private MvxSubscriptionToken _canGoPDFToken;

		public OwnersManualViewModel(IVehicleService vehicleservice, IOwnersManualService ownersmanualservice, IMvxMessenger messenger)
		{
			_vehicleservice = vehicleservice;
			_ownersmanualservice =  ownersmanualservice;
			_dialogservice = UserDialogs.Instance;
			_messenger = messenger;
		
			// The handler copies the message's IsClosed value onto every loaded manual and ignores
			// the message when there is no list or the list is empty. Holding the token in a field
			// keeps the subscription alive as long as this view model.
			_canGoPDFToken = _messenger.Subscribe<CanNavPDFPageMessage> ((CanNavPDFPageMessage Message) => {
				if (OwnersManuals != null && OwnersManuals.Count > 0) {
					foreach(OwnersManual manual in OwnersManuals) {
						manual.CanGoPDF = Message.IsClosed;
					}
				}
			});
		}

		private bool _pageloaded;
		public bool PageLoaded {
			get { return _pageloaded; }
			set {
				_pageloaded = value;
				RaisePropertyChanged (() => PageLoaded); 
			}
		}

		private PendingAlert _pendingalert;

		public PendingAlert PendingAlert {
			get { return _pendingalert; }
			set {
				_pendingalert = value;
				RaisePropertyChanged (() => PendingAlert); 
			}
		}

		private bool _isbusy;

		public bool IsBusy
		{
			get { return _isbusy; }
			set { 
				_isbusy = value; 
				RaisePropertyChanged (() => IsBusy);
			}
		}

		public Vehicle Vehicle {
			get { return _vehicleservice != null ? _vehicleservice.Vehicle : null; }
		}

		public string VehicleName {
			get { return Vehicle != null ? Vehicle.Name : null; }
		}

		private string _error;
		public string Error {
			get { return _error; }
			set {  
				_error = value;
				RaisePropertyChanged(() => Error); 
			}
		}

		private bool _isErrorVisible;
		public bool IsErrorVisible {
			get { return _isErrorVisible; }
			set {  
				_isErrorVisible= value;
				RaisePropertyChanged(() => IsErrorVisible); 
			}
		}

		private bool _isListVisible;
		public bool IsListVisible {
			get { return _isListVisible; }
			set {  
				_isListVisible = value;
				RaisePropertyChanged(() => IsListVisible); 
			}
		}

		private ObservableCollection<OwnersManual> _ownersmanuals;

		public ObservableCollection<OwnersManual> OwnersManuals
		{
			get { return _ownersmanuals; }
			set {
				// Only a new collection reference does anything here. A newly assigned list has
				// CanGoPDF set to true on every manual, and later messages can change it.
				// Assigning the same instance again raises no change.
				if (_ownersmanuals != value) {
					_ownersmanuals = value; 
					if (_ownersmanuals != null) {
						foreach (OwnersManual manual in _ownersmanuals) {
							manual.CanGoPDF = true;
						}
					}
					RaisePropertyChanged (() => OwnersManuals); 
				}

			}
		}

		private ObservableCollection<string> _ownermanuallinks;

		public ObservableCollection<string> OwnerManualLinks {
			get { return _ownermanuallinks; }
			set { 
				_ownermanuallinks = value; 
				RaisePropertyChanged (() => OwnerManualLinks);
			}
		}

		public string back {
			get { return Resources.back; }
		}

		public string ownersManual {
			get { 
				var wide = string.Empty;
				// When the system language equals "fr", the title gets seven leading spaces; any
				// other language returns the resource unchanged.
				if (Constants.SystemLanguage().Equals("fr")) wide += "       ";
				return wide + Resources.ownersManual;
			}
		}

		/// <summary>
		/// async void: exceptions here are not observed by the caller. With no vehicle the
		/// generic error from GetOwnersManuals is shown.
		/// </summary>
		public override async void Start()
		{
			base.Start();
			IsBusy = true;

			var response = await GetOwnersManuals ();
            
			// Both flags are first reset to the list state, so each branch below only has to
			// switch to the error state.
			IsErrorVisible = false;
			IsListVisible = true;

			// Error precedence is the vehicle's missing-manuals message first, then the response's
			// error text when loading failed. A failed response with a blank message leaves the
			// list visible.
			if (!string.IsNullOrEmpty (Vehicle?.MissingOwnersManualsMsg)) {
				Error = Vehicle.MissingOwnersManualsMsg;
				IsErrorVisible = true;
				IsListVisible = false;
            } else if(!string.IsNullOrEmpty(_vehicleservice.Vehicle?.MissingOwnersManualsMsg)) {
				Error = _vehicleservice.Vehicle.MissingOwnersManualsMsg;
				Vehicle.MissingOwnersManualsMsg = _vehicleservice.Vehicle.MissingOwnersManualsMsg;
				IsErrorVisible = true;
				IsListVisible = false;
			} else if (!response.success && !string.IsNullOrWhiteSpace (response.errorMessage)) {
				Error = response.errorMessage;
				IsErrorVisible = true;
				IsListVisible = false;
			}
			IsBusy = false;
		}

		private async Task<ServiceResponse> GetOwnersManuals()
		{
			// The response starts as a failure with no message; only the success path below sets
			// success to true.
			ServiceResponse response = new ServiceResponse() { success = false, errorMessage = null };

			bool failed = false;
			if (Vehicle != null) {
				if (Helpers.HelperBase.IsLoggedIn ()) {
					OwnersManuals = await _ownersmanualservice.GetOwnersManuals (
						Vehicle,
						failure => {
							response.errorMessage = failure;
							failed = true;
						});
				} else {
					OwnersManuals = Vehicle.OwnersManuals;
				}
				// Success needs both no reported failure and a non-null list. Otherwise the
				// message is the vehicle's missing-manuals text if set, else the callback's text,
				// else Resources.unknownError. For example, a logged-out user whose vehicle has a
				// null manuals list and no missing-manuals text gets unknownError.
				if (!failed && OwnersManuals != null) {
					response.success = true;
					ColorOwnersManuals();
				} else {
					if (!string.IsNullOrEmpty (Vehicle.MissingOwnersManualsMsg)) {
						response.errorMessage = Vehicle.MissingOwnersManualsMsg;
					} else if (string.IsNullOrEmpty (response.errorMessage)) {
						response.errorMessage = Resources.unknownError;
					}
				}
			} else {
				response.errorMessage = Resources.unknownError;
			}
			return response;
		}

		private void ColorOwnersManuals()
		{
			// Odd indices get e6e6e6 and even ones FFFFFF, so rows 0, 1 and 2 come out FFFFFF,
			// e6e6e6 and FFFFFF. This expects OwnersManuals to be non-null, which the caller
			// checks.
			for (int i = 0; i < OwnersManuals.Count; i++) {
				if (i % 2 == 1) {
					OwnersManuals.ElementAt (i).CellColor = Color.FromHex ("e6e6e6");
				} else {
					OwnersManuals.ElementAt (i).CellColor = Color.FromHex ("FFFFFF");
				}
			}
		}

		private MvxCommand _goBack;
		public IMvxCommand GoBack
		{
			get {
				_goBack = _goBack ?? new MvxCommand(() => {
					// Subscribers receive CanGoOwnersManualExecutedMessage with true before this
					// view model is closed.
					_messenger.Publish<CanGoOwnersManualExecutedMessage>(new CanGoOwnersManualExecutedMessage(this, true));
					Close(this); 
				});
				return _goBack;
			}
		}
	}
}
