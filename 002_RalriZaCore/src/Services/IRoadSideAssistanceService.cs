using System;
using System.Threading.Tasks;
using RalriZa.Core.Entities;
using RestSharp;
namespace RalriZa.Core.Services
{
    
    /// <summary>
    /// Contract for roadside assistance contacts. It follows the same pattern as the customer
    /// service: a cached Contacts value, a web call with callbacks, startup rehydration, background
    /// sync and persistence.
    /// </summary>
    public interface IRoadSideAssistanceService
    {
        Contacts Contacts { get; set; }

        Task<IRestResponse> GetContactsWithWebService(Action<Contacts> success, Action<string, string> failure, bool retried = false);

        Task GetRoadsideAssistanceContacts(Action<string> failure);

        Task RoadsideAssistanceBackgroundSync();

        Task RoadsideAssistanceStartupRehydration();

        /// <summary>
        /// Unlike RehydrateUser in the customer service, this returns a Task, so callers must await
        /// it.
        /// </summary>
        Task<Contacts> RehydrateContacts();

        Task PersistContacts();
    }
}
