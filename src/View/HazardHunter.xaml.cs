/*
 * Code-behind for a Xamarin.Forms audit page that manages up to three photo slots, each of which
 * can be taken or picked, opened in a drawing view, drawn on with a SkiaSharp canvas and saved
 * back as a screenshot. The constructor reads navigation state and the local database, then sizes
 * every control through one of two layout branches chosen by App.DeviceType. Shared state ties the
 * handlers together: _photoPaths holds the slot file paths, IsPhotoDrawEnable switches
 * BtnFor_DrawDone between capturing and closing, and the trailing digit of
 * LblFor_ImageProcessTitle records which slot is open. The expected order is tapping a thumbnail,
 * pressing an edit button to start drawing, then pressing BtnFor_DrawDone to capture the drawing
 * or to leave the view.
 */
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using QuaveVan.ViewModel;

namespace QuaveVan.View
{
    public partial class HazardHunter : ContentPage

    {
        #region Fields
        /// <summary>
        /// Bound to GridFor_Looper in the constructor, with IsBusy starting as false.
        /// </summary>
        BaseViewModel baseViewModel;
        HHunterViewModel items;
        LUser luser;
        /// <summary>
        /// Written nowhere in this code.
        /// </summary>
        SSurvey_LevelMerged Selected_SL1;
        /// <summary>
        /// The constructor sets each of these to an empty string, so none is null when first read.
        /// </summary>
        string DefFocus, DefResponsible, DefPriority, DefPlaceholder, PrePostDataHolder;
        /// <summary>
        /// _photoPaths is a '|'-separated list where each entry is a five-character slot tag
        /// followed by a file path, for example "{-1-}/p/a.jpg|{-2-}/p/b.jpg". SourceToSource,
        /// BtnFor_DrawDone_Clicked and UpdatePhotoField all rely on this format.
        /// </summary>
        string _photoPaths, _photoNotes, _photoNames;
        string Base64For_Img1, Base64For_Img2, Base64For_Img3;
        /// <summary>
        /// True only while a drawing session is active. It is set by either edit button and cleared
        /// on the first BtnFor_DrawDone press.
        /// </summary>
        bool IsPhotoDrawEnable;
        /// <summary>
        /// Strokes still being drawn, keyed by a long identifier. Both collections are cleared and
        /// the canvas is invalidated whenever a drawing session starts or a capture finishes, so
        /// the overlay repaints empty.
        /// </summary>
        Dictionary<long, SkiaSharp.SKPath> inProgressPaths;
        List<SkiaSharp.SKPath> completedPaths;
        /// <summary>
        /// Blue round-capped strokes, 10 units wide. The Src blend mode writes stroke pixels over
        /// what is beneath them instead of blending with it.
        /// </summary>
        SkiaSharp.SKPaint paint;
        #endregion

        public HazardHunter()
        {

            // Defaults are set before InitializeComponent, so they are already in place if
            // anything reads them while the XAML loads.
            PrePostDataHolder = "";
            DefFocus = "";
            DefResponsible = "";
            DefPriority = "";
            DefPlaceholder = "";
            // The stroke collections are created here so the clear calls in the edit and capture
            // handlers never run on null.
            inProgressPaths = new Dictionary<long, SkiaSharp.SKPath>();
            completedPaths = new List<SkiaSharp.SKPath>();
            paint = new SkiaSharp.SKPaint
            {
                Style = SkiaSharp.SKPaintStyle.Stroke,
                Color = SkiaSharp.SKColors.Blue,
                StrokeWidth = 10,
                StrokeCap = SkiaSharp.SKStrokeCap.Round,
                StrokeJoin = SkiaSharp.SKStrokeJoin.Round,
                BlendMode = SkiaSharp.SKBlendMode.Src
            };
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Subscribes for the page's lifetime. Current_ConnectivityChanged runs whenever
            // connectivity changes while the page exists.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            baseViewModel = new BaseViewModel()
            {
                IsBusy = false

            };
            GridFor_Looper.BindingContext = baseViewModel;

            // Two title bars take the app bar colour, and the drawing-view title takes a fixed
            // grey.
            SPFor_ImgToZoomTitle.BackgroundColor = Color.FromHex(App.AppBarBackground);
            SPanelFor_ModelWindowTitle.BackgroundColor = Color.FromHex("#B7B7B7");
            SPanelFor_PopUpTitle.BackgroundColor = Color.FromHex(App.AppBarBackground);
            // If no tier-1 field value is set, this picks the location level from the tier flags
            // and clears the other flags. Ltier02On is tested first, so when both tier 2 and tier
            // 3 are on, the level becomes 2 and the tier-3 flag is turned off.
            if (string.IsNullOrWhiteSpace(NavParams.T1_FIELD02))
            {
                if (NavParams.Ltier02On)
                {
                    NavParams.LocationLevel = 2;
                    NavParams.Ltier01On = false;
                    NavParams.Ltier03On = false;
                    if (!string.IsNullOrWhiteSpace(NavParams.T2_FIELD02))
                    {
                    }
                }
                else if (NavParams.Ltier03On)
                {
                    NavParams.LocationLevel = 3;
                    NavParams.Ltier01On = false;
                    NavParams.Ltier02On = false;
                    if (!string.IsNullOrWhiteSpace(NavParams.T3_FIELD02))
                    {
                    }
                }
            }

            LblFor_PageTitle.Text = NavParams.AuditTitle;
            // Loads the page contents for the audit key that navigation passed in.
            GetContentsByAudit(NavParams.AuditNpk);

            // Both popup icons come from embedded resources. The lambda opens the resource stream
            // only when the image source asks for it.
            BtnFor_PopUpAbandon.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_PopUpAbandon.png"));
            BtnFor_PopUpContinue.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_PopUpComplete.png"));

            using (var mpnDB = new LocalDB())
            {
                // The user record and the audit lookup share one database context, which is
                // disposed at the end of the using block.
                luser = mpnDB.GetUser();
                // Takes the first stored audit whose OriginNpk matches the navigation key. If no
                // audit matches, Lau is null.
                var Lau = mpnDB.GetAllAuditList().Where(p => p.OriginNpk == NavParams.AuditNpk).FirstOrDefault();
                // The action-complete checkbox grid follows the stored lCompleteAction flag. When
                // there is no audit or the flag is unset, the grid keeps the visibility set in the
                // XAML.
                if (Lau != null && Lau.lCompleteAction.HasValue)
                {
                    GridFor_ActionComplateCheckBox.IsVisible = Lau.lCompleteAction.Value;
                }
            }

            // This height applies to both layouts, but the Android override further down raises it
            // to 140.
            GridFor_Images.HeightRequest = 130;


            // This branch shows BtnFor_EditMobileMode and uses the smaller sizes. The else branch
            // shows BtnFor_Edit_TabletMode and the larger ones. The tap handlers use the same
            // App.DeviceType test to choose which edit button to show again.
            if (App.DeviceType)

            {
                BtnFor_EditMobileMode.IsVisible = true;
                ImgToZoom.HeightRequest = 300;
                EditorFor_Img1Note.HeightRequest = 100;
                EditorFor_Img2Note.HeightRequest = 100;
                EditorFor_Img3Note.HeightRequest = 100;

                BtnFor_Photo1Note.HeightRequest = 37;
                BtnFor_Photo2Note.HeightRequest = 37;
                BtnFor_Photo3Note.HeightRequest = 37;

                // Each slot has a thumbnail button, its image, and take and pick buttons. All
                // three slots get identical sizes so the row stays aligned.
                Btn1.HeightRequest = 115;
                Btn1.WidthRequest = 108;
                Img1.HeightRequest = 115;
                Img1.WidthRequest = 108;
                Btn1_TakeAPicture.HeightRequest = 115;
                Btn1_TakeAPicture.WidthRequest = 156;
                Btn1_PickAPicture.HeightRequest = 115;
                Btn1_PickAPicture.WidthRequest = 156;

                Btn2.HeightRequest = 115;
                Btn2.WidthRequest = 108;
                Img2.HeightRequest = 115;
                Img2.WidthRequest = 108;
                Btn2_TakeAPicture.HeightRequest = 115;
                Btn2_TakeAPicture.WidthRequest = 156;
                Btn2_PickAPicture.HeightRequest = 115;
                Btn2_PickAPicture.WidthRequest = 156;
                Btn3.HeightRequest = 115;
                Btn3.WidthRequest = 108;
                Img3.HeightRequest = 115;
                Img3.WidthRequest = 108;
                Btn3_TakeAPicture.HeightRequest = 115;
                Btn3_TakeAPicture.WidthRequest = 156;
                Btn3_PickAPicture.HeightRequest = 115;
                Btn3_PickAPicture.WidthRequest = 156;
                SPanelFor_LeftCol.WidthRequest = 115;
                SPanelFor_RightCol.WidthRequest = 115;

                BtnFor_EditMobileMode.WidthRequest = 115;
                BtnFor_DrawDone.WidthRequest = 115;
                BtnFor_Delete.WidthRequest = App.ButtonWidthRequest;
                BtnFor_Done.WidthRequest = App.ButtonWidthRequest;

                EntryFor_ActionComplateNote.HeightRequest = 170;

                EntryFor_WithWho.FontSize = 22;
                EntryFor_WithWho.FontSize = 17;
                EntryFor_CNote.HeightRequest = 90;
                GFor_PopUp.WidthRequest = 300;
                BtnFor_Abandon.WidthRequest = 90;
                BtnFor_Save.WidthRequest = 90;


                GFor_AppBar.HeightRequest = 45;

            }
            else
            {

                // Larger fixed sizes for the other layout. Some of these values are replaced by
                // the Android block below.
                EntryFor_CNote.HeightRequest = 450;
                BtnFor_Edit_TabletMode.IsVisible = true;
                SPanelFor_LeftCol.WidthRequest = App.ButtonWidthRequest;
                SPanelFor_RightCol.WidthRequest = App.ButtonWidthRequest;

                BtnFor_DrawDone.WidthRequest = App.ButtonWidthRequest;
                GridFor_Images.Margin = new Thickness(0
               , 30
               , 0
               , 30
               );


                Btn1.WidthRequest = 152;
                Btn1.HeightRequest = 180;
                Img1.WidthRequest = 152;
                Btn1_TakeAPicture.WidthRequest = 224;
                Btn1_TakeAPicture.HeightRequest = 180;
                Btn1_PickAPicture.WidthRequest = 224;
                Btn1_PickAPicture.HeightRequest = 180;

                BtnFor_Photo1Note.HeightRequest = 37;
                BtnFor_Photo2Note.HeightRequest = 37;
                BtnFor_Photo3Note.HeightRequest = 37;
                Btn2.WidthRequest = 152;
                Btn2.HeightRequest = 180;
                Img2.WidthRequest = 152;
                Btn2_TakeAPicture.WidthRequest = 224;
                Btn2_TakeAPicture.HeightRequest = 180;
                Btn2_PickAPicture.WidthRequest = 224;
                Btn2_PickAPicture.HeightRequest = 180;
                Btn3.WidthRequest = 152;
                Btn3.HeightRequest = 180;
                Img3.WidthRequest = 152;
                Btn3_TakeAPicture.WidthRequest = 224;
                Btn3_TakeAPicture.HeightRequest = 180;
                Btn3_PickAPicture.WidthRequest = 224;
                Btn3_PickAPicture.HeightRequest = 180;
                ImgToZoom.HeightRequest = 700;
                EditorFor_Img1Note.HeightRequest = 150;
                EditorFor_Img2Note.HeightRequest = 150;
                EditorFor_Img3Note.HeightRequest = 150;
                BtnFor_Delete.WidthRequest = App.ButtonWidthRequest;
                BtnFor_Done.WidthRequest = App.ButtonWidthRequest;


                EntryFor_ActionComplateNote.HeightRequest = 300;
                EntryFor_WithWho.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Editor));


                GFor_PopUp.WidthRequest = 470;
                // On Android this layout raises the image row to 140, the note buttons to 54 and
                // shrinks the comment editor from 450 to 240.
                if (Device.RuntimePlatform.StartsWith("Android") && !App.DeviceType)
                {
                    GridFor_Images.HeightRequest = 140;

                    BtnFor_Photo1Note.HeightRequest = 54;
                    BtnFor_Photo2Note.HeightRequest = 54;
                    BtnFor_Photo3Note.HeightRequest = 54;
                    EntryFor_CNote.HeightRequest = 240;
                }

                BtnFor_Abandon.WidthRequest = App.ButtonWidthRequest;
                BtnFor_Save.WidthRequest = App.ButtonWidthRequest;

                GFor_AppBar.HeightRequest = 56;

            }

            // Dismisses any loading indicator that may still be showing once the page has been
            // built.
            QuaveVan.Common.DialogHelper.HideLoading();
        }

        /// <summary>
        /// Waits for the focus data to load before showing the list, so the list only appears once
        /// GetFocusAsync has finished.
        /// </summary>
        async void BtnFor_Focus_Clicked(object sender, System.EventArgs Args)
        {
            await GetFocusAsync();
            GFor_FocusListView.IsVisible = true;

        }


        /// <summary>
        /// Hides all three thumbnails and their buttons, then reveals the take and pick panel for
        /// slot 1. Slots 2 and 3 follow the same pattern with their own panels.
        /// </summary>
        void Btn1_Clicked(object sender, System.EventArgs Args)
        {
            Btn1.IsVisible = false;
            Img1.IsVisible = false;
            Btn2.IsVisible = false;
            Img2.IsVisible = false;
            Btn3.IsVisible = false;
            Img3.IsVisible = false;
            SPnlFor_Btn1.IsVisible = true;
        }

        void Btn1_TakeAPicture_Clicked(object sender, System.EventArgs Args)
        {
            // The slot number tells TakeAPicture which photo slot receives the result.
            TakeAPicture(1);



        }

        void Btn1_PickAPicture_Clicked(object sender, System.EventArgs Args)
        {
            PickAPicture(1);


        }

        /// <summary>
        /// Opens the drawing view for slot 1. It shows the edit button that matches the device
        /// layout along with BtnFor_DrawDone.
        /// </summary>
        void Img1_TapGestureRecognizerTapped(object sender, System.EventArgs e)
        {

            SPanelFor_ModelWindowTitle.IsVisible = true;
            BtnFor_EditMobileMode.IsVisible = App.DeviceType ? true : false;
            BtnFor_Edit_TabletMode.IsVisible = App.DeviceType ? false : true;
            BtnFor_DrawDone.IsVisible = true;

            SPnlFor_ImageToDraw.IsVisible = true;

            // ImgToDraw is cleared first so the drawing view never shows a photo left over from
            // another slot.
            ImgToDraw.Source = null;
            SourceToSource(Img1, ImgToDraw, 1);
            // BtnFor_DrawDone_Clicked reads the last character of this title ("1") to work out
            // which slot to save, so the title must keep ending in the slot digit.
            LblFor_ImageProcessTitle.Text = "Photo Note 1";
            LblFor_ImageToDrawTitle.Text = "Photo 1";

            // Only the note editor for the open slot is visible.
            EditorFor_Img1Note.IsVisible = true;
            EditorFor_Img2Note.IsVisible = false;
            EditorFor_Img3Note.IsVisible = false;

        }

        void Btn2_Clicked(object sender, System.EventArgs Args)
        {
            Btn1.IsVisible = false;
            Img1.IsVisible = false;
            Btn2.IsVisible = false;
            Img2.IsVisible = false;
            Btn3.IsVisible = false;
            Img3.IsVisible = false;

            SPnlFor_Btn2.IsVisible = true;


        }

        void Btn2_TakeAPicture_Clicked(object sender, System.EventArgs Args)
        {

            TakeAPicture(2);

        }

        void Btn2_PickAPicture_Clicked(object sender, System.EventArgs Args)
        {
            PickAPicture(2);

        }

        void Img2_TapGestureRecognizerTapped(object sender, System.EventArgs e)
        {
            SPanelFor_ModelWindowTitle.IsVisible = true;
            BtnFor_EditMobileMode.IsVisible = App.DeviceType ? true : false;
            BtnFor_Edit_TabletMode.IsVisible = App.DeviceType ? false : true;
            BtnFor_DrawDone.IsVisible = true;

            SPnlFor_ImageToDraw.IsVisible = true;
            ImgToDraw.Source = null;
            // Copies slot 2's thumbnail into the drawing view. Its title ends in "2", which
            // BtnFor_DrawDone_Clicked reads.
            SourceToSource(Img2, ImgToDraw, 2);
            LblFor_ImageProcessTitle.Text = "Photo Note 2";
            LblFor_ImageToDrawTitle.Text = "Photo 2";

            EditorFor_Img1Note.IsVisible = false;
            EditorFor_Img2Note.IsVisible = true;
            EditorFor_Img3Note.IsVisible = false;

        }

        void Btn3_Clicked(object sender, System.EventArgs Args)
        {
            Btn1.IsVisible = false;
            Img1.IsVisible = false;
            Btn2.IsVisible = false;
            Img2.IsVisible = false;
            Btn3.IsVisible = false;
            Img3.IsVisible = false;

            SPnlFor_Btn3.IsVisible = true;
        }


        void Btn3_TakeAPicture_Clicked(object sender, System.EventArgs Args)
        {

            TakeAPicture(3);

        }

        void Btn3_PickAPicture_Clicked(object sender, System.EventArgs Args)
        {
            PickAPicture(3);


        }

        void Img3_TapGestureRecognizerTapped(object sender, System.EventArgs e)
        {
            SPanelFor_ModelWindowTitle.IsVisible = true;
            BtnFor_EditMobileMode.IsVisible = App.DeviceType ? true : false;
            BtnFor_Edit_TabletMode.IsVisible = App.DeviceType ? false : true;
            BtnFor_DrawDone.IsVisible = true;

            SPnlFor_ImageToDraw.IsVisible = true;

            ImgToDraw.Source = null;
            // Copies slot 3's thumbnail into the drawing view. Its title ends in "3", which
            // BtnFor_DrawDone_Clicked reads.
            SourceToSource(Img3, ImgToDraw, 3);
            LblFor_ImageProcessTitle.Text = "Photo Note 3";
            LblFor_ImageToDrawTitle.Text = "Photo 3";


            EditorFor_Img1Note.IsVisible = false;
            EditorFor_Img2Note.IsVisible = false;
            EditorFor_Img3Note.IsVisible = true;

        }

        /// <summary>
        /// Each tap toggles the zoom image between AspectFit, which shows the whole photo, and
        /// AspectFill, which crops it to fill the space.
        /// </summary>
        void ImgToZoom_TapGesture(System.Object sender, System.EventArgs e)
        {
            if ((sender as Image).Aspect == Aspect.AspectFit)
                (sender as Image).Aspect = Aspect.AspectFill;
            else
                (sender as Image).Aspect = Aspect.AspectFit;
        }

        /// <summary>
        /// Copies one image's source to another on the UI thread. Nothing happens when the base
        /// image has no source.
        /// </summary>
        void SourceToSource(Image _baseImg, Image _targetImg, int _num)
        {
            if (_baseImg.Source != null)
            {


                Device.BeginInvokeOnMainThread(() =>
                {
                    _targetImg.Source = _baseImg.Source;
                    // If the copied source is still null, this falls back to the file recorded for
                    // slot _num in _photoPaths. It matches the "{-N-}" tag and strips it with
                    // Substring(5). For example, "{-2-}/p/b.jpg" becomes "/p/b.jpg".
                    if (_targetImg.Source == null)
                    {
                        string nPhoto;
                        using (QuaveVan.Common.FileHelper Fio = new FileHelper())
                        {
                            if (!string.IsNullOrWhiteSpace(_photoPaths))
                            {
                                var photos = Regex.Split(_photoPaths, @"\|");

                                nPhoto = photos.Where(p => p.StartsWith("{-" + _num.ToString() + "-}")).FirstOrDefault();

                                if (!string.IsNullOrWhiteSpace(nPhoto))
                                {
                                    // The file is opened only if it exists on disk, so a missing
                                    // file leaves the target image empty.
                                    if (Fio.Exists(nPhoto.Substring(5)))
                                    {
                                        _targetImg.Source = ImageSource.FromStream(() => { return Fio.GetStream(nPhoto.Substring(5)); });
                                    }
                                }
                            }
                        }
                    }
                });
            }


        }

        /// <summary>
        /// Starts a drawing session. On Windows it shows an alert instead. Otherwise it shows the
        /// canvas, sets IsPhotoDrawEnable, relabels the done button "Continue", empties both stroke
        /// collections and hides this edit button until the capture finishes.
        /// </summary>
        void BtnFor_Edit_TabletMode_Clicked(System.Object sender, System.EventArgs e)
        {
            using (var mpnDB = new QuaveVan.Common.LocalDB())
            {
                if (Device.RuntimePlatform.StartsWith("Windows"))
                {
                    DisplayAlert("Draw on picture", "Not available with this version", "Continue");
                }

                else
                {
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
        /// Does the same as the tablet edit handler but for the mobile layout's edit button.
        /// </summary>
        void BtnFor_EditMobileMode_Clicked(System.Object sender, System.EventArgs e)
        {
            using (var mpnDB = new QuaveVan.Common.LocalDB())
            {
                if (Device.RuntimePlatform.StartsWith("Windows"))
                {
                    DisplayAlert("Draw on picture", "Not available with this version", "Continue");
                }

                else
                {
                    IsPhotoDrawEnable = true;
                    CanvasView.IsVisible = true;
                    BtnFor_DrawDone.Text = "Continue";
                    inProgressPaths.Clear();
                    completedPaths.Clear();
                    CanvasView.InvalidateSurface();
                    BtnFor_EditMobileMode.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Has two roles, chosen by IsPhotoDrawEnable. While drawing, it ends the session and
        /// captures the drawing for the open slot. Otherwise it closes the drawing view and shows
        /// the processing panel with the image copied to ImgToZoom.
        /// </summary>
        void BtnFor_DrawDone_Clicked(System.Object sender, System.EventArgs e)
        {
            if (IsPhotoDrawEnable)
            {
                // The flag is cleared before the checks below. If there is no image or no recorded
                // paths, nothing is captured, and the next press takes the close branch.
                IsPhotoDrawEnable = false;
                if (ImgToDraw.Source != null && !string.IsNullOrWhiteSpace(_photoPaths))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The slot comes from the last character of the processing title. For
                        // example, "Photo Note 2" gives "2". A title ending in any other character
                        // matches no case, and nothing is saved.
                        switch (LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1))
                        {
                            case "1":
                                var _photo1 = Regex.Split(_photoPaths, @"\|").Where(p => p.StartsWith("{" + "-1-" + "}")).FirstOrDefault();
                                if (!string.IsNullOrWhiteSpace(_photo1))
                                {
                                    // Passes the slot's stored file path without its "{-1-}" tag.
                                    TakeAScreenshot(_photo1.Substring(5), 1);


                                }

                                break;

                            case "2":
                                var _photo2 = Regex.Split(_photoPaths, @"\|").Where(p => p.StartsWith("{" + "-2-" + "}")).FirstOrDefault();

                                if (!string.IsNullOrWhiteSpace(_photo2))
                                {
                                    TakeAScreenshot(_photo2.Substring(5), 2);

                                }

                                break;

                            case "3":
                                var _photo3 = Regex.Split(_photoPaths, @"\|").Where(p => p.StartsWith("{" + "-3-" + "}")).FirstOrDefault();

                                if (!string.IsNullOrWhiteSpace(_photo3))
                                {
                                    TakeAScreenshot(_photo3.Substring(5), 3);

                                }

                                break;
                        }


                    });
                }
            }

            else
            {
                // Swaps the drawing panel for the processing panel and shows the current
                // drawing-view image in the zoom view.
                SPnlFor_ImageToDraw.IsVisible = false;
                SPnlFor_ImageProcess.IsVisible = true;

                switch (LblFor_ImageProcessTitle.Text.Substring(LblFor_ImageProcessTitle.Text.Length - 1, 1))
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

        /// <summary>
        /// Captures the drawing view to a file and records that file as the slot's photo. Before
        /// capturing, it hides the title bar and stretches the image and drawing surface across two
        /// grid rows. The capture and all follow-up work are queued on the UI thread.
        /// </summary>
        private string TakeAScreenshot(string _photoPath, int _num)
        {
            string Status = "";
            SPanelFor_ModelWindowTitle.IsVisible = false;
            Grid.SetRowSpan(GFor_Image, 2);
            Grid.SetRowSpan(GFor_DrawingSurface, 2);
            Device.BeginInvokeOnMainThread(() =>
            {
                QuaveVan.Common.ScreenshotManager ssm = new ScreenshotManager();

                // Capture receives the slot's current path. A blank result counts as a failure,
                // and the queued action then only sets Status to "Fail", leaving the title bar
                // hidden and the row spans stretched.
                var result = ssm.Capture(_photoPath);

                if (!string.IsNullOrWhiteSpace(result))
                {
                    using (QuaveVan.Common.FileHelper Fio = new FileHelper())
                    {
                        if (Device.RuntimePlatform.StartsWith("Android"))
                        {
                            // On Android the saved path is rebuilt under the DCIM folder using the
                            // original file name. For example, "/data/app/p1.jpg" has its last '/'
                            // at index 9, so the name starts at 10 and the result is
                            // "/storage/emulated/0/DCIM/p1.jpg". On other platforms the path
                            // returned by Capture is used.
                            var _FileHeadKey = _photoPath.LastIndexOf(@"/") + 1;
                            _photoPath = "/storage/emulated/0/DCIM/" + _photoPath.Substring(_FileHeadKey, _photoPath.Length - _FileHeadKey);
                            _photoPaths = UpdatePhotoField(_photoPath, _num, _photoPaths);
                        }
                        else
                        {
                            _photoPath = result;
                            _photoPaths = UpdatePhotoField(_photoPath, _num, _photoPaths);
                        }



                        // The viewers reload from the new file only if it exists. Slot _num's
                        // thumbnail and both viewers are cleared before ImgToDraw is reopened from
                        // the file and copied to ImgToZoom.
                        if (Fio.Exists(_photoPath))
                        {
                            switch (_num)
                            {
                                case 1:
                                    Img1.Source = null;
                                    break;

                                case 2:
                                    Img2.Source = null;
                                    break;

                                case 3:
                                    Img3.Source = null;
                                    break;
                            }

                            ImgToZoom.Source = null;
                            ImgToDraw.Source = null;
                            ImgToDraw.Source = ImageSource.FromStream(() => { return Fio.GetStream(_photoPath); });
                            SourceToSource(ImgToDraw, ImgToZoom, _num);
                            SPnlFor_ImageToDraw.IsVisible = false;
                            SPnlFor_ImageProcess.IsVisible = true;

                        }

                        // The rest of this block runs only when the capture produced a path. It
                        // restores the edit button for the layout, the title bar and the
                        // single-row spans, then empties the strokes and hides the canvas so the
                        // next session starts blank.
                        BtnFor_Edit_TabletMode.IsVisible = App.DeviceType ? false : true;
                        BtnFor_EditMobileMode.IsVisible = App.DeviceType ? true : false;

                        SPanelFor_ModelWindowTitle.IsVisible = true;
                        Grid.SetRowSpan(GFor_Image, 1);
                        Grid.SetRowSpan(GFor_DrawingSurface, 1);


                        inProgressPaths.Clear();
                        completedPaths.Clear();
                        CanvasView.InvalidateSurface();
                        CanvasView.IsVisible = false;

                    }


                    Status = "Success";
                }

                else
                    Status = "Fail";

            });
            return Status;

        }



        /// <summary>
        /// Rebuilds the '|'-separated list, replacing the path of the entry tagged with PhotoNo.
        /// For example, with newphoto "/n.jpg" and PhotoNo 1, "{-1-}/a.jpg|{-2-}/b.jpg" becomes
        /// "{-1-}/n.jpg|{-2-}/b.jpg".
        /// </summary>
        private string UpdatePhotoField(string newphoto, int PhotoNo, string cExisting)
        {
            string np = "";
            string nl = "";
            var Alls = cExisting.Split('|');
            foreach (var _a in Alls)
            {
                // Any entry that contains the tag is replaced as a whole. If no entry has the tag,
                // the new photo is not added and the list comes back unchanged.
                if (_a.IndexOf("{-" + PhotoNo.ToString() + "-}") > -1)
                {
                    np = "{-" + PhotoNo.ToString() + "-}" + newphoto;
                }
                else
                {
                    np = _a;
                }
                // A separator goes in only once something has been written. An empty input splits
                // into one empty entry, so the result is also empty.
                if (nl != string.Empty)
                {
                    nl = nl + "|";
                }
                nl = nl + np;
            }
            return nl;
        }

    }



}
