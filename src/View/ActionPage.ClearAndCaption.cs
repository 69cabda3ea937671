/*
 * Handles the action page's events for clearing an answered action, going back, choosing a
 * responsible person or due date, and editing an action caption, for a question at survey level 2
 * or 3 as picked by NavParams.SLvl. Clearing resets the action both in the local database and in
 * PageVm.ActionList. When no other red action is left in the list, it also resets the parent
 * question's answer, note, photo and colours, prunes an empty saved result for a summary-page
 * audit and recolours the parent rows. Handlers that touch storage each open their own LocalDB in
 * a using block. The state they share is CurrentAction, NavParams and the view model's visibility
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class ActionPage : ContentPage
    {
        /// <summary>
        /// Clears the action held in CurrentAction after the user confirms. Level 2 and level 3
        /// follow the same steps against their own tables. Afterwards the shared UI reset at the
        /// end of the method runs. The one exception is an action created in this session: it is
        /// deleted outright and the method returns early.
        /// </summary>
        public async void BtnFor_Clear_Clicked(object sender, EventArgs Args)
        {
            // The action is captured before the await, so every later step works on this same
            // object even if CurrentAction changes while the alert is open.
            var SelectedItem = this.CurrentAction;

            // Answering NO leaves everything untouched, and no loading dialog has been shown yet.
            if (await DisplayAlert("Clear your answer information", "\n Please confirm", "YES", "NO"))
            {
                // An action whose Color is "#c7c7c7" already has the value that a clear writes, so
                // there is nothing to reset. The method returns before ShowLoading, so there is no
                // loading dialog to hide.
                if (SelectedItem.Color == "#c7c7c7")
                    return;

                DialogHelper.ShowLoading("Processing...");

                // Awaiting the short delay gives control back to the UI before the rest of the
                // handler, which runs synchronously, including all database calls.
                await Task.Delay(40);

                // Resets the edit dialog. Each photo slot goes back to showing its capture button
                // with no image, and the pending base64 data, paths, notes and names are emptied,
                // so nothing from the cleared action can be saved later.
                PageVm.IsCaptionEditorOn = false;
                BtnFor_Clear.IsVisible = false;
                BtnFor_CustomDialog_Save.IsVisible = false;
                BtnFor_CustomDialog_Abandon.IsVisible = false;
                GFor_ImageProcess.IsVisible = false;
                ImgToZoom.Source = null;
                Img1.Source = null;
                Img1.IsVisible = false;
                Btn1.IsVisible = true;
                Img2.Source = null;
                Img2.IsVisible = false;
                Btn2.IsVisible = true;
                Img3.Source = null;
                Img3.IsVisible = false;
                Btn3.IsVisible = true;
                Base64For_Img1 = null;
                Base64For_Img2 = null;
                Base64For_Img3 = null;
                _photoPaths = "";
                _photoNotes = "";
                _photoNames = "";

                // The on-site completion tick is dropped only while that mode is on.
                if (PageVm.IsCompleteOnSiteOn)
                {
                    lCompletedActionChecked = false;
                }

                // Only levels 2 and 3 are handled. For any other SLvl no data changes, but the UI
                // reset after the switch still runs.
                switch (NavParams.SLvl)
                {
                    case 2:
                        using (var ctx = new LocalDB())
                        {
                            // Counts the actions in the list whose Color is exactly "#FF0000",
                            // which is the colour given to answered actions. Example: with three
                            // actions of which two are red, Count is 2, so the question keeps its
                            // answer and only this action is reset. With only this one red, Count
                            // is 1 and the question is reset as well.
                            int Count = listViewFor_Actions.ItemsSource.OfType<LSurvey_LevelsActionsMerged>().Where(p => p.Color == "#FF0000").Count();

                            if (Count <= 1)
                            {
                                // The answer colour chosen for the question is forgotten because
                                // the question is about to lose its answer.
                                NavParams.ChoosenAnswerColor = "";

                                var SL2_Obj = ctx.GetSurvey_Level2ByOriginNPK(NavParams.SLNpk);

                                // The OK flag comes back only for questions whose template has OK
                                // enabled. Otherwise lOKOn keeps whatever value it had.
                                if (SL2_Obj.TemplOKOn == true)
                                {
                                    SL2_Obj.lOKOn = true;
                                }
                                // Left Tick As it is
                                SL2_Obj.CAnswer = "";
                                // Every answer, note and photo field is emptied, and the red and
                                // chosen-colour flags are turned off. After this the question
                                // reads as unanswered.
                                SL2_Obj.CAnsverShowHide = false;
                                SL2_Obj.CNote = "";
                                SL2_Obj.CNoteShowHide = false;
                                SL2_Obj.FlagForBlack = true;
                                SL2_Obj.FlagForRed = false;

                                // change background color to white
                                SL2_Obj.CColor = "White";

                                SL2_Obj.CPhoto = "";
                                SL2_Obj.CPhotoShowHide = false;

                                SL2_Obj.CChoosenColor = "Black";
                                SL2_Obj.FlagFor_CChoosenColor = false;

                                // The question row must be saved before the parent recolouring
                                // below, because that check reads level-2 colours back from the
                                // database.
                                ctx.UpdateSurvey_Levels(SL2_Obj);


                                //Change for Summery Page _ incomplete Audit delete transaction history
                                if (WhereFrom == "Summery Page")
                                {
                                    // Chooses the tier key that matches the audit's location
                                    // level. For any LocationLevel other than 1, 2 or 3 TierNpk
                                    // stays 0, so only a saved audit with a Tier_Npk of 0 would
                                    // match.
                                    int TierNpk = 0;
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

                                    // Saved results are pruned only when a saved audit exists for
                                    // this tier and audit. The only row removed is the first
                                    // one for this question whose answer and note are both empty.
                                    var IncompleteAudit = ctx.GetAllLSaved_Audits().Where(p => p.Tier_Npk == TierNpk && p.Audit_Npk == NavParams.AuditNpk).FirstOrDefault();
                                    if (IncompleteAudit != null)
                                    {
                                        var RemoveDefaultAnswerFromResultTB = ctx.GetAllLSaved_Results().Where(p => p.sl2_npk == SL2_Obj.OriginNPK && p.canswer == "" && p.cnotes == "").FirstOrDefault();
                                        if (RemoveDefaultAnswerFromResultTB != null)
                                        {
                                            ctx.DeleteSpecificLSaved_Result(RemoveDefaultAnswerFromResultTB);
                                        }
                                    }
                                }

                                // The parent level-1 row gets App.Color002 while any level-2 question
                                // of its group still carries App.Color001, and "#949494" once none do.
                                var SL1_Obj = ctx.GetSurvey_Level1ByOriginNPK(SL2_Obj.NLINK);
                                // Reads all level-2 questions of the same audit and level-1 group
                                // and checks whether any still has CColor equal to App.Color001.
                                // The question reset above set its own CColor to "White", so it
                                // does not count.
                                if (ctx.GetAllSurvey_Level2ByNpk(SL2_Obj.AuditNpk, SL1_Obj.OriginNPK).Where(p => p.CColor == App.Color001).Select(p => p).ToList().Count > 0)
                                {
                                    SL1_Obj.CColor = App.Color002;
                                }
                                else
                                {
                                    SL1_Obj.CColor = "#949494";
                                }

                                ctx.UpdateSurvey_Levels(SL1_Obj);
                            }




                            // An action added in this session has nothing to restore to, so it is
                            // removed from the list and its row deleted instead of being reset.
                            // PageVm.IsNew is also cleared so the next action opened is not
                            // treated as new.
                            if (SelectedItem.IsNew || PageVm.IsNew)
                            {
                                PageVm.ActionList.Remove(SelectedItem);
                                ctx.Delete_Specific_SL2_Action(SelectedItem.NPK);

                                PageVm.IsNew = false;

                                // The list source is reassigned only when items remain. If the
                                // last one was removed, the list view keeps its current source.
                                if (PageVm.ActionList.Count > 0)
                                {
                                    listViewFor_Actions.ItemsSource = PageVm.ActionList;
                                }

                                listViewFor_Actions.IsVisible = true;
                                CustomDialog.IsVisible = false;
                                BtnFor_GoBack.IsVisible = true;

                                // This early return skips the shared UI reset at the end of the
                                // method, so the dialog is hidden and the list shown here instead.
                                DialogHelper.HideLoading();
                                return;
                            }



                            // A non-positive default time base means there is no preset due date,
                            // so the chosen one is cleared. Example: -1 becomes 0 and
                            // ChoosenDueDate becomes "".
                            if (SelectedItem.DefaultNtimebase <= 0)
                            {
                                SelectedItem.ChoosenDueDate = "";
                                SelectedItem.DefaultNtimebase = 0;
                            }
                            // In the same way, with no preset responsible type the chosen person
                            // is cleared. With a preset, ActionBy is kept as it is.
                            if (SelectedItem.DefaultNType_id <= 0)
                            {
                                SelectedItem.ActionBy = "";
                                SelectedItem.DefaultNType_id = 0;
                            }

                            SelectedItem.cDueDate = DateTime.Now;
                            // The working time base and type fall back to their defaults, or 0
                            // when the default is not positive. The due date itself is set to the
                            // current time.
                            SelectedItem.nTimeBase = SelectedItem.DefaultNtimebase > 0 ? SelectedItem.DefaultNtimebase : 0;
                            SelectedItem.nType_id = SelectedItem.DefaultNType_id > 0 ? SelectedItem.DefaultNType_id : 0;
                            SelectedItem.cNote = "";

                            SelectedItem.IsNew = false;
                            // These are the values that the check at the start of the method
                            // treats as already cleared.
                            SelectedItem.Color = "#c7c7c7";
                            SelectedItem.FontIcon = "îƒ™";

                            SelectedItem.CPhoto = "";
                            SelectedItem.PhotoNames = "";

                            SelectedItem.PhotoNotes = "";
                            SelectedItem.Photo_Base64For_Img1 = "";
                            SelectedItem.Photo_Base64For_Img2 = "";
                            SelectedItem.Photo_Base64For_Img3 = "";
                            SelectedItem.cActionStatus = "";

                            // The row is rewritten from a new object carrying the same NPK. Every
                            // field has to be listed, because any field left out is written with
                            // its type's default value. NLINK comes from NavParams.SLNpk and
                            // ntimebase is written from DefaultNtimebase.
                            ctx.UpdateSurvey_Level2_Actions(new LSURVEY_LEVEL2_ACTIONS
                            {
                                NPK = SelectedItem.NPK,
                                cActionStatus = SelectedItem.cActionStatus,
                                NLINK = NavParams.SLNpk,
                                CDESC = SelectedItem.CDESC,
                                MACTION = SelectedItem.MACTION,
                                nFreq = SelectedItem.nFreq,
                                ntimebase = SelectedItem.DefaultNtimebase,
                                ChoosenDueDate = "",
                                nType_id = SelectedItem.nType_id,
                                DefaultNType_id = SelectedItem.DefaultNType_id,
                                DefaultNtimebase = SelectedItem.DefaultNtimebase,
                                ActionBy = SelectedItem.ActionBy,
                                nSub_act_list = SelectedItem.nSub_act_list,
                                nscore = SelectedItem.nscore,
                                cDueDate = SelectedItem.cDueDate,
                                cNote = SelectedItem.cNote,
                                IsNew = false,
                                Color = "#c7c7c7",
                                FontIcon = SelectedItem.FontIcon,

                                CPhoto = "",
                                PhotoNames = "",

                                CPhotoShowHide = false,
                                PhotoNotes = "",
                                Photo_Base64For_Img1 = "",
                                Photo_Base64For_Img2 = "",
                                Photo_Base64For_Img3 = ""
                            });

                            // Removing the item and inserting it at index 0 moves the cleared
                            // action to the top of the list.
                            PageVm.ActionList.Remove(SelectedItem);
                            PageVm.ActionList.Insert(0, SelectedItem);
                        }

                        // CurrentAction is emptied here only for level 2. The level-3 path leaves
                        // it pointing at the cleared item.
                        this.CurrentAction = null;

                        break;
                    case 3:
                        using (var ctx = new LocalDB())
                        {
                            // Same count as at level 2, but the colour is upper-cased first, so
                            // "#ff0000" also counts as red.
                            int Count = listViewFor_Actions.ItemsSource.OfType<LSurvey_LevelsActionsMerged>().Where(p => (p.Color.ToUpper()) == "#FF0000").Count();

                            if (Count <= 1)
                            {
                                // Level 3 has no OK-template step. Only the answer, note, photo
                                // and colour fields are reset.
                                var SL3_Obj = ctx.GetSL3ByOriginNPK(NavParams.SL3_NPK);

                                // Left Tick As it is
                                SL3_Obj.CAnswer = "";
                                SL3_Obj.CAnsverShowHide = false;
                                SL3_Obj.CNote = "";
                                SL3_Obj.CNoteShowHide = false;
                                SL3_Obj.FlagForBlack = true;
                                SL3_Obj.FlagForRed = false;

                                // The note stays hidden whatever happened above.
                                SL3_Obj.CNoteShowHide = false;

                                // change background color to white
                                SL3_Obj.CColor = "White";

                                SL3_Obj.CPhoto = "";
                                SL3_Obj.CPhotoShowHide = false;

                                SL3_Obj.CChoosenColor = "Black";
                                SL3_Obj.FlagFor_CChoosenColor = false;

                                ctx.UpdateSurvey_Levels(SL3_Obj);



                                //Change for Summery Page _ incomplete Audit delete transaction history
                                if (WhereFrom == "Summery Page")
                                {
                                    int TierNpk = 0;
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

                                    var IncompleteAudit = ctx.GetAllLSaved_Audits().Where(p => p.Tier_Npk == TierNpk && p.Audit_Npk == NavParams.AuditNpk).FirstOrDefault();
                                    if (IncompleteAudit != null)
                                    {
                                        // Matches saved results by their level-3 key instead of
                                        // the level-2 key.
                                        var RemoveDefaultAnswerFromResultTB = ctx.GetAllLSaved_Results().Where(p => p.sl3_npk == SL3_Obj.OriginNPK && p.canswer == "" && p.cnotes == "").FirstOrDefault();
                                        if (RemoveDefaultAnswerFromResultTB != null)
                                        {
                                            ctx.DeleteSpecificLSaved_Result(RemoveDefaultAnswerFromResultTB);
                                        }
                                    }
                                }





                                // The parent level-1 row is taken from NavParams.SL1_NPK, and the
                                // sibling check looks at all level-3 questions under
                                // NavParams.SL2_NPK. When any still carries App.Color001 the
                                // level-1 row gets App.Color002. Otherwise both the level-1 row
                                // and this question's level-2 parent are set to "#949494". The
                                // level-2 parent is left alone in the first case.
                                var SL1_Obj = ctx.GetSurvey_Level1ByOriginNPK(NavParams.SL1_NPK);
                                if (ctx.GetListOf_SL3ByOriginNPK(NavParams.SL2_NPK).Where(p => p.CColor == App.Color001).ToList().Count > 0)
                                {
                                    SL1_Obj.CColor = App.Color002;
                                }
                                else
                                {
                                    SL1_Obj.CColor = "#949494";

                                    var SL2_Obj = ctx.GetSurvey_Level2ByOriginNPK(SL3_Obj.NLINK);
                                    SL2_Obj.CColor = "#949494";

                                    ctx.UpdateSurvey_Levels(SL2_Obj);
                                }

                                ctx.UpdateSurvey_Levels(SL1_Obj);
                            }




                            // Same rule as at level 2: a new action is deleted from the level-3
                            // table and the list, and the shared UI reset is skipped.
                            if (SelectedItem.IsNew || PageVm.IsNew)
                            {
                                PageVm.ActionList.Remove(SelectedItem);
                                ctx.Delete_Specific_SL3_Action(SelectedItem.NPK);

                                PageVm.IsNew = false;

                                if (PageVm.ActionList.Count > 0)
                                {
                                    listViewFor_Actions.ItemsSource = PageVm.ActionList;
                                }

                                CustomDialog.IsVisible = false;
                                listViewFor_Actions.IsVisible = true;
                                BtnFor_GoBack.IsVisible = true;

                                DialogHelper.HideLoading();
                                return;
                            }


                            // Unlike level 2, the responsible person is always cleared at level 3,
                            // whatever the default type id is.
                            SelectedItem.cDueDate = DateTime.Now;
                            SelectedItem.ActionBy = "";

                            SelectedItem.nTimeBase = SelectedItem.DefaultNtimebase > 0 ? SelectedItem.DefaultNtimebase:0;

                            // Writes the default back clamped at 0. Example: -2 becomes 0 and 5
                            // stays 5. The type id below follows the same rule.
                            SelectedItem.DefaultNtimebase = SelectedItem.DefaultNtimebase > 0 ? SelectedItem.DefaultNtimebase : 0;


                            SelectedItem.nType_id = SelectedItem.DefaultNType_id > 0 ? SelectedItem.DefaultNType_id : 0;
                            SelectedItem.DefaultNType_id = SelectedItem.DefaultNType_id > 0 ? SelectedItem.DefaultNType_id : 0;


                            SelectedItem.ChoosenDueDate = "";
                            SelectedItem.cNote = "";

                            SelectedItem.IsNew = false;
                            SelectedItem.Color = "#c7c7c7";
                            // The level-3 reset uses its own icon text, which is different from
                            // the one used at level 2.
                            SelectedItem.FontIcon = "---";

                            SelectedItem.CPhoto = "";
                            SelectedItem.PhotoNames = "";

                            SelectedItem.PhotoNotes = "";
                            SelectedItem.Photo_Base64For_Img1 = "";
                            SelectedItem.Photo_Base64For_Img2 = "";
                            SelectedItem.Photo_Base64For_Img3 = "";
                            SelectedItem.cActionStatus = "";

                            // As at level 2, every column is given explicitly. nTimeBase is
                            // written from the clamped DefaultNtimebase.
                            ctx.UpdateSurvey_Level3_Actions(new LSURVEY_LEVEL3_ACTIONS
                            {
                                NPK = SelectedItem.NPK,
                                cActionStatus = SelectedItem.cActionStatus,
                                NLINK = NavParams.SLNpk,
                                CDESC = SelectedItem.CDESC,
                                MACTION = SelectedItem.MACTION,
                                nFreq = SelectedItem.nFreq,
                                nTimeBase = SelectedItem.DefaultNtimebase,
                                DefaultNtimebase = SelectedItem.DefaultNtimebase,
                                ChoosenDueDate = "",
                                nType_id = SelectedItem.nType_id,
                                DefaultNType_id = SelectedItem.DefaultNType_id,
                                ActionBy = SelectedItem.ActionBy,
                                nSub_act_list = SelectedItem.nSub_act_list,
                                nscore = SelectedItem.nscore,
                                cDueDate = SelectedItem.cDueDate,
                                cNote = SelectedItem.cNote,
                                IsNew = false,
                                Color = "#c7c7c7",
                                FontIcon = SelectedItem.FontIcon,

                                CPhoto = "",
                                PhotoNames = "",

                                CPhotoShowHide = false,
                                PhotoNotes = "",
                                Photo_Base64For_Img1 = "",
                                Photo_Base64For_Img2 = "",
                                Photo_Base64For_Img3 = ""
                            });

                            PageVm.ActionList.Remove(SelectedItem);
                            PageVm.ActionList.Insert(0, SelectedItem);
                        }

                        break;
                }

                // Shared close-down for both levels: hides the dialog, shows the list and clears
                // its selection. It also empties the entry fields, restores the default button
                // titles "Date" and "Lookup" and hides the manual responsible-person entry.
                BtnFor_GoBack.IsVisible = true;
                listViewFor_Actions.IsVisible = true;
                listViewFor_Actions.SelectedItem = null;
                CustomDialog.IsVisible = false;

                EntrFor_NewAction.Text = "";
                EntryFor_CNote.Text = "";
                PageVm.BtnTitleForDueDate = "Date";
                PageVm.BtnTitleForActionBy = "Lookup";
                this.BtnFor_Lookup.IsEnabled = true;
                PageVm.IsNewActionByOn = false;

                EditorFor_Img1Note.Text = "";
                EditorFor_Img2Note.Text = "";
                EditorFor_Img3Note.Text = "";
                DialogHelper.HideLoading();
            }
        }
        /// <summary>
        /// Before leaving the page, removes the pending modify records when the current one belongs
        /// to an audit, meaning its Audit_Npk is not 0. It then navigates back to the survey
        /// levels.
        /// </summary>
        private async void BtnFor_GoBack_Clicked(object sender, EventArgs Args)
        {

            using (var ctx = new LocalDB())
            {
                var ModifyObj = ctx.GetModify();
                if (ModifyObj.Audit_Npk != 0)
                {
                    ctx.DeleteAllModify();
                }
            }

            await NavTo_SurveyLevels();
        }

        /// <summary>
        /// Fills the responsible-people list for the current audit and tier, or falls back to the
        /// free-text entry when that list is empty.
        /// </summary>
        private void BtnFor_Lookup_Clicked(object sender, EventArgs e)
        {
            // Same tier selection as in the clear handler. Tier_Npk stays 0 for any other location
            // level.
            var Tier_Npk = 0;
            switch (NavParams.LocationLevel)
            {
                case 1:
                    Tier_Npk = NavParams.Ltier01;
                    break;
                case 2:
                    Tier_Npk = NavParams.Ltier02;
                    break;
                case 3:
                    Tier_Npk = NavParams.Ltier03;
                    break;
            }
            using (var ctx = new LocalDB())
            {
                var CurrAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                // When the audit allows manual entry, the free-text entry is shown first. If any
                // responsible people exist, the list replaces it.
                if (CurrAudit.isActionByManual)
                {
                    //New Person Info Active
                    PageVm.IsNewActionByOn = true;

                    //Select All Users with in this site and location that are assign to do audit.
                    var mSource = ProcessManager.GetListOfResponsiblePeople(NavParams.LocationLevel, Tier_Npk, NavParams.AuditNpk);
                    //basline page relation.
                    if (mSource.Count() > 0)
                    {
                        //ResponsibleList - ItemSource
                        ListviewFor_Responsible.ItemsSource = mSource;
                        //Display
                        PageVm.IsListOfActionByOn = true;

                        // With people to choose from, the manual entry is hidden again, so the
                        // entry stays visible only when the list is empty.
                        PageVm.IsNewActionByOn = false;
                    }
                }
                else
                {
                    // On this path the list is the only way to choose a person, unless it is
                    // empty.
                    var mSource = ProcessManager.GetListOfResponsiblePeople(NavParams.LocationLevel, Tier_Npk, NavParams.AuditNpk);


                    //basline page relation.
                    if (mSource.Count() > 0)
                    {
                        //ResponsibleList - ItemSource
                        ListviewFor_Responsible.ItemsSource = mSource;
                        //Display
                        PageVm.IsListOfActionByOn = true;
                        // The save button is shown here as soon as the list is displayed. The
                        // manual path above does not show it.
                        BtnFor_CustomDialog_Save.IsVisible = true;
                    }
                    else
                    {
                        // With nobody to list, the user is switched to typing a new person in.
                        PageVm.IsListOfActionByOn = false;
                        PageVm.IsNewActionByOn = true;
                    }
                }
            }
        }
        /// <summary>
        /// Shows the full text of the selected action in an alert, for captions that are too long
        /// to read where they are displayed.
        /// </summary>
        private async void LblFor_ViewFocus_Tapped(object sender, EventArgs e)
        {
            var OnlyTextForViewDisplay = LabeFor_viewOnlyMaction.Text;
            await DisplayAlert("Issue:", "\n" + OnlyTextForViewDisplay, "OK");
        }

        /// <summary>
        /// Opens the caption editor, filled with the current caption, but only while the action is
        /// new. For existing actions tapping does nothing.
        /// </summary>
        private void LblFor_EditableIcon_Tapped(object sender, EventArgs e)
        {
            if (PageVm.IsNew == true)
            {
                PageVm.IsCaptionEditorOn = true;
                LblFor_CurrentCaption.Text = this.CurrentAction.MACTION;
            }
        }

        private void EntrFor_NewAction_Focused(object sender, FocusEventArgs Args)
        {
        }
        
 

        /// <summary>
        /// Switches from the list of responsible people to the manual entry.
        /// </summary>
        private void BtnFor_New_Lookup_Clicked(object sender, EventArgs Args)
        {
            this.PageVm.IsListOfActionByOn = false;
            this.PageVm.IsNewActionByOn = true;
        }

        /// <summary>
        /// Keeps App.IsConnected in step with device connectivity. A null or false IsConnected both
        /// count as disconnected.
        /// </summary>
        private void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected != true)
            {
                App.IsConnected = false;
                return;
            }
            else
            {
                App.IsConnected = true;
            }
        }

        /// <summary>
        /// Takes the tapped due-date option, shows its description on the due-date button and
        /// closes the date list.
        /// </summary>
        private void listViewFor_Date_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the list selection below raises this event again with a null item, and this
            // check ends that second call.
            if (e.SelectedItem == null)
                return;

            this.SelectedDueDate = e.SelectedItem as LSURVEY_ACTION_TIMES;

            // TrimEnd removes trailing spaces from the description before it becomes the button
            // title.
            this.PageVm.BtnTitleForDueDate = (e.SelectedItem as LSURVEY_ACTION_TIMES).CDESC.TrimEnd();
            this.PageVm.IsDueDateOn = true;
            this.PageVm.IsListOfDueDateOn = false;
            this.listViewFor_Date.SelectedItem = null;
            this.BtnFor_CustomDialog_Save.IsVisible = true;

            // The responsible-person field is shown when no person has been chosen yet ("Lookup"
            // title), when the action is new, or when the current action has no preset type.
            if (PageVm.BtnTitleForActionBy == "Lookup")
            {
                this.PageVm.IsActionByOn = true;
            }
            else if (PageVm.IsNew == true)
            {
                this.PageVm.IsActionByOn = true;
                this.PageVm.IsDueDateOn = true;
            }
            else if (this.CurrentAction != null && this.CurrentAction.DefaultNType_id <= 0)
            {
                this.PageVm.IsActionByOn = true;
            }

            // A non-empty App.OverrideActionBy hides the responsible-person field even when one of
            // the conditions above showed it.
            if (App.OverrideActionBy != string.Empty)
            {
                PageVm.IsActionByOn = false;
            }

            DeviceAndPlatformOptimisation();
        }

        /// <summary>
        /// Saves a new caption for the current action. It writes the caption to both CDESC and
        /// MACTION of the stored row and updates the item in memory.
        /// </summary>
        private void BtnFor_UpdateCaption_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Blank or whitespace-only input is ignored, with no message.
                if (!string.IsNullOrWhiteSpace(EntrFor_NewAcaption.Text))
                {
                    using (var ctx = new LocalDB())
                    {
                        switch (NavParams.SLvl)
                        {
                            case 2:
                                var ChoosenAction2 = this.CurrentAction;
                                // Copies every field from the current action except the caption
                                // and note, so the stored row keeps its dates, person and photos.
                                // The row is marked IsNew with Color "#FF0000", and the note comes
                                // from the note entry or "" when that entry is blank.
                                var Action2_Obj = new LSURVEY_LEVEL2_ACTIONS
                                {
                                    NPK = ChoosenAction2.NPK,
                                    cActionStatus = ChoosenAction2.cActionStatus,
                                    NLINK = ChoosenAction2.NLINK,
                                    CDESC = EntrFor_NewAcaption.Text,
                                    MACTION = EntrFor_NewAcaption.Text,
                                    nFreq = ChoosenAction2.nFreq,
                                    ntimebase = ChoosenAction2.nTimeBase,
                                    DefaultNtimebase = ChoosenAction2.DefaultNtimebase,
                                    ChoosenDueDate = ChoosenAction2.ChoosenDueDate,
                                    nType_id = ChoosenAction2.nType_id,
                                    DefaultNType_id = ChoosenAction2.DefaultNType_id,
                                    nSub_act_list = ChoosenAction2.nSub_act_list,
                                    nscore = ChoosenAction2.nscore,
                                    cDueDate = ChoosenAction2.cDueDate,
                                    ActionBy = ChoosenAction2.ActionBy,
                                    cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "",
                                    IsNew = true,
                                    CPhoto = ChoosenAction2.CPhoto,
                                    PhotoNames = ChoosenAction2.PhotoNames,
                                    PhotoNotes = ChoosenAction2.PhotoNotes,
                                    Photo_Base64For_Img1 = ChoosenAction2.Photo_Base64For_Img1,
                                    Photo_Base64For_Img2 = ChoosenAction2.Photo_Base64For_Img2,
                                    Photo_Base64For_Img3 = ChoosenAction2.Photo_Base64For_Img3,
                                    Color = "#FF0000",
                                    FontIcon = "--",
                                };
                                ctx.UpdateSurvey_Level2_Actions(Action2_Obj);


                                // Only the caption fields are copied back to the list item. Its
                                // Color, IsNew and note in memory stay as they were before the
                                // save.
                                ChoosenAction2.CDESC = EntrFor_NewAcaption.Text;
                                ChoosenAction2.MACTION = EntrFor_NewAcaption.Text;
                                // Moves the edited action to the top of the list.
                                PageVm.ActionList.Remove(ChoosenAction2);
                                PageVm.ActionList.Insert(0, ChoosenAction2);
                                this.CurrentAction = ChoosenAction2;
                                break;
                            case 3:
                                var ChoosenAction3 = this.CurrentAction;
                                // Same copy as at level 2, against the level-3 actions table.
                                var Action3_Obj = new LSURVEY_LEVEL3_ACTIONS
                                {
                                    NPK = ChoosenAction3.NPK,
                                    cActionStatus = ChoosenAction3.cActionStatus,
                                    NLINK = ChoosenAction3.NLINK,
                                    CDESC = EntrFor_NewAcaption.Text,
                                    MACTION = EntrFor_NewAcaption.Text,
                                    nFreq = ChoosenAction3.nFreq,
                                    nTimeBase = ChoosenAction3.nTimeBase,
                                    DefaultNtimebase = ChoosenAction3.DefaultNtimebase,
                                    ChoosenDueDate = ChoosenAction3.ChoosenDueDate,
                                    nType_id = ChoosenAction3.nType_id,
                                    DefaultNType_id = ChoosenAction3.DefaultNType_id,
                                    nSub_act_list = ChoosenAction3.nSub_act_list,
                                    nscore = ChoosenAction3.nscore,
                                    cDueDate = ChoosenAction3.cDueDate,
                                    ActionBy = ChoosenAction3.ActionBy,
                                    cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "",
                                    IsNew = true,
                                    CPhoto = ChoosenAction3.CPhoto,
                                    PhotoNames = ChoosenAction3.PhotoNames,
                                    PhotoNotes = ChoosenAction3.PhotoNotes,
                                    Photo_Base64For_Img1 = ChoosenAction3.Photo_Base64For_Img1,
                                    Photo_Base64For_Img2 = ChoosenAction3.Photo_Base64For_Img2,
                                    Photo_Base64For_Img3 = ChoosenAction3.Photo_Base64For_Img3,
                                    Color = "#FF0000",
                                    FontIcon = "--"
                                };
                                ctx.UpdateSurvey_Level3_Actions(Action3_Obj);

                                ChoosenAction3.CDESC = EntrFor_NewAcaption.Text;
                                ChoosenAction3.MACTION = EntrFor_NewAcaption.Text;
                                PageVm.ActionList.Remove(ChoosenAction3);
                                PageVm.ActionList.Insert(0, ChoosenAction3);
                                this.CurrentAction = ChoosenAction3;
                                break;
                        }

                        // This runs for any SLvl. When it is neither 2 nor 3, only the in-memory
                        // caption changes and nothing is stored.
                        CurrentAction.MACTION = EntrFor_NewAcaption.Text;

                        // Hides the editor and shows the new caption in read-only form with the
                        // edit icon.
                        PageVm.ValueForDisplayOnlySelectedAction = CurrentAction.MACTION;
                        PageVm.IsEditableIconOn = true;
                        PageVm.IsDisplayOnlySelectedActionOn = true;
                        PageVm.IsCaptionEditorOn = false;
                    }

                }

            }
            catch (Exception)
            {
                // Any exception from the lookups or database calls ends in this alert, and the
                // caption editor stays open.
                DisplayAlert("Error occurred", "Detail of the Error : Update action caption is unsuccess", "OK");
            }
        }
        /// <summary>
        /// Returning true cancels the hardware back navigation, so the user has to leave through
        /// the page's own back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            DisplayAlert("Notice !", "Please Use Back button", "OK");
            return (true);
        }

        /// <summary>
        /// Asks GetAuditQuestion to show the current question, passing its key, its level and the
        /// "ByGestureTap" tag.
        /// </summary>
        private void BtnFor_DisplayQuestion_Clicked(object sender, EventArgs e)
        {
            GetAuditQuestion(NavParams.SLNpk, NavParams.SLvl, "ByGestureTap");
        }
    }
}
