/*
 * Drives the question dialog of a pre/post question list. OnSelection stores the tapped question
 * in SelectedObj, hides every answer panel and shows the one that matches the question's numeric
 * type. The date and lookup handlers then write the answer into the matching row of PageVm.Items,
 * give that row the colour "#a9d668", save it through LocalDB and close the dialog, so they rely
 * on OnSelection having run first. The completion button is shown whenever no row in PageVm.Items
 * still has the colour "Red". The switch handler keeps the selection flags of the multi-select
 * rows and shows the dialog buttons while at least one row is selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class PreAndPostPage : ContentPage
    {
        #region Event Handlers


        /// <summary>
        /// Handles a tap on a question row by opening the shared CustomDialog with the panel for
        /// that question's type. The answer handlers below read the question back from SelectedObj.
        /// </summary>
        private void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the row selection a few lines below raises this event again with a null
            // item, and this return ends that second call.
            if (e.SelectedItem == null)
                return;
            SelectedObj = e.SelectedItem as Lweb_audit_setup_question;
            ((ListView)sender).SelectedItem = null;
            LblFor_SubTitle.Text = SelectedObj.caption.TrimEnd();

            // Every panel is reset here so a panel left open by the previous question does not
            // show through, and each case below turns on only its own panels.
            SPnlFor_MultiSelectListView.IsVisible = false;
            SPnlFor_ResponsiblePerson.IsVisible = false;
            BtnFor_DateNotApplicable.IsVisible = false;
            SPnlFor_ImageProcess.IsVisible = false;
            SPnlFor_ImageToDraw.IsVisible = false;
            GridFor_ImgProcess.IsVisible = false;
            SPanelFor_DateTime.IsVisible = false;
            SPanelFor_Buttons.IsVisible = false;
            SPanelFor_NotePad.IsVisible = false;
            SPanelFor_Lookup.IsVisible = false;


            // The risk matrix stays off unless the type 8 case switches it back on.
            PageVm.IsRiskMatrixOn = false;


            // The dialog opens for every type, so a type with no case here, such as 5, shows an
            // empty dialog.
            CustomDialog.IsVisible = true;
            switch (SelectedObj.type)
            {
                // Type 0 is a single-line text answer. Calling Unfocus before Focus makes focus a
                // new request even when the entry still had it from an earlier question.
                case 0:
                    LblFor_TitleFor_TextEntry.Text = LblFor_SubTitle.Text;
                    SPanelFor_TextEntry.IsVisible = true;
                    EntryFor_TextEntry.Unfocus();
                    EntryFor_TextEntry.Focus();
                    // Existing text is loaded and the buttons shown only when the question already
                    // has a non-blank answer.
                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        EntryFor_TextEntry.Text = SelectedObj.CAnswer;
                        SPanelFor_Buttons.IsVisible = true;
                    }

                    break;
                // Type 1 is a date answer, which is saved by DPickerForPreQuestion_DateSelected.
                // The not-applicable button gets the question as its binding context so its own
                // handler can reach it.
                case 1:
                    SPanelFor_DateTime.IsVisible = true;
                    SPanelFor_Buttons.IsVisible = true;
                    BtnFor_DateNotApplicable.IsVisible = true;
                    BtnFor_DateNotApplicable.BindingContext = SelectedObj;

                    break;
                // Type 2 picks one entry from a lookup list loaded by the question's OriginNpk.
                // The panel appears only when there is at least one entry, and the pick is saved
                // by Lookup_ItemSelected.
                case 2:
                    SPanelFor_Buttons.IsVisible = false;
                    var listlookup = GetPreQuestionLookup(SelectedObj.OriginNpk).ToList();

                    if (listlookup.Count() > 0)
                    {
                        EntryFor_SearchLookup.IsVisible = true;
                        listViewFor_Lookup.ItemsSource = listlookup;
                        listViewFor_Lookup.IsVisible = true;

                        SPanelFor_Lookup.IsVisible = true;
                    }

                    break;
                // Type 3 is a multi-line note, filled from the stored answer when there is one.
                case 3:
                    SPanelFor_NotePad.IsVisible = true;
                    EntryFor_NotePad.Focus();
                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        EntryFor_NotePad.Text = SelectedObj.CAnswer;
                        SPanelFor_Buttons.IsVisible = true;
                    }

                    break;
                // Type 4 is a time answer. The picker is reset to 00:00:00 every time, whatever
                // answer is stored.
                case 4:
                    CustomDialog.IsVisible = true;
                    SPanelFor_Buttons.IsVisible = true;
                    SPanelFor_TimePicker.IsVisible = true; 
                    TimeSpan timeOnly = new TimeSpan(0, 0, 0);
                    TPickerFor_PreQuestion.SetValue(TimePicker.TimeProperty, timeOnly);
                    break;
                // Type 6 is a multi-select list that GetMultiListData builds. Its switches are
                // handled by Switchfor_CheckBox_Toggled.
                case 6:
                    GetMultiListData(SelectedObj.OriginNpk);
                    break;
                // Type 7 is a photo answer. With an answer and a photo stored, it shows the saved
                // image. With no answer, it clears all photo state and shows the capture grid.
                case 7:
                    if (SelectedObj != null)
                    {
                        if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                        {
                            if (!string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                            {
                                SPnlFor_ImageToDraw.IsVisible = true;
                                // CPhoto holds entries separated by '|', and the one that starts
                                // with "{-1-}" is taken. Substring(5) removes that five-character
                                // prefix to get the file name, so "{-1-}a.jpg|{-2-}b.jpg" gives
                                // "a.jpg".
                                string nPhoto = Regex.Split(SelectedObj.CPhoto, @"\|").Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                if (!string.IsNullOrWhiteSpace(nPhoto))
                                {
                                    // The image work is posted to the main thread because it sets
                                    // control sources and visibility.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        using (FileHelper Fio = new FileHelper())
                                        {

                                            _photoPaths = nPhoto;
                                            EditorFor_Img1Note.Text = !string.IsNullOrWhiteSpace(SelectedObj.PhotoNotes) ? SelectedObj.PhotoNotes : "";

                                            if (Fio.Exists(nPhoto.Substring(5)))
                                            {
                                                ImgToZoom.Source = ImageSource.FromStream(() => Fio.GetStream(nPhoto.Substring(5)));
                                                ImgToDraw.Source = ImageSource.FromStream(() => Fio.GetStream(nPhoto.Substring(5)));
                                                ImgToZoom.BindingContext = SelectedObj;
                                                // DeviceType true shows the mobile edit button, and
                                                // false shows the tablet one.
                                                BtnFor_EditMobileMode.IsVisible = App.DeviceType ? true : false;
                                                BtnFor_Edit_TabletMode.IsVisible = App.DeviceType ? false : true;
                                            }
                                        }
                                    });
                                }
                            }
                        }
                        else
                        {
                            _photoPaths = "";
                            _photoNames = "";
                            _photoNotes = "";
                            Btn1.IsVisible = true;
                            Img1.IsVisible = false;
                            Img1.Source = null;
                            ImgToZoom.Source = null;
                            ImgToDraw.Source = null;
                            EditorFor_Img1Note.Text = "";
                            GridFor_ImgProcess.IsVisible = true;
                        }
                    }

                    break;
                // Type 8 is the risk matrix of severity and likelihood. The titles start as
                // prompts and become the chosen descriptions when a saved choice is found.
                case 8:
                    LblFor_TitleOfSeverity.Text = "Select Severity";
                    LblFor_TitleOfLikelihood.Text = "Select Likelihood";

                    if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        if (listViewFor_Severity.ItemsSource == null || listViewFor_Likelihood.ItemsSource == null)
                        {
                            // PhotoNames holds ids separated by '|', with severity at index 1 and
                            // likelihood at index 2. A missing or non-numeric part leaves its id
                            // at 0, so "x|3|5" gives severity 3 and likelihood 5.
                            string[] list = SelectedObj.PhotoNames.Split('|');
                            int nSeverityId = 0, nLikelihoodId = 0;
                            try { nSeverityId = Convert.ToInt32(list[1]); } catch { }
                            try { nLikelihoodId = Convert.ToInt32(list[2]); } catch { }
                            // Each saved id is looked up only when no object is selected yet, the
                            // id is positive and that list has items.
                            if (SelectedSeverityObj == null && nSeverityId > 0 && listViewFor_Severity.ItemsSource != null)
                            {
                                SelectedSeverityObj = listViewFor_Severity.ItemsSource.OfType<LAudits_Risk_Severity>().Where(p => p.nId == nSeverityId).FirstOrDefault();
                            }
                            if (SelectedLikelihoodObj == null && nLikelihoodId > 0 && listViewFor_Likelihood.ItemsSource != null)
                            {
                                SelectedLikelihoodObj = listViewFor_Likelihood.ItemsSource.OfType<LAudits_Risk_Likelihood>().Where(p => p.nId == nLikelihoodId).FirstOrDefault();
                            }
                        }

                        if (listViewFor_Severity.ItemsSource != null && SelectedSeverityObj != null)
                        {
                            // The item is looked up again by nId in the current ItemsSource, so
                            // the list's selection is the list's own instance and not the stored
                            // object.
                            listViewFor_Severity.SelectedItem = listViewFor_Severity.ItemsSource.OfType<LAudits_Risk_Severity>().Where(p => p.nId == SelectedSeverityObj.nId).FirstOrDefault();
                            LblFor_TitleOfSeverity.Text = "Selected Severity :[" + SelectedSeverityObj.cDesc + "]";
                        }
                        if (listViewFor_Likelihood.ItemsSource != null && SelectedLikelihoodObj != null)
                        {
                            listViewFor_Likelihood.SelectedItem = listViewFor_Likelihood.ItemsSource.OfType<LAudits_Risk_Likelihood>().Where(p => p.nId == SelectedLikelihoodObj.nId).FirstOrDefault();
                            LblFor_TitleOfLikelihood.Text = "Selected Likelihood :[" + SelectedLikelihoodObj.cDesc + "]";
                        }

                        // Both branches turn on the matrix and hide the completion button. The
                        // dialog buttons are hidden after the branch because the matrix is used in
                        // their place.
                        PageVm.IsRiskMatrixOn = true;
                        BtnFor_AllComplated.IsVisible = false;
                    }
                    else
                    {
                        PageVm.IsRiskMatrixOn = true;
                        BtnFor_AllComplated.IsVisible = false;
                    }
                    
                    SPanelFor_Buttons.IsVisible = false;

                    break;
                // Type 9 is a responsible person stored as "name-role". Splitting on '-' puts the
                // text before the first hyphen in the name and the next part in the role.
                case 9: 
                    if(!string.IsNullOrWhiteSpace(SelectedObj.CAnswer))
                    {
                        string[] list = SelectedObj.CAnswer.Split('-');
                        EntryFor_FullName.Text = list[0];
                        EntryFor_Role.Text = list[1];
                    }

                    EntryFor_FullName.Unfocus();
                    EntryFor_FullName.Focus();

                    SPnlFor_ResponsiblePerson.IsVisible = true;
                    BtnFor_AllComplated.IsVisible = false;
                    SPanelFor_Buttons.IsVisible = true;
                    // The save button reads "Save" when either field has text and "Back" when both
                    // are blank, the same rule EntryFor_Role_TextChanged applies while typing.
                    if (!string.IsNullOrWhiteSpace(EntryFor_FullName.Text) || !string.IsNullOrWhiteSpace(EntryFor_Role.Text))
                    {
                        BtnFor_CustomDialog_Save.Text = "Save";
                    }
                    else
                    {
                        BtnFor_CustomDialog_Save.Text = "Back";
                    }

                    break;
                default:
                    break;
            }
           
            // With no "Red" rows left, the completion button is shown for every type except 9,
            // which hid it above.
            if (PageVm.Items.Where(p => p.color == "Red").Count() <= 0 && SelectedObj.type != 9)
            { 
                BtnFor_AllComplated.IsVisible = true;
            }

            // Types 2 and 6 do not set the button in their own cases, so it is hidden here while
            // any row is still "Red".
            if (SelectedObj.type == 2 || SelectedObj.type == 6)
            {
                if (PageVm.Items.Where(p => p.color == "Red").Count() > 0)
                    BtnFor_AllComplated.IsVisible = false;
            }
        }
         
        /// <summary>
        /// Saves the picked date as the answer of the selected question, as a two-digit day and
        /// month and a four-digit year separated by slashes.
        /// </summary>
        private void DPickerForPreQuestion_DateSelected(object sender, DateChangedEventArgs e)
        {
            SelectedDateTime = e.NewDate.ToString("dd/MM/yyyy");
            DPickerForPreQuestion.Date = e.NewDate;
            DPickerForPreQuestion.Unfocus();

            // The Select lambda changes the row it projects, and because LINQ is lazy,
            // FirstOrDefault runs it on the first row with a matching OriginNpk and on no other.
            var myItem = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk).Select(p =>
            {
                p.color = "#a9d668";
                p.CAnswer = SelectedDateTime;
                return p;
            }).FirstOrDefault();

            // Removing the row and inserting it again at the same index puts the updated row back
            // in its place in the list.
            var myIndex = PageVm.Items.IndexOf(myItem);
            PageVm.Items.Remove(myItem);
            PageVm.Items.Insert(myIndex, myItem);

            // The changed row is saved to the local database before the dialog closes.
            using (var db = new LocalDB())
            {
                db.UpdatePrePostQuestion(myItem);
            }

            ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
            SPanelFor_Lookup.IsVisible = false;
            SPanelFor_DateTime.IsVisible = false;
            SPanelFor_Buttons.IsVisible = false;

            CustomDialog.IsVisible = false;

            if (PageVm.Items.Where(p => p.color == "Red").Count() <= 0)
            {
                BtnFor_AllComplated.IsVisible = true;
            }

        }

        /// <summary>
        /// Saves the lookup entry the user picked as the answer of the selected question. The
        /// entry's caption, with trailing spaces cut, becomes the answer.
        /// </summary>
        private void Lookup_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            // The search text is cleared so the next lookup dialog starts unfiltered.
            EntryFor_SearchLookup.Text = string.Empty;
            if (listViewFor_Lookup.SelectedItem is Lweb_audit_setup_lookup)
            {
                var myItem = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk).Select(p =>
                {
                    p.color = "#a9d668";
                    p.CAnswer = (listViewFor_Lookup.SelectedItem as Lweb_audit_setup_lookup).caption.TrimEnd();
                    return p;
                }).FirstOrDefault();
                var myIndex = PageVm.Items.IndexOf(myItem);
                PageVm.Items.Remove(myItem);
                PageVm.Items.Insert(myIndex, myItem);

                using (var db = new LocalDB())
                {
                    db.UpdatePrePostQuestion(myItem);
                }

                ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                SPanelFor_Lookup.IsVisible = false;
                // Clearing the selection raises this event again with a null item, which the check
                // at the top returns on.
                listViewFor_Lookup.SelectedItem = null;

                CustomDialog.IsVisible = false;

                LblFor_SubTitle.Text = "";
                EntryFor_SearchLookup.IsVisible = false;
            }

            // The completion button appears once no row is left "Red". It is checked even when the
            // picked item was not a lookup entry.
            if (PageVm.Items.Where(p => p.color == "Red").Count() <= 0)
            {
                BtnFor_AllComplated.IsVisible = true;
            }
        }
 
        /// <summary>
        /// Switches the save button between "Save" and "Back" as the person fields change, so a
        /// blank entry reads as leaving the dialog.
        /// </summary>
        private void EntryFor_Role_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(EntryFor_FullName.Text) || !string.IsNullOrWhiteSpace(EntryFor_Role.Text))
            {
                BtnFor_CustomDialog_Save.Text = "Save";
            }
            else
            {
                BtnFor_CustomDialog_Save.Text = "Back";
            }
        }
         
        private void ImgFor_Notification_Clicked(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Keeps a multi-select row's flags in step with its switch, then shows the dialog buttons
        /// while any row is selected.
        /// </summary>
        private void Switchfor_CheckBox_Toggled(object sender, ToggledEventArgs e)
        {

            //. condition below to preventing recall
            try
            {

                if ((sender as Switch).BindingContext == null)
                    return;
        
                var SelectedItem = (sender as Switch).BindingContext as SelectableData<Lweb_audit_setup_lookup>; 

                // A switch that is on for a row already marked selected changes nothing, so that
                // toggle is ignored.
                if (SelectedItem == null || (SelectedItem.Data.IsSelected && (sender as Switch).IsToggled))
                    return;
                 

                if ((sender as Switch).IsToggled)
                {  
                    // Rows are matched by caption, and only the first row with that caption is
                    // updated. Selected and Data.IsSelected are set together so both flags agree.
                    var originalItem = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>().Where(p => p.Data.caption == SelectedItem.Data.caption).Select(p =>
                    {
                        p.Selected = true;
                        p.Data.IsSelected = p.Selected;
                        return p;
                    }).FirstOrDefault();



                    var myIndex = (ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>()).ToList().IndexOf(originalItem);

                    (ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>()).ToList().Remove(originalItem);

                    (ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>()).ToList().Insert(myIndex, originalItem);

                    // ItemsSource is set to a new list of the same rows so the list view rebuilds
                    // its rows with the new flags.
                    ListviewFor_MultiSelect.BindingContext = MultiSelectlist;

                    ListviewFor_MultiSelect.ItemsSource = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>().ToList();

                }
                else
                {

                    
                    // Turning the switch off clears both flags on the first row with the same
                    // caption.
                    var originalItem = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>().Where(p => p.Data.caption == SelectedItem.Data.caption).Select(p =>
                    {
                        p.Selected = false;
                        p.Data.IsSelected = p.Selected;
                        return p;
                    }).FirstOrDefault();
                    var myIndex = (ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>()).ToList().IndexOf(originalItem);

                    (ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>()).ToList().Remove(originalItem);

                    (ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>()).ToList().Insert(myIndex, originalItem);

                    ListviewFor_MultiSelect.BindingContext = MultiSelectlist;

                    ListviewFor_MultiSelect.ItemsSource = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>().ToList();

                }

                // The dialog buttons stay visible while at least one row is selected.
                if (ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>().ToList().Where(p => p.Selected).Count() > 0)
                {
                    SPanelFor_Buttons.IsVisible = true;
                }
                else
                {
                    SPanelFor_Buttons.IsVisible = false;
                }
                ListviewFor_MultiSelect.SelectedItem = null;

            }
            catch(Exception ex)
            {
                // Any exception is written to a log file tagged with this handler's name and is
                // not thrown again.
                using (var Fio = new FileHelper())
                {
                    Fio.WriteText(ex.Message, "PreAndPostPage/Switchfor_CheckBox_Toggled");
                }
            }
        }
  
        #endregion
    }
}
