/*
 * Shows a PDF whose path is read from the vehicle service's PDFFilePath, along with a localized
 * back label and a back command. Going back publishes a CanNavPDFPageMessage carrying true through
 * the messenger, then closes this view model.
 */
using MvvmCross.Core.ViewModels;
using Acr.UserDialogs;
using RalriZa.Core.Services;
using MvvmCross.Plugins.Messenger;

namespace RalriZa.Core.ViewModels
{
    public class PDFViewModel : ViewModelBase
	{
        private readonly IVehicleService _vehicleservice;
        private readonly IUserDialogs _dialogservice;
        private readonly IMvxMessenger _messenger;

		public PDFViewModel(IVehicleService vehicleservice, IMvxMessenger messenger)
        {
            _vehicleservice = vehicleservice;
            _dialogservice = UserDialogs.Instance;
            _messenger = messenger;
        }

        public override void Start()
        {
            base.Start();
        }

        public string PDFPath
        {
            get
            {
                // Read from the service on each get rather than cached, so a binding gets whatever
                // path the service holds at that moment.
                return _vehicleservice.PDFFilePath;
            }
        }

        public string back
        {
            get
            {
                return Resources.back;
            }
        }

        MvxCommand _goBack;
        public IMvxCommand GoBack
        {
            get
            {
                _goBack = _goBack ?? new MvxCommand(() =>
                    {
                        // The message is published before Close, so subscribers receive it while
                        // this view model is still open.
                        _messenger.Publish(new CanNavPDFPageMessage(this, true));
                        Close(this);
                    });

                return _goBack;
            }
        }
    }
}
