/*
 * Response holding a single JSON "status" string, with Status raising a property change on each
 * assignment.
 */
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
    public class RegistrationResponse : EntityBase
    {
        public RegistrationResponse() { }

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
