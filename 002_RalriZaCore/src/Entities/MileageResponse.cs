/*
 * Response carrying a single JSON "status" string, raising a property change whenever Status is
 * assigned.
 */
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
    public class MileageResponse : EntityBase
    {
        public MileageResponse() { }

        string _status;

        [JsonProperty(PropertyName = "status")]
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
