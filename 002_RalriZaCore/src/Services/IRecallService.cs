using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RestSharp;
namespace RalriZa.Core.Services
{
    /// <summary>
    /// Contract for recall lookups by VIN; VinId is held as a property and is also passed
    /// explicitly to the web call.
    /// </summary>
    public interface IRecallService
    {
        string VinId { get; set; }

        /// <summary>
        /// Results arrive through the success callback as an ObservableCollection, and the
        /// RestSharp response is returned as well.
        /// </summary>
        Task<IRestResponse> GetRecallsWithWebService(string vinId, Action<ObservableCollection<Recall>> success, Action<string, string> failure, bool retried = false);

    }
}
