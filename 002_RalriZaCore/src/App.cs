/*
 * Sets up the MvvmCross application. It switches the resource culture to fr-CA when the device UI
 * culture name contains "fr", and registers services, repositories and the dialog service in the
 * IoC container. It makes sure a random key is stored in settings, then picks the first view
 * model. That choice depends on the saved registration flag and on whether HelperBase holds a
 * social-media token.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;

using Cheesebaron.MvxPlugins.Settings.Interfaces;
using Acr.UserDialogs;
using RalriZa.Core.Entities;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using RalriZa.Core.Helpers;
using RalriZa.Core.ViewModels;

namespace RalriZa.Core
{
    public class App
        : MvxApplication
    {
		/// <summary>
		/// Switches to fr-CA when the UI culture name contains "fr" or "Fr", so "fr-FR" or "fr-BE"
		/// both give fr-CA; for a name such as "en-US", Resources.Culture is left untouched.
		/// </summary>
		public App ()
		{
			var trueculture = CultureInfo.CurrentUICulture.Name.ToString ();
			if(trueculture.Contains("fr") || trueculture.Contains("Fr")) {
				var cultureInfo = new System.Globalization.CultureInfo("fr-CA");
				Resources.Culture = cultureInfo;
			}
		}
		
		/// <summary>
		/// Uses the same culture selection as the parameterless constructor, then stores the given
		/// device name on DeviceHelper.
		/// </summary>
		public App(string deviceName)
		{
			var trueculture = CultureInfo.CurrentUICulture.Name.ToString ();
			if(trueculture.Contains("fr") || trueculture.Contains("Fr"))
			{
			var cultureInfo = new System.Globalization.CultureInfo("fr-CA");
			Resources.Culture = cultureInfo;
			}
			DeviceHelper.DeviceName = deviceName;
		}

		#pragma warning disable 0168
        public override async void Initialize()
#pragma warning restore 0168
        {
			// Each creatable type whose name ends in "Service" is registered under its interfaces
			// as a lazy singleton: one instance is built on first resolve and shared afterwards.
			CreatableTypes()
				.EndingWith("Service")
				.AsInterfaces()
				.RegisterAsLazySingleton();

			CreatableTypes()
				.EndingWith("Repository")
				.AsInterfaces()
				.RegisterAsLazySingleton();

			// Registered by factory, so the container hands out UserDialogs.Instance and does not
			// build its own.
			Mvx.RegisterSingleton<IUserDialogs> (() => UserDialogs.Instance);

			RequestThrottle.Instance.MaxPendingRequests = 5;

            //App startup should occur here
			var settings = Mvx.Resolve<ISettings> ();
			// Because the default is empty, a missing key and an empty stored value both lead to
			// generating a new key below.
			var uniqueId = settings.GetValue<string>("CryptoKey", String.Empty, false);
			if (String.IsNullOrEmpty(uniqueId)) { 
				// 8 bytes from a cryptographic random source, written as 16 lower-case hex digits,
				// giving a 16-character key.
				var keyBytes = new byte[8];
				using (var random = RandomNumberGenerator.Create ()) {
					random.GetBytes (keyBytes);
				}
				uniqueId = BitConverter.ToString (keyBytes).Replace ("-",String.Empty).ToLowerInvariant ();
				// Storing the key means later launches reuse it rather than generating another.
				settings.AddOrUpdateValue("CryptoKey",uniqueId,false);
			}

			// With a non-empty token, a completed registration starts HomeScreenViewModel;
			// otherwise the token is cleared and LoginViewModel starts. With no token, a completed
			// registration starts ReturningUserLoginViewModel; otherwise LoginViewModel starts.
			bool registrationComplete = settings.GetValue<bool>("RegistrationComplete",false,false);
			var token = HelperBase.SocialMediaToken;
			if(token != null && !String.IsNullOrEmpty(token.Token)){
				if(registrationComplete) {
					HelperBase.SourceViewModel = HelperBase.LoginSource.LoginViewModel;
					this.RegisterAppStart<HomeScreenViewModel> ();
				}
				else {
					HelperBase.SocialMediaToken = null;
					HelperBase.SourceViewModel = HelperBase.LoginSource.LoginViewModel;
					this.RegisterAppStart<LoginViewModel> ();
				}
			}else{
				if(registrationComplete) {
					HelperBase.SourceViewModel = HelperBase.LoginSource.ReturningUserLoginViewModel;
					this.RegisterAppStart<ReturningUserLoginViewModel> ();
				}
				else {
					HelperBase.SourceViewModel = HelperBase.LoginSource.LoginViewModel;
					this.RegisterAppStart<LoginViewModel> ();
				}
			}


        }
    }
}
