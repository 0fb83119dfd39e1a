/*
 * Fetches a list of salutation strings from a REST endpoint and caches it in Salutations.
 * GetSalutations calls the web request only when nothing is cached, and turns each code and
 * message failure into one display string. The web request wraps RestSharp's callback in a
 * TaskCompletionSource so callers can await it. On a 403 or 401 response it listens for auth
 * refresh messages, starts a token refresh and runs itself once more. Each request is created and
 * completed through RequestThrottle.Instance.
 */
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Messages;
using System;
using System.Net;
using System.Threading.Tasks;

using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Plugin.Connectivity;
using RestSharp;

namespace RalriZa.Core.Services
{
    public class SalutationService : ISalutationService
    {
        private readonly IMvxFileStore _filesystem;
        private readonly IMvxMessenger _messenger;

        public SalutationService(IMvxFileStore filesystem, IMvxMessenger messenger)
        {
            _messenger = messenger;
            _filesystem = filesystem;
        }

        /// <summary>
        /// Null means not loaded yet, and GetSalutations relies on that to decide whether to call
        /// the service.
        /// </summary>
        public ObservableCollection<string> Salutations { get; set; }

        /// <summary>
        /// Results arrive through the callbacks. The returned task holds the raw response, or null
        /// when offline. The retried flag limits the refresh-and-retry path to a single attempt.
        /// </summary>
        public Task GetSalutationsWithWebService(Action<ObservableCollection<string>> success, Action<string, string> failure, bool retried = false)
        {
            // Both tokens are declared before either subscription so that each handler can
            // unsubscribe both of them, whichever message arrives.
            MvxSubscriptionToken _refreshed = null;
            MvxSubscriptionToken _refreshFailed = null;
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            if (!CrossConnectivity.Current.IsConnected)
            {
                // Offline, both arguments are empty strings, which GetSalutations turns into its
                // connection-lost message; no request is created, so the throttle is not touched.
                failure(string.Empty, string.Empty);
                taskCompletionSource.SetResult(null);
                return taskCompletionSource.Task;
            }

            var client = new RestClient(string.Format("{0}/SalutationService", HelperBase.Url));
            var request = RequestThrottle.Instance.Create(Method.GET);
            request
                .AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);
            if (HelperBase.SocialMediaToken != null)
                request.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);
            request.AddHeader("Accept-Language", Constants.SystemLanguage());
            // The callback is async only so it can await the token refresh. Every branch falls
            // through to the throttle completion and SetResult at its end.
            client.ExecuteAsync(request, async response =>
            {
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // A body that does not deserialize is reported with code "0" and the
                        // generic unknown-error text.
                        var responseData = HelperBase.Deserialize<SalutationResponse>(response.Content);
                        if (responseData != null)
                        {
                            Salutations = responseData.SalutationList;
                            success(Salutations);
                        }
                        else
                            failure("0", Resources.unknownError);
                    }
                    else if (!retried && (response.StatusCode == HttpStatusCode.Forbidden ||
                             response.StatusCode == HttpStatusCode.Unauthorized))
                    {
                        // Both subscriptions are made before TryTokenRefresh is awaited, so a
                        // refresh message sent during that call is not missed. Removing both
                        // tokens lets only the first outcome act.
                        _refreshed = _messenger.Subscribe<AuthRefreshSuccessful>(message =>
                        {
                            _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                            _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
                            // The retry runs through the whole method again, and a second refusal
                            // is reported as an error.
                            GetSalutationsWithWebService(RefreshSuccess =>
                                {
                                    success(RefreshSuccess);
                                },
                                (RefreshFailCode, RefreshFailMessage) =>
                                {
                                    failure(RefreshFailCode, RefreshFailMessage);
                                }, true);
                        });
                        _refreshFailed = _messenger.Subscribe<AuthRefreshError>(message =>
                        {
                            _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
                            _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                            failure("0", Resources.unknownError);
                        });
                        await HelperBase.TryTokenRefresh();
                    }
                    else
                    {
                        // For any other status, an Error object in the body supplies the code and
                        // message; without one, the generic "0" failure is used.
                        var responseData = HelperBase.Deserialize<SalutationResponse>(response.Content);
                        if (responseData != null && responseData.Error != null)
                        {
                            var errorCode = responseData.Error.Id;
                            var errorMessage = responseData.Error.Description;
                            failure(errorCode, errorMessage);
                        }
                        else
                            failure("0", Resources.unknownError);
                    }
                }
                else
                    failure("0", Resources.unknownError);
                // This runs on every path through the callback, pairing with the Create call
                // above.
                RequestThrottle.Instance.Complete();
                taskCompletionSource.SetResult(response);
            });
            return taskCompletionSource.Task;
        }

        public async Task GetSalutations(Action<string> failure)
        {
            if (Salutations == null)
            {
                await GetSalutationsWithWebService(result =>
                {
                    Salutations = result;
                }, (code, message) =>
                {
                    // For example, code "404" and message "Not found" give the error prefix
                    // followed by " (404) - Not found".
                    var displayMessage = string.Format("{0} ({1}) - {2}", Resources.error, code, message);

                    // Both parts are blank when the offline path fires, so the user sees a
                    // connection-lost message instead of an empty error line.
                    if ((string.IsNullOrWhiteSpace(code)) && (string.IsNullOrWhiteSpace(message)))
                        failure(Resources.connectionLost);
                    else
                        failure(displayMessage);
                });
            }
        }
    }
}
