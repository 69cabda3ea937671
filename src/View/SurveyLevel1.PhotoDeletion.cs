/*
 * Deletes one of three photo slots for the selected survey level and captures a drawn-over
 * screenshot into a slot, plus sets localized button text. Slots are marked by the prefixes
 * "{-1-}", "{-2-}" and "{-3-}" inside pipe-separated strings: the page field _photoPaths and the
 * item's CPhoto, PhotoNames and PhotoNotes. On delete, the click handler confirms and reads the
 * slot number from the title label's last character. DeletePicture then parses the item's strings
 * into the P1..P3 fields, strips the slot's entries and deletes its files through DeleteImage. It
 * saves the item through LocalDB and resets that slot's controls. TakeAScreenshot writes a capture
 * into a slot and rebuilds _photoPaths with that slot's entry first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;

using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;

using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
		private async void BtnFor_Delete_Clicked(object sender, EventArgs Args)
		{
            // DisplayAlert returns true only when the user taps YES; any other answer leaves
            // everything unchanged.
            bool answer = await DisplayAlert("Delete Photo", " \n Are you sure you want to delete the photo and associated notes?", "YES", "NO");
            if (true == answer)
            {
                if (!string.IsNullOrWhiteSpace(LblFor_ImageProcessTitle.Text))
                {
                    // The slot is taken from the title's final character, so a title ending in "2"
                    // calls DeletePicture(2); any other final character deletes nothing but still
                    // closes the panel below.
                    switch (LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1))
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
                    }
				}
				// Runs after any confirmed answer, even when no slot matched: the image panel is
				// hidden and the custom dialog shown.
				GFor_ImageProcess.IsVisible = false;
				CustomDialog.IsVisible = true;
			}
		}

		//Deletes the image from Device
		public void DeletePicture(int Pnum)
		{
			// Split once before the switch, so the lookups in each case search the entries as they
			// were before any removal.
			string[] PhPaths = _photoPaths.Split(new[] { "|" }, StringSplitOptions.None);
			var SelectedItem = this.listViewFor_Slevels.SelectedItem as SSurvey_LevelMerged;

			// The P1..P3 fields are refreshed only when an item is selected and has photos;
			// otherwise they keep whatever values they held earlier.
			if ((null != SelectedItem) && (!string.IsNullOrWhiteSpace(SelectedItem.CPhoto)))
            {
                // Null or blank names and notes become "" so the Split and Replace calls below
                // always work on a string.
                SelectedItem.PhotoNames = (!string.IsNullOrWhiteSpace(SelectedItem.PhotoNames)) ? SelectedItem.PhotoNames : "";
                SelectedItem.PhotoNotes = (!string.IsNullOrWhiteSpace(SelectedItem.PhotoNotes)) ? SelectedItem.PhotoNotes : "";

                string[] PhPName = SelectedItem.PhotoNames.Split(new[] { "|" }, StringSplitOptions.None);
				string[] PhPNote = SelectedItem.PhotoNotes.Split(new[] { "|" }, StringSplitOptions.None);
				string[] PhP = SelectedItem.CPhoto.Split(new[] { "|" }, StringSplitOptions.None);

				// Each field holds the first entry carrying the slot marker, or null when the
				// string has no such entry.
				P1Photo = PhP.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
				P1Name = PhPName.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
				P1Note = PhPNote.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

				P2Photo = PhP.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
				P2Name = PhPName.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
				P2Note = PhPNote.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

				P3Photo = PhP.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
				P3Name = PhPName.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
				P3Note = PhPNote.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
			}
			switch (Pnum)
			{
				case 1:
					if ((null != SelectedItem) && (!string.IsNullOrWhiteSpace(P1Photo)))
					{
						// Replace removes the entry text but not its separator, so "{-1-}a|{-2-}b"
						// becomes "|{-2-}b"; the Split-and-prefix lookups tolerate the empty
						// pieces this leaves.
						SelectedItem.CPhoto = SelectedItem.CPhoto.Replace(P1Photo, "");
						SelectedItem.Photo_Base64For_Img1 = "";
						DeleteImage(P1Photo);
						P1Photo = "";

						// The note is stripped only inside this branch, so a note entry is kept
						// when the slot has no name entry.
						if (!string.IsNullOrWhiteSpace(P1Name))
						{
							SelectedItem.PhotoNames = SelectedItem.PhotoNames.Replace(P1Name, "");
							P1Name = "";
							if (!string.IsNullOrWhiteSpace(P1Note))
							{
								SelectedItem.PhotoNotes = SelectedItem.PhotoNotes.Replace(P1Note, "");
								P1Note = "";
							}
						}

						using (LocalDB LDB = new LocalDB())
						{
							// The stored row is reloaded by NPK and overwritten with the item's
							// edited strings, then written back by UpdateSurvey_Levels.
							var updatePhoto = LDB.GetAllSurvey_Levels().Where(p => p.NPK == SelectedItem.NPK).FirstOrDefault();
							updatePhoto.Photo_Base64For_Img1 = "";
							updatePhoto.PhotoNames = SelectedItem.PhotoNames;
							updatePhoto.PhotoNotes = SelectedItem.PhotoNotes;
                            updatePhoto.CPhoto = SelectedItem.CPhoto;
                            Base64For_Img1 = "";

                            // The photo indicator is turned off only when all three base64 images
                            // on the item are blank, the current slot's having just been cleared.
                            if (string.IsNullOrWhiteSpace(SelectedItem.Photo_Base64For_Img1) && string.IsNullOrWhiteSpace(SelectedItem.Photo_Base64For_Img2) && string.IsNullOrWhiteSpace(SelectedItem.Photo_Base64For_Img3))
                            {
                                updatePhoto.CPhotoShowHide = false;
                                SelectedItem.CPhotoShowHide = false;
                            }

							LDB.UpdateSurvey_Levels(updatePhoto);

                            // The same object is removed and inserted back at its old index, so it
                            // keeps its position while the collection sees a remove and an add.
                            var itemindex = PageVm.SurveyLevelsList.IndexOf(SelectedItem);
                            PageVm.SurveyLevelsList.Remove(SelectedItem);
                            PageVm.SurveyLevelsList.Insert(itemindex, SelectedItem);
                        }
					}
					// Apart from the item's CPhoto, the page-level _photoPaths may hold an entry
					// for this slot; that entry is removed and its file deleted too.
					if (_photoPaths.IndexOf("{-1-}") > -1)
					{
						_photoPaths = _photoPaths.Replace(PhPaths.Where(p => p.StartsWith("{-1-}")).FirstOrDefault(), "");
						DeleteImage(PhPaths.Where(p => p.StartsWith("{-1-}")).FirstOrDefault());
					}
					// Resets the slot's controls: image cleared and hidden, photo button shown
					// again, note editor emptied.
					Img1.Source = null;
					Img1.IsVisible = false;
					baseViewModel.Btn1_Visibility = true;
					EditorFor_Img1Note.Text = "";
					break;
				case 2:
					// Same steps as slot 1, applied to the second image, its "{-2-}" entries and
					// Img2 controls.
					if ((null != SelectedItem) && (!string.IsNullOrWhiteSpace(P2Photo)))
					{
						SelectedItem.CPhoto = SelectedItem.CPhoto.Replace(P2Photo, "");
                        SelectedItem.Photo_Base64For_Img2 = "";
                        DeleteImage(P2Photo);
						P2Photo = "";

						if (!string.IsNullOrWhiteSpace(P2Name))
						{
							SelectedItem.PhotoNames = SelectedItem.PhotoNames.Replace(P2Name, "");
							P2Name = "";
							if (!string.IsNullOrWhiteSpace(P2Note))
							{
								SelectedItem.PhotoNotes = SelectedItem.PhotoNotes.Replace(P2Note, "");
								P2Note = "";
							}
						}

						using (LocalDB LDB = new LocalDB())
						{
							var updatePhoto = LDB.GetAllSurvey_Levels().Where(p => p.NPK == SelectedItem.NPK).FirstOrDefault();
							updatePhoto.Photo_Base64For_Img2 = "";
							updatePhoto.PhotoNames = SelectedItem.PhotoNames;
							updatePhoto.PhotoNotes = SelectedItem.PhotoNotes;
							updatePhoto.CPhoto = SelectedItem.CPhoto;
                            Base64For_Img2 = "";

                            if (string.IsNullOrWhiteSpace(SelectedItem.Photo_Base64For_Img1) && string.IsNullOrWhiteSpace(SelectedItem.Photo_Base64For_Img2) && string.IsNullOrWhiteSpace(SelectedItem.Photo_Base64For_Img3))
                            {
                                updatePhoto.CPhotoShowHide = false;
                                SelectedItem.CPhotoShowHide = false;
                            }

							LDB.UpdateSurvey_Levels(updatePhoto);

							var itemindex = PageVm.SurveyLevelsList.IndexOf(SelectedItem);
							PageVm.SurveyLevelsList.Remove(SelectedItem);
							PageVm.SurveyLevelsList.Insert(itemindex, SelectedItem);
						}
					}
					if (_photoPaths.IndexOf("{-2-}") > -1)
					{
						_photoPaths = _photoPaths.Replace(PhPaths.Where(p => p.StartsWith("{-2-}")).FirstOrDefault(), "");
						DeleteImage(PhPaths.Where(p => p.StartsWith("{-2-}")).FirstOrDefault());
					}
					Img2.Source = null;
					Img2.IsVisible = false;
					baseViewModel.Btn2_Visibility = true;
					EditorFor_Img2Note.Text = "";
					break;
				case 3:
					// Same steps as slot 1, applied to the third image, its "{-3-}" entries and
					// Img3 controls.
					if ((null != SelectedItem) && (!string.IsNullOrWhiteSpace(P3Photo)))
					{
						SelectedItem.CPhoto = SelectedItem.CPhoto.Replace(P3Photo, "");
                        SelectedItem.Photo_Base64For_Img3 = "";
                        DeleteImage(P3Photo);
						P3Photo = "";

						if (!string.IsNullOrWhiteSpace(P3Name))
						{
							SelectedItem.PhotoNames = SelectedItem.PhotoNames.Replace(P3Name, "");
							P3Name = "";
							if (!string.IsNullOrWhiteSpace(P3Note))
							{
								SelectedItem.PhotoNotes = SelectedItem.PhotoNotes.Replace(P3Note, "");
								P3Note = "";
							}
						}

						using (LocalDB LDB = new LocalDB())
						{
							var updatePhoto = LDB.GetAllSurvey_Levels().Where(p => p.NPK == SelectedItem.NPK).FirstOrDefault();
							updatePhoto.Photo_Base64For_Img3 = "";
							updatePhoto.PhotoNames = SelectedItem.PhotoNames;
							updatePhoto.PhotoNotes = SelectedItem.PhotoNotes;
							updatePhoto.CPhoto = SelectedItem.CPhoto;
                            Base64For_Img3 = "";

                            if (string.IsNullOrWhiteSpace(SelectedItem.Photo_Base64For_Img1) && string.IsNullOrWhiteSpace(SelectedItem.Photo_Base64For_Img2) && string.IsNullOrWhiteSpace(SelectedItem.Photo_Base64For_Img3))
                            {
                                updatePhoto.CPhotoShowHide = false;
                                SelectedItem.CPhotoShowHide = false;
                            }

							LDB.UpdateSurvey_Levels(updatePhoto);

							var itemindex = PageVm.SurveyLevelsList.IndexOf(SelectedItem);
							PageVm.SurveyLevelsList.Remove(SelectedItem);
							PageVm.SurveyLevelsList.Insert(itemindex, SelectedItem);
						}
					}
					if (_photoPaths.IndexOf("{-3-}") > -1)
					{
						_photoPaths = _photoPaths.Replace(PhPaths.Where(p => p.StartsWith("{-3-}")).FirstOrDefault(), "");
						DeleteImage(PhPaths.Where(p => p.StartsWith("{-3-}")).FirstOrDefault());
					}
					Img3.Source = null;
					Img3.IsVisible = false;
					baseViewModel.Btn3_Visibility = true;
					EditorFor_Img3Note.Text = "";
					break;
			}
			// Runs for any Pnum, including values outside 1 to 3, so the zoom view is always
			// cleared and the process panel hidden.
			ImgToZoom.Source = null;
			GFor_ImageProcess.IsVisible = false;

		}

        //Deletes the image file pointed to by _path
        private void DeleteImage(string _path)
        {
            using (FileHelper fio = new FileHelper())
            {
                // Drops the five-character slot marker, so "{-2-}/storage/a.jpg" becomes
                // "/storage/a.jpg" before the file is deleted.
                _path = _path.Substring(5);
                fio.Delete(_path);
                fio.Exists(_path);
            }
        }
        private string TakeAScreenshot(string _photoPath, int _num)
        {
            string Status = "";
            // All control changes and the capture run inside the action queued on the UI thread;
            // Status is assigned there, not directly in this method's body.
            Device.BeginInvokeOnMainThread(() =>
            {
                // These controls are hidden before Capture and are made visible again only in the
                // success branch below.
                BtnFor_Edit_TabletMode.IsVisible = false;
                BtnFor_EditMobileMode.IsVisible = false;
                LblFor_ImageToDrawTitle.IsVisible = false;
                BtnFor_DrawDone.IsVisible = false;

                // Capture returns a path; a null or blank result marks the attempt as failed and
                // skips every step below.
                _photoPath = new ScreenshotManager().Capture(_photoPath);

                if (!string.IsNullOrWhiteSpace(_photoPath))
                {
                    Status = "Success";
                    using (FileHelper Fio = new FileHelper())
                    {
                        if (Device.RuntimePlatform.StartsWith("Android"))
                        {
                            // On Android only the file name is kept and placed in the DCIM folder,
                            // so "/x/y/shot.png" becomes "/storage/emulated/0/DCIM/shot.png".
                            int lastS = _photoPath.LastIndexOf("/") + 1;
                            _photoPath = "/storage/emulated/0/DCIM/" + _photoPath.Substring(lastS, _photoPath.Length - lastS);
                        }
                        // The new path is merged into _photoPaths for slot _num before the string
                        // is parsed again below.
                        _photoPaths = UpdatePhotoField(_photoPath, _num, _photoPaths);
                        // If the file is missing, the image refresh is skipped, but the controls
                        // are still restored and the drawing cleared.
                        if (Fio.Exists(_photoPath))
                        {
                            string PhP1 = "", PhP2 = "", PhP3 = "";
                            if (!string.IsNullOrWhiteSpace(_photoPaths))
                            {
                                _photoPaths.Split(new[] { "|" }, StringSplitOptions.None).ToList().ForEach(k =>
                                {
                                    // Each pass keeps the latest entry seen for each marker, so
                                    // when a marker repeats, the last one wins.
                                    PhP1 = k.StartsWith("{-1-}") ? k : PhP1;
                                    PhP2 = k.StartsWith("{-2-}") ? k : PhP2;
                                    PhP3 = k.StartsWith("{-3-}") ? k : PhP3;
                                });
                            }
                            // _photoPaths is rebuilt from the three parsed entries with the
                            // captured slot first and blank slots left out.
                            _photoPaths = "";
                            switch (_num)
                            {
                                case 1:
                                    Img1.Source = null;
                                    Img1.Source = ImageSource.FromStream(() => Fio.GetStream(_photoPath));
                                    // With entries only for slots 1 and 3 this gives
                                    // "{-1-}…|{-3-}…"; case 2 orders 2, 3, 1 and case 3 orders 3,
                                    // 2, 1.
                                    _photoPaths = PhP1 + ((!string.IsNullOrWhiteSpace(PhP2)) ? ("|" + PhP2) : "") + ((!string.IsNullOrWhiteSpace(PhP3)) ? ("|" + PhP3) : "");
                                    break;
                                case 2:
                                    Img2.Source = null;
                                    Img2.Source = ImageSource.FromStream(() => Fio.GetStream(_photoPath));
                                    _photoPaths = PhP2 + ((!string.IsNullOrWhiteSpace(PhP3)) ? ("|" + PhP3) : "") + ((!string.IsNullOrWhiteSpace(PhP1)) ? ("|" + PhP1) : "");
                                    break;
                                case 3:
                                    Img3.Source = null;
                                    Img3.Source = ImageSource.FromStream(() => Fio.GetStream(_photoPath));
                                    _photoPaths = PhP3 + ((!string.IsNullOrWhiteSpace(PhP2)) ? ("|" + PhP2) : "") + ((!string.IsNullOrWhiteSpace(PhP1)) ? ("|" + PhP1) : "");
                                    break;
                            }
                            ImgToZoom.Source = null;
                            ImgToDraw.Source = null;
                            // The draw image is reloaded from the same saved file and, together
                            // with the zoom image and the slot number, passed to SourceToSource.
                            ImgToDraw.Source = ImageSource.FromStream(() => Fio.GetStream(_photoPath));
                            SourceToSource(ImgToDraw, ImgToZoom, _num);

                            SPnlFor_ImageToDraw.IsVisible = false;
                            GFor_ImageProcess.IsVisible = true;
                        }
                        // When App.DeviceType is true the mobile edit button is shown and the
                        // tablet one hidden; when false, the reverse.
                        BtnFor_Edit_TabletMode.IsVisible = (App.DeviceType) ? false : true;
                        BtnFor_EditMobileMode.IsVisible = (App.DeviceType) ? true : false;
                        LblFor_ImageToDrawTitle.IsVisible = true;
                        BtnFor_DrawDone.IsVisible = true;
                        // Both stroke lists are emptied and the canvas repainted, then hidden, so
                        // the next drawing starts without old strokes.
                        inProgressPaths.Clear();
                        completedPaths.Clear();
                        CanvasView.InvalidateSurface();
                        CanvasView.IsVisible = false;
                    }
                }
                else
                {
                    // Only the empty-capture case sets "Fail"; a capture whose file is then
                    // missing still reports "Success".
                    Status = "Fail";
                }
            });
            // Returns whatever Status holds when this line runs, which is "" unless the queued
            // action has already run.
            return Status;
        }
        private void ProcessFor_Resx()
        {
            // One lookup is shared by all ten clear buttons.
            string btnClearText = GetResx("QUEST_CLEAR_BTN");
            BtnFor_Clear1.Text = btnClearText;
            BtnFor_Clear2.Text = btnClearText;
            BtnFor_Clear3.Text = btnClearText;
            BtnFor_Clear4.Text = btnClearText;
            BtnFor_Clear5.Text = btnClearText;
            BtnFor_Clear6.Text = btnClearText;
            BtnFor_Clear7.Text = btnClearText;
            BtnFor_Clear8.Text = btnClearText;
            BtnFor_Clear9.Text = btnClearText;
            BtnFor_Clear10.Text = btnClearText;

            LblFor_TitleFor_CNote.Text = GetResx("QUEST_NOTES_LBL");
            // The three photo buttons share one localized caption.
            string btnPhotoText = GetResx("QUEST_PHOTO_BTN");
            Btn1.Text = btnPhotoText;
            Btn2.Text = btnPhotoText;
            Btn3.Text = btnPhotoText;

            // These two buttons must have a StackLayout as content with a Label as its first
            // child; otherwise the casts yield null and setting Text throws.
            var stack = (BtnFor_CustomDialog_Abandon.Content as StackLayout);
            (stack.Children[0] as Label).Text = GetResx("QUEST_ABDN_BTN");

            stack = (BtnFor_CustomDialog_Save.Content as StackLayout);
            (stack.Children[0] as Label).Text = GetResx("QUEST_SAVE_BTN");
        }
    }
}
