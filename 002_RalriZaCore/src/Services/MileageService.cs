/*
 * Sends a vehicle's mileage to the backend, one POST per service interval, and reports results
 * through callbacks plus a task carrying the raw response. SetMileage first writes the interval
 * onto the vehicle, then posts the VIN and the integer mileage. On a first 401 or 403 it waits for
 * the messenger's refresh result and either repeats once or fails. UpdateServerMileage walks a
 * vehicle's intervals in order and awaits each SetMileage. It turns failures into user-facing
 * text, using the empty-string failure that SetMileage reports when offline to choose a
 * connection-lost message.
 */
using System;
using System.Threading.Tasks;
using RestSharp;
using RalriZa.Core.Entities;
using RalriZa.Core.Messages;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Helpers;
using Newtonsoft.Json;
using Plugin.Connectivity;

namespace RalriZa.Core.Services
{
    public class MileageService : IMileageService
    {
        private readonly IMvxMessenger _messenger;

        public MileageService(IMvxMessenger messenger)
        {
            _messenger = messenger;
        }

        public string Vin { get; set; }
        public string Mileage { get; set; }

        /// <summary>
        /// Connectivity is checked before the vehicle is touched, so an offline call leaves it
        /// unchanged. Once online, the vehicle is updated in memory before the request is sent and
        /// stays updated even if the request fails.
        /// </summary>
        public Task<IRestResponse> SetMileage(Vehicle vehicle, ServiceInterval serviceInterval, Action<string> success, Action<string, string> failure, bool retried = false)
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

            // Mileage is set from the interval's Interval value as text, and the request body then
            // reads MileageInt from the vehicle, so these assignments must come before input is
            // built.
            vehicle.Interval = serviceInterval;
            vehicle.Mileage = serviceInterval.Interval.ToString();
            vehicle.ChangedMileage = false;
            var input = new MileageInput
            {
                VinId = vehicle.Vin,
                Mileage = vehicle.MileageInt
            };

            var client = new RestClient(string.Format("{0}/MileageService", HelperBase.Url));
            var request = new RestRequest(Method.POST);

            request.AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);

            if (HelperBase.SocialMediaToken != null)
                request.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);

            request.AddParameter("application/json",
                                 Newtonsoft.Json.JsonConvert.SerializeObject(input),
                                 ParameterType.RequestBody);

            client.ExecuteAsync(request, async response =>
            {
                if (response == null)
                {
                    failure("0", RalriZa.Core.Resources.unknownError);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var mileageResponse = HelperBase.Deserialize<MileageResponse>(response.Content);
                    if (mileageResponse != null)
                    {
                        success(mileageResponse.Status);
                    }
                    else
                    {
                        failure("0", RalriZa.Core.Resources.unknownError);
                    }
                }
                else if (!retried && (response.StatusCode == System.Net.HttpStatusCode.Forbidden ||
                         response.StatusCode == System.Net.HttpStatusCode.Unauthorized))
                {
                    // On 401/403, retry once after a token refresh; the retry reapplies the same
                    // interval to the vehicle before posting, and its result completes this task.
                    _refreshed = _messenger.Subscribe<AuthRefreshSuccessful>(async message =>
                    {
                        _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                        _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);

                        // If the device went offline before the repeat, the repeat returns a task
                        // holding null, and this task then completes with null.
                        taskCompletionSource.SetResult(await SetMileage(vehicle ,  serviceInterval, RefreshSuccess =>
    {
        success(RefreshSuccess);
    },

    (RefreshFailCode, RefreshFailMessage) =>
    {
        failure(RefreshFailCode, RefreshFailMessage);
    }, true
));
                    });

                    // A failed refresh removes the handlers and reports this call as failed.
                    _refreshFailed = _messenger.Subscribe<AuthRefreshError>(message =>
                    {
                        _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
                        _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                        failure("0", RalriZa.Core.Resources.unknownError);
                        taskCompletionSource.SetResult(response);
                    });

                    await HelperBase.TryTokenRefresh();
                    // Returning here leaves the task to whichever refresh handler fires, so
                    // SetResult below is not reached on this path.
                    return;
                }
                else
                {
                    var mileageResponse = HelperBase.Deserialize<MileageResponse>(response.Content);
                    if (mileageResponse != null && mileageResponse.Error != null)
                    {
                        var ErrorID = mileageResponse.Error.Id;
                        var ErrorMessage = mileageResponse.Error.Description;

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

        /// <summary>
        /// Intervals are sent one at a time, each awaited before the next. A failure does not stop
        /// the loop, so failure can be called once per failed interval, and the vehicle is left
        /// holding the last interval's values.
        /// </summary>
        public async Task UpdateServerMileage(Vehicle vehicle, Action<string> failure)
        {
            foreach (var serviceInterval in vehicle.MileageIntervals)
            {
                IRestResponse result = await SetMileage(vehicle, serviceInterval, (success) =>
                {
                }, (code, message) =>
                {
                    // For example, code "0" with the unknown-error text gives the error label, a
                    // space, "(0)", " - " and then that text.
                    string error = string.Format("{0} ({1}) - {2}", Resources.error, code, message);

                    // Both parts are blank in the case SetMileage reports when it finds no
                    // connection, and that case is shown as a lost connection instead of a
                    // formatted error.
                    if (string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(message))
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
    }
}
