/*
 * Wraps two REST calls to the dealer backend: one fetches a dealer list by id and the other posts
 * a vehicle's preferred servicing and sales dealers. Each outcome goes to caller-supplied success
 * and failure callbacks, and a returned task completes with the raw response. Both methods follow
 * the same flow: report failure with empty strings when offline, attach the subscription key and
 * any social-media token, run the request, then branch on the status. On a first 401 or 403, a
 * method subscribes to the messenger's refresh-success and refresh-error messages and starts a
 * token refresh. Whichever message arrives decides whether the call is repeated once with retried
 * set.
 */
using System;
using System.Threading.Tasks;
using RestSharp;
using System.Collections.ObjectModel;
using RalriZa.Core.Entities;
using RalriZa.Core.Messages;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Helpers;
using Plugin.Connectivity;
using Newtonsoft.Json;

namespace RalriZa.Core.Services
{
    public class DealerService : IDealerService
    {
        /// <summary>
        /// The methods listen on this messenger for the token-refresh result; the refresh itself is
        /// started through HelperBase.
        /// </summary>
        private readonly IMvxMessenger _messenger;

        public DealerService(IMvxMessenger messenger)
        {
            _messenger = messenger;
        }

        public string VinId { get; set; }
        public string DealerID { get; set; }
        public string QueryStringId { get; set; }
        public DealerQuerySource.Source QuerySource { get; set; }

        /// <summary>
        /// Fetches the dealers for id and sends the deserialized DealerList to success, or an error
        /// id and description to failure. The returned task completes with the raw response, or
        /// with null when offline. retried is true only on the internal repeat after a token
        /// refresh, which limits the repeat to one.
        /// </summary>
        public Task<IRestResponse> GetDealer(int id, Action<ObservableCollection<Dealer>> success, Action<string, string> failure, bool retried = false)
        {
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();

            // Both tokens are declared before either subscription so that each handler can capture
            // the other's token and remove both, whichever message arrives first.
            MvxSubscriptionToken _refreshed = null;
            MvxSubscriptionToken _refreshFailed = null;

            // Offline is signalled by failure with two empty strings, which callers can tell apart
            // from the "0" code used for server or parse errors; no request is made.
            if (!CrossConnectivity.Current.IsConnected)
            {
                failure(String.Empty, String.Empty);
                taskCompletionSource.SetResult(null);
                return taskCompletionSource.Task;
            }

            var client = new RestClient(string.Format("{0}/dealerservice/{1}", HelperBase.Url, id));
            // The request comes from RequestThrottle, and Complete is called at the end of the
            // response callback on every path, the refresh path included.
            var request = RequestThrottle.Instance.Create(Method.GET);

            request.AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);

            if (HelperBase.SocialMediaToken != null)
                request.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);

            request.AddHeader("Accept-Language", Constants.SystemLanguage());

            // The method returns before this callback runs, so the task is the only way to wait
            // for the outcome.
            client.ExecuteAsync(request, async response =>
            {
                if (response == null)
                {
                    failure("0", RalriZa.Core.Resources.unknownError);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // A 200 whose body does not deserialize is reported as an unknown error rather
                    // than as an empty success.
                    var dealer = HelperBase.Deserialize<DealerResponse>(response.Content);

                    if (dealer != null)
                    {
                        success(dealer.DealerList);
                    }
                    else
                    {
                        failure("0", RalriZa.Core.Resources.unknownError);
                    }
                }
                else if (!retried && (response.StatusCode == System.Net.HttpStatusCode.Forbidden ||
                         response.StatusCode == System.Net.HttpStatusCode.Unauthorized))
                {
                    // Both subscriptions are registered before TryTokenRefresh is awaited, so a
                    // result message published during the refresh is not missed.
                    _refreshed = _messenger.Subscribe<AuthRefreshSuccessful>(message =>
                    {
                        _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                        _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);

                        // The repeat passes retried as true, so a second 401 or 403 falls to the
                        // generic error branch instead of starting another refresh. The repeat's
                        // own task is not awaited.
                        GetDealer(id, RefreshSuccess =>
                        {
                            success(RefreshSuccess);
                        }, (RefreshFailCode, RefreshFailMessage) =>
                        {
                            failure(RefreshFailCode, RefreshFailMessage);
                        }, true);
                    });

                    // On a failed refresh the handlers are removed and the caller gets an unknown
                    // error.
                    _refreshFailed = _messenger.Subscribe<AuthRefreshError>(message =>
                    {
                        _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
                        _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                        failure("0", RalriZa.Core.Resources.unknownError);
                    });

                    // No return follows, so after the refresh call control reaches Complete and
                    // SetResult. The outer task therefore completes with the 401 or 403 response,
                    // and the repeat's result reaches the caller only through the callbacks.
                    await HelperBase.TryTokenRefresh();
                }
                else
                {
                    // Other statuses may carry an Error object in the body. Its Id and Description
                    // are passed on as they are; a body that fails to parse or has no Error falls
                    // back to the "0" code with the unknown-error text.
                    var s = HelperBase.Deserialize<DealerResponse>(response.Content);

                    if (s != null && s.Error != null)
                    {
                        var ErrorID = s.Error.Id;
                        var ErrorMessage = s.Error.Description;

                        failure(ErrorID, ErrorMessage);
                    }
                    else
                    {
                        failure("0", RalriZa.Core.Resources.unknownError);
                    }
                }

                RequestThrottle.Instance.Complete();
                taskCompletionSource.SetResult(response);
            });

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Posts vinId with the chosen servicing and sales dealer ids as a JSON body and passes the
        /// response's Status string to success. Error handling and the single refresh retry work as
        /// in GetDealer. Unlike GetDealer, the request is built directly rather than through
        /// RequestThrottle, carries no Accept-Language header and never calls Complete.
        /// </summary>
        public Task<IRestResponse> SetPreferredDealer(string vinId, string servicingDealerId, string salesDealerId, Action<string> success, Action<string, string> failure, bool retried = false)
        {
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();

            MvxSubscriptionToken _refreshed = null;
            MvxSubscriptionToken _refreshFailed = null;

            if (!CrossConnectivity.Current.IsConnected)
            {
                failure(String.Empty, String.Empty);
                taskCompletionSource.SetResult(null);
                return taskCompletionSource.Task;
            }

            // This body is serialized with Newtonsoft.Json; a repeat after a refresh rebuilds it
            // from the same three ids.
            var setPreferredDealer = new SetPreferredDealerInput()
            {
                VinId = vinId,
                ServicingDealerId = servicingDealerId,
                SalesDealerId = salesDealerId
            };

            var client = new RestClient(string.Format("{0}/PreferredDealerService", HelperBase.Url));
            var request = new RestRequest(Method.POST);

            request.AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);

            if (HelperBase.SocialMediaToken != null)
                request.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);

            request.AddParameter("application/json",
                                 Newtonsoft.Json.JsonConvert.SerializeObject(setPreferredDealer),
                                 ParameterType.RequestBody);

            client.ExecuteAsync(request, async response =>
            {
                if (response == null)
                {
                    failure("0", RalriZa.Core.Resources.unknownError);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var setPreferredDealerResponse = HelperBase.Deserialize<SetPreferredDealerResponse>(response.Content);
                    if (setPreferredDealerResponse != null)
                    {
                        success(setPreferredDealerResponse.Status);
                    }
                    else
                    {
                        failure("0", RalriZa.Core.Resources.unknownError);
                    }
                }
                else if (!retried && (response.StatusCode == System.Net.HttpStatusCode.Forbidden ||
                         response.StatusCode == System.Net.HttpStatusCode.Unauthorized))
                {
                    _refreshed = _messenger.Subscribe<AuthRefreshSuccessful>(message =>
                    {
                        _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                        _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);

                        // The repeat runs with retried as true; its task is discarded, and its
                        // outcome reaches the caller only through the forwarded callbacks.
                        SetPreferredDealer(vinId, servicingDealerId, salesDealerId, RefreshSuccess =>
                                            {
                                                success(RefreshSuccess);
                                            },

                                             (RefreshFailCode, RefreshFailMessage) =>
                                            {
                                                failure(RefreshFailCode, RefreshFailMessage);
                                            }, true
                                          );
                    });

                    _refreshFailed = _messenger.Subscribe<AuthRefreshError>(message =>
                    {
                        _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
                        _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                        failure("0", RalriZa.Core.Resources.unknownError);
                    });

                    // Nothing returns here, so after the refresh call the outer task completes
                    // with the original 401 or 403 response.
                    await HelperBase.TryTokenRefresh();
                }
                else
                {
                    var setPreferredDealerResponse = HelperBase.Deserialize<SetPreferredDealerResponse>(response.Content);
                    if (setPreferredDealerResponse != null && setPreferredDealerResponse.Error != null)
                    {
                        var ErrorID = setPreferredDealerResponse.Error.Id;
                        var ErrorMessage = setPreferredDealerResponse.Error.Description;

                        failure(ErrorID, ErrorMessage);
                    }
                    else
                    {
                        failure("0", RalriZa.Core.Resources.unknownError);
                    }
                }

                taskCompletionSource.SetResult(response);
            });

            return taskCompletionSource.Task;
        }
    }
}
