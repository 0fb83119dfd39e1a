/*
 * Backs a sign-in provider selection screen. It exposes localized labels, a sentence with the app
 * name in bold built from resources, a back command that closes this view model, and one command
 * per provider. Facebook and Google both open HomeScreenViewModel, while Twitter, LinkedIn and
 * Microsoft open their own view models.
 */
using System;
using MvvmCross.Core.ViewModels;
using Acr.UserDialogs;
using MvvmCross.Platform;
using Plugin.Connectivity;
using MvvmCross.Plugins.Messenger;
using Xamarin.Forms;

namespace RalriZa.Core.ViewModels
{
	public class SelectLoginViewModel : ViewModelBase
	{
		FormattedString _logIntoRalriZa;

		public SelectLoginViewModel()
		{
		}

		public override void Start()
		{
			base.Start();
		}

		public FormattedString logIntoRalriZa 
		{
			get 
			{
				// The built text is cached and reused while its span text is non-empty; a cached
				// but empty instance falls through and receives new spans.
				if (_logIntoRalriZa != null && !String.IsNullOrEmpty(_logIntoRalriZa.ToString())) { return _logIntoRalriZa; }

				string ralriza = Resources.ralriZa.Trim();
				string txt = Resources.logIntoRalriZa;
				// Splits the sentence around the trimmed app name into plain, bold and plain
				// spans. For "Log into X now" with name "X", start is 9 and length is 1, giving
				// "Log into ", "X" and " now" (14 − 1 − 9 = 4 characters). The name must occur in
				// the sentence, since a start of −1 makes Substring throw.
				int start = txt.IndexOf(ralriza);
				int length = ralriza.Length;

				_logIntoRalriZa = _logIntoRalriZa ?? new FormattedString();
				_logIntoRalriZa.Spans.Add(new Span (){ Text = txt.Substring(0, start) });
				_logIntoRalriZa.Spans.Add(new Span (){ Text = txt.Substring(start, length), FontAttributes = FontAttributes.Bold });
				_logIntoRalriZa.Spans.Add(new Span (){ Text = txt.Substring(start + length, txt.Length - length - start) });

				return _logIntoRalriZa;
			}
			set
			{
				// Notifies only when a different instance is assigned.
				if (_logIntoRalriZa != value)
				{
					_logIntoRalriZa = value;
					RaisePropertyChanged(() => logIntoRalriZa);          
				}
			}
		}

		public string back { get { return Resources.back; } }
		public string login { get { return Resources.login; } }
		public string facebook { get { return Resources.facebook; } }
		public string google { get { return Resources.google; } }
		public string microsoft { get { return Resources.microsoft; } }
		public string linkedin { get { return Resources.linkedin; } }
		public string twitter { get { return Resources.twitter; } }

		#region Close MVX Command

		MvxCommand _goBack;
		public IMvxCommand GoBack
		{
			get
			{
				_goBack = _goBack ?? new MvxCommand(() => 
				{
					// Closes this view model, returning to the previous screen.
					Close(this);
				});
				return _goBack;
			}
		}

		#endregion

		MvxCommand _goFacebook;
		public IMvxCommand GoFacebook
		{
			get
			{
				_goFacebook = _goFacebook ?? new MvxCommand(() => 
				{
					ShowViewModel<HomeScreenViewModel>();
				});
				return _goFacebook;
			}
		}

		MvxCommand _goTwitter;
		public IMvxCommand GoTwitter
		{
			get
			{
				_goTwitter = _goTwitter ?? new MvxCommand(() => 
				{
				ShowViewModel<TwitterViewModel>();
				});
				return _goTwitter;
			}
		}

		MvxCommand _goGoogle;
		public IMvxCommand GoGoogle
		{
			get
			{
				_goGoogle = _goGoogle ?? new MvxCommand(() => 
				{
					ShowViewModel<HomeScreenViewModel>();
				});
				return _goGoogle;
			}
		}

		MvxCommand _goLinkedin;
		public IMvxCommand GoLinkedin
		{
			get
			{
				_goLinkedin = _goLinkedin ?? new MvxCommand(() => 
				{
				ShowViewModel<LinkedinViewModel>();
				});
				return _goLinkedin;
			}
		}

		MvxCommand _goMicrosoft;
		public IMvxCommand GoMicrosoft
		{
			get
			{
				_goMicrosoft = _goMicrosoft ?? new MvxCommand(() => 
				{
				ShowViewModel<MicrosoftViewModel>();
				});
				return _goMicrosoft;
			}

		}
	}
}
