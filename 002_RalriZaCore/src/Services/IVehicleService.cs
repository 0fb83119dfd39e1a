using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RestSharp;
namespace RalriZa.Core.Services
{
    /// <summary>
    /// Contract for vehicle data. It holds the current Vehicle and the VehicleList, plus flags for
    /// a failed call and for formerly owned vehicles. Low-level web calls return the RestSharp
    /// response and report through callbacks with a two-string failure. Higher-level members such
    /// as GetVehicleList and RegistrationVehicleListSync take a one-string failure callback, and
    /// some sync members take none. The list has a rehydrate, persist and sync cycle like the
    /// customer and contacts services, and images are handled both as a WebServiceImage through web
    /// calls and as raw bytes through RehydrateImageFile.
    /// </summary>
    public interface IVehicleService
    {
        Vehicle Vehicle { get; set; }

        ObservableCollection<Vehicle> VehicleList { get; set; }

        string PDFFilePath { get; set; }

        bool ServiceCallFailed { get; set; }

        bool SelectedNoLongerOwn { get; set; }

        bool DisplayingFormerlyOwned { get; set; }

        /// <summary>
        /// Takes the registration fields already held by IRegistrationService, plus an
        /// isRegistration flag that separates the registration flow from other adds.
        /// </summary>
        Task<IRestResponse> AddVehicle(string vinId, string keyCode, string firstName, string lastName,
                                       string postalCode, bool isRegistration, Action<string> success, Action<string, string> failure, bool retried = false);

        Task<IRestResponse> GetVehicleImage(
            string vin, Action<WebServiceImage> success, Action<string, string> failure, bool retried = false);

        /// <summary>
        /// The content and its contentType are passed as strings, and the success callback receives
        /// the resulting WebServiceImage.
        /// </summary>
        Task<IRestResponse> UploadVehicleImage(
            string vinId, string content, string contentType, Action<WebServiceImage> success,
            Action<string, string> failure, bool retried = false);

        Task<IRestResponse> GetVehiclesOwned(Action<ObservableCollection<Vehicle>> success, Action<string, string> failure, bool retried = false);

        /// <summary>
        /// The interval lookup is keyed on model year, model name, cylinder count and turbo flag,
        /// so all four must be known for the vehicle.
        /// </summary>
        Task<IRestResponse> GetServiceIntervals(int modelYear, string modelName, int cylinders, bool isTurbo, Action<ObservableCollection<ServiceInterval>> success, Action<string, string> failure, bool retried = false);

        /// <summary>
        /// Ownership removal takes a string type alongside the VIN; the valid values are not fixed
        /// by this interface.
        /// </summary>
        Task<IRestResponse> RemoveVinOwnership(string vinId, string type, Action<string> success, Action<string, string> failure, bool retried = false);

        /// <summary>
        /// Returns the restored list directly, while PersistVehicleList returns only a Task.
        /// </summary>
        Task<ObservableCollection<Vehicle>> RehydrateVehicleList();

        Task PersistVehicleList();

        Task PopulateMileageIntervalsWithWebService(Vehicle vehicle, Action<string> failure);

        Task VehicleListBackgroundSync();

        Task GetVehicleMileagePickerOptions(Vehicle vehicle);

        /// <summary>
        /// Returns a ServiceResponse instead of invoking callbacks, so errors must be read from the
        /// returned object.
        /// </summary>
        Task<ServiceResponse> GetVehicleMaintenanceElements(Vehicle vehicle);

        Task GetVehicleList(Action<string> failure);

        /// <summary>
        /// Takes the photo as a Stream, so the caller owns opening it and decides whether to
        /// dispose it after the task completes.
        /// </summary>
        Task TakeVehiclePictureAndUpload(Stream photo, string vin, Action<string> failure);

        Task SyncVehicleImages(ObservableCollection<Vehicle> vehiclelist);

        Task RegistrationVehicleListSync(Action<string> failure);

        Task VehicleListStartupRehydration();

        Task VehicleListDownstreamSync();

        /// <summary>
        /// Returns raw bytes rather than a WebServiceImage, unlike the web image calls.
        /// </summary>
        Task<byte[]> RehydrateImageFile(Vehicle vehicle);

        Task PopulateVehicleImage(Vehicle vehicle);

        Task LoadImages(ObservableCollection<Vehicle> vehiclelist);

        /// <summary>
        /// DeleteData reports only a bool, whereas DeleteWrongLanguageData reports failures through
        /// its callback.
        /// </summary>
        Task<bool> DeleteData();

        Task DeleteWrongLanguageData(Action<string> failure);
    }
}
