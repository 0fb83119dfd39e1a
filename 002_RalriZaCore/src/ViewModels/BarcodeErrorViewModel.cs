/*
 * Backs an error screen in the registration flow by exposing Resources strings for binding and
 * three commands. On start, and from either back command, it publishes a
 * CanNavRegistrationStep5Message with true. Both back commands also publish a
 * CanNavRegistrationStep7Message with true before closing, so GoBack and BottomCommand behave the
 * same. The customer support command opens ContactCustomerSupportViewModel without closing this
 * one.
 */
using System;
using RalriZa.Core.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace RalriZa.Core.ViewModels
{
	public class BarcodeErrorViewModel : ViewModelBase
	{
		private readonly IRegistrationService _registrationservice;
		private IMvxMessenger _messenger;

		public BarcodeErrorViewModel(IRegistrationService registrationservice, IMvxMessenger messenger)
		{
			_registrationservice = registrationservice;
			_messenger = messenger;
		}

		public override void Start()
		{
			base.Start();
			// The step 5 message goes out with true as soon as the screen starts, whichever
			// command is later used to leave it.
			_messenger.Publish<CanNavRegistrationStep5Message>(new CanNavRegistrationStep5Message(this, true));
		}

		public string registration {
			get { return Resources.registration; }
		}

		public string errorCaps {
			get { return Resources.error.ToUpper(); }
		}

		public string sorryBarcode {
			get { return Resources.sorryBarcode; }
		}

		public string sorryUnableInformation {
			get { return Resources.sorryUnableInformation; }
		}

		public string ifYouContinue {
			get { return Resources.ifYouContinue; }
		}

		public string customerSupportCaps {
			get { return Resources.customerSupportCaps; }
		}

		public string back {
			get { return Resources.back; }
		}

		private MvxCommand _goBack;
		public IMvxCommand GoBack
		{
			get {
				// The command is created on first access and then cached, so bindings that read
				// the property again get the same instance.
				_goBack = _goBack ?? new MvxCommand(() => {
					_messenger.Publish<CanNavRegistrationStep5Message>(new CanNavRegistrationStep5Message(this, true));
					_messenger.Publish<CanNavRegistrationStep7Message>(new CanNavRegistrationStep7Message(this, true));
					Close(this); 
				});
				return _goBack;
			}
		}

		private MvxCommand _backBottom;
		public IMvxCommand BottomCommand
		{
			get {
				_backBottom = _backBottom ?? new MvxCommand(() => {
					_messenger.Publish<CanNavRegistrationStep5Message>(new CanNavRegistrationStep5Message(this, true));
					_messenger.Publish<CanNavRegistrationStep7Message>(new CanNavRegistrationStep7Message(this, true));
					Close(this); 
				});
				return _backBottom;
			}
		}

		private MvxCommand _goCustomerSupport;
		public IMvxCommand GoCustomerSupport
		{
			get {
				_goCustomerSupport = _goCustomerSupport ?? new MvxCommand(() => ShowViewModel<ContactCustomerSupportViewModel>());
				return _goCustomerSupport;
			}
		}
	}
}
