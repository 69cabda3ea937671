/*
 * Handles the answer buttons of the SurveyLevel1 page: clearing a risk-matrix or multi-select
 * answer, and answering a level-1 survey row Yes or No. The No path works on
 * PageVm.SurveyLevelsList, a flat list where each level-2 row points to its level-1 parent, and
 * each level-3 row to its level-2 parent, through NLINK equal to the parent's OriginNPK. When some
 * level-2 child is coloured App.Color001 or App.Color002, answering No first asks for
 * confirmation. It then resets those children, their level-3 rows and their red actions in LocalDB
 * before removing them from the list. Yes is passed on to YesButtonClickedAsync.
 */
using Acr.UserDialogs;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// Asks for confirmation, then deselects every severity and likelihood item, hides the rate
        /// display and continue button, and turns the risk matrix back on; answering NO leaves
        /// everything as it was.
        /// </summary>
        private async void BtnFor_SelectedRiskMatrixClear_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer)
            {
                // Select runs its lambda only when enumerated, so the ToList is what applies the
                // reset to each item; the lists i and j are not used afterwards. "#CCCCCC" is the
                // colour given to an unselected item.
                var i = PageVm.SeverityList.Select(p => { p.IsSelected = false; p.Color = "#CCCCCC"; return p; }).ToList();

                var j = PageVm.LikelihoodList.Select(p => { p.IsSelected = false; p.Color = "#CCCCCC"; return p; }).ToList();

                listViewFor_Severity.BindingContext = PageVm;
                FrameFor_RiskRateDisplay.IsVisible = false;
                BtnFor_RiskContinue.IsVisible = false;
                LookupBackgroundColor_Default();
                // ClearSelectedAnswerAsync is called without await, so the lines below do not wait
                // for it to finish.
                ClearSelectedAnswerAsync();
                SPanelFor_CNote.IsVisible = true;
                BtnFor_SelectedRiskMatrixClear.IsVisible = false;
                BtnFor_SelectedRiskMatrix.Text = "";
                PageVm.IsRiskMatrixOn = true;
            }
        }
        /// <summary>
        /// Asks for confirmation, then hides the answered multi-select summary and its buttons,
        /// reloads the option list for the row held in CustomDialog's binding context and fades the
        /// list back in.
        /// </summary>
        private async void BtnFor_SelectedMultiSelectListClear_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer)
            {

                LookupBackgroundColor_Default();

                SPanelFor_CNote.IsVisible = false;
                ClearSelectedAnswerAsync();
                SPanelFor_AnsweredMultiSelectList.IsVisible = false;
                BtnFor_SelectedMultiSelectList.IsVisible = false;
                BtnFor_SelectedMultiSelectListClear.IsVisible = false;
                // The as cast yields null when CustomDialog's BindingContext is not an
                // SSurvey_LevelMerged, and GetMultiListData then receives null.
                GetMultiListData(CustomDialog.BindingContext as SSurvey_LevelMerged);
                SPnlFor_MultiSelectListView.IsVisible = true;

                // Opacity is set to 0 before the list is made visible, so it appears from fully
                // transparent; FadeTo then animates to 1 over 500 ms with a cubic ease-in.
                ListviewFor_MultiSelect.Opacity = 0;
                ListviewFor_MultiSelect.IsVisible = true;

                await ListviewFor_MultiSelect.FadeTo(1, 500, Easing.CubicIn);
            }
        }

        /// <summary>
        /// Answers a level-1 row No. With coloured level-2 children it warns, then resets them and
        /// their red actions in the database and removes them from the list. With uncoloured
        /// children it only removes them from the list. In every path except a declined warning,
        /// the row is restyled, saved and the completion check is run again.
        /// </summary>
        private async void BtnNo_Clicked(object sender, EventArgs Args)
        {
            try
            {
                // The LocalDB context spans the whole handler and is disposed when the using block
                // ends, including on the early return after a declined warning.
                using (LocalDB ctx = new LocalDB())
                {


                    // If the button's binding context is not an SSurvey_LevelMerged, nothing
                    // happens; a sender that is not a Button throws here and is reported by the
                    // catch block.
                    SSurvey_LevelMerged SelectedSl1 = (sender as Button).BindingContext as SSurvey_LevelMerged;
                    if (SelectedSl1 != null)
                    {
                        // A row with both Def_LPROMPT and AnswerAll_IsOn has AnswerAll_IsOn
                        // switched off. When App.DeviceType is true, both answer buttons are also
                        // set to width 120. These changes happen before any warning and are kept
                        // even if the user declines it.
                        if (SelectedSl1.Def_LPROMPT && SelectedSl1.AnswerAll_IsOn)
                        {
                            if (App.DeviceType)
                            {
                                App.BtnYesWidth = 120; App.BtnNoWidth = 120;
                            }

                            SelectedSl1.AnswerAll_IsOn = false;
                        }

                        // Level-2 children are the rows whose NLINK equals this row's OriginNPK.
                        // ToList takes a copy, so the loops below can remove rows from
                        // SurveyLevelsList while iterating.
                        var SubSections = PageVm.SurveyLevelsList.Where(p => p.NLINK == SelectedSl1.OriginNPK && p.SurveyLevel == 2).ToList();

                        if (SubSections.Count() > 0)
                        {
                            // Child colours choose the path. If any child is App.Color001 or
                            // App.Color002, a warning is shown and the children are reset in the
                            // database. If children exist but none has those colours, they are
                            // only removed from the list. With no children, execution goes
                            // straight to the closing block.
                            if (SubSections.Where(p => p.CColor == App.Color001 || p.CColor == App.Color002).ToList().Count() > 0)
                            {
                                bool answer = await DisplayAlert("Warning!", $"Changing this will clear the associated answers. Are you sure you want to clear '{SelectedSl1.mdesc_long}'?", "Yes", "No");

                                if (answer)
                                {
                                    // For a captioned row, the edited caption is discarded by
                                    // restoring mdesc_long from LCAPTION_TEMP and saving it
                                    // through UpdateSurvey_Level1.
                                    if (SelectedSl1.LCAPTION)
                                    {
                                        EntrFor_NewAcaption.Text = "";
                                        LblFor_CurrentCaption.Text = "";
                                        SelectedSl1.mdesc_long = SelectedSl1.LCAPTION_TEMP;
                                        ctx.UpdateSurvey_Level1(SelectedSl1);
                                        GridFor_CaptionChange.IsVisible = false;
                                        // Removing the same object and reinserting it at its old
                                        // index keeps the list order unchanged while taking the
                                        // row out of and back into the collection.
                                        int index = PageVm.SurveyLevelsList.IndexOf(SelectedSl1);
                                        PageVm.SurveyLevelsList.Remove(SelectedSl1);
                                        PageVm.SurveyLevelsList.Insert(index, SelectedSl1);
                                    }


                                    // The level-1 row is styled as answered No (Color001, grey Yes
                                    // button, red No button) and saved before any child is
                                    // touched.
                                    SelectedSl1.CColor = App.Color001;
                                    SelectedSl1.BtnYes_BGColor = "#c7c7c7";
                                    SelectedSl1.BtnNO_BGColor = "#f00";

                                    ctx.UpdateSurvey_Levels(SelectedSl1);

                                    // Children with NTYPE 1 are sections that have their own
                                    // level-3 rows; every other NTYPE is reset directly in the
                                    // else branch.
                                    foreach (var item in SubSections)
                                    {
                                        if (item.NTYPE == 1)
                                        {
                                            // A section child is greyed, has FlagForBlack cleared
                                            // and is saved; then each of its level-3 rows is
                                            // cleared.
                                            item.CColor = "#c7c7c7";
                                            item.FlagForBlack = false;

                                            ctx.UpdateSurvey_Levels(item);

                                            var Level3_Sections = PageVm.SurveyLevelsList.Where(p => p.NLINK == item.OriginNPK && p.SurveyLevel == 3).ToList();

                                            if (Level3_Sections.Count() > 0)
                                            {
                                                foreach (var item_3 in Level3_Sections)
                                                {
                                                    // Every answer, note and photo field of the level-3
                                                    // row is blanked, and lOKOn is recomputed with
                                                    // BParsed before the row is saved.
                                                    item_3.CAnswer = "";
                                                    item_3.CAnsverShowHide = true;
                                                    item_3.CColor = "White";
                                                    item_3.CChoosenColor = "White";
                                                    item_3.FlagFor_CChoosenColor = false;
                                                    item_3.CNote = "";
                                                    item_3.CNoteShowHide = false;
                                                    item_3.FlagForBlack = true;
                                                    item_3.FlagForGreen = false;
                                                    item_3.FlagForRed = false;
                                                    item_3.CPhoto = "";
                                                    item_3.CPhotoShowHide = false;
                                                    item_3.PhotoNames = "";
                                                    item_3.PhotoNotes = "";
                                                    item_3.Photo_Base64For_Img1 = "";
                                                    item_3.Photo_Base64For_Img2 = "";
                                                    item_3.Photo_Base64For_Img3 = "";
                                                    item_3.lOKOn = BParsed(item.TemplOKOn.ToString());

                                                    ctx.UpdateSurvey_Levels(item_3);

                                                    // Actions are matched on the level 3 question's
                                                    // OriginNPK. Each fetch reads the
                                                    // whole action table.
                                                    var sl3_action = ctx.GetAllSurvey_Level3_Actions().Where(p => p.NLINK == item_3.OriginNPK && p.Color == "#FF0000").ToList();

                                                    // Only actions coloured "#FF0000" are touched. Those
                                                    // marked IsNew are deleted outright. The rest are
                                                    // kept but reset to grey, a due date of now, an
                                                    // empty owner, note and photos, and their default
                                                    // time base and type.
                                                    if (sl3_action.Count() > 0)
                                                    {
                                                        foreach (var item_3_action in sl3_action)
                                                        {
                                                            if (item_3_action.IsNew)
                                                            {
                                                                ctx.Delete_Specific_SL3_Action(item_3_action.NPK);
                                                            }
                                                            else
                                                            {
                                                                item_3_action.Color = "#c7c7c7";
                                                                item_3_action.cDueDate = DateTime.Now;
                                                                item_3_action.ActionBy = "";
                                                                // A default of 0 or less becomes 0; for example,
                                                                // DefaultNtimebase -1 gives 0 and 3 gives 3. The
                                                                // type id follows the same rule.
                                                                item_3_action.nTimeBase = item_3_action.DefaultNtimebase > 0 ? item_3_action.DefaultNtimebase : 0;
                                                                item_3_action.nType_id = item_3_action.DefaultNType_id > 0 ? item_3_action.DefaultNType_id : 0;
                                                                item_3_action.ChoosenDueDate = "";
                                                                item_3_action.CPhoto = "";
                                                                item_3_action.PhotoNames = "";
                                                                item_3_action.PhotoNotes = "";
                                                                item_3_action.Photo_Base64For_Img1 = "";
                                                                item_3_action.Photo_Base64For_Img2 = "";
                                                                item_3_action.Photo_Base64For_Img3 = "";
                                                                item_3_action.cNote = "";
                                                                item_3_action.FontIcon = "--";
                                                                ctx.UpdateSurvey_Level3_Actions(item_3_action);
                                                            }

                                                        }
                                                    }

                                                    // The reset level-3 row leaves the visible list,
                                                    // while its database record keeps the cleared
                                                    // values.
                                                    PageVm.SurveyLevelsList.Remove(item_3);

                                                }
                                            }

                                            // The section is removed only after all of its level-3
                                            // rows have been processed.
                                            PageVm.SurveyLevelsList.Remove(item);
                                        }
                                        else
                                        {
                                            // A question child is reset the same way as a level-3
                                            // row. FlagForBlack is set only when NTYPE is above 1,
                                            // so NTYPE 0 gives false.
                                            item.CAnswer = "";
                                            item.CAnsverShowHide = true;
                                            item.CColor = "White";
                                            item.CChoosenColor = "White";
                                            item.FlagFor_CChoosenColor = false;
                                            item.CNote = "";
                                            item.CNoteShowHide = false;
                                            item.FlagForBlack = item.NTYPE > 1 ? true : false;
                                            item.FlagForGreen = false;
                                            item.FlagForRed = false;
                                            item.CPhoto = "";
                                            item.CPhotoShowHide = false;
                                            item.PhotoNames = "";
                                            item.PhotoNotes = "";
                                            item.Photo_Base64For_Img1 = "";
                                            item.Photo_Base64For_Img2 = "";
                                            item.Photo_Base64For_Img3 = "";
                                            item.lOKOn = BParsed(item.TemplOKOn.ToString());
                                            ctx.UpdateSurvey_Levels(item);

                                            // Red level-2 actions get the same treatment as
                                            // level-3 ones, but through the level-2 action table,
                                            // Delete_Specific_SL2_Action and
                                            // UpdateSurvey_Level2_Actions.
                                            var sl2_action = ctx.GetAllSurvey_Level2_Actions().Where(p => p.NLINK == item.OriginNPK && p.Color == "#FF0000").ToList();

                                            if (sl2_action.Count() > 0)
                                            {
                                                foreach (var item_2_action in sl2_action)
                                                {
                                                    if (item_2_action.IsNew)
                                                    {
                                                        ctx.Delete_Specific_SL2_Action(item_2_action.NPK);
                                                    }
                                                    else
                                                    {
                                                        item_2_action.Color = "#c7c7c7";
                                                        item_2_action.cDueDate = DateTime.Now;
                                                        item_2_action.ActionBy = "";
                                                        item_2_action.ntimebase = item_2_action.DefaultNtimebase > 0 ? item_2_action.DefaultNtimebase : 0;
                                                        item_2_action.nType_id = item_2_action.DefaultNType_id > 0 ? item_2_action.DefaultNType_id : 0;
                                                        item_2_action.ChoosenDueDate = "";
                                                        item_2_action.CPhoto = "";
                                                        item_2_action.PhotoNames = "";
                                                        item_2_action.PhotoNotes = "";
                                                        item_2_action.Photo_Base64For_Img1 = "";
                                                        item_2_action.Photo_Base64For_Img2 = "";
                                                        item_2_action.Photo_Base64For_Img3 = "";
                                                        item_2_action.cNote = "";
                                                        item_2_action.FontIcon = "--";
                                                        ctx.UpdateSurvey_Level2_Actions(item_2_action);
                                                    }

                                                }
                                            }

                                            PageVm.SurveyLevelsList.Remove(item);
                                        }
                                    }

                                    // The side-effecting Select is forced by FirstOrDefault, so
                                    // only the first level-1 row with this OriginNPK is restyled;
                                    // the returned value is discarded.
                                    PageVm.SurveyLevelsList.Where(p => p.OriginNPK == SelectedSl1.OriginNPK && p.SurveyLevel == 1).Select(p => { p.CColor = App.Color001; p.BtnYes_BGColor = "#c7c7c7"; return p; }).FirstOrDefault();
                                }
                                else
                                {
                                    // Declining leaves the answers, actions and list untouched,
                                    // and skips the selection reset and completion check.
                                    return;
                                }
                            }
                            else
                            {
                                // No child is coloured here, so the only prompt concerns the
                                // caption. The No answer goes ahead whether or not the caption is
                                // discarded.
                                if (SelectedSl1.LCAPTION)
                                {
                                    bool answer = await DisplayAlert("Warning!", "Any changes made to the caption will be lost are you sure?", "Yes", "No");

                                    if (answer && SelectedSl1 != null && SelectedSl1.LCAPTION)
                                    {
                                        GridFor_CaptionChange.IsVisible = false;
                                        EntrFor_NewAcaption.Text = "";
                                        LblFor_CurrentCaption.Text = "";
                                        SelectedSl1.mdesc_long = SelectedSl1.LCAPTION_TEMP;
                                        ctx.UpdateSurvey_Level1(SelectedSl1);
                                        GridFor_CaptionChange.IsVisible = false;
                                        int index = PageVm.SurveyLevelsList.IndexOf(SelectedSl1);
                                        PageVm.SurveyLevelsList.Remove(SelectedSl1);
                                        PageVm.SurveyLevelsList.Insert(index, SelectedSl1);
                                    }
                                }

                                SelectedSl1.CColor = App.Color001;
                                SelectedSl1.BtnYes_BGColor = "#c7c7c7";
                                SelectedSl1.BtnNO_BGColor = "#f00";
                                ctx.UpdateSurvey_Levels(SelectedSl1);
                                // These children and their level-3 rows are only removed from the
                                // list; they and their actions are neither reset nor saved.
                                var sub = PageVm.SurveyLevelsList.Where(p => p.NLINK == SelectedSl1.OriginNPK && p.SurveyLevel == 2).ToList();

                                if (sub.Count() > 0)
                                {
                                    foreach (SSurvey_LevelMerged item in sub)
                                    {
                                        var sl3 = PageVm.SurveyLevelsList.Where(p => p.NLINK == item.OriginNPK && p.SurveyLevel == 3).ToList();
                                        if (sl3.Count() > 0)
                                        {
                                            foreach (SSurvey_LevelMerged item3 in sl3)
                                            {
                                                PageVm.SurveyLevelsList.Remove(item3);
                                            }
                                        }

                                        PageVm.SurveyLevelsList.Remove(item);
                                    }

                                    PageVm.SurveyLevelsList.Where(p => p.OriginNPK == SelectedSl1.OriginNPK && p.SurveyLevel == 1).Select(p =>
                                    {
                                        p.CColor = App.Color001;
                                        p.BtnYes_BGColor = "#c7c7c7";
                                        return p;
                                    }).FirstOrDefault();
                                }
                                // The tracked level-1 key and the list selection are cleared and
                                // completion is checked; the closing block below repeats all of
                                // this.
                                Selected_Servey_Levell_1_NPK = 0;
                                listViewFor_Slevels.SelectedItem = null;
                                CheckIfAllComplated();
                            }

                        }
                        // This closing block is reached by every path except a declined warning:
                        // the row is restyled, saved, the selection is cleared and completion is
                        // checked. For a row without level-2 children, this is the only work done.
                        SelectedSl1.CColor = App.Color001;
                        SelectedSl1.BtnYes_BGColor = "#c7c7c7";
                        SelectedSl1.BtnNO_BGColor = "#f00";
                        ctx.UpdateSurvey_Levels(SelectedSl1);
                        PageVm.SurveyLevelsList.Where(p => p.OriginNPK == SelectedSl1.OriginNPK && p.SurveyLevel == 1).Select(p => { p.CColor = App.Color001; p.BtnYes_BGColor = "#c7c7c7"; return p; }).FirstOrDefault();

                        Selected_Servey_Levell_1_NPK = 0;
                        listViewFor_Slevels.SelectedItem = null;
                        CheckIfAllComplated();
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one from the database calls, is shown as an alert with
                // its message.
                await DisplayAlert("", "Error Description :" + ex.Message.ToString(), "OK");
            }


        }

        /// <summary>
        /// Yes is handed to YesButtonClickedAsync with the row bound to the button and the mode
        /// string "Default".
        /// </summary>
        private void BtnYes_Clicked(object sender, EventArgs Args)
        {
            YesButtonClickedAsync((sender as Button).BindingContext as SSurvey_LevelMerged, "Default");


        }

    }
}
