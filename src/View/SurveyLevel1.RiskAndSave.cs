/*
 * Handles the risk-matrix question on the survey page and the saving of the audit to the local
 * database. The two list handlers record and highlight a severity and a likelihood; once both are
 * set, CalculateRiskMatrix finds the matching matrix row, colours the rating display and reveals
 * the Continue button. Continue writes the rating into the selected survey level and the answer
 * field, and Abandon closes the matrix instead. OnTimerTick counts ticks and, at 100, runs
 * Saved_Audit and moves on to the summary. Saved_Audit and SaveForReturnToItLater each replace any
 * matching in-progress ("I") saved audit with a new record and then store its pre/post rows and
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using QuaveVan.Common;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// Setting the ListView's SelectedItem back to null below raises this event again with a
        /// null item, which the first guard ignores. Clearing it lets the same row be tapped again.
        /// </summary>
        private void Severity_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) return;
            SelectedSeverityObj = e.SelectedItem as LAudits_Risk_Severity;
            ((ListView)sender).SelectedItem = null;
            LblFor_TitleOfSeverity.Text = "Selected Severity :[" + SelectedSeverityObj.cDesc + "]";
            // The Select lambda only runs because ToList forces the query to be enumerated. Every
            // severity row is reset to the unselected grey before the chosen one is marked.
            PageVm.SeverityList.Select(p => { p.IsSelected = false; p.Color = "#CCCCCC"; return p; }).ToList();
            // The rating can only be looked up once both axes are chosen. Picking likelihood first
            // and severity second still reaches CalculateRiskMatrix, because each handler checks
            // the other selection.
            if (SelectedLikelihoodObj != null)
            {
                CalculateRiskMatrix(SelectedSeverityObj.nId, SelectedLikelihoodObj.nId);
            }
            // FirstOrDefault stops after the first row whose nId matches, so only that row is
            // marked selected and darker, even if ids repeat.
            PageVm.SeverityList.Where(p => p.nId == SelectedSeverityObj.nId).Select(p => { p.IsSelected = true; p.Color = "#a3a3a3"; return p; }).FirstOrDefault();
            // Reassigning the BindingContext makes the list pick up the changed IsSelected and
            // Color values.
            listViewFor_Severity.BindingContext = PageVm;
        }

        /// <summary>
        /// Mirror of Severity_ItemSelected for the likelihood axis, with the same null guard,
        /// reset, lookup and highlight steps.
        /// </summary>
        private void Likelihood_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) return;

            SelectedLikelihoodObj = e.SelectedItem as LAudits_Risk_Likelihood;
            ((ListView)sender).SelectedItem = null;
            LblFor_TitleOfLikelihood.Text = "Selected Likelihood :[" + SelectedLikelihoodObj.cDesc + "]";

            PageVm.LikelihoodList.Select(p => { p.IsSelected = false; p.Color = "#CCCCCC"; return p; }).ToList();
            if (SelectedSeverityObj != null)
            {
                CalculateRiskMatrix(SelectedSeverityObj.nId, SelectedLikelihoodObj.nId);
            }
            PageVm.LikelihoodList.Where(p => p.nId == SelectedLikelihoodObj.nId).Select(p => { p.IsSelected = true; p.Color = "#a3a3a3"; return p; }).FirstOrDefault();
            listViewFor_Likelihood.BindingContext = PageVm;
        }

        /// <summary>
        /// Returns the trimmed cRisk text of the first matrix row whose nSeverity and nLikelihood
        /// match, or "" when no row matches or any step throws. As a side effect, a match colours
        /// the rating frame and the selected-rating button, sets the label to "Risk Rating [text]"
        /// and shows the Continue button. A miss leaves the earlier display as it was.
        /// </summary>
        private string CalculateRiskMatrix(int _severityID, int _likelihoodID)
        {
            string ReturnedTxt = "";
            try
            {
                using(LocalDB dB = new LocalDB())
                {
                    var ReturnedValue = dB.GetAllLAudits_Risk_Matrix().Where(p => p.nSeverity == _severityID && p.nLikelihood == _likelihoodID).FirstOrDefault();
                    
                    if (ReturnedValue != null)
                    {
                        // TrimEnd strips trailing padding, so a stored "High  " is returned and
                        // shown as "High".
                        ReturnedTxt = ReturnedValue.cRisk.TrimEnd();
                        FrameFor_RiskRateDisplay.BackgroundColor = Color.FromHex(ReturnedValue.Color);
                        BtnFor_SelectedRiskMatrix.BackgroundColor = Color.FromHex(ReturnedValue.Color);

                        LblFor_RiskRateDisplay.TextColor = Color.FromHex(ReturnedValue.ColorText);
                        LblFor_RiskRateDisplay.Text = "Risk Rating [" + ReturnedTxt + "]";
                        FrameFor_RiskRateDisplay.IsVisible = true;
                        BtnFor_RiskContinue.IsVisible = true;
                    }
                } 
            }
            catch (Exception)
            {
                return ReturnedTxt;
            }
            return ReturnedTxt;
        }

        /// <summary>
        /// Closes the matrix without recording anything: the dialog and its Save button are hidden,
        /// and the level list comes back with no selection.
        /// </summary>
        private void BtnFor_RiskAbandon_Clicked(object sender, EventArgs e)
        {
            PageVm.IsRiskMatrixOn = false;
            CustomDialog.IsVisible = false;
            BtnFor_CustomDialog_Save.IsVisible = false;
            listViewFor_Slevels.IsVisible = true;
            listViewFor_Slevels.SelectedItem = null;
        }

        /// <summary>
        /// Continue only becomes visible through CalculateRiskMatrix, which is only reached once
        /// both selections exist, so both objects are normally set here. Any exception is reported
        /// in an alert and not rethrown.
        /// </summary>
        private async void BtnFor_RiskContinue_Clicked(object sender, EventArgs e)
        {
            try
            {
                using(LocalDB dB = new LocalDB())
                {
                    // The rating is stored on the selected level as
                    // "rating|severityId|likelihoodId". For example, rating "High" with severity 2
                    // and likelihood 3 gives "High|2|3". CalculateRiskMatrix runs again here to
                    // get that text.
                    if (listViewFor_Slevels.SelectedItem != null)
                    {
                        (listViewFor_Slevels.SelectedItem as SSurvey_LevelMerged).PhotoNames = string.Format("{0}|{1}|{2}", CalculateRiskMatrix(SelectedSeverityObj.nId, SelectedLikelihoodObj.nId), SelectedSeverityObj.nId, SelectedLikelihoodObj.nId);
                        (listViewFor_Slevels.SelectedItem as SSurvey_LevelMerged).CAnswer = !string.IsNullOrWhiteSpace(LblFor_RiskRateDisplay.Text) ? LblFor_RiskRateDisplay.Text : "--";
                    }
                   // "--" stands in for the answer when the rating label is blank.
                   EntrFor_Answer.Text = !string.IsNullOrWhiteSpace(LblFor_RiskRateDisplay.Text) ? LblFor_RiskRateDisplay.Text : "--"; ;
                   SPanelFor_CNote.IsVisible = true;
                   BtnFor_SelectedRiskMatrix.IsVisible = true;
                   SPanelFor_AnsweredRiskMatrix.IsVisible = true;
                   BtnFor_SelectedRiskMatrixClear.IsVisible = true;
                   // The answer button shows the same "Risk Rating [...]" label text that was
                   // copied into the answer.
                   BtnFor_SelectedRiskMatrix.Text = LblFor_RiskRateDisplay.Text;
                    AnswerProcess(15, true, false);
                    PageVm.IsRiskMatrixOn = false;
                    BtnFor_CustomDialog_Save.IsVisible = true;
                }
            }
            catch (Exception err)
            {

                await DisplayAlert("Error Saving Risk", "there was an Error Saving the Risk Field\n\n" + err.Message, "Close");
            }
        }

        /// <summary>
        /// Each call first hides the complete-button panel. While TimerStarted is false, each call
        /// queues the "PREPARING SUMMARY" busy dialog and returns true after incrementing Iterator.
        /// When Iterator is already 100, the loop body runs once: it saves, navigates, resets
        /// Iterator to 0 and returns false. So from 99, one tick raises it to 100 and the next tick
        /// saves. Once TimerStarted is true, every later call returns false at once.
        /// </summary>
        private bool OnTimerTick()
        {
           
            SPanelFor_ComplateButton.IsVisible = false;
            if (TimerStarted == false)
            {
                // UI changes are marshalled to the main thread because this method may run off it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await FuncForCustomDialog("PREPARING SUMMARY", "Please wait as this will take a few seconds");
                });
                while (Iterator == 100)
                {
                    TimerStarted = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await FuncForCustomDialog("PREPARING SUMMARY", "Please wait as this will take a few seconds");
                    });
                    // The body of Saved_Audit has no await before its catch, so its database
                    // writes run before this call returns. Navigation therefore follows the save
                    // unless Saved_Audit ends in its error alert.
                    Saved_Audit();
                    NavToSummeryPage();
                    BtnFor_AllComplated.IsEnabled = true;
                    Iterator = 0;
                    return false;
                }
                Iterator++;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Puts the page into its busy state through baseViewModel. It hides the back image and the
        /// level list and disables the all-completed button, then waits 60 ms before finishing.
        /// </summary>
        async Task FuncForCustomDialog(string _title, string _content)
        {
            baseViewModel.IsBusyFRL = true;
            baseViewModel.Title = _title;
            baseViewModel._Content = _content;
            ImgFor_Back.IsVisible = false;
            BtnFor_AllComplated.IsEnabled = false;
            listViewFor_Slevels.IsVisible = false;
            await Task.Delay(60);
        }
        /// <summary>
        /// Finalises the audit. Any in-progress saved audit for the same event (or -1 outside event
        /// mode), location, level and audit is deleted with everything linked to it. A new "I"
        /// record is then added, and its pre/post rows and results are saved under the new key.
        /// </summary>
        public async void Saved_Audit()
        {
            try
            {
                using (LocalDB dB = new LocalDB())
                {

                    var returned = dB.GetAllLSaved_Audits().Where(eli =>
                        eli.AuditEventID == (App.IsEventModeOn ? NavParams.SelectedEventID : -1) &&
                        eli.Tier_Npk == NavParams.LocationNPK &&
                        eli.Tier_Level == NavParams.LocationLevel &&
                        eli.Audit_Npk == NavParams.AuditNpk &&
                        eli.Status == "I").ToList();

                    if (returned.Count() > 0)
                    {
                        // Deletion works from the children up. For each saved result it deletes
                        // the result, calls DeleteAllModify, and deletes the actions whose nLink
                        // is that result's npk. It then deletes the audit's pre/post rows and
                        // finally the audit itself.
                        foreach (var item in returned)
                        {
                            // ToList takes a snapshot of the matching rows, so deleting inside the
                            // loop does not change the sequence being enumerated.
                            foreach (LSaved_Result dr in dB.GetAllLSaved_Results().Where(p => p.nlink == item.npk).ToList())
                            {
                                dB.DeleteSpecificLSaved_Result(dr);
                                dB.DeleteAllModify();
                                foreach (LSaved_Actions ln in dB.GetAllLSaved_Actions().Where(p => p.nLink == dr.npk).ToList())
                                {                                    
                                    dB.DeleteSpecificLSaved_Action(ln);
                                }
                            }

                            foreach (LSaved_PrePost prp in dB.GetAllLSaved_PrePosts().Where(p => p.nlink == item.npk).ToList())
                            {
                                dB.DeleteSpecificLSaved_PrePost(prp);
                            }

                            dB.DeleteSpecificLSaved_Audit(item);
                        }
                    }

                    luser = dB.GetUser();
                    var currentAudit = dB.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    LSaved_Audit Audit = new LSaved_Audit()
                    {
                        AuditEventID = App.IsEventModeOn ? NavParams.SelectedEventID : -1,
                        Tier_Npk = Location_NPK,
                        Tier_Level = NavParams.LocationLevel,
                        Audit_Npk = NavParams.AuditNpk,
                        User_Npk = luser.UserID,
                        DisplayName = !string.IsNullOrWhiteSpace(luser.OldDisplay_name) ? luser.OldDisplay_name : luser.cDisplay_name,
                        Status = "I",
                        Signature = "",
                        SendDateTime = null,
                        AuditDateTimeStart = NavParams.AuditStartTime,
                        AuditDateTimeFinish = DateTime.Now,
                        Audit_Name = NavParams.AuditTitle,
                        Audit_Notes = !string.IsNullOrWhiteSpace(NavParams.AuditNotes) ? NavParams.AuditNotes : "",
                        Audit_Photo = "",
                        Version = Device.RuntimePlatform + " " + App.VersionNumber_OnClient,
                        nRunningScore = currentAudit.nRunningScore
                    };

                    // A signature is carried over only when its slot is switched on and a
                    // signature exists. The name comes from the page's entry field, not from the
                    // stored audit.
                    if (currentAudit.LSIG1_ON && !string.IsNullOrWhiteSpace(currentAudit.Signature1))
                    {
                        Audit.Signature1 = currentAudit.Signature1;
                        Audit.Signature1Base64 = currentAudit.Signature1Base64;
                        Audit.Signature1_Name = !string.IsNullOrWhiteSpace(EntryFor_padView1.Text) ? EntryFor_padView1.Text : "";
                        Audit.Signature1_Comments = !string.IsNullOrWhiteSpace(currentAudit.Signature1_Comments) ? currentAudit.Signature1_Comments : "";
                    }

                    if (currentAudit.LSIG2_ON && !string.IsNullOrWhiteSpace(currentAudit.Signature2))
                    {
                        Audit.Signature2 = currentAudit.Signature2;
                        Audit.Signature2Base64 = currentAudit.Signature2Base64;
                        Audit.Signature2_Name = !string.IsNullOrWhiteSpace(EntryFor_padView2.Text) ? EntryFor_padView2.Text : "";
                        Audit.Signature2_Comments = !string.IsNullOrWhiteSpace(currentAudit.Signature2_Comments) ? currentAudit.Signature2_Comments : "";
                    }

                    ReturnedNpkOfSavedAudit = dB.AddLSaved_Audits(Audit);

                    // Only after the new record has a positive key are the signatures cleared from
                    // the source audit, so a later run of this audit starts unsigned.
                    if (ReturnedNpkOfSavedAudit > 0)
                    {
                        currentAudit.Signature1 = "";
                        currentAudit.Signature1_Name = "";
                        currentAudit.Signature1Base64 = "";
                        currentAudit.Signature1_Comments = "";
                        currentAudit.Signature2 = "";
                        currentAudit.Signature2_Name = "";
                        currentAudit.Signature2Base64 = "";
                        currentAudit.Signature2_Comments = "";
                        dB.UpdateSpecificAudit(currentAudit);
                    }

                    // The due date of the first list entry for this location is recomputed only
                    // when both frequency and timebase are positive after NullCheck. Otherwise the
                    // entry is written back with only those two fields normalised.
                    var returned_LBA = dB.GetAllLBAList().Where(p => p.n_Stier_id == NavParams.LocationNPK).FirstOrDefault();
                    if (returned_LBA != null)
                    {
                        returned_LBA.nauditFreq = NullCheck(returned_LBA.nauditFreq.ToString());
                        returned_LBA.nauditTimebase = NullCheck(returned_LBA.nauditTimebase.ToString());
                        if (returned_LBA.nauditFreq > 0 && returned_LBA.nauditTimebase > 0)
                        {
                            returned_LBA.due_date = CalculateDueDate(returned_LBA.nauditFreq.Value, returned_LBA.nauditTimebase.Value);
                        }
                        dB.UpdateSpecificLBA(returned_LBA);
                    }
                    Saved_PrePost(ReturnedNpkOfSavedAudit);
                    // Here the second argument is false; SaveForReturnToItLater passes true.
                    Saved_Result(ReturnedNpkOfSavedAudit, false);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Fail!...", "Description of error is:", ex.Message);
            }
        }
        /// <summary>
        /// Stores the audit as in progress so it can be resumed. Unlike Saved_Audit, the match
        /// includes the current user and ignores the event id. Linked existing actions are detached
        /// rather than deleted.
        /// </summary>
        public async void SaveForReturnToItLater()
        {
            try
            {
                using (LocalDB dB = new LocalDB())
                {
                    luser = dB.GetUser();
                    LAuditList currentAudit = dB.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    List<LSaved_Audit> Checkifitemexist = dB.GetAllLSaved_Audits().Where(p => p.Tier_Npk == Location_NPK
                                                                                    && p.Tier_Level == NavParams.LocationLevel
                                                                                    && p.Audit_Npk == NavParams.AuditNpk
                                                                                    && p.User_Npk == luser.UserID
                                                                                    && p.Status == "I").ToList();
                    if (Checkifitemexist.Count() > 0)
                    {
                        foreach (LSaved_Audit SAItem in Checkifitemexist)
                        {
                            Delete_PrePosts(SAItem.npk);
                            Delete_SavedResults(SAItem.npk);

                            // Existing actions with Status below 3 that point at the replaced
                            // record get nlink -1, so deleting that record does not leave them
                            // pointing at a removed key.
                            List<LSaved_Existing_Action> returned_existing_actions = dB.GetAllLSaved_Existing_Actions().Where(p => p.Status < 3 && p.nlink == SAItem.npk).ToList();

                            if(returned_existing_actions.Count() > 0)
                            {
                                foreach (var items in returned_existing_actions)
                                {
                                    items.nlink = -1;
                                    dB.UpdateSaved_Existing_Action(items);
                                }
                            }
                            dB.DeleteSpecificLSaved_Audit(SAItem);
                        }
                    }

                    // The new record also copies the audit's notes and photo settings and the
                    // QR-person flag, none of which Saved_Audit sets.
                    var result = dB.AddLSaved_Audits(new LSaved_Audit()
                    {
                        Audit_Notes = NavParams.AuditNotes,
                        isAuditNotesOn = currentAudit.isAuditNotesOn,
                        isAuditPhotoOn = currentAudit.isAuditPhotoOn,
                        AuditPhotoName = currentAudit.AuditPhotoName,
                        AuditPhotoPath = currentAudit.AuditPhotoPath,
                        AuditEventID = App.IsEventModeOn ? NavParams.SelectedEventID : -1,
                        Tier_Npk = Location_NPK,
                        Tier_Level = NavParams.LocationLevel,
                        Audit_Npk = NavParams.AuditNpk,
                        User_Npk = luser.UserID,
                        DisplayName = !string.IsNullOrWhiteSpace(luser.OldDisplay_name) ? luser.OldDisplay_name : luser.cDisplay_name,
                        Status = "I",
                        Signature = "",
                        SendDateTime = null,
                        AuditDateTimeStart = NavParams.AuditStartTime,
                        AuditDateTimeFinish = DateTime.Now,
                        Audit_Name = NavParams.AuditTitle,
                        IsQRPerson = NavParams.IsQRPerson,
                        Version = Device.RuntimePlatform + " " + App.VersionNumber_OnClient
                    });
                    // Child rows are written only when the insert returned a positive key, so they
                    // are never stored against a missing parent.
                    if (result > 0)
                    {
                        Saved_PrePost(result);
                        Saved_Result(result, true);
                        Saved_ExistingAction(result);
                    }

                    // In event mode with a real event id, the event is marked "Continue" and not
                    // completed, with a new background colour and icon, so it shows as resumable.
                    if(App.IsEventModeOn && NavParams.SelectedEventID > -1)
                    {
                        var CurrentEvents = dB.GetSpecificAuditEventByNpk(NavParams.SelectedEventID);
                        CurrentEvents.AuditStatus = "Continue";
                        CurrentEvents.ColorBg = "#FFA500";
                        CurrentEvents.IsCompleted = false;
                        CurrentEvents.Icon = "\uF7C2";
                        dB.UpdateSpecificAuditEvent(CurrentEvents);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user in an alert with the exception message and are not
                // rethrown.
                await DisplayAlert("Unexpected activity happened.", "Please Contact Example Systems Co. \nHere is Description of failure :", ex.Message);
            }
        }
    }
}
