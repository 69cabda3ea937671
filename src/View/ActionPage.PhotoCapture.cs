/*
 * Lets the user fill one of three photo slots on the action page, either by taking a new photo or
 * by picking one from the device. TakeAPicture and PickAPicture follow the same path: get a
 * MediaFile from CrossMedia, bind it to the slot thumbnail and to ImgToZoom and ImgToDraw, update
 * which slot images and add buttons are visible, then tag the path and a generated name with a
 * "{-n-}" slot prefix. Each tagged value is appended to the shared _photoNames and _photoPaths
 * strings, which accumulate across calls. ConvertToBse64 turns a media file into a base64 string,
 * and the two focus handlers reposition a frame while an entry has focus.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    public partial class ActionPage : ContentPage
    {
        /// <summary>
        /// ImgNumber picks the slot (1, 2 or 3). Because the method is async void, callers cannot
        /// await it, and any exception from the awaited plugin calls ends up in the catch below as
        /// an alert.
        /// </summary>
        private async void TakeAPicture(int ImgNumber)
        {
            try
            {
                // The user is loaded first because its Name starts the photo name. If GetUser
                // returns null, reading Name throws and the catch shows the alert.
                luser = new LocalDB().GetUser();
                // The plugin must be initialized before the camera availability and support flags
                // are read.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", ":( No Camera Awailable", "OK");
                    return;
                }

                // The name has the pattern Name-A-yyyy-MM-dd-HH-mm-ss-fff. Including milliseconds
                // keeps two shots taken in the same second from getting the same name.
                var CurrentPhotoName = luser.Name + "-A-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");

                // SaveToAlbum also keeps a copy in the device album. Medium size and quality 75
                // shrink the stored image.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Name = CurrentPhotoName,
                    SaveToAlbum = true,
                    PhotoSize= PhotoSize.Medium,
                    CompressionQuality=75

                });

                // A null file means the capture produced no photo, such as when the user cancels.
                // Returning here leaves the UI, the Base64For fields and the name and path lists
                // unchanged.
                if (file == null)
                {
                    return;
                }

                var FormattedFilePath = "";
                var FormattedPhotoName = "";

                // Each case shows its own slot, binds the image, records the tagged path and
                // resets that slot's note editor. The other two slots are left as they were. No
                // case matches a value outside 1 to 3, so such a value leaves both formatted
                // strings empty.
                switch (ImgNumber)
                {
                    case 1:
                        Img1.IsVisible = true;
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                // On iOS each source gets a factory that calls file.GetStream()
                                // when the image loads. Each of the three images therefore reads
                                // its own stream, and file must stay alive for that.
                                ImgToZoom.Source =  ImageSource.FromStream(() => file.GetStream());                          
                                ImgToDraw.Source =  ImageSource.FromStream(() => file.GetStream());    
                                Img1.Source = ImageSource.FromStream(() => file.GetStream());
                                break;
                            case Device.Android:
                            case "Windows":
                            case Device.UWP:
                                // On Android, Windows and UWP the images load straight from the
                                // file path, so the MediaFile itself is not needed afterwards.
                                ImgToZoom.Source = ImageSource.FromFile(file.Path);
                                ImgToDraw.Source = ImageSource.FromFile(file.Path);
                                Img1.Source = ImageSource.FromFile(file.Path);
                                break;
                        }

                        // The slot tag is prefixed so the slot can be recovered from the joined
                        // list. For example, slot 1 with path /p/a.jpg gives "{-1-}/p/a.jpg",
                        // which is also what Base64For_Img1 receives.
                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img1 = FormattedFilePath;

                        FormattedPhotoName = CurrentPhotoName.Insert(0, "{-" + ImgNumber + "-}");

                        CustomDialog.IsVisible = false;
                        LblFor_ImageProcessTitle.Text = "Photo Note 1";

                        LblFor_ImageToDrawTitle.Text = "Photo 1";

                        EditorFor_Img1Note.Text = "";
                        EditorFor_Img1Note.IsVisible = true;
                        GFor_ImageProcess.IsVisible = true;

                        Btn1.IsVisible = false;
                        // Each of the other two slots shows its image if it already has a source,
                        // and otherwise shows its add button instead.
                        Img2.IsVisible = (Img2.Source == null) ? false : true;
                        Btn2.IsVisible = (Img2.Source == null) ? true : false;
                        Img3.IsVisible = (Img3.Source == null) ? false : true;
                        Btn3.IsVisible = (Img3.Source == null) ? true : false;

                        SPnlFor_Btn1.IsVisible = false;

                        break;
                    // Slot 2 mirrors slot 1: it binds Img2, fills Base64For_Img2 and resets
                    // EditorFor_Img2Note.
                    case 2:
                        Img2.IsVisible = true;
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                ImgToZoom.Source = ImageSource.FromStream(() => file.GetStream());
                                ImgToDraw.Source = ImageSource.FromStream(() => file.GetStream());
                                Img2.Source = ImageSource.FromStream(() => file.GetStream());
                                break;
                            case Device.Android:
                            case "Windows":
                            case Device.UWP:
                                ImgToZoom.Source = ImageSource.FromFile(file.Path);
                                ImgToDraw.Source = ImageSource.FromFile(file.Path);
                                Img2.Source = ImageSource.FromFile(file.Path);
                                break;
                        }

                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img2 = FormattedFilePath;

                        FormattedPhotoName = CurrentPhotoName.Insert(0, "{-" + ImgNumber + "-}");

                        CustomDialog.IsVisible = false;

                        LblFor_ImageProcessTitle.Text = "Photo Note 2";

                        LblFor_ImageToDrawTitle.Text = "Photo 2";

                        EditorFor_Img2Note.Text = "";
                        EditorFor_Img2Note.IsVisible = true;
                        GFor_ImageProcess.IsVisible = true;

                        Btn2.IsVisible = false;

                        Img1.IsVisible = (Img1.Source == null) ? false : true;
                        Btn1.IsVisible = (Img1.Source == null) ? true : false;
                        Img3.IsVisible = (Img3.Source == null) ? false : true;
                        Btn3.IsVisible = (Img3.Source == null) ? true : false;

                        SPnlFor_Btn2.IsVisible = false;
                        break;
                    // Slot 3 mirrors slot 1: it binds Img3, fills Base64For_Img3 and resets
                    // EditorFor_Img3Note.
                    case 3:
                        Img3.IsVisible = true;
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                ImgToZoom.Source = ImageSource.FromStream(() => file.GetStream());
                                ImgToDraw.Source = ImageSource.FromStream(() => file.GetStream());
                                Img3.Source = ImageSource.FromStream(() => file.GetStream());
                                break;
                            case Device.Android:
                            case "Windows":
                            case Device.UWP:
                                ImgToZoom.Source = ImageSource.FromFile(file.Path);
                                ImgToDraw.Source = ImageSource.FromFile(file.Path);
                                Img3.Source = ImageSource.FromFile(file.Path);
                                break;
                        }

                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img3 = FormattedFilePath;

                        FormattedPhotoName = CurrentPhotoName.Insert(0, "{-" + ImgNumber + "-}");

                        CustomDialog.IsVisible = false;

                        LblFor_ImageProcessTitle.Text = "Photo Note 3";

                        LblFor_ImageToDrawTitle.Text = "Photo 3";

                        EditorFor_Img3Note.Text = "";
                        EditorFor_Img3Note.IsVisible = true;
                        GFor_ImageProcess.IsVisible = true;

                        Btn3.IsVisible = false;
                        Img1.IsVisible = (Img1.Source == null) ? false : true;
                        Btn1.IsVisible = (Img1.Source == null) ? true : false;
                        Img2.IsVisible = (Img2.Source == null) ? false : true;
                        Btn2.IsVisible = (Img2.Source == null) ? true : false;

                        SPnlFor_Btn3.IsVisible = false;
                        break;
                }

                SPnlFor_ImageToDraw.IsVisible = true;

                // New entries are joined with "|". For example, existing "{-1-}A" plus "{-2-}B"
                // gives "{-1-}A|{-2-}B". With an ImgNumber outside 1 to 3 the appended value is
                // empty, so a non-empty list gains a trailing "|", and an empty list stays empty.
                if (!string.IsNullOrWhiteSpace(_photoNames))
                {
                    _photoNames = string.Join("|", _photoNames, FormattedPhotoName);
                }
                else
                {
                    _photoNames = FormattedPhotoName;
                }

                // The path list grows in step with the name list, so the entries at the same
                // position belong to the same photo.
                if (!string.IsNullOrWhiteSpace(_photoPaths))
                {
                    _photoPaths = string.Join("|", _photoPaths, FormattedFilePath);
                }
                else
                {
                    _photoPaths = FormattedFilePath;
                }

                // The file is disposed only on the platforms that bound images by path. On iOS it
                // is kept because the stream factories above still call GetStream when the images
                // load.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        file.Dispose();
                        break;
                    case "Windows":
                    case Device.UWP:
                        file.Dispose();
                        break;
                    case Device.iOS: break;
                }

                FormattedFilePath = "";
                FormattedPhotoName = "";
                CurrentPhotoName = "";

            }
            catch (Exception)
            {
                // Any failure in the steps above, including a failed user lookup or a camera
                // error, ends here with this single alert.
                await DisplayAlert("Camera is not available", "Please Contact Example Systems Ltd.", "OK");
            }
        }

        /// <summary>
        /// This works like TakeAPicture with these differences: there is no Initialize call, the
        /// user is read only after a file is picked, the picked image is saved through FileHelper,
        /// and on iOS the image assignments are posted to the main thread.
        /// </summary>
        private async void PickAPicture(int ImgNumber)
        {
            try
            {
                // If the platform cannot pick photos, the method alerts and returns before any
                // state changes.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("not supported", "Pick a photo is not supported.", "OK");
                    return;
                }

                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    CompressionQuality = 75,
                    PhotoSize = PhotoSize.Medium

                });

                // A null file, for example when the picker is cancelled, returns before the user
                // lookup and before any UI or list change.
                if (file == null)
                {
                    return;
                }

                // The name uses the same pattern as in TakeAPicture, so picked and captured photos
                // share one naming scheme.
                luser = new LocalDB().GetUser();
                var _PhotoName = luser.Name + "-A-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");

                var FormattedFilePath = "";
                var FormattedPhotoName = "";

                // SaveImage receives a fresh stream and the file path. A false result only shows
                // an alert, and the slot is still filled and recorded below.
                using (var fio = new FileHelper())
                    if (!fio.SaveImage(file.GetStream(), file.Path))
                        await DisplayAlert("Unsuccess", "Saving a photo unsuccess, Please try again", "OK");


                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        // These assignments are queued to the main thread, so they can run after
                        // the visibility code below. That order does not matter, because each slot
                        // case only checks the Source of the other two slots, never its own.
                        Device.BeginInvokeOnMainThread(() => {
                            ImgToZoom.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                            ImgToDraw.Source = ImageSource.FromStream(() => { return file.GetStream(); });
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
                        });
                        break;

                    case Device.Android:
                    case "Windows":
                    case Device.UWP:
                        // On these platforms the sources are set directly from the path, as in
                        // TakeAPicture.
                        ImgToZoom.Source = ImageSource.FromFile(file.Path);
                        ImgToDraw.Source = ImageSource.FromFile(file.Path);

                        switch (ImgNumber)
                        {
                            case 1:
                                Img1.Source = ImageSource.FromFile(file.Path);
                                break;

                            case 2:
                                Img2.Source = ImageSource.FromFile(file.Path);
                                break;

                            case 3:
                                Img3.Source = ImageSource.FromFile(file.Path);
                                break;
                        }
                        break;
                }

                // The visibility, tagging and editor reset match TakeAPicture case for case. The
                // difference is that the image process grid is shown once after this switch
                // instead of inside each case.
                switch (ImgNumber)
                {
                    case 1:
                        Img1.IsVisible = true;

                        // For example, slot 1 with picked path /p/b.jpg gives "{-1-}/p/b.jpg" in
                        // Base64For_Img1 and in the path list.
                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img1 = FormattedFilePath;

                        FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");

                        CustomDialog.IsVisible = false;
                        LblFor_ImageProcessTitle.Text = "Photo Note 1";

                        LblFor_ImageToDrawTitle.Text = "Photo 1";

                        EditorFor_Img1Note.Text = "";
                        EditorFor_Img1Note.IsVisible = true;

                        Btn1.IsVisible = false;
                        Img2.IsVisible = (Img2.Source == null) ? false : true;
                        Btn2.IsVisible = (Img2.Source == null) ? true : false;
                        Img3.IsVisible = (Img3.Source == null) ? false : true;
                        Btn3.IsVisible = (Img3.Source == null) ? true : false;

                        SPnlFor_Btn1.IsVisible = false;

                        break;
                    case 2:
                        Img2.IsVisible = true;

                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img2 = FormattedFilePath;

                        FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");

                        CustomDialog.IsVisible = false;

                        LblFor_ImageProcessTitle.Text = "Photo Note 2";

                        LblFor_ImageToDrawTitle.Text = "Photo 2";

                        EditorFor_Img2Note.Text = "";
                        EditorFor_Img2Note.IsVisible = true;

                        Btn2.IsVisible = false;

                        Img1.IsVisible = (Img1.Source == null) ? false : true;
                        Btn1.IsVisible = (Img1.Source == null) ? true : false;
                        Img3.IsVisible = (Img3.Source == null) ? false : true;
                        Btn3.IsVisible = (Img3.Source == null) ? true : false;

                        SPnlFor_Btn2.IsVisible = false;
                        break;
                    case 3:
                        Img3.IsVisible = true;

                        FormattedFilePath = file.Path.Insert(0, "{-" + ImgNumber + "-}");
                        Base64For_Img3 = FormattedFilePath;

                        FormattedPhotoName = _PhotoName.Insert(0, "{-" + ImgNumber + "-}");

                        CustomDialog.IsVisible = false;

                        LblFor_ImageProcessTitle.Text = "Photo Note 3";

                        LblFor_ImageToDrawTitle.Text = "Photo 3";

                        EditorFor_Img3Note.Text = "";
                        EditorFor_Img3Note.IsVisible = true;

                        Btn3.IsVisible = false;
                        Img1.IsVisible = (Img1.Source == null) ? false : true;
                        Btn1.IsVisible = (Img1.Source == null) ? true : false;
                        Img2.IsVisible = (Img2.Source == null) ? false : true;
                        Btn2.IsVisible = (Img2.Source == null) ? true : false;

                        SPnlFor_Btn3.IsVisible = false;
                        break;
                }

                // These two panels are shown after every pick that gets this far, even when
                // ImgNumber matches no slot.
                GFor_ImageProcess.IsVisible = true;
                SPnlFor_ImageToDraw.IsVisible = true;

                // The names are appended with the same "|" join rules as in TakeAPicture.
                if (!string.IsNullOrWhiteSpace(_photoNames))
                {
                    _photoNames = string.Join("|", _photoNames, FormattedPhotoName);
                }
                else
                {
                    _photoNames = FormattedPhotoName;
                }

                if (!string.IsNullOrWhiteSpace(_photoPaths))
                {
                    _photoPaths = string.Join("|", _photoPaths, FormattedFilePath);
                }
                else
                {
                    _photoPaths = FormattedFilePath;
                }

                // As in TakeAPicture, iOS keeps the file for its lazy stream factories, and the
                // other platforms dispose it.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        file.Dispose();
                        break;
                    case "Windows":
                    case Device.UWP:
                        file.Dispose();
                        break;
                    case Device.iOS: break;
                }

                FormattedFilePath = "";
                FormattedPhotoName = "";
                _PhotoName = "";

            }
            catch (Exception)
            {
                // Any exception from picking, saving or binding shows this alert and ends the
                // method.
                await DisplayAlert("Camera is not awailable", "Camera is having issue Please Contact Example Systems Ltd.", "OK");
            }
        }

        /// <summary>
        /// Allocates a byte array the size of the stream's Length, fills it with one ReadAsync
        /// call, and base64-encodes the bytes. For example, 3 bytes become 4 characters. The stream
        /// must report its Length, and the cast limits it to int range.
        /// </summary>
        private async Task<string> ConvertToBse64(MediaFile _File)
        {
            using (Stream fileStream = _File.GetStream())
            {
                Byte[] bytes = new Byte[fileStream.Length];
                await fileStream.ReadAsync(bytes, 0, (int)fileStream.Length);

                fileStream.Dispose();

                return System.Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Only when App.DeviceType is true, focusing the entry moves the frame to the start of its
        /// container.
        /// </summary>
        private void EntrFor_emailFor_New_ActionBy_Focused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType)
            {
                FrmFor_NewActionByContainer.VerticalOptions = LayoutOptions.StartAndExpand;
            }
        }

        /// <summary>
        /// Losing focus puts the frame back to CenterAndExpand, again only when App.DeviceType is
        /// true.
        /// </summary>
        private void EntrFor_emailFor_New_ActionBy_UnFocused(object sender, FocusEventArgs e)
        {
            if (App.DeviceType)
            {
                FrmFor_NewActionByContainer.VerticalOptions = LayoutOptions.CenterAndExpand;
            }
        }
    }
}
