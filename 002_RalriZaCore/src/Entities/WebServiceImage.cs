/*
 * Bindable description of an image returned by a web service. Its location, last-modified value
 * and content type are each kept as the raw JSON string. Setters raise PropertyChanged for bound
 * views.
 */
using System;
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;

namespace RalriZa.Core.Entities
{
	public class WebServiceImage : MvxNavigatingObject
	{
		private string _uri;
		private string _lastmodified;
		private string _contenttype;

		[JsonProperty(PropertyName = "uri")]
		public string Uri { 
				get{ return _uri; } 
				set { _uri = value; RaisePropertyChanged(()=> Uri); }
		}
			
		/// <summary>
		/// Kept as text, so no date parsing happens on deserialization, and callers must parse it
		/// before comparing times.
		/// </summary>
		[JsonProperty(PropertyName = "lastModified")]
		public string LastModified { 
				get{ return _lastmodified; } 
				set { _lastmodified = value; RaisePropertyChanged(()=> LastModified); }
		}
			
		[JsonProperty(PropertyName = "contentType")]
		public string ContentType { 
				get{ return _contenttype; } 
				set { _contenttype = value; RaisePropertyChanged(()=> ContentType); }
		}
	}
}
