/*
 * Reads the JSON object under "image" into a WebServiceImage, and raises a change notice when
 * Image is replaced.
 */
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
	public class UploadVehicleImageResponse : EntityBase
	{
		WebServiceImage _image;

		public UploadVehicleImageResponse ()
		{ }

		[JsonProperty(PropertyName = "image")]
		public WebServiceImage Image
		{
			get{ return _image; }
			set { _image = value; RaisePropertyChanged (()=>Image); }
		}
	}
}
