/*
 * Backs a read-only screen of the customer's details. On Start it asks the customer service for
 * the details and copies each User value into a bindable string property, mapping codes such as
 * gender, province and preferred phone into display text. It also exposes localized labels and
 * navigation commands. A fetch failure is held as a PendingAlert and shown only once the view sets
 * PageLoaded to true. The gear command and the edit-mode page share a flag through the messenger:
 * a tap disables the command, and a CanNavMydetailsEditModePageMessage from the edit page sets it
 * again. GoBack publishes a message, closes the view model and then drops the messenger
 * subscription, after which the gear flag no longer follows the edit page.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Connectivity;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Services;
using RalriZa.Core.Messages;

using Acr.UserDialogs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;

namespace RalriZa.Core.ViewModels
{
	public class MyDetailsViewModel : ViewModelBase
	{
		/// <summary>
		/// Supplies the customer User. GetCustomerDetails reads its User property after the fetch,
		/// and UpdateUser writes the displayed User back to it.
		/// </summary>
		readonly ICustomerService _customerservice;
		/// <summary>
		/// Taken from the static UserDialogs.Instance in the constructor, not injected. It shows
		/// both the deferred failure alert and the offline alert.
		/// </summary>
		readonly IUserDialogs _dialogservice;
		readonly ISalutationService _salutationservice;

		IMvxMessenger _messenger;
		/// <summary>
		/// Holding the token in a field keeps the subscription made in the constructor alive and
		/// lets Dispose remove it.
		/// </summary>
		MvxSubscriptionToken _canExectuGearCommandToken;

		/// <summary>
		/// Set by the view. It decides whether a stored PendingAlert may be displayed.
		/// </summary>
		bool _pageloaded;

		/// <summary>
		/// Holds a fetch failure until the page is loaded, and is set to null once it has been
		/// handled.
		/// </summary>
		PendingAlert _pendingalert;

		/// <summary>
		/// Sampled only once, in Start. GearCommand checks connectivity afresh instead of reading
		/// this.
		/// </summary>
		bool _isconnected;

		bool _isbusy;

		User _user;

		string _salutation;
		string _firstname;
		string _middlename;
		string _lastname;
		string _gender;
		string _preferredlanguage;

		string _streetaddress;
		string _city;
		string _postalorzipcode;
		string _province;
		string _country;

		string _homephone;
		string _workphone;
		string _workext;
		string _cellphone;

		string _preferredphone;
		string _home;
		string _work;
		string _cell;

		string _email;

		/// <summary>
		/// Contact preference values. While one of these fields is null, its getter shows "Yes".
		/// </summary>
		string _contactscianddealer;
		string _contactsatelliteradio;
		string _contactroadside;
		string _contactthirdparty;

		string _contactservicereminder;
		string _contactsalesmarketing;

		string _contactsixstar;
		string _contactsciemail;

		MvxCommand _goBack;

		/// <summary>
		/// Guards GearCommand. It becomes false on a tap and becomes true again when the offline
		/// check fails or when the edit page reports IsClosed true.
		/// </summary>
		bool _canExecuteGearCommand;
		MvxCommand _editMyDetails;

		MvxCommand __goToPrivacyPolicy;

		MvxCommand _goToUserAgreement;

		/// <summary>
		/// Starts with the gear enabled. Each CanNavMydetailsEditModePageMessage sets
		/// CanExecuteGearCommand to its IsClosed value, so a message with IsClosed false disables
		/// the gear.
		/// </summary>
		public MyDetailsViewModel (ICustomerService customerservice, ISalutationService salutationservice, IMvxMessenger messenger)
		{
			_customerservice = customerservice;
			_salutationservice = salutationservice;
			_dialogservice = Acr.UserDialogs.UserDialogs.Instance;
			_messenger = messenger;
			CanExecuteGearCommand = true;
			_canExectuGearCommandToken = _messenger.Subscribe<CanNavMydetailsEditModePageMessage>(message => CanExecuteGearCommand = message.IsClosed);
		}

		/// <summary>
		/// Raises IsBusy around the fetch. IsConnected is captured before the call and is not
		/// refreshed afterwards.
		/// </summary>
		public override async void Start()
		{
			base.Start();
			IsConnected = CrossConnectivity.Current.IsConnected;
			IsBusy = true;
			await GetCustomerDetails();
			IsBusy = false;
			// The page may have loaded while the details were fetched; a queued alert then shows now.
			if (PageLoaded)
				PageLoaded = true;
		}

		/// <summary>
		/// Setting true runs the deferred alert check. If PendingAlert exists and is Pending, a
		/// non-blank Message is shown and PendingAlert is cleared, so one failure shows at most
		/// once. A blank message is dropped without an alert. An alert whose Pending is false stays
		/// stored and is not shown. Example: the fetch fails before the view loads, so PendingAlert
		/// waits; the view then sets PageLoaded true and the alert appears.
		/// </summary>
		public bool PageLoaded{
			get { return _pageloaded; }

			set { 
				_pageloaded = value; 
				RaisePropertyChanged (() => PageLoaded);

				if (_pageloaded && PendingAlert != null && PendingAlert.Pending) {
					if (PendingAlert.Message != null && ! string.IsNullOrWhiteSpace (PendingAlert.Message)) {
						_dialogservice.Alert (PendingAlert.Message);
					}
					PendingAlert = null;
				}
			}
		}

		/// <summary>
		/// Raises a change on every set, null included, without comparing against the old value.
		/// </summary>
		public PendingAlert PendingAlert{
			get { 
				return _pendingalert; 
			}

			set {
				_pendingalert = value; 
				RaisePropertyChanged (() => PendingAlert);
			}
		}

		public bool IsConnected{
			get{ 
				return _isconnected; 
			}

			set {
				_isconnected = value;
				RaisePropertyChanged (() => IsConnected);
			}
		}
			
		/// <summary>
		/// True only while Start is awaiting the fetch.
		/// </summary>
		public bool IsBusy{
			get { 
				return _isbusy; 
			}

			set {
				_isbusy = value;
				RaisePropertyChanged (() => IsBusy);
			}
		}

		/// <summary>
		/// Changes are detected with !=, so assigning the same User again raises nothing. A new
		/// User raises change events for the detail properties, but their getters read their own
		/// fields. The view therefore sees new values only after UpdateUser copies them.
		/// PostalOrZipLabel is not in this list.
		/// </summary>
		public User User {
			get { 
				return _user; 
			}

			set {
				if (_user != value) {
					_user = value;
					RaisePropertyChanged (() => User);
					RaisePropertyChanged (() => FirstName);
					RaisePropertyChanged (() => LastName);
					RaisePropertyChanged (() => MiddleName);
					RaisePropertyChanged (() => Salutation);
					RaisePropertyChanged (() => Gender);
					RaisePropertyChanged (() => PreferredLanguage);
					RaisePropertyChanged (() => Email);
					RaisePropertyChanged (() => HomePhone);
					RaisePropertyChanged (() => WorkPhone);
					RaisePropertyChanged (() => WorkExt);
					RaisePropertyChanged (() => CellPhone);
					RaisePropertyChanged (() => PreferredPhone);
					RaisePropertyChanged (() => StreetAddress);
					RaisePropertyChanged (() => PostalOrZipCode);
					RaisePropertyChanged (() => City);
					RaisePropertyChanged (() => Province);
					RaisePropertyChanged (() => Country);
					RaisePropertyChanged (() => ContactSCIandDealer);
					RaisePropertyChanged (() => ContactThirdParty);
					RaisePropertyChanged (() => ContactRoadSide);
					RaisePropertyChanged (() => ContactSatelliteRadio);
					RaisePropertyChanged (() => ContactSCIEmail);
					RaisePropertyChanged (() => ContactSixStar);
					RaisePropertyChanged (() => ContactSalesMarketing);
					RaisePropertyChanged (() => ContactServiceReminder);
				}
			}
		}

		/// <summary>
		/// This and each string property below raise a change only when the value differs. String
		/// != compares contents, so assigning an equal string raises nothing.
		/// </summary>
		public string Salutation {
			get { 
				return _salutation; 
			}

			set {
				if (_salutation != value) {
					_salutation = value;
					RaisePropertyChanged (() => Salutation);
				}
			}
		}

		public string FirstName {
			get { 
				return _firstname; 
			}

			set {
				if (_firstname != value) {
					_firstname = value;
					RaisePropertyChanged (() => FirstName);
				}
			}
		}

		public string MiddleName {
			get { 
				return _middlename; 
			}

			set {
				if (_middlename != value) {
					_middlename = value;
					RaisePropertyChanged (() => MiddleName);
				}
			}
		}

		public string LastName {
			get { 
				return _lastname; 
			}

			set {
				if (_lastname != value) {
					_lastname = value;
					RaisePropertyChanged (() => LastName);
				}
			}
		}

		public string Gender {
			get { 
				return _gender; 
			}

			set {
				if (_gender != value) {
					_gender = value;
					RaisePropertyChanged (() => Gender);
				}
			}
		}

		public string PreferredLanguage {
			get { 
				return _preferredlanguage; 
			}

			set {
				if (_preferredlanguage != value) {
					_preferredlanguage = value;
					RaisePropertyChanged (() => PreferredLanguage);
				}
			}
		}

		public string StreetAddress {
			get { 
				return _streetaddress; 
			}

			set {
				if (_streetaddress != value) {
					_streetaddress = value;
					RaisePropertyChanged (() => StreetAddress);
				}
			}
		}

		public string City {
			get { 
				return _city; 
			}

			set {
				if (_city != value) {
					_city = value;
					RaisePropertyChanged (() => City);
				}
			}
		}

		public string PostalOrZipCode {
			get { 
				return _postalorzipcode; 
			}

			set {
				if (_postalorzipcode != value) {
					_postalorzipcode = value;
					RaisePropertyChanged (() => PostalOrZipCode);
				}
			}
		}

		public string Province {
			get { 
				return _province; 
			}

			set {
				if (_province != value) {
					_province = value;
					RaisePropertyChanged (() => Province);
				}
			}
		}

		public string Country {
			get { 
				return _country; 
			}

			set {
				if (_country != value) {
					_country = value;
					RaisePropertyChanged (() => Country);
				}
			}
		}

		public string HomePhone {
			get { 
				return _homephone; 
			}

			set {
				if (_homephone != value) {
					_homephone = value;
					RaisePropertyChanged (() => HomePhone);
				}
			}
		}

		public string WorkPhone {
			get { 
				return _workphone; 
			}

			set {
				if (_workphone != value) {
					_workphone = value;
					RaisePropertyChanged (() => WorkPhone);
				}
			}
		}

		public string WorkExt {
			get { 
				return _workext; 
			}

			set {
				if (_workext != value) {
					_workext = value;
					RaisePropertyChanged (() => WorkExt);
				}
			}
		}

		public string CellPhone {
			get { 
				return _cellphone; 
			}

			set {
				if (_cellphone != value) {
					_cellphone = value;
					RaisePropertyChanged (() => CellPhone);
				}
			}
		}

		public string PreferredPhone {
			get { 
				return _preferredphone; 
			}

			set {
				if (_preferredphone != value) {
					_preferredphone = value;
					RaisePropertyChanged (() => PreferredPhone);
				}
			}
		}

		public string Home {
			get { 
				return _home; 
			}

			set {
				if (_home != value) {
					_home = value;
					RaisePropertyChanged (() => Home);
				}
			}
		}


		public string Work {
			get { 
				return _work; 
			}

			set {
				if (_work != value) {
					_work = value;
					RaisePropertyChanged (() => Work);
				}
			}
		}

		public string Cell {
			get { 
				return _cell; 
			}

			set {
				if (_cell != value) {
					_cell = value;
					RaisePropertyChanged (() => Cell);
				}
			}
		}
			
		public string Email {
			get { 
				return _email; 
			}

			set {
				if (_email != value) {
					_email = value;
					RaisePropertyChanged (() => Email);
				}
			}
		}

		/// <summary>
		/// Returns "Yes" while the field is null, so a missing preference is displayed as "Yes".
		/// The setter compares the raw field, so setting "Yes" over null raises a change even
		/// though the shown value stays the same. The other Contact properties follow the same
		/// rule.
		/// </summary>
		public string ContactSCIandDealer {
			get { 
				if (_contactscianddealer == null)
					return "Yes";
				else
					return _contactscianddealer;
			}
			set{
				if (_contactscianddealer != value) { 
					_contactscianddealer = value; 
					RaisePropertyChanged (() => ContactSCIandDealer);
				}
			}
		}

		public string ContactSatelliteRadio {
			get {
				if (_contactsatelliteradio == null)
					return "Yes";
				else
					return _contactsatelliteradio;
			}
			set {
				if (_contactsatelliteradio != value) { 
					_contactsatelliteradio = value;
					RaisePropertyChanged (() => ContactSatelliteRadio);
				}
			}
		}

		public string ContactRoadSide {
			get {
				if (_contactroadside == null)
					return "Yes";
				else
					return _contactroadside;
			}
			set {
				if (_contactroadside != value) { 
					_contactroadside = value;
					RaisePropertyChanged (() => ContactRoadSide);
				}
			}
		}

		public string ContactThirdParty {
			get {
				if (_contactthirdparty == null)
					return "Yes";
				else
					return _contactthirdparty;
			}
			set {
				if (_contactthirdparty != value) { 
					_contactthirdparty = value; 
					RaisePropertyChanged (() => ContactThirdParty);
				}
			}
		}

		public string ContactServiceReminder {
			get {
				if (_contactservicereminder == null)
					return "Yes";
				else
					return _contactservicereminder;
			}
			set {
				if (_contactservicereminder != value) { 
					_contactservicereminder = value;
					RaisePropertyChanged (() => ContactServiceReminder);
				}
			}
		}

		public string ContactSalesMarketing {
			get {
				if (_contactsalesmarketing == null)
					return "Yes";
				else
					return _contactsalesmarketing;
			}
			set {
				if (_contactsalesmarketing != value) { 
					_contactsalesmarketing = value;
					RaisePropertyChanged (() => ContactSalesMarketing);
				}
			}
		}

		public string ContactSixStar {
			get {
				if (_contactsixstar == null)
					return "Yes";
				else
					return _contactsixstar;
			}
			set {
				if (_contactsixstar != value) { 
					_contactsixstar = value;
					RaisePropertyChanged (() => ContactSixStar);
				}
			}
		}

		public string ContactSCIEmail {
			get {
				if (_contactsciemail == null)
					return "Yes";
				else
					return _contactsciemail;
			}
			set {
				if (_contactsciemail != value) { 
					_contactsciemail = value;
					RaisePropertyChanged (() => ContactSCIEmail);
				}
			}
		}

		/// <summary>
		/// Returns one fixed text with embedded newlines. It does not come from Resources, so it
		/// reads the same in every language.
		/// </summary>
		public string VelreniaCanadaInformation{
			get { 
				return "Example Motors Inc. 100 Sample Court\nSampletown, ON A1A 1A1\n1-800-555-0100 www.motors.example";
			}
		}

		/// <summary>
		/// Chooses the label from Country. Null gives postalCodeCaps. Any casing of "CAN" gives
		/// postalCodeCaps too; for example, "can" upper-cases to "CAN". Every other value,
		/// including the empty string and "USA", gives zipCodeCaps.
		/// </summary>
		public string PostalOrZipLabel{
			get{
				if (Country == null)
					return Resources.postalCodeCaps;
				else if (Country.ToUpper ().Equals ("CAN"))
					return Resources.postalCodeCaps;
				else
					return Resources.zipCodeCaps;
			}
		}

		/// <summary>
		/// Localized resource strings
		/// </summary>
		public string couldNotProceed{ get { return Resources.couldNotProceed; } }
		/// <summary>
		/// Each label getter looks up Resources on every read; nothing is stored in the view model.
		/// </summary>
		public string back{ get { return Resources.back; } }
		public string myDetails{ get { return Resources.myDetails; } }
		public string salutationCaps{ get { return Resources.salutationCaps; } }
		public string firstNameCaps{ get { return Resources.firstNameCaps; } }
		public string middleNameCaps{ get { return Resources.middleNameCaps; } }
		public string lastNameCaps{ get { return Resources.lastNameCaps; } }
		public string genderCaps{ get { return Resources.genderCaps; } }
		public string preferredLanguageCaps{ get { return Resources.preferredLanguageCaps; } }
		public string streetCaps{ get { return Resources.streetCaps; } }
		public string cityCaps{ get { return Resources.cityCaps; } }
		public string postalCodeCaps{ get { return Resources.postalCodeCaps; } }
		public string provinceOrStateCaps{ get { return Resources.provinceOrStateCaps; } }
		public string countryCaps{ get { return Resources.countryCaps; } }
		public string homePhoneCaps{ get { return Resources.homePhoneCaps; } }
		public string workPhoneCaps{ get { return Resources.workPhoneCaps; } }
		public string extensionCaps{ get { return Resources.extensionCaps; } }
		public string cellPhoneCaps{ get { return Resources.cellPhoneCaps; } }
		public string preferredPhoneCaps{ get { return Resources.preferredPhoneCaps; } }
		public string homeCaps{ get { return Resources.homeCaps; } }
		public string workCaps{ get { return Resources.workCaps; } }
		public string cellCaps{ get { return Resources.cellCaps; } }
		public string emailCaps{ get { return Resources.emailCaps; } }
		public string contactByDealerCaps{ get { return Resources.contactByDealerCaps; } }
		public string contactByRadioCaps{ get { return Resources.contactByRadioCaps; } }
		public string contactByRoadsideCaps{ get { return Resources.contactByRoadsideCaps; } }
		public string contactByThirdPartyCaps{ get { return Resources.contactByThirdPartyCaps; } }
		public string contactForServiceCaps{ get { return Resources.contactForServiceCaps; } }
		public string contactForSalesCaps{ get { return Resources.contactForSalesCaps; } }
		public string velreniaMagazineCaps{ get { return Resources.velreniaMagazineCaps; } }
		public string emailCommunicationsCaps{ get { return Resources.emailCommunicationsCaps; } }

		public string iHaveReadPrivacy{ get { return Resources.iHaveReadPrivacy; } }
		public string privacyPolicyCaps{ get { return Resources.privacyPolicyCaps; } }

		public string iHaveReadUser{ get { return Resources.iHaveReadUser; } }
		public string userAgreementCaps{ get { return Resources.userAgreementCaps; } }

		/// <summary>
		/// Created on first read and reused. When run, it first publishes
		/// CanNavMydetailsPageMessage with true, then closes this view model, then unsubscribes
		/// from edit-page messages.
		/// </summary>
		public IMvxCommand GoBack{
			get {
				_goBack = _goBack ?? new MvxCommand (() => {
					_messenger.Publish(new CanNavMydetailsPageMessage(this, true));
					Close(this);
					Dispose();
				});
				return _goBack;
			}
		}
			
		/// <summary>
		/// Raises a change on every set, even when the value is unchanged. GearCommand's
		/// can-execute delegate reads this value.
		/// </summary>
		public bool CanExecuteGearCommand{ 
			get{
				return _canExecuteGearCommand;
			}

			set{
				_canExecuteGearCommand = value;
				RaisePropertyChanged (() => CanExecuteGearCommand);
			}
		}

		/// <summary>
		/// Gear/Edit command navigates to edit form for users details
		/// </summary>
		/// <value>The gear command.</value>
		public IMvxCommand GearCommand{
			get{
				// Disables itself first, so a repeated tap cannot open a second edit page. When
				// offline, it shows connectionLost and re-enables at once. When online, it opens
				// MyDetailsEditModeViewModel and stays disabled until the edit page sends IsClosed
				// true. Connectivity is read live here, not taken from IsConnected.
				_editMyDetails = _editMyDetails ?? new MvxCommand(()=>{
					CanExecuteGearCommand = false;
					if (CrossConnectivity.Current.IsConnected == false) {
						_dialogservice.Alert (Resources.connectionLost);
						CanExecuteGearCommand = true;
					}
					else
						ShowViewModel<MyDetailsEditModeViewModel>();
				},
					() => CanExecuteGearCommand);
				return _editMyDetails;
			}
		}

		/// <summary>
		/// Created on first read and reused. It opens PrivacyPolicyViewModel without a connectivity
		/// check.
		/// </summary>
		public IMvxCommand GoToPrivacyPolicy{
			get {
				__goToPrivacyPolicy = __goToPrivacyPolicy ?? new MvxCommand (() => {
					ShowViewModel<PrivacyPolicyViewModel>();
				});
				return __goToPrivacyPolicy;
			}
		}

		/// <summary>
		/// Created on first read and reused. It opens UserAgreementViewModel without a connectivity
		/// check.
		/// </summary>
		public IMvxCommand GoToUserAgreement{
			get {
				_goToUserAgreement = _goToUserAgreement ?? new MvxCommand (() => {
					ShowViewModel<UserAgreementViewModel>();
				});
				return _goToUserAgreement;
			}
		}

		/// <summary>
		/// Updates the users model attrib based off customers service data
		/// </summary>
		void UpdateUser ()
		{
			// Does nothing when User is null. Plain values are copied as stored, while gender,
			// language, province and country pass through HelperBase mappers before display.
			if (User != null) {
				Salutation 				= User.Salutation;
				FirstName 				= User.FirstName;
				MiddleName 				= User.MiddleName;
				LastName 				= User.LastName;
				Gender 					= HelperBase.GenderToSpecificLocale (User.Gender);
				PreferredLanguage 		= HelperBase.LanguageToSpecificLocale (User.PreferredLanguage);
				StreetAddress 			= User.StreetAddress;
				City 					= User.City;
				PostalOrZipCode 		= User.PostalCode;
				Province 				= HelperBase.MapAbbreviationToFullProvinceOrState (User.Province);
				// PostalOrZipLabel reads Country, so its change is raised with it.
				Country 				= HelperBase.MapAbbreviationToFullCountry (User.Country);
				RaisePropertyChanged (() => PostalOrZipLabel);

				HomePhone 				= User.HomePhone;
				WorkPhone 				= User.WorkPhone;
				WorkExt 				= User.WorkExt;
				CellPhone 				= User.CellPhone;
				// Single-letter codes H, W and C are turned into localized labels; any other value,
				// null included, is shown as stored.
				if ("H".Equals (User.PreferredPhone))
					PreferredPhone 		= Resources.home;
				else if ("W".Equals (User.PreferredPhone))
					PreferredPhone 		= Resources.work;
				else if ("C".Equals (User.PreferredPhone))
					PreferredPhone 		= Resources.cell;
				else
					PreferredPhone 		= User.PreferredPhone;
				
				Email 					= User.Email;

				ContactSCIandDealer 	= User.ContactSCIandDealer;
				ContactSatelliteRadio 	= User.ContactSatelliteRadio;
				ContactRoadSide 		= User.ContactRoadSide;
				ContactThirdParty 		= User.ContactThirdParty;
				ContactServiceReminder 	= User.ContactServiceReminder;
				ContactSalesMarketing 	= User.ContactSalesMarketing;
				ContactSixStar 			= User.ContactSixStar;
				ContactSCIEmail 		= User.ContactSCIEmail;

				// Hands the displayed User back to the customer service, so both hold the same
				// User this page shows.
				_customerservice.User = User;
			}
		}

		/// <summary>
		/// Get users details
		/// </summary>
		/// <returns>The customer details.</returns>
		async Task GetCustomerDetails(){
			// The failure callback only records the message as a pending alert. After the await,
			// User is read from the service whatever the outcome, and UpdateUser runs only when
			// that User is not null.
			await _customerservice.GetCustomerDetails (
				failure =>{
					// failure fires closing views causing a crash, display the alert on appear
					PendingAlert = new PendingAlert{
						Pending = true,
						Message = failure
					};
				} 
			);
			User = _customerservice.User;
			if (User != null)
				UpdateUser ();
		}

		/// <summary>
		/// Removes the edit-page subscription using the stored token. Only GoBack calls it, and
		/// only after Close.
		/// </summary>
		private void Dispose ()
		{
			_messenger.Unsubscribe<CanNavMydetailsEditModePageMessage> (_canExectuGearCommandToken);
		}
	}
}
