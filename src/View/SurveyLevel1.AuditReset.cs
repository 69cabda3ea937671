/*
 * Resets a survey audit back to its unanswered state and handles the quick completion of level-3
 * items on this page. ClearSurveyLevels walks the given survey levels, blanks each one and saves
 * it, then deletes action records marked new, reverts red level-2/level-3 actions and resets the
 * audit's pre/post questions. After the loop it restores level-1 rows, removes the current event
 * and old audits, clears NavParams and swaps the main page. QuickUpdateForSL3 marks a level-3 item
 * answered in both the database and PageVm.SurveyLevelsList, then recolours its level-2 parent and
 * level-1 grandparent from how many sibling rows are still unanswered. Each method opens its own
 * LocalDB, and the shared state is PageVm, NavParams and App settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.ViewModel;
using QuaveVan.Model;
using SkiaSharp;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// Being async void, callers cannot await this; any exception stops the remaining steps,
        /// keeps the updates already saved, skips navigation and only shows an alert.
        /// </summary>
        public async void ClearSurveyLevels(List<SSurvey_LevelMerged> _obj)
        {
            try
            {
                // The using block disposes the database before the page switch below, so every
                // write is done before navigation.
                using (var database = new LocalDB())
                {
                    foreach (SSurvey_LevelMerged SLevel in _obj)
                    {
                        SLevel.CAnswer = "";
                        // lOKOn goes back to the template value, parsed by BParsed from its string
                        // form.
                        SLevel.lOKOn = BParsed(SLevel.TemplOKOn.ToString());
                        SLevel.CAnsverShowHide = true;
                        // Example: a level-2 row with NTYPE 3 becomes "White"; a level-1 row, or
                        // any row with NTYPE 1, becomes "#949494".
                        SLevel.CColor = (SLevel.SurveyLevel > 1) && (SLevel.NTYPE != 1) ? "White" : "#949494";
                        // After a reset only level-1 rows are visible; deeper levels start
                        // collapsed.
                        SLevel.ShowHide = SLevel.SurveyLevel > 1 ? false : true;
                        SLevel.CNote = "";
                        SLevel.CNoteShowHide = false;
                        // FlagForBlack is set for every type except NTYPE 1.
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
                        // The blanked level is saved first; the deletions below do not depend on
                        // it.
                        database.UpdateSurvey_Levels(SLevel);
                        //Delete New Entered SAT 
                        List<LSURVEY_ACTION_TIMES> SAT_toDel_List = database.GetAllSurvey_Action_Times().Where(p => p.IsNew).ToList();
                        if (SAT_toDel_List.Count() > 0)
                        {
                            foreach (var itemToDel in SAT_toDel_List)
                            {
                                database.DeleteSpecific_SurveyActionTimes(itemToDel.NPK);
                            }
                        }
                        //Delete New Entered SAT 
                        List<LSURVEY_ACTION_TYPES> SAT_T_toDel_List = database.GetAllSurvey_Action_Types().Where(p => p.IsNew).ToList();
                        // Same rule for action types: only IsNew rows are deleted.
                        if (SAT_T_toDel_List.Count() > 0)
                        {
                            foreach (var itemToDel in SAT_T_toDel_List)
                            {
                                database.DeleteSpecific_SurveyActionTypes(itemToDel.NPK);
                            }
                        }
                        //Delete New Entered LEx
                        List<LExisting_Actions> Ex_toDel_List = database.GetAllExisting_Actions().Where(p => p.cActionType == "S" && p.Audit_Npk == NavParams.AuditNpk).ToList();
                        if (Ex_toDel_List.Count > 0)
                        {
                            foreach (LExisting_Actions item in Ex_toDel_List)
                            {
                                database.DeleteSpecific_LExisting_Action(item);
                                // The saved copy is matched on Existing_Action_Npk equal to the
                                // action's Act_Npk; only the first match is deleted.
                                var tempSaved_Ex = database.GetAllLSaved_Existing_Actions().Where(p => p.Existing_Action_Npk == item.Act_Npk).FirstOrDefault();
                                if (tempSaved_Ex != null)
                                {
                                    database.DeleteSpecificLSaved_Existing_Action(tempSaved_Ex);
                                }
                            }
                        }
                        //Delete New Entered LEx
                        switch (SLevel.SurveyLevel)
                        {
                            case 2:
                                //update action
                                var redSl2Actions = database.GetAllSurvey_Level2_Actions().Where(p => p.Color == "#FF0000" && p.NLINK == SLevel.OriginNPK).Select(p => p);
                                if (redSl2Actions.Count() > 0)
                                {
                                    foreach (var sl2_res in redSl2Actions)
                                    {
                                        if (sl2_res.IsNew)
                                        {
                                            database.Delete_Specific_SL2_Action(sl2_res.NPK);
                                        }
                                        else
                                        {
                                            // The due date is reset to now only when there is no
                                            // default time base. Example: DefaultNtimebase 5
                                            // leaves cDueDate as it is and sets ntimebase to 5; 0
                                            // or -1 sets ntimebase to 0 and cDueDate to now.
                                            if (sl2_res.DefaultNtimebase <= 0)
                                            {
                                                sl2_res.cDueDate = DateTime.Now;
                                            }
                                            sl2_res.ntimebase = (sl2_res.DefaultNtimebase > 0) ? sl2_res.DefaultNtimebase : 0;
                                            // A default type id of zero or less clamps to 0.
                                            sl2_res.nType_id = (sl2_res.DefaultNType_id > 0) ? sl2_res.DefaultNType_id : 0;
                                            sl2_res.ActionBy = "";
                                            sl2_res.cNote = "";
                                            sl2_res.IsNew = false;
                                            sl2_res.Color = "#c7c7c7";
                                            sl2_res.FontIcon = "--";
                                            sl2_res.CPhoto = "";
                                            sl2_res.PhotoNames = "";
                                            sl2_res.PhotoNotes = "";
                                            sl2_res.Photo_Base64For_Img1 = "";
                                            sl2_res.Photo_Base64For_Img2 = "";
                                            sl2_res.Photo_Base64For_Img3 = "";

                                            // Status and photo fields are blanked before the
                                            // update below persists the reverted action.
                                            sl2_res.cActionStatus = "";
                                            /*****
                                             * Important STEP
                                             */
                                            database.UpdateSurvey_Level2_Actions(sl2_res);
                                        }
                                    }
                                }
                                break;
                            // Same revert as level 2, on the level-3 action table and its
                            // nTimeBase field.
                            case 3:
                                //update action
                                var redSl3Actions = database.GetAllSurvey_Level3_Actions().Where(p => p.Color == "#FF0000" && p.NLINK == SLevel.OriginNPK).Select(p => p);
                                if (redSl3Actions.Count() > 0)
                                {
                                    foreach (var sl3_res in redSl3Actions)
                                    {
                                        if (sl3_res.IsNew)
                                        {
                                            database.Delete_Specific_SL3_Action(sl3_res.NPK);
                                        }
                                        else
                                        {
                                            // The due date rule matches level 2: no default time
                                            // base means the due date becomes now.
                                            if (sl3_res.DefaultNtimebase <= 0)
                                            {
                                                sl3_res.cDueDate = DateTime.Now;
                                            }
                                            sl3_res.nTimeBase = (sl3_res.DefaultNtimebase > 0) ? sl3_res.DefaultNtimebase : 0;
                                            sl3_res.nType_id = (sl3_res.DefaultNType_id > 0) ? sl3_res.DefaultNType_id : 0;
                                            sl3_res.ActionBy = "";
                                            sl3_res.cNote = "";
                                            sl3_res.IsNew = false;
                                            sl3_res.Color = "#c7c7c7";
                                            sl3_res.FontIcon = "--";
                                            sl3_res.CPhoto = "";
                                            sl3_res.PhotoNames = "";
                                            sl3_res.PhotoNotes = "";
                                            sl3_res.Photo_Base64For_Img1 = "";
                                            sl3_res.Photo_Base64For_Img2 = "";
                                            sl3_res.Photo_Base64For_Img3 = "";
                                            sl3_res.cActionStatus = "";
                                            /*****
                                             * Important STEP
                                             */
                                            database.UpdateSurvey_Level3_Actions(sl3_res);
                                        }
                                    }
                                }
                                break;
                        }

                        //'disable PrePostQuestions
                        //'---------------------------------------'
                        List<Lweb_audit_setup_question> ListTemp = database.GetAllPrePostQuestions().Where(p => p.audit_link == SLevel.AuditNpk).ToList();
                        // Pre/post questions are selected by the level's own AuditNpk. As this
                        // runs per level, the same questions are reset again for each level of
                        // that audit.
                        if (ListTemp.Count() > 0)
                        {
                            //Lookups(Multi-check type)
                            List<Lweb_audit_setup_lookup> PpLookups = database.GetAllPrePostLookup().Where(p => p.IsSelected && ListTemp.Any(q => q.OriginNpk == p.question_link)).ToList();
                            // Selected lookups that belong to these questions (question_link
                            // equals a question's OriginNpk) are deselected and saved one by one.
                            if (PpLookups.Count() > 0)
                            {
                                foreach (var _l in PpLookups)
                                {
                                    _l.IsSelected = false;
                                    database.UpdatePrePostLookup(_l);
                                }
                            }

                            foreach (Lweb_audit_setup_question _Q in ListTemp)
                            {
                                _Q.CAnswer = "";
                                // Type 9 questions keep their PhotoNames and colour; all other
                                // types lose their photo names and turn "Red". Every question
                                // loses its answer, photo notes and photo.
                                if (_Q.type != 9)
                                {
                                    _Q.PhotoNames = "";
                                    _Q.color = "Red";
                                }
                                _Q.PhotoNotes = ""; //Photo note for multi photo
                                _Q.CPhoto = "";
                                database.UpdatePrePostQuestion(_Q);
                            }
                        }
                        //'---------------------------------------'
                    }
                    //----Expanded
                    List<SSurvey_LevelMerged> _ExpandedList_SL1 = GetExpanded_SurveyLevels().Where(p => p.AuditNpk == NavParams.AuditNpk && p.SurveyLevel == 1).ToList();
                    // Expanded level-1 rows of the current audit get their caption back from
                    // LCAPTION_TEMP, their prompt from Def_LPROMPT and the default button colours,
                    // saved through UpdateSurvey_Level1.
                    if (_ExpandedList_SL1.Count() > 0)
                    {
                        foreach (var itemE in _ExpandedList_SL1)
                        {
                            itemE.mdesc_long = itemE.LCAPTION_TEMP;
                            itemE.CColor = "#949494";
                            itemE.LPROMPT = itemE.Def_LPROMPT;
                            itemE.BtnYes_BGColor = "#3E8D01";
                            itemE.BtnNO_BGColor = "#f00";
                            database.UpdateSurvey_Level1(itemE);
                        }
                    }
                    //----Non- Expanded
                    List<SSurvey_LevelMerged> NonExpandedList = database.GetAllSurvey_Levels().Where(p => p.AuditNpk == NavParams.AuditNpk && p.SurveyLevel == 1 && p.Def_LPROMPT && p.LCAPTION).ToList();
                    // Non-expanded rows are those whose Def_LPROMPT and LCAPTION flags are both
                    // true; they also have AnswerAll_IsOn turned off.
                    if (NonExpandedList.Count() > 0)
                    {
                        // When App.DeviceType is true, both answer buttons go back to a width of
                        // 120 before the rows are rewritten.
                        if (App.DeviceType)
                        {
                            App.BtnYesWidth = 120;
                            App.BtnNoWidth = 120;
                        }
                        foreach (var item in NonExpandedList)
                        {
                            item.CColor = App.Color001;
                            item.AnswerAll_IsOn = false;
                            item.mdesc_long = item.LCAPTION_TEMP;
                            item.LPROMPT = item.Def_LPROMPT;
                            item.BtnNO_BGColor = "#f00";
                            item.BtnYes_BGColor = "#3E8D01";
                            database.UpdateSurvey_Levels(item);
                        }
                    }

                    // The event lookup uses NavParams.SelectedEventID, so it must run before that
                    // value is set to -1 below.
                    if (App.IsEventModeOn)
                    {
                        database.DeleteSpecificAuditEvent(database.GetSpecificAuditEventByNpk(NavParams.SelectedEventID));
                    }
                    // Old audits of type "S" are purged on every reset, whether or not event mode
                    // is on.
                    database.DeleteOldAudits("S", 7);

                    // Navigation state is cleared only after all queries above that read NavParams
                    // are done. AuditNpk is not reset here.
                    NavParams.SLNpk = 0;
                    NavParams.SLvl = 0;
                    NavParams.LBA = false;
                    NavParams.IsQRPerson = false;
                    NavParams.AuditNotes = "";
                    NavParams.SelectedEventID = -1;
                    NavParams.ClearSavedNavParams();
                }
                // Event mode returns to the event list; otherwise the audit list becomes the main
                // page.
                if (App.IsEventModeOn)
                {
                    Application.Current.MainPage = new EventPage();
                }
                else
                {
                    Application.Current.MainPage = new AuditPage();
                }
            }
            catch (Exception ex)
            {
                // The alert text carries only the exception message.
                await DisplayAlert("Exception!", " Clearing Survey Levels unsuccess,  Detail is:" + ex.Message, "OK");
            }
        }
        /// <summary>
        /// Obj must already be in PageVm.SurveyLevelsList, and its parent level-2 row must be
        /// present there, found through Obj.NLINK. Otherwise the lookups below throw and the catch
        /// shows an alert.
        /// </summary>
        private async void QuickUpdateForSL3(SSurvey_LevelMerged Obj)// ---> for NTYPE = 3/4(required on) , To update behind
        {
            //Action for SL3
            try
            {
                using (var database = new LocalDB())
                {
                    // FlagForGreen is set only for NTYPE 3 or 4; other types keep their earlier
                    // value.
                    if ((Obj.NTYPE == 3) || (Obj.NTYPE == 4))
                    {
                        Obj.FlagForGreen = (Obj.NTYPE == 3) || (Obj.NTYPE == 4) ? true : false;
                    }
                    Obj.FlagForRed = false;
                    Obj.CAnsverShowHide = true;
                    Obj.CNote = "";
                    Obj.CNoteShowHide = false;
                    Obj.CColor = App.Color001;
                    Obj.FlagForBlack = false;
                    Obj.lOKOn = false;
                    // Select is used only for its side effect and ToList forces it to run. Every
                    // level-3 row sharing Obj's OriginNPK gets Obj's answer and chosen colour and
                    // has its note and flags cleared.
                    PageVm.SurveyLevelsList.Where(p => p.SurveyLevel == 3 && p.OriginNPK == Obj.OriginNPK).Select(p =>
                    {
                        p.CColor = App.Color001;
                        p.CNote = "";
                        p.CAnswer = Obj.CAnswer;
                        p.CAnsverShowHide = true;
                        p.CNoteShowHide = false;
                        p.FlagForBlack = false;
                        p.FlagForRed = false;
                        p.CChoosenColor = Obj.CChoosenColor;
                        p.FlagFor_CChoosenColor = true;
                        p.lOKOn = false;
                        return p;
                    }).ToList();
                    database.UpdateSurvey_Levels(Obj);
                    // Removing and reinserting at the same position replaces this row in place in
                    // the list the page shows. If Obj is missing, IndexOf gives -1 and Insert
                    // throws ArgumentOutOfRangeException, which the catch reports.
                    int index = PageVm.SurveyLevelsList.IndexOf(Obj);
                    PageVm.SurveyLevelsList.Remove(Obj);
                    PageVm.SurveyLevelsList.Insert(index, Obj);
                    // The level-2 parent is the list row whose OriginNPK equals Obj.NLINK; the
                    // level-1 row is then found the same way from the parent's NLINK.
                    var _Sl2Obj = PageVm.SurveyLevelsList.Where(p => (p.OriginNPK == Obj.NLINK) && (p.SurveyLevel == 2)).Select(p => p).FirstOrDefault();
                    #region FinalComplete
                    var _Sl1Obj = PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl2Obj.NLINK && p.SurveyLevel == 1).Select(p => p).FirstOrDefault();
                    // Level-3 rows under the parent that are still "White" in the database count
                    // as unanswered. Example: three children with one still white gives Color002
                    // for parent and grandparent; none white gives green and IsCompleted for the
                    // parent.
                    var _Sl3List = database.GetListOf_SL3ByOriginNPK(_Sl2Obj.OriginNPK).Where(p => p.CColor == "White").ToList();
                    if (_Sl3List.Count() != 0)
                    {
                        if (_Sl1Obj != null)
                        {
                            _Sl1Obj.CColor = App.Color002;
                            // FirstOrDefault runs the Select's side effect only on the first
                            // matching level-1 row.
                            PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl1Obj.OriginNPK && p.SurveyLevel == 1).Select(p => { p.CColor = App.Color002; return p; }).FirstOrDefault();
                            database.UpdateSurvey_Levels(_Sl1Obj);
                        }
                        if (_Sl2Obj != null)
                        {
                            _Sl2Obj.FlagForRed = false;
                            _Sl2Obj.CColor = App.Color002;
                            _Sl2Obj.FlagFor_CChoosenColor = (_Sl2Obj.NTYPE == 1) ? false : true;
                            database.UpdateSurvey_Levels(_Sl2Obj);
                            PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl2Obj.OriginNPK && p.SurveyLevel == 2).Select(p => { p.CColor = App.Color002; return p; }).ToList();
                            // The note entry on the page is cleared once the parent is updated.
                            EntryFor_CNote.Text = "";
                        }
                    }
                    else
                    {
                        // No unanswered children left, so the parent is marked completed in the
                        // database and in every matching list row.
                        _Sl2Obj.FlagForBlack = false;
                        _Sl2Obj.FlagForRed = false;
                        _Sl2Obj.FlagFor_CChoosenColor = (_Sl2Obj.NTYPE == 1) ? false : true;
                        _Sl2Obj.CColor = App.Color001; //<--- Green
                        _Sl2Obj.IsCompleted = true;
                        database.UpdateSurvey_Levels(_Sl2Obj);
                        PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl2Obj.OriginNPK && p.SurveyLevel == 2).Select(p =>
                        {
                            p.CColor = App.Color001;
                            p.IsCompleted = true;
                            return p;
                        }).ToList();
                    }
                    // Level 1 stays at Color002 while any level-2 row under it is still "White" or
                    // Color002. Otherwise it turns green and is marked completed.
                    if (PageVm.SurveyLevelsList.Where(p => p.NLINK == _Sl1Obj.OriginNPK && p.SurveyLevel == 2 && (p.CColor == "White" || p.CColor == App.Color002)).Select(p => p).ToList().Count() > 0)
                    {
                        if (_Sl1Obj != null)
                        {
                            PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl1Obj.OriginNPK && p.SurveyLevel == 1).Select(p => { p.CColor = App.Color002; return p; }).FirstOrDefault();
                            _Sl1Obj.CColor = App.Color002;
                            database.UpdateSurvey_Levels(_Sl1Obj);
                        }
                    }
                    else
                    {
                        if (_Sl1Obj != null)
                        {
                            // ToList makes the Select run on every matching level-1 list row, not
                            // just the first.
                            PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl1Obj.OriginNPK && p.SurveyLevel == 1).Select(p =>
                            {
                                p.CColor = App.Color001;
                                p.IsCompleted = true;
                                return p;
                            }).ToList();
                            _Sl1Obj.CColor = App.Color001; // '<-- Green
                            _Sl1Obj.IsCompleted = true;
                            database.UpdateSurvey_Levels(_Sl1Obj);
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Exception on 'QuickUpdateForSL3()' More info:", ex.Message, "Ok");
            }
            // The completion check runs after the try/catch, so it also runs when the update above
            // failed part way.
            CheckIfAllComplated();
        }
        /// <summary>
        /// Only switches the risk matrix on, and only when both the severity and likelihood lists
        /// have entries; otherwise nothing changes.
        /// </summary>
        public void GetRiskPad() // ----> Click Event for Open RiskPad
        {
            if (PageVm.SeverityList.Count() > 0 && PageVm.LikelihoodList.Count() > 0)
            {
                PageVm.IsRiskMatrixOn = true;
            }
        }

    }
}
