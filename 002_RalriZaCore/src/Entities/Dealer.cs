/*
 * Bindable dealer record filled from JSON keys prefixed with "dealer", such as "dealerName" into
 * Name. It also holds two local preference flags that Json.NET never reads or writes. Setters
 * raise PropertyChanged so bound lists refresh.
 */
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.Entities
{
	public class Dealer : MvxNavigatingObject
	{
		private int _id;
		private string _name;
		private string _address;
		private string _salesphone;
		private string _servicephone;
		private bool _preferredservice;
		private bool _preferredsales;

		/// <summary>
		/// Read from "dealerId" as an integer; a non-numeric value makes Json.NET fail to
		/// deserialize the dealer.
		/// </summary>
		[JsonProperty(PropertyName = "dealerId")]
		public int Id { 
				get{ return _id; } 
				set { _id = value; RaisePropertyChanged(()=> Id); }
		}
			
		[JsonProperty(PropertyName = "dealerName")]
		public string Name { 
				get{ return _name; } 
				set { _name = value; RaisePropertyChanged(()=> Name); }
		}
		[JsonProperty(PropertyName = "dealerAddress")]
		public string Address { 
				get{ return _address; } 
				set { _address = value; RaisePropertyChanged(()=> Address); }
		}
		[JsonProperty(PropertyName = "dealerSalesPhone")]
		public string SalesPhone { 
				get{ return _salesphone; } 
				set { _salesphone = value; RaisePropertyChanged(()=> SalesPhone); }
		}
		[JsonProperty(PropertyName = "dealerServicePhone")]
		public string ServicePhone { 
				get{ return _servicephone; } 
				set { _servicephone = value; RaisePropertyChanged(()=> ServicePhone); }
		}

		/// <summary>
		/// Excluded from JSON, so after deserialization both preference flags stay false until app
		/// code sets them.
		/// </summary>
		[JsonIgnore]
		public bool PreferredService { 
				get{ return _preferredservice; } 
				set { _preferredservice = value; RaisePropertyChanged(()=> PreferredService); }
		}

		[JsonIgnore]
		public bool PreferredSales { 
				get{ return _preferredsales; } 
			  	set { _preferredsales = value; RaisePropertyChanged(()=> PreferredSales); }
		}
	}
}
