/*
 * Reply to an add-vehicle request: a "status" string plus the "error" object inherited from
 * EntityBase.
 */
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
    public class AddVehicleResponse : EntityBase
    {
        private string _status;

        [JsonProperty(PropertyName = "status")]
        public string Status { 
			get{ return _status; } 
			set { _status = value; RaisePropertyChanged(()=> Status); }
		}
    }
}
