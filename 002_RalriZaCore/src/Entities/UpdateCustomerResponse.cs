/*
 * Reads the JSON key "status" into Status, and raises a change notice on each assignment.
 */
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
	public class UpdateCustomerResponse : EntityBase
	{
		string _status;

		public UpdateCustomerResponse()
		{
		}

		[JsonProperty (PropertyName = "status")]
		public string Status {
			get{ return _status; }
			set { _status = value; RaisePropertyChanged (()=>Status); }
		}
	}
}
