/*
 * Handles the answering side of a survey page whose rows are SSurvey_LevelMerged items. It scrolls
 * back to a remembered question, answers one question or every linked child of a section with its
 * highest-scoring option, records picked dates and controls the complete-and-upload flow. State is
 * shared through the NavParams values (audit, location tier, level and row keys), the page's
 * SelectedObj and PageVm, and the list view's ItemsSource. Answer handlers first store the tapped
 * row's keys in NavParams. They then write CAnswer and CChoosenColor onto the row and pass it to
 * QuickUpdateForSL2 or QuickUpdateForSL3, depending on its survey level. Completion is judged from
 * row colours, and upload waits until each enabled signature holds text.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using SQLite;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {



        /// <summary>
        /// Returns true when the level-2 row whose OriginNPK equals NavParams.SL2_NPK is found,
        /// after scrolling it to the top without animation. Returns false and leaves the view as it
        /// was when no such row exists, including when ItemsSource holds no SSurvey_LevelMerged
        /// items.
        /// </summary>
        private Boolean MethodForReScrollToQuestion()
        {
            Boolean isOk = false;
            // OfType skips entries of any other type. Both the key and the level must match, so a
            // level-3 row that shares the same OriginNPK is not picked here.
            var itmSL2 = listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().Where(P => P.OriginNPK == NavParams.SL2_NPK && P.SurveyLevel == 2).FirstOrDefault();
            if (itmSL2 != null)
            {
                listViewFor_Slevels.ScrollTo(itmSL2, ScrollToPosition.Start, false);
                if (itmSL2.NTYPE == 1)
                {
                    // Rows with NTYPE 1 are also opened through the tap handler, which receives
                    // the row and the tag string "FromActionOrSummery" rather than a sender.
                    ListViewFor_Slevels_TappedAsync(itmSL2, "FromActionOrSummery");
                }
                // The second scroll runs only when navigation was last left on a level-3 row with
                // a positive key. It runs after the level-2 scroll, so the final position is the
                // level-3 row. Unlike the level-2 lookup, this match checks OriginNPK alone,
                // without SurveyLevel.
                if (NavParams.SL3_NPK > 0 && NavParams.SLvl == 3)
                {
                    var itmSL3 = listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().Where(p => p.OriginNPK == NavParams.SL3_NPK).FirstOrDefault();
                    if (itmSL3 != null)
                    {
                        listViewFor_Slevels.ScrollTo(itmSL3, ScrollToPosition.Start, false);
                    }
                }
                // Success depends on the level-2 row only; a level-3 row that cannot be found
                // still gives true.
                isOk = true;
            }
            return isOk;
        }



        /// <summary>
        /// Handles a picked date. The date is formatted with the custom pattern "dd/MM/yyyy", in
        /// which "/" is replaced by the current culture's date separator, so on a culture that uses
        /// dots or dashes the stored answer and the shown text use that separator instead.
        /// </summary>
        private void DPickerForActions_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The date becomes the row's answer only when a row is selected; the panel and text
            // updates below run either way.
            if (listViewFor_Slevels.SelectedItem != null)
            {
                (listViewFor_Slevels.SelectedItem as SSurvey_LevelMerged).CAnswer = e.NewDate.ToString("dd/MM/yyyy");
            }
            SPanelFor_AnsweredDate.IsVisible = true;
            BtnFor_SelectedDate.Text = e.NewDate.ToString("dd/MM/yyyy");
            EntrFor_Answer.Text = e.NewDate.ToString("dd/MM/yyyy");
            DPickerForQuestion.IsVisible = false;
            // AnswerProcess runs with code 11 after the button and entry already hold the date.
            // The note panel is shown and the select-date button hidden only after it returns, so
            // these two settings win over anything AnswerProcess sets on those controls.
            AnswerProcess(11, true, false);
            SPanelFor_CNote.IsVisible = true;
            BtnFor_SelectTheDate.IsVisible = false;
        }


        /// <summary>
        /// Shows the complete panel and button when the list has rows and none is pending, and
        /// hides both when any pending row remains. A row counts as pending when it belongs to the
        /// current audit and has CColor "#949494", or when it has CColor App.Color002 under any
        /// audit, because &amp;&amp; binds tighter than ||.
        /// </summary>
        public void CheckIfAllComplated()
        {
            try
            {
                // With an empty list, or no SSurvey_LevelMerged rows, neither branch runs, and
                // both controls keep the visibility they already had.
                if (listViewFor_Slevels.ItemsSource != null && listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().Count() > 0)
                {
                    if (listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().Where(p => p.AuditNpk == NavParams.AuditNpk && p.CColor == "#949494" || p.CColor == App.Color002).ToList().Select(p => p).Count() == 0)
                    {
                        // Even when every row is done, both controls stay hidden while
                        // CustomDialog is visible. This method reveals them only when it runs with
                        // the dialog closed.
                        SPanelFor_ComplateButton.IsVisible = CustomDialog.IsVisible ? false : true;
                        BtnFor_AllComplated.IsVisible = CustomDialog.IsVisible ? false : true;
                    }
                    else
                    {
                        SPanelFor_ComplateButton.IsVisible = false;
                        BtnFor_AllComplated.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown. The message is written through FileHelper, tagged
                // with this method's name, and the controls keep whatever visibility they had when
                // the exception was raised.
                using (var filHelper = new FileHelper())
                {
                    filHelper.WriteText(ex.Message, "Survey_Level1/CheckIfAllComplated()");
                }
            }
        }

        private void BtnFor_scrollTo_Clicked(object sender, EventArgs Args)
        {
        }

        /// <summary>
        /// Handles the completion button. Offline, or when the user picks Summary, it starts the
        /// same one-millisecond timer with OnTimerTick and uploads nothing. Picking Upload Now
        /// checks the audit's signatures before calling JustUpload.
        /// </summary>
        public async void BtnFor_AllComplated_Clicked(object sender, System.EventArgs args)
        {
            GridFor_CaptionChange.IsVisible = false;
            // Connectivity is checked before the prompt, so an offline user never sees the
            // upload-or-summary question.
            if (!App.IsConnected)
            {
                // Device.StartTimer calls OnTimerTick on the UI thread once the interval has
                // passed, and calls it again each time the callback returns true.
                Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTick);
                return;
            }

            // DisplayAlert returns true for the accept button, here "Upload Now", and false for
            // "Summary".
            if (await DisplayAlert("", "Do you want to upload now or view a summary?", "Upload Now", "Summary"))
            {
                using (var ctx = new LocalDB())
                {
                    var fetchedAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    // If no local audit matches NavParams.AuditNpk, nothing more happens: no
                    // signature pad, no upload and no summary.
                    if (fetchedAudit != null)
                    {
                        // Signature 1 is checked first, so pad 2 is offered only once Signature1
                        // holds text or is not required. Each pad path hides the list and the
                        // complete panel and returns early. Example: with both LSIG flags on and
                        // both signatures blank, this tap shows pad 1. Once Signature1 holds text,
                        // the next tap shows pad 2, and the tap after Signature2 is filled
                        // uploads.
                        if (fetchedAudit.LSIG1_ON && String.IsNullOrWhiteSpace(fetchedAudit.Signature1))
                        {
                            // Pad 1 is shown with its own entry and comment field, and every pad-2
                            // control is hidden so that only one pad is on screen.
                            EntryFor_padView2_Comment.IsVisible = false;
                            EntryFor_padView1_Comment.IsVisible = true;
                            EntryFor_padView1.IsVisible = true;
                            EntryFor_padView2.IsVisible = false;
                            ImgFor_Back.IsVisible = false;
                            padView2.IsVisible = false;
                            padView1.IsVisible = true;
                            LblFor_SignaturePadTitle.Text = fetchedAudit.CSIG1_CAPTION.Trim();
                            SPnlFor_SignaturePad.IsVisible = true;
                            SPanelFor_ComplateButton.IsVisible = false;
                            listViewFor_Slevels.IsVisible = false;
                            return;
                        }
                        else if (fetchedAudit.LSIG2_ON && String.IsNullOrWhiteSpace(fetchedAudit.Signature2))
                        {
                            // This is the mirror of the pad-1 path: pad-1 controls are hidden and
                            // pad-2 controls shown, with the second caption as the title.
                            EntryFor_padView1_Comment.IsVisible = false;
                            EntryFor_padView2_Comment.IsVisible = true;
                            EntryFor_padView1.IsVisible = false;
                            EntryFor_padView2.IsVisible = true;
                            ImgFor_Back.IsVisible = false;
                            padView1.IsVisible = false;
                            padView2.IsVisible = true;
                            SPnlFor_SignaturePad.IsVisible = true;
                            LblFor_SignaturePadTitle.Text = fetchedAudit.CSIG2_CAPTION.Trim();
                            SPanelFor_ComplateButton.IsVisible = false;
                            listViewFor_Slevels.IsVisible = false;
                            return;
                        }
                        else
                        {
                            // Reached only when each enabled signature holds text; a signature
                            // made only of whitespace counts as missing.
                            SPnlFor_SignaturePad.IsVisible = false;
                            JustUpload();
                        }

                    }
                }
            }
            else
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTick);
            }

        }


        /// <summary>
        /// Shows the full question text of the row bound to CustomDialog, with trailing whitespace
        /// trimmed.
        /// </summary>
        private void BtnFor_QPopUp_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // The alert is not awaited, so the handler returns at once. An exception raised
                // while building the message, such as a binding context that is not an
                // SSurvey_LevelMerged, is swallowed and the tap then does nothing.
                DisplayAlert("Question", (CustomDialog.BindingContext as SSurvey_LevelMerged).mdesc_long.TrimEnd(), "OK");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Answers one question with its best option. It records the row in SelectedObj and
        /// NavParams and stops if GotoExistingAction reports an existing action. Otherwise it sets
        /// the answer, stores it through the quick update for the row's level and refreshes the
        /// page total.
        /// </summary>
        private async void BtnFor_QAnswer_Clicked(object sender, EventArgs Args)
        {
            decimal decHighest = 0;

            var btn = (sender as Button);
            SelectedObj = btn.BindingContext as SSurvey_LevelMerged;
            NavParams.SLNpk = SelectedObj.OriginNPK;
            NavParams.SLvl = SelectedObj.SurveyLevel;
            // Only the key for the row's own level is kept and the other is reset to 0. Example: a
            // level-3 row with OriginNPK 57 gives SL2_NPK 0 and SL3_NPK 57, while a level-2 row
            // with OriginNPK 12 gives SL2_NPK 12 and SL3_NPK 0.
            NavParams.SL2_NPK = (SelectedObj.SurveyLevel == 2 ? SelectedObj.OriginNPK : 0);
            NavParams.SL3_NPK = (SelectedObj.SurveyLevel == 3 ? SelectedObj.OriginNPK : 0);
            GridFor_CaptionChange.IsVisible = false;

            var hasExisting = await GotoExistingAction(SelectedObj.OriginNPK, SelectedObj.SurveyLevel);
            // When an action already exists for this row, the answer, the stored data and the
            // total score are left unchanged.
            if (hasExisting) { return; }

            // Max takes the largest of the ten option scores. The if chain below picks the first
            // option whose score equals it, so ties go to the lowest-numbered option. Example:
            // NMULTI1 = 2, NMULTI2 = 5, NMULTI3 = 5 gives a maximum of 5 and picks option 2. The
            // maximum is always one of the ten values, so one branch always matches, and when
            // every score is 0 option 1 is chosen.
            decHighest = new decimal[] { SelectedObj.NMULTI1,
                                         SelectedObj.NMULTI2,
                                         SelectedObj.NMULTI3,
                                         SelectedObj.NMULTI4,
                                         SelectedObj.NMULTI5,
                                         SelectedObj.NMULTI6,
                                         SelectedObj.NMULTI7,
                                         SelectedObj.NMULTI8,
                                         SelectedObj.NMULTI9,
                                         SelectedObj.NMULTI10 }.Max(); ;

            // Rows at levels other than 2 and 3 get no answer and no quick update, but the total
            // below is still recalculated.
            switch (SelectedObj.SurveyLevel)
            {
                case 2:
                    if (decHighest == SelectedObj.NMULTI1)
                    {
                        // TrimEnd drops trailing padding from the option text before it becomes
                        // the answer; the option's colour is copied as it is.
                        SelectedObj.CAnswer = SelectedObj.CMULTI1.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti1_color;

                    }
                    else if (decHighest == SelectedObj.NMULTI2)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI2.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti2_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI3)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI3.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti3_color; 
                    }
                    else if (decHighest == SelectedObj.NMULTI4)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI4.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti4_color; 
                    }
                    else if (decHighest == SelectedObj.NMULTI5)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI5.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti5_color; 
                    }
                    else if (decHighest == SelectedObj.NMULTI6)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI6.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti6_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI7)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI7.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti7_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI8)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI8.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti8_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI9)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI9.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti9_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI10)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI10.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti10_color;
                    }
                    // Level-2 rows are stored through QuickUpdateForSL2. The level-3 case below is
                    // otherwise identical, so a change to how the option is chosen has to be made
                    // in both cases.
                    QuickUpdateForSL2(SelectedObj);
                    break;
                case 3:
                    if (decHighest == SelectedObj.NMULTI1)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI1.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti1_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI2)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI2.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti2_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI3)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI3.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti3_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI4)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI4.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti4_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI5)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI5.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti5_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI6)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI6.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti6_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI7)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI7.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti7_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI8)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI8.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti8_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI9)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI9.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti9_color;
                    }
                    else if (decHighest == SelectedObj.NMULTI10)
                    {
                        SelectedObj.CAnswer = SelectedObj.CMULTI10.TrimEnd();
                        SelectedObj.CChoosenColor = SelectedObj.cmulti10_color;
                    }
                    // Level-3 rows are stored through QuickUpdateForSL3 after the same
                    // first-highest-option choice.
                    QuickUpdateForSL3(SelectedObj);
                    break;
            }

            // The total is computed after the quick update, and the result is kept on the view
            // model as a string.
            PageVm.TotalScores = ProcessManager.QuestionScoreCalculate().ToString();

        }


        /// <summary>
        /// Handles answer-all for a section row. After a Yes, each row linked to this one through
        /// NLINK at level 2 or above gets its highest-scoring option. Rows with lOKOn off are
        /// skipped, and so are rows that already have a matching action for the current audit and
        /// location tier.
        /// </summary>
        private async void BtnFor_QAnswerAll_Clicked(object sender, EventArgs e)
        {
            decimal decHighest = 0;

            var SL1_Item = (sender as Button).BindingContext as SSurvey_LevelMerged;
            NavParams.SLNpk = SL1_Item.OriginNPK;
            NavParams.SLvl = SL1_Item.SurveyLevel;
            // This is the same NavParams bookkeeping as the single-answer handler, taken from the
            // section row. For a level-1 row, both SL2_NPK and SL3_NPK become 0.
            NavParams.SL2_NPK = (SL1_Item.SurveyLevel == 2 ? SL1_Item.OriginNPK : 0);
            NavParams.SL3_NPK = (SL1_Item.SurveyLevel == 3 ? SL1_Item.OriginNPK : 0);
            GridFor_CaptionChange.IsVisible = false;

            // Choosing No leaves every row unchanged, but the navigation values set above have
            // already changed.
            if (await DisplayAlert("Warning!", "Changing this to 'Yes'\u009D will Answer the associated answers. Are you sure you want to Answer All", "Yes", "No"))
            {

                // Candidates come from PageVm.SurveyLevelsList, not from the list view. Only rows
                // whose NLINK equals this row's OriginNPK are taken; rows linked to one of those
                // children through their own NLINK are not reached.
                var lstSurvey_level = PageVm.SurveyLevelsList.Where(p => p.NLINK == SL1_Item.OriginNPK && p.SurveyLevel > 1).ToList();
                if (lstSurvey_level.Count() > 0)
                {
                    foreach (var subSec_item in lstSurvey_level)
                    {

                        // A separate LocalDB context is opened and disposed for each child row.
                        using (var ctx = new LocalDB())
                        {
                            int TierNpk = 0;
                            // TierNpk follows the current location level: level 1 uses Ltier01,
                            // level 2 uses Ltier02 and level 3 uses Ltier03. Any other level
                            // leaves it at 0, so only actions stored with Tier_Npk 0 and that same
                            // Tier can match.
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

                                default:
                                    break;
                            }


                            // Looks for an action of any type except "S" and "I" that is tied to
                            // this child through NLevel2 or NLevel3, with the same tier and the
                            // audit whose OriginNpk equals NavParams.AuditNpk. When that audit is
                            // absent from the local list, the audit key used in the comparison is
                            // 0.
                            var openAction = ctx.GetAllExisting_Actions().Where(p => p.cActionType != "S" && p.cActionType != "I")
                                                                                 .Where(p => p.NLevel2 == subSec_item.OriginNPK || p.NLevel3 == subSec_item.OriginNPK)
                                                                                 .Where(p => p.Tier_Npk == TierNpk && p.Tier == NavParams.LocationLevel)
                                                                                 .Where(p => p.Audit_Npk == ctx.GetAllAuditList().Where(A => A.OriginNpk == NavParams.AuditNpk).Select(A => A.OriginNpk).FirstOrDefault()).FirstOrDefault();
                            // Actions of type "C" are looked up with the same filters. A "C"
                            // action also passes the first filter, so finding either one is enough
                            // to skip the child.
                            var completedAction = ctx.GetAllExisting_Actions().Where(p => p.cActionType == "C")
                                                                                  .Where(p => p.NLevel2 == subSec_item.OriginNPK || p.NLevel3 == subSec_item.OriginNPK)
                                                                                  .Where(p => p.Tier_Npk == TierNpk && p.Tier == NavParams.LocationLevel)
                                                                                  .Where(p => p.Audit_Npk == ctx.GetAllAuditList().Where(A => A.OriginNpk == NavParams.AuditNpk).Select(A => A.OriginNpk).FirstOrDefault()).FirstOrDefault();

                            // A child with any such action keeps its current answer.
                            if (openAction == null && completedAction == null)
                            {

                                if (subSec_item.lOKOn == true)
                                {
                                    // AnswerAll_IsOn on the section row is cleared when the first
                                    // child is answered and stays off even if later children are
                                    // skipped. When no child qualifies, it keeps its value.
                                    SL1_Item.AnswerAll_IsOn = false;
                                    // This uses the same rule as the single-answer handler: the
                                    // first option holding the maximum wins, and option 1 wins
                                    // when every score is 0.
                                    decHighest = new decimal[] { subSec_item.NMULTI1,
                                                            subSec_item.NMULTI2,
                                                            subSec_item.NMULTI3,
                                                            subSec_item.NMULTI4,
                                                            subSec_item.NMULTI5,
                                                            subSec_item.NMULTI6,
                                                            subSec_item.NMULTI7,
                                                            subSec_item.NMULTI8,
                                                            subSec_item.NMULTI9,
                                                            subSec_item.NMULTI10 }.Max(); ;

                                    // Only levels 2 and 3 are written; a linked row at any other
                                    // level is passed over without any notice.
                                    switch (subSec_item.SurveyLevel)
                                    {
                                        case 2:
                                            if (decHighest == subSec_item.NMULTI1)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI1.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti1_color;

                                            }
                                            else if (decHighest == subSec_item.NMULTI2)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI2.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti2_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI3)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI3.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti3_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI4)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI4.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti4_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI5)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI5.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti5_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI6)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI6.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti6_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI7)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI7.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti7_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI8)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI8.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti8_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI9)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI9.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti9_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI10)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI10.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti10_color;
                                            }
                                            // Each child is stored as soon as it is answered, so
                                            // an exception part way through the loop leaves
                                            // earlier children stored and later ones unchanged.
                                            QuickUpdateForSL2(subSec_item);
                                            break;
                                        case 3:
                                            if (decHighest == subSec_item.NMULTI1)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI1.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti1_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI2)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI2.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti2_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI3)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI3.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti3_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI4)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI4.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti4_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI5)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI5.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti5_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI6)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI6.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti6_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI7)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI7.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti7_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI8)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI8.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti8_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI9)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI9.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti9_color;
                                            }
                                            else if (decHighest == subSec_item.NMULTI10)
                                            {
                                                subSec_item.CAnswer = subSec_item.CMULTI10.TrimEnd();
                                                subSec_item.CChoosenColor = subSec_item.cmulti10_color;
                                            }
                                            // Level-3 children are stored through
                                            // QuickUpdateForSL3 with the same chosen answer and
                                            // colour.
                                            QuickUpdateForSL3(subSec_item);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Handles lookup slot 1. When BtnFor_Clear1 is visible, the tap only shows LookupEntry1's
        /// text, with trailing whitespace trimmed, in an alert titled with the audit title.
        /// Otherwise it runs AnswerProcess with slot number 1.
        /// </summary>
        public void LookupEntry1_Clicked(object sender, EventArgs e)
        {
            if (BtnFor_Clear1.IsVisible)
                DisplayAlert(NavParams.AuditTitle, LookupEntry1.Text.TrimEnd(), "OK");
            else
                AnswerProcess(1, true, false);
        }
        /// <summary>
        /// Slots 2 to 10 repeat the slot-1 pattern. The Clear button tested, the entry shown and
        /// the number passed to AnswerProcess all have to belong to the same slot.
        /// </summary>
        public void LookupEntry2_Clicked(object sender, EventArgs e)
        {
            if (BtnFor_Clear2.IsVisible)
                DisplayAlert(NavParams.AuditTitle, LookupEntry2.Text.TrimEnd(), "OK");
            else
                AnswerProcess(2, true, false);
        }
        public void LookupEntry3_Clicked(object sender, EventArgs e)
        {
            if (BtnFor_Clear3.IsVisible)
                DisplayAlert(NavParams.AuditTitle, LookupEntry3.Text.TrimEnd(), "OK");
            else
                AnswerProcess(3, true, false);
        }
        /// <summary>
        /// Handles slot 4, with BtnFor_Clear4, LookupEntry4 and code 4.
        /// </summary>
        public void LookupEntry4_Clicked(object sender, EventArgs e)
        {
            if (BtnFor_Clear4.IsVisible)
                DisplayAlert(NavParams.AuditTitle, LookupEntry4.Text.TrimEnd(), "OK");
            else
                AnswerProcess(4, true, false);
        }
        public void LookupEntry5_Clicked(object sender, EventArgs e)
        {
            if (BtnFor_Clear5.IsVisible)
                DisplayAlert(NavParams.AuditTitle, LookupEntry5.Text.TrimEnd(), "OK");
            else
                AnswerProcess(5, true, false);
        }
        public void LookupEntry6_Clicked(object sender, EventArgs e)
        {
            if (BtnFor_Clear6.IsVisible)
                DisplayAlert(NavParams.AuditTitle, LookupEntry6.Text.TrimEnd(), "OK");
            else
                AnswerProcess(6, true, false);
        }
        /// <summary>
        /// Handles slot 7, with BtnFor_Clear7, LookupEntry7 and code 7.
        /// </summary>
        public void LookupEntry7_Clicked(object sender, EventArgs e)
        {
            if (BtnFor_Clear7.IsVisible)
                DisplayAlert(NavParams.AuditTitle, LookupEntry7.Text.TrimEnd(), "OK");
            else
                AnswerProcess(7, true, false);
        }
        public void LookupEntry8_Clicked(object sender, EventArgs e)
        {
            if (BtnFor_Clear8.IsVisible)
                DisplayAlert(NavParams.AuditTitle, LookupEntry8.Text.TrimEnd(), "OK");
            else
                AnswerProcess(8, true, false);
        }
        public void LookupEntry9_Clicked(object sender, EventArgs e)
        {
            if (BtnFor_Clear9.IsVisible)
                DisplayAlert(NavParams.AuditTitle, LookupEntry9.Text.TrimEnd(), "OK");
            else
                AnswerProcess(9, true, false);
        }
        /// <summary>
        /// Slot 10 is the last lookup slot. The date handler uses code 11 with the same other two
        /// arguments to AnswerProcess.
        /// </summary>
        public void LookupEntry10_Clicked(object sender, EventArgs e)
        {
            if (BtnFor_Clear10.IsVisible)
                DisplayAlert(NavParams.AuditTitle, LookupEntry10.Text.TrimEnd(), "OK");
            else
                AnswerProcess(10, true, false);
        }



        private void ImgFor_Notification_Clicked(object sender, EventArgs e)
        {

        }
    }
}
