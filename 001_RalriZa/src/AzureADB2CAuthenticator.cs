/*
 * Lazily creates one process-wide authenticator whose OAuth settings come from Constants, with the
 * client ID decrypted and the token URL overridable from the ISettings store, and registers those
 * settings with MvvmCross. It also holds the current access and refresh tokens. Each token is
 * written to ISettings and copied into HelperBase.SocialMediaToken. Saving an access token then
 * broadcasts "Authenticated" through MessagingCenter. ISettings must already be registered with
 * Mvx before Initialize or Instance first runs.
 */
using System;

using Xamarin.Forms;

using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using FFImageLoading.Forms;
using RalriZa.Templates;
using RalriZa.Core.Services;
using MvvmCross.Platform;
using Cheesebaron.MvxPlugins.Settings.Interfaces;


namespace RalriZa
{
    public class AzureADB2CAuthenticator: App
    {
        /// <summary>
        /// Volatile so that a thread passing the unlocked null check sees a fully built instance,
        /// not one whose fields are still being set.
        /// </summary>
        static volatile AzureADB2CAuthenticator _Instance;
        static object _SyncRoot = new Object();
		NavigationPage _NavPage;
		string _Token;
		string _refreshtoken;
		Action<Object> _successfulloginaction;

        public AzureADB2CAuthenticator()
        {
        }
        public static void Initialize()
        {
            if (_Instance == null)
            {
                lock (_SyncRoot) // used to prevent thread access while instance object is null until declaration is complete
                {
                    if(_Instance == null) // done to check if it is null before persistent memory for _instance is void
                    {
                        // The instance is published only after OAuthSettings is set, so the outer
                        // null check never lets another thread read it while OAuthSettings is null.
                        var instance = new AzureADB2CAuthenticator();

                        string encrypted = Constants.ClientID;
						string ClientID = instance.DecryptClientID(encrypted);
                        instance.OAuthSettings = new OAuthSettings(ClientID,
                                                                    Constants.Scope,
                                                                    Constants.AuthorizeURL,
                                                                    Constants.RedirectURL,
                                                                    Constants.Parameter);
                        // A "TokenUrl" value stored in settings overrides the built-in
                        // Constants.TokenURL, which is used only when none is stored.
                        instance.OAuthSettings.TokenUrl = Mvx.Resolve<ISettings>().GetValue<string>("TokenUrl", Constants.TokenURL);

                        // IOAuthSettings can only be resolved from Mvx after this has run, so
                        // Instance or Initialize must come first.
                        Mvx.RegisterSingleton(typeof(IOAuthSettings), instance.OAuthSettings);
                        _Instance = instance;
                    }
                }
            }
        }

        public static AzureADB2CAuthenticator Instance
        {
            get
            {
                if (_Instance == null)
                {
                    // Racing callers are harmless here, because Initialize rechecks under the lock
                    // and builds at most one instance.
                    Initialize();
                }
                return _Instance;
            }
        }
        public OAuthSettings OAuthSettings { get; private set; }

        public Page GetMainPage()
        {
            HomeScreenPage page = new HomeScreenPage();
			// Each call replaces the kept navigation page with a fresh stack rooted at a new home
			// screen.
			_NavPage = new NavigationPage(page);
            return _NavPage;
        }

		public bool IsAuthenticated
		{
			get {
				// A null, empty or whitespace-only saved token reads as not authenticated.
				return !string.IsNullOrWhiteSpace(_Token);
			}
		}

		public string Token
		{
			get {
				return _Token;
			}
		}

		public string RefreshToken
		{
			get
			{
				return _refreshtoken;
			}
		}

		/// <summary>
		/// Saves the token.
		/// </summary>
		/// <param name="token">Token.</param>
		public void SaveToken (string token)
		{
            //set the token on our mvvmcross setup settings:
            bool saveToken = Mvx.Resolve<ISettings>().AddOrUpdateValue<string>("Token", token, true);
			// The field is set before the message below is sent, so subscribers reading Token or
			// IsAuthenticated see the new value.
			_Token = token;

			// Either save method may run first, so each creates the shared token holder if it does
			// not yet exist.
			if (HelperBase.SocialMediaToken == null)
				HelperBase.SocialMediaToken = new SocialMediaToken ();
			HelperBase.SocialMediaToken.Token = _Token;

			MessagingCenter.Send<AzureADB2CAuthenticator> (this, "Authenticated");
		}

		public void SaveRefreshToken(string refreshToken)
		{
            //set the token on our mvvmcross setup settings:
            bool saveRefreshToken = Mvx.Resolve<ISettings>().AddOrUpdateValue<string>("RefreshToken", refreshToken, true);
			_refreshtoken = refreshToken;

			if (HelperBase.SocialMediaToken == null)
				HelperBase.SocialMediaToken = new SocialMediaToken ();
			HelperBase.SocialMediaToken.RefreshToken = refreshToken;
        }


		/// <summary>
		/// Only stored here; nothing in this class invokes it.
		/// </summary>
		public Action<Object> SuccessfulLoginAction
		{
			get {
				return _successfulloginaction;
			}
			set {
				_successfulloginaction = value;
			}
		}
        private string DecryptClientID(string encrypted)
        {

            string seed = Constants.HK;
			// The key comes from Constants.HK, and the result becomes the client ID passed to
			// OAuthSettings.
			string decrypted = HelperBase.Decrypt64(encrypted, seed);

			return decrypted;

		}
    }
}
