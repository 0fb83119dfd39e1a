/*
 * Decides where to navigate after an Azure AD B2C sign-in, and clears stored local data when a
 * different user has signed in. GoHomeCommand asks the customer service whether the user changed.
 * If so, it deletes vehicle data and the stored user, then checks registration, writes the result
 * to the "RegistrationComplete" setting and opens the home screen or registration step 2.
 * GoBackCommand returns to whichever login screen HelperBase.SourceViewModel names. Both commands
 * are created once, on first access, and then reused.
 */
using System;
using MvvmCross.Core.ViewModels;
using RalriZa.Core.Services;
using RalriZa.Core.Entities;
using Acr.UserDialogs;
using MvvmCross.Platform;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using System.Net.Http;
using MvvmCross.Platform.Plugins;
using RalriZa.Core.Helpers;
using static RalriZa.Core.Helpers.HelperBase;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace RalriZa.Core.ViewModels
{
    public class AzureADB2CAuthenticatorViewModel : ViewModelBase
	{
		private MvxCommand<string> _gohomecommand;
		public MvxCommand<string> GoHomeCommand
		{
			get {
				// The string argument passed to the command is not read anywhere in the body.
				_gohomecommand = _gohomecommand ?? new MvxCommand<string>(async (token) => {

					if (await _customerservice.HasUserChanged())
					{
						// Vehicle data is removed before the user record, and both are removed
						// before registration is checked again for the new user.
						await _vehicleservice.DeleteData();
						await _customerservice.DeleteUser();
						// The third argument of AddOrUpdateValue is passed as true in every call
						// in this file.
						if (await _customerservice.VerifyUserHasRegistered()){
							Mvx.Resolve<Cheesebaron.MvxPlugins.Settings.Interfaces.ISettings>().AddOrUpdateValue<bool>("RegistrationComplete", true, true);
							ShowViewModel<HomeScreenViewModel>();
						}
						else {
							Mvx.Resolve<Cheesebaron.MvxPlugins.Settings.Interfaces.ISettings>().AddOrUpdateValue<bool>("RegistrationComplete", false, true);
							ShowViewModel<RegistrationStep2ViewModel>();
						}
					}
					else if(SourceViewModel==LoginSource.ReturningUserLoginViewModel)
					{
	                    // A returning user whose identity did not change goes straight home, with
	                    // no registration check and no setting written.
	                    ShowViewModel<HomeScreenViewModel>();
					}
					else
					{
						if (await _customerservice.VerifyUserHasRegistered()){
							Mvx.Resolve<Cheesebaron.MvxPlugins.Settings.Interfaces.ISettings>().AddOrUpdateValue<bool>("RegistrationComplete", true, true);
							ShowViewModel<HomeScreenViewModel>();
						}
						else {
							// In this branch an unregistered user leaves "RegistrationComplete"
							// untouched, unlike the user-changed branch, which writes false.
							ShowViewModel<RegistrationStep2ViewModel>();
						}
	                }
	            });
				return _gohomecommand;
	        }
		}

		private MvxCommand<string> _gobackcommand;
		public MvxCommand<string> GoBackCommand
		{
			get {
				_gobackcommand = _gobackcommand ?? new MvxCommand<string>((token) => {
					if(HelperBase.SourceViewModel==LoginSource.ReturningUserLoginViewModel)
						ShowViewModel<ReturningUserLoginViewModel>();
					else
						ShowViewModel<LoginViewModel>();
				});
				return _gobackcommand;
			}
		}

		bool _isbusyloading;
		public bool IsBusyLoading
		{
			get { return _isbusyloading; }
			set { _isbusyloading = value; RaisePropertyChanged(() => IsBusyLoading); }
		}

		/// <summary>
		/// Both services are resolved from the Mvx container by the field initializers, which run
		/// before the constructor body.
		/// </summary>
		readonly ICustomerService _customerservice = Mvx.Resolve<ICustomerService>();
		readonly IVehicleService _vehicleservice = Mvx.Resolve<IVehicleService>();

		public AzureADB2CAuthenticatorViewModel ()
		{
			IsBusyLoading = true;
		}
    }
}
