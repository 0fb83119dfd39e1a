using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using RalriZa.Core.Entities;
using RestSharp;
namespace RalriZa.Core.Services
{
    /// <summary>
    /// Contract for owner's manuals. The sync and check members work over vehicle lists, the web
    /// call looks manuals up by model year and model name, and GetOwnersManuals returns the
    /// collection directly instead of through a callback.
    /// </summary>
    public interface IOwnersManualService
    {
        Task OwnersManualsSync();

        /// <summary>
        /// Unlike OwnersManualsCheck, this method takes no failure callback.
        /// </summary>
        Task OwnersManualPDFCheck(ObservableCollection<Vehicle> vehiclelist);

        Task OwnersManualsCheck(ObservableCollection<Vehicle> vehiclelist, Action<string> failure);

        Task DeleteOwnersManuals(Vehicle vehicle);

        /// <summary>
        /// The year is an int and the model a string, so callers must pull both from a Vehicle
        /// before calling.
        /// </summary>
        Task<IRestResponse> GetOwnersManualsWithWebService(int year, string model, Action<ObservableCollection<OwnersManual>> success, Action<string, string> failure, bool retried = false);

        Task<ObservableCollection<OwnersManual>> GetOwnersManuals(Vehicle vehicle, Action<string> failure);
    }
}
