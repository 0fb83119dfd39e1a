/*
 * Reply carrying a list of dealers under the JSON key "dealer", plus the inherited error.
 * DealerList stays null when that key is absent.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
    public class DealerResponse : EntityBase
    {
        private ObservableCollection<Dealer> _dealerlist;

        [JsonProperty(PropertyName = "dealer")]
        public ObservableCollection<Dealer> DealerList { 
			get{ return _dealerlist; } 
			set { _dealerlist = value; RaisePropertyChanged(()=> DealerList); }
		}

    }
}
