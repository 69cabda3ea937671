/*
 * Runs a survey page's multi-select answer list and its three photo slots. A switch on a list row
 * either marks the matching row selected or clears it and then rebuilds the joined answer text,
 * or, for an "other" row, opens a free-text popup instead. Each photo slot has a button that
 * reveals take/pick options and a thumbnail whose tap opens a viewer, where drawing can be
 * switched on except on platforms whose name starts with "Windows". The viewer's title label ends
 * with the slot digit, and BtnFor_DrawDone_Clicked reads that digit back to pick the stored path.
 * Stored photo paths are '|'-separated entries tagged "{-N-}", read from _photoPaths or, when that
 * is blank, from SelectedObj.CPhoto.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace QuaveVan.View
{
    public partial class SurveyLevel1
    {
        #region Switch for check
        /// <summary>
        /// Handles a row switch in ListviewFor_MultiSelect. An "other" row opens the free-text
        /// popup and leaves the selection alone. Any other row is marked selected or cleared to
        /// match the switch, and then the Save button and EntrFor_Answer are recomputed from every
        /// selected row. Exceptions are written to the log file, not rethrown.
        /// </summary>
        private void Switchfor_CheckBox_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // A switch with no row bound to it has nothing to update.
                if (((Switch)sender).BindingContext == null) { return; }
                var SelectedItem = ((Switch)sender).BindingContext as SelectableData<Lweb_audit_setup_lookup>;
                // A switch that is on, for a row whose data is already selected, needs no change,
                // so repeated Toggled events for the same state stop here.
                if ((SelectedItem.Data.IsSelected && ((Switch)sender).IsToggled) || SelectedItem == null)
                {
                    return;
                }
                // Rows flagged IsOther are not toggled directly; they open a popup where the user
                // types the value.
                if (SelectedItem.Data.IsOther)
                {
                    GFor_PopupForOtherBg.IsVisible = true;
                    GFor_Other.IsVisible = true;
                    // The text box is emptied on each opening, so the popup never shows a value
                    // typed earlier.
                    TbxFor_Other.Text = "";
                    TbxFor_Other.Keyboard = Keyboard.Create(KeyboardFlags.None);
                    // The popup grid carries the chosen row as its binding context, and both popup
                    // buttons carry the list's name as a string, so their handlers can reach the
                    // row and the list it came from.
                    GFor_Other.BindingContext = SelectedItem;
                    BtnFor_PopUpForOther_Continue.BindingContext = "ListviewFor_MultiSelect";
                    BtnFor_PopUpForOther_Abandon.BindingContext = "ListviewFor_MultiSelect";
                    // Both button images are embedded resources of this assembly, and each stream
                    // is opened only when the image source is loaded.
                    BtnFor_PopUpForOther_Abandon.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_PopUpAbandon.png"));
                    BtnFor_PopUpForOther_Continue.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_PopUpComplete.png"));
                }
                else
                {
                    if (((Switch)sender).IsToggled)
                    {
                        // Select is lazy, so its side effect runs only on elements that
                        // FirstOrDefault pulls. Only the first row whose caption matches is
                        // marked, on both the wrapper (Selected) and its data (IsSelected). A
                        // later row with the same caption is untouched, and if no caption matches,
                        // _selectedItem is null.
                        var _selectedItem = ((ListviewFor_MultiSelect.ItemsSource).OfType<SelectableData<Lweb_audit_setup_lookup>>().Where(p => p.Data.caption == SelectedItem.Data.caption).Select(p =>
                        {
                            p.Selected = true;
                            p.Data.IsSelected = true;
                            return p;
                        })).FirstOrDefault();
                        int SelectedIndex = (ListviewFor_MultiSelect.ItemsSource).OfType<SelectableData<Lweb_audit_setup_lookup>>().ToList().IndexOf(_selectedItem);
                        (ListviewFor_MultiSelect.ItemsSource).OfType<SelectableData<Lweb_audit_setup_lookup>>().ToList().Remove(_selectedItem);
                        (ListviewFor_MultiSelect.ItemsSource).OfType<SelectableData<Lweb_audit_setup_lookup>>().ToList().Insert(SelectedIndex, _selectedItem);
                        // ItemsSource is replaced with a new list holding the same rows, so the
                        // ListView rebinds every row and shows the changed Selected values.
                        ListviewFor_MultiSelect.BindingContext = MultiSelectlist;
                        ListviewFor_MultiSelect.ItemsSource = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>().ToList();
                    }
                    else
                    {
                        // Same lazy pattern as the selecting branch: only the first row with a
                        // matching caption is cleared.
                        var _selectedItem = ((ListviewFor_MultiSelect.ItemsSource).OfType<SelectableData<Lweb_audit_setup_lookup>>().Where(p => p.Data.caption == SelectedItem.Data.caption).Select(p =>
                        {
                            p.Selected = false; p.Data.IsSelected = false;
                            return p;
                        })).FirstOrDefault();
                        int SelectedIndex = (ListviewFor_MultiSelect.ItemsSource).OfType<SelectableData<Lweb_audit_setup_lookup>>().ToList().IndexOf(_selectedItem);

                        (ListviewFor_MultiSelect.ItemsSource).OfType<SelectableData<Lweb_audit_setup_lookup>>().ToList().Remove(_selectedItem);
                        (ListviewFor_MultiSelect.ItemsSource).OfType<SelectableData<Lweb_audit_setup_lookup>>().ToList().Insert(SelectedIndex, _selectedItem);
                        ListviewFor_MultiSelect.BindingContext = MultiSelectlist;
                        ListviewFor_MultiSelect.ItemsSource = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Lweb_audit_setup_lookup>>().ToList();
                    }
                    // The answer is rebuilt from all rows, not just the one toggled, so it always
                    // mirrors the whole list.
                    if (((ListviewFor_MultiSelect.ItemsSource).OfType<SelectableData<Lweb_audit_setup_lookup>>().Where(p => p.Selected).ToList().Count()) > 0)
                    {
                        BtnFor_CustomDialog_Save.IsVisible = true;
                        // Captions are joined in list order. For example, with rows "Roof",
                        // "Gutter" and "Wall" and the first and third selected, the answer is
                        // "Roof-Wall".
                        EntrFor_Answer.Text = string.Join("-", (ListviewFor_MultiSelect.ItemsSource).OfType<SelectableData<Lweb_audit_setup_lookup>>().Where(p => p.Selected).Select(p => p.Data.caption).ToList());
                    }
                    else
                    {
                        // With nothing selected the Save button is hidden and the answer emptied,
                        // so this dialog cannot save an empty choice.
                        BtnFor_CustomDialog_Save.IsVisible = false;
                        EntrFor_Answer.Text = "";
                    }
                }

                // deselect item so it can be clicked again if switch is toggled
                ListviewFor_MultiSelect.SelectedItem = null;
            }
            catch (Exception ex)
            {
                // Only the message is logged, under this handler's tag; the UI stays in whatever
                // state it had reached when the exception was thrown.
                using (var Fio = new FileHelper()) { Fio.WriteText(ex.Message, "Survey_Levels1/Switchfor_CheckBox_Toggled");}
            }
        }
        #endregion
        #region Select for radio
        /// <summary>
        /// Opens the multi-select list for the question bound to the clicked button.
        /// GetMultiListData loads its rows, the answered-list and guidance panels are hidden, and
        /// the list fades in.
        /// </summary>
        private void BtnFor_SelectedMultiSelectList_Clicked(object sender, EventArgs e)
        {
            GetMultiListData((sender as Button).BindingContext as SSurvey_LevelMerged);
            SPanelFor_AnsweredMultiSelectList.IsVisible = false;
            SPanelFor_Guidance.IsVisible = false;
            SPnlFor_MultiSelectListView.IsVisible = true;
            // Opacity is set to 0 before the list becomes visible, so it first appears transparent
            // and then fades to full over 500 ms. FadeTo is not awaited, so the handler returns
            // while the animation runs.
            ListviewFor_MultiSelect.Opacity = 0;
            ListviewFor_MultiSelect.IsVisible = true;
            ListviewFor_MultiSelect.FadeTo(1.0, 500, Easing.CubicIn);
        }
        #endregion
        #region BtnPhotoOption1
        /// <summary>
        /// Hides all three photo buttons (through baseViewModel) and all three thumbnails, leaving
        /// only the take/pick panel for slot 1. The slot number passed on below tells TakeAPicture
        /// and PickAPicture which slot the picture belongs to.
        /// </summary>
        private void Btn1_Clicked(object sender, EventArgs Args)
        {
            baseViewModel.Btn1_Visibility = false;
            Img1.IsVisible = false;
            baseViewModel.Btn2_Visibility = false;
            Img2.IsVisible = false;
            baseViewModel.Btn3_Visibility = false;
            Img3.IsVisible = false;
            SPnlFor_Btn1.IsVisible = true;
        }

        /// <summary>
        /// Slot 1; the slot 2 and 3 handlers differ only in the number passed.
        /// </summary>
        private void Btn1_TakeAPicture_Clicked(object sender, EventArgs Args)
        {
            TakeAPicture(1);
        }

        private void Btn1_PickAPicture_Clicked(object sender, EventArgs Args)
        {
            PickAPicture(1);
        }
        #endregion
        #region Image view photo 1
        /// <summary>
        /// Opens the photo viewer for slot 1: it shows the title, the edit button for this device
        /// type and the Done button, loads the picture, and shows only slot 1's note editor.
        /// </summary>
        private void Img1_TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            SPanelFor_ModelWindowTitle.IsVisible = true;
            // When App.DeviceType is true the mobile edit button is shown, otherwise the tablet
            // one, so exactly one of the two is visible.
            BtnFor_EditMobileMode.IsVisible = App.DeviceType ? true : false;
            BtnFor_Edit_TabletMode.IsVisible = App.DeviceType ? false : true;
            BtnFor_DrawDone.IsVisible = true;
            SPnlFor_ImageToDraw.IsVisible = true;

            // The viewer is cleared first because SourceToSource assigns on a queued main-thread
            // action, or not at all when the thumbnail has no source; without this the previous
            // slot's picture could stay on screen.
            ImgToDraw.Source = null;
            SourceToSource(Img1, ImgToDraw, 1);
            // The trailing "1" is what BtnFor_DrawDone_Clicked reads to choose the slot, so this
            // title must keep ending with the slot digit.
            LblFor_ImageProcessTitle.Text = "Photo Note 1";
            LblFor_ImageToDrawTitle.Text = "Photo 1";

            EditorFor_Img1Note.IsVisible = true;
            EditorFor_Img2Note.IsVisible = false;
            EditorFor_Img3Note.IsVisible = false;

            CustomDialog.IsVisible = false;
        }
        #endregion
        #region BtnPhotoOption2
        /// <summary>
        /// Same as Btn1_Clicked, but it reveals the take/pick panel for slot 2.
        /// </summary>
        private void Btn2_Clicked(object sender, EventArgs Args)
        {
            baseViewModel.Btn1_Visibility = false;
            Img1.IsVisible = false;
            baseViewModel.Btn2_Visibility = false;
            Img2.IsVisible = false;
            baseViewModel.Btn3_Visibility = false;
            Img3.IsVisible = false;
            SPnlFor_Btn2.IsVisible = true;
        }

        private void Btn2_TakeAPicture_Clicked(object sender, EventArgs Args)
        {
            TakeAPicture(2);
        }

        private void Btn2_PickAPicture_Clicked(object sender, EventArgs Args)
        {
            PickAPicture(2);
        }
        #endregion
        #region Image view photo 2
        /// <summary>
        /// Opens the viewer for slot 2; the title's trailing "2" selects this slot when Done is
        /// clicked.
        /// </summary>
        private void Img2_TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            SPanelFor_ModelWindowTitle.IsVisible = true;
            BtnFor_EditMobileMode.IsVisible = App.DeviceType ? true : false;
            BtnFor_Edit_TabletMode.IsVisible = App.DeviceType ? false : true;
            BtnFor_DrawDone.IsVisible = true;
            SPnlFor_ImageToDraw.IsVisible = true;

            ImgToDraw.Source = null;
            SourceToSource(Img2, ImgToDraw, 2);
            LblFor_ImageProcessTitle.Text = "Photo Note 2";
            LblFor_ImageToDrawTitle.Text = "Photo 2";

            EditorFor_Img1Note.IsVisible = false;
            EditorFor_Img2Note.IsVisible = true;
            EditorFor_Img3Note.IsVisible = false;

            CustomDialog.IsVisible = false;
        }
        #endregion
        #region BtnPhotoOption3
        /// <summary>
        /// Same effect as Btn1_Clicked for slot 3. The statements are in a different order, but all
        /// of them complete within the handler, so the order has no visible effect.
        /// </summary>
        private void Btn3_Clicked(object sender, EventArgs Args)
        {
            Img1.IsVisible = false;
            baseViewModel.Btn1_Visibility = false;
            Img2.IsVisible = false;
            baseViewModel.Btn2_Visibility = false;
            Img3.IsVisible = false;
            SPnlFor_Btn3.IsVisible = true;
            baseViewModel.Btn3_Visibility = false;
        }

        private void Btn3_TakeAPicture_Clicked(object sender, EventArgs Args)
        {
            TakeAPicture(3);
        }

        private void Btn3_PickAPicture_Clicked(object sender, EventArgs Args)
        {
            PickAPicture(3);
        }
        #endregion
        #region Image view photo 3
        /// <summary>
        /// Opens the viewer for slot 3; the title's trailing "3" selects this slot when Done is
        /// clicked.
        /// </summary>
        private void Img3_TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            SPanelFor_ModelWindowTitle.IsVisible = true;
            BtnFor_EditMobileMode.IsVisible = App.DeviceType ? true : false;
            BtnFor_Edit_TabletMode.IsVisible = App.DeviceType ? false : true;
            BtnFor_DrawDone.IsVisible = true;
            SPnlFor_ImageToDraw.IsVisible = true;

            ImgToDraw.Source = null;
            SourceToSource(Img3, ImgToDraw, 3);
            LblFor_ImageProcessTitle.Text = "Photo Note 3";
            LblFor_ImageToDrawTitle.Text = "Photo 3";

            EditorFor_Img1Note.IsVisible = false;
            EditorFor_Img2Note.IsVisible = false;
            EditorFor_Img3Note.IsVisible = true;

            CustomDialog.IsVisible = false;
        }
        #endregion
        #region Update photo
        /// <summary>
        /// Rewrites a '|'-separated photo list, replacing each entry that contains "{-PhotoNo-}"
        /// with the tag followed by newphoto and keeping the others. For example,
        /// "{-1-}a.jpg|{-2-}b.jpg" with PhotoNo 2 and newphoto "c.jpg" gives
        /// "{-1-}a.jpg|{-2-}c.jpg". If no entry carries the tag, the list comes back unchanged and
        /// the new photo is not added. An empty cExisting returns "".
        /// </summary>
        private string UpdatePhotoField(string newphoto,int PhotoNo,string cExisting) {
            string cNew = "";
            string _cNew = "";
            var SPhoto = cExisting.Split('|');
            foreach (var _SPhoto in SPhoto) {
                // The tag is found anywhere in the entry, not only at its start, and every entry
                // containing it is replaced.
                if (_SPhoto.IndexOf("{-"+ PhotoNo.ToString() + "-}") > -1){
                    cNew = "{-" + PhotoNo.ToString() + "-}" + newphoto;
                }
                else{
                    cNew = _SPhoto;
                }
                // A separator is added only after some text has built up, so empty entries before
                // the first non-empty one are dropped, while empty entries after it are kept.
                if (_cNew != string.Empty) { _cNew += "|"; }
                _cNew += cNew;
            }
            return _cNew;
        }
        #endregion
        #region Basic photo function
        /// <summary>
        /// Copies one Image's source to another for slot _num. If the source image has none,
        /// nothing happens and the target keeps its current source. If the copied source is null
        /// when the queued action runs, the method falls back to loading slot _num's file from the
        /// stored path list.
        /// </summary>
        private void SourceToSource(Image _baseImg, Image _targetImg,int _num)
        {
            if (_baseImg.Source != null)
            {
                // The assignment is queued onto the main thread, so this method returns before the
                // target has changed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _targetImg.Source = _baseImg.Source;
                    if (_targetImg.Source == null)
                    {
                        using (var Fio = new FileHelper())
                        {
                            if (!string.IsNullOrWhiteSpace(_photoPaths))
                            {
                                // For example, with "{-1-}a.jpg|{-2-}b.jpg" and _num 2, the entry
                                // is "{-2-}b.jpg", and Substring(5) strips the five-character tag
                                // to give "b.jpg". The fixed length of 5 holds for single-digit
                                // slot numbers.
                                var _photoPath = _photoPaths.Split('|');
                                var nPhoto = _photoPath.Where(p => p.StartsWith("{-" + _num.ToString() + "-}")).FirstOrDefault();
                                if (!string.IsNullOrWhiteSpace(nPhoto) && Fio.Exists(nPhoto.Substring(5)))
                                {
                                    _targetImg.Source = ImageSource.FromStream(() => Fio.GetStream(nPhoto.Substring(5)));
                                    return;
                                }
                            }
                            else
                            {
                                // CPhoto is consulted only when _photoPaths is blank, not when
                                // _photoPaths merely lacks an entry for this slot.
                                if (SelectedObj != null && !string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                                {
                                    var _photoPath = SelectedObj.CPhoto.Split('|');
                                    var nPhoto = _photoPath.Where(p => p.StartsWith("{-" + _num.ToString() + "-}")).FirstOrDefault();
                                    if (!string.IsNullOrWhiteSpace(nPhoto) && Fio.Exists(nPhoto.Substring(5)))
                                    {
                                        _targetImg.Source = ImageSource.FromStream(() => Fio.GetStream(nPhoto.Substring(5)));
                                    }
                                }
                            }
                        }
                    }
                });
            }
        }
        #endregion
        #region Image process
        /// <summary>
        /// Switches the viewer into drawing mode from the mobile button. Setting IsPhotoDrawEnable
        /// makes the next Done click save the drawing instead of closing the viewer, and Done is
        /// relabelled "Continue".
        /// </summary>
        private void BtnFor_EditMobileMode_Clicked(object sender, EventArgs e)
        {
            using (var LDB = new LocalDB())
            {
                // Only platform names that start with "Windows" get the alert; "UWP" does not
                // match and continues into drawing mode. The alert is not awaited.
                if (Device.RuntimePlatform.StartsWith("Windows")){
                    DisplayAlert("Draw on picture","Not available with this version","Continue");
                }
                else{
                    IsPhotoDrawEnable = true;
                    CanvasView.IsVisible = true;
                    BtnFor_DrawDone.Text = "Continue";

                    // Both path collections are emptied before InvalidateSurface requests a
                    // repaint, so the canvas starts from a blank state for this edit.
                    inProgressPaths.Clear();
                    completedPaths.Clear();
                    CanvasView.InvalidateSurface();

                    // The edit button is hidden until a tap handler shows it again, so drawing
                    // mode cannot be restarted while it is active.
                    BtnFor_EditMobileMode.IsVisible = false;
                }                
            }

        }
        /// <summary>
        /// Same as the mobile handler, but it is started from and hides the tablet edit button.
        /// </summary>
        private void BtnFor_Edit_TabletMode_Clicked(object sender, EventArgs e)
        {
            using (var LDB = new LocalDB())
            {
                if (Device.RuntimePlatform.StartsWith("Windows")){
                    DisplayAlert("Draw on picture", "Not available with this version", "Continue");
                }
                else{
                    CanvasView.IsVisible = true;
                    IsPhotoDrawEnable = true;
                    BtnFor_DrawDone.Text = "Continue";

                    inProgressPaths.Clear();
                    completedPaths.Clear();
                    CanvasView.InvalidateSurface();

                    BtnFor_Edit_TabletMode.IsVisible = false;
                }
            }

        }
        /// <summary>
        /// Works in two phases. While drawing is on, a click clears IsPhotoDrawEnable and, on the
        /// platforms listed for the slot, queues TakeAScreenshot with the slot's stored path; the
        /// viewer stays open. The next click, with the flag off, closes the draw panel, shows
        /// GFor_ImageProcess and copies ImgToDraw into ImgToZoom. Without an edit, the first click
        /// closes the viewer directly.
        /// </summary>
        private void BtnFor_DrawDone_Clicked(object sender, EventArgs e)
        {
            if (IsPhotoDrawEnable)
            {
                IsPhotoDrawEnable = false;
                // The slot comes from the title's last character, so "Photo Note 2" gives "2". A
                // title that does not end in 1, 2 or 3 matches no case, and only the flag is
                // cleared.
                var _PhotoNum = LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1);
                switch (_PhotoNum)
                {
                    case "1":
                        {
                            // For slot 1 only iOS and Android run the save; on any other platform
                            // the click just clears the flag.
                            switch (Device.RuntimePlatform)
                            {
                                case Device.iOS:
                                case Device.Android: 
                                Device.BeginInvokeOnMainThread(() =>
                                { 
                                    if (ImgToDraw.Source != null)
                                    {
                                        // Lookup follows the same rule as SourceToSource: CPhoto
                                        // is used only when _photoPaths is blank, and if there is
                                        // no entry for the slot, no screenshot is taken.
                                        if (!string.IsNullOrWhiteSpace(_photoPaths))
                                        {
                                            var _photoPath = _photoPaths.Split('|');
                                            var nPhoto = _photoPath.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                            if (!string.IsNullOrWhiteSpace(nPhoto))
                                            {
                                                TakeAScreenshot(nPhoto.Substring(5), 1);
                                            }
                                        }
                                        else
                                        {
                                            if (SelectedObj != null && !string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                                            {
                                                var _photoPath = SelectedObj.CPhoto.Split('|');
                                                var nPhoto = _photoPath.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                if (!string.IsNullOrWhiteSpace(nPhoto))
                                                { 
                                                    TakeAScreenshot(nPhoto.Substring(5), 1);
                                                }
                                            }
                                        }
                                    }
                                });
                                break;
                            }
                        }
                        break;
                    case "2":
                        {
                            // Unlike slots 1 and 3, slot 2 also saves on the "Windows" and UWP
                            // platform names.
                            switch (Device.RuntimePlatform)
                            {
                                case Device.iOS:
                                case Device.Android:
                                case "Windows":
                                case Device.UWP:
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (ImgToDraw.Source != null)
                                    {
                                        if (!string.IsNullOrWhiteSpace(_photoPaths))
                                        {
                                            var _photoPath = _photoPaths.Split('|');
                                            var nPhoto = _photoPath.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                            if (!string.IsNullOrWhiteSpace(nPhoto))
                                            {
                                                TakeAScreenshot(nPhoto.Substring(5), 2);
                                            }
                                        }
                                        else
                                        {
                                            if (SelectedObj != null && !string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                                            {
                                                var _photoPath = SelectedObj.CPhoto.Split('|');
                                                var nPhoto = _photoPath.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                                if (!string.IsNullOrWhiteSpace(nPhoto))
                                                { 
                                                    TakeAScreenshot(nPhoto.Substring(5), 2);
                                                }
                                            }
                                        }
                                    }
                                });
                                break;
                            }
                        }
                        break;
                    case "3":
                        {
                            // Slot 3 saves on iOS and Android only, like slot 1.
                            switch (Device.RuntimePlatform)
                            {
                                case Device.iOS:
                                case Device.Android:
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (ImgToDraw.Source != null)
                                    {
                                        if (!string.IsNullOrWhiteSpace(_photoPaths))
                                        { 
                                            var _photoPath = _photoPaths.Split('|');
                                            var nPhoto = _photoPath.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                            if (!string.IsNullOrWhiteSpace(nPhoto))
                                            {
                                                TakeAScreenshot(nPhoto.Substring(5), 3);
                                            }
                                        }
                                        else
                                        {
                                            if (SelectedObj != null && !string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                                            {
                                                var _photoPath = SelectedObj.CPhoto.Split('|');
                                                var nPhoto = _photoPath.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                                if (!string.IsNullOrWhiteSpace(nPhoto))
                                                { 
                                                    TakeAScreenshot(nPhoto.Substring(5), 3);
                                                }
                                            }
                                        }
                                    }
                                });
                                break;
                            }
                        }
                        break;
                }
            }
            else
            {
                // The draw panel closes and the image process grid opens even when the slot digit
                // matches no case below.
                SPnlFor_ImageToDraw.IsVisible = false;
                GFor_ImageProcess.IsVisible = true;
                var _PhotoNum = LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1);
                switch (_PhotoNum)
                {
                    case "1":
                        {
                            // ImgToZoom gets ImgToDraw's current source, or else slot 1's file
                            // from the stored path list.
                            SourceToSource(ImgToDraw, ImgToZoom, 1);
                        }
                        break;
                    case "2":
                        {
                            SourceToSource(ImgToDraw, ImgToZoom, 2);
                        }
                        break;
                    case "3":
                        {
                            SourceToSource(ImgToDraw, ImgToZoom, 3);
                        }
                        break;
                }
            }

        }
        #endregion
    }
}
