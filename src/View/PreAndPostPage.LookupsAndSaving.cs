/*
 * Loads lookup choices from the local database into the page's pickers, toggles multi-select rows,
 * animates the audit note popup and stores an in-progress audit with its answers. Database work
 * opens a LocalDB inside a using block per method. Shared page state such as SelectedObj,
 * MultiSelectlist, NavParams and PageVm links the calls. GetMultiListData fills MultiSelectlist
 * and binds it to ListviewFor_MultiSelect, and MethodFor_ListviewFor_MultiSelect_ItemSelected then
 * toggles rows in that bound list. SaveForReturnToItLater writes the saved audit header first and
 * only passes its new key to Saved_PrePost when the key is positive; Saved_PrePost then upserts
 * one saved answer per answered question.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.View.Popup;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaveVan.View
{
    public partial class PreAndPostPage : ContentPage
    {
        /// <summary>
        /// Builds the multi-select list for the question whose key is _qNpk and shows it in the
        /// dialog. If that question has no lookups with a caption, nothing is shown. Any exception
        /// is written to the log file instead of being rethrown.
        /// </summary>
        private void GetMultiListData(int _qNpk)
        {
            try
            {
                using (var db = new LocalDB())
                {
                    var _mslist = db.GetAllPrePostLookup().Where(p => !string.IsNullOrWhiteSpace(p.caption) && p.question_link == _qNpk).ToList();
                    if (_mslist?.Count() > 0)
                    {
                        // Each lookup is cloned, so toggling a row changes the copy and not the
                        // record returned by the database.
                        MultiSelectlist = new List<SelectableData<Lweb_audit_setup_lookup>>();
                        foreach (var item in _mslist)
                            MultiSelectlist.Add(new SelectableData<Lweb_audit_setup_lookup> { Data = item.Clone(), Selected = item.IsSelected });

                        // The buttons panel stays hidden unless the question already has an
                        // answer; the item-selected handler shows it again once any row is
                        // selected.
                        SPanelFor_Buttons.IsVisible = false;
                        if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                        {
                            // Earlier choices are held as pipe-separated captions, so for example
                            // "Gloves|Apron" marks the rows captioned Gloves and Apron as
                            // selected.
                            var _split = Regex.Split(SelectedObj.PhotoNames, @"\|");
                            if (_split != null)
                            {
                                foreach (var item in _split)
                                {
                                    // The trailing ToList is what runs the Select lambda; LINQ is
                                    // lazy, so without it no row would be marked.
                                    MultiSelectlist.Where(p => p.Data.caption == item).Select(p => { p.Selected = true; p.Data.IsSelected = true; return p; }).ToList();
                                }
                            }
                            SPanelFor_Buttons.IsVisible = true;
                        }
                        CustomDialog.IsVisible = true;
                        SPnlFor_MultiSelectListView.IsVisible = true;
                        // The list starts fully transparent and fades in over 500 ms; the fade is
                        // not awaited, so the method returns while it runs.
                        ListviewFor_MultiSelect.Opacity = 0;
                        ListviewFor_MultiSelect.BindingContext = MultiSelectlist;
                        ListviewFor_MultiSelect.ItemsSource = MultiSelectlist;
                        ListviewFor_MultiSelect.IsVisible = true;
                        ListviewFor_MultiSelect.FadeTo(1, 500, Easing.CubicIn);
                    }
                }
            }
            catch (Exception ex)
            {
                using (var flHelper = new FileHelper())
                {
                    flHelper.WriteText(ex.Message, "PreandPostPage/GetMultiListData");
                }
            }
        }
        /// <summary>
        /// Stores the current audit with status "I" and the current time as its finish time, then
        /// saves the answers under the key the insert returns. Exceptions are swallowed.
        /// </summary>
        public void SaveForReturnToItLater()
        {

            try
            {
                using (var db = new LocalDB())
                {
                    luser = db.GetUser();
                    int savedAuditNpk = db.AddLSaved_Audits(new LSaved_Audit()
                    {
                        Tier_Npk = Location_NPK,
                        Tier_Level = NavParams.LocationLevel,
                        Audit_Npk = NavParams.AuditNpk,
                        User_Npk = luser.UserID,
                        DisplayName = !string.IsNullOrWhiteSpace(luser.OldDisplay_name) ? luser.OldDisplay_name : luser.cDisplay_name,
                        Status = "I",                      
                        Signature = "",
                        SendDateTime = null,
                        AuditDateTimeStart = NavParams.AuditStartTime,
                        AuditDateTimeFinish = DateTime.Now,
                        Audit_Name = NavParams.AuditTitle,
                        Audit_Notes = NavParams.AuditNotes,
                        Audit_Photo = "",
                        Version = $"{Device.RuntimePlatform} {App.VersionNumber_OnClient}",
                    }
                    );
                    if (savedAuditNpk > 0)
                        Saved_PrePost(savedAuditNpk);
                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Returns the captioned lookups for a question, sorted by caption. When there are none,
        /// the question is removed from the page list, the lookup panel and dialog are hidden, and
        /// an empty list is returned.
        /// </summary>
        public IEnumerable<Lweb_audit_setup_lookup> GetPreQuestionLookup(int OriginNpkOfPreQuestion)
        {
            try
            {
                using (var db = new LocalDB())
                {
                    var _mslist = db.GetAllPrePostLookup().Where(p => p.question_link == OriginNpkOfPreQuestion && !string.IsNullOrWhiteSpace(p.caption)).ToList();
                    if (_mslist?.Count() > 0)
                        return _mslist.OrderBy(p => p.caption).ToList();

                    // Removes the page item whose OriginNpk matches, found by index in
                    // PageVm.Items.
                    PageVm.Items.RemoveAt(PageVm.Items.IndexOf(PageVm.Items.Where(p => p.OriginNpk == OriginNpkOfPreQuestion).FirstOrDefault()));
                    ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                    (ListViewFor_PreAndPost).IsVisible = true;
                    SPanelFor_Lookup.IsVisible = false;
                    CustomDialog.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                using (var db = new LocalDB())
                {
                    // The fallback path removes the matching question record read from the
                    // database and rebinds the list.
                    PageVm.Items.Remove(db.GetAllPrePostQuestions().Where(p => p.OriginNpk == OriginNpkOfPreQuestion).FirstOrDefault());
                    ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                }
            }
            return new List<Lweb_audit_setup_lookup>();
        }
        /// <summary>
        /// Goes to the summary when IsitPrePost is true, otherwise to the sections page.
        /// </summary>
        private void NavigateToSurveyLevelsPage()
        {
            try
            {
                if (IsitPrePost)
                    NavTo_Summery();
                else
                   NavTo_SectionsPage();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shows or hides the audit note popup. Showing fades the background to 0.8 and then the
        /// container to 1, 250 ms each and one after the other. Hiding runs the same fades in
        /// reverse before clearing the flag.
        /// </summary>
        private async Task AuditNoteAnimation(bool _IsOn)
        {
            if (_IsOn)
            {
                // Opacity is reset to 0 before the popup flag is set, so the popup always fades in
                // from invisible.
                GFor_AuditNoteBg.Opacity = 0;
                FrmFor_AuditNoteContainer.Opacity = 0;

                PageVm.IsAuditPopupOn = true;
                await (GFor_AuditNoteBg.FadeTo(0.8, 250, Easing.CubicInOut));
                await (FrmFor_AuditNoteContainer.FadeTo(1, 250, Easing.CubicInOut));

                if (PageVm.IsAuditNoteOn)
                {
                    // The editor is unfocused before it is focused, so focus is requested again
                    // even if the editor already had it.
                    EditorFor_AuditNote.Unfocus();
                    EditorFor_AuditNote.Focus();

                }
            }
            else
            {
                await (GFor_AuditNoteBg.FadeTo(0, 250, Easing.CubicInOut));
                await (FrmFor_AuditNoteContainer.FadeTo(0, 250, Easing.CubicInOut));
                PageVm.IsAuditPopupOn = false;
                EditorFor_AuditNote.Unfocus();
                // A short pause after hiding, before control returns to the awaiting caller.
                await Task.Delay(60);
            }

        }
        /// <summary>
        /// Filters the current question's lookups to captions that, once trimmed, start with
        /// searchText (case-insensitive in the current culture), sorted by caption. An empty
        /// searchText matches every non-null caption.
        /// </summary>
        private void SearchLookupsForText(string searchText)
        {
            using (var db = new LocalDB())
            {
                var lookups = db.GetAllPrePostLookup().Where(p => p.question_link == SelectedObj.OriginNpk && p.caption != null && p.caption.Trim().StartsWith(searchText, StringComparison.CurrentCultureIgnoreCase)).OrderBy(p => p.caption).ToList();
                if (lookups != null)
                    listViewFor_Lookup.ItemsSource = lookups.ToList();
            }
        }
        public IEnumerable<SSurvey_LevelMerged> GetExpanded_SurveyLevels()
        {
            using (var db = new LocalDB())
            {
                // Returns the survey levels of the current audit in Index order.
                var Survey_levels = db.GetAllSurvey_Levels().Where(p => p.AuditNpk == NavParams.AuditNpk).OrderBy(p => p.Index);

                return Survey_levels;
            }
        }


        /// <summary>
        /// Flips the selection of the tapped row, which is matched by npk, and keeps it at the same
        /// position. For rows A, B, C with B selected, tapping B deselects it and B stays at index
        /// 1.
        /// </summary>
        private void MethodFor_ListviewFor_MultiSelect_ItemSelected(SelectableData<Lweb_audit_setup_lookup> _selectedLookup)
        {
            try
            {
                if (_selectedLookup.Data.IsSelected)
                {
                    // FirstOrDefault runs the lambda only for the first row with that npk, so just
                    // one row is flipped.
                    var SelectedItem = ((List<SelectableData<Lweb_audit_setup_lookup>>)ListviewFor_MultiSelect.ItemsSource).Where(p => p.Data.npk == _selectedLookup.Data.npk).Select(p =>
                 {
                     p.Selected = false;
                     p.Data.IsSelected = false;
                     return p;
                 }).FirstOrDefault();
                    // The cast holds because both GetMultiListData and this method assign a List
                    // of SelectableData to ItemsSource.
                    var index = ((List<SelectableData<Lweb_audit_setup_lookup>>)ListviewFor_MultiSelect.ItemsSource).ToList().IndexOf(SelectedItem);
                    ((List<SelectableData<Lweb_audit_setup_lookup>>)ListviewFor_MultiSelect.ItemsSource).Remove(SelectedItem);
                    ((List<SelectableData<Lweb_audit_setup_lookup>>)ListviewFor_MultiSelect.ItemsSource).Insert(index, SelectedItem);
                    ListviewFor_MultiSelect.BindingContext = MultiSelectlist;
                    // A new list is assigned so the ListView redraws. It holds the same
                    // SelectableData objects, so MultiSelectlist also sees the flipped flags.
                    ListviewFor_MultiSelect.ItemsSource = ((List<SelectableData<Lweb_audit_setup_lookup>>)ListviewFor_MultiSelect.ItemsSource).ToList();

                }
                else
                {
                    var SelectedItem = ((List<SelectableData<Lweb_audit_setup_lookup>>)ListviewFor_MultiSelect.ItemsSource).Where(p => p.Data.npk == _selectedLookup.Data.npk).Select(p =>
                  {
                      p.Selected = true;
                      p.Data.IsSelected = true;
                      return p;
                  }).FirstOrDefault();
                    var index = ((List<SelectableData<Lweb_audit_setup_lookup>>)ListviewFor_MultiSelect.ItemsSource).ToList().IndexOf(SelectedItem);
                    ((List<SelectableData<Lweb_audit_setup_lookup>>)ListviewFor_MultiSelect.ItemsSource).Remove(SelectedItem);
                    ((List<SelectableData<Lweb_audit_setup_lookup>>)ListviewFor_MultiSelect.ItemsSource).Insert(index, SelectedItem);
                    ListviewFor_MultiSelect.BindingContext = MultiSelectlist;
                    ListviewFor_MultiSelect.ItemsSource = ((List<SelectableData<Lweb_audit_setup_lookup>>)ListviewFor_MultiSelect.ItemsSource).ToList();
                }
                // The buttons panel is shown while at least one row is selected.
                if (((List<SelectableData<Lweb_audit_setup_lookup>>)ListviewFor_MultiSelect.ItemsSource).ToList().Where(p => p.Selected == true)?.Count() > 0)
                    SPanelFor_Buttons.IsVisible = true;
                else
                    SPanelFor_Buttons.IsVisible = false;

                // Clearing SelectedItem lets the same row be tapped again to toggle it back.
                ListviewFor_MultiSelect.SelectedItem = null;
            }
            catch (Exception ex)
            {
                using (var flHelper = new FileHelper())
                {
                    flHelper.WriteText(ex.Message, "PreAndPostPage/MethodFor_ListviewFor_MultiSelect_ItemSelected");
                }
            }
        }

        public void GetPreQuestionsFor_IncompleteSavedAudit(int _auditNPK)
        {
        }
        /// <summary>
        /// Saves or updates one answer per answered pre/post question of the current audit under
        /// the given saved audit key. Exceptions are swallowed.
        /// </summary>
        public void Saved_PrePost(int NpkOfSavedAudit)
        {
            try
            {
                using (var db = new LocalDB())
                {
                    var _qlist = db.GetAllPrePostQuestions().Where(p => p.audit_link == NavParams.AuditNpk && !string.IsNullOrWhiteSpace(p.CAnswer)).ToList();
                    if (_qlist?.Count() > 0)
                    {
                        foreach (var item in _qlist)
                        {
                            // Rewrites CAnswer by question type before saving; types not listed
                            // keep their answer unchanged.
                            switch (item.type)
                            {
                                case 1:
                                    if (item.CAnswer == "Not Applicable")
                                        item.CAnswer = item.PhotoNames;
                                    break;
                                case 6:
                                    item.CAnswer = item.PhotoNames;
                                    break;
                                case 7:
                                    // The length check keeps Substring(5) in range. For example,
                                    // PhotoNames "12345abc" with PhotoNotes "n" gives "abc|n", and
                                    // a name of exactly 5 characters gives "|n".
                                    if (item.PhotoNames != null && item.PhotoNames != string.Empty && item.PhotoNames.Length >= 5)
                                        item.CAnswer = $"{item.PhotoNames.Substring(5)}|{item.PhotoNotes}";
                                    break;
                                case 8:
                                    item.CAnswer = item.PhotoNames ?? "";
                                    break;

                            }

                            // An existing saved row for the same audit and question is updated
                            // with only its answer text. Otherwise a full row, including photo
                            // fields and type, is inserted.
                            var savedAnswer = db.GetAllLSaved_PrePosts().Where(p => p.nlink == NpkOfSavedAudit && p.nquestion_link == item.OriginNpk).FirstOrDefault();
                            if (savedAnswer != null)//Update
                            {
                                savedAnswer.canswer = item.CAnswer;
                                db.UpdateSavedPrePostQuestion(savedAnswer);
                            }
                            else
                            {
                                //Save
                                db.AddLSaved_PrePosts(new LSaved_PrePost()
                                {
                                    nquestion_link = item.OriginNpk,
                                    nlink = NpkOfSavedAudit,
                                    canswer = item.CAnswer,
                                    CPhoto = item.CPhoto,
                                    PhotoNames = item.PhotoNames,
                                    PhotoNotes = item.PhotoNotes,
                                    type = item.type
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Records the chosen severity, highlights it and recalculates the risk once a likelihood
        /// is also chosen.
        /// </summary>
        private void Severity_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting SelectedItem below raises this event again with null, and that call
            // returns here.
            if (e.SelectedItem == null)
                return;
            SelectedSeverityObj = e.SelectedItem as LAudits_Risk_Severity;
            ((ListView)sender).SelectedItem = null;
            LblFor_TitleOfSeverity.Text = $"Selected Severity :[{SelectedSeverityObj.cDesc}]";

            // All severities are reset to grey first, so only the one marked below stays
            // highlighted. ToList forces the lambda to run.
            PageVm.SeverityList.Select(p => { p.IsSelected = false; p.Color = "#CCCCCC"; return p; }).ToList();
            if (SelectedLikelihoodObj != null)
                CalculateRiskMatrix(SelectedSeverityObj.nId, SelectedLikelihoodObj.nId);
            // The chosen severity is marked after the reset; FirstOrDefault runs the lambda for
            // the first row with that nId only.
            PageVm.SeverityList.Where(p => p.nId == SelectedSeverityObj.nId).Select(p => { p.IsSelected = true; p.Color = "#a3a3a3"; return p; }).FirstOrDefault();
            listViewFor_Severity.BindingContext = PageVm;
        }
    }
}
