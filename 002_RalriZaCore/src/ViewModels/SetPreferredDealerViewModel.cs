/*
 * Drives a dealer web page on which the user picks a preferred dealer. The view reports three
 * events through bindable flags: PageLoaded opens a loading dialog if the site has not loaded yet,
 * and SiteLoaded hides it. PageNavigated, once Url holds the address reached, copies every digit
 * of that address's query string into the dealer service's QueryStringId and closes. Start resets
 * the navigation and site flags, while GoBack publishes two messages and closes without setting a
 * dealer.
 */
using Acr.UserDialogs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Services;
using System;
using System.Text.RegularExpressions;

namespace RalriZa.Core.ViewModels
{
    public class SetPreferredDealerViewModel : ViewModelBase
    {
        IUserDialogs _dialogservice;
        private IMvxMessenger _messenger;
        readonly IDealerService _dealerservice;
        private bool _siteloaded;
        bool _pageloaded;
        bool _showingloadingdialog;
        bool _pagenavigated;
        string _url;
        MvxCommand _goBack;
	
		public SetPreferredDealerViewModel (IDealerService dealerservice, IMvxMessenger messenger)
        {
            _dealerservice = dealerservice;
            
            _dialogservice = UserDialogs.Instance;
            _messenger = messenger;
        }

        public override void Start()
        {
            base.Start();

            // Setting these to false runs both setters but triggers neither the close nor the
            // dialog hide.
            PageNavigated = false;
            SiteLoaded = false;
        }

        #region bindable properties
        public bool SiteLoaded
        {
            get { return _siteloaded; }
            set
            {
                _siteloaded = value;
                RaisePropertyChanged(() => SiteLoaded);

                if (_siteloaded)
                {
                    _dialogservice.HideLoading();
                    ShowingLoadingDialog = false;
                }
            }
        }

        public bool PageLoaded
        {
            get { return _pageloaded; }
            set
            {
                _pageloaded = value;
                RaisePropertyChanged(() => PageLoaded);

                // If the site finished loading first, no dialog is opened, so nothing is left for
                // SiteLoaded to hide.
                if (_pageloaded && !SiteLoaded)
                {
                    _dialogservice.ShowLoading(string.Empty);
                    ShowingLoadingDialog = true;
                }
            }
        }

        public bool ShowingLoadingDialog
        {
            get { return _showingloadingdialog; }
            set
            {
                _showingloadingdialog = value;
                RaisePropertyChanged(() => ShowingLoadingDialog);
            }
        }

        public bool PageNavigated
        {
            get { return _pagenavigated; }
            set
            {
                _pagenavigated = value;
                RaisePropertyChanged(() => PageNavigated);

                // Url must already be set and absolute by this point, since the Uri constructor
                // throws on a relative or malformed address.
                if (_pagenavigated && !string.IsNullOrWhiteSpace(Url))
                {
                    var example = new Uri(Url);

                    // All digits of the query are joined into one string: "?id=12&page=3" gives
                    // "123".
                    _dealerservice.QueryStringId = RemoveNonNumeric(example.Query);

                    Close(this);
                }
            }
        }

        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                RaisePropertyChanged(() => Url);
            }
        }
        #endregion

        #region commands
        public IMvxCommand GoBack
        {
            get
            {
                _goBack = _goBack ?? new MvxCommand(() =>
                                                    {
                                                        _messenger.Publish<CanNavSetPreferredDealerPageMessage>(new CanNavSetPreferredDealerPageMessage(this, true));
                                                        _messenger.Publish<CanSetPreferredSalesDealerMessage>(new CanSetPreferredSalesDealerMessage(this, true));
                                                        Close(this);
                                                    });
                return _goBack;
            }
        }
        #endregion

        #region language
        public string back
        {
            get { return Resources.back; }
        }

        public string link
        {
            // Fixed page address, not taken from Resources.
            get { return "http://m.dealer-portal.example/WebPage.aspx?WebSiteID=282&WebPageID=4776&Chromeless=Y"; }
        }

        #endregion
        #region helper methods

        string RemoveNonNumeric(string number)
        {
            return Regex.Replace(number, "[^0-9]", string.Empty);
        }
        #endregion
    }
}
