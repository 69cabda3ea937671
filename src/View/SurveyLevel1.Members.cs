/*
 * Holds the page state and helper steps of the survey question page. These include lookups of the
 * audit, its survey levels and resource strings in LocalDB, navigation to the summary, actions and
 * list pages, and resetting and saving the answer dialog. Questions live in
 * PageVm.SurveyLevelsList, where a level-2 row points to its level-1 parent through NLINK matched
 * against the parent's OriginNPK, so answering a child recolours its parent from the same list.
 * Each change is written through a LocalDB opened per call and then copied onto every list row
 * sharing the same OriginNPK. The dialog must be bound to a question before
 * LookupBackgroundColor_Default runs, since it reads CustomDialog.BindingContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms;

namespace QuaveVan.View
{
    /// <summary>
    /// The fields and methods the other parts of this page call but none of them holds
    /// (SurveyLevel1.AnswerPromptFlows.cs is another program's file; the members of it this page calls are here).
    /// </summary>
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// Consecutive numbering gives SL2 the value 2 and SL3 the value 3.
        /// </summary>
        enum SurveyLevels { SL1 = 1, SL2, SL3 }
        /// <summary>The photo-taking question type: 7 at level 2, 6 at level 3.</summary>
        enum QTypes { Q6_PHOTO_TAKING_TYPE = 6, Q7_PHOTO_TAKING_TYPE = 7 }

        LUser luser;
        /// <summary>
        /// Photo paths, notes and names kept as strings; LookupBackgroundColor_Default empties all
        /// three.
        /// </summary>
        string _photoPaths, _photoNotes, _photoNames;
        /// <summary>
        /// Base64 text of up to three photos, also emptied when the dialog is reset.
        /// </summary>
        string Base64For_Img1, Base64For_Img2, Base64For_Img3;
        string P1Photo, P1Name, P1Note, P2Photo, P2Name, P2Note, P3Photo, P3Name, P3Note;
        bool IsPhotoDrawEnable, TimerStarted, WaitUntill, ExpandControl, ShouldWeKillProcess;
        int Iterator, SavedAuditNpk, Selected_Servey_Levell_1_NPK, Selected_Servey_Levell_2_NPK;
        LAudits_Risk_Severity SelectedSeverityObj;
        LAudits_Risk_Likelihood SelectedLikelihoodObj;
        SelectableData<LResponsiblePerson> SelectedObjFor_RPerson;
        List<SelectableData<LResponsiblePerson>> MSelectRPersonlist;

        /// <summary>
        /// If the device clock was set back after this user's unfinished save of the audit at this
        /// location began, that save is removed; then the page is built for the audit.
        /// </summary>
        public void CheckAppSetting(int? npk, int? nToken)
        {
            using (var db = new LocalDB())
            {
                // Picks unfinished ("I") saves for this location, level, audit and user whose
                // start time lies after now, which can only be so when the clock was moved back;
                // the ToList copy lets records be deleted while looping.
                foreach (var item in db.GetAllLSaved_Audits().Where(p => p.Tier_Npk == Location_NPK && p.Tier_Level == NavParams.LocationLevel && p.Audit_Npk == npk && p.User_Npk == luser?.UserID && p.Status == "I" && p.AuditDateTimeStart > DateTime.Now).ToList())
                {
                    // Pre/post entries and saved results are removed by the save's npk before the
                    // save record itself.
                    Delete_PrePosts(item.npk);
                    Delete_SavedResults(item.npk);
                    db.DeleteSpecificLSaved_Audit(item);
                }
            }
            // Runs after the database is disposed; a null npk is passed as 0.
            ReInitWhenAllAreDone(npk ?? 0, "CheckAppSetting");
        }

        /// <summary>
        /// Pauses the audit: saves it as "I", resets the answers on the device and goes back to the list.
        /// </summary>
        async void MethodFor_ReturnToLater()
        {
            // Saving comes first so the answers are stored before Defaulter resets them on the
            // device.
            SaveForReturnToItLater();
            await ProcessManager.Defaulter("Return to it Later");
            NavParams.ClearSavedNavParams();
            // The cast to Page gives both branches of the conditional one type; event mode returns
            // to EventPage, otherwise to AuditPage.
            Application.Current.MainPage = App.IsEventModeOn ? (Page)new EventPage() : new AuditPage();
        }

        /// <summary>
        /// The summary receives only rows coloured App.Color001, that is, answered ones, ordered by
        /// Index.
        /// </summary>
        void NavToSummeryPage() => Application.Current.MainPage = new SummaryPage(GetExpanded_SurveyLevels().Where(p => p.CColor == App.Color001).ToList());

        void NavTo_ActionsPage() => Application.Current.MainPage = new ActionPage("Question Page", "");

        void CheckConcetion() => ProcessManager.CheckConnection();

        string GetAuditByNPK()
        {
            // Gives an empty string when no audit has the current AuditNpk.
            using (var db = new LocalDB())
                return db.GetSpecificAuditByNpk(NavParams.AuditNpk)?.CDESC ?? "";
        }

        string GetResx(string _ref)
        {
            // "..." comes back only when the lookup throws; when no entry has this Ref,
            // FirstOrDefault yields null instead.
            string Result = "...";
            try
            {
                Result = resxViewModel.ResxList.Where(p => p.Ref == _ref).Select(p => p.Content).FirstOrDefault();
            }
            catch (Exception) { return Result; }
            return Result;
        }

        public IEnumerable<SSurvey_LevelMerged> GetExpanded_SurveyLevels()
        {
            using (var db = new LocalDB())
                return db.GetAllSurvey_LevelsByAuditNpk(NavParams.AuditNpk).OrderBy(p => p.Index);
        }

        /// <summary>
        /// Opens the level-1 section NavParams.SL1_NPK: its level-2 questions join the list.
        /// </summary>
        async Task GetSL2ByNpk()
        {
            using (var ctx = new LocalDB())
            {
                // Keeping only level-1 rows drops the questions of any section opened before, so
                // one section's level-2 rows show at a time.
                var Surveylevel_List = PageVm.SurveyLevelsList.Where(p => p.SurveyLevel == 1).ToList();
                Surveylevel_List.AddRange(ctx.GetAllSurvey_Level2ByNpk(NavParams.AuditNpk, NavParams.SL1_NPK));
                // A new collection replaces the old one, and the binding context is set again so
                // the list shows it; sorting by Index decides where the added rows sit among the
                // level-1 rows.
                PageVm.SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(Surveylevel_List.OrderBy(x => x.Index));
                BindingContext = PageVm;
            }
        }

        /// <summary>
        /// Scrolls to the level-1 row NavParams.SL1_NPK and opens it; false when it is not in the list.
        /// </summary>
        bool MethodForScrollToSL1ThanExpand()
        {
            // Looks in the list's current items, so a section missing from what is shown returns
            // false without scrolling.
            var SL1AsParent = listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().Where(P => P.OriginNPK == NavParams.SL1_NPK && P.SurveyLevel == 1).FirstOrDefault();
            if (SL1AsParent == null)
                return false;
            listViewFor_Slevels.ScrollTo(SL1AsParent, ScrollToPosition.MakeVisible, false);
            // Rows with LPROMPT go through the Yes-button flow, others through the tap flow; both
            // are told the call came from the action or summary page.
            if (SL1AsParent.LPROMPT)
                YesButtonClickedAsync(SL1AsParent, "FromActionOrSummery");
            else
                ListViewFor_Slevels_TappedAsync(SL1AsParent, "FromActionOrSummery");
            return true;
        }

        /// <summary>
        /// bool.TryParse ignores case and surrounding spaces, so " TRUE " gives true; null, "no" or
        /// "false" give false.
        /// </summary>
        bool BParsed(string cpassed) => bool.TryParse(cpassed, out bool bParsed) && bParsed;

        /// <summary>
        /// A new array on each read; position i matches the entry, clear button and choice arrays
        /// built in LookupBackgroundColor_Default.
        /// </summary>
        StackLayout[] LookupPanels => new[] { SPanelFor_LookupEntry1, SPanelFor_LookupEntry2, SPanelFor_LookupEntry3, SPanelFor_LookupEntry4, SPanelFor_LookupEntry5, SPanelFor_LookupEntry6, SPanelFor_LookupEntry7, SPanelFor_LookupEntry8, SPanelFor_LookupEntry9, SPanelFor_LookupEntry10 };

        void HideAswerButtons()
        {
            foreach (var panel in LookupPanels)
                panel.IsVisible = false;
        }

        /// <summary>
        /// Resets the answer dialog for the question bound to CustomDialog and shows only the
        /// choices and the input panel of its type (text 4/3, numeric 5/4, date 6/5, none 8/7 at
        /// level 2/3, multi-select 9).
        /// </summary>
        public void LookupBackgroundColor_Default()
        {
            // s is used without a null check below, so the dialog must be bound to a question.
            var s = CustomDialog.BindingContext as SSurvey_LevelMerged;

            EntrFor_Answer.Text = string.Empty;
            EntryFor_CNote.Text = string.Empty;
            LblFor_NotifyFor_TextType.IsVisible = false;
            LblFor_NotifyFor_NumericType.IsVisible = false;
            // "#F2FAAA" is the default choice colour and also the fallback for a choice with no
            // colour.
            NavParams.ChoosenAnswerColor = "#F2FAAA";
            SPanelFor_CNote.IsVisible = false;
            BtnFor_CustomDialog_Save.IsVisible = false;

            var panels = LookupPanels;
            var entries = new[] { LookupEntry1, LookupEntry2, LookupEntry3, LookupEntry4, LookupEntry5, LookupEntry6, LookupEntry7, LookupEntry8, LookupEntry9, LookupEntry10 };
            var clears = new[] { BtnFor_Clear1, BtnFor_Clear2, BtnFor_Clear3, BtnFor_Clear4, BtnFor_Clear5, BtnFor_Clear6, BtnFor_Clear7, BtnFor_Clear8, BtnFor_Clear9, BtnFor_Clear10 };
            var ons = new[] { s.lmulti1_anson, s.lmulti2_anson, s.lmulti3_anson, s.lmulti4_anson, s.lmulti5_anson, s.lmulti6_anson, s.lmulti7_anson, s.lmulti8_anson, s.lmulti9_anson, s.lmulti10_anson };
            var texts = new[] { s.CMULTI1, s.CMULTI2, s.CMULTI3, s.CMULTI4, s.CMULTI5, s.CMULTI6, s.CMULTI7, s.CMULTI8, s.CMULTI9, s.CMULTI10 };
            var colors = new[] { s.cmulti1_color, s.cmulti2_color, s.cmulti3_color, s.cmulti4_color, s.cmulti5_color, s.cmulti6_color, s.cmulti7_color, s.cmulti8_color, s.cmulti9_color, s.cmulti10_color };
            // Example: with lmulti3_anson true but CMULTI3 "  ", panel 3 is hidden and its entry
            // text set to ""; a null cmulti3_color falls back to "#F2FAAA".
            for (int i = 0; i < 10; i++)
            {
                clears[i].IsVisible = false;
                panels[i].IsVisible = ons[i] == true && !string.IsNullOrWhiteSpace(texts[i]);
                entries[i].Text = panels[i].IsVisible ? texts[i] : "";
                entries[i].BackgroundColor = Color.FromHex(colors[i] ?? "#F2FAAA");
            }

            BtnFor_TextClear.IsVisible = false;
            BtnFor_TextType.Text = "";
            BtnFor_NumericClear.IsVisible = false;
            EntrFor_NumericType.Text = "";
            BtnFor_SelectedDate.Text = "";
            SPanelFor_AnsweredDate.IsVisible = false;
            DPickerForQuestion.IsVisible = false;
            DPickerForQuestion.Date = DateTime.Now;
            BtnFor_SelectedMultiSelectList.Text = "Click here to Select";
            SPanelFor_AnsweredMultiSelectList.IsVisible = false;
            SPnlFor_MultiSelectListView.IsVisible = false;
            BtnFor_SelectedRiskMatrix.Text = "Click here to Select";
            SPanelFor_AnsweredRiskMatrix.IsVisible = false;
            PageVm.IsRiskMatrixOn = false;

            // Type codes shift by level; for example NTYPE 5 opens the numeric panel at level 2
            // but the date panel at level 3, while 9 means multi-select at both.
            int type = Convert.ToInt32(s.NTYPE);
            bool l2 = s.SurveyLevel == 2;
            if (type == 9) { SPanelFor_AnsweredMultiSelectList.IsVisible = true; HideAswerButtons(); }
            else if (type == (l2 ? 4 : 3)) { SPanelFor_TextTypeAnswer.IsVisible = true; HideAswerButtons(); }
            else if (type == (l2 ? 5 : 4)) { SPanelFor_NumericTypeAnswer.IsVisible = true; HideAswerButtons(); }
            else if (type == (l2 ? 6 : 5)) { SPanelFor_DateTypeAnswer.IsVisible = true; HideAswerButtons(); }
            else if (type == (l2 ? 8 : 7))
            {
                // The no-input type hides the photo image and buttons and every answer panel, but
                // leaves the lookup choices as the loop set them.
                SPnlFor_Image.IsVisible = SPnlFor_Btn1.IsVisible = SPnlFor_Btn2.IsVisible = SPnlFor_Btn3.IsVisible = false;
                SPanelFor_TextTypeAnswer.IsVisible = SPanelFor_NumericTypeAnswer.IsVisible = SPanelFor_DateTypeAnswer.IsVisible = SPanelFor_AnsweredMultiSelectList.IsVisible = false;
            }

            // Photo data is cleared so the next question starts without the previous one's photos.
            _photoPaths = "";
            _photoNotes = "";
            _photoNames = "";
            Base64For_Img1 = "";
            Base64For_Img2 = "";
            Base64For_Img3 = "";
        }

        /// <summary>
        /// Marks a level-2 question answered, in the database and in the list, then recolours its
        /// section: partial while a sibling is unanswered, done otherwise.
        /// </summary>
        void QuickUpdateForSL2(SSurvey_LevelMerged Obj)
        {
            using (LocalDB _LocalDB = new LocalDB())
            {
                // App.Color001 marks an answered question; the summary and parent checks rely on
                // it.
                Obj.CColor = App.Color001;
                Obj.CNote = "";
                Obj.CAnsverShowHide = true;
                Obj.CNoteShowHide = false;
                Obj.FlagForBlack = false;
                Obj.FlagForRed = false;
                Obj.FlagFor_CChoosenColor = true;
                Obj.lOKOn = false;
                _LocalDB.UpdateSurvey_Levels(Obj);

                // Select with ToList runs only for its side effects, giving every row with this
                // OriginNPK the same answered values.
                PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Obj.OriginNPK).Select(p =>
                {
                    p.CChoosenColor = Obj.CChoosenColor;
                    p.FlagFor_CChoosenColor = true;
                    p.CColor = App.Color001;
                    p.CNote = "";
                    p.CAnswer = Obj.CAnswer;
                    p.CAnsverShowHide = true;
                    p.CNoteShowHide = false;
                    p.FlagForBlack = false;
                    p.FlagForRed = false;
                    p.CPhotoShowHide = false;
                    p.lOKOn = false;
                    return p;
                }).ToList();

                listViewFor_Slevels.SelectedItem = null;
                SelectedObj = null;

                // Removing and reinserting at the same index makes the collection raise change
                // events so the row is redrawn; Obj must be an item of the list, or IndexOf gives
                // -1 and Insert throws.
                var index = PageVm.SurveyLevelsList.IndexOf(Obj);
                PageVm.SurveyLevelsList.Remove(Obj);
                PageVm.SurveyLevelsList.Insert(index, Obj);

                // The parent is the row whose OriginNPK equals the child's NLINK; it is used
                // without a null check, so it must be in the list.
                var D = PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Obj.NLINK).FirstOrDefault();
                // Example: if one sibling level-2 row is still "White", the parent gets
                // App.Color002 (partly done); with none left it gets App.Color001 and IsCompleted.
                if (PageVm.SurveyLevelsList.Any(p => p.NLINK == Obj.NLINK && p.SurveyLevel == 2 && p.CColor == "White"))
                {
                    D.CColor = App.Color002;
                    PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Obj.NLINK).Select(p => { p.CColor = App.Color002; return p; }).ToList();
                }
                else
                {
                    D.CColor = App.Color001;
                    D.IsCompleted = true;
                    PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Obj.NLINK).Select(p => { p.CColor = App.Color001; p.IsCompleted = true; return p; }).ToList();
                }
                // Only this parent object is saved; the other list copies are changed in memory.
                _LocalDB.UpdateSurvey_Levels(D);

                CheckIfAllComplated();
            }
        }

        /// <summary>
        /// A "not applicable" choice: closes the dialog and saves the question as answered at its level.
        /// </summary>
        void NotApplicableChecker(SSurvey_LevelMerged _question)
        {
            NavParams.ChoosenAnswer = EntrFor_Answer.Text;
            baseViewModel.IsBusyFRL = false;
            listViewFor_Slevels.IsVisible = true;
            CustomDialog.IsVisible = false;

            // SelectedObj must be set by the tap that opened the dialog.
            SelectedObj.FlagFor_CChoosenColor = true;
            // The level comes from the dialog's bound question, but SelectedObj is what gets
            // saved; for any other level nothing is saved and the selection stays.
            switch ((CustomDialog.BindingContext as SSurvey_LevelMerged).SurveyLevel)
            {
                case 2:
                    UpdateLSurvey_Level2(SelectedObj, App.Color001);
                    SelectedObj = null;
                    listViewFor_Slevels.SelectedItem = null;
                    break;
                case 3:
                    UpdateLSurvey_Level3(SelectedObj, App.Color001);
                    SelectedObj = null;
                    listViewFor_Slevels.SelectedItem = null;
                    break;
            }

            CheckIfAllComplated();
            // Runs while the dialog is still bound, since the reset reads its question.
            LookupBackgroundColor_Default();
            ImgFor_Back.IsVisible = true;
            BtnFor_CustomDialog_Abandon.IsVisible = false;
            BtnFor_CustomDialog_Save.IsVisible = false;
            // Scrolls back to the question so it stays in view once the dialog is gone.
            listViewFor_Slevels.ScrollTo(_question, ScrollToPosition.MakeVisible, false);
        }
    }
}
