/*
 * Fetches the recall list for one VIN from the REST backend and hands it to caller-supplied
 * success and failure callbacks, while also returning a task that completes with the raw response.
 * The request carries the subscription key, an optional bearer-style token and the device
 * language. A 401 or 403 on the first attempt starts a token refresh. Messenger messages then
 * decide whether the call is reissued once or reported as an error.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using Newtonsoft.Json;
using Plugin.Connectivity;
using RestSharp;
using RalriZa.Core.Messages;
using MvvmCross.Plugins.Messenger;

namespace RalriZa.Core.Services
{
	public class RecallService : IRecallService
	{
		readonly IMvxMessenger _messenger;

		public RecallService(IMvxMessenger messenger)
		{
			_messenger = messenger;
		}

		public string VinId { get; set; }

		public Task<IRestResponse> GetRecallsWithWebService(string VIN, Action<ObservableCollection<Recall>> success, Action<string, string> failure, bool retried = false)
		{
			// Both tokens are declared before either subscription so each handler can remove the
			// other; whichever refresh message arrives first unsubscribes both, so only one
			// outcome runs.
			MvxSubscriptionToken _refreshed = null;
			MvxSubscriptionToken _refreshFailed = null;

			var taskCompletionSource = new TaskCompletionSource<IRestResponse>();

			if (!CrossConnectivity.Current.IsConnected)
			{
				// Offline is signalled by an empty code and message, unlike the "0" code used for
				// server or parse failures, and the task completes with null instead of a
				// response.
				failure(string.Empty, string.Empty);
				taskCompletionSource.SetResult(null);
				return taskCompletionSource.Task;
			}

			var client = new RestClient(string.Format("{0}/RecallService/{1}", HelperBase.Url, VIN));
			// The request comes from a shared throttle; the Complete call at the end of the
			// callback pairs with this Create.
			var request = RequestThrottle.Instance.Create(Method.GET);

			request.AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);
			if (HelperBase.SocialMediaToken != null)
			{
				request.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);
			}
			request.AddHeader("Accept-Language", Constants.SystemLanguage());

			client.ExecuteAsync(request, async response =>
			{
				if (response != null)
				{
					if (response.StatusCode == System.Net.HttpStatusCode.OK)
					{
						var vehicle = HelperBase.Deserialize<RecallResponse>(response.Content);
						if (vehicle != null)
						{
							success(vehicle.RecallList);
						}
						else
						{
							failure("0", Resources.unknownError);
						}
					}
					else if (!retried && (response.StatusCode == System.Net.HttpStatusCode.Forbidden || response.StatusCode == System.Net.HttpStatusCode.Unauthorized))
					{
						// Only the first attempt reaches this branch, because the reissued call
						// passes retried as true, so a second 401 or 403 falls through to the
						// error-body branch instead of looping. The subscriptions are made before
						// TryTokenRefresh is awaited so that a message published during the
						// refresh is not missed.
						_refreshed = _messenger.Subscribe<AuthRefreshSuccessful>(message =>
						{
							_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
							_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
							GetRecallsWithWebService(VIN, RefreshSuccess =>
							{
								success(RefreshSuccess);
							}, (RefreshFailCode, RefreshFailMessage) =>
							{
								failure(RefreshFailCode, RefreshFailMessage);
							}, true);
						});
						// A failed refresh unsubscribes and reports an unknown error for this call.
						_refreshFailed = _messenger.Subscribe<AuthRefreshError>(message =>
						{
							_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
							_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
							failure("0", Resources.unknownError);
						});
						// The outer task still completes with this 401/403 response once the
						// refresh returns; the retried call's outcome reaches the caller only
						// through the callbacks.
						await HelperBase.TryTokenRefresh();
					}
					else
					{
						// For example, a 404 whose body holds an Error reports that Id and
						// Description, while an unparseable body or one without Error reports "0"
						// with the generic message.
						var vehicle = HelperBase.Deserialize<RecallResponse>(response.Content);
						if (vehicle != null && vehicle.Error != null)
						{
							var errorId = vehicle.Error.Id;
							var errorMessage = vehicle.Error.Description;
							failure(errorId, errorMessage);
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
				// Runs after every branch, including the refresh path once TryTokenRefresh has
				// returned, so the throttle slot is released before the task completes.
				RequestThrottle.Instance.Complete();
				taskCompletionSource.SetResult(response);
			});

			return taskCompletionSource.Task;
		}
	}
}
