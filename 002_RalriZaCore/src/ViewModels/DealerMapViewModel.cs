/*
 * Shows a dealer web page by building an address from a dealer ID passed in through the shared
 * dealer service, and closes itself on request. Start takes the service's DealerID, then clears
 * it, so each ID is used by one opening only. PopulateDealerUrl then sets Url, whose change
 * notification updates the bound view.
 */
using MvvmCross.Core.ViewModels;
using RalriZa.Core.Services;
using MvvmCross.Plugins.Messenger;

namespace RalriZa.Core.ViewModels
{
    public class DealerMapViewModel:ViewModelBase
    {
        private readonly IDealerService _dealerservice;
        private IMvxMessenger _messenger;
        public override void Start()
        {
            base.Start();
            DealerID = _dealerservice.DealerID;
            // Clearing the shared value means a later opening with no new ID gets the base
            // address.
            _dealerservice.DealerID = null;
            PopulateDealerUrl();
        }
        public DealerMapViewModel(IDealerService dealerservice,IMvxMessenger messenger)
        {
            _dealerservice = dealerservice;
            _messenger = messenger;
        }

        private string _url;
        public string Url
        {
            get { return _url; }
            set { _url = value; RaisePropertyChanged(()=>Url); }
        }

        private string _dealerid;
        public string DealerID
        {
            get { return _dealerid; }
            set { _dealerid = value;RaisePropertyChanged(()=>DealerID); }
        }
        public string back { get { return Resources.back; } }
        private MvxCommand _goBack;

        public IMvxCommand GoBack
        {
            get
            {
                // The command is built on first read and the same instance is returned afterwards.
                _goBack = _goBack ?? new MvxCommand(() =>
                {
                    // Both messages carry this view model as sender and true, and are published
                    // before Close.
                    _messenger.Publish<CanNavDealerMapMessage>(new CanNavDealerMapMessage(this, true));
                    _messenger.Publish<CanGoPreferredSalesMapMessage>(new CanGoPreferredSalesMapMessage(this, true));
                    Close(this);
                });
                return _goBack;
            }
        }
        
        
        private void PopulateDealerUrl()
        {
            // A null, empty or whitespace ID gives the base address alone; otherwise the ID is
            // appended as a DealerID parameter, so ID 42 ends the address with &DealerID=42.
            if (!string.IsNullOrWhiteSpace(DealerID))
            {
                Url = string.Format("{0}&DealerID={1}", "http://m.dealer-site.example/WebPage.aspx?WebSiteID=282&WebPageID=15847&Chromeless=Y",DealerID);
            }
            else
            {
                Url = "http://m.dealer-site.example/WebPage.aspx?WebSiteID=282&WebPageID=15847&Chromeless=Y";
            }
        }
    }
}
