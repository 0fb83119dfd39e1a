/*
 * Request body for a mileage update, serialized as "vinId" and "mileage"; both setters store the
 * value and then raise a property change for binding.
 */
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
    public class MileageInput : MvxNavigatingObject
    {
        public MileageInput() {}

        string _vinid;
        [JsonProperty(PropertyName = "vinId")]
        public string VinId
        {
            set
            {
                _vinid = value;

                RaisePropertyChanged(() => VinId);
            }
            get
            {
                return _vinid;
            }
        }

        /// <summary>
        /// Defaults to 0 until it is set, and that 0 is serialized if Mileage is never assigned.
        /// </summary>
        int _mileage;
        [JsonProperty(PropertyName = "mileage")]
        public int Mileage
        {
            set
            {
                _mileage = value;

                RaisePropertyChanged(() => Mileage);
            }
            get
            {
                return _mileage;
            }
        }
    }
}
