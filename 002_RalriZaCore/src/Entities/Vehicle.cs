/*
 * Holds one vehicle as a bindable MvvmCross object: fields mapped to the web service's JSON names,
 * plus values the UI derives from them, with setters raising change notifications. Mileage text
 * chosen by the user is matched against MileageIntervals to set MileageInt and, for a logged-in
 * user, to flag ChangedMileage. The camera command takes a rear photo, resizes it, keeps it in
 * ImageStream and hands it to the vehicle service for upload under the Vin. Image and
 * ImageFilePath share DidReturnNullVehicleImage so that a picture arriving after the view first
 * asked for one still gets shown. Equality compares Vin only.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using MvvmCross.Plugins.Messenger;

using MvvmCross.Core.ViewModels;

using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.File;

using Acr.UserDialogs;

using Xamarin.Forms;

using FFImageLoading.Forms;

using RalriZa.Core.Services;
using RalriZa.Core.Messages;

using Newtonsoft.Json;

using Plugin.Media.Abstractions;

namespace RalriZa.Core.Entities
{
	public class Vehicle : MvxNavigatingObject, IEquatable<Vehicle>
	{
		#region backing fields

		private string _name;
		private string _vin; //"vinId"
		private string _modelyear; //"modelYear"
		private string _model; //"model"
		private string _mileage; //"mileage"
		private int _mileageint;
		private string _mileagetext;
		private Schedule _schedule;
		private ServiceInterval _interval;
		private string _servicingdealer; //"servicingDealer"
		private string _sellingdealer; //"sellingDealer"
		private string _roadsidecovereage; //"roadSideCoverage"
		private string _currentvin; //"currentVin"
		private string _modelcode; //"modelCode"
		private string _cylinder;
		private string _turbo;
		private string _keycode;
		private bool _formerlyowned;
		private List<string> _mileageoptions;
		private ObservableCollection<ServiceInterval> _mileageintervals;
		private bool _changedmileage;
		private ObservableCollection<OwnersManual> _ownersmanual;

		private string _missingownersmanualsmsg;
		private string _missingSchedulesmsg;
		private bool editingmileage;
		private MvxCommand _takepicturecommand;
		private MvxCommand toggleeditmileagecommand;


		//local ObservableProperty only
		private string _imagebytesfilepath;

		//webservice object
		private WebServiceImage _webserviceimage;

		//local ObervableProperty only
		private bool _webserviceimagehaschanged;

		//local ObservableProperty only
		private Stream _imagestream;

		private Image _image;

		private bool _didreturnnullvehicleimage;
		#endregion

		#region local entity properties

		[JsonIgnore]
		public string Name
		{
			get
            {
                // The getter ignores the stored _name and always builds the name from ModelYear
                // and Model with a fixed word between them, so setting Name only raises a
                // notification.
                return ModelYear + " Velrenia " + Model;
            }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
		}
			
		[JsonProperty(PropertyName = "vinId")]
		public string Vin
		{
			get { return _vin; }
			set { _vin = value; RaisePropertyChanged(() => Vin); }
		}

		[JsonProperty(PropertyName = "modelYear")]
		public string ModelYear
		{
			get{ return _modelyear; }
			set{ _modelyear = value; RaisePropertyChanged(() => ModelYear); }
		}

		[JsonProperty(PropertyName = "model")]
		public string Model
		{
			get{ return _model; }
			set{ _model = value; RaisePropertyChanged(() => Model); }
		}

		[JsonProperty(PropertyName = "mileage")]
		public string Mileage
		{
			get{ return _mileage; }
			set{ _mileage = value; RaisePropertyChanged(() => Mileage); }
		}

		public int MileageInt
		{
			get { return _mileageint; }
			set { _mileageint = value; RaisePropertyChanged(() => MileageInt); }
		}

		public string MileageText
		{
			get 
			{ 
				// A blank or null text reads back as the "(mileage)" placeholder, which the setter
				// below never counts as a change.
				if (String.IsNullOrWhiteSpace(_mileagetext))
				{
					return "(mileage)";
				}
				else
				{
					return _mileagetext;
				}
			}
			set { 
				
				// A null value is ignored, so the current text and MileageInt stay as they were.
				if (value == null) {
					return;
				}

				// ChangedMileage is set only for a logged-in user, for a differing non-placeholder
				// value, and only if some text was stored before. Example: null to "30,000" (the
				// first load) leaves the flag alone, while "30,000" to "45,000" sets it. Nothing
				// here resets it to false.
				if (Helpers.HelperBase.IsLoggedIn()){
					if (_mileagetext != value)
					{

						if (!value.Equals("(mileage)"))
						{

							if (_mileagetext != null)
							{
								ChangedMileage = true;
							}

						}
					}
				}

				_mileagetext = value; 
				RaisePropertyChanged(() => MileageText); 
				// MileageInt takes the Interval of the first entry whose Text equals the new text
				// exactly. Example: an entry with Text "15,000" and Interval 15000 gives
				// MileageInt 15000. If nothing matches, MileageInt keeps its old value.
				if ((MileageIntervals != null) && (!String.IsNullOrWhiteSpace(_mileagetext))) {
					foreach(var x in MileageIntervals) {
						if (x.Text.Equals(_mileagetext)) {
							MileageInt = x.Interval;
							break;
						}
					}
				}
			}
		}

		public Schedule Schedule
		{
			get { return _schedule; }
			set { _schedule = value; RaisePropertyChanged(() => Schedule); }
		}

		public ServiceInterval Interval
		{
			get { return _interval; }
			set { _interval = value; RaisePropertyChanged(() => Interval); }
		}

		[JsonProperty(PropertyName = "servicingDealer")]
		public string ServicingDealer
		{
			get{ return _servicingdealer; }
			set{ _servicingdealer = value; RaisePropertyChanged(() => ServicingDealer); }
		}

		[JsonProperty(PropertyName = "sellingDealer")]
		public string SellingDealer
		{
			get{ return _sellingdealer; }
			set{ _sellingdealer = value; RaisePropertyChanged(() => SellingDealer); }
		}

		[JsonProperty(PropertyName = "roadSideCoverage")]
		public string RoadsideCoverage
		{
			get{ return _roadsidecovereage; }
			set{ _roadsidecovereage = value; RaisePropertyChanged(() => RoadsideCoverage); }
		}

		[JsonProperty(PropertyName = "currentVin")]
		public string CurrentVin
		{
			get{ return _currentvin; }
			set
			{ 
				_currentvin = value; 

				// Any "N", in either case, marks the vehicle as formerly owned. Example: "n" gives
				// true, while "Y" or null gives false.
				if (_currentvin != null && _currentvin.ToUpper().Contains("N")) {
					FormerlyOwned = true;
				} else {
					FormerlyOwned = false;
				}

				RaisePropertyChanged(() => CurrentVin); 
			}
		}

		[JsonProperty(PropertyName = "modelCode")]
		public string ModelCode
		{
			get{ return _modelcode; }
			set{ _modelcode = value; RaisePropertyChanged(() => ModelCode); }
		}

		[JsonProperty(PropertyName = "cylinder")]
		public string Cylinder
		{
			get{ return _cylinder; }
			set{ _cylinder = value; RaisePropertyChanged(() => Cylinder); }
		}

		[JsonProperty(PropertyName = "turbo")]
		public string Turbo
		{
			get{ return _turbo; }
			set{ _turbo = value; RaisePropertyChanged(() => Turbo);
				// TurboBool is computed from Turbo, so it is raised together with it.
				RaisePropertyChanged(() => TurboBool);}
		}

		public string KeyCode
		{
			get{ return _keycode; }
			set{ _keycode = value; RaisePropertyChanged(() => KeyCode); }
		}

		public bool FormerlyOwned
		{
			get{ return _formerlyowned; }
			set{ _formerlyowned = value; RaisePropertyChanged(()=>FormerlyOwned);
				// The opacity, active flag and carousel name are derived from FormerlyOwned, so
				// their changes are raised here too.
				RaisePropertyChanged(() => FormerlyOwnedVehicleOpacity);
				RaisePropertyChanged(() => ActiveVehicle);
				RaisePropertyChanged(() => CarouselName); }
		}

		public List<string> MileageOptions
		{
			get{ return _mileageoptions; }
			set{ _mileageoptions = value; RaisePropertyChanged(() => MileageOptions);}
		}

		public ObservableCollection<ServiceInterval> MileageIntervals
		{
			get{ return _mileageintervals; }
			set{ _mileageintervals = value; RaisePropertyChanged(() => MileageIntervals);}
		}
			
		[JsonIgnore]
		public bool ChangedMileage
		{
			get{ return _changedmileage; }
			set{ _changedmileage = value; RaisePropertyChanged(() => ChangedMileage); }
		}

		public ObservableCollection<OwnersManual> OwnersManuals
		{
			get{ return _ownersmanual; }
			set{ _ownersmanual = value; RaisePropertyChanged(()=>OwnersManuals);}
		}

		public string MissingOwnersManualsMsg
		{
			get{ return _missingownersmanualsmsg; }
			set{_missingownersmanualsmsg = value; RaisePropertyChanged(()=>MissingOwnersManualsMsg);}
		}

		public string MiissingSchedulesmsg
		{
			get{ return _missingSchedulesmsg; }
			set{_missingSchedulesmsg = value; RaisePropertyChanged(() => MiissingSchedulesmsg);}
		}
		#endregion

		#region readonly local entity properties
		[JsonIgnore]
		public bool TurboBool
		{
			get
			{
				// True when Turbo contains "Y" in either case. Example: "yes" gives true, "N" or
				// null gives false.
				if (Turbo == null)
				{
					return false;
				}
				else if (Turbo.ToUpper().Contains("Y"))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}


		public bool EditingMileage
		{
			get { return editingmileage; }
			set
			{
				// Notifies only on a real change, so repeated toggles to the same value stay
				// silent.
				if (editingmileage != value)
				{
					editingmileage = value;
					RaisePropertyChanged(() => EditingMileage);
				}
			}
		}



		[JsonIgnore]
		public IMvxCommand TakePictureCommand
		{
			get
			{
				// Built once and cached. The work runs on the main thread, and an
				// ArgumentNullException from TakePhoto becomes a NeedCameraMessage carrying this
				// vehicle for subscribers to handle. Other exceptions are not caught here.
				this._takepicturecommand = this._takepicturecommand ?? (new MvxCommand(() =>
				{
					InvokeOnMainThread(async () =>
					{
						try
						{
							await TakePhoto();
						}
						catch (ArgumentNullException) 
						{
							var messenger = Mvx.Resolve<IMvxMessenger>();
							messenger.Publish(new NeedCameraMessage(this));
						}
					});
				}));
				return _takepicturecommand;
			}
		}

		/// <summary>
		/// Returns a task, so the command awaits it and its exceptions reach the command's catch.
		/// </summary>
		public async Task TakePhoto() 
		{
			// Both services are resolved afresh on every call.
			var _vehicleservice = Mvx.Resolve<IVehicleService>();

			var dialogservice = Mvx.Resolve<IUserDialogs>();

			// Uploads the stream under this vehicle's Vin. The service's result message is only
			// traced.
			Action<Stream> pictureAvailable = delegate(Stream s) 
			{
				_vehicleservice.TakeVehiclePictureAndUpload(s, this._vin, delegate(string message) {
					MvxTrace.Trace(() => message);
				});
			};



			// With no media service, no photo is taken and the method finishes without error.
			var mediaService = Mvx.Resolve<Lazy<IMedia>>().Value;
				
			if (mediaService != null)
			{
					
				// The continuation runs on the captured synchronization context, so ImageStream is
				// set and raised on the UI thread. A faulted or cancelled photo task is absorbed
				// by returning, so its exception never reaches the command's catch.
				await mediaService.TakePhotoAsync(new StoreCameraMediaOptions
					{
						DefaultCamera = CameraDevice.Rear,
						PhotoSize = PhotoSize.Full,
					}).ContinueWith(t =>
						{
							if (t != null) {
								// IsFaulted and IsCanceled are checked before Result, because
								// reading Result on such a task would rethrow.
								if(t.IsFaulted || t.IsCanceled)
									return;
								else if (t.Result == null)
									return;
								else {
									var resizer = Mvx.Resolve<IBitmapResizingHelper>();
									// Resized by factor 0.1 before upload; the photo's own stream is
									// closed once read.
									Stream resizedPhotostream;
									using (var photostream = t.Result.GetStream())
									{
										resizedPhotostream = resizer.ResizePhoto(photostream, 0.1f);
									}

									// The same resized stream backs ImageStream and goes to the
									// upload, so both share its position. Rewinding it to 0 lets
									// the upload read from the start.
									ImageStream = resizedPhotostream;
									ImageStream.Position = 0;

									pictureAvailable(resizedPhotostream);

								}

							}

						},
						System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());


			}

		}

		public IMvxCommand ToggleEditMileageCommand
		{
			get
			{
				toggleeditmileagecommand = toggleeditmileagecommand ?? (new MvxCommand(() =>
					{
						// Flips the flag, and through EditingMileage's setter the view is
						// notified.
						EditingMileage = !EditingMileage;
					}));
				return toggleeditmileagecommand;
			}
		}

		#endregion

		#region webservice backing local properties

		public string ImageBytesFilePath
		{
			get
			{
				return _imagebytesfilepath;
			}
			set
			{
				_imagebytesfilepath = value;
				RaisePropertyChanged(() => ImageBytesFilePath);
				// ImageFilePath is computed only from Image, so raising it here just prompts bound
				// views to read it again.
				RaisePropertyChanged(() => ImageFilePath);
			}
		}
			
		//webservice backing properties
		public WebServiceImage WebServiceImage 
		{ 
			get
			{
				return _webserviceimage;
			}
			set
			{ 
				_webserviceimage = value; RaisePropertyChanged(() => WebServiceImage);
			}
		}

		[JsonIgnore]
		public bool WebServiceImageHasChanged
		{
			get{ return _webserviceimagehaschanged; }
			set
			{
				_webserviceimagehaschanged = value;
				RaisePropertyChanged(() => WebServiceImageHasChanged);
			}
		}
			
		[JsonIgnore]
		public Stream ImageStream
		{
			get{ 
				// Every read rewinds the stored stream to 0, so each consumer starts at the
				// beginning. The stream must be set before it is read, because the getter touches
				// its Position.
				_imagestream.Position = 0;
				return _imagestream;
			}
			set{ _imagestream = value; RaisePropertyChanged(() => ImageStream);} 
		}

		//used within UI
		[JsonIgnore]
		public Image Image
		{
			get{ 
				return _image; 
			}
			set{ 

				if(_image != value){
					_image = value; RaisePropertyChanged(() => Image);
					// A replaced image is a new picture, so the view bound to ImageFilePath refreshes.
					RaisePropertyChanged(() => ImageFilePath);
				}

				// If the view earlier got null from ImageFilePath, a non-null image raises
				// ImageFilePath again, even when it is the same Image object.
				if (value != null && DidReturnNullVehicleImage) {
					//puts in the picture of the vehicle if not available at launch
					RaisePropertyChanged(()=>ImageFilePath);
				}

			}
		}

		[JsonIgnore]
		public ImageSource ImageFilePath
		{
			
			get{ 

				// This getter has a side effect: it records in DidReturnNullVehicleImage whether
				// it handed back null, and the Image setter reads that flag.
				if (Image != null && Image.Source != null) {
					DidReturnNullVehicleImage = false;
					return Image.Source;
				} else {
					DidReturnNullVehicleImage = true;
					return null;
				}
			}

		}

		public string CameraImageSource
		{
			get
			{
				return "camera.png";
			}
		}

		public string EditImageSource
		{
			get
			{
				return "edit.png";
			}
		}

		[JsonIgnore]
		public double FormerlyOwnedVehicleOpacity
		{
			get
			{
				if (FormerlyOwned) {
					// Formerly owned vehicles are drawn at 30% opacity, current ones fully opaque.
					return .30;
				} else {
					return 1;
				}
			}
		}

		[JsonIgnore]
		public bool ActiveVehicle
		{
			get
			{
				if (FormerlyOwned) {
					return false;
				} else {
					return true;
				}
			}
		}

		[JsonIgnore]
		public string CarouselName
		{
			
			get{ 
				if (FormerlyOwned) {
					
				
					// Formerly owned vehicles get a second line holding the localized
					// formerlyOwned resource text.
					return String.Format("{0}\n{1}", Name, Resources.formerlyOwned);
				} else {
					return Name;
				}
			}
		}

		[JsonIgnore]
		public bool DidReturnNullVehicleImage
		{
			get { return _didreturnnullvehicleimage; }
			set
			{
				_didreturnnullvehicleimage = value;
				RaisePropertyChanged(() => DidReturnNullVehicleImage); 
			}
		}


		#endregion

		#region IEquatable<Vehicle>
		/// <summary>
		/// Vehicles with the same Vin are equal even if their mileage or images differ, and a null
		/// other gives false.
		/// </summary>
		public bool Equals (Vehicle other)
		{
			return (other != null) && this.Vin.Equals(other.Vin);
		}
		#endregion
	}
}
