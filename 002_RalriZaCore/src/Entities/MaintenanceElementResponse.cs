/*
 * Response wrapper whose JSON "schedule" object becomes Schedule; assigning it raises a property
 * change through the inherited RaisePropertyChanged.
 */
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
    public class MaintenanceElementResponse : EntityBase
    {
        public MaintenanceElementResponse() { }

        Schedule _schedule;

        [JsonProperty(PropertyName = "schedule")]
        public Schedule Schedule
        {
            set
            {
                _schedule = value;

                RaisePropertyChanged(() => Schedule);
            }
            get
            {
                return _schedule;
            }
        }

    }
}
