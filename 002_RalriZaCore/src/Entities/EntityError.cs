/*
 * Bindable error record with an id, an error code and a description read from JSON. It formats
 * into one localized line for display.
 */
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.Entities
{
	public class EntityError : MvxNavigatingObject
	{
		private string _id;
		private string _error;
		private string _description;

		[JsonProperty(PropertyName="id")]
		public string Id{ 
			get{ return _id; }

			set { _id = value; RaisePropertyChanged(() => Id); }
		}

		[JsonProperty(PropertyName="error")]
		public string Error{ 
			get{ return _error; }

			set { _error = value; RaisePropertyChanged(() => Error); }
		}

		[JsonProperty(PropertyName="description")]
		public string Description{ 
			get{ return _description; }

			set { _description = value; RaisePropertyChanged(() => Description); }
		}

		/// <summary>
		/// With Id "42", Error "Timeout" and Description "Busy", the result is the Resources.error
		/// text followed by "( 42 ) : Timeout - Busy"; null fields become empty text.
		/// </summary>
		public override string ToString ()
		{
			return string.Format ("{0}( {1} ) : {2} - {3}", Resources.error, Id, Error, Description);
		}
	}
}
