/*
 * Restores a survey item's saved photo notes and photos into the page's three image slots.
 * MethodForSelectedPhotoReSet reads two pipe-delimited strings from SelectedObj, PhotoNotes and
 * CPhoto, where each entry starts with a five-character slot tag such as {-1-} followed by its
 * text or path. Notes go into the matching editors. Photos are loaded by platform, and each tagged
 * slot shows its image and clears its button visibility flag on the view model. IsBusy stays
 * raised for the whole pass.
 */
using QuaveVan.Common;
using System;
using System.Text.RegularExpressions;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
		private void MethodForSelectedPhotoReSet(string cPhoto)
        {
            baseViewModel.IsBusy = true;
            if (!String.IsNullOrWhiteSpace(SelectedObj.PhotoNotes))
            {
                // The escaped pattern splits on each literal '|'. For example,
                // "{-1-}cracked|{-3-}wet" sets EditorFor_Img1Note to "cracked" and
                // EditorFor_Img3Note to "wet", and slot 2's editor keeps its current text.
                // Untagged entries are ignored, and a repeated tag lets the later entry win.
                string[] arrPhotoNote = Regex.Split(SelectedObj.PhotoNotes, @"\|");
                foreach (string PhotoNote in arrPhotoNote)
                {
                    if (PhotoNote.StartsWith("{-1-}"))
                        EditorFor_Img1Note.Text = PhotoNote.Substring(5);
                    else if (PhotoNote.StartsWith("{-2-}"))
                        EditorFor_Img2Note.Text = PhotoNote.Substring(5);
                    else if (PhotoNote.StartsWith("{-3-}"))
                        EditorFor_Img3Note.Text = PhotoNote.Substring(5);
                }
            }
                // Each entry is tested against all three tags independently. Substring(5) strips
                // exactly the five-character tag to leave the stored path.
                string[] arrExistingPhotos = Regex.Split(SelectedObj.CPhoto, @"\|");
            for (int i = 0; i < arrExistingPhotos.Length; i++)
            {
                string PhotoInMergedString = arrExistingPhotos[i];
                if (PhotoInMergedString.StartsWith("{-1-}"))
                {
                    switch (Device.RuntimePlatform)
                    {
                        case "iOS":
                        case "Android":
                            // On iOS and Android the file is checked through FileHelper and loaded
                            // through a stream factory. The button panel is hidden only when the
                            // file exists, so a missing file leaves the panel visible even though
                            // Img1 is still shown below.
                            using (FileHelper Fio = new FileHelper())
                            {
                                if (Fio.Exists(PhotoInMergedString.Substring(5)))
                                {
                                    if (Fio.Exists(PhotoInMergedString.Substring(5)))
                                    {
                                        Img1.Source = ImageSource.FromStream(() => Fio.GetStream(PhotoInMergedString.Substring(5)));
                                    }
                                    SPnlFor_Btn1.IsVisible = false;
                                }
                            }
                            break;
                        case "Windows":
                        case Device.UWP:
                            // On Windows and UWP the path string becomes the source through
                            // Xamarin.Forms' implicit string-to-ImageSource conversion. The
                            // assignment is queued to the main thread.
                            Device.BeginInvokeOnMainThread(() => Img1.Source = PhotoInMergedString.Substring(5));
                            break;
                    }
                    // These lines run for every platform. On platforms other than the listed ones,
                    // the image is made visible without a source being set.
                    Img1.IsVisible = true;

                    baseViewModel.Btn1_Visibility = false;

                }
                if (PhotoInMergedString.StartsWith("{-2-}"))
                {
                    switch (Device.RuntimePlatform)
                    {
                        case "iOS":
                        case "Android":
                            using (FileHelper Fio = new FileHelper())
                            {
                                if (Fio.Exists(PhotoInMergedString.Substring(5)))
                                    Img2.Source = ImageSource.FromStream(() => Fio.GetStream(PhotoInMergedString.Substring(5)));
                                // Unlike slot 1, this slot hides its button panel even when the
                                // file does not exist.
                                SPnlFor_Btn2.IsVisible = false;
                            }
                            break;
                        case "Windows":
                        case Device.UWP:
                            Device.BeginInvokeOnMainThread(() => Img2.Source = PhotoInMergedString.Substring(5));
                            break;
                    }
                    Img2.IsVisible = true;
                    baseViewModel.Btn2_Visibility = false;
                }
                if (PhotoInMergedString.StartsWith("{-3-}"))
                {
                    switch (Device.RuntimePlatform)
                    {
                        case "iOS":
                        case "Android":
                            using (FileHelper Fio = new FileHelper())
                            {
                                if (Fio.Exists(PhotoInMergedString.Substring(5)))
                                    Img3.Source = ImageSource.FromStream(() => Fio.GetStream(PhotoInMergedString.Substring(5)));
                                SPnlFor_Btn3.IsVisible = false;
                            }
                            break;
                        case "Windows":
                        case Device.UWP:
                            Device.BeginInvokeOnMainThread(() => Img3.Source = PhotoInMergedString.Substring(5));
                            break;
                    }
                    Img3.IsVisible = true;
                    baseViewModel.Btn3_Visibility = false;
                }
            }
            // Source assignments queued for Windows may still be pending on the main thread when
            // the busy flag clears.
            baseViewModel.IsBusy = false;
        }
    }
}
