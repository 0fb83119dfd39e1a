/*
 * Supplies the first registration screen with localized labels, a sign-in line whose app-name part
 * is bold, and commands that open other screens. Each command is created on first read and reused
 * after that. The Facebook command opens RegistrationStep2ViewModel, the Google one opens
 * ReturningUserLoginViewModel, and the LinkedIn and Microsoft ones open LinkedinViewModel and
 * MicrosoftViewModel. GoBack closes this view model.
 */
using System;
using MvvmCross.Core.ViewModels;
using Xamarin.Forms;
using Acr.UserDialogs;
using Debug = System.Diagnostics.Debug;
using Environment = System.Environment;
using Plugin.Connectivity;

namespace RalriZa.Core.ViewModels
{
    public class RegistrationStep1ViewModel : ViewModelBase
	{
		public RegistrationStep1ViewModel ()
		{
		}

		public override void Start ()
		{
			base.Start ();
		}

		public string back {
			get {
				return Resources.back;
			}
		}

		public string registration {
			get {
				return Resources.registration;
			}
		}

		public string registrationStep1 {
			get {
				return Resources.registrationStep1;
			}
		}

		FormattedString _logIntoRalriZa;
		public FormattedString logIntoRalriZa {
			get
			{
				// The built text is cached. Once the field holds a FormattedString whose ToString
				// is non-empty, later reads return it without rebuilding it.
				if(_logIntoRalriZa != null && !String.IsNullOrEmpty(_logIntoRalriZa.ToString()))
					return _logIntoRalriZa;
				
				//messy swap of text using logIntoRalriZa Resources file. If other languages are added, will probably
				//need to build out something better than this.

				string subVelrenia = Resources.ralriZa.Trim();
				string originalString = Resources.logIntoRalriZa;
				// If the resource text lacks Resources.ralriZa, index is -1 and the Substring
				// calls below throw.
				int index = originalString.IndexOf(subVelrenia);

				// An instance that was assigned but has empty text is reused, so the three spans
				// are appended to that instance rather than to a new one.
				_logIntoRalriZa = _logIntoRalriZa ?? new FormattedString ();
				int subVelreniaLength = subVelrenia.Length;

				_logIntoRalriZa.Spans.Add ( new Span () { 
					Text = originalString.Substring(0, index)
				});
				_logIntoRalriZa.Spans.Add ( new Span () { 
					Text = originalString.Substring(index, subVelreniaLength), FontAttributes = FontAttributes.Bold
				});
				// The third span is everything after the name. For example, if the text were "Log
				// into RalriZa now" and the name "RalriZa", index is 9 and length 7. The spans are
				// then "Log into ", a bold "RalriZa", and Substring(16, 20 - 7 - 9 = 4), which is
				// " now".
				_logIntoRalriZa.Spans.Add ( new Span () { 
					Text = originalString.Substring(index + subVelreniaLength, originalString.Length - subVelreniaLength - index)
				});

				return _logIntoRalriZa;
			}
			set {
				// Change notification is raised only when a different instance is assigned; the
				// getter's lazy build raises none.
				if (_logIntoRalriZa != value) {
					_logIntoRalriZa = value;
					RaisePropertyChanged (() => logIntoRalriZa); 
				}
			}
		}

		public string facebook {
			get {
				return Resources.facebook;
			}
		}

		public string google {
			get {
				return Resources.google;
			}
		}

		public string linkedin {
			get {
				return Resources.linkedin;
			}
		}

		public string microsoft {
			get {
				return Resources.microsoft;
			}
		}

		MvxCommand _goBack;
		public IMvxCommand GoBack {
			get {
				// Kept in the field after first read, so every binding gets the same command
				// instance.
				_goBack = _goBack ?? new MvxCommand (() => {
					Close(this);
				});
				return _goBack;
			}
		}

		MvxCommand _goFacebook;
		public IMvxCommand GoFacebook {
			get {
				_goFacebook = _goFacebook ?? new MvxCommand (() => {
					ShowViewModel<RegistrationStep2ViewModel> ();
				});
				return _goFacebook;
			}
		}

		MvxCommand _goGoogle;
		public IMvxCommand GoGoogle {
			get {
				_goGoogle = _goGoogle ?? new MvxCommand (() => {
					ShowViewModel<ReturningUserLoginViewModel>();
				});
				return _goGoogle;
			}
		}

		MvxCommand _goLinkedin;
		public IMvxCommand GoLinkedin {
			get {
				_goLinkedin = _goLinkedin ?? new MvxCommand (() => {
					ShowViewModel<LinkedinViewModel>();
				});
				return _goLinkedin;
			}
		}

		MvxCommand _goMicrosoft;
		public IMvxCommand GoMicrosoft {
			get {
				_goMicrosoft = _goMicrosoft ?? new MvxCommand (() => {
					ShowViewModel<MicrosoftViewModel>();
				});
				return _goMicrosoft;
			}
		}
    }
}
