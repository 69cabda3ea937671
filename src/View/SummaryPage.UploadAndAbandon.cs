/*
 * Runs the upload, abandon and email-entry steps of the audit summary page. The upload and
 * free-mode continue handlers check connectivity first. They then find the saved audit record for
 * the current audit, and either ask for a missing signature or schedule OnTimerTick. Abandon
 * clears the audit's answers and lookup selections and deletes its saved audit, results and
 * actions through DeleteAllSavedTables. It then replaces Application.Current.MainPage based on
 * NavParams. The connectivity handler keeps App.IsConnected and the upload button in step, and the
 * email handlers turn the continue flag on only for a valid address typed the same way twice.
 */
using System;
using System.Threading.Tasks;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms;
using System.Linq;
using Plugin.Connectivity.Abstractions;

namespace QuaveVan.View
{
    public partial class SummaryPage : ContentPage
    {
        /// <summary>
        /// When offline, this handler only shows an alert. When online in free mode, it opens the
        /// email prompt with its checkbox cleared and goes no further. In any other mode it runs
        /// the signature gate on the matching saved audit.
        /// </summary>
        private async void BtnFor_Upload_Clicked(object sender, EventArgs Args)
        {
            IsConncectionDetected = false;
            // The context is released by the explicit Dispose call at the end of the handler, not
            // by a using block.
            var ctx = new LocalDB();
            if (App.IsConnected == false)
            {
                if (App.IsFreeMode)
                {
                    await DisplayAlert("NO WIFI SIGNAL", "You need internet connection to generate Report", "OK");
                }
                else
                {
                    await DisplayAlert("NO WIFI/INTERNET SIGNAL", "Saved to upload later", "Continue");
                }
            }
            else
            {
                if (App.IsFreeMode)
                {
                    PageVm.IsEmailMePromptOn = true;
                    PageVm.IsEmailMeChecked = false;
                }
                else
                {
                    var allSavedAudits = ctx.GetAllLSaved_Audits();
                    // CurrentAudit is read inside the filter below for its OriginNpk, so it is
                    // looked up before the saved audits are filtered.
                    var CurrentAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    LSaved_Audit ExistingSavedAudit = null;
                    // The filter matches a saved audit with status "I" for the current audit, or
                    // one with status "N" whose Audit_Npk equals the current audit's OriginNpk;
                    // the first match is taken.
                    if (allSavedAudits != null && allSavedAudits.Where(p => (p.Status == "I" && p.Audit_Npk == NavParams.AuditNpk) || (p.Status == "N" && p.Audit_Npk == CurrentAudit.OriginNpk) == true) is var source && source.Count() > 0)
                    {
                        ExistingSavedAudit = source.FirstOrDefault();
                    }
                    // If no saved audit matches, the online non-free path ends with no visible
                    // change.
                    if (ExistingSavedAudit != null)
                    {
                        // The pad is hidden first, so it stays hidden when neither signature is
                        // missing and the timer branch runs.
                        SPnlFor_SignaturePad.IsVisible = false;
                        // Signature 1 is asked for first. Signature 2 is checked only when
                        // signature 1 is disabled or already present. For example, with LSIG1_ON
                        // true and Signature1 made only of spaces, pad 1 is shown and pad 2 stays
                        // hidden.
                        if (CurrentAudit.LSIG1_ON == true && string.IsNullOrWhiteSpace(ExistingSavedAudit.Signature1) == true)
                        {
                            padView1.IsVisible = true;
                            EntryFor_padView1.IsVisible = true;
                            EntryFor_padView1_Comment.IsVisible = true;
                            EntryFor_padView2_Comment.IsVisible = false;
                            EntryFor_padView2.IsVisible = false;
                            padView2.IsVisible = false;
                            LblFor_SignaturePadTitle.Text = CurrentAudit.CSIG1_CAPTION.Trim();
                            SPnlFor_SignaturePad.IsVisible = true;
                            // The upload button and the list are hidden while a pad is showing, so
                            // the upload cannot be started again until the signature step is done.
                            BtnFor_Upload.IsVisible = false;
                            listViewFor_Slevel1.IsVisible = false;
                        }
                        else if (CurrentAudit.LSIG2_ON == true && string.IsNullOrWhiteSpace(ExistingSavedAudit.Signature2) == true)
                        {
                            padView2.IsVisible = true;
                            EntryFor_padView2.IsVisible = true;
                            EntryFor_padView2_Comment.IsVisible = true;
                            EntryFor_padView1_Comment.IsVisible = false;
                            EntryFor_padView1.IsVisible = false;
                            padView1.IsVisible = false;
                            SPnlFor_SignaturePad.IsVisible = true;
                            LblFor_SignaturePadTitle.Text = CurrentAudit.CSIG2_CAPTION.Trim();
                            BtnFor_Upload.IsVisible = false;
                            listViewFor_Slevel1.IsVisible = false;
                        }
                        else
                        {
                            // Once every enabled signature is present, the upload goes on through
                            // OnTimerTick, which is scheduled on the Device timer about 1 ms
                            // later.
                            Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTick);
                        }
                    }
                }
            }
            ctx.Dispose();
        }
        /// <summary>
        /// Abandon runs only after the user taps CONFIRM; tapping NO returns with nothing changed.
        /// </summary>
        private async void MethodFor_Abandon()
        {
            if (await DisplayAlert("WARNING",
                "\nIf you select CONFIRM, all Audit information entered will be cleared and not retrievable.\n\nPlease CONFIRM you wish to delete ALL data for this Audit.",
                "CONFIRM",
                "NO"))
            {
                using (var ctx = new LocalDB())
                {
                    // Only questions of this audit that are not already "Red" and have a non-empty
                    // answer are reset. A question that is "Red" or has an empty answer is left as
                    // it is.
                    var questList = ctx.GetAllPrePostQuestions().Where(p => p.audit_link == NavParams.AuditNpk && p.color != "Red" && p.CAnswer != "").ToList();
                    foreach (var _Q in questList)
                    {
                        _Q.CAnswer = "";
                        _Q.CPhoto = "";
                        _Q.CPhotoShowHide = false;
                        _Q.PhotoNotes = "";
                        // Type 9 questions lose their answer, photo and notes but keep their
                        // PhotoNames and their color.
                        if (_Q.type != 9)
                        {
                            _Q.PhotoNames = "";
                            _Q.color = "Red";
                        }
                        // Each question is written back on its own, one update per question.
                        ctx.UpdatePrePostQuestion(_Q);
                    }
                    // Resets the selected lookup options of this audit's questions.
                    var AuditQuestionKeys = ctx.GetAllPrePostQuestions().Where(q => q.audit_link == NavParams.AuditNpk).Select(q => q.OriginNpk).ToList();
                    // Lookups are tied to questions by question_link against each question's
                    // OriginNpk, not its own key.
                    var LookupSelectedOptions = ctx.GetAllPrePostLookup().Where(p => p.IsSelected == true && AuditQuestionKeys.Contains(p.question_link)).ToList();
                    if (LookupSelectedOptions.Count() > 0)
                    {
                        foreach (var PPL in LookupSelectedOptions)
                        {
                            PPL.IsSelected = false;
                            ctx.UpdatePrePostLookup(PPL);
                        }
                    }
                    // DeleteAllSavedTables opens its own LocalDB while this context is still open.
                    DeleteAllSavedTables();
                }
                // This route is taken when either HHunter or LBA is set.
                if ((NavParams.HHunter || NavParams.LBA) == true)
                {
                    using (var ctx = new LocalDB())
                    {
                        var allAudits = ctx.GetAllAuditList().ToList();
                        if (allAudits.Count() > 0)
                        {
                            // The HHunter flag is recomputed from the type 3 audits. It becomes
                            // false if any of them has a tier flag on, and true if type 3 audits
                            // exist but none has a tier flag on. It keeps its value if there are
                            // no type 3 audits.
                            var hazardAudits = allAudits.Where(p => p.nSpecificType == 3);
                            if (hazardAudits.Count() > 0)
                            {
                                if (hazardAudits.Any(p => p.LTIER_L1ON == true || p.LTIER_L2ON == true || p.LTIER_L3ON == true))
                                {
                                    NavParams.HHunter = false;
                                }
                                else
                                {
                                    NavParams.HHunter = true;
                                }
                            }
                        }
                    }
                    DialogHelper.ShowLoading("Loading...");
                    Application.Current.MainPage = new Main_Page();
                }
                else if (App.IsEventModeOn == true)
                {
                    Application.Current.MainPage = new EventPage();
                }
                else
                {
                    // A LocationLevel other than 1, 2 or 3 leaves the current page in place and
                    // shows no loading dialog.
                    switch (NavParams.LocationLevel)
                    {
                        case 1:
                            DialogHelper.ShowLoading("Loading...");
                            Application.Current.MainPage = new Location01();
                            break;
                        case 2:
                            DialogHelper.ShowLoading("Loading...");
                            Application.Current.MainPage = new Location02();
                            break;
                        case 3:
                            DialogHelper.ShowLoading("Loading...");
                            Application.Current.MainPage = new Location03();
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Deletes the incomplete saved audit for the current audit, level and tier. Children are
        /// deleted before parents: each result's actions, then the result, then the audit itself.
        /// </summary>
        private void DeleteAllSavedTables()
        {
            int TierNpk;
            LSaved_Audit IncompleteAudit;
            using (var ctx = new LocalDB())
            {
                TierNpk = 0;
                // A LocationLevel outside 1 to 3 leaves TierNpk at 0, so only a saved audit with
                // tier 0 would match.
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
                // For example, with LocationLevel 2 and Ltier02 equal to 15, this takes the first
                // saved audit for this audit with Tier_Level 2, Tier_Npk 15 and Status "I".
                IncompleteAudit = ctx.GetAllLSaved_Audits().Where(p => p.Audit_Npk == NavParams.AuditNpk && p.Tier_Level == NavParams.LocationLevel && p.Tier_Npk == TierNpk && p.Status == "I").FirstOrDefault();
                if (IncompleteAudit != null)
                {
                    // Results link to the saved audit through nlink, and actions link to a result
                    // through nLink.
                    var SavedResults = ctx.GetAllLSaved_Results().Where(p => p.nlink == IncompleteAudit.npk).ToList();
                    if (SavedResults.Count() > 0)
                    {
                        foreach (var SavedQ in SavedResults)
                        {
                            var SavedAction = ctx.GetAllLSaved_Actions().Where(p => p.nLink == SavedQ.npk).ToList();
                            if (SavedAction.Count() > 0)
                            {
                                foreach (var _Action in SavedAction)
                                {
                                    ctx.DeleteSpecificLSaved_Action(_Action);
                                }
                            }
                            ctx.DeleteSpecificLSaved_Result(SavedQ);
                        }
                    }
                    // SelectedEventID is reset to -1 only when an incomplete saved audit was found
                    // and deleted.
                    NavParams.SelectedEventID = -1;
                    ctx.DeleteSpecificLSaved_Audit(IncompleteAudit);
                }
            }
        }
        /// <summary>
        /// Continues a free-mode upload after the email prompt, using the same connectivity check
        /// and saved-audit lookup as the upload button but with no signature gate. If no saved
        /// audit matches, nothing happens.
        /// </summary>
        private async void FreeModeContinue_Tapped(object sender, EventArgs e)
        {
            IsConncectionDetected = false;
            var ctx = new LocalDB();
            if (App.IsConnected == false)
            {
                if (App.IsFreeMode == true)
                {
                    await DisplayAlert("NO WIFI SIGNAL", "You need internet connection to generate Report", "OK");
                }
                else
                {
                    await DisplayAlert("NO WIFI/INTERNET SIGNAL", "Saved to upload later", "Continue");
                }
            }
            else
            {
                var allSavedAudits = ctx.GetAllLSaved_Audits();
                var CurrentAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                LSaved_Audit ExistingSavedAudit = null;
                if (allSavedAudits != null && allSavedAudits.Where(p => (p.Status == "I" && p.Audit_Npk == NavParams.AuditNpk) || (p.Status == "N" && p.Audit_Npk == CurrentAudit.OriginNpk) == true) is var source && source.Count() > 0)
                {
                    ExistingSavedAudit = source.FirstOrDefault();
                }
                if (ExistingSavedAudit != null)
                {
                    if (App.IsFreeMode == true)
                    {
                        ExistingSavedAudit.Rules = "IsFreeMode:true|IsReportToEmail:true|IsReturnGeneratedReport:false|EmailAddress:" + EntrFor_EmailMe.Text;
                        ctx.UpdateSavedAudit(ExistingSavedAudit);
                    }
                    SPnlFor_SignaturePad.IsVisible = false;
                    // The pad is hidden before OnTimerTick is scheduled, the same way as the final
                    // branch of the upload handler.
                    Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTick);
                }
            }
            ctx.Dispose();
        }
        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Going online only shows and enables the upload button again; it does not start an
            // upload.
            if (e.IsConnected)
            {
                App.IsConnected = true;
                BtnFor_Upload.IsEnabled = true;
                BtnFor_Upload.IsVisible = true;
            }
            else
            {
                // Going offline always sets UploadLater. While IsBusyFRL is set, CheckConcetion
                // handles the loss and the button is left as it was; otherwise the button is
                // hidden.
                UploadLater = true;
                App.IsConnected = false;
                if (baseViewModel.IsBusyFRL == true)
                {
                    CheckConcetion();
                }
                else
                {
                    // App.IsConnected was set to false just above, so this test comes down to
                    // IsConncectionDetected being false.
                    if (IsConncectionDetected == false && App.IsConnected == false)
                    {
                        IsConncectionDetected = true;
                    }
                    BtnFor_Upload.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Returning true consumes the hardware back press, so the page stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;
        }
        #region Animation -- 
        /// <summary>
        /// Showing the note sets both layers to opacity 0 before raising the popup flag, so they
        /// fade in from invisible. The background fades to 0.8 and then the frame fades to 1, one
        /// after the other, for about 500 ms in all.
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

                if (PageVm.IsAuditNoteOn == true)
                {
                    // Calling Unfocus before Focus makes the editor take focus again even if it
                    // already had it.
                    EditorFor_AuditNote.Unfocus();
                    EditorFor_AuditNote.Focus();
                }
            }
            else
            {
                // Hiding runs the fades in the same order and lowers the popup flag only after
                // both finish, then waits 60 ms before returning.
                await GFor_AuditNoteBg.FadeTo(0, 250, Easing.CubicInOut);
                await FrmFor_AuditNoteContainer.FadeTo(0, 250, Easing.CubicInOut);
                PageVm.IsAuditPopupOn = false;
                EditorFor_AuditNote.Unfocus();
                await Task.Delay(60);
            }
        }
        #endregion

        /// <summary>
        /// Each image handler toggles its own note and hides the other two, so at most one image
        /// note shows at a time.
        /// </summary>
        private void Img1_TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            SpnlFor_Img1Note.IsVisible = SpnlFor_Img1Note.IsVisible ? false : true;
            SpnlFor_Img2Note.IsVisible = false;
            SpnlFor_Img3Note.IsVisible = false;
        }
        private void Img2_TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            SpnlFor_Img2Note.IsVisible = SpnlFor_Img2Note.IsVisible ? false : true;
            SpnlFor_Img1Note.IsVisible = false;
            SpnlFor_Img3Note.IsVisible = false;
        }
        private void Img3_TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            SpnlFor_Img3Note.IsVisible = SpnlFor_Img3Note.IsVisible ? false : true;
            SpnlFor_Img1Note.IsVisible = false;
            SpnlFor_Img2Note.IsVisible = false;
        }

        private void EntrFor_EmailMe_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// Null or empty text does nothing. For a valid address, the continue flag is true only
        /// when the repeat entry matches exactly, including letter case. For an invalid address, an
        /// alert is shown and the flag keeps its previous value.
        /// </summary>
        private async void EntrFor_EmailMe_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                if ((sender as Entry).Text?.Length > 0)
                {
                    if (ProcessManager.IsValidEmail((sender as Entry).Text))
                    {
                        PageVm.IsEmailMeContinueBtnOn = string.IsNullOrWhiteSpace((sender as Entry).Text) == false && EntrFor_RepeatEmail.Text == (sender as Entry).Text;
                    }
                    else
                    {
                        await DisplayAlert("", "Please check the E-Mail: \'" + (sender as Entry).Text + "\' and try again.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the check is shown to the user as an alert instead of being
                // rethrown.
                await DisplayAlert("Debug Mode! ", "\nException Detail:" + ex.Message, "OK");
            }
        }
        /// <summary>
        /// This runs on every keystroke, so it shows no alert for an invalid address. The flag
        /// keeps its value until the repeat text is valid and non-empty.
        /// </summary>
        private async void EntrFor_RepeatEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if ((sender as Entry).Text?.Length > 0)
                {
                    if (ProcessManager.IsValidEmail((sender as Entry).Text))
                    {
                        PageVm.IsEmailMeContinueBtnOn = string.IsNullOrWhiteSpace(EntrFor_EmailMe.Text) == false && (sender as Entry).Text == EntrFor_EmailMe.Text;
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Debug Mode! ", "\nException Detail:" + ex.Message, "OK");
            }
        }
        /// <summary>
        /// Runs the same match check as the text-changed handler, but also alerts when the repeated
        /// address is invalid.
        /// </summary>
        private async void EntrFor_RepeatEmail_UnFocused(object sender, FocusEventArgs e)
        {
            try
            {
                if ((sender as Entry).Text?.Length > 0)
                {
                    if (ProcessManager.IsValidEmail((sender as Entry).Text))
                    {
                        PageVm.IsEmailMeContinueBtnOn = string.IsNullOrWhiteSpace(EntrFor_EmailMe.Text) == false && (sender as Entry).Text == EntrFor_EmailMe.Text;
                    }
                    else
                    {
                        await DisplayAlert("", "Please check the E-Mail: \'" + (sender as Entry).Text + "\' and try again.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Debug Mode! ", "\nException Detail:" + ex.Message, "OK");
            }
        }
        /// <summary>
        /// Shows the scores and hides the level list.
        /// </summary>
        private void BtnForScores_Tapped(object sender, EventArgs e)
        {
            PageVm.IsScoresOn = true;
            listViewFor_Slevel1.IsVisible = false;
        }
    }
}
