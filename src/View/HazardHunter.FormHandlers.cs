/*
 * Handles the events of the hazard report page: picking focus, priority and responsible entries
 * from local lists, editing up to three photo notes, marking an action as completed, and saving
 * the report to the local database. The text of BtnFor_Abandon doubles as state: "Finish" means
 * the form is untouched and "Abandon" means something was entered, and the picker handlers and the
 * note entry switch it. Captions loaded by GetContentsByAudit are kept in the Def fields so
 * ClearForm can restore the buttons after a save. Save checks the required fields, writes an
 * LHazardHunter row, then queues a progress popup and a form reset, and outside an "i" session
 * also returns to MainPage.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Settings;
using SignaturePad.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class HazardHunter : ContentPage
    {
        /// <summary>
        /// Runs only when App.DeviceType is true; it shows the zoom image again and pushes the slot
        /// 3 editor back to the end of its layout once it loses focus.
        /// </summary>
        private void EditorFor_Img3Note_Unfocused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType == true)
            {
                ImgToZoom.IsVisible = true;
                EditorFor_Img3Note.VerticalOptions = LayoutOptions.EndAndExpand;
            }
        }
        /// <summary>
        /// Merges pipe-separated photo notes into _photoNotes, keyed by the slot tags {-1-}, {-2-}
        /// and {-3-}. An incoming tagged entry replaces the stored entry with the same tag, or is
        /// appended when none exists, so calling this once per slot builds one string holding all
        /// three notes.
        /// </summary>
        public void ProcessFor_PhotoNotes(string PaternetPictureNote)
        {
            // The pattern is an escaped pipe, so this is a plain split on "|"; a string with no
            // pipe yields a single element.
            string[] _pictureNotes = Regex.Split(PaternetPictureNote, @"\|");


            // With nothing stored yet, the incoming string is taken as it is (else branch),
            // untagged pieces included.
            if (!string.IsNullOrWhiteSpace(_photoNotes))
            {

                // The stored string is copied into a mutable list so single entries can be
                // replaced by index before rejoining.
                string[] _getPicNote = Regex.Split(_photoNotes, @"\|");
                List<string> LstPcNte = new List<string>();
                LstPcNte.Clear();
                foreach (var _item in _getPicNote)
                {
                    LstPcNte.Add(_item);
                }


                // Only entries starting with a slot tag are handled. Untagged pieces of the
                // incoming string are ignored here.
                foreach (string _item in _pictureNotes)
                {
                    if (_item.StartsWith("{-1-}"))
                    {
                        // FirstOrDefault picks the first stored entry with this tag; if the tag
                        // appears twice, only that first one is replaced, and IndexOf finds the
                        // same first occurrence by value.
                        string _pic_1_txt = LstPcNte.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(_pic_1_txt))
                        {
                            // Only the tagged entry for this slot is swapped in the list, which is
                            // then rejoined. For example, with "{-1-}a|{-2-}b" and incoming
                            // "{-1-}x", the result is "{-1-}x|{-2-}b".
                            LstPcNte[LstPcNte.IndexOf(_pic_1_txt)] = _item;
                            _photoNotes = string.Join("|", LstPcNte.ToArray());
                        }
                        else
                        {
                            // No stored note exists for this slot, so only the incoming entry is
                            // appended and the list is rejoined.
                            LstPcNte.Add(_item);
                            _photoNotes = string.Join("|", LstPcNte.ToArray());
                        }
                    }
                    else if (_item.StartsWith("{-2-}"))
                    {
                        // Same replace-or-append step as slot 1, for the {-2-} tag.
                        string _pic_2_txt = LstPcNte.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(_pic_2_txt))
                        {
                            LstPcNte[LstPcNte.IndexOf(_pic_2_txt)] = _item;
                            _photoNotes = string.Join("|", LstPcNte.ToArray());
                        }
                        else
                        {
                            LstPcNte.Add(_item);
                            _photoNotes = string.Join("|", LstPcNte.ToArray());
                        }
                    }
                    else if (_item.StartsWith("{-3-}"))
                    {
                        string _pic_3_txt = LstPcNte.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(_pic_3_txt))
                        {
                            LstPcNte[LstPcNte.IndexOf(_pic_3_txt)] = _item;
                            _photoNotes = string.Join("|", LstPcNte.ToArray());
                        }
                        else
                        {
                            // For example, stored "{-1-}a" plus incoming "{-3-}z" gives
                            // "{-1-}a|{-3-}z".
                            LstPcNte.Add(_item);
                            _photoNotes = string.Join("|", LstPcNte.ToArray());
                        }
                    }
                }
            }
            else
            {
                _photoNotes = PaternetPictureNote;
            }
        }
        /// <summary>
        /// Opens the photo panel for slot 1: the zoom image is cleared before SourceToSource, given
        /// slot number 1, fills it, and only the slot 1 note editor is shown. The slot 2 and 3
        /// handlers below do the same with their own image, titles and editor.
        /// </summary>
        private void BtnFor_Photo1Note_Clicked(object sender, EventArgs e)
        {
            ImgToZoom.Source = null;

            SourceToSource(Img1, ImgToZoom, 1);

            LblFor_ImageProcessTitle.Text = "Photo Note 1";
            LblFor_ImageToDrawTitle.Text = "Photo 1";
            EditorFor_Img1Note.IsVisible = true;
            EditorFor_Img2Note.IsVisible = false;
            EditorFor_Img3Note.IsVisible = false;
            SPnlFor_ImageProcess.IsVisible = true;
        }

        private void BtnFor_Photo2Note_Clicked(object sender, EventArgs e)
        {
            ImgToZoom.Source = null;

            SourceToSource(Img2, ImgToZoom, 2);

            LblFor_ImageProcessTitle.Text = "Photo Note 2";
            LblFor_ImageToDrawTitle.Text = "Photo 2";
            EditorFor_Img2Note.IsVisible = true;
            EditorFor_Img3Note.IsVisible = false;
            EditorFor_Img1Note.IsVisible = false;
            SPnlFor_ImageProcess.IsVisible = true;
        }

        private void BtnFor_Photo3Note_Clicked(object sender, EventArgs e)
        {
            ImgToZoom.Source = null;

            SourceToSource(Img3, ImgToZoom, 3);

            LblFor_ImageProcessTitle.Text = "Photo Note 3";
            LblFor_ImageToDrawTitle.Text = "Photo 3";
            EditorFor_Img3Note.IsVisible = true;
            EditorFor_Img2Note.IsVisible = false;
            EditorFor_Img1Note.IsVisible = false;
            SPnlFor_ImageProcess.IsVisible = true;
        }

        /// <summary>
        /// Fills the priority list for the current audit, then opens it only when it holds at least
        /// one LSURVEY_ACTION_TIMES. If the list was never filled, ItemsSource is null, OfType
        /// throws, and the empty catch leaves the list closed with no further message;
        /// GetSurveyActionTimesList has already shown its own alert when its result was empty.
        /// </summary>
        private void BtnFor_Priority_Clicked(object sender, EventArgs Args)
        {
            try
            {
                GetSurveyActionTimesList(NavParams.AuditNpk);


                if (ListViewFor_Priority.ItemsSource.OfType<LSURVEY_ACTION_TIMES>().Count() > 0)
                {
                    GFor_PriorityListView.IsVisible = true;
                }
                else
                {
                    DisplayAlert("Responsible", "Sorry But Responsible List is Empty", "Ok");
                }
            }
            catch (Exception)
            {}
        }
        /// <summary>
        /// With responsible entries stored for the audit, shows the list with its search bar;
        /// otherwise opens a free-text popup whose Continue button writes the typed value onto
        /// BtnFor_Responsible.
        /// </summary>
        private void BtnFor_Responsible_Clicked(object sender, EventArgs Args)
        {

            if (GetSurveyActionTypesList(NavParams.AuditNpk) == true)
            {
                SearchBar.Focus();
                SearchBar.IsVisible = true;
                GFor_ResponsibleListView.IsVisible = true;
            }
            else
            {
                // Opacity is reset to 0 before each fade so the background and popup fade in from
                // transparent over 500 ms; the fades are started without awaiting, so IsVisible is
                // set at once and the animation runs on the visible views.
                GFor_PopupBg.Opacity = 0;
                GFor_PopupBg.FadeTo(0.8, 500, Easing.CubicIn);
                GFor_PopupBg.IsVisible = true;

                GFor_PopUp.Opacity = 0;
                GFor_PopUp.FadeTo(1, 500, Easing.CubicIn);
                GFor_PopUp.IsVisible = true;
            }


        }
        /// <summary>
        /// The list is emptied first; SearchResponsibleForText then sets it again from the new
        /// text.
        /// </summary>
        private void OnSearchBarTextChanged(object sender, TextChangedEventArgs args)
        {
            this.ListViewFor_Responsible.ItemsSource = null;

            string _SrchText = args.NewTextValue;
            SearchResponsibleForText(_SrchText);
        }
        private void OnSearchBarButtonPressed(object sender, EventArgs args)
        {
            string _SrchText = SearchBar.Text;
            SearchResponsibleForText(_SrchText);
        }
        /// <summary>
        /// Reloads action types for the current audit whose trimmed CDESC starts with searchText,
        /// ignoring case under the current culture, sorted by CDESC. For example, "el" matches "
        /// Electrical" after trimming. An empty searchText matches every entry, so clearing the
        /// search bar restores the whole list.
        /// </summary>
        private void SearchResponsibleForText(string searchText)
        {
            using (LocalDB dB = new LocalDB())
            {

                List<LSURVEY_ACTION_TYPES> astList = dB.GetAllSurvey_Action_Types().Where(p => p.NLINK == NavParams.AuditNpk && p.CDESC.Trim().StartsWith(searchText, StringComparison.CurrentCultureIgnoreCase)).OrderBy(p => p.CDESC).ToList();

                if (astList != null)
                {
                    this.ListViewFor_Responsible.ItemsSource = astList.ToList();
                }


            }
        }

        private void BtnFor_GoBack_Clicked(object sender, EventArgs Args)
        {
        }
        /// <summary>
        /// Save is offered only when the note already has non-blank text as the entry gains focus;
        /// the border colour marks the note as filled.
        /// </summary>
        private void EntryFor_CNote_Focused(object sender, FocusEventArgs Args)
        {
            if (!string.IsNullOrWhiteSpace(EntryFor_CNote.Text) && EntryFor_CNote.Text.Length > 0)
            {
                FrameFor_Note.BorderColor = Color.FromHex("#B899A3");
                BtnFor_Save.IsVisible = true;
            }
            else
            {
                BtnFor_Save.IsVisible = false;
            }

        }
        /// <summary>
        /// Sets the icon to a font glyph and opens the completion panel. That glyph is a different
        /// string from "✔", so the save stores lCompleted as false until
        /// BtnFor_ActionComplateSave_Clicked writes "✔".
        /// </summary>
        private void LblFor_CheckBoxIconTapped(object sender, EventArgs Args)
        {
            LblFor_CheckBoxIcon.Text = "\uf00c";
            GridFor_ActionComplate.IsVisible = true;
        }
        /// <summary>
        /// Keeps the Save button and the Abandon label in step with the note: non-blank text shows
        /// Save and marks the form as changed ("Abandon"); blank or whitespace-only text hides Save
        /// and labels the button "Finish".
        /// </summary>
        private void EntryFor_CNote_TextChanged(object sender, TextChangedEventArgs Args)
        {
            if (!string.IsNullOrWhiteSpace(EntryFor_CNote.Text) && EntryFor_CNote.Text.Length > 0)
            {
                FrameFor_Note.BorderColor = Color.FromHex("#B899A3");
                BtnFor_Save.IsVisible = true;
                BtnFor_Abandon.Text = "Abandon";
            }
            else
            {
                BtnFor_Save.IsVisible = false;
                BtnFor_Abandon.Text = "Finish";
            }
        }

        /// <summary>
        /// Mirrors the connectivity plugin's event into App.IsConnected, the same flag
        /// CheckRemoteConnection sets when the page appears.
        /// </summary>
        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (!e.IsConnected)
            {
                App.IsConnected = false;
            }
            else
            {
                App.IsConnected = true;
            }
        }
        /// <summary>
        /// Returning true tells Xamarin.Forms the back press is handled, so the hardware back
        /// button does not pop this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;
        }
       
        
        /// <summary>
        /// Resetting SelectedItem below raises this event again with null, so the early return
        /// stops that second call from doing anything; the reset also lets the same item be picked
        /// again later.
        /// </summary>
        private void ListViewFor_Focus_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            // Selected_SL1 is what the save reads for Focus; the button also gets it as its
            // BindingContext.
            Selected_SL1 = e.SelectedItem as SSurvey_LevelMerged;

            BtnFor_Focus.BorderColor = Color.FromHex("#82e182");
            BtnFor_Focus.Text = Selected_SL1.CDESC.TrimEnd();
            BtnFor_Focus.BindingContext = Selected_SL1;
            GFor_FocusListView.IsVisible = false;
            ListViewFor_Focus.SelectedItem = null;

            if(BtnFor_Abandon.Text == "Finish")
            { 
                BtnFor_Abandon.Text = "Abandon"; 
            }

        }
        /// <summary>
        /// Shows the chosen priority on the button and closes the list. Save treats the button text
        /// as the priority, so it must differ from the caption to count as chosen.
        /// </summary>
        private void ListViewFor_Priority_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem == null)
                {
                    return;
                }
                LSURVEY_ACTION_TIMES _SelectedItem = e.SelectedItem as LSURVEY_ACTION_TIMES;
                BtnFor_Priority.Text = _SelectedItem.CDESC.TrimEnd();
                BtnFor_Priority.BorderColor = Color.FromHex("#82e182");
                GFor_PriorityListView.IsVisible = false;
                ListViewFor_Priority.SelectedItem = null;

                if (BtnFor_Abandon.Text == "Finish")
                { 
                    BtnFor_Abandon.Text = "Abandon"; 
                }
            }
            catch (Exception)
            {}
        }
        /// <summary>
        /// Shows the chosen responsible entry on the button, closes the list, then hides and
        /// empties the search bar; when the bar held text, emptying it raises
        /// OnSearchBarTextChanged, which reloads the full list for the next opening.
        /// </summary>
        private void ListViewFor_Responsible_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }
            BtnFor_Responsible.BorderColor = Color.FromHex("#82e182");
            LSURVEY_ACTION_TYPES _SelectedItem = e.SelectedItem as LSURVEY_ACTION_TYPES;
            BtnFor_Responsible.Text  = _SelectedItem.CDESC.TrimEnd();
            GFor_ResponsibleListView.IsVisible = false;
            ListViewFor_Responsible.SelectedItem = null;
            SearchBar.IsVisible = false;
            SearchBar.Text = "";

            if (BtnFor_Abandon.Text == "Finish")
            { 
                BtnFor_Abandon.Text = "Abandon"; 
            }


        }

        /// <summary>
        /// Closing the free-text popup with nothing typed empties BtnFor_Responsible, which then
        /// fails the responsible check on save; with text typed, the button keeps its earlier text
        /// and only the popup input is cleared.
        /// </summary>
        private void BtnFor_PopUpAbandon_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TbxFor_PopUp.Text))             {
                BtnFor_Responsible.Text = "";            }


            TbxFor_PopUp.Text = "";
            GFor_PopupBg.IsVisible = false;
            GFor_PopUp.IsVisible = false;
        }

        /// <summary>
        /// Blank input does nothing and leaves the popup open; otherwise the typed text becomes the
        /// responsible value and the form is marked as changed.
        /// </summary>
        private void BtnFor_PopUpContinue_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(TbxFor_PopUp.Text))
            {
                BtnFor_Responsible.BorderColor = Color.FromHex("#82e182");
                BtnFor_Responsible.Text = TbxFor_PopUp.Text;

                if (BtnFor_Abandon.Text == "Finish")
                { 
                    BtnFor_Abandon.Text = "Abandon"; 
                }


                GFor_PopupBg.IsVisible = false;
                GFor_PopUp.IsVisible = false;
            }
        }

        private void EntryFor_ActionComplateNote_Focused(object sender, EventArgs Args)
        {
            BtnFor_ActionComplateSave.IsVisible = true;
        }

        /// <summary>
        /// The border is only set for non-blank text and is not reset when the text is removed
        /// again.
        /// </summary>
        private void EntryFor_ActionComplateNote_TextChanged(object sender, TextChangedEventArgs Args)
        {
            if (!string.IsNullOrWhiteSpace(EntryFor_ActionComplateNote.Text) && EntryFor_ActionComplateNote.Text.Length > 0)
            {
                FrameFor_ActionComplateNote.BorderColor = Color.FromHex("#B899A3");
            }

        }

        /// <summary>
        /// Cancels completion: clears the checkbox icon, so the save stores lCompleted as false,
        /// and restores the checkbox background.
        /// </summary>
        private void BtnFor_ActionComplateAbandon_Clicked(object sender, EventArgs Args)
        {
            GridFor_ActionComplate.IsVisible = false;
            LblFor_CheckBoxIcon.Text = "";
            SPnlFor_CheckBox.BackgroundColor = Color.FromHex("#91d891");
        }

        /// <summary>
        /// Completion needs the "what was undertaken" note; with it, the icon becomes "✔", which
        /// the save reads as lCompleted. Without it the panel stays open and the note frame turns
        /// red.
        /// </summary>
        private void BtnFor_ActionComplateSave_Clicked(object sender, EventArgs Args)
        {
            if (!string.IsNullOrWhiteSpace(EntryFor_ActionComplateNote.Text))
            {
                GridFor_ActionComplate.IsVisible = false;
                LblFor_CheckBoxIcon.Text = "✔";
                LblFor_CheckBoxIcon.TextColor = Color.White;
                SPnlFor_CheckBox.BackgroundColor = Color.Green;
            }
            else
            {
                DisplayAlert("Required", "Please Fill Required Area (What was undertaken on site)", "OK");
                FrameFor_ActionComplateNote.BorderColor = Color.Red;
                GridFor_ActionComplate.IsVisible = true;

            }
        }
        /// <summary>
        /// In an "i" session a progress popup is shown and the page stays; otherwise MainPage is
        /// inserted below this page and this page is popped, leaving MainPage in its place on the
        /// stack. Any exception falls back to that same return to MainPage.
        /// </summary>
        public async void BtnFor_Abandon_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (NavParams.InOut == "i")
                {
                    await this.ShowPopupAsync(new QuaveVan.View.PoPUp.ReportProgress());
                }
                else
                {

                    this.Navigation.InsertPageBefore(new View.MainPage(), this);

                    await this.Navigation.PopAsync(true);


                }
            }
            catch (Exception)
            {
                this.Navigation.InsertPageBefore(new View.MainPage(), this);

                await this.Navigation.PopAsync(true);
            }
        }

        /// <summary>
        /// Each required check shows its own alert and highlights its control but does not return,
        /// so several alerts can follow one another; the save itself runs only when the combined
        /// check below passes. Selected_SL1 is read before any check, so a null value throws into
        /// the outer catch, which reports the error and returns to MainPage.
        /// </summary>
        public async void BtnFor_Save_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Selected_SL1.CDESC))
                {
                    await DisplayAlert("Required", "Please check focus options", "OK");
                    SPnlFor_HFocus.BackgroundColor = Color.FromHex("#1E90FF");
                }
                // Priority counts as missing when it is blank or still shows the caption from
                // GetContentsByAudit or the text "Priority".
                if (string.IsNullOrWhiteSpace(BtnFor_Priority.Text) || BtnFor_Priority.Text == LblFor_PriorityTitle.Text || BtnFor_Priority.Text == "Priority")
                {
                    await DisplayAlert("Required", "Please check priority area", "OK");
                    BtnFor_Priority.BorderColor = Color.FromHex("#37b343");
                }
                if (string.IsNullOrWhiteSpace(BtnFor_Responsible.Text))
                {
                    await DisplayAlert("Required", "Please select responsible area", "OK");
                    BtnFor_Responsible.BorderColor = Color.FromHex("#37b343");
                }
                if (string.IsNullOrWhiteSpace(EntryFor_CNote.Text))
                {
                    await DisplayAlert("Required", "Please fill notes area", "OK");
                    FrameFor_Note.BorderColor = Color.FromHex("#37b343");
                }
                // This check only applies when completion is marked with "✔".
                if ((string.IsNullOrWhiteSpace(EntryFor_ActionComplateNote.Text)) && (LblFor_CheckBoxIcon.Text == "✔"))
                {
                    await DisplayAlert("Required", "Please fill 'What was undertaken on site' area", "OK");

                    GridFor_ActionComplate.IsVisible = true;
                }

                // The save goes ahead when either popup text or a focus description is present;
                // the inner check also requires a completion note, whether or not completion is
                // marked.
                if (!string.IsNullOrWhiteSpace(TbxFor_PopUp.Text) || (!string.IsNullOrWhiteSpace(Selected_SL1.CDESC)))
                {

                    if ((!string.IsNullOrWhiteSpace(BtnFor_Priority.Text) && BtnFor_Priority.Text != LblFor_PriorityTitle.Text && BtnFor_Priority.Text != "Priority") && (!string.IsNullOrWhiteSpace(BtnFor_Responsible.Text)) && (!string.IsNullOrWhiteSpace(EntryFor_CNote.Text)) && (!string.IsNullOrWhiteSpace(EntryFor_ActionComplateNote.Text)))
                    {
                        try
                        {
                            using (var localDB = new LocalDB())
                            {
                                // Status "N" and the current local time are stored with each new
                                // row; Note and the completion fields are trimmed, so
                                // EntryFor_WithWho needs non-null text or Trim throws into the
                                // catch below.
                                var hazard = new LHazardHunter()
                                {
                                    User_Npk = NavParams.UserNlink,
                                    Priority = BtnFor_Priority.Text,
                                    Focus = Selected_SL1.CDESC,
                                    Responsible = BtnFor_Responsible.Text,
                                    Note = EntryFor_CNote.Text.Trim(),
                                    lCompleted = LblFor_CheckBoxIcon.Text == "✔",
                                    CompletedNotes = EntryFor_ActionComplateNote.Text.Trim(),
                                    CompletedBy = EntryFor_WithWho.Text.Trim(),
                                    datetime = DateTime.Now,
                                    Audit_Npk = NavParams.AuditNpk,
                                    Status = "N",
                                };

                                // In an "i" session the photo strings stored so far are used. In
                                // any other session the three base64 images are kept one per
                                // field.
                                if (NavParams.InOut == "i")
                                {
                                    // Each of the three checks empties the stored paths, notes and
                                    // names when its image string is blank, so with any one image
                                    // missing, all three strings are stored empty. For example,
                                    // photos in slots 1 and 2 but none in slot 3 still empties all
                                    // three.
                                    if (string.IsNullOrWhiteSpace(Base64For_Img1))
                                    {
                                        try
                                        {
                                            _photoPaths = _photoNotes = _photoNames = "";

                                        }
                                        catch (Exception)
                                        { }
                                    }

                                    if (string.IsNullOrWhiteSpace(Base64For_Img2))
                                    {
                                        try
                                        {
                                            _photoPaths = _photoNotes = _photoNames = "";

                                        }
                                        catch (Exception)
                                        { }
                                    }


                                    if (string.IsNullOrWhiteSpace(Base64For_Img3))
                                    {
                                        try
                                        {
                                            _photoPaths = _photoNotes = _photoNames = "";

                                        }
                                        catch (Exception)
                                        { }
                                    }

                                    hazard.CPhoto = _photoPaths;
                                    hazard.PhotoNotes = _photoNotes;
                                    hazard.PhotoName = _photoNames;


                                }
                                else
                                {
                                    // Outside an "i" session the images go into the row as base64,
                                    // one field per slot, with the merged notes and names;
                                    // _photoPaths is not stored here.
                                    hazard.Photo_Base64For_Img1 = Base64For_Img1;
                                    hazard.Photo_Base64For_Img2 = Base64For_Img2;
                                    hazard.Photo_Base64For_Img3 = Base64For_Img3;
                                    hazard.PhotoNotes = _photoNotes;
                                    hazard.PhotoName = _photoNames;
                                }
                                localDB.AddHazardHunter(hazard);


                                // The popup and ClearForm are queued to the main thread rather
                                // than awaited, so the handler carries on at once; inside the
                                // lambda ShowPopupAsync is awaited, so the form is reset only
                                // after the popup closes.
                                Device.BeginInvokeOnMainThread(async () =>

                                {

                                    await this.ShowPopupAsync(new QuaveVan.View.PoPUp.ReportProgress());

                                    ClearForm();

                                });

                            } 
                            // Outside an "i" session the page is replaced by MainPage right after
                            // the row is written.
                            if (NavParams.InOut != "i")
                            {

                                this.Navigation.InsertPageBefore(new View.MainPage(), this);
                                await this.Navigation.PopAsync(true);


                            }
                        }
                        catch (Exception ex)
                        {
                            // Shows the inner exception, stack trace and source; the entered data
                            // stays on the form.
                            await DisplayAlert("Error", ex.InnerException + "\n" + ex.StackTrace + "\n" + ex.Source, "OK");

                           
                        }
                    }
                    else
                    {
                        // The handler waits five seconds without blocking the UI thread, and the
                        // entered data is kept so the missing fields can be filled in.
                        await Task.Delay(5000);


                    }
                }



            }
            catch (Exception ex)
            {
                // Any other failure reports the error and returns to MainPage, discarding the
                // form.
                await DisplayAlert("Error", ex.InnerException + "\n" + ex.StackTrace + "\n" + ex.Source, "OK");

                this.Navigation.InsertPageBefore(new View.MainPage(), this);
                await this.Navigation.PopAsync(true);
            }

        }

        /// <summary>
        /// Checks connectivity every time the page appears so App.IsConnected reflects the current
        /// state.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CheckRemoteConnection();
        }



        /// <summary>
        /// Sets App.IsConnected from the plugin's current state; if the query itself throws, the
        /// app is treated as offline.
        /// </summary>
        public void CheckRemoteConnection()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    App.IsConnected = false;
                }
                else
                {
                    App.IsConnected = true;
                }

            }
            catch (Exception)
            {
                App.IsConnected = false;
            }
        }

        /// <summary>
        /// Loads the first audit whose OriginNpk matches and uses its captions as titles, button
        /// texts and the note placeholder. The Def fields keep these captions so ClearForm can
        /// reset the buttons, and the save compares the priority button with its title label to
        /// spot an unchosen priority. No match or an error leaves the page unchanged.
        /// </summary>
        private void GetContentsByAudit(int _auditNpk)
        {
            try
            {
                using (LocalDB dB = new LocalDB())
                {
                    var auditsList = dB.GetAllAuditList().Where(p => p.OriginNpk == _auditNpk).FirstOrDefault();

                    if (auditsList != null)
                    {
                        DefFocus = auditsList.HHFocusCaption;
                        LblFor_FocusTitle.Text = auditsList.HHFocusCaption;

                        DefResponsible = auditsList.HHResponsibilityCaption;
                        LblFor_ResponsibleTitle.Text = auditsList.HHResponsibilityCaption;

                        DefPriority = auditsList.HHPriorityCaption;
                        LblFor_PriorityTitle.Text = auditsList.HHPriorityCaption;

                        DefPlaceholder = auditsList.HHDetailsCaption;

                        //setting button text
                        BtnFor_Priority.Text = auditsList.HHPriorityCaption;
                        BtnFor_Responsible.Text = auditsList.HHResponsibilityCaption;
                        BtnFor_Focus.Text = auditsList.HHFocusCaption;


                        EntryFor_CNote.Placeholder = auditsList.HHDetailsCaption;
                    }
                }
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Marks the base view model busy, waits 4 * 60 = 240 ms, builds HHunterViewModel for the
        /// audit in the delay's continuation, then binds it on the main thread. ClearForm reads
        /// items.HHunterList, the field set here.
        /// </summary>
        private async Task GetFocusAsync()
        {
            try
            {
                baseViewModel.IsBusy = true;

                await Task.Delay(4 * 60).ContinueWith((task) =>
                {

                    items = new HHunterViewModel(NavParams.AuditNpk);

                });

                Device.BeginInvokeOnMainThread(() =>

                {
                    BindingContext = items;
                });

                // IsBusy is cleared right after the binding is queued, so it can turn false before
                // BindingContext actually changes.
                baseViewModel.IsBusy = false;
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Returns true only when at least one action type exists for the audit, and then also
        /// fills the responsible list. A null AuditNpk makes .Value throw, which is caught and
        /// reported as false.
        /// </summary>
        public bool GetSurveyActionTypesList(int? AuditNpk)
        {
            bool _listFound = false;
            try
            {
                using (LocalDB dB = new LocalDB())
                {

                    var actionTypesLst = dB.GetAllSurvey_Action_Types().Where(P => P.NLINK == AuditNpk.Value).OrderBy(p => p.CDESC).ToList();

                    if (actionTypesLst.Count() > 0)
                    {
                        this.ListViewFor_Responsible.ItemsSource = actionTypesLst.ToList();
                        _listFound = true;
                    }
                    else
                    {
                        _listFound = false;
                    }
                }
                return _listFound;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fills the priority list for the audit, sorted by NPK. With no rows it shows an alert and
        /// leaves ItemsSource as it was, so BtnFor_Priority_Clicked decides from the earlier
        /// contents. It has no catch, so database errors go to the caller.
        /// </summary>
        public void GetSurveyActionTimesList(int? AuditNpk)
        {

            using (LocalDB dB = new LocalDB())
            {

                var actionsLst = dB.GetAllSurvey_Action_Times().Where(P => P.NLINK == AuditNpk).OrderBy(p => p.NPK).ToList();

                if (actionsLst.Count() > 0)
                {
                    this.ListViewFor_Priority.ItemsSource = actionsLst.ToList();

                }
                else
                {
                    DisplayAlert("Responsible!", "Sorry but responsible list is empty. Please contact to Administrator", "Ok");
                }



            }
        }

        /// <summary>
        /// Posts the stream as a multipart "image" part named _ImgName plus ".jpg" to the service
        /// URL plus "/Post". Returns "Success" only for 200, since StatusCode.ToString() is "OK"
        /// only for that code; a 201 Created gives "Fail", as does any exception. Once the request
        /// completes the passed stream is disposed, so callers must not use it afterwards.
        /// </summary>
        public async Task<string> UploadImage(Stream ImagePath, string _ImgName)
        {

            string retValue = "";
            try
            {
                var content = new MultipartFormDataContent
            {
                { new StreamContent(ImagePath),"image",_ImgName + ".jpg" }
            };
                using (var httpClient = new HttpClient())
                {
                    var uri = App.WebServiceUrl + "/Post";
                    var response = await httpClient.PostAsync(uri, content).ConfigureAwait(false);

                    ImagePath.Dispose();
                    ImagePath = null;

                    if (response.StatusCode.ToString() != "OK")
                    {
                        retValue = "Fail";
                    }
                    else
                    {

                        retValue = "Success";

                    }
                }
                content.Dispose();
                content = null;

            }
            catch (Exception)
            {
                retValue = "Fail";
            }

            return retValue;
        }

        /// <summary>
        /// Resets the form after a save: captions go back to the Def values, a fresh empty
        /// Selected_SL1 replaces the chosen focus, photo strings, base64 images, notes and
        /// completion fields are emptied, and each photo slot shows its add button again.
        /// </summary>
        private void ClearForm()
        {

            BtnFor_Focus.Text = DefFocus;
            Selected_SL1 = new SSurvey_LevelMerged();

            BtnFor_Responsible.Text = DefResponsible;

            BtnFor_Priority.Text = DefPriority;

            EntryFor_CNote.Text = "";

            _photoPaths = "";
            _photoNotes = "";
            _photoNames = "";

            Base64For_Img1 = "";
            Base64For_Img2 = "";
            Base64For_Img3 = "";

            Img1.Source = null;
            Img1.IsVisible = false;
            Btn1.IsVisible = true;
            SPnlFor_Btn1.IsVisible = false;

            Img2.Source = null;
            Img2.IsVisible = false;
            Btn2.IsVisible = true;
            SPnlFor_Btn2.IsVisible = false;

            Img3.Source = null;
            Img3.IsVisible = false;
            Btn3.IsVisible = true;
            SPnlFor_Btn3.IsVisible = false;

            ImgToZoom.Source = null;
            ImgToDraw.Source = null;

            EditorFor_Img1Note.Text = "";
            EditorFor_Img2Note.Text = "";
            EditorFor_Img3Note.Text = "";

            SPnlFor_CheckBox.BackgroundColor = Color.FromHex("#91d891");
            LblFor_CheckBoxIcon.Text = "";

            EntryFor_WithWho.Text = "";
            EntryFor_ActionComplateNote.Text = "";

            // The Abandon button depends on the stored service address: when it contains a fixed
            // substring and any HHunterList item has LPROMPT set, the button is hidden; when it
            // contains the substring and no item is set, it is shown as "Finish". Any other
            // address, or none, only relabels it "Finish", the untouched-form state.
            using (LocalDB dB = new LocalDB())
            {
                var srvAdres = dB.GetServiceAdress();
                if (srvAdres != null)
                {
                    if (srvAdres.Address.ToLower().Contains("calvonor"))
                    {
                        var _controlProm = (items.HHunterList.Where(p => (p.LPROMPT == true)).ToList()).Count();

                        if (_controlProm > 0)
                        {
                            BtnFor_Abandon.IsVisible = false;
                            BtnFor_Abandon.Text = "Abandon";
                        }
                        else
                        {
                            BtnFor_Abandon.IsVisible = true;
                            BtnFor_Abandon.Text = "Finish";
                        }
                    }
                    else
                    {
                        BtnFor_Abandon.Text = "Finish";
                    }
                }
                else
                {
                    BtnFor_Abandon.Text = "Finish";
                }


            }
        }
    }
}
