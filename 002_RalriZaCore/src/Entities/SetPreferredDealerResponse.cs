/*
 * Reads the single JSON key "status" into a bindable Status property, which raises a change notice
 * when it is set.
 */
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
	public class SetPreferredDealerResponse : EntityBase
	{
		string _status;

		public SetPreferredDealerResponse()
		{
		}

		[JsonProperty (PropertyName = "status")]
		public string Status {
			get{ return _status; }
			set { _status = value; RaisePropertyChanged (()=>Status); }
		}
	}
}
