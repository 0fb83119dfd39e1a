/*
 * A bindable record for one service entry, mapped to and from the JSON keys ServiceID, Interval,
 * Months and Elements. Each setter stores the value, then raises a change notice for that
 * property.
 */
using System.Collections.ObjectModel;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
	public class ServiceItem : MvxNavigatingObject
	{
		string _serviceid;
		int _interval;
		int _months;
		ObservableCollection<string> _elements;

		public ServiceItem()
		{
		}

		[JsonProperty(PropertyName="ServiceID")]
		public string ServiceId { 
			get{ return _serviceid; }
			set { _serviceid = value; RaisePropertyChanged (()=>ServiceId); }
		}

		[JsonProperty(PropertyName="Interval")]
		public int Interval { 
			get{ return _interval; }
			set { _interval = value; RaisePropertyChanged (()=>Interval); }
		}

		[JsonProperty(PropertyName="Months")]
		public int Months { 
			get{ return _months; }
			set { _months = value; RaisePropertyChanged (()=>Months); }
		}

		/// <summary>
		/// Replacing Elements raises a notice here, but adding to or removing from the current
		/// collection is reported only through the collection's own events.
		/// </summary>
		[JsonProperty(PropertyName="Elements")]
		public ObservableCollection<string> Elements { 
			get{ return _elements; }
			set { _elements = value; RaisePropertyChanged (()=>Elements); }
		}
	}
}
