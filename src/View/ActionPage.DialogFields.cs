using System;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using SkiaSharp;
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Permissions = Xamarin.Essentials.Permissions;
using Xamarin.Essentials;
using Plugin.DeviceInfo.Abstractions;
using Newtonsoft.Json;

namespace QuaveVan.View
{
    public partial class ActionPage : ContentPage
    {
        #region for action by

        /// <summary>
        /// Sets up the "action by" field of the dialog for the given action, reading the current
        /// audit's settings. It updates PageVm flags and titles, SelectedActionBy, the Save button
        /// and the responsible list.
        /// </summary>
        void ActionByProcess(LSurvey_LevelsActionsMerged _Action)
        {
            // The LocalDB is opened only to read the audit record and is disposed when the method
            // ends.
            using (var dB = new LocalDB())
            {
                var LAudit = dB.GetSpecificAuditByNpk(NavParams.AuditNpk);

                // Actions whose Color is "#FF0000" take this branch. It shows the Clear button and
                // displays the action's stored ActionBy text without consulting audit settings.
                if (_Action.Color == "#FF0000")
                {
                    BtnFor_Clear.IsVisible = true;

                    // A positive default type id locks the field. Otherwise the field stays
                    // editable, unless an override value is set below.
                    if (_Action.DefaultNType_id > 0)
                    {
                        PageVm.BtnTitleForActionBy = _Action.ActionBy;
                        PageVm.IsActionByOn = false;
                    }
                    else
                    {
                        PageVm.BtnTitleForActionBy = _Action.ActionBy;
                        PageVm.IsActionByOn = true;
                    }

                    // A non-empty App.OverrideActionBy takes precedence and disables the field in
                    // this branch whatever the default type id was.
                    if (!string.IsNullOrEmpty(App.OverrideActionBy))
                        PageVm.IsActionByOn = false;
                }
                else
                {
                    // When action types are switched off for the audit or an override is set, the
                    // field is disabled. The method returns early, so the button title keeps its
                    // previous value.
                    if (LAudit.lActionTypesOnOff == false || App.OverrideActionBy != string.Empty)
                    {
                        PageVm.IsActionByOn = false;

                        return;
                    }

                    if (LAudit.isActionByManual == true)
                    {
                        PageVm.IsActionByOn = true;

                        if (_Action.DefaultNType_id > 0)
                        {
                            // A default type means the responsible party is fixed. The type whose
                            // OriginNPK equals the action's nType_id is looked up, its trimmed
                            // description is shown, and it is stored as SelectedActionBy with Save
                            // made visible.
                            LSURVEY_ACTION_TYPES response = GetSurveyActionTypesList().Where(p => p.OriginNPK == _Action.nType_id).FirstOrDefault();

                            if (response != null)
                            {
                                PageVm.IsActionByOn = false;
                                PageVm.BtnTitleForActionBy = response.CDESC.TrimEnd();
                                SelectedActionBy = response;
                                BtnFor_CustomDialog_Save.IsVisible = true;
                            }
                            else
                            {
                                // No matching type was found, so both the lookup field and the
                                // new-entry field are turned off and SelectedActionBy is left
                                // unchanged.
                                PageVm.IsActionByOn = false;
                                PageVm.IsNewActionByOn = false;
                            }
                        }
                        else
                        {
                            // Candidates are the action types linked to this audit, sorted by
                            // CDESC, and they feed ListviewFor_Responsible.
                            var actionByList = GetSurveyActionTypesList().Where(p => p.NLINK == NavParams.AuditNpk).OrderBy(p => p.CDESC).ToList();

                            if (actionByList.Count() > 0)
                            {
                                // Select runs only because ToList forces it, since LINQ is
                                // deferred. Without ToList no BGColor would change. Every entry
                                // ends up with "#eee".
                                actionByList.Where(p => p.BGColor != "#eee").Select(p => { p.BGColor = "#eee"; return p; }).ToList();

                                // A "BLANK" entry is added at index 0 unless one already exists,
                                // so it sits above the sorted entries. For example,
                                // "Electrician","Plumber" becomes "BLANK","Electrician","Plumber",
                                // with BLANK keeping its own colour and OriginNPK 0.
                                var blank = actionByList.Where(p => p.CDESC == "BLANK").FirstOrDefault();

                                if (blank == null)
                                {
                                    actionByList.Insert(0,
                                    new LSURVEY_ACTION_TYPES
                                    {
                                        CDESC = "BLANK",
                                        cEmail_address = "N/A",
                                        IsNew = true,
                                        OriginNPK = 0,
                                        TCREATION_DTIME = DateTime.Now,
                                        BGColor = "#FFDC73"
                                    });
                                }

                                PageVm.IsActionByOn = true;
                                PageVm.BtnTitleForActionBy = "Lookup";
                                // The list is bound but kept hidden. The button reads "Lookup"
                                // until the user opens the list.
                                ListviewFor_Responsible.ItemsSource = actionByList;
                                PageVm.IsListOfActionByOn = false;
                            }
                            else
                            {
                                // With no candidates the field is enabled but no list is bound, so
                                // ListviewFor_Responsible keeps whatever ItemsSource it had
                                // before.
                                PageVm.IsActionByOn = true;
                            }
                        }
                    }
                    else
                    {
                        if (_Action.DefaultNType_id > 0)
                        {
                            // Same steps as the manual branch above: a fixed default type is shown
                            // and locked, and otherwise a lookup list with a leading BLANK entry
                            // is prepared.
                            LSURVEY_ACTION_TYPES response = GetSurveyActionTypesList().Where(p => p.OriginNPK == _Action.nType_id).FirstOrDefault();

                            if (response != null)
                            {
                                PageVm.IsActionByOn = false;
                                PageVm.BtnTitleForActionBy = response.CDESC.TrimEnd();
                                SelectedActionBy = response;
                                BtnFor_CustomDialog_Save.IsVisible = true;
                            }
                            else
                            {
                                PageVm.IsActionByOn = false;
                                PageVm.IsNewActionByOn = false;
                            }
                        }
                        else
                        {
                            var actionByList = GetSurveyActionTypesList().Where(p => p.NLINK == NavParams.AuditNpk).OrderBy(p => p.CDESC).ToList();

                            if (actionByList.Count() > 0)
                            {
                                actionByList.Where(p => p.BGColor != "#eee").Select(p => { p.BGColor = "#eee"; return p; }).ToList();

                                var blank = actionByList.Where(p => p.CDESC == "BLANK").FirstOrDefault();

                                if (blank == null)
                                {
                                    actionByList.Insert(0,
                                    new LSURVEY_ACTION_TYPES
                                    {
                                        CDESC = "BLANK",
                                        cEmail_address = "N/A",
                                        IsNew = true,
                                        OriginNPK = 0,
                                        TCREATION_DTIME = DateTime.Now,
                                        BGColor = "#FFDC73"
                                    });
                                }

                                PageVm.IsActionByOn = true;
                                PageVm.BtnTitleForActionBy = "Lookup";
                                ListviewFor_Responsible.ItemsSource = actionByList;
                                PageVm.IsListOfActionByOn = false;
                            }
                            else
                            {
                                PageVm.IsActionByOn = true;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region for due date

        /// <summary>
        /// Opens due-date selection. It shows the stored due-date list for the audit when there is
        /// one, and otherwise opens the date picker directly. Any exception is written to the log
        /// file with a location tag and is not rethrown.
        /// </summary>
        void BtnFor_Date_Clicked(object sender, EventArgs Args)
        {
            try
            {
                using (var dB = new LocalDB())
                {
                    // This list comes from the database by audit key. DueDateProcess instead
                    // filters GetSurveyActionTimesList by NLINK.
                    var dueDateList = dB.GetListOfDueDateByAuditNpk(NavParams.AuditNpk);

                    if (dueDateList.Count() > 0)
                    {
                        listViewFor_Date.ItemsSource = dueDateList;
                        PageVm.IsListOfDueDateOn = true;
                    }
                    else
                    {
                        PageVm.IsNewDueDateOn = true;
                        // The picker starts at now with now as its minimum. Calling Unfocus before
                        // Focus makes the picker open again even if it already had focus.
                        DPickerForActions.Date = DateTime.Now;
                        DPickerForActions.MinimumDate = DateTime.Now;
                        DPickerForActions.Unfocus();
                        DPickerForActions.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                using (var fileHelper = new FileHelper())
                {
                    fileHelper.WriteText(ex.Message, "ActionPage/BtnFor_Date_Clicked");
                }
            }
        }

        /// <summary>
        /// Sets the due-date field of the dialog for the given action. It either shows a stored
        /// date, computes one from the action's time base and frequency, or prepares the list of
        /// time options for the audit.
        /// </summary>
        void DueDateProcess(LSurvey_LevelsActionsMerged _Action)
        {
            using (var dB = new LocalDB())
            {
                var LAudit = dB.GetSpecificAuditByNpk(NavParams.AuditNpk);

                // DateTime.Today has no time of day, so a computed due date always falls at
                // midnight.
                DateTime dueDate = DateTime.Today;

                // For "#FF0000" actions with a default time base, the stored cDueDate is displayed
                // as dd/MM/yyyy and the field is locked.
                if (_Action.Color == "#FF0000")
                {
                    BtnFor_Clear.IsVisible = true;

                    if (_Action.DefaultNtimebase > 0)
                    {
                        PageVm.BtnTitleForDueDate = _Action.cDueDate.ToString("dd/MM/yyyy");
                        PageVm.IsDueDateOn = false;
                    }
                    else
                    {
                        // Without a default time base, a time option matching both nTimeBase and
                        // nFreq is looked up. If none matches, nothing on the page changes.
                        if (_Action.DefaultNtimebase <= 0 && _Action.nTimeBase > 0)
                        {
                            LSURVEY_ACTION_TIMES response = new LSURVEY_ACTION_TIMES();

                            response = GetSurveyActionTimesList().Where(p => p.NTIMEBASE == _Action.nTimeBase
                            && p.NFREQ == _Action.nFreq)
                                .FirstOrDefault();

                            if (response != null)
                            {
                                // An option with a blank CDESC still becomes SelectedDueDate, but
                                // the button shows a prompt in place of the description.
                                PageVm.BtnTitleForDueDate = !string.IsNullOrWhiteSpace(response.CDESC) ? response.CDESC : "Please choose date!";
                                SelectedDueDate = response;
                                PageVm.IsDueDateOn = true;
                                BtnFor_CustomDialog_Save.IsVisible = true;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(_Action.cDueDate.ToString()))
                            {
                                PageVm.IsDueDateOn = true;
                                PageVm.BtnTitleForDueDate = _Action.cDueDate.ToString("dd/MM/yyyy");
                                // A blank LSURVEY_ACTION_TIMES is stored as SelectedDueDate rather
                                // than a list entry, alongside the action's own date.
                                SelectedDueDate = new LSURVEY_ACTION_TIMES();
                            }
                        }
                    }
                }
                else
                {
                    // When action times are off for the audit, the field is only disabled and its
                    // title is left as it was.
                    if (LAudit.lActionTimesOnOff == false)
                    {
                        PageVm.IsDueDateOn = false;
                    }
                    else
                    {
                        if (_Action.DefaultNtimebase > 0)
                        {
                            // nTimeBase selects the unit and nFreq the count: 2 is days, 3 is
                            // weeks, 4 is months and 5 is years. Any other value leaves today's
                            // date. For example, time base 3 with frequency 2 gives today plus 14
                            // days. AddMonths clamps to month end, so 31 Jan plus one month gives
                            // the last day of February.
                            switch (_Action.nTimeBase)
                            {
                                case 2:
                                    dueDate = dueDate.AddDays(_Action.nFreq);
                                    break;
                                case 3:
                                    dueDate = dueDate.AddDays(_Action.nFreq * 7);
                                    break;
                                case 4:
                                    dueDate = dueDate.AddMonths(_Action.nFreq);
                                    break;
                                case 5:
                                    dueDate = dueDate.AddYears(_Action.nFreq);
                                    break;
                            }

                            PageVm.BtnTitleForDueDate = dueDate.ToString("dd/MM/yyyy");
                            PageVm.IsDueDateOn = false;
                        }
                        else
                        {
                            // Time options linked to this audit are bound to listViewFor_Date but
                            // kept hidden. The button prompts the user to pick a date in both
                            // outcomes.
                            var dueDateList = GetSurveyActionTimesList().Where(p => p.NLINK == NavParams.AuditNpk).ToList();

                            if (dueDateList.Count() > 0)
                            {
                                listViewFor_Date.ItemsSource = dueDateList;
                                PageVm.BtnTitleForDueDate = "Pick the date";
                                PageVm.IsListOfDueDateOn = false;
                                PageVm.IsDueDateOn = true;
                            }
                            else
                            {
                                PageVm.IsDueDateOn = true;
                                PageVm.BtnTitleForDueDate = "Pick the date";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a date chosen in the picker. The new date is copied onto the selected action
        /// before the range check below, so the action receives e.NewDate whatever its value.
        /// </summary>
        void DPickerForActions_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                if (listViewFor_Actions.SelectedItem != null)
                    (listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).cDueDate = e.NewDate;


                // Picker dates have no time of day, so choosing today compares as midnight, which
                // is at or before now. That resets the picker to now and leaves the title
                // unchanged. Only a date after today updates the title.
                if (e.NewDate <= DateTime.Now)
                    DPickerForActions.Date = DateTime.Now;
                else
                    PageVm.BtnTitleForDueDate = e.NewDate.ToString("dd/MM/yyyy");

                // Picking a date replaces any chosen list option with a blank times object and
                // closes the new-date mode.
                SelectedDueDate = new LSURVEY_ACTION_TIMES();

                PageVm.IsNewDueDateOn = false;
            }
            catch (Exception ex)
            {
                using (var fileHelper = new FileHelper())
                {
                    fileHelper.WriteText(ex.Message, "ActionPage/DPickerForActions_DateSelected");
                }
            }
        }

        /// <summary>
        /// When the picker closes, the same blank times object is stored. The title is set here
        /// only when the picker date is at or before now, which covers the reset case, so the title
        /// then shows today's date.
        /// </summary>
        void DPickerForActions_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                PageVm.IsNewDueDateOn = false;

                SelectedDueDate = new LSURVEY_ACTION_TIMES();

                if ((DPickerForActions.Date) <= (DateTime.Now))
                    PageVm.BtnTitleForDueDate = DPickerForActions.Date.ToString("dd/MM/yyyy");
            }
            catch (Exception ex)
            {
                using (var fileHelper = new FileHelper())
                {
                    fileHelper.WriteText(ex.Message, "ActionPage/DPickerForActions_Unfocused");
                }
            }
        }

        #endregion

        #region for completion notes

        /// <summary>
        /// Marks the action as not completed on site. The No button gets the highlight colour, Yes
        /// gets grey, the note entry returns to white and loses focus.
        /// </summary>
        void BtnFor_ActionCompleteOnSiteNo_Clicked(object sender, EventArgs e)
        {
            lCompletedActionChecked = false;
            EntryFor_CNote.BackgroundColor = Color.FromHex("#FFFFFF");
            BtnFor_ActionCompleteOnSiteNo.BackgroundColor = Color.FromHex("#00BFFF");
            BtnFor_ActionCompleteOnSiteYes.BackgroundColor = Color.FromHex("#d0d0d0");
            EntryFor_CNote.Unfocus();
        }

        /// <summary>
        /// Marks the action as completed on site and tints the note entry. Unfocus followed by
        /// Focus forces the cursor back into the note so it can be filled in.
        /// </summary>
        void BtnFor_ActionCompleteOnSiteYes_Clicked(object sender, EventArgs e)
        {
            lCompletedActionChecked = true;
            EntryFor_CNote.BackgroundColor = Color.FromHex("#ffc2dd");
            BtnFor_ActionCompleteOnSiteYes.BackgroundColor = Color.FromHex("#00BFFF");
            BtnFor_ActionCompleteOnSiteNo.BackgroundColor = Color.FromHex("#d0d0d0");
            EntryFor_CNote.Unfocus();
            EntryFor_CNote.Focus();
        }

        #endregion

        /// <summary>
        /// Asks for confirmation, then closes the dialog and resets its fields, photo slots and
        /// buttons to their defaults. If no actions remain it navigates back to the survey levels.
        /// </summary>
        public async void BtnFor_CustomDialog_Abandon_Clicked(object sender, EventArgs e)
        {
            var confirm = await DisplayAlert("Please confirm you wish to Abandon this information", "\n Please Confirm", "YES", "NO");

            if (confirm)
            {
                DialogHelper.ShowLoading("Processing...");
                // The short delay lets the loading overlay appear before the many UI updates that
                // follow.
                await Task.Delay(40);

                PageVm.IsNew = false;

                BtnFor_GoBack.IsVisible = true;
                PageVm.IsCaptionEditorOn = false;
                CustomDialog.IsVisible = false;
                listViewFor_Actions.IsVisible = true;
                listViewFor_Actions.SelectedItem = null;
                // These titles and flags match the defaults set when a new action is opened, so
                // the next dialog starts from the same state.
                PageVm.BtnTitleForDueDate = "Pick the date";
                PageVm.IsNewDueDateOn = false;
                PageVm.BtnTitleForActionBy = "Lookup";
                PageVm.IsNewActionByOn = false;
                PageVm.IsListOfDueDateOn = false;
                EntrFor_NewAction.Text = "";

                SPnlFor_Btn1.IsVisible = false;
                Btn1.IsVisible = true;
                Img1.IsVisible = false;
                GFor_ImageProcess.IsVisible = false;

                SPnlFor_Btn2.IsVisible = false;
                Btn2.IsVisible = true;
                Img2.IsVisible = false;

                SPnlFor_Btn3.IsVisible = false;
                Btn3.IsVisible = true;
                Img3.IsVisible = false;
                BtnFor_CustomDialog_Abandon.IsVisible = false;
                BtnFor_Clear.IsVisible = false;
                BtnFor_CustomDialog_Save.IsVisible = false;



                // With an empty action list there is nothing left to show on this page. The Back
                // button is hidden and navigation runs without HideLoading being called here.
                if (PageVm.ActionList.Count() <= 0)
                {
                    BtnFor_GoBack.IsVisible = false;
                    await NavTo_SurveyLevels();
                }
                else
                {
                    DialogHelper.HideLoading();
                }
            }
            // This line runs whether or not the user confirmed, so the new action-by entry is
            // closed even when abandoning is cancelled.
            PageVm.IsNewActionByOn = false;
        }

        /// <summary>
        /// Opens the dialog for a new action. It hides the actions list, clears images, photo
        /// names, notes and paths and both text entries, then prepares the action-by and due-date
        /// fields from the audit settings.
        /// </summary>
        void BtnFor_New_Clicked(object sender, EventArgs args)
        {
            PageVm.IsNew = true;
            EntrFor_NewAction.Focus();
            PageVm.IsNewActionOn = true;
            PageVm.IsDisplayOnlySelectedActionOn = false;

            BtnFor_GoBack.IsVisible = false;
            listViewFor_Actions.IsVisible = false;
            listViewFor_Actions.SelectedItem = null;
            CustomDialog.IsVisible = true;
            BtnFor_CustomDialog_Abandon.IsVisible = true;
            BtnFor_Clear.IsVisible = true;
            BtnFor_CustomDialog_Save.IsVisible = true;

            ClearImages();

            _photoNames = "";
            _photoNotes = "";
            _photoPaths = "";
            Btn1.IsVisible = true;
            Btn2.IsVisible = true;
            Btn3.IsVisible = true;

            SPnlFor_Btn1.IsVisible = false;
            SPnlFor_Btn2.IsVisible = false;
            SPnlFor_Btn3.IsVisible = false;
            GFor_ImageProcess.IsVisible = false;

            EntryFor_CNote.Text = "";
            EntrFor_NewAction.Text = "";

            // When the complete-on-site choice is shown, it defaults to No, with the same colours
            // as the No button handler.
            if (PageVm.IsCompleteOnSiteOn == true)
            {
                lCompletedActionChecked = false;
                EntryFor_CNote.BackgroundColor = Color.FromHex("#FFFFFF");
                BtnFor_ActionCompleteOnSiteNo.BackgroundColor = Color.FromHex("#00BFFF");
                BtnFor_ActionCompleteOnSiteYes.BackgroundColor = Color.FromHex("#d0d0d0");
            }

            using (var dB = new LocalDB())
            {
                var LAudit = dB.GetSpecificAuditByNpk(NavParams.AuditNpk);

                // This is the same rule as in ActionByProcess: types switched off or an override
                // set disables the action-by field.
                if (LAudit.lActionTypesOnOff == false || App.OverrideActionBy != string.Empty)
                {
                    PageVm.IsActionByOn = false;
                }
                else
                {
                    // Builds the responsible list with a leading BLANK entry, as ActionByProcess
                    // does, but does not change IsListOfActionByOn.
                    var actionByList = GetSurveyActionTypesList().Where(p => p.NLINK == NavParams.AuditNpk).OrderBy(p => p.CDESC).ToList();

                    if (actionByList.Count() > 0)
                    {
                        actionByList.Where(p => p.BGColor != "#eee").Select(p => { p.BGColor = "#eee"; return p; }).ToList();

                        var blank = actionByList.Where(p => p.CDESC == "BLANK").FirstOrDefault();

                        if (blank == null)
                        {
                            actionByList.Insert(0,
                            new LSURVEY_ACTION_TYPES
                            {
                                CDESC = "BLANK",
                                cEmail_address = "N/A",
                                IsNew = true,
                                OriginNPK = 0,
                                TCREATION_DTIME = DateTime.Now,
                                BGColor = "#FFDC73"
                            });
                        }

                        PageVm.IsActionByOn = true;
                        PageVm.BtnTitleForActionBy = "Lookup";
                        ListviewFor_Responsible.ItemsSource = actionByList;
                    }
                    else
                    {
                        // With no candidates the field is enabled but new-entry mode is closed and
                        // no list is bound.
                        PageVm.IsActionByOn = true; 
                        PageVm.IsNewActionByOn = false;
                    }
                }

                // A new action gets no computed date. When times are on, the user must pick one.
                if (LAudit.lActionTimesOnOff == false)
                {
                    PageVm.IsDueDateOn = false;
                }
                else
                {
                    PageVm.BtnTitleForDueDate = "Pick the date";
                    PageVm.IsDueDateOn = true;
                }
            }
            DeviceAndPlatformOptimisation();
            // Clear was shown earlier in this method, but this final step hides it, so a new
            // dialog opens without Clear.
            BtnFor_Clear.IsVisible = false;
        }

        /// <summary>
        /// Saves the dialog through InsertOrUpdate. As an async void handler it must catch here,
        /// since an escaping exception would not reach any caller.
        /// </summary>
        public async void BtnFor_CustomDialog_Save_Clicked(object sender, EventArgs e)
        {
            try
            {
                await InsertOrUpdate();
            }
            catch (Exception ex)
            {
                // A failed save keeps the dialog open and is shown to the user.
                await DisplayAlert("Error", ex.Message, "OK");
            }
            // IsBusy is cleared after both success and failure, because the catch block does not
            // rethrow.
            BaseVm.IsBusy = false;
        }
    }
}
