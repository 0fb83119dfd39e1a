/*
 * A bindable request body with the keys vin, content and contentType, each backed by a field and
 * raising a change notice when set.
 */
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.Entities
{
	public class UploadVehicleImageInput : MvxNavigatingObject
	{
		string _vin;
		string _content;
		string _contentType;

		public UploadVehicleImageInput ()
		{
		}

		[JsonProperty (PropertyName = "vin")]
		public string Vin {
			get{ return _vin; }
			set { _vin = value; RaisePropertyChanged (()=>Vin); }
		}

		/// <summary>
		/// Content is held as a plain string, so any binary payload must already be encoded to text
		/// by the caller.
		/// </summary>
		[JsonProperty (PropertyName = "content")]
		public string Content {
			get{ return _content; }
			set { _content = value; RaisePropertyChanged (()=>Content); }
		}

		[JsonProperty (PropertyName = "contentType")]
		public string ContentType {
			get{ return _contentType; }
			set { _contentType = value; RaisePropertyChanged (()=>ContentType); }
		}
	}
}
