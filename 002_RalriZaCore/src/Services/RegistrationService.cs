/*
 * Checks a VIN, and separately a VIN together with a key code, against the backend's vehicle
 * service, returning the server's status string through a success callback. Both methods share one
 * pattern. A connectivity check short-circuits with empty failure values, and a throttled GET is
 * sent with subscription key, optional token and language headers. A first-time 401 or 403
 * triggers a token refresh whose outcome, delivered as a messenger message, either reissues the
 * same call once or ends it with a generic error. Each method also returns a task that completes
 * with the raw response, or with null when offline.
 */
using System;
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
	public class RegistrationService : IRegistrationService
	{
		readonly IMvxMessenger _messenger;

		public RegistrationService(IMvxMessenger messenger)
		{
			_messenger = messenger;
		}

		/// <summary>
		/// Neither validation method reads or sets these properties; the VIN and key code reach the
		/// methods as arguments instead.
		/// </summary>
		public string FirstName { get; set; }

		public string KeyCode { get; set; }

		public string LastName { get; set; }

		public string PostalCode { get; set; }

		public string VIN { get; set; }

		public int FailedAttempts { get; set; }

		public Task<IRestResponse> ValidateVIN(string vinId, Action<string> success, Action<string, string> failure, bool retried = false)
		{
			// Declared up front so each subscription handler can unsubscribe the other; the first
			// refresh message to arrive removes both, leaving exactly one outcome per refresh.
			MvxSubscriptionToken _refreshed = null;
			MvxSubscriptionToken _refreshFailed = null;

			var taskCompletionSource = new TaskCompletionSource<IRestResponse>();

			if (!CrossConnectivity.Current.IsConnected)
			{
				// An empty code and message mark the offline case, which a caller can tell apart
				// from the "0" code used when a reply is missing or unreadable.
				failure(string.Empty, string.Empty);
				taskCompletionSource.SetResult(null);
				return taskCompletionSource.Task;
			}
			var client = new RestClient(string.Format("{0}/VinService/ValidateVin/{1}", HelperBase.Url, vinId));
			// Taken from the shared throttle and released by the Complete call at the end of the
			// callback.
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
						var vinResponse = HelperBase.Deserialize<ValidateVINResponse>(response.Content);
						if (vinResponse != null)
						{
							// Success carries only the Status field; any other content of the
							// reply is dropped.
							success(vinResponse.Status);
						}
						else
						{
							failure("0", Resources.unknownError);
						}
					}
					else if (!retried && (response.StatusCode == System.Net.HttpStatusCode.Forbidden || response.StatusCode == System.Net.HttpStatusCode.Unauthorized))
					{
						// Entered only when retried is false, so the reissued call, which passes
						// true, cannot trigger another refresh; a repeated 401 or 403 is instead
						// reported from the error body below.
						_refreshed = _messenger.Subscribe<AuthRefreshSuccessful>(message =>
						{
							_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
							_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
							ValidateVIN(vinId, RefreshSuccess =>
							{
								success(RefreshSuccess);
							}, (RefreshFailCode, RefreshFailMessage) =>
							{
								failure(RefreshFailCode, RefreshFailMessage);
							}, true);
						});
						// A failed refresh ends the exchange with an unknown error.
						_refreshFailed = _messenger.Subscribe<AuthRefreshError>(message =>
						{
							_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
							_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
							failure("0", Resources.unknownError);
						});
						// Subscriptions are in place before this await so the refresh outcome is
						// not missed; the outer task then completes with the original 401/403
						// response, not with the retried one.
						await HelperBase.TryTokenRefresh();
					}
					else
					{
						// A non-OK reply with an Error object reports its Id and Description;
						// without one, or when the body cannot be parsed, the code is "0".
						var vinResponse = HelperBase.Deserialize<ValidateVINResponse>(response.Content);
						if (vinResponse != null && vinResponse.Error != null)
						{
							var errorId = vinResponse.Error.Id;
							var errorMessage = vinResponse.Error.Description;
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
				RequestThrottle.Instance.Complete();
				// Reached on every branch, so the throttle is released once per request before the
				// task completes.
				taskCompletionSource.SetResult(response);
			});

			return taskCompletionSource.Task;
		}

		public Task<IRestResponse> ValidateKeyCode(string vinId, string keyCode, Action<string> success, Action<string, string> failure, bool retried = false)
		{
			MvxSubscriptionToken _refreshed = null;
			MvxSubscriptionToken _refreshFailed = null;

			var taskCompletionSource = new TaskCompletionSource<IRestResponse>();

			if (!CrossConnectivity.Current.IsConnected)
			{
				failure(string.Empty, string.Empty);
				taskCompletionSource.SetResult(null);
				return taskCompletionSource.Task;
			}
			// Unlike ValidateVIN, the VIN is not part of the path; it travels as a parameter
			// together with the key code.
			var client = new RestClient(string.Format("{0}/VinService/ValidateKey", HelperBase.Url));
			var request = RequestThrottle.Instance.Create(Method.GET);

			request.AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);

			if (HelperBase.SocialMediaToken != null)
			{
				request.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);
			}
			request.AddHeader("Accept-Language", Constants.SystemLanguage());
			request.RequestFormat = DataFormat.Json;
			// On a GET request RestSharp places GetOrPost parameters in the query string, so vinNo
			// and keyCode appear as URL query values.
			request.AddParameter("vinNo", vinId, ParameterType.GetOrPost);
			request.AddParameter("keyCode", keyCode, ParameterType.GetOrPost);

			client.ExecuteAsync(request, async response =>
			{
				if (response != null)
				{
					if (response.StatusCode == System.Net.HttpStatusCode.OK)
					{
						var validateVinKeyResponse = HelperBase.Deserialize<ValidateKeyCodeResponse>(response.Content);
						if (validateVinKeyResponse != null)
						{
							success(validateVinKeyResponse.Status);
						}
						else
						{
							failure("0", Resources.unknownError);
						}
					}
					else if (!retried && (response.StatusCode == System.Net.HttpStatusCode.Forbidden || response.StatusCode == System.Net.HttpStatusCode.Unauthorized))
					{
						// As in ValidateVIN, only the first attempt refreshes; the reissue passes
						// the same VIN and key code with retried set to true.
						_refreshed = _messenger.Subscribe<AuthRefreshSuccessful>(message =>
						{
							_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
							_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
							ValidateKeyCode(vinId, keyCode, RefreshSuccess =>
							{
								success(RefreshSuccess);
							}, (RefreshFailCode, RefreshFailMessage) =>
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
						// The refresh outcome arrives through one of the two subscriptions above,
						// which then either reissue the call or report "0" with the generic
						// message.
						await HelperBase.TryTokenRefresh();
					}
					else
					{
						// The Error object's Id and Description are passed through when present;
						// otherwise the generic "0" failure is used.
						var validateVinKeyResponse = HelperBase.Deserialize<ValidateKeyCodeResponse>(response.Content);
						if (validateVinKeyResponse != null && validateVinKeyResponse.Error != null)
						{
							var errorId = validateVinKeyResponse.Error.Id;
							var errorMessage = validateVinKeyResponse.Error.Description;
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
				// Runs after all outcomes, including the refresh path, so each Create on the
				// throttle is matched by one Complete.
				RequestThrottle.Instance.Complete();
				taskCompletionSource.SetResult(response);
			});

			return taskCompletionSource.Task;
		}
	}
}
