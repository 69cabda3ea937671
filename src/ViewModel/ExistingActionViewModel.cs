/*
 * Backs a screen that shows one existing action record together with its audit note, audit photo
 * and guidance popups. The constructor reads the user, the app settings and the audit row for
 * NavParams.AuditNpk from LocalDB, fills the display properties, and wires each command to a
 * private handler. Most handlers only flip visibility flags. The note and photo handlers write
 * back to the audit row, and to the saved-audit row when one exists, and post MessagingCenter
 * notifications for the view. Photos come from the CrossMedia plugin, either by camera or by
 * picking from the gallery. Every property raises PropertyChanged so bindings refresh; some
 * setters skip the event when the value is unchanged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using QuaveVan.Common;
using QuaveVan.Model;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace QuaveVan.ViewModel
{
    public class ExistingActionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Action record passed to the second constructor; only GetExistingAction reads it.
        /// </summary>
        private LExisting_Actions Existing_AObj;
        /// <summary>
        /// Current user, loaded in the constructor and reloaded by TakeAPicture. Its Name starts
        /// every generated photo name, so PickAPicture relies on the constructor having set it.
        /// </summary>
        protected LUser luser;
        private string _AppBarBg { get; set; }
        public string AppBarBg {
            get { return _AppBarBg; }
            set
            {
                // Compares before assigning, so assigning the same colour again raises no
                // PropertyChanged.
                if (_AppBarBg != value)
                {
                    _AppBarBg = value;
                    OnPropertyChanged("AppBarBg");
                }
            }
        }
        private DateTime _dueDate { get; set; }
        /// <summary>
        /// Unlike AppBarBg, this setter and the following ones without an equality check notify on
        /// every assignment, even when the value is the same.
        /// </summary>
        public DateTime DueDate
        {
            get { return _dueDate; }
            set
            {
                _dueDate = value;
                OnPropertyChanged("DueDate");
            }
        }

        private string _ActionDesc { get; set; }
        public string ActionDesc
        {
            get { return _ActionDesc; }
            set
            {
                _ActionDesc = value;
                OnPropertyChanged("ActionDesc");
            }
        }

        private string _actionUndertaken { get; set; }
        public string ActionUndertaken
        {
            get { return _actionUndertaken; }
            set
            {
                _actionUndertaken = value;
                OnPropertyChanged("ActionUndertaken");
            }
        }

        /// <summary>
        /// Combined reference and due-date line built by GetExistingAction; it stays empty when the
        /// action has no ActionRef.
        /// </summary>
        private string _ActionRefAndDueBy { get; set; }
        public string ActionRefAndDueBy
        {
            get { return _ActionRefAndDueBy; }
            set
            {
                _ActionRefAndDueBy = value;
                OnPropertyChanged("ActionRefAndDueBy");
            }
        }
        /// <summary>
        /// Shows the note/photo button. The constructor sets it false, then turns it on only when
        /// the audit has notes or photos enabled.
        /// </summary>
        private bool _IsAuditNoteAndPhotoBtnOn { get; set; }
        public bool IsAuditNoteAndPhotoBtnOn
        {
            get { return _IsAuditNoteAndPhotoBtnOn; }
            set
            {
                _IsAuditNoteAndPhotoBtnOn = value;
                OnPropertyChanged("IsAuditNoteAndPhotoBtnOn");
            }
        }
        private bool _IsAuditPopupOn { get; set; }
        public bool IsAuditPopupOn
        {
            get { return _IsAuditPopupOn; }
            set
            {
                _IsAuditPopupOn = value;
                OnPropertyChanged("IsAuditPopupOn");
            }
        }

        //Audit Photo
        public Command<string> OpenAuditPhoto { get; set; }
        public ICommand CloseAuditPhoto { get; private set; }
        public Command<string> ReTakeAuditPhoto { get; set; }
        public ICommand DeleteAuditPhoto { get; private set; }
        /// <summary>
        /// Path of the current audit photo. An empty string, not null, means no photo;
        /// OpenZoomedAuditPhoto, DeleteAuditPhoto and DeletePicture all test it with
        /// IsNullOrWhiteSpace.
        /// </summary>
        private string _AuditPhotoSource { get; set; }
        public string AuditPhotoSource
        {
            get { return _AuditPhotoSource; }
            set
            {
                if (_AuditPhotoSource != value)
                {
                    _AuditPhotoSource = value;
                    OnPropertyChanged("AuditPhotoSource");
                }
            }
        }

        /// <summary>
        /// Mirrors the audit's isAuditPhotoOn setting, while IsDisplayAuditPhotoOn separately
        /// tracks whether there is a stored photo to show.
        /// </summary>
        private bool _IsAuditPhotoOn { get; set; }
        public bool IsAuditPhotoOn
        {
            get { return _IsAuditPhotoOn; }
            set
            {
                _IsAuditPhotoOn = value;
                OnPropertyChanged("IsAuditPhotoOn");
            }
        }
        private bool _IsDisplayAuditPhotoOn { get; set; }
        public bool IsDisplayAuditPhotoOn
        {
            get { return _IsDisplayAuditPhotoOn; }
            set
            {
                _IsDisplayAuditPhotoOn = value;
                OnPropertyChanged("IsDisplayAuditPhotoOn");
            }
        }

        private bool _IsZoomedAuditPhotoPopupOn { get; set; }
        /// <summary>
        /// Opened only through OpenZoomedAuditPhoto_Tapped, and only when AuditPhotoSource is
        /// non-blank.
        /// </summary>
        public bool IsZoomedAuditPhotoPopupOn
        {
            get { return _IsZoomedAuditPhotoPopupOn; }
            set
            {
                _IsZoomedAuditPhotoPopupOn = value;
                OnPropertyChanged("IsZoomedAuditPhotoPopupOn");
            }
        }
        public Command<string> OpenZoomedAuditPhoto { get; set; }
        public ICommand CloseZoomedAuditPhoto { get; private set; }

        //Audit Note
        public Command<string> OpenAuditNote { get; set; }
        public ICommand CloseAuditNote { get; private set; }
        public Command<string> TakeAuditPhoto { get; set; }
        public ICommand SelectAuditPhoto { get; private set; }


        private bool _IsAuditNoteOn { get; set; }
        public bool IsAuditNoteOn
        {
            get { return _IsAuditNoteOn; }
            set
            {
                _IsAuditNoteOn = value;
                OnPropertyChanged("IsAuditNoteOn");
            }
        }
        private string _TitleForAuditNote { get; set; }
        /// <summary>
        /// Set by the constructor from the audit's flags; the padded texts are assigned exactly as
        /// written.
        /// </summary>
        public string TitleForAuditNote
        {
            get { return _TitleForAuditNote; }
            set
            {
                if (_TitleForAuditNote != value)
                {
                    _TitleForAuditNote = value;
                    OnPropertyChanged("TitleForAuditNote");
                }
            }
        }

        private string _AuditNote { get; set; }
        public string AuditNote
        {
            get { return _AuditNote; }
            set
            {
                if (_AuditNote != value)
                {
                    _AuditNote = value;
                    OnPropertyChanged("AuditNote");
                }
            }
        }
        private string _BorColorForAuditNote { get; set; }
        public string BorColorForAuditNote
        {
            get { return _BorColorForAuditNote; }
            set
            {
                if (_BorColorForAuditNote != value)
                {
                    _BorColorForAuditNote = value;
                    OnPropertyChanged("BorColorForAuditNote");
                }
            }
        }
        private string _ButtonContentForAuditNote { get; set; }
        public string ButtonContentForAuditNote
        {
            get { return _ButtonContentForAuditNote; }
            set
            {
                if (_ButtonContentForAuditNote != value)
                {
                    _ButtonContentForAuditNote = value;
                    OnPropertyChanged("ButtonContentForAuditNote");
                }
            }
        }
        private double _HeightForAuditNotepad { get; set; }
        /// <summary>
        /// The notepad and note sizes are chosen in the constructor from App.DeviceType. When
        /// DeviceType is false they take the larger values, for example a notepad height of 320
        /// against 180 when it is true.
        /// </summary>
        public double HeightForAuditNotepad
        {
            get { return _HeightForAuditNotepad; }
            set
            {
                if (_HeightForAuditNotepad != value)
                {
                    _HeightForAuditNotepad = value;
                    OnPropertyChanged("HeightForAuditNotepad");
                }
            }
        }
        private double _HeightForAuditNote { get; set; }
        public double HeightForAuditNote
        {
            get { return _HeightForAuditNote; }
            set
            {
                if (_HeightForAuditNote != value)
                {
                    _HeightForAuditNote = value;
                    OnPropertyChanged("HeightForAuditNote");
                }
            }
        }
        private double _WidthForAuditNotepad { get; set; }
        public double WidthForAuditNotepad
        {
            get { return _WidthForAuditNotepad; }
            set
            {
                if (_WidthForAuditNotepad != value)
                {
                    _WidthForAuditNotepad = value;
                    OnPropertyChanged("WidthForAuditNotepad");
                }
            }
        }

        //Guidance
        public Command OpenAuditGuidance { get; set; }
        public ICommand CloseAuditGuidance { get; private set; }
        private bool _IsAuditGuidanceBtnOn { get; set; }
        /// <summary>
        /// True only when the audit row has non-blank AuditGuidanceHTML.
        /// </summary>
        public bool IsAuditGuidanceBtnOn
        {
            get { return _IsAuditGuidanceBtnOn; }
            set
            {
                if (_IsAuditGuidanceBtnOn != value)
                {
                    _IsAuditGuidanceBtnOn = value;
                    OnPropertyChanged("IsAuditGuidanceBtnOn");
                }
            }
        }
        private bool _IsAuditGuidanceOn { get; set; }
        public bool IsAuditGuidanceOn
        {
            get { return _IsAuditGuidanceOn; }
            set
            {
                if (_IsAuditGuidanceOn != value)
                {
                    _IsAuditGuidanceOn = value;
                    OnPropertyChanged("IsAuditGuidanceOn");
                }
            }
        }
        private string _AuditGuidanceTitle { get; set; }
        public string AuditGuidanceTitle
        {
            get { return _AuditGuidanceTitle; }
            set
            {
                if (_AuditGuidanceTitle != value)
                {
                    _AuditGuidanceTitle = value;
                    OnPropertyChanged("AuditGuidanceTitle");
                }
            }
        }

        private string _AuditGuidanceContent { get; set; }
        public string AuditGuidanceContent
        {
            get { return _AuditGuidanceContent; }
            set
            {
                if (_AuditGuidanceContent != value)
                {
                    _AuditGuidanceContent = value;
                    OnPropertyChanged("AuditGuidanceContent");
                }
            }
        }

        /// <summary>
        /// Leaves every property at its default and every command null; only the other constructor
        /// wires the screen.
        /// </summary>
        public ExistingActionViewModel()
        {

        }
        /// <summary>
        /// All reads share one LocalDB context, which is disposed when the constructor ends. Action
        /// fields are filled first, then the note and photo properties get their feature-off
        /// defaults. Only after that do the audit's flags override them, so an audit with neither
        /// flag keeps the defaults.
        /// </summary>
        public ExistingActionViewModel(LExisting_Actions _EAObj)
        {
            using (LocalDB ctx = new LocalDB())
            {
                luser = ctx.GetUser();
                var _TempNonCon = ctx.GetAppSettings();
                // Settings count only when AppTitle is non-blank; in that case SecondaryColour is
                // used as it stands.
                if (_TempNonCon != null && !string.IsNullOrWhiteSpace(_TempNonCon.AppTitle))
                    AppBarBg = _TempNonCon.SecondaryColour;
                else
                    AppBarBg = "#FB8506";
                // This check runs after the settings choice, so a service URL containing "//elnebex"
                // always wins over both colours.
                if (!string.IsNullOrWhiteSpace(App.WebServiceUrl) && App.WebServiceUrl.Contains("//elnebex"))
                    AppBarBg = "#673BB8";

                // GetExistingAction reads Existing_AObj, so it has to be assigned first.
                Existing_AObj = _EAObj;
                GetExistingAction();

                IsAuditNoteAndPhotoBtnOn = false;
                OpenAuditNote = new Command<string>(OpenAuditNote_Tapped);
                CloseAuditNote = new Command<string>(CloseAuditNote_Tapped);
                // Restores note text carried in NavParams from an earlier close of the note popup.
                // A null or blank value becomes an empty string, so the editor is never bound to
                // null.
                AuditNote = !string.IsNullOrWhiteSpace(NavParams.AuditNotes) ? NavParams.AuditNotes : "";
                HeightForAuditNotepad = !App.DeviceType ? 320 : 180;
                HeightForAuditNote= !App.DeviceType ? 195 : 122;
                WidthForAuditNotepad = !App.DeviceType ? 570 : 340;

                AuditPhotoSource = "";
                IsDisplayAuditPhotoOn = false;
                TakeAuditPhoto = new Command<string>(TakeAuditPhoto_Tapped);
                SelectAuditPhoto = new Command<string>(SelectAuditPhoto_Tapped);
                ReTakeAuditPhoto = new Command<string>(ReTakeAuditPhoto_Tapped);
                DeleteAuditPhoto = new Command<string>(DeleteAuditPhoto_Tapped);
                IsZoomedAuditPhotoPopupOn = false;
                OpenZoomedAuditPhoto = new Command<string>(OpenZoomedAuditPhoto_Tapped);
                CloseZoomedAuditPhoto = new Command<string>(CloseZoomedAuditPhoto_Tapped);
                IsAuditPopupOn = false;

                // The audit row for NavParams.AuditNpk is expected to exist; its flags, photo path
                // and guidance drive the rest of the constructor.
                var _alobj = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);

                if (_alobj.isAuditNotesOn || _alobj.isAuditPhotoOn)
                {
                    BorColorForAuditNote = "#FFFFFF";

                    // Later checks overwrite earlier ones. Notes alone give "  Audit Note  " and
                    // photo alone gives "Audit Photo". Both flags together give "  Audit Photo &
                    // Note  " and taller popups, for example 620 and 315 instead of 320 and 195
                    // when DeviceType is false.
                    if (_alobj.isAuditNotesOn)
                    {
                        TitleForAuditNote = "  Audit Note  ";
                    }
                    if (_alobj.isAuditPhotoOn)
                    {
                        TitleForAuditNote = "Audit Photo";
                    }
                    if (_alobj.isAuditNotesOn && _alobj.isAuditPhotoOn)
                    {
                        TitleForAuditNote = "  Audit Photo & Note  ";
                        HeightForAuditNotepad = !App.DeviceType ? 620 : 320;
                        HeightForAuditNote = !App.DeviceType ? 315 : 195;
                    }
                    ButtonContentForAuditNote = "CLOSE";
                    IsAuditNoteAndPhotoBtnOn = true;
                    IsAuditNoteOn = _alobj.isAuditNotesOn;
                    // IsDisplayAuditPhotoOn follows whether a stored path exists, not the photo
                    // flag. An audit with photos enabled but no stored path therefore starts with
                    // nothing displayed.
                    AuditPhotoSource = !string.IsNullOrWhiteSpace(_alobj.AuditPhotoPath) ? _alobj.AuditPhotoPath : "";
                    IsAuditPhotoOn = _alobj.isAuditPhotoOn;
                    IsDisplayAuditPhotoOn = !string.IsNullOrWhiteSpace(_alobj.AuditPhotoPath);
                }

                // Guidance is wired whatever the note and photo flags say; its popup always starts
                // closed.
                OpenAuditGuidance = new Command(OpenAuditGuidance_Tapped);
                CloseAuditGuidance = new Command(CloseAuditGuidance_Tapped);
                IsAuditGuidanceBtnOn = !string.IsNullOrWhiteSpace(_alobj.AuditGuidanceHTML);
                IsAuditGuidanceOn = false;
                AuditGuidanceTitle = "Guidance";
                AuditGuidanceContent = !string.IsNullOrWhiteSpace(_alobj.AuditGuidanceHTML) ? _alobj.AuditGuidanceHTML : "";
            }
        }

        /// <summary>
        /// Copies the action record into the display properties. ActionUndertaken is shown only
        /// when cActionType is "C". A DACTION_BY of 1 January 1900 means no due date. With
        /// ActionRef "A12" and a real due date, the line reads "Due By: dd/MM/yyyy,  Action Ref:
        /// A12"; with the 1900 value it reads "Action Ref: A12". With no ActionRef the line stays
        /// empty, and DueDate is assigned even when it holds the 1900 value.
        /// </summary>
        private void GetExistingAction()
        {
            ActionDesc = Existing_AObj.CActions;
            ActionUndertaken = Existing_AObj.cActionType == "C" ? Existing_AObj.ActionUndertaken : "";
            DueDate = Existing_AObj.DACTION_BY;
            ActionRefAndDueBy = "";

            DateTime _DF_MinValue = new DateTime(1900, 1, 1);
            if (Existing_AObj.DACTION_BY != _DF_MinValue)
            {
                if (!string.IsNullOrWhiteSpace(Existing_AObj.ActionRef))
                {
                    ActionRefAndDueBy = "Due By: " + Existing_AObj.DACTION_BY.ToString("dd/MM/yyyy") + ",  Action Ref: " + Existing_AObj.ActionRef;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(Existing_AObj.ActionRef))
                {
                    ActionRefAndDueBy = "Action Ref: " + Existing_AObj.ActionRef;
                }
            }
        }
        
        /// <summary>
        /// The guidance commands only toggle IsAuditGuidanceOn, which the view binds to the popup.
        /// </summary>
        private void CloseAuditGuidance_Tapped(object obj)
        {
            IsAuditGuidanceOn = false;
        }
        private void OpenAuditGuidance_Tapped(object obj)
        {
            IsAuditGuidanceOn = true;
        }
        //Audit Picture Functions
        private async void PickAPicture()
        {
            try {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("not supported", "Pick a photo is not supported.", "OK"); return;
                }
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = App.ImagePhotoSize, CompressionQuality = App.ImageCompressionLevel });
                // A cancelled pick returns before any state changes.
                if (file == null) return;
                using (LocalDB ctx = new LocalDB())
                {
                    string CaptureUserName = luser.Name;
                    string CaptureFor = @"-P-";
                    // For example, a user Name "ab" gives "ab-P-" followed by a
                    // yyyy-MM-dd-HH-mm-ss-fff timestamp. The "-P-" marker separates picked photos
                    // from camera ones, which use "-AuditPhoto-".
                    string _PhotoName = CaptureUserName + CaptureFor + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                    using (FileHelper fio = new FileHelper())
                    {
                        var Upload = fio.SaveImage(file.GetStream(), file.Path);
                        // A failed save only shows an alert; execution goes on and the picked path
                        // is still stored below.
                        if (Upload == false) { await Application.Current.MainPage.DisplayAlert("Unsuccess", "Saving a photo unsuccess, Please try again", "OK"); }
                    }

                    // On a RuntimePlatform outside this list, none of the path or row updates run.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                        case Device.Android:
                        case "Windows":
                        case Device.UWP:
                            using (FileHelper fio = new FileHelper())
                            {
                               
                                AuditPhotoSource = file.Path;
                                // Posted with message name "Notification" and the action tag as
                                // argument; the MessageModel Title tells receivers which action
                                // happened.
                                MessagingCenter.Send<MessageModel, string>(
                                    new MessageModel
                                    {
                                        Title = "PickAuditPhoto",
                                        SubTitle = "#CCCC7A",
                                        Count = 3000
                                    }, "Notification", "PickAuditPhoto");

                                MessagingCenter.Unsubscribe<MessageModel>(this, "PickAuditPhoto");
                            }
                            var _LAobj = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                            _LAobj.AuditPhotoName = _PhotoName;
                            _LAobj.AuditPhotoPath = file.Path;
                            ctx.UpdateSpecificAudit(_LAobj);

                            // The saved-audit row is optional. When present, it also takes the
                            // current AuditNote text along with the photo name and path.
                            var _SAobj = ctx.GetSpecificSavedAuditByNpk(NavParams.AuditNpk);
                            if (_SAobj != null)
                            {
                                _SAobj.AuditPhotoName = _PhotoName;
                                _SAobj.Audit_Notes = AuditNote;
                                _SAobj.AuditPhotoPath = file.Path;
                                ctx.UpdateSavedAudit(_SAobj);
                            }

                            break;
                    }
                    _PhotoName = "";
                    IsDisplayAuditPhotoOn = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the block, including database or file errors, ends in this same
                // camera alert.
                await Application.Current.MainPage.DisplayAlert("Camera is not awailable", "Camera is having issue Please Contact Brightfield Systems.", "OK");
            }
        }

        /// <summary>
        /// Returns a Task so ReTakeAuditPhoto_Tapped can await it and compare paths afterwards. It
        /// reloads the user, initialises CrossMedia, names the photo
        /// "&lt;Name&gt;-AuditPhoto-&lt;timestamp&gt;" and lets the camera also save it to the
        /// album. It then sets AuditPhotoSource and stores the name and path in the audit row only;
        /// the saved-audit row is not touched. Errors are caught here and shown as alerts, so the
        /// returned Task completes normally.
        /// </summary>
        private async Task TakeAPicture()
        {
            try
            {
                luser = new LocalDB().GetUser();
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("No Camera", ":( No Camera Awailable", "OK"); return;
                }

                string CaptureUserName = luser.Name;
                string CaptureFor = @"-AuditPhoto-";
                string _PhotoName = CaptureUserName + CaptureFor + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");

                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Name = _PhotoName, SaveToAlbum = true, PhotoSize = App.ImagePhotoSize, CompressionQuality = App.ImageCompressionLevel });
                // A cancelled capture returns before AuditPhotoSource changes, which is what keeps
                // the old photo when a retake is cancelled.
                if (file == null) return;

                var path = file.Path;
                using (FileHelper fio = new FileHelper())
                {
                   
                    AuditPhotoSource = path;
                    MessagingCenter.Send<MessageModel, string>(
                        new MessageModel
                        {
                            Title = "ReTakeAuditPhoto",
                            SubTitle = "#CCCC7A",
                            Count = 3000
                        }, "Notification", "ReTakeAuditPhoto");

                    MessagingCenter.Unsubscribe<MessageModel>(this, "ReTakeAuditPhoto");
                }

                using (LocalDB ctx = new LocalDB())
                {
                    var _ALobj = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);

                    _ALobj.AuditPhotoName = _PhotoName;
                    _ALobj.AuditPhotoPath = path;
                    ctx.UpdateSpecificAudit(_ALobj);
                }

                _PhotoName = "";
                IsDisplayAuditPhotoOn = true;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Camera is not awailable", "Camera is having issue Please Contact Brightfield Systems.", "OK");
            }
        }

        //AuditPhoto
        private void OpenZoomedAuditPhoto_Tapped(string obj)
        {
            // A zoom request with no photo path is ignored.
            if (!string.IsNullOrWhiteSpace(AuditPhotoSource))
                IsZoomedAuditPhotoPopupOn = true;
        }
        private void CloseZoomedAuditPhoto_Tapped(string obj)
        {
            IsZoomedAuditPhotoPopupOn = false;
        }

        //AuditNote & AuditPhoto
        private void OpenAuditNote_Tapped(object _sender)
        {
            try
            {
                using (LocalDB _db = new LocalDB())
                {
                    MessagingCenter.Send<MessageModel, string>(
                            new MessageModel
                            {
                                Title = "OpenAuditNote",
                                SubTitle = "#CCCC7A",
                                Count = 3000
                            }, "Notification", "OpenAuditNote");
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Posts the close notification, then saves the edited note in two places.
        /// NavParams.AuditNotes is read back by the constructor of the next instance of this view
        /// model. The saved-audit row is updated only when it exists. Errors are swallowed without
        /// any alert.
        /// </summary>
        private void CloseAuditNote_Tapped(object _sender)
        {
            try
            {
                using (LocalDB ctx = new LocalDB())
                {
                    MessagingCenter.Send<MessageModel, string>(
                            new MessageModel
                            {
                                Title = "CloseAuditNote",
                                SubTitle = "#CCCC7A",
                                Count = 3000
                            }, "Notification", "CloseAuditNote");

                    NavParams.AuditNotes = AuditNote;
                    
                    var _ALobj = ctx.GetSpecificSavedAuditByNpk(NavParams.AuditNpk);
                    if (_ALobj != null)
                    {
                        _ALobj.Audit_Notes = AuditNote;
                        ctx.UpdateSavedAudit(_ALobj);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// TakeAPicture already catches its own errors, so this catch only guards against anything
        /// that escapes it.
        /// </summary>
        private async void TakeAuditPhoto_Tapped(object _sender)
        {
            try
            {
                await TakeAPicture();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// PickAPicture is async void and is not awaited, so exceptions raised after its first
        /// await do not reach this catch; PickAPicture shows its own alert for them.
        /// </summary>
        private async void SelectAuditPhoto_Tapped(object _sender)
        {
            try
            {
                PickAPicture();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Camera is not awailable", "Camera is having issue Please Contact Brightfield Systems.", "OK");
            }
        }
        /// <summary>
        /// Removes the previous file once its replacement has been captured. TakeAPicture is
        /// awaited, so a cancelled capture keeps the current photo and flag.
        /// </summary>
        private async void ReTakeAuditPhoto_Tapped(object _sender)
        {
            try
            {
                var _OldPhotoPath = AuditPhotoSource;
                await TakeAPicture();
                // The old file is removed only when a different, new path was produced, so it is
                // kept whenever the path is unchanged.
                if (!string.IsNullOrWhiteSpace(_OldPhotoPath) && _OldPhotoPath != AuditPhotoSource)
                {
                    using (FileHelper fio = new FileHelper())
                    {
                        fio.Delete(_OldPhotoPath);
                    }
                }
                // Derived from the path rather than forced true, so the flag matches whatever
                // photo remains.
                IsDisplayAuditPhotoOn = !string.IsNullOrWhiteSpace(AuditPhotoSource);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Asks for confirmation only when a photo path exists. On YES it hides the photo, then
        /// blanks the name and path and nulls AuditPhotoSource in the audit row, and in the
        /// saved-audit row when present. It then deletes the file and posts "ClearAuditPhoto" to
        /// the view.
        /// </summary>
        private async void DeleteAuditPhoto_Tapped(object _sender)
        {
            try
            {
                using (LocalDB ctx = new LocalDB())
                {
                    if (!string.IsNullOrWhiteSpace(AuditPhotoSource))
                    {
                        var next = await Application.Current.MainPage.DisplayAlert("Delete Photo", " \n Are you sure you want to delete the photo?", "YES", "NO");
                        if (next)
                        {
                            IsDisplayAuditPhotoOn = false;
                            
                            var _LAobj = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                            _LAobj.AuditPhotoPath = "";
                            _LAobj.AuditPhotoName = "";
                            _LAobj.AuditPhotoSource = null;
                            ctx.UpdateSpecificAudit(_LAobj);

                            var _SAobj = ctx.GetSpecificSavedAuditByNpk(NavParams.AuditNpk);
                            if (_SAobj != null)
                            {
                                _SAobj.AuditPhotoPath = "";
                                _SAobj.AuditPhotoName = "";
                                _SAobj.AuditPhotoSource = null;
                                ctx.UpdateSavedAudit(_SAobj);
                            }

                            // Has to run while AuditPhotoSource still holds the path, because
                            // DeletePicture removes whatever file that property names.
                            DeletePicture();

                            MessagingCenter.Send<MessageModel, string>(
                                new MessageModel
                                {
                                    Title = "ClearAuditPhoto",
                                    SubTitle = "#CCCC7A",
                                    Count = 3000
                                }, "Notification", "ClearAuditPhoto");

                            MessagingCenter.Unsubscribe<MessageModel>(this, "ClearAuditPhoto");
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Removes the file at AuditPhotoSource and touches no database row; a blank path does
        /// nothing.
        /// </summary>
        public void DeletePicture()
        {
            if (!string.IsNullOrWhiteSpace(AuditPhotoSource))
            {
                using (FileHelper fio = new FileHelper())
                {
                    fio.Delete(AuditPhotoSource);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised synchronously on whatever thread ran the setter.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
