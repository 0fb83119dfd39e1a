/*
 * Keeps the current customer in memory, caches it as an encrypted JSON file and fetches, updates
 * and files service cases for it over REST. Each web method returns a task that completes with the
 * raw response from inside the RestSharp callback, after the success or failure callback has run.
 * A 401 or 403 answer starts a token refresh and waits for a refresh message on the messenger. If
 * the refresh succeeds, the method calls itself once with retried set to true. Offline calls
 * report failure with an empty code and message and complete with null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Messages;
using Newtonsoft.Json;
using RestSharp;

namespace RalriZa.Core.Services
{
	public class CustomerService : ICustomerService
	{
		private readonly IMvxFileStore _filesystem;
		private readonly IMvxMessenger _messenger;

		public CustomerService(IMvxFileStore filesystem, IMvxMessenger messenger)
		{
			_messenger = messenger;
			_filesystem = filesystem;
		}

		/// <summary>
		/// Shared state: set by fetches, updates and rehydration, and written to disk by
		/// PersistUser.
		/// </summary>
		public User User { get; set; }
		/// <summary>
		/// Within this class it is only cleared, by DeleteUser.
		/// </summary>
		public string CaseID { get; set; }
		public bool IgnoreOwnershipPhotoValidation { get; set; }

		/// <summary>
		/// On a 200 answer whose user list is empty, neither callback runs, but the task still
		/// completes.
		/// </summary>
		public Task<IRestResponse> GetCustomerWithWebService(Action<User> success, Action<string, string> failure, bool retried = false)
		{
			var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
			if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
			{
				failure(string.Empty, string.Empty);
				taskCompletionSource.SetResult(null);
				return taskCompletionSource.Task;
			}

			var client = new RestClient(HelperBase.Url + "/" + "CustomerService");
			// The request comes from RequestThrottle, and the Complete call at the end of the
			// callback pairs with it.
			var request = RequestThrottle.Instance.Create(Method.GET);
			request.AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);
			if (HelperBase.SocialMediaToken != null)
			{
				request.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);
			}
			request.AddHeader("Accept-Language", Constants.SystemLanguage());
			// The task is completed after the branches below, so an awaiting caller already sees
			// what its callbacks set.
			client.ExecuteAsync(request, async response =>
			{
				if (response == null)
				{
					failure("0", Resources.unknownError);
				}
				else if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					var result = HelperBase.Deserialize<GetCustomerResponse>(response.Content);
					if (result != null)
					{
						if (result.UserList.Count > 0)
						{
							User = result.UserList.FirstOrDefault();
							// Runs before success so the DisplayFormerlyOwned value from the
							// cached file replaces the server's value.
							SetDisplayFormerlyOwned();
							success(User);
						}
					}
					else
					{
						failure("0", Resources.unknownError);
					}
				}
				else if (response != null && !retried && (response.StatusCode == System.Net.HttpStatusCode.Forbidden || response.StatusCode == System.Net.HttpStatusCode.Unauthorized))
				{
					// Both tokens are declared first so that each handler can remove both
					// subscriptions. Whichever message arrives first ends the wait, and only one
					// outcome runs.
					MvxSubscriptionToken _refreshed = null;
					MvxSubscriptionToken _refreshFailed = null;

					_refreshed = _messenger.Subscribe<AuthRefreshSuccessful>((message) => {
						_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
						_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);

						// Passing retried = true makes a second 401 or 403 fall to the generic
						// failure branch instead of refreshing again. The outer task does not wait
						// for this retry.
						GetCustomerWithWebService((RefreshSuccess) => {
							success(RefreshSuccess);
						}, (RefreshFailCode, RefreshFailMessage) => {
							failure(RefreshFailCode, RefreshFailMessage);
						}, true);
					});

					_refreshFailed = _messenger.Subscribe<AuthRefreshError>((message) => {
						_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
						_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
						failure("0", Resources.unknownError);
					});

					// Both subscriptions exist before the refresh starts, so a message published
					// during it is not missed.
					await HelperBase.TryTokenRefresh();
				}
				else
				{
					// failure in web service. look at the result, do some shit
					var result = HelperBase.Deserialize<GetCustomerResponse>(response.Content);
					// Server errors carry an Id and a text, which go to failure as code and
					// message.
					if (result != null && result.Error != null)
					{
						string id = result.Error.Id;
						string error = result.Error.Error;
						failure(id, error);
					}
					else
					{
						failure("0", Resources.unknownError);
					}
				}
				RequestThrottle.Instance.Complete();
				taskCompletionSource.SetResult(response);
			});
			return taskCompletionSource.Task;
		}
		/// <summary>
		/// Static, so every instance shares it and writes to customer.json are serialised.
		/// </summary>
		private static object _lock = new object();
		public Task<IRestResponse> UpdateCustomer(User user, Action<string> success, Action<string, string> failure, bool retried = false)
		{
			var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
			if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
			{
				failure(string.Empty, string.Empty);
				taskCompletionSource.SetResult(null);
				return taskCompletionSource.Task;
			}

			// Not awaited: the in-memory user and the cache file take the new values before the
			// server answers, and they keep them even if the update fails.
			Task.Run(() =>
			{
				User = user;
				PersistUser();
			});

			var client = new RestClient(HelperBase.Url + "/" + "CustomerService/update");
			var request = new RestRequest(Method.PUT);
			request.AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);
			if (HelperBase.SocialMediaToken != null)
			{
				request.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);
			}
			// The whole user object is sent as the JSON body.
			request.AddParameter("application/json", JsonConvert.SerializeObject(user), ParameterType.RequestBody);
			client.ExecuteAsync(request, async response =>
			{
				if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					var result = HelperBase.Deserialize<UpdateCustomerResponse>(response.Content);
					if (result != null)
					{
						// Success receives the server's Status string rather than a user.
						success(result.Status);
					}
					else
					{
						failure("0", Resources.unknownError);
					}
				}
				else if (response != null && !retried && (response.StatusCode == System.Net.HttpStatusCode.Forbidden || response.StatusCode == System.Net.HttpStatusCode.Unauthorized))
				{
					MvxSubscriptionToken _refreshed = null;
					MvxSubscriptionToken _refreshFailed = null;

					_refreshed = _messenger.Subscribe<AuthRefreshSuccessful>((message) => {
						_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
						_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);

						UpdateCustomer(user, (RefreshSuccess) => {
							success(RefreshSuccess);
						}, (RefreshFailCode, RefreshFailMessage) => {
							failure(RefreshFailCode, RefreshFailMessage);
						}, true);
					});

					_refreshFailed = _messenger.Subscribe<AuthRefreshError>((message) => {
						_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
						_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
						failure("0", Resources.unknownError);
					});

					await HelperBase.TryTokenRefresh();
				}
				else
				{
					// failure in web service. look at the result, do some shit
					var result = HelperBase.Deserialize<UpdateCustomerResponse>(response.Content);
					if (result != null && result.Error != null)
					{
						string id = result.Error.Id;
						// This response type reports its text in Description.
						string error = result.Error.Description;

						// SCI_0000 starts a token refresh and one retry of the same update. Failure
						// is still reported below for this first attempt, so callers can see a
						// failure followed by a success.
						if (!retried && id == "SCI_0000")
						{
							MvxSubscriptionToken _refreshed = null;
							MvxSubscriptionToken _refreshFailed = null;

							_refreshed = _messenger.Subscribe<AuthRefreshSuccessful>((refreshmessage) =>
							{
								_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
								_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);

								UpdateCustomer(user, (RefreshSuccess) => {
									success(RefreshSuccess);
								}, (RefreshFailCode, RefreshFailMessage) => {
									failure(RefreshFailCode, RefreshFailMessage);
								}, true);
							});

							// Only unsubscribes, because failure for this attempt is reported just
							// below anyway.
							_refreshFailed = _messenger.Subscribe<AuthRefreshError>((refreshmessage) =>
							{
								_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
								_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
							});

							await HelperBase.TryTokenRefresh();
						}

						failure(id, error);
					}
					else
					{
						failure("0", Resources.unknownError);
					}
				}
				taskCompletionSource.SetResult(response);
			});
			return taskCompletionSource.Task;
		}

		/// <summary>
		/// Loads the customer from memory, then the cache file, then the web service, stopping at
		/// the first that has one. A fetched user is not written to disk here.
		/// </summary>
		public async Task GetCustomerDetails(Action<string> failure)
		{
			if (User == null)
			{
				User = RehydrateUser();

				if (User == null)
				{
					await GetCustomerWithWebService(result => {
						User = result;
					}, (code, message) => {
						// Both empty means the offline path, so it is shown as a lost connection.
						if(string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(message))
						{
							failure(Resources.connectionLost);
						}
						else
						{
							failure(message);
						}					
					});
				}
			}
		}

		/// <summary>
		/// Starts from the cached user, then replaces and persists it if the fetch succeeds.
		/// Failures are ignored, so the cached copy stays.
		/// </summary>
		public async Task CustomerDetailsBackgroundSync()
		{
			User = RehydrateUser();

			await GetCustomerWithWebService(result => {
				User = result;
				PersistUser();
			}, (code, message) => {
			});
		}

		public async Task CustomerStartupRehydration()
		{
			User = RehydrateUser();
		}

		/// <summary>
		/// Reads and decrypts customer.json and deserialises it. If the file is missing or holds
		/// null, it returns the current User instead. For example, after DeleteUser the file holds
		/// the serialised text "null", which deserialises to null, so the in-memory User (also
		/// null) is returned.
		/// </summary>
		public User RehydrateUser()
		{
			string file = _filesystem.NativePath("customer.json");

			byte[] fileData;
			User rehydratedUser = null;
			var success = _filesystem.TryReadBinaryFile(file, out fileData);
			if (success)
			{
				rehydratedUser = JsonConvert.DeserializeObject<User>(HelperBase.Decrypt(fileData));
			}

			if (rehydratedUser != null)
			{
				return rehydratedUser;
			}
			else
			{
				return User;
			}
		}

		/// <summary>
		/// Serialises whatever User holds, null included, then encrypts it and overwrites the file.
		/// </summary>
		public void PersistUser()
		{
			lock(_lock)
			{
				string file = _filesystem.NativePath("customer.json");
				
				var stringified = JsonConvert.SerializeObject(User);
				var encrypted = HelperBase.Encrypt(stringified);

				_filesystem.WriteFile(file, encrypted);
			}
		}

		/// <summary>
		/// Only rehydrates from the file, and only when nothing is loaded; no web call is made.
		/// </summary>
		public async Task GetCustomerDetailsFromCustomerSupport()
		{
			if (User == null)
			{
				User = RehydrateUser();
			}
		}

		/// <summary>
		/// Packs the form fields into one CustomerServiceRequestInput and posts it as JSON. Success
		/// receives the returned Status.
		/// </summary>
		public Task<IRestResponse> SendCustomerServiceRequest(string firstname, string lastname, string postalcode, string keycode, string vin, string notes, string phone, string email, string image, Action<string> success, Action<string, string> failure, bool retried = false)
		{
			var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
			if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
			{
				failure(string.Empty, string.Empty);
				taskCompletionSource.SetResult(null);
				return taskCompletionSource.Task;
			}

			var csr = new CustomerServiceRequestInput
			{
				FirstName = firstname,
				LastName = lastname,
				PostalCode = postalcode,
				KeyCode = keycode,
				Vin = vin,
				Phone = phone,
				Email = email,
				Image = image,
				Notes = notes
			};

			var client = new RestClient(HelperBase.Url + "/" + "Case/Add");
			var request = new RestRequest(Method.POST);
			request.AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);
			if (HelperBase.SocialMediaToken != null)
			{
				request.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);
			}
			request.AddParameter("application/json", JsonConvert.SerializeObject(csr), ParameterType.RequestBody);

			client.ExecuteAsync(request, async (response) =>
			{
				if (response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					var result = HelperBase.Deserialize<CustomerServiceRequestResponse>(response.Content);
					if (result != null)
					{
						success(result.Status);
					}
					else
					{
						failure("0", Resources.unknownError);
					}
				}
				else if (response != null && !retried && (response.StatusCode == System.Net.HttpStatusCode.Forbidden || response.StatusCode == System.Net.HttpStatusCode.Unauthorized))
				{
					MvxSubscriptionToken _refreshed = null;
					MvxSubscriptionToken _refreshFailed = null;

					_refreshed = _messenger.Subscribe<AuthRefreshSuccessful>((message) => {
						_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
						_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
						SendCustomerServiceRequest(firstname, lastname, postalcode, keycode, vin, notes, phone, email, image, (RefreshSuccess) => {
							success(RefreshSuccess);
						}, (RefreshFailCode, RefreshFailMessage) => {
							failure(RefreshFailCode, RefreshFailMessage);
						}, true);
					});

					_refreshFailed = _messenger.Subscribe<AuthRefreshError>((message) => {
						_messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
						_messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
						failure("0", Resources.unknownError);
					});

					await HelperBase.TryTokenRefresh();
				}
				else
				{
					// failure in web service. look at the result, do some shit
					var result = HelperBase.Deserialize<AddVehicleResponse>(response.Content);
					if (result != null && result.Error != null)
					{
						string id = result.Error.Id;
						string error = result.Error.Description;
						failure(id, error);
					}
					else
					{
						failure("0", Resources.unknownError);
					}
				}
				taskCompletionSource.SetResult(response);
			});
			return taskCompletionSource.Task;
		}

		/// <summary>
		/// True only when a user is already loaded and a fresh fetch calls success. This relies on
		/// the fetch task completing after its callback. The fetch also replaces User.
		/// </summary>
		public async Task<bool> VerifyUserHasRegistered()
		{
			if (User != null)
			{
				var result = false;
				await GetCustomerWithWebService((success) => {
					result = true;
				}, (code, message) => {
					
				});
				return result;
			}
			return false;
		}

		/// <summary>
		/// Compares the cached user with a freshly fetched one on street address and first and last
		/// name. If a cached user exists, any fetch failure also counts as a change. With no cached
		/// user, the result is false. If no file exists, previousUser is the in-memory User before
		/// the fetch.
		/// </summary>
		public async Task<bool> HasUserChanged()
		{
			User previousUser = RehydrateUser();
			var hasChanged = false;
			await GetCustomerWithWebService((success) => {

				if(previousUser != null)
				{
					if(previousUser.StreetAddress != User.StreetAddress || previousUser.FirstName != User.FirstName || previousUser.LastName != User.LastName)
					{
						hasChanged = true;
					}
				}
			}, (code, message) => {

				if (previousUser != null)
				{
					hasChanged = true;
				}
			});
			return hasChanged;
		}

		/// <summary>
		/// Clears memory, deletes the file, then persists the null user. The file therefore exists
		/// again but rehydrates to no customer.
		/// </summary>
		public async Task<bool> DeleteUser()
		{
			User = null;
			CaseID = string.Empty;
			var FILE_NAME = _filesystem.NativePath("customer.json");
			await Task.Run(() => { _filesystem.DeleteFile(FILE_NAME); });
			PersistUser();

			return true;
		}

		/// <summary>
		/// When no cache file exists, RehydrateUser returns the User just assigned, so the flag is
		/// copied onto itself and stays unchanged.
		/// </summary>
		void SetDisplayFormerlyOwned()
		{
			var rehydratedUser = RehydrateUser();

			User.DisplayFormerlyOwned = rehydratedUser.DisplayFormerlyOwned;
		}

	}
}
