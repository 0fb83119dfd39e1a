/*
 * Shows a thank-you screen with the case reference number handed over by the customer service.
 * Start copies CaseID from the service and then clears it there, so each reference is shown by one
 * screen only, and a later visit without a new case gets null. Text comes from Resources, with
 * beInTouch built as formatted text in which one phrase is bold. The single command closes the
 * view model.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using RalriZa.Core.Services;
using System;
using Xamarin.Forms;

namespace RalriZa.Core.ViewModels
{
    public class ThankYouViewModel : ViewModelBase
    {
        readonly ICustomerService _customerservice;

        string _caseID;

        FormattedString _beInTouch;

        MvxCommand _goBack;
	
		public ThankYouViewModel (ICustomerService customerservice)
		{
            _customerservice = customerservice;
		}

        public override void Start()
        {
            base.Start();
            GetCaseID();
        }

        void GetCaseID()
        {
            CaseID = _customerservice.CaseID;
            // Clearing after the copy consumes the value; swapping the two lines would lose it.
            _customerservice.CaseID = null;
        }

        #region bindable properties

        public string CaseID
        {
            get { return _caseID; }
            set {
                if (value != _caseID)
                {
                    _caseID = value;
                    RaisePropertyChanged(() => CaseID);
                }
            }
        }        
        #endregion

		#region language
		public string back
		{
            get { return Resources.back; }
		}

        public string emailConfirm
		{
            get { return Resources.emailConfirm; }
		}

        public string ok
		{
            get { return Resources.ok; }
		}

        public string customerSupport
		{
            get { return Resources.customerSupport; }
		}

        public string referenceNumber
		{
            // Adds a colon and space after the label, so "Reference" would become "Reference: ".
            get { return Resources.referenceNumber + ": "; }
		}

		public string pleaseRecord
		{
			get { return Resources.pleaseRecord;  }
		}
        public FormattedString beInTouch
        {
            get
            {
                // Built on first read and cached; later reads return the same object while its
                // text is non-empty, so the spans are not added a second time.
                if (_beInTouch != null && !string.IsNullOrEmpty(_beInTouch.ToString()))
                {
                    return _beInTouch;
                }
                string velrenia = Resources.velreniaCanada;
                string beintouch = Resources.beInTouch;
                // The bold part is the first occurrence of velreniaCanada in beInTouch; if it is
                // missing, i is -1 and Substring throws. With text "Hi ACME team" and "ACME", the
                // spans are "Hi ", bold "ACME" and " team".
                int i = beintouch.IndexOf(velrenia);
                _beInTouch = _beInTouch ?? new FormattedString();
                int velreniaLength = velrenia.Length;
                _beInTouch.Spans.Add(new Span { Text = beintouch.Substring(0, i) });
                _beInTouch.Spans.Add(new Span { Text = beintouch.Substring(i, velreniaLength), FontAttributes = FontAttributes.Bold });
                // This length equals the rest of the text after the bold phrase, so the last span
                // runs to the end.
                _beInTouch.Spans.Add(new Span { Text = beintouch.Substring(i + velreniaLength, beintouch.Length - velreniaLength - i) });
                return _beInTouch;
            }
        }

		#endregion

        #region commands
        public IMvxCommand BottomCommand
        {
            get
            {
                _goBack = _goBack ?? new MvxCommand(() =>
                                                                 {
                                                                    Close(this);
                                                                 });
                return _goBack;
            }
        }

        #endregion


    }
}
