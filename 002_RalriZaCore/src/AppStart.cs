/*
 * Implements MvvmCross app start by showing the first view model. It uses the same decision as
 * App.Initialize, based on the saved "RegistrationComplete" flag and a non-empty HelperBase
 * social-media token. It sets HelperBase.SourceViewModel before each navigation and records
 * whether the user began at a login screen.
 */
using System;

using Acr.UserDialogs;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using RalriZa.Core.Helpers;
using RalriZa.Core.ViewModels;


namespace RalriZa.Core
{
    public class AppStart
		: MvxNavigatingObject, IMvxAppStart
    {
        public AppStart()
        {
        }
		/// <summary>
		/// False only when a token and a completed registration lead straight to
		/// HomeScreenViewModel; every other path through Start sets it to true.
		/// </summary>
		public bool StartedAtLogin { get; set; }

        #region IMvxAppStart implementation

        public void Start(object hint = null)
        {
			var settings = Mvx.Resolve<ISettings> ();
			bool registrationComplete = settings.GetValue<bool>("RegistrationComplete",false,false);
			var token = HelperBase.SocialMediaToken;
			if(token != null && !String.IsNullOrEmpty(token.Token))
			{
				if(registrationComplete) {
					StartedAtLogin = false;
					HelperBase.SourceViewModel = HelperBase.LoginSource.LoginViewModel;
					this.ShowViewModel<HomeScreenViewModel> ();
				}
				else {
					StartedAtLogin = true;
					// A token without a finished registration is discarded, so the login screen
					// opens with no token held.
					HelperBase.SocialMediaToken = null;
					HelperBase.SourceViewModel = HelperBase.LoginSource.LoginViewModel;
					this.ShowViewModel<LoginViewModel> ();
				}
			}else{
				StartedAtLogin = true;
				if(registrationComplete) {
					HelperBase.SourceViewModel = HelperBase.LoginSource.ReturningUserLoginViewModel;
					this.ShowViewModel<ReturningUserLoginViewModel> ();
				}
				else {
					HelperBase.SourceViewModel = HelperBase.LoginSource.LoginViewModel;
					this.ShowViewModel<LoginViewModel> ();
				}
			}
        }

        #endregion
    }
}
