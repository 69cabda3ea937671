/*
 * Runs the signature and answer-review steps of the summary page. Continue or Save shows signature
 * pad 1 and then pad 2, as the current audit requires. Each signature is stored on the in-progress
 * saved audit as base64 with a generated file name, and then a 1 ms timer starts either the
 * upload-now callback or the upload-later callback. Picking a summary row restores its answer
 * colour, photos and photo notes into the page's controls, and a timer then opens the answer
 * dialog. Modify writes a Modify record to LocalDB and replaces MainPage with either a survey
 * level page or an ActionPage. The methods share SelectedObj, the UploadLater flag and the static
 * NavParams values, which the next page reads.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using QuaveVan.Common;
using System.Net.Http;
using QuaveVan.Model;
using SignaturePad.Forms;
using System.Text.RegularExpressions;
using System.IO;
namespace QuaveVan.View
{
    public partial class SummaryPage : ContentPage
    {
        /// <summary>
        /// Returns an empty string when the file at _Path does not exist. It returns "Success" only
        /// when UploadImage reports "Success". It returns "Fail" when UploadImage reports anything
        /// else or when an exception is thrown.
        /// </summary>
        public async Task<string> PhotoUploader(string _Path, string _Name)
        {
            var Result = string.Empty;
            try

            {
                // This FileHelper is used only for the existence check. The stream handed to
                // UploadImage comes from a second FileHelper created on the upload line.
                using (var Fio = new FileHelper())
                {
                    if (Fio.Exists(_Path))
                    {

                        if (await UploadImage(new FileHelper().GetStream(_Path), _Name) == "Success")
                        {
                            Result = "Success";
                        }
                        else { Result = "Fail"; }
                    }
                }
            }
            catch (Exception)
            {
                Result = "Fail";
            }
            return Result;
        }
        /// <summary>
        /// Clears the email prompt and disables the upload button before the awaited dialog call.
        /// The main panel and app bar are hidden only after that call completes.
        /// </summary>
        async void ProcessFor_Upload()
        {

            PageVm.IsEmailMePromptOn = false;
            BtnFor_Upload.IsEnabled = false;
            await FuncForCustomDialog(true, "Uploading Please Wait!..", "Uploading Assessments this could take some minutes depending on the number of photos being uploaded");
            GridFor_MainPanel.IsVisible = false;
            GFor_AppBar.IsVisible = false;
        }
        /// <summary>
        /// Builds a buffer of the stream's full Length, so the stream must report its length. A
        /// single ReadAsync fills the buffer before the bytes are base64-encoded; for example, 3
        /// bytes become 4 characters. The using block disposes the stream passed in, so the caller
        /// cannot reuse it.
        /// </summary>
        private async Task<string> ReadFully(System.IO.Stream input)
        {
            using (System.IO.Stream imageStream = input)
            {
                byte[] bytes = new byte[imageStream.Length];
                await imageStream.ReadAsync(bytes, 0, (int)imageStream.Length);
                return Convert.ToBase64String(bytes);
            }
        }
        /// <summary>
        /// Backs out of signature capture after confirmation and returns to the summary list. It
        /// only resets controls; it makes no LocalDB call, so any signature already saved on the
        /// audit stays saved.
        /// </summary>
        async void BtnFor_SignatureAbandon_Clicked(object sender, EventArgs Args)
        {
            // DisplayAlert returns true when "YES", the accept button, is tapped.
            if (await DisplayAlert("Please confirm you wish to Abandon this information", "\n Please Confirm", "YES", "NO"))
            {
                // Only the pad that is currently shown has its name and comment entries cleared
                // and hidden, along with the pad itself.
                if (padView1.IsVisible)
                {
                    EntryFor_padView1_Comment.Text = "";
                    EntryFor_padView1_Comment.IsVisible = false;

                    EntryFor_padView1.Text = "";
                    EntryFor_padView1.IsVisible = false;

                    padView1.IsVisible = false;
                }
                if (padView2.IsVisible)
                {
                    EntryFor_padView2_Comment.Text = "";
                    EntryFor_padView2_Comment.IsVisible = false;

                    EntryFor_padView2.Text = "";
                    EntryFor_padView2.IsVisible = false;

                    padView2.IsVisible = false;
                }
                SPnlFor_SignaturePad.IsVisible = false;
                LblFor_SignaturePadTitle.Text = "";
                listViewFor_Slevel1.IsVisible = true;
                // Connection state decides which button comes back: Upload when online, Continue
                // when offline.
                if (App.IsConnected)
                {
                    BtnFor_Upload.IsVisible = true;
                }
                else
                {
                    BtnFor_Continue.IsVisible = true;
                }




            }
        }
        /// <summary>
        /// Saves the pad that is on screen into the in-progress saved audit and then decides what
        /// comes next. If signature 1 is required and missing, it saves pad 1 and either switches
        /// to pad 2 or starts the upload timers. Otherwise, if signature 2 is required and missing,
        /// it saves pad 2 and starts the timers. If neither is pending, it starts the timers
        /// directly. Nothing happens when no status "I" saved audit matches.
        /// </summary>
        async void BtnFor_SignatureSave_Clicked(object sender, EventArgs Args)
        {
            using (var ctx = new LocalDB())
            {
                // luser is stored on the page, and its Name becomes the first part of each
                // signature file name.
                luser = ctx.GetUser();
                // The next query reads Check_CurrentAudit.OriginNpk, so an audit whose OriginNpk
                // equals NavParams.AuditNpk must exist in the list.
                var Check_CurrentAudit = ctx.GetAllAuditList().Where(p => p.OriginNpk == NavParams.AuditNpk).FirstOrDefault();
                // Only saved audits with status "I" are considered here, while Continue also
                // accepts status "N".
                var CurrentAudit = ctx.GetAllLSaved_Audits().Where(p => p.Status == "I" && p.Audit_Npk == Check_CurrentAudit.OriginNpk).FirstOrDefault();
                if (CurrentAudit != null)
                {
                  
                    // An empty Signature1 file name is what marks the first signature as still to
                    // be captured.
                    if (Check_CurrentAudit.LSIG1_ON && string.IsNullOrWhiteSpace(CurrentAudit.Signature1))
                    {
                        // An empty pad returns early and saves nothing. The pad stays on screen so
                        // the user can draw and tap Save again.
                        if (padView1.Points.Count() > 0)
                        {
                            // The pad image is requested as Jpeg when the platform name starts
                            // with "iOS" and as Png otherwise. The stream is then base64-encoded
                            // by ReadFully.
                            CurrentAudit.Signature1Base64 = await ReadFully(await padView1.GetImageStreamAsync((Device.RuntimePlatform.StartsWith("iOS") ? SignatureImageFormat.Jpeg : SignatureImageFormat.Png), true, true));
                            // With luser.Name "user" and OriginNpk 42, the name is "user42-Sig1-"
                            // followed by a yyyy-MM-dd-HH-mm-ss-fff timestamp. The extension is
                            // ".png" when the platform name starts with "Windows" and ".jpg"
                            // otherwise.
                            CurrentAudit.Signature1 = string.Format("{0}.{1}", luser.Name + Check_CurrentAudit.OriginNpk.ToString()+ "-Sig1-"+ DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff"), (Device.RuntimePlatform.StartsWith("Windows") ? "png" : "jpg"));
                            // Blank or whitespace-only name and comment entries are stored as
                            // empty strings instead of their raw text.
                            CurrentAudit.Signature1_Name = (!string.IsNullOrWhiteSpace(EntryFor_padView1.Text) ? EntryFor_padView1.Text : "");
                            CurrentAudit.Signature1_Comments = (!string.IsNullOrWhiteSpace(EntryFor_padView1_Comment.Text) ? EntryFor_padView1_Comment.Text : "");
                            // Signature 1 is written before the second pad is shown. If the flow
                            // stops here, a later Continue or Save finds Signature1 filled and
                            // goes straight to the second-signature branch.
                            ctx.UpdateSavedAudit(CurrentAudit);
                        }
                        else { return; }
                        // Signature 2 is also required and missing, so the page swaps pad 1's
                        // controls for pad 2's and stays on the signature panel.
                        if (Check_CurrentAudit.LSIG2_ON && string.IsNullOrWhiteSpace(CurrentAudit.Signature2))
                        {
                            EntryFor_padView1_Comment.IsVisible = false;
                            EntryFor_padView2_Comment.IsVisible = true;

                            EntryFor_padView1.IsVisible = false;
                            EntryFor_padView2.IsVisible = true;

                            SPnlFor_SignaturePad.IsVisible = true;
                            padView1.IsVisible = false;
                            padView2.IsVisible = true;
                            listViewFor_Slevel1.IsVisible = false;
                            // CSIG2_CAPTION must be non-null, because TrimEnd is called on it
                            // directly.
                            LblFor_SignaturePadTitle.Text = Check_CurrentAudit.CSIG2_CAPTION.TrimEnd();
                            // Save is hidden until text is typed into EntryFor_padView2, whose
                            // TextChanged handler shows it again.
                            BtnFor_SignatureSave.IsVisible = false;
                        }
                        else
                        {
                            SPnlFor_SignaturePad.IsVisible = false;
                            padView1.IsVisible = false;
                            padView2.IsVisible = false;

                            // UploadLater is set to true by BtnFor_Continue_Clicked. So the
                            // upload-now timer runs only when the device is online and Continue
                            // has not been used on this page. Each timer starts after 1 ms, after
                            // this handler has returned.
                            if (App.IsConnected && !UploadLater)
                            {
                                Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTick);
                            }
                            else
                            {
                                Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTickForUploadLater);
                            }
                        }
                    }
                    else if (Check_CurrentAudit.LSIG2_ON && string.IsNullOrWhiteSpace(CurrentAudit.Signature2))
                    {
                        // As with pad 1, an empty pad returns without saving and leaves the panel
                        // open.
                        if (padView2.Points.Count() > 0)
                        {
                            CurrentAudit.Signature2Base64 = await ReadFully(await padView2.GetImageStreamAsync((Device.RuntimePlatform.StartsWith("iOS") ? SignatureImageFormat.Jpeg : SignatureImageFormat.Png), true, true));
                            // Same naming rule as signature 1, with "-Sig2-" in place of "-Sig1-".
                            CurrentAudit.Signature2 = string.Format("{0}.{1}", luser.Name + Check_CurrentAudit.OriginNpk.ToString()+"-Sig2-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff"), (Device.RuntimePlatform.StartsWith("Windows") ? "png" : "jpg"));
                            CurrentAudit.Signature2_Name = (!string.IsNullOrWhiteSpace(EntryFor_padView2.Text) ? EntryFor_padView2.Text : "");
                            CurrentAudit.Signature2_Comments = (!string.IsNullOrWhiteSpace(EntryFor_padView2_Comment.Text) ? EntryFor_padView2_Comment.Text : "");
                            ctx.UpdateSavedAudit(CurrentAudit);


                        }
                        else { return; }
                        {
                            // This block runs only after pad 2 had strokes and was saved, because
                            // the empty case has already returned.
                            SPnlFor_SignaturePad.IsVisible = false;
                            padView1.IsVisible = false;
                            padView2.IsVisible = false;

                            if (App.IsConnected && !UploadLater)
                            {
                                Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTick);
                            }
                            else
                            {
                                Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTickForUploadLater);
                            }
                        }

                    }
                    else
                    {
                        // Neither signature is pending, so the signature panel closes without
                        // saving anything.
                        SPnlFor_SignaturePad.IsVisible = false;
                        padView1.IsVisible = false;
                        padView2.IsVisible = false;
                        // Unlike the two branches above, this choice checks only App.IsConnected
                        // and not UploadLater.
                        if (App.IsConnected)
                        {
                            Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTick);
                        }
                        else
                        {
                            Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTickForUploadLater);
                        }
                    }



                }
            }
        }
        /// <summary>
        /// Shows the Save button only while the signer-name entry for pad 1 has text. Typing one
        /// character shows it, and clearing the entry hides it again.
        /// </summary>
        void EntryFor_padView1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EntryFor_padView1.Text.Length > 0)
            {
                BtnFor_SignatureSave.IsVisible = true;

            }
            else
            {
                BtnFor_SignatureSave.IsVisible = false;
            }
        }
        /// <summary>
        /// Same rule as the pad 1 handler, driven by the signer-name entry for pad 2.
        /// </summary>
        void EntryFor_padView2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EntryFor_padView2.Text.Length > 0)
            {
                BtnFor_SignatureSave.IsVisible = true;

            }
            else
            {
                BtnFor_SignatureSave.IsVisible = false;
            }
        }
        /// <summary>
        /// Decodes the base64 image and posts it as multipart form data. The form field is "image"
        /// and the file name is _ImgName with ".jpg" appended. The request goes to
        /// App.WebServiceUrl followed by "/Post". Returns "Success" or "Fail".
        /// </summary>
        public async Task<string> UploadSignature(string _ImgBase64, string _ImgName)
        {
            string Status = "";
            try
            {
                // Convert.FromBase64String throws FormatException on malformed input. The catch
                // block below turns that into an alert and a "Fail" result.
                byte[] bczBytes = Convert.FromBase64String(_ImgBase64);
                Stream Mystream = new MemoryStream(bczBytes);
                var content = new MultipartFormDataContent();
                content.Add(new StreamContent(Mystream), "image", _ImgName + ".jpg");

                using (var httpClient = new HttpClient())
                {
                    var response = await httpClient.PostAsync(App.WebServiceUrl + "/Post", content);
                    // The HttpStatusCode enum name is "OK" only for status 200. Any other code,
                    // including other 2xx codes such as 201 "Created", yields "Fail".
                    if (response.StatusCode.ToString() == "OK")
                    {
                        Status = "Success";
                    }
                    else { Status = "Fail"; }
                }
                // These disposals run only when the post returned a response without throwing.
                Mystream.Dispose();
                bczBytes = null;
                Mystream = null;
                content.Dispose();
                content = null;

            }
            catch (Exception ex)
            {
                // Every exception, from decoding or from the network call, is shown to the user
                // with its message before the method returns "Fail".
                await DisplayAlert("Signature upload has fail", "Error detail is :" + ex.Message.ToString(), "OK");
                Status = "Fail";
            }
            return Status;
        }
        /// <summary>
        /// Acts only on _Title. "OpenAuditNote" and "CloseAuditNote" run the audit note animation
        /// in either direction. Either photo title refreshes the audit photo preview. Any other
        /// title does nothing.
        /// </summary>
        async Task Messager(string _Title, string _Color, int _Interval)

        {
            switch (_Title)
            {
                case "OpenAuditNote":
                    {
                        await AuditNoteAnimation(true);
                        break;
                    }
                case "CloseAuditNote":
                    {
                        await AuditNoteAnimation(false);
                        break;
                    }
                case "ReTakeAuditPhoto":
                case "PickAuditPhoto":
                    // This if has no braces and governs only the inner switch. The break that
                    // follows ends the outer case whether or not a photo source is set.
                    if (!string.IsNullOrWhiteSpace(this.PageVm.AuditPhotoSource))
                        switch (Device.RuntimePlatform)
                        {
                            // On iOS the image loads through a stream factory, so FileHelper opens
                            // a new stream each time the image source is loaded. The code assumes
                            // the first child of GFor_DisplayAuditPhoto is a Frame whose Content
                            // is an Image.
                            case Device.iOS:
                                (((GFor_DisplayAuditPhoto.Children[0] as Frame).Content as Image)).Source =
                                     ImageSource.FromStream(() => { return new QuaveVan.Common.FileHelper().GetStream(this.PageVm.AuditPhotoSource); });

                                break;
                            case Device.Android:
                            // Android, "Windows" and UWP load the same path directly as a file
                            // source. Any other platform leaves the preview unchanged.
                            case "Windows":
                            case Device.UWP:
                                (((GFor_DisplayAuditPhoto.Children[0] as Frame).Content as Image)).Source =
                                     ImageSource.FromFile(this.PageVm.AuditPhotoSource);
                                break;
                        }
                    break;

                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Closes the answer dialog and restores the summary layout. It clears the answer and note
        /// entries, resets the answer colours and drops the current selection, so the same row can
        /// be picked again. Upload reappears only when the app is connected.
        /// </summary>
        public void BtnFor_CustomDialog_Abandon_Clicked(object sender, EventArgs e)
        {
            BtnFor_Upload.IsVisible = App.IsConnected;
            FrmFor_AppBar.IsVisible = true;
            BtnFor_Continue.IsVisible = true;
            BtnFor_AuditNoteAndPhoto.IsVisible = true;
            SPanelFor_SelectedQuestion.IsVisible = false;
            SPanelFor_DateAndSubject.IsVisible = true;
            SPanelFor_PreparedBy.IsVisible = true;
            GridFor_HorizontalButtons.IsVisible = true;
            EntrFor_Answer.Text = "";
            listViewFor_Slevel1.IsVisible = true;
            CustomDialog.IsVisible = false;
            GridFor_Buttons.IsVisible = false;
            SPanelFor_CNote.IsVisible = false;
            EntryFor_CNote.Text = "";
            LookupBackgroundColor_Default();
            SelectedObj = null;
            listViewFor_Slevel1.SelectedItem = null;
        }
        /// <summary>
        /// The SurveyLevel of the dialog's binding context picks the level 2 or level 3 updater,
        /// but the record passed to it is SelectedObj. Any other level only resets the colours.
        /// </summary>
        public async void BtnFor_Modify_Clicked(object sender, EventArgs e)
        {
            try
            {
                switch ((CustomDialog.BindingContext as SSurvey_LevelMerged).SurveyLevel)
                {
                    case 2:
                        // The updater may already have replaced Application.Current.MainPage by
                        // the time this await returns. The following resets then act on a page
                        // that is no longer shown.
                        await UpdateLSurvey_Level2(SelectedObj, App.Color001);
                        SelectedObj = null;
                        listViewFor_Slevel1.SelectedItem = null;
                        break;
                    case 3:
                        await UpdateLSurvey_Level3(SelectedObj, App.Color001);
                        SelectedObj = null;
                        listViewFor_Slevel1.SelectedItem = null;
                        break;
                }
                LookupBackgroundColor_Default();
            }
            catch (Exception ex1)
            {
                await DisplayAlert("Detail of error:", ex1.Message, "Ok");

            }
        }
        /// <summary>
        /// Records a Modify entry for a level 2 answer and navigates away. Only the tier field
        /// matching NavParams.LocationLevel (1, 2 or 3) is filled; any other value leaves all three
        /// unset. Level 3 keys are zeroed, and both SLevel2_Npk and SLA2_Npk take the row's
        /// OriginNPK.
        /// </summary>
        public async Task UpdateLSurvey_Level2(SSurvey_LevelMerged _SL2, string _Color)
        {
            try
            {
                Modify _Modify = new Modify();
                switch (NavParams.LocationLevel)
                       {
                           case 1:
                               _Modify.AppTier001_Npk = NavParams.Ltier01;
                               break;
                           case 2:
                               _Modify.AppTier002_Npk = NavParams.Ltier02;
                               break;
                           case 3:
                               _Modify.AppTier003_Npk = NavParams.Ltier03;
                               break;
                       }
                _Modify.Audit_Npk = _SL2.AuditNpk;
                _Modify.SLevel1_Npk = _SL2.NLINK;
                _Modify.SLevel2_Npk = _SL2.OriginNPK;
                _Modify.SLA2_Npk = _SL2.OriginNPK;
                _Modify.SLA3_Npk = 0;
                _Modify.SLevel3_Npk = 0;
                _Modify.nToken = NavParams.NToken;
                _Modify.SurveyLevel = 2;

                // NavParams is updated before the save and before either navigation, so both
                // target pages see the chosen level, key, answer and colour.
                NavParams.SLvl = 2;
                NavParams.SLNpk = _SL2.OriginNPK;

                NavParams.ChoosenAnswer = _SL2.CAnswer;
                NavParams.ChoosenAnswerColor = _SL2.CChoosenColor;
                using (var ctx = new LocalDB())
                {
                    ctx.AddModify(_Modify);
                }
                // Rows without FlagForRed go back to the survey level page through a delayed
                // switch. Red-flagged rows open an ActionPage at once, with the arguments passed
                // as written.
                if (!_SL2.FlagForRed)
                {
                    await NavTo_SurveyLevels();
                }
                else
                {
                    Application.Current.MainPage = new ActionPage("Summery Page", "");
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Detail of error:", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Waits 100 ms and then swaps MainPage. The continuation runs off the UI thread, so the
        /// swap is posted to the main thread. The returned task completes once the swap is queued,
        /// not once the new page is shown.
        /// </summary>
        async Task NavTo_SurveyLevels()
        {
            await Task.Delay(100).ContinueWith(task =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Application.Current.MainPage = new SurveyLevel1(false);
                });
            });
        }
        /// <summary>
        /// Same structure as the level 2 updater, with the keys shifted one level down. SLevel1_Npk
        /// and SLA2_Npk are zero, SLevel2_Npk comes from NLINK, and both SLevel3_Npk and SLA3_Npk
        /// take the row's OriginNPK.
        /// </summary>
        public async Task UpdateLSurvey_Level3(SSurvey_LevelMerged _SL3, String _Color)
        {
            try
            {
                Modify _Modify = new Modify();
                switch (NavParams.LocationLevel)
                       {
                           case 1:
                               _Modify.AppTier001_Npk = NavParams.Ltier01;
                               break;
                           case 2:
                               _Modify.AppTier002_Npk = NavParams.Ltier02;
                               break;
                           case 3:
                               _Modify.AppTier003_Npk = NavParams.Ltier03;
                               break;
                       }
                _Modify.Audit_Npk = _SL3.AuditNpk;
                _Modify.SLevel1_Npk = 0;
                _Modify.SLevel2_Npk = _SL3.NLINK;
                _Modify.SLevel3_Npk = _SL3.OriginNPK;
                _Modify.SLA2_Npk = 0;
                _Modify.SLA3_Npk = _SL3.OriginNPK;

                _Modify.nToken = NavParams.NToken;
                _Modify.SurveyLevel = 3;



                // The Modify record is saved on both paths. NavParams is updated only on the
                // red-flag path before ActionPage opens. The other path leaves NavParams as it was
                // when it navigates.
                if (!_SL3.FlagForRed)
                {
                    using (var ctx = new LocalDB())
                    {
                        ctx.AddModify(_Modify);
                    }
                    await NavTo_SurveyLevels();

                }
                else
                {
                    using (var ctx = new LocalDB())
                    {
                        ctx.AddModify(_Modify);
                    }
                    NavParams.SLvl = 3;
                    NavParams.SLNpk = _SL3.OriginNPK;
                    NavParams.ChoosenAnswer = _SL3.CAnswer;
                    NavParams.ChoosenAnswerColor = _SL3.CChoosenColor;

                    Application.Current.MainPage = new ActionPage("Summery Page", "");

                }
          
            }
            catch (Exception ex)
            {
                await DisplayAlert("Detail of error:", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Handles a tap on a summary row. It clears the list's selection, resets the note editors,
        /// restores the row's answer colour and photos when the row is red-flagged, and defers
        /// opening the dialog to a timer.
        /// </summary>
        private async void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again with a null item, and
            // this check ends that second call.
            if (e.SelectedItem == null)
                return;
            if (e.SelectedItem != null)
                ((ListView)sender).SelectedItem = null;

            ((ListView)sender).ScrollTo(e.SelectedItem, ScrollToPosition.Start, true);
            // The note editors are emptied and hidden so the notes of the previously picked row do
            // not carry over. MethodForSelectedPhotoReSet refills them for red-flagged rows.
            Editor1.Text = "";
            Editor2.Text = "";
            Editor3.Text = "";
            EditorFor_NextPage.Text = "";
            EditorFor_Img1Note.Text = "";
            EditorFor_Img2Note.Text = "";
            EditorFor_Img3Note.Text = "";
            EditorFor_Img1Note.IsVisible = false;
            EditorFor_Img2Note.IsVisible = false;
            EditorFor_Img3Note.IsVisible = false;
            EditorFor_NextPage.IsVisible = false;
            PageVm.IsPhotoNoteVisible = false;
           
            // Every row in the list must be an SSurvey_LevelMerged. A null result here would make
            // the SurveyLevel read below throw.
            SelectedObj = (e.SelectedItem as SSurvey_LevelMerged);
            LookupBackgroundColor_Default();
            // Only levels 2 and 3 are handled. For any other level SelectedObj is still set, but
            // no dialog is opened.
            switch (SelectedObj.SurveyLevel)
            {
                case 2:
                    {
                        // Photo and answer state is rebuilt only for red-flagged rows whose CPhoto
                        // is not the literal "Empty". All three image slots are cleared and their
                        // buttons shown before the saved photos are put back.
                        if (SelectedObj.FlagForRed == true && SelectedObj.CPhoto != "Empty")
                        {

                            Img1.Source = null;
                            Img2.Source = null;
                            Img3.Source = null;





                            Img1.IsVisible = false;
                            Img2.IsVisible = false;
                            Img3.IsVisible = false;
                            Btn1.Opacity = 1;
                            Btn2.Opacity = 1;
                            Btn3.Opacity = 1;
                            Btn1.IsVisible = true;
                            Btn2.IsVisible = true;
                            Btn3.IsVisible = true;
                            NavParams.ChoosenAnswer = "";
                            // An empty CPhoto skips the photo restore, leaving the three buttons
                            // visible.
                            if (SelectedObj.CPhoto != "")
                            {
                                MethodForSelectedPhotoReSet(SelectedObj.CPhoto);
                            }

                            // For level 2 rows a null answer becomes an empty string. The level 3
                            // branch does not do this.
                            if (SelectedObj.CAnswer == null)
                            {
                                SelectedObj.CAnswer = "";
                            }

                            NavParams.ChoosenAnswer = SelectedObj.CAnswer;
                            // The highlight is applied only when the answer is non-blank and the
                            // first lookup panel is visible. For example, answer "3" paints
                            // GridFor_Level2_P3 with App.Color003 and the other nine grids white.
                            // Any value outside "1" to "10" keeps the colours that
                            // LookupBackgroundColor_Default set.
                            if (!string.IsNullOrWhiteSpace(NavParams.ChoosenAnswer) && SPanelFor_LookupEntry1.IsVisible)
                            {
                                var chooseAnswer = NavParams.ChoosenAnswer;
                                switch (chooseAnswer)
                                {
                                    case "1":
                                        GridFor_Level2_P1.BackgroundColor = Color.FromHex(App.Color001);
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "2":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.FromHex(App.Color002);
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "3":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.FromHex(App.Color003);
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "4":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.FromHex(App.Color004);
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "5":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.FromHex(App.Color005);
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "6":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.FromHex(App.Color006);
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "7":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.FromHex(App.Color007);
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "8":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.FromHex(App.Color008);
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "9":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.FromHex(App.Color009);
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "10":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.FromHex(App.Color010);
                                        break;

                                }
                            }
                        }
                        // These assignments run for every level 2 row, red-flagged or not, and
                        // overwrite the empty answer set inside the red-flag block.
                        SelectedObjL2 = SelectedObj;
                        NavParams.ChoosenAnswer = SelectedObj.CAnswer;
                        NavParams.ChoosenAnswerColor = SelectedObj.CChoosenColor;

                        // The dialog is opened from a 1 ms timer, so it runs on a later pass of
                        // the UI loop after this handler has returned.
                        Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTickForSelection);
                        break;
                    }
                // Mirrors the level 2 branch, including the shared GridFor_Level2_P grids. It
                // stores the row in SelectedObjL3 and does not turn a null CAnswer into an empty
                // string.
                case 3:

                    {

                        if (SelectedObj.FlagForRed == true && SelectedObj.CPhoto != "Empty")
                        {

                            Img1.Source = null;
                            Img2.Source = null;
                            Img3.Source = null;

                            Img1.IsVisible = false;
                            Img2.IsVisible = false;
                            Img3.IsVisible = false;
                            Btn1.Opacity = 1;
                            Btn2.Opacity = 1;
                            Btn3.Opacity = 1;
                            Btn1.IsVisible = true;
                            Btn2.IsVisible = true;
                            Btn3.IsVisible = true;
                            NavParams.ChoosenAnswer = "";
                            if (SelectedObj.CPhoto != "")
                            {
                                MethodForSelectedPhotoReSet(SelectedObj.CPhoto);
                            }


                            // A null CAnswer reaches NavParams unchanged here, and
                            // string.IsNullOrWhiteSpace then skips the colour switch.
                            NavParams.ChoosenAnswer = SelectedObj.CAnswer;
                            if (!string.IsNullOrWhiteSpace(NavParams.ChoosenAnswer) && SPanelFor_LookupEntry1.IsVisible)
                            {
                                var chooseAnswer = NavParams.ChoosenAnswer;
                                switch (chooseAnswer)
                                {
                                    case "1":
                                        GridFor_Level2_P1.BackgroundColor = Color.FromHex(App.Color001);
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "2":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.FromHex(App.Color002);
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "3":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.FromHex(App.Color003);
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "4":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.FromHex(App.Color004);
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "5":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.FromHex(App.Color005);
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "6":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.FromHex(App.Color006);
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "7":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.FromHex(App.Color007);
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "8":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.FromHex(App.Color008);
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "9":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.FromHex(App.Color009);
                                        GridFor_Level2_P10.BackgroundColor = Color.White;
                                        break;
                                    case "10":
                                        GridFor_Level2_P1.BackgroundColor = Color.White;
                                        GridFor_Level2_P2.BackgroundColor = Color.White;
                                        GridFor_Level2_P3.BackgroundColor = Color.White;
                                        GridFor_Level2_P4.BackgroundColor = Color.White;
                                        GridFor_Level2_P5.BackgroundColor = Color.White;
                                        GridFor_Level2_P6.BackgroundColor = Color.White;
                                        GridFor_Level2_P7.BackgroundColor = Color.White;
                                        GridFor_Level2_P8.BackgroundColor = Color.White;
                                        GridFor_Level2_P9.BackgroundColor = Color.White;
                                        GridFor_Level2_P10.BackgroundColor = Color.FromHex(App.Color010);
                                        break;

                                }
                            }




                        }
                        // As in level 2, the answer and colour are copied to NavParams for every
                        // level 3 row before the dialog timer starts.
                        SelectedObjL3 = SelectedObj;
                        NavParams.ChoosenAnswer = SelectedObj.CAnswer;
                        NavParams.ChoosenAnswerColor = SelectedObj.CChoosenColor;
                        Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTickForSelection);
                        break;
                    }
            }
        }
        /// <summary>
        /// Timer callback started by OnSelection: opens the answer dialog for the picked row once
        /// the selection handler has returned, and runs only once.
        /// </summary>
        bool OnTimerTickForSelection()
        {
            // The event args are built here from SelectedObj instead of coming from the list, with
            // -1 as the item index.
            SummaryListView_ItemTapped(listViewFor_Slevel1, new SelectedItemChangedEventArgs(SelectedObj, -1));
            return false;
        }
        /// <summary>
        /// Fills the three photo-note editors and image slots from the row's pipe-separated
        /// PhotoNotes and CPhoto strings. Each entry starts with a 5-character slot tag, "{-1-}",
        /// "{-2-}" or "{-3-}", and the rest is the note text or the file path. For example,
        /// "{-1-}a.jpg|{-3-}c.jpg" shows Img1 and Img3, hides Btn1 and Btn3, and leaves Btn2
        /// visible. Entries without a tag are ignored.
        /// </summary>
        void MethodForSelectedPhotoReSet(string cPhoto)
        {
            if (!string.IsNullOrWhiteSpace(SelectedObj.PhotoNotes))
            {
                // The escaped pattern splits on a literal "|" character. Substring(5) then drops
                // the slot tag from each entry.
                foreach (var mergedPhotoNote in Regex.Split(SelectedObj.PhotoNotes, @"\|"))
                {
                    if (mergedPhotoNote.StartsWith("{-1-}"))
                    {
                        EditorFor_Img1Note.Text = mergedPhotoNote.Substring(5);
                    }
                    else if (mergedPhotoNote.StartsWith("{-2-}"))
                    {
                        EditorFor_Img2Note.Text = mergedPhotoNote.Substring(5);
                    }
                    else if (mergedPhotoNote.StartsWith("{-3-}"))
                    {
                        EditorFor_Img3Note.Text = mergedPhotoNote.Substring(5);
                    }
                }
            }
            // The photo list is read from SelectedObj.CPhoto, so SelectedObj must already be set
            // by OnSelection.
            var PhotosMerged = Regex.Split(SelectedObj.CPhoto, @"\|");

            for (var i = 0; i < PhotosMerged.Length; i++)
            {
                // The entry is copied into a variable declared inside the loop. Each image-source
                // lambda below therefore captures its own path and not a value shared across
                // iterations.
                String PhotoInMergedString = PhotosMerged[i];
                if (PhotoInMergedString.StartsWith("{-1-}"))
                {
                    // The slot is shown and its button hidden even when the file is missing on iOS
                    // or Android. In that case the image keeps the null source set by OnSelection.
                    Img1.IsVisible = true;
                    var s = Device.RuntimePlatform;
                    switch (s)
                    {
                        case Device.iOS:
                        case Device.Android:
                            using (FileHelper Fio = new FileHelper())
                            {
                                if (Fio.Exists(PhotoInMergedString.Substring(5)))
                                {
                                    // The stream factory is called when the image loads, and it
                                    // opens a new FileHelper stream each time.
                                    Img1.Source = ImageSource.FromStream(() => { return new FileHelper().GetStream(PhotoInMergedString.Substring(5)); });
                                }
                            }


                            break;
                        case "Windows":
                        case Device.UWP:
                            // On "Windows" and UWP the path string becomes the source through
                            // ImageSource's implicit string conversion. The assignment is posted
                            // to the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Img1.Source = PhotoInMergedString.Substring(5);
                            });
                            break;
                    }

                    Btn1.IsVisible = false;
                }
                // The three slot checks are independent ifs, so an entry is tested against every
                // tag. Only the tag it starts with matches.
                if (PhotoInMergedString.StartsWith("{-2-}"))
                {
                    Img2.IsVisible = true;
                    var s = Device.RuntimePlatform;
                    switch (s)
                    {
                        case Device.iOS:
                        case Device.Android:
                            using (FileHelper Fio = new FileHelper())
                            {
                                if (Fio.Exists(PhotoInMergedString.Substring(5)))
                                {
                                    Img2.Source = ImageSource.FromStream(() => { return new FileHelper().GetStream(PhotoInMergedString.Substring(5)); });
                                }
                            }
                            break;
                        case "Windows":
                        case Device.UWP:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Img2.Source = PhotoInMergedString.Substring(5);
                            });
                            break;
                    }

                    Btn2.IsVisible = false;

                }
                if (PhotoInMergedString.StartsWith("{-3-}"))
                {
                    Img3.IsVisible = true;
                    var s = Device.RuntimePlatform;
                    switch (s)
                    {
                        case Device.iOS:
                        case Device.Android:
                            using (FileHelper Fio = new FileHelper())
                            {
                                if (Fio.Exists(PhotoInMergedString.Substring(5)))
                                {
                                    Img3.Source = ImageSource.FromStream(() => { return new FileHelper().GetStream(PhotoInMergedString.Substring(5)); });
                                }
                            }
                            break;
                        case "Windows":
                        case Device.UWP:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Img3.Source = PhotoInMergedString.Substring(5);
                            });
                            break;
                    }

                    Btn3.IsVisible = false;

                }
            }

        }
        /// <summary>
        /// Hides all ten lookup answer panels.
        /// </summary>
        void HideAswerButtons()
        {
            SPanelFor_LookupEntry1.IsVisible = false;
            SPanelFor_LookupEntry2.IsVisible = false;
            SPanelFor_LookupEntry3.IsVisible = false;
            SPanelFor_LookupEntry4.IsVisible = false;
            SPanelFor_LookupEntry5.IsVisible = false;
            SPanelFor_LookupEntry6.IsVisible = false;
            SPanelFor_LookupEntry7.IsVisible = false;
            SPanelFor_LookupEntry8.IsVisible = false;
            SPanelFor_LookupEntry9.IsVisible = false;
            SPanelFor_LookupEntry10.IsVisible = false;
        }
        /// <summary>
        /// Sets UploadLater to true, so any later signature save on this page takes the
        /// upload-later timer path. In free mode it calls MethodFor_Abandon and stops. Otherwise it
        /// opens pad 1 or pad 2 for the first missing required signature, or starts the
        /// upload-later timer when none is missing.
        /// </summary>
        private void BtnFor_Continue_Clicked(object sender, EventArgs Args)
        {
            UploadLater = true;
            using (var ctx = new LocalDB())
            {
                if (App.IsFreeMode)
                {
                    MethodFor_Abandon();
                    return;
                };
                // Check_CurrentAudit must be non-null for NavParams.AuditNpk, because its
                // OriginNpk is read on the next line.
                var Check_CurrentAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk) ;
                // Picks the first saved audit of this audit that is in progress or has status
                // "N".
                var CurrentAudit = ctx.GetAllLSaved_Audits().Where(p=>(p.Status=="I" || p.Status=="N") && p.Audit_Npk == Check_CurrentAudit.OriginNpk).FirstOrDefault();
                // When no saved audit matches, nothing on screen changes, but UploadLater stays
                // true.
                if (CurrentAudit != null)
                {
                    // The panel is hidden first and shown again only by the two signature branches
                    // below.
                    SPnlFor_SignaturePad.IsVisible = false;
                    if (Check_CurrentAudit.LSIG1_ON && string.IsNullOrWhiteSpace(CurrentAudit.Signature1))
                    {
                       
                            padView1.IsVisible = true;
                            EntryFor_padView1.IsVisible = true;
                            EntryFor_padView1_Comment.IsVisible = true;

                            EntryFor_padView2_Comment.IsVisible = false;
                            EntryFor_padView2.IsVisible = false;
                            padView2.IsVisible = false;
                            // CSIG1_CAPTION must be non-null, because Trim is called on it
                            // directly.
                            LblFor_SignaturePadTitle.Text = Check_CurrentAudit.CSIG1_CAPTION.Trim();



                            SPnlFor_SignaturePad.IsVisible = true;
                            // Upload is hidden while a signature is being captured, and Continue
                            // stays visible. The Save button is not set here; the name entry's
                            // TextChanged handler controls it.
                            BtnFor_Upload.IsVisible = false;
                            BtnFor_Continue.IsVisible = true;
                            listViewFor_Slevel1.IsVisible = false;
                        



                    }
                    else if (Check_CurrentAudit.LSIG2_ON && string.IsNullOrWhiteSpace(CurrentAudit.Signature2))
                    {
                        // Signature 1 is not required or is already saved, so the page opens pad 2
                        // and hides pad 1's controls.
                        padView2.IsVisible = true;
                        EntryFor_padView2.IsVisible = true;
                        EntryFor_padView2_Comment.IsVisible = true;
                        EntryFor_padView1_Comment.IsVisible = false;
                        EntryFor_padView1.IsVisible = false;
                        padView1.IsVisible = false;
                  

                        SPnlFor_SignaturePad.IsVisible = true;

                        LblFor_SignaturePadTitle.Text = Check_CurrentAudit.CSIG2_CAPTION.Trim();

                        BtnFor_Upload.IsVisible = false;
                        BtnFor_Continue.IsVisible = true;
                        listViewFor_Slevel1.IsVisible = false;
                    }
                    else
                    {
                        // All required signatures are present, so the upload-later callback starts
                        // after 1 ms whether or not the device is connected.
                        Device.StartTimer(TimeSpan.FromMilliseconds(1), OnTimerTickForUploadLater);
                    }
                }
            }
        }
    }
}
