/*
 * Runs the photo side of a pre/post audit question screen. It captures or picks a photo, records
 * its path and name as "{-1-}"-tagged entries in pipe-separated strings, lets the user draw
 * strokes over it by touch, writes the note and photo into the selected question and its local
 * database row, and can remove them again. TakeAPicture and PickAPicture append to _photoPaths and
 * _photoNames and open the image panels. BtnFor_Done_Clicked then copies those fields and the note
 * into the matching PageVm.Items entry and saves it, while DeletePicture clears both the file and
 * the stored answer. ImgFor_Back_Tapped wipes the audit's answers, lookup selections and saved
 * audit tables before swapping the main page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

using QuaveVan.Common;
using QuaveVan.Model;

using Plugin.Media;
using Plugin.Media.Abstractions;

using SkiaSharp;
using SkiaSharp.Views.Forms;
using TouchTracking;

using Plugin.Settings;
using Plugin.Settings.Abstractions;


namespace QuaveVan.View
{
    public partial class PreAndPostPage : ContentPage
    {
        /// <summary>
        /// Splits cExisting on '|', swaps any segment containing the tag "{-PhotoNo-}" for that tag
        /// plus newphoto, and rejoins the rest unchanged. For example, "{-1-}a|{-2-}b" with PhotoNo
        /// 2 and newphoto "c" gives "{-1-}a|{-2-}c". If no segment carries the tag, nothing is
        /// appended and the result matches the input. A null cExisting throws on Split.
        /// </summary>
        string UpdatePhotoField(string newphoto, int PhotoNo, string cExisting)
        {
            string mem = "";
            string aa = "";
            string[] ab = cExisting.Split('|');

            foreach (string fld in ab)
            {
                // The tag is found by substring search, so a segment holding the tag anywhere is
                // replaced whole, and every matching segment is replaced, not just the first.
                if (fld.IndexOf("{-" + PhotoNo.ToString() + "-}") > -1){
                    mem = "{-" + PhotoNo.ToString() + "-}" + newphoto;
                }else{
                    mem = fld;
                }

                // The separator is added only once aa is non-empty, so leading empty segments
                // disappear: "|x" comes back as "x".
                if(aa != string.Empty){
                    aa = aa + '|';
                }

                aa = aa + mem;
            }
            return aa;
        }

#region CANVAS
        /// <summary>
        /// Tracks one SKPath per touch id. A stroke lives in inProgressPaths while the finger is
        /// down and moves to completedPaths when released, and each change asks the canvas to
        /// repaint.
        /// </summary>
        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    // A second Pressed for an id already being tracked is ignored, so the existing
                    // stroke keeps growing instead of being replaced.
                    if (!inProgressPaths.ContainsKey(args.Id))
                    {
                        SKPath path = new SKPath();
                        // The touch location arrives in view units and is scaled to canvas pixels
                        // before it starts the path.
                        path.MoveTo(ConvertToPixel(args.Location));
                        inProgressPaths.Add(args.Id, path);
                        // Invalidating the surface is what makes OnCanvasViewPaintSurface run and
                        // show the new point.
                        CanvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Moved:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        inProgressPaths[args.Id].LineTo(ConvertToPixel(args.Location));
                        CanvasView.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Released:
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        // Moving the path to completedPaths keeps the stroke after the finger
                        // lifts; it is then no longer keyed by id, so the id can start a new
                        // stroke.
                        completedPaths.Add(inProgressPaths[args.Id]);
                        inProgressPaths.Remove(args.Id);
                        CanvasView.InvalidateSurface();
                    }    
                    break;

                // A cancelled touch drops its stroke entirely instead of keeping it as completed.
                case TouchActionType.Cancelled:  
                    if (inProgressPaths.ContainsKey(args.Id))
                    {
                        inProgressPaths.Remove(args.Id);
                        CanvasView.InvalidateSurface();
                    }
                    break;

                // Exited does not end the stroke; later Moved events for the same id still extend
                // it.
                case TouchActionType.Exited:
                    break;
            }
        }

        /// <summary>
        /// Redraws from scratch on each invalidation: it clears, then draws finished strokes and
        /// finally in-progress ones so the live strokes sit on top, all with the shared paint
        /// field.
        /// </summary>
        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKCanvas canvas = args.Surface.Canvas;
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
        /// Scales by the ratio of canvas pixel size to view size on each axis. For example, a view
        /// 200 units wide backed by a 400-pixel canvas maps pt.X 50 to 100 pixels.
        /// </summary>
        SKPoint ConvertToPixel(Point pt)
        {
            return new SKPoint((float)(CanvasView.CanvasSize.Width * pt.X / CanvasView.Width),
                                (float)(CanvasView.CanvasSize.Height * pt.Y / CanvasView.Height));
        }

        /// <summary>
        /// Acts only when the image-process title is set, which TakeAPicture and PickAPicture do
        /// with "Photo Note". Either way it then hides the photo panels and returns to the question
        /// list.
        /// </summary>
        void BtnFor_Done_Clicked(Object sender, EventArgs Args)
        {
            if (!string.IsNullOrWhiteSpace(LblFor_ImageProcessTitle.Text))
            {
                if(!string.IsNullOrWhiteSpace(EditorFor_Img1Note.Text))
                {
                    // The note is tagged "{-1-}" so ProcessFor_PhotoNotes can match it against the
                    // first-photo entry already in _photoNotes.
                    ProcessFor_PhotoNotes("{-1-}" + EditorFor_Img1Note.Text);
                }
                
                // Select is lazy, so the lambda's assignments run only on the element
                // FirstOrDefault pulls: only the first item whose OriginNpk matches SelectedObj is
                // updated, and it is marked green with the collected paths, names and note.
                Lweb_audit_setup_question answeredItem = PageVm.Items.Where(p => p.OriginNpk == SelectedObj.OriginNpk).Select(p =>
                    {
                        p.color = "#a9d668";
                        p.CAnswer = "Photo selected";
                        p.CPhoto = _photoPaths;
                        p.CPhotoShowHide = true;
                        p.PhotoNames = _photoNames;
                        p.PhotoNotes = !string.IsNullOrWhiteSpace(EditorFor_Img1Note.Text) ? EditorFor_Img1Note.Text : "";
                        return p;
                    }).FirstOrDefault();

                // Removing and reinserting at the same index makes the list raise change events so
                // the row redraws. If no item matched, answeredItem is null and IndexOf returns -1.
                int index = PageVm.Items.IndexOf(answeredItem);

                // This removal paired with the insert below puts the same object back in place.
                PageVm.Items.Remove(answeredItem);
                
                PageVm.Items.Insert(index, answeredItem);
                // The updated item is persisted through a LocalDB that is disposed as soon as the
                // write finishes.
                using (LocalDB aDB = new LocalDB())
                {
                    aDB.UpdatePrePostQuestion(answeredItem);    
                }
                
                ListViewFor_PreAndPost.ItemsSource = PageVm.Items;
            }

            /*** Hide Drawing and Image Process ***/
            SPnlFor_ImageProcess.IsVisible = false;
            CustomDialog.IsVisible = false;
            ListViewFor_PreAndPost.IsVisible = true;

            // Red marks an unanswered question (DeletePicture and the back handler set it), so the
            // all-complete button appears only once no Red item remains.
            if (PageVm.Items.Where(p => p.color == "Red").Count() <= 0)
            {
                BtnFor_AllComplated.IsVisible = true;
            }
            LblFor_SubTitle.Text = ""; 
        }

        /// <summary>
        /// Asks for confirmation first; answering NO returns at once and leaves the panels as they
        /// are. Answering YES deletes only when the image-process title is set, then resets every
        /// photo control regardless.
        /// </summary>
        async void BtnFor_Delete_Clicked(Object sender, EventArgs Args)
        {
            bool answer = await DisplayAlert("Delete Photo", " \n Are you sure you want to delete the photo and associated notes?", "YES", "NO");
            if (answer){ 
                if (!string.IsNullOrWhiteSpace(LblFor_ImageProcessTitle.Text)){
                    DeletePicture();
                }
            }else{
                return;
            }
           
            ListViewFor_PreAndPost.IsVisible = true;
            CustomDialog.IsVisible = false;
            GridFor_ImgProcess.IsVisible = false;
            SPanelFor_Buttons.IsVisible = false;
            Img1.Source = null;
            Img1.IsVisible = false;
            Btn1.IsVisible = true;
            SPnlFor_ImageProcess.IsVisible = false;
            EditorFor_Img1Note.Text = "";
            ImgToZoom.Source = null;
        }

        /// <summary>
        /// Does nothing unless a zoom image is showing and a question is selected. When the
        /// question already holds a saved photo, it removes the file and clears the answer in
        /// memory and in the database. Otherwise it removes only the file captured in this session
        /// and resets the photo panels.
        /// </summary>
        public void DeletePicture()
        {
            if (ImgToZoom.Source != null && SelectedObj != null)
            {
                string savedPhoto = SelectedObj.CPhoto;
                if (!string.IsNullOrWhiteSpace(savedPhoto)){
                    // Substring(5) drops the five-character "{-1-}" prefix that the capture
                    // methods add, so "{-1-}/a/b.jpg" becomes "/a/b.jpg". A value shorter than
                    // five characters makes Substring throw.
                    DeleteImage(savedPhoto.Substring(5)); //original

                    // Notes are cleared only when names are present; with empty PhotoNames, any
                    // PhotoNotes stay on the in-memory item.
                    if (!string.IsNullOrWhiteSpace(SelectedObj.PhotoNames))
                    {
                        SelectedObj.PhotoNames = "";
                        if (!string.IsNullOrWhiteSpace(SelectedObj.PhotoNotes))
                        {
                            SelectedObj.PhotoNotes = "";
                        }
                    }

                    using (LocalDB aDB = new LocalDB())
                    {
                        SelectedObj.CAnswer = "";
                        SelectedObj.color = "Red";
                        SelectedObj.CPhotoShowHide = false;

                        // A row with SelectedObj.npk must exist: FirstOrDefault otherwise returns
                        // null and the assignments below throw.
                        Lweb_audit_setup_question storedQuestion = aDB.GetAllPrePostQuestions().Where(p => p.npk == SelectedObj.npk).FirstOrDefault();

                        storedQuestion.CAnswer = "";
                        storedQuestion.color = "Red";
                        storedQuestion.CPhoto = "";
                        storedQuestion.PhotoNames = "";
                        storedQuestion.PhotoNotes = "";
                        storedQuestion.CPhotoShowHide = false;

                        Base64For_Img1 = "";
                        _photoPaths = "";

                        aDB.UpdatePrePostQuestion(storedQuestion);

                        // Removing and reinserting SelectedObj at its own index makes the list
                        // raise change events so its row redraws with the cleared answer.
                        int index = PageVm.Items.IndexOf(SelectedObj);

                        PageVm.Items.Remove(SelectedObj);
                
                        PageVm.Items.Insert(index, SelectedObj);
                    }
                    _photoPaths = "";
                }else{
                    // With nothing saved on the question, the photo exists only in _photoPaths
                    // from the current capture, so that tagged path is stripped the same way and
                    // its file deleted.
                    DeleteImage(_photoPaths.Substring(5));
                    Img1.Source = null;
                    ImgToZoom.Source = null;
                    Img1.IsVisible = false;
                    Btn1.IsVisible = true;
                    SPnlFor_ImageProcess.IsVisible = false;
                    EditorFor_Img1Note.Text = "";
                    _photoPaths = "";
                }
            }
        }

        /// <summary>
        /// Passes the path to FileHelper.Delete and then calls Exists, inside a using block so the
        /// helper is disposed afterwards.
        /// </summary>
        private void DeleteImage(string _path)
        {
            using (FileHelper fileHelper = new FileHelper())
            {
                string _filename = _path;

                // delete file
                fileHelper.Delete(_filename);

                // check if file exists
                fileHelper.Exists(_filename);
            }
        }

        private void  EditorFor_Img1Note_Focused(object sender, FocusEventArgs e)
        {
            // While the note editor has focus, the zoom image shrinks to 330 and the editor grows
            // to 380; Unfocused restores 530 and 180.
            ImgToZoom.HeightRequest = 330;
            EditorFor_Img1Note.HeightRequest = 380;
        }

        private void EditorFor_Img1Note_Unfocused(object sender, FocusEventArgs e)
        {
            ImgToZoom.HeightRequest = 530;
            EditorFor_Img1Note.HeightRequest = 180;
        }

        /// <summary>
        /// Merges a pipe-separated, tagged note string into _photoNotes. An empty _photoNotes is
        /// simply replaced by the input.
        /// </summary>
        public void ProcessFor_PhotoNotes(string PaternetPictureNote)
        {
            // Splitting on the escaped pattern "\|" splits on a literal pipe, the same as
            // Split('|').
            string[] aMember = Regex.Split(PaternetPictureNote, @"\|");
            List<string> aList = new List<string>();
            foreach (string member in aMember)
            {
                aList.Add(member);
            }

            if (!string.IsNullOrWhiteSpace(_photoNotes))
            {  
                string[] bMember = Regex.Split(_photoNotes, @"\|");
                List<string> bList = new List<string>();
                foreach (string _member in bMember)
                {
                    bList.Add(_member);
                }
              
                // Only incoming members starting with "{-1-}" are considered. Others are ignored
                // unless they get appended along with the whole input by AddRange below.
                foreach (string theMember in aMember)
                {
                    if (theMember.StartsWith("{-1-}"))
                    {
                        string currentlyInStr = bList.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                        if (!string.IsNullOrWhiteSpace(currentlyInStr)){
                            // String Replace swaps every occurrence of the old "{-1-}" text. For
                            // example, "{-1-}old|{-2-}x" with "{-1-}new" gives "{-1-}new|{-2-}x".
                            _photoNotes = _photoNotes.Replace(currentlyInStr, theMember);
                        }else{
                            // With no "{-1-}" entry stored, all incoming members are appended:
                            // "{-2-}x" plus "{-1-}n" becomes "{-2-}x|{-1-}n".
                            bList.AddRange(aList);
                            _photoNotes = string.Join("|", bList.ToArray());
                        }
                    }
                }                           
            }else{
                _photoNotes = PaternetPictureNote;
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it; every exception, including one from loading
        /// the user, is caught below and shown as an alert.
        /// </summary>
        async void TakeAPicture()
        {
            string thePath = "";
            string thePathName = "";

            try
            {
                luser = new LocalDB().GetUser();

                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", ":( No Camera Awailable", "OK");
                    return;
                }

                // The photo name is the user's name, "-P-" and a local timestamp down to
                // milliseconds, so two shots in the same millisecond would share a name.
                string _PhotoName = luser.Name + "-P-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");

                MediaFile photoFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Name = _PhotoName,
                    SaveToAlbum = true,
                    PhotoSize = App.ImagePhotoSize,
                    CompressionQuality = App.ImageCompressionLevel,  // A number between 1 (maximum compression) to 100 (no compression)
                });

                // A null result from TakePhotoAsync ends the method before any field or panel
                // changes.
                if (photoFile == null){
                    return;
                }
                
                thePath = "";
                thePathName = "";
                Img1.IsVisible = true;

                switch (Device.RuntimePlatform)
                {
                    // On iOS each image gets a stream factory that reopens photoFile whenever the
                    // image loads, which is why the file is left undisposed further down.
                    case "iOS":
                        ImgToZoom.Source = ImageSource.FromStream(() =>
                        {
                            //Display the photo that has been taken
                            return photoFile.GetStream();
                        });
                        ImgToDraw.Source = ImageSource.FromStream(() =>
                        {
                            //Display the photo that has been taken
                            return photoFile.GetStream();
                        });
                        Img1.Source = ImageSource.FromStream(() =>
                        {
                            //Display the photo that has been taken
                            return photoFile.GetStream();
                        });
                        break;

                    case "Android":
                    case "Windows":
                    // On these platforms the images load straight from the saved path and Img1 is
                    // not given a source here.
                    case Device.UWP:
                        ImgToZoom.Source = ImageSource.FromFile(photoFile.Path);
                        ImgToDraw.Source = ImageSource.FromFile(photoFile.Path);
                        break;
                }

                // The stored path and name both carry the "{-1-}" tag that UpdatePhotoField,
                // ProcessFor_PhotoNotes and DeletePicture's Substring(5) rely on.
                thePath = photoFile.Path.Insert(0, "{-1-}");  // = "{-1-}" + theOriginalPath
                Base64For_Img1 = thePath;
                thePathName = _PhotoName.Insert(0, "{-1-}");

                CustomDialog.IsVisible = false;
                LblFor_ImageProcessTitle.Text = "Photo Note";
                LblFor_ImageToDrawTitle.Text = "Photo";

                EditorFor_Img1Note.Text = "";
                EditorFor_Img1Note.IsVisible = true;

                Btn1.IsVisible = false;
                SPnlFor_Btn1.IsVisible = false;
                SPnlFor_ImageProcess.IsVisible = true;
                SPnlFor_ImageToDraw.IsVisible = true;
                
                // New entries are appended with '|' so repeated captures build a list; for
                // example, "{-1-}a" then "{-1-}b" gives "{-1-}a|{-1-}b".
                if (!string.IsNullOrWhiteSpace(_photoNames))
                {
                    string[] aFldLc = { _photoNames, thePathName};
                    _photoNames = string.Join("|", aFldLc);
                }else{
                    _photoNames = thePathName;
                }

                if (!string.IsNullOrWhiteSpace(_photoPaths))
                {
                    string[] aaFldLc = { _photoPaths, thePath };
                    _photoPaths = string.Join("|", aaFldLc);
                }else{
                    _photoPaths = thePath;
                }

                // release the file to make room for other photos.
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                    case "Windows":
                    case Device.UWP:
                        photoFile.Dispose();
                        break;
                    // iOS keeps photoFile open because the stream factories set above still call
                    // GetStream when their images load.
                    case "iOS":
                        break;
                }

                thePath = "";
                thePathName = "";
                _PhotoName = "";
            }
            catch (Exception)
            {
                await DisplayAlert("Camera is not awailable", "Camera is having issue Please Contact Contoso Support.", "OK");
            }
        }

        /// <summary>
        /// Follows the same flow as TakeAPicture but for a gallery pick. It checks pick support
        /// without calling Initialize first and copies the picked file through FileHelper before
        /// showing it.
        /// </summary>
        async void PickAPicture()
        {
            try
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("not supported", "Pick a photo is not supported.", "OK");
                    return;
                }

                MediaFile photoFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = App.ImagePhotoSize,
                        CompressionQuality = App.ImageCompressionLevel,  // A number between 1 (low quality) to 100 (high quality);
                    });
                    
                // A cancelled pick returns null and ends the method before the user is loaded or
                // any state changes.
                if (photoFile == null){
                    return;
                }

                luser = new LocalDB().GetUser();
                string _PhotoName = luser.Name + "-P-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");

                string thePath = "";
                string thePathName = "";
               
                using (FileHelper fileHelper = new FileHelper())
                {
                    // A failed save only shows an alert; the method still goes on to show and
                    // record the picked photo.
                    if (!fileHelper.SaveImage(photoFile.GetStream(), photoFile.Path))
                    {
                        await DisplayAlert("Unsuccess", "Saving a photo unsuccess, Please try again", "OK");
                    }
                }
                
                switch (Device.RuntimePlatform)
                {
                    case "iOS":
                        // The iOS image sources are assigned on the main thread, and each stream
                        // factory reopens photoFile when its image loads.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ImgToDraw.Source = ImageSource.FromStream(() =>
                            {
                                return photoFile.GetStream();
                            });
                            ImgToZoom.Source = ImageSource.FromStream(() =>
                            {
                                return photoFile.GetStream();
                            });
                            Img1.Source = ImageSource.FromStream(() =>
                            {   //Display the photo that has been taken
                                return photoFile.GetStream();
                            });
                        });
                        break;

                    case "Android":
                    case "Windows": 
                    case Device.UWP:
                        ImgToZoom.Source = ImageSource.FromFile(photoFile.Path);
                        ImgToDraw.Source = ImageSource.FromFile(photoFile.Path);
                        break;
                }

                Img1.IsVisible = true;

                // Tags the path and name exactly as TakeAPicture does, so the Done and Delete
                // handlers treat picked and captured photos alike.
                thePath = photoFile.Path.Insert(0, "{-1-}");  // = "{-1-}" + theOriginalPath
                Base64For_Img1 = thePath;
                thePathName = _PhotoName.Insert(0, "{-1-}");

                LblFor_ImageProcessTitle.Text = "Photo Note";
                LblFor_ImageToDrawTitle.Text = "Photo";
                
                EditorFor_Img1Note.Text = "";
                EditorFor_Img1Note.IsVisible = true;

                Btn1.IsVisible = false;
                SPnlFor_Btn1.IsVisible = false;
                SPnlFor_ImageProcess.IsVisible = true;
                SPnlFor_ImageToDraw.IsVisible = true;

                if (!string.IsNullOrWhiteSpace(_photoNames))
                {
                    string[] aFldLc = { _photoNames, thePathName};
                    _photoNames = string.Join("|", aFldLc);
                }else{
                    _photoNames = thePathName;
                }

                if (!string.IsNullOrWhiteSpace(_photoPaths))
                {
                    string[] aaFldLc = { _photoPaths, thePath };
                    _photoPaths = string.Join("|", aaFldLc);
                }
                else
                {
                    _photoPaths = thePath;
                }

                // release the file to make room for other photos.
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                    case "Windows":
                    case Device.UWP:
                        photoFile.Dispose();
                        break;
                    case "iOS":
                        break;
                }

                thePath = "";
                thePathName = "";
                _PhotoName = "";
            }
            catch (Exception)
            {
                await DisplayAlert("Camera is not awailable", "Camera is having issue Please Contact Contoso Support.", "OK");
            }
        }
#endregion
        /// <summary>
        /// Deletes the incomplete saved audit for the current audit, location level and tier,
        /// children first: each result's actions, then the results, then the audit row.
        /// </summary>
        void DeleteAllSavedTables()
        {
            using (LocalDB aDB = new LocalDB()){

                int tierNpk = 0;
                // Levels 1 to 3 select the matching tier key; any other level leaves tierNpk at 0,
                // so only a saved audit with tier 0 could match.
                switch (NavParams.LocationLevel){
                    case 1:
                        tierNpk = NavParams.Ltier01;
                        break;
                    case 2:
                        tierNpk = NavParams.Ltier02;
                        break;
                    case 3:
                        tierNpk = NavParams.Ltier03;
                        break;
                }

                // Status "I" picks the incomplete record, and only the first match is removed.
                LSaved_Audit IncompleteAudit = aDB.GetAllLSaved_Audits().Where(p => p.Audit_Npk == NavParams.AuditNpk && p.Tier_Level == NavParams.LocationLevel
                                                          && p.Tier_Npk == tierNpk && p.Status == "I").FirstOrDefault();
                if (IncompleteAudit != null){
                    List<LSaved_Result> ResultList = aDB.GetAllLSaved_Results().Where(p => p.nlink == IncompleteAudit.npk).ToList();
                    if (ResultList.Count() > 0){
                        foreach (LSaved_Result SavedQ in ResultList)
                        {
                            //Get Actions according to Saved Question inORDER TO CLEAN THE TABLE BEFORE DELETING Question
                            List<LSaved_Actions> ActionList = aDB.GetAllLSaved_Actions().Where(p => p.nLink == SavedQ.npk).ToList();

                            if (ActionList.Count() > 0){
                                foreach (LSaved_Actions SavedA in ActionList)
                                {
                                    aDB.DeleteSpecificLSaved_Action(SavedA);
                                }
                            }
                            aDB.DeleteSpecificLSaved_Result(SavedQ);
                        }
                    }

                    // The selected event is reset only when an incomplete audit was found.
                    NavParams.SelectedEventID = -1;

                    aDB.DeleteSpecificLSaved_Audit(IncompleteAudit);
                }
            }
        }

        /// <summary>
        /// Dispatches on _Title: the two note titles animate the audit note open or closed, and the
        /// photo titles clear or reload the audit photo.
        /// </summary>
        async System.Threading.Tasks.Task Messager(string _Title ,string _Color, int _Interval) 
        {
            switch (_Title)
            {
                case "OpenAuditNote":
                    await AuditNoteAnimation(true);
                    break;
                case "CloseAuditNote":
                    await AuditNoteAnimation(false);
                    break;

                case "ClearAuditPhoto":
                    // Expects the first child of GFor_DisplayAuditPhoto to be a Frame whose
                    // content is an Image; the as-casts otherwise yield null and the next line
                    // throws.
                    Image aImg = (GFor_DisplayAuditPhoto.Children[0] as Frame).Content as Image;
                    aImg.Source = null;
                    break;

                case "ReTakeAuditPhoto":
                case "PickAuditPhoto":
                    // The reload runs only when an audit photo path is set; otherwise the image
                    // keeps its current source.
                    if (!string.IsNullOrWhiteSpace(PageVm.AuditPhotoSource))
                    {
                        switch (Device.RuntimePlatform)
                        {
                            case "iOS":
                                Image aImgF = (GFor_DisplayAuditPhoto.Children[0] as Frame).Content as Image;
                                // On iOS a new FileHelper stream is opened each time the image
                                // loads; the other platforms load directly from the path.
                                aImgF.Source = ImageSource.FromStream(() =>
                                {
                                    return new FileHelper().GetStream(PageVm.AuditPhotoSource);
                                });
                                break;
                            case "Android":
                            case "Windows":
                            case Device.UWP:
                                Image aImgL = (GFor_DisplayAuditPhoto.Children[0] as Frame).Content as Image;
                                aImgL.Source = ImageSource.FromFile(PageVm.AuditPhotoSource);
                                break;
                        }
                    }
                    break;
            }
        }
     
#region Navigation
        /// <summary>
        /// After CONFIRM, clears this audit's answered pre/post questions, deselects their lookups
        /// and deletes saved audit tables, then replaces the main page. Choosing NO changes
        /// nothing.
        /// </summary>
        async void ImgFor_Back_Tapped(Object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("WARNING", "\nIf you select CONFIRM, all Pre/Post question information AND the Audit information entered will be cleared and not retrievable.\n\nPlease CONFIRM you wish to delete ALL data for this Audit.", "CONFIRM", "NO");
            
            if (answer)
            {
                using (LocalDB aDB = new LocalDB())
                {
                    // Answered means a colour other than Red and a non-empty CAnswer; only those
                    // rows are rewritten.
                    List<Lweb_audit_setup_question> thePrevAnswers = aDB.GetAllPrePostQuestions()
                                                                        .Where(p => p.audit_link == NavParams.AuditNpk
                                                                            && p.color != "Red"
                                                                            && p.CAnswer != "").ToList();
                    foreach (Lweb_audit_setup_question member in thePrevAnswers)
                    {
                        member.CAnswer = "";
                        member.CPhoto = "";
                        member.CPhotoShowHide = false;
                        member.PhotoNotes = "";
                        // Questions of type 9 keep their PhotoNames and colour; every other type
                        // is reset to Red with its names cleared.
                        if(member.type != 9){
                            member.PhotoNames = "";
                            member.color = "Red";
                        }
                        
                        aDB.UpdatePrePostQuestion(member);
                    }

                    // Lookups link to questions by OriginNpk, so the audit's question keys are
                    // gathered first and only selected lookups among them are cleared.
                    List<int> AuditQuestionKeys = aDB.GetAllPrePostQuestions().Where(q => q.audit_link == NavParams.AuditNpk).Select(q => q.OriginNpk).ToList();
                    List<Lweb_audit_setup_lookup> memberList = aDB.GetAllPrePostLookup().Where(p => p.IsSelected == true && AuditQuestionKeys.Contains(p.question_link)).ToList();
                    if (memberList.Count() > 0)
                    {
                        foreach(Lweb_audit_setup_lookup member in memberList)
                        {
                            member.IsSelected = false;
                            aDB.UpdatePrePostLookup(member);
                        }
                    }

                    // Runs while the outer LocalDB is still open; DeleteAllSavedTables opens its
                    // own connection.
                    DeleteAllSavedTables();
                }

                // In these modes HHunter is recomputed from type-3 audits: any with a tier flag on
                // sets it false, none sets it true, and with no type-3 audits it stays unchanged.
                // The user then goes to Main_Page.
                if(NavParams.HHunter || NavParams.LBA)
                {
                    using (LocalDB aDB = new LocalDB())
                    {
                        List<LAuditList> lAuditList = aDB.GetAllAuditList().ToList();
                        if (lAuditList.Count() > 0)
                        {
                            var hazardAudits = lAuditList.Where(p => p.nSpecificType == 3);
                            if (hazardAudits.Count() > 0)
                            {
                                if (hazardAudits.Any(p => p.LTIER_L1ON == true || p.LTIER_L2ON == true || p.LTIER_L3ON == true))
                                {
                                    NavParams.HHunter = false;
                                }
                                else
                                {
                                    NavParams.HHunter = true;
                                }
                            }
                        }
                    }

                    DialogHelper.ShowLoading("Loading...");
                    Application.Current.MainPage = new Main_Page();
                    return;
                }

                // Event mode goes straight to EventPage without the loading dialog; otherwise the
                // location page for levels 1 to 3 is shown, and any other level leaves the current
                // page in place.
                if (App.IsEventModeOn)
                {
                    Application.Current.MainPage = new EventPage();   
                }else{
                    switch (NavParams.LocationLevel){
                        case 1:
                            DialogHelper.ShowLoading("Loading...");
                            Application.Current.MainPage = new Location01();
                            break;
                        case 2:
                            DialogHelper.ShowLoading("Loading...");
                            Application.Current.MainPage = new Location02();
                            break;
                        case 3:
                            DialogHelper.ShowLoading("Loading...");
                            Application.Current.MainPage = new Location03();
                            break;
                    }
                }
            }
        }
#endregion

    }

}
