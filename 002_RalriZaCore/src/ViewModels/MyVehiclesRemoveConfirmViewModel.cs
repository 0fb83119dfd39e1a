/*
 * Backs a confirmation screen for removing a vehicle, reading the current vehicle and vehicle list
 * from the injected vehicle service. Two switch properties are kept as opposites of each other,
 * and Start selects the "no longer own" option. BottomCommand stores that choice on the shared
 * service and then opens the follow-up confirmation view model. GoBack closes this view model, and
 * the string properties expose localized resource text for binding.
 */
using System;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Services;
using RalriZa.Core.Entities;
using System.Linq.Expressions;

using Xamarin.Forms;

namespace RalriZa.Core.ViewModels
{
	public class MyVehiclesRemoveConfirmViewModel : ViewModelBase
	{
		private readonly IVehicleService _vehicleservice;
		/// <summary>
		/// After any assignment through either switch property, these two fields hold opposite
		/// values; before Start both are false.
		/// </summary>
		private bool _inolongerswitch;
		private bool _istillownswitch;
		private MvxCommand _cancelVehicleRemove;
		private MvxCommand _confirmVehicleRemove;

		public MyVehiclesRemoveConfirmViewModel(IVehicleService vehicleservice)
		{
			_vehicleservice = vehicleservice;
		}

		public override void Start()
		{
			base.Start();
			// Going through the setter also clears IStillOwnSwitch, so the screen starts with
			// exactly one option chosen.
			INoLongerSwitch = true;
		}

		public bool INoLongerSwitch
		{
			get { return _inolongerswitch; }
			set { 
				// The field is set before the other switch is changed, so the nested setter sees
				// the new value and takes neither branch. Example: setting true while
				// IStillOwnSwitch is true sets it false, and its setter finds INoLongerSwitch
				// already true and stops.
				_inolongerswitch = value;
				if (value && IStillOwnSwitch) {
					IStillOwnSwitch = false;
					RaisePropertyChanged(() => IStillOwnSwitch); 
				} else if (!value && !IStillOwnSwitch) {
					IStillOwnSwitch = true;
					RaisePropertyChanged(() => IStillOwnSwitch); 
				}
				RaisePropertyChanged(() => INoLongerSwitch); 
			}
		}

		public bool IStillOwnSwitch
		{
			get { return _istillownswitch;}
			set { 
				_istillownswitch = value;
				if (value && INoLongerSwitch)
				{
					INoLongerSwitch = false;
					RaisePropertyChanged(() => INoLongerSwitch); 
				}
				else if (!value && !INoLongerSwitch)
				{
					INoLongerSwitch = true;
					RaisePropertyChanged(() => INoLongerSwitch); 
				}
				RaisePropertyChanged(() => IStillOwnSwitch); 
			}
		}

		public bool MoreThanOneVehicle
		{
			get
			{
				// A null list is reported as not having more than one vehicle.
				if (_vehicleservice.VehicleList != null)
				{
					return _vehicleservice.VehicleList.Count > 1;
				}
				else
				{
					return false;
				}
			}
		}

		public string VehicleName
		{
			get
			{
				if (_vehicleservice.Vehicle != null)
				{
					return _vehicleservice.Vehicle.Name;
				}
				else
				{
					return null;
				}
			}
		}

		public FormattedString areYouSure
		{
			get
			{
				var str = new FormattedString();
				str.Spans.Add(new Span { Text = Resources.areYouSureRemove});
				// The vehicle name is shown in bold between two resource strings, and the
				// following " " span separates it from the trailing text.
				str.Spans.Add(new Span { Text = _vehicleservice.Vehicle.Name, FontAttributes = FontAttributes.Bold });
				str.Spans.Add(new Span { Text = " " });
				str.Spans.Add(new Span { Text = Resources.fromYour});
				return str;
			}
		}

		public string cancel { get { return Resources.cancel; }}
		public string back { get { return Resources.back; }}
		public string removeVehicle { get { return Resources.removeVehicle; }}
		public string areYouSureRemove { get { return Resources.areYouSureRemove; }}
		public string fromYour { get { return Resources.fromYour; }}
		public string ifSo { get { return Resources.ifSo; }}
		public string iNoLonger { get { return Resources.iNoLonger; }}
		public string iStillOwn { get { return Resources.iStillOwn; }}
		public string remove { get { return Resources.remove; }}

		public IMvxCommand GoBack
		{
			get
			{
				// The command is built on first read and the same instance is returned afterwards.
				_cancelVehicleRemove = _cancelVehicleRemove ?? new MvxCommand(() => Close(this));
				return _cancelVehicleRemove;
			}
		}

		public IMvxCommand BottomCommand
		{
			get
			{
				_confirmVehicleRemove = _confirmVehicleRemove ?? new MvxCommand(() => 
					{
						// Only this switch is stored, since the other is always its opposite. It
						// is written to the shared service before navigating so the next view
						// model can read it.
						_vehicleservice.SelectedNoLongerOwn = INoLongerSwitch;
						ShowViewModel<MyVehiclesRemoveAreYouSureViewModel>();
					});
				return _confirmVehicleRemove;
			}
		}

	}
}
