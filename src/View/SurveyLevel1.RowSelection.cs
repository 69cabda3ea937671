/*
 * Handles taps on rows of the survey list and on the dialog's Abandon button. OnSelection records
 * the tapped row, hides the date and guidance panels and passes the row to
 * ListViewFor_Slevels_TappedAsync, which branches on the survey level. Level-1 rows expand or
 * collapse their level-2 children, and level-2 or level-3 rows open an existing action or their
 * own answer handler. YesButtonClickedAsync also expands a level-1 row, and its
 * "FromActionOrSummery" path reloads children from LocalDB and scrolls back to the remembered
 * rows. These paths share NavParams, Selected_Servey_Levell_1_NPK, SelectedObj and
 * PageVm.SurveyLevelsList.
 */
using QuaveVan.Common;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuaveVan.Model;
using QuaveVan.ViewModel;

namespace QuaveVan.View {
    public partial class SurveyLevel1 : ContentPage {

        /// <summary>
        /// WhereFrom selects the path: "Default" shows the caption editor and loads children
        /// through GetSL2ByNpk, while "FromActionOrSummery" rebuilds the list from the local
        /// database and restores the scroll position.
        /// </summary>
        private async void YesButtonClickedAsync(SSurvey_LevelMerged SelectedSl1, string WhereFrom) {

            // These NavParams values must be set first, because the local-database load below
            // reads NavParams.SL1_NPK to find this row's children.
            NavParams.SL1_NPK = SelectedSl1.OriginNPK;
            NavParams.SLvl = SelectedSl1.SurveyLevel;

            #region CaptionQuestion Header

            if (SelectedSl1.LCAPTION) {
                SelectedSl1.AnswerAll_IsOn = false;
                // The entry is prefilled with the current long description only when it differs
                // from LCAPTION_TEMP; otherwise it starts blank.
                if (SelectedSl1.LCAPTION_TEMP != SelectedSl1.mdesc_long) {
                    EntrFor_NewAcaption.Text = SelectedSl1.mdesc_long;
                }
                else {
                    EntrFor_NewAcaption.Text = "";
                }

                // Only the "Default" path shows the caption-change grid, bound to this row so
                // edits go to it.
                switch (WhereFrom) {
                    case "Default":
                        LblFor_CurrentCaption.Text = SelectedSl1.mdesc_long;
                        GridFor_CaptionChange.BindingContext = SelectedSl1;
                        GridFor_CaptionChange.IsVisible = true;
                        break;
                    case "FromActionOrSummery":
                        break;
                    default:
                        break;
                }

            }
            #endregion


            if (App.DeviceType) {
                App.BtnYesWidth = 90;
                App.BtnNoWidth = 90;
            }

            #region Check N/A buttom is highlitted or not 
            // A grey No button together with level-2 rows already linked by NLINK to this row
            // means its children are already shown, so nothing is reloaded.
            if (SelectedSl1.BtnNO_BGColor == "#c7c7c7") {
                var listtemp = listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().Where(p => p.NLINK == SelectedSl1.OriginNPK && p.SurveyLevel == 2).ToList();
   
                if (listtemp != null && listtemp.Count() > 0) {
                    return;
                }
            }
            #endregion
            // The Select has a side effect, and FirstOrDefault runs it only up to the first match,
            // so only one level-1 row with this NPK is turned grey to mark it as expanded.
            PageVm.SurveyLevelsList.Where(p => p.OriginNPK == SelectedSl1.OriginNPK && p.SurveyLevel == 1).Select(p => { p.BtnNO_BGColor = "#c7c7c7"; return p; }).FirstOrDefault();

            // Children are loaded only when a different level-1 row is tapped; the NPK is stored
            // afterwards so that a repeat tap skips the load.
            if (Selected_Servey_Levell_1_NPK != SelectedSl1.OriginNPK) {
                switch (WhereFrom) {
                    case "Default":
                        await GetSL2ByNpk();
                        break;
                    case "FromActionOrSummery":
                        List<SSurvey_LevelMerged> Surveylevel_List;
                        using (var ctx = new LocalDB()) {
                            // All level-1 rows are kept, this row's level-2 rows for the current
                            // audit are appended, and the list is sorted by Index so the children
                            // appear under their parent.
                            Surveylevel_List = PageVm.SurveyLevelsList.Where(p => p.SurveyLevel == 1).ToList();
                            Surveylevel_List.AddRange(ctx.GetAllSurvey_Level2ByNpk(NavParams.AuditNpk, NavParams.SL1_NPK).ToList());

                            PageVm.SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(Surveylevel_List.OfType<SSurvey_LevelMerged>().OrderBy(x => x.Index).ToList());

                            // The BindingContext is reassigned so the list view binds to the new
                            // collection.
                            BindingContext = PageVm;
                            Surveylevel_List.Clear();
                            WaitUntill = true;
                            BtnFor_AllComplated.IsVisible = false;
                            // The one-second pause gives the list time to render before ScrollTo
                            // looks up the rows in ItemsSource.
                            await Task.Delay(1000);

                            // The view scrolls back to the level-2 row remembered in
                            // NavParams.SL2_NPK, on the main thread.
                            var ScrollToSubSectionAsQ = listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().Where(P => P.OriginNPK == NavParams.SL2_NPK && P.SurveyLevel == 2).FirstOrDefault();
                            if (ScrollToSubSectionAsQ != null) {
                                Device.BeginInvokeOnMainThread(() => {
                                    listViewFor_Slevels.ScrollTo(ScrollToSubSectionAsQ, ScrollToPosition.Start, false);
                                });
                                // When the return target was a level-3 question (SL3_NPK above 0
                                // and SLvl 3), the code waits a second time and then scrolls to
                                // that row.
                                if (NavParams.SL3_NPK > 0 && NavParams.SLvl == 3) {
                                    await Task.Delay(1000);
                                    var ScrollTo_SL3Q = listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().Where(p => p.OriginNPK == NavParams.SL3_NPK).FirstOrDefault();
                                    if (ScrollTo_SL3Q != null) {
                                        Device.BeginInvokeOnMainThread(() => {
                                            listViewFor_Slevels.ScrollTo(ScrollTo_SL3Q, ScrollToPosition.Start, false);
                                        });
                                    }
                                }
                            }
                        }

                        break;
                }
                Selected_Servey_Levell_1_NPK = SelectedSl1.OriginNPK;
                
            }
        }


        public async void BtnFor_CustomDialog_Abandon_Clicked(object sender, EventArgs e) {
            // Nothing changes unless the user answers YES in the confirmation alert.
            bool result = await DisplayAlert("Please confirm you wish to Abandon this information", "\n Please confirm", "YES", "NO");
            if (result) {
                NotepadFor_TextType.Text = "";
                // The title reverts to the audit name with trailing whitespace trimmed, and the
                // subtitle is cleared.
                LblFor_Title.Text = GetAuditByNPK().TrimEnd();
                LblFor_SubTitle.Text = "";
                ImgFor_Back.IsVisible = true;
                EntrFor_Answer.Text = "";
                LblFor_NotifyFor_TextType.IsVisible = false;
                LblFor_NotifyFor_NumericType.IsVisible = false;
                listViewFor_Slevels.IsVisible = true;
                listViewFor_Slevels.SelectedItem = null;
                CustomDialog.IsVisible = false;
                #region Check Coloour
                // An unanswered row loses its chosen colour. Because && binds tighter than ||, the
                // black flag is set only for level-2 or level-3 rows with NTYPE above 1; for
                // example, a level-2 row with NTYPE 1 is not flagged.
                if (string.IsNullOrWhiteSpace(SelectedObj.CAnswer)) {

                    if (SelectedObj.SurveyLevel == 2 && SelectedObj.NTYPE > 1 || SelectedObj.SurveyLevel == 3 && SelectedObj.NTYPE > 1) {
                        SelectedObj.FlagForBlack = true;
                    }
                    SelectedObj.FlagFor_CChoosenColor = false;

                }
                #endregion
                // The selection is cleared before completion is rechecked and the lookup colours
                // are reset, and the Save and Abandon buttons are hidden.
                SelectedObj = null;
                SPnlFor_Image.IsVisible = false;
                SPanelFor_CNote.IsVisible = false;
                CheckIfAllComplated();
                LookupBackgroundColor_Default();
                BtnFor_CustomDialog_Abandon.IsVisible = false;
                BtnFor_CustomDialog_Save.IsVisible = false;
            }
        }



        void OnSelection(object sender, ItemTappedEventArgs e) {
            try {
                // A tap with no item is ignored.
                if (e.Item == null)
                    return;

                // The row is stored in the field SelectedObj; an exception anywhere in this
                // handler is logged with this method's tag and is not rethrown.
                SelectedObj = e.Item as SSurvey_LevelMerged;

                NavParams.SLvl = SelectedObj.SurveyLevel;
                BtnFor_QPopUp.BindingContext = SelectedObj.CDESC;

                SPanelFor_AnsweredDate.IsVisible = false;
                SPanelFor_Guidance.IsVisible = false;

                // The tapped-row handler is async void and is not awaited, so CheckIfAllComplated
                // can run before the handler's awaited work has finished.
                ListViewFor_Slevels_TappedAsync(SelectedObj,"Default");
                CheckIfAllComplated();
            }
            catch (Exception ex) {
                using (var errorLog = new FileHelper()) {
                    errorLog.WriteText(ex.Message, "Survey_Level1/OnSelection");
                }
            }
        }

        /// <summary>
        /// The parameter SelectedObj hides the field of the same name, so setting it to null below
        /// clears only the local copy, not the field.
        /// </summary>
        private async void ListViewFor_Slevels_TappedAsync(SSurvey_LevelMerged SelectedObj, string WhereFrom) {
            try {
                #region Initialization
                // Photo accumulators, text inputs and images are reset on every tap, before the
                // level-specific handling runs.
                NavParams.SLNpk = SelectedObj.OriginNPK;
                _photoPaths = "";
                _photoNotes = "";
                _photoNames = "";
                NotepadFor_TextType.Text = "";
                EntrFor_TextType.Text = "";
                EntrFor_NumericType.Text = "";
                Device.BeginInvokeOnMainThread(() => {
                    GridFor_CaptionChange.IsVisible = false;
                });
                ClearImages();
                #endregion
                switch (SelectedObj.SurveyLevel) {
                    case 1:

                        #region SL-1
                        NavParams.SL1_NPK = SelectedObj.OriginNPK;
                        // Prompt rows cannot be expanded; the selection is cleared and nothing
                        // else happens.
                        if (SelectedObj.LPROMPT) {
                            SelectedObj = null;
                            listViewFor_Slevels.SelectedItem = null;
                            return;
                        }


                        // When ExpandControl is false, tapping a new level-1 row loads its
                        // children and records it as expanded. Tapping the row that is already
                        // expanded collapses the list to level-1 rows only and resets the stored
                        // NPK to 0.
                        if (!ExpandControl) {
                            var Surveylevel_List = PageVm.SurveyLevelsList.Where(p => p.SurveyLevel == 1).ToList();
                            if (Selected_Servey_Levell_1_NPK != SelectedObj.OriginNPK) {
                                switch (WhereFrom) {
                                    case "Default":
                                        await GetSL2ByNpk();
                                        break;
                                    case "FromActionOrSummery":
                                        using (var ctx = new LocalDB()) {
                                            Surveylevel_List.AddRange(ctx.GetAllSurvey_Level2ByNpk(NavParams.AuditNpk, NavParams.SL1_NPK).ToList());
                                            PageVm.SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(Surveylevel_List.OfType<SSurvey_LevelMerged>().OrderBy(x => x.Index).ToList());
                                            BindingContext = PageVm;
                                            Surveylevel_List.Clear();
                                            WaitUntill = true;
                                        }
                                        Device.BeginInvokeOnMainThread(() => {
                                            // MethodForReScrollToQuestion is retried once if its
                                            // first call returns false.
                                            if (!MethodForReScrollToQuestion()) {
                                                MethodForReScrollToQuestion();
                                            }
                                        });
                                        break;
                                }
                                Selected_Servey_Levell_1_NPK = SelectedObj.OriginNPK;
                                SelectedObj = null;
                                Device.BeginInvokeOnMainThread(() => {
                                    listViewFor_Slevels.SelectedItem = null;
                                });
                                return;
                            }
                            ExpandControl = false;
                            PageVm.SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(Surveylevel_List);
                            Selected_Servey_Levell_1_NPK = 0;
                            listViewFor_Slevels.SelectedItem = null;
                            return;
                        }
                        // When ExpandControl is true, a level-1 tap only clears the selection.
                        SelectedObj = null;
                        listViewFor_Slevels.SelectedItem = null;
                        break;
                    #endregion

                    case 2:
                        #region SL-2
                        NavParams.SL2_NPK = SelectedObj.OriginNPK;
                        // lEAOn is read with .Value, so a null value throws, and the catch below
                        // logs it. When GotoExistingAction returns true the tap is finished;
                        // otherwise the normal level-2 handler runs.
                        if (SelectedObj.lEAOn.Value) {
                            if (await GotoExistingAction(SelectedObj.OriginNPK, 2)) {
                                return;
                            }
                        }
                        Survey_Level2_SelectedAsync(SelectedObj);

                        break;
                    #endregion
                    case 3:
                        #region SL-3
                        NavParams.SL3_NPK = SelectedObj.OriginNPK;
                        // Level 3 follows the same rule as level 2 and also passes WhereFrom on to
                        // its handler.
                        if (SelectedObj.lEAOn.Value) {
                            if (await GotoExistingAction(SelectedObj.OriginNPK, 3)) {
                                return;
                            }
                        }
                        Survey_Level3_Selected(SelectedObj, WhereFrom);

                        #endregion
                        break;
                }
            }
            catch (Exception ex) {
                // Failures are written to the log under this method's tag and not rethrown,
                // because an async void method has no caller to receive them.
                using (var errorLog = new FileHelper()) {
                    errorLog.WriteText(ex.Message, "Survey_Level1/ListViewFor_Slevels_TappedAsync");
                }
            }
        }

    }
}
