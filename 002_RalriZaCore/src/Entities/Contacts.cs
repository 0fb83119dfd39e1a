/*
 * Bindable pair of contact strings mapped to the JSON keys "contactA" and "contactB". Each setter
 * raises PropertyChanged, so bound views refresh after assignment or deserialization.
 */
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.Entities
{
	public class Contacts : MvxNavigatingObject
	{
		private string _contacta;
		private string _contactb;

		[JsonProperty(PropertyName = "contactA")]
		public string ContactA { 
			get{ return _contacta; } 
			set { _contacta = value; RaisePropertyChanged(()=> ContactA); }
		}

		[JsonProperty(PropertyName = "contactB")]
		public string ContactB { 
			get{ return _contactb; } 
			set { _contactb = value; RaisePropertyChanged(()=> ContactB); }
		}
	}
}
