/*
 * Bindable holder for one vehicle image tagged with a VIN, keeping an Image object, a URL and a
 * byte-file path side by side. Each setter stores its field and then raises a change for that
 * property so bindings see the new value. Nothing links the four values, so callers must keep them
 * consistent.
 */
using MvvmCross.Core.ViewModels;
using Xamarin.Forms;

namespace RalriZa.Core.Entities
{
    public class ImageVehicle : MvxNavigatingObject
    {
        public ImageVehicle() { }
        string _vin;
        public string VIN
        {
            set
            {
                _vin = value;

                RaisePropertyChanged(() => VIN);
            }
            get
            {
                return _vin;
            }
        }

        Image _imagefile;
        /// <summary>
        /// These properties have no JSON attributes, so Newtonsoft.Json would use the property
        /// names as they stand.
        /// </summary>
        public Image ImageFile
        {
            set
            {
                _imagefile = value;

                RaisePropertyChanged(() => ImageFile);
            }
            get
            {
                return _imagefile;
            }
        }

        string _imageurl;
        public string ImageURL
        {
            set
            {
                _imageurl = value;

                RaisePropertyChanged(()=>ImageURL);
            }
            get
            {
                return _imageurl;
            }
        }

        string _imagebytepath;
        public string ImageBytePath
        {
            set
            {
                _imagebytepath = value;

                RaisePropertyChanged(() => ImageBytePath);
            }
            get
            {
                return _imagebytepath;
            }
        }
    }
}
