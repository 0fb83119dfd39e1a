/*
 * Response wrapper that maps the JSON "manuals" array to an ObservableCollection of OwnersManual
 * items, each of which carries its own view and share commands.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace RalriZa.Core.Entities
{
    public class OwnerManualResponse : EntityBase
    {
        public OwnerManualResponse() { }

        ObservableCollection<OwnersManual> _manuals;

        [JsonProperty(PropertyName="manuals")]
        public ObservableCollection<OwnersManual> Manuals
        {
            set
            {
                _manuals = value;

                RaisePropertyChanged(() => Manuals);            
            }
            get
            {
                return _manuals;
            }
        }
    }
}
