/*
 * Handles the photo side of the survey page: finger drawing on a SkiaSharp canvas, picking or
 * taking up to three photos, and collecting one note per photo. Touch events build one SKPath per
 * finger in inProgressPaths, move finished strokes into completedPaths, and each change
 * invalidates the canvas so OnCanvasViewPaintSurface redraws both sets. PickAPicture and
 * TakeAPicture fill slot 1, 2 or 3, tag its path and name with "{-N-}", append them to the
 * pipe-separated _photoPaths and _photoNames, and open the note panel titled "Photo Note N".
 * BtnFor_Done_Clicked then reads N from the last character of that title and passes the tagged
 * note text to ProcessFor_PhotoNotes, which merges it into _photoNotes. ClearImages empties the
 * three slots and shows their capture buttons again.
 */
using Acr.UserDialogs;
using QuaveVan.Common;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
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
using TouchTracking;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {

        //Canva Dawing
        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            // Each finger is tracked by args.Id, so several strokes can be drawn at once; every
            // branch checks the dictionary first, so events for an unknown Id are ignored.
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    // A repeated Pressed for an Id that already has a live path is ignored, and
                    // the existing stroke is kept.
                    if (!inProgressPaths.ContainsKey(args.Id))
                    {
                        SKPath path = new SKPath();
                        // The path starts at the touch point, converted from view units to canvas
                        // pixels.
                        path.MoveTo(ConvertToPixel(args.Location));
                        inProgressPaths.Add(args.Id, path);
                        // InvalidateSurface queues a repaint, which runs OnCanvasViewPaintSurface.
                        CanvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Moved:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        // Each move extends that finger's path with a straight segment to the new
                        // point.
                        inProgressPaths[args.Id].LineTo(ConvertToPixel(args.Location));
                        CanvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Released:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        // On release the stroke becomes permanent: it moves to completedPaths and
                        // leaves the dictionary, so the same Id can start a new stroke later.
                        completedPaths.Add(inProgressPaths[args.Id]);
                        inProgressPaths.Remove(args.Id);
                        CanvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Cancelled:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        // A cancelled touch drops its stroke entirely instead of keeping it.
                        inProgressPaths.Remove(args.Id);
                        CanvasView.InvalidateSurface();
                    }
                    break;
            }
        }
        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKCanvas canvas = args.Surface.Canvas;
            // The canvas is cleared and every stroke is redrawn on each paint, so all drawing
            // lives in the two path collections.
            canvas.Clear();

            foreach (SKPath path in completedPaths)
            {
                canvas.DrawPath(path, paint);
            }

            // Live strokes are drawn after completed ones, so they appear on top; both sets use
            // the same shared paint.
            foreach (SKPath path in inProgressPaths.Values)
            {
                canvas.DrawPath(path, paint);
            }
        }
        SKPoint ConvertToPixel(Point pt)
        {
            // Scales each axis from device-independent units to canvas pixels: with
            // CanvasSize.Width 1080, Width 360 and pt.X 100, X becomes 1080 * 100 / 360 = 300.
            return new SKPoint((float)(CanvasView.CanvasSize.Width * pt.X / CanvasView.Width),
                               (float)(CanvasView.CanvasSize.Height * pt.Y / CanvasView.Height));
        }

        //Clear Dto
        public void ClearImages()
        {
            // Resets all three photo slots: each image is emptied and hidden and its capture
            // button shown through the view model; _photoNames, _photoPaths and _photoNotes are
            // left as they are.
            Img1.Source = null;
            Img1.IsVisible = false;
            baseViewModel.Btn1_Visibility = true;
            Img2.Source = null;
            Img2.IsVisible = false;
            baseViewModel.Btn2_Visibility = true;
            Img3.Source = null;
            Img3.IsVisible = false;
            baseViewModel.Btn3_Visibility = true;
        }
        private async Task<string> ConvertToBse64(MediaFile _File)
        {
            // Reads the whole file into a buffer sized to the stream length and returns it as a
            // Base64 string.
            using (var fileStream = _File.GetStream())
            {
                byte[] bytes = new byte[fileStream.Length];
                await fileStream.ReadAsync(bytes, 0, (int)fileStream.Length);
                fileStream.Dispose();
                return Convert.ToBase64String(bytes);
            }
        }

        //Bottom Pnl For Img Processing"
        private void BtnFor_Done_Clicked(object sender, EventArgs Args)
        {
            // Restores the zoomed image to its unfocused height of 530, matching the editor
            // Unfocused handlers.
            ImgToZoom.HeightRequest = 530;
            if (!string.IsNullOrWhiteSpace(LblFor_ImageProcessTitle.Text))
            {
                // The photo number is the last character of the panel title set by PickAPicture or
                // TakeAPicture, e.g. "Photo Note 2" gives "2"; any other last character skips the
                // merge.
                switch (LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1))//Photo no
                {
                    case "1":
                        // Tag and note are joined directly, e.g. note "cracked tile" becomes
                        // "{-1-}cracked tile"; a "|" inside the note splits it into more segments
                        // in ProcessFor_PhotoNotes.
                        ProcessFor_PhotoNotes("{-1-}" + EditorFor_Img1Note.Text);
                        break;
                    case "2":
                        ProcessFor_PhotoNotes("{-2-}" + EditorFor_Img2Note.Text);
                        break;
                    case "3":
                        ProcessFor_PhotoNotes("{-3-}" + EditorFor_Img3Note.Text);
                        break;
                }
            }

            //Hide Img & Dialog
            ImgToZoom.Source = null;
            // Clearing the title makes a later Done without a new photo skip the note merge.
            LblFor_ImageProcessTitle.Text = "";
            EditorFor_Img1Note.IsVisible = false;
            EditorFor_Img2Note.IsVisible = false;
            EditorFor_Img3Note.IsVisible = false;
            GFor_ImageProcess.IsVisible = false;

            // The photo panel and all three note editors are hidden and the main dialog, hidden by
            // the capture methods, is shown again.
            CustomDialog.IsVisible = true;
        }
        private void EditorFor_Img1Note_Focused(object sender, FocusEventArgs e)
        {
            // While a note editor has focus, the zoomed image shrinks by 200 units (530 to 330)
            // and the editor grows by the same 200 (180 to 380); the Unfocused handler puts both
            // back.
            ImgToZoom.HeightRequest = 330;
            EditorFor_Img1Note.HeightRequest = 380;
        }
        private void EditorFor_Img1Note_Unfocused(object sender, FocusEventArgs e)
        {
            ImgToZoom.HeightRequest = 530;
            EditorFor_Img1Note.HeightRequest = 180;
        }
        private void EditorFor_Img2Note_Focused(object sender, FocusEventArgs e)
        {
            // Same resize as the note 1 editor, applied to the note 2 editor.
            ImgToZoom.HeightRequest = 330;
            EditorFor_Img2Note.HeightRequest = 380;
        }
        private void EditorFor_Img2Note_Unfocused(object sender, FocusEventArgs e)
        {
            ImgToZoom.HeightRequest = 530;
            EditorFor_Img2Note.HeightRequest = 180;
        }
        private void EditorFor_Img3Note_Focused(object sender, FocusEventArgs e)
        {
            // Same resize as the note 1 editor, applied to the note 3 editor.
            ImgToZoom.HeightRequest = 330;
            EditorFor_Img3Note.HeightRequest = 380;
        }
        private void EditorFor_Img3Note_Unfocused(object sender, FocusEventArgs e)
        {
            ImgToZoom.HeightRequest = 530;
            EditorFor_Img3Note.HeightRequest = 180;
        }

        //Pattern Recognization For Photo Notes
        public void ProcessFor_PhotoNotes(string PaternetPictureNote)
        {
            //{-1-}                       -To get the note number
            //{-1-}word1|{-1-}word1|word2 -To get one photo each note and check if there are repeated notes

            string[] photoNotes_ArrayOne = Regex.Split(PaternetPictureNote, @"\|");

            // The input is split on "|"; when _photoNotes is empty the input is stored whole,
            // otherwise each tagged segment replaces the stored segment with the same tag or is
            // appended. Example: _photoNotes "{-1-}old|{-2-}x" with input "{-1-}new" becomes
            // "{-1-}new|{-2-}x"; input "{-3-}y" instead gives "{-1-}old|{-2-}x|{-3-}y".
            if (!string.IsNullOrWhiteSpace(_photoNotes))
            {
                string[] photoNotes_ArrayTwo = Regex.Split(_photoNotes, @"\|");
                // A list copy of the stored segments lets a segment appended earlier in this call
                // be found by later iterations of the loop.
                List<string> listOfStrings_ArrayTwo = new List<string>();
                foreach (string str in photoNotes_ArrayTwo)
                {
                    listOfStrings_ArrayTwo.Add(str);
                }

                // Segments that do not start with {-1-}, {-2-} or {-3-} are skipped.
                foreach (string Note in photoNotes_ArrayOne)
                {
                    if (Note.StartsWith("{-1-}"))
                    {
                        // Only the first stored segment with this tag is taken.
                        string FoundedString = listOfStrings_ArrayTwo.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(FoundedString))
                        {
                            // String.Replace swaps every occurrence of the old segment's text in
                            // _photoNotes, not only its own position.
                            _photoNotes = _photoNotes.Replace(FoundedString, Note);
                        }
                        else
                        {
                            // When the tag is new, only this segment is appended.
                            listOfStrings_ArrayTwo.Add(Note);
                            _photoNotes = _photoNotes + "|" + Note;
                        }
                    }
                    else if (Note.StartsWith("{-2-}"))
                    {
                        // Same replace-or-append step, for tag {-2-}.
                        string FoundedString = listOfStrings_ArrayTwo.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(FoundedString))
                        {
                            _photoNotes = _photoNotes.Replace(FoundedString, Note);
                        }
                        else
                        {
                            listOfStrings_ArrayTwo.Add(Note);
                            _photoNotes = _photoNotes + "|" + Note;
                        }
                    }
                    else if (Note.StartsWith("{-3-}"))
                    {
                        // Same replace-or-append step, for tag {-3-}.
                        string FoundedString = listOfStrings_ArrayTwo.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(FoundedString))
                        {
                            _photoNotes = _photoNotes.Replace(FoundedString, Note);
                        }
                        else
                        {
                            listOfStrings_ArrayTwo.Add(Note);
                            _photoNotes = _photoNotes + "|" + Note;
                        }
                    }
                }
            }
            else
                _photoNotes = PaternetPictureNote;
        }


        //Camera.
        private async void PickAPicture(int ImgNumber)
        {
            try
            {
                // The current user is loaded first because its Name prefixes the photo name; if
                // luser is null, the Name access throws and ends in the catch alert.
                using (var dbase = new LocalDB())
                {
                    luser = dbase.GetUser();
                }

                // Support is checked before the picker opens, returning early with an alert if
                // picking is not available.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Not supported", "Pick a photo is not supported.", "OK");
                    return;
                }

                // The picked photo is scaled and compressed with the app-wide App.ImagePhotoSize
                // and App.ImageCompressionLevel settings; a cancelled pick gives null and nothing
                // else happens.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = App.ImagePhotoSize,
                    CompressionQuality = App.ImageCompressionLevel
                });

                // if file was picked
                if (file != null)
                {
                    //Process The Photo Name
                    string _PhotoName = luser.Name + "-Q-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                    // The photo name is the user name, "-Q-" and a millisecond timestamp; the two
                    // formatted strings receive the slot tag further down.
                    string FormattedFilePath = "";
                    string FormattedPhotoName = "";
                    using (var fio = new FileHelper())
                    {
                        // A copy is saved through FileHelper from a new stream and the file path;
                        // on failure an alert is shown, but the photo is still placed in its slot
                        // and recorded.
                        if (!fio.SaveImage(file.GetStream(), file.Path))
                            await DisplayAlert("Unsuccess", "Saving a photo unsuccess, Please try again", "OK");
                    }

                    switch (Device.RuntimePlatform)//populate IMG
                    {
                        case "iOS":
                            // On iOS the sources are set on the main thread and built from stream
                            // factories that call file.GetStream when an image loads, which is why
                            // file is not disposed on iOS below.
                            Device.BeginInvokeOnMainThread(new Action(
                                    delegate ()
                                    {
                                        //Common For Three Img
                                        ImgToDraw.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                        ImgToZoom.Source = ImageSource.FromStream(() => { return file.GetStream(); });

                                        // ImgNumber picks which of the three slots receives the
                                        // photo; any other value only sets the zoom and drawing
                                        // images.
                                        switch (ImgNumber)
                                        {
                                            case 1:
                                                Img1.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                                break;
                                            case 2:
                                                Img2.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                                break;
                                            case 3:
                                                Img3.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                                break;
                                        }
                                    }));
                            break;

                        case "Android":
                        case "Windows":
                        case Device.UWP:
                            switch (ImgNumber)
                            {
                                case 1:
                                    // On Android, Windows and UWP the images load from file.Path,
                                    // so file can be disposed once the photo is recorded.
                                    Img1.Source = ImageSource.FromFile(file.Path);
                                    break;
                                case 2:
                                    Img2.Source = ImageSource.FromFile(file.Path);
                                    break;
                                case 3:
                                    Img3.Source = ImageSource.FromFile(file.Path);
                                    break;
                            }

                            ImgToZoom.Source = ImageSource.FromFile(file.Path);
                            ImgToDraw.Source = ImageSource.FromFile(file.Path);
                            break;
                    }

                    // Each case tags path and name with the slot number (slot 2 and path /p/a.jpg
                    // give "{-2-}/p/a.jpg"), stores the tagged path in that slot's Base64For_Img
                    // field, titles the panel "Photo Note N" for BtnFor_Done_Clicked to read,
                    // clears and shows that slot's note editor, and hides its capture button.
                    switch (ImgNumber)
                    {
                        case 1:
                            //Show & Config Img1 Controls
                            Img1.IsVisible = true;
                            FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                            Base64For_Img1 = FormattedFilePath;
                            FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");

                            // The main dialog stays hidden while the note panel is open;
                            // BtnFor_Done_Clicked shows it again.
                            CustomDialog.IsVisible = false;
                            LblFor_ImageProcessTitle.Text = "Photo Note 1";
                            LblFor_ImageToDrawTitle.Text = "Photo 1";
                            EditorFor_Img1Note.Text = "";
                            EditorFor_Img1Note.IsVisible = true;
                            baseViewModel.Btn1_Visibility = false;
                            // The other slots are shown only if they already hold an image, and
                            // their capture buttons only if they do not.
                            Img2.IsVisible = Img2.Source == null ? false : true;
                            baseViewModel.Btn2_Visibility = Img2.Source == null ? true : false;
                            Img3.IsVisible = Img3.Source == null ? false : true;
                            baseViewModel.Btn3_Visibility = Img3.Source == null ? true : false;
                            SPnlFor_Btn1.IsVisible = false;
                            break;

                        case 2:
                            //Show & Config Img2 Controls
                            Img2.IsVisible = true;
                            FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                            Base64For_Img2 = FormattedFilePath;
                            FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");

                            CustomDialog.IsVisible = false;
                            LblFor_ImageProcessTitle.Text = "Photo Note 2";
                            LblFor_ImageToDrawTitle.Text = "Photo 2";
                            EditorFor_Img2Note.Text = "";
                            EditorFor_Img2Note.IsVisible = true;
                            baseViewModel.Btn2_Visibility = false;
                            Img1.IsVisible = Img1.Source == null ? false : true;
                            baseViewModel.Btn1_Visibility = Img1.Source == null ? true : false;
                            Img3.IsVisible = Img3.Source == null ? false : true;
                            baseViewModel.Btn3_Visibility = Img3.Source == null ? true : false;
                            SPnlFor_Btn2.IsVisible = false;
                            break;

                        case 3:
                            //Show & Config Img3 Controls
                            Img3.IsVisible = true;
                            FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                            Base64For_Img3 = FormattedFilePath;
                            FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");

                            CustomDialog.IsVisible = false;
                            LblFor_ImageProcessTitle.Text = "Photo Note 3";
                            LblFor_ImageToDrawTitle.Text = "Photo 3";
                            EditorFor_Img3Note.Text = "";
                            EditorFor_Img3Note.IsVisible = true;
                            baseViewModel.Btn3_Visibility = false;
                            Img1.IsVisible = Img1.Source == null ? false : true;
                            baseViewModel.Btn1_Visibility = Img1.Source == null ? true : false;
                            Img2.IsVisible = Img2.Source == null ? false : true;
                            baseViewModel.Btn2_Visibility = Img2.Source == null ? true : false;
                            SPnlFor_Btn3.IsVisible = false;
                            break;
                    }

                    // The note panel and drawing area open after the slot set-up; for an ImgNumber
                    // outside 1 to 3 they open without a new title.
                    GFor_ImageProcess.IsVisible = true;
                    SPnlFor_ImageToDraw.IsVisible = true;

                    //Append Path of Photo
                    if (!string.IsNullOrWhiteSpace(_photoNames))
                    {
                        // The tagged name is appended with a "|" separator, e.g. "{-1-}a" and
                        // "{-2-}b" give "{-1-}a|{-2-}b"; an empty list takes the name alone.
                        // Choosing a photo for the same slot again appends another entry with the
                        // same tag instead of replacing the earlier one.
                        string[] photoNames = { _photoNames, FormattedPhotoName };
                        _photoNames = string.Join("|", photoNames);
                    }
                    else
                        _photoNames = FormattedPhotoName;

                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                    {
                        // Tagged paths accumulate in _photoPaths the same way.
                        string[] photoPaths = { _photoPaths, FormattedFilePath };
                        _photoPaths = string.Join("|", photoPaths);
                    }
                    else
                        _photoPaths = FormattedFilePath;

                    // file is released only on the platforms whose images were loaded from its
                    // path; on iOS the stream-based sources still read from it.
                    switch (Device.RuntimePlatform)
                    {
                        case "Android":
                            file.Dispose();
                            break;

                        case "Windows":
                        case Device.UWP:
                            file.Dispose();
                            break;

                        case "iOS":
                            break;
                    }

                    //Clear Buffers
                    FormattedFilePath = "";
                    FormattedPhotoName = "";
                    _PhotoName = "";
                }
            }
            catch (Exception)
            {
                // Any exception in the method, from the database, the picker, the save or the UI
                // updates, ends here in the same alert.
                await DisplayAlert("Camera is not awailable", "Camera is having issue Please Contact Northwind Labs", "OK");
            }
        }
        private async void TakeAPicture(int ImgNumber)
        {
            try
            {
                // The user is loaded first for the photo name prefix, as in PickAPicture.
                using (var dbase = new LocalDB())
                {
                    luser = dbase.GetUser();
                }

                // The media plugin is initialized before camera availability is checked; a missing
                // camera or missing capture support ends with an alert.
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", ":( No Camera Awailable", "OK");
                    return;
                }

                // The user-and-timestamp name is built before capture and passed as the file Name;
                // SaveToAlbum also places the photo in the device album.
                var _PhotoName = luser.Name + "-Q-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Name = _PhotoName,
                    SaveToAlbum = true,
                    PhotoSize = App.ImagePhotoSize,
                    CompressionQuality = App.ImageCompressionLevel
                });

                // A cancelled capture gives null and changes nothing.
                if (file != null)
                {
                    //Process The Photo Name
                    string FormattedFilePath = "";
                    string FormattedPhotoName = "";

                    // Unlike PickAPicture, the sources are set directly without a main-thread
                    // dispatch and no FileHelper copy is saved; the note panel is opened inside
                    // each case.
                    switch (ImgNumber)
                    {
                        case 1:
                            //Show & Config Img1 Controls
                            Img1.IsVisible = true;

                            // On iOS the images read from stream factories, on the other platforms
                            // from the path, which matches the disposal switch at the end of the
                            // method.
                            switch (Device.RuntimePlatform)//populate IMG
                            {
                                case "iOS":
                                    //Common For Three Img
                                    ImgToZoom.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                    ImgToDraw.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                    Img1.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                    break;

                                case "Android":
                                case "Windows":
                                case Device.UWP:
                                    ImgToZoom.Source = ImageSource.FromFile(file.Path);
                                    ImgToDraw.Source = ImageSource.FromFile(file.Path);
                                    Img1.Source = ImageSource.FromFile(file.Path);
                                    break;
                            }

                            FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                            Base64For_Img1 = FormattedFilePath;
                            FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");

                            CustomDialog.IsVisible = false;
                            LblFor_ImageProcessTitle.Text = "Photo Note 1";
                            LblFor_ImageToDrawTitle.Text = "Photo 1";
                            EditorFor_Img1Note.Text = "";
                            EditorFor_Img1Note.IsVisible = true;
                            GFor_ImageProcess.IsVisible = true;
                            baseViewModel.Btn1_Visibility = false;
                            // Visibility of the other slots follows whether they already hold an
                            // image, as in PickAPicture.
                            Img2.IsVisible = Img2.Source == null ? false : true;
                            baseViewModel.Btn2_Visibility = Img2.Source == null ? true : false;
                            Img3.IsVisible = Img3.Source == null ? false : true;
                            baseViewModel.Btn3_Visibility = Img3.Source == null ? true : false;
                            SPnlFor_Btn1.IsVisible = false;
                            break;

                        case 2:
                            //Show & Config Img2 Controls
                            Img2.IsVisible = true;

                            switch (Device.RuntimePlatform)//populate IMG
                            {
                                case "iOS":
                                    //Common For Three Img
                                    ImgToZoom.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                    ImgToDraw.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                    Img2.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                    break;

                                case "Android":
                                case "Windows":
                                case Device.UWP:
                                    ImgToZoom.Source = ImageSource.FromFile(file.Path);
                                    ImgToDraw.Source = ImageSource.FromFile(file.Path);
                                    Img2.Source = ImageSource.FromFile(file.Path);
                                    break;
                            }

                            FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                            Base64For_Img2 = FormattedFilePath;
                            FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");

                            CustomDialog.IsVisible = false;
                            LblFor_ImageProcessTitle.Text = "Photo Note 2";
                            LblFor_ImageToDrawTitle.Text = "Photo 2";
                            EditorFor_Img2Note.Text = "";
                            EditorFor_Img2Note.IsVisible = true;
                            GFor_ImageProcess.IsVisible = true;
                            baseViewModel.Btn2_Visibility = false;
                            Img1.IsVisible = Img1.Source == null ? false : true;
                            baseViewModel.Btn1_Visibility = Img1.Source == null ? true : false;
                            Img3.IsVisible = Img3.Source == null ? false : true;
                            baseViewModel.Btn3_Visibility = Img3.Source == null ? true : false;
                            SPnlFor_Btn2.IsVisible = false;
                            break;

                        case 3:
                            //Show & Config Img3 Controls
                            Img3.IsVisible = true;

                            switch (Device.RuntimePlatform)//populate IMG
                            {
                                case "iOS":
                                    //Common For Three Img
                                    ImgToZoom.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                    ImgToDraw.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                    Img3.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                    break;

                                case "Android":
                                case "Windows":
                                case Device.UWP:
                                    ImgToZoom.Source = ImageSource.FromFile(file.Path);
                                    ImgToDraw.Source = ImageSource.FromFile(file.Path);
                                    Img3.Source = ImageSource.FromFile(file.Path);
                                    break;
                            }

                            FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                            Base64For_Img3 = FormattedFilePath;
                            FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");


                            CustomDialog.IsVisible = false;
                            LblFor_ImageProcessTitle.Text = "Photo Note 3";
                            LblFor_ImageToDrawTitle.Text = "Photo 3";
                            EditorFor_Img3Note.Text = "";
                            EditorFor_Img3Note.IsVisible = true;
                            GFor_ImageProcess.IsVisible = true;
                            baseViewModel.Btn3_Visibility = false;
                            Img1.IsVisible = Img1.Source == null ? false : true;
                            baseViewModel.Btn1_Visibility = Img1.Source == null ? true : false;
                            Img2.IsVisible = Img2.Source == null ? false : true;
                            baseViewModel.Btn2_Visibility = Img2.Source == null ? true : false;
                            SPnlFor_Btn3.IsVisible = false;
                            break;
                    }

                    // Only the drawing area is shown here, so for an ImgNumber outside 1 to 3 the
                    // note panel stays closed.
                    SPnlFor_ImageToDraw.IsVisible = true;

                    //Append Path of Photo
                    if (!string.IsNullOrWhiteSpace(_photoNames))
                    {
                        // Name and path are appended to the pipe-separated lists exactly as in
                        // PickAPicture.
                        string[] photoNames = { _photoNames, FormattedPhotoName };
                        _photoNames = string.Join("|", photoNames);
                    }
                    else
                        _photoNames = FormattedPhotoName;

                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                    {
                        string[] photoPaths = { _photoPaths, FormattedFilePath };
                        _photoPaths = string.Join("|", photoPaths);
                    }
                    else
                        _photoPaths = FormattedFilePath;

                    // As in PickAPicture, file is kept on iOS because the stream-based sources
                    // still use it.
                    switch (Device.RuntimePlatform)
                    {
                        case "Android":
                            file.Dispose();
                            break;

                        case "Windows":
                        case Device.UWP:
                            file.Dispose();
                            break;

                        case "iOS":
                            break;
                    }

                    //Clear Variabels
                    FormattedFilePath = "";
                    FormattedPhotoName = "";
                    _PhotoName = "";
                }
            }
            catch (Exception)
            {
                // Any exception thrown in the method ends here in the same alert.
                await DisplayAlert("Camera is not awailable", "Camera  is having issue Please Contact Northwind Labs", "OK");
            }
        }
    }
}
