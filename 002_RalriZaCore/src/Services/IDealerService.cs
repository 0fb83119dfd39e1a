/*
 * Contract for dealer lookups: the VinId, DealerID, QueryStringId and QuerySource properties hold
 * state between screens, and the two web calls return the RestSharp response and also invoke
 * callbacks.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RestSharp;
namespace RalriZa.Core.Services
{
    public interface IDealerService
    {
        string VinId { get; set; }

        string DealerID { get; set; }

        string QueryStringId { get; set; }

        DealerQuerySource.Source QuerySource { get; set; }

        /// <summary>
        /// The id is an int here, while the DealerID property and SetPreferredDealer use string
        /// ids.
        /// </summary>
        Task<IRestResponse> GetDealer(int id, Action<ObservableCollection<Dealer>> success, Action<string, string> failure, bool retried = false);

        /// <summary>
        /// The servicing and sales dealer ids are passed separately, so one call can set both
        /// preferences for a vehicle.
        /// </summary>
        Task<IRestResponse> SetPreferredDealer(string vinId, string servicingDealerId, string salesDealerId, Action<string> success, Action<string, string> failure, bool retried = false);

    }
}
