/*
 * Resets a finished survey audit in the local database so it can be run again, then leaves the
 * summary page. ClearSurveyLevels first calls DefaultAllRecordUnderThisAudit to clear the audit
 * photo fields and turn off lEAOn on level 2 and level 3 rows. It then walks the given levels,
 * blanking answers, notes, photos and colours, deleting or resetting red actions, clearing
 * pre/post questions and deleting saved person records. The UploadLater field decides whether
 * locally created action records, the audit photo file and the selected event are deleted or kept
 * for a later upload. Afterwards the shared NavParams state is reset and the main page is replaced
 * by EventPage or AuditPage, depending on App.IsEventModeOn. UploadImage is a separate helper that
 * posts one JPEG stream to the web service and reports "Success" or "Fail".
 */
using QuaveVan.Common;
using QuaveVan.Model;

using QuaveVan.ViewModel;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;

using System.Linq;

using System.Net.Http;

using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class SummaryPage : ContentPage
    {
        /// <summary>
        /// Every database write in the loop goes through one LocalDB context. Any exception skips
        /// the remaining writes, shows an alert, and still falls through to the NavParams reset and
        /// page change below.
        /// </summary>
        public async void ClearSurveyLevels(List<SSurvey_LevelMerged> _obj)
        {
            try
            {
                using (LocalDB ctx = new LocalDB())
                {
                    // This runs before the loop and opens its own context. Photo fields and lEAOn
                    // flags are therefore already stored with their defaults before each level row
                    // is rewritten.
                    DefaultAllRecordUnderThisAudit();
                    foreach (SSurvey_LevelMerged SLevel in _obj)
                    {
                        SLevel.CAnswer = "";
                        SLevel.lOKOn = BoolNullCheck(SLevel.TemplOKOn.ToString());
                        SLevel.lEAOn = false;
                        SLevel.CAnsverShowHide = true;
                        // Only level 1 rows stay visible after a reset. For example, SurveyLevel 2
                        // gives ShowHide false.
                        SLevel.ShowHide = SLevel.SurveyLevel > 1 ? false : true;
                        SLevel.CNote = "";
                        SLevel.CNoteShowHide = false;
                        // FlagForBlack is true for every NTYPE except 1.
                        SLevel.FlagForBlack = SLevel.NTYPE == 1 ? false : true;
                        SLevel.FlagForGreen = false;
                        SLevel.FlagForRed = false;
                        SLevel.CPhotoShowHide = false;
                        SLevel.CPhoto = "";
                        SLevel.CChoosenColor = "White";
                        SLevel.FlagFor_CChoosenColor = false;
                        SLevel.PhotoNames = "";
                        SLevel.PhotoNotes = "";
                        SLevel.Photo_Base64For_Img1 = "";
                        SLevel.Photo_Base64For_Img2 = "";
                        SLevel.Photo_Base64For_Img3 = "";
                        // A row gets white only when it is below level 1 and its NTYPE is not 1.
                        // For example, a level 3 row with NTYPE 2 gets "White", while a level 1
                        // row, or any row with NTYPE 1, gets "#949494".
                        SLevel.CColor = SLevel.SurveyLevel > 1 && SLevel.NTYPE != 1 ? "White" : "#949494";
                        // A null default becomes an empty string, so the field is never left null.
                        SLevel.cMultiSelectOptions = SLevel.Def_MultiSelectOptions ?? "";
                        SLevel.QRPerson = "";
                        ctx.UpdateSurvey_Levels(SLevel);
                        // Resetting a level 3 row also greys out its level 2 parent. The parent is
                        // looked up by this row's NLINK and is only updated when found.
                        if (SLevel.SurveyLevel == 3)
                        {
                            SSurvey_LevelMerged lsl2 = ctx.GetSurvey_Level2ByOriginNPK(SLevel.NLINK);
                            if (lsl2 != null)
                            {
                                lsl2.CColor = "#949494";
                                ctx.UpdateSurvey_Levels(lsl2);
                            }
                        }

                        // None of the three UploadLater blocks uses SLevel. Their queries
                        // therefore run again for every level in the list, and only the first pass
                        // finds the records marked IsNew.
                        if (!UploadLater)
                        {
                            List<LSURVEY_ACTION_TIMES> lIsNews;
                            lIsNews = ctx.GetAllSurvey_Action_Times().Where(p => p.IsNew == true).ToList();
                            if (lIsNews.Count() > 0)
                            {
                                foreach (LSURVEY_ACTION_TIMES actTimes in lIsNews)
                                {
                                    ctx.DeleteSpecific_SurveyActionTimes(actTimes.NPK);
                                }
                            }
                        }

                        // Locally added action types are removed the same way as action times when
                        // the results are not kept for a later upload.
                        if (!UploadLater)
                        {
                            List<LSURVEY_ACTION_TYPES> lIsNews;
                            lIsNews = ctx.GetAllSurvey_Action_Types().Where(p => p.IsNew == true).ToList();
                            if (lIsNews.Count() > 0)
                            {
                                foreach (LSURVEY_ACTION_TYPES actType in lIsNews)
                                {
                                    ctx.DeleteSpecific_SurveyActionTypes(actType.NPK);
                                }
                            }
                        }
                        if (!UploadLater)
                        {
                            List<LExisting_Actions> Existing_Actions;
                            // Only existing actions of type "S" that belong to the current audit
                            // are removed. For each one, the first saved record whose
                            // Existing_Action_Npk equals its Act_Npk is also deleted, if there is
                            // one.
                            Existing_Actions = ctx.GetAllExisting_Actions().Where(p => p.cActionType == "S" && p.Audit_Npk == NavParams.AuditNpk).ToList();
                            if (Existing_Actions.Count > 0)
                            {
                                foreach (LExisting_Actions item in Existing_Actions)
                                {
                                    ctx.DeleteSpecific_LExisting_Action(item);
                                    LSaved_Existing_Action lSaved_Existing_ = ctx.GetAllLSaved_Existing_Actions()
                                      .Where(p => p.Existing_Action_Npk == item.Act_Npk)
                                      .FirstOrDefault();

                                    if (lSaved_Existing_ != null)
                                    {
                                        ctx.DeleteSpecificLSaved_Existing_Action(lSaved_Existing_);
                                    }
                                }
                            }
                        }




                        // Only actions coloured "#FF0000" whose NLINK equals this level's
                        // OriginNPK are touched. Rows of any level other than 2 or 3 skip this
                        // switch.
                        switch (SLevel.SurveyLevel)
                        {
                            case 2:
                                var lStSurvey_Level2_Actions = ctx.GetAllSurvey_Level2_Actions().Where(p => p.Color == "#FF0000" && p.NLINK == SLevel.OriginNPK);
                                if (lStSurvey_Level2_Actions.Count() > 0)
                                {
                                    foreach (LSURVEY_LEVEL2_ACTIONS item in lStSurvey_Level2_Actions)
                                    {
                                        // Actions created during this run (IsNew) are deleted
                                        // outright. Older actions are kept and restored to their
                                        // defaults with a grey colour.
                                        if (item.IsNew)
                                        {
                                            ctx.Delete_Specific_SL2_Action(item.NPK);
                                        }
                                        else
                                        {
                                            //RESET
                                            if (item.DefaultNtimebase <= 0)
                                            {
                                                // When there is no positive default time base, the
                                                // due date restarts at now; otherwise the stored due
                                                // date is left unchanged.
                                                item.cDueDate = DateTime.Now;
                                            }
                                            item.ActionBy = "";
                                            // Negative defaults collapse to zero. For example,
                                            // DefaultNtimebase 5 gives 5, and -1 gives 0; nType_id
                                            // follows the same rule.
                                            item.ntimebase = item.DefaultNtimebase > 0 ? item.DefaultNtimebase : 0;
                                            item.nType_id = item.DefaultNType_id > 0 ? item.DefaultNType_id : 0;
                                            item.cNote = "";
                                            item.IsNew = false;
                                            item.Color = "#c7c7c7";
                                            item.FontIcon = "---";
                                            item.CPhoto = "";
                                            item.PhotoNames = "";
                                            item.PhotoNotes = "";
                                            item.Photo_Base64For_Img1 = "";
                                            item.Photo_Base64For_Img2 = "";
                                            item.Photo_Base64For_Img3 = "";
                                            item.cActionStatus = "";
                                            ctx.UpdateSurvey_Level2_Actions(item);
                                        }
                                    }
                                }
                                break;

                            case 3:
                                // This is the level 3 counterpart of the level 2 branch above,
                                // with the same filter, the same delete-or-reset rule and the same
                                // defaults.
                                var lStSurvey_Level3_Actions = ctx.GetAllSurvey_Level3_Actions().Where(p => p.Color == "#FF0000" && p.NLINK == SLevel.OriginNPK);
                                if (lStSurvey_Level3_Actions.Count() > 0)
                                {
                                    foreach (LSURVEY_LEVEL3_ACTIONS item in lStSurvey_Level3_Actions)
                                    {
                                        if (item.IsNew)
                                        {
                                            ctx.Delete_Specific_SL3_Action(item.NPK);
                                        }
                                        else
                                        {
                                            //RESET
                                            if (item.DefaultNtimebase <= 0)
                                            {
                                                // As at level 2, the due date restarts only when
                                                // there is no positive default time base.
                                                item.cDueDate = DateTime.Now;
                                            }
                                            item.nTimeBase = item.DefaultNtimebase > 0 ? item.DefaultNtimebase : 0;
                                            item.nType_id = item.DefaultNType_id > 0 ? item.DefaultNType_id : 0;
                                            item.ActionBy = "";
                                            item.cNote = "";
                                            item.IsNew = false;
                                            item.Color = "#c7c7c7";
                                            item.FontIcon = "---";
                                            item.CPhoto = "";
                                            item.PhotoNames = "";
                                            item.PhotoNotes = "";
                                            item.Photo_Base64For_Img1 = "";
                                            item.Photo_Base64For_Img2 = "";
                                            item.Photo_Base64For_Img3 = "";
                                            item.cActionStatus = "";
                                            ctx.UpdateSurvey_Level3_Actions(item);
                                        }
                                    }
                                }
                                break;
                        }

                        // Pre/post questions are matched on the AuditNpk of the current level row.
                        // The whole block is skipped when the audit has none.
                        List<Lweb_audit_setup_question> lPrePost_Questions = ctx.GetAllPrePostQuestions()
                                                                                .Where(p => p.audit_link == SLevel.AuditNpk)
                                                                                .ToList();
                        if (lPrePost_Questions.Count() > 0)
                        {
                            // This lookup query has no audit filter, so every selected lookup in
                            // the table is deselected, not only those of this audit.
                            List<Lweb_audit_setup_lookup> lPrePostLookups = ctx.GetAllPrePostLookup()
                                                                .Where(p => p.IsSelected == true)
                                                                .ToList();
                            if (lPrePostLookups.Count() > 0)
                            {
                                foreach (var item in lPrePostLookups)
                                {
                                    item.IsSelected = false;
                                    ctx.UpdatePrePostLookup(item);
                                }
                            }

                            foreach (var item in lPrePost_Questions)
                            {
                                item.CAnswer = "";
                                item.CPhoto = "";
                                item.CPhotoShowHide = false;
                                item.PhotoNotes = "";
                                // Questions of type 9 keep their colour and PhotoNames; all other
                                // types go back to red with no photo names.
                                if (item.type != 9)
                                {
                                    item.color = "Red";
                                    item.PhotoNames = "";
                                }
                                ctx.UpdatePrePostQuestion(item);
                            }

                        }

                        // The key passed on is the npk of the first saved audit whose Audit_Npk
                        // equals this row's NLINK. When none matches, FirstOrDefault passes the
                        // default value of that key's type.
                        ctx.DeleteSpecificRPerson(ctx.GetAllLSaved_Audits()
                                            .Where(p => p.Audit_Npk == SLevel.NLINK)
                                            .Select(p => p.npk)
                                            .FirstOrDefault());

                    }

                    // After all rows are reset, each level 1 row of the current audit gets its
                    // template caption, default prompt, grey colour and standard yes/no button
                    // colours back, saved through UpdateSurvey_Level1.
                    List<SSurvey_LevelMerged> lL1 = GetExpanded_SurveyLevels()
                                            .Where(p => p.AuditNpk == NavParams.AuditNpk && p.SurveyLevel == 1)
                                            .ToList();
                    if (lL1.Count() > 0)
                    {

                        foreach (SSurvey_LevelMerged item in lL1)
                        {
                            item.mdesc_long = item.LCAPTION_TEMP;
                            item.CColor = "#949494";
                            item.LPROMPT = item.Def_LPROMPT;
                            item.BtnYes_BGColor = "#3E8D01";
                            item.BtnNO_BGColor = "#f00";
                            ctx.UpdateSurvey_Level1(item);
                        }

                    }

                    // This is a second pass over level 1 rows, read straight from the database,
                    // where both Def_LPROMPT and LCAPTION are true. It runs after the block above,
                    // so for these rows App.Color001 and AnswerAll_IsOn false are the values
                    // written last.
                    List<SSurvey_LevelMerged> lAll = ctx.GetAllSurvey_Levels()
                                                    .Where(p => p.AuditNpk == NavParams.AuditNpk
                                                             && p.SurveyLevel == 1
                                                             && p.Def_LPROMPT == true && p.LCAPTION == true)
                                                    .ToList();
                    if (lAll.Count() > 0)
                    {
                        // When App.DeviceType is true, both button widths are set to 120 before
                        // the rows are updated.
                        if (App.DeviceType)
                        {
                            App.BtnYesWidth = 120;
                            App.BtnNoWidth = 120;
                        }

                        foreach (SSurvey_LevelMerged item in lAll)
                        {
                            item.CColor = App.Color001;
                            item.AnswerAll_IsOn = false;
                            item.mdesc_long = item.LCAPTION_TEMP;
                            item.LPROMPT = item.Def_LPROMPT;
                            item.BtnNO_BGColor = "#f00";
                            item.BtnYes_BGColor = "#3E8D01";
                            ctx.UpdateSurvey_Levels(item);
                        }
                    }

                    // With UploadLater, the selected event stays in the list, marked completed and
                    // awaiting upload. Otherwise the event is deleted and DeleteOldAudits is
                    // called with "S" and 7.
                    if (UploadLater)
                    {
                        await DisplayAlert(" Saved ", "Results stored to upload later", "Continue");
                        if (App.IsEventModeOn)
                        {
                            // A SelectedEventID of -1 means no event is selected, the same value
                            // it is reset to after the try block.
                            if (NavParams.SelectedEventID > -1)
                            {
                                AuditEvent auditEvent = ctx.GetSpecificAuditEventByNpk(NavParams.SelectedEventID);
                                auditEvent.AuditStatus = "Upload";
                                auditEvent.ColorBg = "#0000ff";
                                auditEvent.IsCompleted = true;
                                auditEvent.Icon = "\xf382";
                                ctx.UpdateSpecificAuditEvent(auditEvent);
                            }
                        }
                    }
                    else
                    {
                        if (App.IsEventModeOn)
                        {
                            if (NavParams.SelectedEventID > -1)
                            {
                                ctx.DeleteSpecificAuditEvent(ctx.GetSpecificAuditEventByNpk(NavParams.SelectedEventID));
                            }
                        }
                        ctx.DeleteOldAudits("S", 7);
                    }
                }


            }
            catch (System.Exception q)
            {
                // The alert is awaited, but the cleanup below still runs, so the user leaves this
                // page even when the reset failed part way.
                await DisplayAlert("Exception!", " Clearing Survey Levels fail!,  Detail: " + q.Message, "OK");
            }
            // This shared navigation state is cleared in every case, success or failure, before
            // the main page is replaced.
            NavParams.SLNpk = 0;
            NavParams.SLvl = 0;
            NavParams.IsQRPerson = false;
            NavParams.AuditNotes = "";
            NavParams.SelectedEventID = -1;
            NavParams.ClearSavedNavParams();
            // Clears the busy flag so the view model no longer reports work in progress once the
            // new page is shown.
            baseViewModel.IsBusyFRL = false;
            if (App.IsEventModeOn)
            {
                Application.Current.MainPage = new EventPage();
            }
            else
            {
                Application.Current.MainPage = new AuditPage();
            }
        }

        /// <summary>
        /// Reads the current audit by NavParams.AuditNpk and clears its photo name, photo path and
        /// audit notes, but only when isAuditPhotoOn is set. It then sets lEAOn to false on all
        /// level 2 rows and on level 3 rows that have it on, saving them in one batch. Errors are
        /// shown in an alert rather than thrown, so ClearSurveyLevels goes on resetting even if
        /// this step fails.
        /// </summary>
        private void DefaultAllRecordUnderThisAudit()
        {
            try
            {
                using (LocalDB ctx = new LocalDB())
                {
                    LAuditList lAuditList = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    if (lAuditList.isAuditPhotoOn)
                    {
                        // The photo file itself is deleted only when results are not uploaded
                        // later. The name and path fields are cleared in both cases.
                        if (!UploadLater)
                        {
                            if (!string.IsNullOrWhiteSpace(lAuditList.AuditPhotoPath))
                            {
                                ProcessManager.DeletePhoto(lAuditList.AuditPhotoPath);
                            }
                        }
                        lAuditList.AuditPhotoName = "";
                        lAuditList.AuditPhotoPath = "";
                        NavParams.AuditNotes = "";
                        ctx.UpdateSpecificAudit(lAuditList);
                    }

                    // The Select changes lEAOn on the returned objects themselves, so the list
                    // already holds the changed rows when it is saved. Level 2 rows are taken
                    // whatever their flag; level 3 rows only when lEAOn is already true.
                    List<SSurvey_LevelMerged> lSurveyLevels = GetExpanded_SurveyLevels()
                                            .Where(p => p.AuditNpk == NavParams.AuditNpk
                                            && (p.SurveyLevel == 2
                                            || (p.SurveyLevel == 3 && p.lEAOn == true)))
                                            .Select(p =>
                                            {
                                                p.lEAOn = false;
                                                return p;
                                            })
                                            .ToList();
                    // The batch update is skipped when no rows match.
                    if (lSurveyLevels.Count() > 0)
                    {
                        ctx.UpdateSurvey_Levels(lSurveyLevels);
                    }
                }
            }
            catch (Exception e)
            {
                DisplayAlert("Notice !...", " Clearing Survey Levels,  UnSuccess \n" + e.Message, "OK");
            }
        }

        /// <summary>
        /// Sends the stream as the multipart field "image", with the file name _ImgName plus
        /// ".jpg", to App.WebServiceUrl followed by "/Post". Any exception, including a network
        /// failure, is turned into "Fail" instead of being thrown.
        /// </summary>
        public async Task<string> UploadImage(Stream ImagePath, string _ImgName)
        {
            string lResult = "";
            try
            {
                var content = new MultipartFormDataContent();
                content.Add(new StreamContent(ImagePath), "image", _ImgName + ".jpg");
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    // ConfigureAwait(false) lets the rest of the method resume off the calling
                    // context. Nothing after this point touches the UI.
                    var httpResponse = await httpClient.PostAsync(App.WebServiceUrl + "/Post", content).ConfigureAwait(false);
                    // HttpStatusCode.OK prints as "OK", so only status 200 counts as success. For
                    // example, 201 Created also gives "Fail".
                    if (httpResponse.StatusCode.ToString() != "OK")
                    {
                        lResult = "Fail";
                    }
                    else
                    {
                        lResult = "Success";
                    }
                }
                // The multipart content is disposed only on the success path. An exception jumps
                // straight to the catch and skips this line.
                content.Dispose();
                content = null;
            }
            catch (Exception)
            {
                lResult = "Fail";
            }
            return lResult;
        }
    }
}
