/*
 * Bindable recall record filled from JSON fields prefixed "recall", plus dateCompleted and
 * dealerService. StartDate stays as the raw string. Date parses it on every read, and
 * FormattedStartDate formats that parse for display, so both depend on StartDate holding text that
 * Convert.ToDateTime accepts. RecallCode joins a localized label with Code.
 */
using System;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
    public class Recall : MvxNavigatingObject
    {
        public Recall() { }

        string _code;

        [JsonProperty(PropertyName = "recallCode")]
        public string Code
        {
            set
            {
                _code = value;

                RaisePropertyChanged(() => Code);
            }
            get
            {
                return _code;
            }
        }

        string _description;

        [JsonProperty(PropertyName = "recallDescription")]
        public string Description
        {
            set
            {
                _description = value;

                RaisePropertyChanged(() => Description);            
            }
            get
            {
                return _description;
            }
        }

        string _startdate;

        [JsonProperty(PropertyName = "recallStartDate")]
        public string StartDate
        {
            set
            {
                _startdate = value;

                RaisePropertyChanged(() => StartDate);
            }
            get
            {
                return _startdate;
            }
        }

        string _status;

        [JsonProperty(PropertyName="recallStatus")]
        public string Status
        {
            set
            {
                _status = value;

                RaisePropertyChanged(() => Status);
            }
            get
            {
                return _status;
            }
        }

        string _datecompleted;

        [JsonProperty(PropertyName = "dateCompleted")]
        public string DateCompleted
        {
            set
            {
                _datecompleted = value;

                RaisePropertyChanged(() => DateCompleted);            
            }
            get
            {
                return _datecompleted;
            }
        }

        string _dealerservice;
        [JsonProperty(PropertyName = "dealerService")]
        public string DealerService
        {
            set
            {
                _dealerservice = value;

                RaisePropertyChanged(() => DealerService);
            }
            get
            {
                return _dealerservice;
            }
        }

        [JsonIgnore]
        public string RecallCode
        {
            get
            {
                // A null Code leaves just the label, a colon and a space, because string
                // concatenation treats null as empty.
                return Resources.recallCodeCaps + ": " + Code;
            }
        }

        /// <summary>
        /// Has no JsonIgnore, so serializing a Recall evaluates this getter too.
        /// </summary>
        public DateTime Date
        {
            get
            {
                // Parses with the current culture. A null StartDate gives DateTime.MinValue, and
                // unparseable text throws FormatException.
                return Convert.ToDateTime(StartDate);
            }
        }

        string _formattedstartdate;
        [JsonIgnore]
        public string FormattedStartDate
        {
            get
            {
                // Recomputed from Date on every read, giving the full month name, a two-digit day
                // and a four-digit year. A value assigned through the setter is replaced at the
                // next read.
                _formattedstartdate = Date.ToString("MMMM dd, yyyy");

                return _formattedstartdate;
            }
            set
            {
                _formattedstartdate = value;

                RaisePropertyChanged(() => FormattedStartDate);
            }
        }

    }
}
