/*
 * Exposes a lazily built command that, when run with a token string, posts a fixed JSON payload to
 * a REST endpoint with the token as the Authorization header. The asynchronous response callback
 * does nothing with the reply.
 */
using System;

using MvvmCross.Core.ViewModels;

using RestSharp;
using Newtonsoft.Json;

namespace RalriZa.Core.ViewModels
{
	public class FacebookViewModel : ViewModelBase
	{
        private MvxCommand<string> _gohomecommand;
        
        #region === Constructors ===
        public FacebookViewModel()
        {
        }
        #endregion

        #region === MvxCommands ===
        public MvxCommand<string> GoHomeCommand
        {
            get
            {
                // The null-coalescing assignment builds the command on first read only, so every
                // later read returns the same instance.
                _gohomecommand = _gohomecommand ?? new MvxCommand<string>((token) =>
                {
                    var client = new RestSharp.RestClient("https://oauthtest.example/echo/resource"); 
                    var request = new RestSharp.RestRequest(RestSharp.Method.POST);
                    request.AddHeader("Ocp-Apim-Subscription-Key", "YOUR_SUBSCRIPTION_KEY"); 
                    var data = new { Mode = "train", Speed = 125, Distance = 90, Unit = "mph" };
                    request.RequestFormat = RestSharp.DataFormat.Json;
                    request.AddHeader("Authorization", token);
                    // The anonymous object is serialized to JSON and sent as the raw request body
                    // rather than as form fields.
                    Parameter bodyParameter = new Parameter(null, JsonConvert.SerializeObject(data), ParameterType.RequestBody)
                    {
                        Type = ParameterType.RequestBody,
                        Value = JsonConvert.SerializeObject(data)
                    };
                    request.AddParameter(bodyParameter);
                    client.ExecuteAsync(request, (response) => {
                    });
                });
               
                return _gohomecommand;
            }
        }

        #endregion
    }
}
