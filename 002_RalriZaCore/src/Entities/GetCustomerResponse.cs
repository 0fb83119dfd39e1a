/*
 * Holds a customer response: Newtonsoft.Json fills UserList from the JSON "customer" array, and
 * each assignment to UserList raises a property change so bound views refresh.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace RalriZa.Core.Entities
{
    public class GetCustomerResponse : EntityBase
    {
        public GetCustomerResponse() { }

        ObservableCollection<User> _userlist;

        [JsonProperty(PropertyName="customer")]
        public ObservableCollection<User> UserList
        {
            set
            {
                _userlist = value;

                RaisePropertyChanged(() => UserList);            
            }
            get
            {
                return _userlist;
            }
        }
    }
}
