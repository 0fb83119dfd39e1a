/*
 * Base class for the app's view models. On Android, its constructor brings the app culture in line
 * with the device locale. After every raised property change, it refreshes CanExecute on each
 * command property. The constructor compares the first two letters of the device locale with the
 * stored system language. When they differ, it sets a new culture and alerts the user that the
 * language changed. InterceptRaisePropertyChanged calls NotifyCommands before the base handling,
 * so command states follow any property change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MvvmCross.Core.ViewModels;
using RestSharp;
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.File;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using System.Reflection;
using System.Runtime.CompilerServices;
using RalriZa.Core.Services ;
using Acr.UserDialogs;
using RalriZa.Core.Helpers;
using RalriZa.Core.Entities;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using Cirrious.MvvmCross.Plugins.PictureChooser;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System.Net.Http;
using Acr.DeviceInfo;
using MvvmCross.Platform;

namespace RalriZa.Core.ViewModels
{
    public class ViewModelBase : MvxViewModel
    {
        public ViewModelBase()
        {

            if (Device.OS == TargetPlatform.Android)
            {
                var _appInfo = Mvx.Resolve<IApp>();
                // Takes the two-letter language prefix, for example "fr-FR" gives "fr"; this needs
                // LocaleString to have at least two characters.
                var dCulture = _appInfo.LocaleString.Substring(0, 2);
                var settingCulture = RalriZa.Core.Helpers.Constants.SystemLanguage();

                if (dCulture != settingCulture)
                {
                    var c = new System.Globalization.CultureInfo(_appInfo.LocaleString);
                    // Any French device locale is replaced by fr-CA, so "fr-FR" and "fr-BE" both
                    // end up as fr-CA.
                    if (dCulture.StartsWith("fr"))
                        c = new System.Globalization.CultureInfo("fr-CA");
                
                    HelperBase.SetCulture(c);
                    var _dialogService = Mvx.Resolve<IUserDialogs>();
                    _dialogService.Alert(Resources.languageChangedMessage);           
                }
            }

        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            // Every property change, in any subclass, runs the reflection scan in NotifyCommands.
            NotifyCommands();
            return base.InterceptRaisePropertyChanged(changedArgs);
        }

        private MvxCommand _showsyncviewmodel;
        public MvxCommand ShowHomeViewModel
        {
            get
            {
                _showsyncviewmodel = _showsyncviewmodel ?? new MvxCommand(() => this.ShowViewModel<HomeScreenViewModel>());
                return _showsyncviewmodel;
            }
        }
        public void NotifyCommands()
        {
            // Matches only properties whose declared type is exactly MvxCommand. Properties typed
            // MvxCommand<string> or IMvxCommand, such as GoHomeCommand, GoBack or BottomCommand,
            // are skipped.
            var properties = GetType().GetRuntimeProperties().Where(p => p.PropertyType==typeof(MvxCommand)).ToList();
            foreach (var prop in properties)
            {
                // Reading the property runs its getter, which for the lazy commands here creates
                // the command on first call.
                MvxCommand comm = (MvxCommand)prop.GetValue(this) as MvxCommand;
                if (comm != null)
                {
                    // Marshalled to the main thread so that bound controls update their enabled
                    // state on the UI thread.
                    this.InvokeOnMainThread(() => { comm.RaiseCanExecuteChanged(); });
                }
            }
        }
    }
}
