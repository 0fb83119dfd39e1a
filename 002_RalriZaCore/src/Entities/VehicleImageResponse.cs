/*
 * Holds one vehicle image deserialized from the JSON key "image" and raises a property-change
 * notification each time it is assigned.
 */
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
	public class VehicleImageResponse : EntityBase
	{
		private WebServiceImage _webserviceimage;

		public VehicleImageResponse ()
		{
		}

		[JsonProperty(PropertyName = "image")]
		public WebServiceImage WebServiceImage {
			set {
				_webserviceimage = value;
				RaisePropertyChanged(() => WebServiceImage);
			}
			get {
				return _webserviceimage;
			}
		}

	}
}
