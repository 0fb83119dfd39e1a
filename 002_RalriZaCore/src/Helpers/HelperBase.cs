/*
 * Keeps app-wide static state and helpers: the saved social media token, login and logout
 * navigation, mappings between localized country or province/state names and server codes, startup
 * and background data sync, AES string encryption, and filename trimming. The token property loads
 * lazily from an encrypted "smt.json" file, and every assignment writes it back through Encrypt.
 * Encrypt takes its key from the "CryptoKey" setting, so the file can only be read back while that
 * setting is unchanged. TryTokenRefresh, ForceLogout and LogoutUser change the token through that
 * same setter, so logging out also rewrites the file. The messenger, file store and settings come
 * from the MvvmCross container, in the static constructor and again on first use if that failed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using RalriZa.Core.Entities;
using RalriZa.Core.Messages;
using RalriZa.Core.Services;
using RalriZa.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System.Globalization;
using System.Text;
using System.IO;

namespace RalriZa.Core.Helpers
{
    /// <summary>
    /// Helper base.
    /// </summary>
    public static class HelperBase 
	{
        /// <summary>
        /// Cached container services, filled by the static constructor or lazily by the properties
        /// below.
        /// </summary>
        static IMvxMessenger _messenger;
        static IMvxFileStore _filesystem;
        static ISettings _settings;

        /// <summary>
        /// Serialises PersistSMT so that two concurrent saves cannot interleave their writes to
        /// smt.json.
        /// </summary>
        static object _lock;

        private static IMvxMessenger Messenger
        {
            get
            {
                // Retry point for when the static constructor ran before the container could
                // supply the service; the resolved instance is then cached for later calls.
                if (_messenger == null)
                {
                    _messenger = Mvx.Resolve<IMvxMessenger>();
                }
                return _messenger;
            }
        }

        private static IMvxFileStore FileSystem
        {
            get
            {
                if (_filesystem == null)
                {
                    _filesystem = Mvx.Resolve<IMvxFileStore>();
                }
                return _filesystem;
            }
        }

        private static ISettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = Mvx.Resolve<ISettings>();
                }
                return _settings;
            }
        }

        /// <summary>
        /// Runs once before any member of the type is first used. Resolution failures are swallowed
        /// so that type initialisation cannot fail; the lazy properties resolve again on demand.
        /// </summary>
        static HelperBase ()
		{
			_lock = new object();

			try
			{
				_messenger = Mvx.Resolve<IMvxMessenger>();
				_filesystem = Mvx.Resolve<IMvxFileStore>();
				_settings = Mvx.Resolve<ISettings>();
			}
			catch
			{}

        }
			
		//detect if we are already trying to do an oauth refresh
		public static bool refreshingToken;

        /// <summary>
        /// Records which login screen the user came from; LogoutUser sets it to
        /// ReturningUserLoginViewModel before showing that screen.
        /// </summary>
        public enum LoginSource { LoginViewModel, ReturningUserLoginViewModel }

        public static LoginSource SourceViewModel;
            
        /// <value>The social media token.</value>
		static SocialMediaToken _socialmediatoken;
		/// <summary>
		/// When no file exists, the getter returns null and reads the file again on every access
		/// until a token is assigned.
		/// </summary>
		public static SocialMediaToken SocialMediaToken 
		{ 
			get
			{
                if (_socialmediatoken == null)
                {
                    _socialmediatoken = GetPersistedSMT();
                }


                return _socialmediatoken;
			} 
			set
			{
                _socialmediatoken = value;
                // Assigning null also persists: JsonConvert serialises null as the text "null",
                // and GetPersistedSMT reads that back as null, so a logged-out state survives a
                // restart.
                PersistSMT(_socialmediatoken);
            } 
		}
        public static void PersistSMT(SocialMediaToken smt)
        {
            lock(_lock)
            {
                // GetPersistedSMT reads this same file name, so the two must change together.
                var file = FileSystem.NativePath("smt.json");

                var data = JsonConvert.SerializeObject(smt);
                // The file is written in the encrypted form only; GetPersistedSMT reverses this
                // with the same settings key.
                var encrypted = Encrypt(data);
                FileSystem.WriteFile(file, encrypted);
            }

        }

        public static SocialMediaToken GetPersistedSMT ()
        {
            var file = FileSystem.NativePath("smt.json");

            byte[] encrypted = null;
            SocialMediaToken tempSmt = null;
            // A missing file returns false, and the method then returns null rather than throwing.
            var dataExists = FileSystem.TryReadBinaryFile(file, out encrypted);
            if (dataExists)
            {
                // Nothing here catches a failed decryption or a JSON parse error, so either one
                // propagates out of the SocialMediaToken getter.
                tempSmt = JsonConvert.DeserializeObject<SocialMediaToken>(Decrypt(encrypted));
            }
            return tempSmt;
        }


        /// <summary>
        /// Reads a server reply; null for an empty or malformed body, such as a gateway's HTML error page.
        /// </summary>
        public static T Deserialize<T>(string content) where T : class
        {
            try
            {
                // Only JsonException is caught. A null content makes DeserializeObject throw
                // ArgumentNullException, and that exception still reaches the caller.
                return JsonConvert.DeserializeObject<T>(content);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static bool IsLoggedIn ()
		{
			// Reading SocialMediaToken may load it from disk. A token whose Token is empty or
			// whitespace, for example "  ", counts as logged out.
			return SocialMediaToken != null && !String.IsNullOrWhiteSpace(SocialMediaToken.Token);
		}

		/// <summary>
		/// While a refresh is running, any further call finds the flag set and completes at once
		/// without waiting for the first one.
		/// </summary>
		public async static Task TryTokenRefresh()
		{
			if (!refreshingToken)
			{
				refreshingToken = true;

				// The empty token is assigned through the setter, so it is saved to smt.json
				// before the refresh is attempted.
				if (SocialMediaToken == null)
					SocialMediaToken = new SocialMediaToken();

				var token = SocialMediaToken;
				// The result is a bool; it decides which message is published, and it is also
				// passed in the message to subscribers.
				var response = await token.RefreshOAuthToken();

				if (response)
				{
					// Subscribers of AuthRefreshSuccessful learn that the token now holds fresh
					// credentials.
					Messenger.Publish<AuthRefreshSuccessful>(new AuthRefreshSuccessful(response));
				}
				else
				{
					Messenger.Publish<AuthRefreshError>(new AuthRefreshError(response));
					// Only a refused refresh token logs out; with no reply or a server error it is kept.
					// The refreshed token is read, as a logout during the refresh leaves none.
					if (token.RefreshToken == null)
						ForceLogout ();
				}


				// Clearing the flag lets the next call attempt a refresh again.
				refreshingToken = false;
			}
		}

		//In a Token refresh error scenario
		public static void ForceLogout ()
		{
			// The null goes through the setter, so the saved file is overwritten as well. Unlike
			// LogoutUser, SourceViewModel is left unchanged here.
			SocialMediaToken = null;

			//Bring back up the login view because something terrible happened
			var vm = new HelperViewModel();
			vm.ShowReturningUserLoginAndAlert();
		}

        /// <summary>
        /// Logouts the user.
        /// </summary>
        public static void LogoutUser()
        {
            // Clearing the token persists "null" to smt.json, so IsLoggedIn returns false from now
            // on.
            SocialMediaToken = null;

            // Set before navigation so the login screen it opens can see where it was reached
            // from.
            SourceViewModel = LoginSource.ReturningUserLoginViewModel;

            //Bring back up the login/landing page
            HelperViewModel vm = new HelperViewModel();
            vm.ShowReturningUserLogin();
        }


		#region conversion methods
		//THESE MAP STRICTLY BETWEEN LANGUAGE-SPECIFIC VALUES AND ABBREVIATIONS FOR SERVER
		//*DO NOT* USE THESE METHODS TO PULL VALUES FOR BINDINGS - USE THE HELPER METHODS ON THE SERVICES
		//DOING SO WILL BREAK THE ABSTRACTION CONCEPT
		public static string MapFullCountryToAbbreviation(string input)
		{
			// Compares with the localized resource strings for the current Resources.Culture, so
			// the input must be in the active language. A null input throws
			// NullReferenceException, and an unmatched name returns the empty string.
			if (input.Equals(Resources.usaCaps, StringComparison.InvariantCultureIgnoreCase))
				return "USA";

			if (input.Equals(Resources.canCaps, StringComparison.InvariantCultureIgnoreCase))
				return "CAN";

			return string.Empty; //just return empty if nothing matched
		}

        /// <summary>
        /// Languages to the specific callbacks in Resources
        /// </summary>
        /// <returns>The specific locale.</returns>
        /// <param name="input">Input.</param>
        public static string LanguageToSpecificLocale(string input)
        {
            // The match is exact and case-sensitive. Any other value, including "english" or an
            // empty string, gives Resources.french; a null input throws.
            if (input.Equals("English") || input.Equals("Anglais"))
                return Resources.english;

            return Resources.french;
        }

        /// <summary>
        /// Genders to the specific locale.
        /// </summary>
        /// <returns>The to specific locale.</returns>
        /// <param name="input">Input.</param>
        public static string GenderToSpecificLocale(string input)
        {
            // "0" means undisclosed. The female check ignores case in both languages. Every other
            // value, including "" or "Male", falls through to Resources.male.
            if (input.Equals("0"))
                return Resources.doNotDisclose;

            // Issue #470
            if (input.Equals("Female",StringComparison.InvariantCultureIgnoreCase) || input.Equals("Féminin",StringComparison.InvariantCultureIgnoreCase))
                return Resources.female;

            return Resources.male;
        }

		public static string MapAbbreviationToFullCountry(string input)
		{
			// Inverse of MapFullCountryToAbbreviation; "usa" and "Usa" both map to
			// Resources.usaCaps in the current culture.
			if (input.Equals("USA", StringComparison.InvariantCultureIgnoreCase))
				return Resources.usaCaps;

			if (input.Equals("CAN", StringComparison.InvariantCultureIgnoreCase))
				return Resources.canCaps;

			return string.Empty; //just return empty if nothing matched
		}

		public static string MapFullProvinceOrStateToAbbreviation(string input)
		{
			// Both sides are upper-cased with the current culture before comparing, and the checks
			// run in order with the first match winning. The province and territory codes come
			// first, then the state codes. The resource values follow Resources.Culture, so
			// SetCulture changes which names match.
			if (input.ToUpper().Equals(Resources.alberta.ToUpper()))
				return "AB";

			if (input.ToUpper().Equals(Resources.britishColumbia.ToUpper()))
				return "BC";

			if (input.ToUpper().Equals(Resources.manitoba.ToUpper()))
				return "MB";

			if (input.ToUpper().Equals(Resources.newBrunswick.ToUpper()))
				return "NB";

			if (input.ToUpper().Equals(Resources.newfoundlandAndLabrador.ToUpper()))
				return "NL";

			if (input.ToUpper().Equals(Resources.northwestTerritories.ToUpper()))
				return "NT";

			if (input.ToUpper().Equals(Resources.novaScotia.ToUpper()))
				return "NS";

			if (input.ToUpper().Equals(Resources.nunavut.ToUpper()))
				return "NU";

			if (input.ToUpper().Equals(Resources.ontario.ToUpper()))
				return "ON";

			if (input.ToUpper().Equals(Resources.princeEdwardIsland.ToUpper()))
				return "PE";

			if (input.ToUpper().Equals(Resources.quebec.ToUpper()))
				return "QC";

			if (input.ToUpper().Equals(Resources.sasksatchewan.ToUpper()))
				return "SK";

			if (input.ToUpper().Equals(Resources.yukon.ToUpper()))
				return "YT";

			if (input.ToUpper().Equals(Resources.arizona.ToUpper()))
				return "AZ";

			if (input.ToUpper().Equals(Resources.arkansas.ToUpper()))
				return "AR";

			if (input.ToUpper().Equals(Resources.alaska.ToUpper()))
				return "AK";

			if (input.ToUpper().Equals(Resources.alabama.ToUpper()))
				return "AL";

			if (input.ToUpper().Equals(Resources.california.ToUpper()))
				return "CA";

			if (input.ToUpper().Equals(Resources.colorado.ToUpper()))
				return "CO";

			if (input.ToUpper().Equals(Resources.connecticut.ToUpper()))
				return "CT";

			if (input.ToUpper().Equals(Resources.delaware.ToUpper()))
				return "DE";
								
			if (input.ToUpper().Equals(Resources.districtOfColumbia.ToUpper()))
				return "DC";

			if (input.ToUpper().Equals(Resources.florida.ToUpper()))
				return "FL";

			if (input.ToUpper().Equals(Resources.georgia.ToUpper()))
				return "GA";

			if (input.ToUpper().Equals(Resources.hawaii.ToUpper()))
				return "HI";

			if (input.ToUpper().Equals(Resources.idaho.ToUpper()))
				return "ID";

			if (input.ToUpper().Equals(Resources.illinois.ToUpper()))
				return "IL";

			if (input.ToUpper().Equals(Resources.indiana.ToUpper()))
				return "IN";

			if (input.ToUpper().Equals(Resources.iowa.ToUpper()))
				return "IA";

			if (input.ToUpper().Equals(Resources.kansas.ToUpper()))
				return "KS";

			if (input.ToUpper().Equals(Resources.kentucky.ToUpper()))
				return "KY";

			if (input.ToUpper().Equals(Resources.louisiana.ToUpper()))
				return "LA";

			if (input.ToUpper().Equals(Resources.maine.ToUpper()))
				return "ME";

			if (input.ToUpper().Equals(Resources.maryland.ToUpper()))
				return "MD";

			if (input.ToUpper().Equals(Resources.massachusetts.ToUpper()))
				return "MA";

			if (input.ToUpper().Equals(Resources.michigan.ToUpper()))
				return "MI";

			if (input.ToUpper().Equals(Resources.minnesota.ToUpper()))
				return "MN";

			if (input.ToUpper().Equals(Resources.mississippi.ToUpper()))
				return "MS";

			if (input.ToUpper().Equals(Resources.missouri.ToUpper()))
				return "MO";

			if (input.ToUpper().Equals(Resources.montana.ToUpper()))
				return "MT";

			if (input.ToUpper().Equals(Resources.nebraska.ToUpper()))
				return "NE";

			if (input.ToUpper().Equals(Resources.nevada.ToUpper()))
				return "NV";

			if (input.ToUpper().Equals(Resources.newHampshire.ToUpper()))
				return "NH";

			if (input.ToUpper().Equals(Resources.newJersey.ToUpper()))
				return "NJ";

			if (input.ToUpper().Equals(Resources.newMexico.ToUpper()))
				return "NM";

			if (input.ToUpper().Equals(Resources.newYork.ToUpper()))
				return "NY";

			if (input.ToUpper().Equals(Resources.northCarolina.ToUpper()))
				return "NC";

			if (input.ToUpper().Equals(Resources.northDakota.ToUpper()))
				return "ND";

			if (input.ToUpper().Equals(Resources.ohio.ToUpper()))
				return "OH";

			if (input.ToUpper().Equals(Resources.oklahoma.ToUpper()))
				return "OK";

			if (input.ToUpper().Equals(Resources.oregon.ToUpper()))
				return "OR";

			if (input.ToUpper().Equals(Resources.pennsylvania.ToUpper()))
				return "PA";

			if (input.ToUpper().Equals(Resources.rhodeIsland.ToUpper()))
				return "RI";

			if (input.ToUpper().Equals(Resources.southCarolina.ToUpper()))
				return "SC";

			if (input.ToUpper().Equals(Resources.southDakota.ToUpper()))
				return "SD";

			if (input.ToUpper().Equals(Resources.tennessee.ToUpper()))
				return "TN";

			if (input.ToUpper().Equals(Resources.texas.ToUpper()))
				return "TX";

			if (input.ToUpper().Equals(Resources.utah.ToUpper()))
				return "UT";

			if (input.ToUpper().Equals(Resources.vermont.ToUpper()))
				return "VT";

			if (input.ToUpper().Equals(Resources.virginia.ToUpper()))
				return "VA";

			if (input.ToUpper().Equals(Resources.washington.ToUpper()))
				return "WA";

			if (input.ToUpper().Equals(Resources.westVirginia.ToUpper()))
				return "WV";

			if (input.ToUpper().Equals(Resources.wisconsin.ToUpper()))
				return "WI";

			if (input.ToUpper().Equals(Resources.wyoming.ToUpper()))
				return "WY";

			return string.Empty; //just return empty if nothing matched
		}

		public static string MapAbbreviationToFullProvinceOrState(string input)
		{
			// The code is upper-cased first, so "qc" and "QC" both match. The returned name is in
			// the language of the current Resources.Culture. Unknown codes return the empty
			// string.
			if (input.ToUpper().Equals("AB"))
				return Resources.alberta;

			if (input.ToUpper().Equals("BC"))
				return Resources.britishColumbia;

			if (input.ToUpper().Equals("MB"))
				return Resources.manitoba;

			if (input.ToUpper().Equals("NB"))
				return Resources.newBrunswick;

			if (input.ToUpper().Equals("NL"))
				return Resources.newfoundlandAndLabrador;

			if (input.ToUpper().Equals("NT"))
				return Resources.northwestTerritories;

			if (input.ToUpper().Equals("NU"))
				return Resources.nunavut;

			if (input.ToUpper().Equals("NS"))
				return Resources.novaScotia;

			if (input.ToUpper().Equals("ON"))
				return Resources.ontario;

			if (input.ToUpper().Equals("PE"))
				return Resources.princeEdwardIsland;

			if (input.ToUpper().Equals("QC"))
				return Resources.quebec;

			if (input.ToUpper().Equals("SK"))
				return Resources.sasksatchewan;

			if (input.ToUpper().Equals("YT"))
				return Resources.yukon;

			if (input.ToUpper().Equals("AZ"))
				return Resources.arizona;

			if (input.ToUpper().Equals("AR"))
				return Resources.arkansas;

			if (input.ToUpper().Equals("AK"))
				return Resources.alaska;

			if (input.ToUpper().Equals("AL"))
				return Resources.alabama;

			if (input.ToUpper().Equals("CA"))
				return Resources.california;

			if (input.ToUpper().Equals("CO"))
				return Resources.colorado;

			if (input.ToUpper().Equals("CT"))
				return Resources.connecticut;

			if (input.ToUpper().Equals("DE"))
				return Resources.delaware;

			if (input.ToUpper().Equals("DC"))
				return Resources.districtOfColumbia;

			if (input.ToUpper().Equals("FL"))
				return Resources.florida;

			if (input.ToUpper().Equals("GA"))
				return Resources.georgia;

			if (input.ToUpper().Equals("HI"))
				return Resources.hawaii;

			if (input.ToUpper().Equals("ID"))
				return Resources.idaho;

			if (input.ToUpper().Equals("IL"))
				return Resources.illinois;

			if (input.ToUpper().Equals("IN"))
				return Resources.indiana;

			if (input.ToUpper().Equals("IA"))
				return Resources.iowa;

			if (input.ToUpper().Equals("KS"))
				return Resources.kansas;

			if (input.ToUpper().Equals("KY"))
				return Resources.kentucky;

			if (input.ToUpper().Equals("LA"))
				return Resources.louisiana;

			if (input.ToUpper().Equals("ME"))
				return Resources.maine;

			if (input.ToUpper().Equals("MD"))
				return Resources.maryland;

			if (input.ToUpper().Equals("MA"))
				return Resources.massachusetts;

			if (input.ToUpper().Equals("MI"))
				return Resources.michigan;

			if (input.ToUpper().Equals("MN"))
				return Resources.minnesota;

			if (input.ToUpper().Equals("MS"))
				return Resources.mississippi;

			if (input.ToUpper().Equals("MO"))
				return Resources.missouri;

			if (input.ToUpper().Equals("MT"))
				return Resources.montana;

			if (input.ToUpper().Equals("NE"))
				return Resources.nebraska;

			if (input.ToUpper().Equals("NV"))
				return Resources.nevada;

			if (input.ToUpper().Equals("NH"))
				return Resources.newHampshire;

			if (input.ToUpper().Equals("NJ"))
				return Resources.newJersey;

			if (input.ToUpper().Equals("NM"))
				return Resources.newMexico;

			if (input.ToUpper().Equals("NY"))
				return Resources.newYork;

			if (input.ToUpper().Equals("NC"))
				return Resources.northCarolina;

			if (input.ToUpper().Equals("ND"))
				return Resources.northDakota;

			if (input.ToUpper().Equals("OH"))
				return Resources.ohio;

			if (input.ToUpper().Equals("OK"))
				return Resources.oklahoma;

			if (input.ToUpper().Equals("OR"))
				return Resources.oregon;

			if (input.ToUpper().Equals("PA"))
				return Resources.pennsylvania;

			if (input.ToUpper().Equals("RI"))
				return Resources.rhodeIsland;

			if (input.ToUpper().Equals("SC"))
				return Resources.southCarolina;

			if (input.ToUpper().Equals("SD"))
				return Resources.southDakota;

			if (input.ToUpper().Equals("TN"))
				return Resources.tennessee;

			if (input.ToUpper().Equals("TX"))
				return Resources.texas;

			if (input.ToUpper().Equals("UT"))
				return Resources.utah;

			if (input.ToUpper().Equals("VT"))
				return Resources.vermont;

			if (input.ToUpper().Equals("VA"))
				return Resources.virginia;

			if (input.ToUpper().Equals("WA"))
				return Resources.washington;

			if (input.ToUpper().Equals("WV"))
				return Resources.westVirginia;

			if (input.ToUpper().Equals("WI"))
				return Resources.wisconsin;

			if (input.ToUpper().Equals("WY"))
				return Resources.wyoming;

			return string.Empty; //just return empty if nothing matched
		}

		#endregion

	
		/// <summary>
		/// Does a background sync on the Vehicles list and Customer Details
		/// </summary>
		/// <returns>The sync.</returns>
		public static async Task BackgroundSync ()
		{
			// Each service is resolved on every call rather than cached. Resolving fails if a
			// service is not registered.
			var _customerservice = Mvx.Resolve<ICustomerService> ();
			var _roadsideassistanceservice = Mvx.Resolve<IRoadSideAssistanceService> ();
			var _vehicleservice = Mvx.Resolve<IVehicleService> ();
			var _ownersManualservice = Mvx.Resolve<IOwnersManualService>();

			//Handle language changes in the background to Vehicles and other localized
			//things on background startup
			await _vehicleservice.DeleteWrongLanguageData (failure =>
				{
					//ignore failures for now
				});

			// Data in the wrong language is deleted before any sync starts. Its failure callback
			// ignores the error, so the syncs below run either way.
			var tasks = new List<Task>();

			// The three syncs start together on the thread pool. WhenAll waits for all of them and
			// rethrows any failure, which also skips the owners manual step.
			tasks.Add(Task.Run (() =>_customerservice.CustomerDetailsBackgroundSync ()));
			tasks.Add(Task.Run (() =>_roadsideassistanceservice.RoadsideAssistanceBackgroundSync ()));
			tasks.Add(Task.Run (() =>_vehicleservice.VehicleListBackgroundSync ()));

			await Task.WhenAll (tasks);

			//Build up the owners manuals as well if we got a list of vehicles
			if (_vehicleservice.VehicleList != null)
			{
				// Owners manuals are built only when the vehicle sync left a list in VehicleList;
				// a null list skips this step.
				await _ownersManualservice.OwnersManualsSync();
			}
		}
		public static async Task StartupRehydration()
		{
			var _customerservice = Mvx.Resolve<ICustomerService> ();
			var _roadsideassistanceservice = Mvx.Resolve<IRoadSideAssistanceService> ();
			var _vehicleservice = Mvx.Resolve<IVehicleService> ();
			var _ownersManualservice = Mvx.Resolve<IOwnersManualService>();

			// Vehicles rehydrate first and alone; the customer and roadside rehydrations start
			// only after this await has finished.
			await _vehicleservice.VehicleListStartupRehydration ();

			// Customer and roadside rehydration run concurrently, and the method completes only
			// when both have finished.
			var customerTask = Task.Run (() =>_customerservice.CustomerStartupRehydration ());
			var roadsideTask = Task.Run (() =>_roadsideassistanceservice.RoadsideAssistanceStartupRehydration ());
			await Task.WhenAll (customerTask, roadsideTask);
		}
		#region crypto methods

		/// <summary>
		/// The key is the UTF-16 bytes of cryptoKey, at two bytes per character. AES accepts only
		/// 16, 24 or 32 key bytes, so 8, 12 or 16 characters; any other length makes Init throw.
		/// ECB with PKCS5 padding must match the mode that Encrypt uses.
		/// </summary>
		public static string Decrypt(byte[] toDecrypt, string cryptoKey)
		{
			byte[] inBuf = new byte[16];
			byte[] outBuf = new byte[512];

			byte[] keyBytes = Encoding.Unicode.GetBytes(cryptoKey);
			IBufferedCipher cipher = CipherUtilities.GetCipher("AES/ECB/PKCS5Padding");

			cipher.Init(false, new KeyParameter(keyBytes));

			MemoryStream rdrMemStream = new MemoryStream(toDecrypt);
			MemoryStream wrtrMemStream = new MemoryStream();

			int len;
			int ol;

			// The input is fed 16 bytes at a time. ProcessBytes emits whole blocks and holds back
			// the last block for DoFinal, so a single call never comes near filling the 512-byte
			// outBuf.
			while ((len = rdrMemStream.Read(inBuf, 0, inBuf.Length)) > 0)
			{
				ol = cipher.ProcessBytes(inBuf, 0, len, outBuf, 0);
				wrtrMemStream.Write(outBuf, 0, ol);
			}

			rdrMemStream.Dispose();

			// DoFinal decrypts the held-back block and strips the padding. Input that is not a
			// whole number of blocks, or bad padding from a wrong key, makes this call throw.
			ol = cipher.DoFinal(outBuf, 0);
			wrtrMemStream.Write(outBuf, 0, ol);

			wrtrMemStream.Flush();

			// The bytes are decoded as UTF-16, the same encoding Encrypt uses to turn the string
			// into bytes.
			string decrypted1 = Encoding.Unicode.GetString(wrtrMemStream.ToArray(), 0, wrtrMemStream.ToArray().Length);
			wrtrMemStream.Dispose();

			return decrypted1;
		}
        /// <summary>
        /// Pairs with Encrypt: both read the key from the "CryptoKey" setting, so data saved by
        /// Encrypt decrypts only under that same setting.
        /// </summary>
        public static string  Decrypt(byte[] toDecrypt)
        {
            var cryptoKey = Settings.GetValue<string>("CryptoKey", String.Empty);
            return Decrypt(toDecrypt, cryptoKey);
        }

        public static byte[] Encrypt(string toEncrypt)
		{
			byte[] inBuf = new byte[16];
			byte[] outBuf = new byte[512];

			var cryptoKey = Settings.GetValue<string> ("CryptoKey", String.Empty);
			byte[] keyBytes = Encoding.Unicode.GetBytes(cryptoKey);
			IBufferedCipher cipher = CipherUtilities.GetCipher("AES/ECB/PKCS5Padding");
			cipher.Init(true, new KeyParameter(keyBytes));

			// The plaintext becomes UTF-16 bytes. For example, "abc" gives 6 bytes, which are
			// padded to one 16-byte block. An 8-character string gives exactly 16 bytes, so PKCS
			// padding adds a whole extra block, for 32 bytes of output.
			byte[] stringBytes = Encoding.Unicode.GetBytes(toEncrypt);

			MemoryStream rdrMemStream = new MemoryStream(stringBytes);
			MemoryStream wrtrMemStream = new MemoryStream();

			int len;
			int ol;

			while ((len = rdrMemStream.Read(inBuf, 0, inBuf.Length)) > 0)
			{
				ol = cipher.ProcessBytes(inBuf, 0, len, outBuf, 0);
				wrtrMemStream.Write(outBuf, 0, ol);
			}

			rdrMemStream.Dispose();

			// DoFinal writes the last block together with its padding. The result is therefore
			// always a non-zero multiple of 16 bytes.
			ol = cipher.DoFinal(outBuf, 0);
			wrtrMemStream.Write(outBuf, 0, ol);

			wrtrMemStream.Flush();

			var encryptedBytes = wrtrMemStream.ToArray();
			wrtrMemStream.Dispose();

			return encryptedBytes;
		}

		/// <summary>
		/// Convert.FromBase64String throws FormatException on text that is not valid Base64. The
		/// key is passed as an explicit argument instead of being read from settings.
		/// </summary>
		public static string Decrypt64(string encrypted, string key)
		{
			byte[] toDecrypt = Convert.FromBase64String(encrypted);
			return Decrypt(toDecrypt, key);
		}

		#endregion
			

		/// <summary>
		/// Gets the filename without path and extension.
		/// </summary>
		/// <returns>The filename without path and extension.</returns>
		/// <param name="fileName">File name.</param>
		public static string FilenameWithoutPathAndExtension(string fileName)
		{
			// If the name contains any '/', only the last '/' splits off the path; otherwise the
			// last '\' does. For example, "C:\dir\file.tar.gz" has no '/', so it trims to
			// "file.tar.gz" and then to "file.tar".
			int trimIndex = 0;
			if (fileName.Contains ("/")) {
				trimIndex = fileName.LastIndexOf ("/");
			} else {
				trimIndex = fileName.LastIndexOf ("\\");
			}

			// LastIndexOf returns -1 when there is no separator, and the whole name is then passed
			// on unchanged.
			if (trimIndex > -1) {
				return HelperBase.FilenameWithoutExtension (fileName.Substring (trimIndex + 1));
			}

			return HelperBase.FilenameWithoutExtension(fileName);
		}

		/// <summary>
		/// Gets the filename without extension.
		/// </summary>
		/// <returns>The filename without extension.</returns>
		/// <param name="fileName">File name.</param>
		public static string FilenameWithoutExtension (string fileName)
		{
			var name = fileName;

			// Only the text from the last dot onward is removed. For example, "a.b.c" becomes
			// "a.b" and ".hidden" becomes the empty string; a name with no dot is returned as it
			// is.
			int hasExtension = name.LastIndexOf (".");

			if (hasExtension > -1) {
				return name.Substring (0, hasExtension);
			} else {
				return name;
			}
		}

        public static void SetCulture(CultureInfo newCulture)
        {
            // Changes the culture of every Resources lookup, including the localized strings that
            // the mapping methods above compare against and return.
            Resources.Culture = newCulture;
        }

        public static bool HasLanguageChanged { get; set; } = false;

        /// <summary>
        /// The API base address: the setting "Url", else Constants.APIBaseURL.
        /// </summary>
        public static string Url
        {
            get { return Settings.GetValue<string>("Url", Constants.APIBaseURL); }
        }

        private static string _apiSubscriptionKey = String.Empty;
        /// <summary>
        /// Decrypted once from Constants.APISubscriptionKey using the explicit key Constants.HK,
        /// then cached. The cache counts as empty while the value is empty, so an empty result
        /// would be decrypted again on each access.
        /// </summary>
        public static string APISubscriptionKey
        {
            get
            {
                if (String.IsNullOrEmpty(_apiSubscriptionKey))
                {
                    _apiSubscriptionKey = HelperBase.Decrypt64(Constants.APISubscriptionKey, Constants.HK);
                }

                return _apiSubscriptionKey;
            }
        }
	}
}
