/*
 * Manages three photo slots on the action page: picking or taking a picture for a slot, opening it
 * for drawing, saving the drawn result and attaching a text note to it. The slot number travels as
 * the last character of LblFor_ImageProcessTitle.Text, which the image tap handlers set and the
 * draw and done handlers read back. Photo paths and notes live in pipe-separated strings whose
 * entries begin with a five-character tag such as "{-2-}", held in _photoPaths and _photoNotes;
 * when _photoPaths is blank, the selected list item's CPhoto supplies the paths. Touch handlers
 * fill inProgressPaths and completedPaths, the paint handler draws them, and TakeAScreenshot saves
 * the result and resets the canvas. The expected order is to tap a slot image, press an edit
 * button, then press BtnFor_DrawDone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using GlobalResources;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.Services;
using QuaveVan.ViewModel;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TouchTracking;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
	public partial class ActionPage : ContentPage
	{
		/// <summary>
		/// Passes slot 1 to PickAPicture; the slot 2 and 3 handlers below differ only in the number
		/// they pass.
		/// </summary>
		private void Btn1_PickAPicture_Clicked(object sender, EventArgs Args)
		{
			PickAPicture(1);
		}

		/// <summary>
		/// Opens slot 1 in the drawing panel. App.DeviceType true shows the mobile edit button and
		/// false shows the tablet one, so only one of the two is visible at a time.
		/// </summary>
		private void Img1_TapGestureRecognizerTapped(object sender, EventArgs e)
		{
			GFor_PhotoWindowTitle.IsVisible = true;
			BtnFor_EditMobileMode.IsVisible = (App.DeviceType ? true : false);
			BtnFor_Edit_TabletMode.IsVisible = (App.DeviceType ? false : true);
			BtnFor_DrawDone.IsVisible = true;
			SPnlFor_ImageToDraw.IsVisible = true;
			// ImgToDraw is cleared before the copy because SourceToSource does nothing when Img1
			// has no source; without this, the previous slot's picture would stay on screen.
			ImgToDraw.Source = null;
			SourceToSource(this.Img1, this.ImgToDraw, 1);
			// This title must end with the slot digit, because BtnFor_DrawDone_Clicked and
			// BtnFor_Done_Clicked take its last character to choose the slot.
			LblFor_ImageProcessTitle.Text = "Photo Note 1";
			LblFor_ImageToDrawTitle.Text = "Photo 1";
			// Only the note editor for the opened slot is visible, so BtnFor_Done_Clicked reads
			// the matching editor.
			EditorFor_Img1Note.IsVisible = true;
			EditorFor_Img2Note.IsVisible = false;
			EditorFor_Img3Note.IsVisible = false;
		}

		/// <summary>
		/// Hides every slot button and image and shows the slot 2 take/pick panel. Unlike
		/// Btn3_Clicked, it also hides GFor_ImageProcess.
		/// </summary>
		private void Btn2_Clicked(object sender, EventArgs Args)
		{
			GFor_ImageProcess.IsVisible = false;

			Btn1.IsVisible = false;
			Img1.IsVisible = false;

			Btn2.IsVisible = false;
			Img2.IsVisible = false;

			Btn3.IsVisible = false;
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

		private void Img2_TapGestureRecognizerTapped(object sender, EventArgs e)
		{
			GFor_PhotoWindowTitle.IsVisible = true;
			BtnFor_EditMobileMode.IsVisible = (App.DeviceType ? true : false);
			BtnFor_Edit_TabletMode.IsVisible = (App.DeviceType ? false : true);
			BtnFor_DrawDone.IsVisible = true;
			SPnlFor_ImageToDraw.IsVisible = true;
			ImgToDraw.Source = null;
			SourceToSource(Img2, ImgToDraw, 2);
			LblFor_ImageProcessTitle.Text = "Photo Note 2";
			LblFor_ImageToDrawTitle.Text = "Photo 2";
			EditorFor_Img1Note.IsVisible = false;
			EditorFor_Img2Note.IsVisible = true;
			EditorFor_Img3Note.IsVisible = false;
		}

		/// <summary>
		/// Hides every slot button and image and shows the slot 3 panel, leaving GFor_ImageProcess
		/// as it was.
		/// </summary>
		private void Btn3_Clicked(object sender, EventArgs Args)
		{
			Btn1.IsVisible = false;
			Img1.IsVisible = false;
			Btn2.IsVisible = false;
			Img2.IsVisible = false;
			Btn3.IsVisible = false;
			Img3.IsVisible = false;
			SPnlFor_Btn3.IsVisible = true;
		}

		private void Btn3_TakeAPicture_Clicked(object sender, EventArgs Args)
		{
			TakeAPicture(3);
		}

		private void Btn3_PickAPicture_Clicked(object sender, EventArgs Args)
		{
			PickAPicture(3);
		}

		private void Img3_TapGestureRecognizerTapped(object sender, EventArgs e)
		{
			GFor_PhotoWindowTitle.IsVisible = true;
			BtnFor_EditMobileMode.IsVisible = (App.DeviceType ? true : false);
			BtnFor_Edit_TabletMode.IsVisible = (App.DeviceType ? false : true);
			BtnFor_DrawDone.IsVisible = true;
			SPnlFor_ImageToDraw.IsVisible = true;
			ImgToDraw.Source = null;
			SourceToSource(Img3, ImgToDraw, 3);
			LblFor_ImageProcessTitle.Text = "Photo Note 3";
			LblFor_ImageToDrawTitle.Text = "Photo 3";
			EditorFor_Img1Note.IsVisible = false;
			EditorFor_Img2Note.IsVisible = false;
			EditorFor_Img3Note.IsVisible = true;
		}

		/// <summary>
		/// Copies _baseImg's source into _targetImg on the main thread. If the target still has no
		/// source after the copy, it reloads the slot's file from the tagged path list, using _num
		/// to pick the "{-N-}" entry.
		/// </summary>
		private void SourceToSource(Image _baseImg, Image _targetImg, int _num)
		{				
			// A base image with no source leaves the target untouched, so callers that cleared the
			// target first end up with an empty image.
			if (_baseImg.Source != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					_targetImg.Source = _baseImg.Source;

					if (_targetImg.Source == null)
					{
						using (FileHelper Fio = new FileHelper())
						{
							if (!string.IsNullOrWhiteSpace(_photoPaths))
							{
								// Example: _photoPaths "{-1-}/a.jpg|{-3-}/c.jpg" with _num 3
								// selects "{-3-}/c.jpg", and Substring(5) strips the
								// five-character tag, leaving "/c.jpg".
								string[] _cPhotos = Regex.Split(_photoPaths, @"\|");
								string _nPhoto = _cPhotos.Where(p => p.StartsWith("{-" + _num.ToString() + "-}")).FirstOrDefault();

								// The file is loaded only when a tagged entry exists and the file
								// is present on disk; otherwise the target stays without a source.
								if (!string.IsNullOrWhiteSpace(_nPhoto) && Fio.Exists(_nPhoto.Substring(5)))
								{
									_targetImg.Source = ImageSource.FromStream((() => Fio.GetStream(_nPhoto.Substring(5))));
								}
							}
							else if (listViewFor_Actions.SelectedItem != null && !string.IsNullOrWhiteSpace((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto))
							{
								// This branch is used only when _photoPaths is blank and a list
								// item is selected. The paths then come from that item's CPhoto,
								// using the same tag format.
								string[] _cPhotos = Regex.Split((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto, @"\|");
								string _nPhoto = _cPhotos.Where(p => p.StartsWith("{-" + _num.ToString() + "-}")).FirstOrDefault();

								if (!string.IsNullOrWhiteSpace(_nPhoto) && Fio.Exists(_nPhoto.Substring(5)))
								{
									_targetImg.Source = ImageSource.FromStream((() => Fio.GetStream(_nPhoto.Substring(5))));
								}
							}
						}
					}
				});
			}
		}

		/// <summary>
		/// Turns on drawing mode for tablets. Clearing both stroke collections and invalidating the
		/// canvas starts the overlay blank, so strokes from a previously opened photo are not
		/// carried over.
		/// </summary>
		private void BtnFor_Edit_TabletMode_Clicked(object sender, EventArgs e)
		{
			using (LocalDB db = new LocalDB())
			{
				// On runtime platforms whose name starts with "Windows", the alert is shown and
				// the method returns before any state changes, so drawing mode stays off.
				if (Device.RuntimePlatform.StartsWith("Windows"))
				{
					DisplayAlert("Draw on picture", "Not available with this version", "Continue");
					return;
				}

				CanvasView.IsVisible = true;
				IsPhotoDrawEnable = true;

				inProgressPaths.Clear();
				completedPaths.Clear();

				CanvasView.InvalidateSurface();

				// With IsPhotoDrawEnable now true, the next press of BtnFor_DrawDone saves the
				// drawing instead of closing the panel.
				BtnFor_DrawDone.Text = "Continue";
				BtnFor_Edit_TabletMode.IsVisible = false;
			}
		}

		/// <summary>
		/// Mobile counterpart of the tablet handler, with the same steps; it hides the mobile edit
		/// button instead.
		/// </summary>
		private void BtnFor_EditMobileMode_Clicked(object sender, EventArgs e)
		{
			using (LocalDB db = new LocalDB())
			{
				if (Device.RuntimePlatform.StartsWith("Windows"))
				{
					DisplayAlert("Draw on picture", "Not available with this version", "Continue");
					return;
				}

				IsPhotoDrawEnable = true;
				CanvasView.IsVisible = true;

				inProgressPaths.Clear();
				completedPaths.Clear();

				CanvasView.InvalidateSurface();

				BtnFor_DrawDone.Text = "Continue";
				BtnFor_EditMobileMode.IsVisible = false;
			}
		}

		/// <summary>
		/// This button has two roles. In drawing mode it saves the drawn photo through
		/// TakeAScreenshot; otherwise it closes the drawing panel and shows the photo in the note
		/// view.
		/// </summary>
		private void BtnFor_DrawDone_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (IsPhotoDrawEnable)
				{
					// The flag is reset before the save is queued, so a second press while the
					// save is pending takes the close branch.
					IsPhotoDrawEnable = false;
					// Takes the slot from the last character of the title. For example, "Photo
					// Note 2" gives "2". A title ending in any other character matches no case and
					// nothing happens.
					string _photoNum = LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1);
					switch (_photoNum)
					{
						case "1":
							// The iOS, Android and Windows/UWP branches run the same steps. A
							// RuntimePlatform value outside these cases saves nothing, even though
							// drawing mode has already been switched off.
							switch (Device.RuntimePlatform)
							{
								case Device.iOS:
									Device.BeginInvokeOnMainThread(() =>
									{
										if (ImgToDraw.Source != null)
										{
											if (!string.IsNullOrWhiteSpace(_photoPaths))
											{
												// Takes the first entry tagged for slot 1.
												// Substring(5) below removes the tag, giving the
												// file path that is passed to TakeAScreenshot.
												string _cPhoto = _photoPaths.Split(new[] { '|' }).Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													// The status string returned by TakeAScreenshot is
													// not used here.
													TakeAScreenshot(_cPhoto.Substring(5), 1);
												}
											}
											else if (listViewFor_Actions.SelectedItem != null && !string.IsNullOrWhiteSpace((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto))
											{
												// This is the fallback to the selected list item's
												// CPhoto, used when _photoPaths is blank, as in
												// SourceToSource.
												string _cPhoto = (listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto.Split(new[] { '|' }).Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 1);
												}
											}
										}
									});
									break;
								case Device.Android:
									Device.BeginInvokeOnMainThread(() =>
									{
										if (ImgToDraw.Source != null)
										{
											if (!string.IsNullOrWhiteSpace(_photoPaths))
											{
												string _cPhoto = _photoPaths.Split(new[] { '|' }).Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 1);
												}
											}
											else if (listViewFor_Actions.SelectedItem != null && !string.IsNullOrWhiteSpace((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto))
											{
												string _cPhoto = (listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto.Split(new[] { '|' }).Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 1);
												}
											}
										}
									});
									break;
								case "Windows":
								case Device.UWP:
									Device.BeginInvokeOnMainThread(() =>
									{
										if (ImgToDraw.Source != null)
										{
											if (!string.IsNullOrWhiteSpace(_photoPaths))
											{
												string _cPhoto = _photoPaths.Split(new[] { '|' }).Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 1);
												}
											}
											else if (listViewFor_Actions.SelectedItem != null && !string.IsNullOrWhiteSpace((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto))
											{
												string _cPhoto = (listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto.Split(new[] { '|' }).Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 1);
												}
											}
										}
									});
									break;
							}
							break;
						case "2":
							switch (Device.RuntimePlatform)
							{
								case Device.iOS:
									Device.BeginInvokeOnMainThread(() =>
									{
										if (ImgToDraw.Source != null)
										{
											if (!string.IsNullOrWhiteSpace(_photoPaths))
											{
												string _cPhoto = _photoPaths.Split(new[] { '|' }).Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 2);
												}
											}
											else if (listViewFor_Actions.SelectedItem != null && !string.IsNullOrWhiteSpace((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto))
											{
												string _cPhoto = (listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto.Split(new[] { '|' }).Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 2);
												}
											}
										}
									});
									break;
								case Device.Android:
									Device.BeginInvokeOnMainThread(() =>
									{
										if (ImgToDraw.Source != null)
										{
											if (!string.IsNullOrWhiteSpace(_photoPaths))
											{
												string _cPhoto = _photoPaths.Split(new[] { '|' }).Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 2);
												}
											}
											else if (listViewFor_Actions.SelectedItem != null && !string.IsNullOrWhiteSpace((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto))
											{
												string _cPhoto = (listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto.Split(new[] { '|' }).Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 2);
												}
											}
										}
									});
									break;
								case "Windows":
								case Device.UWP:
									Device.BeginInvokeOnMainThread(() =>
									{
										if (ImgToDraw.Source != null)
										{
											if (!string.IsNullOrWhiteSpace(_photoPaths))
											{
												string _cPhoto = _photoPaths.Split(new[] { '|' }).Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 2);
												}
											}
											else if (listViewFor_Actions.SelectedItem != null && !string.IsNullOrWhiteSpace((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto))
											{
												string _cPhoto = (listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto.Split(new[] { '|' }).Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 2);
												}
											}
										}
									});
									break;
							}
							break;
						case "3":
							switch (Device.RuntimePlatform)
							{
								case Device.iOS:
									Device.BeginInvokeOnMainThread(() =>
									{
										if (ImgToDraw.Source != null)
										{
											if (!string.IsNullOrWhiteSpace(_photoPaths))
											{
												string _cPhoto = _photoPaths.Split(new[] { '|' }).Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 3);
												}
											}
											else if (listViewFor_Actions.SelectedItem != null && !string.IsNullOrWhiteSpace((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto))
											{
												string _cPhoto = (listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto.Split(new[] { '|' }).Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 3);
												}
											}
										}
									});
									break;
								case Device.Android:
									Device.BeginInvokeOnMainThread(() =>
									{
										if (ImgToDraw.Source != null)
										{
											if (!string.IsNullOrWhiteSpace(_photoPaths))
											{
												string _cPhoto = _photoPaths.Split(new[] { '|' }).Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 3);
												}
											}
											else if (listViewFor_Actions.SelectedItem != null && !string.IsNullOrWhiteSpace((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto))
											{
												string _cPhoto = (listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto.Split(new[] { '|' }).Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 3);
												}
											}
										}
									});
									break;
								case "Windows":
								case Device.UWP:
									Device.BeginInvokeOnMainThread(() =>
									{
										if (ImgToDraw.Source != null)
										{
											if (!string.IsNullOrWhiteSpace(_photoPaths))
											{
												string _cPhoto = _photoPaths.Split(new[] { '|' }).Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 3);
												}
											}
											else if (listViewFor_Actions.SelectedItem != null && !string.IsNullOrWhiteSpace((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto))
											{
												string _cPhoto = (listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged).CPhoto.Split(new[] { '|' }).Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

												if (!string.IsNullOrWhiteSpace(_cPhoto))
												{
													TakeAScreenshot(_cPhoto.Substring(5), 3);
												}
											}
										}
									});
									break;
							}
							break;
					}
				}
				else
				{					
					// Close branch: hides the drawing panel, shows the note view, and copies the
					// drawn image into ImgToZoom for the same slot.
					SPnlFor_ImageToDraw.IsVisible = false;
					GFor_ImageProcess.IsVisible = true;
					string _photoNum = LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1);
					switch (_photoNum)
					{
						case "1":
							SourceToSource(ImgToDraw, ImgToZoom, 1);
							break;
						case "2":
							SourceToSource(ImgToDraw, ImgToZoom, 2);
							break;
						case "3":
							SourceToSource(ImgToDraw, ImgToZoom, 3);
							break;
					}
				}
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Saves the current drawing for slot _num. On the main thread it hides the page's
		/// controls, calls Capture with the slot's existing path, records the returned path in
		/// _photoPaths, reloads the slot and preview images, then restores the controls and clears
		/// the canvas. Status is set only inside the queued delegate.
		/// </summary>
		private string TakeAScreenshot(string _photoPath, int _num)
		{
            string Status = "";
            Device.BeginInvokeOnMainThread(() =>
			{
				// These controls are hidden before Capture runs and are shown again only on the
				// success path further down.
				BtnFor_Edit_TabletMode.IsVisible = false;
				BtnFor_EditMobileMode.IsVisible = false;
				LblFor_ImageToDrawTitle.IsVisible = false;
				BtnFor_DrawDone.IsVisible = false;

				var ScS = new ScreenshotManager();
				// A blank path returned by Capture counts as a failure, and the controls hidden
				// above are left hidden.
				_photoPath = ScS.Capture(_photoPath);
                
				if (!string.IsNullOrWhiteSpace(_photoPath))
				{
                    Status = "Success";
					using (var Fio = new FileHelper())
					{
						if (Device.RuntimePlatform.StartsWith("Android"))
                        { 
							// Android paths are rebuilt onto the DCIM folder using only the file
							// name. For example, "/data/x/shot.jpg" has its last '/' at index 7,
							// so index is 8 and the result is "/storage/emulated/0/DCIM/shot.jpg".
							int index = _photoPath.LastIndexOf("/") + 1;
							_photoPath = "/storage/emulated/0/DCIM/" + _photoPath.Substring(index, (_photoPath.Length - index));
                        }

						// Replaces this slot's entry in _photoPaths, or in the selected item's
						// CPhoto when _photoPaths is blank. UpdatePhotoField only replaces an
						// existing "{-N-}" entry and never appends a new one.
						_photoPaths = UpdatePhotoField(_photoPath, _num, (!string.IsNullOrWhiteSpace(_photoPaths) ? _photoPaths : ((listViewFor_Actions.SelectedItem as LSurvey_LevelsActionsMerged)?.CPhoto ?? "")));

						// Images and the path order are refreshed only when the saved file exists.
						// The button and canvas reset below runs either way.
						if (Fio.Exists(_photoPath))
						{
							string _cPhoto1 = "";
							string _cPhoto2 = "";
							string _cPhoto3 = "";
							if (!string.IsNullOrWhiteSpace(_photoPaths))
							{
								// Splits the path list back into one entry per slot. A later
								// duplicate tag overwrites an earlier one.
								string[] _cPhotos = Regex.Split(_photoPaths, @"\|");
								foreach (string pho in _cPhotos.ToList())
								{
									if (pho.StartsWith("{-1-}")) { _cPhoto1 = pho; }
									if (pho.StartsWith("{-2-}")) { _cPhoto2 = pho; }
									if (pho.StartsWith("{-3-}")) { _cPhoto3 = pho; }
								}
							}

							// _photoPaths is rebuilt with the saved slot's entry first, followed
							// by the remaining slots that have entries.
							_photoPaths = "";

							switch (_num)
							{
								case 1:
									Img1.Source = null; Img1.Source = ImageSource.FromStream((() => Fio.GetStream(_photoPath)));
									// Example: with entries for slots 1 and 3 only, slot 1 gives
									// "{-1-}p1|{-3-}p3". If _cPhoto1 were empty, the string would
									// begin with "|".
									_photoPaths = _cPhoto1 + (!string.IsNullOrWhiteSpace(_cPhoto2) ? "|" + _cPhoto2 : "") + (!string.IsNullOrWhiteSpace(_cPhoto3) ? "|" + _cPhoto3 : "");
									break;
								case 2:
									Img2.Source = null; Img2.Source = ImageSource.FromStream((() => Fio.GetStream(_photoPath)));
									// For slot 2 the order is 2, 3, 1; for slot 3 below it is 3,
									// 2, 1.
									_photoPaths = _cPhoto2 + (!string.IsNullOrWhiteSpace(_cPhoto3) ? "|" + _cPhoto3 : "") + (!string.IsNullOrWhiteSpace(_cPhoto1) ? "|" + _cPhoto1 : "");
									break;
								case 3:
									Img3.Source = null; Img3.Source = ImageSource.FromStream((() => Fio.GetStream(_photoPath)));
									_photoPaths = _cPhoto3 + (!string.IsNullOrWhiteSpace(_cPhoto2) ? "|" + _cPhoto2 : "") + (!string.IsNullOrWhiteSpace(_cPhoto1) ? "|" + _cPhoto1 : "");
									break;
							}

							// Both preview images are cleared, then ImgToDraw is reloaded from the
							// saved file and copied into ImgToZoom, so the note view shows the
							// drawn version.
							ImgToZoom.Source = null;
							ImgToDraw.Source = null;
							ImgToDraw.Source = ImageSource.FromStream((() => Fio.GetStream(_photoPath)));
							SourceToSource(ImgToDraw, ImgToZoom, _num);
							SPnlFor_ImageToDraw.IsVisible = false;
							GFor_ImageProcess.IsVisible = true;
						}

						// Restores the edit button that matches App.DeviceType, as the tap
						// handlers do.
						BtnFor_Edit_TabletMode.IsVisible = (App.DeviceType ? false : true);
						BtnFor_EditMobileMode.IsVisible = (App.DeviceType ? true : false);
						LblFor_ImageToDrawTitle.IsVisible = true;
						BtnFor_DrawDone.IsVisible = true;

						// Clears the strokes and hides the canvas so the overlay does not remain
						// on top of the saved image.
						inProgressPaths.Clear();
						completedPaths.Clear();
						CanvasView.InvalidateSurface();
						CanvasView.IsVisible = false;
					}
				}
                else
                { 
					Status = "Fail";
				}
				
			});

            return Status;
        }

		/// <summary>
		/// Rebuilds a pipe-separated list, replacing every entry that contains the slot tag with
		/// the tag plus newphoto. For example, "{-1-}a.jpg|{-2-}b.jpg" with slot 2 and "c.jpg"
		/// gives "{-1-}a.jpg|{-2-}c.jpg".
		/// </summary>
		private string UpdatePhotoField(string newphoto, int PhotoNo, string cExisting)
		{
			string cPhotoString = "", cNewString = "";

			// An empty cExisting splits into one empty entry, so the result is "" and the new
			// photo is not added.
			foreach (string cPhtString in cExisting.Split('|'))
			{
				// IndexOf matches the tag anywhere in the entry, not only at its start.
				if (cPhtString.IndexOf("{-" + PhotoNo.ToString() + "-}") > -1)
				{
					cPhotoString = "{-" + PhotoNo.ToString() + "-}" + newphoto;
				}
				else
				{ cPhotoString = cPhtString; }

				// A separator is added before each entry except the first; an empty first entry
				// leaves cNewString empty, so the next entry gets no separator.
				if (cNewString != string.Empty)
				{ cNewString += "|"; }

				cNewString += cPhotoString;
			}

			return cNewString;
		}

		/// <summary>
		/// Tracks one stroke per touch Id so several fingers can draw at once. Unfinished strokes
		/// are kept in inProgressPaths and finished ones in completedPaths.
		/// </summary>
		void OnTouchEffectAction(object sender, TouchActionEventArgs args)
		{
		#region Drawing on Canvasview
			switch (args.Type)
			{
				case TouchActionType.Pressed:
					// A repeated Pressed event for an Id that already has a stroke is ignored, so
					// the existing stroke is kept.
					if (!inProgressPaths.ContainsKey(args.Id))
					{
						SKPath path = new SKPath();
						path.MoveTo(ConvertToPixel(args.Location));
						inProgressPaths.Add(args.Id, path);
						CanvasView.InvalidateSurface();
					}
					break;

				case TouchActionType.Moved:
					if (inProgressPaths.ContainsKey(args.Id))
					{
						SKPath path = inProgressPaths[args.Id];
						path.LineTo(ConvertToPixel(args.Location));
						CanvasView.InvalidateSurface();
                    }
					break;

				// On release the stroke moves from the dictionary to the completed list, so it
				// stays drawn.
				case TouchActionType.Released:
					if (inProgressPaths.ContainsKey(args.Id))
					{
						completedPaths.Add(inProgressPaths[args.Id]);
						inProgressPaths.Remove(args.Id);
						CanvasView.InvalidateSurface();
					}
					break;

				// A cancelled touch discards its stroke entirely.
				case TouchActionType.Cancelled:
					if (inProgressPaths.ContainsKey(args.Id))
					{
						inProgressPaths.Remove(args.Id);
						CanvasView.InvalidateSurface();
					}
					break;
			}
		#endregion Drawing
		}

		/// <summary>
		/// Redraws the whole overlay on each invalidation, painting completed strokes first and
		/// unfinished ones on top, all with the shared paint.
		/// </summary>
		void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
		{
			SKCanvas canvas = args.Surface.Canvas;
			// The canvas is cleared first; otherwise strokes removed by a cancel would remain
			// visible.
			canvas.Clear();

			foreach (SKPath path in completedPaths)
			{
				canvas.DrawPath(path, paint);
			}

			foreach (SKPath path in inProgressPaths.Values)
			{
				canvas.DrawPath(path, paint);
			}
		}

		/// <summary>
		/// Scales a touch point from view units to canvas pixels. For example, a canvas 1080 pixels
		/// wide shown 360 units wide maps an X of 100 to 300.
		/// </summary>
		SKPoint ConvertToPixel(Point pt)
		{
			return new SKPoint((float)(CanvasView.CanvasSize.Width * pt.X / CanvasView.Width),
							   (float)(CanvasView.CanvasSize.Height * pt.Y / CanvasView.Height));
		}

		/// <summary>
		/// Resets the notes, the title, the images, and the slot buttons' visibility. Clearing the
		/// title means the done handler saves no note until a slot is opened again.
		/// </summary>
		private void ClearImages()
		{
			EditorFor_Img1Note.Text = "";
			EditorFor_Img2Note.Text = "";
			EditorFor_Img3Note.Text = "";

			LblFor_ImageProcessTitle.Text = "";
			ImgToZoom.Source = null;
			Img1.Source = null;
			Img2.Source = null;
			Img3.Source = null;

			Img1.IsVisible = false;
			Img2.IsVisible = false;
			Img3.IsVisible = false;

			Btn1.IsVisible = true;
			Btn2.IsVisible = true;
			Btn3.IsVisible = true;
		}

		/// <summary>
		/// Saves the open slot's note into _photoNotes, then closes the note view and shows
		/// CustomDialog.
		/// </summary>
		private void BtnFor_Done_Clicked(object sender, EventArgs Args)
		{
			// Restores the image height in case an editor's focus handler had reduced it to 330.
			ImgToZoom.HeightRequest = 530;
			// A blank title means no slot is open; the note save is skipped, but the view still
			// closes.
			if (!string.IsNullOrWhiteSpace(LblFor_ImageProcessTitle.Text))
			{
				switch (Device.RuntimePlatform)
				{
					case Device.iOS:
						// The last character of the title picks the slot and its editor. All three
						// platform branches run the same calls.
						switch (LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1))
						{
							case "1":
								ProcessFor_PhotoNotes("{-1-}" + EditorFor_Img1Note.Text);
								break;
							case "2":
								ProcessFor_PhotoNotes("{-2-}" + EditorFor_Img2Note.Text);
								break;
							case "3":
								ProcessFor_PhotoNotes("{-3-}" + EditorFor_Img3Note.Text);
								break;
						}
						break;
					case Device.Android:
						switch (LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1))
						{
							case "1":
								ProcessFor_PhotoNotes("{-1-}" + EditorFor_Img1Note.Text);
								break;
							case "2":
								ProcessFor_PhotoNotes("{-2-}" + EditorFor_Img2Note.Text);
								break;
							case "3":
								ProcessFor_PhotoNotes("{-3-}" + EditorFor_Img3Note.Text);
								break;
						}
						break;
					case "Windows":
					case Device.UWP:
						switch (LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1))
						{
							case "1":
								ProcessFor_PhotoNotes("{-1-}" + EditorFor_Img1Note.Text);
								break;
							case "2":
								ProcessFor_PhotoNotes("{-2-}" + EditorFor_Img2Note.Text);
								break;
							case "3":
								ProcessFor_PhotoNotes("{-3-}" + EditorFor_Img3Note.Text);
								break;
						}
						break;
				}
			}

			// The title is cleared after the note is saved, so a second press saves nothing.
			ImgToZoom.Source = null;
			LblFor_ImageProcessTitle.Text = "";
            EditorFor_Img1Note.IsVisible = false;
			EditorFor_Img2Note.IsVisible = false;
			EditorFor_Img3Note.IsVisible = false;

			GFor_ImageProcess.IsVisible = false;

			CustomDialog.IsVisible = true;
		}

		/// <summary>
		/// While a note editor has focus, the image shrinks from 530 to 330 and the editor grows
		/// from 180 to 380. The unfocus handlers restore these sizes.
		/// </summary>
		private void EditorFor_Img1Note_Focused(object sender, FocusEventArgs e)
		{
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
			ImgToZoom.HeightRequest = 330;
			EditorFor_Img3Note.HeightRequest = 380;
		}

		private void EditorFor_Img3Note_Unfocused(object sender, FocusEventArgs e)
		{
			ImgToZoom.HeightRequest = 530;
			EditorFor_Img3Note.HeightRequest = 180;
		}

		/// <summary>
		/// Merges tagged note entries into _photoNotes. An entry for a slot that already has a note
		/// replaces that note; otherwise it is appended after a "|".
		/// </summary>
		public void ProcessFor_PhotoNotes(string PaternetPictureNote)
		{
			// The input is split on '|', so note text containing a pipe is cut into pieces, and
			// pieces without a slot tag are ignored below.
			string[] _newPhotoNotes = Regex.Split(PaternetPictureNote, @"\|");


			// When _photoNotes is blank, the whole input is stored as it is, pipes included.
			if (!string.IsNullOrWhiteSpace(_photoNotes))
			{
				string[] _existPhotoNotes = Regex.Split(_photoNotes, @"\|");

				List<string> existPhotoNotes = new List<string>();
				foreach (string notesE in _existPhotoNotes)
				{
					existPhotoNotes.Add(notesE);
				}
				foreach (string np in _newPhotoNotes)
				{
					if (np.StartsWith("{-1-}"))
					{
						// Finds the current slot 1 entry. An entry that was appended earlier in
						// this call counts, because it is also added to existPhotoNotes.
						string _cPhotoNote = existPhotoNotes.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
						if (!string.IsNullOrWhiteSpace(_cPhotoNote))
						{
							// string.Replace substitutes every occurrence of the old entry's text.
							// For example, "{-1-}old|{-2-}x" with "{-1-}new" gives
							// "{-1-}new|{-2-}x".
							_photoNotes = _photoNotes.Replace(_cPhotoNote, np);
						}
						else
						{
							// Example of appending: "{-1-}old" with "{-2-}new" gives
							// "{-1-}old|{-2-}new".
							existPhotoNotes.Add(np);
							_photoNotes = _photoNotes + "|" + np;
						}
					}
					else if (np.StartsWith("{-2-}"))
					{
						string _cPhotoNote = existPhotoNotes.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
						if (!string.IsNullOrWhiteSpace(_cPhotoNote))
						{
							_photoNotes = _photoNotes.Replace(_cPhotoNote, np);
						}
						else
						{
							existPhotoNotes.Add(np);
							_photoNotes = _photoNotes + "|" + np;
						}
					}
					else if (np.StartsWith("{-3-}"))
					{
						string _cPhotoNote = existPhotoNotes.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
						if (!string.IsNullOrWhiteSpace(_cPhotoNote))
						{
							_photoNotes = _photoNotes.Replace(_cPhotoNote, np);
						}
						else
						{
							existPhotoNotes.Add(np);
							_photoNotes = _photoNotes + "|" + np;
						}
					}
				}
			}			
			else
			{
				// First note: _photoNotes takes the tagged input directly, such as "{-3-}text".
				_photoNotes = PaternetPictureNote;
			}
		}
	}
}
