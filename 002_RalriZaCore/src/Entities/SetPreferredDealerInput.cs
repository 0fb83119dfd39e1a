/*
 * A bindable request body that pairs a vehicle's vinId with a servicing dealer id and a sales
 * dealer id. Each setter raises a change notice, so bound views follow edits.
 */
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
	public class SetPreferredDealerInput : MvxNavigatingObject
	{
		string _vinid;
		string _servicingdealerid;
		string _salesdealerid;

		public SetPreferredDealerInput()
		{
		}

		/// <summary>
		/// The JsonProperty names set the camel-case keys that are serialized, whatever the C#
		/// property names are.
		/// </summary>
		[JsonProperty(PropertyName = "vinId")]
		public string VinId {
			get{ return _vinid; }
			set { _vinid = value; RaisePropertyChanged (()=>VinId); }
		}

		[JsonProperty(PropertyName = "servicingDealerId")]
		public string ServicingDealerId {
			get{ return _servicingdealerid; }
			set { _servicingdealerid = value; RaisePropertyChanged (()=>ServicingDealerId); }
		}

		[JsonProperty(PropertyName = "salesDealerId")]
		public string SalesDealerId {
			get{ return _salesdealerid; }
			set { _salesdealerid = value; RaisePropertyChanged (()=>SalesDealerId); }
		}
	}
}
