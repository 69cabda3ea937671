/*
 * Saves one corrective action from the page's action dialog into the local store, for a survey at
 * level 2 or 3. InsertOrUpdate first rejects incomplete form input. It then either edits the
 * merged item selected in listViewFor_Actions and writes an update row, or builds a new merged
 * item and inserts a new row. Both ways it reads shared page state: the responsible person and due
 * date chosen elsewhere on the page (SelectedActionBy, SelectedDueDate and the button titles on
 * PageVm), the completion flag, and the photo fields _photoPaths, _photoNames, _photoNotes and the
 * three Base64 images. Photo lists are merged slot by slot, and due dates are counted from today
 * using a time base and a frequency. The saved item goes to the top of PageVm.ActionList, then
 * SaveChanges runs and the dialog is reset.
 */
using Acr.UserDialogs;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.Repository;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace QuaveVan.View
{
	public partial class ActionPage : ContentPage
	{
		/// <summary>
		/// Saves the corrective action being edited or added on this screen, for survey level 2 or
		/// 3 as given by NavParams.SLvl. If a list row is selected, that action is updated in
		/// place. If no row is selected, a new action is built and inserted. Each way, the saved
		/// row is moved or inserted to position 0 of PageVm.ActionList so it shows at the top.
		/// Every early return hides the loading dialog first, so the spinner is not left running
		/// after a validation notice.
		/// </summary>
		private async Task InsertOrUpdate()
        {
            // The first three checks run before the loading dialog is shown. They are the cheap
            // form-level checks. The level-specific checks further down repeat some of them,
            // because there the rule depends on whether the action is new or edited.
            if (PageVm.IsNewActionOn&& string.IsNullOrWhiteSpace(EntrFor_NewAction.Text))
            {
                // Validation notices are awaited, so the method stays paused until the user
                // dismisses them. Every save step sits in the final else, so this path ends the
                // call without opening a LocalDB, showing the spinner or touching the form, and
                // the typed values stay for correction.
                await DisplayAlert("Notice!", "Please type new action, select Due By Date and Action By", "OK");
            }
            else if (PageVm.IsDueDateOn && PageVm.BtnTitleForDueDate == "Pick the Date")
            {
                // This check applies only while PageVm.IsDueDateOn is set. The responsible-person
                // selection handler sets that flag when the selected action's default time base is
                // zero or less. It reuses the first branch's message, so the notice names all
                // three required fields rather than only the date.
                await DisplayAlert("Notice!", "Please type new action, select Due By Date and Action By", "OK");
            }
            else if (lCompletedActionChecked && string.IsNullOrWhiteSpace(EntryFor_CNote.Text))
            {
                // HideLoading is called even though ShowLoading has not run yet on this path. It
                // only makes sure no spinner from an earlier call stays on screen.
                DialogHelper.HideLoading();
                // lCompletedActionChecked is page state, not a control read here, so whatever sets
                // it decides this rule. Whitespace-only comments count as blank, so a completed
                // action cannot be saved with only spaces in EntryFor_CNote.
                await DisplayAlert("Notice", "Please enter completion comments", "OK");
            }
            else
            {
                // From here on, each validation return and the normal end of the method call
                // DialogHelper.HideLoading, so ShowLoading and HideLoading stay paired on those
                // paths.
                DialogHelper.ShowLoading("Processing...");
                // The short delay gives the UI thread a chance to draw the loading dialog before
                // the synchronous database work below blocks it.
                await Task.Delay(60);

                // One LocalDB instance is used for the whole save and disposed at the end of the
                // block. SaveChanges runs after it has been disposed.
                using (var Db = new LocalDB())
                {
                    // Only levels 2 and 3 have cases. Any other value passes through the switch
                    // without writing a row, but still runs SaveChanges and the dialog reset after
                    // the using block.
                    switch (NavParams.SLvl)
                    {
                        // Level 2 writes LSURVEY_LEVEL2_ACTIONS rows. The selected list item and
                        // any new item are LSurvey_LevelsActionsMerged objects, and the same type
                        // is used for level 3.
                        case 2:
                            {
                                // A selected row means an existing action is being edited. With no
                                // selection, the else branch creates a new level-2 action.
                                if (listViewFor_Actions.SelectedItem is LSurvey_LevelsActionsMerged SelectedActionDetails)
                                {
                                    // A non-empty App.OverrideActionBy always wins over any lookup
                                    // choice. nType_id is set to 0 so the responsible party is
                                    // stored as free text rather than a lookup id.
                                    if (App.OverrideActionBy!=string.Empty)
                                    {
                                        // The override text replaces ActionBy on the in-memory
                                        // item, and the update row below copies it, so the list
                                        // and the store show the same responsible party.
                                        SelectedActionDetails.ActionBy = App.OverrideActionBy;
                                        SelectedActionDetails.nType_id = 0;
                                    }
                                    else if (SelectedActionDetails.DefaultNType_id > 0)
                                    {
                                        // A positive DefaultNType_id means the action comes with a
                                        // default responsible party. Only the button title is
                                        // copied to ActionBy, and nType_id keeps its stored value.
                                        SelectedActionDetails.ActionBy = PageVm.BtnTitleForActionBy;
                                        // IsActionByOn is turned off only on this branch. It is
                                        // set before the date checks, so it stays off even if a
                                        // later check returns early.
                                        PageVm.IsActionByOn = false;
                                    }
                                    else if (SelectedActionDetails.DefaultNType_id <= 0 && PageVm.BtnTitleForActionBy != "Lookup")
                                    {
                                        // With no default party, any button title other than the
                                        // literal placeholder "Lookup" counts as a pick. This
                                        // includes a person added through the add-person form once
                                        // it has been selected from the list, because selection
                                        // copies its CDESC to the title.
                                        SelectedActionDetails.ActionBy = PageVm.BtnTitleForActionBy;
                                        // Worked cases: a picked entry with OriginNPK 57 stores
                                        // 57, and a picked entry whose OriginNPK is 0 or negative
                                        // stores 0. When SelectedActionBy is null, the action
                                        // keeps its current nType_id while ActionBy still takes
                                        // the title.
                                        SelectedActionDetails.nType_id = SelectedActionBy != null ? (SelectedActionBy.OriginNPK > 0 ? SelectedActionBy.OriginNPK : 0) : SelectedActionDetails.nType_id;
                                    }
                                    else
                                    {
                                        // In this branch the alert is awaited before the border
                                        // change and HideLoading, so the loading dialog stays up
                                        // while the notice shows. The level-3 branches and the
                                        // new-action branches hide it first.
                                        await DisplayAlert("Notice!", "Please select Responsible from the list", "OK");
                                        // The lookup button border is turned red to point the user
                                        // at the field that blocks the save.
                                        BtnFor_Lookup.BorderColor = Color.FromHex("#c20032");
                                        DialogHelper.HideLoading();
                                        // Returning leaves the using block, which disposes Db.
                                        // SaveChanges, the button hiding and ResetCustomDialog at
                                        // the end are all skipped, so the dialog stays open with
                                        // its entries.
                                        return;
                                    }

                                    // The action has a default time base, so the due-date button
                                    // shows a concrete date. If that text fails to parse as a
                                    // date, cDueDate is set to 1 Jan 1900, which stands for "no
                                    // valid date" in this branch.
                                    if (SelectedActionDetails.DefaultNtimebase > 0)
                                    {
                                        try
                                        {
                                            // This first conversion only tests the text. If it
                                            // throws, the catch runs before ChoosenDueDate is
                                            // touched, so the stored choice stays as it was.
                                            DateTime.ParseExact(PageVm.BtnTitleForDueDate.TrimEnd(), "dd/MM/yyyy", null);
                                            // TrimEnd drops trailing spaces from the button title.
                                            // Leading spaces are not removed, and with the default
                                            // parse style they make ParseExact throw, which lands
                                            // in the catch.
                                            SelectedActionDetails.ChoosenDueDate = PageVm.BtnTitleForDueDate.TrimEnd();
                                            // A null provider means the current culture is used,
                                            // and "/" in a custom format matches that culture's
                                            // date separator. The day comes first, so "05/03" is
                                            // read as day 5 of month 3.
                                            SelectedActionDetails.cDueDate = DateTime.ParseExact(SelectedActionDetails.ChoosenDueDate, "dd/MM/yyyy", null);
                                        }
                                        catch
                                        {
                                            SelectedActionDetails.cDueDate = new DateTime(1900, 1, 1);
                                        }
                                    }
                                    else if (SelectedActionDetails.DefaultNtimebase <= 0 && PageVm.BtnTitleForDueDate != "Pick the date")
                                    {
                                        // If the user's due-date choice has no time base, the
                                        // picked date is stored as given. Otherwise the picked
                                        // frequency and time base are copied onto the action.
                                        if (SelectedDueDate.NTIMEBASE <= 0)
                                        {
                                            // An NTIMEBASE of 0 or less means the picked entry is
                                            // a fixed calendar date, so the button text itself
                                            // holds the date.
                                            SelectedActionDetails.ChoosenDueDate = PageVm.BtnTitleForDueDate.TrimEnd();
                                            // nTimeBase is zeroed so that the calculation below is
                                            // skipped and the parsed date is kept. nFreq is not
                                            // touched on this path and keeps its earlier value.
                                            SelectedActionDetails.nTimeBase = 0;
                                            // Precondition: when the picked entry has no time
                                            // base, the title must be an exact "dd/MM/yyyy" date,
                                            // because this parse is not inside a try.
                                            SelectedActionDetails.cDueDate = DateTime.ParseExact(SelectedActionDetails.ChoosenDueDate, "dd/MM/yyyy", null);
                                        }
                                        else
                                        {
                                            // For a relative pick the button text is still stored
                                            // as ChoosenDueDate, while cDueDate is rebuilt below
                                            // from the copied time base and frequency.
                                            SelectedActionDetails.ChoosenDueDate = PageVm.BtnTitleForDueDate.TrimEnd();
                                            try
                                            {
                                                // In this else branch NTIMEBASE is already known to
                                                // be positive, so the ternary always takes it.
                                                // SelectedDueDate was already read in the if above,
                                                // so these empty catch blocks matter only if the
                                                // property read itself throws.
                                                SelectedActionDetails.nTimeBase = SelectedDueDate.NTIMEBASE > 0 ? SelectedDueDate.NTIMEBASE : 0;
                                            }
                                            catch { }
                                            try
                                            {
                                                // nFreq is stored as 0 when the picked entry has no
                                                // positive frequency. A time base with frequency 0
                                                // adds nothing in the calculation below, so the due
                                                // date becomes today.
                                                SelectedActionDetails.nFreq = SelectedDueDate.NFREQ > 0 ? SelectedDueDate.NFREQ : 0;
                                            }
                                            catch { }
                                        }
                                       
                                        // The due date is worked out from today when a time base
                                        // is set. 1 means nFreq days, 2 means nFreq weeks, 3 means
                                        // nFreq months and 4 means nFreq years. For example,
                                        // nTimeBase 2 with nFreq 3 gives today plus 21 days. Any
                                        // other time base leaves the due date equal to today.
                                        if (SelectedActionDetails.nTimeBase > 0)
                                        {
                                            // DateTime.Today has a midnight time part, so cDueDate
                                            // holds a plain date. The result is counted from the
                                            // day the save happens, not from the day the due date
                                            // was picked.
                                            DateTime dueDate = DateTime.Today;
                                            // Each case adds nFreq units of one size. The cases
                                            // end with break and do not fall through to the next
                                            // one.
                                            switch (SelectedActionDetails.nTimeBase)
                                            {
                                                case 1:
                                                    {
                                                        // Example: time base 1 with nFreq 10 gives the date
                                                        // ten days after today.
                                                        dueDate = dueDate.AddDays(SelectedActionDetails.nFreq);
                                                        break;
                                                    }
                                                case 2:
                                                    {
                                                        // Weeks are turned into days before adding. For
                                                        // example, nFreq 2 adds 14 days.
                                                        dueDate = dueDate.AddDays(SelectedActionDetails.nFreq * 7);
                                                        break;
                                                    }
                                                case 3:
                                                    {
                                                        // AddMonths clamps to the last day of the target
                                                        // month. For example, 31 Jan plus 1 month gives 28
                                                        // or 29 Feb.
                                                        dueDate = dueDate.AddMonths(SelectedActionDetails.nFreq);
                                                        break;
                                                    }
                                                case 4:
                                                    {
                                                        // AddYears keeps the month and day. The exception is
                                                        // a leap-day start, which moves to the last day of
                                                        // February in a non-leap target year.
                                                        dueDate = dueDate.AddYears(SelectedActionDetails.nFreq);
                                                        break;
                                                    }
                                            }
                                            // This assignment sits inside the positive time base
                                            // check, so a fixed date parsed above is never
                                            // overwritten by today's date.
                                            SelectedActionDetails.cDueDate = dueDate;
                                        }                                       
                                    }
                                    else
                                    {
                                        // Reached when the action has no default time base and the
                                        // date button still shows the placeholder, meaning no due
                                        // date was chosen for an action that needs one.
                                        await DisplayAlert("Notice!", "Please pick the date from the list", "OK");
                                        // The red border marks the date button as the field that
                                        // blocks the save. The lookup button gets the same colour
                                        // for a missing person.
                                        BtnFor_Date.BorderColor = Color.FromHex("#c20032");
                                        DialogHelper.HideLoading();
                                        // As with the missing-person check, returning here
                                        // disposes Db and skips SaveChanges and the dialog reset,
                                        // so the user can pick a date and save again.
                                        return;
                                    }

                                    // The status is always rewritten from the checkbox, so
                                    // unticking it reopens a completed action.
                                    SelectedActionDetails.cActionStatus = lCompletedActionChecked ? "COMPLETE" : "OPEN";
                                    // cNote becomes an empty string, not null, when no comment is
                                    // typed. The update row below applies the same rule to the
                                    // entry text.
                                    SelectedActionDetails.cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "";
                                    // The red colour and the "--" icon are written to both the
                                    // list item and the saved row, so both show the same state.
                                    SelectedActionDetails.Color = "#FF0000";
                                    SelectedActionDetails.FontIcon = "--";

                                    // Photo data is merged only when this session captured new
                                    // photo paths. Names, notes and Base64 images are handled
                                    // inside this block, so they are never updated without paths.
                                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                                    {
                                        // CPhotoShowHide is set on the list item only. It is not
                                        // among the fields copied into the update row, so it
                                        // affects just the in-memory item.
                                        SelectedActionDetails.CPhotoShowHide = true;
                                        // Photo fields are pipe-separated lists. Each entry starts
                                        // with a slot tag "{-1-}", "{-2-}" or "{-3-}", which marks
                                        // one of up to three photos.
                                        string[] str1 = Regex.Split(_photoPaths, @"\|");

                                        // Worked merge: stored "{-1-}a|{-2-}b" and new
                                        // "{-2-}c|{-3-}d" give "{-1-}a|{-2-}c|{-3-}d". Slot 2 is
                                        // replaced in place, slot 3 is appended after a pipe, and
                                        // slot 1 is kept because no new entry names it.
                                        if (!string.IsNullOrWhiteSpace(SelectedActionDetails.CPhoto))
                                        {
                                            // Splitting on the escaped pattern cuts at each
                                            // literal pipe. An empty part between two adjacent
                                            // pipes becomes an empty entry in the array.
                                            string[] CPrev = Regex.Split(SelectedActionDetails.CPhoto, @"\|");
                                            // CPrev_new is a growable copy of the stored entries.
                                            // It is used only to find which slots are filled,
                                            // while the CPhoto string itself is what gets changed.
                                            List<string> CPrev_new = new List<string>();
                                            foreach (var st in CPrev)
                                            {
                                                CPrev_new.Add(st);
                                            }

                                            // For each new entry, a stored entry with the same
                                            // slot tag is replaced as text, in place. If that slot
                                            // is empty, the new entry is appended to the stored
                                            // list.
                                            foreach (var item in str1)
                                            {
                                                // New entries that start with none of the three tags
                                                // are skipped, so they are neither merged nor
                                                // appended. A stored entry is matched by its tag
                                                // prefix only, whatever text follows it.
                                                if (item.StartsWith("{-1-}"))
                                                {
                                                    // FirstOrDefault gives null when no stored entry has
                                                    // this tag, and IsNullOrWhiteSpace treats that null
                                                    // as an empty slot.
                                                    string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                    {
                                                        // String.Replace swaps every occurrence of the old
                                                        // entry's text, not only the first one.
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto.Replace(act_path_pic_1, item);
                                                    }
                                                    else
                                                    {
                                                        // The appended entry is also added to CPrev_new. If
                                                        // the new list names slot 1 again later in this
                                                        // loop, that entry finds it and replaces it instead
                                                        // of appending a second copy.
                                                        CPrev_new.Add(item);
                                                        // CPhoto is non-blank in this branch, so the pipe
                                                        // prefix never creates an empty first entry.
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-2-}"))
                                                {
                                                    // Slot 2 uses the same replace-or-append rule as
                                                    // slot 1, looked up by its own tag.
                                                    string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                    {
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto.Replace(act_path_pic_2, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-3-}"))
                                                {
                                                    // Slot 3 is the last tag checked. A new entry
                                                    // carrying any other tag matches none of these
                                                    // branches and is dropped from the merge.
                                                    string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                    {
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto.Replace(act_path_pic_3, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto + "|" + item;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When nothing is stored yet, the new list is taken
                                            // over as it is.
                                            SelectedActionDetails.CPhoto = _photoPaths;
                                        }

                                        /*  START PHOTONAMES  */
                                        if (!string.IsNullOrWhiteSpace(_photoNames))
                                        {
                                            // Photo names are merged with the same slot rule as
                                            // the paths, and each name carries a slot tag like a
                                            // path does. If no new names were given, the stored
                                            // names stay unchanged.
                                            string[] str1_names = Regex.Split(_photoNames, @"\|");

                                            // Whether the merge or the plain copy in the else runs
                                            // depends on the stored names alone, whatever happened
                                            // to the path list above.
                                            if (!string.IsNullOrWhiteSpace(SelectedActionDetails.PhotoNames))
                                            {
                                                string[] CPrev = Regex.Split(SelectedActionDetails.PhotoNames, @"\|");
                                                List<string> CPrev_new = new List<string>();
                                                foreach (var st in CPrev)
                                                {
                                                    CPrev_new.Add(st);
                                                }

                                                // Each new name replaces the stored name with the
                                                // same tag, or is appended when that tag is missing.
                                                foreach (var item in str1_names)
                                                {
                                                    if (item.StartsWith("{-1-}"))
                                                    {
                                                        string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                        {
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames.Replace(act_path_pic_1, item);
                                                        }
                                                        else
                                                        {
                                                            // As with paths, appended names are tracked in
                                                            // CPrev_new, so a repeated tag later in the same
                                                            // list replaces the entry rather than appending it
                                                            // again.
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-2-}"))
                                                    {
                                                        string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                        {
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames.Replace(act_path_pic_2, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-3-}"))
                                                    {
                                                        string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                        {
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames.Replace(act_path_pic_3, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames + "|" + item;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no stored names, the new names are taken over
                                                // as one unsplit string, pipes included.
                                                SelectedActionDetails.PhotoNames = _photoNames;
                                            }
                                        }
                                        /*  END PHOTONAMES  */

                                        /*  START PHOTONOTES  */
                                        if (!string.IsNullOrWhiteSpace(_photoNotes))
                                        {
                                            // Photo notes follow the same slot merge. A blank
                                            // _photoNotes leaves the stored notes untouched.
                                            string[] str1_note = Regex.Split(_photoNotes, @"\|");

                                            if (!string.IsNullOrWhiteSpace(SelectedActionDetails.PhotoNotes))
                                            {
                                                string[] CPrev = Regex.Split(SelectedActionDetails.PhotoNotes, @"\|");
                                                List<string> CPrev_new = new List<string>();
                                                foreach (var st in CPrev)
                                                {
                                                    CPrev_new.Add(st);
                                                }

                                                // Notes are matched by the same three tags as paths
                                                // and names.
                                                foreach (var item in str1_note)
                                                {
                                                    if (item.StartsWith("{-1-}"))
                                                    {
                                                        string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                        {
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes.Replace(act_path_pic_1, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-2-}"))
                                                    {
                                                        string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                        {
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes.Replace(act_path_pic_2, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-3-}"))
                                                    {
                                                        string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                        {
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes.Replace(act_path_pic_3, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes + "|" + item;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no stored notes, the new notes string is
                                                // stored whole.
                                                SelectedActionDetails.PhotoNotes = _photoNotes;
                                            }
                                        }
                                        /*  END PHOTONOTES  */

                                        if (!string.IsNullOrWhiteSpace(Base64For_Img1))
                                        {
                                            // Each Base64 image is copied only when this page
                                            // holds one for that slot. An image already on the
                                            // action stays when its slot was not retaken.
                                            SelectedActionDetails.Photo_Base64For_Img1 = Base64For_Img1;
                                        }

                                        // The slot 2 image follows the same rule, so a blank
                                        // string never clears a stored image.
                                        if (!string.IsNullOrWhiteSpace(Base64For_Img2))
                                        {
                                            SelectedActionDetails.Photo_Base64For_Img2 = Base64For_Img2;
                                        }

                                        if (!string.IsNullOrWhiteSpace(Base64For_Img3))
                                        {
                                            SelectedActionDetails.Photo_Base64For_Img3 = Base64For_Img3;
                                        }
                                    }
                                    

                                    // The update writes a fresh row object with the same NPK.
                                    // CDESC and MACTION come from the read-only label, not from
                                    // the new-action entry. Color and FontIcon are fixed values.
                                    Db.UpdateSurvey_Level2_Actions(new LSURVEY_LEVEL2_ACTIONS
                                    {
                                        NPK = SelectedActionDetails.NPK,
                                        OriginNpk = SelectedActionDetails.OriginNpk,
                                        cActionStatus = SelectedActionDetails.cActionStatus,
                                        NLINK = SelectedActionDetails.NLINK,
                                        CDESC = LabeFor_viewOnlyMaction.Text,
                                        MACTION = LabeFor_viewOnlyMaction.Text,
                                        nFreq = SelectedActionDetails.nFreq,
                                        ntimebase =SelectedActionDetails.nTimeBase,
                                        DefaultNtimebase = SelectedActionDetails.DefaultNtimebase,
                                        ChoosenDueDate = SelectedActionDetails.ChoosenDueDate,
                                        nType_id =SelectedActionDetails.nType_id,
                                        DefaultNType_id= SelectedActionDetails.DefaultNType_id,                      
                                        nSub_act_list = SelectedActionDetails.nSub_act_list,
                                        nscore = SelectedActionDetails.nscore,
                                        cDueDate = SelectedActionDetails.cDueDate,
                                        ActionBy = SelectedActionDetails.ActionBy,
                                        cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "",
                                        IsNew = SelectedActionDetails.IsNew,
                                        CPhoto = SelectedActionDetails.CPhoto,
                                        PhotoNames = SelectedActionDetails.PhotoNames,
                                        PhotoNotes = SelectedActionDetails.PhotoNotes,
                                        Photo_Base64For_Img1 = SelectedActionDetails.Photo_Base64For_Img1,
                                        Photo_Base64For_Img2 = SelectedActionDetails.Photo_Base64For_Img2,
                                        Photo_Base64For_Img3 = SelectedActionDetails.Photo_Base64For_Img3,
                                        Color = "#FF0000",
                                        FontIcon = "--",
                                    });

                                    // The list item takes the label text after the write, matching
                                    // the CDESC and MACTION just stored, so the list shows the
                                    // same description as the row.
                                    SelectedActionDetails.CDESC = LabeFor_viewOnlyMaction.Text;
                                    SelectedActionDetails.MACTION = LabeFor_viewOnlyMaction.Text;
                                    // Removing and then inserting at index 0 moves the edited item
                                    // to the top of the list.
                                    PageVm.ActionList.Remove(SelectedActionDetails);
                                    // Remove finds the item by equality. If it finds nothing,
                                    // Insert still adds the item at the top.
                                    PageVm.ActionList.Insert(0, SelectedActionDetails);
                                }
                                else
                                {
                                    // This is a new level-2 action. cActionStatus is set only when
                                    // completion is ticked, so otherwise it keeps the model's
                                    // default.
                                    LSurvey_LevelsActionsMerged Insert = new LSurvey_LevelsActionsMerged();

                                    // Here completion only sets the status. The comment check for
                                    // completed actions comes after the person and date checks.
                                    if (lCompletedActionChecked)
                                    {
                                       Insert.cActionStatus = "COMPLETE";
                                    }

                                    // For new actions too, the override takes precedence over a
                                    // lookup pick and stores nType_id 0.
                                    if (App.OverrideActionBy != string.Empty)
                                    {
                                        Insert.ActionBy = App.OverrideActionBy;
                                        Insert.nType_id = 0;
                                    }
                                    else if (PageVm.BtnTitleForActionBy != "Lookup")
                                    {
                                        // This branch trims the title before storing it, while the
                                        // level-2 edit stores it untrimmed.
                                        Insert.ActionBy = PageVm.BtnTitleForActionBy.TrimEnd();
                                        // nType_id is taken from the picked lookup entry. It falls
                                        // back to 0 when that entry has no positive OriginNPK.
                                        Insert.nType_id = SelectedActionBy.OriginNPK > 0 ? SelectedActionBy.OriginNPK : 0;
                                    }
                                    else
                                    {
                                        // On this branch HideLoading runs before the alert, so the
                                        // spinner is gone while the notice shows.
                                        DialogHelper.HideLoading();
                                        await DisplayAlert("Notice!", "Please select Responsible from the list", "OK");
                                        BtnFor_Lookup.BorderColor = Color.FromHex("#c20032");
                                        // Returning skips the insert, SaveChanges and the reset.
                                        // Nothing has been written to Db yet on this path.
                                        return;
                                    }
                                    
                                    // A due date is required. A positive time base gives a
                                    // relative date counted from today. Otherwise the button text
                                    // must be an exact "dd/MM/yyyy" date.
                                    if (PageVm.BtnTitleForDueDate != "Pick the date")
                                    {   
                                        // ChoosenDueDate keeps the button text whether the date is
                                        // fixed or relative, so the chosen option is stored next
                                        // to the computed cDueDate.
                                        Insert.ChoosenDueDate = PageVm.BtnTitleForDueDate.TrimEnd(); 
                                        // Precondition: SelectedDueDate must be set whenever the
                                        // date button shows anything other than the placeholder,
                                        // because it is read here without a null check or try.
                                        Insert.nTimeBase = SelectedDueDate.NTIMEBASE > 0 ? SelectedDueDate.NTIMEBASE : 0;
                                        // A frequency of 0 or less is stored as 0, so for a
                                        // relative pick the due date is today.
                                        Insert.nFreq = SelectedDueDate.NFREQ > 0 ? SelectedDueDate.NFREQ : 0;
                                        
                                        // With a positive time base the button text does not set
                                        // the date. cDueDate is counted from today instead.
                                        if (Insert.nTimeBase >0)
                                        {
                                            DateTime dueDate = DateTime.Today;
                                            switch (Insert.nTimeBase)
                                            {
                                                case 1:
                                                    {
                                                        // Example: time base 1 with nFreq 3 gives the date
                                                        // three days after today.
                                                        dueDate = dueDate.AddDays(Insert.nFreq);
                                                        break;
                                                    }
                                                case 2:
                                                    {
                                                        // Example: time base 2 with nFreq 4 adds 28 days.
                                                        dueDate = dueDate.AddDays(Insert.nFreq * 7);
                                                        break;
                                                    }
                                                case 3:
                                                    {
                                                        // Months are added as calendar months, so the day
                                                        // number is kept whenever the target month has it.
                                                        dueDate = dueDate.AddMonths(Insert.nFreq);
                                                        break;
                                                    }
                                                case 4:
                                                    {
                                                        // Years are added as calendar years, keeping the
                                                        // same month and day where possible.
                                                        dueDate = dueDate.AddYears(Insert.nFreq);
                                                        break;
                                                    }
                                            }
                                            Insert.cDueDate = dueDate;
                                        }
                                        else
                                        {
                                            // ParseExact throws if the button text is in any other
                                            // format. Nothing in this method catches that
                                            // exception.
                                            Insert.cDueDate= DateTime.ParseExact(Insert.ChoosenDueDate, "dd/MM/yyyy", null);
                                        }
                                    }
                                    else
                                    {
                                        // The spinner is hidden first and then the notice shows,
                                        // the same order as the missing-person path above.
                                        DialogHelper.HideLoading();
                                        await DisplayAlert("Notice!", "Please pick the date from the list", "OK");
                                        BtnFor_Date.BorderColor = Color.FromHex("#c20032");
                                        return;
                                    }

                                    if (lCompletedActionChecked)
                                    {
                                       // This repeats the status set at the start of the branch,
                                       // so the status is COMPLETE either way when completion is
                                       // ticked.
                                       Insert.cActionStatus = "COMPLETE";

                                        // A completed action must have completion comments. This
                                        // check is repeated here because this branch can be
                                        // reached with the checkbox state set.
                                        if (string.IsNullOrWhiteSpace(EntryFor_CNote.Text))
                                        {
                                            // Returning here discards Insert. No row has been
                                            // written, and the form keeps its values so comments
                                            // can be added.
                                            DialogHelper.HideLoading();
                                            await DisplayAlert("Notice", "Please enter completion comments", "OK");
                                            return;
                                        }
                                        else
                                        {
                                            // The comment is stored as typed, including any
                                            // leading or trailing spaces.
                                            Insert.cNote = EntryFor_CNote.Text;
                                        }
                                    }
                                    else
                                    {
                                        // For an open action the comment is optional and stored as
                                        // an empty string when blank.
                                        Insert.cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "";
                                    }

                                    // NLINK ties the new action to NavParams.SLNpk, while people
                                    // added on this page are linked through NavParams.AuditNpk.
                                    Insert.NLINK = NavParams.SLNpk;
                                    // New actions take their description from the typed entry,
                                    // while edits take it from the read-only label.
                                    Insert.CDESC = EntrFor_NewAction.Text;
                                    Insert.MACTION = EntrFor_NewAction.Text;
                                    // New actions start with no sub-action list and a score of 0,
                                    // and the row below stores the same values.
                                    Insert.nSub_act_list = 0;
                                    Insert.nscore = 0;
                                    // cNote is assigned again no matter which branch above ran, so
                                    // the value set just above is overwritten by the same
                                    // expression.
                                    Insert.cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "";
                                    // OriginNpk 0 and IsNew true mark a locally created action.
                                    // Unlike edited actions, its default time base and default
                                    // type id are saved as 0.
                                    Insert.OriginNpk = 0;
                                    Insert.IsNew = true;
                                    // New actions get the same red colour and "--" icon as edited
                                    // actions, so both look alike in the list.
                                    Insert.Color = "#FF0000";
                                    Insert.FontIcon = "--";

                                    // Without new paths, none of the photo fields are set on the
                                    // new item, even if names, notes or images exist.
                                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                                    {
                                        // The show flag is set on the list item only. NewAction
                                        // below is not given this field.
                                        Insert.CPhotoShowHide = true;
                                        string[] str1 = Regex.Split(_photoPaths, @"\|");

                                        // Insert is a new object, so its CPhoto is normally empty
                                        // and the else branch stores _photoPaths directly. The
                                        // slot merge below only runs if the model sets a default
                                        // value.
                                        if (!string.IsNullOrWhiteSpace(Insert.CPhoto))
                                        {
                                            string[] CPrev = Regex.Split(Insert.CPhoto, @"\|");
                                            List<string> CPrev_new = new List<string>();
                                            foreach (var st in CPrev)
                                            {
                                                CPrev_new.Add(st);
                                            }

                                            foreach (var item in str1)
                                            {
                                                if (item.StartsWith("{-1-}"))
                                                {
                                                    string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                    {
                                                        Insert.CPhoto = Insert.CPhoto.Replace(act_path_pic_1, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        Insert.CPhoto = Insert.CPhoto + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-2-}"))
                                                {
                                                    string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                    {
                                                        Insert.CPhoto = Insert.CPhoto.Replace(act_path_pic_2, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        Insert.CPhoto = Insert.CPhoto + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-3-}"))
                                                {
                                                    string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                    {
                                                        Insert.CPhoto = Insert.CPhoto.Replace(act_path_pic_3, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        Insert.CPhoto = Insert.CPhoto + "|" + item;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // This is the usual path for a new item: the new path
                                            // list becomes its photo list unchanged.
                                            Insert.CPhoto = _photoPaths;
                                        }

                                        /*  START PHOTONAMES  */
                                        if (!string.IsNullOrWhiteSpace(_photoNames))
                                        {
                                            // The names are split only to drive a merge, which
                                            // needs stored names. On a fresh item the else copies
                                            // the unsplit string.
                                            string[] str1_names = Regex.Split(_photoNames, @"\|");

                                            if (!string.IsNullOrWhiteSpace(Insert.PhotoNames))
                                            {
                                                string[] CPrev = Regex.Split(Insert.PhotoNames, @"\|");
                                                List<string> CPrev_new = new List<string>();
                                                foreach (var st in CPrev)
                                                {
                                                    CPrev_new.Add(st);
                                                }

                                                foreach (var item in str1_names)
                                                {
                                                    if (item.StartsWith("{-1-}"))
                                                    {
                                                        string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                        {
                                                            Insert.PhotoNames = Insert.PhotoNames.Replace(act_path_pic_1, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            Insert.PhotoNames = Insert.PhotoNames + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-2-}"))
                                                    {
                                                        string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                        {
                                                            Insert.PhotoNames = Insert.PhotoNames.Replace(act_path_pic_2, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            Insert.PhotoNames = Insert.PhotoNames + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-3-}"))
                                                    {
                                                        string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                        {
                                                            Insert.PhotoNames = Insert.PhotoNames.Replace(act_path_pic_3, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            Insert.PhotoNames = Insert.PhotoNames + "|" + item;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // For a new item the names are normally taken over
                                                // whole here.
                                                Insert.PhotoNames = _photoNames;
                                            }
                                        }
                                        /*  END PHOTONAMES  */

                                        /*  START PHOTONOTES  */
                                        if (!string.IsNullOrWhiteSpace(_photoNotes))
                                        {
                                            // Notes merge the same way. With no new notes the
                                            // item's notes stay unset.
                                            string[] str1_note = Regex.Split(_photoNotes, @"\|");

                                            if (!string.IsNullOrWhiteSpace(Insert.PhotoNotes))
                                            {
                                                string[] CPrev = Regex.Split(Insert.PhotoNotes, @"\|");
                                                List<string> CPrev_new = new List<string>();
                                                foreach (var st in CPrev)
                                                {
                                                    CPrev_new.Add(st);
                                                }

                                                foreach (var item in str1_note)
                                                {
                                                    if (item.StartsWith("{-1-}"))
                                                    {
                                                        string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                        {
                                                            Insert.PhotoNotes = Insert.PhotoNotes.Replace(act_path_pic_1, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            Insert.PhotoNotes = Insert.PhotoNotes + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-2-}"))
                                                    {
                                                        string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                        {
                                                            Insert.PhotoNotes = Insert.PhotoNotes.Replace(act_path_pic_2, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            Insert.PhotoNotes = Insert.PhotoNotes + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-3-}"))
                                                    {
                                                        string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                        {
                                                            Insert.PhotoNotes = Insert.PhotoNotes.Replace(act_path_pic_3, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            Insert.PhotoNotes = Insert.PhotoNotes + "|" + item;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // This is the normal case for a new item: the notes
                                                // are copied whole.
                                                Insert.PhotoNotes = _photoNotes;
                                            }
                                        }
                                        /*  END PHOTONOTES  */

                                        if (!string.IsNullOrWhiteSpace(Base64For_Img1))
                                        {
                                            // Images are copied only for slots that hold Base64
                                            // text. Empty slots leave the new item's image fields
                                            // unset.
                                            Insert.Photo_Base64For_Img1 = Base64For_Img1;
                                        }

                                        if (!string.IsNullOrWhiteSpace(Base64For_Img2))
                                        {
                                            Insert.Photo_Base64For_Img2 = Base64For_Img2;
                                        }

                                        if (!string.IsNullOrWhiteSpace(Base64For_Img3))
                                        {
                                            Insert.Photo_Base64For_Img3 = Base64For_Img3;
                                        }
                                    }

                                   

                                    // NewAction is the row written to the level-2 table. It
                                    // repeats the item's values, but fixes OriginNpk,
                                    // DefaultNtimebase, DefaultNType_id, nSub_act_list and nscore
                                    // at 0, and takes CDESC and MACTION from the entry.
                                    LSURVEY_LEVEL2_ACTIONS NewAction = new LSURVEY_LEVEL2_ACTIONS 
                                    {
                                        OriginNpk=0,
                                        NLINK = NavParams.SLNpk,
                                        cActionStatus = Insert.cActionStatus,
                                        DefaultNtimebase = 0,
                                        DefaultNType_id =0,
                                        CDESC = EntrFor_NewAction.Text,
                                        MACTION = EntrFor_NewAction.Text,                                      
                                        nFreq=Insert.nFreq,
                                        ntimebase = Insert.nTimeBase,
                                        nType_id = Insert.nType_id,
                                        ChoosenDueDate = Insert.ChoosenDueDate,
                                        nSub_act_list = 0,
                                        nscore = 0,                                       
                                        cDueDate = Insert.cDueDate,
                                        ActionBy = Insert.ActionBy,
                                        cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "",
                                        IsNew = true,
                                        CPhoto = Insert.CPhoto,
                                        PhotoNames = Insert.PhotoNames,
                                        PhotoNotes = Insert.PhotoNotes,
                                        Photo_Base64For_Img1 = Insert.Photo_Base64For_Img1,
                                        Photo_Base64For_Img2 = Insert.Photo_Base64For_Img2,
                                        Photo_Base64For_Img3 = Insert.Photo_Base64For_Img3,
                                        Color = "#FF0000",
                                        FontIcon = "--",
                                    };

                                    // NPK is read back from NewAction on the next line. That line
                                    // overrides the return value of AddNewSurvey_Action2, so the
                                    // id relies on the insert filling the key on the object.
                                    Insert.NPK = Db.AddNewSurvey_Action2(NewAction);
                                    Insert.NPK = NewAction.NPK;
                                    // Only the in-memory item goes into ActionList. The row object
                                    // NewAction is used only for the store.
                                    PageVm.ActionList.Insert(0, Insert);
                                    // ItemsSource is set again so the list view picks up the new
                                    // item.
                                    listViewFor_Actions.ItemsSource = PageVm.ActionList;
                                }
                                // This break ends case 2. After the using block the shared save
                                // and reset steps run.
                                break;
                            }
                        // Level 3 follows the level-2 flow, but writes to the level-3 tables.
                        case 3:
                            {
                                // Level 3 uses the same test: a selected merged item means an edit
                                // of an existing level-3 action.
                                if (listViewFor_Actions.SelectedItem is LSurvey_LevelsActionsMerged SelectedActionDetails)
                                {
                                    // The override rule matches level 2: override text wins and
                                    // nType_id becomes 0.
                                    if (App.OverrideActionBy != string.Empty)
                                    {
                                        SelectedActionDetails.ActionBy = App.OverrideActionBy;
                                        SelectedActionDetails.nType_id = 0;
                                    }
                                    else if (SelectedActionDetails.DefaultNType_id > 0)
                                    {
                                        // At level 3 the title is trimmed before it is stored,
                                        // while the level-2 edit stores it as it is.
                                        SelectedActionDetails.ActionBy = PageVm.BtnTitleForActionBy.TrimEnd();
                                        // As at level 2, IsActionByOn is turned off only on the
                                        // default-party branch.
                                        PageVm.IsActionByOn = false;
                                    }
                                    else if (SelectedActionDetails.DefaultNType_id <= 0 && PageVm.BtnTitleForActionBy != "Lookup")
                                    {
                                        SelectedActionDetails.ActionBy = PageVm.BtnTitleForActionBy.TrimEnd();
                                        // nType_id follows the same worked cases as level 2. A
                                        // positive OriginNPK is stored, a non-positive one gives
                                        // 0, and with no person object the value stays unchanged.
                                        SelectedActionDetails.nType_id = SelectedActionBy != null ? (SelectedActionBy.OriginNPK > 0 ? SelectedActionBy.OriginNPK : 0) : SelectedActionDetails.nType_id;
                                    }
                                    else
                                    {
                                        // Here the spinner is hidden before the notice, the
                                        // reverse of the level-2 edit.
                                        DialogHelper.HideLoading();
                                        await DisplayAlert("Notice!", "Please select Responsible from the list", "OK");
                                        BtnFor_Lookup.BorderColor = Color.FromHex("#c20032");
                                        // Returning disposes Db and skips saving and the reset, so
                                        // the form stays open for a choice from the list.
                                        return;
                                    }

                                    // Unlike level 2, a date that fails to parse here leaves
                                    // cDueDate unchanged rather than setting 1900.
                                    if (SelectedActionDetails.DefaultNtimebase > 0)
                                    {
                                        try
                                        {
                                            // The first ParseExact only tests the title. If it
                                            // throws, the empty catch leaves both ChoosenDueDate
                                            // and cDueDate with their earlier values.
                                            DateTime.ParseExact(PageVm.BtnTitleForDueDate.TrimEnd(), "dd/MM/yyyy", null);
                                            SelectedActionDetails.ChoosenDueDate = PageVm.BtnTitleForDueDate.TrimEnd();
                                            SelectedActionDetails.cDueDate = DateTime.ParseExact(SelectedActionDetails.ChoosenDueDate, "dd/MM/yyyy", null);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (SelectedActionDetails.DefaultNtimebase <= 0 && PageVm.BtnTitleForDueDate != "Pick the date")
                                    {
                                        // Unlike level 2, there is no check that the picked due
                                        // date has a positive time base. The chosen date text is
                                        // always stored. The date is only recalculated when a time
                                        // base greater than 0 was picked.
                                        SelectedActionDetails.ChoosenDueDate = PageVm.BtnTitleForDueDate.TrimEnd();
                                        // These try blocks also cover a null SelectedDueDate,
                                        // because this branch has not read it before. In that case
                                        // nTimeBase and nFreq keep their earlier values.
                                        try
                                        {
                                            SelectedActionDetails.nTimeBase = SelectedDueDate.NTIMEBASE > 0 ? SelectedDueDate.NTIMEBASE : 0;
                                        }
                                        catch { }
                                        try
                                        {
                                            // A frequency of 0 or less is stored as 0.
                                            SelectedActionDetails.nFreq = SelectedDueDate.NFREQ > 0 ? SelectedDueDate.NFREQ : 0;
                                        }
                                        catch { }

                                        // Counting starts from today's date at midnight, with the
                                        // same units as level 2: days, weeks, months or years for
                                        // time bases 1 to 4.
                                        DateTime dueDate = DateTime.Today;
                                        if (SelectedActionDetails.nTimeBase > 0)
                                        {                                            
                                            switch (SelectedActionDetails.nTimeBase)
                                            {
                                                case 1:
                                                    {
                                                        dueDate = dueDate.AddDays(SelectedActionDetails.nFreq);
                                                        break;
                                                    }
                                                case 2:
                                                    {
                                                        // Example: time base 2 with nFreq 1 gives seven days
                                                        // after today.
                                                        dueDate = dueDate.AddDays(SelectedActionDetails.nFreq * 7);
                                                        break;
                                                    }
                                                case 3:
                                                    {
                                                        // Example: time base 3 with nFreq 6 gives six
                                                        // calendar months after today.
                                                        dueDate = dueDate.AddMonths(SelectedActionDetails.nFreq);
                                                        break;
                                                    }
                                                case 4:
                                                    {
                                                        dueDate = dueDate.AddYears(SelectedActionDetails.nFreq);
                                                        break;
                                                    }
                                            }
                                            // The date is written back only for a positive time
                                            // base.
                                            SelectedActionDetails.cDueDate = dueDate;
                                        }
                                    }
                                    else
                                    {
                                        // The date notice follows the same hide-then-alert order
                                        // as the other level-3 checks.
                                        DialogHelper.HideLoading();
                                        await DisplayAlert("Notice!", "Please pick the date from the list", "OK");
                                        BtnFor_Date.BorderColor = Color.FromHex("#c20032");
                                        return;
                                    }

                                    // Status and comment are rewritten from the form in the same
                                    // way as at level 2, so unticking completion reopens the
                                    // action here too.
                                    SelectedActionDetails.cActionStatus = lCompletedActionChecked ? "COMPLETE" : "OPEN";
                                    SelectedActionDetails.cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "";
                                    // The fixed colour and icon are set on the item, and the
                                    // update row writes the same constants.
                                    SelectedActionDetails.Color = "#FF0000";
                                    SelectedActionDetails.FontIcon = "--";

                                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                                    {
                                        // As at level 2, the show flag stays on the list item and
                                        // is not part of the update row.
                                        SelectedActionDetails.CPhotoShowHide = true;
                                        string[] str1 = Regex.Split(_photoPaths, @"\|");

                                        // This is the same slot merge as level 2: a stored entry
                                        // with a matching tag is replaced, and a missing tag is
                                        // appended.
                                        if (!string.IsNullOrWhiteSpace(SelectedActionDetails.CPhoto))
                                        {
                                            string[] CPrev = Regex.Split(SelectedActionDetails.CPhoto, @"\|");
                                            List<string> CPrev_new = new List<string>();
                                            foreach (var st in CPrev)
                                            {
                                                CPrev_new.Add(st);
                                            }

                                            foreach (var item in str1)
                                            {
                                                if (item.StartsWith("{-1-}"))
                                                {
                                                    string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                    {
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto.Replace(act_path_pic_1, item);
                                                    }
                                                    else
                                                    {
                                                        // Appending also records the entry in CPrev_new, so
                                                        // a repeat of slot 1 later in the same list replaces
                                                        // it.
                                                        CPrev_new.Add(item);
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-2-}"))
                                                {
                                                    string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                    {
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto.Replace(act_path_pic_2, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-3-}"))
                                                {
                                                    string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                    {
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto.Replace(act_path_pic_3, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        SelectedActionDetails.CPhoto = SelectedActionDetails.CPhoto + "|" + item;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With nothing stored, the new path list becomes the
                                            // action's photo list.
                                            SelectedActionDetails.CPhoto = _photoPaths;
                                        }

                                        /*  START PHOTONAMES  */
                                        if (!string.IsNullOrWhiteSpace(_photoNames))
                                        {
                                            // Names are nested inside the paths check here, as in
                                            // the level-2 edit, so they change only when new paths
                                            // are present.
                                            string[] str1_names = Regex.Split(_photoNames, @"\|");

                                            if (!string.IsNullOrWhiteSpace(SelectedActionDetails.PhotoNames))
                                            {
                                                string[] CPrev = Regex.Split(SelectedActionDetails.PhotoNames, @"\|");
                                                List<string> CPrev_new = new List<string>();
                                                foreach (var st in CPrev)
                                                {
                                                    CPrev_new.Add(st);
                                                }

                                                foreach (var item in str1_names)
                                                {
                                                    if (item.StartsWith("{-1-}"))
                                                    {
                                                        string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                        {
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames.Replace(act_path_pic_1, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-2-}"))
                                                    {
                                                        string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                        {
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames.Replace(act_path_pic_2, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-3-}"))
                                                    {
                                                        string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                        {
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames.Replace(act_path_pic_3, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNames = SelectedActionDetails.PhotoNames + "|" + item;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no stored names, the new names string is
                                                // stored whole.
                                                SelectedActionDetails.PhotoNames = _photoNames;
                                            }
                                        }
                                        /*  END PHOTONAMES  */

                                        /*  START PHOTONOTES  */
                                        if (!string.IsNullOrWhiteSpace(_photoNotes))
                                        {
                                            // Notes use the same three-tag merge as names and
                                            // paths.
                                            string[] str1_note = Regex.Split(_photoNotes, @"\|");

                                            if (!string.IsNullOrWhiteSpace(SelectedActionDetails.PhotoNotes))
                                            {
                                                string[] CPrev = Regex.Split(SelectedActionDetails.PhotoNotes, @"\|");
                                                List<string> CPrev_new = new List<string>();
                                                foreach (var st in CPrev)
                                                {
                                                    CPrev_new.Add(st);
                                                }

                                                foreach (var item in str1_note)
                                                {
                                                    if (item.StartsWith("{-1-}"))
                                                    {
                                                        string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                        {
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes.Replace(act_path_pic_1, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-2-}"))
                                                    {
                                                        string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                        {
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes.Replace(act_path_pic_2, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes + "|" + item;
                                                        }
                                                    }
                                                    else if (item.StartsWith("{-3-}"))
                                                    {
                                                        string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                        if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                        {
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes.Replace(act_path_pic_3, item);
                                                        }
                                                        else
                                                        {
                                                            CPrev_new.Add(item);
                                                            SelectedActionDetails.PhotoNotes = SelectedActionDetails.PhotoNotes + "|" + item;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no stored notes, the new notes string is
                                                // stored whole.
                                                SelectedActionDetails.PhotoNotes = _photoNotes;
                                            }
                                        }
                                        /*  END PHOTONOTES  */

                                        if (!string.IsNullOrWhiteSpace(Base64For_Img1))
                                        {
                                            // As at level 2, a blank image slot never clears a
                                            // stored image.
                                            SelectedActionDetails.Photo_Base64For_Img1 = Base64For_Img1;
                                        }

                                        if (!string.IsNullOrWhiteSpace(Base64For_Img2))
                                        {
                                            SelectedActionDetails.Photo_Base64For_Img2 = Base64For_Img2;
                                        }

                                        if (!string.IsNullOrWhiteSpace(Base64For_Img3))
                                        {
                                            SelectedActionDetails.Photo_Base64For_Img3 = Base64For_Img3;
                                        }
                                    }

                                    
                                    // The level-3 update carries the same fields as level 2. Only
                                    // the time base property is spelled nTimeBase on this row
                                    // type, where the level-2 row uses ntimebase.
                                    Db.UpdateSurvey_Level3_Actions(new LSURVEY_LEVEL3_ACTIONS
                                    {
                                        NPK=SelectedActionDetails.NPK,
                                        OriginNpk= SelectedActionDetails.OriginNpk,
                                        NLINK = SelectedActionDetails.NLINK,
                                        cActionStatus = SelectedActionDetails.cActionStatus,
                                        CDESC = LabeFor_viewOnlyMaction.Text,
                                        MACTION = LabeFor_viewOnlyMaction.Text,
                                        nFreq = SelectedActionDetails.nFreq,
                                        nTimeBase = SelectedActionDetails.nTimeBase,
                                        DefaultNtimebase = SelectedActionDetails.DefaultNtimebase,
                                        ChoosenDueDate = SelectedActionDetails.ChoosenDueDate,
                                        nType_id = SelectedActionDetails.nType_id,
                                        DefaultNType_id = SelectedActionDetails.DefaultNType_id,
                                        nSub_act_list = SelectedActionDetails.nSub_act_list,
                                        nscore = SelectedActionDetails.nscore,
                                        cDueDate = SelectedActionDetails.cDueDate,
                                        ActionBy = SelectedActionDetails.ActionBy,
                                        cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "",
                                        IsNew = SelectedActionDetails.IsNew,
                                        CPhoto = SelectedActionDetails.CPhoto,
                                        PhotoNames = SelectedActionDetails.PhotoNames,
                                        PhotoNotes = SelectedActionDetails.PhotoNotes,
                                        Photo_Base64For_Img1 = SelectedActionDetails.Photo_Base64For_Img1,
                                        Photo_Base64For_Img2 = SelectedActionDetails.Photo_Base64For_Img2,
                                        Photo_Base64For_Img3 = SelectedActionDetails.Photo_Base64For_Img3,
                                        Color = "#FF0000",
                                        FontIcon = "--",
                                    });

                                    // Label text is copied to the item after the write, so the
                                    // list and the row stay in step.
                                    SelectedActionDetails.CDESC = LabeFor_viewOnlyMaction.Text;
                                    SelectedActionDetails.MACTION = LabeFor_viewOnlyMaction.Text;
                                    PageVm.ActionList.Remove(SelectedActionDetails);
                                    // The edited item moves to the top of ActionList, as at level
                                    // 2.
                                    PageVm.ActionList.Insert(0, SelectedActionDetails);

                                }
                                else
                                {
                                    // This is a new level-3 action. Here the completion comment is
                                    // checked before the responsible party and the due date, which
                                    // is a different order from level 2.
                                    LSurvey_LevelsActionsMerged newItem = new LSurvey_LevelsActionsMerged();
                                    // Completion and its comment are checked first, so a missing
                                    // comment is reported even when the person and date are also
                                    // missing.
                                    if (lCompletedActionChecked)
                                    {
                                      
                                        // Status is set only for completed items. Otherwise
                                        // newItem keeps the model's default, and NewAction copies
                                        // whatever that is.
                                        newItem.cActionStatus = "COMPLETE";
                                        if (string.IsNullOrWhiteSpace(EntryFor_CNote.Text))
                                        {
                                            DialogHelper.HideLoading();
                                            await DisplayAlert("Notice", "Please enter completion comments", "OK");
                                            return;
                                        }
                                        else
                                        {
                                            // The comment is stored exactly as typed.
                                            newItem.cNote = EntryFor_CNote.Text;
                                        }
                                    }
                                    else
                                    {
                                        // For an open action the comment may be blank and is
                                        // stored as an empty string.
                                        newItem.cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "";
                                    }

                                    // The override and lookup rules match the level-2 insert.
                                    if (App.OverrideActionBy != string.Empty)
                                    {
                                        newItem.ActionBy = App.OverrideActionBy;
                                        newItem.nType_id = 0;
                                    }
                                    else if (PageVm.BtnTitleForActionBy != "Lookup")
                                    {
                                        newItem.ActionBy = PageVm.BtnTitleForActionBy.TrimEnd();
                                        // Precondition: SelectedActionBy must be set whenever the
                                        // title is not the placeholder. An entry without a
                                        // positive OriginNPK stores 0.
                                        newItem.nType_id = SelectedActionBy.OriginNPK > 0 ? SelectedActionBy.OriginNPK : 0;
                                    }

                                    else
                                    {
                                        // HideLoading runs before the alert, as in the other
                                        // level-3 checks.
                                        DialogHelper.HideLoading();
                                        await DisplayAlert("Notice!", "Please select Responsible from the list", "OK");
                                        BtnFor_Lookup.BorderColor = Color.FromHex("#c20032");
                                        return;
                                    }

                                    // The due-date rules match the level-2 insert: the placeholder
                                    // is rejected, a positive time base counts from today, and
                                    // otherwise the title must be an exact "dd/MM/yyyy" date.
                                    if (PageVm.BtnTitleForDueDate != "Pick the date")
                                    {                                       
                                        newItem.ChoosenDueDate = PageVm.BtnTitleForDueDate.TrimEnd();
                                        // SelectedDueDate is read without a guard, so it must be
                                        // set once a date title is shown.
                                        newItem.nTimeBase = SelectedDueDate.NTIMEBASE > 0 ? SelectedDueDate.NTIMEBASE : 0;
                                        newItem.nFreq = SelectedDueDate.NFREQ > 0 ? SelectedDueDate.NFREQ : 0;

                                        if (newItem.nTimeBase > 0)
                                        {
                                            DateTime dueDate = DateTime.Today;
                                            switch (newItem.nTimeBase)
                                            {
                                                case 1:
                                                    {
                                                        // Example: time base 1 with nFreq 5 gives five days
                                                        // after today.
                                                        dueDate = dueDate.AddDays(newItem.nFreq);
                                                        break;
                                                    }
                                                case 2:
                                                    {
                                                        dueDate = dueDate.AddDays(newItem.nFreq * 7);
                                                        break;
                                                    }
                                                case 3:
                                                    {
                                                        dueDate = dueDate.AddMonths(newItem.nFreq);
                                                        break;
                                                    }
                                                case 4:
                                                    {
                                                        // Years are added as calendar years from today.
                                                        dueDate = dueDate.AddYears(newItem.nFreq);
                                                        break;
                                                    }
                                            }
                                            newItem.cDueDate = dueDate;
                                        }
                                        else
                                        {
                                            // The fixed date is parsed with the current culture's
                                            // separator standing in for "/".
                                            newItem.cDueDate = DateTime.ParseExact(newItem.ChoosenDueDate, "dd/MM/yyyy", null);
                                        }
                                    }
                                    else
                                    {
                                        DialogHelper.HideLoading();
                                        await DisplayAlert("Notice!", "Please pick the date from the list", "OK");
                                        BtnFor_Date.BorderColor = Color.FromHex("#c20032");
                                        return;
                                    }


                                    // OriginNpk 0 and IsNew true on the list item match the values
                                    // written to NewAction.
                                    newItem.OriginNpk = 0;
                                    // NLINK ties the new level-3 action to NavParams.SLNpk, as at
                                    // level 2.
                                    newItem.NLINK = NavParams.SLNpk;
                                    // The description comes from the typed entry, as in the
                                    // level-2 insert.
                                    newItem.CDESC = EntrFor_NewAction.Text;
                                    newItem.MACTION = EntrFor_NewAction.Text;                                   
                                    newItem.nSub_act_list = 0;
                                    newItem.nscore = 0;                                    
                                    // cNote is assigned again from the entry with the same
                                    // expression, so the value set above is replaced by an equal
                                    // one.
                                    newItem.cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "";
                                    newItem.IsNew = true;
                                    newItem.Color = "#FF0000";
                                    newItem.FontIcon = "--";

                                    // In this branch only the path merge sits inside the
                                    // _photoPaths check. Names, notes and Base64 images are merged
                                    // even when no new paths were captured.
                                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                                    {
                                        // The show flag is set only when new paths exist.
                                        newItem.CPhotoShowHide = true;
                                        string[] str1 = Regex.Split(_photoPaths, @"\|");

                                        if (!string.IsNullOrWhiteSpace(newItem.CPhoto))
                                        {
                                            string[] CPrev = Regex.Split(newItem.CPhoto, @"\|");
                                            List<string> CPrev_new = new List<string>();
                                            foreach (var st in CPrev)
                                            {
                                                CPrev_new.Add(st);
                                            }

                                            foreach (var item in str1)
                                            {
                                                if (item.StartsWith("{-1-}"))
                                                {
                                                    string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                    {
                                                        newItem.CPhoto = newItem.CPhoto.Replace(act_path_pic_1, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        newItem.CPhoto = newItem.CPhoto + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-2-}"))
                                                {
                                                    string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                    {
                                                        newItem.CPhoto = newItem.CPhoto.Replace(act_path_pic_2, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        newItem.CPhoto = newItem.CPhoto + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-3-}"))
                                                {
                                                    string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                    {
                                                        newItem.CPhoto = newItem.CPhoto.Replace(act_path_pic_3, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        newItem.CPhoto = newItem.CPhoto + "|" + item;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // This is the usual path: the new paths are stored as
                                            // they are.
                                            newItem.CPhoto = _photoPaths;
                                        }
                                    }

                                    /*  START PHOTONAMES  */
                                    if (!string.IsNullOrWhiteSpace(_photoNames))
                                    {
                                        // The names are split only for a merge, which needs stored
                                        // names on this fresh item.
                                        string[] str1_names = Regex.Split(_photoNames, @"\|");

                                        if (!string.IsNullOrWhiteSpace(newItem.PhotoNames))
                                        {
                                            string[] CPrev = Regex.Split(newItem.PhotoNames, @"\|");
                                            List<string> CPrev_new = new List<string>();
                                            foreach (var st in CPrev)
                                            {
                                                CPrev_new.Add(st);
                                            }

                                            foreach (var item in str1_names)
                                            {
                                                if (item.StartsWith("{-1-}"))
                                                {
                                                    string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                    {
                                                        newItem.PhotoNames = newItem.PhotoNames.Replace(act_path_pic_1, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        newItem.PhotoNames = newItem.PhotoNames + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-2-}"))
                                                {
                                                    string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                    {
                                                        newItem.PhotoNames = newItem.PhotoNames.Replace(act_path_pic_2, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        newItem.PhotoNames = newItem.PhotoNames + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-3-}"))
                                                {
                                                    string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                    {
                                                        newItem.PhotoNames = newItem.PhotoNames.Replace(act_path_pic_3, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        newItem.PhotoNames = newItem.PhotoNames + "|" + item;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A fresh item normally takes the new names whole
                                            // here.
                                            newItem.PhotoNames = _photoNames;
                                        }
                                    }
                                    /*  END PHOTONAMES  */

                                    /*  START PHOTONOTES  */
                                    if (!string.IsNullOrWhiteSpace(_photoNotes))
                                    {
                                        string[] str1_note = Regex.Split(_photoNotes, @"\|");

                                        if (!string.IsNullOrWhiteSpace(newItem.PhotoNotes))
                                        {
                                            string[] CPrev = Regex.Split(newItem.PhotoNotes, @"\|");
                                            List<string> CPrev_new = new List<string>();
                                            foreach (var st in CPrev)
                                            {
                                                CPrev_new.Add(st);
                                            }

                                            foreach (var item in str1_note)
                                            {
                                                if (item.StartsWith("{-1-}"))
                                                {
                                                    string act_path_pic_1 = CPrev_new.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_1))
                                                    {
                                                        newItem.PhotoNotes = newItem.PhotoNotes.Replace(act_path_pic_1, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        newItem.PhotoNotes = newItem.PhotoNotes + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-2-}"))
                                                {
                                                    string act_path_pic_2 = CPrev_new.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_2))
                                                    {
                                                        newItem.PhotoNotes = newItem.PhotoNotes.Replace(act_path_pic_2, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        newItem.PhotoNotes = newItem.PhotoNotes + "|" + item;
                                                    }
                                                }
                                                else if (item.StartsWith("{-3-}"))
                                                {
                                                    string act_path_pic_3 = CPrev_new.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                                    if (!string.IsNullOrWhiteSpace(act_path_pic_3))
                                                    {
                                                        newItem.PhotoNotes = newItem.PhotoNotes.Replace(act_path_pic_3, item);
                                                    }
                                                    else
                                                    {
                                                        CPrev_new.Add(item);
                                                        newItem.PhotoNotes = newItem.PhotoNotes + "|" + item;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A fresh item normally takes the new notes whole
                                            // here.
                                            newItem.PhotoNotes = _photoNotes;
                                        }
                                    }
                                    /*  END PHOTONOTES  */

                                    if (!string.IsNullOrWhiteSpace(Base64For_Img1))
                                    {
                                        // Images are copied onto newItem even without paths.
                                        // Whether they reach the row is decided when NewAction is
                                        // filled below.
                                        newItem.Photo_Base64For_Img1 = Base64For_Img1;
                                    }

                                    if (!string.IsNullOrWhiteSpace(Base64For_Img2))
                                    {
                                        newItem.Photo_Base64For_Img2 = Base64For_Img2;
                                    }

                                    if (!string.IsNullOrWhiteSpace(Base64For_Img3))
                                    {
                                        newItem.Photo_Base64For_Img3 = Base64For_Img3;
                                    }


                                    // Unlike the level-2 insert, DefaultNtimebase and
                                    // DefaultNType_id are not set in this initializer, so they
                                    // keep the row type's defaults.
                                    LSURVEY_LEVEL3_ACTIONS NewAction = new LSURVEY_LEVEL3_ACTIONS
                                    {
                                        OriginNpk = 0,
                                        cActionStatus = newItem.cActionStatus,
                                        NLINK = NavParams.SLNpk,
                                        CDESC = EntrFor_NewAction.Text,
                                        MACTION = EntrFor_NewAction.Text,
                                        nFreq = newItem.nFreq,
                                        nTimeBase = newItem.nTimeBase,
                                        nType_id = newItem.nType_id,
                                        ChoosenDueDate = newItem.ChoosenDueDate,                                    
                                        nSub_act_list = 0,
                                        nscore = 0,
                                        cDueDate = newItem.cDueDate,
                                        ActionBy = newItem.ActionBy,
                                        cNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "",
                                        IsNew = true,
                                        Color = "#FF0000",
                                        FontIcon = "--",
                                    };

                                    // Photo names, notes and images are copied to the new row only
                                    // when paths are present. This keeps image data from being
                                    // saved without its path entry.
                                    if (!string.IsNullOrWhiteSpace(newItem.CPhoto))
                                    {
                                        // CPhoto is copied first, and the other photo fields
                                        // follow only inside this check.
                                        NewAction.CPhoto = newItem.CPhoto;

                                        // Each photo field is copied only when it is non-blank, so
                                        // a blank value leaves the row's default in place.
                                        if (!string.IsNullOrWhiteSpace(newItem.PhotoNotes))
                                        {
                                            NewAction.PhotoNotes = newItem.PhotoNotes;
                                        }

                                        if (!string.IsNullOrWhiteSpace(newItem.PhotoNames))
                                        {
                                            NewAction.PhotoNames = newItem.PhotoNames;
                                        }

                                        if (!string.IsNullOrWhiteSpace(newItem.Photo_Base64For_Img1))
                                        {
                                            NewAction.Photo_Base64For_Img1 = newItem.Photo_Base64For_Img1;
                                        }

                                        if (!string.IsNullOrWhiteSpace(newItem.Photo_Base64For_Img2))
                                        {
                                            NewAction.Photo_Base64For_Img2 = newItem.Photo_Base64For_Img2;
                                        }

                                        if (!string.IsNullOrWhiteSpace(newItem.Photo_Base64For_Img3))
                                        {
                                            NewAction.Photo_Base64For_Img3 = newItem.Photo_Base64For_Img3;
                                        }
                                    }

                                    // The return value is not used. newItem.NPK is read from the object
                                    // after the insert.
                                    Db.AddNewSurvey_Action3(NewAction);
                                    newItem.NPK = NewAction.NPK;
                                    // The new item goes to the top of the list, as at level 2.
                                    PageVm.ActionList.Insert(0, newItem);
                                    // ItemsSource is assigned again, as in the level-2 insert, so
                                    // the list view shows the new item.
                                    listViewFor_Actions.ItemsSource = PageVm.ActionList;
                                }
                                // This break ends case 3, and the shared save and reset steps
                                // follow.
                                break;
                            }
                    }
                }

                // Saving and resetting the dialog run only after a successful path. Every
                // validation failure above returns before this point.
                SaveChanges(NavParams.SLvl);
                // HideLoading runs after SaveChanges, so the spinner stays up during that step
                // too.
                DialogHelper.HideLoading();
                // Abandon, Clear and Save are hidden for the next action. The responsible-person
                // selection shows Save again once a date title is set.
                BtnFor_CustomDialog_Abandon.IsVisible = false;
                BtnFor_Clear.IsVisible = false;
                BtnFor_CustomDialog_Save.IsVisible = false;                
                // This turns off the display of a single selected action.
                PageVm.IsDisplayOnlySelectedActionOn = false;
                // The dialog is reset only after a save that passed every check.
                ResetCustomDialog();
                // Closing the add-person form last leaves it hidden for the next action.
                PageVm.IsNewActionByOn = false;
            }
        }
    }
}
