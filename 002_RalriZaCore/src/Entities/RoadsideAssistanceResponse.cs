/*
 * Response wrapper whose JSON "contacts" object becomes the Contacts property. Replacing it raises
 * a change notification, and a missing field leaves it null.
 */
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
    public class RoadsideAssistanceResponse : EntityBase
    {
        public RoadsideAssistanceResponse() { }

        Contacts _contacts;
        [JsonProperty(PropertyName = "contacts")]
        public Contacts Contacts
        {
            set
            {
                _contacts = value;
                RaisePropertyChanged(() => Contacts);
            }
            get
            {
                return _contacts;
            }
        }
    }
}
