/*
 * Backs a login screen: it exposes three localized strings for binding and a command that opens
 * RegistrationOverviewViewModel, while the injected vehicle service is only stored.
 */
using MvvmCross.Core.ViewModels;
using RalriZa.Core.Messages;
using Acr.UserDialogs;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Services;

namespace RalriZa.Core.ViewModels
{
	public class LoginViewModel : ViewModelBase
	{
		readonly IVehicleService _vehicleservice;

		public LoginViewModel(IVehicleService vehicleservice)
		{
			_vehicleservice = vehicleservice;
		}

		public override async void Start()
		{
			base.Start();
		}

        #region Lang Properties

		public string login { get { return Resources.login; } }
		public string register { get { return Resources.register; } }
		public string logInSpace { get { return Resources.logInSpace; } }

		#endregion

		#region LoginCommand

		MvxCommand _goLogIn;
		public IMvxCommand GoLogIn
		{
			get
			{
				// The command is created on the first read and cached in the field, so every later
				// read and every binding gets the same instance.
				_goLogIn = _goLogIn ?? new MvxCommand(() => 
				{
					ShowViewModel<RegistrationOverviewViewModel>();
				});
				return _goLogIn;
			}
		}

		#endregion
        
	}
}
