using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using RalriZa.Core.Entities;
using RalriZa.Core.Helpers;
using RalriZa.Core.Messages;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using RestSharp;
using Xamarin.Forms;

namespace RalriZa.Core.Services
{
    /// <summary>
    /// The owner's vehicles: the server calls, the cached list in vehiclelist.json and the cached
    /// vehicle pictures. Every HTTP result goes through the success or failure callbacks before the
    /// returned task completes; offline calls report failure with two empty strings.
    /// </summary>
    public class VehicleService : IVehicleService
    {
        #region fields
        private readonly IMvxFileStore _filesystem;
        private readonly IMvxMessenger _messenger;
        ObservableCollection<Vehicle> _vehiclelist;

        /// <summary>
        /// Static, so every write of vehiclelist.json and every merge of a fresh list is
        /// serialised.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Serialises the writes of the picture files and of imagesvehiclelist.json.
        /// </summary>
        private static object _imagelock = new object();
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RalriZa.Core.Services.VehicleService"/> class.
        /// </summary>
        /// <param name="filesystem">File storage.</param>
        /// <param name="messenger">Messenger.</param>
        public VehicleService(IMvxFileStore filesystem,
                              IMvxMessenger messenger)
        {
            _messenger = messenger;
            _filesystem = filesystem;
        }
        #endregion

        #region properties
        public Vehicle Vehicle { get; set; }

        /// <summary>
        /// A new, non-empty list keeps the selected vehicle when its VIN is still there, and
        /// otherwise selects its first current vehicle, so Vehicle is never null while the list
        /// has vehicles.
        /// </summary>
        public ObservableCollection<Vehicle> VehicleList
        {
            get { return _vehiclelist; }
            set
            {
                _vehiclelist = value;

                if (_vehiclelist != null && _vehiclelist.Count > 0)
                {
                    var selected = Vehicle != null ? _vehiclelist.FirstOrDefault(v => v.Vin == Vehicle.Vin) : null;
                    Vehicle = selected ?? _vehiclelist.FirstOrDefault(v => !v.FormerlyOwned) ?? _vehiclelist.First();
                }
            }
        }

        public string PDFFilePath { get; set; }

        public bool ServiceCallFailed { get; set; }

        public bool SelectedNoLongerOwn { get; set; }

        public bool DisplayingFormerlyOwned { get; set; }
        #endregion

        #region webservice methods
        /// <summary>
        /// isRegistration false only checks the VIN, key code, names and postal code against the
        /// owner of record; true links the VIN to the customer.
        /// </summary>
        public Task<IRestResponse> AddVehicle(string vinId, string keyCode, string firstName, string lastName,
                                              string postalCode, bool isRegistration, Action<string> success, Action<string, string> failure, bool retried = false)
        {
            var input = new AddVehicleInput
            {
                VinId = vinId?.Trim().ToUpper(),
                KeyCode = keyCode?.Trim().ToUpper(),
                FirstName = firstName,
                LastName = lastName,
                PostalCode = postalCode,
                IsRegistration = isRegistration
            };
            return Call<AddVehicleResponse>(Method.POST, "/VehicleService", input, result => success(result.Status),
                                            () => AddVehicle(vinId, keyCode, firstName, lastName, postalCode, isRegistration, success, failure, true), failure, retried);
        }

        /// <summary>
        /// The picture reference the server holds for a VIN; a vehicle without a picture is a
        /// failure.
        /// </summary>
        public Task<IRestResponse> GetVehicleImage(string vin, Action<WebServiceImage> success, Action<string, string> failure, bool retried = false)
        {
            return Call<VehicleImageResponse>(Method.GET, $"/VehicleImageService/{vin}", null, result => success(result.WebServiceImage),
                                              () => GetVehicleImage(vin, success, failure, true), failure, retried);
        }

        public Task<IRestResponse> UploadVehicleImage(string vinId, string content, string contentType, Action<WebServiceImage> success,
                                                      Action<string, string> failure, bool retried = false)
        {
            var input = new UploadVehicleImageInput
            {
                Vin = vinId,
                Content = content,
                ContentType = contentType
            };
            return Call<UploadVehicleImageResponse>(Method.POST, "/VehicleImageService", input, result => success(result.Image),
                                                    () => UploadVehicleImage(vinId, content, contentType, success, failure, true), failure, retried);
        }

        /// <summary>
        /// The customer's vehicles; a reply without a list counts as an empty list.
        /// </summary>
        public Task<IRestResponse> GetVehiclesOwned(Action<ObservableCollection<Vehicle>> success, Action<string, string> failure, bool retried = false)
        {
            return Call<VinOwnershipResponse>(Method.GET, "/VinOwnershipService", null, result => success(result.VehicleList ?? new ObservableCollection<Vehicle>()),
                                              () => GetVehiclesOwned(success, failure, true), failure, retried);
        }

        /// <summary>
        /// The mileage intervals, in ascending order, with their picker texts in the current
        /// language.
        /// </summary>
        public Task<IRestResponse> GetServiceIntervals(int modelYear, string modelName, int cylinders, bool isTurbo, Action<ObservableCollection<ServiceInterval>> success, Action<string, string> failure, bool retried = false)
        {
            return Call<MaintenanceIntervalResponse>(Method.GET, $"/MaintenanceIntervalService/{modelYear}/{modelName}/{cylinders}/{isTurbo.ToString().ToLower()}", null,
                                                     result => success(result.Intervals ?? new ObservableCollection<ServiceInterval>()),
                                                     () => GetServiceIntervals(modelYear, modelName, cylinders, isTurbo, success, failure, true), failure, retried);
        }

        /// <summary>
        /// type "D": the customer no longer owns the vehicle; "H": still owned, hidden from the
        /// list.
        /// </summary>
        public Task<IRestResponse> RemoveVinOwnership(string vinId, string type, Action<string> success, Action<string, string> failure, bool retried = false)
        {
            var input = new RemoveVinOwnershipInput
            {
                VinId = vinId,
                Type = type
            };
            return Call<RemoveVinOwnershipResponse>(Method.POST, "/VinOwnershipService/remove", input, result => success(result.Status),
                                                    () => RemoveVinOwnership(vinId, type, success, failure, true), failure, retried);
        }

        /// <summary>
        /// The maintenance schedule for the same key as the intervals.
        /// </summary>
        private Task<IRestResponse> GetMaintenanceElementsWithWebService(int modelYear, string modelName, int cylinders, bool isTurbo, Action<Schedule> success, Action<string, string> failure, bool retried = false)
        {
            return Call<MaintenanceElementResponse>(Method.GET, $"/MaintenanceElementService/{modelYear}/{modelName}/{cylinders}/{isTurbo.ToString().ToLower()}", null, result =>
            {
                if (result.Schedule != null)
                {
                    success(result.Schedule);
                }
                else
                {
                    failure("0", Resources.unknownError);
                }
            }, () => GetMaintenanceElementsWithWebService(modelYear, modelName, cylinders, isTurbo, success, failure, true), failure, retried);
        }
        #endregion

        #region vehicle list
        /// <summary>
        /// Always fetches the list again; failure gets a message to show.
        /// </summary>
        public Task GetVehicleList(Action<string> failure)
        {
            return SyncVehicleList(failure);
        }

        public Task VehicleListBackgroundSync()
        {
            return SyncVehicleList(failure =>
            {
                //Do nothing on failure, the cached list stays
            });
        }

        public Task RegistrationVehicleListSync(Action<string> failure)
        {
            return SyncVehicleList(failure);
        }

        /// <summary>
        /// Reloads the list after the server side changed (a vehicle added or removed, a new
        /// mileage).
        /// </summary>
        public Task VehicleListDownstreamSync()
        {
            return SyncVehicleList(failure =>
            {
                //Do nothing on failure, the cached list stays
            });
        }

        public async Task VehicleListStartupRehydration()
        {
            VehicleList = await RehydrateVehicleList();
        }

        /// <summary>
        /// When the file is missing, unreadable or holds null, this returns the in-memory list,
        /// which may itself be null.
        /// </summary>
        public Task<ObservableCollection<Vehicle>> RehydrateVehicleList()
        {
            string file = _filesystem.NativePath(Constants.VehicleListJson);

            byte[] fileData;
            ObservableCollection<Vehicle> rehydratedVehicleList = null;
            if (_filesystem.TryReadBinaryFile(file, out fileData))
            {
                try
                {
                    rehydratedVehicleList = JsonConvert.DeserializeObject<ObservableCollection<Vehicle>>(HelperBase.Decrypt(fileData));
                }
                catch (Exception ex)
                {
                    MvxTrace.Trace(ex.Message);
                }
            }

            return Task.FromResult(rehydratedVehicleList ?? VehicleList);
        }

        /// <summary>
        /// Writes the encrypted list, including what is only held locally (mileage text, manuals,
        /// schedule, picture paths).
        /// </summary>
        public Task PersistVehicleList()
        {
            return Task.Run(() =>
            {
                lock (_lock)
                {
                    try
                    {
                        string file = _filesystem.NativePath(Constants.VehicleListJson);
                        var stringified = JsonConvert.SerializeObject(VehicleList);
                        _filesystem.WriteFile(file, HelperBase.Encrypt(stringified));
                    }
                    catch (Exception ex)
                    {
                        MvxTrace.Trace(ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// The list is replaced inside the success callback, so a list that arrives through a
        /// token-refresh retry, after this task has completed, still replaces it.
        /// </summary>
        private async Task SyncVehicleList(Action<string> failure)
        {
            if (VehicleList == null)
            {
                VehicleList = await RehydrateVehicleList();
            }

            Task persist = null;
            await GetVehiclesOwned(result =>
            {
                ServiceCallFailed = false;
                persist = UpdateVehicleList(result);
            }, (code, message) =>
            {
                ServiceCallFailed = true;
                failure(FailureMessage(code, message));
            });

            if (persist != null)
            {
                await persist;
            }
        }

        /// <summary>
        /// Each fresh vehicle takes over what the app holds locally for the same VIN, then the
        /// fresh list replaces the old one, a vehicle with no mileage ranges yet loads them (its
        /// card shows the server's mileage among them) and the list is written.
        /// </summary>
        private async Task UpdateVehicleList(ObservableCollection<Vehicle> vehiclelist)
        {
            lock (_lock)
            {
                var previousList = VehicleList != null ? VehicleList.ToList() : new List<Vehicle>();
                foreach (var vehicle in vehiclelist)
                {
                    var previous = previousList.FirstOrDefault(v => v.Vin == vehicle.Vin);
                    if (previous == null)
                    {
                        continue;
                    }

                    // The intervals go first, so that the text set below finds its interval.
                    vehicle.MileageIntervals = previous.MileageIntervals;
                    vehicle.MileageOptions = previous.MileageOptions;
                    vehicle.Interval = previous.Interval;
                    if (!previous.MileageText.Equals("(mileage)"))
                    {
                        vehicle.MileageText = previous.MileageText;
                    }
                    vehicle.MileageInt = previous.MileageInt;
                    // A pick not yet sent stays pending, so a later call still sends it.
                    vehicle.ChangedMileage = previous.ChangedMileage;
                    vehicle.Schedule = previous.Schedule;
                    vehicle.MiissingSchedulesmsg = previous.MiissingSchedulesmsg;
                    vehicle.OwnersManuals = previous.OwnersManuals;
                    vehicle.MissingOwnersManualsMsg = previous.MissingOwnersManualsMsg;
                    vehicle.KeyCode = previous.KeyCode;
                    vehicle.WebServiceImage = previous.WebServiceImage;
                    vehicle.ImageBytesFilePath = previous.ImageBytesFilePath;
                    vehicle.Image = previous.Image;
                }

                VehicleList = vehiclelist;
            }

            foreach (var vehicle in vehiclelist.Where(v => v.MileageIntervals == null))
            {
                await PopulateMileageIntervalsWithWebService(vehicle, failure =>
                {
                    MvxTrace.Trace(failure);
                });
            }

            await PersistVehicleList();
        }
        #endregion

        #region mileage and maintenance
        public async Task GetVehicleMileagePickerOptions(Vehicle vehicle)
        {
            if (vehicle == null)
            {
                return;
            }

            // On failure the options already held by the vehicle stay.
            await PopulateMileageIntervalsWithWebService(vehicle, failure =>
            {
                MvxTrace.Trace(failure);
            });

            if (VehicleList != null)
            {
                await PersistVehicleList();
            }
        }

        /// <summary>
        /// Fills MileageIntervals and MileageOptions, and selects the MileageText of the vehicle's
        /// mileage: the interval picked on this device (MileageInt), else the server's mileage.
        /// </summary>
        public async Task PopulateMileageIntervalsWithWebService(Vehicle vehicle, Action<string> failure)
        {
            if (vehicle == null)
            {
                return;
            }

            int modelYear;
            int cylinders;
            int.TryParse(vehicle.ModelYear, out modelYear);
            int.TryParse(vehicle.Cylinder, out cylinders);

            await GetServiceIntervals(modelYear, vehicle.Model, cylinders, vehicle.TurboBool, intervals =>
            {
                // Selecting the text here is not an edit by the user.
                var changedMileage = vehicle.ChangedMileage;

                vehicle.MileageIntervals = intervals;
                vehicle.MileageOptions = intervals.Select(i => i.Text).ToList();

                var mileage = vehicle.MileageInt;
                if (mileage <= 0)
                {
                    int.TryParse(vehicle.Mileage, out mileage);
                }

                var interval = intervals.FirstOrDefault(i => i.Interval == mileage);
                if (interval != null)
                {
                    vehicle.Interval = interval;
                    vehicle.MileageText = interval.Text;
                }
                else
                {
                    // With no known mileage the text is loaded as the placeholder, so the user's
                    // first pick counts as a change and reaches the server.
                    vehicle.MileageText = vehicle.MileageText;
                }

                vehicle.ChangedMileage = changedMileage;
            }, (code, message) =>
            {
                failure(FailureMessage(code, message));
            });
        }

        /// <summary>
        /// Fills the vehicle's Schedule. A server failure is kept as MiissingSchedulesmsg on the
        /// vehicle, the selected vehicle and the list entries with the same VIN; a lost
        /// connection is only returned.
        /// </summary>
        public async Task<ServiceResponse> GetVehicleMaintenanceElements(Vehicle vehicle)
        {
            var response = new ServiceResponse { success = false, errorMessage = null };
            if (vehicle == null)
            {
                return response;
            }

            int modelYear;
            int cylinders;
            int.TryParse(vehicle.ModelYear, out modelYear);
            int.TryParse(vehicle.Cylinder, out cylinders);

            await GetMaintenanceElementsWithWebService(modelYear, vehicle.Model, cylinders, vehicle.TurboBool, schedule =>
            {
                vehicle.Schedule = schedule;
                SetMissingSchedulesMessage(vehicle, null);
                response.success = true;
            }, (code, message) =>
            {
                if (string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(message))
                {
                    response.errorMessage = Resources.connectionLost;
                }
                else
                {
                    SetMissingSchedulesMessage(vehicle, message);
                    response.errorMessage = message;
                }
            });

            if (VehicleList != null)
            {
                await PersistVehicleList();
            }

            return response;
        }

        void SetMissingSchedulesMessage(Vehicle vehicle, string message)
        {
            vehicle.MiissingSchedulesmsg = message;
            if (Vehicle != null && Vehicle.Vin == vehicle.Vin)
            {
                Vehicle.MiissingSchedulesmsg = message;
            }
            if (VehicleList != null)
            {
                foreach (var v in VehicleList.Where(v => v.Vin == vehicle.Vin))
                {
                    v.MiissingSchedulesmsg = message;
                }
            }
        }
        #endregion

        #region images
        /// <summary>
        /// Uploads the photo (base64 of its bytes) and, once the server has it, caches it as the
        /// vehicle's picture.
        /// </summary>
        public async Task TakeVehiclePictureAndUpload(Stream photo, string vin, Action<string> failure)
        {
            if (photo == null)
            {
                return;
            }

            byte[] bytes;
            if (photo.CanSeek)
            {
                photo.Position = 0;
            }
            using (var memoryStream = new MemoryStream())
            {
                photo.CopyTo(memoryStream);
                bytes = memoryStream.ToArray();
            }
            if (photo.CanSeek)
            {
                photo.Position = 0;
            }

            Task persist = null;
            await UploadVehicleImage(vin, Convert.ToBase64String(bytes), "image/jpeg", image =>
            {
                SaveVehicleImage(vin, image, bytes);
                persist = VehicleList != null ? PersistVehicleList() : null;
            }, (code, message) =>
            {
                failure(FailureMessage(code, message));
            });

            if (persist != null)
            {
                await persist;
            }
        }

        /// <summary>
        /// Downloads the picture of every vehicle whose server picture changed (another
        /// lastModified) or is not cached yet.
        /// </summary>
        public async Task SyncVehicleImages(ObservableCollection<Vehicle> vehiclelist)
        {
            if (vehiclelist == null || !CrossConnectivity.Current.IsConnected)
            {
                return;
            }

            var tasks = new List<Task<bool>>();
            foreach (var vehicle in vehiclelist.ToList())
            {
                if (!string.IsNullOrWhiteSpace(vehicle.Vin))
                {
                    tasks.Add(SyncVehicleImage(vehicle));
                }
            }

            var changed = await Task.WhenAll(tasks);
            if (changed.Any(c => c) && VehicleList != null)
            {
                await PersistVehicleList();
            }
        }

        /// <summary>
        /// The cached picture bytes of a vehicle, or null when none is cached.
        /// </summary>
        public Task<byte[]> RehydrateImageFile(Vehicle vehicle)
        {
            byte[] bytes = null;
            if (vehicle != null)
            {
                var imagevehicle = RehydrateImageList().FirstOrDefault(i => i.VIN == vehicle.Vin);
                if (imagevehicle == null || string.IsNullOrEmpty(imagevehicle.ImageBytePath) || !_filesystem.TryReadBinaryFile(imagevehicle.ImageBytePath, out bytes))
                {
                    bytes = null;
                }
            }
            return Task.FromResult(bytes);
        }

        /// <summary>
        /// Shows the cached picture, or the default picture when none is cached.
        /// </summary>
        public async Task PopulateVehicleImage(Vehicle vehicle)
        {
            if (vehicle == null)
            {
                return;
            }

            var bytes = await RehydrateImageFile(vehicle);
            vehicle.Image = VehicleImage(bytes);
        }

        /// <summary>
        /// Shows the cached pictures at once, then brings them up to date with the server.
        /// </summary>
        public async Task LoadImages(ObservableCollection<Vehicle> vehiclelist)
        {
            if (vehiclelist == null)
            {
                return;
            }

            foreach (var vehicle in vehiclelist.ToList())
            {
                await PopulateVehicleImage(vehicle);
            }

            // Signed out (the returning-user screen), only the cached pictures are shown.
            if (HelperBase.IsLoggedIn())
            {
                await SyncVehicleImages(vehiclelist);
            }
        }

        /// <summary>
        /// Returns true when a new picture was cached.
        /// </summary>
        private async Task<bool> SyncVehicleImage(Vehicle vehicle)
        {
            WebServiceImage image = null;
            await GetVehicleImage(vehicle.Vin, result =>
            {
                image = result;
            }, (code, message) =>
            {
                //No picture on the server, or no answer: the cached or default picture stays
            });

            if (image == null || string.IsNullOrWhiteSpace(image.Uri))
            {
                return false;
            }

            var imagevehicle = RehydrateImageList().FirstOrDefault(i => i.VIN == vehicle.Vin);
            if (imagevehicle != null && !string.IsNullOrEmpty(imagevehicle.ImageBytePath) && _filesystem.Exists(imagevehicle.ImageBytePath) &&
                vehicle.WebServiceImage != null && vehicle.WebServiceImage.LastModified == image.LastModified)
            {
                return false;
            }

            var bytes = await DownloadImage(image.Uri);
            if (bytes == null)
            {
                return false;
            }

            // The list is written once by SyncVehicleImages.
            SaveVehicleImage(vehicle.Vin, image, bytes);
            return true;
        }

        /// <summary>
        /// Caches the picture bytes under {vin}_vehicleimage, records them in
        /// imagesvehiclelist.json, shows them on every vehicle with that VIN and publishes
        /// ImageSourceUpdated. The caller writes the vehicle list.
        /// </summary>
        private void SaveVehicleImage(string vin, WebServiceImage image, byte[] bytes)
        {
            var filename = $"{vin}_{Constants.ImageFilePath}";
            lock (_imagelock)
            {
                try
                {
                    _filesystem.WriteFile(filename, bytes);

                    var imagelist = RehydrateImageList();
                    imagelist.RemoveAll(i => i.VIN == vin);
                    imagelist.Add(new ImageVehicle { VIN = vin, ImageURL = image?.Uri, ImageBytePath = filename });
                    var stringified = JsonConvert.SerializeObject(imagelist);
                    _filesystem.WriteFile(_filesystem.NativePath(Constants.ImagesVehicleListJson), HelperBase.Encrypt(stringified));
                }
                catch (Exception ex)
                {
                    // The picture is still shown below; only the cache misses it.
                    MvxTrace.Trace(ex.Message);
                }
            }

            var vehicles = VehicleList != null ? VehicleList.Where(v => v.Vin == vin).ToList() : new List<Vehicle>();
            if (Vehicle != null && Vehicle.Vin == vin && !vehicles.Contains(Vehicle))
            {
                vehicles.Add(Vehicle);
            }
            foreach (var vehicle in vehicles)
            {
                vehicle.WebServiceImage = image;
                vehicle.ImageBytesFilePath = filename;
                vehicle.Image = VehicleImage(bytes);
            }

            _messenger.Publish(new ImageSourceUpdated(this));
        }

        /// <summary>
        /// The records of imagesvehiclelist.json; an empty list when there is none.
        /// </summary>
        private List<ImageVehicle> RehydrateImageList()
        {
            byte[] fileData;
            List<ImageVehicle> imagelist = null;
            if (_filesystem.TryReadBinaryFile(_filesystem.NativePath(Constants.ImagesVehicleListJson), out fileData))
            {
                try
                {
                    imagelist = JsonConvert.DeserializeObject<List<ImageVehicle>>(HelperBase.Decrypt(fileData));
                }
                catch (Exception ex)
                {
                    MvxTrace.Trace(ex.Message);
                }
            }
            return imagelist ?? new List<ImageVehicle>();
        }

        private Image VehicleImage(byte[] bytes)
        {
            if (bytes == null)
            {
                return new Image { Source = ImageSource.FromFile(Constants.DefaultImagePath) };
            }
            return new Image { Source = ImageSource.FromStream(() => new MemoryStream(bytes)) };
        }

        /// <summary>
        /// The picture address needs no headers; null when the download fails.
        /// </summary>
        private async Task<byte[]> DownloadImage(string uri)
        {
            try
            {
                using (var httpclient = new HttpClient())
                {
                    return await httpclient.GetByteArrayAsync(uri);
                }
            }
            catch (Exception ex)
            {
                MvxTrace.Trace(ex.Message);
                return null;
            }
        }
        #endregion

        #region local data
        /// <summary>
        /// Removes the cached list, the owners manual PDFs and the cached pictures, and forgets
        /// the vehicles held in memory (another user signed in).
        /// </summary>
        public async Task<bool> DeleteData()
        {
            try
            {
                var vehiclelist = VehicleList ?? await RehydrateVehicleList();
                if (vehiclelist != null)
                {
                    var ownersmanualservice = Mvx.Resolve<IOwnersManualService>();
                    foreach (var vehicle in vehiclelist.ToList())
                    {
                        await ownersmanualservice.DeleteOwnersManuals(vehicle);
                    }
                }

                VehicleList = null;
                Vehicle = null;
                PDFFilePath = null;
                ServiceCallFailed = false;
                SelectedNoLongerOwn = false;
                DisplayingFormerlyOwned = false;

                await Task.Run(() =>
                {
                    lock (_lock)
                    {
                        _filesystem.DeleteFile(_filesystem.NativePath(Constants.VehicleListJson));
                    }
                    lock (_imagelock)
                    {
                        foreach (var imagevehicle in RehydrateImageList().Where(i => !string.IsNullOrEmpty(i.ImageBytePath)))
                        {
                            _filesystem.DeleteFile(imagevehicle.ImageBytePath);
                        }
                        _filesystem.DeleteFile(_filesystem.NativePath(Constants.ImagesVehicleListJson));
                    }
                });
                return true;
            }
            catch (Exception ex)
            {
                MvxTrace.Trace(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A vehicle whose manuals were fetched in the other language holds all its localised data
        /// (manuals and their PDFs, schedule, mileage texts, server messages) in that language:
        /// these are dropped, the mileage options are loaded again in the current language, and
        /// OwnersManualsSync fetches the manuals again since they are null.
        /// </summary>
        public async Task DeleteWrongLanguageData(Action<string> failure)
        {
            if (VehicleList == null)
            {
                VehicleList = await RehydrateVehicleList();
            }
            if (VehicleList == null)
            {
                return;
            }

            var language = Constants.SystemLanguage();
            var wrongLanguageVehicles = VehicleList.Where(v => v.OwnersManuals != null && v.OwnersManuals.Any(m => m.Language != language)).ToList();
            if (wrongLanguageVehicles.Count == 0)
            {
                return;
            }

            var ownersmanualservice = Mvx.Resolve<IOwnersManualService>();
            foreach (var vehicle in wrongLanguageVehicles)
            {
                await ownersmanualservice.DeleteOwnersManuals(vehicle);

                var changedMileage = vehicle.ChangedMileage;
                vehicle.OwnersManuals = null;
                vehicle.MissingOwnersManualsMsg = null;
                vehicle.Schedule = null;
                vehicle.MiissingSchedulesmsg = null;
                vehicle.MileageIntervals = null;
                vehicle.MileageOptions = null;
                vehicle.Interval = null;
                // MileageInt is kept, so the text is selected again in the current language.
                vehicle.MileageText = string.Empty;
                vehicle.ChangedMileage = changedMileage;

                await PopulateMileageIntervalsWithWebService(vehicle, failure);
            }

            await PersistVehicleList();
        }
        #endregion

        #region helpers
        /// <summary>
        /// One server call to {HelperBase.Url}{path}. GETs go through the request throttle and
        /// send Accept-Language; writes do neither and carry body as JSON. An OK reply that
        /// deserializes goes to ok, a 401 or 403 runs retry after a token refresh unless this call
        /// is itself the retry (retried), anything else goes to failure; all before the returned
        /// task completes. Offline, failure gets two empty strings and the result is null.
        /// </summary>
        private Task<IRestResponse> Call<TResponse>(Method method, string path, object body, Action<TResponse> ok, Action retry,
                                                    Action<string, string> failure, bool retried) where TResponse : EntityBase
        {
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            if (!CrossConnectivity.Current.IsConnected)
            {
                failure(string.Empty, string.Empty);
                taskCompletionSource.SetResult(null);
                return taskCompletionSource.Task;
            }

            var throttled = method == Method.GET;
            var client = new RestClient($"{HelperBase.Url}{path}");
            // Every Create on the throttle is matched by the Complete below, on every path.
            var request = throttled ? RequestThrottle.Instance.Create(method) : new RestRequest(method);
            AddHeaders(request, throttled);
            if (body != null)
            {
                request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            }

            client.ExecuteAsync(request, async response =>
            {
                if (response != null)
                {
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            var result = HelperBase.Deserialize<TResponse>(response.Content);
                            if (result != null)
                            {
                                ok(result);
                            }
                            else
                            {
                                failure("0", Resources.unknownError);
                            }
                            break;
                        case System.Net.HttpStatusCode.Forbidden when !retried:
                        case System.Net.HttpStatusCode.Unauthorized when !retried:
                            await RetryAfterTokenRefresh(retry, failure);
                            break;
                        default:
                            ReportError(response, failure);
                            break;
                    }
                }
                else
                {
                    failure("0", Resources.unknownError);
                }
                if (throttled)
                {
                    RequestThrottle.Instance.Complete();
                }
                taskCompletionSource.SetResult(response);
            });
            return taskCompletionSource.Task;
        }

        private void AddHeaders(IRestRequest request, bool withLanguage)
        {
            request.AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);
            if (HelperBase.SocialMediaToken != null)
            {
                request.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);
            }
            if (withLanguage)
            {
                request.AddHeader("Accept-Language", Constants.SystemLanguage());
            }
        }

        /// <summary>
        /// On a first 401 or 403: both subscriptions are made before the refresh starts, the first
        /// refresh message removes both, and only a successful refresh runs the same call again
        /// with the caller's callbacks. A failed refresh is reported to failure.
        /// </summary>
        private async Task RetryAfterTokenRefresh(Action retry, Action<string, string> failure)
        {
            MvxSubscriptionToken _refreshed = null;
            MvxSubscriptionToken _refreshFailed = null;

            _refreshed = _messenger.Subscribe<AuthRefreshSuccessful>((message) =>
            {
                _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
                retry();
            });

            _refreshFailed = _messenger.Subscribe<AuthRefreshError>((message) =>
            {
                _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
                _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                failure("0", Resources.unknownError);
            });

            await HelperBase.TryTokenRefresh();
        }

        /// <summary>
        /// Error replies carry the error envelope; without one the failure is unknown.
        /// </summary>
        private void ReportError(IRestResponse response, Action<string, string> failure)
        {
            var result = HelperBase.Deserialize<EntityBase>(response.Content);
            if (result != null && result.Error != null)
            {
                failure(result.Error.Id, result.Error.Description);
            }
            else
            {
                failure("0", Resources.unknownError);
            }
        }

        /// <summary>
        /// Two empty strings mean the connection is lost.
        /// </summary>
        private static string FailureMessage(string code, string message)
        {
            if (string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(message))
            {
                return Resources.connectionLost;
            }
            return message;
        }
        #endregion
    }
}
