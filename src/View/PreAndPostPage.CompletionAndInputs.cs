/*
 * Handles UI events on the pre and post audit page: finishing the checklist, tracking
 * connectivity, swallowing the back button, showing or hiding buttons as text is typed, marking a
 * date question not applicable, and forwarding multi-select picks. The completion handler loads
 * the current audit from LocalDB by NavParams.AuditNpk. For specific type 3, it packs the colored
 * items of PageVm.Items into one delimited string, stores it as a hazard hunter record, and
 * replaces the main page. Every other type goes on to the survey levels page.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace QuaveVan.View
{
    public partial class PreAndPostPage : ContentPage
    {
        private void BtnFor_AllComplated_Tapped(object sender, EventArgs Args)
        {
            using (LocalDB db = new LocalDB())
            {
                LAuditList lstObj = db.GetSpecificAuditByNpk(NavParams.AuditNpk);
                // If no audit matches NavParams.AuditNpk, the handler does nothing and does not
                // navigate.
                if (lstObj != null)
                {
                    // Types 0, 1, 2 and any unlisted value break out to NavigateToSurveyLevelsPage
                    // below; only type 3 returns early.
                    switch (lstObj.nSpecificType)
                    {
                        case 0:
                            {
                                break;
                            }
                        case 1:
                            {
                                break;
                            }
                        case 2:
                            {
                                break;
                            }
                        case 3:
                            {
                                // Only items with this color are packed;
                                // BtnFor_DateNotApplicable_Clicked sets the same color on the item
                                // it marks.
                                var lst = PageVm.Items.Where(p => p.color == "#a9d668").ToList();

                                // Stays empty when no item has the color, since every entry adds
                                // its own leading "~".
                                string photoAns = "";
                                if (lst.Count() > 0)
                                {
                                    foreach (var item in lst)
                                    {
                                        if (item.CPhoto != null && item.CPhoto.IndexOf("{-1-}") > -1)
                                        {
                                            // For example, OriginNpk 12, CPhoto "a{-1-}" and
                                            // PhotoNames "p{-1-}" give "~12|a{-1-}[p]", then "#"
                                            // plus the notes when PhotoNotes has text.
                                            photoAns = photoAns + "~" + item.OriginNpk.ToString() + "|" + item.CPhoto + "[" + item.PhotoNames.Replace("{-1-}", "") + "]";
                                            if (!string.IsNullOrWhiteSpace(item.PhotoNotes))
                                            {
                                                photoAns = photoAns + "#" + item.PhotoNotes;
                                            }
                                        }
                                        else
                                        {
                                            // Items without the marker in CPhoto add only
                                            // "~12|answer", taken from CAnswer.
                                            photoAns = photoAns + "~" + item.OriginNpk.ToString() + "|" + item.CAnswer;
                                        }
                                    }
                                }
                                // lCompleted is true only when lCompleteAction holds true; null
                                // counts as false.
                                db.AddHazardHunter(new LHazardHunter
                                {
                                    Audit_Npk = lstObj.OriginNpk,
                                    lCompleted = lstObj.lCompleteAction.GetValueOrDefault() ? true : false,
                                    PrePostData = photoAns,
                                });
                                DialogHelper.ShowLoading("Loading...");
                                // Replacing MainPage drops the current navigation stack, and the
                                // return skips the survey levels navigation.
                                App.Current.MainPage = new HazardHunter();
                                return;
                            }
                    }
                    NavigateToSurveyLevelsPage();
                }
            }
        }

        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Keeps the shared App.IsConnected flag in step with each connectivity change.
            if (!e.IsConnected)
            {
                App.IsConnected = false;
                return;
            }
            App.IsConnected = true;
            return;
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the press as handled, so the hardware back button does not
            // leave this page.
            return true;
        }
        private void EntryFor_NotePad_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The button panel and the completion button show only while the note has text and
            // hide again once it is cleared.
            SPanelFor_Buttons.IsVisible = EntryFor_NotePad.Text.Length > 0 ? true : false;
            BtnFor_AllComplated.IsVisible = EntryFor_NotePad.Text.Length > 0 ? true : false;
        }
        private void EntryFor_TextEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            SPanelFor_Buttons.IsVisible = EntryFor_TextEntry.Text.Length > 0 ? true : false;
            BtnFor_AllComplated.IsVisible = EntryFor_TextEntry.Text.Length > 0 ? true : false;
        }
        private void EntryFor_FullName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The label reads "Save" when either name or role has non-blank text, otherwise
            // "Back".
            if (!string.IsNullOrWhiteSpace(EntryFor_FullName.Text) || !string.IsNullOrWhiteSpace(EntryFor_Role.Text))
            {
                BtnFor_CustomDialog_Save.Text = "Save";
            }
            else
            {
                BtnFor_CustomDialog_Save.Text = "Back";
            }
        }

        private void BtnFor_DateNotApplicable_Clicked(object sender, EventArgs e)
        {
            // The tapped button's BindingContext is the question row it belongs to.
            var dateQuestion = ((sender as Button).BindingContext as Lweb_audit_setup_question);

            // The lambda mutates items lazily, so only the first item FirstOrDefault reaches with
            // that OriginNpk is changed.
            var updatedItem = PageVm.Items.Where(p => p.OriginNpk == dateQuestion.OriginNpk).Select(
                p =>
                {
                    p.color = "#a9d668";
                    // The not-applicable date is stored as the text "1900-01-01 00:00:00.000".
                    p.PhotoNames = new DateTime(1900, 1, 1).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    p.CAnswer = "Not Applicable";
                    return p;
                }).FirstOrDefault();
            int itemIndex = PageVm.Items.IndexOf(updatedItem);

            // Removing and reinserting at the same index raises collection changes, so the list
            // row redraws with the new color and answer.
            PageVm.Items.Remove(updatedItem);
            PageVm.Items.Insert(itemIndex, updatedItem);

            using (LocalDB db = new LocalDB())
            {
                db.UpdatePrePostQuestion(updatedItem);
                ListViewFor_PreAndPost.ItemsSource = PageVm.Items;



                SPanelFor_DateTime.IsVisible = false;
                BtnFor_DateNotApplicable.IsVisible = false;
                CustomDialog.IsVisible = false;
            }
        }

        private void ListviewFor_MultiSelect_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // ItemSelected also fires with null when the selection is cleared; that case is
                // ignored.
                if (e.SelectedItem == null) { return; }
                var selectedItem = e.SelectedItem as SelectableData<Lweb_audit_setup_lookup>;
                MethodFor_ListviewFor_MultiSelect_ItemSelected(selectedItem);
            }
            catch (Exception ex)
            {
                // Exceptions are logged to a file under this handler's name instead of
                // propagating.
                using(FileHelper file=new FileHelper())
                    file.WriteText(ex.Message, "PreAndPostPage/ListviewFor_MultiSelect_ItemSelected");
            }
        }
    }
}
