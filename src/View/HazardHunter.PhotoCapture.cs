/*
 * Handles the photo part of the HazardHunter page: finger drawing on a SkiaSharp canvas, taking or
 * picking up to three photos, and saving or deleting each photo's note. Touch events build SKPath
 * strokes in two collections that OnCanvasViewPaintSurface redraws whenever the surface is
 * invalidated. TakeAPicture and PickAPicture fill one of three slots (Img1 to Img3) and tag the
 * file path and photo name with a "{-N-}" prefix. These tagged strings are appended to the
 * pipe-separated _photoPaths and _photoNames fields, which DeletePicture later searches by that
 * prefix. The slot number travels between handlers as the last character of
 * LblFor_ImageProcessTitle, so the Done and Delete buttons depend on the capture methods having
 * set that title first.
 */
using QuaveVan.Common;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SkiaSharp;
using SkiaSharp.Views.Forms;
using TouchTracking;
using System.IO;

namespace QuaveVan.View
{
    public partial class HazardHunter : ContentPage
    {
        /// <summary>
        /// Tracks one stroke per touch id in inProgressPaths, so several fingers can draw at once,
        /// and moves a stroke to completedPaths only when its finger lifts. Every branch that
        /// changes a path calls InvalidateSurface so the canvas repaints.
        /// </summary>
        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    // A second Pressed for an id that already has a live stroke is ignored, so the
                    // existing stroke is neither replaced nor restarted.
                    if (!inProgressPaths.ContainsKey(args.Id))
                    {
                        SKPath path = new SKPath();
                        path.MoveTo(ConvertToPixel(args.Location));
                        inProgressPaths.Add(args.Id, path);
                        CanvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Moved:
                    // Moves for an id with no stroke (for example after a cancel) are dropped
                    // rather than starting a new path.
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        inProgressPaths[args.Id].LineTo(ConvertToPixel(args.Location));
                        CanvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Released:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        // The path object itself is handed to completedPaths before its key is
                        // removed, so the stroke keeps its points and stays on screen.
                        completedPaths.Add(inProgressPaths[args.Id]);
                        inProgressPaths.Remove(args.Id);
                        CanvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Cancelled:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        // A cancelled touch throws its stroke away; it never reaches
                        // completedPaths and disappears on the next paint.
                        inProgressPaths.Remove(args.Id);
                        CanvasView.InvalidateSurface();
                    }
                    break;
            }
        }

        /// <summary>
        /// Redraws the whole drawing from scratch on each paint: the surface is cleared, then
        /// finished strokes and strokes still being drawn are painted with the same paint object.
        /// </summary>
        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKCanvas canvas = args.Surface.Canvas;
            canvas.Clear();

            foreach (SKPath path in completedPaths)
            {
                canvas.DrawPath(path, paint);
            }

            // In-progress strokes are painted after completed ones, so a stroke being drawn
            // appears on top of earlier strokes.
            foreach (SKPath path in inProgressPaths.Values)
            {
                canvas.DrawPath(path, paint);
            }
        }
        /// <summary>
        /// Convert the touch point to a pixel (using the device pixel density)
        /// </summary>
        SKPoint ConvertToPixel(Xamarin.Forms.Point pt)
        {
            // Scales from view units to canvas pixels separately on each axis. Example: with
            // CanvasSize.Width 1080 and view Width 360, a touch at X 100 becomes 1080 * 100 / 360
            // = 300 pixels.
            return new SKPoint((float)(CanvasView.CanvasSize.Width * pt.X / CanvasView.Width),
                               (float)(CanvasView.CanvasSize.Height * pt.Y / CanvasView.Height));
        }
        /// <summary>
        /// Saves the note for the slot named in the title, then closes the note panel. The slot is
        /// read from the title's last character, so "Photo Note 2" selects slot 2; a title ending
        /// in anything other than 1, 2 or 3 saves nothing but still resets the panel.
        /// </summary>
        private void BtnFor_Done_Clicked(object sender, EventArgs Args)
        {
            if (String.IsNullOrWhiteSpace(LblFor_ImageProcessTitle.Text) == false)
            {
                // Only these four platform values reach the note-saving code; on any other
                // platform the note is skipped and only the reset below runs.
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                    case "Windows":
                    case Device.UWP:
                    case "iOS":
                        switch (LblFor_ImageProcessTitle.Text.Substring((LblFor_ImageProcessTitle.Text.Length - 1), 1))
                        {
                            case "1":
                                // The note is passed with the same "{-N-}" prefix used for the
                                // slot's path and name, so it can be matched to its photo.
                                ProcessFor_PhotoNotes("{-1-}" + EditorFor_Img1Note.Text);
                                SourceToSource(ImgToZoom, Img1, 1);
                                break;
                            case "2":
                                ProcessFor_PhotoNotes("{-2-}" + EditorFor_Img2Note.Text);
                                SourceToSource(ImgToZoom, Img2, 2);
                                break;
                            case "3":
                                ProcessFor_PhotoNotes("{-3-}" + EditorFor_Img3Note.Text);
                                SourceToSource(ImgToZoom, Img3, 3);
                                break;
                            default: break;
                        }
                        break;
                }
            }
            // The reset runs whether or not a note was saved: the zoom image and title are cleared
            // and all three editors and the panel are hidden, so the next capture starts from an
            // empty panel.
            ImgToZoom.Source = null;
            LblFor_ImageProcessTitle.Text = "";
            EditorFor_Img1Note.IsVisible = false;
            EditorFor_Img2Note.IsVisible = false;
            EditorFor_Img3Note.IsVisible = false;
            SPnlFor_ImageProcess.IsVisible = false;
        }
        /// <summary>
        /// Asks for confirmation first; answering NO returns at once and leaves the panel open.
        /// Otherwise the slot is taken from the last character of the title, the same way as in
        /// BtnFor_Done_Clicked.
        /// </summary>
        private async void BtnFor_Delete_Clicked(object sender, EventArgs Args)
        {
            if (await DisplayAlert("Delete Photo", " \n Are you sure you want to delete the photo and associated notes?", "YES", "NO") == false)
                return;
            if (String.IsNullOrWhiteSpace(LblFor_ImageProcessTitle.Text) == false)
            {
                switch (LblFor_ImageProcessTitle.Text.Substring((LblFor_ImageProcessTitle.Text.Length - 1), 1))
                {
                    case "1":
                        DeletePicture(1);
                        break;
                    case "2":
                        DeletePicture(2);
                        break;
                    case "3":
                        DeletePicture(3);
                        break;
                    default: break;
                }
            }
            SPnlFor_ImageProcess.IsVisible = false;
        }
        /// <summary>
        /// Removes one slot's entry from _photoPaths, deletes its file and resets that slot's
        /// controls. Example: with _photoPaths "{-1-}/a.jpg|{-2-}/b.jpg" and Pnum 2, the segment
        /// "{-2-}/b.jpg" is replaced by an empty string, giving "{-1-}/a.jpg|", and DeleteImage
        /// receives "{-2-}/b.jpg".
        /// </summary>
        public void DeletePicture(int Pnum)
        {
            // The pipe is escaped because an unescaped "|" in a regular expression means
            // alternation, not a literal separator. The split is taken from the string as it is
            // before any Replace below.
            string[] split = Regex.Split(_photoPaths, @"\|");
            switch (Pnum)
            {
                case 1:
                    // The file and list entry are only touched when the slot's prefix is present;
                    // the control reset below runs in every case, so deleting an empty slot just
                    // clears its controls.
                    if (_photoPaths.IndexOf("{-1-}") > -1)
                    {
                        // Only the matched segment text is removed; the neighbouring "|"
                        // separators are left in the string.
                        _photoPaths = _photoPaths.Replace(split.Where(p => p.StartsWith("{-1-}")).FirstOrDefault(), "");
                        DeleteImage(split.Where(p => p.StartsWith("{-1-}")).FirstOrDefault());
                    }
                    Img1.Source = null;
                    Img1.IsVisible = false;
                    // Hiding the image and showing the add button puts the slot back into its
                    // empty state, the same pairing the capture methods use.
                    Btn1.IsVisible = true;
                    EditorFor_Img1Note.Text = "";
                    break;
                case 2:
                    if (_photoPaths.IndexOf("{-2-}") > -1)
                    {
                        _photoPaths = _photoPaths.Replace(split.Where(p => p.StartsWith("{-2-}")).FirstOrDefault(), "");
                        DeleteImage(split.Where(p => p.StartsWith("{-2-}")).FirstOrDefault());
                    }
                    Img2.Source = null;
                    Img2.IsVisible = false;
                    Btn2.IsVisible = true;
                    EditorFor_Img2Note.Text = "";
                    break;
                case 3:
                    if (_photoPaths.IndexOf("{-3-}") > -1)
                    {
                        _photoPaths = _photoPaths.Replace(split.Where(p => p.StartsWith("{-3-}")).FirstOrDefault(), "");
                        DeleteImage(split.Where(p => p.StartsWith("{-3-}")).FirstOrDefault());
                    }
                    Img3.Source = null;
                    Img3.IsVisible = false;
                    Btn3.IsVisible = true;
                    EditorFor_Img3Note.Text = "";
                    break;
                default: break;
            }
            // Clears the shared zoom image and hides the panel after any slot, including an
            // unknown Pnum.
            ImgToZoom.Source = null;
            SPnlFor_ImageProcess.IsVisible = false;
        }
        /// <summary>
        /// Expects a path tagged by the capture methods: Substring(5) drops exactly the five
        /// characters of "{-N-}", so "{-1-}/a.jpg" becomes "/a.jpg". It only works for single-digit
        /// slot numbers.
        /// </summary>
        void DeleteImage(string _path)
        {
            using (FileHelper objFile = new FileHelper())
            {
                var FormattedFilePath = _path.Substring(5);

                objFile.Delete(FormattedFilePath);
                objFile.Exists(FormattedFilePath);
            }
        }
        /// <summary>
        /// Captures a camera photo into slot ImgNumber (1 to 3), shows it in the zoom and drawing
        /// views, opens the note panel and appends the tagged path and name to _photoPaths and
        /// _photoNames. It is async void, so all errors are caught here and shown as an alert
        /// instead of reaching the caller.
        /// </summary>
        async void TakeAPicture(int ImgNumber)
        {
            try
            {
                // Initialize must finish before the camera availability flags are read.
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", ":( No Camera Awailable", "OK");
                    return;
                }

                // The name is the user's name, "-HH-" and the current local time down to
                // milliseconds, so two photos taken in the same second still get different names.
                // It reads luser as already set.
                string _PhotoName = luser.Name + "-HH-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Name = _PhotoName,
                    SaveToAlbum = true,
                    PhotoSize = App.ImagePhotoSize,
                    CompressionQuality = App.ImageCompressionLevel
                });
                // A null file means no photo came back (for example the user cancelled the
                // camera), so nothing on the page changes.
                if (file == null)
                    return;

                string FormattedFilePath = "", FormattedPhotoName = "";

                switch (ImgNumber)
                {
                    case 1:
                        Img1.IsVisible = true;
                        switch (Device.RuntimePlatform)
                        {
                            case "iOS":
                                // On iOS each source gets a factory that calls file.GetStream()
                                // again, so every image reads its own stream rather than sharing
                                // one.
                                ImgToZoom.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                ImgToDraw.Source = ImageSource.FromStream(() => { return file.GetStream(); }); ;
                                Img1.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                break;
                            case "Android":
                            case "Windows":
                            case Device.UWP:
                                // On these platforms the views load from the file path; the slot
                                // thumbnail Img1 gets no source in this branch, and
                                // BtnFor_Done_Clicked later passes ImgToZoom and Img1 to
                                // SourceToSource.
                                ImgToZoom.Source = ImageSource.FromFile(file.Path);
                                ImgToDraw.Source = ImageSource.FromFile(file.Path);
                                break;
                            default: break;
                        }
                        // Tags the path with its slot, e.g. "/x/p.jpg" becomes "{-1-}/x/p.jpg";
                        // DeletePicture finds the entry by this prefix and DeleteImage strips it
                        // again.
                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img1 = FormattedFilePath;
                        FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}"); // { - 1 - } 2020-12-09 - 10 - 20 - 55 - 15
                        // The title must end with the slot digit, because the Done and Delete
                        // handlers read the slot from its last character.
                        LblFor_ImageProcessTitle.Text = "Photo Note 1";
                        LblFor_ImageToDrawTitle.Text = "Photo 1";
                        EditorFor_Img1Note.Text = "";
                        EditorFor_Img1Note.IsVisible = true; // have to be up in visibility for tablet
                        SPnlFor_ImageProcess.IsVisible = true;
                        // if img X visible dont show button 
                        Btn1.IsVisible = false;
                        // Each other slot shows its image only if it already has a source and
                        // shows its add button only if it does not, so exactly one of the pair is
                        // visible.
                        Img2.IsVisible = (Img2.Source == null ? false : true);
                        Btn2.IsVisible = (Img2.Source != null ? false : true);
                        Img3.IsVisible = (Img3.Source == null ? false : true);
                        Btn3.IsVisible = (Img3.Source != null ? false : true);

                        SPnlFor_Btn1.IsVisible = false;
                        break;
                    case 2:
                        Img2.IsVisible = true;
                        switch (Device.RuntimePlatform)
                        {
                            case "iOS":
                                ImgToZoom.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                ImgToDraw.Source = ImageSource.FromStream(() => { return file.GetStream(); }); ;
                                Img2.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                break;
                            case "Android":
                            case "Windows":
                            case Device.UWP:
                                ImgToZoom.Source = ImageSource.FromFile(file.Path);
                                ImgToDraw.Source = ImageSource.FromFile(file.Path);
                                break;
                            default: break;
                        }

                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img2 = FormattedFilePath;
                        FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");
                        LblFor_ImageProcessTitle.Text = "Photo Note 2";
                        LblFor_ImageToDrawTitle.Text = "Photo 2";
                        EditorFor_Img2Note.Text = "";
                        EditorFor_Img2Note.IsVisible = true; // have to be up in visibility for tablet
                        SPnlFor_ImageProcess.IsVisible = true;
                        Btn2.IsVisible = false;
                        Img1.IsVisible = (Img1.Source == null ? false : true);
                        Btn1.IsVisible = (Img1.Source != null ? false : true);
                        Img3.IsVisible = (Img3.Source == null ? false : true);
                        Btn3.IsVisible = (Img3.Source != null ? false : true);
                        SPnlFor_Btn2.IsVisible = false;
                        break;
                    case 3:
                        Img3.IsVisible = true;
                        switch (Device.RuntimePlatform)
                        {
                            case "iOS":
                                ImgToZoom.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                ImgToDraw.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                Img3.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                                break;
                            case "Android":
                            case "Windows":
                            case Device.UWP:
                                ImgToZoom.Source = ImageSource.FromFile(file.Path);
                                ImgToDraw.Source = ImageSource.FromFile(file.Path);
                                break;
                            default: break;
                        }

                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img3 = FormattedFilePath;
                        FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");
                        LblFor_ImageProcessTitle.Text = "Photo Note 3";
                        LblFor_ImageToDrawTitle.Text = "Photo 3";
                        EditorFor_Img3Note.Text = "";
                        EditorFor_Img3Note.IsVisible = true; // have to be up in visibility for tablet
                        SPnlFor_ImageProcess.IsVisible = true;
                        Btn3.IsVisible = false;
                        Img1.IsVisible = (Img1.Source == null ? false : true);
                        Btn1.IsVisible = (Img1.Source != null ? false : true);
                        Img2.IsVisible = (Img2.Source == null ? false : true);
                        Btn2.IsVisible = (Img2.Source != null ? false : true);
                        SPnlFor_Btn3.IsVisible = false;
                        break;
                    default: break;
                }
                SPnlFor_ImageToDraw.IsVisible = true;
                // The first entry is stored alone and later ones are joined with "|", e.g.
                // "{-1-}a" then "{-1-}a|{-2-}b". A whitespace-only value counts as empty and is
                // replaced.
                if (String.IsNullOrWhiteSpace(_photoNames) == false)
                {
                    string[] arr1 = { _photoNames, FormattedPhotoName };
                    _photoNames = String.Join("|", arr1);
                }
                else
                    _photoNames = FormattedPhotoName;
                if (String.IsNullOrWhiteSpace(_photoPaths) == false)
                {
                    string[] arr = { _photoPaths, FormattedFilePath };
                    _photoPaths = String.Join("|", arr);
                }
                else
                    _photoPaths = FormattedFilePath;
                // Dispose of the Stream and MediaFile.
                switch (Device.RuntimePlatform)
                {
                    // this is needed for saving picture
                    case "Android":
                        // The media file is disposed on Android and Windows once its path has been
                        // recorded. iOS keeps it, because the stream factories above call
                        // file.GetStream() when the images load.
                        file.Dispose();
                        break;
                    case "Windows":
                    case Device.UWP:
                        file.Dispose();
                        break;
                    case "iOS":
                        break;
                    default: break;
                }
                FormattedFilePath = "";
                FormattedPhotoName = "";
                _PhotoName = "";
            }
            catch (Exception ex)
            {
                // Any exception in capture or layout ends here; the exception is not used and only
                // a generic alert is shown.
                await DisplayAlert("Camera is not awailable", "Camera  is having issue Please Contact Contoso Labs", "OK");
            }
        }
        /// <summary>
        /// Lets the user pick an existing photo into slot ImgNumber and then follows the same slot,
        /// title, visibility and list steps as TakeAPicture. It differs in reloading the user,
        /// copying the picked file through FileHelper, and setting iOS image sources on the main
        /// thread.
        /// </summary>
        async void PickAPicture(int ImgNumber)
        {
            try
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Not supported", "Pick a photo is not supported.", "OK");
                    return;
                }

                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                {
                    PhotoSize = App.ImagePhotoSize,
                    CompressionQuality = App.ImageCompressionLevel
                });

                if (file == null)
                    return;

                // The user is reloaded from the local database here, so the photo name uses the
                // current stored user's Name.
                luser = new LocalDB().GetUser();
                string _PhotoName = luser.Name + "-HH-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                string FormattedFilePath = "", FormattedPhotoName = "";
                using (FileHelper fio = new FileHelper())
                {
                    // A failed save only shows an alert; the method carries on and still shows and
                    // records the picked photo.
                    if (!fio.SaveImage(file.GetStream(), file.Path))
                    {
                        await DisplayAlert("Unsuccess", "Saving a photo unsuccess, Please try again", "OK");
                    }
                }

                switch (Device.RuntimePlatform)
                {
                    case "iOS":
                        // The iOS sources, including the slot thumbnail, are set in a queued
                        // main-thread action, so they may be applied after the rest of this method
                        // has run.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ImgToDraw.Source = ImageSource.FromStream(() =>
                            {
                                return file.GetStream();
                            });
                            ImgToZoom.Source = ImageSource.FromStream(() =>
                            {
                                return file.GetStream();
                            });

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
                                default: break;
                            }
                        });
                        break;
                    case "Android":
                    case "Windows":
                    case Device.UWP:
                        // Image - multi Image
                        ImgToZoom.Source = ImageSource.FromFile(file.Path);
                        ImgToDraw.Source = ImageSource.FromFile(file.Path);
                        break;
                    default: break;
                }
                switch (ImgNumber)
                {
                    case 1:
                        Img1.IsVisible = true;
                        // Same "{-N-}" tagging as in TakeAPicture, so picked and captured photos
                        // are found and deleted the same way.
                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img1 = FormattedFilePath;
                        FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}"); // { - 1 - } 2020-12-09 - 10 - 20 - 55 - 15
                        LblFor_ImageProcessTitle.Text = "Photo Note 1";
                        LblFor_ImageToDrawTitle.Text = "Photo 1";
                        EditorFor_Img1Note.Text = "";
                        EditorFor_Img1Note.IsVisible = true; // have to be up in visibility for tablet
                        // if img X visible dont show button 
                        Btn1.IsVisible = false;
                        Img2.IsVisible = (Img2.Source == null ? false : true);
                        Btn2.IsVisible = (Img2.Source != null ? false : true);
                        Img3.IsVisible = (Img3.Source == null ? false : true);
                        Btn3.IsVisible = (Img3.Source != null ? false : true);
                        SPnlFor_Btn1.IsVisible = false;
                        break;
                    case 2:
                        Img2.IsVisible = true;
                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img2 = FormattedFilePath;
                        FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");
                        LblFor_ImageProcessTitle.Text = "Photo Note 2";
                        LblFor_ImageToDrawTitle.Text = "Photo 2";
                        EditorFor_Img2Note.Text = "";
                        EditorFor_Img2Note.IsVisible = true; // have to be up in visibility for tablet
                        Btn2.IsVisible = false;
                        Img1.IsVisible = (Img1.Source == null ? false : true);
                        Btn1.IsVisible = (Img1.Source != null ? false : true);
                        Img3.IsVisible = (Img3.Source == null ? false : true);
                        Btn3.IsVisible = (Img3.Source != null ? false : true);
                        SPnlFor_Btn2.IsVisible = false;
                        break;
                    case 3:
                        Img3.IsVisible = true;
                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img3 = FormattedFilePath;
                        FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");
                        LblFor_ImageProcessTitle.Text = "Photo Note 3";
                        LblFor_ImageToDrawTitle.Text = "Photo 3";
                        EditorFor_Img3Note.Text = "";
                        EditorFor_Img3Note.IsVisible = true; // have to be up in visibility for tablet
                        Btn3.IsVisible = false;
                        Img1.IsVisible = (Img1.Source == null ? false : true);
                        Btn1.IsVisible = (Img1.Source != null ? false : true);
                        Img2.IsVisible = (Img2.Source == null ? false : true);
                        Btn2.IsVisible = (Img2.Source != null ? false : true);
                        SPnlFor_Btn3.IsVisible = false;
                        break;
                    default: break;
                }
                // The note panel is shown here for every ImgNumber, including one outside 1 to 3,
                // unlike TakeAPicture where each slot case shows it.
                SPnlFor_ImageProcess.IsVisible = true;
                SPnlFor_ImageToDraw.IsVisible = true;
                if (String.IsNullOrWhiteSpace(_photoNames) == false)
                {
                    string[] arr1 = { _photoNames, FormattedPhotoName };
                    _photoNames = String.Join("|", arr1);
                }
                else
                    _photoNames = FormattedPhotoName;
                // Joined the same way as in TakeAPicture: the first path stands alone, later ones
                // follow a "|".
                if (String.IsNullOrWhiteSpace(_photoPaths) == false)
                {
                    string[] arr = { _photoPaths, FormattedFilePath };
                    _photoPaths = String.Join("|", arr);
                }
                else
                    _photoPaths = FormattedFilePath;
                // iOS does not dispose the file because its queued main-thread action and stream
                // factories still call file.GetStream().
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
                FormattedFilePath = "";
                FormattedPhotoName = "";
                _PhotoName = "";
            }
            catch (Exception ex)
            {
                await DisplayAlert("Camera is not awailable", "Camera is having issue Please Contact Contoso Labs Ltd.", "OK");
            }
        }
        /// <summary>
        /// Reads the whole media stream into one byte array sized from its Length and returns it as
        /// Base64 text. The (int) cast limits this to streams shorter than int.MaxValue bytes.
        /// </summary>
        async Task<string> ConvertToBse64(MediaFile _File)
        {
            using (Stream fileStream = _File.GetStream())
            {
                byte[] bytes = new byte[fileStream.Length];
                await fileStream.ReadAsync(bytes, 0, (int)fileStream.Length);
                fileStream.Dispose();
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// When App.DeviceType is true, hides the zoom image and lets the editor fill the space
        /// while it has focus. HeightRequest grows by 50 here and shrinks by 50 on unfocus, so the
        /// two handlers must stay paired: 150 becomes 200 and then 150 again.
        /// </summary>
        private void EditorFor_Img1Note_Focused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType ==true)
            {
                ImgToZoom.IsVisible = false;
                EditorFor_Img1Note.VerticalOptions = LayoutOptions.FillAndExpand;
                EditorFor_Img1Note.HeightRequest = EditorFor_Img1Note.HeightRequest + 50;
            }
        }
        /// <summary>
        /// Undoes the focus layout: shows the zoom image again, returns the editor to EndAndExpand
        /// and removes the 50 added on focus.
        /// </summary>
        private void EditorFor_Img1Note_Unfocused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType == true)
            {
                ImgToZoom.IsVisible = true;
                EditorFor_Img1Note.VerticalOptions = LayoutOptions.EndAndExpand;
                EditorFor_Img1Note.HeightRequest = EditorFor_Img1Note.HeightRequest - 50;
            }
        }

        /// <summary>
        /// Same layout switch as slot 1 while focused, but without changing HeightRequest.
        /// </summary>
        private void EditorFor_Img2Note_Focused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType == true)
            {
                ImgToZoom.IsVisible = false;
                EditorFor_Img2Note.VerticalOptions = LayoutOptions.FillAndExpand;
            }
        }

        /// <summary>
        /// Restores the zoom image and the EndAndExpand layout that the slot 2 focus handler
        /// changed.
        /// </summary>
        private void EditorFor_Img2Note_Unfocused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType == true)
            {
                ImgToZoom.IsVisible = true;
                EditorFor_Img2Note.VerticalOptions = LayoutOptions.EndAndExpand;
            }
        }

        /// <summary>
        /// Hides the zoom image and lets the slot 3 editor fill the space while focused;
        /// HeightRequest is left unchanged.
        /// </summary>
        private void EditorFor_Img3Note_Focused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType == true)
            {
                ImgToZoom.IsVisible = false;
                EditorFor_Img3Note.VerticalOptions = LayoutOptions.FillAndExpand;
            }
        }
    }
}
