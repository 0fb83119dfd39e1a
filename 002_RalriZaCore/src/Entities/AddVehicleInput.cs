/*
 * Bindable request body for adding a vehicle. Each setter stores the value and raises
 * PropertyChanged so bound views refresh. The JsonProperty names set the camel-case keys Json.NET
 * writes, so VinId is serialized as "vinId".
 */
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.Entities
{
	public class AddVehicleInput : MvxNavigatingObject
	{
		private string _vinid;
		private string _keycode;
		private string _firstname;
		private string _lastname;
		private string _postalcode;
        private bool _isRegistration;

		[JsonProperty(PropertyName = "vinId")]
		public string VinId { 
			get{ return _vinid; } 
			set { _vinid = value; RaisePropertyChanged(()=> VinId); }
		}

		[JsonProperty(PropertyName = "keyCode")]
		public string KeyCode { 
			get{ return _keycode; } 
			set { _keycode = value; RaisePropertyChanged(()=> KeyCode); }
		}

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

        /// <summary>
        /// Sent as a JSON boolean under "isRegistration"; it is false unless a caller sets it.
        /// </summary>
        [JsonProperty(PropertyName = "isRegistration")]
        public bool IsRegistration
        {
            get { return _isRegistration; }
            set { _isRegistration = value; RaisePropertyChanged(() => IsRegistration); }
        }
	}
}
