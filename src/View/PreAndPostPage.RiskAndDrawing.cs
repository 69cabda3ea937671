/*
 * Handles the risk-rating and photo-drawing steps of the pre and post checklist page. When a
 * likelihood is picked and a severity is already chosen, the pair is looked up in the local risk
 * matrix table and its rating and colors are shown. Continue writes that rating into the selected
 * question item, and Abandon clears it. The photo handlers open a preview, let the user draw on a
 * canvas, and save a screen capture whose file path is kept in _photoPaths as '|'-separated
 * entries, each prefixed with '{-N-}'. Each save edits the item in PageVm.Items that matches
 * SelectedObj.OriginNpk, reinserts it at its index, writes it with UpdatePrePostQuestion, and
 * shows the complete button when no item has the color "Red".
 */
using Acr.UserDialogs;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.View.Bases;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class PreAndPostPage : ContentPage
    {
        /// <summary>
        /// Runs when a likelihood row is tapped. It records the choice, shows it in the title,
        /// highlights only that row, and works out the risk rating once a severity has also been
        /// chosen.
        /// </summary>
        private void Likelihood_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with a null item, so this
            // return stops that second call from running the rest of the handler.
            if (e.SelectedItem == null)
                return;

            // The choice is kept in a field so that BtnFor_RiskContinue_Clicked and
            // CalculateRiskMatrix can use its nId later. The list selection is then cleared so the
            // same row can be tapped again.
            SelectedLikelihoodObj = e.SelectedItem as LAudits_Risk_Likelihood;
            ((ListView) sender).SelectedItem = null;

            LblFor_TitleOfLikelihood.Text = $"Selected Likelihood :[{SelectedLikelihoodObj.cDesc}]";

            // The Select lambda resets every likelihood row to unselected grey. ToList is what
            // forces it to run, because the Select alone is lazy and would change nothing.
            PageVm.LikelihoodList.Select(p =>
                  {
                      p.IsSelected = false;
                      p.Color = "#CCCCCC";
                      return p;
                  }).ToList();

            // The rating needs both axes. If the severity has not been picked yet, only the
            // likelihood highlight changes, and the rating appears when the severity handler
            // supplies the other half.
            if(SelectedSeverityObj != null)
                CalculateRiskMatrix(SelectedSeverityObj.nId, SelectedLikelihoodObj.nId);

            // FirstOrDefault forces the lambda to run for just the first row whose nId matches,
            // marking it selected in the darker grey. If no row matches, nothing is marked.
            PageVm.LikelihoodList.Where(p => p.nId == SelectedLikelihoodObj.nId).Select(p =>
            {
                p.IsSelected = true;
                p.Color = "#a3a3a3";
                return p;
            }).FirstOrDefault();

            // The ListView's BindingContext is set again so that it rebinds to PageVm and shows
            // the new IsSelected and Color values.
            listViewFor_Likelihood.BindingContext = PageVm;
        }//end Likelihood_ItemSelected

        /// <summary>
        /// Returns the trimmed cRisk letter for the first matrix row with this severity and
        /// likelihood. For example, a stored "B " with trailing spaces gives "B". When a row is
        /// found, it also colors the rating frame and label from the row's Color and ColorText and
        /// shows the Continue button.
        /// </summary>
        private string CalculateRiskMatrix(int _severityID, int _likelihoodID)
        {
            // The result stays "" when no matrix row matches or when the database or color parsing
            // throws. In those cases the display is left as it was and callers receive an empty
            // rating.
            string result = "";
            try
            {
                using (LocalDB Db = new LocalDB())
                {
                    // The whole risk matrix table is loaded and then filtered in memory. Only the
                    // first row for the severity and likelihood pair is used.
                    var Matrix = Db.GetAllLAudits_Risk_Matrix().Where(p => p.nSeverity == _severityID && p.nLikelihood == _likelihoodID).FirstOrDefault();
                    if (Matrix != null)
                    {
                        result = Matrix.cRisk.TrimEnd();
                        FrameFor_RiskRateDisplay.BackgroundColor = Color.FromHex(Matrix.Color);
                        LblFor_RiskRateDisplay.TextColor = Color.FromHex(Matrix.ColorText);

                        LblFor_RiskRateDisplay.Text = $"Risk Rating [{result}]";
                        FrameFor_RiskRateDisplay.IsVisible = true;
                        BtnFor_RiskContinue.IsVisible = true;
                    }
                    return result;
                }
            }
            catch(Exception)
            {
                return result;
            }
        }//end CalculateRiskMatrix

        // Clear Out and SELF ABANDON
        private void BtnFor_RiskAbandon_Clicked(object sender, EventArgs e)
        {
            // The risk panel and its Continue button are hidden before the database work, so they
            // close even if saving throws and the error alert appears.
            PageVm.IsRiskMatrixOn = false;
            FrameFor_RiskRateDisplay.IsVisible = false;
            BtnFor_RiskContinue.IsVisible = false;
            CustomDialog.IsVisible = false;

            try
            {
                using (LocalDB Db = new LocalDB())
                {
                    LblFor_TitleOfSeverity.Text = "Select Severity";
                    LblFor_TitleOfLikelihood.Text = "Select Likelihood";

                    // Clears the risk answer on the selected item. A type 8 question takes
                    // SelectedObj's own color, and any other type goes back to the "#a9d668"
                    // green. PhotoNames holds the encoded rating, and it is blanked along with
                    // CAnswer.
                    var thisObj = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk).Select(p =>
                        {
                            p.color = SelectedObj.type == 8 ? SelectedObj.color : "#a9d668";
                            p.PhotoNames = "";
                            p.CAnswer = "";
                            return p;
                        }).FirstOrDefault();

                    // Removing the item and inserting it again at the same index makes a bound
                    // list see a change at that position and redraw the row. This is needed
                    // because editing the item's properties alone may not refresh it.
                    int i = PageVm.Items.IndexOf(thisObj);
                    PageVm.Items.Remove(thisObj);
                    PageVm.Items.Insert(i, thisObj);

                    // The cleared answer is written to the local database straight away, so it
                    // stays cleared if the page is reloaded.
                    Db.UpdatePrePostQuestion(thisObj);

                    // Make Sure Radio Buttons are clear
                    if (listViewFor_Severity.ItemsSource != null && SelectedSeverityObj != null)
                    {
                        // Only the ListView's own selection is cleared here. The IsSelected and
                        // Color highlight on each row is reset separately below.
                        listViewFor_Severity.SelectedItem = null;
                    }

                    if (listViewFor_Likelihood.ItemsSource != null && SelectedLikelihoodObj != null)
                    {
                        listViewFor_Likelihood.SelectedItem = null;
                    }

                    // ToList forces the lazy Select to run, which resets every severity row to
                    // unselected grey. The next block does the same for the likelihood rows.
                    PageVm.SeverityList.Select(p =>
                    {
                        p.IsSelected = false;
                        p.Color = "#CCCCCC";
                        return p;
                    }).ToList();

                    PageVm.LikelihoodList.Select(p =>
                        {
                            p.IsSelected = false;
                            p.Color = "#CCCCCC";
                            return p;
                        }).ToList();

                    listViewFor_Severity.BindingContext = PageVm;
                    listViewFor_Likelihood.BindingContext = PageVm;
                    // Both choices are set to null so that a later tap on the other list cannot
                    // calculate a rating from a stale choice.
                    SelectedSeverityObj = null;
                    SelectedLikelihoodObj = null;

                    ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                    PageVm.IsRiskMatrixOn = false;

                    CustomDialog.IsVisible = false;

                    // The color is compared to the exact string "Red", so only items stored with
                    // that value hold back the complete button. None of the hex colors set in this
                    // file count.
                    var pCounter = PageVm.Items.Where(p => p.color == "Red").Count();
                    if(pCounter <= 0)
                    {
                        // Tick Complet button back
                        BtnFor_AllComplated.IsVisible = true;
                    }
                }//end database
            }
            catch (Exception ex)
            {
                DisplayAlert("Error Saving Risk", $"there was an Error Saving the Risk Field\n\n{ex.Message}", "Close");
            }
        }//end BtnFor_RiskAbandon_Clicked

        // The ADD Clear Out
        private void BtnFor_RiskContinue_Clicked(object sender, EventArgs e)
        {
            // Saves the chosen rating onto the selected question item. It does nothing unless both
            // a severity and a likelihood are chosen, and any exception becomes an error alert.
            try
            {
                if (SelectedSeverityObj != null && SelectedLikelihoodObj != null)
                {
                    using (LocalDB Db = new LocalDB())
                    {
                        string coloure = "";
                        // The matrix is looked up again here, and the rating label is shown and
                        // colored as a side effect. The returned letter decides the item's color.
                        var txt = CalculateRiskMatrix(SelectedSeverityObj.nId, SelectedLikelihoodObj.nId);

                        // Letters A to D map to red, orange, yellow and green. Any other result,
                        // including "" when no matrix row matched, leaves the color as an empty
                        // string.
                        switch (txt)
                        {
                            case "A":
                                coloure = "#FF0000";
                                break;
                            case "B":
                                coloure = "#ffa500";
                                break;
                            case "C":
                                coloure = "#ffff00";
                                break;
                            case "D":
                                coloure = "#008000";
                                break;
                        }

                        var thisObj = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk).Select(p =>
                        {
                            p.color = coloure;
                            // The rating is stored as "letter|severityId|likelihoodId " with a
                            // trailing space. For example, rating B with severity 2 and likelihood
                            // 3 gives "B|2|3 ". The matrix is queried a third time to build this
                            // string.
                            p.PhotoNames = $"{CalculateRiskMatrix(SelectedSeverityObj.nId, SelectedLikelihoodObj.nId)}|{SelectedSeverityObj.nId}|{SelectedLikelihoodObj.nId} ";
                            // The answer copies the label text, which CalculateRiskMatrix has just
                            // set to something like "Risk Rating [B]". If the label is blank, the
                            // answer is "--".
                            p.CAnswer = string.IsNullOrWhiteSpace(LblFor_RiskRateDisplay.Text) ? "--" : LblFor_RiskRateDisplay.Text;
                            return p;
                        }).FirstOrDefault();

                        // The item is reinserted at its index so the list redraws the row, and
                        // then it is saved to the local database.
                        int i = PageVm.Items.IndexOf(thisObj);
                        PageVm.Items.Remove(thisObj);
                        PageVm.Items.Insert(i, thisObj);
                        Db.UpdatePrePostQuestion(thisObj);

                        ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
                        PageVm.IsRiskMatrixOn = false;

                        CustomDialog.IsVisible = false;

                        // The complete button is shown again once no item is still marked "Red".
                        var pCounter = PageVm.Items.Where(p => p.color == "Red").Count();
                        if (pCounter <= 0)
                        {
                            // Tick Complet button back
                            BtnFor_AllComplated.IsVisible = true;
                        }
                    }//end database
                }//end is selected
            }
            catch (Exception ex)
            {
                DisplayAlert("Error Saving Risk", $"there was an Error Saving the Risk Field\n\n{ex.Message}", "Close");
            }
        }//end BtnFor_RiskContinue_Clicked

        /// <summary>
        /// Swaps the photo button and the thumbnail for the panel that offers taking or picking a
        /// picture.
        /// </summary>
        private void Btn1_Clicked(object sender, EventArgs Args)
        {
            Btn1.IsVisible = false;
            Img1.IsVisible = false;
            SPnlFor_Btn1.IsVisible = true;
        }//end Btn1_Clicked

        private void Btn1_TakeAPicture_Clicked(object sender, EventArgs Args)
        {
            TakeAPicture();
        }//end Btn1_TakeAPicture_Clicked

        private void Btn1_PickAPicture_Clicked(object sender, EventArgs Args)
        {
            PickAPicture();
        }//end Btn1_PickAPicture_Clicked

        // lbl to for popup preview pre and post picture
        private void Img1_TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            SPanelFor_ModelWindowTitle.IsVisible = true;
            // When App.DeviceType is true, only the mobile edit button is shown. Otherwise only
            // the tablet edit button is shown.
            BtnFor_EditMobileMode.IsVisible = (App.DeviceType) ? true : false;
            BtnFor_Edit_TabletMode.IsVisible = (App.DeviceType) ? false : true;
            BtnFor_DrawDone.IsVisible = true; 
            SPnlFor_ImageToDraw.IsVisible = true;

            // The target is cleared first, so a photo from an earlier item is not shown while the
            // new source is copied in.
            ImgToDraw.Source = null;
            // SourceToSource also saves the selected item as answered with the current photo
            // fields, so opening the preview writes to the database too.
            SourceToSource(Img1, ImgToDraw, 1);
            LblFor_ImageProcessTitle.Text = "Photo Note";
            LblFor_ImageToDrawTitle.Text = "Photo";
            EditorFor_Img1Note.IsVisible = true;
            CustomDialog.IsVisible = false;
        }//end Img1_TapGestureRecognizerTapped

        /// <summary>
        /// Copies The Source of 1 Image to another Image
        /// </summary>
        /// <param name="_baseImg"></param>
        /// <param name="_targetImg"></param>
        private void SourceToSource(Xamarin.Forms.Image _baseImg, Xamarin.Forms.Image _targetImg, int _num)
        {
            if (_baseImg.Source != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _targetImg.Source = _baseImg.Source;
                    // If the copied source is still null, the photo is loaded from the file path
                    // stored for number _num. It looks in _photoPaths first, and falls back to
                    // SelectedObj.CPhoto only when _photoPaths is blank.
                    if (_targetImg.Source == null)
                    {
                        using (FileHelper Fio = new FileHelper())
                        {
                            if (!string.IsNullOrWhiteSpace(_photoPaths))
                            {
                                // Entries look like "{-1-}/path/a.jpg|{-2-}/path/b.jpg". For _num
                                // 1, the first entry is chosen, and Substring(5) removes the
                                // five-character "{-1-}" prefix to leave "/path/a.jpg". The prefix
                                // is five characters only for a one-digit number.
                                var x = Regex.Split(_photoPaths, "\\|");
                                var nPhoto = x.Where(p => p.StartsWith("{-" + _num.ToString() + "-}")).FirstOrDefault();
                                if (!string.IsNullOrWhiteSpace(nPhoto) && Fio.Exists(nPhoto.Substring(5)))
                                {
                                    // The image is given a stream factory rather than an open
                                    // stream, so the file is read whenever the image needs to load
                                    // it.
                                    _targetImg.Source = ImageSource.FromStream(() => Fio.GetStream(nPhoto.Substring(5)));
                                    return;
                                }
                            }
                            else
                            {
                                if (SelectedObj != null && !string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                                {
                                    var x = Regex.Split(SelectedObj.CPhoto, "\\|");
                                    var nPhoto = x.Where(p => p.StartsWith("{-" + _num.ToString() + "-}")).FirstOrDefault();
                                    if (!string.IsNullOrWhiteSpace(nPhoto) && Fio.Exists(nPhoto.Substring(5)))
                                    {
                                        _targetImg.Source = ImageSource.FromStream(() => Fio.GetStream(nPhoto.Substring(5)));
                                    }
                                }
                            }
                        }//end using
                    }
                });
            }

            // This update runs right away, without waiting for the queued copy above. It uses the
            // current _photoPaths, _photoNames and note text.
            var thisObj = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk).Select(p =>
            {
                p.color = "#a9d668";
                p.CAnswer = "Photo selected";
                p.CPhoto = _photoPaths;
                p.CPhotoShowHide = true;
                p.PhotoNames = _photoNames;
                // A blank photo note is stored as "" rather than null or whitespace.
                p.PhotoNotes = (!string.IsNullOrWhiteSpace(EditorFor_Img1Note.Text)) ? EditorFor_Img1Note.Text : "";
                return p;
            }).FirstOrDefault();

            int i = PageVm.Items.IndexOf(thisObj);
            PageVm.Items.Remove(thisObj);
            PageVm.Items.Insert(i, thisObj);

            using (LocalDB Db = new LocalDB())
            {
                Db.UpdatePrePostQuestion(thisObj);
            }//end db

            ListViewFor_PreAndPost.ItemsSource = PageVm.Items;

            var pCounter = PageVm.Items.Where(p => p.color == "Red").Count();
            if (pCounter <= 0)
            {
                // Tick Complet button back
                BtnFor_AllComplated.IsVisible = true;
            }
            // The subtitle is cleared after every photo update.
            LblFor_SubTitle.Text = "";

        }//end SourceToSource()

        private async void BtnFor_Edit_TabletMode_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert returns true for the first button, "Draw". Any other choice opens the
            // panel for deleting the photo or adding a note.
            if (await DisplayAlert("Edit", "Please select your choice", "Draw", "Delete / Photo note"))
            {
                using (LocalDB Db = new LocalDB())
                {

                    // On platforms whose name starts with "Windows", drawing is refused with a
                    // message and nothing else changes.
                    if (Device.RuntimePlatform.StartsWith("Windows"))
                    {
                        await DisplayAlert("Draw on picture", "Not available with this version", "Continue");
                        return;
                    }

                    // IsPhotoDrawEnable tells BtnFor_DrawDone_Clicked to save a capture instead of
                    // just closing. Clearing both stroke lists and invalidating the canvas makes
                    // it start empty.
                    IsPhotoDrawEnable = true;
                    CanvasView.IsVisible = true;
                    BtnFor_DrawDone.Text = "Continue";
                    inProgressPaths.Clear();
                    completedPaths.Clear();
                    CanvasView.InvalidateSurface();
                    BtnFor_Edit_TabletMode.IsVisible = false;
                }
            }
            else
            {
                // For delete or note, the preview and the main list are hidden and the
                // image-processing panel is shown in the dialog. The complete button is hidden
                // while this panel is open.
                GridFor_ImgProcess.IsVisible = false;
                SPnlFor_ImageToDraw.IsVisible = false;
                ListViewFor_PreAndPost.IsVisible = false;
                SPnlFor_ImageProcess.IsVisible = true;
                CustomDialog.IsVisible = true;
                BtnFor_AllComplated.IsVisible = false;
            }
        }//end BtnFor_Edit_TabletMode_Clicked

        private async void BtnFor_EditMobileMode_Clicked(object sender, EventArgs e)
        {
            // Same flow as the tablet handler. Here the drawing panel is also made visible, and
            // the mobile edit button is the one hidden.
            if (await DisplayAlert("Edit", "Please select your choice", "Draw", "Delete / Photo note"))
            {
                if (Device.RuntimePlatform.StartsWith("Windows"))
                {
                    await DisplayAlert("Draw on picture", "Not available with this version", "Continue");
                    return;
                }

                SPnlFor_ImageToDraw.IsVisible = true;
                IsPhotoDrawEnable = true;
                CanvasView.IsVisible = true;
                BtnFor_DrawDone.Text = "Continue";
                inProgressPaths.Clear();
                completedPaths.Clear();
                CanvasView.InvalidateSurface();
                BtnFor_EditMobileMode.IsVisible = false;
            }
            else
            {
                GridFor_ImgProcess.IsVisible = false;
                SPnlFor_ImageToDraw.IsVisible = false;
                ListViewFor_PreAndPost.IsVisible = false;
                BtnFor_AllComplated.IsVisible = false;

                CustomDialog.IsVisible = true;
                SPnlFor_ImageProcess.IsVisible = true;
            }
        }//end BtnFor_EditMobileMode_Clicked

        /// <summary>
        /// Ends a photo session. After drawing, it saves a screen capture over photo number 1 and
        /// updates the item. Without drawing, it only saves the item and closes the photo panels.
        /// </summary>
        private void BtnFor_DrawDone_Clicked(object sender, EventArgs e)
        {
            if (IsPhotoDrawEnable)
            {
                // The flag is reset first, so the next press of this button takes the plain save
                // path unless drawing is turned on again.
                IsPhotoDrawEnable = false;

                // The screenshot is only taken on iOS and Android. On other platforms, the drawing
                // is dropped and just the item fields are saved.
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
                                    var x = Regex.Split(_photoPaths, "\\|");
                                    // The capture always goes to the path of photo 1. That path is
                                    // taken from _photoPaths or, when _photoPaths is blank, from
                                    // SelectedObj.CPhoto, and the "{-1-}" prefix is removed with
                                    // Substring(5).
                                    var nPhoto = x.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                    if (!string.IsNullOrWhiteSpace(nPhoto))
                                    {
                                        TakeAScreenshot(nPhoto.Substring(5), 1);
                                    }
                                }
                                else
                                {
                                    if (SelectedObj != null && !string.IsNullOrWhiteSpace(SelectedObj.CPhoto))
                                    {
                                        var x = Regex.Split(SelectedObj.CPhoto, "\\|");
                                        var nPhoto = x.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                        if (!string.IsNullOrWhiteSpace(nPhoto))
                                        {
                                            TakeAScreenshot(nPhoto.Substring(5), 1);
                                        }
                                    }
                                }//end else

                            }
                        }); 
                        break;
                }

                // This update is not inside the queued screenshot callback. It is made with the
                // photo fields as they stand when this line runs.
                var thisObj = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk).Select(p =>
                {
                    p.color = "#a9d668";
                    p.CAnswer = "Photo selected";
                    p.CPhoto = _photoPaths;
                    p.CPhotoShowHide = true;
                    p.PhotoNames = _photoNames;
                    p.PhotoNotes = (!string.IsNullOrWhiteSpace(EditorFor_Img1Note.Text)) ? EditorFor_Img1Note.Text : "";

                    return p;
                }).FirstOrDefault();

                int i = PageVm.Items.IndexOf(thisObj);
                PageVm.Items.Remove(thisObj);
                PageVm.Items.Insert(i, thisObj);

                using (LocalDB Db = new LocalDB())
                {
                    Db.UpdatePrePostQuestion(thisObj);
                }//end db
            }
            else
            {
                // The plain path saves the note and photo fields, returns to the checklist view,
                // and lets CheckAllCompleted refresh the completion state.
                var thisObj = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk).Select(p =>
                {
                    p.color = "#a9d668";
                    p.CAnswer = "Photo selected";
                    p.CPhoto = _photoPaths;
                    p.CPhotoShowHide = true;
                    p.PhotoNames = _photoNames;
                    p.PhotoNotes = (!string.IsNullOrWhiteSpace(EditorFor_Img1Note.Text)) ? EditorFor_Img1Note.Text : "";

                    return p;
                }).FirstOrDefault();

                int i = PageVm.Items.IndexOf(thisObj);
                PageVm.Items.Remove(thisObj);
                PageVm.Items.Insert(i, thisObj);

                using (LocalDB Db = new LocalDB())
                {
                    Db.UpdatePrePostQuestion(thisObj);
                }//end db

                SPnlFor_ImageToDraw.IsVisible = false;
                SPnlFor_ImageProcess.IsVisible = false;
                CustomDialog.IsVisible = false;
                ListViewFor_PreAndPost.IsVisible = true;
                CheckAllCompleted();
            }
        }//end BtnFor_DrawDone_Clicked

        /// <summary>
        /// Reads the whole picked or taken media file into a byte array the size of the stream's
        /// Length and returns it as a Base64 string.
        /// </summary>
        private async Task<string> ConvertToBse64(MediaFile _File)
        {
            using (Stream fileStream = _File.GetStream())
            {
                byte[] bytes = new byte[fileStream.Length];
                await fileStream.ReadAsync(bytes, 0, (int)fileStream.Length);
                fileStream.Dispose();
                return Convert.ToBase64String(bytes);
            }
        }//end ConvertToBse64

        /// <summary>
        /// Captures the drawn-on photo to a file and records that path as photo number _num in
        /// _photoPaths. It then reloads the preview from the file, saves the item through
        /// SourceToSource, and clears the drawing canvas.
        /// </summary>
        private string TakeAScreenshot(string _photoPath, int _num)
        {
            string Status = "";
            // The title bar and image title are hidden before the capture, so they are left out of
            // the captured image. The title bar is shown again after saving.
            SPanelFor_ModelWindowTitle.IsVisible = false;
            LblFor_ImageToDrawTitle.IsVisible = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                ScreenshotManager Scr = new ScreenshotManager();
                // A non-empty string from Capture counts as success. An empty or null result sets
                // Status to "Fail", and the canvas is left as it is.
                var capture = Scr.Capture(_photoPath);

                if (!string.IsNullOrWhiteSpace(capture))
                {
                    using (FileHelper Fio = new FileHelper())
                    {
                        if (Device.RuntimePlatform.StartsWith("Android"))
                        {
                            // On Android, the saved path is rebuilt under the DCIM folder using
                            // the file name after the last '/'. For example, "/data/app/IMG_1.jpg"
                            // becomes "/storage/emulated/0/DCIM/IMG_1.jpg". On other platforms,
                            // the path returned by Capture is used.
                            var x = _photoPath.LastIndexOf("/") +1;
                            _photoPath = "/storage/emulated/0/DCIM/" + _photoPath.Substring(x, _photoPath.Length - x);
                            // UpdatePhotoField receives the new path, the photo number and the
                            // current list, and its result replaces _photoPaths. SourceToSource
                            // and the save below then read this new value.
                            _photoPaths = UpdatePhotoField(_photoPath, _num, _photoPaths);
                        }
                        else
                        {
                            _photoPath = capture;
                            _photoPaths = UpdatePhotoField(_photoPath, _num, _photoPaths);
                        }

                        // The preview is reloaded and the item saved only if the file is actually
                        // there. If the file is missing, the panels stay open and only the canvas
                        // is reset.
                        if (Fio.Exists(_photoPath))
                        {
                            if(_num == 1)
                            {
                                // Only photo 1 has a thumbnail in this code, so Img1 is cleared
                                // only for that number.
                                Img1.Source = null;
                            }

                            ImgToZoom.Source = null;
                            ImgToDraw.Source = null;
                            ImgToDraw.Source = ImageSource.FromStream(() => { return Fio.GetStream(_photoPath); });
                            // SourceToSource copies the new preview into the zoom image and also
                            // saves the selected item with the updated _photoPaths.
                            SourceToSource(ImgToDraw, ImgToZoom, _num);

                            SPnlFor_ImageToDraw.IsVisible = false;
                            SPnlFor_ImageProcess.IsVisible = false;
                            CustomDialog.IsVisible = false;
                            ListViewFor_PreAndPost.IsVisible = true;
                            CheckAllCompleted();
                        }
                        else
                        {
                            Status = "Fail";
                        }

                        SPanelFor_ModelWindowTitle.IsVisible = true;

                        // The strokes are cleared and the canvas hidden whether or not the file
                        // was found, so the next drawing starts blank.
                        inProgressPaths.Clear();
                        completedPaths.Clear();
                        CanvasView.InvalidateSurface();
                        CanvasView.IsVisible = false;
                    }//end using
                    // This sets "Success" after the file check, which replaces the "Fail" set when
                    // the file was missing.
                    Status = "Success";
                    return;

                }
                Status = "Fail";
                return;
            });


            // Returns whatever Status holds at this point. Status is only changed inside the
            // callback queued above.
            return Status;
        }//end TakeAScreenshot
    }//end class
}//end name space
