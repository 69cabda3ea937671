/*
 * Drives the signature-capture and responsible-person steps of a survey page.
 * BtnFor_SignatureSave_Clicked reads the current audit from LocalDB. It fills the first enabled,
 * still-empty signature slot with a Base64 image and a generated file name, then either switches
 * to the second pad or hands off to JustUpload. GetMultiListDataForRPerson loads stored
 * responsible persons into MSelectRPersonlist and pre-selects those named in the dialog item's
 * QRPerson text; the tap, add, abandon and complete handlers then edit that list.
 * SelectedObjFor_RPerson holds the row being edited, and its presence makes Add update that row
 * instead of creating a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Effects;
using System.IO;
using System.Text.RegularExpressions;


using QuaveVan.Common;
using QuaveVan.Model;

using Color = Xamarin.Forms.Color;
using SignaturePad.Forms;

using Font = Xamarin.Forms.Font;
using Plugin.DeviceInfo;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// Marks the app offline and replaces the root page with a summary of only those expanded
        /// survey levels whose CColor equals App.Color001; nothing is awaited, so the async method
        /// runs straight through.
        /// </summary>
        private async void NavToSummaryPageOffline()
        {
            App.IsConnected = false;

            // The filtered set is stored on PageVm first so the view model matches what
            // SummaryPage receives; SummaryPage gets its own List built by ToList.
            PageVm.SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(GetExpanded_SurveyLevels().Where(p => p.CColor == App.Color001).ToList());
            Application.Current.MainPage = new SummaryPage(PageVm.SurveyLevelsList.ToList());
        }

        /// <summary>
        /// Turns a stream's content into Base64 text, with the buffer sized from Stream.Length, so
        /// the stream must support Length; the using block disposes the passed-in stream, so
        /// callers must not use it afterwards.
        /// </summary>
        private async Task<string> ReadFully(Stream input)
        {
            using (Stream imageStream = input)
            {
                byte[] bytes = new byte[imageStream.Length];

                await imageStream.ReadAsync(bytes, 0, (int)imageStream.Length);

                return Convert.ToBase64String(bytes);
            }
        }
        /// <summary>
        /// On YES, hides whichever pad is visible, clears that pad's name and comment entries,
        /// closes the signature panel and brings back the complete button and survey list; nothing
        /// in LocalDB is touched, so a signature saved earlier stays stored.
        /// </summary>
        async void BtnFor_SignatureAbandon_Clicked(object sender, EventArgs Args)
        {
            if (await DisplayAlert(
                "Please confirm you wish to Abandon this information",
                "\n Please Confirm",
                "YES", "NO"))
            {
                // Each block runs only for a visible pad, and the save handler hides pad 1 before
                // showing pad 2, so normally one block applies.
                if (this.padView1.IsVisible)
                {
                    this.EntryFor_padView1_Comment.IsVisible = false;
                    this.EntryFor_padView1_Comment.Text = "";
                    this.EntryFor_padView1.Text = "";
                    this.EntryFor_padView1.IsVisible = false;
                    this.padView1.IsVisible = false;
                }
                if (this.padView2.IsVisible)
                {
                    this.EntryFor_padView2_Comment.IsVisible = false;
                    this.EntryFor_padView2_Comment.Text = "";
                    this.EntryFor_padView2.Text = "";
                    this.EntryFor_padView2.IsVisible = false;
                    this.padView2.IsVisible = false;
                    this.padView2.IsVisible = false;
                }

                this.SPnlFor_SignaturePad.IsVisible = false;
                this.LblFor_SignaturePadTitle.Text = "";

                this.SPanelFor_ComplateButton.IsVisible = true;
                this.listViewFor_Slevels.IsVisible = true;
            }
        }

        /// <summary>
        /// Saves signatures one slot per press: signature 1 when LSIG1_ON is set and its file name
        /// is still empty, otherwise signature 2 under the same test, otherwise it uploads without
        /// capturing anything; a filled file name is what marks a slot as done, so repeated presses
        /// move forward through the slots.
        /// </summary>
        async void BtnFor_SignatureSave_Clicked(object sender, EventArgs Args)
        {
            using (var ctx = new LocalDB())
            {
                // luser is refreshed here because its Name is part of each generated signature
                // file name.
                luser = ctx.GetUser();
                // When no audit matches NavParams.AuditNpk, the handler does nothing: the pad
                // stays open and no upload starts.
                var CurrentAudit = ctx.GetAllAuditList().Where(p => p.OriginNpk == NavParams.AuditNpk).FirstOrDefault();
                if (CurrentAudit != null)
                {
                    string Base64sig;
                    Stream PadImgStream;

                    if (CurrentAudit.LSIG1_ON && string.IsNullOrWhiteSpace(CurrentAudit.Signature1))
                    {
                        // An empty pad returns without saving or hiding anything, leaving the
                        // signer on the same pad.
                        if (this.padView1.Points.Count() > 0)
                        {
                            // iOS is asked for a JPEG image and every other platform for PNG.
                            CurrentAudit.Signature1Base64 = Base64sig = await ReadFully(PadImgStream = await this.padView1.GetImageStreamAsync(Device.RuntimePlatform.StartsWith("iOS") ? SignatureImageFormat.Jpeg : SignatureImageFormat.Png, true, true));
                            // The name joins user name, OriginNpk, "-Sig1-" and a local timestamp
                            // to the millisecond, with extension png on Windows and jpg elsewhere;
                            // e.g. user "ann" and OriginNpk 42 give "ann42-Sig1-<timestamp>.jpg"
                            // outside Windows, the extension coming from a separate platform test
                            // than the image format.
                            CurrentAudit.Signature1 = string.Format("{0}.{1}", luser.Name + CurrentAudit.OriginNpk.ToString() + "-Sig1-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff"), Device.RuntimePlatform.StartsWith("Windows") ? "png" : "jpg");
                            // Blank or whitespace-only entries are stored as empty strings, never
                            // null.
                            CurrentAudit.Signature1_Name = (!string.IsNullOrWhiteSpace(this.EntryFor_padView1.Text)) ? this.EntryFor_padView1.Text : "";
                            CurrentAudit.Signature1_Comments = (!string.IsNullOrWhiteSpace(this.EntryFor_padView1_Comment.Text)) ? this.EntryFor_padView1_Comment.Text : "";
                            // The audit is written before the pads are swapped, so signature 1
                            // persists even if signature 2 is later abandoned.
                            ctx.UpdateSpecificAudit(CurrentAudit);
                        }
                        else { return; }

                        // A second signature swaps the page to pad 2 and its entries, sets the
                        // caption, and returns; the next save press takes the else-if branch
                        // because Signature1 is now filled.
                        if (CurrentAudit.LSIG2_ON && string.IsNullOrWhiteSpace(CurrentAudit.Signature2))
                        {
                            this.EntryFor_padView1_Comment.IsVisible = false;
                            this.EntryFor_padView2_Comment.IsVisible = true;

                            this.EntryFor_padView1.IsVisible = false;
                            this.EntryFor_padView2.IsVisible = true;

                            this.SPnlFor_SignaturePad.IsVisible = true;
                            this.padView1.IsVisible = false;
                            this.padView2.IsVisible = true;

                            this.listViewFor_Slevels.IsVisible = false;
                            LblFor_SignaturePadTitle.Text = CurrentAudit.CSIG2_CAPTION.TrimEnd();
                            // The save button stays hidden until a name is typed into
                            // EntryFor_padView2, whose TextChanged handler shows it again.
                            BtnFor_SignatureSave.IsVisible = false;
                            return;
                        }
                        else
                        {
                            // No second signature is needed, so the pad closes and the upload
                            // starts.
                            this.SPnlFor_SignaturePad.IsVisible = false;
                            this.padView1.IsVisible = false;
                            this.padView2.IsVisible = false;

                            JustUpload();
                            return;
                        }
                    }
                    else if (CurrentAudit.LSIG2_ON && string.IsNullOrWhiteSpace(CurrentAudit.Signature2))
                    {
                        // Pad 2 follows the same rules as pad 1: an empty pad returns, otherwise
                        // image, file name, name and comment are stored and the audit is written.
                        if (this.padView2.Points.Count() > 0)
                        {
                            CurrentAudit.Signature2Base64 = Base64sig = await ReadFully(PadImgStream = await this.padView2.GetImageStreamAsync(Device.RuntimePlatform.StartsWith("iOS") ? SignatureImageFormat.Jpeg : SignatureImageFormat.Png, true, true));
                            CurrentAudit.Signature2 = string.Format("{0}.{1}", luser.Name + CurrentAudit.OriginNpk.ToString() + "-Sig2-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff"), Device.RuntimePlatform.StartsWith("Windows") ? "png" : "jpg");
                            CurrentAudit.Signature2_Name = (!string.IsNullOrWhiteSpace(this.EntryFor_padView2.Text)) ? this.EntryFor_padView2.Text : "";
                            CurrentAudit.Signature2_Comments = (!string.IsNullOrWhiteSpace(this.EntryFor_padView2_Comment.Text)) ? this.EntryFor_padView2_Comment.Text : "";
                            ctx.UpdateSpecificAudit(CurrentAudit);
                        }
                        else { return; }

                        this.SPnlFor_SignaturePad.IsVisible = false;
                        this.padView1.IsVisible = false;
                        this.padView2.IsVisible = false;

                        JustUpload();
                        return;
                    }
                    else
                    {
                        // Reached when no slot is both enabled and empty, including when both are
                        // already signed; nothing new is stored before upload.
                        this.SPnlFor_SignaturePad.IsVisible = false;
                        this.padView1.IsVisible = false;
                        this.padView2.IsVisible = false;

                        JustUpload();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The save button is shown only while the first signer's name has text, so a name is
        /// needed before that signature can be saved.
        /// </summary>
        void EntryFor_padView1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.EntryFor_padView1.Text.Length > 0)
                BtnFor_SignatureSave.IsVisible = true;
            else
                BtnFor_SignatureSave.IsVisible = false;
        }

        /// <summary>
        /// Same rule for the second signer's name entry.
        /// </summary>
        void EntryFor_padView2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.EntryFor_padView2.Text.Length > 0)
                BtnFor_SignatureSave.IsVisible = true;
            else
                BtnFor_SignatureSave.IsVisible = false;
        }

        /// <summary>
        /// Requires a name and then a role, and otherwise alerts and returns. It then updates the
        /// row being edited, appends a new person to the list, or creates the list with its first
        /// person, writing each change to LocalDB.
        /// </summary>
        private void BtnFor_RPersonAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(TbxFor_RPersonName.Text))
                {
                    DisplayAlert("Responsible Name", "Please Add Responsible Name", "OK");
                    return;
                }
                else if (string.IsNullOrWhiteSpace(TbxFor_RPersonRole.Text))
                {
                    DisplayAlert("Responsible Role", "Please Add Responsible Role", "OK");

                    return;
                }

                using (var ctx = new LocalDB())
                {
                    // A null list means GetMultiListDataForRPerson found no stored persons or has
                    // not run, which the first-time branch handles.
                    if (MSelectRPersonlist != null)
                    {
                        // Edit mode was set by LViewFor_RPerson_ItemSelected; the row is matched
                        // by its old name and role rather than ID, so with duplicate pairs the
                        // first match is changed.
                        if (SelectedObjFor_RPerson != null)
                        {
                            //Update
                            var FilteredSelectedObj = MSelectRPersonlist.Where(p => p.Data.Name == SelectedObjFor_RPerson.Data.Name && p.Data.Role == SelectedObjFor_RPerson.Data.Role).FirstOrDefault();

                            if (FilteredSelectedObj != null)
                            {
                                FilteredSelectedObj.Data.Name = TbxFor_RPersonName.Text;
                                FilteredSelectedObj.Data.Role = TbxFor_RPersonRole.Text;

                                // The item is removed and reinserted at the same index, keeping
                                // its place, and ItemsSource is then reassigned so the view
                                // rebinds.
                                var index = MSelectRPersonlist.IndexOf(FilteredSelectedObj);
                                MSelectRPersonlist.Remove(FilteredSelectedObj);
                                MSelectRPersonlist.Insert(index, FilteredSelectedObj);

                                LViewFor_RPerson.BindingContext = MSelectRPersonlist;
                                LViewFor_RPerson.ItemsSource = MSelectRPersonlist;
                                ctx.UpdateRPerson(FilteredSelectedObj.Data);
                                BtnFor_RPersonAdd.Text = "Add";
                                TbxFor_RPersonName.Text = "";
                                TbxFor_RPersonRole.Text = "";
                                // Clearing the edited row ends edit mode, so the next Add creates
                                // a new person.
                                SelectedObjFor_RPerson = null;
                            }
                        }
                        else
                        {
                            //New
                            var rPerson = new LResponsiblePerson()
                            {
                                Tier_Level = NavParams.LocationLevel,
                                Tier_Npk = Location_NPK,
                                Name = TbxFor_RPersonName.Text,
                                Role = TbxFor_RPersonRole.Text,
                                EMail = "",
                                IsSelected = false,
                                SavedAuditPK = 0,
                                QPK = NavParams.SLNpk
                            };
                            // New persons start unselected in both the wrapper and the data, tied
                            // to NavParams.LocationLevel, Location_NPK and NavParams.SLNpk.
                            MSelectRPersonlist.Add(new SelectableData<LResponsiblePerson>() { Data = rPerson, Selected = false });
                            ctx.AddRPerson(rPerson);
                            // Clearing ItemsSource first makes the view reload the same List
                            // instance, which raises no change notifications of its own.
                            LViewFor_RPerson.ItemsSource = null;
                            LViewFor_RPerson.BindingContext = MSelectRPersonlist;
                            LViewFor_RPerson.ItemsSource = MSelectRPersonlist;
                            BtnFor_RPersonAdd.Text = "Add";
                            TbxFor_RPersonName.Text = "";
                            TbxFor_RPersonRole.Text = "";
                            SelectedObjFor_RPerson = null;
                        }
                    }
                    else
                    {
                        //First Time
                        var rPerson = new LResponsiblePerson()
                        {
                            Tier_Level = NavParams.LocationLevel,
                            Tier_Npk = Location_NPK,
                            Name = TbxFor_RPersonName.Text,
                            Role = TbxFor_RPersonRole.Text,
                            EMail = "",
                            IsSelected = false,
                            SavedAuditPK = 0,
                            QPK = NavParams.SLNpk
                        };

                        MSelectRPersonlist = new List<SelectableData<LResponsiblePerson>>() {
                            new SelectableData<LResponsiblePerson>() { Data = rPerson, Selected = false }
                    };
                        ctx.AddRPerson(rPerson);
                        LViewFor_RPerson.BindingContext = MSelectRPersonlist;
                        LViewFor_RPerson.ItemsSource = MSelectRPersonlist;
                        // The list is made visible because the view stays hidden when no persons
                        // were stored.
                        LViewFor_RPerson.IsVisible = true;
                        BtnFor_RPersonAdd.Text = "Add";
                        TbxFor_RPersonName.Text = "";
                        TbxFor_RPersonRole.Text = "";
                    }
                }

                // Reached after validation passes, so Complete appears once any add or update
                // attempt has run.
                BtnFor_RPersonComplete.IsVisible = true;
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user with the exception message.
                DisplayAlert("Hata!", "Responsible person eklerken sorun olustu. \n" + ex.Message, "OK");
            }
        }

        /// <summary>
        /// A tap toggles the row. A selected row is deselected and the inputs reset. An unselected
        /// row is selected, its name and role are copied into the inputs and the button reads
        /// Update, so the next Add edits that person.
        /// </summary>
        private void LViewFor_RPerson_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Resetting SelectedItem at the end raises this event again with null; returning
                // here stops that second pass.
                if (e.SelectedItem == null) return;

                SelectedObjFor_RPerson = new SelectableData<LResponsiblePerson>();
                // The cast yields null for any other item type, which then throws and is logged
                // below.
                SelectedObjFor_RPerson = e.SelectedItem as SelectableData<LResponsiblePerson>;

                if (SelectedObjFor_RPerson.Data.IsSelected == true)
                {
                    // The flags are flipped inside Select, and FirstOrDefault enumerates only
                    // until the first item with a matching ID, so only that item changes.
                    var tappedPerson = LViewFor_RPerson.ItemsSource.OfType<SelectableData<LResponsiblePerson>>()
                              .Where(p => p.Data.ID == SelectedObjFor_RPerson.Data.ID)
                              .Select(p => { p.Selected = false; p.Data.IsSelected = false; return p; }).FirstOrDefault();

                    var Index = LViewFor_RPerson.ItemsSource.OfType<SelectableData<LResponsiblePerson>>().ToList().IndexOf(tappedPerson);
                    LViewFor_RPerson.ItemsSource.OfType<SelectableData<LResponsiblePerson>>().ToList().Remove(tappedPerson);
                    LViewFor_RPerson.ItemsSource.OfType<SelectableData<LResponsiblePerson>>().ToList().Insert(Index, tappedPerson);


                    LViewFor_RPerson.BindingContext = MSelectRPersonlist;
                    // ItemsSource gets a fresh list of the same item objects so the view redraws
                    // the changed flags; those objects are also the ones held in
                    // MSelectRPersonlist.
                    LViewFor_RPerson.ItemsSource = LViewFor_RPerson.ItemsSource.OfType<SelectableData<LResponsiblePerson>>().ToList();

                    BtnFor_RPersonAdd.Text = "Add";
                    TbxFor_RPersonName.Text = "";
                    TbxFor_RPersonRole.Text = "";
                    SelectedObjFor_RPerson = null;
                }
                else
                {
                    var tappedPerson = LViewFor_RPerson.ItemsSource.OfType<SelectableData<LResponsiblePerson>>()
                             .Where(p => p.Data.ID == SelectedObjFor_RPerson.Data.ID)
                             .Select(p => { p.Selected = true; p.Data.IsSelected = true; return p; }).FirstOrDefault();

                    var Index = LViewFor_RPerson.ItemsSource.OfType<SelectableData<LResponsiblePerson>>().ToList().IndexOf(tappedPerson);
                    LViewFor_RPerson.ItemsSource.OfType<SelectableData<LResponsiblePerson>>().ToList().Remove(tappedPerson);
                    LViewFor_RPerson.ItemsSource.OfType<SelectableData<LResponsiblePerson>>().ToList().Insert(Index, tappedPerson);

                    LViewFor_RPerson.BindingContext = MSelectRPersonlist;
                    LViewFor_RPerson.ItemsSource = LViewFor_RPerson.ItemsSource.OfType<SelectableData<LResponsiblePerson>>().ToList();
                    BtnFor_RPersonAdd.Text = "Update";
                    TbxFor_RPersonName.Text = tappedPerson.Data.Name;
                    TbxFor_RPersonRole.Text = tappedPerson.Data.Role;
                }

                // Clearing the selection lets the same row be tapped again.
                LViewFor_RPerson.SelectedItem = null;
            }
            catch (Exception ex)
            {
                // Errors here are written to a file with a location tag instead of being shown.
                using (var fileHelper = new FileHelper())
                {
                    fileHelper.WriteText(ex.Message, "Survey_Level1.xaml.cs/LViewFor_RPerson_ItemSelected");
                }
            }
        }

        /// <summary>
        /// Rebuilds MSelectRPersonlist from persons stored for the audit and tier and pre-selects
        /// those named in the dialog item's QRPerson, a pipe-separated string; e.g. QRPerson "X|Y"
        /// splits to ["X", "Y"], and a stored person named "X" is selected.
        /// </summary>
        void GetMultiListDataForRPerson(int _savedAuditNpk, int _tierNpk, int _tierLevel)
        {
            try
            {
                using (var ctx = new LocalDB())
                {
                    List<string> QRP = new List<string>();
                    // CustomDialog.BindingContext must be an SSurvey_LevelMerged; a null QRPerson
                    // leaves QRP empty, so nobody is pre-selected.
                    var Selectedlist = ((CustomDialog.BindingContext as SSurvey_LevelMerged).QRPerson != null) ? Regex.Split((CustomDialog.BindingContext as SSurvey_LevelMerged).QRPerson, "\\|") : null;
                    if (Selectedlist != null)
                    {
                        foreach (var item in Selectedlist)
                        {
                            QRP.Add(item);
                        }
                    }


                    var MData = ctx.GetRPersonList(_savedAuditNpk, _tierNpk, _tierLevel).ToList();
                    // With no stored persons nothing changes: MSelectRPersonlist keeps its
                    // previous value and the panel is not shown from here.
                    if (MData.Count() > 0)
                    {
                        MSelectRPersonlist = new List<SelectableData<LResponsiblePerson>>();

                        foreach (var QObj in MData)
                        {
                            var Test = QObj;
                            // Matching is by substring, so a stored name "Al" is selected when an
                            // entry reads "Alan"; Test is the same object as QObj, so the flag is
                            // set before cloning.
                            Test.IsSelected = (QRP.Count() > 0 && QRP.Where(p => p.Contains(QObj.Name)).FirstOrDefault() != null) ? true : false;

                            // Each wrapper holds a clone, so later edits change the clone and
                            // reach storage only through UpdateRPerson.
                            MSelectRPersonlist.Add(new SelectableData<LResponsiblePerson>() { Data = QObj.Clone(), Selected = QObj.IsSelected });
                        }

                        LViewFor_RPerson.BindingContext = MSelectRPersonlist;
                        LViewFor_RPerson.ItemsSource = MSelectRPersonlist;
                        LViewFor_RPerson.IsVisible = true;

                        // When App.DeviceType is true the notification font is 5 smaller and the
                        // Add button narrower, 90 instead of 110.
                        LblFor_ResponsiblePersonNotification.FontSize = (App.DeviceType) ? (App.LabelMicrofontSize - 5) : App.LabelMicrofontSize;

                        GFor_ResponsiblePerson.IsVisible = true;
                        BtnFor_RPersonComplete.IsVisible = true;
                        BtnFor_RPersonAdd.WidthRequest = (App.DeviceType) ? 90 : 110;
                    }
                }
            }
            catch (Exception ex)
            {
                using (var fileHelper = new FileHelper())
                {
                    fileHelper.WriteText(ex.Message, "Survey_Level1.xaml.cs/GetMultiListDataForRPerson");
                }
            }
        }

        /// <summary>
        /// Closes the panel and resets the inputs and edit mode; persons added earlier are already
        /// in LocalDB and stay there.
        /// </summary>
        void BtnFor_RPersonAbandon_Tapped(object sender, EventArgs e)
        {
            GFor_ResponsiblePerson.IsVisible = false;

            TbxFor_RPersonName.Text = "";
            TbxFor_RPersonRole.Text = "";
            BtnFor_RPersonAdd.Text = "Add";
            SelectedObjFor_RPerson = null;
        }

        /// <summary>
        /// MethodFor_SelectedQRPerson runs before the panel closes. When the Complete button's
        /// BindingContext is the string "IsNegativeAnswer", the root page becomes an ActionPage
        /// given the dialog item's QRPerson as read after that call.
        /// </summary>
        async void BtnFor_RPersonComplete_Tapped(object sender, EventArgs e)
        {
            MethodFor_SelectedQRPerson();

            GFor_ResponsiblePerson.IsVisible = false;
            TbxFor_RPersonName.Text = "";
            TbxFor_RPersonRole.Text = "";
            BtnFor_RPersonAdd.Text = "Add";
            SelectedObjFor_RPerson = null;

            if ((BtnFor_RPersonComplete.BindingContext as string) == "IsNegativeAnswer")
            {
                Application.Current.MainPage = new ActionPage("Question Page", (CustomDialog.BindingContext as SSurvey_LevelMerged).QRPerson);
            }
        }
    }
}
