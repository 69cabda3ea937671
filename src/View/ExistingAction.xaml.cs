/*
 * Drives a screen that works through the existing actions recorded for an audit, one at a time.
 * For each action it collects either an "undertaken" text or a certifier comment, plus an optional
 * photo with a note and freehand drawing, and writes an LSaved_Existing_Action row to the local
 * database. The constructor and CheckIfThereAreMoreAsync set up the layout from the action's
 * cActionType ("I" or "C"). The save and abandon handlers then persist the record, retag the
 * action as "S" or "I" so it drops out of the pending query, and either load the next pending
 * action or navigate away. Photo state lives in three pipe-separated strings whose entries carry a
 * "{-n-}" slot prefix; the picture, note, drawing and delete handlers all edit them, and the save
 * paths copy them verbatim. The "IsExistingActionOn" preference decides whether finishing returns
 * to AuditPage or continues through the survey sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using TouchTracking;

using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using QuaveVan.Model;
using QuaveVan.Common;
using QuaveVan.CustomRenderers;
using SkiaSharp;
using SkiaSharp.Views.Forms;

using Xamarin.Essentials;
using QuaveVan.ViewModel;

namespace QuaveVan.View
{
    public partial class ExistingAction : ContentPage
    {
        #region Variables & constants
        /// <summary>
        /// View model bound as the page's BindingContext. CheckIfThereAreMoreAsync replaces it
        /// together with BindingContext when it moves to the next action, so bindings and code
        /// always see the same instance.
        /// </summary>
        ExistingActionViewModel PageVm;

        /// <summary>
        /// The action currently on screen. The save paths change its cActionType and write it back
        /// through UpdateSpecificExisting_Action, so it must point at the same action as PageVm.
        /// </summary>
        LExisting_Actions _existingAction;
        /// <summary>
        /// Pipe-separated lists whose entries each start with a five-character "{-n-}" slot tag.
        /// Paths hold file paths, names hold generated photo names and notes hold note text. Only
        /// slot 1 is produced on this page. All three are emptied after every save.
        /// </summary>
        string _photoPaths, _photoNotes, _photoNames;
        /// <summary>
        /// Set to the slot-tagged file path of the last photo taken or picked, and cleared on save.
        /// </summary>
        string Base64For_Img1;
        /// <summary>
        /// True from an edit button press until the next DrawDone press. It decides whether
        /// DrawDone captures the drawing or just closes the draw panel.
        /// </summary>
        bool IsPhotoDrawEnable;
        /// <summary>
        /// User row loaded just before a photo is named; its Name is the first part of each
        /// generated photo name.
        /// </summary>
        LUser luser;

        /// <summary>
        /// Strokes still under a finger, keyed by touch id, so several simultaneous fingers each
        /// extend their own path.
        /// </summary>
        Dictionary<long, SKPath> inProgressPaths = new Dictionary<long, SKPath>();
        /// <summary>
        /// Finished strokes. Every repaint draws them again until an edit button or a screenshot
        /// clears the list.
        /// </summary>
        List<SKPath> completedPaths = new List<SKPath>();
        /// <summary>
        /// Shared stroke paint: 10-pixel, round-capped, round-joined blue lines. BlendMode Src
        /// writes the stroke colour over the destination pixels instead of blending with them.
        /// </summary>
        SKPaint paint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Blue,
            StrokeWidth = 10,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            BlendMode = SKBlendMode.Src
        };
        #endregion

        #region Initialisation
        public ExistingAction(LExisting_Actions _lea)
        {
            // Must run before any named XAML element is touched below.
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // The view model is built from the same action object stored in _existingAction, so
            // both start in step.
            PageVm = new ExistingActionViewModel(_lea);
            BindingContext = PageVm;

            // Keeps App.IsConnected in line with the connectivity plugin's events while this page
            // exists.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

            _existingAction = _lea;
            // Both icons are read from embedded assembly resources. The image source calls the
            // lambda whenever it needs a fresh stream.
            ImgFor_Back.Source = ImageSource.FromStream(() => this.GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.imgFor_Back.png"));
            ImgFor_Notification.Source = ImageSource.FromStream(() => this.GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.FilterBtn.png"));

            // Only types "I" and "C" change the layout. Any other type keeps the XAML defaults.
            switch (_lea.cActionType)
            {
                // "I": the audit's ICertifyAction flag may retitle the page. The certifier panel
                // is hidden and the two buttons become Incomplete/Complete.
                case "I":
                    CheckAudit_ICertifyAction();
                    SPanelFor_CertifiersComment.IsVisible = false;
                    SPnlFor_What_was_Undertaken.BackgroundColor = Color.FromHex("#e7acde");
                    BtnFor_Abandon.Text = "Incomplete";
                    BtnFor_Save.Text = "Complete";
                    break;
                // "C": the certifier comment panel is shown, and the undertaken heading gets
                // today's date in dd/MM/yyyy form. The title set here is what
                // DeviceAndPlatformOptimisation later tests with StartsWith("Action - Certify").
                case "C":
                    LblFor_Title.Text = "Action - Certify";
                    LblFor_TitleFor_What_was_Undertaken.Text = $"Action undertaken - {DateTime.Now.ToString("dd/MM/yyyy")}";
                    SPnlFor_What_was_Undertaken.BackgroundColor = Color.FromHex("#f1ffa4");
                    SPanelFor_CertifiersComment.IsVisible = true;
                    SPnlFor_CertifiersComment.BackgroundColor = Color.FromHex("#e7acde");
                    BtnFor_Abandon.Text = "Certify Reject";
                    BtnFor_Save.Text = "Certify";
                    break;
            }

            // Notification messages from MessageModel senders are routed to Messager. Only the
            // Title field changes what happens there.
            MessagingCenter.Subscribe<MessageModel, string>(this, "Notification", async (model, args) =>
            {
                await Messager(model.Title, model.SubTitle, model.Count);
            });

            // Must run after the switch above, because it picks editor heights from the title text
            // that the switch may have set.
            DeviceAndPlatformOptimisation();
            // Closes any loading dialog still showing once the page is fully set up.
            DialogHelper.HideLoading();
        }
        #endregion

        #region Subscribed Methods
        /// <summary>
        /// Dispatches on _Title alone: it toggles the audit note popup or refreshes the audit photo
        /// preview. _Color and _Interval do not affect the outcome. Unknown titles do nothing.
        /// </summary>
        async Task Messager(string _Title, string _Color, int _Interval)
        {
            switch (_Title)
            {
                // Opens the popup with a fade; see AuditNoteAnimation for the ordering.
                case "OpenAuditNote":
                    await AuditNoteAnimation(true);
                    break;
                case "CloseAuditNote":
                    await AuditNoteAnimation(false);
                    break;

                // Clears the preview, which must be an Image inside the first child Frame of
                // GFor_DisplayAuditPhoto.
                case "ClearAuditPhoto":
                    ((GFor_DisplayAuditPhoto.Children[0] as Frame).Content as Image).Source = null;
                    break;
                case "ReTakeAuditPhoto":
                // Retake and pick share one path: the preview reloads only when the view model
                // holds a non-blank photo path.
                case "PickAuditPhoto":
                    if (!string.IsNullOrWhiteSpace(PageVm.AuditPhotoSource))
                        switch (Device.RuntimePlatform)
                        {
                            // iOS reads the file through a FileHelper stream; Android, Windows and
                            // UWP load directly from the path.
                            case Device.iOS:
                                (((Frame)GFor_DisplayAuditPhoto.Children[0]).Content as Image).Source = ImageSource.FromStream(() => { return new FileHelper().GetStream(PageVm.AuditPhotoSource); });
                                break;
                            case Device.Android:
                            case "Windows":
                            case Device.UWP:
                                (((Frame)GFor_DisplayAuditPhoto.Children[0]).Content as Image).Source = ImageSource.FromFile(PageVm.AuditPhotoSource);
                                break;
                        }
                    break;
            }
        }

        /// <summary>
        /// Fire-and-forget navigation to the actions list. The 60 ms delay yields so the loading
        /// dialog can draw before the new page is built and replaces MainPage.
        /// </summary>
        async void NavTo_Actions()
        {
            DialogHelper.ShowLoading("Loading...");
            await Task.Delay(60);
            Application.Current.MainPage = new ActionPage("ExistingActionPage", "");
        }

        /// <summary>
        /// Same pattern as NavTo_Actions, but it goes to the level-1 survey page, constructed with
        /// true.
        /// </summary>
        async void NavTo_Sections()
        {
            DialogHelper.ShowLoading("Loading...");
            await Task.Delay(60);
            Application.Current.MainPage = new SurveyLevel1(true);
        }
        #endregion

        #region Async VoidMethods
        /// <summary>
        /// Looks up the current audit by NavParams.AuditNpk and retitles the page for certification
        /// only when ICertifyAction is true. A missing audit leaves the labels unchanged.
        /// </summary>
        public void CheckAudit_ICertifyAction()
        {
            using (var _ioc = new LocalDB())
            {
                var audit = _ioc.GetSpecificAuditByNpk(NavParams.AuditNpk);
                if (audit != null)
                {
                    if (audit.ICertifyAction == true)
                    {
                        LblFor_Title.Text = "Certify";
                        LblFor_TitleFor_What_was_Undertaken.Text = "Certifier comment";
                    }
                }
            }
        }

        /// <summary>
        /// Called after a save. It searches for another pending action for the same survey level,
        /// tier and audit. If one is found, the page rebinds to it in place; otherwise it leaves
        /// the page. _mode only chooses the destination when the preference is off.
        /// </summary>
        async void CheckIfThereAreMoreAsync(int _sLNpk, string _mode)
        {
            DialogHelper.ShowLoading("Processing...");
            await Task.Delay(60);

            using (var _ioc = new LocalDB())
            {
                // The tier key depends on the location level: level 1 uses Ltier01, 2 uses
                // Ltier02, 3 uses Ltier03. Any other level leaves 0, which then only matches
                // actions whose Tier_Npk is 0.
                int TierNpk = 0;
                switch (NavParams.LocationLevel)
                {
                    case 1:
                        TierNpk = NavParams.Ltier01;
                        break;
                    case 2:
                        TierNpk = NavParams.Ltier02;
                        break;
                    case 3:
                        TierNpk = NavParams.Ltier03;
                        break;
                }

                // "Pending" means any type except "S" and "I". The level key may match either
                // NLevel2 or NLevel3. When several match, the first in GetAllExisting_Actions
                // order is taken.
                var exAct = _ioc.GetAllExisting_Actions().Where(p => p.cActionType != "S" && p.cActionType != "I" && (p.NLevel2 == _sLNpk || p.NLevel3 == _sLNpk) && p.Tier_Npk == TierNpk && p.Tier == NavParams.LocationLevel && p.Audit_Npk == NavParams.AuditNpk).FirstOrDefault();

                //Has more Existing Action
                if (exAct != null) 
                {
                    // The field and the view model are replaced together so the next save records
                    // against the new action.
                    BindingContext = PageVm = new ExistingActionViewModel(exAct);
                    _existingAction = exAct;
                    switch (_existingAction.cActionType)
                    {
                        case "I":
                            CheckAudit_ICertifyAction();
                            SPanelFor_CertifiersComment.IsVisible = false;
                            SPnlFor_What_was_Undertaken.BackgroundColor = Color.FromHex("#e7acde");
                            BtnFor_Abandon.Text = "Incomplete";
                            BtnFor_Save.Text = "Complete";
                            break;
                        // Unlike the constructor, Save and Abandon start hidden here.
                        // EditorFor_CertifiersComment_TextChanged shows them again once a comment
                        // is typed.
                        case "C":
                            LblFor_Title.Text = "Action - Certify";
                            LblFor_TitleFor_What_was_Undertaken.Text = $"Action undertaken - {DateTime.Now.ToString("dd/MM/yyyy")}";
                            SPnlFor_What_was_Undertaken.BackgroundColor = Color.FromHex("#f1ffa4");
                            SPanelFor_CertifiersComment.IsVisible = true;
                            BtnFor_Save.IsVisible = false;
                            BtnFor_Abandon.IsVisible = false;
                            SPnlFor_CertifiersComment.BackgroundColor = Color.FromHex("#e7acde");
                            BtnFor_Abandon.Text = "Certify Reject";
                            BtnFor_Save.Text = "Certify";
                            break;
                    }
                    // The loading dialog is hidden only on this branch. The other branches replace
                    // MainPage instead.
                    DialogHelper.HideLoading();
                }
                else
                {
                    //No More Existing Action
                    if (Preferences.Get("IsExistingActionOn", "0") != "0")
                    {
                        Application.Current.MainPage = new AuditPage();
                    }
                    else
                    {
                        // "INCOMPLETE" goes to the actions list; any other mode, for example
                        // "COMPLETE", goes to the survey sections.
                        if (_mode == "INCOMPLETE")
                        {
                            NavTo_Actions();
                        }
                        else
                        {
                            NavTo_Sections();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fades the audit note popup in or out. Each FadeTo is awaited, so the background (250 ms)
        /// and container (250 ms) animate one after the other, about half a second in total.
        /// </summary>
        async Task AuditNoteAnimation(bool _IsOn)
        {
            if (_IsOn)
            {
                // Opacities are reset to 0 before the popup flag turns on, so the fade always
                // starts from transparent, even on a second opening.
                GFor_AuditNoteBg.Opacity = 0;
                FrmFor_AuditNoteContainer.Opacity = 0;
                PageVm.IsAuditPopupOn = true;

                await GFor_AuditNoteBg.FadeTo(0.8, 250, Easing.CubicInOut);
                await FrmFor_AuditNoteContainer.FadeTo(1, 250, Easing.CubicInOut);
                // When a note is expected, Unfocus followed by Focus gives the editor focus again
                // even if it already had it.
                if (PageVm.IsAuditNoteOn)
                {
                    EditorFor_AuditNote.Unfocus();
                    EditorFor_AuditNote.Focus();
                }
            }
            else
            {
                // The fades run before IsAuditPopupOn is cleared, so the popup stays shown while
                // it fades out.
                await GFor_AuditNoteBg.FadeTo(0, 250, Easing.CubicInOut);
                await FrmFor_AuditNoteContainer.FadeTo(0, 250, Easing.CubicInOut);
                PageVm.IsAuditPopupOn = false;
                EditorFor_AuditNote.Unfocus();
                await Task.Delay(60);
            }
        }

        /// <summary>
        /// Sizes controls for phone or tablet. App.DeviceType true means phone, as the inline
        /// comment says. It reads the title to give certify screens, which show three editors,
        /// shorter editors.
        /// </summary>
        public void DeviceAndPlatformOptimisation()
        {
            // The undertaken editor gets focus as soon as the page is set up.
            EditorFor_What_was_Undertaken.Focus();
            if (App.DeviceType == true) //true => Mobile
            {
                BtnFor_EditMobileMode.IsVisible = true;

                Btn1.WidthRequest = 102;
                Btn1_TakeAPicture.WidthRequest = 150;
                Btn1_PickAPicture.WidthRequest = 150;

                // Phone buttons are 12 units narrower than the shared App.ButtonWidthRequest.
                BtnFor_Delete.WidthRequest = App.ButtonWidthRequest - 12;
                BtnFor_Done.WidthRequest = App.ButtonWidthRequest - 12;
                ImgToZoom.HeightRequest = 310;
                ImgToZoom.WidthRequest = 250;
                EditorFor_Img1Note.HeightRequest = 100;

                SPanelFor_LeftCol.WidthRequest = 115;
                SPanelFor_RightCol.WidthRequest = 115;
                BtnFor_EditMobileMode.WidthRequest = 115;
                BtnFor_DrawDone.WidthRequest = 115;

                EditorFor_ActionDetail.FontSize = App.LabelMicrofontSize;
                EditorFor_What_was_Undertaken.FontSize = App.LabelMicrofontSize;
                EditorFor_CertifiersComment.FontSize = App.LabelMicrofontSize;

                // Certify layout: 60 for all three editors. Otherwise the detail editor gets 100
                // and the other two 70.
                if (LblFor_Title.Text.StartsWith("Action - Certify"))
                {
                    EditorFor_ActionDetail.HeightRequest = 60;
                    EditorFor_What_was_Undertaken.HeightRequest = 60;
                    EditorFor_CertifiersComment.HeightRequest = 60;
                }
                else
                {
                    EditorFor_ActionDetail.HeightRequest = 100;
                    EditorFor_What_was_Undertaken.HeightRequest = 70;
                    EditorFor_CertifiersComment.HeightRequest = 70;
                }

                (GFor_PhotoNoteAppBar.Parent as Frame).CornerRadius = 23;
                // The corner radius of the Frame around each app bar is set on the line before, so
                // that Frame must be the grid's direct parent.
                GFor_PhotoNoteAppBar.HeightRequest = 45;

                (GFor_AppBar.Parent as Frame).CornerRadius = 23;
                GFor_AppBar.HeightRequest = 45;
                ImgFor_Back.WidthRequest = 80;

                GFor_AuditPhoto.HeightRequest = 80;
                ((GFor_DisplayAuditPhoto.Children[1] as Frame).Content as Grid).HeightRequest = 50;
                GFor_DisplayAuditPhoto.HeightRequest = 50;

                BtnFor_AuditNoteAndPhotoOnImage.WidthRequest = 120;
                BtnFor_AuditNoteAndPhotoOnImage.FontSize = App.LabelMicrofontSize - 4;
                BtnFor_AuditNoteAndPhoto.WidthRequest = 120;
                BtnFor_AuditNoteAndPhoto.FontSize = App.LabelMicrofontSize - 4;

                FrmFor_AuditNoteContainer.Margin = new Thickness(2, 2, 2, 5);
                ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).HeightRequest = 35;
                ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).WidthRequest = 120;

                SPanelFor_SubTitle.MinimumHeightRequest = 47;

                // The guidance image is resized only when the view model has its button enabled.
                if (PageVm.IsAuditGuidanceBtnOn)
                {
                    ImageFor_AuditGuidance.HeightRequest = 47;
                    ImageFor_AuditGuidance.WidthRequest = 47;
                }
            }
            else
            {
                // Tablet branch: widths come from App.ButtonWidthRequest and fonts from
                // App.LabelfontSize.
                BtnFor_Edit_TabletMode.IsVisible = true;

                SPanelFor_LeftCol.WidthRequest = App.ButtonWidthRequest;
                SPanelFor_RightCol.WidthRequest = App.ButtonWidthRequest;
                BtnFor_DrawDone.WidthRequest = App.ButtonWidthRequest;

                SPnlFor_Image.Margin = new Thickness(0, 30, 0, 30);

                Btn1.WidthRequest = 152;
                Btn1.HeightRequest = 90;
                Img1.WidthRequest = 152;
                Btn1_TakeAPicture.WidthRequest = 224;
                Btn1_PickAPicture.WidthRequest = 224;

                ImgToZoom.HeightRequest = 530;
                ImgToZoom.WidthRequest = 460;
                EditorFor_Img1Note.HeightRequest = 180;

                BtnFor_Edit_TabletMode.IsVisible = true;

                SPanelFor_LeftCol.WidthRequest = App.ButtonWidthRequest;
                SPanelFor_RightCol.WidthRequest = App.ButtonWidthRequest;
                BtnFor_DrawDone.WidthRequest = App.ButtonWidthRequest;

                BtnFor_Delete.WidthRequest = App.ButtonWidthRequest;
                BtnFor_Done.WidthRequest = App.ButtonWidthRequest;

                EditorFor_ActionDetail.FontSize = App.LabelfontSize;
                EditorFor_What_was_Undertaken.FontSize = App.LabelfontSize;
                EditorFor_CertifiersComment.FontSize = App.LabelfontSize;

                // Tablet certify layout: 150/150/170. Otherwise 250/150/200 for detail, undertaken
                // and certifier comment.
                if (LblFor_Title.Text.StartsWith("Action - Certify"))
                {
                    EditorFor_ActionDetail.HeightRequest = 150;
                    EditorFor_What_was_Undertaken.HeightRequest = 150;
                    EditorFor_CertifiersComment.HeightRequest = 170;
                }
                else
                {
                    EditorFor_ActionDetail.HeightRequest = 250;
                    EditorFor_What_was_Undertaken.HeightRequest = 150;
                    EditorFor_CertifiersComment.HeightRequest = 200;
                }

                LblFor_Title.FontSize = 36;

                FrmFor_AppBar.CornerRadius = 28;
                GFor_AppBar.HeightRequest = 56;
                ImgFor_Back.WidthRequest = 100;

                FrmFor_PhotoNoteAppBar.CornerRadius = 28;
                GFor_PhotoNoteAppBar.HeightRequest = 56;

                // The display-photo grid and the Grid inside its second child Frame both get 100
                // on tablets, against 50 on phones.
                GFor_AuditPhoto.HeightRequest = 160;
                ((GFor_DisplayAuditPhoto.Children[1] as Frame).Content as Grid).HeightRequest = 100;
                GFor_DisplayAuditPhoto.HeightRequest = 100;

                BtnFor_AuditNoteAndPhoto.WidthRequest = 140;
                BtnFor_AuditNoteAndPhoto.FontSize = 16;

                FrmFor_AuditNoteContainer.Margin = new Thickness(30, 20, 30, 200);
                ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).HeightRequest = 45;
                ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).WidthRequest = 140;

                SPanelFor_SubTitle.MinimumHeightRequest = 72;
                if (PageVm.IsAuditGuidanceBtnOn)
                {
                    SPanelFor_SubTitle.HeightRequest = 72;
                    ImageFor_AuditGuidance.HeightRequest = 71;
                    ImageFor_AuditGuidance.WidthRequest = 71;
                }
            }

            // Applies on both device types: with the preference on, the audit note and photo
            // button is hidden.
            if (Preferences.Get("IsExistingActionOn", "0") != "0")
            {
                BtnFor_AuditNoteAndPhoto.IsVisible = false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Saves the current action and retags it; used by the abandon path with "INCOMPLETE". It
        /// builds one LSaved_Existing_Action from the editors and the photo strings, resets the
        /// photo UI, inserts the record and updates the action. If no pending actions remain for
        /// this level, it clears lEAOn on the survey level row. Any exception hides the loading
        /// dialog and writes the message to the FileHelper log tagged with this method name.
        /// </summary>
        async Task SaveAndNext(string _mode, object sender)
        {
            try
            {
                // The loading dialog appears only when the preference is off. With it on, the
                // caller goes straight to AuditPage afterwards.
                if (Preferences.Get("IsExistingActionOn", "0") == "0")
                {
                    DialogHelper.ShowLoading("Processing...");
                    await Task.Delay(60);
                }

                using (var _ioc = new LocalDB())
                {
                    var Act = _existingAction;
                    var saveExist = new LSaved_Existing_Action();

                    // Certification record: the certifier comment, or "N/A" when blank. "COMPLETE"
                    // gives Status 2 and "INCOMPLETE" gives 0; any other mode leaves Status at its
                    // default.
                    if (Act.cActionType == "C")
                    {
                        saveExist.Existing_Action_Npk = Act.Act_Npk;
                        saveExist.Comment = !string.IsNullOrWhiteSpace(EditorFor_CertifiersComment.Text) ? EditorFor_CertifiersComment.Text : "N/A";
                        saveExist.User_Npk = _ioc.GetSycronDetail().UserID;
                        saveExist.Display_Name = _ioc.GetUser().cDisplay_name;
                        saveExist.DtStamp = DateTime.Now;
                        if (_mode == "COMPLETE")
                        {
                            saveExist.Status = 2;
                        }
                        else if (_mode == "INCOMPLETE")
                        {
                            saveExist.Status = 0;
                        }
                    }
                    else
                    {
                        // Non-certify record: the undertaken text is stored as typed and
                        // DTForUndertaken is stamped. "COMPLETE" gives Status 1 and "INCOMPLETE"
                        // gives 0.
                        saveExist.Comment = EditorFor_What_was_Undertaken.Text;
                        saveExist.DTForUndertaken = DateTime.Now;
                        saveExist.User_Npk = _ioc.GetSycronDetail().UserID;
                        saveExist.Display_Name = _ioc.GetUser().cDisplay_name;
                        saveExist.DtStamp = DateTime.Now;
                        saveExist.Existing_Action_Npk = Act.Act_Npk;
                        if (_mode == "COMPLETE")
                        {
                            saveExist.Status = 1;
                        }
                        else if (_mode == "INCOMPLETE")
                        {
                            saveExist.Status = 0;
                            Act.cActionType = "I";
                        }
                    }

                    // The photo strings are copied whole, separators and slot tags included. Names
                    // and notes are stored only when at least one photo path exists.
                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                    {
                        string[] returnedPhotos = Regex.Split(_photoPaths, "\\|");
                        List<string> tempArr = new List<string>();

                        foreach (string photo in returnedPhotos)
                        {
                            tempArr.Add(photo);
                        }

                        saveExist.Photo = _photoPaths;

                        if (!string.IsNullOrWhiteSpace(_photoNames))
                        {
                            string[] returnedPhotoNames = Regex.Split(_photoNames, "\\|");
                            List<string> tempArrName = new List<string>();

                            foreach (string name in returnedPhotoNames)
                            {
                                tempArrName.Add(name);
                            }

                            saveExist.PhotoName = _photoNames;
                        }

                        if (!string.IsNullOrWhiteSpace(_photoNotes))
                        {
                            string[] returnedNote = Regex.Split(_photoNotes, "\\|");
                            List<string> tempArrNote = new List<string>();

                            foreach (string note in returnedNote)
                            {
                                tempArrNote.Add(note);
                            }
                            saveExist.PhotoNote = _photoNotes;
                        }
                    }

                    // Photo controls and state are reset before the insert, so the next action
                    // shown on this page starts with an empty slot 1.
                    SPnlFor_Btn1.IsVisible = false;
                    Btn1.IsVisible = true;
                    Img1.IsVisible = false;
                    Img1.Source = null;
                    ImgToZoom.Source = null;

                    _photoPaths = "";
                    _photoNotes = "";
                    _photoNames = "";
                    Base64For_Img1 = "";

                    EditorFor_What_was_Undertaken.Text = "";
                    EditorFor_CertifiersComment.Text = "";

                    saveExist.nlink = 0; //Not synchronized

                    // Inserted as unsynchronised (nlink 0) before the action row itself is
                    // updated.
                    _ioc.AddLSaved_Existing_Action(saveExist);

                    // Preference on tags the action "I", off tags it "S". Both are excluded from
                    // the pending query, so this action is not offered again by
                    // CheckIfThereAreMoreAsync.
                    if (Preferences.Get("IsExistingActionOn", "0") != "0")
                    {
                        Act.cActionType = "I";
                    }
                    else
                    {
                        Act.cActionType = "S";
                    }

                    _ioc.UpdateSpecificExisting_Action(Act);

                    // Same tier selection as CheckIfThereAreMoreAsync, so the two pending queries
                    // agree.
                    int TierNpk = 0;
                    switch (NavParams.LocationLevel)
                    {
                        case 1:
                            TierNpk = NavParams.Ltier01;
                            break;
                        case 2:
                            TierNpk = NavParams.Ltier02;
                            break;
                        case 3:
                            TierNpk = NavParams.Ltier03;
                            break;
                    }

                    // When nothing is pending for NavParams.SLNpk, the survey level row for this
                    // action loses its lEAOn flag. Level 2 uses Act.NLevel2 and level 3 uses
                    // Act.NLevel3; other SLvl values update nothing.
                    if (_ioc.GetAllExisting_Actions().Where(p => p.cActionType != "S" && p.cActionType != "I" && (p.NLevel2 == NavParams.SLNpk || p.NLevel3 == NavParams.SLNpk) && p.Tier_Npk == TierNpk && p.Tier == NavParams.LocationLevel && p.Audit_Npk == NavParams.AuditNpk).FirstOrDefault() is null)
                    {
                        switch (NavParams.SLvl)
                        {
                            case 2:
                                // The Select changes lEAOn on each row it yields; FirstOrDefault
                                // takes the first. The result is null when no row matches.
                                var temSl2 = _ioc.GetListOfSL2ByOriginNpk(NavParams.AuditNpk, Act.NLevel2).ToList().Select(p => { p.lEAOn = false; return p; }).FirstOrDefault();
                                _ioc.UpdateSurvey_Level2(temSl2);
                                break;
                            case 3:
                                var tempSl3 = _ioc.GetListOfSL3ByOriginNpk(NavParams.AuditNpk, Act.NLevel3).ToList().Select(p => { p.lEAOn = false; return p; }).FirstOrDefault();
                                _ioc.UpdateSurvey_Level3(tempSl3);
                                break;
                        }
                    }
                }
                // Reached only when no exception was thrown; the catch block hides the dialog on
                // its own.
                DialogHelper.HideLoading();
            }
            catch (Exception exc)
            {
                DialogHelper.HideLoading();
                using (var Fio = new FileHelper())
                {
                    Fio.WriteText(exc.Message, "ExistingAction/SaveAndNext()");
                }
            }
        }

        /// <summary>
        /// While the note is being typed, the zoomed photo shrinks to 330 and the editor grows to
        /// 380.
        /// </summary>
        private void EditorFor_Img1Note_Focused(object sender, FocusEventArgs e)
        {
            ImgToZoom.HeightRequest = 330;
            EditorFor_Img1Note.HeightRequest = 380;
        }

        /// <summary>
        /// Restores 530 and 180, the same sizes DeviceAndPlatformOptimisation sets for tablets.
        /// </summary>
        private void EditorFor_Img1Note_Unfocused(object sender, FocusEventArgs e)
        {
            ImgToZoom.HeightRequest = 530;
            EditorFor_Img1Note.HeightRequest = 180;
        }

        /// <summary>
        /// Merges "{-n-}"-tagged notes into _photoNotes. An existing note for the same slot is
        /// replaced in place. Otherwise the new note is appended with "|". If nothing is stored
        /// yet, the input becomes the whole value.
        /// </summary>
        public void ProcessFor_PhotoNotes(string PaternetPictureNote)
        {
            // The input may carry several tagged notes separated by "|". Each item is handled on
            // its own.
            var PicNoteArray = Regex.Split(PaternetPictureNote, "\\|");

            // With nothing stored yet, the input is taken as is, including untagged items.
            if (!string.IsNullOrWhiteSpace(_photoNotes))
            {
                string[] returnedNote = Regex.Split(_photoNotes, "\\|");
                List<string> tempArrNote = new List<string>();

                foreach (string note in returnedNote)
                {
                    tempArrNote.Add(note);
                }

                // Only items starting with "{-1-}", "{-2-}" or "{-3-}" are merged; other items are
                // dropped when notes already exist.
                foreach (var item in PicNoteArray)
                {
                    if (item.StartsWith("{-1-}"))
                    {
                        var r = tempArrNote.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(r))
                        {
                            // String.Replace swaps every occurrence of the old entry. For example,
                            // "{-1-}old|{-2-}x" with item "{-1-}new" becomes "{-1-}new|{-2-}x".
                            _photoNotes = _photoNotes.Replace(r, item);
                        }
                        else
                        {
                            // The appended item is also added to tempArrNote, so a second item for
                            // the same slot in one call replaces it instead of appending again.
                            // For example, "{-2-}a" plus "{-1-}b" gives "{-2-}a|{-1-}b".
                            tempArrNote.Add(item);
                            _photoNotes = _photoNotes + "|" + item;
                        }
                    }
                    else if (item.StartsWith("{-2-}"))
                    {
                        var r = tempArrNote.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(r))
                        {
                            _photoNotes = _photoNotes.Replace(r, item);
                        }
                        else
                        {
                            tempArrNote.Add(item);
                            _photoNotes = _photoNotes + "|" + item;
                        }
                    }
                    else if (item.StartsWith("{-3-}"))
                    {
                        var r = tempArrNote.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(r))
                        {
                            _photoNotes = _photoNotes.Replace(r, item);
                        }
                        else
                        {
                            tempArrNote.Add(item);
                            _photoNotes = _photoNotes + "|" + item;
                        }
                    }
                }
            }
            else
            {
                _photoNotes = PaternetPictureNote;
            }
        }
        #endregion

        #region Picture process
        /// <summary>
        /// Lets the user pick a gallery photo for slot ImgNumber. The file is saved through
        /// FileHelper and shown in the zoom and draw images, and the tagged path and name are
        /// appended to _photoPaths and _photoNames. Fire-and-forget: callers do not wait for it.
        /// </summary>
        private async void PickAPicture(int ImgNumber)
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("not supported", "Pick a photo is not supported.", "OK");
                return;
            }
            // Size and compression come from the App settings shared with TakeAPicture.
            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = App.ImagePhotoSize,
                CompressionQuality = App.ImageCompressionLevel
            });
            // A null file means the picker returned nothing; page state stays unchanged.
            if (file == null)
            {
                return;
            }

            luser = new LocalDB().GetUser();
            // The name is the user's Name, then "-E-", then a timestamp down to milliseconds, so
            // two photos from one user a second apart still get different names.
            string _PhotoName = luser.Name + "-E-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");

            string FormattedFilePath = "";
            string FormattedPhotoName = "";

            using (var fio = new FileHelper())
            {
                // A failed save only shows an alert; the photo is still shown and recorded below.
                if (!fio.SaveImage(file.GetStream(), file.Path))
                {
                    await DisplayAlert("Unsuccess", "Saving a photo unsuccess, Please try again", "OK");
                }
            }
            switch (Device.RuntimePlatform)
            {
                // iOS loads every image through file.GetStream() on the main thread, and only iOS
                // sets the slot-1 thumbnail here. Other platforms load from the path, and the
                // thumbnail is filled later by BtnFor_Done_Clicked.
                case Device.iOS:
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ImgToDraw.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                        ImgToZoom.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                        if (ImgNumber == 1) { Img1.Source = ImageSource.FromStream(() => { return file.GetStream(); }); }
                    });
                    break;
                case Device.Android:
                case "Windows":
                case Device.UWP:
                    ImgToZoom.Source = ImageSource.FromFile(file.Path);
                    ImgToDraw.Source = ImageSource.FromFile(file.Path);
                    break;
            }
            if (ImgNumber == 1)
            {
                Img1.IsVisible = true;
                // The slot tag is prepended. For example, ImgNumber 1 and path "a.jpg" give
                // "{-1-}a.jpg". Only slot 1 is handled; for other numbers the formatted strings
                // stay empty.
                FormattedFilePath = file.Path.Insert(0, $"{"{-"}{ImgNumber}{"-}"}");
                Base64For_Img1 = FormattedFilePath;
                FormattedPhotoName = _PhotoName.Insert(0, $"{"{-"}{ImgNumber}{"-}"}");
                GFor_Container.IsVisible = false;
                LblFor_ImageProcessTitle.Text = "Photo Note 1";
                LblFor_ImageToDrawTitle.Text = "Photo 1";
                EditorFor_Img1Note.Text = "";
                EditorFor_Img1Note.IsVisible = true;
                Btn1.IsVisible = false;
                SPnlFor_Btn1.IsVisible = false;
            }
            GFor_ImageProcess.IsVisible = true;
            SPnlFor_ImageToDraw.IsVisible = true;

            // Appends with "|". For example, "{-1-}p1" plus "{-1-}p2" gives "{-1-}p1|{-1-}p2". An
            // earlier entry for the same slot is not replaced here.
            if (!string.IsNullOrWhiteSpace(_photoNames))
            {
                string[] photoList = { _photoNames, FormattedPhotoName };
                _photoNames = String.Join("|", photoList);
            }
            else { _photoNames = FormattedPhotoName; }

            if (!string.IsNullOrWhiteSpace(_photoPaths))
            {
                string[] photoList = { _photoPaths, FormattedFilePath };
                _photoPaths = String.Join("|", photoList);
            }
            else { _photoPaths = FormattedFilePath; }

            // The file is disposed on Android and Windows once its path has been read. On iOS it
            // is kept, because the image source lambdas above call file.GetStream() later.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    file.Dispose();
                    break;
                case "Windows":
                case Device.UWP:
                    file.Dispose();
                    break;
                case Device.iOS:
                    break;
            }
            FormattedFilePath = "";
            FormattedPhotoName = "";
            _PhotoName = "";
        }

        /// <summary>
        /// Camera counterpart of PickAPicture. It produces the same slot tagging, UI switch to the
        /// note panel and appends to _photoNames and _photoPaths. Any exception, including a null
        /// user, ends in a single "camera not available" alert.
        /// </summary>
        private async void TakeAPicture(int ImgNumber)
        {
            try
            {
                luser = new LocalDB().GetUser();
                // The media plugin is initialised before its camera flags are read.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", ":( No Camera Awailable", "OK");
                    return;
                }

                string _PhotoName = luser.Name + "-E-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                // Name sets the stored file name and SaveToAlbum also copies the photo to the
                // device album. Size and compression match PickAPicture.
                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Name = _PhotoName,
                    SaveToAlbum = true,
                    PhotoSize = App.ImagePhotoSize,
                    CompressionQuality = App.ImageCompressionLevel
                });
                // Null means no photo was taken; nothing changes.
                if (file == null)
                {
                    return;
                }

                string FormattedFilePath = "";
                string FormattedPhotoName = "";
                if (ImgNumber == 1)
                {
                    Img1.IsVisible = true;
                    switch (Device.RuntimePlatform)
                    {
                        // As in PickAPicture, only iOS fills Img1 here, through streams. Other
                        // platforms show the path in the zoom and draw images.
                        case Device.iOS:
                            ImgToZoom.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                            ImgToDraw.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                            Img1.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                            break;
                        case Device.Android:
                        case "Windows":
                        case Device.UWP:
                            ImgToZoom.Source = ImageSource.FromFile(file.Path);
                            ImgToDraw.Source = ImageSource.FromFile(file.Path);
                            break;
                    }

                    // For example, ImgNumber 1 with path "b.jpg" gives "{-1-}b.jpg"; the photo
                    // name gets the same tag.
                    FormattedFilePath = file.Path.Insert(0, $"{"{-"}{ImgNumber}{"-}"}");
                    Base64For_Img1 = FormattedFilePath;
                    FormattedPhotoName = _PhotoName.Insert(0, $"{"{-"}{ImgNumber}{"-}"}");
                    GFor_Container.IsVisible = false;
                    LblFor_ImageProcessTitle.Text = "Photo Note 1";
                    LblFor_ImageToDrawTitle.Text = "Photo 1";
                    EditorFor_Img1Note.Text = "";
                    EditorFor_Img1Note.IsVisible = true;
                    GFor_ImageProcess.IsVisible = true;
                    Btn1.IsVisible = false;
                    SPnlFor_Btn1.IsVisible = false;
                }
                SPnlFor_ImageToDraw.IsVisible = true;

                // Same append rule as PickAPicture: a second photo adds another "{-1-}" entry
                // after the first.
                if (!string.IsNullOrWhiteSpace(_photoNames))
                {
                    string[] photoList = { _photoNames, FormattedPhotoName };
                    _photoNames = String.Join("|", photoList);
                }
                else { _photoNames = FormattedPhotoName; }

                if (!string.IsNullOrWhiteSpace(_photoPaths))
                {
                    string[] photoList = { _photoPaths, FormattedFilePath };
                    _photoPaths = String.Join("|", photoList);
                }
                else { _photoPaths = FormattedFilePath; }

                // The same platform split as PickAPicture: iOS keeps the file alive for its stream
                // lambdas.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        file.Dispose();
                        break;
                    case "Windows":
                    case Device.UWP:
                        file.Dispose();
                        break;
                    case Device.iOS:
                        break;
                }
                FormattedFilePath = "";
                FormattedPhotoName = "";
                _PhotoName = "";
            }
            catch (Exception)
            {
                await DisplayAlert("Camera is not awailable", "Camera  is having issue Please Contact Example Vendor", "OK");
            }
        }

        /// <summary>
        /// Swaps the add button for the take/pick button panel.
        /// </summary>
        private void Btn1_Clicked(object sender, EventArgs e)
        {
            Btn1.IsVisible = false;
            SPnlFor_Btn1.IsVisible = true;
        }

        private void Btn1_TakeAPicture_Clicked(object sender, EventArgs e)
        {
            TakeAPicture(1);
        }

        private void Btn1_PickAPicture_Clicked(object sender, EventArgs e)
        {
            PickAPicture(1);
        }

        /// <summary>
        /// Reopens slot 1 in the editor: it shows the edit button for the device type and copies
        /// the thumbnail into the draw image.
        /// </summary>
        private void Img1_TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            SPanelFor_ModelWindowTitle.IsVisible = true;
            BtnFor_EditMobileMode.IsVisible = App.DeviceType == true ? true : false;
            BtnFor_Edit_TabletMode.IsVisible = App.DeviceType == true ? false : true;
            BtnFor_DrawDone.IsVisible = true;
            SPnlFor_ImageToDraw.IsVisible = true;

            SourceToSource(Img1, ImgToDraw, 1);

            LblFor_ImageProcessTitle.Text = "Photo Note 1";
            LblFor_ImageToDrawTitle.Text = "Photo 1";
            EditorFor_Img1Note.IsVisible = true;
            GFor_Container.IsVisible = false;
        }

        /// <summary>
        /// Copies one image's source to another on the main thread. If the copy leaves the target
        /// null, it falls back to the "{-_num-}" entry of _photoPaths and streams the file when it
        /// exists. Substring(5) strips the five-character tag, which holds for single-digit slot
        /// numbers.
        /// </summary>
        private void SourceToSource(Image _baseImg, Image _targetImg, int _num)
        {
            if (_baseImg.Source != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _targetImg.Source = _baseImg.Source;
                    // This fallback lookup takes the first entry for the slot, so with
                    // "{-1-}a|{-1-}b" it would read "a".
                    if (_targetImg.Source == null)
                    {
                        using (var Fio = new FileHelper())
                        {
                            if (!string.IsNullOrWhiteSpace(_photoPaths))
                            {
                                string[] returnedPhotos = Regex.Split(_photoPaths, "\\|");
                                var nPhoto = returnedPhotos.Where(p => p.StartsWith("{-" + _num.ToString() + "-}")).FirstOrDefault();
                                if (!string.IsNullOrWhiteSpace(nPhoto) && Fio.Exists(nPhoto.Substring(5)))
                                {
                                    _targetImg.Source = ImageSource.FromStream(() => { return Fio.GetStream(nPhoto.Substring(5)); });
                                }
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Starts drawing on tablets. Platforms whose name starts with "Windows" get an alert and
        /// nothing else. Otherwise the canvas is shown, earlier strokes are discarded, a repaint is
        /// forced, and DrawDone is relabelled "Continue".
        /// </summary>
        private void BtnFor_Edit_TabletMode_Clicked(object sender, EventArgs e)
        {
            using (var _Ioc = new LocalDB())
            {
                if (Xamarin.Forms.Device.RuntimePlatform.StartsWith("Windows"))
                {
                    DisplayAlert("Draw on picture", "Not available with this version", "Continue");
                    return;
                }
                CanvasView.IsVisible = true;
                IsPhotoDrawEnable = true;
                inProgressPaths.Clear();
                completedPaths.Clear();
                CanvasView.InvalidateSurface();
                BtnFor_DrawDone.Text = "Continue";
                BtnFor_Edit_TabletMode.IsVisible = false;
            }
        }

        /// <summary>
        /// Phone twin of the tablet edit handler. It differs only in hiding the mobile edit button.
        /// </summary>
        private void BtnFor_EditMobileMode_Clicked(object sender, EventArgs e)
        {
            using (var _Ioc = new LocalDB())
            {
                if (Xamarin.Forms.Device.RuntimePlatform.StartsWith("Windows"))
                {
                    DisplayAlert("Draw on picture", "Not available with this version", "Continue");
                    return;
                }
                IsPhotoDrawEnable = true;
                CanvasView.IsVisible = true;
                inProgressPaths.Clear();
                completedPaths.Clear();
                CanvasView.InvalidateSurface();
                BtnFor_DrawDone.Text = "Continue";
                BtnFor_EditMobileMode.IsVisible = false;
            }
        }

        /// <summary>
        /// Has two roles depending on IsPhotoDrawEnable. While drawing, it captures the drawing
        /// over the slot-1 photo. Otherwise it closes the draw panel, returns to the note panel and
        /// copies the draw image into the zoom image. The slot is the last character of the title,
        /// for example "Photo Note 1" gives "1".
        /// </summary>
        private void BtnFor_DrawDone_Clicked(object sender, EventArgs e)
        {
            if (IsPhotoDrawEnable == true)
            {
                IsPhotoDrawEnable = false;

                // Capture happens only on iOS and Android. On other platforms the flag is cleared
                // and nothing is saved.
                if (LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1) == "1")
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                        case Device.Android:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (ImgToDraw.Source != null)
                                {
                                    // The screenshot is keyed by the first "{-1-}" path, with its
                                    // tag removed, and is skipped when no slot-1 path exists.
                                    // TakeAScreenshot's return value is not used here.
                                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                                    {
                                        string[] returnedPhotos = Regex.Split(_photoPaths, "\\|");
                                        var nPhoto = returnedPhotos.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                        if (!string.IsNullOrWhiteSpace(nPhoto))
                                        {
                                            TakeAScreenshot(nPhoto.Substring(5), 1);
                                        }
                                    }
                                }
                            });
                            break;
                    }
                }
            }
            else
            {
                // Closing without drawing: the draw panel is hidden, and for slot 1 the draw image
                // is copied to the zoom image.
                SPnlFor_ImageToDraw.IsVisible = false;
                GFor_ImageProcess.IsVisible = true;
                if (LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1) == "1")
                {
                    SourceToSource(ImgToDraw, ImgToZoom, 1);
                }
            }
        }

        /// <summary>
        /// Commits the note panel. For slot 1 it merges "{-1-}" plus the note text into _photoNotes
        /// and copies the zoom image back to the thumbnail. It then clears the zoom image and title
        /// and returns to the main container. The listed platforms all share one branch.
        /// </summary>
        private void BtnFor_Done_Clicked(object sender, EventArgs Args)
        {
            ImgToZoom.HeightRequest = 530;

            if (!string.IsNullOrWhiteSpace(LblFor_ImageProcessTitle.Text))
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                    case Device.Android:
                    case "Windows":
                    case Device.UWP:
                        if (LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1) == "1")
                        {
                            ProcessFor_PhotoNotes("{-1-}" + EditorFor_Img1Note.Text);
                            SourceToSource(ImgToZoom, Img1, 1);
                        }
                        break;
                }
            }

            ImgToZoom.Source = null;
            LblFor_ImageProcessTitle.Text = "";
            EditorFor_Img1Note.IsVisible = false;
            GFor_ImageProcess.IsVisible = false;
            GFor_Container.IsVisible = true;
        }

        /// <summary>
        /// Rebuilds a pipe-separated list. Every entry containing "{-PhotoNo-}" anywhere becomes
        /// that tag plus newphoto, and all other entries are kept in order. For example,
        /// "{-1-}a|{-2-}b" with newphoto "c" and PhotoNo 1 gives "{-1-}c|{-2-}b".
        /// </summary>
        string UpdatePhotoField(string newphoto, int PhotoNo, string cExisting)
        {
            string Assembly = "";
            string myString = "";

            foreach (string photo in cExisting.Split('|'))
            {
                if (photo.IndexOf("{-" + PhotoNo.ToString() + "-}") > -1)
                {
                    Assembly = "{-" + PhotoNo.ToString() + "-}" + newphoto;
                }
                else
                {
                    Assembly = photo;
                }

                // A separator is added only after text has accumulated, so leading empty entries
                // collapse. For example, "|{-1-}a" gives "{-1-}c", and an empty input returns "".
                if (myString != String.Empty) { myString += "|"; }
                myString += Assembly;
            }

            return myString;
        }

        /// <summary>
        /// Feeds touch events into the stroke dictionaries. Each touch id owns one path from press
        /// to release; a cancel drops the stroke. Every change requests a repaint.
        /// </summary>
        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    // A repeated press for an id already in progress is ignored, so the existing
                    // stroke is not restarted.
                    if (!inProgressPaths.ContainsKey(args.Id))
                    {
                        SKPath path = new SKPath();
                        path.MoveTo(ConvertToPixel(args.Location));
                        inProgressPaths.Add(args.Id, path);
                        CanvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Moved:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        inProgressPaths[args.Id].LineTo(ConvertToPixel(args.Location));
                        CanvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Released:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        // A released stroke moves to completedPaths, so it survives later touches.
                        completedPaths.Add(inProgressPaths[args.Id]);
                        inProgressPaths.Remove(args.Id);
                        CanvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Cancelled:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        inProgressPaths.Remove(args.Id);
                        CanvasView.InvalidateSurface();
                    }
                    break;
            }
        }

        /// <summary>
        /// Redraws the whole drawing from scratch each time: the canvas is cleared, then finished
        /// strokes are drawn, then in-progress strokes, so active strokes appear on top.
        /// </summary>
        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKCanvas canvas = args.Surface.Canvas;
            canvas.Clear();

            foreach (SKPath path in completedPaths)
            {
                canvas.DrawPath(path, paint);
            }

            foreach (SKPath path in inProgressPaths.Values)
            {
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Converts view units to canvas pixels on each axis. For example, a canvas 900 pixels wide
        /// in a 300-unit view maps X 100 to 300.
        /// </summary>
        SKPoint ConvertToPixel(Point pt)
        {
            return new SKPoint((float)(this.CanvasView.CanvasSize.Width * pt.X / CanvasView.Width),
                               (float)(this.CanvasView.CanvasSize.Height * pt.Y / CanvasView.Height));
        }

        /// <summary>
        /// Captures the screen over the slot photo and repoints that slot at the captured file. It
        /// then reloads the images, restores the editing controls and clears the drawing. The title
        /// labels are hidden first and shown again after the capture.
        /// </summary>
        string TakeAScreenshot(string _photoPath, int _num)
        {
            string Status = "";

            SPanelFor_ModelWindowTitle.IsVisible = false;
            LblFor_ImageToDrawTitle.IsVisible = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                var screenshot = new ScreenshotManager();
                // Capture receives the slot's current file path and returns the saved screenshot
                // path; blank means the capture failed.
                string picpath = screenshot.Capture(_photoPath);

                if (!string.IsNullOrWhiteSpace(picpath))
                {
                    using (var Fio = new FileHelper())
                    {
                        // On Android the slot becomes the DCIM folder plus the original file name.
                        // For example, ".../Pictures/x.jpg" becomes
                        // "/storage/emulated/0/DCIM/x.jpg". Elsewhere the path returned by Capture
                        // is used.
                        if (Xamarin.Forms.Device.RuntimePlatform.StartsWith(Xamarin.Forms.Device.Android))
                        {
                            var i = _photoPath.LastIndexOf("/") + 1;
                            _photoPath = "/storage/emulated/0/DCIM/" + _photoPath.Substring(i, _photoPath.Length - i);
                            _photoPaths = UpdatePhotoField(_photoPath, _num, _photoPaths); 
                        }
                        else
                        {
                            _photoPath = picpath;
                            _photoPaths = UpdatePhotoField(_photoPath, _num, _photoPaths);
                        }
                        // Images are reloaded only when the new path exists on disk. Sources are
                        // nulled first so each control rebinds to the new file.
                        if (Fio.Exists(_photoPath))
                        {
                            Img1.Source = null;
                            ImgToZoom.Source = null;
                            ImgToDraw.Source = null;

                            ImgToDraw.Source = ImageSource.FromStream(() => { return Fio.GetStream(_photoPath); });
                            SourceToSource(ImgToDraw, ImgToZoom, _num);

                            SPnlFor_ImageToDraw.IsVisible = false;
                            GFor_ImageProcess.IsVisible = true;
                        }
                        else
                        {
                            Status = "Fail";
                        }
                        // This reset runs whether or not the file was found: the title and the
                        // device-specific edit button come back, and strokes are cleared and the
                        // canvas hidden.
                        SPanelFor_ModelWindowTitle.IsVisible = true;
                        BtnFor_Edit_TabletMode.IsVisible = App.DeviceType == true ? false : true;
                        BtnFor_EditMobileMode.IsVisible = App.DeviceType == true ? true : false;
                        inProgressPaths.Clear();
                        completedPaths.Clear();
                        CanvasView.InvalidateSurface();
                        CanvasView.IsVisible = false;
                    }
                    Status = "Success";
                }
                else
                {
                    Status = "Fail";
                }
                return;
            });
            return Status;
        }

        //Image delete control
        private async void BtnFor_Delete_Clicked(object sender, EventArgs Args)
        {
            // The confirmation is awaited. Answering NO returns at once and leaves the photo panel
            // open.
            bool answer = await DisplayAlert("Delete Photo", " \n Are you sure you want to delete the photo and associated notes?", "YES", "NO");
            if (answer == true)
            {
                // Deletion runs only while a photo title is shown, and it always targets slot 1.
                if (!string.IsNullOrWhiteSpace(LblFor_ImageProcessTitle.Text))
                {
                    DeletePicture(1);
                }
            }
            else { return; }

            GFor_ImageProcess.IsVisible = false;
            GFor_Container.IsVisible = true;
        }

        /// <summary>
        /// Removes slot 1 from the photo state and deletes its file, then resets the slot-1
        /// controls. Every lookup uses the "{-1-}" tag, whatever value Pnum has.
        /// </summary>
        public void DeletePicture(int Pnum)
        {
            string[] returnedPhotos = Regex.Split(_photoPaths, "\\|");

            if (!string.IsNullOrWhiteSpace(returnedPhotos[0]))
            {
                // The path entry's text is cut out of _photoPaths, but its separators stay. For
                // example, "{-1-}a.jpg" becomes "".
                _photoPaths = _photoPaths.Replace(returnedPhotos.Where(p => p.StartsWith("{-1-}")).FirstOrDefault(), "");
                DeleteImage(returnedPhotos.Where(p => p.StartsWith("{-1-}")).FirstOrDefault());
                // Names and notes are re-split and re-joined without any "{-1-}" entries. A null
                // string is treated as empty.
                _photoNames = string.Join("|", Regex.Split(_photoNames ?? "", "\\|").Where(p => !p.StartsWith("{-1-}")));
                _photoNotes = string.Join("|", Regex.Split(_photoNotes ?? "", "\\|").Where(p => !p.StartsWith("{-1-}")));
            }

            Img1.Source = null;
            Img1.IsVisible = false;
            Btn1.IsVisible = true;
            EditorFor_Img1Note.Text = "";
            ImgToZoom.Source = null;
            GFor_ImageProcess.IsVisible = false;
        }

        /// <summary>
        /// Strips the five-character slot tag before asking FileHelper to delete the file.
        /// </summary>
        private void DeleteImage(string _path)
        {
            using (var Fio = new FileHelper())
            {
                Fio.Delete(_path.Substring(5));
            };
        }
        #endregion

        #region Buttons Action
        /// <summary>
        /// Abandon flow. After an awaited notice, the preference-on path marks the audit's
        /// existing-action button colour and saves "INCOMPLETE", then returns to AuditPage. The
        /// other path records the lowest answer for the question, saves "INCOMPLETE", then looks
        /// for the next pending action.
        /// </summary>
        private async void BtnFor_ExistingActionAbandon_Clicked(object sender, EventArgs Args)
        {
            await DisplayAlert("NOTIFICATION", "Because this action is still outstanding then it is automaticaly set as outstanding for this audit. You do not need to select it again but you can select/add other issues", "CONTINUE");
            if (Preferences.Get("IsExistingActionOn", "0") != "0")
            {
                using (var _ioc = new LocalDB())
                {
                    // The audit row must exist, because its property is set without a null check.
                    var _audit = _ioc.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    _audit.ExistingActionBtnBgColor = "Green";
                    _ioc.UpdateSpecificAudit(_audit);
                }
                await SaveAndNext("INCOMPLETE", sender);
                Application.Current.MainPage = new AuditPage();
            }
            else
            {
                // Runs before the save so the question's answer and colours are already written
                // when navigation happens.
                FindTheLowestScore();
                await SaveAndNext("INCOMPLETE", sender);
                CheckIfThereAreMoreAsync(NavParams.SLNpk, "INCOMPLETE");
            }
        }

        /// <summary>
        /// For the survey question selected by NavParams.SLNpk, it records the lowest-scoring
        /// active choice as the answer. It then recomputes the colour and completion of the parent
        /// levels from the remaining "White" siblings.
        /// </summary>
        private void FindTheLowestScore()
        {
            using (var _ioc = new LocalDB())
            {
                // The Select changes each row it yields before FirstOrDefault takes the first. The
                // row ends with lEAOn off, colour App.Color001 and the red and chosen-colour flags
                // set.
                var SelectedObj = _ioc.GetAllSurvey_Levels().Where(p => p.OriginNPK == NavParams.SLNpk).Select(p => { p.lEAOn = false; p.CColor = App.Color001; p.FlagForRed = true; p.FlagForBlack = false; p.FlagFor_CChoosenColor = true; return p; }).FirstOrDefault();

                // Inactive choices count as 1000, so the minimum covers active choices only. For
                // example, if only choices 1 and 3 are active with scores 5 and 2, MinVal is 2.
                decimal MinVal = new decimal[]
                {
                    SelectedObj.LMULTI1_ACT == true ? SelectedObj.NMULTI1 : 1000,
                    SelectedObj.LMULTI2_ACT == true ? SelectedObj.NMULTI2 : 1000,
                    SelectedObj.LMULTI3_ACT == true ? SelectedObj.NMULTI3 : 1000,
                    SelectedObj.LMULTI4_ACT == true ? SelectedObj.NMULTI4 : 1000,
                    SelectedObj.LMULTI5_ACT == true ? SelectedObj.NMULTI5 : 1000,
                    SelectedObj.LMULTI6_ACT == true ? SelectedObj.NMULTI6 : 1000,
                    SelectedObj.LMULTI7_ACT == true ? SelectedObj.NMULTI7 : 1000,
                    SelectedObj.LMULTI8_ACT == true ? SelectedObj.NMULTI8 : 1000,
                    SelectedObj.LMULTI9_ACT == true ? SelectedObj.NMULTI9 : 1000,
                    SelectedObj.LMULTI10_ACT == true ? SelectedObj.NMULTI10 : 1000
                }.Min();

                // 1000 means no active choice; the alert names the question by its CDESC.
                if (MinVal == 1000)
                {
                    DisplayAlert("Notice", "This Question :'" + SelectedObj.CDESC.ToString() + "' did not set one of the requirred field score", "OK");
                }

                // The first choice whose score equals MinVal wins, checked from 1 to 10, and this
                // includes inactive ones. If inactive choice 1 scored 2 and active choice 3 scored
                // 2, choice 1 would be recorded.
                if (MinVal == SelectedObj.NMULTI1)
                {
                    SelectedObj.CAnswer = SelectedObj.CMULTI1.TrimEnd();
                    SelectedObj.CChoosenColor = SelectedObj.cmulti1_color;
                }
                else if (MinVal == SelectedObj.NMULTI2)
                {
                    SelectedObj.CAnswer = SelectedObj.CMULTI2.TrimEnd();
                    SelectedObj.CChoosenColor = SelectedObj.cmulti2_color;
                }
                else if (MinVal == SelectedObj.NMULTI3)
                {
                    SelectedObj.CAnswer = SelectedObj.CMULTI3.TrimEnd();
                    SelectedObj.CChoosenColor = SelectedObj.cmulti3_color;
                }
                else if (MinVal == SelectedObj.NMULTI4)
                {
                    SelectedObj.CAnswer = SelectedObj.CMULTI4.TrimEnd();
                    SelectedObj.CChoosenColor = SelectedObj.cmulti4_color;
                }
                else if (MinVal == SelectedObj.NMULTI5)
                {
                    SelectedObj.CAnswer = SelectedObj.CMULTI5.TrimEnd();
                    SelectedObj.CChoosenColor = SelectedObj.cmulti5_color;
                }
                else if (MinVal == SelectedObj.NMULTI6)
                {
                    SelectedObj.CAnswer = SelectedObj.CMULTI6.TrimEnd();
                    SelectedObj.CChoosenColor = SelectedObj.cmulti6_color;
                }
                else if (MinVal == SelectedObj.NMULTI7)
                {
                    SelectedObj.CAnswer = SelectedObj.CMULTI7.TrimEnd();
                    SelectedObj.CChoosenColor = SelectedObj.cmulti7_color;
                }
                else if (MinVal == SelectedObj.NMULTI8)
                {
                    SelectedObj.CAnswer = SelectedObj.CMULTI8.TrimEnd();
                    SelectedObj.CChoosenColor = SelectedObj.cmulti8_color;
                }
                else if (MinVal == SelectedObj.NMULTI9)
                {
                    SelectedObj.CAnswer = SelectedObj.CMULTI9.TrimEnd();
                    SelectedObj.CChoosenColor = SelectedObj.cmulti9_color;
                }
                else if (MinVal == SelectedObj.NMULTI10)
                {
                    SelectedObj.CAnswer = SelectedObj.CMULTI10.TrimEnd();
                    SelectedObj.CChoosenColor = SelectedObj.cmulti10_color;
                }

                // The question row is written back through UpdateSurvey_Level2, whichever level it
                // belongs to.
                _ioc.UpdateSurvey_Level2(SelectedObj);

                // The parent update depends on the question's level. Levels other than 2 and 3
                // change nothing further.
                switch (SelectedObj.SurveyLevel)
                {
                    case 2:
                        // Level 2: its parent is the visible level-1 row whose OriginNPK equals
                        // the question's NLINK.
                        var _Sl1 = _ioc.GetAllSurvey_Levels().Where(p => p.OriginNPK == SelectedObj.NLINK && p.SurveyLevel == 1 && p.ShowHide)
                            .Select(p => { return p; }).FirstOrDefault();

                        // Without a visible level-1 parent no sibling matches, and the null
                        // checks below skip the recolouring.
                        var _Sl2NotCwhite = _ioc.GetAllSurvey_Levels().Where(p => p.AuditNpk == SelectedObj.AuditNpk && p.NLINK == _Sl1?.OriginNPK && p.SurveyLevel == 2 && p.CColor == "White")
                        .Select(p => { return p; })
                        .ToList();

                        // If any level-2 sibling is still "White", the parent stays open with
                        // Color002 and becomes NavParams.SL1_NPK. Otherwise it is marked completed
                        // with Color001.
                        if (_Sl2NotCwhite.Count() > 0)
                        {
                            if (_Sl1 != null)
                            {
                                NavParams.SL1_NPK = _Sl1.OriginNPK;
                                _Sl1.IsExpanded = true;
                                _Sl1.CColor = App.Color002;
                                _ioc.UpdateSurvey_Levels(_Sl1);
                            }
                        }
                        else
                        {
                            if (_Sl1 != null)
                            {
                                _Sl1.IsCompleted = true;
                                _Sl1.CColor = App.Color001;
                                _ioc.UpdateSurvey_Levels(_Sl1);
                            }
                        }
                        break;
                    case 3:
                        // A level-3 question walks up two levels. Sl2_ is used in the queries
                        // before its null check.
                        var Sl2_ = _ioc.GetAllSurvey_Levels()
                            .Where(p => p.OriginNPK == SelectedObj.NLINK && p.SurveyLevel == 2)
                            .Select(p => { return p; })
                            .FirstOrDefault();

                        var Sl1_ = _ioc.GetAllSurvey_Levels()
                            .Where(p => p.OriginNPK == Sl2_.NLINK && p.SurveyLevel == 1)
                            .Select(p => { return p; })
                            .FirstOrDefault();

                        var Sl3NotCwhite = _ioc.GetAllSurvey_Levels().Where(p => p.NLINK == Sl2_.OriginNPK && p.SurveyLevel == 3 && p.CColor == "White")
                      .Select(p => { return p; })
                      .ToList();

                        // Level-3 siblings still "White" keep both ancestors expanded with
                        // Color002. The level-2 row gets the red flag unless its NTYPE is 1.
                        if (Sl3NotCwhite.Count() > 0)
                        {
                            if (Sl1_ != null)
                            {
                                Sl1_.IsExpanded = true;
                                Sl1_.CColor = App.Color002;
                                _ioc.UpdateSurvey_Levels(Sl1_);
                            }
                            if (Sl2_ != null)
                            {
                                Sl2_.IsExpanded = true;
                                Sl2_.FlagForBlack = false;
                                Sl2_.FlagForGreen = false;
                                Sl2_.FlagForRed = Sl2_.NTYPE == 1 ? false : true;
                                Sl2_.CColor = App.Color002;
                                _ioc.UpdateSurvey_Levels(Sl2_);
                            }
                        }
                        else
                        {
                            // All level-3 siblings answered: the level-2 row gets Color001 and the
                            // green flag unless NTYPE is 1.
                            Sl2_.FlagForBlack = false;
                            Sl2_.FlagForGreen = Sl2_.NTYPE == 1 ? false : true;
                            Sl2_.FlagForRed = false;
                            Sl2_.CColor = App.Color001;
                            _ioc.UpdateSurvey_Levels(Sl2_);

                            // The level-1 row stays open while any of its level-2 children is
                            // "White" or Color002; otherwise it is marked completed.
                            var l = _ioc.GetAllSurvey_Levels()
                                .Where(p => p.NLINK == Sl1_?.OriginNPK && p.SurveyLevel == 2 && (p.CColor == "White" || p.CColor == App.Color002))
                                .Select(p => { return p; })
                                .ToList();

                            if (l.Count() > 0)
                            {
                                if (Sl1_ != null)
                                {
                                    Sl1_.IsExpanded = true;
                                    Sl1_.CColor = App.Color002;
                                    _ioc.UpdateSurvey_Levels(Sl1_);
                                }
                            }
                            else
                            {
                                if (Sl1_ != null)
                                {
                                    Sl1_.IsCompleted = true;
                                    Sl1_.CColor = App.Color001;
                                    _ioc.UpdateSurvey_Levels(Sl1_);
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// With the preference on, back goes to AuditPage; otherwise it goes to the survey
        /// sections, as after a completed save.
        /// </summary>
        private void ImgFor_Back_Tapped(object sender, EventArgs e)
        {
            if (Preferences.Get("IsExistingActionOn", "0") != "0")
            {
                Application.Current.MainPage = new AuditPage();
            }
            else
            {
                NavTo_Sections();
            }
        }

        private void ImgFor_Notification_Clicked(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Mirrors each connectivity change into the shared App.IsConnected flag.
        /// </summary>
        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                App.IsConnected = true;
            }
            else
            {
                App.IsConnected = false;
            }
        }

        /// <summary>
        /// Always returns true, so the hardware back button is consumed and the page stays; the
        /// base method's result is ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;
        }

        /// <summary>
        /// The detail editor acts as a viewer. Focusing it shows the full description from the
        /// bound view model in an alert and removes focus again. The alert is not awaited, so
        /// unfocusing happens right away.
        /// </summary>
        private void EditorFor_ActionDetail_Focused(object sender, FocusEventArgs e)
        {
            var _lea = this.BindingContext as ExistingActionViewModel;

            DisplayAlert("Existing Action", "Description \n \n " + _lea.ActionDesc, "OK");
            EditorFor_ActionDetail.Unfocus();
        }

        /// <summary>
        /// Only for certify actions, where the undertaken text is shown for reading instead of
        /// editing.
        /// </summary>
        private void EditorFor_What_was_Undertaken_Focused(object sender, FocusEventArgs e)
        {
            if (_existingAction.cActionType == "C")
            {
                var _lea = this.BindingContext as ExistingActionViewModel;

                DisplayAlert("Action Undertaken", "Description \n \n " + _lea.ActionUndertaken, "OK");
                EditorFor_What_was_Undertaken.Unfocus();
            }
        }

        /// <summary>
        /// Save and Abandon are visible only while the certifier comment is non-empty.
        /// </summary>
        private void EditorFor_CertifiersComment_TextChanged(object sender, TextChangedEventArgs e)
        {
            BtnFor_Save.IsVisible = EditorFor_CertifiersComment.Text.Length > 0 ? true : false;
            BtnFor_Abandon.IsVisible = EditorFor_CertifiersComment.Text.Length > 0 ? true : false;
        }

        /// <summary>
        /// For non-certify actions, the buttons follow the undertaken text in the same way; certify
        /// actions are driven by the comment editor instead.
        /// </summary>
        private void EditorFor_What_was_Undertaken_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_existingAction.cActionType != "C")
            {
                BtnFor_Save.IsVisible = EditorFor_What_was_Undertaken.Text.Length > 0 ? true : false;
                BtnFor_Abandon.IsVisible = EditorFor_What_was_Undertaken.Text.Length > 0 ? true : false;
            }
        }

        /// <summary>
        /// Complete flow. It writes the saved-action record with Status 2 for certify or 1
        /// otherwise, always tags the action "S", and clears lEAOn on the survey level row once no
        /// pending actions remain. It then returns to AuditPage or moves to the next action. The
        /// steps match SaveAndNext with "COMPLETE", except that here the loading dialog always
        /// shows and the audit colour is always set.
        /// </summary>
        private async void BtnFor_ExistingActionSave_Clicked(object sender, EventArgs Args)
        {
            try
            {
                DialogHelper.ShowLoading("Processing...");
                await Task.Delay(60);
                using (var _ioc = new LocalDB())
                {
                    // The audit's existing-action button colour is set before the record is built,
                    // so it changes even if a later step throws.
                    var _audit = _ioc.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    _audit.ExistingActionBtnBgColor = "Green";
                    _ioc.UpdateSpecificAudit(_audit);

                    var Act = _existingAction;
                    var saveExist = new LSaved_Existing_Action();

                    if (Act.cActionType == "C")
                    {
                        saveExist.Existing_Action_Npk = Act.Act_Npk;
                        saveExist.Comment = !string.IsNullOrWhiteSpace(EditorFor_CertifiersComment.Text) ? EditorFor_CertifiersComment.Text : "N/A";
                        saveExist.User_Npk = _ioc.GetSycronDetail().UserID;
                        saveExist.Display_Name = _ioc.GetUser().cDisplay_name;
                        saveExist.DtStamp = DateTime.Now;
                        saveExist.Status = 2;
                    }
                    else
                    {
                        saveExist.Comment = EditorFor_What_was_Undertaken.Text;
                        saveExist.DTForUndertaken = DateTime.Now;
                        saveExist.User_Npk = _ioc.GetSycronDetail().UserID;
                        saveExist.Display_Name = _ioc.GetUser().cDisplay_name;
                        saveExist.DtStamp = DateTime.Now;
                        saveExist.Existing_Action_Npk = Act.Act_Npk;
                        saveExist.Status = 1;
                    }

                    // As in SaveAndNext, the photo strings are stored verbatim, and names and
                    // notes only alongside photo paths.
                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                    {
                        string[] returnedPhotos = Regex.Split(_photoPaths, "\\|");
                        List<string> tempArr = new List<string>();

                        foreach (string photo in returnedPhotos)
                        {
                            tempArr.Add(photo);
                        }

                        saveExist.Photo = _photoPaths;

                        if (!string.IsNullOrWhiteSpace(_photoNames))
                        {
                            string[] returnedPhotoNames = Regex.Split(_photoNames, "\\|");
                            List<string> tempArrName = new List<string>();

                            foreach (string name in returnedPhotoNames)
                            {
                                tempArrName.Add(name);
                            }

                            saveExist.PhotoName = _photoNames;
                        }

                        if (!string.IsNullOrWhiteSpace(_photoNotes))
                        {
                            string[] returnedNote = Regex.Split(_photoNotes, "\\|");
                            List<string> tempArrNote = new List<string>();

                            foreach (string note in returnedNote)
                            {
                                tempArrNote.Add(note);
                            }
                            saveExist.PhotoNote = _photoNotes;
                        }
                    }

                    SPnlFor_Btn1.IsVisible = false;
                    Btn1.IsVisible = true;
                    Img1.IsVisible = false;
                    Img1.Source = null;
                    ImgToZoom.Source = null;

                    _photoPaths = "";
                    _photoNotes = "";
                    _photoNames = "";
                    Base64For_Img1 = "";

                    EditorFor_What_was_Undertaken.Text = "";
                    EditorFor_CertifiersComment.Text = "";

                    saveExist.nlink = 0; //Not synchronized

                    _ioc.AddLSaved_Existing_Action(saveExist);
                    // Always "S", whatever the preference, unlike SaveAndNext's preference-based
                    // "I"/"S".
                    Act.cActionType = "S";
                    _ioc.UpdateSpecificExisting_Action(Act);

                    int TierNpk = 0;
                    switch (NavParams.LocationLevel)
                    {
                        case 1:
                            TierNpk = NavParams.Ltier01;
                            break;
                        case 2:
                            TierNpk = NavParams.Ltier02;
                            break;
                        case 3:
                            TierNpk = NavParams.Ltier03;
                            break;
                    }

                    // Same pending query as SaveAndNext, using the tier chosen just above.
                    if (_ioc.GetAllExisting_Actions().Where(p => p.cActionType != "S" && p.cActionType != "I" && (p.NLevel2 == NavParams.SLNpk || p.NLevel3 == NavParams.SLNpk) && p.Tier_Npk == TierNpk && p.Tier == NavParams.LocationLevel && p.Audit_Npk == NavParams.AuditNpk).FirstOrDefault() is null)
                    {
                        switch (NavParams.SLvl)
                        {
                            case 2:
                                var temSl2 = _ioc.GetListOfSL2ByOriginNpk(NavParams.AuditNpk, Act.NLevel2).ToList().Select(p => { p.lEAOn = false; return p; }).FirstOrDefault();
                                _ioc.UpdateSurvey_Level2(temSl2);
                                break;
                            case 3:
                                var tempSl3 = _ioc.GetListOfSL3ByOriginNpk(NavParams.AuditNpk, Act.NLevel3).ToList().Select(p => { p.lEAOn = false; return p; }).FirstOrDefault();
                                _ioc.UpdateSurvey_Level3(tempSl3);
                                break;
                        }
                    }

                    // With the preference on, the page is replaced and the method returns straight
                    // away.
                    if (Preferences.Get("IsExistingActionOn", "0") != "0")
                    {
                        Application.Current.MainPage = new AuditPage();
                        return;
                    }
                    else
                    {
                        // Fire-and-forget: CheckIfThereAreMoreAsync shows its own "Processing..."
                        // dialog and either rebinds this page or navigates away.
                        CheckIfThereAreMoreAsync(NavParams.SLNpk, "COMPLETE");
                    }
                }
                DialogHelper.HideLoading();
            }
            catch (Exception error)
            {
                // Any failure closes the loading dialog and logs the message under this handler's
                // name.
                DialogHelper.HideLoading();
                using (var Fio = new FileHelper())
                {
                    Fio.WriteText(error.Message, "ExistingAction/BtnFor_ExistingActionSave_Clicked()");
                }
            }
        }
    }
}
