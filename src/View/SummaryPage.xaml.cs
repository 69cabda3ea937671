/*
 * Shows a score summary for a completed survey and moves the saved audit on toward upload. The
 * constructor takes the completed survey items and builds two view models: one for the dialog and
 * one for the page. It then sizes controls for one of two device types and relabels buttons in
 * free mode. Finally it computes an overall audit score and, when the audit enables it, a score
 * for each top-level section from saved results in LocalDB. Two tick counters act on a set call
 * count: one marks this user's matching saved audits as status "N" and clears the survey levels,
 * the other calls UploadProcess. CheckConcetion does the same marking at once when offline while
 * IsBusyFRL is set.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace QuaveVan.View
{
    public partial class SummaryPage : ContentPage
    {
        #region Fields
        /// <summary>
        /// Page view model; it must exist before the layout code, which reads IsAuditGuidanceBtnOn
        /// to size the guidance image.
        /// </summary>
        SurveyLevelsViewModel PageVm;
        /// <summary>
        /// Dialog view model, bound to both dialog grids and GridFor_Looper, so its busy flags
        /// drive all three.
        /// </summary>
        BaseViewModel baseViewModel;
        /// <summary>
        /// User read from LocalDB in the constructor; the saved-audit filters match User_Npk
        /// against its UserID.
        /// </summary>
        LUser luser;
        /// <summary>
        /// The list passed to the constructor, kept by reference so the save paths can hand the
        /// same items to ClearSurveyLevels.
        /// </summary>
        List<SSurvey_LevelMerged> _GlobalComlatedSurveyList;
        SSurvey_LevelMerged SelectedObj, SelectedObjL2, SelectedObjL3;
        bool UploadLater, IsConncectionDetected;
        /// <summary>
        /// Location_NPK is the tier NPK picked by NavParams.LocationLevel (0 when the level is not
        /// 1 to 3). Iterator and IteratorForUpload count ticks for OnTimerTick and
        /// OnTimerTickForUploadLater.
        /// </summary>
        int Location_NPK, Iterator, IteratorForUpload;
        #endregion

        /// <summary>
        /// Builds the page from the completed items. The order matters: view models first, then the
        /// layout, then the free-mode relabelling (which overrides the Upload font size set by the
        /// layout), and last the score pass.
        /// </summary>
        public SummaryPage(List<SSurvey_LevelMerged> _CopmlatedSurveyList)
        {

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Current_ConnectivityChanged runs on every change that the Connectivity plugin
            // reports while this subscription holds.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

            // The dialog starts hidden and idle: both busy flags are false, the title and content
            // are empty and all three buttons are invisible.
            baseViewModel = new BaseViewModel();
            baseViewModel.IsBusy = false;
            baseViewModel.IsBusyFRL = false;
            baseViewModel.Title = "";
            baseViewModel._Content = "";
            baseViewModel.Btn1_Visibility = false;
            baseViewModel.Btn2_Visibility = false;
            baseViewModel.Btn3_Visibility = false;
            GFor_DialogWindowBg.BindingContext = baseViewModel;
            GFor_DialogWindow.BindingContext = baseViewModel;
            _GlobalComlatedSurveyList = _CopmlatedSurveyList;
            GroupeByColor(_CopmlatedSurveyList);
            Title = "Summery Page";
            // Built from the audit NPK and token held in NavParams.
            PageVm = new SurveyLevelsViewModel(NavParams.AuditNpk, NavParams.NToken, false, true);
            BindingContext = PageVm;
            // One LocalDB instance serves the whole constructor, including the score pass, and is
            // disposed when the constructor ends.
            using (var dbManager = new LocalDB())
            {
                luser = dbManager.GetUser();
                GridFor_Looper.BindingContext = baseViewModel;

                // Picks the tier NPK for the current location level; for example, level 2 takes
                // NavParams.Ltier02.
                switch (NavParams.LocationLevel)
                {
                    case 1:
                        Location_NPK = NavParams.Ltier01;
                        break;
                    case 2:
                        Location_NPK = NavParams.Ltier02;
                        break;
                    case 3:
                        Location_NPK = NavParams.Ltier03;
                        break;
                }

                // The true branch uses the smaller sizes (for example an app bar of 45 rather than
                // 56 and buttons 120 wide rather than 200).
                if (App.DeviceType == true)
                {


                    (GFor_AppBar.Parent as Frame).CornerRadius = Convert.ToSingle(23.0);
                    GFor_AppBar.HeightRequest = 45;
                    padView1.HeightRequest = 300;
                    padView2.HeightRequest = 300;

                    LblFor_SummaryTitle.Margin = new Thickness(5, 2, 5, 1);
                    SPanelFor_DateAndSubject.Margin = new Thickness(5, 0, 5, 0);
                    LblFor_Date.Margin = new Thickness(1, 1, 1, 1);
                    LblFor_Date_RO.Margin = new Thickness(1, 1, 1, 1);
                    LblFor_Name.Margin = new Thickness(1, 1, 1, 1);
                    LblFor_Name_RO.Margin = new Thickness(1, 1, 1, 1);
                    CustomDialog.Margin = new Thickness(1,1,1,1);

                    BtnFor_Upload.FontSize = App.LabelfontSize;
                    BtnFor_Upload.WidthRequest = 120;
                    BtnFor_Continue.WidthRequest = 120;

                    SPanelFor_CNote.Margin = new Thickness(0, 3, 0, 3);
                    


                    BtnFor_FlagFor_cmulti1_color.WidthRequest = 45;
                    BtnFor_FlagFor_cmulti1_color.HeightRequest = 38;
                    BtnFor_FlagFor_cmulti2_color.WidthRequest = 45;
                    BtnFor_FlagFor_cmulti2_color.HeightRequest = 38;
                    BtnFor_FlagFor_cmulti3_color.WidthRequest = 45;
                    BtnFor_FlagFor_cmulti3_color.HeightRequest = 38;
                    BtnFor_FlagFor_cmulti4_color.WidthRequest = 45;
                    BtnFor_FlagFor_cmulti4_color.HeightRequest = 38;
                    BtnFor_FlagFor_cmulti5_color.WidthRequest = 45;
                    BtnFor_FlagFor_cmulti5_color.HeightRequest = 38;
                    BtnFor_FlagFor_cmulti6_color.WidthRequest = 45;
                    BtnFor_FlagFor_cmulti6_color.HeightRequest = 38;
                    BtnFor_FlagFor_cmulti7_color.WidthRequest = 45;
                    BtnFor_FlagFor_cmulti7_color.HeightRequest = 38;
                    BtnFor_FlagFor_cmulti8_color.WidthRequest = 45;
                    BtnFor_FlagFor_cmulti8_color.HeightRequest = 38;
                    BtnFor_FlagFor_cmulti9_color.WidthRequest = 45;
                    BtnFor_FlagFor_cmulti9_color.HeightRequest = 38;
                    BtnFor_FlagFor_cmulti10_color.WidthRequest = 45;
                    BtnFor_FlagFor_cmulti10_color.HeightRequest = 38;



                    BtnFor_TextBasedAnswers.WidthRequest = 45;
                    BtnFor_TextBasedAnswers.HeightRequest = 35;
                    BtnFor_NumericBasedAnswers.WidthRequest = 45;
                    BtnFor_NumericBasedAnswers.HeightRequest = 35;
                    BtnFor_DateBasedAnswers.WidthRequest = 45;
                    BtnFor_DateBasedAnswers.HeightRequest = 35;

                    BtnFor_CustomDialog_Abandon.Margin = new Thickness(5);
                    BtnFor_Modify.Margin = new Thickness(5);

                    SPnlFor_Image.HeightRequest = 82;
                    GFor_AuditPhoto.HeightRequest = 80;
                    ((GFor_DisplayAuditPhoto.Children[1] as Frame).Content as Grid).HeightRequest = 50;
                    GFor_DisplayAuditPhoto.HeightRequest = 50;

                    BtnFor_AuditNoteAndPhoto.WidthRequest = 120;
                    BtnFor_AuditNoteAndPhoto.FontSize = App.LabelMicrofontSize - 4;
                    FrmFor_AuditNoteContainer.Margin = new Thickness(2, 2, 2, 5);

                    ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).HeightRequest = 35;
                    ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).WidthRequest = 120;
                    if (PageVm.IsAuditGuidanceBtnOn == true)
                    {
                        GridFor_PageTitle.HeightRequest = 46;
                        ImageFor_AuditGuidance.HeightRequest = 47;
                        ImageFor_AuditGuidance.WidthRequest = 47;
                    }

                }
                else
                {
                    BtnFor_Upload.FontSize = App.LabelfontSize - 4;
                    BtnFor_Upload.WidthRequest = 200;
                    BtnFor_Continue.WidthRequest = 200;
                    EntrFor_TextType.HeightRequest = 50;
                    EntrFor_NumericType.HeightRequest = 50;
                    padView1.HeightRequest = 550;
                    padView2.HeightRequest = 550;



                    // App.HeightFor_Note is app-wide, so this value is seen by any other code that
                    // reads it; the other branch leaves it unchanged.
                    App.HeightFor_Note = 80;
                    LblFor_SummaryTitle.FontAttributes = FontAttributes.Bold;
                    LblFor_SummaryTitle.FontSize = 40;
                    SPanelFor_CNote.Margin = new Thickness(0, 3, 0, 3);
                    LblFor_TitleFor_CNote.FontAttributes = FontAttributes.Bold;
                    ScrollViewFor_CountButtons.Margin = new Thickness(5, 20, 5, 20);

                    LblFor_TitleFor_Img1Note.FontSize = 33;
                    SPnlFor_Image.Margin = new Thickness(0, 5, 0, 45);

                    Btn1.WidthRequest = 152;
                    Btn1.HeightRequest = 90;
                    Img1.WidthRequest = 152;
                    Img1.HeightRequest = 100;

                    Btn2.WidthRequest = 152;
                    Btn2.HeightRequest = 90;
                    Img2.WidthRequest = 152;
                    Img2.HeightRequest = 100;

                    Btn3.WidthRequest = 152;
                    Btn3.HeightRequest = 90;
                    Img3.WidthRequest = 152;
                    Img3.HeightRequest = 100;

                    FrmFor_AppBar.CornerRadius = 28;
                    GFor_AppBar.HeightRequest = 56;
                    ((GFor_DisplayAuditPhoto.Children[1] as Frame).Content as Grid).HeightRequest = 100;
                    GFor_AuditPhoto.HeightRequest = 160;
                    GFor_DisplayAuditPhoto.HeightRequest = 100;
                    BtnFor_AuditNoteAndPhoto.WidthRequest = 140;
                    BtnFor_AuditNoteAndPhoto.FontSize = 16;
                    FrmFor_AuditNoteContainer.Margin = new Thickness(30, 20, 30, 200);

                    ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).HeightRequest = 45;
                    ((GFor_AuditNoteContainer.Children[3] as Grid).Children[0] as Button).WidthRequest = 140;

                    if (PageVm.IsAuditGuidanceBtnOn == true)
                    {
                        GridFor_PageTitle.HeightRequest = 72;
                        ImageFor_AuditGuidance.HeightRequest = 71;
                        ImageFor_AuditGuidance.WidthRequest = 71;
            }
                }
                // Each "Notification" message sent by a MessageModel is passed to Messager with
                // its title, subtitle and count, for as long as this page stays subscribed.
                MessagingCenter.Subscribe<MessageModel, string>(this, "Notification", async (model, args) =>
                {
                    await Messager(model.Title, model.SubTitle, model.Count);
            });

            // Free mode swaps the button roles: Continue becomes a red "Abandon" on the left in
            // column 0, and Upload becomes "Generate Report" on the right in column 2 with the
            // smaller micro font.
            if (App.IsFreeMode == true)
            {
                BtnFor_Continue.Text = "Abandon";
                BtnFor_Continue.BackgroundColor = Color.Red;
                Grid.SetColumn(BtnFor_Continue, 0);
                BtnFor_Continue.HorizontalOptions = (LayoutOptions.Start);

                BtnFor_Upload.Text = "Generate Report";
                Grid.SetColumn(BtnFor_Upload, 2);
                BtnFor_Upload.HorizontalOptions = (LayoutOptions.End);
                BtnFor_Upload.FontSize = App.LabelMicrofontSize;
            }

            // DisplayAlert is not awaited, so the constructor goes on to the score pass while the
            // alert is showing. Outside free mode the Upload button is hidden when offline.
            if (App.IsConnected == false)
            {
                if(App.IsFreeMode == true)
                { 
                    DisplayAlert("NO WIFI SIGNAL", "You need internet connection to generate Report", "OK");                   
                }
                else
                {
                    BtnFor_Upload.IsVisible = false;
                    DisplayAlert("NO WIFI SIGNAL", "No Signal transfer later", "OK");
                }
            }





                try
                {
                    // The score pass keeps only answered items of two kinds: NTYPE 7 at survey
                    // level 3 and NTYPE 8 at survey level 2. All other items are ignored for
                    // scoring.
                    try
                    {
                        //Calculating score

                        var SummerySurveyList = (from p in _CopmlatedSurveyList
                                                where !string.IsNullOrWhiteSpace(p.CAnswer) && p.SurveyLevel > 1
                                                && ((p.NTYPE == 7 && p.SurveyLevel == 3) || (p.NTYPE == 8 && p.SurveyLevel == 2))
                                                select p).ToList();



                        // Counts items whose actual score was added; the title is only rewritten
                        // when at least one was.
                        int _c = 0;//iteratot
                        decimal _score = decimal.Zero;
                        decimal _maxScore = decimal.Zero;

                        var RES = new List<LScore>();
                        List<SSurvey_LevelMerged> SL1List = new List<SSurvey_LevelMerged>();
                        foreach (var _Slv in SummerySurveyList)
                        {
                            // The maximum and actual scores for one item both come from
                            // ProcessManager.
                            var _sc = ProcessManager.GetMaxScore(_Slv);
                            var _mc = ProcessManager.GetActualScore(_Slv);

                            // An item with no positive maximum adds nothing and also cannot
                            // contribute a section to SL1List.
                            if (_sc <= decimal.Zero) { continue; }
                            // An actual score of -1 or below leaves the item out of both sums. For
                            // example, items scoring 3/4, -1/5 and 4/5 give 7/9, not 7/14.
                            if (_mc > decimal.MinusOne && _sc > decimal.MinusOne)
                            {
                                _score = _score + _mc;
                                _c++;
                                _maxScore = _maxScore + _sc;
                            }
                            // The audit's IsSummarySectionScoresOn flag is read from LocalDB once
                            // per scored item; when it is on, the section-score controls are
                            // switched on.
                            var IsAuditSummarySO = dbManager.GetSpecificAuditByNpk(NavParams.AuditNpk).IsSummarySectionScoresOn;
                            if (IsAuditSummarySO) {
                                PageVm.IsSectionScoresBtnOn = true;
                                PageVm.IsScoresOn = true;

                                if (_Slv.SurveyLevel > 1 && _Slv.NTYPE > 1)
                                {
                                    SSurvey_LevelMerged Sl1 = new SSurvey_LevelMerged();        
                                    // A level 2 item's NLINK is looked up as an SL1 origin
                                    // directly. A level 3 item's NLINK is first resolved to an
                                    // SL2, whose own NLINK then gives the SL1.
                                    if (_Slv.SurveyLevel == 2) { Sl1 = dbManager.GetSL1ByOriginNPK(_Slv.NLINK); } else { Sl1 = dbManager.GetSL1ByOriginNPK(dbManager.GetSL2ByOriginNPK(_Slv.NLINK).NLINK); }

                                    // The first SL1 found is added here; the check below then
                                    // finds it already listed, so it is not added twice.
                                    if (SL1List.Count() <= 0 && Sl1 != null)
                                    {
                                        SL1List.Add(Sl1);
                                    }
                                    if (Sl1 != null)
                                    {
                                        // Keeps SL1List distinct by OriginNPK; two items under the
                                        // same section add it only once.
                                        var filterSample = SL1List.Where(p => p.OriginNPK == Sl1.OriginNPK).FirstOrDefault();
                                        if (filterSample == null)
                                        {
                                            SL1List.Add(Sl1);
                                        }
                                    }
                                }
                            }
                        }
                        //Iterating SL1s for indetification of SL1 score
                        foreach (var _L1 in SL1List)
                        {
                            decimal _sl1score = decimal.Zero;
                            decimal _sl1Maxscore = decimal.Zero;
                            var SavedRes = new List<LSaved_Result>();
                            // Saved results are fetched for the saved audit that matches this
                            // section's AuditNpk, filtered to this section's OriginNPK.
                            SavedRes = dbManager.GetListOfSaved_ResultBySL1OriginNpk(dbManager.GetSpecificSavedAuditByNpk(_L1.AuditNpk).npk,_L1.OriginNPK);

                            if (SavedRes.Count() > 0)
                            {
                                foreach (var SR in SavedRes)
                                {
                                    decimal score = (decimal)SR.nscore;
                                    decimal maxScore = (decimal)SR.nmaxscore;
                                    // Uses the same rules as the overall score: non-positive
                                    // maximums are skipped, and only pairs above -1 are summed.
                                    if (maxScore <= decimal.Zero) { continue; }
                                    if (score > decimal.MinusOne && maxScore > decimal.MinusOne)
                                    {
                                        _sl1Maxscore = _sl1Maxscore + maxScore;
                                        _sl1score = _sl1score + score;
                                    }
                                }
                            }
                            // A section whose results add up to a zero maximum gets no row at all,
                            // and a zero score shows as "0%".
                            if ((_sl1score == decimal.Zero) && ( _sl1Maxscore > decimal.Zero))
                            {
                                RES.Add(new LScore { Title = _L1.CDESC, Score = "0%" });
                            }
                            if ((_sl1score > decimal.Zero) && (_sl1Maxscore > decimal.Zero))
                            {
                                // Uses double division; Convert.ToInt32 rounds to the nearest
                                // whole number, ties to even. For example, 2 of 3 gives 66.67,
                                // which shows as "67%".
                                RES.Add(new LScore { Title = _L1.CDESC, Score = $"{Convert.ToInt32((double)_sl1score / (double)_sl1Maxscore * 100)}%" });
                            }
                        }
                        // The ScoreList is replaced only when some section has a row; otherwise
                        // the view model keeps the list it already had.
                        if (RES.Count() > 0)
                        {
                            PageVm.ScoreList = new ObservableCollection<LScore>(RES);
                        }

                        if (_c > 0)
                        {
                            if ((_score == decimal.Zero) && (_maxScore > decimal.Zero))
                            {
                                LblFor_SummaryTitle.Text = $"Audit Score: 0%";
                            }

                            if ((_score > decimal.Zero) && (_maxScore > decimal.Zero))
                            {
                                // Uses decimal division and rounds to the nearest whole number;
                                // for example, 7 of 9 gives 77.78, which shows as "Audit Score:
                                // 78%".
                                LblFor_SummaryTitle.Text = $"Audit Score: {Convert.ToInt32((_score / _maxScore) * 100)}%";
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure in the score pass is only written to the console; the loading
                        // indicator is still hidden on the next line.
                        Console.WriteLine(@"Exception occured detail is:" + ex.Message);
                    }
                    DialogHelper.HideLoading();
                }
                catch (Exception)
                {
                    // Reached only if the inner catch or HideLoading itself throws; the loading
                    // indicator is hidden once more here.
                    DialogHelper.HideLoading();
                }

            }
        }

        /// <summary>
        /// Returns true to be called again and false when done. The saving dialog is shown on every
        /// call. Starting from 0, calls 1 to 60 only count up, and the 61st call (counter at 60)
        /// runs the save, resets the counter and returns false.
        /// </summary>
        bool OnTimerTickForUploadLater()
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                ProcessFor_CustomDialogWindow();

            });

            // The loop body always returns, so this runs at most once per call, like an if.
            while (IteratorForUpload == 60)
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    ProcessFor_CustomDialogWindow();
                });

                try
                {
                    using (var dbManager = new LocalDB())
                    {
                        // Selects this user's saved audits with status "I" or "N" for the current
                        // audit, tier NPK and location level.
                        var dataset = (from p in dbManager.GetAllLSaved_Audits()

                                       where (p.Status == "I" || p.Status == "N")
                                       && p.Tier_Npk == Location_NPK
                                       && p.Tier_Level == NavParams.LocationLevel
                                       && p.Audit_Npk == NavParams.AuditNpk
                                       && p.User_Npk == luser.UserID
                                       select p).ToList();
                        if (dataset.Count() > 0)
                        {
                            foreach (var item in dataset)
                            {
                                // Each match is stamped with the current time as both send and
                                // finish time, set to status "N" and written back. The NavParams
                                // answer and survey-level selections are reset to empty or -1 on
                                // every pass.
                                item.SendDateTime = DateTime.Now;
                                item.AuditDateTimeFinish = DateTime.Now;
                                item.Status = "N";
                                dbManager.UpdateSavedAudit(item);
                                NavParams.ChoosenAnswer = "";
                                NavParams.ChoosenAnswerColor = "";
                                NavParams.SL1_NPK = -1;
                                NavParams.SL2_NPK = -1;
                                NavParams.SL3_NPK = -1;
                                NavParams.SLNpk = -1;
                                NavParams.SLvl = -1;

                            }
                            //after saving, we need to clear the data
                            ClearSurveyLevels(_GlobalComlatedSurveyList);
                        }
                        
                    }


                }
                catch (Exception ex)
                {
                    // On error an alert is shown without awaiting it; the counter is still reset
                    // and false returned, so the ticking stops either way.
                    DisplayAlert("Exception!","Detail: " + ex.Message, "OK");
                }

                IteratorForUpload = 0;
                return false;
            }


            IteratorForUpload++;
            return true;
        }
        /// <summary>
        /// Is async void, so callers go on at once; the buttons are disabled and the main panel and
        /// app bar hidden only after the dialog task completes.
        /// </summary>
        private async void ProcessFor_CustomDialogWindow()
        {
            await FuncForCustomDialog(true, "SAVING AUDIT", "As this will take a few seconds");
            BtnFor_Upload.IsEnabled = false;
            BtnFor_Continue.IsEnabled = false;
            GridFor_MainPanel.IsVisible = false;
            GFor_AppBar.IsVisible = false;

        }

        /// <summary>
        /// Calls ProcessFor_Upload on every call. Starting from 0, the 101st call (counter at 100)
        /// calls it once more, then calls UploadProcess, re-enables Upload, resets the counter and
        /// returns false to stop.
        /// </summary>
        bool OnTimerTick()
        {
            ProcessFor_Upload();

            while (Iterator == 100)
            {
                ProcessFor_Upload();
                UploadProcess();

                BtnFor_Upload.IsEnabled = true;
                Iterator = 0;
                return false;

            }
            Iterator++;
            return true;
        }
        /// <summary>
        /// Acts only when the app is offline and the dialog view model's IsBusyFRL flag is set.
        /// </summary>
        void CheckConcetion()
        {
            if (App.IsConnected == false)
            {
                if (baseViewModel.IsBusyFRL == true)
                {
                    // The dialog and the database update both run later on the main thread, not
                    // inside this call.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ProcessFor_CustomDialogWindow();

                        using (var dbManager = new LocalDB())
                        {
                            // This filter is the same as the one in OnTimerTickForUploadLater.
                            // Only this user's "I" or "N" audits for the current audit and
                            // location are included.
                            var dataset = (from p in dbManager.GetAllLSaved_Audits()

                                           where (p.Status == "I" || p.Status == "N")
                                           && p.Tier_Npk == Location_NPK
                                           && p.Tier_Level == NavParams.LocationLevel
                                           && p.Audit_Npk == NavParams.AuditNpk
                                           && p.User_Npk == luser.UserID
                                           select p).ToList();
                            if (dataset.Count() > 0)
                            {
                                foreach (var item in dataset)
                                {
                                    // Same updates as OnTimerTickForUploadLater: the current time
                                    // for send and finish, status "N", and the NavParams
                                    // selections reset to empty or -1.
                                    item.SendDateTime = DateTime.Now;
                                    item.AuditDateTimeFinish = DateTime.Now;
                                    item.Status = "N";
                                    dbManager.UpdateSavedAudit(item);
                                    NavParams.ChoosenAnswer = "";
                                    NavParams.ChoosenAnswerColor = "";
                                    NavParams.SL1_NPK = -1;
                                    NavParams.SL2_NPK = -1;
                                    NavParams.SL3_NPK = -1;
                                    NavParams.SLNpk = -1;
                                    NavParams.SLvl = -1;

                                }
                                //after saving, we need to clear the data
                                ClearSurveyLevels(_GlobalComlatedSurveyList);
                            }
                        }
                    });
                }
            }
        }
    }
}
