/*
 * Holds the list of salutation strings read from the JSON key "salutation", and raises a change
 * notice whenever the whole list is replaced.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace RalriZa.Core.Entities
{
	public class SalutationResponse : EntityBase
	{
		ObservableCollection<string> _salutationlist;

		public SalutationResponse ()
		{
		}

		[JsonProperty(PropertyName="salutation")]
		public ObservableCollection<string> SalutationList {
			get{ return _salutationlist; }
			set { _salutationlist = value; RaisePropertyChanged (()=>SalutationList); }
		} 
	}
}
