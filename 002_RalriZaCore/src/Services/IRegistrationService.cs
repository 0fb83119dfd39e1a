using System;
using System.Threading.Tasks;
using RestSharp;
namespace RalriZa.Core.Services
{
    /// <summary>
    /// Contract for the registration flow: the VIN, key code, name and postal code are held as
    /// properties between steps, and an int FailedAttempts counter sits alongside them.
    /// </summary>
    public interface IRegistrationService
    {
        string VIN { get; set; }

        string KeyCode { get; set; }

        string LastName { get; set; }

        string FirstName { get; set; }

        string PostalCode { get; set; }

        int FailedAttempts { get; set; }

        /// <summary>
        /// Validation results come through the callbacks, with an optional retried flag that
        /// defaults to false.
        /// </summary>
        Task<IRestResponse> ValidateVIN(string vinNo, Action<string> success, Action<string, string> failure, bool retried = false);

        /// <summary>
        /// Key-code validation takes the VIN again, so the caller must supply both values.
        /// </summary>
        Task<IRestResponse> ValidateKeyCode(string vinNo, string keyCode, Action<string> success, Action<string, string> failure, bool retried = false);
    }
}
