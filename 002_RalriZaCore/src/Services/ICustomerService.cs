/*
 * Contract for customer data: a cached User, a CaseID and a validation flag, plus calls that
 * return the raw RestSharp response and also report through callbacks. Low-level web calls take a
 * two-string failure callback, while the higher-level GetCustomerDetails takes a one-string one.
 * Every web call takes an optional retried flag that defaults to false.
 */
using System;
using System.Threading.Tasks;
using RalriZa.Core.Entities;
using RestSharp;
namespace RalriZa.Core.Services
{
    public interface ICustomerService
    {
        User User { get; set; }

        string CaseID { get; set; }

        bool IgnoreOwnershipPhotoValidation { get; set; }

        Task<IRestResponse> GetCustomerWithWebService(Action<User> success, Action<string, string> failure, bool retried = false);

        Task<IRestResponse> UpdateCustomer(User user, Action<string> success, Action<string, string> failure, bool retried = false);

        Task GetCustomerDetails(Action<string> failure);

        Task CustomerDetailsBackgroundSync();

        Task CustomerStartupRehydration();

        /// <summary>
        /// Unlike the other startup and sync members, RehydrateUser is synchronous and returns the
        /// User directly; PersistUser is its void counterpart.
        /// </summary>
        User RehydrateUser();

        void PersistUser();

        Task GetCustomerDetailsFromCustomerSupport();

        /// <summary>
        /// Every customer field and the image are passed as plain strings, along with the same
        /// success and failure callbacks as the other web calls.
        /// </summary>
        Task<IRestResponse> SendCustomerServiceRequest(string firstname, string lastname, string postalcode, string keycode, string vin, string notes, string phone, string email, string image, Action<string> success, Action<string, string> failure, bool retried = false);

        /// <summary>
        /// The last three members report their outcome only as a bool, with no callbacks.
        /// </summary>
        Task<bool> VerifyUserHasRegistered();

        Task<bool> HasUserChanged();

        Task<bool> DeleteUser();
    }
}
