/*
 * Holds a user's profile as bindable properties for MvvmCross views: name, phone numbers, postal
 * address and a set of contact-preference strings. Every property except Id stores the new value
 * in its backing field and then raises a property-changed notification. There is no equality
 * check, so every assignment notifies bound views even when the value has not changed. Json.NET
 * maps nearly all named JSON keys onto the private backing fields rather than the properties. Id,
 * PreferredLanguage and DisplayFormerlyOwned go through their public properties under their own
 * names. UnitNumber, IsLoggedIn and WhenAdded are left out of JSON and hold only locally set
 * state.
 */
using System;
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.Entities
{
    /// <summary>
    /// User class containing ralriZa profile data.
    /// </summary>
    public class User : MvxNavigatingObject
    {
        /// <summary>
        /// The parameterless constructor sets nothing, so until values are assigned or deserialized
        /// every string is null, Id is zero, both flags are false and WhenAdded is
        /// DateTime.MinValue.
        /// </summary>
        public User()
        {
        }

        /// <summary>
        /// This is a plain auto-property, so setting Id raises no change notification. With no
        /// attribute, Json.NET serializes it under the name Id.
        /// </summary>
        public int Id { get; set; }

        private string _firstname;
        /// <summary>
        /// Unlike the later fields, this attribute sits on the property. Deserializing "firstName"
        /// therefore runs the setter and raises the notification.
        /// </summary>
        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { 
            get { return _firstname; }
            set
            {
                _firstname = value;
                // The lambda names the property through an expression instead of a string literal,
                // so renaming FirstName keeps the notification in step.
                RaisePropertyChanged(() => FirstName);
            }
        }

        /// <summary>
        /// Because the attribute sits on the private field, Json.NET reads and writes _middlename
        /// directly under "middleName". Deserialization fills the field without calling the setter,
        /// so no notification is raised. The same holds for every other field-level attribute in
        /// this class.
        /// </summary>
        [JsonProperty(PropertyName = "middleName")]
        private string _middlename;
        public string MiddleName
        {
            get { return _middlename; }
            set
            {
                _middlename = value;
                RaisePropertyChanged(() => MiddleName);
            }
        }

        [JsonProperty(PropertyName = "lastName")]
        private string _lastname;
        public string LastName
        {
            get { return _lastname; }
            set
            {
                _lastname = value;
                RaisePropertyChanged(() => LastName);
            }
        }

        [JsonProperty(PropertyName = "salutation")]
        private string _salutation;
        public string Salutation
        {
            get { return _salutation; }
            set
            {
                _salutation = value;
                RaisePropertyChanged(() => Salutation);
            }
        }

        [JsonProperty(PropertyName = "gender")]
        private string _gender;
        public string Gender
        {
            get { return _gender; }
            set
            {
                _gender = value;
                RaisePropertyChanged(() => Gender);
            }
        }

        /// <summary>
        /// There is no attribute here, so PreferredLanguage is handled through its public property
        /// under its own name. Deserializing it runs the setter and raises the notification.
        /// </summary>
        private string _preferredlanguage;
        public string PreferredLanguage
        {
            get { return _preferredlanguage; }
            set
            {
                _preferredlanguage = value;
                RaisePropertyChanged(() => PreferredLanguage);
            }
        }

        [JsonProperty(PropertyName = "email")]
        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        [JsonProperty(PropertyName = "homePhone")]
        private string _homephone;
        public string HomePhone
        {
            get { return _homephone; }
            set
            {
                _homephone = value;
                RaisePropertyChanged(() => HomePhone);
            }
        }

        [JsonProperty(PropertyName = "workPhone")]
        private string _workphone;
        public string WorkPhone
        {
            get { return _workphone; }
            set
            {
                _workphone = value;
                RaisePropertyChanged(() => WorkPhone);
            }
        }

        /// <summary>
        /// Maps the lower-case key "workext" onto the double-underscore field __workext, which both
        /// accessors of WorkExt read and write.
        /// </summary>
        [JsonProperty(PropertyName = "workext")]
        private string __workext;
        public string WorkExt
        {
            get { return __workext; }
            set
            {
                __workext = value;
                RaisePropertyChanged(() => WorkExt);
            }
        }

        [JsonProperty(PropertyName = "cellPhone")]
        private string _cellphone;
        public string CellPhone
        {
            get { return _cellphone; }
            set
            {
                _cellphone = value;
                RaisePropertyChanged(() => CellPhone);
            }
        }

        [JsonProperty(PropertyName = "preferredPhone")]
        private string _preferredphone;
        public string PreferredPhone
        {
            get { return _preferredphone; }
            set
            {
                _preferredphone = value;
                RaisePropertyChanged(() => PreferredPhone);
            }
        }

        [JsonProperty(PropertyName = "streetAddress")]
        private string _streetaddress;
        public string StreetAddress
        {
            get { return _streetaddress; }
            set
            {
                _streetaddress = value;
                RaisePropertyChanged(() => StreetAddress);
            }
        }

        /// <summary>
        /// JsonIgnore on the property keeps UnitNumber out of JSON. It holds only what the app
        /// assigns and stays null on a User created by deserialization.
        /// </summary>
        private string _unitnumber;
        [JsonIgnore]
        public string UnitNumber
        {
            get { return _unitnumber; }
            set
            {
                _unitnumber = value;
                RaisePropertyChanged(() => UnitNumber);
            }
        }

        [JsonProperty(PropertyName = "postalCode")]
        private string _postalcode;
        public string PostalCode
        {
            get { return _postalcode; }
            set
            {
                _postalcode = value;
                RaisePropertyChanged(() => PostalCode);
            }
        }

        [JsonProperty(PropertyName = "poBox")]
        private string _pobox;
        public string PoBox
        {
            get { return _pobox; }
            set
            {
                _pobox = value;
                RaisePropertyChanged(() => PoBox);
            }
        }

        [JsonProperty(PropertyName = "city")]
        private string _city;
        public string City
        {
            get { return _city; }
            set
            {
                _city = value;
                RaisePropertyChanged(() => City);
            }
        }

        [JsonProperty(PropertyName = "province")]
        private string _province;
        public string Province
        {
            get { return _province; }
            set
            {
                _province = value;
                RaisePropertyChanged(() => Province);
            }
        }

        [JsonProperty(PropertyName = "country")]
        private string _country;
        public string Country
        {
            get { return _country; }
            set
            {
                _country = value;
                RaisePropertyChanged(() => Country);
            }
        }

        /// <summary>
        /// The contact preferences are plain strings, not booleans. Whatever text the JSON carries
        /// is stored unchanged, with no parsing or validation here.
        /// </summary>
        [JsonProperty(PropertyName = "contactSCIandDealer")]
        private string _contactscianddealer;
        public string ContactSCIandDealer
        {
            get { return _contactscianddealer; }
            set
            {
                _contactscianddealer = value;
                RaisePropertyChanged(() => ContactSCIandDealer);
            }
        }

        [JsonProperty(PropertyName = "contactThirdParty")]
        private string _contactthirdparty;
        public string ContactThirdParty
        {
            get { return _contactthirdparty; }
            set
            {
                _contactthirdparty = value;
                RaisePropertyChanged(() => ContactThirdParty);
            }
        }

        [JsonProperty(PropertyName = "contactRoadSide")]
        private string _contactroadside;
        public string ContactRoadSide
        {
            get { return _contactroadside; }
            set
            {
                _contactroadside = value;
                RaisePropertyChanged(() => ContactRoadSide);
            }
        }

        [JsonProperty(PropertyName = "contactSatelliteRadio")]
        private string _contactsatelliteradio;
        public string ContactSatelliteRadio
        {
            get { return _contactsatelliteradio; }
            set
            {
                _contactsatelliteradio = value;
                RaisePropertyChanged(() => ContactSatelliteRadio);
            }
        }

        /// <summary>
        /// The key "contactSCIEmail" maps onto a field named _contactsciandemail. The field name
        /// does not follow the key, so the attribute is the place to check.
        /// </summary>
        [JsonProperty(PropertyName = "contactSCIEmail")]
        private string _contactsciandemail;
        public string ContactSCIEmail
        {
            get { return _contactsciandemail; }
            set
            {
                _contactsciandemail = value;
                RaisePropertyChanged(() => ContactSCIEmail);
            }
        }

        [JsonProperty(PropertyName = "contactSixStar")]
        private string _contactsixstar;
        public string ContactSixStar
        {
            get { return _contactsixstar; }
            set
            {
                _contactsixstar = value;
                RaisePropertyChanged(() => ContactSixStar);
            }
        }

        [JsonProperty(PropertyName = "contactSalesMarketing")]
        private string _contactsalesmarketing;
        public string ContactSalesMarketing
        {
            get { return _contactsalesmarketing; }
            set
            {
                _contactsalesmarketing = value;
                RaisePropertyChanged(() => ContactSalesMarketing);
            }
        }

        /// <summary>
        /// The JSON key "contactingServiceReminder" differs from the property name
        /// ContactServiceReminder, and only this field-level attribute ties the two together.
        /// </summary>
        [JsonProperty(PropertyName = "contactingServiceReminder")]
        private string _contactservicereminder;
        public string ContactServiceReminder
        {
            get { return _contactservicereminder; }
            set
            {
                _contactservicereminder = value;
                RaisePropertyChanged(() => ContactServiceReminder);
            }
        }

        /// <summary>
        /// IsLoggedIn is excluded from JSON. It is set only by app code and starts false on any
        /// deserialized User.
        /// </summary>
        private bool _isloggedin;
        [JsonIgnore]
        public bool IsLoggedIn
        {
            get { return _isloggedin; }
            set
            {
                _isloggedin = value;
                RaisePropertyChanged(() => IsLoggedIn);
            }
        }

        /// <summary>
        /// WhenAdded is excluded from JSON. When it is never assigned, it keeps the DateTime
        /// default, DateTime.MinValue.
        /// </summary>
        private DateTime _whenadded;
        [JsonIgnore]
        public DateTime WhenAdded
        {
            get { return _whenadded; }
            set
            {
                _whenadded = value;
                RaisePropertyChanged(() => WhenAdded);
            }
        }
        
        /// <summary>
        /// Neither member has an attribute, so Json.NET handles DisplayFormerlyOwned through the
        /// public property under its own name, and reading it in raises the notification.
        /// </summary>
        private bool _displayFormerlyOwned;

        public bool DisplayFormerlyOwned
        {
            get
            {
                return _displayFormerlyOwned;
            }
            set
            {
                _displayFormerlyOwned = value;
                RaisePropertyChanged(() => DisplayFormerlyOwned);
            }
        }
    }
}
