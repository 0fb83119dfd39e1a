/*
 * Backs a page that shows the current vehicle's preferred service dealer and preferred sales
 * dealer, filling bindable text fields from dealer records that the dealer service fetches by the
 * ids stored on the cached vehicle. Start reads those ids, loads each dealer in turn and keeps any
 * error as a pending alert; setting PageLoaded to true shows that alert and then checks whether a
 * dealer was picked on the selection page, saving it if so. Navigation commands turn off their own
 * flag when used, and messenger subscriptions set the flag again from each message's IsClosed
 * value. Other commands dial a dealer phone number after stripping it to digits, and GoBack
 * publishes a message, ends the four subscriptions and closes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Services;
using MvvmCross.Core.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.Messenger.Subscriptions;
using Acr.UserDialogs;
using MvvmCross.Plugins.File;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using RestSharp;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace RalriZa.Core.ViewModels
{
	public class DealershipInformationViewModel : ViewModelBase
	{
		private readonly IDealerService _dealerservice;
		private readonly IVehicleService _vehicleservice;
		private readonly IUserDialogs _dialogservice;
		private readonly IMvxMessenger _messenger;
		/// <summary>
		/// The tokens are kept so GoBack can pass each one to Unsubscribe when the page closes.
		/// </summary>
		private MvxSubscriptionToken _canSetPreferredServiceDealerToken;
		private MvxSubscriptionToken _canSetPreferredSalesDealerToken;
		private MvxSubscriptionToken _canGoPreferredServiceMapToken;
		private MvxSubscriptionToken _canGoPreferredSalesMapToken;

		private bool _pageloaded;
		/// <summary>
		/// Holds at most one queued error from loading; a later failure replaces an earlier one, so
		/// a sales error wins over a service error, which wins over a vehicle error.
		/// </summary>
		private PendingAlert _pendingalert;
		private bool _isbusy;

		private Dealer _preferredservicedealer;
		private Dealer _preferredsalesdealer;

		/// <summary>
		/// Returns the vehicle cached on the vehicle service, or null when none is cached.
		/// </summary>
		private Vehicle Vehicle
		{
			get
			{
				if(_vehicleservice.Vehicle != null)
					return _vehicleservice.Vehicle;
				return null;
			}
		}

		/// <summary>
		/// Both flags start true in Start and turn false when a dealer id does not parse, the
		/// lookup finds nothing or it reports an error.
		/// </summary>
		private bool _serviceexists;
		private bool _salesexists;
		private string _preferredserviceid;
		private string _preferredservicename;
		private string _preferredserviceaddress;
		private string _preferredservicesalesphone;
		private string _preferredserviceservicephone;
		private string _preferredserviceemail;
		private string _preferredsalesid;
		private string _preferredsalesname;
		private string _preferredsalesaddress;
		private string _preferredsalessalesphone;
		private string _preferredsalesservicephone;
		private string _preferredsalesemail;
		/// <summary>
		/// Starts as the resource text and is replaced with the connection-lost text when a lookup
		/// fails with an empty code and an empty message.
		/// </summary>
		private string _noServiceDealer;
		private string _noSalesDealer;
		public string VehicleName
		{
			get
			{
				if (Vehicle != null)
					return Vehicle.Name;
				return null;
			}
		}
		/// <summary>
		/// The setter also raises ServiceDoesNotExist, because that property is computed from this
		/// one and has no setter of its own.
		/// </summary>
		public bool ServiceExists
		{
			get
			{
				return _serviceexists;
			}
			set
			{
				_serviceexists = value;
				RaisePropertyChanged(() => ServiceExists);
				RaisePropertyChanged(() => ServiceDoesNotExist);
			}
		}
		public bool ServiceDoesNotExist
		{
			get
			{
				return !ServiceExists;
			}
		}
		/// <summary>
		/// As with ServiceExists, the setter also notifies the computed negation.
		/// </summary>
		public bool SalesExists
		{
			get
			{
				return _salesexists;
			}
			set
			{
				_salesexists = value;
				RaisePropertyChanged(() => SalesExists);
				RaisePropertyChanged(() => SalesDoesNotExist);
			}
		}
		public bool SalesDoesNotExist
		{
			get
			{
				return !SalesExists;
			}
		}
		public Dealer PreferredServiceDealer
		{
			get
			{
				return _preferredservicedealer;
			}
			set
			{
				_preferredservicedealer = value;
				RaisePropertyChanged(() => PreferredServiceDealer);
			}
		}
		public Dealer PreferredSalesDealer
		{
			get
			{
				return _preferredsalesdealer;
			}
			set
			{
				_preferredsalesdealer = value;
				RaisePropertyChanged(() => PreferredSalesDealer);
			}
		}
		public string PreferredServiceId
		{
			get
			{
				return _preferredserviceid;
			}
			set
			{
				_preferredserviceid = value;
				RaisePropertyChanged(() => PreferredServiceId);
			}
		}
		public string PreferredServiceName
		{
			get
			{
				return _preferredservicename;
			}
			set
			{
				_preferredservicename = value;
				RaisePropertyChanged(() => PreferredServiceName);
			}
		}
		public string PreferredServiceAddress
		{
			get
			{
				return _preferredserviceaddress;
			}
			set
			{
				_preferredserviceaddress = value;
				RaisePropertyChanged(() => PreferredServiceAddress);
			}
		}
		public string PreferredServiceSalesPhone
		{
			get
			{
				return _preferredservicesalesphone;
			}
			set
			{
				_preferredservicesalesphone = value;
				RaisePropertyChanged(() => PreferredServiceSalesPhone);
			}
		}
		public string PreferredServiceServicePhone
		{
			get
			{
				return _preferredserviceservicephone;
			}
			set
			{
				_preferredserviceservicephone = value;
				RaisePropertyChanged(() => PreferredServiceServicePhone);
			}
		}
		public string PreferredServiceEmail
		{
			get
			{
				return _preferredserviceemail;
			}
			set
			{
				_preferredserviceemail = value;
				RaisePropertyChanged(() => PreferredServiceEmail);
			}
		}
		public string PreferredSalesId
		{
			get
			{
				return _preferredsalesid;
			}
			set
			{
				_preferredsalesid = value;
				RaisePropertyChanged(() => PreferredSalesId);
			}
		}
		public string PreferredSalesName
		{
			get
			{
				return _preferredsalesname;
			}
			set
			{
				_preferredsalesname = value;
				RaisePropertyChanged(() => PreferredSalesName);
			}
		}
		public string PreferredSalesAddress
		{
			get
			{
				return _preferredsalesaddress;
			}
			set
			{
				_preferredsalesaddress = value;
				RaisePropertyChanged(() => PreferredSalesAddress);
			}
		}
		public string PreferredSalesSalesPhone
		{
			get
			{
				return _preferredsalessalesphone;
			}
			set
			{
				_preferredsalessalesphone = value;
				RaisePropertyChanged(() => PreferredSalesSalesPhone);
			}
		}
		public string PreferredSalesServicePhone
		{
			get
			{
				return _preferredsalesservicephone;
			}
			set
			{
				_preferredsalesservicephone = value;
				RaisePropertyChanged(() => PreferredSalesServicePhone);
			}
		}
		public string PreferredSalesEmail
		{
			get
			{
				return _preferredsalesemail;
			}
			set
			{
				_preferredsalesemail = value;
				RaisePropertyChanged(() => PreferredSalesEmail);
			}
		}
		/// <summary>
		/// Localized labels are read from Resources on every get and have no backing field.
		/// </summary>
		public string back{
			get{
				return Resources.back;
			}
		}
		public string noServiceDealer{
			get{
				return _noServiceDealer;
			}
			set{
				_noServiceDealer = value;
				RaisePropertyChanged (() => noServiceDealer);
			}
		}
		public string noSalesDealer{
			get{
				return _noSalesDealer;
			}
			set{
				_noSalesDealer = value;
				RaisePropertyChanged (() => noSalesDealer);
			}
		}
		public string dealershipInformation
		{
			get{
				return Resources.dealershipInformation;
			}
		}
		public string ralriZa{
			get{ 
				return Resources.ralriZa;
			}
		}
		public string preferredServiceDealer
		{
			get{
				return Resources.preferredServiceDealer;
			}
		}
		public string prefferedSalesDealer{
			get{ 
				return Resources.preferredSalesDealer;
			}
		}
		/// <summary>
		/// Appends a colon and a space to the resource text so a value can follow it directly.
		/// </summary>
		public string sales{
			get{ 
				return Resources.sales + ": ";
			}
		}
		public string service{
			get{ 
				return Resources.service + ": ";
			}
		}
		private MvxCommand _goBack;
		public IMvxCommand GoBack
		{
			get
			{
				_goBack = _goBack ?? new MvxCommand(() => 
					{
						// The closing notice goes out first; after the unsubscribes, no further
						// navigation messages change this instance's flags.
						_messenger.Publish(new CanGoDealershipExecutedMessage(this,true));
						_messenger.Unsubscribe<CanNavSetPreferredDealerPageMessage>(_canSetPreferredServiceDealerToken);
						_messenger.Unsubscribe<CanSetPreferredSalesDealerMessage>(_canSetPreferredSalesDealerToken);
						_messenger.Unsubscribe<CanNavDealerMapMessage>(_canGoPreferredServiceMapToken);
						_messenger.Unsubscribe<CanGoPreferredSalesMapMessage>(_canGoPreferredSalesMapToken);
						Close(this);
					});
				return _goBack;
			}
		}

		private bool _canSetPreferredServiceDealer;
		/// <summary>
		/// Serves as the CanExecute of SetPreferredServiceDealer; the command sets it false when it
		/// navigates, and a CanNavSetPreferredDealerPageMessage sets it again from IsClosed.
		/// </summary>
		public bool CanSetPreferredServiceDealer
		{
			get
			{
				return _canSetPreferredServiceDealer;
			}
			set
			{
				_canSetPreferredServiceDealer = value;
				RaisePropertyChanged(() => CanSetPreferredServiceDealer);
			}
		}

		private MvxCommand _setpreferredservicedealer;
		public IMvxCommand SetPreferredServiceDealer
		{
			get
			{
				_setpreferredservicedealer = _setpreferredservicedealer ?? new MvxCommand(() =>
					{
						// QuerySource on the shared dealer service records which slot the
						// selection is for; CheckIfSetDealer reads it back to choose the service
						// or the sales branch.
						_dealerservice.QuerySource = DealerQuerySource.Source.Service;
						CanSetPreferredServiceDealer = false;
						// The chosen id comes back through _dealerservice.QueryStringId and is
						// handled by CheckIfSetDealer the next time PageLoaded is set to true.
						ShowViewModel<SetPreferredDealerViewModel>();
					},() => CanSetPreferredServiceDealer );
				return _setpreferredservicedealer;
			}
		}
		private bool _canSetPreferredSalesDealer;
		public bool CanSetPreferredSalesDealer
		{
			get
			{
				return _canSetPreferredSalesDealer;
			}
			set
			{
				_canSetPreferredSalesDealer = value;
				RaisePropertyChanged(() => CanSetPreferredSalesDealer);
			}
		}
		private MvxCommand _setpreferredsalesdealer;
		public IMvxCommand SetPreferredSalesDealer
		{
			get
			{
				_setpreferredsalesdealer = _setpreferredsalesdealer ?? new MvxCommand(() => 
					{
						// Same flow as the service command, with the sales source, so
						// CheckIfSetDealer takes its sales branch.
						_dealerservice.QuerySource = DealerQuerySource.Source.Sales;
						CanSetPreferredSalesDealer = false;
						ShowViewModel<SetPreferredDealerViewModel>();
					},() => CanSetPreferredSalesDealer );
				return _setpreferredsalesdealer;
			}
		}

		private bool _canPreferredServiceMap;
		public bool CanGoPreferredServiceMap
		{
			get
			{
				return _canPreferredServiceMap;
			}
			set
			{
				_canPreferredServiceMap = value;
				RaisePropertyChanged(() => CanGoPreferredServiceMap);
			}
		}

		private MvxCommand _preferredservicemap;
		public IMvxCommand PreferredServiceMap
		{
			get
			{
				// A dealer that is not loaded is looked up again first; if there is still none, no
				// map opens.
				_preferredservicemap = _preferredservicemap ?? new MvxCommand(async () => 
					{
						if(PreferredServiceDealer == null)
						{
							await GetPreferredServiceDealer();
							if(PreferredServiceDealer == null)
								return;
							// The map page gets the dealer to show through DealerID on the shared
							// dealer service, so it is set before navigating.
							_dealerservice.DealerID = PreferredServiceDealer.Id.ToString();
						}
						else
							_dealerservice.DealerID = PreferredServiceDealer.Id.ToString();

						// Stays off until a CanNavDealerMapMessage arrives with IsClosed true.
						CanGoPreferredServiceMap = false;
						ShowViewModel<DealerMapViewModel>();
					},() => CanGoPreferredServiceMap );
				return _preferredservicemap;
			}
		}

		private bool _canGoPreferredSalesMap;
		public bool CanGoPreferredSalesMap
		{
			get
			{
				return _canGoPreferredSalesMap;
			}
			set
			{
				_canGoPreferredSalesMap = value;
				RaisePropertyChanged(() => CanGoPreferredSalesMap);
			}
		}

		private MvxCommand _preferredsalesmap;
		public IMvxCommand PreferredSalesMap
		{
			get
			{
				// Mirrors PreferredServiceMap for the sales dealer, loading it again first when
				// none is held.
				_preferredsalesmap = _preferredsalesmap ?? new MvxCommand(async () => 
					{
						if(PreferredSalesDealer == null)
						{
							await GetPreferredSalesDealer();
							if(PreferredSalesDealer == null)
								return;
							_dealerservice.DealerID = PreferredSalesDealer.Id.ToString();
						}
						else
							_dealerservice.DealerID = PreferredSalesDealer.Id.ToString();
						
						// Stays off until a CanGoPreferredSalesMapMessage arrives with IsClosed
						// true.
						CanGoPreferredSalesMap = false;
						ShowViewModel<DealerMapViewModel>();
					},() => CanGoPreferredSalesMap );
				return _preferredsalesmap;
			}
		}

		private MvxCommand _callPreferredServiceService;
		public IMvxCommand CallPreferredServiceService{
			get{
				// A blank number does nothing, and so does a missing IDialer, since
				// DependencyService.Get returns null when no implementation is registered.
				_callPreferredServiceService = _callPreferredServiceService ?? new MvxCommand (() => 
					{
						if(!String.IsNullOrWhiteSpace(PreferredServiceServicePhone))
						{
							var dialer = DependencyService.Get<IDialer>();
							if (dialer != null)
							{
								// The dialer gets only digits; for example "(555) 123-4567"
								// becomes "5551234567".
								dialer.Dial(RemoveNonNumeric(PreferredServiceServicePhone));
							}
						}
					});
				return _callPreferredServiceService;
			}
		}

		private MvxCommand _callPreferredServiceSales;
		public IMvxCommand CallPreferredServiceSales{
			get{
				// Same steps as CallPreferredServiceService, using the service dealer's sales
				// number.
				_callPreferredServiceSales = _callPreferredServiceSales ?? new MvxCommand (() => 
					{
						if(!String.IsNullOrWhiteSpace(PreferredServiceSalesPhone))
						{
							var dialer = DependencyService.Get<IDialer>();
							if (dialer != null)
							{
								dialer.Dial(RemoveNonNumeric(PreferredServiceSalesPhone));
							}
						}
					});
				return _callPreferredServiceSales;
			}
		}

		private MvxCommand _callPreferredSalesService;
		public IMvxCommand CallPreferredSalesService{
			get{
				// Same steps, using the sales dealer's service number.
				_callPreferredSalesService = _callPreferredSalesService ?? new MvxCommand (() => 
					{
						if(!String.IsNullOrWhiteSpace(PreferredSalesServicePhone))
						{
							var dialer = DependencyService.Get<IDialer>();
							if (dialer != null)
							{
								dialer.Dial(RemoveNonNumeric(PreferredSalesServicePhone));
							}
						}
					});
				return _callPreferredSalesService;
			}
		}

		private MvxCommand _callPreferredSalesSales;
		public IMvxCommand CallPreferredSalesSales{
			get{
				// Same steps, using the sales dealer's sales number.
				_callPreferredSalesSales = _callPreferredSalesSales ?? new MvxCommand (() => 
					{
						if(!String.IsNullOrWhiteSpace(PreferredSalesSalesPhone))
						{
							var dialer = DependencyService.Get<IDialer>();
							if (dialer != null)
							{
								dialer.Dial(RemoveNonNumeric(PreferredSalesSalesPhone));
							}
						}
					});
				return _callPreferredSalesSales;
			}
		}

		public DealershipInformationViewModel(IVehicleService vehicleService, IDealerService dealerService,
			IMvxMessenger messgenger)
		{
			_vehicleservice = vehicleService;
			_dealerservice = dealerService;
			// The dialog service is taken from the UserDialogs singleton rather than from the
			// constructor arguments.
			_dialogservice = UserDialogs.Instance;
			_messenger = messgenger;
			noSalesDealer = Resources.noSalesDealer;
			noServiceDealer = Resources.noServiceDealer;
			// All four navigation commands start enabled and are turned off only when used.
			CanSetPreferredServiceDealer = true;
			CanSetPreferredSalesDealer = true;
			CanGoPreferredServiceMap = true;
			CanGoPreferredSalesMap = true;
			// The service set-dealer flag follows CanNavSetPreferredDealerPageMessage and the
			// service map flag follows CanNavDealerMapMessage, while the sales flags have message
			// types of their own.
			_canSetPreferredServiceDealerToken = _messenger.Subscribe<CanNavSetPreferredDealerPageMessage> (message =>
				{
					CanSetPreferredServiceDealer = message.IsClosed;
				});
			_canSetPreferredSalesDealerToken = _messenger.Subscribe<CanSetPreferredSalesDealerMessage> (message => 
				{
					CanSetPreferredSalesDealer = message.IsClosed;
				});
			_canGoPreferredServiceMapToken = _messenger.Subscribe<CanNavDealerMapMessage> (message => 
				{
					CanGoPreferredServiceMap = message.IsClosed;
				});
			_canGoPreferredSalesMapToken = _messenger.Subscribe<CanGoPreferredSalesMapMessage> (message =>
				{
					CanGoPreferredSalesMap = message.IsClosed;
				});
		}

		public override async void Start()
		{
			base.Start();
			// Both sections start marked as present, so the no-dealer state only appears once a
			// lookup has actually failed.
			ServiceExists = true;
			SalesExists = true;
			IsBusy = true;
			await GetDealerInformation();
			IsBusy = false;
			// The page may have loaded while the dealers were fetched; a queued alert then shows now.
			if (PageLoaded)
				PageLoaded = true;
		}

		/// <summary>
		/// The order matters: UpdateVehicle sets the two id properties that the dealer lookups
		/// parse. Only a failure that carries a message replaces PendingAlert, so the alert shows
		/// the last such error.
		/// </summary>
		private async Task GetDealerInformation()
		{
			var updateresp = UpdateVehicle();
			// A failure with a blank message, such as a lost connection, queues no alert.
			if(!updateresp.success && !String.IsNullOrWhiteSpace(updateresp.errorMessage))
			{
				PendingAlert = new PendingAlert ();
				PendingAlert.Pending = true;
				PendingAlert.Message = updateresp.errorMessage;
			}
				
			var serviceresp = await GetPreferredServiceDealer ();
			if (!serviceresp.success && !String.IsNullOrWhiteSpace(serviceresp.errorMessage)) 
			{
				PendingAlert = new PendingAlert ();
				PendingAlert.Pending = true;
				PendingAlert.Message= serviceresp.errorMessage;
			}

			var salesresp = await GetPreferredSalesDealer ();
			if (!salesresp.success && !String.IsNullOrWhiteSpace(salesresp.errorMessage))
			{
				PendingAlert = new PendingAlert ();
				PendingAlert.Pending = true;
				PendingAlert.Message = salesresp.errorMessage;
			}
		}

		/// <summary>
		/// Copies the vehicle's servicing and selling dealer ids into the bound id properties. With
		/// no cached vehicle, the ids keep their old values and the error is the unknown-error
		/// text.
		/// </summary>
		private ServiceResponse UpdateVehicle()
		{
			var response = new ServiceResponse {success = false, errorMessage = null};
			if (_vehicleservice.Vehicle != null)
			{
				response.success = true;
				PreferredServiceId = Vehicle.ServicingDealer;
				PreferredSalesId = Vehicle.SellingDealer;
			}
			else
				response.errorMessage = Resources.unknownError;

			return response;
		}

		/// <summary>
		/// A null, empty or non-numeric id skips the request, marks the service dealer absent and
		/// returns failure with no message. For example "42" is fetched as 42 and "abc" is not
		/// fetched at all. The response object is filled in by whichever GetDealer callback runs,
		/// and is returned as it stands once GetDealer finishes.
		/// </summary>
		private async Task<ServiceResponse> GetPreferredServiceDealer()
		{
			int id;
			bool success;
			var respons = new ServiceResponse {success = false, errorMessage = null};
			success = Int32.TryParse(PreferredServiceId, out id);

			if (success)
			{
				var resp = await _dealerservice.GetDealer (id,
						dealerlist => 
					{
						// A null or empty list is treated as no dealer, with no error message.
						PreferredServiceDealer = dealerlist?.FirstOrDefault ();
						if (PreferredServiceDealer != null)
						{
							ServiceExists = true;
							UpdatePreferredServiceDealerDetails();
							respons.success = true;
						}
						else
							ServiceExists = false;
					},
						(code,message) => 
					{
						// An empty code and an empty message together count as a lost connection:
						// the no-dealer text changes and no error message is set, so no alert is
						// queued.
						if( code.Equals(string.Empty) && message.Equals(string.Empty))
							noServiceDealer = Resources.connectionLost;
						else
						{
							// For example code "404" with message "Not found" gives the error
							// resource text followed by " (404) - Not found".
							var stringresponse = string.Format("{0} ({1}) - {2}", Resources.error, code, message);
							respons.errorMessage = stringresponse;
						}
						// The section is marked absent on both kinds of error.
						ServiceExists = false;
					});
			}
			else
				ServiceExists = false;

			return respons;
		}

		/// <summary>
		/// Mirrors GetPreferredServiceDealer, using PreferredSalesId and the sales fields and
		/// flags.
		/// </summary>
		private async Task<ServiceResponse> GetPreferredSalesDealer()
		{
			int id;
			bool success;
			var respons = new ServiceResponse {success = false, errorMessage = null};
			success = Int32.TryParse(PreferredSalesId, out id);

			if (success)
			{
				var resp = await _dealerservice.GetDealer (id,
						dealerlist => 
					{
						// A null or empty list is treated as no dealer, with no error message.
						PreferredSalesDealer = dealerlist?.FirstOrDefault ();
						if (PreferredSalesDealer != null)
						{
							SalesExists = true;
							UpdatePreferredSalesDealerDetails();
							respons.success = true;
						}
						else
							SalesExists = false;
					},
						(code,message) => 
					{
						// As in the service lookup, an empty code and an empty message change the
						// no-sales-dealer text instead of setting an error.
						if( code.Equals(string.Empty) && message.Equals(string.Empty))
							noSalesDealer = Resources.connectionLost;
						else
						{
							var stringresponse = string.Format("{0} ({1}) - {2}", Resources.error, code, message);
							respons.errorMessage = stringresponse;
						}
						SalesExists = false;
					});
			}
			else
				SalesExists = false;

			return respons;
		}

		/// <summary>
		/// Copies name, address and both phone numbers from the loaded dealer into the bound
		/// service fields; it needs PreferredServiceDealer to be non-null.
		/// </summary>
		private void UpdatePreferredServiceDealerDetails()
		{
			PreferredServiceName = PreferredServiceDealer.Name;
			PreferredServiceAddress = PreferredServiceDealer.Address;
			PreferredServiceSalesPhone = PreferredServiceDealer.SalesPhone;
			PreferredServiceServicePhone = PreferredServiceDealer.ServicePhone;
		}

		/// <summary>
		/// Same as UpdatePreferredServiceDealerDetails, for the sales fields.
		/// </summary>
		private void UpdatePreferredSalesDealerDetails()
		{
			PreferredSalesName = PreferredSalesDealer.Name;
			PreferredSalesAddress = PreferredSalesDealer.Address;
			PreferredSalesSalesPhone = PreferredSalesDealer.SalesPhone;
			PreferredSalesServicePhone = PreferredSalesDealer.ServicePhone;
		}

		private string RemoveNonNumeric(string number)
		{
			// Keeps only ASCII digits, so "+1 800-555-0100" becomes "18005550100" and the plus
			// sign is dropped.
			return Regex.Replace(number, "[^0-9]", string.Empty);
		}

		/// <summary>
		/// Acts only when the selection page has left an id in QueryStringId. The id is copied and
		/// then cleared at once, so a later PageLoaded does not send it again.
		/// </summary>
		private async Task CheckIfSetDealer()
		{
			if(!String.IsNullOrWhiteSpace(_dealerservice.QueryStringId))
			{
				IsBusy = true;
				if(_dealerservice.QuerySource == DealerQuerySource.Source.Service)
				{
					PreferredServiceId = _dealerservice.QueryStringId;
					_dealerservice.QueryStringId = null;
				

					// Only the servicing-dealer argument is filled, and the sales slot is passed
					// as null. On success the cached vehicle takes the new id and the dealer is
					// fetched again so the name, address and phones match it.
					await _dealerservice.SetPreferredDealer(Vehicle.Vin, PreferredServiceId, null,
							async (success) =>
							{
								// The cached vehicle takes the new id so later loads and
								// PersistVehicleList use it, and the dealer is fetched again to
								// refresh the displayed fields.
								_vehicleservice.Vehicle.ServicingDealer = PreferredServiceId;
								var response = await GetPreferredServiceDealer ();
								if (!response.success && !String.IsNullOrWhiteSpace(response.errorMessage))
								{
									_dialogservice.Alert(response.errorMessage);

								}
							},
							(code, message) => 
							{
								// An empty code together with an empty message raises no alert;
								// any other combination is shown formatted as "Error (code) -
								// message".
								if(!code.Equals(string.Empty) || !message.Equals(string.Empty))
								{
									var stringout = string.Format("{0} ({1}) - {2}", Resources.error, code, message);
									_dialogservice.Alert(stringout);
								}
							});
				}
				else
				{
					// Any QuerySource other than Service lands in this sales branch.
					PreferredSalesId = _dealerservice.QueryStringId;
					_dealerservice.QueryStringId = null;

					// Only the selling-dealer argument is filled; the servicing slot is passed as
					// null.
					await _dealerservice.SetPreferredDealer(Vehicle.Vin, null, PreferredSalesId,
						async (success) =>
						{
							_vehicleservice.Vehicle.SellingDealer = PreferredSalesId;
							var response = await GetPreferredSalesDealer ();
							if (!response.success && !String.IsNullOrWhiteSpace(response.errorMessage))
							{
								_dialogservice.Alert(response.errorMessage);
							}
						},
						(code, message) => 
						{
							// As in the service branch, an empty code together with an empty
							// message raises no alert.
							if(!code.Equals(string.Empty) || !message.Equals(string.Empty))
							{
								string stringout = string.Format("{0} ({1}) - {2}", Resources.error, code, message);
								_dialogservice.Alert(stringout);
							}
						});

				}


				// Busy ends after either branch, and the vehicle list is then written through the
				// vehicle service, whether or not the request succeeded.
				IsBusy = false;
				await _vehicleservice.PersistVehicleList();
			}
		}

		/// <summary>
		/// Setting true shows the queued alert once and clears it, then starts CheckIfSetDealer;
		/// setting false only raises the change notice.
		/// </summary>
		public bool PageLoaded
		{
			get{ return _pageloaded;}
			set{ _pageloaded = value; 
				RaisePropertyChanged (() => PageLoaded);
				if (_pageloaded)
				{
					if (PendingAlert != null && PendingAlert.Pending)
					{
						// A queued alert with a blank message is discarded without being shown.
						if (PendingAlert.Message != null && !String.IsNullOrWhiteSpace(PendingAlert.Message) )
							_dialogservice.Alert (PendingAlert.Message);
						PendingAlert=null;
					}
					// CheckIfSetDealer runs on the thread pool and is not awaited, so the setter
					// returns before the dealer is saved.
					Task.Run(() => CheckIfSetDealer());						
				}
			}
		}
		public PendingAlert PendingAlert
		{
			get{ return _pendingalert;}
			set{ _pendingalert = value; RaisePropertyChanged (() => PendingAlert);}
		}
		/// <summary>
		/// Set true while Start loads the dealers and while CheckIfSetDealer saves a selection.
		/// </summary>
		public bool IsBusy
		{
			get{ return _isbusy;}
			set{ _isbusy = value; RaisePropertyChanged (() => IsBusy);}
		}
	}
}
