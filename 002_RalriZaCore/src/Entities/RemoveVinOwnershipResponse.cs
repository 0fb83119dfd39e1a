/*
 * Response carrying one JSON "status" string. The setter does not compare old and new values, so
 * Status raises a property change on every assignment.
 */
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
    public class RemoveVinOwnershipResponse : EntityBase
    {
        public RemoveVinOwnershipResponse() { }

        string _status;
        [JsonProperty(PropertyName="status")]
        public string Status
        {
            set
            {
                _status = value;

                RaisePropertyChanged(() => Status);
            }
            get
            {
                return _status;
            }
        }
    }
}
