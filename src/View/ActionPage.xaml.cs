/*
 * Code-behind for a page where the user records an action against a level 2 or level 3 survey
 * question and writes the result back to the local database. The constructor binds an
 * ActionsViewModel and sets the subtitle, either to an outstanding-action notice or to the
 * question text. It then decides whether the complete-on-site option is on, subscribes to
 * "Notification" messages and loads the actions for the current level. SaveChanges stamps answer,
 * colour and flag state onto the question record. It then rolls completion up to its parents by
 * checking which siblings are still coloured "White". Timer callbacks drive the busy indicator
 * through a shared tick counter, and Messager routes notification titles to the audit-note popup
 * and audit photo display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SkiaSharp;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;


namespace QuaveVan.View
{
    public partial class ActionPage : ContentPage
    {
        #region Variables & constants
        /// <summary>
        /// PageVm is the binding context. BaseVm only carries the busy flag that the save timer and
        /// the save error path toggle.
        /// </summary>
        ActionsViewModel PageVm;
        BaseViewModel BaseVm;
        ResxViewModel resxViewModel;

        /// <summary>
        /// Lookup selections for who performs the action and when it is due; both start as empty
        /// instances rather than null.
        /// </summary>
        LSURVEY_ACTION_TYPES SelectedActionBy;
        LSURVEY_ACTION_TIMES SelectedDueDate;
        /// <summary>
        /// WhereFrom holds the constructor's origin tag and controls both the subtitle and how
        /// SaveChanges treats the chosen answer. QRPerson is written to the question record only
        /// when NavParams.IsQRPerson is set.
        /// </summary>
        LSurvey_LevelsActionsMerged CurrentAction;
        string WhereFrom, QRPerson;
        bool lCompletedActionChecked;

        /// <summary>
        /// Photo state for up to three images; ResetCustomDialog sets the paths, notes, names and
        /// Base64 strings back to empty.
        /// </summary>
        string _photoPaths, _photoNotes, _photoNames;
        string Base64For_Img1, Base64For_Img2, Base64For_Img3;
        string P1Photo, P1Name, P1Note, P2Photo, P2Name, P2Note, P3Photo, P3Name, P3Note;
        bool IsPhotoDrawEnable;
        LUser luser;

        /// <summary>
        /// TimerStarted and TimerFor_Save latch their tick methods off once they finish. Iterator
        /// is a single tick counter that both tick methods read and reset.
        /// </summary>
        bool TimerStarted, TimerFor_Save;
        int Iterator;

        /// <summary>
        /// Drawing state: paths in progress keyed by a long id, a list of finished paths, and one
        /// shared stroke paint. Round caps and joins give smooth 10-pixel lines, and the Src blend
        /// mode replaces the pixels beneath rather than mixing with them.
        /// </summary>
        Dictionary<long, SKPath> inProgressPaths = new Dictionary<long, SKPath>();
        List<SKPath> completedPaths = new List<SKPath>();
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

        /// <summary>
        /// A _WhereFrom of "ExistingActionPage" gives a red bold outstanding-action subtitle. In
        /// SaveChanges it also forces the red colour without copying the chosen answer.
        /// </summary>
        public ActionPage(string _WhereFrom, string _qRPerson)
        {
            InitializeComponent();
            SelectedActionBy = new LSURVEY_ACTION_TYPES();
            SelectedDueDate = new LSURVEY_ACTION_TIMES();
            PageVm = new ActionsViewModel();
            this.BindingContext = PageVm;
            NavigationPage.SetHasNavigationBar(this, false);
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

            BaseVm = new BaseViewModel
            {
                IsBusy = false,
            };
            DPickerForActions.DateSelected += DPickerForActions_DateSelected;
            WhereFrom = _WhereFrom;
            resxViewModel = new ResxViewModel();
            QRPerson = _qRPerson;


            if (_WhereFrom == "ExistingActionPage")
            {
                LblFor_SubTitle.IsVisible = true;
                LblFor_SubTitle.Text = "Your previous Action is still outstanding";
                LblFor_SubTitle.TextColor = Color.Red;
                LblFor_SubTitle.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                LblFor_SubTitle.IsVisible = true;
                LblFor_SubTitle.TextColor = Color.Black;
                // Any other origin shows the full question text of the current level, trimmed of
                // trailing spaces.
                string _textFromConstructor = GetAuditQuestion(NavParams.SLNpk, NavParams.SLvl, "ByConstructor").TrimEnd() ?? "";
                LblFor_SubTitle.Text = _textFromConstructor;
            }



            // title of audit ======================================
            LblFor_Title.Text = NavParams.AuditTitle.TrimEnd();
            //=====================================================
            if (App.WebServiceUrl.Contains("customer-one") || App.WebServiceUrl.Contains("customer-two-ws") || App.WebServiceUrl.Contains("customer-twodev-ws"))
            {
                // When the web service URL matches any of three listed host fragments,
                // complete-on-site is switched off and the local records are not read.
                PageVm.IsCompleteOnSiteOn = false;
                lCompletedActionChecked = false;
            }
            else
            {
                // Otherwise the audit record decides the option. If there is no audit with that
                // npk, the first BA/common-area record whose OriginNPK matches is used instead.
                using (var db = new LocalDB())
                {
                    var _laudit = db.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    //Check for Audits
                    if (_laudit != null)
                    {
                        // A null lCompleteAction on the stored audit reads as false.
                        PageVm.IsCompleteOnSiteOn = _laudit.lCompleteAction.GetValueOrDefault();
                     
                        // With an audit present, the note entry turns white and the No button is
                        // highlighted over a grey Yes. The complete-on-site, media and notes grids
                        // then move to rows 3, 4 and 5.
                        EntryFor_CNote.BackgroundColor = Color.FromHex("#FFFFFF");
                        BtnFor_ActionCompleteOnSiteNo.BackgroundColor = Color.FromHex("#00BFFF");
                        BtnFor_ActionCompleteOnSiteYes.BackgroundColor = Color.FromHex("#d0d0d0");
                       
                        Grid.SetRow(GFor_CompleteOnSite, 3);
                        Grid.SetRow(GFor_Media, 4);
                        Grid.SetRow(GFor_Notes, 5);
                    }
                    else
                    {
                        //Check for BA/Common Areas
                        var _lba = db.GetAllLBAList().Where(p => p.OriginNPK == NavParams.AuditNpk).FirstOrDefault();
                        if (_lba != null)
                        { PageVm.IsCompleteOnSiteOn = _lba.lCompleteAction.GetValueOrDefault(); }
                    }
                }
            }
            // Any exception from the platform tuning step is caught and dropped, so construction
            // goes on.
            try
            { DeviceAndPlatformOptimisation(); }
            catch (Exception e) { var _error = e.Message; }

            // The subscription is keyed to this page. Each MessageModel's Title, SubTitle and
            // Count are passed to Messager as title, colour and interval.
            MessagingCenter.Subscribe<MessageModel, string>(this, "Notification",
                async (model, args) =>
                {
                    await Messager(model.Title, model.SubTitle, model.Count);
                });

            LoadActions(NavParams.SLvl);
            ProcessFor_Resx();
        }

        /// <summary>
        /// Each call before the latch posts Looper to the main thread. Starting from Iterator 0,
        /// calls with Iterator 0–4 increment it and return true; the sixth call sees 5, sets
        /// TimerStarted, resets Iterator and returns false. Looper is therefore posted six times in
        /// all.
        /// </summary>
        private bool OnTimerTick()
        {
            if (!TimerStarted)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Looper();
                });
                if (Iterator == 5) { TimerStarted = true; Iterator = 0; return false; }
                else
                {
                    Iterator++;
                    return true;
                }
            }
            else
                return false;
        }


        void Looper()
        {
        }
        void StartAnimation(int _counter)
        {
        }

        /// <summary>
        /// Same counting pattern as OnTimerTick but up to 50. Calls with Iterator 0–49 post
        /// LooperForSave(true) and return true. The 51st call also posts LooperForSave(true), then
        /// latches TimerFor_Save, posts LooperForSave(false) to clear the busy flag, resets
        /// Iterator and returns false.
        /// </summary>
        bool TimerTickFor_Save()
        {
            if (!TimerFor_Save)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    LooperForSave(true);
                });

                if (Iterator == 50)
                {
                    TimerFor_Save = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LooperForSave(false);
                    });

                    Iterator = 0; return false;
                }
                else
                {
                    Iterator++;
                    return true;
                }
            }
            else
                return false;
        }
        void LooperForSave(bool _isOn)
        {
            BaseVm.IsBusy = _isOn;
        }

        /// <summary>
        /// Repeats the constructor's audit-based setup of complete-on-site, button colours and grid
        /// rows. It then runs the New button handler directly with null sender and arguments.
        /// </summary>
        void OpenNewAction()
        {
            using (var db = new LocalDB())
            {
                var _laudit = db.GetSpecificAuditByNpk(NavParams.AuditNpk);

                //Check for Audits
                if (_laudit != null)
                {
                    PageVm.IsCompleteOnSiteOn = _laudit.lCompleteAction.GetValueOrDefault();

                    EntryFor_CNote.BackgroundColor = Color.FromHex("#FFFFFF");
                    BtnFor_ActionCompleteOnSiteNo.BackgroundColor = Color.FromHex("#00BFFF");
                    BtnFor_ActionCompleteOnSiteYes.BackgroundColor = Color.FromHex("#d0d0d0");

                    Grid.SetRow(GFor_CompleteOnSite, 3);
                    Grid.SetRow(GFor_Media, 4);
                    Grid.SetRow(GFor_Notes, 5);                   
                }

                BtnFor_New_Clicked(null, null);
            }
        }

        /// <summary>
        /// Returns the content of the first resource entry whose Ref matches. If nothing matches,
        /// FirstOrDefault yields null; "..." is returned only when the query throws.
        /// </summary>
        string GetResx(string _ref)
        {
            string Result = "...";
            try
            {
                Result = resxViewModel.ResxList.Where(p => p.Ref == _ref).Select(p => p.Content).FirstOrDefault();
            }
            catch (Exception) { return Result; }
            return Result;
        }

        /// <summary>
        /// Returns the action dialog to its starting state: text fields and photo buffers emptied,
        /// button captions reset, dialog hidden and the actions list shown with no selection.
        /// </summary>
        void ResetCustomDialog()
        {

            EntrFor_NewAction.Text = "";
            DPickerForActions.Unfocus();
            EntryFor_CNote.Text = "";
            PageVm.BtnTitleForDueDate = "Pick the Date";
            PageVm.BtnTitleForActionBy = "Lookup";
            PageVm.IsNewDueDateOn = false;
            _photoPaths = "";
            _photoNotes = "";
            _photoNames = "";
            Base64For_Img1 = ""; Base64For_Img2 = ""; Base64For_Img3 = "";
            BtnFor_GoBack.IsVisible = true;
            CustomDialog.IsVisible = false;
            listViewFor_Actions.IsVisible = true;
            listViewFor_Actions.SelectedItem = null;
            ClearImages();
        }

        async Task NavTo_SurveyLevels()
        { 
            // The loading overlay is shown and 40 ms awaited before the main page is replaced
            // outright with a new SurveyLevel1, not pushed onto a navigation stack.
            DialogHelper.ShowLoading("Processing ...");
            await Task.Delay(40);

            Application.Current.MainPage = new SurveyLevel1(false);
        }

        public IEnumerable<LSURVEY_ACTION_TYPES> GetSurveyActionTypesList()
        {
            return new LocalDB().GetAllSurvey_Action_Types();
        }

        /// <summary>
        /// An empty result from the database is swapped for a new empty list; a non-empty result is
        /// returned as it came.
        /// </summary>
        public IEnumerable<LSURVEY_ACTION_TIMES> GetSurveyActionTimesList()
        {
            using (var db = new LocalDB())
            {
                var actionTimesList = db.GetAllSurvey_Action_Times();
                if (actionTimesList.Count() > 0)
                {
                    return actionTimesList;
                }
                else
                {
                    return new List<LSURVEY_ACTION_TIMES>();
                }
            }
        }

        /// <summary>
        /// ActionLevel picks the branch: 2 updates a level 2 question, 3 a level 3 question, and
        /// any other value writes nothing.
        /// </summary>
        public void SaveChanges(int ActionLevel)
        {
            try
            {
                using (var db = new LocalDB())
                {
                    switch (ActionLevel)
                    {
                        case 2:
                            //Update Level 2
                            var _level2 = db.GetSurvey_Level2ByOriginNPK(NavParams.SL2_NPK);
                            // For a new action the chosen answer is stored, with its colour
                            // falling back to "#FF0000" when blank. For an outstanding action only
                            // the colour is forced to "#FF0000".
                            if (WhereFrom != "ExistingActionPage")
                            {
                                _level2.CAnswer = NavParams.ChoosenAnswer;
                                _level2.CChoosenColor = !string.IsNullOrWhiteSpace(NavParams.ChoosenAnswerColor) ?
                                    NavParams.ChoosenAnswerColor : "#FF0000";
                            }
                            else
                            { _level2.CChoosenColor = "#FF0000"; }
                            _level2.CAnsverShowHide = true;
                            _level2.FlagFor_CChoosenColor = true;
                            _level2.lOKOn = false;
                            // The note flag is only ever raised here, never cleared, so a blank
                            // note leaves any earlier value in place.
                            if (!string.IsNullOrWhiteSpace(EntryFor_CNote.Text)) { _level2.CNoteShowHide = true; }
                            _level2.FlagForBlack = false;
                            _level2.FlagForGreen = false;
                            _level2.FlagForRed = true;
                            _level2.CColor = App.Color001;

                            // If any of the three image slots is visible, the photo indicator is
                            // turned on and the stored photo and photo notes are emptied.
                            if (Img1.IsVisible || Img2.IsVisible || Img3.IsVisible)
                            {
                                _level2.CPhotoShowHide = true;
                                _level2.CPhoto = ""; //Nullifying whatever was there
                                _level2.PhotoNotes = ""; //Nullifying whatever was there
                            }

                            if (NavParams.IsQRPerson && !string.IsNullOrWhiteSpace(QRPerson))
                            { _level2.QRPerson = QRPerson; }

                            db.UpdateSurvey_Levels(_level2);

                            if (!string.IsNullOrWhiteSpace(_photoPaths)) { _photoPaths = ""; }

                            //Update Groups (Level1)
                            var _l1 = db.GetSurvey_Level1ByOriginNPK(_level2.NLINK);
                            // Level 2 siblings under the same level 1 group that are still "White"
                            // count as unanswered. For example, if one of four is still White, the
                            // group stays expanded with Color002 and becomes NavParams.SL1_NPK; if
                            // none are, it is marked completed with Color001.
                            var _ListOfIncomplete2Items = db.GetAllSurvey_Level2ByNpk(_level2.AuditNpk, _l1.OriginNPK)
								.Where(p => p.CColor == "White").ToList();

							if (_ListOfIncomplete2Items.Count() > 0)
                            {
                                if (_l1 != null)
                                {
									NavParams.SL1_NPK = _l1.OriginNPK;
									_l1.IsExpanded = true; _l1.CColor = App.Color002;
									db.UpdateSurvey_Levels(_l1);
								}
                            }
                            else if (_l1 != null)
                            {
                                _l1.IsCompleted = true; _l1.CColor = App.Color001;
                                db.UpdateSurvey_Levels(_l1);
                            }
                            break;

                        // Level 3 follows the same stamping rules as level 2, then rolls
                        // completion up two levels.
                        case 3:
                            //Update Level 3
                            var _level3 = db.GetSL3ByOriginNPK(NavParams.SL3_NPK);
                            if (_level3 != null)
                            {
                                if (WhereFrom != "ExistingActionPage")
                                {
                                    _level3.CAnswer = NavParams.ChoosenAnswer;
                                    _level3.CChoosenColor = !string.IsNullOrWhiteSpace(NavParams.ChoosenAnswerColor) ?
                                        NavParams.ChoosenAnswerColor : "#FF0000";
                                }
                                else
                                { _level3.CChoosenColor = "#FF0000"; }
                                _level3.CAnsverShowHide = true;
                                _level3.FlagFor_CChoosenColor = true;
                                _level3.lOKOn = false;
                                if (!string.IsNullOrWhiteSpace(EntryFor_CNote.Text)) { _level3.CNoteShowHide = true; }
                                _level3.FlagForBlack = false;
                                _level3.FlagForGreen = false;
                                _level3.FlagForRed = true;
                                _level3.CColor = App.Color001;

                                if (Img1.IsVisible || Img2.IsVisible || Img3.IsVisible)
                                {
                                    _level3.CPhotoShowHide = true;
                                    _level3.CPhoto = ""; //Nullifying whatever was there
                                    _level3.PhotoNotes = ""; //Nullifying whatever was there
                                }

                                if (NavParams.IsQRPerson && !string.IsNullOrWhiteSpace(QRPerson))
                                { _level3.QRPerson = QRPerson; }

                                db.UpdateSurvey_Levels(_level3);

                                if (!string.IsNullOrWhiteSpace(_photoPaths)) { _photoPaths = ""; }
                            }

                            //Update Level 2
                            var _lvl2 = db.GetSurvey_Level2ByOriginNPK(_level3.NLINK);
                            //Update Level 1
                            var _lvl1 = db.GetSurvey_Level1ByOriginNPK(_lvl2.NLINK);
                            // Level 3 siblings under the same level 2 item that are still "White"
                            // keep both parents expanded with Color002. The level 2 item shows the
                            // red flag unless its NTYPE is 1.
                            var listOfIncomplete = db.GetListOf_SL3ByOriginNPK(_lvl2.OriginNPK)
								.Where(p => p.CColor == "White").ToList();

							if (listOfIncomplete.Count() > 0)
                            {
                                if (_lvl1 != null)
                                {
									_lvl1.IsExpanded = true; _lvl1.CColor = App.Color002;
									db.UpdateSurvey_Levels(_lvl1);
								}

                                if (_lvl2 != null)
                                {
                                    _lvl2.IsExpanded = true; _lvl2.FlagForBlack = false; _lvl2.FlagForGreen = false;
                                    _lvl2.FlagForRed = _lvl2.NTYPE == 1 ? false : true;
                                    _lvl2.CColor = App.Color002;
                                    db.UpdateSurvey_Levels(_lvl2);
                                }
                            }
                            else
                            {
                                // With every level 3 sibling answered, the level 2 item gets
                                // Color001 and the green flag unless NTYPE is 1.
                                _lvl2.FlagForBlack = false; _lvl2.FlagForGreen = _lvl2.NTYPE == 1 ? false : true; _lvl2.FlagForRed = false;
                                _lvl2.CColor = App.Color001;
                                db.UpdateSurvey_Levels(_lvl2);

                                // The level 1 group then stays open while any of its level 2 items
                                // is White or Color002, and is marked completed with Color001 only
                                // when none are.
                                var _lvl2IncompleteList = db.GetAllSurvey_Level2ByNpk(NavParams.AuditNpk, _lvl1.OriginNPK)
                                    .Where(p => p.CColor == "White" || p.CColor == App.Color002).ToList();

                                if (_lvl2IncompleteList.Count() > 0)
                                {
                                    if (_lvl1 != null)
                                    { _lvl1.IsExpanded = true; _lvl1.CColor = App.Color002; db.UpdateSurvey_Levels(_lvl1); }
                                }
                                else if (_lvl1 != null)
                                { _lvl1.IsCompleted = true; _lvl1.CColor = App.Color001; db.UpdateSurvey_Levels(_lvl1); }
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure during the save resets the loading and busy indicators and is then
                // passed on to the caller.
                DialogHelper.HideLoading();
                BaseVm.IsBusy = false;
                throw;
            }
        }

        public bool isValidEmail(string inputEmail)
        {
            string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,6}" + @"\.[0-9]{1,6}\.[0-9]{1,6}\.)|(([a-zA-Z0-9\-]+\.)+))" + @"([a-zA-Z]{2,6}|[0-9]{1,6})(\]?)$";
            Regex re = new Regex(strRegex);
            if (re.IsMatch(inputEmail))
                return (true);
            else
                return (false);
        }

        /// <summary>
        /// Focusing the note entry closes the caption editor if it is open.
        /// </summary>
        private void EntryFor_CNote_Focused(object sender, FocusEventArgs e)
        {
            if (PageVm.IsCaptionEditorOn)
            { PageVm.IsCaptionEditorOn = false; }
        }

        /// <summary>
        /// Reads mdesc_long from the level 2 or level 3 record with the given OriginNPK; other
        /// levels leave the result empty. "ByGestureTap" also shows the text in an alert posted to
        /// the main thread without waiting for it to close. Any exception makes the method return a
        /// single space.
        /// </summary>
        string GetAuditQuestion(int _SLNpk, int _slvl, string _WhereFrom)
        {
            string Resulta = "";
            try
            {
                using (var db = new LocalDB())
                {
                    switch (_slvl)
                    {
                        case 2:
                            Resulta = db.GetSurvey_Level2ByOriginNPK(_SLNpk).mdesc_long;
                            break;
                        case 3:
                            Resulta = db.GetSL3ByOriginNPK(_SLNpk).mdesc_long;
                            break;
                    }
                    switch (_WhereFrom)
                    {
                        case "ByConstructor":
                            if (App.DeviceType && Resulta.Length > 25)
                            { }
                            else
                            { }
                            break;
                        case "ByGestureTap":
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert("Question", "\n" + Resulta.TrimEnd(), "OK");
                            });
                            break;
                    }
                }
            }
            catch (Exception)
            { Resulta = " "; }
            return Resulta;
        }

        public IEnumerable<LSURVEY_ACTION_TYPES_V2> GetSurveyActionTypesList_V2()
        {
            return new LocalDB().GetAllSurvey_Action_Types_V2();
        }


        /// <summary>
        /// Opening sets both layers to zero opacity before the popup flag is raised, so the fades
        /// start from invisible. The backdrop then fades to 0.8 and the frame to 1, one after the
        /// other over 250 ms each. Unfocusing and refocusing the editor brings it into focus when
        /// the note is on.
        /// </summary>
        async Task AuditNoteAnimation(bool _IsOn)
        {
            if (_IsOn)
            {
                GFor_AuditNoteBg.Opacity = 0;
                FrmFor_AuditNoteContainer.Opacity = 0;

                PageVm.IsAuditPopupOn = true;
                await GFor_AuditNoteBg.FadeTo(0.8, 250, Easing.CubicInOut);

                await FrmFor_AuditNoteContainer.FadeTo(1, 250, Easing.CubicInOut);

                if (PageVm.IsAuditNoteOn)
                {
                    EditorFor_AuditNote.Unfocus();
                    EditorFor_AuditNote.Focus();
                }    
            }
            else
            {
                // Closing runs the fades in reverse, then hides the popup, drops editor focus and
                // waits 60 ms before returning.
                await GFor_AuditNoteBg.FadeTo(0, 250, Easing.CubicInOut);

                await FrmFor_AuditNoteContainer.FadeTo(0, 250, Easing.CubicInOut);

                PageVm.IsAuditPopupOn = false;
                EditorFor_AuditNote.Unfocus();
                await Task.Delay(60);
            }
        }

        /// <summary>
        /// Only _Title picks the action; titles not listed here are ignored.
        /// </summary>
        async Task Messager(string _Title, string _Color, int _Interval)
        {
            switch (_Title)
            {
                case "OpenAuditNote":
                    await AuditNoteAnimation(true);
                    break;
                case "CloseAuditNote":
                    await AuditNoteAnimation(false);
                    break;
                    
                // The audit photo image is the content of the Frame that is the first child of
                // GFor_DisplayAuditPhoto.
                case "ClearAuditPhoto":
                    ((GFor_DisplayAuditPhoto.Children[0] as Frame).Content as Image).Source = null;
                    break;
                    

                // Retake and pick share one path, and nothing changes while AuditPhotoSource is
                // blank. iOS loads the image through a stream from FileHelper; Android, Windows
                // and UWP load it straight from the file path; other platforms leave the image as
                // it is.
                case "ReTakeAuditPhoto":
                case "PickAuditPhoto":
                    if (!string.IsNullOrWhiteSpace(PageVm.AuditPhotoSource))
                    {
                        switch (Device.RuntimePlatform)
                        {
                            case "iOS":
                                ((GFor_DisplayAuditPhoto.Children[0] as Frame).Content as Image)
                                    .Source = ImageSource.FromStream(() => { return new FileHelper().GetStream(PageVm.AuditPhotoSource); });
                                break;
                            case "Android":
                            case "Windows":
                            case Device.UWP:
                                ((GFor_DisplayAuditPhoto.Children[0] as Frame).Content as Image)
                                    .Source = ImageSource.FromFile(PageVm.AuditPhotoSource);
                                break;
                        }
                    }
                    break;
            }
        }
    }
}
