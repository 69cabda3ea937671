/*
 * Handles a tap on an action in the page's action list by opening the edit dialog for that action.
 * OnSelection stores the chosen item in CurrentAction, resets the dialog and view-model flags,
 * records whether the action is already complete, and then hands off to a level-specific handler
 * chosen by NavParams.SLvl. The level 2 and level 3 handlers load up to three photos and their
 * notes from pipe-separated strings. They then restore the action's note and call ActionByProcess,
 * DueDateProcess and ActionCompleteOnSiteProcess in that order. ActionCompleteOnSiteProcess reads
 * the completion flag that OnSelection sets before dispatching.
 */
using System;
using Newtonsoft.Json;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SignaturePad.Forms;
using SkiaSharp;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Point = Xamarin.Forms.Point;

namespace QuaveVan.View
{
    public partial class ActionPage : ContentPage
    {
        private void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // ListView raises this event again with a null item when a selection is cleared, so a
            // null item does nothing.
            if (e.SelectedItem == null)
            {
                return;
            }

            var obj = (LSurvey_LevelsActionsMerged)e.SelectedItem;

            // CurrentAction is page state that other handlers read after the dialog opens, so it
            // is set before any dialog controls change.
            CurrentAction = obj;
            PageVm.IsNew = obj.IsNew;
            // The edit icon follows whether the action is new, so only new actions show it as
            // editable.
            PageVm.IsEditableIconOn = PageVm.IsNew;

            // Every selection starts from a blank note and hides the list and its clear and back
            // buttons, so values from a previously selected action never carry over into this
            // dialog.
            EntryFor_CNote.Text = "";
            CustomDialog.IsVisible = true;
            BtnFor_Clear.IsVisible = false;
            BtnFor_GoBack.IsVisible = false;
            listViewFor_Actions.IsVisible = false;

            // These toggles are switched off here, and the level handlers and the processes they
            // call may turn some back on.
            PageVm.IsDueDateOn = false;
            PageVm.IsActionByOn = false;
            PageVm.IsNewActionOn = false;
            PageVm.IsNewActionByOn = false;

            SPnlFor_Btn1.IsVisible = false;
            SPnlFor_Btn2.IsVisible = false;
            SPnlFor_Btn3.IsVisible = false;

            // The dialog shows the selected action's MACTION text as a read-only heading.
            PageVm.IsDisplayOnlySelectedActionOn = true;
            PageVm.ValueForDisplayOnlySelectedAction = CurrentAction.MACTION;

            // This must be set before the level handlers run, because ActionCompleteOnSiteProcess
            // reads it to choose button colours; only the exact string "COMPLETE" counts.
            lCompletedActionChecked = obj.cActionStatus == "COMPLETE";
            DeviceAndPlatformOptimisation();

            // Only levels 2 and 3 have handlers; any other SLvl leaves the dialog open and reset,
            // with no photos, note or action-by/due-date data loaded.
            switch (NavParams.SLvl)
            {
                case 2:
                    Survey_Level2_Action_Selected(obj);
                    break;
                case 3:
                    Survey_Level3_Action_Selected(obj);
                    break;
            }
        }


        /// <summary>
        /// Loads a level 2 action into the dialog: photo notes first, then up to three photos from
        /// CPhoto, and then the note and the action-by, due-date and complete-on-site sections.
        /// </summary>
        private void Survey_Level2_Action_Selected(LSurvey_LevelsActionsMerged obj2)
        {
            // The accumulated photo path, note and name strings are emptied so that later saves
            // start from this action alone.
            _photoPaths = "";
            _photoNotes = "";
            _photoNames = "";

            EntryFor_CNote.Text = "";
            ClearImages();

            // Photo notes are only read when the action has at least one photo path; notes on an
            // action with an empty CPhoto are ignored.
            if (!string.IsNullOrWhiteSpace(obj2.CPhoto))
            {
                if (!string.IsNullOrWhiteSpace(obj2.PhotoNotes))
                {
                    // Each note carries a five-character slot tag, "{-1-}" to "{-3-}". For
                    // example, "{-1-}crack|{-3-}leak" puts "crack" in the first note editor and
                    // "leak" in the third, and leaves the second editor unchanged.
                    string[] mergedNoteAsArrayString = System.Text.RegularExpressions.Regex.Split(obj2.PhotoNotes, "\\|"); // Split using a "|"

                    foreach (string item in mergedNoteAsArrayString)
                    {
                        if (item.StartsWith("{-1-}"))
                        {
                            // Substring(5) removes the five-character tag, leaving only the note
                            // text.
                            EditorFor_Img1Note.Text = item.Substring(5);
                        }
                        else if (item.StartsWith("{-2-}"))
                        {
                            EditorFor_Img2Note.Text = item.Substring(5);
                        }
                        else if (item.StartsWith("{-3-}"))
                        {
                            EditorFor_Img3Note.Text = item.Substring(5);
                        }
                    }
                }

                // CPhoto uses the same tagged, pipe-separated layout. For example,
                // "{-1-}a.jpg|{-3-}c.jpg" shows Img1 and Img3, hides Btn1 and Btn3, and leaves
                // slot 2 as ClearImages left it.
                string[] mergedPhotoPathAsArrayString = System.Text.RegularExpressions.Regex.Split(obj2.CPhoto, "\\|"); // Split using a "|"

                for (int i = 0; i < mergedPhotoPathAsArrayString.Length; i++) // Check for the {-x-} type
                {
                    var photoInMergedString = mergedPhotoPathAsArrayString[i];

                    // The three tag checks are separate ifs rather than else-ifs; each entry can
                    // begin with only one tag, so at most one branch runs per entry.
                    if (photoInMergedString.StartsWith("{-1-}"))
                    {
                        Img1.IsVisible = true;

                        // iOS images are loaded through a FileHelper stream, and only when the
                        // file exists. Android and UWP/"Windows" pass the path straight to
                        // ImageSource.FromFile.
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                var Fio1 = new FileHelper();
                                try
                                {
                                    // On iOS a missing file leaves the image visible but without a
                                    // new source.
                                    if (Fio1.Exists(photoInMergedString.Substring(5)))
                                    {
                                        Img1.Source = ImageSource.FromStream(() => Fio1.GetStream(photoInMergedString.Substring(5)));
                                    }
                                }
                                finally
                                {
                                    Fio1?.Dispose();
                                }
                                break;
                            case Device.Android:
                                Img1.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                            case "Windows":
                            case Device.UWP:
                                Img1.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                        }

                        // An existing photo in a slot hides that slot's button.
                        Btn1.IsVisible = false;
                    }

                    if (photoInMergedString.StartsWith("{-2-}"))
                    {
                        Img2.IsVisible = true;
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                var Fio2 = new FileHelper();
                                try
                                {
                                    if (Fio2.Exists(photoInMergedString.Substring(5)))
                                    {
                                        Img2.Source = ImageSource.FromStream(() => Fio2.GetStream(photoInMergedString.Substring(5)));
                                    }
                                }
                                finally
                                {
                                    Fio2?.Dispose();
                                }
                                break;
                            case Device.Android:
                                Img2.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                            case "Windows":
                            case Device.UWP:
                                Img2.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                        }

                        Btn2.IsVisible = false;
                    }

                    if (photoInMergedString.StartsWith("{-3-}"))
                    {
                        Img3.IsVisible = true;

                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                var Fio3 = new FileHelper();
                                try
                                {
                                    if (Fio3.Exists(photoInMergedString.Substring(5)))
                                    {
                                        Img3.Source = ImageSource.FromStream(() => Fio3.GetStream(photoInMergedString.Substring(5)));
                                    }
                                }
                                finally
                                {
                                    Fio3?.Dispose();
                                }
                                break;
                            case Device.Android:
                                Img3.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                            case "Windows":
                            case Device.UWP:
                                Img3.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                        }
                        Btn3.IsVisible = false;
                    }
                }
            }

            // The dialog controls are set again after the photos load. The Save and Abandon
            // buttons are shown here, so a selected action can always be saved or abandoned.
            CustomDialog.IsVisible = true;
            BtnFor_GoBack.IsVisible = false;
            listViewFor_Actions.IsVisible = false;

            BtnFor_CustomDialog_Save.IsVisible = true;
            BtnFor_CustomDialog_Abandon.IsVisible = true;

            // A blank or whitespace-only note is shown as empty.
            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(obj2.cNote) ? obj2.cNote : "";

            // These three run in this order after the photos and note are in place. The last one
            // also moves the complete-on-site, media and notes sections into their grid rows.
            ActionByProcess(obj2);
            DueDateProcess(obj2);
            ActionCompleteOnSiteProcess(obj2);
        }

        /// <summary>
        /// Reads the stored audit for NavParams.AuditNpk to set the complete-on-site toggle and
        /// colour the Yes/No buttons and the note field. If no audit is found it changes nothing.
        /// </summary>
        private void ActionCompleteOnSiteProcess(LSurvey_LevelsActionsMerged _Action)
        {
            using (var ldb = new LocalDB())
            {
                var ThisAuditData = ldb.GetSpecificAuditByNpk(NavParams.AuditNpk);
                if (ThisAuditData != null)
                {
                    // A null lCompleteAction on the stored audit reads as false.
                    PageVm.IsCompleteOnSiteOn = ThisAuditData.lCompleteAction.GetValueOrDefault();

                    // Yes is highlighted, and the note field turns pink, only when the action's
                    // Color is exactly "#FF0000" and its status is COMPLETE. Every other
                    // combination highlights No and leaves the note field white.
                    if (_Action.Color == "#FF0000" && lCompletedActionChecked)
                    {
                        EntryFor_CNote.BackgroundColor = Color.FromHex("#ffc2dd");

                        BtnFor_ActionCompleteOnSiteYes.BackgroundColor = Color.FromHex("#00BFFF");
                        BtnFor_ActionCompleteOnSiteNo.BackgroundColor = Color.FromHex("#d0d0d0");
                    }
                    else
                    {
                        EntryFor_CNote.BackgroundColor = Color.FromHex("#FFFFFF");
                        BtnFor_ActionCompleteOnSiteNo.BackgroundColor = Color.FromHex("#00BFFF");
                        BtnFor_ActionCompleteOnSiteYes.BackgroundColor = Color.FromHex("#d0d0d0");
                    }

                    // Rows 3, 4 and 5 place complete-on-site above media, and media above notes,
                    // whatever rows the layout gave them before.
                    Grid.SetRow(GFor_CompleteOnSite, 3);
                    Grid.SetRow(GFor_Media, 4);
                    Grid.SetRow(GFor_Notes, 5);
                }
            }
        }
        /// <summary>
        /// Loads a level 3 action with the same photo, note and section steps as the level 2
        /// handler, and also switches the new-action toggle off again before showing the dialog.
        /// </summary>
        private void Survey_Level3_Action_Selected(LSurvey_LevelsActionsMerged obj3)
        {
            _photoPaths = "";
            _photoNotes = "";
            _photoNames = "";

            EntryFor_CNote.Text = "";
            ClearImages();

            // As at level 2, notes are read only when CPhoto has content, and each "{-n-}" tag
            // selects the editor or image slot n from 1 to 3.
            if (!string.IsNullOrWhiteSpace(obj3.CPhoto))
            {
                if (!string.IsNullOrWhiteSpace(obj3.PhotoNotes))
                {
                    // Splitting on a literal pipe gives one entry per note; an entry without one
                    // of the three tags is skipped.
                    string[] mergedNoteAsArrayString = System.Text.RegularExpressions.Regex.Split(obj3.PhotoNotes, "\\|"); // Split using a "|"

                    foreach (string item in mergedNoteAsArrayString)
                    {
                        if (item.StartsWith("{-1-}"))
                        {
                            EditorFor_Img1Note.Text = item.Substring(5);
                        }
                        else if (item.StartsWith("{-2-}"))
                        {
                            EditorFor_Img2Note.Text = item.Substring(5);
                        }
                        else if (item.StartsWith("{-3-}"))
                        {
                            EditorFor_Img3Note.Text = item.Substring(5);
                        }
                    }
                }

                // Each tagged path makes its image visible and hides the matching button, even
                // when an iOS file is missing and no source is set.
                string[] mergedPhotoPathAsArrayString = System.Text.RegularExpressions.Regex.Split(obj3.CPhoto, "\\|"); // Split using a "|"

                for (int i = 0; i < mergedPhotoPathAsArrayString.Length; i++) // Check for the {-x-} type
                {
                    var photoInMergedString = mergedPhotoPathAsArrayString[i];

                    if (photoInMergedString.StartsWith("{-1-}"))
                    {
                        Img1.IsVisible = true;

                        // Platform handling matches level 2: FileHelper with an existence check on
                        // iOS, and a direct file path on Android and UWP/"Windows".
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                var Fio1 = new FileHelper();
                                try
                                {
                                    if (Fio1.Exists(photoInMergedString.Substring(5)))
                                    {
                                        Img1.Source = ImageSource.FromStream(() => Fio1.GetStream(photoInMergedString.Substring(5)));
                                    }
                                }
                                finally
                                {
                                    Fio1?.Dispose();
                                }
                                break;
                            case Device.Android:
                                Img1.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                            case "Windows":
                            case Device.UWP:
                                Img1.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                        }

                        Btn1.IsVisible = false;
                    }

                    if (photoInMergedString.StartsWith("{-2-}"))
                    {
                        Img2.IsVisible = true;
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                var Fio2 = new FileHelper();
                                try
                                {
                                    if (Fio2.Exists(photoInMergedString.Substring(5)))
                                    {
                                        Img2.Source = ImageSource.FromStream(() => Fio2.GetStream(photoInMergedString.Substring(5)));
                                    }
                                }
                                finally
                                {
                                    Fio2?.Dispose();
                                }
                                break;
                            case Device.Android:
                                Img2.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                            case "Windows":
                            case Device.UWP:
                                Img2.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                        }

                        Btn2.IsVisible = false;
                    }

                    if (photoInMergedString.StartsWith("{-3-}"))
                    {
                        Img3.IsVisible = true;
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                var Fio3 = new FileHelper();
                                try
                                {
                                    if (Fio3.Exists(photoInMergedString.Substring(5)))
                                    {
                                        Img3.Source = ImageSource.FromStream(() => Fio3.GetStream(photoInMergedString.Substring(5)));
                                    }
                                }
                                finally
                                {
                                    Fio3?.Dispose();
                                }
                                break;
                            case Device.Android:
                                Img3.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                            case "Windows":
                            case Device.UWP:
                                Img3.Source = ImageSource.FromFile(photoInMergedString.Substring(5));
                                break;
                        }
                        Btn3.IsVisible = false;
                    }
                }
            }

            // The new-action toggle is switched off so the level 3 dialog opens without the
            // new-action section.
            PageVm.IsNewActionOn = false;

            CustomDialog.IsVisible = true;
            BtnFor_GoBack.IsVisible = false;
            listViewFor_Actions.IsVisible = false;

            BtnFor_CustomDialog_Save.IsVisible = true;
            BtnFor_CustomDialog_Abandon.IsVisible = true;

            // The stored note replaces the blank set at the start; a null or whitespace note stays
            // empty.
            EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(obj3.cNote) ? obj3.cNote : "";

            // Same order as level 2, so the grid rows end up the same at both levels.
            ActionByProcess(obj3);
            DueDateProcess(obj3);
            ActionCompleteOnSiteProcess(obj3);
        }

        /// <summary>
        /// Focusing the note field brings back the Save button if it was hidden, so an edit to the
        /// note can always be saved.
        /// </summary>
        public void EntryFor_CNote_Focused(object sender, EventArgs e)
        {
            if (!BtnFor_CustomDialog_Save.IsVisible)
            {
                BtnFor_CustomDialog_Save.IsVisible = true;
            }
        }
    }
}
