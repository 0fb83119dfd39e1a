/*
 * Base for service replies that deserializes an optional "error" object. The property stays null
 * when the reply has no such key.
 */
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.Entities
{
	public class EntityBase : MvxNavigatingObject
	{
		private EntityError _error;

		[JsonProperty(PropertyName="error")]
		public EntityError Error{ 
			get{ return _error; }

			set { _error = value; RaisePropertyChanged(() => Error); }
		}          
	}
}
