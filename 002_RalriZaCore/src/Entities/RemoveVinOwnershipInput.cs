/*
 * Request body with two JSON strings, "vinId" and "type". Each setter stores the value and then
 * raises a property change for binding.
 */
using System;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
    public class RemoveVinOwnershipInput : MvxNavigatingObject
    {
        public RemoveVinOwnershipInput() { }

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
        /// Type is free text: nothing here limits which values are accepted. A null value is
        /// written as JSON null under Newtonsoft.Json's default settings.
        /// </summary>
        string _type;
        [JsonProperty(PropertyName = "type")]
        public string Type
        {
            set
            {
                _type = value;

                RaisePropertyChanged(() => Type);
            }
            get
            {
                return _type;
            }
        }
    }
}
