/*
 * Maintenance schedule deserialized from JSON as an "id" string and a "serviceItems" array of
 * ServiceItem entries. Both setters store the value and then raise a property change.
 */
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;
using System.Collections.ObjectModel;

namespace RalriZa.Core.Entities
{
    public class Schedule : MvxNavigatingObject
    {
        public Schedule() { }

        string _id;

        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            set
            {
                _id = value;

                RaisePropertyChanged(() => Id);
            }
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Stays null when the JSON has no "serviceItems" field, so code that iterates it must
        /// handle null.
        /// </summary>
        ObservableCollection<ServiceItem> _serviceitems;

        [JsonProperty(PropertyName="serviceItems")]
        public ObservableCollection<ServiceItem> ServiceItems
        {
            set
            {
                _serviceitems = value;

                RaisePropertyChanged(() => ServiceItems);
            }
            get
            {
                return _serviceitems;
            }
        }

    }
}
