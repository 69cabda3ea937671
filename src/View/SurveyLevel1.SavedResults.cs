/*
 * Saves an audit in progress to the local database as an incomplete saved copy, so the user can
 * return to it later. SaveAuditFor_CompleteUnFinished first deletes any earlier incomplete copy
 * for the same audit, tier and user, together with its results, actions and pre/post answers. It
 * then writes a new saved-audit header carrying notes, photo and signatures, and clears the
 * signatures on the live audit. Next it recomputes the location's due date. Finally it passes the
 * new header key to Saved_PrePost and Saved_Result, which write child rows linked to it through
 * nlink. Saved_Result also reverts edited captions and OK flags on the survey rows and hands each
 * result key to Saved_Actions.
 */
namespace QuaveVan.View
{
    using QuaveVan.Common;
    using QuaveVan.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Xamarin.CommunityToolkit.UI.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using static QuaveVan.Model.NavParams;

    public partial class SurveyLevel1 : ContentPage
    {
        #region Save Audit without Finishing
        /// <summary>
        /// Every step runs inside one try block. Any exception is logged to a file, and the steps
        /// after it are skipped.
        /// </summary>
        private void SaveAuditFor_CompleteUnFinished()
        {
            try
            {
                using (LocalDB localDB = new LocalDB())
                {
                    // Refreshes the page's luser field. Its UserID is used both for finding old
                    // copies and for stamping the new header.
                    this.luser = localDB.GetUser();
                    LAuditList currentAudit = localDB.GetSpecificAuditByNpk(AuditNpk);
                    // Picks the tier key that matches the current level. For a level outside 1–3,
                    // Location_NPK keeps whatever value it already had.
                    switch (LocationLevel)
                    {
                        case 1:          // L01 = 1, /* LOCATION */
                            Location_NPK = Ltier01;
                            break;
                        case 2:          // L02 = 2, /* LOCATION */
                            Location_NPK = Ltier02;
                            break;
                        case 3:          // L03 = 3 /* LOCATION */
                            Location_NPK = Ltier03;
                            break;
                    }
                    // Old copies are matched on audit, tier level, tier key, user and Status "I".
                    // Only incomplete copies are replaced, and finished ones are left alone. The
                    // filter runs in memory over every saved-audit row.
                    List<LSaved_Audit> aSavedAudits = localDB.GetAllLSaved_Audits().Where(p => p.Audit_Npk == AuditNpk && p.Tier_Level == LocationLevel && p.Tier_Npk == Location_NPK && p.User_Npk == luser.UserID && p.Status == "I").ToList();
                    if (aSavedAudits.Count() > 0)
                    {
                        // Before the old copy is removed, its audit photo path is carried onto the
                        // current audit when the photo option was on and the current audit has no
                        // photo path of its own, so a photo taken in an
                        // earlier session survives the replacement and is picked up by the new
                        // saved row.
                        foreach (LSaved_Audit item in aSavedAudits)
                        {
                            if (item.isAuditPhotoOn && !string.IsNullOrWhiteSpace(item.AuditPhotoPath) && string.IsNullOrWhiteSpace(currentAudit.AuditPhotoPath))
                                currentAudit.AuditPhotoPath = item.AuditPhotoPath;

                            #region Deleting LSaved_Result -> LSaved_Actions

                            // Children are removed before their parent header at the bottom of
                            // this loop. Results are found through nlink equal to the old header's
                            // npk, and each result's actions are found through nLink equal to that
                            // result's npk.
                            List<LSaved_Result> savedResults = localDB.GetAllLSaved_Results().Where(p => p.nlink == item.npk).ToList();
                            foreach (LSaved_Result itemToDeleteResult in savedResults)
                            {
                                localDB.DeleteSpecificLSaved_Result(itemToDeleteResult);
                                localDB.DeleteAllModify();

                                // Actions are looked up per deleted result, using that result's
                                // own npk as the link.
                                List<LSaved_Actions> savedActions = localDB.GetAllLSaved_Actions().Where(p => p.nLink == itemToDeleteResult.npk).ToList();

                                foreach (LSaved_Actions itemToDeleteAction in savedActions)
                                {
                                    localDB.DeleteSpecificLSaved_Action(itemToDeleteAction);
                                }
                            }
                            #endregion

                            #region Del PrePost
                            // Pre/post answers hang directly off the old header, so they are
                            // matched on its npk.
                            List<LSaved_PrePost> savedPrePosts = localDB.GetAllLSaved_PrePosts().Where(p => p.nlink == item.npk).ToList();
                            foreach (LSaved_PrePost itemToDelete in savedPrePosts)
                            {
                                localDB.DeleteSpecificLSaved_PrePost(itemToDelete);
                            }
                            #endregion

                            // The header is deleted last, once everything that linked to it is
                            // gone.
                            localDB.DeleteSpecificLSaved_Audit(item);
                        }
                    }

                    // Photo path, photo name and notes are copied only when the matching option is
                    // on on the audit, and are otherwise stored as empty strings. The finish time
                    // is the moment of this save.
                    LSaved_Audit saved_Audit = new LSaved_Audit
                    {
                        /* NOTE and PHOTO */
                        isAuditPhotoOn = currentAudit.isAuditPhotoOn,
                        AuditPhotoPath = currentAudit.isAuditPhotoOn ? currentAudit.AuditPhotoPath : "",
                        AuditPhotoName = currentAudit.isAuditPhotoOn ? currentAudit.AuditPhotoName : "",

                        isAuditNotesOn = currentAudit.isAuditNotesOn,
                        Audit_Notes = currentAudit.isAuditNotesOn ? NavParams.AuditNotes : "",                 //  NOTE ON AUDIT  +++++++

                        /* NOTE and PHOTO */
                        AuditEventID = App.IsEventModeOn ? NavParams.SelectedEventID : -1,                     // LEVENTMODE.NPK = -1, 

                        Tier_Npk = Location_NPK,        // +++++++
                        Tier_Level = LocationLevel,     // +++++++
                        Audit_Npk = AuditNpk,
                        User_Npk = luser.UserID,
                        DisplayName = !string.IsNullOrWhiteSpace(luser.OldDisplay_name) ? luser.OldDisplay_name : luser.cDisplay_name,
                        Status = "I", // FINISH AUDIT IS O, INCOMPLETE OTHERWISE
                        Signature = "",  
                        SendDateTime = null,
                        AuditDateTimeFinish = DateTime.Now,
                        AuditDateTimeStart = AuditStartTime,
                        Audit_Name = AuditTitle,
                        Version = Device.RuntimePlatform + " " + App.VersionNumber_OnClient
                    };

                    // Signature 1 is copied only when that signature slot is enabled and a
                    // signature exists. Otherwise the header's Signature1 fields keep their
                    // defaults. The signer name comes from the on-screen entry, not from the
                    // audit.
                    if (currentAudit.LSIG1_ON == true && !string.IsNullOrWhiteSpace(currentAudit.Signature1) == true)
                    {
                        saved_Audit.Signature1 = currentAudit.Signature1;
                        saved_Audit.Signature1Base64 = currentAudit.Signature1Base64;
                        saved_Audit.Signature1_Name = !string.IsNullOrWhiteSpace(EntryFor_padView1.Text) ? EntryFor_padView1.Text : "";
                        saved_Audit.Signature1_Comments = !string.IsNullOrWhiteSpace(currentAudit.Signature1_Comments) ? currentAudit.Signature1_Comments : "";
                    }

                    // Signature 2 follows the same rule as signature 1, taking its name from the
                    // second pad's entry.
                    if (currentAudit.LSIG2_ON == true && !string.IsNullOrWhiteSpace(currentAudit.Signature2) == true)
                    {
                        saved_Audit.Signature2 = currentAudit.Signature2;
                        saved_Audit.Signature2Base64 = currentAudit.Signature2Base64;
                        saved_Audit.Signature2_Name = !string.IsNullOrWhiteSpace(EntryFor_padView2.Text) ? EntryFor_padView2.Text : "";
                        saved_Audit.Signature2_Comments = !string.IsNullOrWhiteSpace(currentAudit.Signature2_Comments) ? currentAudit.Signature2_Comments : "";
                    }

                    // The key returned here becomes the nlink of every pre/post and result row
                    // written below.
                    ReturnedNpkOfSavedAudit = localDB.AddLSaved_Audits(saved_Audit);

                    // Signatures are wiped from the live audit only when the insert returned a
                    // positive key. The saved copy keeps them, and the audit starts its next
                    // session unsigned.
                    if (ReturnedNpkOfSavedAudit > 0) // THIS WILL REMOVE PROPER SIGNATURES AFTER FINISIHG AUDIT
                    {
                        currentAudit.Signature1 = "";
                        currentAudit.Signature1_Name = "";
                        currentAudit.Signature1Base64 = "";
                        currentAudit.Signature1_Comments = "";
                        currentAudit.Signature2 = "";
                        currentAudit.Signature2_Name = "";
                        currentAudit.Signature2Base64 = "";
                        currentAudit.Signature2_Comments = "";
                        localDB.UpdateSpecificAudit(currentAudit);
                    }

                    #region UPDATE DUE DATE
                    // The due-date row is looked up by NavParams.LocationNPK, and only the first
                    // match is changed.
                    Lsurvey_tier_due_date model = localDB.GetAllLBAList().Where(p => p.n_Stier_id == NavParams.LocationNPK).FirstOrDefault();
                    if (model != null)
                    {
                        // Round-trips each nullable value through NullCheck, so a null or
                        // unparsable value is stored back as 0 and the test below treats it as
                        // unset.
                        model.nauditFreq = NullCheck(model.nauditFreq.ToString());
                        model.nauditTimebase = NullCheck(model.nauditTimebase.ToString());
                        
                        // The due date is recalculated only when both frequency and time base are
                        // positive. The row is still written back either way, keeping the
                        // normalised values.
                        if(model.nauditFreq > 0 && model.nauditTimebase > 0)
                        {
                            model.due_date = CalculateDueDate(model.nauditFreq.Value, model.nauditTimebase.Value);
                        }
                        localDB.UpdateSpecificLBA(model);
                    }
                    #endregion

                    // Pre/post answers are saved before question results, and both are linked to
                    // the same new header key.
                    Saved_PrePost(ReturnedNpkOfSavedAudit);
                    Saved_Result(ReturnedNpkOfSavedAudit, false);
                }
            }
            catch (Exception Msg)
            {
                // Only the exception message is kept, tagged with the method name. No alert is
                // shown to the user.
                using (FileHelper fileHelper = new FileHelper())
                    fileHelper.WriteText(Msg.Message, "SurveyLevel1/SaveAuditFor_CompleteUnFinished");
            }
        }
        #endregion

        #region Object Passing_Functions
        /// <summary>
        /// Attaches pending existing-action rows to a saved audit. Rows still carrying nlink -1
        /// with Status below 3 get the given key. Unlike the other savers, a failure here is shown
        /// to the user in an alert.
        /// </summary>
        void Saved_ExistingAction(int returnedNpkOfSavedAudit)
        {
            try
            {
                using (LocalDB localDB = new LocalDB())
                {
                    List<LSaved_Existing_Action> newAction = localDB.GetAllLSaved_Existing_Actions().Where(p => p.Status < 3 && p.nlink == -1).ToList();
                    if (newAction.Count() > 0)
                    {
                        foreach (LSaved_Existing_Action item in newAction)
                        {
                            item.nlink = returnedNpkOfSavedAudit;
                            localDB.UpdateSaved_Existing_Action(item);
                        }
                    }
                }
            }
            catch (Exception Msg)
            {
                DisplayAlert("Fail!...", "While saving Saved_ExistingAction Error occurred and Description of error is:" + Msg.Message, "OK");
            }
        }

        /// <summary>
        /// Parses a string to int and returns 0 on any failure. For example, "12" gives 12, while
        /// "", "abc" or "99999999999" (overflow) all give 0.
        /// </summary>
        private int NullCheck(string _pValue)
        {
            int value = 0;
            try { value = Convert.ToInt32(_pValue); } catch { }
            return value;
        }

        /// <summary>
        /// Adds freq units to the current time, with the unit chosen by timebase. An unknown
        /// timebase returns the current time unchanged. For example, freq 3 with timebase 2 is 21
        /// days from now.
        /// </summary>
        private DateTime CalculateDueDate(int freq, int timebase)
        {
            DateTime calculatedatetime = DateTime.Now;

            switch (timebase)
            {
                case 1:
                    // Time base 1 counts days.
                    calculatedatetime = calculatedatetime.AddDays(freq);
                    break;
                    case 2:
                    // Time base 2 counts weeks, converted to days by multiplying by 7.
                    calculatedatetime = calculatedatetime.AddDays(freq*7);
                    break;
                    case 3:
                    // Time base 3 counts months. AddMonths clamps to the last valid day, so
                    // January 31 plus one month lands at the end of February.
                    calculatedatetime = calculatedatetime.AddMonths(freq);
                    break;
                    case 4:
                    // Time base 4 counts years.
                    calculatedatetime = calculatedatetime.AddYears(freq);
                    break;
                    case 5:
                    // Time base 5 counts hours.
                    calculatedatetime = calculatedatetime.AddHours(freq);
                    break;
            }
    
            return calculatedatetime;
        }

        #endregion

        #region Saving functions
        /// <summary>
        /// Copies every pre/post question of the current audit that has a non-blank answer into a
        /// saved row linked to the given header. The question is referenced by its OriginNpk.
        /// Exceptions are swallowed silently.
        /// </summary>
        public void Saved_PrePost(int NpkOfSavedAudit)
        {
            try
            {
                using (LocalDB localDB = new LocalDB())
                {
                    // Questions with blank answers are skipped entirely, so no row is saved for
                    // them.
                    List<Lweb_audit_setup_question> newQuestion = localDB.GetAllPrePostQuestions().Where(p => p.audit_link == AuditNpk && !string.IsNullOrWhiteSpace(p.CAnswer)).ToList();
                    if (newQuestion.Count() > 0)
                    {
                        foreach (Lweb_audit_setup_question item in newQuestion)
                        {
                            localDB.AddLSaved_PrePosts(new LSaved_PrePost
                            {
                                canswer = item.CAnswer,
                                nlink = NpkOfSavedAudit,
                                nquestion_link = item.OriginNpk,
                                type = item.type,
                                CPhoto = item.CPhoto,
                                PhotoNames = item.PhotoNames,
                                PhotoNotes = item.PhotoNotes
                            });
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes the saved pre/post rows of one saved audit. Only rows with a non-blank answer
        /// are matched, so blank-answer rows under that key stay in place.
        /// </summary>
        private void Delete_PrePosts(int _NpkOfSA)
        {
            try
            {
                using (LocalDB localDB = new LocalDB())
                {
                    List<LSaved_PrePost> newQuestion = localDB.GetAllLSaved_PrePosts().Where(p => p.nlink == _NpkOfSA && !string.IsNullOrWhiteSpace(p.canswer)).ToList();

                    if (newQuestion.Count() > 0)
                    {
                        foreach (LSaved_PrePost item in newQuestion)
                        {
                            localDB.DeleteSpecificLSaved_PrePost(item);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        //************** SAVED RESULTS
        private void Saved_Result(int NpkOfSaved_Audit, bool _isCalledByReturnToLater)
        {
            // Runs three passes in order: edited level-1 captions, answered level-2 questions,
            // then level-3 questions. Each pass re-reads GetExpanded_SurveyLevels. When
            // _isCalledByReturnToLater is true, live answers and OK flags are kept and photo
            // answers keep their text.
            try
            {
                // Stores the header key in the page's SavedAuditNpk field before any row is
                // written.
                SavedAuditNpk = NpkOfSaved_Audit;
                using (LocalDB localDB = new LocalDB())
                {
                    #region Savind Level1 CAPTION Results First                   

                    // A level-1 caption counts as edited when its description differs from its
                    // template text. Each edited caption is stored as a result with zero scores
                    // and a fixed marker note.
                    List<SSurvey_LevelMerged> captionArray = GetExpanded_SurveyLevels().Where(p => p.LCAPTION == true && p.SurveyLevel == (int)SurveyLevels.SL1 && p.mdesc_long != p.LCAPTION_TEMP).ToList();

                    if (captionArray.Count() > 0)
                    {
                        foreach (SSurvey_LevelMerged item in captionArray)
                        {
                            LSaved_Result sResult = new LSaved_Result
                            {
                                nlink = NpkOfSaved_Audit,
                                sl1_npk = item.OriginNPK,
                                sl2_npk = 0,
                                sl3_npk = 0,
                                nscore = 0,
                                nmaxscore = 0,
                                canswer = item.mdesc_long,
                                cnotes = "-- Note This SL1 HAS EDITED --"
                            };

                            localDB.AddLSaved_Results(sResult);

                            // After saving, the caption is reverted to its template text and
                            // template OK flag, so the next session starts from the original
                            // wording.
                            item.lOKOn = item.TemplOKOn;
                            item.mdesc_long = item.LCAPTION_TEMP;
                            localDB.UpdateSurvey_Level1(item);
                        }
                    }

                    #endregion

                    #region Saved Results for Level2
                    // Only level-2 rows with a non-blank answer and the colour App.Color001 are
                    // saved.
                    var _returnedSLArray = GetExpanded_SurveyLevels().Where(p => !string.IsNullOrWhiteSpace(p.CAnswer) && p.CColor == App.Color001 && p.SurveyLevel == (int)SurveyLevels.SL2).ToList();
                    if (_returnedSLArray.Count() > 0)
                    {
                        foreach (SSurvey_LevelMerged SL2Obj in _returnedSLArray)
                        {

                            int sl1Parent = 0;
                            // For types 0 and 1, the level-1 parent key is read from the row found
                            // by NLINK. For other types, NLINK is taken as the parent key
                            // directly. If that lookup finds nothing, the exception aborts the
                            // remaining passes and is logged below.
                            if (SL2Obj.NTYPE <= 1)
                                sl1Parent = localDB.GetSurvey_Level2ByOriginNPK(SL2Obj.NLINK).NPK;
                            else
                                sl1Parent = SL2Obj.NLINK;

                            var saved_Result = new LSaved_Result
                            {
                                nscore = QuaveVan.Common.ProcessManager.GetActualScore(SL2Obj),
                                nmaxscore = QuaveVan.Common.ProcessManager.GetMaxScore(SL2Obj),
                                NTYPE = SL2Obj.NTYPE, // this is a question type number
                                nlink = NpkOfSaved_Audit,
                                sl1_npk = sl1Parent,
                                sl2_npk = SL2Obj.OriginNPK,
                                sl3_npk = 0,
                                canswer = !string.IsNullOrWhiteSpace(SL2Obj.CAnswer) ? SL2Obj.CAnswer : "",
                                cnotes = !string.IsNullOrWhiteSpace(SL2Obj.CNote) ? SL2Obj.CNote : "",
                                CNoteShowHide = SL2Obj.CNoteShowHide,
                                CPhotoShowHide = SL2Obj.CPhotoShowHide,
                                IsAction = SL2Obj.FlagForRed,
                                ChoosenColor = SL2Obj.CChoosenColor,
                                QRPerson = SL2Obj.QRPerson
                            };

                            #region PHOTO BASE64 and NAME
                            // The photo fields are copied only when a photo is present. Otherwise
                            // cPhoto is set to an empty string and the other photo fields keep
                            // their defaults.
                            if (!string.IsNullOrWhiteSpace(SL2Obj.CPhoto))
                            {
                                saved_Result.cPhoto = !string.IsNullOrWhiteSpace(SL2Obj.CPhoto) ? SL2Obj.CPhoto : "";
                                saved_Result.PhotoNames = !string.IsNullOrWhiteSpace(SL2Obj.PhotoNames) ? SL2Obj.PhotoNames : "";
                                saved_Result.PhotoNotes = !string.IsNullOrWhiteSpace(SL2Obj.PhotoNotes) ? SL2Obj.PhotoNotes : "";
                                saved_Result.Photo_Base64For_Img1 = !string.IsNullOrWhiteSpace(SL2Obj.Photo_Base64For_Img1) ? SL2Obj.Photo_Base64For_Img1 : "";
                                saved_Result.Photo_Base64For_Img2 = !string.IsNullOrWhiteSpace(SL2Obj.Photo_Base64For_Img2) ? SL2Obj.Photo_Base64For_Img2 : "";
                                saved_Result.Photo_Base64For_Img3 = !string.IsNullOrWhiteSpace(SL2Obj.Photo_Base64For_Img3) ? SL2Obj.Photo_Base64For_Img3 : "";
                            }
                            else
                            {
                                saved_Result.cPhoto = "";
                            }
                            #endregion
                            #region Check for PhotoType
                            // For the photo-taking type, a normal save stores the photo names as
                            // the answer, while a return-to-later save keeps the raw answer.
                            if (SL2Obj.NTYPE == (int)QTypes.Q7_PHOTO_TAKING_TYPE)
                            {
                                saved_Result.canswer = _isCalledByReturnToLater ? SL2Obj.CAnswer : SL2Obj.PhotoNames;
                                saved_Result.PhotoNames = SL2Obj.PhotoNames;
                            }
                            #endregion
                            // The new result key links both the responsible person and the actions
                            // saved below.
                            int npkOfSavedResult = localDB.AddLSaved_Results(saved_Result);

                            // The responsible person whose QPK equals this question's origin key
                            // is repointed to the new result row.
                            if (IsQRPerson)
                            {
                                LResponsiblePerson getResPerson = localDB.GetAllRPersonList().Where(p => p.QPK == SL2Obj.OriginNPK).FirstOrDefault();
                                if (getResPerson != null)
                                {                                    
                                    getResPerson.SavedAuditPK = 0; // make saved audit PK=0, because of having new saved audit and new survey
                                    getResPerson.SavedQPK = npkOfSavedResult;
                                    localDB.UpdateRPerson(getResPerson);
                                }
                            }

                            // On a normal save, the question's OK flag is reset to its template
                            // value. On return-to-later, the live state is left as it is.
                            if (!_isCalledByReturnToLater)
                            {
                                SL2Obj.lOKOn = SL2Obj.TemplOKOn;
                                localDB.UpdateSurvey_Level2(SL2Obj);
                            }

                            // Actions are filed under the new result key, together with the
                            // question's level and its level-2 origin key.
                            Saved_Actions(npkOfSavedResult, SL2Obj.SurveyLevel, saved_Result.sl2_npk, _isCalledByReturnToLater);

                        }
                    }

                    #endregion Saved Results for Level 2

                    #region Saved Results for Level3
                    // Unlike level 2, level-3 rows are selected by colour alone, so rows with a
                    // blank answer are saved too.
                    var _returnedSL3Array = GetExpanded_SurveyLevels().Where(p => p.CColor == App.Color001 && p.SurveyLevel == (int)SurveyLevels.SL3).ToList();
                    if (_returnedSL3Array.Count() > 0)
                    {
                        foreach (SSurvey_LevelMerged SL3Obj in _returnedSL3Array)
                        {
                            // The level-1 key is found by loading the level-2 parent through the
                            // level-3 row's NLINK and taking that parent's NLINK.
                            int sl1Parent = localDB.GetSurvey_Level2ByOriginNPK(SL3Obj.NLINK).NLINK;

                            LSaved_Result saved_Result = new LSaved_Result
                            {
                                nscore = QuaveVan.Common.ProcessManager.GetActualScore(SL3Obj),
                                nmaxscore = QuaveVan.Common.ProcessManager.GetMaxScore(SL3Obj),
                                NTYPE = SL3Obj.NTYPE,
                                nlink = NpkOfSaved_Audit,
                                sl1_npk = sl1Parent,
                                sl2_npk = SL3Obj.NLINK,
                                sl3_npk = SL3Obj.OriginNPK,
                                canswer = !string.IsNullOrWhiteSpace(SL3Obj.CAnswer) ? SL3Obj.CAnswer : "",
                                cnotes = !string.IsNullOrWhiteSpace(SL3Obj.CNote) ? SL3Obj.CNote : "",
                                IsAction = SL3Obj.FlagForRed,
                                CNoteShowHide = SL3Obj.CNoteShowHide,
                                CPhotoShowHide = SL3Obj.CPhotoShowHide,
                                ChoosenColor = SL3Obj.CChoosenColor,
                                QRPerson = SL3Obj.QRPerson
                            };

                            // The photo fields are handled the same way as at level 2: copied when
                            // a photo exists, otherwise cPhoto is set to empty.
                            if (!string.IsNullOrWhiteSpace(SL3Obj.CPhoto))
                            {
                                saved_Result.cPhoto = !string.IsNullOrWhiteSpace(SL3Obj.CPhoto) ? SL3Obj.CPhoto : "";
                                saved_Result.PhotoNames = !string.IsNullOrWhiteSpace(SL3Obj.PhotoNames) ? SL3Obj.PhotoNames : "";
                                saved_Result.PhotoNotes = !string.IsNullOrWhiteSpace(SL3Obj.PhotoNotes) ? SL3Obj.PhotoNotes : "";
                                saved_Result.Photo_Base64For_Img1 = !string.IsNullOrWhiteSpace(SL3Obj.Photo_Base64For_Img1) ? SL3Obj.Photo_Base64For_Img1 : "";
                                saved_Result.Photo_Base64For_Img2 = !string.IsNullOrWhiteSpace(SL3Obj.Photo_Base64For_Img2) ? SL3Obj.Photo_Base64For_Img2 : "";
                                saved_Result.Photo_Base64For_Img3 = !string.IsNullOrWhiteSpace(SL3Obj.Photo_Base64For_Img3) ? SL3Obj.Photo_Base64For_Img3 : "";
                            }
                            else
                            {
                                saved_Result.cPhoto = "";                               
                            }

                            // Level-3 photo questions are detected with the Q6 type constant, and
                            // the answer follows the same return-to-later rule as level 2.
                            if (SL3Obj.NTYPE == (int)QTypes.Q6_PHOTO_TAKING_TYPE) // PHOTO TAKING TYPE
                            {
                                saved_Result.canswer = _isCalledByReturnToLater ? SL3Obj.CAnswer : SL3Obj.PhotoNames;
                                saved_Result.PhotoNames = SL3Obj.PhotoNames;
                            }

                            int npkOfSavedResult = localDB.AddLSaved_Results(saved_Result);

                            // Writes the new row's keys and scores to the console for tracing.
                            Console.WriteLine(string.Format("\n\n saved Result = Saved_AuditNpk:{0}, npk:{1},sl1_npk:{2}, sl2_npk:{3}, sl3_npk:{4}, nscore:{5}, nmaxscore:{6}  \n\n --------------------------------------------------------------------\n\n",
                                   saved_Result.nlink,
                                   npkOfSavedResult,
                                   saved_Result.sl1_npk,
                                   saved_Result.sl2_npk,
                                   saved_Result.sl3_npk,
                                   saved_Result.nscore,
                                   saved_Result.nmaxscore));


                            // The responsible-person link works as at level 2, matched on the
                            // level-3 origin key.
                            if (IsQRPerson)
                            {
                                LResponsiblePerson getResPerson = localDB.GetAllRPersonList().Where(p => p.QPK == SL3Obj.OriginNPK).FirstOrDefault();
                                if (getResPerson != null)
                                {
                                    getResPerson.SavedAuditPK = 0; // make saved audit PK=0, because of having new saved audit and new survey
                                    getResPerson.SavedQPK = npkOfSavedResult;
                                    localDB.UpdateRPerson(getResPerson);
                                }
                            }

                            // Level-3 OK flags are reset only on a normal save, using the level-3
                            // table.
                            if (!_isCalledByReturnToLater)
                            {
                                SL3Obj.lOKOn = SL3Obj.TemplOKOn;
                                localDB.UpdateSurvey_Level3(SL3Obj);
                            }

                            // Level-3 actions are keyed by the level-3 origin key rather than the
                            // level-2 one.
                            Saved_Actions(npkOfSavedResult, SL3Obj.SurveyLevel, saved_Result.sl3_npk, _isCalledByReturnToLater);
                        }
                    }

                    #endregion Saved Results for Survey Level 3
                }
            }
            catch (Exception Msg)
            {
                // Only the message is logged. Rows added before the failure are not removed here.
                using (FileHelper fileHelper = new FileHelper())
                    fileHelper.WriteText(Msg.Message, "SurveyLevel1/Saved_Result");
            }
        }

        /// <summary>
        /// Deletes every result of one saved audit, and each result's actions through
        /// Delete_Saved_Actions using that result's npk. Exceptions are swallowed silently.
        /// </summary>
        private void Delete_SavedResults(int _NpkOfSA)
        {
            try
            {
                using (LocalDB localDB = new LocalDB())
                {
                    List<LSaved_Result> savedResult = localDB.GetAllLSaved_Results().Where(p => p.nlink == _NpkOfSA).ToList();

                    if (savedResult.Count() > 0)
                    {
                        foreach (LSaved_Result item in savedResult)
                        {
                            localDB.DeleteSpecificLSaved_Result(item);
                            ////*************  SAVED ACTIONS ******
                            Delete_Saved_Actions(item.npk);
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion

    }
}
