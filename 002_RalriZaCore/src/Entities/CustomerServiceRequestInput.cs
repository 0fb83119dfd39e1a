/*
 * Bindable request body for a customer-service request. It carries owner details, vehicle
 * identifiers, notes, contact details and an image string. Each setter stores the value and raises
 * PropertyChanged for bound views. The JsonProperty attributes fix the JSON keys Json.NET uses.
 */
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.Entities
{
	public class CustomerServiceRequestInput : MvxNavigatingObject
	{
		private string _firstname;
		private string _lastname;
		private string _postalcode;
		private string _keycode;
		private string _vin;
		private string _notes;
		private string _phone;
		private string _email;
        private string _image;

		[JsonProperty(PropertyName = "firstName")]
		public string FirstName { 
			get{ return _firstname; } 
			set { _firstname = value; RaisePropertyChanged(()=> FirstName); }
		}

		[JsonProperty(PropertyName = "lastName")]
		public string LastName { 
			get{ return _lastname; } 
			set { _lastname = value; RaisePropertyChanged(()=> LastName); }
		}

		[JsonProperty(PropertyName = "postalCode")]
		public string PostalCode { 
			get{ return _postalcode; }
			set { _postalcode = value; RaisePropertyChanged(()=> PostalCode); }
		}

		[JsonProperty(PropertyName = "keyCode")]
		public string KeyCode { 
			get{ return _keycode; }
			set 
			{
				_keycode = value;
				RaisePropertyChanged(() => KeyCode);
			}
		}

		/// <summary>
		/// The JSON key is "vinNo" while the property is Vin; renaming either side changes what the
		/// service receives.
		/// </summary>
		[JsonProperty(PropertyName = "vinNo")]
		public string Vin { 
			get { return _vin; }
			set { _vin = value; RaisePropertyChanged(()=> Vin); }
		}

		[JsonProperty(PropertyName = "notes")]
		public string Notes { 
			get{ return _notes; }
			set { _notes = value; RaisePropertyChanged(()=> Notes); }
		}

		[JsonProperty(PropertyName = "phone")]
		public string Phone { 
			get{ return _phone; }
			set { _phone = value; RaisePropertyChanged(()=> Phone); }
		}

		[JsonProperty(PropertyName = "email")]
		public string Email { 
			get{ return _email; }
			set { _email = value; RaisePropertyChanged(()=> Email); }
		}

        /// <summary>
        /// Sent as a plain JSON string under "image"; this class applies no encoding or size check.
        /// </summary>
        [JsonProperty(PropertyName = "image")]
        public string Image
        {
            get { return _image; }
            set { _image = value; RaisePropertyChanged(() => Image); }
        }
	}
}
