/*
 * Backs an editable customer profile form. It loads salutations and the customer record from
 * services, copies the record into bindable properties in the current language, validates the
 * edits and sends them back. The constructor picks English or French from the device locale before
 * anything else, and that choice steers every localised label and every conversion between stored
 * and displayed values. Start builds the option lists first, then awaits salutations and then the
 * customer, because UpdateUser checks and extends those lists. Saving runs Validate, then
 * SaveUserDetails writes the fields back into the same User object, then the update call runs and,
 * on success, MyDetailsViewModel is shown. Load failures are held in PendingAlert until PageLoaded
 * is true.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmCross.Core.ViewModels;
using RalriZa.Core.Services;
using System.Threading.Tasks;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using Xamarin.Forms;
using MvvmCross.Plugins.Messenger;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using System.Windows.Input;
using Acr.DeviceInfo;
using System.Globalization;

namespace RalriZa.Core.ViewModels
{
	public class MyDetailsEditModeViewModel : ViewModelBase
	{
		private readonly IMvxMessenger _messenger;
		private readonly ISalutationService _salutationservice;
		private readonly ICustomerService _customerservice;
		private readonly IUserDialogs _dialogservice;
		private readonly Dictionary<string, Dictionary<string, string>> _genders;
		/// <summary>
		/// The English and French gender maps use the same three keys, so a label in one language
		/// can be turned into the other through its key, as ConvertToProperGenderFormat and
		/// SaveUserDetails do.
		/// </summary>
		private readonly Dictionary<string, string> _gendersEN;
		private readonly Dictionary<string, string> _gendersFR;
		/// <summary>
		/// Set once, in the constructor. It chooses the direction of every label conversion in this
		/// class.
		/// </summary>
		private bool _isFrench;

		public MyDetailsEditModeViewModel(ISalutationService salutationService, IMvxMessenger messenger, ICustomerService customerservice)
		{
			_messenger = messenger;
			_salutationservice = salutationService;
			_customerservice = customerservice;
			_dialogservice = UserDialogs.Instance;
			_genders = new Dictionary<string, Dictionary<string, string>> ();
			_gendersEN = new Dictionary<string, string> ();
			_gendersEN.Add ("female", "Female");
			_gendersEN.Add ("male", "Male");
			_gendersEN.Add ("doNot", "Do not disclose");
			_gendersFR = new Dictionary<string, string> ();
			_gendersFR.Add ("female", "Féminin");
			_gendersFR.Add ("male", "Male");
			_gendersFR.Add ("doNot", "Ne pas divulguer");
			_genders.Add ("en", _gendersEN);
			_genders.Add ("fr", _gendersFR);
			_isFrench = false;
			// This check runs in the constructor, so Resources.Culture is already French when
			// Start builds the option lists from Resources. A locale name containing "fr" or "Fr",
			// such as "fr-CA" or "fr-FR", switches to fr-CA. Any other name, or no app info,
			// leaves English.
			IApp appInfo = DeviceInfo.App;
			if (appInfo != null) {
				string lang = appInfo.Locale.Name;
				if (lang.Contains ("fr") || lang.Contains ("Fr")) {
					CultureInfo currentCulture = new System.Globalization.CultureInfo ("fr-CA");
					Resources.Culture = currentCulture;
					_isFrench = true;
				}
			}
		}

		/// <summary>
		/// Order matters here. The option lists must exist before GetCustomerDetails, because
		/// UpdateUser checks the gender and language values against them. Salutations must be
		/// loaded before the customer so that a stored salutation missing from the list can be
		/// appended. The method is async void, so callers cannot await it, and IsBusyLoading stays
		/// true for the whole load.
		/// </summary>
		public async override void Start ()
		{
			base.Start ();

			InitializeErrors ();
			IsBusyLoading = true;
			PreferredLanguageOptions = GetPreferredLanguageOptions ();
			CountryOptions = GetCountryOptions ();
			ProvinceOrStateOptions = GetProvinceOrStateOptions ();
			PreferredPhoneOptions = GetPreferredPhoneOptions ();
			GenderOptions = GetGenderOptions ();

			await GetSalutations ();
			await GetCustomerDetails ();
			IsBusyLoading = false;
			// The page may have loaded while the data was fetched; a queued alert then shows now.
			if (PageLoaded)
				PageLoaded = true;
		}

		#region Properties
		/// <summary>
		/// Read on each access, so the save command sees the connection state at the moment it
		/// runs.
		/// </summary>
		public bool IsConnected
		{
			get{
				return Plugin.Connectivity.CrossConnectivity.Current.IsConnected;
			}
		}

		private bool _pageloaded;
		public bool PageLoaded {
			get { 
				return _pageloaded; 
			}
			// Setting this to true flushes a queued load failure: a non-blank message is shown
			// once and the queue is cleared. Setting it to true again after the load, as Start
			// does, repeats the check for failures queued while the page was already visible.
			set { 
				_pageloaded = value; 
				RaisePropertyChanged (() => PageLoaded);

				if (_pageloaded && PendingAlert != null && PendingAlert.Pending) {
					if (PendingAlert.Message != null && !String.IsNullOrWhiteSpace (PendingAlert.Message)) {
						_dialogservice.Alert (PendingAlert.Message);
					}

					PendingAlert = null;
				}
			}
		}

		private PendingAlert _pendingalert;
		/// <summary>
		/// Holds at most one deferred alert. A newer failure replaces an older one that hasn't been
		/// shown yet.
		/// </summary>
		public PendingAlert PendingAlert {
			get { 
				return _pendingalert; 
			}
			set { 
				_pendingalert = value; 
				RaisePropertyChanged (() => PendingAlert);
			}
		}

		private bool _error;
		/// <summary>
		/// Error and LanguageError notify only when their value changes, while the other flags
		/// below notify on every set. Validate sets each flag, and the view reads them to mark
		/// fields.
		/// </summary>
		public bool Error {
			get{ 
				return _error;
			}
			set{ 
				if (_error != value) {
					_error = value;
					RaisePropertyChanged (() => Error);
				}
			}
		}

		private bool _gendererror;
		public bool GenderError {
			get{ 
				return _gendererror;
			}
			set{ 
				_gendererror = value;
				RaisePropertyChanged (() => GenderError);
			}
		}

		private bool _firstnameerror;
		public bool FirstNameError {
			get{ 
				return _firstnameerror;
			}
			set{ 
				_firstnameerror = value;
				RaisePropertyChanged (() => FirstNameError);
			}
		}

		private bool _lastnameerror;
		public bool LastNameError {
			get{ 
				return _lastnameerror;
			}
			set{ 
				_lastnameerror = value;
				RaisePropertyChanged (() => LastNameError);
			}
		}

		private bool _languageerror;
		public bool LanguageError {
			get{ 
				return _languageerror;
			}
			set{ 
				if (_languageerror != value) {
					_languageerror = value;
					RaisePropertyChanged (() => LanguageError);
				}
			}
		}

		private bool _streetaddresserror;
		public bool StreetAddressError {
			get{ 
				return _streetaddresserror;
			}
			set{ 
				_streetaddresserror = value;
				RaisePropertyChanged (() => StreetAddressError);
			}
		}

		private bool _cityerror;
		public bool CityError {
			get{ 
				return _cityerror;
			}
			set{ 
				_cityerror = value;
				RaisePropertyChanged (() => CityError);
			}
		}

		private bool _postalorzipcodeerror;
		public bool PostalOrZipCodeError {
			get{ 
				return _postalorzipcodeerror;
			}
			set{ 
				_postalorzipcodeerror = value;
				RaisePropertyChanged (() => PostalOrZipCodeError);
			}
		}

		private bool _provinceerror;
		public bool ProvinceError {
			get{ 
				return _provinceerror;
			}
			set{ 
				_provinceerror = value;
				RaisePropertyChanged (() => ProvinceError);
			}
		}

		private bool _countryerror;
		public bool CountryError {
			get{ 
				return _countryerror;
			}
			set{ 
				_countryerror = value;
				RaisePropertyChanged (() => CountryError);
			}
		}

		private bool _phonenumberoverallerror;
		public bool PhoneNumberOverallError {
			get{ 
				return _phonenumberoverallerror;
			}
			set{ 
				_phonenumberoverallerror = value;
				RaisePropertyChanged (() => PhoneNumberOverallError);
			}
		}

		private bool _preferredphoneerror;
		public bool PreferredPhoneError {
			get{ 
				return _preferredphoneerror;
			}
			set{ 
				_preferredphoneerror = value;
				RaisePropertyChanged (() => PreferredPhoneError);
			}
		}

		private bool _homephoneerror;
		public bool HomePhoneError {
			get{ 
				return _homephoneerror;
			}
			set{ 
				_homephoneerror = value;
				RaisePropertyChanged (() => HomePhoneError);
			}
		}

		private bool _workphoneerror;
		public bool WorkPhoneError {
			get{ 
				return _workphoneerror;
			}
			set{ 
				_workphoneerror = value;
				RaisePropertyChanged (() => WorkPhoneError);
			}
		}

		private bool _extensionError;
		public bool ExtensionError {
			get{ 
				return _extensionError;
			}
			set{ 
				_extensionError = value;
				RaisePropertyChanged (() => ExtensionError);
			}
		}

		private bool _cellphoneerror;
		public bool CellPhoneError {
			get{ 
				return _cellphoneerror;
			}
			set{ 
				_cellphoneerror = value;
				RaisePropertyChanged (() => CellPhoneError);
			}
		}

		private bool _emailerror;
		public bool EmailError {
			get{ 
				return _emailerror;
			}
			set{ 
				_emailerror = value;
				RaisePropertyChanged (() => EmailError);
			}
		}

		private bool _confirmemailerror;
		public bool ConfirmEmailError {
			get{ 
				return _confirmemailerror;
			}
			set{ 
				_confirmemailerror = value;
				RaisePropertyChanged (() => ConfirmEmailError);
			}
		}

		private ObservableCollection<string> _salutationOptions;
		public ObservableCollection<string> SalutationOptions {
			get{ 
				return _salutationOptions; 
			}
			// A blank " " entry is put first so the picker can offer no salutation, and
			// SaveUserDetails stores a blank choice as "N/A". The insert changes the collection
			// object itself, which GetSalutations takes from the salutation service, so the
			// service's list gains the entry too. A null collection is accepted without an insert.
			set{ 
				if (_salutationOptions != value) {
					_salutationOptions = value;
					if (_salutationOptions != null && !(_salutationOptions.Contains (" "))) {
						SalutationOptions.Insert (0, " ");
					}
					RaisePropertyChanged (() => SalutationOptions);
				}
			}
		}

		private string _status;
		public string Status {
			get{ 
				return _status; 
			}
			set{ 
				_status = value; 
				RaisePropertyChanged (() => Status);
			}
		}

		private bool _isbusyupdating;
		public bool IsBusyUpdating
		{
			get
			{
				return _isbusyupdating;
			}
			set
			{
				_isbusyupdating = value;
				RaisePropertyChanged(() => IsBusyUpdating);
			}
		}

		private bool _isbusyloading;
		public bool IsBusyLoading
		{
			get
			{
				return _isbusyloading;
			}
			set
			{
				_isbusyloading = value;
				RaisePropertyChanged(() => IsBusyLoading);
			}
		}

		private User _user;
		public User User {
			get{ 
				return _user;
			}
			// Replacing the User refreshes every binding at once, since any field may change with
			// it.
			set{ 
				if (_user != value) {
					_user = value;
					RaiseAllPropertiesChanged();
				}
			}
		}

		private string _salutation;
		public string Salutation {
			get{ 
				return _salutation;
			}
			set{ 
				if (_salutation != value) {
					_salutation = value;
					RaisePropertyChanged (() => Salutation);
				}
			}
		}

		private string _firstname;
		public string FirstName {
			get{ 
				return _firstname;
			}
			set{ 
				if (_firstname != value) {
					_firstname = value;
					RaisePropertyChanged (() => FirstName);
				}
			}
		}

		private string _middlename;
		public string MiddleName {
			get{ 
				return _middlename;
			}
			set{ 
				if (_middlename != value) {
					_middlename = value;
					RaisePropertyChanged (() => MiddleName);
				}
			}
		}

		private string _lastname;
		public string LastName {
			get{ 
				return _lastname;
			}
			set{ 
				if (_lastname != value) {
					_lastname = value;
					RaisePropertyChanged (() => LastName);
				}
			}
		}

		private string _gender;
		public string Gender {
			get{ 
				return _gender;
			}
			set{ 
				if (_gender != value) {
					_gender = value;
					RaisePropertyChanged (() => Gender);
				}
			}
		}

		/// <summary>
		/// Turns a gender label from either language into the label of the current language by
		/// looking up its key in the other map. Example in English mode: "Féminin" is a French
		/// value with key "female", so "Female" is returned. "Male" is the same in both maps and
		/// comes back unchanged. A value in neither map, or a null or blank value, is returned as
		/// given.
		/// </summary>
		private string ConvertToProperGenderFormat(string value)
		{
			string result = string.Empty;
			if (!string.IsNullOrWhiteSpace (value)) {
				if (!_isFrench) {
					if (_gendersFR.ContainsValue (value)) {
						string key = _gendersFR.FirstOrDefault(x => x.Value == value).Key;
						result = _gendersEN [key];
					} else {
						result = value;
					}
				} else {
					if (_gendersEN.ContainsValue (value)) {
						string key = _gendersEN.FirstOrDefault(x => x.Value == value).Key;
						result = _gendersFR [key];
					} else {
						result = value;
					}
				}
			} else {
				result = value;
			}
			return result;
		}

		private string _preferredlanguage;
		public string PreferredLanguage {
			get{ 
				return _preferredlanguage;
			}
			set{ 
				if (_preferredlanguage != value) {
					_preferredlanguage = value;
					RaisePropertyChanged (() => PreferredLanguage);
				}
			}
		}

		/// <summary>
		/// Does the same for the language label, with fixed strings. In French mode "English" gives
		/// "Anglais" and "French" gives "Français"; in English mode the reverse applies. Any other
		/// text, or a null or blank value, is returned unchanged, and UpdateUser then handles it.
		/// </summary>
		private string ConvertToProperLanguage(string value)
		{
			string result = string.Empty;
			if (!string.IsNullOrWhiteSpace (value)) {
				if (!_isFrench) {
					if (value.Equals ("Anglais")) {
						result = "English";
					} else if (value.Equals ("Français")) {
						result = "French";
					} else {
						result = value;
					}
				} else {
					if (value.Equals ("English")) {
						result = "Anglais";
					} else if (value.Equals ("French")) {
						result = "Français";
					} else {
						result = value;
					}
				}
			} else {
				result = value;
			}
			return result;
		}

		private string _streetaddress;
		public string StreetAddress {
			get{ 
				return _streetaddress;
			}
			set{ 
				if (_streetaddress != value) {
					_streetaddress = value;
					RaisePropertyChanged (() => StreetAddress);
				}
			}
		}

		private string _city;
		public string City {
			get{ 
				return _city;
			}
			set{ 
				if (_city != value) {
					_city = value;
					RaisePropertyChanged (() => City);
				}
			}
		}

		private string _postalorzipcode;
		public string PostalOrZipCode {
			get{ 
				return _postalorzipcode;
			}
			set{ 
				if (_postalorzipcode != value) {
					_postalorzipcode = value;
					RaisePropertyChanged (() => PostalOrZipCode);
				}
			}
		}

		private string _province;
		public string Province {
			get{ 
				return _province;
			}
			// The divider between the Canadian and US entries in ProvinceOrStateOptions is not a
			// real choice. Picking it selects Yukon, the last Canadian entry, and Canada. This
			// literal must match the one in GetProvinceOrStateOptions exactly. The value must not
			// be null, since Equals is called on it.
			set{
				if (value.Equals ("—————————")) {
					_province = Resources.yukon;
					Country = Resources.canCaps;
					RaisePropertyChanged (() => Province);
					RaisePropertyChanged (() => Country);
				}
				else {
					if (_province != value) {
						// Any value that ValueIsProvince doesn't recognise counts as a US state.
						// So "Ontario" gives Canada, while "Texas", or any unlisted string, gives
						// USA. Country is set before the province field changes.
						if (ValueIsProvince (value)) {
							Country = Resources.canCaps;
						} else {
							Country = Resources.usaCaps;
						}
						_province = value;
						RaisePropertyChanged (() => Province);
						RaisePropertyChanged (() => Country);
					}
				}
			}
		}

		private string _country;
		public string Country {
			get{ 
				return _country;
			}
			set{ 
				if (_country != value) {
					_country = value;
					RaisePropertyChanged (() => Country);
					// Raised together with Country so the label binding re-reads its text.
					RaisePropertyChanged (() => PostalOrZipLabel);
				}
			}
		}

		private string _homephone;
		public string HomePhone {
			get{ 
				return _homephone;
			}
			set{ 
				if (_homephone != value) {
					_homephone = value;
					RaisePropertyChanged (() => HomePhone);
				}
			}
		}

		private string _workphone;
		public string WorkPhone {
			get{ 
				return _workphone;
			}
			set{ 
				if (_workphone != value) {
					_workphone = value;
					RaisePropertyChanged (() => WorkPhone);
				}
			}
		}

		private string _workext;
		public string WorkExt {
			get{ 
				return _workext;
			}
			set{ 
				if (_workext != value) {
					_workext = value;
					RaisePropertyChanged (() => WorkExt);
				}
			}
		}

		private string _cellphone;
		public string CellPhone {
			get{ 
				return _cellphone;
			}
			set{ 
				if (_cellphone != value) {
					_cellphone = value;
					RaisePropertyChanged (() => CellPhone);
				}
			}
		}

		private string _preferredphone;
		public string PreferredPhone {
			get{ 
				return _preferredphone;
			}
			set{ 
				if (_preferredphone != value) {
					// A null value is ignored and the current choice is kept, so a user with no
					// stored preference leaves the previous PreferredPhone in place.
					if (value != null) {
						_preferredphone = value;
						RaisePropertyChanged (() => PreferredPhone);
					}
				}
			}
		}

		private string _home;
		public string Home {
			get{ 
				return _home;
			}
			set{ 
				if (_home != value) {
					_home = value;
					RaisePropertyChanged (() => Home);
				}
			}
		}

		private string _work;
		public string Work {
			get{ 
				return _work;
			}
			set{ 
				if (_work != value) {
					_work = value;
					RaisePropertyChanged (() => Work);
				}
			}
		}

		private string _cell;
		public string Cell {
			get{ 
				return _cell;
			}
			set{ 
				if (_cell != value) {
					_cell = value;
					RaisePropertyChanged (() => Cell);
				}
			}
		}

		private string _email;
		public string Email {
			get{ 
				return _email;
			}
			set{ 
				if (_email != value) {
					_email = value;
					RaisePropertyChanged (() => Email);
					if (User != null) {
						if (value != null && !User.Email.Equals (value)) {
							EmailTextChanged = true;
							ConfirmEmailColor = Color.FromHex ("#FFF");
							ConfirmEmailPlaceholder = string.Empty;
							FakeDisabledEntry = false;
						} else {
							EmailTextChanged = false;
							ConfirmEmailColor = Color.FromHex ("#F2F2F2");
							ConfirmEmailPlaceholder = User.Email;
							FakeDisabledEntry = true;
						}
					}
				}
			}
		}

		private bool _emailtextchanged;
		public bool EmailTextChanged
		{
			get
			{
				return _emailtextchanged;
			}
			set
			{
				_emailtextchanged = value;
				RaisePropertyChanged(() => EmailTextChanged);
			}
		}

		private Color _confirmemailcolor;
		public Color ConfirmEmailColor
		{
			get
			{
				return _confirmemailcolor;
			}
			set
			{
				_confirmemailcolor = value;
				RaisePropertyChanged(() => ConfirmEmailColor);
			}
		}

		private bool _fakeDisabledEntry;
		public bool FakeDisabledEntry
		{
			// Device.OnPlatform runs the action only on Android, so on other platforms the getter
			// returns false whatever was stored. The setter still stores the value and notifies on
			// every platform.
			get 
			{ 
				var nothing = false;
				Device.OnPlatform(Android: () => {
					nothing = _fakeDisabledEntry;
				});
				return nothing;
			}
			set 
			{
				if (value != _fakeDisabledEntry)
				{
					_fakeDisabledEntry = value;
					RaisePropertyChanged(() => FakeDisabledEntry);
				}
			}
		}

		private string _confirmemailplaceholder;
		public string ConfirmEmailPlaceholder
		{
			get
			{
				return _confirmemailplaceholder;
			}
			set
			{
				_confirmemailplaceholder = value;
				RaisePropertyChanged(() => ConfirmEmailPlaceholder);
			}
		}

		private string _confirmemail;
		public string ConfirmEmail
		{
			get
			{
				return _confirmemail;
			}
			set
			{
				_confirmemail = value;
				RaisePropertyChanged(() => ConfirmEmail);
			}
		}

		private string _contactscianddealer;
		public string ContactSCIandDealer
		{
			// An unset preference reads as "No", so SaveUserDetails sends "No" rather than null
			// for any preference the server didn't supply. The other Contact properties below
			// follow the same rule.
			get
			{
				if (_contactscianddealer == null)
				{
					return "No";
				}
				else
				{
					return _contactscianddealer;
				}
			}
			set
			{
				if (_contactscianddealer != value)
				{
					_contactscianddealer = value;
					RaisePropertyChanged(() => ContactSCIandDealer);
				}
			}
		}

		private string _contactsatelliteradio;
		public string ContactSatelliteRadio
		{
			get
			{
				if (_contactsatelliteradio == null)
				{
					return "No";
				}
				else
				{
					return _contactsatelliteradio;
				}
			}
			set
			{
				if (_contactsatelliteradio != value)
				{
					_contactsatelliteradio = value;
					RaisePropertyChanged(() => ContactSatelliteRadio);
				}
			}
		}

		private string _contactroadside;
		public string ContactRoadSide
		{
			get
			{
				if (_contactroadside == null)
				{
					return "No";
				}
				else
				{
					return _contactroadside;
				}
			}
			set
			{
				if (_contactroadside != value)
				{
					_contactroadside = value;
					RaisePropertyChanged(() => ContactRoadSide);
				}
			}
		}

		private string _contactthirdparty;
		public string ContactThirdParty
		{
			get
			{
				if (_contactthirdparty == null)
				{
					return "No";
				}
				else
				{
					return _contactthirdparty;
				}
			}
			set
			{
				if (_contactthirdparty != value)
				{
					_contactthirdparty = value;
					RaisePropertyChanged(() => ContactThirdParty);
				}
			}
		}

		private string _contactservicereminder;
		public string ContactServiceReminder
		{
			get
			{
				if (_contactservicereminder == null)
				{
					return "No";
				}
				else
				{
					return _contactservicereminder;
				}
			}
			set
			{
				if (_contactservicereminder != value)
				{
					_contactservicereminder = value;
					RaisePropertyChanged(() => ContactServiceReminder);
				}
			}
		}

		private string _contactsalesmarketing;
		public string ContactSalesMarketing
		{
			get
			{
				if (_contactsalesmarketing == null)
				{
					return "No";
				}
				else
				{
					return _contactsalesmarketing;
				}
			}
			set
			{
				if (_contactsalesmarketing != value)
				{
					_contactsalesmarketing = value;
					RaisePropertyChanged(() => ContactSalesMarketing);
				}
			}
		}

		private string _contactsixstar;
		public string ContactSixStar
		{
			get
			{
				if (_contactsixstar == null)
				{
					return "No";
				}
				else
				{
					return _contactsixstar;
				}
			}
			set
			{
				if (_contactsixstar != value)
				{
					_contactsixstar = value;
					RaisePropertyChanged(() => ContactSixStar);
				}
			}
		}

		private string _contactsciemail;
		public string ContactSCIEmail
		{
			get
			{
				if (_contactsciemail == null)
				{
					return "No";
				}
				else
				{
					return _contactsciemail;
				}
			}
			set
			{
				if (_contactsciemail != value)
				{
					_contactsciemail = value;
					RaisePropertyChanged(() => ContactSCIEmail);
				}
			}
		}

		private string _userentry;
		public string UserEntry {
			get{ 
				return _userentry;
			}
			set{ 
				if (_userentry != value) {
					_userentry = value;
					RaisePropertyChanged (() => UserEntry);
				}
			}
		}

		private List<string> _countryOptions;
		public List<string> CountryOptions {
			get { 
				return _countryOptions; 
			}
			set { 
				_countryOptions = value; 
				RaisePropertyChanged (() => CountryOptions);
			}
		}

		private List<string> _provinceOrStateOptions;
		public List<string> ProvinceOrStateOptions {
			get { 
				return _provinceOrStateOptions; 
			}
			set { 
				_provinceOrStateOptions = value; 
				RaisePropertyChanged (() => ProvinceOrStateOptions);
			}
		}

		private List<string> _preferredPhoneOptions;
		public List<string> PreferredPhoneOptions {
			get { 
				return _preferredPhoneOptions; 
			}
			set { 
				_preferredPhoneOptions = value; 
				RaisePropertyChanged (() => PreferredPhoneOptions);
			}
		}

		private List<string> _genderOptions;
		public List<string> GenderOptions {
			get { 
				return _genderOptions; 
			}
			set { 
				_genderOptions = value; 
				RaisePropertyChanged (() => GenderOptions);
			}
		}

		private List<string> _preferredLanguageOptions;
		public List<string> PreferredLanguageOptions {
			get { 
				return _preferredLanguageOptions; 
			}
			set { 
				_preferredLanguageOptions = value; 
				RaisePropertyChanged (() => PreferredLanguageOptions);
			}
		}

		/// <summary>
		/// Always the postal-code label from Resources; it does not vary with Country, even though
		/// Country raises a change for it.
		/// </summary>
		public string PostalOrZipLabel {
			get{ 
				return Resources.postalCodeCaps;
			}
		}

		private MvxCommand _goBack;
		public IMvxCommand GoBack {
			get {
				// The message is published with true before Close runs, so subscribers hear of the
				// exit before this view model is closed.
				_goBack = _goBack ?? new MvxCommand (() => {
					_messenger.Publish(new CanNavMydetailsEditModePageMessage(this, true));
					Close(this);
				});
				return _goBack; 
			}
		}
		#endregion

		#region Strings
		public string loadingText {
			get { 
				return Resources.updating;
			}
		}

		public string back {
			get { 
				return Resources.back;
			}
		}

		public string myDetailsCaps {
			get { 
				return Resources.myDetailsCaps;
			}
		}

		public string myDetails {
			get { 
				// Checks Constants.SystemLanguage rather than _isFrench. For French the title gets
				// three leading spaces, and other languages get the plain resource string.
				if (Constants.SystemLanguage().Equals("fr"))
					return "   " + Resources.myDetails;
				return Resources.myDetails;
			}
		}

		public string couldNotProceed {
			get { 
				return Resources.couldNotProceed;
			}
		}

		public string salutationCaps {
			get { 
				return Resources.salutationCaps;
			}
		}

		public string firstNameCaps {
			get { 
				return Resources.firstNameCaps;
			}
		}

		public string middleNameCaps {
			get { 
				return Resources.middleNameCaps;
			}
		}

		public string lastNameCaps {
			get { 
				return Resources.lastNameCaps;
			}
		}

		public string genderCaps {
			get { 
				return Resources.genderCaps;
			}
		}

		public string preferredLanguageCaps {
			get { 
				return Resources.preferredLanguageCaps;
			}
		}

		public string phoneMinimumOne {
			get { 
				// The resource text is upper-cased here rather than stored in capitals.
				return Resources.phoneMinimumOne.ToUpper();
			}
		}

		public string streetCaps {
			get { 
				return Resources.streetCaps;
			}
		}

		public string cityCaps {
			get { 
				return Resources.cityCaps;
			}
		}

		public string provinceOrStateCaps {
			get { 
				return Resources.provinceOrStateCaps;
			}
		}

		public string countryCaps {
			get { 
				return Resources.countryCaps;
			}
		}

		public string homePhoneCaps {
			get { 
				return Resources.homePhoneCaps;
			}
		}

		public string workPhoneCaps {
			get { 
				return Resources.workPhoneCaps;
			}
		}

		public string extensionCaps {
			get { 
				return Resources.extensionCaps;
			}
		}

		public string cellPhoneCaps {
			get { 
				return Resources.cellPhoneCaps;
			}
		}

		public string preferredPhoneCaps {
			get { 
				return Resources.preferredPhoneCaps;
			}
		}

		public string homeCaps {
			get { 
				return Resources.homeCaps;
			}
		}

		public string workCaps {
			get { 
				return Resources.workCaps;
			}
		}

		public string cellCaps {
			get { 
				return Resources.cellCaps;
			}
		}

		public string emailCaps {
			get { 
				return Resources.emailCaps;
			}
		}

		public string confirmEmailCaps {
			get { 
				return Resources.confirmEmailCaps;
			}
		}

		public string contactByDealerCaps {
			get { 
				return Resources.contactByDealerCaps;
			}
		}

		public string contactByRadioCaps {
			get { 
				return Resources.contactByRadioCaps;
			}
		}

		public string contactByRoadsideCaps {
			get { 
				return Resources.contactByRoadsideCaps;
			}
		}

		public string contactByThirdPartyCaps {
			get { 
				return Resources.contactByThirdPartyCaps;
			}
		}

		public string contactForServiceCaps {
			get { 
				return Resources.contactForServiceCaps;
			}
		}

		public string contactForSalesCaps {
			get { 
				return Resources.contactForSalesCaps;
			}
		}

		public string velreniaMagazineCaps {
			get { 
				return Resources.velreniaMagazineCaps;
			}
		}

		public string emailCommunicationsCaps {
			get { 
				return Resources.emailCommunicationsCaps;
			}
		}

		public string iHaveReadPrivacy {
			get { 
				return Resources.iHaveReadPrivacy;
			}
		}

		public string privacyPolicyCaps {
			get { 
				return Resources.privacyPolicyCaps;
			}
		}

		public string iHaveReadUser {
			get { 
				return Resources.iHaveReadUser;
			}
		}

		public string userAgreementCaps {
			get { 
				return Resources.userAgreementCaps;
			}
		}

		public string save {
			get { 
				return Resources.save;
			}
		}

		public string cancel {
			get { 
				return Resources.cancel;
			}
		}
		#endregion

		#region Bottom Bar Buttons
		private MvxCommand _saveEdit;
		public IMvxCommand BottomCommand {
			get {
				// Without a connection, only an alert is shown and nothing is validated or saved.
				// Validate sets every error flag, and the save goes ahead only when none is set.
				_saveEdit = _saveEdit ?? new MvxCommand (async () => {
					if(!IsConnected)
					{
						_dialogservice.Alert(Resources.connectionLost);
						return;
					}

					if (Validate ())
					{
						// The edits are copied into User before the call, because UpdateCustomer
						// sends that object. User keeps the edited values even when the call
						// fails.
						SaveUserDetails ();

						// IsBusyUpdating covers only the server call.
						IsBusyUpdating = true;

						ServiceResponse response = await UpdateCustomerDetailsWithWebService ();

						IsBusyUpdating = false;

						// On failure the page stays open. A failure with a null message, which is
						// what comes back when neither callback ran, returns without any alert.
						if (!response.success) {
							if (!String.IsNullOrWhiteSpace (response.errorMessage)) {
								_dialogservice.Alert (response.errorMessage);
							}
							return;
						}

						ShowViewModel<MyDetailsViewModel> ();
					}
				});
				return _saveEdit; 
			}
		}
		#endregion

		#region Alerts
		private MvxCommand _genderalert;
		public IMvxCommand GenderAlert {
			get {
				// The field alerts below only show text and wait for it to be dismissed. They
				// don't run validation or change any error flag.
				_genderalert = _genderalert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(Resources.genderRequired);
				});
				return _genderalert;
			}
		}

		private MvxCommand _firstnamealert;
		public IMvxCommand FirstNameAlert {
			get {
				_firstnamealert = _firstnamealert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(Resources.firstNameRequired);
				});
				return _firstnamealert;
			}
		}

		private MvxCommand _lastnamealert;
		public IMvxCommand LastNameAlert {
			get {
				_lastnamealert = _lastnamealert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(Resources.lastNameRequired);
				});
				return _lastnamealert;
			}
		}

		private MvxCommand _languagealert;
		public IMvxCommand LanguageAlert {
			get {
				_languagealert = _languagealert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(Resources.languageRequired);
				});
				return _languagealert;
			}
		}

		private MvxCommand _streetaddressalert;
		public IMvxCommand StreetAddressAlert {
			get {
				_streetaddressalert = _streetaddressalert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(Resources.addressRequired);
				});
				return _streetaddressalert;
			}
		}

		private MvxCommand _cityalert;
		public IMvxCommand CityAlert {
			get {
				_cityalert = _cityalert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(Resources.cityRequired);
				});
				return _cityalert;
			}
		}

		private MvxCommand _postalorzipcodealert;
		public IMvxCommand PostalOrZipCodeAlert {
			get {
				_postalorzipcodealert = _postalorzipcodealert ?? new MvxCommand (async () => {
					// The text depends on Country and on whether the field is empty; see
					// PostalOrZipMessage.
					await _dialogservice.AlertAsync(PostalOrZipMessage());
				});
				return _postalorzipcodealert;
			}
		}

		private MvxCommand _provincealert;
		public IMvxCommand ProvinceAlert {
			get {
				_provincealert = _provincealert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(Resources.provinceRequired);
				});
				return _provincealert;
			}
		}

		private MvxCommand _countryalert;
		public IMvxCommand CountryAlert {
			get {
				_countryalert = _countryalert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(Resources.countryRequired);
				});
				return _countryalert;
			}
		}

		private MvxCommand _phonenumberoverallalert;
		public IMvxCommand PhoneNumberOverallAlert {
			get {
				_phonenumberoverallalert = _phonenumberoverallalert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(Resources.phoneNumberOverallError);
				});
				return _phonenumberoverallalert;
			}
		}

		private MvxCommand _preferredphonealert;
		public IMvxCommand PreferredPhoneAlert {
			get {
				_preferredphonealert = _preferredphonealert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(Resources.preferredPhoneError);
				});
				return _preferredphonealert;
			}
		}

		private MvxCommand _homephonealert;
		public IMvxCommand HomePhoneAlert {
			get {
				_homephonealert = _homephonealert ?? new MvxCommand (async () => {
					// PhoneMessage gives a missing-number message for a blank field and an
					// invalid-number message otherwise, so one command covers both reasons
					// HomePhoneError can be set. The work and cell commands work the same way.
					await _dialogservice.AlertAsync(PhoneMessage(HomePhone));
				});
				return _homephonealert;
			}
		}

		private MvxCommand _workphonealert;
		public IMvxCommand WorkPhoneAlert {
			get {
				_workphonealert = _workphonealert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(PhoneMessage(WorkPhone));
				});
				return _workphonealert;
			}
		}

		private MvxCommand _extensionAlert;
		public IMvxCommand ExtensionAlert {
			get {
				_extensionAlert = _extensionAlert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(ExtensionMessage(WorkExt));
				});
				return _extensionAlert;
			}
		}

		private MvxCommand _cellphonealert;
		public IMvxCommand CellPhoneAlert {
			get {
				_cellphonealert = _cellphonealert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(PhoneMessage(CellPhone));
				});
				return _cellphonealert;
			}
		}

		private MvxCommand _emailalert;
		public IMvxCommand EmailAlert {
			get {
				_emailalert = _emailalert ?? new MvxCommand (async () => {
						await _dialogservice.AlertAsync(EmailMessage());
				});
				return _emailalert;
			}
		}

		private MvxCommand _confirmemailalert;
		public IMvxCommand ConfirmEmailAlert {
			get {
				_confirmemailalert = _confirmemailalert ?? new MvxCommand (async () => {
					await _dialogservice.AlertAsync(Resources.confirmEmailError);
				});
				return _confirmemailalert;
			}
		}
		#endregion

		#region Navigation
		private MvxCommand __goToPrivacyPolicy;
		public IMvxCommand GoToPrivacyPolicy {
			get {
				__goToPrivacyPolicy = __goToPrivacyPolicy ?? new MvxCommand (() => ShowViewModel<PrivacyPolicyViewModel> ());
				return __goToPrivacyPolicy; 
			}
		}

		private MvxCommand _goToUserAgreement;
		public IMvxCommand GoToUserAgreement {
			get {
				_goToUserAgreement = _goToUserAgreement ?? new MvxCommand (() => ShowViewModel<UserAgreementViewModel> ());
				return _goToUserAgreement; 
			}
		}
		#endregion

		#region Local Methods
		/// <summary>
		/// Clears the flags so the form opens with no error markers; Validate sets them again on
		/// save.
		/// </summary>
		private void InitializeErrors()
		{
			Error = false;
			GenderError = false;
			FirstNameError = false;
			LastNameError = false;
			StreetAddressError = false;
			CityError = false;
			PostalOrZipCodeError = false;
			ProvinceError = false;
			CountryError = false;
			PreferredPhoneError = false;
			HomePhoneError = false;
			WorkPhoneError = false;
			CellPhoneError = false;
			EmailError = false;
			ConfirmEmailError = false;
			ExtensionError = false;
		}

		async private Task GetSalutations()
		{
			// A failure goes through ShowFailure, which drops the connection-lost message.
			// Salutations is read even after a failure, and the SalutationOptions setter accepts a
			// null list.
			await _salutationservice.GetSalutations (failure => {
				ShowFailure(failure);
			});
			// Assigns the service's own collection, which the setter then changes by inserting the
			// blank entry.
			SalutationOptions = _salutationservice.Salutations;
		}

		private async Task GetCustomerDetails()
		{
			// Every failure, connection loss included, is queued for display through
			// ShowFailurePlus.
			await _customerservice.GetCustomerDetails (failure => {
				ShowFailurePlus(failure);
			});
			// The form is filled only when the service has a User; otherwise every field keeps its
			// current value.
			User = _customerservice.User;
			if (User != null) {
				UpdateUser ();
			}
		}

		private async Task<ServiceResponse> UpdateCustomerDetailsWithWebService()
		{
			// Starts as a failure with no message, and only the success callback flips it. An
			// error with both a code and a message passes the server's message on; a missing code
			// or message becomes the connection-lost text. If neither callback runs, the caller
			// gets a failure with a null message.
			ServiceResponse response = new ServiceResponse { success = false, errorMessage = null };
			await _customerservice.UpdateCustomer (User, result =>
			{
				Status = result;
				response.success = true;
			}, (code, message) => {
				if(!String.IsNullOrEmpty(code) && !String.IsNullOrEmpty(message))
				{
					response.errorMessage =  message;
				}
				else
				{
					response.errorMessage = Resources.connectionLost;
				}
			});
			return response;
		}

		private void SaveUserDetails()
		{
			if (User != null) {
				// Reverses UpdateUser. Only a non-null blank Salutation becomes "N/A"; a null one
				// is stored as null.
				if (Salutation != null && String.IsNullOrWhiteSpace (Salutation)) {
					User.Salutation = "N/A";
				} else {
					User.Salutation = Salutation;
				}
				// Trim assumes these fields are not null. Validate guarantees that for first name,
				// last name, street, city and email, but not for PostalOrZipCode; a profile may
				// have no middle name.
				User.FirstName = FirstName.Trim();
				User.MiddleName = MiddleName == null ? MiddleName : MiddleName.Trim();
				User.LastName = LastName.Trim();
				// "Do not disclose" in the current language is stored as "0". Any other gender is
				// stored as its English label, so a French label goes back to the same server code.
				if (Gender != null && Gender.Equals(Resources.doNotDisclose))
				{
					User.Gender = "0";
				}
				else {
					// Example: "Féminin" has the key "female" in _gendersFR, so "Female" is
					// stored. "Male" appears in both maps and stays "Male". A value in no map is
					// stored as typed.
					User.Gender = _gendersFR.ContainsValue (Gender) ? _gendersEN [_gendersFR.First (x => x.Value == Gender).Key] : Gender;
				}
				// Only an exact match with the current English label gives EnglishEN. Every other
				// value, including the French label, gives FrenchEN. Validate has already rejected
				// a blank choice.
				User.PreferredLanguage = PreferredLanguage.Equals (Resources.english) ? Constants.EnglishEN : Constants.FrenchEN;
				User.StreetAddress = StreetAddress.Trim();
				User.City = City.Trim();
				User.PostalCode = PostalOrZipCode.Trim();
				// Province and country are stored as abbreviations through HelperBase, and
				// UpdateUser maps them back to full names.
				User.Province = HelperBase.MapFullProvinceOrStateToAbbreviation(Province);
				User.Country = HelperBase.MapFullCountryToAbbreviation(Country);
				User.HomePhone = HomePhone == null ? HomePhone : HomePhone.Trim();
				User.WorkPhone = WorkPhone == null ? WorkPhone : WorkPhone.Trim();
				User.WorkExt = WorkExt == null ? WorkExt : WorkExt.Trim();
				User.CellPhone = CellPhone == null ? CellPhone : CellPhone.Trim();

				// User.PreferredPhone changes only when the choice is longer than one character
				// and matches one of the three current labels; otherwise the stored code is kept.
				// Example: Resources.work becomes "W".
				if (PreferredPhone != null) {
					if (PreferredPhone.Length > 1) {
						if (PreferredPhone.Equals (Resources.home)) {
							User.PreferredPhone = "H";
						} else if (PreferredPhone.Equals (Resources.work)) {
							User.PreferredPhone = "W";
						} else if (PreferredPhone.Equals (Resources.cell)) {
							User.PreferredPhone = "C";
						}
					}
				}

				User.Email = Email.Trim();
				User.ContactSCIandDealer = ContactSCIandDealer;
				User.ContactSatelliteRadio = ContactSatelliteRadio;
				User.ContactRoadSide = ContactRoadSide;
				User.ContactThirdParty = ContactThirdParty;
				User.ContactServiceReminder = ContactServiceReminder;
				User.ContactSalesMarketing = ContactSalesMarketing;
				User.ContactSixStar = ContactSixStar;
				User.ContactSCIEmail = ContactSCIEmail;
			}
		}

		private void UpdateUser()
		{
			if (User != null) {
				// A stored salutation that the list lacks, such as one saved in the other language,
				// is added first, so the picker shows it and a save keeps it.
				if (SalutationOptions != null && !User.Salutation.Equals ("N/A") && !String.IsNullOrWhiteSpace (User.Salutation) && !SalutationOptions.Contains (User.Salutation)) {
					SalutationOptions.Add (User.Salutation);
				}
				// "N/A" is shown as a blank salutation, the reverse of SaveUserDetails.
				// Salutation and Gender from the user are read with Equals, so they must not be
				// null.
				if (User.Salutation.Equals ("N/A")) {
					Salutation = string.Empty;
				} else {
					Salutation = User.Salutation;
				}
				FirstName = User.FirstName;
				MiddleName = User.MiddleName;
				LastName = User.LastName;
				// A stored "0" becomes the do-not-disclose label of the current language. Any
				// other code goes through ConvertToProperGenderFormat.
				if (User.Gender.Equals ("0")) {
					Gender = ConvertToProperGenderFormat (Resources.doNotDisclose);
				}
				else {
					Gender = ConvertToProperGenderFormat (User.Gender);
				}
				// If the converted label is still not among the options, a case-insensitive match
				// on the known labels is tried. Example in French mode: a stored "female" is in no
				// map, so the conversion keeps it. Here it matches "Female" when case is ignored
				// and becomes "Féminin". A value that matches nothing is left as it is.
				if (!string.IsNullOrEmpty (Gender)) {
					if (_genderOptions != null && !_genderOptions.Contains (Gender)) {
						if (_isFrench) {
							if (Gender.Equals ("Female", StringComparison.OrdinalIgnoreCase)) {
								Gender = "Féminin";
							}
							else if (Gender.Equals ("Do not disclose", StringComparison.OrdinalIgnoreCase)) {
								Gender = "Ne pas divulguer";
							}
						} else {
							if (Gender.Equals ("Féminin", StringComparison.OrdinalIgnoreCase)) {
								Gender = "Female";
							}
							else if (Gender.Equals ("Ne pas divulguer", StringComparison.OrdinalIgnoreCase)) {
								Gender = "Do not disclose";
							}
						}
					}
				}
				// A language that is not among the options after conversion falls back to one of
				// the two labels. Example: a stored "EN" is returned unchanged by
				// ConvertToProperLanguage. In French mode it isn't "English", so it becomes
				// "Français"; in English mode it isn't "Anglais", so it becomes "French".
				PreferredLanguage = ConvertToProperLanguage (User.PreferredLanguage);
				if (!string.IsNullOrEmpty (PreferredLanguage)) {
					if (_preferredLanguageOptions != null && !_preferredLanguageOptions.Contains (PreferredLanguage)) {
						if (_isFrench) {
							if (PreferredLanguage.Equals ("English")) {
								PreferredLanguage = "Anglais";
							}
							else {
								PreferredLanguage = "Français";
							}
						} else {
							if (PreferredLanguage.Equals ("Anglais")) {
								PreferredLanguage = "English";
							}
							else {
								PreferredLanguage = "French";
							}
						}
					}
				}
				StreetAddress = User.StreetAddress;
				City = User.City;
				PostalOrZipCode = User.PostalCode;
				// Province is set before Country. The Province setter infers a country, and the
				// next line then replaces it with the stored one. The mapped province must not be
				// null, since the setter calls Equals on it.
				Province = HelperBase.MapAbbreviationToFullProvinceOrState(User.Province);
				Country = HelperBase.MapAbbreviationToFullCountry(User.Country);
				HomePhone = User.HomePhone;
				WorkPhone = User.WorkPhone;
				WorkExt = User.WorkExt;
				CellPhone = User.CellPhone;
				// Single-letter codes are mapped back to the localised label. An unknown code, or
				// none, is shown as stored.
				if("H".Equals(User.PreferredPhone))
				{
					PreferredPhone = Resources.home;
				}
				else if("W".Equals(User.PreferredPhone))
				{
					PreferredPhone = Resources.work;
				}
				else if("C".Equals(User.PreferredPhone))
				{
					PreferredPhone = Resources.cell;
				}
				else
				{
					PreferredPhone = User.PreferredPhone;
				}
				// Set after User, so the Email setter compares against User.Email and, for an
				// unchanged address, greys the confirm field.
				Email = User.Email;
				ContactSCIandDealer = User.ContactSCIandDealer;
				ContactSatelliteRadio = User.ContactSatelliteRadio;
				ContactRoadSide = User.ContactRoadSide;
				ContactThirdParty = User.ContactThirdParty;
				ContactServiceReminder = User.ContactServiceReminder;
				ContactSalesMarketing = User.ContactSalesMarketing;
				ContactSixStar = User.ContactSixStar;
				ContactSCIEmail = User.ContactSCIEmail;

				// These two are raised again even when their setters skipped the change, because
				// the value was equal or, for PreferredPhone, null. This makes the pickers redraw.
				RaisePropertyChanged (() => PreferredPhone);
				RaisePropertyChanged (() => Salutation);
			}
		}
		#endregion

		#region Validation
		/// <summary>
		/// Sets every error flag from the current field values and returns true when none is set.
		/// The flags stay set for the view until the next call.
		/// </summary>
		private bool Validate()
		{
			GenderError = String.IsNullOrWhiteSpace(Gender);
			FirstNameError = String.IsNullOrWhiteSpace (FirstName);
			LastNameError = String.IsNullOrWhiteSpace (LastName);
			LanguageError = String.IsNullOrWhiteSpace (PreferredLanguage);
			StreetAddressError = String.IsNullOrWhiteSpace (StreetAddress);
			CityError = String.IsNullOrWhiteSpace (City);
			// Zip rules apply when Country is either USA label, and postal-code rules apply
			// otherwise. With Country null, this flag keeps its previous value and CountryError
			// below reports the missing country.
			if (Country != null)
			{
				if (Country.Equals (Resources.usaCaps) || Country.Equals(Resources.usaCapsEnglish))
				{
					PostalOrZipCodeError = String.IsNullOrWhiteSpace (PostalOrZipCode) || !ValidZipCode ();
				}
				else
				{
					PostalOrZipCodeError = String.IsNullOrWhiteSpace (PostalOrZipCode) || !ValidPostalCode ();
				}
			}
			ProvinceError = String.IsNullOrWhiteSpace (Province);
			CountryError = String.IsNullOrWhiteSpace (Country);
			// PhoneNumberOverallError means no number and no preference at all.
			// PreferredPhoneError means something is filled but the preference is blank. Example:
			// with only CellPhone filled, the overall flag is false and the preferred flag is
			// true.
			PhoneNumberOverallError = String.IsNullOrWhiteSpace (HomePhone) && String.IsNullOrWhiteSpace (WorkPhone) && String.IsNullOrWhiteSpace (CellPhone) && String.IsNullOrWhiteSpace (PreferredPhone);
			PreferredPhoneError = !PhoneNumberOverallError && String.IsNullOrWhiteSpace (PreferredPhone);

			// A blank extension is accepted; a filled one must contain digits only.
			ExtensionError = !ValidPhoneExtensionNumber (WorkExt);
			PreferredPhoneMappingValidation ();

			EmailError = String.IsNullOrWhiteSpace (Email) || !ValidEmail ();
			// The confirmation is checked only while the address differs from the stored one, so
			// an unchanged address needs none.
			ConfirmEmailError = (String.IsNullOrWhiteSpace (ConfirmEmail) || !EqualEmails ()) && EmailTextChanged;
			Error = GenderError || FirstNameError || LastNameError || LanguageError || StreetAddressError || CityError || PostalOrZipCodeError || ProvinceError || CountryError || EmailError || ConfirmEmailError || PhoneNumberOverallError || PreferredPhoneError || HomePhoneError || WorkPhoneError || CellPhoneError || ExtensionError;

			return !Error;
		}

		/// <summary>
		/// Runs only when a preference is chosen; otherwise the three number flags keep their
		/// previous values. Labels are compared after upper-casing. The preferred type must be
		/// filled and valid, while the others may be blank but must be valid if filled. Example:
		/// with preference Work, WorkPhone blank, HomePhone "123" and CellPhone blank,
		/// WorkPhoneError and HomePhoneError are true and CellPhoneError is false.
		/// </summary>
		private void PreferredPhoneMappingValidation()
		{
			if (!String.IsNullOrWhiteSpace (PreferredPhone)) {
				if (PreferredPhone.ToUpper () == Resources.home.ToUpper ()) {
					HomePhoneError = String.IsNullOrWhiteSpace (HomePhone) || !ValidPhoneNumber (HomePhone);
				} else {
					if (String.IsNullOrWhiteSpace (HomePhone)) {
						HomePhoneError = false;
					} else {
						HomePhoneError = !ValidPhoneNumber (HomePhone);
					}
				}

				if (PreferredPhone.ToUpper () == Resources.work.ToUpper ()) {
					WorkPhoneError = String.IsNullOrWhiteSpace (WorkPhone) || !ValidPhoneNumber (WorkPhone);
				} else {
					if (String.IsNullOrWhiteSpace (WorkPhone)) {
						WorkPhoneError = false;
					} else {
						WorkPhoneError = !ValidPhoneNumber (WorkPhone);
					}
				}

				if (PreferredPhone.ToUpper () == Resources.cell.ToUpper ()) {
					CellPhoneError = String.IsNullOrWhiteSpace (CellPhone) || !ValidPhoneNumber (CellPhone);
				} else {
					if (String.IsNullOrWhiteSpace (CellPhone)) {
						CellPhoneError = false;
					} else {
						CellPhoneError = !ValidPhoneNumber (CellPhone);
					}
				}
			}
		}

		/// <summary>
		/// Accepts an optional three-digit area code, bare or in parentheses, then a three-digit
		/// exchange, an optional "." or "-" and four digits, with spaces allowed between the parts.
		/// The area code and exchange must start with 2 to 9 and must not end in 11, and the area
		/// code's middle digit cannot be 9. Example: "(416) 555-1234" and "4165551234" match, while
		/// "123-4567" fails because its exchange starts with 1.
		/// </summary>
		private bool ValidPhoneNumber(string number)
		{
			if (String.IsNullOrWhiteSpace (number)) {
				return false;
			}
			return Regex.IsMatch (number, @"^((\(\s*([2-9]1[02-9]|[2-9][02-8]1|[2-9][02-8][02-9])\s*\)|([2-9]1[02-9]|[2-9][02-8]1|[2-9][02-8][02-9]))\s*(?:[.-]\s*)?)?([2-9]1[02-9]|[2-9][02-9]1|[2-9][02-9]{2})\s*([.-]\s*)?([0-9]{4})$");
		}

		private bool ValidPhoneExtensionNumber(string number)
		{
			if (String.IsNullOrWhiteSpace (number)) {
				return true;
			}
			return Regex.IsMatch (number, "^[0-9]+$");
		}

		/// <summary>
		/// Compares the value against the current-language names of the 13 Canadian entries in
		/// GetProvinceOrStateOptions. The comparison is exact and case-sensitive, and the value
		/// must not be null.
		/// </summary>
		private bool ValueIsProvince(string value)
		{
			if (value.Equals (Resources.alberta) || value.Equals (Resources.britishColumbia) 
				|| value.Equals (Resources.manitoba) || value.Equals (Resources.newBrunswick) || value.Equals (Resources.newfoundlandAndLabrador) || value.Equals (Resources.northwestTerritories)
				|| value.Equals (Resources.novaScotia) || value.Equals (Resources.nunavut) || value.Equals (Resources.ontario) || value.Equals (Resources.princeEdwardIsland)
				|| value.Equals (Resources.quebec) || value.Equals (Resources.sasksatchewan) || value.Equals (Resources.yukon))
			{
				return true;
			}
			return false;
		}

		private bool ValidEmail()
		{
			bool result = Regex.IsMatch(Email, @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",RegexOptions.IgnoreCase);
			return result;
		}

		private bool EqualEmails()
		{
			return Email.Trim().Equals (ConfirmEmail.Trim());
		}

		private bool ValidPostalCode()
		{
			// Checks the Canadian format after upper-casing: letter, digit, letter, an optional
			// single space, digit, letter, digit. Letters are limited to the sets in the pattern,
			// with a narrower set in first position. Example: "k1a 0b1" becomes "K1A 0B1" and
			// matches, and "K1A0B1" matches too.
			return Regex.IsMatch(PostalOrZipCode.ToUpper(), @"^[ABCEGHJKLMNPRSTVXY][0-9][ABCEGHJKLMNPRSTVWXYZ] ?[0-9][ABCEGHJKLMNPRSTVWXYZ][0-9]$");
		}

		private bool ValidZipCode()
		{
			// Five digits, optionally followed by a dash or whitespace and four more digits.
			// "12345" and "12345-6789" match; "1234" fails.
			return Regex.IsMatch(PostalOrZipCode.ToUpper(), @"^\d{5}(?:[-\s]\d{4})?$");
		}

		private string PostalOrZipMessage()
		{
			// Country is upper-cased before it is compared with the two USA labels, so it must not
			// be null. An empty field gives a required message, and anything else gives an invalid
			// one.
			if (Country.ToUpper ().Equals (Resources.usaCaps) || Country.ToUpper ().Equals(Resources.usaCapsEnglish))
			{
				return String.IsNullOrEmpty(PostalOrZipCode) ? Resources.zipCodeRequired : Resources.invalidZipCode;
			}
			return String.IsNullOrEmpty(PostalOrZipCode) ? Resources.postalCodeRequired : Resources.invalidPostalCode;
		}

		private string PhoneMessage(string number)
		{
			if (String.IsNullOrWhiteSpace (number)) {
				return Resources.preferredPhoneMappingError;
			}
			return Resources.invalidPhoneNumber;
		}

		private string ExtensionMessage(string number)
		{
			return Resources.invalidePhoneExtension;
		}

		private string EmailMessage()
		{
			// A null or empty address gives the required message. Anything else, including a
			// whitespace-only address, gives the invalid one.
			return String.IsNullOrEmpty(Email) ? Resources.emailRequired : Resources.invalidEmail;
		}
		#endregion

		#region Options
		private List<string> GetPreferredLanguageOptions()
		{
			// The empty first entry means no language is chosen, which Validate reports as
			// LanguageError.
			List<string> options = new List<string>();
			options.Add (string.Empty);
			options.Add (Resources.english);
			options.Add (Resources.french);
			return options;
		}

		private List<string> GetCountryOptions()
		{
			// The empty first entry leaves the country unchosen, which Validate reports as
			// CountryError.
			List<string> options = new List<string>();
			options.Add (string.Empty);
			options.Add (Resources.canCaps);
			options.Add (Resources.usaCaps);
			return options;
		}

		private List<string> GetProvinceOrStateOptions()
		{
			// Canadian entries come first, then the divider, then the US entries. The Province
			// setter relies on the exact divider string and on ValueIsProvince recognising every
			// Canadian entry listed here.
			List<string> options = new List<string>();
			options.Add (Resources.alberta);
			options.Add (Resources.britishColumbia);
			options.Add (Resources.manitoba);
			options.Add (Resources.newBrunswick);
			options.Add (Resources.newfoundlandAndLabrador);
			options.Add (Resources.northwestTerritories);
			options.Add (Resources.novaScotia);
			options.Add (Resources.nunavut);
			options.Add (Resources.ontario);
			options.Add (Resources.princeEdwardIsland);
			options.Add (Resources.quebec);
			options.Add (Resources.sasksatchewan);
			options.Add (Resources.yukon);
			options.Add ("—————————");
			options.Add (Resources.alabama);
			options.Add (Resources.alaska);
			options.Add (Resources.arizona);
			options.Add (Resources.arkansas);
			options.Add (Resources.california);
			options.Add (Resources.colorado);
			options.Add (Resources.connecticut);
			options.Add (Resources.delaware);
			options.Add (Resources.districtOfColumbia);
			options.Add (Resources.florida);
			options.Add (Resources.georgia);
			options.Add (Resources.hawaii);
			options.Add (Resources.idaho);
			options.Add (Resources.illinois);
			options.Add (Resources.indiana);
			options.Add (Resources.iowa);
			options.Add (Resources.kansas);
			options.Add (Resources.kentucky);
			options.Add (Resources.louisiana);
			options.Add (Resources.maine);
			options.Add (Resources.maryland);
			options.Add (Resources.massachusetts);
			options.Add (Resources.michigan);
			options.Add (Resources.minnesota);
			options.Add (Resources.mississippi);
			options.Add (Resources.missouri);
			options.Add (Resources.montana);
			options.Add (Resources.nebraska);
			options.Add (Resources.nevada);
			options.Add (Resources.newHampshire);
			options.Add (Resources.newJersey);
			options.Add (Resources.newMexico);
			options.Add (Resources.newYork);
			options.Add (Resources.northCarolina);
			options.Add (Resources.northDakota);
			options.Add (Resources.ohio);
			options.Add (Resources.oklahoma);
			options.Add (Resources.oregon);
			options.Add (Resources.pennsylvania);
			options.Add (Resources.rhodeIsland);
			options.Add (Resources.southCarolina);
			options.Add (Resources.southDakota);
			options.Add (Resources.tennessee);
			options.Add (Resources.texas);
			options.Add (Resources.utah);
			options.Add (Resources.vermont);
			options.Add (Resources.virginia);
			options.Add (Resources.washington);
			options.Add (Resources.westVirginia);
			options.Add (Resources.wisconsin);
			options.Add (Resources.wyoming);
			return options;
		}

		private List<string> GetPreferredPhoneOptions()
		{
			// These labels are the ones SaveUserDetails maps to "H", "W" and "C", and UpdateUser
			// maps those codes back.
			List<string> options = new List<string>();
			options.Add (Resources.home);
			options.Add (Resources.work);
			options.Add (Resources.cell);
			return options;
		}

		private List<string> GetGenderOptions()
		{
			List<string> options = new List<string>();
			// The leading " " is the unselected state; Validate treats it as blank and sets
			// GenderError.
			options.Add (" ");
			options.Add (Resources.female);
			options.Add (Resources.male);
			options.Add (Resources.doNotDisclose);
			return options;
		}
		#endregion

		#region Alert Handling
		private void ShowFailure(string failure)
		{
			// A connection-lost failure from salutation loading is not queued. Any other message
			// replaces the pending alert, and the message must not be null.
			if (!failure.Equals (Resources.connectionLost))
			{
				PendingAlert = new PendingAlert {
					Pending = true,
					Message = failure
				};
			}
		}

		private void ShowFailurePlus(string failure)
		{
			// Queues every failure and replaces any alert already pending; it is used for the
			// customer details load.
			PendingAlert = new PendingAlert {
				Pending = true,
				Message = failure
			};
		}
		#endregion
	}
}
