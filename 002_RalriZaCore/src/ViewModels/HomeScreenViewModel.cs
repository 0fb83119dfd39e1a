/*
 * Runs the home screen: it exposes localized label text, connectivity and busy flags, and commands
 * that open the other screens or outside pages. Each screen command turns its own enable flag off
 * before navigating. Messenger subscriptions made in the constructor set the flag again from each
 * message's IsClosed value. Start loads the vehicle list first when the vehicle service has none,
 * and otherwise refreshes it in the background. That list is shared state read by the vehicle
 * label, the vehicle command and the roadside command. GoBack logs out and drops the
 * subscriptions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.DeviceInfo;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Plugin.Share;
using Plugin.Share.Abstractions;
using RestSharp;
using Xamarin.Forms;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Services;

namespace RalriZa.Core.ViewModels
{
	public class HomeScreenViewModel : ViewModelBase
	{
		readonly ICustomerService _customerservice;
		readonly IUserDialogs _dialogservice;
		readonly IVehicleService _vehicleservice;
		readonly IMileageService _mileageservice;
		readonly IRoadSideAssistanceService _roadsideassistanceservice;
		readonly IOwnersManualService _ownersmanualservice;

		/// <summary>
		/// The tokens are kept as fields because the MvvmCross messenger holds subscriptions weakly
		/// by default, so a discarded token lets the handler be dropped; Dispose also needs them to
		/// unsubscribe.
		/// </summary>
		private IMvxMessenger _messenger;
		private MvxSubscriptionToken _canNavMydetailToken;
		private MvxSubscriptionToken _canNavMyVehicleToken;
		private MvxSubscriptionToken _canNavCustomSupportToken;
		private MvxSubscriptionToken _canNavRoadsideToken;
		private MvxSubscriptionToken _canGoRoadsideToken;

		public HomeScreenViewModel(ICustomerService customerservice, IVehicleService vehicleservice, IMileageService mileageservice, IRoadSideAssistanceService roadsideassistanceservice, IOwnersManualService ownersmanualservice, IMvxMessenger messenger)
		{
			_customerservice = customerservice;
			_vehicleservice = vehicleservice;
			_mileageservice = mileageservice;
			_roadsideassistanceservice = roadsideassistanceservice;
			_ownersmanualservice = ownersmanualservice;

			// The dialog service comes from the static UserDialogs.Instance rather than the
			// constructor, unlike the other services.
			_dialogservice = UserDialogs.Instance;

			_messenger = messenger;

			// All four screen commands start enabled; otherwise none could run until a matching
			// message arrived.
			CanExecuteGoMyDetails = true;
			CanExecuteGoMyVehicle = true;
			CanExecuteGoCustomerSupport = true;
			CanExecuteGoRoadsideAssistance = true;

			// The message's IsClosed is copied as is, so a message with IsClosed false disables
			// the command rather than being ignored.
			_canNavMydetailToken = _messenger.Subscribe<CanNavMydetailsPageMessage>((message) =>
				{
					CanExecuteGoMyDetails = message.IsClosed;
				});

			_canNavMyVehicleToken = _messenger.Subscribe<CanNavMyVehiclePageMessage>((message) =>
				{
					CanExecuteGoMyVehicle = message.IsClosed;
				});

			_canNavCustomSupportToken = _messenger.Subscribe<CanNavCustomSupportPageMessage>((message) =>
				{
					CanExecuteGoCustomerSupport = message.IsClosed;
				});

			_canNavRoadsideToken = _messenger.Subscribe<CanNavRoadsideAssistanceSelectPageMessage> ((message) => {
				CanExecuteGoRoadsideAssistance = message.IsClosed;
			});

			// A second message type also drives the roadside flag, so either message can re-enable
			// GoRoadsideAssistance.
			_canGoRoadsideToken = _messenger.Subscribe<CanGoRoadsideAssistanceExecutedMessage> ((Message) => {
				CanExecuteGoRoadsideAssistance = Message.IsClosed;
			});

		}

		/// <summary>
		/// Start is async void, so the caller doesn't wait for the sync to finish before the screen
		/// is used.
		/// </summary>
		public async override void Start()
		{
			base.Start();

			// Connectivity is read once here; nothing in this class updates IsConnected
			// afterwards.
			IsConnected = Plugin.Connectivity.CrossConnectivity.Current.IsConnected;

			// A null list means nothing is loaded yet, so the sync is awaited with IsBusyUpdating
			// shown. myVehicleCaps is then raised because its singular or plural text depends on
			// the list that was just loaded.
			if (_vehicleservice.VehicleList == null)
			{
				IsBusyUpdating = true;
				await HelperBase.BackgroundSync();
				RaisePropertyChanged(() => myVehicleCaps);
				IsBusyUpdating = false;
			}
			else
			{
				// rehydrate the vehicle list
				if (HelperBase.SourceViewModel == HelperBase.LoginSource.ReturningUserLoginViewModel)
				{
					// tmp refers to the same service object, so this assignment replaces the
					// service's VehicleList; clearing tmp afterwards only clears the local
					// variable.
					var tmp = _vehicleservice;
					tmp.VehicleList = await _vehicleservice.RehydrateVehicleList();
					tmp = null;
				}

				// The sync runs on the thread pool and is not awaited or observed, so Start
				// returns at once and myVehicleCaps is not raised again afterwards.
				Task test = Task.Run(async () => await HelperBase.BackgroundSync());
			}
		}

		#region Property Bindings

		private bool _isconnected;
		public bool IsConnected
		{
			get { return _isconnected; }

			set
			{
				_isconnected = value;
				RaisePropertyChanged(() => IsConnected);
			}
		}

		private bool _isbusyloading;
		public bool IsBusyLoading
		{
			get { return _isbusyloading; }

			set
			{
				_isbusyloading = value;
				RaisePropertyChanged(() => IsBusyLoading);
			}
		}

		private bool _isbusyupdating;
		public bool IsBusyUpdating
		{
			get { return _isbusyupdating; }

			set
			{
				_isbusyupdating = value;
				RaisePropertyChanged(() => IsBusyUpdating);
			}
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

		public User User
		{
			get { return _customerservice.User; }
		}

		/// <summary>
		/// Returns an empty string when no user is loaded; otherwise the first name followed by an
		/// exclamation mark.
		/// </summary>
		public string FirstName
		{
			get
			{
				if (_customerservice.User == null) {
					return string.Empty;
				}

				return _customerservice.User.FirstName + "!";
			}
		}

		public string logout
		{
			get
			{
				return Resources.logout;
			}
		}

		public string ralriZa
		{
			get
			{
				// For French the title is shifted by a run of leading spaces; every other language
				// gets the resource unchanged.
				if(Constants.SystemLanguage().Equals("fr")) {
					return "       "+Resources.ralriZa;
				}
				return Resources.ralriZa;
			}
		}

		public string welcome
		{
			get
			{
				return Resources.welcome;
			}
		}

		public string myDetailsCaps
		{
			get
			{
				return Resources.myDetailsCaps;
			}
		}

		public string myVehicleCaps
		{
			get
			{
				// A null list or a count of 0 or 1 gives the singular label; 2 or more vehicles
				// give the plural one.
				if (_vehicleservice.VehicleList == null) {
					return Resources.myVehicleCaps;
				}

				return _vehicleservice.VehicleList.Count > 1 ? Resources.myVehiclesCaps : Resources.myVehicleCaps;
			}
		}

		public string customerSupportCaps
		{
			get
			{
				return Resources.customerSupportCaps;
			}
		}

		public string roadsideAssistanceCaps
		{
			get
			{
				return Resources.roadSideAssistanceCaps;
			}
		}

		public string findVelrenia
		{
			get
			{
				return Resources.findVelrenia;
			}
		}

		public string facebookCaps
		{
			get
			{
				return Resources.facebookCaps;
			}
		}

		public string twitterCaps
		{
			get
			{
				return Resources.twitterCaps;
			}
		}

		public string youtubeCaps
		{
			get
			{
				return Resources.youtubeCaps;
			}
		}

		public string theWebCaps
		{
			get
			{
				return Resources.theWebCaps;
			}
		}

		public string loadingText
		{
			get
			{
				return Resources.pleaseWait;
			}
		}

		#endregion

		#region Command Bindings

		MvxCommand _goBack;
		public IMvxCommand GoBack
		{
			get
			{
				// The command has no can-execute check. It logs the user out and then removes this
				// view model's messenger subscriptions through Dispose.
				_goBack = _goBack ?? new MvxCommand(() =>
					{
						HelperBase.LogoutUser();
						Dispose();
					});
				return _goBack;
			}
		}

		private bool _canExecuteGoMyDetails;
		public bool CanExecuteGoMyDetails
		{
			get { return _canExecuteGoMyDetails; }

			set
			{
				_canExecuteGoMyDetails = value;
				RaisePropertyChanged(() => CanExecuteGoMyDetails);
			}
		}

		MvxCommand _goMyDetails;
		public IMvxCommand GoMyDetails
		{
			get
			{
				// The flag is set false before navigating so repeated taps can't open the screen
				// twice. CanNavMydetailsPageMessage turns it back on.
				_goMyDetails = _goMyDetails ?? new MvxCommand(() =>
					{
						CanExecuteGoMyDetails = false;
						ShowViewModel<MyDetailsViewModel>();
					},
					() => CanExecuteGoMyDetails);
				return _goMyDetails;
			}
		}

		private bool _canExecuteGoMyVehicle;
		public bool CanExecuteGoMyVehicle
		{
			get { return _canExecuteGoMyVehicle; }

			set
			{
				_canExecuteGoMyVehicle = value;
				RaisePropertyChanged(() => CanExecuteGoMyVehicle);
			}
		}

		MvxCommand _goMyVehicle;
		public IMvxCommand GoMyVehicle
		{
			get
			{
				_goMyVehicle = _goMyVehicle ?? new MvxCommand(async () =>
					{
						// An empty or missing list triggers one awaited sync. If the list is still
						// empty after that, an alert is shown and the flag stays enabled.
						if (_vehicleservice.VehicleList == null || _vehicleservice.VehicleList.Count < 1)
						{
							IsBusyLoading = true;
							await HelperBase.BackgroundSync();
							IsBusyLoading = false;

							// if still null
							if (_vehicleservice.VehicleList == null || _vehicleservice.VehicleList.Count < 1)
							{
								_dialogservice.Alert(Resources.unknownError);
								return;
							}
						}

						CanExecuteGoMyVehicle = false;
						ShowViewModel<MyVehiclesViewModel>();
					},
					() => CanExecuteGoMyVehicle);
				return _goMyVehicle;
			}
		}

		private bool _canExecuteGoCustomerSupport;
		public bool CanExecuteGoCustomerSupport
		{
			get { return _canExecuteGoCustomerSupport; }

			set
			{
				_canExecuteGoCustomerSupport = value;
				RaisePropertyChanged(() => CanExecuteGoCustomerSupport);
			}
		}

		MvxCommand _goCustomerSupport;
		public IMvxCommand GoCustomerSupport
		{
			get
			{
				_goCustomerSupport = _goCustomerSupport ?? new MvxCommand(() =>
				{
					// This flag is set on the shared customer service before the support screen
					// opens, and nothing in this class resets it afterwards.
					_customerservice.IgnoreOwnershipPhotoValidation = true;
					CanExecuteGoCustomerSupport = false;
					ShowViewModel<ContactCustomerSupportViewModel>();
				},
					() => CanExecuteGoCustomerSupport);
				return _goCustomerSupport;
			}
		}

		private bool _canExecuteGoRoadsideAssistance;
		public bool CanExecuteGoRoadsideAssistance
		{
			get { return _canExecuteGoRoadsideAssistance; }

			set
			{
				_canExecuteGoRoadsideAssistance = value;
				RaisePropertyChanged(() => CanExecuteGoRoadsideAssistance);
			}
		}

		MvxCommand _goRoadsideAssistance;
		public IMvxCommand GoRoadsideAssistance
		{
			get
			{
				// The list is fetched fresh on every run, and errors go to Failure. Only vehicles
				// not formerly owned count. With 0 the command alerts; with 1 that vehicle becomes
				// the service's current Vehicle and the roadside screen opens directly; with 2 or
				// more the selection screen opens. For example, three vehicles with one formerly
				// owned leave 2, so the selection screen opens.
				_goRoadsideAssistance = _goRoadsideAssistance ?? new MvxCommand(async () =>
					{
						IsBusyLoading = true;
						await _vehicleservice.GetVehicleList(Failure);
						IsBusyLoading = false;

						if (_vehicleservice.VehicleList != null && _vehicleservice.VehicleList.Any(v => !v.FormerlyOwned))
						{
							CanExecuteGoRoadsideAssistance = false;

							// more than 1 valid vehicle
							if (_vehicleservice.VehicleList.Where(v => !v.FormerlyOwned).Count() > 1)
							{
								ShowViewModel<RoadsideAssistanceSelectViewModel>();
							}
							else
							{ 
								_vehicleservice.Vehicle = _vehicleservice.VehicleList.Where(v => !v.FormerlyOwned).First();
								ShowViewModel<RoadsideAssistanceViewModel>();
							}
						}
						else
						{
							_dialogservice.Alert(Resources.unknownError);
						}
					},
					() => CanExecuteGoRoadsideAssistance);
				return _goRoadsideAssistance;
			}
		}

		/// <summary>
		/// This error callback is passed to GetVehicleList. It clears the loading indicator and
		/// shows the error text in an alert.
		/// </summary>
		void Failure(string failure)
		{
			IsBusyLoading = false;
			_dialogservice.Alert(failure);
		}

		private bool _canGoFacebook;
		public bool CanGoFacebook
		{
			get { return _canGoFacebook; }

			set
			{
				_canGoFacebook = value;
				RaisePropertyChanged(() => CanGoFacebook);
			}
		}

		MvxCommand _gofacebook;
		public IMvxCommand GoFacebook
		{
			get
			{
				// CanGoFacebook is set false, but the command's can-execute always returns true,
				// so the flag affects only views bound to it; nothing here sets it back to true.
				_gofacebook = _gofacebook ?? new MvxCommand(() =>
					{
						CanGoFacebook = false;
						Device.OpenUri(new Uri("http://www.facebook.com/examplebrand"));
					},
					() => true);
				return _gofacebook;
			}
		}

		MvxCommand _gotwitter;
		public IMvxCommand GoTwitter
		{
			get
			{
				_gotwitter = _gotwitter ?? new MvxCommand(() =>
					{
						Device.OpenUri(new Uri("http://www.twitter.com/examplebrand"));
					});
				return _gotwitter;
			}
		}

		MvxCommand _goyoutube;
		public IMvxCommand GoYoutube
		{
			get
			{
				// The link comes from the localized resources, so the page can differ by language;
				// the other links are fixed.
				_goyoutube = _goyoutube ?? new MvxCommand(() =>
					{
						Device.OpenUri(new Uri(Resources.youtubeLink));
					});
				return _goyoutube;
			}
		}

		MvxCommand _gotheweb;
		public IMvxCommand GoTheWeb
		{
			get
			{
				_gotheweb = _gotheweb ?? new MvxCommand(() =>
					{
						Device.OpenUri(new Uri("http://m.brand.example/WebPage.aspx?WebSiteID=282"));
					});
				return _gotheweb;
			}
		}

		#endregion

		/// <summary>
		/// Called only from GoBack. The first three tokens are unsubscribed without a check; the
		/// two roadside tokens are checked for null first.
		/// </summary>
		private void Dispose () {
			_messenger.Unsubscribe<CanNavMydetailsPageMessage>(_canNavMydetailToken);
			_messenger.Unsubscribe<CanNavMyVehiclePageMessage>(_canNavMyVehicleToken);
			_messenger.Unsubscribe<CanNavCustomSupportPageMessage>(_canNavCustomSupportToken);

			if(_canNavRoadsideToken != null)
				_messenger.Unsubscribe<CanNavRoadsideAssistanceSelectPageMessage> (_canNavRoadsideToken);
			if (_canGoRoadsideToken != null)
				_messenger.Unsubscribe<CanGoRoadsideAssistanceExecutedMessage> (_canGoRoadsideToken);
		}
	}
}
