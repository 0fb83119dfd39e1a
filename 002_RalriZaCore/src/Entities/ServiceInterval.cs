/*
 * One maintenance interval entry from JSON, made of a numeric "interval" and its display "text".
 * Each setter stores the value and then raises a property change for binding.
 */
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
    public class ServiceInterval : MvxNavigatingObject
    {
        public ServiceInterval() { }

        /// <summary>
        /// Zero when the JSON omits "interval", since an int field defaults to 0.
        /// </summary>
        int _interval;

        [JsonProperty(PropertyName="interval")]
        public int Interval
        {
            set
            {
                _interval = value;

                RaisePropertyChanged(() => Interval);
            }
            get
            {
                return _interval;
            }
        }

        string _text;

        [JsonProperty(PropertyName="text")]
        public string Text
        {
            set
            {
                _text = value;

                RaisePropertyChanged(() => Text);
            }
            get
            {
                return _text;
            }
        }
    }
}
