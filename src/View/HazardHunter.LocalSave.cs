/*
 * Saves the hazard hunter form into the local database, either by completing a pending stored
 * record or by adding a new one. It looks for the last stored record that has PrePostData but no
 * Focus and no Priority; if one exists it is filled from the page controls and updated, otherwise
 * a new LHazardHunter is built from the same controls and added. PrePostDataHolder links the two
 * paths: the update path sets it and a later insert copies it into the new record. For one service
 * address, both paths also clear the LPROMPT flag on the chosen focus item, in the list and in the
 * database, before the record is written.
 */
using QuaveVan.Common;
using QuaveVan.CustomRenderers;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class HazardHunter : ContentPage
    {
        #region Events

        /// <summary>
        /// Returns nothing and reports no outcome; whether a record was written can only be seen by
        /// reading the database again.
        /// </summary>
        public void SaveUpload()
        {

            // Any exception inside, including those described further down, is caught and
            // discarded, so the save simply stops at the failing step.
            try
            {
                // One LocalDB instance serves every read and write below and is disposed when the
                // block ends.
                using (LocalDB _LocalDB = new LocalDB())
                {
                    // The record to complete must have PrePostData and blank Focus and Priority.
                    // For records A (PrePostData set, Focus "X") and B (PrePostData set, Focus and
                    // Priority blank), only B qualifies. With several matches the last one in the
                    // returned order wins; with none the result is null and the insert path runs.
                    var HazardData = _LocalDB.GetAllHazardHunter().Where(p => !string.IsNullOrWhiteSpace(p.PrePostData) && string.IsNullOrWhiteSpace(p.Focus) && string.IsNullOrWhiteSpace(p.Priority)).LastOrDefault();

                    if (HazardData != null)
                    {
                        // Stored in a page field so that a later call that takes the insert path
                        // can copy it into the new record.
                        PrePostDataHolder = HazardData.PrePostData;
                        // A record already marked completed keeps the mark only if a completion
                        // note is entered now; a record not yet completed stays that way on this
                        // path.
                        if ((bool)HazardData.lCompleted)
                        {
                            if (!string.IsNullOrWhiteSpace(EntryFor_ActionComplateNote.Text))
                            {
                                HazardData.lCompleted = true;

                                // The check above makes the note text always used here;
                                // CompletedBy becomes "" when the with-who entry is blank.
                                HazardData.CompletedNotes = !string.IsNullOrWhiteSpace(EntryFor_ActionComplateNote.Text) ? EntryFor_ActionComplateNote.Text : "";
                                HazardData.CompletedBy = !string.IsNullOrWhiteSpace(EntryFor_WithWho.Text) ? EntryFor_WithWho.Text : "";

                            }
                            else
                            {
                                // CompletedNotes and CompletedBy keep whatever values the record
                                // already held.
                                HazardData.lCompleted = false;
                            }
                        }
                        else
                        {
                            HazardData.CompletedNotes = "";
                            HazardData.CompletedBy = "";
                        }

                        HazardData.Audit_Npk = NavParams.AuditNpk;
                        HazardData.Focus = BtnFor_Focus.Text;
                        HazardData.Responsible = BtnFor_Responsible.Text;
                        HazardData.Note = EntryFor_CNote.Text;
                        HazardData.Priority = BtnFor_Priority.Text;
                        // Zero or negative levels are stored as 0, for example LocationLevel -1
                        // gives nTierLevel 0.
                        HazardData.nTierLevel = NavParams.LocationLevel > 0 ? NavParams.LocationLevel : 0;
                        // Only levels 1 to 3 set nTierNpk; any other level leaves the record's
                        // existing value unchanged.
                        switch (NavParams.LocationLevel)
                        {
                            case 1:
                                HazardData.nTierNpk = NavParams.Ltier01;
                                break;
                            case 2:
                                HazardData.nTierNpk = NavParams.Ltier02;
                                break;
                            case 3:
                                HazardData.nTierNpk = NavParams.Ltier03;
                                break;
                        }

                        // An empty but non-null _photoPaths still passes, and then all six photo
                        // fields are reset to "".
                        if (_photoPaths != null)
                        {
                            HazardData.CPhoto = !string.IsNullOrWhiteSpace(_photoPaths) ? _photoPaths : "";
                            HazardData.PhotoName = !string.IsNullOrWhiteSpace(_photoNames) ? _photoNames : "";
                            HazardData.PhotoNotes = !string.IsNullOrWhiteSpace(_photoNotes) ? _photoNotes : "";
                            HazardData.Photo_Base64For_Img1 = !string.IsNullOrWhiteSpace(Base64For_Img1) ? Base64For_Img1 : "";
                            HazardData.Photo_Base64For_Img2 = !string.IsNullOrWhiteSpace(Base64For_Img2) ? Base64For_Img2 : "";
                            HazardData.Photo_Base64For_Img3 = !string.IsNullOrWhiteSpace(Base64For_Img3) ? Base64For_Img3 : "";
                        }
                        // Every save stamps the current time and user and sets Status to "N", on
                        // both paths.
                        HazardData.datetime = DateTime.Now;
                        HazardData.User_Npk = luser.UserID;
                        HazardData.DisplayName = luser.cDisplay_name;
                        HazardData.Status = "N";

                        // The prompt flag is cleared only when the stored service address contains
                        // "calvonor" and the chosen focus item has LPROMPT set. A null Address or
                        // a focus button without an SSurvey_LevelMerged binding context throws
                        // here and aborts the save.
                        var ServiceAdress = _LocalDB.GetServiceAdress();
                        if (ServiceAdress != null)
                            if (ServiceAdress.Address.ToLower().Contains("calvonor"))
                                if ((BtnFor_Focus.BindingContext as SSurvey_LevelMerged).LPROMPT)
                                {
                                    // Finds the focus list item whose OriginNPK matches the item
                                    // bound to the focus button.
                                    var CheckifOrEditLPrompt = ListViewFor_Focus.ItemsSource.OfType<SSurvey_LevelMerged>()
                                        .Where(p => p.OriginNPK == (BtnFor_Focus.BindingContext as SSurvey_LevelMerged).OriginNPK)
                                        .FirstOrDefault();

                                    if (CheckifOrEditLPrompt != null)
                                    {
                                        CheckifOrEditLPrompt.LPROMPT = false;
                                        // Because of deferred evaluation, FirstOrDefault stops at
                                        // the first match, so the Select lambda clears LPROMPT
                                        // only on that item. If nothing matches, the result is
                                        // null, IndexOf returns -1 and the Insert below throws,
                                        // ending the save before the record is written.
                                        var HsurveyRowLPromptSelected = items.HHunterList.Where(p => p.OriginNPK == CheckifOrEditLPrompt.OriginNPK)
                                            .Select(p =>
                                            { p.LPROMPT = false; return p; }
                                            ).FirstOrDefault();

                                        // The item is removed and put back at the same index, so
                                        // the list order stays the same.
                                        int HsurveyRowLPromptSelectedIndex = items.HHunterList.IndexOf(HsurveyRowLPromptSelected);
                                        items.HHunterList.Remove(HsurveyRowLPromptSelected);
                                        items.HHunterList.Insert(HsurveyRowLPromptSelectedIndex, HsurveyRowLPromptSelected);
                                        // Assigning the list again rebinds the focus list view to
                                        // the updated items.
                                        ListViewFor_Focus.ItemsSource = items.HHunterList;
                                        // Persists the cleared LPROMPT flag so the prompt stays
                                        // off after the list is reloaded from the database.
                                        _LocalDB.UpdateSurvey_Level1(CheckifOrEditLPrompt);
                                    }
                                }

                        // Runs only after the prompt handling succeeds; an exception above leaves
                        // the record unwritten.
                        _LocalDB.UpdateHazardHunter(HazardData);
                    }
                    else
                    {
                        LHazardHunter obj = new LHazardHunter();

                        // The audit's lCompleteAction setting decides whether completion fields
                        // are taken from the form for a new record.
                        var checkaudit = _LocalDB.GetAllAuditList().Where(p => p.OriginNpk == NavParams.AuditNpk).FirstOrDefault();

                        if (checkaudit != null && checkaudit.lCompleteAction == true)
                        {

                            // A new record counts as completed exactly when a completion note is
                            // entered.
                            if (!string.IsNullOrWhiteSpace(EntryFor_ActionComplateNote.Text))
                            {
                                obj.lCompleted = true;
                            }
                            else
                            {
                                obj.lCompleted = false;
                            }
                            obj.CompletedNotes = !string.IsNullOrWhiteSpace(EntryFor_ActionComplateNote.Text) ? EntryFor_ActionComplateNote.Text : "";
                            obj.CompletedBy = !string.IsNullOrWhiteSpace(EntryFor_WithWho.Text) ? EntryFor_WithWho.Text : "";
                        }
                        else
                        {
                            obj.lCompleted = false;
                            obj.CompletedNotes = "";
                            obj.CompletedBy = "";
                        }

                        obj.Audit_Npk = NavParams.AuditNpk;
                        obj.Focus = BtnFor_Focus.Text;
                        obj.Responsible = BtnFor_Responsible.Text;
                        obj.Note = EntryFor_CNote.Text;
                        obj.Priority = BtnFor_Priority.Text;
                        obj.nTierLevel = NavParams.LocationLevel > 0 ? NavParams.LocationLevel : 0;
                        switch (NavParams.LocationLevel)
                        {
                            case 1:
                                obj.nTierNpk = NavParams.Ltier01;
                                break;
                            case 2:
                                obj.nTierNpk = NavParams.Ltier02;
                                break;
                            case 3:
                                obj.nTierNpk = NavParams.Ltier03;
                                break;
                        }

                        // Taken from an earlier call that took the update path, since this path
                        // only runs when no pending record was found.
                        if (!string.IsNullOrWhiteSpace(PrePostDataHolder))
                        {
                            obj.PrePostData = PrePostDataHolder;
                        }

                        // Photo fields are copied only when at least one of the three image
                        // controls shows a picture; otherwise they keep their defaults.
                        if (Img1.Source != null || Img2.Source != null || Img3.Source != null)
                        {
                            obj.CPhoto = !string.IsNullOrWhiteSpace(_photoPaths) ? _photoPaths : "";
                            obj.PhotoName = !string.IsNullOrWhiteSpace(_photoNames) ? _photoNames : "";
                            obj.PhotoNotes = !string.IsNullOrWhiteSpace(_photoNotes) ? _photoNotes : "";
                            obj.Photo_Base64For_Img1 = !string.IsNullOrWhiteSpace(Base64For_Img1) ? Base64For_Img1 : "";
                            obj.Photo_Base64For_Img2 = !string.IsNullOrWhiteSpace(Base64For_Img2) ? Base64For_Img2 : "";
                            obj.Photo_Base64For_Img3 = !string.IsNullOrWhiteSpace(Base64For_Img3) ? Base64For_Img3 : "";
                        }

                        obj.datetime = DateTime.Now;
                        obj.User_Npk = luser.UserID;
                        obj.DisplayName = luser.cDisplay_name;
                        obj.Status = "N";

                        // The same prompt clearing as in the update path, with the same ways of
                        // throwing.
                        var ServiceAdress = _LocalDB.GetServiceAdress();
                        if (ServiceAdress != null)
                            if (ServiceAdress.Address.ToLower().Contains("calvonor"))
                                if ((BtnFor_Focus.BindingContext as SSurvey_LevelMerged).LPROMPT)
                                {
                                    var CheckifOrEditLPrompt = ListViewFor_Focus.ItemsSource.OfType<SSurvey_LevelMerged>()
                                        .Where(p => p.OriginNPK == (BtnFor_Focus.BindingContext as SSurvey_LevelMerged).OriginNPK)
                                        .FirstOrDefault();

                                    if (CheckifOrEditLPrompt != null)
                                    {
                                        CheckifOrEditLPrompt.LPROMPT = false;
                                        var HsurveyRowLPromptSelected = items.HHunterList.Where(p => p.OriginNPK == CheckifOrEditLPrompt.OriginNPK)
                                            .Select(p =>
                                            { p.LPROMPT = false; return p; }
                                            ).FirstOrDefault();

                                        int HsurveyRowLPromptSelectedIndex = items.HHunterList.IndexOf(HsurveyRowLPromptSelected);
                                        items.HHunterList.Remove(HsurveyRowLPromptSelected);
                                        items.HHunterList.Insert(HsurveyRowLPromptSelectedIndex, HsurveyRowLPromptSelected);
                                        ListViewFor_Focus.ItemsSource = items.HHunterList;
                                        _LocalDB.UpdateSurvey_Level1(CheckifOrEditLPrompt);
                                    }
                                }

                        // Adding happens last, so any failure in the prompt handling means no new
                        // record is stored.
                        _LocalDB.AddHazardHunter(obj);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
