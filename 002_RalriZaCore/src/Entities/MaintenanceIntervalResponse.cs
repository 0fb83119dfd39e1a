/*
 * Response wrapper that receives the JSON "intervals" array as an observable list of
 * ServiceInterval entries. Replacing the list raises a change for Intervals, while adding or
 * removing items raises the collection's own events.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace RalriZa.Core.Entities
{
    public class MaintenanceIntervalResponse : EntityBase
    {
        public MaintenanceIntervalResponse() { }

        ObservableCollection<ServiceInterval> _intervals;

        [JsonProperty(PropertyName="intervals")]
        public ObservableCollection<ServiceInterval> Intervals
        {
            set
            {
                _intervals = value;

                RaisePropertyChanged(() => Intervals);
            }
            get
            {
                return _intervals;
            }
        }
    }
}
