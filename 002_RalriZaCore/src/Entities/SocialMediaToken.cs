/*
 * Holds an OAuth id token and refresh token, and saves the object through HelperBase.PersistSMT on
 * every assignment. RefreshOAuthToken awaits GetRefreshToken, which posts a form-encoded
 * refresh_token grant to the configured token URL through RestSharp. It completes a
 * TaskCompletionSource from the reply callback. On 200 OK both tokens and their settings entries
 * are overwritten with the new values. On 400 or 401 they are cleared.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Xamarin.Auth;
using RalriZa.Core.Helpers;
using RestSharp;
using Cheesebaron.MvxPlugins.Settings.Interfaces;

namespace RalriZa.Core.Entities
{
	public class SocialMediaToken : EntityBase
	{
		string _token;
		string _refreshtoken;

		public SocialMediaToken ()
		{
		}

		public string Token {
			get{ return _token; }
			set { 
				// The field is set before PersistSMT is called, so the saved state already holds
				// the new token.
				_token = value;
				HelperBase.PersistSMT (this);
				RaisePropertyChanged (()=>Token);
			}
		}

		public string RefreshToken {
			get{ return _refreshtoken; }
			set { 
				_refreshtoken = value;
				HelperBase.PersistSMT (this);		
				RaisePropertyChanged (()=>RefreshToken);
			}
		}

		public async Task<bool> RefreshOAuthToken()
		{
			var response = await GetRefreshToken ();
             
			// Returns true only for a reply with 200 OK. A null result, which comes back when no
			// refresh token is held, gives false.
			if (response != null)
				return response.StatusCode == System.Net.HttpStatusCode.OK;
			else
				return false;
		}

		private Task<IRestResponse> GetRefreshToken()
		{
			try
			{
				TaskCompletionSource<IRestResponse> tcs = new TaskCompletionSource<IRestResponse>();

				Dictionary<string, string> d = new Dictionary<string, string>();
				IOAuthSettings oAuthSettings = Mvx.Resolve<IOAuthSettings>();

				// Without a refresh token no request is sent, and the task completes at once with
				// null.
				if ( RefreshToken != null )
				{
					d.Add("grant_type", "refresh_token");
					d.Add("client_id", oAuthSettings.ClientId.ToString() );
					d.Add("scope", oAuthSettings.Scope );
					d.Add("refresh_token", RefreshToken.ToString() );
					d.Add("redirect_uri", oAuthSettings.RedirectUrl );

					var client = new RestClient(oAuthSettings.TokenUrl);
					var request = new RestRequest();
					request.Method = Method.POST;
					var param = new Parameter("application/x-www-form-urlencoded", WebUtilities.FormEncode(d), ParameterType.RequestBody)
					{
						Name = "application/x-www-form-urlencoded",
						Value = WebUtilities.FormEncode(d),
						Type = ParameterType.RequestBody
					};

					client.DefaultParameters.Clear();
					request.AddHeader("content-type", "application/x-www-form-urlencoded");
					request.Parameters.Add(param);
					client.ExecuteAsync(request, response => 
					{ 
						if( response.StatusCode==System.Net.HttpStatusCode.OK )
						{
							var r = JsonConvert.DeserializeObject<AADB2CToken>(response.Content);
							// Assigning Token and then RefreshToken calls PersistSMT twice. The
							// first call sees the new id token beside the old refresh token.
							Token = r.id_token;
							RefreshToken = r.refresh_token;
							Mvx.Resolve<ISettings>().AddOrUpdateValue("Token", r.id_token);
							Mvx.Resolve<ISettings>().AddOrUpdateValue("RefreshToken", r.refresh_token);
						}
						else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest || response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
						{
							// The token server rejected the refresh token (such as 400 invalid_grant):
							// both tokens are cleared in memory and in settings, forcing a fresh
							// sign-in. No reply, a timeout or a server error keeps them for a later try.
							Token = null;
							RefreshToken = null;
							Mvx.Resolve<ISettings>().AddOrUpdateValue("Token", string.Empty);
							Mvx.Resolve<ISettings>().AddOrUpdateValue("RefreshToken", string.Empty);
						}

						// The task handed back by GetRefreshToken completes only here, after the
						// status checks, so callers that await it see the updated tokens.
						tcs.SetResult(response); 
					}
					);
				}
				else
				{
					tcs.SetResult(null);
				}		

				return tcs.Task;
			}
			catch( Exception exe )
			{
				var message = exe.ToString();
			}

			return null;
		}
	}
}
