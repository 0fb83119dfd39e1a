/*
 * Wraps an ownership response: its JSON "vehicle" array deserializes into VehicleList, an
 * observable collection of Vehicle objects whose setter notifies bindings.
 */
using System.Collections.ObjectModel;

using MvvmCross.Core.ViewModels;

using RalriZa.Core.Entities;

using Newtonsoft.Json;

namespace RalriZa.Core.Entities
{
	public class VinOwnershipResponse : EntityBase
	{
		#region backing fields
		private ObservableCollection<Vehicle> _vehicle;
		#endregion

		#region local entity properties

		[JsonProperty(PropertyName = "vehicle")]
		public ObservableCollection<Vehicle> VehicleList
		{
			get{ return _vehicle; }
			set{ _vehicle = value; RaisePropertyChanged(() => VehicleList);}
		}
		#endregion
	}
}
