/*
 * Copies flagged survey actions into saved-action records and builds the option list for a
 * multi-select question on the SurveyLevel1 page. Saved_Actions reads level 2 or level 3 action
 * rows from LocalDB. For each one it updates the matching LSaved_Actions row or adds a new one,
 * and it may reset the source row's timebase and type to their defaults. Delete_Saved_Actions
 * removes every saved action linked to one result. GetMultiListData fills MultiSelectlist from a
 * pipe-separated option string and the page's SelectedObj answer, then binds it to
 * ListviewFor_MultiSelect, whose selection handler either opens the Other popup or passes the item
 * on. Every method catches its own exceptions, and the database methods each open their own
 * LocalDB in a using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// The question whose stored answer GetMultiListData reads to pre-select options. It must
        /// be set before that call, since a null value throws there and the error is only logged.
        /// </summary>
        public SSurvey_LevelMerged SelectedObj;
        /// <summary>
        /// Rebuilt from scratch on each GetMultiListData call that has options, and used as both
        /// binding context and item source of the multi-select list view. A call with blank options
        /// leaves the previous list in place.
        /// </summary>
        List<SelectableData<Lweb_audit_setup_lookup>> MultiSelectlist;

        /// <summary>
        /// Runs as async void, so callers cannot await it or observe its exceptions, and failures
        /// surface only as an alert. NPKOfSavedResult becomes the nLink of every saved row and
        /// servey_Level picks which action table is read. _obj is converted to the NLINK of the
        /// action rows to copy. Passing _isCalledByReturnToLater as true keeps the source rows'
        /// current timebase and type instead of resetting them.
        /// </summary>
        public async void Saved_Actions(int NPKOfSavedResult, int servey_Level, object _obj, bool _isCalledByReturnToLater)
        {
            try
            {

                // One connection serves the whole copy; only the responsible-person lookup in the
                // insert branches opens a second LocalDB.
                using (var db = new LocalDB())
                {

                    // Levels other than 2 and 3 fall to default and do nothing.
                    switch (servey_Level)
                    {
                        case 2:

                            // Only actions colored "#FF0000" are copied. Convert.ToInt32 accepts a
                            // boxed int or a numeric string; a null _obj becomes 0, and anything
                            // unconvertible throws into the catch below.
                            List<LSURVEY_LEVEL2_ACTIONS> actions_Level2_Savedlist = db.GetAllSurvey_Level2_Actions()
                                .Where(p => p.Color == "#FF0000" && p.NLINK == Convert.ToInt32(_obj)).Select(p => p).ToList();
                            if (actions_Level2_Savedlist.Count() > 0)
                            {
                                foreach (var item in actions_Level2_Savedlist)
                                {
                                    // Looks for a saved copy of this action under the same result
                                    // and level. Saved rows flagged IsNew are never matched, so an
                                    // action whose only earlier copy is new gets another row added
                                    // instead of an update.
                                    LSaved_Actions a = db.GetAllLSaved_Actions().Where(p => p.OriginNpk == item.OriginNpk && p.nLink == NPKOfSavedResult && p.nActionLevel == 2 && p.IsNew != true).FirstOrDefault();

                                    if (a != null)
                                    {
                                        // nAction_Npk first takes the source key and is set to 0
                                        // just below when the action is new, so a new action
                                        // stores 0 there while OriginNpk still ties it to its
                                        // source row.
                                        a.nAction_Npk = item.OriginNpk;
                                        a.OriginNpk = item.OriginNpk;
                                        // Null or whitespace-only text fields are stored as empty
                                        // strings; dates, photos and scheduling fields are copied
                                        // as they are.
                                        a.cActionStatus = !string.IsNullOrWhiteSpace(item.cActionStatus) ? item.cActionStatus : "";

                                        if (item.IsNew == true)
                                        {
                                            a.nAction_Npk = 0;
                                        }
                                        a.IsNew = item.IsNew;
                                        a.nLink = NPKOfSavedResult;
                                        a.nActionLevel = servey_Level;
                                        a.cAction = !string.IsNullOrWhiteSpace(item.MACTION) ? item.MACTION : "";
                                        a.cNotes = !string.IsNullOrWhiteSpace(item.cNote) ? item.cNote : "";
                                        // On update the responsible value is the raw ActionBy
                                        // text; only the insert branch passes it through
                                        // GetSurvey_Action_Type_And_Email.
                                        a.cResponsible = !string.IsNullOrWhiteSpace(item.ActionBy) ? item.ActionBy : "";
                                        a.cDueBy = item.cDueDate;
                                        a.cDueDate = item.cDueDate;
                                        a.cPhoto = !string.IsNullOrWhiteSpace(item.CPhoto) ? item.CPhoto : "";
                                        a.PhotoNames = item.PhotoNames;
                                        a.PhotoNotes = item.PhotoNotes;
                                        a.Photo_Base64For_Img1 = item.Photo_Base64For_Img1;
                                        a.Photo_Base64For_Img2 = item.Photo_Base64For_Img2;
                                        a.Photo_Base64For_Img3 = item.Photo_Base64For_Img3;
                                        a.ChoosenDueDate = item.ChoosenDueDate;
                                        a.nFreq = item.nFreq;
                                        a.ntimebase = item.ntimebase;
                                        a.DefaultNtimebase = item.DefaultNtimebase;
                                        a.nType_id = item.nType_id;
                                        a.DefaultNType_id = item.DefaultNType_id;
                                        db.UpdateSaved_Action(a);
                                    }
                                    else
                                    {
                                        string ActionBy = !string.IsNullOrWhiteSpace(item.ActionBy) ? item.ActionBy : "";
                                        // The raw ActionBy text, empty if blank, is replaced by
                                        // whatever GetSurvey_Action_Type_And_Email returns for it
                                        // before the new row is built.
                                        ActionBy = new LocalDB().GetSurvey_Action_Type_And_Email(ActionBy);

                                        LSaved_Actions _Saved_Actions = new LSaved_Actions()
                                        {
                                            OriginNpk = item.OriginNpk,
                                            nAction_Npk = item.OriginNpk,
                                            cActionStatus = !string.IsNullOrWhiteSpace(item.cActionStatus) ? item.cActionStatus : "",
                                            IsNew = item.IsNew,
                                            nLink = NPKOfSavedResult,
                                            nActionLevel = servey_Level,
                                            cAction = !string.IsNullOrWhiteSpace(item.MACTION) ? item.MACTION : "",
                                            cNotes = !string.IsNullOrWhiteSpace(item.cNote) ? item.cNote : "",
                                            cResponsible = ActionBy,
                                            cDueBy = item.cDueDate,
                                            cDueDate = item.cDueDate,
                                            cPhoto = !string.IsNullOrWhiteSpace(item.CPhoto) ? item.CPhoto : "",
                                            PhotoNames = item.PhotoNames,
                                            PhotoNotes = item.PhotoNotes,
                                            Photo_Base64For_Img1 = item.Photo_Base64For_Img1,
                                            Photo_Base64For_Img2 = item.Photo_Base64For_Img2,
                                            Photo_Base64For_Img3 = item.Photo_Base64For_Img3,
                                            ChoosenDueDate = item.ChoosenDueDate,
                                            nFreq = item.nFreq,
                                            ntimebase = item.ntimebase,
                                            DefaultNtimebase = item.DefaultNtimebase,
                                            nType_id = item.nType_id,
                                            DefaultNType_id = item.DefaultNType_id

                                        };

                                        // Same rule as the update branch: a new action is stored
                                        // with nAction_Npk 0.
                                        if (_Saved_Actions.IsNew)
                                        {
                                            _Saved_Actions.nAction_Npk = 0;
                                        }

                                        db.AddLSaved_Action(_Saved_Actions);
                                    }

                                    // On a normal save the source row's working timebase and type
                                    // go back to their defaults and are written back. When called
                                    // by return-to-later they stay as the user left them.
                                    if (_isCalledByReturnToLater == false)
                                    {
                                        item.ntimebase = item.DefaultNtimebase;
                                        item.nType_id = item.DefaultNType_id;
                                        db.UpdateSurvey_Level2_Actions(item);
                                    }

                                }
                            }
                            break;

                        // Mirrors the level 2 case against the level 3 tables. Here the source
                        // timebase property is nTimeBase and the level is written as the constant
                        // 3.
                        case 3:

                            // Left as a deferred query, so Count and the foreach each enumerate
                            // the filtered results.
                            var survey_Level3_Actions = db.GetAllSurvey_Level3_Actions()
                               .Where(p => p.Color == "#FF0000" && p.NLINK == Convert.ToInt32(_obj)).Select(p => p);
                            if (survey_Level3_Actions.Count() > 0)
                            {
                                foreach (LSURVEY_LEVEL3_ACTIONS item in survey_Level3_Actions)
                                {
                                    // Same match rule as level 2, restricted to nActionLevel 3 and
                                    // skipping saved rows flagged IsNew.
                                    LSaved_Actions b = db.GetAllLSaved_Actions().Where(p => p.OriginNpk == item.OriginNpk && p.nLink == NPKOfSavedResult && p.nActionLevel == 3 && p.IsNew != true).FirstOrDefault();

                                    if (b != null)
                                    {
                                        b.nAction_Npk = item.OriginNpk;
                                        b.OriginNpk = item.OriginNpk;
                                        b.cActionStatus = !string.IsNullOrWhiteSpace(item.cActionStatus) ? item.cActionStatus : "";
                                        b.IsNew = item.IsNew;
                                        if (item.IsNew == true)
                                        {
                                            b.nAction_Npk = 0;
                                        }
                                        b.nLink = NPKOfSavedResult;
                                        b.nActionLevel = 3;
                                        b.cAction = !string.IsNullOrWhiteSpace(item.MACTION) ? item.MACTION : "";
                                        b.cNotes = !string.IsNullOrWhiteSpace(item.cNote) ? item.cNote : "";
                                        b.cPhoto = !string.IsNullOrWhiteSpace(item.CPhoto) ? item.CPhoto : "";
                                        // As in level 2, the update keeps the raw ActionBy text
                                        // while the insert below resolves it through
                                        // GetSurvey_Action_Type_And_Email.
                                        b.cResponsible = !string.IsNullOrWhiteSpace(item.ActionBy) ? item.ActionBy : "";
                                        b.cDueBy = item.cDueDate;
                                        b.cDueDate = item.cDueDate;
                                        b.PhotoNames = item.PhotoNames;
                                        b.PhotoNotes = item.PhotoNotes;
                                        b.Photo_Base64For_Img1 = item.Photo_Base64For_Img1;
                                        b.Photo_Base64For_Img2 = item.Photo_Base64For_Img2;
                                        b.Photo_Base64For_Img3 = item.Photo_Base64For_Img3;
                                        b.ChoosenDueDate = item.ChoosenDueDate;
                                        b.nFreq = item.nFreq;
                                        b.ntimebase = item.nTimeBase;
                                        b.DefaultNtimebase = item.DefaultNtimebase;
                                        b.nType_id = item.nType_id;
                                        b.DefaultNType_id = item.DefaultNType_id;
                                        db.UpdateSaved_Action(b);
                                    }
                                    else
                                    {
                                        string ActionBy = !string.IsNullOrWhiteSpace(item.ActionBy) ? item.ActionBy : "";
                                        ActionBy = new LocalDB().GetSurvey_Action_Type_And_Email(ActionBy);

                                        LSaved_Actions _Saved_Actions = new LSaved_Actions()
                                        {
                                            nAction_Npk = item.OriginNpk,
                                            OriginNpk = item.OriginNpk,
                                            nLink = NPKOfSavedResult,
                                            cActionStatus = !string.IsNullOrWhiteSpace(item.cActionStatus) ? item.cActionStatus : "",
                                            IsNew = item.IsNew,
                                            nActionLevel = 3,
                                            cAction = !string.IsNullOrWhiteSpace(item.MACTION) ? item.MACTION : "",
                                            cNotes = !string.IsNullOrWhiteSpace(item.cNote) ? item.cNote : "",
                                            cPhoto = !string.IsNullOrWhiteSpace(item.CPhoto) ? item.CPhoto : "",
                                            cResponsible = ActionBy,
                                            cDueBy = item.cDueDate,
                                            cDueDate = item.cDueDate,
                                            PhotoNames = item.PhotoNames,
                                            PhotoNotes = item.PhotoNotes,
                                            Photo_Base64For_Img1 = item.Photo_Base64For_Img1,
                                            Photo_Base64For_Img2 = item.Photo_Base64For_Img2,
                                            Photo_Base64For_Img3 = item.Photo_Base64For_Img3,
                                            ChoosenDueDate = item.ChoosenDueDate,
                                            nFreq = item.nFreq,
                                            ntimebase = item.nTimeBase,
                                            DefaultNtimebase = item.DefaultNtimebase,
                                            nType_id = item.nType_id,
                                            DefaultNType_id = item.DefaultNType_id
                                        };
                                        if (_Saved_Actions.IsNew)
                                        {
                                            _Saved_Actions.nAction_Npk = 0;
                                        }
                                        db.AddLSaved_Action(_Saved_Actions);
                                    }

                                    // Resets nTimeBase and nType_id to their defaults on a normal
                                    // save, as in level 2.
                                    if (_isCalledByReturnToLater == false)
                                    {
                                        item.nTimeBase = item.DefaultNtimebase;
                                        item.nType_id = item.DefaultNType_id;
                                        db.UpdateSurvey_Level3_Actions(item);
                                    }

                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception Ex)
            {
                // The loop stops at the failing action, and the exception message is shown in an
                // alert.
                await DisplayAlert("Fail!...", "While saving Saved_Action Error occurred and Description of the error is:" + Ex.Message, "OK");
            }
        }

        /// <summary>
        /// Deletes every saved action whose nLink equals the given result key, whatever its level.
        /// An empty match does nothing, and any exception is swallowed without notice.
        /// </summary>
        private void Delete_Saved_Actions(int _NpkOfSResult)
        {
            try
            {
                using (var db = new LocalDB())
                {
                    List<LSaved_Actions> Saved_Actionslist = db.GetAllLSaved_Actions().Where(p => p.nLink == _NpkOfSResult).ToList();
                    if (Saved_Actionslist.Count() > 0)
                    {
                        foreach (var item in Saved_Actionslist)
                        {
                            db.DeleteSpecificLSaved_Action(item);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Options come from _CurrentQ.cMultiSelectOptions split on '|', and selections from
        /// SelectedObj.CAnswer split on '-'. Example: options "Red|Other|Blue" with answer "Blue"
        /// gives Blue (selected), then Red, then Other last and unselected.
        /// </summary>
        private void GetMultiListData(SSurvey_LevelMerged _CurrentQ)
        {
            try
            {
                using (var db = new LocalDB())
                {
                    // A blank option string returns before MultiSelectlist is touched, so the list
                    // view keeps whatever it showed before.
                    if (string.IsNullOrWhiteSpace(_CurrentQ.cMultiSelectOptions))
                        return;

                    MultiSelectlist = new List<SelectableData<Lweb_audit_setup_lookup>>();
                    // The pipe is escaped because Regex.Split takes a pattern, and an unescaped
                    // "|" would match the empty string. Empty pieces, for example from a trailing
                    // pipe, still become options with an empty caption.
                    string[] Lweb_audit_setup_lookupOptions = Regex.Split(_CurrentQ.cMultiSelectOptions, "\\|");
                    foreach (var item in Lweb_audit_setup_lookupOptions)
                    {
                        // Each option gets a cloned lookup object tied to the question by NPK and
                        // OriginNPK, starting unselected. Only a caption exactly equal to "Other"
                        // is marked IsOther.
                        MultiSelectlist.Add(new SelectableData<Lweb_audit_setup_lookup>
                        {
                            Data = (new Lweb_audit_setup_lookup()
                            {
                                npk = _CurrentQ.NPK,
                                OriginNpk = _CurrentQ.OriginNPK,
                                question_link = _CurrentQ.OriginNPK,
                                IsSelected = false,
                                caption = item,
                                IsOther = item == "Other" ? true : false,
                                tupdate_dtime = DateTime.Now
                            }).Clone(),
                            Selected = false
                        });
                    }
                    // The first "Other" entry is pulled out so it escapes the answer matching and
                    // the alphabetical sort, then it is re-added last. Any further "Other"
                    // duplicates stay in the sorted list.
                    var OtherObj = MultiSelectlist.Where(p => p.Data.caption == "Other").FirstOrDefault();
                    if (OtherObj != null)
                        MultiSelectlist.RemoveAt(MultiSelectlist.IndexOf(OtherObj));

                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        // Hyphen is the separator between answer pieces; with no hyphen the whole
                        // answer is one piece.
                        string[] list = Regex.Split(SelectedObj.CAnswer, "\\-");
                        if (list != null)
                        {
                            foreach (var Option in list)
                            {
                                // Select is used only for its side effects, and ToList is what
                                // forces it to run. Each answer piece marks every option whose
                                // caption equals it exactly.
                                MultiSelectlist.Where(p => p.Data.caption == Option).Select(p =>
                                {
                                    p.Selected = true;
                                    p.Data.IsSelected = true;
                                    return p;
                                }).ToList();


                            }
                        }
                        // The save button is shown whenever an earlier answer exists, even if no
                        // piece matched an option.
                        BtnFor_CustomDialog_Save.IsVisible = true;
                    }
                    // Sorting replaces the list with a new one ordered by caption using the
                    // default string comparer.
                    MultiSelectlist = MultiSelectlist.OrderBy(p => p.Data.caption).ToList();

                    if (OtherObj != null)
                        MultiSelectlist.Add(OtherObj);

                    // Both the binding context and the item source point at the final list, the
                    // same object stored in MultiSelectlist.
                    ListviewFor_MultiSelect.BindingContext = MultiSelectlist;
                    ListviewFor_MultiSelect.ItemsSource = MultiSelectlist;

                }
            }
            catch (Exception Ex)
            {
                // Errors are written through FileHelper with the method path as a tag and are not
                // shown to the user.
                using (var fileHelper = new FileHelper())
                {
                    fileHelper.WriteText(Ex.Message, "Survey_Level1/GetMultiListData");
                }
            }
        }

        /// <summary>
        /// Routes a tap on the multi-select list. The Other entry opens the popup for typing a
        /// custom value; any other entry goes to MethodFor_ListviewFor_MultiSelect_ItemSelected.
        /// </summary>
        private void ListviewFor_MultiSelect_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // The event also fires with a null item when the selection is cleared; that case
                // is ignored.
                if (e.SelectedItem == null)
                    return;

                // If the item is not a SelectableData of this type, the cast gives null and the
                // next line throws into the logging catch.
                var TappedObj = e.SelectedItem as SelectableData<Lweb_audit_setup_lookup>;

                if (TappedObj.Data.IsOther == true)
                {
                    // Shows the background layer and the Other grid, and clears any text left from
                    // a previous use.
                    GFor_PopupForOtherBg.IsVisible = true;
                    GFor_Other.IsVisible = true;
                    TbxFor_Other.Text = "";
                    // KeyboardFlags.None enables none of capitalization, spellcheck or suggestions
                    // for the custom value.
                    TbxFor_Other.Keyboard = Keyboard.Create(KeyboardFlags.None);
                    // The popup grid is bound to the tapped entry itself, the same object held in
                    // MultiSelectlist.
                    GFor_Other.BindingContext = TappedObj;
                    BtnFor_PopUpForOther_Continue.BindingContext = "ListviewFor_MultiSelect";
                    BtnFor_PopUpForOther_Abandon.BindingContext = "ListviewFor_MultiSelect";
                    // Button images come from resources embedded in this page's assembly. The
                    // stream factory runs when each image is loaded, not at this line.
                    BtnFor_PopUpForOther_Abandon.Source = ImageSource.FromStream(() => Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("QuaveVan.Asset.ImgFor_PopUpAbandon.png"));
                    BtnFor_PopUpForOther_Continue.Source = ImageSource.FromStream(() => Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("QuaveVan.Asset.ImgFor_PopUpComplete.png"));
                }
                else
                {
                    MethodFor_ListviewFor_MultiSelect_ItemSelected(TappedObj);
                }
            }
            catch (Exception Ex)
            {
                using (var fileHelper = new FileHelper())
                {
                    fileHelper.WriteText(Ex.Message, "Survey_Level1/ListviewFor_MultiSelect_ItemSelected");
                }
            }
        }
    }
}
