/*
 * Reply to a customer-service request: a "status" string plus the "error" object inherited from
 * EntityBase.
 */
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.Entities
{
	public class CustomerServiceRequestResponse : EntityBase
	{
		private string _status;

		[JsonProperty(PropertyName = "status")]
		public string Status { 
			get {return _status; }
			set { _status = value; RaisePropertyChanged(()=> Status); }
		}
	}
}
