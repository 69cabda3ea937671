/*
 * Deletes one of an action's three photo slots, along with its file name and note, from both the
 * page and the local database. The delete button's handler asks for confirmation and takes the
 * slot number from the last character of the image panel's title. DeletePicture splits the
 * selected item's pipe-separated CPhoto, PhotoNames and PhotoNotes into entries tagged "{-1-}",
 * "{-2-}" or "{-3-}", and stores each slot's entries in the shared P1Photo to P3Note fields. For
 * the chosen slot it removes those entries, deletes the image file and writes the changed strings
 * to the level-2 or level-3 action table. It then clears the slot's entry in _photoPaths and
 * resets that slot's controls.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class ActionPage : ContentPage
    {
        private async void BtnFor_Delete_Clicked(object sender, EventArgs Args)
        {
            // Nothing changes when the user answers "NO"; the image panel stays open.
            if (await DisplayAlert("Delete Photo", " \n Are you sure you want to delete the photo and associated notes?", "YES", "NO"))
            {

                if (!string.IsNullOrWhiteSpace(LblFor_ImageProcessTitle.Text))
                {
                    // Only the title's last character picks the slot, so a title such as "Photo 2"
                    // calls DeletePicture(2). A title ending in any other character deletes
                    // nothing, but the panel below still closes.
                    switch (LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1))
                    {
                        case "1":
                            DeletePicture(1);
                            break;
                        case "2":
                            DeletePicture(2);
                            break;
                        case "3":
                            DeletePicture(3);
                            break;
                        default:
                            break;
                    }
                }

                // These run after any deletion and also when the title is blank, so confirming
                // always closes the image panel and shows CustomDialog.
                GFor_ImageProcess.IsVisible = false;
                CustomDialog.IsVisible = true;
            }
        }

        public void DeletePicture(int Pnum)
        {
            // _photoPaths is split once, before any slot changes it, so the later slot lookups
            // search this snapshot and not the updated string.
            string[] pics = Regex.Split(_photoPaths, @"\|");

            LSurvey_LevelsActionsMerged selectedItem = listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged;
            // The P-fields are refreshed only here. Without a selected item or a non-blank CPhoto,
            // they keep the values set by an earlier call.
            if (selectedItem is not null && !string.IsNullOrWhiteSpace(selectedItem.CPhoto))
            {
                // Blank or null names and notes are turned into "" so that Regex.Split below
                // always gets a string.
                selectedItem.PhotoNames = !string.IsNullOrWhiteSpace(selectedItem.PhotoNames) ? selectedItem.PhotoNames : "";
                selectedItem.PhotoNotes = !string.IsNullOrWhiteSpace(selectedItem.PhotoNotes) ? selectedItem.PhotoNotes : "";

                // The three strings are split independently and matched by tag, not by position. A
                // note tagged "{-2-}" belongs to slot 2 wherever it sits.
                string[] names = Regex.Split(selectedItem.PhotoNames, @"\|");
                string[] notes = Regex.Split(selectedItem.PhotoNotes, @"\|");
                string[] photos = Regex.Split(selectedItem.CPhoto, @"\|");
                // FirstOrDefault gives null when no entry carries the tag. The "!" only silences
                // the nullable warning, and the slot checks below treat null as "no photo".
                P1Photo = photos.Where(p => p.StartsWith("{-1-}")).FirstOrDefault()!;
                P1Name = names.Where(p => p.StartsWith("{-1-}")).FirstOrDefault()!;
                P1Note = notes.Where(p => p.StartsWith("{-1-}")).FirstOrDefault()!;
                P2Photo = photos.Where(p => p.StartsWith("{-2-}")).FirstOrDefault()!;
                P2Name = names.Where(p => p.StartsWith("{-2-}")).FirstOrDefault()!;
                P2Note = notes.Where(p => p.StartsWith("{-2-}")).FirstOrDefault()!;
                P3Photo = photos.Where(p => p.StartsWith("{-3-}")).FirstOrDefault()!;
                P3Name = names.Where(p => p.StartsWith("{-3-}")).FirstOrDefault()!;
                P3Note = notes.Where(p => p.StartsWith("{-3-}")).FirstOrDefault()!;
            }

            // The three cases repeat the same steps, each with its own slot's fields, controls and
            // Photo_Base64For_ImgN property.
            switch (Pnum)
            {
                case 1:
                    if (selectedItem is not null && !string.IsNullOrWhiteSpace(P1Photo))
                    {
                        // Replace removes every occurrence of the tagged entry text but keeps the
                        // "|" separators. For example, "{-1-}a.jpg|{-2-}b.jpg" becomes
                        // "|{-2-}b.jpg", which leaves an empty entry in the string.
                        selectedItem.CPhoto = selectedItem.CPhoto.Replace(P1Photo, "");
                        selectedItem.Photo_Base64For_Img1 = "";
                        // DeleteImage gets the tagged value, such as "{-1-}a.jpg", and strips the
                        // tag itself.
                        DeleteImage(P1Photo);
                        P1Photo = "";
                        // The note is removed only inside the name check. A slot with a note but a
                        // blank name keeps its note text.
                        if (!string.IsNullOrWhiteSpace(P1Name))
                        {
                            selectedItem.PhotoNames = selectedItem.PhotoNames.Replace(P1Name, "");
                            P1Name = "";
                            if (!string.IsNullOrWhiteSpace(P1Note))
                            {
                                selectedItem.PhotoNotes = selectedItem.PhotoNotes.Replace(P1Note, "");
                                P1Note = "";
                            }
                        }
                        using (var Db = new LocalDB())
                        {
                            // SLvl chooses which action table receives the update. Any value other
                            // than 2 or 3 skips persistence, although the in-memory item is
                            // already changed.
                            switch (NavParams.SLvl)
                            {
                                case 2:
                                    LSURVEY_LEVEL2_ACTIONS level2Acts = new();
                                    // The record is matched by NPK first and then by MACTION. Each
                                    // lookup loads every level-2 action and filters it in memory.
                                    level2Acts = Db.GetAllSurvey_Level2_Actions().Where(p => p.NPK == selectedItem.NPK).FirstOrDefault()!;

                                    if (level2Acts is null)
                                    {
                                        level2Acts = Db.GetAllSurvey_Level2_Actions().Where(p => p.MACTION == selectedItem.MACTION).FirstOrDefault()!;
                                    }

                                    // The three pipe strings are copied in whole from the edited
                                    // item, so the record ends up matching the page. Only the
                                    // base64 field for this slot is cleared.
                                    level2Acts.Photo_Base64For_Img1 = "";
                                    level2Acts.PhotoNames = selectedItem.PhotoNames;
                                    level2Acts.PhotoNotes = selectedItem.PhotoNotes;
                                    level2Acts.CPhoto = selectedItem.CPhoto;
                                    level2Acts.CPhotoShowHide = false;
                                    Db.UpdateSurvey_Level2_Actions(level2Acts);

                                    // Removing the item and inserting it again at index 0 moves
                                    // the edited action to the top of PageVm.ActionList.
                                    PageVm.ActionList.Remove(selectedItem);
                                    PageVm.ActionList.Insert(0, selectedItem);
                                    break;
                                case 3:
                                    LSURVEY_LEVEL3_ACTIONS level3Acts = new();
                                    // Same NPK-then-MACTION lookup as the level-2 branch, run
                                    // against the level-3 actions.
                                    level3Acts = Db.GetAllSurvey_Level3_Actions().Where(p => p.NPK == selectedItem.NPK).FirstOrDefault()!;

                                    if (level3Acts is null)
                                    {
                                        level3Acts = Db.GetAllSurvey_Level3_Actions().Where(p => p.MACTION == selectedItem.MACTION).FirstOrDefault()!;
                                    }
                                    level3Acts.Photo_Base64For_Img1 = "";
                                    level3Acts.PhotoNames = selectedItem.PhotoNames;
                                    level3Acts.PhotoNotes = selectedItem.PhotoNotes;
                                    level3Acts.CPhoto = selectedItem.CPhoto;
                                    level3Acts.CPhotoShowHide = false;
                                    Db.UpdateSurvey_Level3_Actions(level3Acts);

                                    PageVm.ActionList.Remove(selectedItem);
                                    PageVm.ActionList.Insert(0, selectedItem);
                                    break;
                            }

                        }
                    }
                    // This runs whenever _photoPaths is non-blank, so the slot's path is removed
                    // even when the string starts with an empty entry.
                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                    {
                        string pic1 = pics.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                        if (!string.IsNullOrEmpty(pic1))
                            _photoPaths = _photoPaths.Replace(pic1, "");
                    }

                    // The image is hidden and Btn1 is shown again, which frees the slot for a new
                    // photo.
                    Img1.Source = null;
                    Img1.IsVisible = false;
                    Btn1.IsVisible = true;

                    // The page-level base64 and the note editor are cleared too, so nothing left
                    // over from the deleted photo is saved again.
                    Base64For_Img1 = "";
                    EditorFor_Img1Note.Text = "";

                    break;
                case 2:
                    // Slot 2 follows the slot 1 steps, using the P2 fields, Img2, Btn2 and
                    // Photo_Base64For_Img2.
                    if (selectedItem is not null && !string.IsNullOrWhiteSpace(P2Photo))
                    {
                        selectedItem.CPhoto = selectedItem.CPhoto.Replace(P2Photo, "");
                        selectedItem.Photo_Base64For_Img2 = "";
                        DeleteImage(P2Photo);
                        P2Photo = "";
                        if (!string.IsNullOrWhiteSpace(P2Name))
                        {
                            selectedItem.PhotoNames = selectedItem.PhotoNames.Replace(P2Name, "");
                            P2Name = "";
                            if (!string.IsNullOrWhiteSpace(P2Note))
                            {
                                selectedItem.PhotoNotes = selectedItem.PhotoNotes.Replace(P2Note, "");
                                P2Note = "";
                            }
                        }
                        using (var Db = new LocalDB())
                        {
                            switch (NavParams.SLvl)
                            {
                                case 2:
                                    LSURVEY_LEVEL2_ACTIONS level2Acts = new();
                                    // NPK lookup with a MACTION fallback, the same as in slot 1.
                                    level2Acts = Db.GetAllSurvey_Level2_Actions().Where(p => p.NPK == selectedItem.NPK).FirstOrDefault()!;

                                    if (level2Acts is null)
                                    {
                                        level2Acts = Db.GetAllSurvey_Level2_Actions().Where(p => p.MACTION == selectedItem.MACTION).FirstOrDefault()!;
                                    }

                                    level2Acts.Photo_Base64For_Img2 = "";
                                    level2Acts.PhotoNames = selectedItem.PhotoNames;
                                    level2Acts.PhotoNotes = selectedItem.PhotoNotes;
                                    level2Acts.CPhoto = selectedItem.CPhoto;
                                    level2Acts.CPhotoShowHide = false;
                                    Db.UpdateSurvey_Level2_Actions(level2Acts);
                                    PageVm.ActionList.Remove(selectedItem);
                                    PageVm.ActionList.Insert(0, selectedItem);
                                    break;
                                case 3:
                                    LSURVEY_LEVEL3_ACTIONS level3Acts = new();
                                    level3Acts = Db.GetAllSurvey_Level3_Actions().Where(p => p.NPK == selectedItem.NPK).FirstOrDefault()!;

                                    if (level3Acts is null)
                                    {
                                        level3Acts = Db.GetAllSurvey_Level3_Actions().Where(p => p.MACTION == selectedItem.MACTION).FirstOrDefault()!;
                                    }

                                    level3Acts.Photo_Base64For_Img2 = "";
                                    level3Acts.PhotoNames = selectedItem.PhotoNames;
                                    level3Acts.PhotoNotes = selectedItem.PhotoNotes;
                                    level3Acts.CPhoto = selectedItem.CPhoto;
                                    level3Acts.CPhotoShowHide = false;
                                    Db.UpdateSurvey_Level3_Actions(level3Acts);
                                    PageVm.ActionList.Remove(selectedItem);
                                    PageVm.ActionList.Insert(0, selectedItem);
                                    break;
                            }

                        }
                    }
                    // The same _photoPaths condition applies here as for slot 1.
                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                    {
                        // Looks up the "{-2-}" entry in the entry-time snapshot of _photoPaths.
                        string pic2 = pics.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                        if (!string.IsNullOrEmpty(pic2))
                            _photoPaths = _photoPaths.Replace(pic2, "");
                    }

                    // Resets slot 2's controls so the slot can take a new photo.
                    Img2.Source = null;
                    Img2.IsVisible = false;
                    Btn2.IsVisible = true;

                    Base64For_Img2 = "";
                    EditorFor_Img2Note.Text = "";
                    break;

                case 3:
                    // Slot 3 follows the slot 1 steps, using the P3 fields, Img3, Btn3 and
                    // Photo_Base64For_Img3.
                    if (selectedItem is not null && !string.IsNullOrWhiteSpace(P3Photo))
                    {
                        selectedItem.CPhoto = selectedItem.CPhoto.Replace(P3Photo, "");
                        selectedItem.Photo_Base64For_Img3 = "";
                        DeleteImage(P3Photo);
                        P3Photo = "";
                        if (!string.IsNullOrWhiteSpace(P3Name))
                        {
                            selectedItem.PhotoNames = selectedItem.PhotoNames.Replace(P3Name, "");
                            P3Name = "";
                            if (!string.IsNullOrWhiteSpace(P3Note))
                            {
                                selectedItem.PhotoNotes = selectedItem.PhotoNotes.Replace(P3Note, "");
                                P3Note = "";
                            }
                        }
                        using (var Db = new LocalDB())
                        {
                            switch (NavParams.SLvl)
                            {
                                case 2:
                                    LSURVEY_LEVEL2_ACTIONS level2Acts = new();
                                    // NPK lookup with a MACTION fallback, the same as in slot 1.
                                    level2Acts = Db.GetAllSurvey_Level2_Actions().Where(p => p.NPK == selectedItem.NPK).FirstOrDefault()!;

                                    if (level2Acts is null)
                                    {
                                        level2Acts = Db.GetAllSurvey_Level2_Actions().Where(p => p.MACTION == selectedItem.MACTION).FirstOrDefault()!;
                                    }

                                    level2Acts.Photo_Base64For_Img3 = "";
                                    level2Acts.PhotoNames = selectedItem.PhotoNames;
                                    level2Acts.PhotoNotes = selectedItem.PhotoNotes;
                                    level2Acts.CPhoto = selectedItem.CPhoto;
                                    level2Acts.CPhotoShowHide = false;
                                    Db.UpdateSurvey_Level2_Actions(level2Acts);
                                    PageVm.ActionList.Remove(selectedItem);
                                    PageVm.ActionList.Insert(0, selectedItem);
                                    break;
                                case 3:
                                    LSURVEY_LEVEL3_ACTIONS level3Acts = new();
                                    level3Acts = Db.GetAllSurvey_Level3_Actions().Where(p => p.NPK == selectedItem.NPK).FirstOrDefault()!;

                                    if (level3Acts is null)
                                    {
                                        level3Acts = Db.GetAllSurvey_Level3_Actions().Where(p => p.MACTION == selectedItem.MACTION).FirstOrDefault()!;
                                    }

                                    level3Acts.Photo_Base64For_Img3 = "";
                                    level3Acts.PhotoNames = selectedItem.PhotoNames;
                                    level3Acts.PhotoNotes = selectedItem.PhotoNotes;
                                    level3Acts.CPhoto = selectedItem.CPhoto;
                                    level3Acts.CPhotoShowHide = false;
                                    Db.UpdateSurvey_Level3_Actions(level3Acts);
                                    PageVm.ActionList.Remove(selectedItem);
                                    PageVm.ActionList.Insert(0, selectedItem);
                                    break;
                            }

                        }
                    }
                    // The same _photoPaths condition applies here as for slot 1.
                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                    {
                        // Looks up the "{-3-}" entry in the entry-time snapshot of _photoPaths.
                        string pic3 = pics.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                        if (!string.IsNullOrEmpty(pic3))
                            _photoPaths = _photoPaths.Replace(pic3, "");
                    }

                    // Resets slot 3's controls so the slot can take a new photo.
                    Img3.Source = null;
                    Img3.IsVisible = false;
                    Btn3.IsVisible = true;

                    Base64For_Img3 = "";
                    EditorFor_Img3Note.Text = "";
                    break;
            }

            // Runs after any slot, or after an unmatched Pnum, whenever an item is selected.
            if (selectedItem is not null)
            {
                using (var Db = new LocalDB())
                {
                    // The test looks at the item's three base64 fields, not at CPhoto. The level's
                    // photo flag is cleared only once all three are blank, for example after the
                    // last of three photos is deleted.
                    if (string.IsNullOrWhiteSpace(selectedItem.Photo_Base64For_Img1) && string.IsNullOrWhiteSpace(selectedItem.Photo_Base64For_Img2) && string.IsNullOrWhiteSpace(selectedItem.Photo_Base64For_Img3))
                    {
                        // The survey level is found by the origin key and level carried in
                        // NavParams, so the flag change applies to the whole level and not to one
                        // action.
                        SSurvey_LevelMerged survlvl = Db.GetAllSurvey_Levels()
                             .Where(p => p.OriginNPK == NavParams.SLNpk && p.SurveyLevel == NavParams.SLvl).FirstOrDefault();

                        survlvl.CPhotoShowHide = false;
                        Db.UpdateSurvey_Levels(survlvl);
                    }
                }
            }
            // Clears the zoomed image and hides the processing panel at the end of every call,
            // whichever slot was deleted.
            ImgToZoom.Source = null;
            GFor_ImageProcess.IsVisible = false;
        }
        /// <summary>
        /// Removes one photo file from storage. _path must start with a five-character slot tag
        /// such as "{-1-}"; Substring(5) drops the tag, so "{-1-}a.jpg" deletes "a.jpg". The using
        /// declaration disposes fileHelper when the method returns.
        /// </summary>
        private void DeleteImage(string _path)
        {
            using FileHelper fileHelper = new FileHelper();
            fileHelper.Delete(_path.Substring(5));
        }

    }
}
