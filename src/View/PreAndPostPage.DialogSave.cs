/*
 * Saves the answer typed or picked in the page's custom dialog for the currently selected pre/post
 * question, then checks whether every required question has an answer. SelectedObj must already
 * point at the question being answered, since its type picks the input control and its OriginNpk
 * finds the row in PageVm.Items. The matching row gets the answer text and the colour "#a9d668",
 * is written to LocalDB and is shown again in the list. The picker and search handlers below fill
 * the shared SelectedTime field and pass search text on between saves.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using QuaveVan.Web;
using Xamarin.Essentials;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using QuaveVan.Custom_Renderer;
using Plugin.Connectivity;

namespace QuaveVan.View
{
    public partial class PreAndPostPage : ContentPage
    {
        /// <summary>
        /// Handles the dialog's Save tap. The answer always goes first into the in-memory
        /// PageVm.Items row and then into LocalDB, so the list and the stored question stay in
        /// step.
        /// </summary>
        public void BtnFor_CustomDialog_Save_Clicked(object sender, EventArgs e)
        {
            // The button panel is hidden on every save, including ones where nothing is stored.
            SPanelFor_Buttons.IsVisible = false;

            // The type codes handled are 0 text, 1 date, 2 single lookup, 3 notepad, 4 time, 6
            // multi-select and 9 responsible person. Any other code changes no row and falls
            // through to the completion check and dialog close below.
            switch (SelectedObj.type)
            {
                //textbox
                case 0:
                    if (!string.IsNullOrWhiteSpace(EntryFor_TextEntry.Text))
                    {
                        // Select is lazy and FirstOrDefault stops at the first match, so the
                        // lambda's colour and answer changes reach only the first row with this
                        // OriginNpk.
                        var itemToReplace = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk)
                                                    .Select(p =>
                                                    {
                                                        p.color = "#a9d668";
                                                        p.CAnswer = EntryFor_TextEntry.Text;
                                                        return p;
                                                    }).FirstOrDefault();

                        // Removing the row and inserting the same object back at its old index
                        // keeps the order of the list while making the list drop and re-add that
                        // row, so its new colour and answer are drawn.
                        int index = PageVm.Items.IndexOf(itemToReplace);
                        PageVm.Items.Remove(itemToReplace);
                        PageVm.Items.Insert(index, itemToReplace);
                        // A new LocalDB is opened and disposed for this one write, after the
                        // in-memory row already holds the answer.
                        using (var db = new LocalDB())
                            db.UpdatePrePostQuestion(itemToReplace);

                        // The same collection is assigned as the list's source again after the
                        // change.
                        ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                        SPanelFor_TextEntry.IsVisible = false;
                        // The entry is cleared so the next text question opens with an empty box.
                        EntryFor_TextEntry.Text = "";
                    }

                    // With blank text nothing is saved, but the dialog is still closed.
                    CustomDialog.IsVisible = false;
                    break;

                //datepicker
                case 1:

                    // SelectedDateTime holds the picked date as text. When it is null, the else
                    // branch stores the current date instead.
                    if (SelectedDateTime != null)
                    {
                        var itemToReplace = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk)
                                                    .Select(p =>
                                                    {
                                                        p.color = "#a9d668";
                                                        p.CAnswer = SelectedDateTime;
                                                        return p;
                                                    }).FirstOrDefault();

                        int index = PageVm.Items.IndexOf(itemToReplace);
                        PageVm.Items.Remove(itemToReplace);
                        PageVm.Items.Insert(index, itemToReplace);
                        using (var db = new LocalDB())
                            db.UpdatePrePostQuestion(itemToReplace);

                        ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                        SPanelFor_DateTime.IsVisible = false;
                    }
                    else
                    {
                        var itemToReplace = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk)
                                                    .Select(p =>
                                                    {
                                                        p.color = "#a9d668";
                                                        // The fallback answer is the current local date in
                                                        // day/month/year form with a four-digit year.
                                                        p.CAnswer = System.DateTime.Now.ToString("dd/MM/yyyy");
                                                        return p;
                                                    }).FirstOrDefault();

                        int index = PageVm.Items.IndexOf(itemToReplace);
                        PageVm.Items.Remove(itemToReplace);
                        PageVm.Items.Insert(index, itemToReplace);
                        using (var db = new LocalDB())
                            db.UpdatePrePostQuestion(itemToReplace);

                        ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                        SPanelFor_DateTime.IsVisible = false;
                        // SelectedDateTime keeps that same string, so a later date save that runs
                        // before any new pick goes through the non-null branch and stores it
                        // again.
                        SelectedDateTime = System.DateTime.Now.ToString("dd/MM/yyyy");
                    }
                    CustomDialog.IsVisible = false;
                    break;

                //select
                case 2:
                    // The type test fails both when nothing is selected and when the selected item
                    // is not a lookup. In either case no answer is stored.
                    if (listViewFor_Lookup.SelectedItem is Lweb_audit_setup_lookup)
                    {
                        var itemToReplace = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk)
                                                    .Select(p =>
                                                    {
                                                        p.color = "#a9d668";
                                                        // Only the caption of the chosen lookup becomes the
                                                        // answer.
                                                        p.CAnswer = (listViewFor_Lookup.SelectedItem as Lweb_audit_setup_lookup).caption;
                                                        return p;
                                                    }).FirstOrDefault();

                        int index = PageVm.Items.IndexOf(itemToReplace);
                        PageVm.Items.Remove(itemToReplace);
                        PageVm.Items.Insert(index, itemToReplace);
                        using (var db = new LocalDB())
                            db.UpdatePrePostQuestion(itemToReplace);

                        ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                        SPanelFor_Lookup.IsVisible = false;
                        // The selection is cleared so the same lookup is not already chosen when
                        // the list opens for the next question.
                        listViewFor_Lookup.SelectedItem = null;
                    }

                    CustomDialog.IsVisible = false;
                    break;

                //notepad
                case 3:
                    // Notepad answers follow the text case but read the multi-line editor.
                    if (!string.IsNullOrWhiteSpace(EntryFor_NotePad.Text))
                    {
                        var itemToReplace = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk)
                                                    .Select(p =>
                                                    {
                                                        p.color = "#a9d668";
                                                        p.CAnswer = EntryFor_NotePad.Text;
                                                        return p;
                                                    }).FirstOrDefault();

                        int index = PageVm.Items.IndexOf(itemToReplace);
                        PageVm.Items.Remove(itemToReplace);
                        PageVm.Items.Insert(index, itemToReplace);
                        using (var db = new LocalDB())
                            db.UpdatePrePostQuestion(itemToReplace);

                        ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                        SPanelFor_NotePad.IsVisible = false;
                        EntryFor_NotePad.Text = "";
                    }

                    CustomDialog.IsVisible = false;
                    break;

                //timepicker
                case 4:
                    // SelectedTime is filled by TPickerFor_PreQuestion_PropertyChanged as a
                    // TimeSpan string, for example 14:30 becomes "14:30:00".
                    if (SelectedTime != null)
                    {
                        var itemToReplace = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk)
                                                    .Select(p =>
                                                    {
                                                        p.color = "#a9d668";
                                                        p.CAnswer = SelectedTime;
                                                        return p;
                                                    }).FirstOrDefault();

                        int index = PageVm.Items.IndexOf(itemToReplace);
                        PageVm.Items.Remove(itemToReplace);
                        PageVm.Items.Insert(index, itemToReplace);
                        using (var db = new LocalDB())
                            db.UpdatePrePostQuestion(itemToReplace);

                        ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                        SPanelFor_TimePicker.IsVisible = false;
                    }
                    else
                    {
                        var itemToReplace = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk)
                                                    .Select(p =>
                                                    {
                                                        p.color = "#a9d668";
                                                        // The default DateTime is midnight, and adding zero
                                                        // hours and minutes leaves it there, so the fallback
                                                        // answer is "00:00", without seconds, unlike picked
                                                        // times.
                                                        p.CAnswer = new DateTime().AddHours(0).AddMinutes(0).ToString("HH:mm");
                                                        return p;
                                                    }).FirstOrDefault();

                        int index = PageVm.Items.IndexOf(itemToReplace);
                        PageVm.Items.Remove(itemToReplace);
                        PageVm.Items.Insert(index, itemToReplace);
                        using (var db = new LocalDB())
                            db.UpdatePrePostQuestion(itemToReplace);

                        ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                        SPanelFor_TimePicker.IsVisible = false;
                        // SelectedTime is set to "00:00", so the next time save without a pick
                        // takes the non-null branch.
                        SelectedTime = new DateTime().AddHours(0).AddMinutes(0).ToString("HH:mm");
                    }
                    CustomDialog.IsVisible = false;
                    break;

                //multi select
                case 6:
                    // The save goes ahead only if at least one row of the multi-select list is
                    // ticked.
                    if (ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>().Where(p => p.Selected).Any())
                    {
                        using (var db = new LocalDB())
                        {
                            // Every stored lookup of the shown list flagged IsSelected is cleared
                            // first, so only this save's choices stay selected.
                            var Shown = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>().Select(p => p.Data).ToList();
                            // Stored lookups are matched to the shown rows on both npk and
                            // OriginNpk. A lookup whose npk matches a shown row but whose
                            // OriginNpk differs is left untouched.
                            var previouslySelected = db.GetAllPrePostLookup()
                                              .Where(p => p.IsSelected && Shown.Any(s => s.npk == p.npk && s.OriginNpk == p.OriginNpk)).ToList();

                            if (previouslySelected.Count() > 0)
                            {
                                foreach (var d in previouslySelected)
                                {
                                    d.IsSelected = false;
                                    db.UpdatePrePostLookup(d);
                                }
                            }

                            // The ticked rows are read from the list itself, not from the
                            // database.
                            var selectedRows = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>().Where(p => p.Selected).ToList();

                            // Captions are joined with a pipe, for example ticked "A" and "C" give
                            // "A|C".
                            string selectedCaptions = string.Join("|", ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>().Where(p => p.Selected).Select(p => p.Data.caption).ToList());

                            var itemToReplace = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk)
                                               .Select(p =>
                                               {
                                                   p.color = "#a9d668";
                                                   // The joined captions are stored in PhotoNames, and
                                                   // CAnswer shows only a count, for example three
                                                   // ticked rows give "3, Selected".
                                                   p.PhotoNames = selectedCaptions;
                                                   p.CAnswer = selectedRows.Count().ToString() + ", Selected";
                                                   return p;
                                               }).FirstOrDefault();

                            int index = PageVm.Items.IndexOf(itemToReplace);
                            PageVm.Items.Remove(itemToReplace);
                            PageVm.Items.Insert(index, itemToReplace);
                            // This write uses the db opened above, so the question and its lookups
                            // are saved through one connection.
                            db.UpdatePrePostQuestion(itemToReplace);

                            foreach (var item in selectedRows)
                            {
                                // A fresh lookup object is built with the listed fields copied and
                                // IsSelected set to true. Any field not listed here is written
                                // with its default value.
                                db.UpdatePrePostLookup(new Lweb_audit_setup_lookup
                                {
                                    npk = item.Data.npk,
                                    caption = item.Data.caption,
                                    OriginNpk = item.Data.OriginNpk,
                                    question_link = item.Data.question_link,
                                    lon = item.Data.lon,
                                    tupdate_dtime = item.Data.tupdate_dtime,
                                    IsSelected = true
                                });
                            }
                        }

                        ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                        // Unlike the other cases, the answer control hidden here is the
                        // multi-select list itself.
                        ListviewFor_MultiSelect.IsVisible = false;
                        CustomDialog.IsVisible = false;
                    }
                    else
                    {
                        // Nothing is stored in this branch. The button panel is already hidden,
                        // and the dialog is closed by the common step after the switch.
                        DisplayAlert("", "Please select and tap on save button", "OK");
                    }
                    break;

                //responsiblePerson
                case 9:

                    // Both name and role must be non-blank. If either is blank, nothing is saved
                    // and the dialog still closes.
                    if (!string.IsNullOrWhiteSpace(EntryFor_FullName.Text) && !string.IsNullOrWhiteSpace(EntryFor_Role.Text))
                    {
                        var itemToReplace = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk)
                                                    .Select(p =>
                                                    {
                                                        p.color = "#a9d668";
                                                        // Trailing spaces are trimmed from each part before
                                                        // joining, so a name of "A  " and a role of "B" give
                                                        // "A - B".
                                                        p.CAnswer = EntryFor_FullName.Text.TrimEnd() + " - " + EntryFor_Role.Text.TrimEnd();
                                                        return p;
                                                    }).FirstOrDefault();

                        int index = PageVm.Items.IndexOf(itemToReplace);
                        PageVm.Items.Remove(itemToReplace);
                        PageVm.Items.Insert(index, itemToReplace);
                        using (var db = new LocalDB())
                            db.UpdatePrePostQuestion(itemToReplace);

                        ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                        SPnlFor_ResponsiblePerson.IsVisible = false;
                        EntryFor_FullName.Text = "";
                        EntryFor_Role.Text = "";
                    }

                    CustomDialog.IsVisible = false;
                    break;
            }

            // Outside pre/post mode, only rows with mode 0 that are still coloured "Red" count as
            // open. A saved row carries "#a9d668", so it stops counting.
            if (!IsitPrePost)
            {
                // The comparison is an exact string match on "Red". The button is only ever shown
                // here and never hidden again by this method.
                if (PageVm.Items.Where(p => p.color == "Red" && p.mode == 0).Count() <= 0)
                    BtnFor_AllComplated.IsVisible = true;
            }

            // In pre/post mode, every row still coloured "Red" counts as open, whatever its mode.
            if (IsitPrePost)
            {
                if (PageVm.Items.Where(p => p.color == "Red").Count() <= 0)
                    BtnFor_AllComplated.IsVisible = true;
            }

            // The dialog is hidden on every path, including the multi-select alert and type codes
            // with no case.
            CustomDialog.IsVisible = false;
            // The subtitle is cleared on every path as well.
            LblFor_SubTitle.Text = "";
        }

        /// <summary>
        /// Keeps SelectedTime in step with the time picker so the time case can read it without
        /// asking the picker itself.
        /// </summary>
        void TPickerFor_PreQuestion_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes on the picker, such as layout or focus, are ignored.
            if (e.PropertyName == "Time")
            {
                // TimeSpan.ToString gives hours, minutes and seconds, so this stored form carries
                // seconds while the "00:00" fallback does not.
                SelectedTime = TPickerFor_PreQuestion.Time.ToString();
            }
        }

        /// <summary>
        /// Passes the new search text to SearchLookupsForText on every change to the box, including
        /// when the text becomes empty.
        /// </summary>
        void EntryFor_SearchLookup_TextChanced(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            SearchLookupsForText(e.NewTextValue);
        }
    }
}
