/*
 * Fetches roadside assistance contacts from a web service and caches them, both in memory and in
 * an encrypted JSON file in the app's file store. GetContactsWithWebService sends a throttled GET
 * request with the subscription key, an optional authorization token and a language header. It
 * reports the outcome through success and failure callbacks and completes its task with the raw
 * response. On a 401 or 403 it waits for an auth refresh message and retries once.
 * GetRoadsideAssistanceContacts looks in memory, then the file, then the network, while the
 * background sync always fetches and persists successful results.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.File;
using RestSharp;
using RalriZa.Core.Helpers;
using RalriZa.Core.Messages;
using RalriZa.Core.Entities;
using Plugin.Connectivity;

namespace RalriZa.Core.Services
{
    public class RoadSideAssistanceService : IRoadSideAssistanceService
    {
        private readonly IMvxFileStore _filesystem;

        private readonly IMvxMessenger _messenger;

        public RoadSideAssistanceService(IMvxFileStore filesystem, IMvxMessenger messenger)
        {
            _messenger = messenger;
            _filesystem = filesystem;
        }

        public Contacts Contacts
        {
            get;
            set;
        }

        /// <summary>
        /// The returned task completes only after the response callback has run. When the device is
        /// offline, it completes with null.
        /// </summary>
        public Task<IRestResponse> GetContactsWithWebService(Action<Contacts> success, Action<string, string> failure, bool retried = false)
        {
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
			MvxSubscriptionToken _refreshed = null;
			MvxSubscriptionToken _refreshFailed = null;

			if (!CrossConnectivity.Current.IsConnected)
			{
				// An empty code and an empty message together mean there is no connection.
				// GetRoadsideAssistanceContacts turns this pair into the connection-lost text.
				failure(string.Empty, string.Empty);
				taskCompletionSource.SetResult(null);
				return taskCompletionSource.Task;
			}

            var url = String.Format("{0}/RoadSideAssistanceService", HelperBase.Url);

            var client = new RestClient(url);
            var restRequest = RequestThrottle.Instance.Create(Method.GET);

            restRequest.AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);

            if (HelperBase.SocialMediaToken != null)
            {
                restRequest.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);
            }

			restRequest.AddHeader("Accept-Language", Constants.SystemLanguage());

            client.ExecuteAsync(restRequest, async response =>
            {
				if (response != null)
				{
					if (response.StatusCode == HttpStatusCode.OK)
					{
						RoadsideAssistanceResponse fsr = HelperBase.Deserialize<RoadsideAssistanceResponse>(response.Content);

						if (fsr != null)
						{
							Contacts = fsr.Contacts;
							success(Contacts);
						}
						else
						{
							failure("0", Resources.unknownError);
						}
					}
					else if (!retried && (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized))
					{
						// Both tokens are declared outside the handlers so that either handler can
						// remove both subscriptions. The retry passes retried as true, so a second
						// 401 or 403 goes to the error branch and does not start another refresh.
						_refreshed = _messenger.Subscribe<AuthRefreshSuccessful>((message) =>
						{
							_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
							_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);

							GetContactsWithWebService(
								(RefreshSuccess) =>
							{
								success(RefreshSuccess);
							},
								(RefreshFailCode, RefreshFailMessage) =>
							{
								failure(RefreshFailCode, RefreshFailMessage);
							}, true);
						});

						// On a failed refresh both subscriptions are removed and an unknown error
						// is reported for this request.
						_refreshFailed = _messenger.Subscribe<AuthRefreshError>((message) =>
						{
							_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
							_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
							failure("0", Resources.unknownError);
						});

						// The subscriptions are registered before the refresh starts, so the
						// message that reports its result can reach them. The outer task still
						// completes with the original 401 or 403 response.
						await HelperBase.TryTokenRefresh();
					}
					else
					{
						// For any other status, the body is read as a SalutationResponse to get
						// its error id and description. If there is no error object, failure falls
						// back to code "0" with the unknown-error text.
						SalutationResponse fsr = HelperBase.Deserialize<SalutationResponse>(response.Content);

						if (fsr != null && fsr.Error != null)
						{
							string errorCode = fsr.Error.Id;
							string errorMessage = fsr.Error.Description;

							failure(errorCode, errorMessage);
						}
						else
						{
							failure("0", Resources.unknownError);
						}
					}
				}
				else
				{
					failure("0", Resources.unknownError);
				}

				// The throttle slot is released and the task is completed on every path through
				// the callback.
				RequestThrottle.Instance.Complete();
                taskCompletionSource.SetResult(response);
            });

            return taskCompletionSource.Task;
        }

        public async Task GetRoadsideAssistanceContacts(Action<string> failure)
        {
            if (Contacts == null)
            {
                Contacts = await RehydrateContacts();
            }

            if (Contacts == null)
            {
                // The network is reached only when neither memory nor the file had contacts. For
                // example, code "42" with message "Timeout" gives the error resource followed by "
                // (42) - Timeout".
                await GetContactsWithWebService((result) =>
                {
                    Contacts = result;
                }, (code, message) =>
                {
                    string error = string.Format("{0} ({1}) - {2}", Resources.error, code, message);

                    if (String.IsNullOrWhiteSpace(code) && String.IsNullOrWhiteSpace(message))
                    {
                        failure(Resources.connectionLost);
                    }
                    else
                    {
                        failure(error);
                    }
                });
            }
        }

        public async Task RoadsideAssistanceBackgroundSync()
        {
            Contacts = await RehydrateContacts();

            // Failures are ignored here, so Contacts keeps whatever the rehydration loaded.
            await GetContactsWithWebService((result) =>
            {
                SetDataResult(result);
            }, (code, message) =>
            {
            });
        }

        /// <summary>
        /// The lock is static, so writes from every instance of this service are serialized.
        /// </summary>
        static object _lock = new object();

        /// <summary>
        /// This stores the fetched contacts and then writes them to the encrypted file.
        /// </summary>
        async void SetDataResult(Contacts result)
        {
            Contacts = result;
            await PersistContacts();
        }

        public async Task RoadsideAssistanceStartupRehydration()
        {
            Contacts = await RehydrateContacts();
        }

        public async Task<Contacts> RehydrateContacts()
        {
            try
            {
                string fsrPath = _filesystem.NativePath("roadsideassistancecontacts.json");

                byte[] cryptResult = null;
                Contacts fsrResult = null;

                bool success = _filesystem.TryReadBinaryFile(fsrPath, out cryptResult);

                if (success == true)
                {
                    fsrResult = JsonConvert.DeserializeObject<Contacts>(HelperBase.Decrypt(cryptResult));
                }

                // When the file cannot be read, the current in-memory Contacts is returned, so a
                // missing file does not clear contacts that are already loaded.
                return fsrResult ?? Contacts;
            }
            catch (Exception)
            {
                // Errors from decryption or deserialization reach the caller.
                throw;
            }
        }

        public async Task PersistContacts()
        {
            try
            {
                lock (_lock)
                {
                    string fsrPath = _filesystem.NativePath("roadsideassistancecontacts.json");

                    // The Contacts property is what gets serialized, so it must be assigned before
                    // this method is called.
                    string fsrText = JsonConvert.SerializeObject(Contacts);
                    byte[] cryptResult = HelperBase.Encrypt(fsrText);

                    _filesystem.WriteFile(fsrPath, cryptResult);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
