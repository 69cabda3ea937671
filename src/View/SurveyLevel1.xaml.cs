/*
 * Handles this survey page's events: connectivity changes, confirmation dialogs, date and numeric
 * answer entry, caption renaming and question guidance. Losing the connection sets App.IsConnected
 * to false. If the page is busy at that moment, it either moves to the offline summary or
 * re-checks the connection. Regaining it sets App.IsConnected to true and re-runs the completion
 * check. Answer input is mirrored into EntrFor_Answer and shows or hides the save button. A
 * renamed caption is written to the local database and then pushed back into the bound list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Interfaces;
using QuaveVan.View;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Plugin.Connectivity.Abstractions;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        #region "EVENTS"

        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Losing the connection triggers the offline handling only while
            // baseViewModel.IsBusyFRL is set; the database lookup and any navigation are queued
            // onto the main thread.
            if (!e.IsConnected)
            {
                App.IsConnected = false;
                if (baseViewModel.IsBusyFRL)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Set before the lookup and cleared only when the connection returns.
                        ShouldWeKillProcess = true;
                        using (var db = new LocalDB())
                        {
                            // Counts this audit's saved rows still at status "I"; any such row
                            // sends the user to the summary instead of re-checking the connection.
                            var UnFinishedAudits = db.GetAllLSaved_Audits().Where(p => p.Audit_Npk == NavParams.AuditNpk && p.Status == "I").ToList().Count();
                            if (UnFinishedAudits > 0)
                            {
                                NavToSummaryPageOffline();
                                return;
                            }
                            else
                            {
                                CheckConcetion();
                            }
                        }
                    });
                }
            }
            else
            {
                // CheckIfAllComplated runs before ShouldWeKillProcess is reset, so it still sees
                // the value left by an earlier disconnect.
                App.IsConnected = true;
                CheckIfAllComplated();
                ShouldWeKillProcess = false;
            }
        }
        private async void BtnFor_ReturnToAudit_Clicked(object sender, EventArgs e)
        {
            // Answering NO leaves both abandon overlays visible.
            if (await this.DisplayAlert("RETURN TO AUDIT", "\nYou want to go to Audit", "YES", "NO"))
            {
                GridFor_AbandonOptionsBg.IsVisible = false;
                GridFor_AbandonOptions.IsVisible = false;
            }
        }
        private void BtnFor_SelectTheDate_Clicked(object sender, EventArgs e)
        {
            DPickerForQuestion.Date = DateTime.Today;
            // The answer defaults to today as a two-digit day and month and a four-digit year,
            // separated by slashes.
            EntrFor_Answer.Text = DateTime.Today.ToString("dd/MM/yyyy");

            BtnFor_SelectTheDate.IsVisible = false;
            DPickerForQuestion.IsVisible = true;
            // Unfocusing first means the Focus call starts from an unfocused picker, even after an
            // earlier selection.
            DPickerForQuestion.Unfocus();
            DPickerForQuestion.Focus();
            BtnFor_CustomDialog_Save.IsVisible = true;
        }
        private void BtnFor_UpdateCaption_Clicked(object sender, EventArgs e)
        {
            // An empty new caption does nothing; the panel stays open.
            if (!string.IsNullOrEmpty(EntrFor_NewAcaption.Text))
            {
                using (var db = new LocalDB())
                {
                    // The caption panel's BindingContext is expected to be the row being renamed.
                    var SelectedSl1 = GridFor_CaptionChange.BindingContext as SSurvey_LevelMerged;
                    SelectedSl1.mdesc_long = EntrFor_NewAcaption.Text;
                    db.UpdateSurvey_Level1(SelectedSl1);

                    GridFor_CaptionChange.IsVisible = false;
                    // FirstOrDefault stops at the first match, so the caption is only copied to
                    // the first level-1 row with the same OriginNPK.
                    PageVm.SurveyLevelsList.Where(p => p.OriginNPK == SelectedSl1.OriginNPK && p.SurveyLevel == 1).Select(p => { p.mdesc_long = this.EntrFor_NewAcaption.Text; return p; }).FirstOrDefault();

                    // Removing the item and inserting it again at the same index raises
                    // collection-change notifications, so the list view redraws the renamed row.
                    int i = PageVm.SurveyLevelsList.IndexOf(SelectedSl1);
                    PageVm.SurveyLevelsList.Remove(SelectedSl1);
                    PageVm.SurveyLevelsList.Insert(i, SelectedSl1);

                    // Cleared only after the list update above, whose lambda reads this text.
                    EntrFor_NewAcaption.Text = "";
                    LblFor_CurrentCaption.Text = "";
                    this.listViewFor_Slevels.ScrollTo(SelectedSl1, ScrollToPosition.MakeVisible, true);
                }
            }
        }
        private async void BtnFor_ReturnToItLater_Clicked(object sender, EventArgs e)
        {
            if (await this.DisplayAlert("RETURN TO IT LATER", "\nYou wish to Return to Audit Later", "YES", "NO"))
            {
                MethodFor_ReturnToLater();
            }
        }
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true consumes the hardware back press, so the page stays open.
            return true;
        }
        private async void BtnFor_AbandonOptions_Clicked(object sender, EventArgs e)
        {
            if (await this.DisplayAlert("WARNING", "\nIf you select CONFIRM, all Pre/Post question information AND the Audit information entered will be cleared and not retrievable.\n\nPlease CONFIRM you wish to delete ALL data for this Audit.", "CONFIRM", "NO"))
            {
                await ProcessManager.Defaulter("Abandon");
            }
        }
        private void EntrFor_NumericType_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EntrFor_NumericType.Text.Length > 0)
            {
                var entry = sender as VisualElement as Editor;
                string text;

                text = EntrFor_NumericType.Text;
                entry.TextColor = Color.Black;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    BtnFor_CustomDialog_Save.IsVisible = true;

                    // Accepts digits with at most one dot or comma after them: "12", "12.5" and
                    // "12," pass, while ".5" and "1.2.3" fail.
                    if ((Regex.IsMatch(text, "^\\d+[\\.,]?\\d*$")))
                    {
                        // At 49 or more characters, the last one is dropped. Assigning Text
                        // re-raises this handler with the shorter value, and that call sets the
                        // colour to black before the red below is applied, so red remains.
                        if (text.Length >= 49)
                        {
                            text = text.Remove(text.Length - 1);
                            EntrFor_NumericType.Text = text;
                            EntrFor_Answer.Text = text;
                            EntrFor_NumericType.TextColor = Color.Red;
                        }
                    }
                    else
                    {
                        // The alert is not awaited, and each removal re-raises this handler. For
                        // example, "a12" becomes "a1", then "a", then empty, showing the alert
                        // each time; the empty text then hides the save button.
                        this.DisplayAlert("Incorrect Characters", "Please type numeric characters only", "OK");
                        text = text.Remove(text.Length - 1);
                        EntrFor_NumericType.Text = text;
                    }
                }
            }
            else
            {
                BtnFor_CustomDialog_Save.IsVisible = false;
            }
        }
        private async void BtnFor_CompleteUnfinished_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("COMPLETE - UNFINISHED", "\nYou wish to complete the Audit as Unfinished", "YES", "NO"))
            {
                MethodFor_CompleteUnfinished();
            }
        }
        private async void ImgFor_Information_TapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // Guidance that is only whitespace counts as absent.
            if (!string.IsNullOrWhiteSpace((SPanelFor_Guidance.BindingContext as SSurvey_LevelMerged).MGUIDANCE))
            {
                await DisplayAlert("Question guidance !...", (SPanelFor_Guidance.BindingContext as SSurvey_LevelMerged).MGUIDANCE, "Ok");
            }
            else { await DisplayAlert("Question guidance !...", " There isnt any Information about this question ", "Ok"); }
        }

        #endregion
    }

}
