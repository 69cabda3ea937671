/*
 * Validates the hazard form, saves it, and then either leaves it for later transfer or uploads
 * every pending local record straight away. The form is checked and SaveUpload runs first. Then
 * App.IsConnected and the user's Now/Later answer decide whether the upload runs. The upload reads
 * records with Status "N" from LocalDB. For each record it sends the referenced photos through
 * UploadImage, rewrites the photo fields to server names, and posts the record with
 * ServicesManager.PostFor_HazardHunter; a successful post is marked "S". A shared progress dialog
 * (GridFor_DialogWindow and its labels) is shown during the upload and cleared on completion, on a
 * photo failure and in the catch block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuaveVan.ViewModel;
using QuaveVan.Common;
using SignaturePad.Forms;
using QuaveVan.LocalModel;

namespace QuaveVan.View
{
    public partial class HazardHunter : ContentPage
    {
        /// <summary>
        /// Click handler for the upload button; async void, so any exception must be handled
        /// inside, which the outer try/catch does by showing the message and hiding the progress
        /// dialog.
        /// </summary>
        async void BtnClick_Upload(object sender, EventArgs e)
        {
            try
            {
                // Required fields are checked in order Focus, Responsible, Priority, Note, and
                // only the first one still showing its default text (or an empty note) gets a red
                // border and the alert, so several gaps need several taps.
                if (BtnFor_Focus.Text == DefFocus)
                {
                    BtnFor_Focus.BorderColor = Color.Red;
                    await DisplayAlert("Required", "Focus, Reponsible, Priority and note is required Please complete", "Ok");
                }
                else if (BtnFor_Responsible.Text == DefResponsible)
                {
                    BtnFor_Responsible.BorderColor = Color.Red;
                    await DisplayAlert("Required", "Focus, Reponsible, Priority and note is required Please complete", "Ok");
                }
                else if (BtnFor_Priority.Text == DefPriority)
                {
                    BtnFor_Priority.BorderColor = Color.Red;
                    await DisplayAlert("Required", "Focus, Reponsible, Priority and note is required Please complete", "Ok");
                }
                else if (string.IsNullOrWhiteSpace(EntryFor_CNote.Text))
                {
                    FrameFor_Note.BorderColor = Color.Red;
                    await DisplayAlert("Required", "Focus, Reponsible, Priority and note is required Please complete", "Ok");
                }
                else
                {

                // SaveUpload runs before the connectivity check, so the form is handled the same
                // way whether the user transfers now, later or has no signal; the upload below
                // works only from what LocalDB returns.
                SaveUpload();
                    // With no connection the user can only acknowledge, and the form is cleared;
                    // the pending record stays for a later transfer.
                    if (App.IsConnected == false)
                    {
                        await DisplayAlert("NO WIFI/INTERNET SIGNAL", "Saving to transfer later as there is no signal", "Continue");
                        ClearForm();
                    }
                    else
                    {
                        // DisplayAlert with two buttons returns true for the first ("Now") and
                        // false for "Later"; only "Now" starts the upload loop.
                        bool answer = await DisplayAlert("", "Do you wish to transfer now or later?", "Now", "Later");
                        if (answer==true)
                        {

                            // The form is cleared before uploading, so the loop depends only on
                            // stored records and not on what is on screen.
                            ClearForm();
                            using (LocalDB objLocalDB = new LocalDB())
                            {
                                // The three pick-list grids are hidden so that they do not sit on
                                // top of the progress dialog.
                                GFor_FocusListView.IsVisible = false;
                                GFor_ResponsibleListView.IsVisible = false;
                                GFor_PriorityListView.IsVisible = false;

                                // The dialog is stretched to App.CurrentHight so it covers the
                                // page while the awaits below run.
                                GridFor_DialogWindow.IsVisible = true;
                                GridFor_DialogWindow.HeightRequest = App.CurrentHight;

                                LblFor_DiaogTitle.Text = "Uploading Please Wait!..";
                                LblFor_DiaogContent.Text = "Uploading Hazard Hunter this could take some minutes depending on the number of photos being uploaded";
                                Activityor_DialogWindow.IsRunning = true;

                                // Only records whose Status is "N" are sent, so a record already
                                // marked "S" by an earlier run is skipped. If the list is empty
                                // nothing below runs, and no summary alert is shown.
                                List<QuaveVan.Model.LHazardHunter> lstPre = objLocalDB.GetAllHazardHunter().Where(p => p.Status == "N").Select(p => p).ToList();
                                if (lstPre.Count() > 0)
                                {
                                    // These counters feed the summary alert; every record in
                                    // lstPre adds exactly one to either the success count or the
                                    // fail count, except when a photo failure returns early.
                                    int recCountSuccess = 0;
                                    int recCountFails = 0;
                                    // Holds the server names already uploaded in this run, each
                                    // wrapped in braces, e.g. "{m1.jpg}{m2.jpg}". A name is
                                    // uploaded once even if several records or entries refer to
                                    // it.
                                    string uploadedPhotos = "";
                                    foreach (QuaveVan.Model.LHazardHunter model in lstPre)
                                    {
                                        // Set only when a PrePostData image upload fails; it stops
                                        // the rewritten PrePostData from being saved and makes the
                                        // record count as failed without being posted.
                                        bool isUploadFail = false;
                                        // PrePostData is processed only when it holds at least one
                                        // "{-1-}" marker, meaning it still points at local image
                                        // files.
                                        if (model.PrePostData.IndexOf("{-1-}") > -1)
                                        {
                                            // PrePostData is a '~'-separated list of "path|data"
                                            // entries. The loop rebuilds the same list in preText,
                                            // with local image references replaced by server
                                            // names.
                                            string[] preArray = model.PrePostData.Split('~');
                                            string preText = "";
                                            foreach (string n in preArray)
                                            {
                                                // Empty pieces, such as one left by a trailing '~',
                                                // are dropped and not copied into preText.
                                                if (n != string.Empty)
                                                {
                                                    string imgd = "";
                                                    // Every non-empty entry must contain '|'. Without
                                                    // it, Split('|')[1] throws IndexOutOfRangeException,
                                                    // which the outer catch shows as an error alert.
                                                    string imgPath = n.Split('|')[0];
                                                    string imgData = n.Split('|')[1];
                                                    // Only data carrying both the "{-1-}" marker and a
                                                    // '[' is treated as a local image reference. Any
                                                    // other data is copied unchanged at the else branch.
                                                    if (imgData.IndexOf("{-1-}") > -1 && imgData.IndexOf("[") > -1)
                                                    {
                                                        // The local file path is the text before '['. For
                                                        // example, "{-1-}C:/a.jpg[m.jpg]#crack" gives
                                                        // "C:/a.jpg".
                                                        string imgDataURL = imgData.Split('[')[0].Replace("{-1-}", "");
                                                        string imgMarkUpURL = "";
                                                        string imgNoteText = "";

                                                        // With a '#' the data has the form
                                                        // "local[name]#note". From
                                                        // "{-1-}C:/a.jpg[m.jpg]#crack" the name is "m.jpg"
                                                        // (text between '[' and ']') and the note is "crack"
                                                        // (text after the first '#').
                                                        if (imgData.Split('[')[1].IndexOf("#") > -1)
                                                        {
                                                            imgMarkUpURL = imgData.Split('[')[1];
                                                            imgMarkUpURL = imgMarkUpURL.Split(']')[0];
                                                            imgNoteText = imgData.Split('#')[1];
                                                        }
                                                        else
                                                        {
                                                            // Without a note the form is "local[name]". The
                                                            // closing bracket is removed, so
                                                            // "{-1-}C:/a.jpg[m.jpg]" gives "m.jpg".
                                                            imgMarkUpURL = imgData.Split('[')[1].Replace("]", "");
                                                        }
                                                        // An image whose name is already in uploadedPhotos
                                                        // is not sent again. Its entry is still rewritten to
                                                        // the server name at the else branch below.
                                                        if (uploadedPhotos.IndexOf("{" + imgMarkUpURL + "}") == -1)
                                                        {
                                                            // The local file is streamed and sent under the
                                                            // server name. Only the exact string "Success"
                                                            // counts as a successful upload.
                                                            string uploadResult = await UploadImage(new FileHelper().GetStream(imgDataURL), imgMarkUpURL);
                                                            if (uploadResult == "Success")
                                                            {
                                                                imgd = imgMarkUpURL;
                                                                uploadedPhotos = uploadedPhotos + "{" + imgMarkUpURL + "}";
                                                                if (imgNoteText != string.Empty) { imgd = imgd + "[" + imgNoteText + "]"; }
                                                            }
                                                            else
                                                            {
                                                                // The break leaves the loop over PrePostData
                                                                // entries, so later images in this record are not
                                                                // attempted, and preText holds only the entries
                                                                // before the failure.
                                                                isUploadFail = true;
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A duplicate gets the same "name[note]" form as a
                                                            // fresh upload, so the rebuilt entry is the same
                                                            // either way; the example above gives
                                                            // "m.jpg[crack]".
                                                            imgd = imgMarkUpURL;
                                                            if (imgNoteText != string.Empty) { imgd = imgd + "[" + imgNoteText + "]"; }
                                                        }
                                                        imgMarkUpURL = null; imgNoteText = null;
                                                    }
                                                    else
                                                    {
                                                        // Entries that are not local image references keep
                                                        // their original data after the '|'.
                                                        imgd = imgData;
                                                    }
                                                    // A '~' goes in only between entries, so the rebuilt
                                                    // list has no leading or trailing separator.
                                                    if (preText != string.Empty)
                                                    {
                                                        preText = preText + "~";
                                                    }
                                                    preText = preText + imgPath + "|" + imgd;
                                                    imgPath = null;
                                                }
                                            }
                                            preArray = null;
                                            // PrePostData is replaced only when every image in it
                                            // uploaded; after a failure the record keeps its local
                                            // references for a later run.
                                            if (!isUploadFail) { model.PrePostData = preText; }
                                            preText = null;
                                        }
                                        // CPhoto is a '|'-separated list of up to three photos.
                                        // Each is tagged with a five-character slot prefix
                                        // "{-1-}", "{-2-}" or "{-3-}" followed by a local path.
                                        if (!string.IsNullOrWhiteSpace(model.CPhoto))
                                        {
                                            // Null or blank PhotoName and PhotoNotes become "" so
                                            // that the Regex.Split calls below get a string and
                                            // return a one-element array instead of throwing.
                                            model.PhotoName = (!string.IsNullOrWhiteSpace(model.PhotoName)) ? model.PhotoName : "";
                                            model.PhotoNotes = (!string.IsNullOrWhiteSpace(model.PhotoNotes)) ? model.PhotoNotes : "";
                                            // The pattern "\|" escapes the pipe so the split
                                            // happens on a literal '|' rather than on regex
                                            // alternation; PhotoName and PhotoNotes use the same
                                            // slot prefixes as CPhoto.
                                            string[] imgPathName = System.Text.RegularExpressions.Regex.Split(model.PhotoName, @"\|");
                                            string[] photoNoteItems = System.Text.RegularExpressions.Regex.Split(model.PhotoNotes, @"\|");
                                            string[] photos = System.Text.RegularExpressions.Regex.Split(model.CPhoto, @"\|");
                                            // Each photo is matched to its slot by prefix. The
                                            // three blocks below differ only in the prefix and in
                                            // which Photo_Base64For_Img field must be non-empty
                                            // before the upload is tried.
                                            foreach (string p in photos)
                                            {
                                                // Slot 1 is uploaded only when its base64 field is
                                                // set. A CPhoto entry without the matching field, or
                                                // a prefix of another slot, is skipped here.
                                                if (model.Photo_Base64For_Img1 != null && p.StartsWith("{-1-}") && model.Photo_Base64For_Img1 != "")
                                                {
                                                    // The loop body runs three passes, and each pass
                                                    // re-checks the file and calls UploadImage again; a
                                                    // failed pass ends the whole handler through the
                                                    // return below.
                                                    for (int r = 0; r < 3; r++)
                                                    {
                                                        using (QuaveVan.Common.FileHelper objFileHelper = new QuaveVan.Common.FileHelper())
                                                        {
                                                            // Substring(5) strips the five-character slot prefix
                                                            // to get the local path. If the file does not exist,
                                                            // the pass does nothing and the photo is not
                                                            // uploaded.
                                                            if (objFileHelper.Exists(p.Substring(5)))
                                                            {

                                                                // The iOS, Android, "Windows" and UWP branches all
                                                                // run the same upload. On any other RuntimePlatform
                                                                // value the default branch skips the upload, and the
                                                                // record is still posted.
                                                                switch (Device.RuntimePlatform)
                                                                {
                                                                    case Device.iOS:

                                                                        // The server name is the first PhotoName entry with
                                                                        // the same slot prefix, with the prefix removed. If
                                                                        // there is none, FirstOrDefault passes null as the
                                                                        // name.
                                                                        var res1 = await UploadImage(new FileHelper().GetStream(p.Substring(5)), imgPathName.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault());
                                                                        // A failed photo upload ends the whole handler at
                                                                        // once: the dialog is cleared, no summary alert is
                                                                        // shown, and this and any later records are neither
                                                                        // posted nor marked "S".
                                                                        if (res1 != "Success")
                                                                        { await DisplayAlert("Fail", "There is no signal. The record has been saved to transfer later ", "Continue"); this.GridFor_DialogWindow.IsVisible = false; LblFor_DiaogTitle.Text = ""; LblFor_DiaogContent.Text = ""; Activityor_DialogWindow.IsRunning = false;
                                                                            return;
                                                                        }
                                                                        break;

                                                                    case Device.Android:

                                                                        var res2 = await UploadImage(new FileHelper().GetStream(p.Substring(5)), imgPathName.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault());
                                                                        if (res2 != "Success")
                                                                        { await DisplayAlert("Fail", "There is no signal. The record has been saved to transfer later ", "Continue"); this.GridFor_DialogWindow.IsVisible = false; LblFor_DiaogTitle.Text = ""; LblFor_DiaogContent.Text = ""; Activityor_DialogWindow.IsRunning = false;
                                                                            return;
                                                                        }
                                                                        break;

                                                                    // The literal "Windows" shares the UWP branch, so
                                                                    // both values reach the same upload.
                                                                    case "Windows":
                                                                    case Device.UWP:

                                                                        var res3 = await UploadImage(new FileHelper().GetStream(p.Substring(5)), imgPathName.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault());
                                                                        if (res3 != "Success")
                                                                        { await DisplayAlert("Fail", "There is no signal. The record has been saved to transfer later ", "Continue"); this.GridFor_DialogWindow.IsVisible = false; LblFor_DiaogTitle.Text = ""; LblFor_DiaogContent.Text = ""; Activityor_DialogWindow.IsRunning = false;
                                                                            return;
                                                                        }
                                                                        break;

                                                                    // Unlisted platforms fall through without uploading
                                                                    // or failing.
                                                                    default:
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Slot 2 follows the same rules as slot 1, using
                                                // prefix "{-2-}" and Photo_Base64For_Img2.
                                                if (model.Photo_Base64For_Img2 != null && p.StartsWith("{-2-}") && model.Photo_Base64For_Img2 != "")
                                                {
                                                    for (int r = 0; r < 3; r++)
                                                    {
                                                        using (QuaveVan.Common.FileHelper objFileHelper = new QuaveVan.Common.FileHelper())
                                                        {
                                                            if (objFileHelper.Exists(p.Substring(5)))
                                                            {

                                                                switch (Device.RuntimePlatform)
                                                                {
                                                                    case Device.iOS:
                                                                        var res1 = await UploadImage(new FileHelper().GetStream(p.Substring(5)), imgPathName.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault());
                                                                        if (res1 != "Success")
                                                                        { await DisplayAlert("Fail", "There is no signal. The record has been saved to transfer later ", "Continue"); this.GridFor_DialogWindow.IsVisible = false; LblFor_DiaogTitle.Text = ""; LblFor_DiaogContent.Text = ""; Activityor_DialogWindow.IsRunning = false;
                                                                            return;
                                                                        }
                                                                        break;

                                                                    case Device.Android:
                                                                        var res2 = await UploadImage(new FileHelper().GetStream(p.Substring(5)), imgPathName.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault());
                                                                        if (res2 != "Success")
                                                                        { await DisplayAlert("Fail", "There is no signal. The record has been saved to transfer later ", "Continue"); this.GridFor_DialogWindow.IsVisible = false; LblFor_DiaogTitle.Text = ""; LblFor_DiaogContent.Text = ""; Activityor_DialogWindow.IsRunning = false;
                                                                            return;
                                                                        }
                                                                        break;

                                                                    case "Windows":
                                                                    case Device.UWP:
                                                                        var res3 = await UploadImage(new FileHelper().GetStream(p.Substring(5)), imgPathName.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault());
                                                                        if (res3 != "Success")
                                                                        { await DisplayAlert("Fail", "There is no signal. The record has been saved to transfer later ", "Continue"); this.GridFor_DialogWindow.IsVisible = false; LblFor_DiaogTitle.Text = ""; LblFor_DiaogContent.Text = ""; Activityor_DialogWindow.IsRunning = false;
                                                                            return;
                                                                        }
                                                                        break;

                                                                    default:
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Slot 3 follows the same rules as slot 1, using
                                                // prefix "{-3-}" and Photo_Base64For_Img3.
                                                if (model.Photo_Base64For_Img3 != null && p.StartsWith("{-3-}") && model.Photo_Base64For_Img3 != "")
                                                {
                                                    for (int r = 0; r < 3; r++)
                                                    {
                                                        using (QuaveVan.Common.FileHelper objFileHelper = new QuaveVan.Common.FileHelper())
                                                        {
                                                            if (objFileHelper.Exists(p.Substring(5)))
                                                            {

                                                                switch (Device.RuntimePlatform)
                                                                {
                                                                    case Device.iOS:
                                                                        var res1 = await UploadImage(new FileHelper().GetStream(p.Substring(5)), imgPathName.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault());
                                                                        if (res1 != "Success")
                                                                        { await DisplayAlert("Fail", "There is no signal. The record has been saved to transfer later ", "Continue"); this.GridFor_DialogWindow.IsVisible = false; LblFor_DiaogTitle.Text = ""; LblFor_DiaogContent.Text = ""; Activityor_DialogWindow.IsRunning = false;
                                                                            return;
                                                                        }
                                                                        break;

                                                                    case Device.Android:
                                                                        var res2 = await UploadImage(new FileHelper().GetStream(p.Substring(5)), imgPathName.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault());
                                                                        if (res2 != "Success")
                                                                        { await DisplayAlert("Fail", "There is no signal. The record has been saved to transfer later ", "Continue"); this.GridFor_DialogWindow.IsVisible = false; LblFor_DiaogTitle.Text = ""; LblFor_DiaogContent.Text = ""; Activityor_DialogWindow.IsRunning = false;
                                                                            return;
                                                                        }
                                                                        break;

                                                                    case "Windows":
                                                                    case Device.UWP:
                                                                        var res3 = await UploadImage(new FileHelper().GetStream(p.Substring(5)), imgPathName.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault());
                                                                        if (res3 != "Success")
                                                                        { await DisplayAlert("Fail", "There is no signal. The record has been saved to transfer later ", "Continue"); this.GridFor_DialogWindow.IsVisible = false; LblFor_DiaogTitle.Text = ""; LblFor_DiaogContent.Text = ""; Activityor_DialogWindow.IsRunning = false;
                                                                            return;
                                                                        }
                                                                        break;

                                                                    default:
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // The image names keep their slot prefix, while the
                                            // notes have it removed, so the rebuilt CPhoto still
                                            // carries the "{-n-}" tags.
                                            string preImage = imgPathName.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                            string preImageNote = photoNoteItems.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                            string postImage = imgPathName.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                            string postImageNote = photoNoteItems.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                            string supportImage = imgPathName.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                            string supportImageNote = photoNoteItems.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                            // CPhoto is rebuilt from PhotoName and PhotoNotes. For
                                            // example, PhotoName "{-1-}a.jpg|{-2-}b.jpg" with
                                            // PhotoNotes "{-1-}crack" gives
                                            // "{-1-}a.jpg|crack{-2-}b.jpg". A slot's name is
                                            // appended straight after the previous slot's text.
                                            model.CPhoto = "";
                                            // A name must be longer than 6 characters, that is the
                                            // prefix plus at least two more, to be kept. A note
                                            // must be longer than 1 character, so a one-letter
                                            // note is dropped.
                                            if (preImage != null && preImage.Length > 6)
                                            {
                                                model.CPhoto = preImage;
                                                if (preImageNote != null && preImageNote.Length > 1)
                                                    model.CPhoto = model.CPhoto + "|" + preImageNote;
                                            }
                                            if (postImage != null && postImage.Length > 6)
                                            {
                                                // Appended without a '|' before it, so the "{-2-}"
                                                // prefix follows straight on from the slot 1 text.
                                                model.CPhoto = model.CPhoto + postImage;
                                                if (postImageNote != null && postImageNote.Length > 1)
                                                    model.CPhoto = model.CPhoto + "|" + postImageNote;
                                            }
                                            if (supportImage != null && supportImage.Length > 6)
                                            {
                                                model.CPhoto = model.CPhoto + supportImage;
                                                if (supportImageNote != null && supportImageNote.Length > 1)
                                                    model.CPhoto = model.CPhoto + "|" + supportImageNote;
                                            }
                                            // The base64 fields are emptied before the post, so
                                            // the model sent to PostFor_HazardHunter and, on
                                            // success, passed to UpdateHazardHunter carries no
                                            // inline image data.
                                            model.Photo_Base64For_Img1 = "";
                                            model.Photo_Base64For_Img2 = "";
                                            model.Photo_Base64For_Img3 = "";
                                            // isUploadFail here can only come from the PrePostData
                                            // images, because a CPhoto failure has already
                                            // returned.
                                            if (!isUploadFail)
                                            {
                                                // A positive result from PostFor_HazardHunter counts
                                                // as accepted. Only then is the record marked "S"
                                                // and written back, so a failed post leaves it "N"
                                                // and it is picked up again on the next run.
                                                if (await new QuaveVan.Common.ServicesManager().PostFor_HazardHunter(model) > 0)
                                                {
                                                    model.Status = "S";
                                                    objLocalDB.UpdateHazardHunter(model);
                                                    recCountSuccess = recCountSuccess + 1;
                                                }
                                                else
                                                {
                                                    recCountFails = recCountFails + 1;
                                                }
                                            }
                                            else
                                            {
                                                // A PrePostData image failure counts the record as
                                                // failed without posting it; its Status is left
                                                // unchanged.
                                                recCountFails = recCountFails + 1;
                                            }
                                        }
                                        else
                                        {
                                            // Records with no CPhoto follow the same post and
                                            // mark-as-sent rule, skipping only the photo rebuild.
                                            if (!isUploadFail)
                                            {
                                                if (await new QuaveVan.Common.ServicesManager().PostFor_HazardHunter(model) > 0)
                                                {
                                                    model.Status = "S";
                                                    objLocalDB.UpdateHazardHunter(model);
                                                    recCountSuccess = recCountSuccess + 1;
                                                }
                                                else
                                                {
                                                    recCountFails = recCountFails + 1;
                                                }
                                            }
                                            else
                                            {
                                                recCountFails = recCountFails + 1;
                                            }
                                        }
                                    }
                                    // For example, 3 successes and 1 failure give "3 Hazards
                                    // Uploaded" followed by "1 Hazard Uploads Failed." and the
                                    // hint to upload again from the Login Screen.
                                    string sResponse = recCountSuccess.ToString() + " Hazards Uploaded";
                                    if (recCountFails > 0)
                                    {
                                        sResponse = sResponse + "\n" + recCountFails.ToString() + " Hazard Uploads Failed.\n\nPlease upload again from the Login Screen.";
                                    }
                                    // The spinner stops before the summary alert, and the dialog
                                    // is hidden only after the user dismisses it.
                                    Activityor_DialogWindow.IsRunning = false;
                                    await DisplayAlert("Upload Complete", sResponse, "OK");

                                    // Clearing both labels and hiding the grid returns the page to
                                    // its normal state, as the failure paths and the catch block
                                    // also do.
                                    GridFor_DialogWindow.IsVisible = false; LblFor_DiaogTitle.Text = ""; LblFor_DiaogContent.Text = ""; uploadedPhotos = null;

                                }
                            }

                        }
                        else
                        {
                            // Choosing "Later" only clears the form; the record saved by
                            // SaveUpload stays for a later transfer.
                            ClearForm();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a malformed PrePostData entry, a stream or LocalDB error,
                // or a failed post call, ends here. The records already processed keep the status
                // they reached before the exception.
                Activityor_DialogWindow.IsRunning = false;
                await DisplayAlert("Detail of error:", ex.Message, "Ok");
                this.GridFor_DialogWindow.IsVisible = false;
                LblFor_DiaogTitle.Text = "";
                LblFor_DiaogContent.Text = "";
            }
        }
    }
}
