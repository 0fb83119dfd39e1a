/*
 * Fetches owners-manual lists for vehicles from a web service and keeps their PDFs in local file
 * storage. GetOwnersManualsWithWebService sends the GET request and reports through success or
 * failure callbacks. On a first 401 or 403 it waits, through the messenger, for a token refresh
 * and then retries once. OwnersManualsSync first runs OwnersManualsCheck, which fills in manual
 * lists for vehicles that lack one, and then OwnersManualPDFCheck, which downloads PDFs not yet on
 * disk; the order matters because the PDF check reads the lists that the first step fills. Both
 * steps set a shared instance flag when they change data, and the sync persists the vehicle list
 * only if that flag is set.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System.Threading.Tasks;
using RalriZa.Core.Entities;
using RalriZa.Core.Services;
using RalriZa.Core.Helpers;
using RalriZa.Core.Messages;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using Acr.UserDialogs;
using RestSharp;

namespace RalriZa.Core.Services
{
    /// <summary>
    /// The only mutable state is needToPersistVehicleList, which the callbacks of several requests
    /// started together on the same instance all write.
    /// </summary>
    public class OwnersManualService : IOwnersManualService
    {
        #region fields
        /// <summary>
        /// Local store where PDFs are written, checked for and deleted, under names built by
        /// GetPDFFileName.
        /// </summary>
        private readonly IMvxFileStore _filesystem;
        /// <summary>
        /// Used only to wait for the outcome of a token refresh after a 401 or 403.
        /// </summary>
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Set to true by a successful list fetch or PDF download. OwnersManualsSync clears it at
        /// its start and persists the vehicle list afterwards only if something set it. Calls made
        /// outside a sync also set it, and it stays set until the next sync clears it.
        /// </summary>
        bool needToPersistVehicleList = false;
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RalriZa.Core.Services.OwnersManualService"/> class.
        /// </summary>
        /// <param name="filesystem">File storage.</param>
        /// <param name="messenger">Messenger.</param>
        public OwnersManualService(IMvxFileStore filesystem,
                                   IMvxMessenger messenger)
        {
            _messenger = messenger;
            _filesystem = filesystem;
        }
        #endregion
        #region publicmethods
        /// <summary>
        /// Gets the owners manuals with webservices.
        /// </summary>
        /// <param name="year">Year.</param>
        /// <param name="model">Model.</param>
        public Task<IRestResponse> GetOwnersManualsWithWebService(int year, string model, Action<ObservableCollection<OwnersManual>> success, Action<string, string> failure, bool retried = false)
        {
            // The task is completed by hand from the callbacks rather than taken from
            // ExecuteAsync, so it can stay pending across a token refresh and resolve with the
            // retry's response.
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();

            // When offline, failure gets two empty strings, which callers read as a lost
            // connection, and the task completes with a null response without contacting the
            // server.
            if (!CrossConnectivity.Current.IsConnected)
            {
                failure(string.Empty, string.Empty);
                taskCompletionSource.SetResult(null);
                return taskCompletionSource.Task;
            }

            // Year and model become path segments. For example, year 2019 and model "X" request
            // {Url}/OwnerManualService/2019/X. A year of 0 passed by OwnersManualsCheck is sent
            // unchanged.
            var client = new RestClient($"{HelperBase.Url}/OwnerManualService/{year}/{model}");
            // Each path through the response callback below calls Complete once for this Create; a
            // retry does its own Create and Complete.
            var request = RequestThrottle.Instance.Create(Method.GET);
            request.AddHeader("Ocp-Apim-Subscription-Key", HelperBase.APISubscriptionKey);
            // The token is read on every call, so the retry after a refresh sends whatever token
            // is current at that point.
            if (HelperBase.SocialMediaToken != null)
            {
                request.AddHeader("Authorization", HelperBase.SocialMediaToken.Token);
            }

            request.AddHeader("Accept-Language", Constants.SystemLanguage());
            // Declared outside the callback so that each handler can unsubscribe both itself and
            // the other one.
            MvxSubscriptionToken _refreshed = null;
            MvxSubscriptionToken _refreshFailed = null;
            var task = client.ExecuteAsync(request, async response =>
            {
                if (response != null)
                {
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            // A 200 whose body deserializes to null (empty or not JSON) is treated as
                            // an unknown error with code "0".
                            var ownersManualResponse = HelperBase.Deserialize<Entities.OwnerManualResponse>(response.Content);
                            if (ownersManualResponse != null)
                            {
                                success(ownersManualResponse.Manuals);
                            }
                            else
                            {
                                failure("0", Resources.unknownError);
                            }
                            break;
                        // The when guards mean that only the first attempt waits for a refresh.
                        case System.Net.HttpStatusCode.Forbidden when !retried:
                        case System.Net.HttpStatusCode.Unauthorized when !retried:
                            // On a first 401 or 403 the request is not failed; two one-shot
                            // subscriptions wait for the outcome of a token refresh, and whichever
                            // message arrives first removes both so neither handler can fire twice
                            // or for a later refresh.
                            _refreshed = _messenger.Subscribe<AuthRefreshSuccessful>(async (message) =>
                            {
                                _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                                _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
                                // The retry calls this same method once again with fresh headers; a
                                // second 401 or 403 is reported as an error, and the retry's result
                                // completes this task.
                                taskCompletionSource.SetResult(await GetOwnersManualsWithWebService(year, model, RefreshSuccess =>
                                    {
                                        success(RefreshSuccess);
                                    }, (RefreshFailCode, RefreshFailMessage) =>
                                    {
                                        failure(RefreshFailCode, RefreshFailMessage);
                                    }, true));
                            });
                            // On refresh failure both subscriptions are removed and the request is
                            // reported as failed.
                            _refreshFailed = _messenger.Subscribe<AuthRefreshError>((message) =>
                            {
                                _messenger.Unsubscribe<AuthRefreshError>(_refreshFailed);
                                _messenger.Unsubscribe<AuthRefreshSuccessful>(_refreshed);
                                failure("0", Resources.unknownError);
                                // The task completes with the original 401 or 403 response, after
                                // failure has been called.
                                taskCompletionSource.SetResult(response);
                            });
                            // Complete is called here because the return below skips the one at
                            // the end of the callback. The refresh is then awaited while both
                            // subscriptions stay live.
                            RequestThrottle.Instance.Complete();
                            await HelperBase.TryTokenRefresh();
                            return;
                        // Any other status, including a 401 or 403 on the retried call, is read as
                        // an error body. Its Error.Id and Error.Error go to failure, or "0" with
                        // the unknown-error text when the body has no error object.
                        default:
                            var jsonError = HelperBase.Deserialize<OwnerManualResponse>(response.Content);
                            if (jsonError != null && jsonError.Error != null)
                            {
                                var failureCode = jsonError.Error.Id;
                                var failureError = jsonError.Error.Error;
                                failure(failureCode, failureError);
                            }
                            else
                            {
                                failure("0", Resources.unknownError);
                            }
                            break;

                    }
                }
                else
                {
                    // A null response has no status to inspect, so it is reported as unknown error
                    // "0".
                    failure("0", Resources.unknownError);
                }
                // Each Create on the throttle is paired with this Complete (after a 401 or 403, with
                // the one above), and the task is resolved only after the callbacks have run, so
                // awaiting the returned task means success or failure has already been called.
                RequestThrottle.Instance.Complete();
                taskCompletionSource.SetResult(response);
            });
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Does nothing unless a vehicle list exists and the device is online; in that case the
        /// flag is simply left cleared.
        /// </summary>
        public async Task OwnersManualsSync()
        {
            // Clearing the flag first means the persist below reacts to changes made while this
            // sync runs, not to leftovers from earlier calls.
            needToPersistVehicleList = false;

            var vehicleservice = Mvx.Resolve <IVehicleService>();
            if (vehicleservice.VehicleList != null && CrossConnectivity.Current.IsConnected)
            {
                // Vehicles whose fetch fails keep a null manual list, so the next sync requests
                // them again.
                await OwnersManualsCheck(vehicleservice.VehicleList, (failure) => {
                    //Do nothing on failure
                }).ConfigureAwait(false);

                // Awaited after the check, so the manual lists fetched just now are already on the
                // vehicles and their PDFs are downloaded in the same pass.
                await OwnersManualPDFCheck(vehicleservice.VehicleList).ConfigureAwait(false);

                if (needToPersistVehicleList)
                    await vehicleservice.PersistVehicleList().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the fetched list without storing it on the vehicle. The result is null on
        /// failure, because ownersManuals is assigned only in the success callback, and the await
        /// ends only after the callbacks have run.
        /// </summary>
        public async Task<ObservableCollection<OwnersManual>> GetOwnersManuals(Vehicle vehicle, Action<string> failure)
        {
            ObservableCollection<OwnersManual> ownersManuals = null;
            IVehicleService _vehicleservice = Mvx.Resolve<IVehicleService>();
            // ModelYear goes through int.Parse, so it must hold a whole number here; a non-numeric
            // value throws before any request is made.
            await GetOwnersManualsWithWebService(int.Parse(vehicle.ModelYear), vehicle.Model, (result) =>
            {
                ownersManuals = result;
                // Each manual is stamped with the current system language; the PDF file name is
                // the one the background download writes: that language if the manual has it,
                // else the default language.
                foreach(OwnersManual ownersmanual in ownersManuals)
                {
                    ownersmanual.Language = Constants.SystemLanguage();
                    // For example, VIN "V1", manual id 7 and system language "fr" missing from
                    // AllAvailableLanguages give "V1_7_ownersmanual_{DefaultLanguage}.pdf". When
                    // the language list is null, the system language is kept. FilePath is set
                    // whether or not that file has been downloaded yet.
                    ownersmanual.FilePath = GetPDFFileName(vehicle.Vin, ownersmanual.Id.ToString(), ownersmanual.AllAvailableLanguages?.Contains(ownersmanual.Language) == false ? Constants.DefaultLanguage : ownersmanual.Language);
                }
            }, (code, message) =>
            {
                // Two blank strings are what the offline branch sends, so they map to the
                // connection-lost message rather than being stored on the vehicle.
                if (string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(message))
                {
                    failure(Resources.connectionLost);
                }
                else
                {
                    // The message is copied to the passed vehicle, to the service's current
                    // vehicle and to each list entry with the same VIN, so every object that
                    // stands for this vehicle carries it. The list is then persisted before
                    // failure is called.
                    vehicle.MissingOwnersManualsMsg = message;
                    _vehicleservice.Vehicle.MissingOwnersManualsMsg = message;
                    foreach (var v in _vehicleservice.VehicleList)
                    {
                        if (v.Vin.Equals(vehicle.Vin))
                        {
                            v.MissingOwnersManualsMsg = message;
                        }
                    }
                    _vehicleservice.PersistVehicleList();
                    failure(message);
                }
            });
            return ownersManuals;
                    
        }

        /// <summary>
        /// Starts one request for each vehicle whose OwnersManuals is null, all at once, and waits
        /// for them together. A vehicle with an empty list counts as already fetched, and a null
        /// vehicle list does nothing.
        /// </summary>
        public async Task OwnersManualsCheck(ObservableCollection<Vehicle> vehiclelist, Action<string> failure)
        {
            List<Task> ownersmanualstasks = new List<Task>();
            if (vehiclelist != null)
            {
                var _vehicleservice = MvvmCross.Platform.Mvx.Resolve<IVehicleService>();
                foreach (var vehicle in vehiclelist)
                {
                    // Fetch owners manuals unless we've already done so for this vehicle
                    if (vehicle.OwnersManuals == null)
                    {
                        // A blank year becomes 0 and is still requested, while a non-blank,
                        // non-numeric year throws from int.Parse.
                        var year = !string.IsNullOrWhiteSpace(vehicle.ModelYear) ? int.Parse(vehicle.ModelYear) : 0;

                        ownersmanualstasks.Add(GetOwnersManualsWithWebService(year, vehicle.Model, result => {
                            // Unlike GetOwnersManuals, no FilePath is set here; DownloadPDFStream
                            // sets it once the PDF has been written.
                            needToPersistVehicleList = true;
                            vehicle.OwnersManuals = result;
                            foreach (OwnersManual ownersmanual in vehicle.OwnersManuals)
                                ownersmanual.Language = Constants.SystemLanguage();
                        }, (code, message) =>
                        {
                            if(string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(message))
                            {
                                failure(Resources.connectionLost);
                            }
                            else
                            {
                                // Same failure handling as in GetOwnersManuals: the message is
                                // spread to every object with this VIN and the list is persisted.
                                vehicle.MissingOwnersManualsMsg = message;
                                _vehicleservice.Vehicle.MissingOwnersManualsMsg = message;
                                foreach(var v in _vehicleservice.VehicleList)
                                {
                                    if (v.Vin.Equals(vehicle.Vin))
                                    {
                                        v.MissingOwnersManualsMsg=message;
                                    }
                                }
                                _vehicleservice.PersistVehicleList();
                                failure(message);
                            }
                        }));
                    }
                }

                await Task.WhenAll(ownersmanualstasks);
            }
        }

        /// <summary>
        /// Looks for each manual's PDF under the system language, or under the default language
        /// when the manual lacks it, and downloads only the files that are missing.
        /// </summary>
        public async Task OwnersManualPDFCheck(ObservableCollection<Vehicle> vehiclelist)
        {
            List<Task> manualpdfstasks = new List<Task>();
            if (vehiclelist != null)
            {
                foreach (var vehicle in vehiclelist)
                {
                    if (vehicle.OwnersManuals != null)
                    {
                        foreach (var manual in vehicle.OwnersManuals)
                        {
                            // If a supported language doesn't exist in the system, default to English
                            var availableLanguage = manual.AllAvailableLanguages.Contains(Constants.SystemLanguage()) ? Constants.SystemLanguage() : Constants.DefaultLanguage;
                            var manualID = manual.Id.ToString();
                            // This name must match the one GetOwnersManuals and DownloadPDFStream
                            // build; otherwise a file already on disk would not be found and would
                            // be downloaded again.
                            var filePath = GetPDFFileName(vehicle.Vin, manualID, availableLanguage);
                            bool manualpdfexists = _filesystem.Exists(filePath);

                            // If the manual doesn't exist and the info exists in the web service, grab it
                            if (!manualpdfexists && manual.Url != "") {
                                // DownloadPDFStream finishes its download before returning, so
                                // these manuals are fetched one after another and WhenAll only
                                // gathers tasks that are already complete.
                                manualpdfstasks.Add(DownloadPDFStream(vehicle.Vin, manual, availableLanguage, (failure) =>
                                {
                                    //Do nothing on failure
                                }));
                            }
                        }
                    }
                }
                await Task.WhenAll(manualpdfstasks);
            }
        }

        /// <summary>
        /// Downloads the PDF as a stream.
        /// </summary>
        /// <returns>The PDF stream.</returns>
        /// <param name="vin">Vin</param>
        /// <param name="manual">Manual.</param>
        /// <param name="language">Language of the file name, the one the check looked for.</param>
        private Task<string> DownloadPDFStream(string vin, OwnersManual manual, string language, Action<string> failure)
        {
            // Resolves with the written file name on success and with an empty string on any
            // failure; when offline, failure gets the connection-lost text.
            var tcs = new TaskCompletionSource<string>();

            if (!CrossConnectivity.Current.IsConnected)
            {
                failure(Resources.connectionLost);
                tcs.SetResult(string.Empty);
                return tcs.Task;
            }
                
            // Disposed when the method returns, which is after the download has already finished.
            using var httpclient = new HttpClient();
            var filename = GetPDFFileName(vin, manual.Id.ToString(), language);
            using (var fileStream = _filesystem.OpenWrite(filename))
            {
                try
                {
                    // GetStreamAsync is awaited by blocking on Result, so the whole download runs
                    // synchronously on the calling thread and the returned task is already complete
                    // when this method returns; an HTTP failure throws from Result into the catch
                    // below and ends only this download.
                    var streamr =  httpclient.GetStreamAsync(manual.Url);
                    using var stream = streamr.Result;
                    // 262144 is 256 × 1024. Each read copies at most that many bytes, and a read
                    // that returns 0 marks the end of the stream.
                    var buffer = new byte[262144]; // 256k
                    int bytesRead;
                    while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, bytesRead);
                    }

                    // FilePath and the flag are set only after the whole stream has been copied.
                    manual.FilePath = filename;
                    needToPersistVehicleList = true;
                    tcs.SetResult(filename);
                }
                catch (OutOfMemoryException)
                {
                    // On this exception the user is alerted and the task resolves empty, but the
                    // file is not deleted and failure is not called.
                    tcs.SetResult(string.Empty);
                    var service = Mvx.Resolve<IUserDialogs>();
                    service.Alert(Resources.insufficientStorage);
                }
                catch (Exception ex)
                {
                    // A failed copy leaves no file, so the next check downloads it again.
                    fileStream.Dispose();
                    _filesystem.DeleteFile(filename);
                    failure(ex.Message);
                    tcs.SetResult(string.Empty);
                    MvxTrace.Trace(ex.Message);
                }
            }
            return tcs.Task;
        }

        /// <summary>
        /// Fetches a PDF into memory through the request throttle. On a 200 it sets the flag and
        /// awaits PersistOwnersManualPDF before calling Complete and resolving the task, so
        /// awaiting the task means the file write has finished. A null response or any other status
        /// reports unknown error.
        /// </summary>
        private Task<IRestResponse> DownloadPDF(string vin, OwnersManual manual, Action<string> failure)
        {
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            if (!CrossConnectivity.Current.IsConnected)
            {
                failure(Resources.connectionLost);
                taskCompletionSource.SetResult(null);
                return taskCompletionSource.Task;
            }
            // manual.Url serves as the whole request address, and no headers are added.
            var client = new RestClient(manual.Url);
            var request = RequestThrottle.Instance.Create(Method.GET);

            var task = client.ExecuteAsync(request, async response =>
            {
                if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    needToPersistVehicleList = true;
                    await PersistOwnersManualPDF(vin, manual, response.RawBytes);
                }
                else
                {
                    failure(Resources.unknownError);
                }
                RequestThrottle.Instance.Complete();
                taskCompletionSource.SetResult(response);
            });
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Persists the owners manual PD.
        /// </summary>
        /// <returns>The owners manual PD.</returns>
        /// <param name="manual">Manual.</param>
        /// <param name="bytes">Bytes.</param>
        private async Task PersistOwnersManualPDF(string vin, OwnersManual manual, byte[] bytes)
        {
            // The file is named after the system language, with no fallback to the default
            // language as in OwnersManualPDFCheck.
            manual.Language = Constants.SystemLanguage();
            var filename = GetPDFFileName(vin, manual.Id.ToString(), manual.Language);
            manual.FilePath = filename;
            try
            {
                // The write runs on the thread pool. An OutOfMemoryException thrown inside is
                // rethrown by the await and caught below, while other exceptions pass to the
                // caller. FilePath is already set before the write starts.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    _filesystem.WriteFile(filename, bytes);
                });
            }
            catch (OutOfMemoryException)
            {
                var service = Mvx.Resolve<IUserDialogs>();
                service.Alert(Resources.insufficientStorage);
            }
        }

        /// <summary>
        /// Deletes the owners manuals for a given vehicle.
        /// </summary>
        /// <returns>Task</returns>
        /// <param name="vehicle">Vehicle.</param>
        public async Task DeleteOwnersManuals(Vehicle vehicle)
        {
            // Deletes only manuals with a non-empty FilePath whose file exists, each on its own
            // thread-pool task, and leaves the FilePath values unchanged. A null manual list
            // completes at once, since WhenAll on an empty list is already complete.
            var ownersmanualstasks = new List<Task>();
            if (vehicle.OwnersManuals != null)
            {
                foreach (OwnersManual ownersmanual in vehicle.OwnersManuals.Where(om => !String.IsNullOrEmpty(om.FilePath)))
                {
                    if (_filesystem.Exists(ownersmanual.FilePath))
                    {
                        ownersmanualstasks.Add(System.Threading.Tasks.Task.Run(() =>
                        {
                            // A foreach variable is fresh on each pass in C#, so each task deletes
                            // its own manual's file.
                            _filesystem.DeleteFile(ownersmanual.FilePath);
                        }));
                    }
                }
            }

            await Task.WhenAll(ownersmanualstasks);
        }

        /// <summary>
        /// Builds "{vin}_{manualID}_ownersmanual_{language}.pdf"; for example, VIN "V1", id "7" and
        /// language "en" give "V1_7_ownersmanual_en.pdf". Callers find a file again only if they
        /// pass the same language that was used to write it.
        /// </summary>
        private string GetPDFFileName(string vin, string manualID, string manualLanguage)
        {
            var filename = $"{vin}_{manualID}_ownersmanual_{manualLanguage}.pdf";

            return filename;
        }

        #endregion
    }
}
