/*
 * Describes one owner's manual as both a JSON record and a bindable list item. Id, Url, Title,
 * Description, Size, Language and AllAvailableLanguages come from JSON. FilePath, CanGoPDF and
 * CellColor are set by the app, and the JsonIgnore members are either computed or commands. GoPDF
 * hands FilePath to the resolved IVehicleService and opens PDFViewModel only when the file store
 * holds that path, so FilePath must point at an existing file before the command runs. Share sends
 * the manual's URL to the platform share sheet.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using RalriZa.Core.Services;
using RalriZa.Core.ViewModels;
using Newtonsoft.Json;
using Plugin.Share;
using Xamarin.Forms;

namespace RalriZa.Core.Entities
{
    public class OwnersManual : MvxNavigatingObject
    {
        public OwnersManual()
        {

        }

        int _id;

        [JsonProperty(PropertyName = "id")]
        public int Id
        {
            set
            {
                _id = value;

                RaisePropertyChanged(() => Id);
            }
            get
            {
                return _id;
            }
        }

        string _url;

        [JsonProperty(PropertyName = "url")]
        public string Url
        {
            set
            {
                _url = value;

                RaisePropertyChanged(() => Url);
            }
            get
            {
                return _url;
            }
        }

        string _title;

        [JsonProperty(PropertyName = "title")]
        public string Title
        {
            set
            {
                _title = value;

                RaisePropertyChanged(() => Title);
            }
            get
            {
                return _title;
            }
        }

        [JsonIgnore]
        public string ViewPDF
        {
            get
            {
                return Resources.viewPDF;
            }
        }

        string _description;

        [JsonProperty(PropertyName = "description")]
        public string Description
        {
            set
            {
                _description = value;

                RaisePropertyChanged(() => Description);
            }
            get
            {
                return _description;
            }
        }

        int _size;

        [JsonProperty(PropertyName = "size")]
        public int Size
        {
            set
            {
                _size = value;

                RaisePropertyChanged(() => Size);
            }
            get
            {
                return _size;
            }
        }

        /// <summary>
        /// Acts as the GoPDF predicate. It starts false, so the command reports that it cannot run
        /// until something sets it true.
        /// </summary>
        bool _canGoPDF;
        [JsonIgnore]
        public bool CanGoPDF
        {
            set
            {
                _canGoPDF = value;

                RaisePropertyChanged(() => CanGoPDF);
            }
            get
            {
                return _canGoPDF;
            }
        }

        MvxCommand _goPDF;
        [JsonIgnore]
        public IMvxCommand GoPDF
        {
            get
            {
                // The command is built on the first read and reused afterwards, so every binding
                // shares one instance with one predicate.
                _goPDF = _goPDF ?? new MvxCommand(() =>
                {
                    // All three services are resolved from the MvvmCross container on each
                    // execution, and only the vehicle service is null-checked before use.
                    var service = Mvx.Resolve<IVehicleService>();
                    var filestore = Mvx.Resolve<IMvxFileStore>();
                    var dialog = Mvx.Resolve<IUserDialogs>();

                    if (service != null)
                    {
                        // The path is stored on the service before any check, so the service holds
                        // this manual's path even when one of the alerts below runs instead of
                        // navigation.
                        service.PDFFilePath = FilePath;
                    }

                    if (!string.IsNullOrWhiteSpace(FilePath))
                    {
                        // A non-blank path that the file store cannot find gets the same generic
                        // error alert as a blank one.
                        if (filestore.Exists(FilePath))
                        {
                            ShowViewModel<PDFViewModel>();
                            // Clearing the flag after navigation makes the predicate return false,
                            // so the command stays disabled until CanGoPDF is set true again.
                            CanGoPDF = false;
                        }
                        else
                        {
                            dialog.Alert(Resources.unknownError);
                        }
                    }
                    else
                    {
                        dialog.Alert(Resources.unknownError);
                    }
                },
                                      () =>
                {
                    return CanGoPDF;
                });

                return _goPDF;
            }
        }

        MvxCommand _share;
        [JsonIgnore]
        public IMvxCommand Share
        {
            get
            {
                _share = _share ?? new MvxCommand(async () =>
                {
                    // Only spaces are escaped: "owner manual.pdf" becomes "owner%20manual.pdf".
                    // Other characters pass through unchanged, and null is given as the second
                    // share argument.
                    await CrossShare.Current.Share(Url.Replace(" ", "%20"), null);
                });

                return _share;
            }
        }

        [JsonIgnore]
        public string DisplaySize
        {
            get
            {
                // Size is divided by 1024 twice, reading it as bytes: 1,572,864 gives 1.5, shown
                // as Resources.share followed by " (1.5Mb)". The F1 format uses the current
                // culture, so the separator may be a comma.
                var length = Size / 1024.0 / 1024.0;

                return Resources.share + " (" + string.Format("{0:F1}", length) + "Mb)";
            }
        }
      
        string _filepath;
        /// <summary>
        /// Has no JSON attribute, so Newtonsoft.Json reads and writes it under the name FilePath.
        /// </summary>
        public string FilePath
        {
            set
            {
                _filepath = value;

                RaisePropertyChanged(() => FilePath);
            }
            get
            {
                return _filepath;
            }
        }

        Color _cellcolor;
        [JsonIgnore]
        public Color CellColor
        {
            set
            {
                _cellcolor = value;
                RaisePropertyChanged(() => CellColor);
            }
            get
            {
                return _cellcolor;
            }
        }

        string _language;
        [JsonProperty(PropertyName = "language")]
        public string Language
        {
            set
            {
                _language = value;

                RaisePropertyChanged(() => Language);
            }
            get
            {
                return _language;
            }
        }

        List<string> _allavailablelanguages;
        /// <summary>
        /// This is a plain List. Replacing it raises a change, but adding or removing entries does
        /// not notify bindings.
        /// </summary>
        [JsonProperty(PropertyName = "allAvailableLanguages")]
        public List<string> AllAvailableLanguages
        {
            set
            {
                _allavailablelanguages = value;

                RaisePropertyChanged(() => AllAvailableLanguages);
            }
            get
            {
                return _allavailablelanguages;
            }
        }
    }
}
