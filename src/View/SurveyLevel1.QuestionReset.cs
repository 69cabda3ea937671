/*
 * Clears an answered survey question, rolls its parent rows back to an unfinished state, opens an
 * existing action for a question, or hands the chosen answer to the action page.
 * ClearSelectedAnswerAsync takes the row bound to CustomDialog, blanks its answer, note and photo
 * fields, and saves it through LocalDB. It then mirrors the reset into PageVm.SurveyLevelsList,
 * recolours and saves the parent rows, and recalculates the total score. GotoExistingAction and
 * HelperToNavigateToActionPage pass state to the next page through static NavParams fields, which
 * they set before replacing App.Current.MainPage.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Plugin.DeviceInfo;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static QuaveVan.Model.NavParams;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// Runs synchronously despite its name. Any exception inside is logged by its message and
        /// not rethrown, so callers never see a failure.
        /// </summary>
        public void ClearSelectedAnswerAsync()
        {
            try
            {
                using (LocalDB context = new LocalDB())
                {
                    // If the dialog's binding context is not an SSurvey_LevelMerged, Bctx is null
                    // and all database work is skipped. The score recalculation,
                    // CheckIfAllComplated and ClearImages still run after the using block.
                    var Bctx = CustomDialog.BindingContext as SSurvey_LevelMerged;
                    if (Bctx != null)
                    {
                        Bctx.CAnswer = "";
                        // lOKOn is restored by passing the string form of TemplOKOn to BParsed. A
                        // null TemplOKOn makes ToString throw, and the catch block logs it.
                        Bctx.lOKOn = BParsed(Bctx.TemplOKOn.ToString());
                        Bctx.CAnsverShowHide = true;
                        Bctx.CColor = "White";
                        Bctx.CChoosenColor = "White";
                        Bctx.FlagFor_CChoosenColor = false;
                        Bctx.CNote = "";
                        Bctx.CNoteShowHide = false;
                        Bctx.FlagForBlack = true;
                        Bctx.FlagForGreen = false;
                        Bctx.FlagForRed = false;
                        Bctx.CPhoto = "";
                        Bctx.CPhotoShowHide = false;
                        Bctx.PhotoNames = "";
                        Bctx.PhotoNotes = "";
                        Bctx.Photo_Base64For_Img1 = "";
                        Bctx.Photo_Base64For_Img2 = "";
                        Bctx.Photo_Base64For_Img3 = "";
                        // The blanked row is saved before the in-memory list is touched, so the
                        // stored copy is reset even if the list update below fails.
                        context.UpdateSurvey_Levels(Bctx);

                        var matchupdate1 = PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Bctx.OriginNPK).FirstOrDefault();
                        if (matchupdate1 != null)
                        {
                            // Select only runs its lambda because FirstOrDefault enumerates it, so
                            // only the first row with this OriginNPK is reset. This list reset
                            // also clears QRPerson.
                            PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Bctx.OriginNPK)
                                                        .Select(p =>
                                                        {
                                                            p.CColor = "White";
                                                            p.FlagFor_CChoosenColor = false;
                                                            Bctx.lOKOn = BParsed(Bctx.TemplOKOn.ToString());
                                                            p.CAnswer = "";
                                                            p.CAnsverShowHide = true;
                                                            p.CChoosenColor = "White";
                                                            p.CNote = "";
                                                            p.CNoteShowHide = false;
                                                            p.FlagForBlack = true;
                                                            p.FlagForGreen = false;
                                                            p.FlagForRed = false;
                                                            p.CPhoto = "";
                                                            p.CPhotoShowHide = false;
                                                            p.PhotoNames = "";
                                                            p.PhotoNotes = "";
                                                            p.Photo_Base64For_Img1 = "";
                                                            p.Photo_Base64For_Img2 = "";
                                                            p.Photo_Base64For_Img3 = "";
                                                            p.QRPerson = "";
                                                            return p;
                                                        }).FirstOrDefault();
                            // Removing Bctx and inserting it again at the same index makes the
                            // collection report a change for that slot. If Bctx itself is not in
                            // the list, IndexOf gives -1, Insert throws, and the catch block logs
                            // it.
                            var n = PageVm.SurveyLevelsList.IndexOf(Bctx);
                            PageVm.SurveyLevelsList.Remove(Bctx);
                            PageVm.SurveyLevelsList.Insert(n, Bctx);

                        }
                        // Finds the parent to reset. Level 2 answers reset their level 1 parent
                        // through NLINK. Level 3 answers go up two steps: first the level 2 row
                        // whose OriginNPK is this NLINK, then that row's own NLINK. Any other
                        // level leaves parentToReset as a fresh object, which is still non-null.
                        SSurvey_LevelMerged parentToReset = new SSurvey_LevelMerged();
                        switch (Bctx.SurveyLevel)
                        {
                            case 2:
                                // If no level 1 row has OriginNPK equal to this NLINK,
                                // FirstOrDefault gives null and the whole parent block below is
                                // skipped.
                                parentToReset = PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Bctx.NLINK && p.SurveyLevel == 1).Select(p => p).FirstOrDefault();
                                break;
                            case 3:
                                var sl2Parent = PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Bctx.NLINK && p.SurveyLevel == 2).FirstOrDefault();
                                // When no level 2 parent exists, parentToReset keeps the empty
                                // object created above, so the parent block still runs on it.
                                if (sl2Parent != null)
                                {
                                    // This repeats the level 2 lookup from sl2Parent inside the
                                    // predicate. The inner query runs again for each row scanned.
                                    parentToReset = PageVm.SurveyLevelsList.Where(p => p.OriginNPK == PageVm.SurveyLevelsList.Where(t => t.OriginNPK == Bctx.NLINK && t.SurveyLevel == 2).Select(t => t.NLINK).FirstOrDefault()).Select(p => p).FirstOrDefault();
                                }
                                break;
                        }

                        if (parentToReset != null)
                        {
                            // Counts rows that share Bctx's NLINK and still have App.Color001.
                            // Bctx was just set to White, so it counts only if White equals that
                            // colour. Example: a level 2 question with one sibling still at
                            // Color001 gives a count of 1, so the parent stays expanded and turns
                            // Color002. With no such sibling, the parent collapses and turns grey.
                            if (PageVm.SurveyLevelsList.Where(p => p.NLINK == Bctx.NLINK && p.CColor == App.Color001).ToList().Count >= 1)
                            {
                                parentToReset.QRPerson = "";
                                parentToReset.IsCompleted = false;
                                parentToReset.IsExpanded = true;
                                parentToReset.CColor = App.Color002;
                                // Only the first row whose OriginNPK equals Bctx.NLINK is changed,
                                // so for level 3 this is the level 2 row. For level 2 it is the
                                // same parent as parentToReset.
                                PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Bctx.NLINK)
                                                       .Select(p =>
                                                       {
                                                           p.CColor = App.Color002;
                                                           p.IsCompleted = false;
                                                           return p;
                                                       }).FirstOrDefault();
                            }
                            else
                            {
                                parentToReset.QRPerson = "";
                                parentToReset.IsExpanded = false;
                                parentToReset.IsCompleted = false;
                                parentToReset.CColor = "#949494";
                                // As above, FirstOrDefault forces the Select, so only the first
                                // row whose OriginNPK equals Bctx.NLINK is greyed and collapsed.
                                PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Bctx.NLINK)
                                                      .Select(p =>
                                                      {
                                                          p.CColor = "#949494";
                                                          p.IsCompleted = false;
                                                          p.IsExpanded = false;
                                                          return p;
                                                      }).FirstOrDefault();
                            }

                            // For a level 3 question, both the top parent and the direct level 2
                            // parent are saved. In every other case only parentToReset is saved.
                            if (Bctx.SurveyLevel == 3)
                            {
                                parentToReset.QRPerson = "";
                                context.UpdateSurvey_Levels(parentToReset);
                                // Saves the direct level 2 parent, which was found again by
                                // OriginNPK, after the top parent.
                                context.UpdateSurvey_Levels(PageVm.SurveyLevelsList.Where(t => t.OriginNPK == Bctx.NLINK).Select(t => t).FirstOrDefault());
                            }
                            else
                            {
                                parentToReset.QRPerson = "";
                                context.UpdateSurvey_Levels(parentToReset);
                            }
                            parentToReset = null;
                        }
                    }
                }
                // Runs after the LocalDB context has been disposed, so the score and completion
                // checks work from what has already been saved and updated in the list.
                PageVm.TotalScores = ProcessManager.QuestionScoreCalculate().ToString();
                CheckIfAllComplated();
                ClearImages();

            }
            catch (Exception ex)
            {

                // note error
                using (FileHelper fileHelper = new FileHelper())
                {
                    // Only the exception message is written, under a fixed label. The stack trace
                    // is not kept.
                    fileHelper.WriteText(ex.Message, "SectionsPage/ClearSelectedAnswerAsync()");
                }
            }
        }

        /// <summary>
        /// Returns true only when it replaced MainPage with an ExistingAction page. Otherwise it
        /// returns false. _value is matched against NLevel2 or NLevel3, depending on _lvl.
        /// </summary>
        async Task<bool> GotoExistingAction(int _value, int _lvl)
        {
            var flag = false;
            // Only applies when SelectedObj has an NTYPE above 1 and a survey level above 1. Any
            // other question returns false at once.
            if (SelectedObj.NTYPE > 1 && SelectedObj.SurveyLevel > 1)
            {
                using (var ctx = new LocalDB())
                {
                    int TierNpk = 0;
                    // A LocationLevel outside 1 to 3 leaves TierNpk at 0, so only actions stored
                    // with Tier_Npk 0 can match.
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

                    var CurrentExistingAction = new LExisting_Actions();
                    var CompletedExistingAction = new LExisting_Actions();
                    // SLvl is set before the lookup, so it changes even when no action is found.
                    NavParams.SLvl = _lvl;

                    // A _lvl other than 2 or 3 leaves both variables as new, non-null objects. The
                    // first branch below then opens ExistingAction with an empty
                    // LExisting_Actions.
                    switch (_lvl)
                    {
                        case 2:
                            // An open action is any type other than S, I or C, and it is tried first.
                            // A completed C action is used only when no open one exists.
                            CurrentExistingAction = ctx.GetAllExisting_Actions().Where(p => p.cActionType != "S" && p.cActionType != "I" && p.cActionType != "C" && p.NLevel2 == _value && p.Tier_Npk == TierNpk && p.Tier == NavParams.LocationLevel && p.Audit_Npk == NavParams.AuditNpk).FirstOrDefault();
                            // GetAllExisting_Actions is called once for each query, so each case
                            // loads the full action list twice.
                            CompletedExistingAction = ctx.GetAllExisting_Actions().Where(p => p.cActionType == "C" && p.NLevel2 == _value && p.Tier_Npk == TierNpk && p.Tier == NavParams.LocationLevel && p.Audit_Npk == NavParams.AuditNpk).FirstOrDefault();
                            break;
                        case 3:
                            CurrentExistingAction = ctx.GetAllExisting_Actions().Where(p => p.cActionType != "S" && p.cActionType != "I" && p.cActionType != "C" && p.NLevel3 == _value && p.Tier_Npk == TierNpk && p.Tier == NavParams.LocationLevel && p.Audit_Npk == NavParams.AuditNpk).FirstOrDefault();
                            CompletedExistingAction = ctx.GetAllExisting_Actions().Where(p => p.cActionType == "C" && p.NLevel3 == _value && p.Tier_Npk == TierNpk && p.Tier == NavParams.LocationLevel && p.Audit_Npk == NavParams.AuditNpk).FirstOrDefault();
                            break;
                    }
                    if (CurrentExistingAction != null)
                    {
                        DialogHelper.ShowLoading("Loading...");
                        // Awaiting the short delay yields control so the loading indicator can
                        // appear before the new page is built.
                        await Task.Delay(40);
                        flag = true;
                        App.Current.MainPage = new ExistingAction(CurrentExistingAction);
                        DialogHelper.HideLoading();
                        return flag;
                    }
                    else if (CompletedExistingAction != null)
                    {
                        DialogHelper.ShowLoading("Loading...");
                        await Task.Delay(40);
                        flag = true;
                        // A completed action with type C is opened only when no open action
                        // matched the same filters.
                        App.Current.MainPage = new ExistingAction(CompletedExistingAction);
                        DialogHelper.HideLoading();
                        return flag;
                    }
                }
            }
            return flag;
        }
        /// <summary>
        /// Copies the dialog row's OriginNPK and level, the entered answer text and the given
        /// colour into NavParams for ActionPage. The casts assume the binding context is an
        /// SSurvey_LevelMerged. Otherwise they yield null, and the property access throws.
        /// </summary>
        public async Task HelperToNavigateToActionPage(string _cmultin_color)
        {
            NavParams.SLNpk = (CustomDialog.BindingContext as SSurvey_LevelMerged).OriginNPK;  //int SLNpk
            NavParams.ChoosenAnswer = EntrFor_Answer.Text;
            NavParams.ChoosenAnswerColor = _cmultin_color;
            NavParams.SLvl = (CustomDialog.BindingContext as SSurvey_LevelMerged).SurveyLevel;
            DialogHelper.ShowLoading("Processing...");
            await Task.Delay(40);
            // When ProcessFor_ReponsiblePerson returns true, the loading dialog is hidden and the
            // method returns without opening ActionPage.
            if (ProcessFor_ReponsiblePerson(NavParams.IsQRPerson, true)) { DialogHelper.HideLoading(); return; }
            App.Current.MainPage = new ActionPage("Question Page", "");
        }
        /// <summary>
        /// Because this method is async void, callers cannot await it or catch its exceptions.
        /// </summary>
        async void ResultOrUpload()
        {
            // DisplayAlert returns true for the "see results" button and false for "just upload".
            // Only the false branch does anything here.
            var okCancel = await DisplayAlert("", "would you like to see the results", "see results", "just upload");
            if (okCancel== false)
            {
                // Choosing upload while offline only shows a notice. With a connection, nothing
                // further happens in this method.
                if (!App.IsConnected)
                {
                    await DisplayAlert("NO WIFI SIGNAL", "SAVING AUDIT TO BE TRANSFERRED LATER", "OK");
                }
            }
        }
    }
}
