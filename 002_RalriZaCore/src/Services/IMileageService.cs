using System;
using System.Threading.Tasks;
using RalriZa.Core.Entities;
using RestSharp;
namespace RalriZa.Core.Services
{
    /// <summary>
    /// Contract for mileage: the Vin and Mileage are held as strings, and two calls send mileage
    /// for a vehicle.
    /// </summary>
    public interface IMileageService
    {
        string Vin { get; set; }

        string Mileage { get; set; }

        /// <summary>
        /// Takes a ServiceInterval along with the vehicle and reports through two-string failure
        /// callbacks, whereas UpdateServerMileage takes only a one-string failure callback.
        /// </summary>
        Task<IRestResponse> SetMileage(Vehicle vehicle, ServiceInterval serviceInterval, Action<string> success, Action<string, string> failure, bool retried = false);

        Task UpdateServerMileage(Vehicle vehicle, Action<string> failure);
    }
}
