/*
 * Response wrapper mapping the JSON "recall" array to RecallList. Assigning a new collection
 * raises a property change, and each Recall raises changes for its own fields.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace RalriZa.Core.Entities
{
    public class RecallResponse : EntityBase
    {
        public RecallResponse() { }

        ObservableCollection<Recall> _recalllist;
        [JsonProperty(PropertyName = "recall")]
        public ObservableCollection<Recall> RecallList
        {
            set
            {
                _recalllist = value;

                RaisePropertyChanged(() => RecallList);
            }
            get
            {
                return _recalllist;
            }
        }
    }
}
