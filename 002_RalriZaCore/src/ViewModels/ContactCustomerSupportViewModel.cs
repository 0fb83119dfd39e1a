/*
 * Backs a customer-support form where the user writes a message, gives a name and a phone number
 * or email, and may attach an ownership photo. Start loads the customer's details through the
 * customer service, and UpdateUser uses them to pre-fill the name, email and phone. The camera
 * command captures and stores the photo bytes, or deletes them after the user confirms. The send
 * command checks connectivity, runs Validate to set the per-field error flags, then
 * SendSupportRequest packs the fields into one service call. That call either stores the returned
 * case id and opens the thank-you view, or yields error text that is shown as an alert.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.PictureChooser;
using MvvmCross.Plugins.Messenger;

using RalriZa.Core.Messages;
using RalriZa.Core.Entities;
using RalriZa.Core.Services;

using FFImageLoading.Forms;

using Acr.UserDialogs;

using Plugin.Connectivity;
using Plugin.Media.Abstractions;

namespace RalriZa.Core.ViewModels
{
    /// <summary>
    /// Error flags, derived labels and lazily built commands all live on one instance, so bound
    /// views see every change through RaisePropertyChanged.
    /// </summary>
    public class ContactCustomerSupportViewModel: ViewModelBase 
    {
        IUserDialogs _dialogservice;
        ICustomerService _customerservice;
        IRegistrationService _registrationservice;
        IMvxMessenger _messenger;

        /// <summary>
        /// The dialog service comes from the Acr.UserDialogs singleton, not from the injected
        /// parameters.
        /// </summary>
        public ContactCustomerSupportViewModel(ICustomerService customerservice, IRegistrationService registrationservice, IMvxMessenger messenger)
        {
            _customerservice = customerservice;
            _registrationservice = registrationservice;
            _dialogservice = UserDialogs.Instance;

            _messenger = messenger;

            // The skip-photo flag is read once here and then cleared on the shared service, so it
            // applies only to this form instance. A later form sees false unless something sets
            // the flag again before it is built.
            IgnoreOwnershipPhotoValidation = _customerservice.IgnoreOwnershipPhotoValidation;

            _customerservice.IgnoreOwnershipPhotoValidation = false;
        }

        /// <summary>
        /// IsBusy stays true while the customer details load, and only UpdateUser writes the loaded
        /// values into the form fields.
        /// </summary>
        public async override void Start()
        {
            base.Start();

            PhotoTaken = false;

            IsBusy = true;

            await GetCustomerDetails();

            IsBusy = false;
        }

        private bool _phototaken;

        /// <summary>
        /// The setter also raises the two labels derived from this flag, because they have no
        /// setters of their own to announce changes.
        /// </summary>
        public bool PhotoTaken
        {
            get { return _phototaken; }
            set
            {
                _phototaken = value;
                RaisePropertyChanged(() => PhotoTaken);
                RaisePropertyChanged(() => IncludePhotoOfOwnership);
                RaisePropertyChanged(() => CameraButtonImage);
            }
        }

        /// <summary>
        /// While a photo is attached the label shows the generated file name, otherwise the
        /// localized prompt to add one.
        /// </summary>
        public string IncludePhotoOfOwnership
        {
            get 
            {
                return PhotoTaken ? FileName : Resources.includeAPhotoOfOwnership;

            }
        }

        /// <summary>
        /// The same button toggles between taking a photo and removing it, so its icon follows
        /// PhotoTaken.
        /// </summary>
        public string CameraButtonImage
        {
            get 
            {
                return PhotoTaken ? "cancel.png" : "camera_small.png";
            }
        }

        private string _filename;

        public string FileName
        {
            get { return _filename; }
            set 
            { 
                _filename = value;
                RaisePropertyChanged(() => FileName);
            }
        }

        /// <summary>
        /// Holds the encoded photo. SendSupportRequest sends it as Base64, and Validate treats null
        /// as no photo.
        /// </summary>
        private byte[] _imagebytes;

        public byte[] ImageBytes
        {
            get { return _imagebytes; }
            set 
            { 
                _imagebytes = value; 
                RaisePropertyChanged(() => ImageBytes); 
            }
        }

        //bools
        private bool _isbusy;

        public bool IsBusy
        {
            get { return _isbusy; }
            set { _isbusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private bool _error;

        /// <summary>
        /// Set to true by Validate when any check fails. No code shown here sets it back to false.
        /// </summary>
        public bool Error
        {
            get { return _error; }
            set 
            {
                if (_error != value)
                {
                    _error = value;
                    RaisePropertyChanged(() => Error); 
                }
            }
        }

        private bool _messageError;

        public bool MessageError
        {
            get { return _messageError; }
            set 
            {
                if (_messageError != value)
                {
                    _messageError = value; 
                    RaisePropertyChanged(() => MessageError); 
                }
            }
        }

        private bool _nameError;

        public bool NameError
        {
            get { return _nameError; }
            set 
            {
                if (_nameError != value)
                {
                    _nameError = value; 
                    RaisePropertyChanged(() => NameError); 
                }
            }
        }

        private bool _contactError;

        public bool ContactError
        {
            get { return _contactError; }
            set 
            {
                if (_contactError != value)
                {
                    _contactError = value; 
                    RaisePropertyChanged(() => ContactError); 
                }
            }
        }

        private bool _invalidphonenumber;
        private bool invalidPhone;

        /// <summary>
        /// A blank phone number is never an error on its own, because the email may be the contact.
        /// With ContactError set, the combined contact error takes precedence and this returns
        /// false.
        /// </summary>
        public bool PhoneNumberError
        {
            get
            {
                if (ContactError) 
                {
                    return false;
                }

                // For example, an empty phone with a valid email gives InvalidPhoneNumber true
                // from Validate, but this still returns false because the number is blank.
                if (!string.IsNullOrWhiteSpace(UserPhoneNumber) && InvalidPhoneNumber)
                {
                    return true;
                }
                    
                return false;
            }
        }

        /// <summary>
        /// Raises PhoneNumberError as well, because that getter depends on this flag and has no
        /// notification of its own.
        /// </summary>
        public bool InvalidPhoneNumber 
        {
            get { return _invalidphonenumber; }
            set
            {
                _invalidphonenumber = value;
                RaisePropertyChanged(() => InvalidPhoneNumber);
                RaisePropertyChanged(() => PhoneNumberError);
            }
        }

        /// <summary>
        /// Same rule as PhoneNumberError: only a non-blank address that failed the pattern counts,
        /// and ContactError suppresses it.
        /// </summary>
        public bool EmailError
        {
            get
            {
                if (ContactError) 
                {
                    return false;
                }

                if (!string.IsNullOrWhiteSpace(UserEmailAddress) && InvalidEmail)
                {
                    return true;
                }
                    
                return false;
            }
        }

        private bool _photoError;

        public bool PhotoError
        {
            get { return _photoError; }
            set 
            { 
                if(_photoError != value)
                {
                    _photoError = value;
                    RaisePropertyChanged(() => PhotoError); 
                }
            }
        }

        private bool _invalidemail;
        private bool invalidEmail;

        /// <summary>
        /// Raises EmailError too, so it is refreshed whenever Validate re-runs the check.
        /// </summary>
        public bool InvalidEmail 
        {
            get { return _invalidemail; }
            set
            {
                _invalidemail = value;
                RaisePropertyChanged(() => InvalidEmail);
                RaisePropertyChanged(() => EmailError);
            }
        }

        //user entry
        private User _user;

        public User User
        {
            get { return _user; }
            set 
            { 
                _user = value; 
                RaisePropertyChanged(() => User); 
            }
        }

        private string _userMessage;

        /// <summary>
        /// Input is capped at 1000 characters. A 1005-character paste keeps the first 1000, and
        /// charactersRemaining then reads (0). The counter is raised on every accepted change.
        /// </summary>
        public string UserMessage
        {
            get { return _userMessage; }
            set 
            {
                if (_userMessage != value)
                {
                    if (value.Length > 1000)
                    {
                        _userMessage = value.Remove(1000);
                        RaisePropertyChanged(() => UserMessage); 
                        RaisePropertyChanged(() => charactersRemaining);
                    }
                    else
                    {
                        _userMessage = value;
                        RaisePropertyChanged(() => UserMessage); 
                        RaisePropertyChanged(() => charactersRemaining);
                    }
                }
            }
        }

        private string _userName;

        public string UserName
        {
            get { return _userName; }
            set 
            {
                if (_userName != value)
                {
                    _userName = value; 
                    RaisePropertyChanged(() => UserName); 
                }
            }
        }

        private string _userPhoneNumber;

        public string UserPhoneNumber
        {
            get { return _userPhoneNumber; }
            set 
            {
                if (_userPhoneNumber != value)
                {
                    _userPhoneNumber = value; 
                    RaisePropertyChanged(() => UserPhoneNumber); 
                }
            }
        }

        private string _userEmailAddress;

        public string UserEmailAddress
        {
            get { return _userEmailAddress; }
            set 
            {
                if (_userEmailAddress != value)
                {
                    _userEmailAddress = value; 
                    RaisePropertyChanged(() => UserEmailAddress); 
                }
            }
        }

        public string VelreniaCustomerServiceNumber
        {
            get 
            { 
                return "1-800-555-0199"; 
            }
        }

        private bool _ignoreOwnershipPhotoValidation;

        /// <summary>
        /// When true, Validate skips the photo check and SendSupportRequest leaves out the
        /// registration key code and VIN.
        /// </summary>
        public bool IgnoreOwnershipPhotoValidation
        {
            get { return _ignoreOwnershipPhotoValidation; }
            set 
            {
                if (_ignoreOwnershipPhotoValidation != value)
                {
                    _ignoreOwnershipPhotoValidation = value; 
                    RaisePropertyChanged(() => IgnoreOwnershipPhotoValidation); 
                }
            }
        }

        #region IVN_Localization strings

        public string couldNotProceed { get { return Resources.couldNotProceed; } }

        public string back { get { return Resources.back; } }

        public string ownershipPermit { get { return Resources.ownershipPermit; } }

        public string SpeakAgentLabel { get { return Resources.speakAgent; } }

        public string SubmitRequestLabel { get { return Resources.submitRequest; } }

        public string customerSupport { get { return Resources.customerSupport; } }

        public string or { get { return Resources.or; } }

        public string composeAMessage { get { return Resources.composeAMessage.ToUpper(); } }

        /// <summary>
        /// Shows the remaining allowance against the same 1000 limit that UserMessage enforces: 250
        /// typed characters give (750), and a null message gives (1000).
        /// </summary>
        public string charactersRemaining
        {
            get
            {
                if (UserMessage != null)
                {
                    return "(" + (1000 - UserMessage.Length) + ")";
                }
                else
                {
                    return "(" + 1000 + ")";
                }
            }
        }

        public string yourName { get { return Resources.yourName; } }

        public string pleaseProvideContact { get { return Resources.pleaseProvideContact; } }

        public string phoneNumber { get { return Resources.phoneNumber; } }

        public string emailAddress { get { return Resources.emailAddress; } }

        public string send { get { return Resources.send; } }

        public string ownershipPhotoRequired { get { return Resources.ownershipPhotoRequired; } }

        #endregion

        #region Commands

        private MvxCommand _goBack;

        /// <summary>
        /// Publishes two navigation messages, each carrying true, before closing this view model.
        /// </summary>
        public IMvxCommand GoBack
        {
            get
            {
                // Each command here is created on first access and then reused, so bindings always
                // receive the same instance.
                _goBack = _goBack ?? new MvxCommand(() => 
                {
                    _messenger.Publish(new CanNavCustomSupportPageMessage(this, true));
                    _messenger.Publish(new CangocustomerSupportMessage(this, true));

                    Close(this);
                });		
                return _goBack;
            }
        }

        private MvxCommand _sendMessage;

        /// <summary>
        /// Sends the form. Connectivity is checked first, so an offline device shows the connection
        /// alert before any validation runs.
        /// </summary>
        public IMvxCommand BottomCommand
        {
            get
            {
                _sendMessage = _sendMessage ?? new MvxCommand(async() =>
                    {
                        if (!CrossConnectivity.Current.IsConnected)
                        {
                            _dialogservice.Alert(Resources.connectionLost); return;
                        }

                        // When validation fails, only the error flags change and no request is
                        // sent.
                        if (Validate())
                        {
                            IsBusy = true;

                            // A null or blank result means the request succeeded; the success
                            // callback has already navigated to the thank-you view.
                            string result = await SendSupportRequest();

                            if (!string.IsNullOrWhiteSpace(result))
                            {
                                _dialogservice.Alert(result);
                            }

                            IsBusy = false;
                        }
                    });

                    return _sendMessage;
                }
            }

        private MvxCommand _camerabutton;

        /// <summary>
        /// Toggles: with no photo it captures one, and with a photo attached it asks whether to
        /// remove it.
        /// </summary>
        public IMvxCommand CameraButton
        {
            get
            {
                _camerabutton = _camerabutton ?? new MvxCommand(async() =>
                    {
                        if (!PhotoTaken)
                        {
                            IMvxPictureChooserTask service = MvvmCross.Platform.Mvx.Resolve<IMvxPictureChooserTask>();
                            Stream photo = await service.TakePictureAsync(512, 50, true);

                            // A cancelled or empty capture leaves PhotoTaken false and the form
                            // unchanged.
                            if (photo == null || photo.Length == 0)
                            {
                                return;
                            }

                            Random rnd = new Random();
                            // Builds a name from the current date as yyyyMMdd, an underscore and a
                            // number from 1000 to 9998, because Random.Next excludes its upper
                            // bound.
                            FileName = string.Format("{0}_{1}.jpg", DateTime.Now.ToString("yyyyMMdd"), rnd.Next(1000, 9999));
                            
                            var temp = photo;
                            // PhotoTaken is set before the bytes are ready so the label switches
                            // to the file name straight away; ImageBytes is filled by
                            // ProcessPicture right after, and the captured stream is then released.
                            PhotoTaken = true;
                            using (temp)
                            {
                                ProcessPicture(temp);
                            }

                        }
                        else
                        {
                            // Removal happens only after the user confirms.
                            bool deletePhoto = await _dialogservice.ConfirmAsync(Resources.areYouSureDeletePhoto);

                            if (!deletePhoto)
                            { return; }
            
                            // Clearing ImageBytes makes Validate report the photo as missing
                            // again. FileName is kept, but the label reverts because PhotoTaken is
                            // false.
                            ImageBytes = null;
                            PhotoTaken = false;
                        }

                    });

                    return _camerabutton;
                }
            }

        private MvxCommand _customerservicephonecall;

        public IMvxCommand CustomerServicePhoneCall
        {
            get
            {
                // Reuses the private dial method rather than an inline lambda.
                _customerservicephonecall = _customerservicephonecall ?? new MvxCommand(CallCustomerService);
                                                
                return _customerservicephonecall;
            }
        }

        private MvxCommand _messagealert;

        public IMvxCommand MessageAlert
        {
            get
            {
                // This and the following alert commands each show one localized message and change
                // no state.
                _messagealert = _messagealert ?? new MvxCommand(async() =>
                    {
                        await _dialogservice.AlertAsync(Resources.messageRequired);
                    });

                    return _messagealert;
                }
            }

        private MvxCommand _namealert;

        public IMvxCommand NameAlert
        {
            get
            {
                _namealert = _namealert ?? new MvxCommand(async() =>
                    {
                        await _dialogservice.AlertAsync(Resources.nameRequired);
                    });

                    return _namealert;
                }
            }

        private MvxCommand _contactalert;

        public IMvxCommand ContactAlert
        {
            get
            {
                _contactalert = _contactalert ?? new MvxCommand(async() =>
                    {
                        await _dialogservice.AlertAsync(Resources.phoneOrEmailRequiredForCustomerSupport);
                    });

                    return _contactalert;
                }
            }

        private MvxCommand _phonenumberalert;

        public IMvxCommand PhoneNumberAlert
        {
            get
            {
                _phonenumberalert = _phonenumberalert ?? new MvxCommand(async() =>
                    {
                        await _dialogservice.AlertAsync(Resources.invalidPhoneNumber);
                    });

                    return _phonenumberalert;
                }
            }

        private MvxCommand _emailalert;

        public IMvxCommand EmailAlert
        {
            get
            {
                _emailalert = _emailalert ?? new MvxCommand(async() =>
                    {
                        await _dialogservice.AlertAsync(Resources.invalidEmail);
                    });

                    return _emailalert;
                }
            }

        private MvxCommand _photoalert;

        public IMvxCommand PhotoAlert
        {
            get
            {
                _photoalert = _photoalert ?? new MvxCommand(async() =>
                    {
                        await _dialogservice.AlertAsync(Resources.ownershipPhotoRequired);
                    });

                    return _photoalert;
                }
            }

        #endregion

        /// <summary>
        /// The service call must finish before UpdateUser runs, because UpdateUser reads the User
        /// the service holds.
        /// </summary>
        private async Task GetCustomerDetails()
        {
            await _customerservice.GetCustomerDetailsFromCustomerSupport();

            UpdateUser();
        }

        /// <summary>
        /// Pre-fills the form. With a loaded user it uses that user's name, email and preferred
        /// phone; with no user it uses the registration first and last name, and only when both are
        /// non-blank.
        /// </summary>
        private void UpdateUser()
        {
            User = _customerservice.User;

            if (User != null)
            {
                UserName = User.FirstName + " " + User.LastName;

                UserEmailAddress = User.Email;

                // With no preferred phone set, the phone field is left as it is.
                if (User.PreferredPhone != null)
                {
                    // The preference may be the localized word or a single letter H, W or C. A
                    // match with a non-blank number wins and ends the method.
                    if (User.PreferredPhone == Resources.home || User.PreferredPhone == "H")
                    {
                        if (!string.IsNullOrWhiteSpace(User.HomePhone))
                        {
                            UserPhoneNumber = User.HomePhone;
                            return;
                        }
                    }

                    if (User.PreferredPhone == Resources.work || User.PreferredPhone == "W")
                    {
                        if (!string.IsNullOrWhiteSpace(User.WorkPhone))
                        {
                            UserPhoneNumber = User.WorkPhone;
                            return;
                        }
                    }

                    if (User.PreferredPhone == Resources.cell || User.PreferredPhone == "C")
                    {
                        if (!string.IsNullOrWhiteSpace(User.CellPhone))
                        {
                            UserPhoneNumber = User.CellPhone;
                            return;
                        }
                    }

                    // If the preferred number is blank, or the preference matches nothing, this
                    // falls back to home, then work, then cell. For example, preference W with a
                    // blank work phone and a home phone set picks the home phone.
                    if (!string.IsNullOrWhiteSpace(User.HomePhone))
                    {
                        UserPhoneNumber = User.HomePhone;
                    }
                    else if (!string.IsNullOrWhiteSpace(User.WorkPhone))
                    {
                        UserPhoneNumber = User.WorkPhone;
                    }
                    else if (!string.IsNullOrWhiteSpace(User.CellPhone))
                    {
                        UserPhoneNumber = User.CellPhone;
                    }
                }
            }
            else if (!string.IsNullOrWhiteSpace(_registrationservice.FirstName) && !string.IsNullOrWhiteSpace(_registrationservice.LastName))
            {
                UserName = _registrationservice.FirstName + " " + _registrationservice.LastName;
            }
        }

        /// <summary>
        /// Recomputes every error flag on each call so the view reflects the current input, then
        /// reports whether the form can be sent.
        /// </summary>
        private bool Validate()
        {
            MessageError = string.IsNullOrWhiteSpace(UserMessage);

            NameError = string.IsNullOrWhiteSpace(UserName);

            // At least one of phone or email must be given; this flag must be set before
            // PhoneNumberError and EmailError are read below, since both depend on it.
            ContactError = string.IsNullOrWhiteSpace(UserPhoneNumber) && string.IsNullOrWhiteSpace(UserEmailAddress);

            // These two must also run before the final check, because PhoneNumberError and
            // EmailError read the flags they set.
            InvalidPhoneNumber = !IsValidPhoneNumber();

            InvalidEmail = !IsValidEmail();

            // When the photo check is skipped, PhotoError keeps its previous value.
            if (!IgnoreOwnershipPhotoValidation)
            {
                PhotoError = ImageBytes == null;
            }

            if (MessageError || NameError || ContactError || PhoneNumberError || EmailError || PhotoError)
            {
                Error = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Blank input returns false here; PhoneNumberError then ignores it, so a blank phone alone
        /// does not block sending.
        /// </summary>
        private bool IsValidPhoneNumber()
        {
            if (string.IsNullOrWhiteSpace(UserPhoneNumber))
            {
                return false;
            }

            // Accepts an optional area code, bare or in parentheses, then a three-digit exchange
            // and four digits, with optional dot or dash separators and spaces. Area codes and
            // exchanges must start with 2 to 9 and may not have the N11 form. A leading country
            // code 1, as in 1-212-555-1234, does not match.
            bool isValid = System.Text.RegularExpressions.Regex.IsMatch(UserPhoneNumber, 
                "^((\\(\\s*([2-9]1[02-9]|[2-9][02-8]1|[2-9][02-8][02-9])\\s*\\)|([2-9]1[02-9]|[2-9][02-8]1|[2-9][02-8][02-9]))\\s*(?:[.-]\\s*)?)?([2-9]1[02-9]|[2-9][02-9]1|[2-9][02-9]{2})\\s*([.-]\\s*)?([0-9]{4})$");

            invalidPhone = !isValid;

            return isValid;
        }

        /// <summary>
        /// Blank input returns false; EmailError ignores blank addresses in the same way
        /// PhoneNumberError does.
        /// </summary>
        private bool IsValidEmail()
        {
            if (string.IsNullOrWhiteSpace(UserEmailAddress))
            {
                return false;
            }

            // The local part is either a quoted string or starts and ends alphanumeric with no
            // doubled dots. The domain is either a bracketed dotted IPv4 form or dotted labels
            // ending in a final label of 2 to 24 letters, digits or hyphens. Case is ignored.
            bool isValid = System.Text.RegularExpressions.Regex.IsMatch(UserEmailAddress, 
                "^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$", 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            invalidEmail = !isValid;

            return isValid;
        }

        /// <summary>
        /// Turns the captured stream into bytes for ImageBytes, shrinking the image first only on
        /// Android.
        /// </summary>
        private void ProcessPicture(Stream photo)
        {
            byte[] returnPhoto;

            if (Device.OS == TargetPlatform.Android)
            {
                var bitmapResizingHelper = Mvx.Resolve<IBitmapResizingHelper>();
                using (Stream resizedPhoto = bitmapResizingHelper.ResizePhoto(photo, 0.1f))
                using (var memoryStream = new MemoryStream())
                {
                    // Rewinding makes the copy start at the first byte, whatever position the
                    // helper left the stream in.
                    resizedPhoto.Position = 0;  //rewind the stream
                    resizedPhoto.CopyTo(memoryStream);
                    returnPhoto = memoryStream.ToArray();
                }
            }
            else
            {
                // Other platforms copy the stream from its current position without resizing.
                using (var memoryStream = new MemoryStream())
                {
                    photo.CopyTo(memoryStream);
                    returnPhoto = memoryStream.ToArray();
                }
            }

            ImageBytes = returnPhoto;
        }

        /// <summary>
        /// If no IDialer implementation is registered, DependencyService returns null and nothing
        /// is dialed.
        /// </summary>
        private void CallCustomerService()
        {
            if (Resources.customerSupport != null)
            {
                var dialerService = Xamarin.Forms.DependencyService.Get<IDialer>();
                if (dialerService != null)
                {
                    dialerService.Dial(VelreniaCustomerServiceNumber);
                }
            }
        }
            
        /// <summary>
        /// Returns null when the request succeeds, or text to show as an alert when the failure
        /// callback runs.
        /// </summary>
        private async Task<string> SendSupportRequest()
        {
            string result = null;
                        
            string base64PhotoString = string.Empty;
            string eMail = string.Empty;
            string phone = string.Empty;
            string message = string.Empty;
            string vin = string.Empty;
            string hashed = string.Empty;
            string appAlias = string.Empty;
            string lastName = string.Empty;
            string firstName = string.Empty;

            if (!string.IsNullOrWhiteSpace(UserName))
            {
                // The first space-separated word becomes the first name and the rest the last
                // name: "Ana Lee Ruiz" gives "Ana" and "Lee Ruiz", while a single word leaves the
                // last name empty.
                var name = UserName.Split(' ').ToList();

                firstName = name.First();
                lastName = string.Join(" ", name.Skip(1));
            }

            // The key code and VIN are sent only when the ownership photo is required.
            if (_registrationservice != null && !IgnoreOwnershipPhotoValidation)
            {
                if (!string.IsNullOrWhiteSpace(_registrationservice.KeyCode))
                {
                    hashed = _registrationservice.KeyCode;
                }

                if (!string.IsNullOrWhiteSpace(_registrationservice.VIN))
                {
                    vin = _registrationservice.VIN;
                }
            }

            if (!string.IsNullOrWhiteSpace(UserMessage))
            {
                message = UserMessage;
            }

            if (!string.IsNullOrWhiteSpace(UserPhoneNumber))
            {
                // Only digits are sent: "(212) 555-1234" becomes "2125551234".
                phone = RemoveNonNumeric(UserPhoneNumber);
            }

            if (!string.IsNullOrWhiteSpace(UserEmailAddress))
            {
                eMail = UserEmailAddress;
            }
                
            if (ImageBytes != null)
            {
                base64PhotoString = Convert.ToBase64String(ImageBytes);
            }

            // appAlias is always sent empty. Other fields that were blank are sent as empty
            // strings rather than null.
            await _customerservice.SendCustomerServiceRequest(firstName, lastName, appAlias, hashed, vin, message,
                phone, eMail, base64PhotoString, (response) => 
                {
                    // The case id is kept on the shared service before navigating, so the next
                    // view can read it from there.
                    _customerservice.CaseID = response;

                    ShowViewModel<ThankYouViewModel>();

                }, (code, errorMessage) =>
                {
                    var error = string.Format("{0} ({1}) - {2}", Resources.error, code, errorMessage);

                    // When both the code and the message are empty, the failure is reported as a
                    // lost connection. Otherwise the text reads, for example, the localized error
                    // word followed by (500) - and the message.
                    if (string.IsNullOrEmpty(code) && string.IsNullOrEmpty(errorMessage))
                    {
                        result = Resources.connectionLost;
                    }
                    else
                    {
                        result = error;
                    }
                });

            // Stays null unless the failure callback assigned it.
            return result;
        }

       /// <summary>
       /// Strips every character that is not an ASCII digit, so an input with no digits becomes an
       /// empty string.
       /// </summary>
       string RemoveNonNumeric(string str)
        {
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^0-9]");
            str = rgx.Replace(str, string.Empty);

            return str;
        }

    }
}
