using System;
using System.Globalization;
using System.Resources;

namespace RalriZa.Core.Helpers
{
	/// <summary>
	/// Constants.
	/// </summary>
	public static class Constants
	{
		#region API Data

		/// <summary>
		/// The live API base UR.
		/// </summary>
		public const string APIBaseURL = "https://api.ownerportal.example/ownerapp/api";

		/// <summary>
		/// Gets the  API subscription key.
		/// </summary>
		/// <value>The  API subscription key.</value>
		public static string APISubscriptionKey {
			// A getter rather than a const, so other assemblies read this value at run time
			// instead of having it compiled into them.
			get {
				return "Romay4Os1x3FboTIeTaDzjpwrkIH97S0XMHpsFP9pAyCAcNhxUDn0w16iMa3hQak";
			}
		}

		/// <summary>
		/// The API subscription header.
		/// </summary>
		public const string APISubscriptionHeader = "Ocp-Apim-Subscription-Key";

		/// <summary>
		/// Gets the  client I.
		/// </summary>
		/// <value>The  client I.</value>
		public static string ClientID {
			get {
				return "obQjSYV+ZaJwBQtIQ3g3c5/9XDMltaKZwTfX23cc7MXBRpIwmTBFJ9J5VGg/BpvPIyT3MUkoOnHuuu0kDp3gtg==";
			}
		}

		/// <summary>
		/// The API authorization header.
		/// </summary>
		public const string ApiAuthorizationHeader = "Authorization";

		/// <summary>
		/// Gets the scope.
		/// </summary>
		/// <value>The scope.</value>
		public static string Scope { 
			get { 
				// offline_access asks the OpenID provider for a refresh token along with the ID
				// token.
				return "openid offline_access";
			}
		}

		/// <summary>
		/// Gets the authorize UR.
		/// </summary>
		/// <value>The authorize UR.</value>
		public static string AuthorizeURL { 
			get {
				// The authorization and token endpoints must name the same tenant.
				return "https://login.microsoftonline.com/YOUR_TENANT.onmicrosoft.com/oauth2/v2.0/authorize";
			}
		}

		/// <summary>
		/// Gets the redirect UR.
		/// </summary>
		/// <value>The redirect UR.</value>
		public static string RedirectURL {
			get {
				// The OAuth 2.0 out-of-band redirect URI, used by native clients that have no web
				// page to return to.
				return "urn:ietf:wg:oauth:2.0:oob";
			}
		}

		/// <summary>
		/// Gets the parameter.
		/// </summary>
		/// <value>The parameter.</value>
		public static string Parameter { 
			get {
				// The same policy name is repeated in the p= query of TokenURL, so change both
				// together.
				return "B2C_1_AllProviders";
			}
		}

		/// <summary>
		/// Gets the token UR.
		/// </summary>
		/// <value>The token UR.</value>
		public static string TokenURL { 
			get {
				return "https://login.microsoftonline.com/YOUR_TENANT.onmicrosoft.com/oauth2/v2.0/token?p=B2C_1_AllProviders";
			}
		}

		/// <summary>
		/// The data storage base URL.
		/// </summary>
		public const string DataStorageBaseURL = "RalriZa/Documents";
		#endregion

		#region Language
		/// <summary>
		/// Gets the system language.
		/// </summary>
		/// <returns>The system language.</returns>
		public static string SystemLanguage(){
		
			// Only the two-letter code is used, so "fr-CA" and "fr-FR" both give "fr".
			var lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

			// A culture set on Resources takes precedence over the device culture.
			if (Resources.Culture != null) {
				lang = Resources.Culture.TwoLetterISOLanguageName;
			}
				
			// Only French passes through, and any other code, such as "es", falls back to English.
			// The comparison is case-sensitive, so "Fr" would not match here.
			if (lang.Equals(LanguageFR)) {
				return lang;
			} 
			// Every path returns either "fr" or "en", which is the set of values sent in the
			// Accept-Language header.
			return LanguageEN;
		}

		/// <summary>
		/// The language API header.
		/// </summary>
		public const string LanguageAPIHeader = "Accept-Language";

		/// <summary>
		/// The language EN.
		/// </summary>
		public const string LanguageEN = "en";

		/// <summary>
		/// The language f.
		/// </summary>
		public const string LanguageFR = "fr";

		/// <summary>
		/// The default language, for data that has no version in the system language.
		/// </summary>
		public const string DefaultLanguage = LanguageEN;

		/// <summary>
		/// The language F rcap.
		/// </summary>
		public const string LanguageFRCap = "Fr";

		/// <summary>
		/// The English en.
		/// </summary>
		public const string EnglishEN = "English";

		/// <summary>
		/// The French en.
		/// </summary>
		public const string FrenchEN = "French";

		/// <summary>
		/// The English fr.
		/// </summary>
		public const string EnglishFR = "Anglais";

		/// <summary>
		/// The French fr.
		/// </summary>
		public const string FrenchFR = "Français";
		#endregion

		#region B2C

		/// <summary>
		/// Title English.
		/// </summary>
		public const string B2CTitleEn = "Sign in with your social account";

		/// <summary>
		/// Title French.
		/// </summary>
		public const string B2CTitleFr = "Connexion avec média social";
		#endregion

		#region Json Filenames

		/// <summary>
		/// The customer json.
		/// </summary>
		public const string CustomerJson = "customer.json";

		/// <summary>
		/// The vehicle list json.
		/// </summary>
		public const string VehicleListJson = "vehiclelist.json";

		/// <summary>
		/// The roadside assistance json.
		/// </summary>
		public const string RoadsideAssistanceJson = "roadsideassistancecontacts.json";

		/// <summary>
		/// The owners manuals vehicle list json.
		/// </summary>
		public const string OwnersManualsVehicleListJson = "ownersmanualsvehiclelist.json";

		/// <summary>
		/// The owners manual.
		/// </summary>
		public const string OwnersManual = "ownersmanual";

		/// <summary>
		/// The images vehicle list json.
		/// </summary>
		public const string ImagesVehicleListJson = "imagesvehiclelist.json";

		/// <summary>
		/// The image file path.
		/// </summary>
		public const string ImageFilePath = "vehicleimage";

		/// <summary>
		/// The default image path.
		/// </summary>
		public const string DefaultImagePath = "velrenia-default-image.jpg";

		/// <summary>
		/// The velrenia canada information.
		/// </summary>
		public const string VelreniaCanadaInformation = 
			"Example Motors Inc. 100 Sample Court\nSpringfield, ON A1A 1A1\n1-800-555-0100 www.ownerportal.example";

		/// <summary>
		/// Velrenia set dealer UR.
		/// </summary>
		public const string VelreniaSetDealerURL = "http://m.ownerportal.example/WebPage.aspx?WebSiteID=282&WebPageID=4776&Chromeless=Y";

		/// <summary>
		/// Velrenia dealer map UR.
		/// </summary>
		public const string VelreniaDealerMapURL = "http://m.ownerportal.example/WebPage.aspx?WebSiteID=282&WebPageID=15847&Chromeless=Y";

		/// <summary>
		/// Velrenia main website UR.
		/// </summary>
		public const string VelreniaMainWebsiteURL = "http://m.ownerportal.example/WebPage.aspx?WebSiteID=282";

		/// <summary>
		/// Velrenia twitter UR.
		/// </summary>
		public const string VelreniaTwitterURL = "http://www.twitter.com/example_motors";

		/// <summary>
		/// Velrenia facebook UR.
		/// </summary>
		public const string VelreniaFacebookURL = "http://www.facebook.com/ExampleMotors";

		/// <summary>
		/// The Province State dialog delimiter.
		/// </summary>
		public const string ProvinceOrStateDropDownDelimiter = "—————————";

		/// <summary>
		/// The customer support number.
		/// </summary>
		public const string CustomerSupportNumber = "1-800-555-0100";

		/// <summary>
		/// The max message length.
		/// </summary>
		public const int MaxMessageLength = 1000;

		/// <summary>
		/// The FormerlyOwned button opacity.
		/// </summary>
		public const double FormerlyOwnedButtonOpacity = 0.4;

		/// <summary>
		/// The valid phone number regex.
		/// </summary>
		public const string ValidPhoneNumberRegex = "^((\\(\\s*([2-9]1[02-9]|[2-9][02-8]1|[2-9][02-8][02-9])\\s*\\)|([2-9]1[02-9]|[2-9][02-8]1|[2-9][02-8][02-9]))\\s*(?:[.-]\\s*)?)?([2-9]1[02-9]|[2-9][02-9]1|[2-9][02-9]{2})\\s*([.-]\\s*)?([0-9]{4})$";

		/// <summary>
		/// The valid phone extension regex.
		/// </summary>
		public const string ValidPhoneExtensionRegex ="^[0-9]+$";

		/// <summary>
		/// The valid email regex.
		/// </summary>
		public const string ValidEmailRegex ="^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$";


		/// <summary>
		/// The social media token json.
		/// </summary>
		public const string SocialMediaTokenJson = "smt.json";

		/// <summary>
		/// Social Media max vehicles per page.
		/// </summary>
		public const int MaxVehicles = 25;

		#endregion
		/// <summary>
		/// Gets the hk.
		/// </summary>
		/// <value>The hk.</value>
		public static string HK {
			get {
				return "0e34a9aa3cc9b9ef";
			}
		}
	}
}
