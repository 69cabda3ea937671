/*
 * Sends locally saved records to the server, handling one category per call: pending audits with
 * Status "N" if any exist, otherwise pending hazards, otherwise existing actions of cActionType
 * "S". For each audit it posts the audit, then its signatures, pre/post answers, results with
 * their level 2 and level 3 actions, and open existing actions, relinking each child to the key
 * the server returned. It then asks the server to process the audit, and only after that deletes
 * local rows and marks the audit "S". Photos listed in pipe-separated fields with {-1-}, {-2-} or
 * {-3-} slot prefixes are uploaded before the record that names them, and the field is then
 * rebuilt to hold only names and notes. Failures in the audit and existing-action paths show an
 * alert, mostly log through FileHelper, and put a fresh LoginPage in place, leaving unfinished
 * records pending; hazard failures are counted and reported in one summary.
 */
using System;
using System.Collections.Generic;
using QuaveVan.Common;
using QuaveVan.Model;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Linq;

namespace QuaveVan.View
{
    //[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {




        /// <summary>
        /// Because the method is async void, a caller cannot await it or observe its exceptions,
        /// and the outer try handles what is thrown after the connectivity check. Most exits hide
        /// the loading dialog, show an alert, and replace the main page with a new LoginPage, which
        /// ends this page's part in the flow.
        /// </summary>
        private async void UploadProcess()
        {
            // Stays -1 until an audit post returns. A value above zero is the server key that
            // every child record of the current audit is relinked to, and each audit's post
            // overwrites it.
            int ReturnedAuditNPK = -1;
            // Key returned for the result posted last; the level 2 and level 3 actions of that
            // result are relinked to it before they are posted.
            int ReturnedAuditResultNPK = -1;
            // Reply of PostFor_ProcessAudit, compared below against the quoted text "OK".
            string _Result = "";

            // Checked before the database is opened, so with no connection nothing is read or
            // changed and every record stays pending.
            if (App.IsConnected == false)
            {
                DialogHelper.HideLoading();
                await DisplayAlert("NO WIFI SIGNAL", "No Signal transfer later", "OK");
                return;

            }

            try
            {
                // One LocalDB context serves the whole run. Every return below leaves through this
                // using block, so the context is disposed on each exit, including those that
                // replace the page.
                using (LocalDB ctx = new LocalDB())
                {
                    // Holds the level 3 or level 2 key of each result posted for the current
                    // audit. It is cleared at the start of each audit and used after a successful
                    // process call to delete matching new local actions.
                    List<int> ListOfSavedResultNlink = new List<int>();



                    // Collects existing actions the server accepted. It is not cleared between
                    // audits, and after each audit completes, every entry collected so far is set
                    // to Status 3 and saved.
                    List<LSaved_Existing_Action> ListOfExistingActions = new List<LSaved_Existing_Action>();

                    // Only audits with Status "N" are pending. A completed audit is set to "S", so
                    // a run after a failure picks up exactly the audits not yet marked.
                    List<LSaved_Audit> SavedAudits = ctx.GetAllLSaved_Audits().Where(p => p.Status == "N").Select(p => p).ToList();

                    // Audits take priority: when at least one is pending, this branch returns at
                    // its end, and hazards and existing actions wait for a later call.
                    if (SavedAudits.Count() > 0)
                    {
                        // IdleController is switched with true here, once before the first audit,
                        // and with false after each audit passes its process call. In both places
                        // the using block disposes the manager straight after the switch.
                        using (IdleTimerManager t = new IdleTimerManager())
                        {
                            t.IdleController(true);
                        }


                        int nCount = SavedAudits.Count();
                        // nDecrease counts the audits left after the one being posted. With three
                        // pending audits it reads 2, 1, then 0, and that value picks the message
                        // shown for an audit the server already holds.
                        int nDecrease = nCount;



                        foreach (var item in SavedAudits)
                        {
                            // Reset for each audit so the deletes after the process call touch
                            // only keys from this audit's results.
                            ListOfSavedResultNlink.Clear();

                            // The audit photo is sent only when the photo flag is on and a local
                            // path exists. Audit_Photo is set to the file name first, so the
                            // posted audit refers to the uploaded name.
                            if (item.isAuditPhotoOn && !String.IsNullOrWhiteSpace(item.AuditPhotoPath))
                            {
                                item.Audit_Photo = item.AuditPhotoName;
                                await PhotoUploader(item.AuditPhotoPath, item.AuditPhotoName);
                            }

                            // Decremented before the post, so it already counts only the audits
                            // after this one.
                            nDecrease -= 1;
                            // The send time is set on the object just before posting; a later run
                            // that posts the same audit again sets it anew.
                            item.SendDateTime = System.DateTime.Now;
                            // A value above zero is the server's key for the new audit. Zero or
                            // less skips every child upload and falls to the else branch, which
                            // ends the run with the audit still "N".
                            ReturnedAuditNPK = await new ServicesManager().PostFor_SavedAudits(item);

                            if (ReturnedAuditNPK > 0)
                            {
                                // Each signature needs both a file name and base64 data, and is
                                // sent only for an audit the server accepted. Remove(Length - 4)
                                // drops the last four characters of the name, so "sign1.png" is
                                // sent as "sign1". A name shorter than four characters throws, and
                                // the outer catch handles it.
                                if (!string.IsNullOrWhiteSpace(item.Signature1) && !string.IsNullOrWhiteSpace(item.Signature1Base64))
                                {
                                    _ = await UploadSignature(item.Signature1Base64, item.Signature1.Remove(item.Signature1.Length - 4)) == "Success";
                                }

                                if (!string.IsNullOrWhiteSpace(item.Signature2) && !string.IsNullOrWhiteSpace(item.Signature2Base64))
                                {
                                    _ = await UploadSignature(item.Signature2Base64, item.Signature2.Remove(item.Signature2.Length - 4)) == "Success";
                                }

                                try
                                {
                                    // Answers are found through the local key item.npk. Each
                                    // answer's nlink is switched to the server key only just
                                    // before its own post below.
                                    List<LSaved_PrePost> ListOfPreOrPostAnswers = ctx.GetAllLSaved_PrePosts().Where(p => p.nlink == item.npk).ToList();
                                    if (ListOfPreOrPostAnswers.Count() > 0)
                                    {
                                        foreach (var PreOrPostItem in ListOfPreOrPostAnswers)
                                        {
                                            // The type decides how the answer text is built from
                                            // the photo fields before posting. Type 1 swaps "Not
                                            // Applicable" for the photo names, type 6 always uses
                                            // the names, type 7 strips the five-character slot
                                            // prefix and appends the notes, type 8 uses the names
                                            // or an empty string, and type 9 clears the names but
                                            // keeps the answer. Other types are posted unchanged.
                                            switch (PreOrPostItem.type)
                                            {
                                                case 1:
                                                    if (PreOrPostItem.canswer == "Not Applicable")
                                                    {
                                                        PreOrPostItem.canswer = PreOrPostItem.PhotoNames;
                                                    }
                                                    break;
                                                case 6:
                                                    PreOrPostItem.canswer = PreOrPostItem.PhotoNames;
                                                    break;
                                                case 7:
                                                    // Example: PhotoNames "{-1-}a.jpg" with no notes
                                                    // gives "a.jpg|". Substring(5) needs at least five
                                                    // characters, so a shorter or null value throws, and
                                                    // the catch below ends the upload.
                                                    PreOrPostItem.canswer = PreOrPostItem.PhotoNames.Substring(5) + "|" + (!String.IsNullOrWhiteSpace(PreOrPostItem.PhotoNotes) ? PreOrPostItem.PhotoNotes : "");
                                                    // The photo is uploaded from CPhoto without its
                                                    // prefix, under the same stripped name. Either reply
                                                    // leaves the switch, and the answer is posted in
                                                    // both cases.
                                                    if (!String.IsNullOrWhiteSpace(PreOrPostItem.CPhoto))
                                                    {
                                                        if (await PhotoUploader(PreOrPostItem.CPhoto.Substring(5), PreOrPostItem.PhotoNames.Substring(5)) == "Success")
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    break;
                                                case 8:
                                                    PreOrPostItem.canswer = (!String.IsNullOrWhiteSpace(PreOrPostItem.PhotoNames) ? PreOrPostItem.PhotoNames : "");
                                                    break;
                                                case 9:
                                                    PreOrPostItem.PhotoNames = "";
                                                    break;
                                            }

                                            // Relinked to the server's audit key right before
                                            // posting. Only an exception, thrown here or above,
                                            // stops this loop and reaches the catch.
                                            PreOrPostItem.nlink = ReturnedAuditNPK;
                                            await new ServicesManager().PostFor_Saved_PrePost(PreOrPostItem);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Like the other failure paths, a failure among these
                                    // answers ends the upload and the audit stays unsent.
                                    DialogHelper.HideLoading();
                                    await DisplayAlert("Fail!...", "Uploading Saved_PrePost returned fail press OK to continue", "OK");
                                    using (FileHelper objFileHelper = new FileHelper())
                                    {
                                        objFileHelper.WriteText(ex.Message, "LoginPage/Upload PrePost");
                                    }
                                    // Replacing the main page and returning abandons the remaining
                                    // audits of this run, and they keep Status "N" for the next
                                    // call.
                                    Application.Current.MainPage = new LoginPage();
                                    return;
                                }





                                try
                                {
                                    // Results are matched by the local audit key. Exceptions from
                                    // here through the existing-action step that the inner
                                    // handlers do not catch end in the handler below, which logs
                                    // under LoginPage/PostFor_SavedResults.
                                    List<LSaved_Result> ListOfResults = ctx.GetAllLSaved_Results().Where(p => p.nlink == item.npk).ToList();
                                    if (ListOfResults.Count > 0)
                                    {
                                        foreach (var objForResult in ListOfResults)
                                        {
                                            // nlink moves to the server audit key, while npk stays
                                            // local because the level 2 and level 3 actions below
                                            // are still looked up by it.
                                            objForResult.nlink = ReturnedAuditNPK;
                                            // Scores are zeroed before posting.
                                            objForResult.nscore = 0;
                                            objForResult.nmaxscore = 0;
                                            // Records the level 3 key when it is above zero, and
                                            // otherwise the level 2 key: for sl3_npk 0 and sl2_npk
                                            // 42 it records 42. Both keys are read with .Value, so
                                            // a null key throws and ends the upload through the
                                            // handler below.
                                            ListOfSavedResultNlink.Add((objForResult.sl3_npk.Value > 0 ? objForResult.sl3_npk.Value : objForResult.sl2_npk.Value));
                                            // The photo fields are pipe-separated lists whose
                                            // entries start with a five-character slot prefix:
                                            // {-1-}, {-2-} or {-3-}. Null or blank name and note
                                            // fields become empty strings first so the splits
                                            // below have text to work on.
                                            if (!string.IsNullOrWhiteSpace(objForResult.cPhoto))
                                            {
                                                objForResult.PhotoNames = !string.IsNullOrWhiteSpace(objForResult.PhotoNames) ? objForResult.PhotoNames : "";
                                                objForResult.PhotoNotes = !string.IsNullOrWhiteSpace(objForResult.PhotoNotes) ? objForResult.PhotoNotes : "";
                                                string[] lNames = System.Text.RegularExpressions.Regex.Split(objForResult.PhotoNames, "\\|");
                                                string[] lNotes = System.Text.RegularExpressions.Regex.Split(objForResult.PhotoNotes, "\\|");
                                                string[] lines = System.Text.RegularExpressions.Regex.Split(objForResult.cPhoto, "\\|");

                                                // Each cPhoto entry is a local path with a slot
                                                // prefix. A slot uploads only when its base64 field
                                                // is set and not empty; the path loses its prefix
                                                // and is sent under the name from the same slot in
                                                // PhotoNames. A "Fail" reply throws, which the
                                                // handler turns into an alert and a page reload.
                                                foreach (string line in lines)
                                                {
                                                    var element = line;
                                                    if (objForResult.Photo_Base64For_Img1 != null && element.StartsWith("{-1-}") && (objForResult.Photo_Base64For_Img1 != ""))
                                                    {
                                                        if (await PhotoUploader(element.Substring(5), lNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail") throw new Exception("A photo upload failed");
                                                    }
                                                    if (objForResult.Photo_Base64For_Img2 != null && element.StartsWith("{-2-}") && (objForResult.Photo_Base64For_Img2 != ""))
                                                    {
                                                        if (await PhotoUploader(element.Substring(5), lNames.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail") throw new Exception("A photo upload failed");
                                                    }
                                                    if (objForResult.Photo_Base64For_Img3 != null && element.StartsWith("{-3-}") && (objForResult.Photo_Base64For_Img3 != ""))
                                                    {
                                                        if (await PhotoUploader(element.Substring(5), lNames.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail") throw new Exception("A photo upload failed");
                                                    }
                                                }
                                                // Names keep their prefix while notes lose it. For
                                                // example, names "{-1-}a.jpg" and notes "{-1-}wet
                                                // floor" give tLine1 "{-1-}a.jpg" and tNote1 "wet
                                                // floor".
                                                string tLine1 = lNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                string tNote1 = lNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                string tLine2 = lNames.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                                string tNote2 = lNotes.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                string tLine3 = lNames.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                                string tNote3 = lNotes.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                // cPhoto is rebuilt from names and notes only, so
                                                // local paths are not posted. A name counts only
                                                // when it is longer than six characters, which means
                                                // the prefix plus at least two more; a note counts
                                                // when it is longer than one character. With the
                                                // values above, cPhoto becomes "{-1-}a.jpg|wet
                                                // floor".
                                                objForResult.cPhoto = "";

                                                if (tLine1 != null && tLine1.Length > 6)
                                                {
                                                    objForResult.cPhoto = tLine1;
                                                    if (tNote1 != null && tNote1.Length > 1)
                                                    {
                                                        objForResult.cPhoto += "|" + tNote1;
                                                    }
                                                }

                                                if (tLine2 != null && tLine2.Length > 6)
                                                {
                                                    objForResult.cPhoto += tLine2;
                                                    if (tNote2 != null && tNote2.Length > 1)
                                                    {
                                                        objForResult.cPhoto += "|" + tNote2;
                                                    }
                                                }

                                                if (tLine3 != null && tLine3.Length > 6)
                                                {
                                                    objForResult.cPhoto += tLine3;
                                                    if (tNote3 != null && tNote3.Length > 1)
                                                    {
                                                        objForResult.cPhoto += "|" + tNote3;
                                                    }
                                                }

                                                // The base64 fields are emptied on the object before
                                                // it is posted, so the post carries them empty.
                                                objForResult.Photo_Base64For_Img1 = "";
                                                objForResult.Photo_Base64For_Img2 = "";
                                                objForResult.Photo_Base64For_Img3 = "";
                                            }
                                            // A key above zero lets this result's actions be
                                            // posted. Zero or less goes to the else branch, which
                                            // ends the run.
                                            ReturnedAuditResultNPK = await new ServicesManager().PostFor_SavedResults(objForResult);
                                            if (ReturnedAuditResultNPK > 0)
                                            {
                                                //Action Upload (Level2)
                                                try
                                                {
                                                    // Level 2 actions are found by the result's local
                                                    // npk, which is why npk was left unchanged above.
                                                    List<LSaved_Actions> ListOfLevel2Actions = ctx.GetAllLSaved_Actions().Where(p => p.nLink == objForResult.npk && p.nActionLevel == 2).Select(p => p).ToList();

                                                    if (ListOfLevel2Actions.Count() > 0)
                                                    {
                                                        foreach (var itemForSavedAction in ListOfLevel2Actions)
                                                        {
                                                            // npk is reset to zero, and nLink is set to the
                                                            // server key of the result. Null or whitespace text
                                                            // fields then become empty strings before posting.
                                                            itemForSavedAction.npk = 0;
                                                            itemForSavedAction.nLink = ReturnedAuditResultNPK;
                                                            itemForSavedAction.nActionLevel = 2;
                                                            itemForSavedAction.cAction = !string.IsNullOrWhiteSpace(itemForSavedAction.cAction) ? itemForSavedAction.cAction : "";
                                                            itemForSavedAction.cNotes = !string.IsNullOrWhiteSpace(itemForSavedAction.cNotes) ? itemForSavedAction.cNotes : "";
                                                            itemForSavedAction.cResponsible = !string.IsNullOrWhiteSpace(itemForSavedAction.cResponsible) ? itemForSavedAction.cResponsible : "";
                                                            itemForSavedAction.cActionStatus = !string.IsNullOrWhiteSpace(itemForSavedAction.cActionStatus) ? itemForSavedAction.cActionStatus : "";
                                                            // Photo handling matches the result block above:
                                                            // each set slot is uploaded, a "Fail" reply throws,
                                                            // cPhoto is rebuilt from prefixed names and stripped
                                                            // notes, and the base64 fields are cleared.
                                                            if (!string.IsNullOrWhiteSpace(itemForSavedAction.cPhoto))
                                                            {
                                                                itemForSavedAction.PhotoNames = !string.IsNullOrWhiteSpace(itemForSavedAction.PhotoNames) ? itemForSavedAction.PhotoNames : "";
                                                                itemForSavedAction.PhotoNotes = !string.IsNullOrWhiteSpace(itemForSavedAction.PhotoNotes) ? itemForSavedAction.PhotoNotes : "";
                                                                string[] lNames1 = System.Text.RegularExpressions.Regex.Split(itemForSavedAction.PhotoNames, "\\|");
                                                                string[] lNotes1 = System.Text.RegularExpressions.Regex.Split(itemForSavedAction.PhotoNotes, "\\|");
                                                                string[] lines1 = System.Text.RegularExpressions.Regex.Split(itemForSavedAction.cPhoto, "\\|");

                                                                foreach (string line in lines1)
                                                                {
                                                                    var element = line;
                                                                    if (itemForSavedAction.Photo_Base64For_Img1 != null && element.StartsWith("{-1-}") && (itemForSavedAction.Photo_Base64For_Img1 != ""))
                                                                    {
                                                                        if (await PhotoUploader(element.Substring(5), lNames1.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail") throw new Exception("A photo upload failed");
                                                                    }
                                                                    if (itemForSavedAction.Photo_Base64For_Img2 != null && element.StartsWith("{-2-}") && (itemForSavedAction.Photo_Base64For_Img2 != ""))
                                                                    {
                                                                        if (await PhotoUploader(element.Substring(5), lNames1.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail") throw new Exception("A photo upload failed");
                                                                    }
                                                                    if (itemForSavedAction.Photo_Base64For_Img3 != null && element.StartsWith("{-3-}") && (itemForSavedAction.Photo_Base64For_Img3 != ""))
                                                                    {
                                                                        if (await PhotoUploader(element.Substring(5), lNames1.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail") throw new Exception("A photo upload failed");
                                                                    }
                                                                }
                                                                string tLine11 = lNames1.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                                string tNote11 = lNotes1.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                                string tLine12 = lNames1.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                                                string tNote12 = lNotes1.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                                string tLine13 = lNames1.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                                                string tNote13 = lNotes1.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                                itemForSavedAction.cPhoto = "";
                                                                if (tLine11 != null && tLine11.Length > 6)
                                                                {
                                                                    itemForSavedAction.cPhoto = tLine11;
                                                                    if (tNote11 != null && tNote11.Length > 1)
                                                                    {
                                                                        itemForSavedAction.cPhoto += "|" + tNote11;
                                                                    }
                                                                }

                                                                if (tLine12 != null && tLine12.Length > 6)
                                                                {
                                                                    itemForSavedAction.cPhoto += tLine12;
                                                                    if (tNote12 != null && tNote12.Length > 1)
                                                                    {
                                                                        itemForSavedAction.cPhoto += "|" + tNote12;
                                                                    }
                                                                }

                                                                if (tLine13 != null && tLine13.Length > 6)
                                                                {
                                                                    itemForSavedAction.cPhoto += tLine13;
                                                                    if (tNote13 != null && tNote13.Length > 1)
                                                                    {
                                                                        itemForSavedAction.cPhoto += "|" + tNote13;
                                                                    }
                                                                }

                                                                itemForSavedAction.Photo_Base64For_Img1 = "";
                                                                itemForSavedAction.Photo_Base64For_Img2 = "";
                                                                itemForSavedAction.Photo_Base64For_Img3 = "";

                                                            }

                                                            int ReturnedActionNPK = await new ServicesManager().PostFor_SavedActions(itemForSavedAction);

                                                            // A key of zero or less stops the whole run. Nothing
                                                            // posted so far is undone here, and the audit keeps
                                                            // Status "N" locally.
                                                            if (ReturnedActionNPK <= 0)
                                                            {
                                                                DialogHelper.HideLoading();
                                                                await DisplayAlert("Action Upload Result", " Action Upload Result : FailResult Num :" + ReturnedActionNPK.ToString(), "OK");
                                                                using (FileHelper objFileHelper = new FileHelper())
                                                                {
                                                                    objFileHelper.WriteText("PostFor_SavedActions 'Sl2 action' return unsuccess", "LoginPage/PostFor_SavedActions");
                                                                }
                                                                Application.Current.MainPage = new LoginPage();
                                                                return;
                                                            }
                                                        }
                                                    }
                                                    //Action Upload (Level3)
                                                    List<LSaved_Actions> ListOfLevel3Actions = ctx.GetAllLSaved_Actions().Where(p => p.nLink == objForResult.npk && p.nActionLevel == 3).Select(p => p).ToList();

                                                    // Level 3 actions go after all level 2 actions of
                                                    // the same result. They are linked to the same
                                                    // result key, with nActionLevel kept at 3.
                                                    if (ListOfLevel3Actions.Count() > 0)
                                                    {
                                                        foreach (var itemForSavedAction in ListOfLevel3Actions)
                                                        {
                                                            itemForSavedAction.npk = 0;
                                                            itemForSavedAction.nLink = ReturnedAuditResultNPK;
                                                            itemForSavedAction.nActionLevel = 3;
                                                            itemForSavedAction.cAction = !string.IsNullOrWhiteSpace(itemForSavedAction.cAction) ? itemForSavedAction.cAction : "";
                                                            itemForSavedAction.cNotes = !string.IsNullOrWhiteSpace(itemForSavedAction.cNotes) ? itemForSavedAction.cNotes : "";
                                                            itemForSavedAction.cResponsible = !string.IsNullOrWhiteSpace(itemForSavedAction.cResponsible) ? itemForSavedAction.cResponsible : "";
                                                            itemForSavedAction.cActionStatus = !string.IsNullOrWhiteSpace(itemForSavedAction.cActionStatus) ? itemForSavedAction.cActionStatus : "";

                                                            // The same slot upload and cPhoto rebuild as for
                                                            // level 2, applied to the level 3 action.
                                                            if (!string.IsNullOrWhiteSpace(itemForSavedAction.cPhoto))
                                                            {
                                                                itemForSavedAction.PhotoNames = !string.IsNullOrWhiteSpace(itemForSavedAction.PhotoNames) ? itemForSavedAction.PhotoNames : "";
                                                                itemForSavedAction.PhotoNotes = !string.IsNullOrWhiteSpace(itemForSavedAction.PhotoNotes) ? itemForSavedAction.PhotoNotes : "";
                                                                string[] lNames1 = System.Text.RegularExpressions.Regex.Split(itemForSavedAction.PhotoNames, "\\|");
                                                                string[] lNotes1 = System.Text.RegularExpressions.Regex.Split(itemForSavedAction.PhotoNotes, "\\|");
                                                                string[] lines1 = System.Text.RegularExpressions.Regex.Split(itemForSavedAction.cPhoto, "\\|");

                                                                foreach (string line in lines1)
                                                                {
                                                                    var element = line;
                                                                    if (itemForSavedAction.Photo_Base64For_Img1 != null && element.StartsWith("{-1-}") && (itemForSavedAction.Photo_Base64For_Img1 != ""))
                                                                    {
                                                                        if (await PhotoUploader(element.Substring(5), lNames1.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail") throw new Exception("A photo upload failed");
                                                                    }
                                                                    if (itemForSavedAction.Photo_Base64For_Img2 != null && element.StartsWith("{-2-}") && (itemForSavedAction.Photo_Base64For_Img2 != ""))
                                                                    {
                                                                        if (await PhotoUploader(element.Substring(5), lNames1.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail") throw new Exception("A photo upload failed");
                                                                    }
                                                                    if (itemForSavedAction.Photo_Base64For_Img3 != null && element.StartsWith("{-3-}") && (itemForSavedAction.Photo_Base64For_Img3 != ""))
                                                                    {
                                                                        if (await PhotoUploader(element.Substring(5), lNames1.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail") throw new Exception("A photo upload failed");
                                                                    }
                                                                }
                                                                string tLine11 = lNames1.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                                string tNote11 = lNotes1.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                                string tLine12 = lNames1.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                                                string tNote12 = lNotes1.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                                string tLine13 = lNames1.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                                                string tNote13 = lNotes1.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                                itemForSavedAction.cPhoto = "";
                                                                if (tLine11 != null && tLine11.Length > 6)
                                                                {
                                                                    itemForSavedAction.cPhoto = tLine11;
                                                                    if (tNote11 != null && tNote11.Length > 1)
                                                                    {
                                                                        itemForSavedAction.cPhoto += "|" + tNote11;
                                                                    }
                                                                }

                                                                if (tLine12 != null && tLine12.Length > 6)
                                                                {
                                                                    itemForSavedAction.cPhoto += tLine12;
                                                                    if (tNote12 != null && tNote12.Length > 1)
                                                                    {
                                                                        itemForSavedAction.cPhoto += "|" + tNote12;
                                                                    }
                                                                }

                                                                if (tLine13 != null && tLine13.Length > 6)
                                                                {
                                                                    itemForSavedAction.cPhoto += tLine13;
                                                                    if (tNote13 != null && tNote13.Length > 1)
                                                                    {
                                                                        itemForSavedAction.cPhoto += "|" + tNote13;
                                                                    }
                                                                }

                                                                itemForSavedAction.Photo_Base64For_Img1 = "";
                                                                itemForSavedAction.Photo_Base64For_Img2 = "";
                                                                itemForSavedAction.Photo_Base64For_Img3 = "";
                                                            }

                                                            int ReturnedActionNPK = await new ServicesManager().PostFor_SavedActions(itemForSavedAction);

                                                            // Failure here logs under the same tag as level 2,
                                                            // with a message that names Sl3.
                                                            if (ReturnedActionNPK <= 0)
                                                            {
                                                                DialogHelper.HideLoading();
                                                                await DisplayAlert("Action Upload Result", " Action Sl3 Upload Result : FailResult Num :" + ReturnedActionNPK.ToString(), "OK");
                                                                using (FileHelper objFileHelper = new FileHelper())
                                                                {
                                                                    objFileHelper.WriteText("PostFor_SavedActions 'Sl3 Action' return unsuccess", "LoginPage/PostFor_SavedActions");
                                                                }
                                                                Application.Current.MainPage = new LoginPage();
                                                                return;
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Catches photo "Fail" throws and any other error
                                                    // from both action levels. The exception message
                                                    // goes into the alert text as well as the log.
                                                    DialogHelper.HideLoading();
                                                    await DisplayAlert("Fail!...", "While Uploading Saved_Action Error occurred and Description of error is:" + ex.Message, "OK");
                                                    using (FileHelper objFileHelper = new FileHelper())
                                                    {
                                                        objFileHelper.WriteText(ex.Message, "LoginPage/PostFor_SavedActions");
                                                    }
                                                    Application.Current.MainPage = new LoginPage();
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                // Reached when the result post returns zero or less;
                                                // later results of this audit and the audit's
                                                // process call are not attempted.
                                                DialogHelper.HideLoading();
                                                await DisplayAlert("Post s.result unsuccess!...", "Error occurred while transfer and upload process was cancel.  Please contact Contoso Systems", "OK");
                                                using (FileHelper objFileHelper = new FileHelper())
                                                {
                                                    objFileHelper.WriteText("ReturnedAuditResultNPK < 0", "LoginPage/PostFor_SavedResults");
                                                }
                                                Application.Current.MainPage = new LoginPage();
                                                return;
                                            }
                                        }
                                    }

                                    try
                                    {
                                        // Existing actions are selected by Status below 3, not by
                                        // audit. Every open one is therefore posted under the
                                        // audit being processed until a completed audit marks it
                                        // 3.
                                        List<LSaved_Existing_Action> ListOfSavedExistingActions = ctx.GetAllLSaved_Existing_Actions().Where(p => p.Status < 3).ToList();
                                        if (ListOfSavedExistingActions.Count() > 0)
                                        {
                                            foreach (var itemForExistingAction in ListOfSavedExistingActions)
                                            {
                                                // Only slot 1 is used here. The rebuilt Photo keeps
                                                // the prefixed name plus a note longer than one
                                                // character.
                                                if (!String.IsNullOrWhiteSpace(itemForExistingAction.Photo))
                                                {
                                                    itemForExistingAction.PhotoName = !string.IsNullOrWhiteSpace(itemForExistingAction.PhotoName) ? itemForExistingAction.PhotoName : "";
                                                    itemForExistingAction.PhotoNote = !string.IsNullOrWhiteSpace(itemForExistingAction.PhotoNote) ? itemForExistingAction.PhotoNote : "";
                                                    string[] lNames2 = System.Text.RegularExpressions.Regex.Split(itemForExistingAction.PhotoName, "\\|");
                                                    string[] lNotes2 = System.Text.RegularExpressions.Regex.Split(itemForExistingAction.PhotoNote, "\\|");
                                                    string[] lines2 = System.Text.RegularExpressions.Regex.Split(itemForExistingAction.Photo, "\\|");

                                                    foreach (string line in lines2)
                                                    {
                                                        if (itemForExistingAction.Photo != null && line.StartsWith("{-1-}") && (itemForExistingAction.Photo != ""))
                                                        {
                                                            if (await PhotoUploader(line.Substring(5), lNames2.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail") throw new Exception("A photo upload failed");
                                                        }
                                                    }
                                                    string tLine21 = lNames2.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                    string tNote21 = lNotes2.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                    itemForExistingAction.Photo = "";
                                                    if (tLine21 != null && tLine21.Length > 6)
                                                    {
                                                        itemForExistingAction.Photo = tLine21;
                                                        if (tNote21 != null && tNote21.Length > 1)
                                                        {
                                                            itemForExistingAction.Photo += "|" + tNote21;
                                                        }
                                                    }
                                                }

                                                // Only actions the service accepts with a key above
                                                // zero are collected for marking. A refused one
                                                // stays below Status 3 and is tried again with a
                                                // later audit or call.
                                                if (await new ServicesManager().PostExistingAction(itemForExistingAction) > 0)
                                                {
                                                    ListOfExistingActions.Add(itemForExistingAction);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors here, including a photo "Fail", are logged under
                                        // LoginPage/PostExistingAction and stop the run before the
                                        // process call.
                                        DialogHelper.HideLoading();
                                        await DisplayAlert("exception occurred.", "Description of Existing Action error is: " + ex.Message, "OK");
                                        using (FileHelper objFileHelper = new FileHelper())
                                        {
                                            objFileHelper.WriteText(ex.Message, "LoginPage/PostExistingAction");
                                        }
                                        Application.Current.MainPage = new LoginPage();
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Handles errors from the results and actions that the inner
                                    // handlers did not catch, such as a null level key; the audit
                                    // stays "N".
                                    DialogHelper.HideLoading();
                                    await DisplayAlert("Fail!...", "Description of error is:" + ex.Message, "OK");
                                    using (FileHelper objFileHelper = new FileHelper())
                                    {
                                        objFileHelper.WriteText(ex.Message, "LoginPage/PostFor_SavedResults");
                                    }
                                    Application.Current.MainPage = new LoginPage();
                                    return;
                                }
                                // Posted only after every child of the audit has gone through. The
                                // reply must be exactly OK in double quotes, so any other text,
                                // including OK without quotes, counts as failure.
                                _Result = await new ServicesManager().PostFor_ProcessAudit(ReturnedAuditNPK);

                                if (_Result != "\"OK\"")
                                {
                                    // An audit the server already holds is skipped with continue:
                                    // it is not marked "S", its local actions are not deleted, and
                                    // IdleController(false) is not called for it. When nDecrease
                                    // is above zero, the message adds that the remaining audits
                                    // will still upload.
                                    if (_Result.Contains("Audit Already exists"))
                                    {
                                        if (nDecrease > 0)
                                        {
                                            await DisplayAlert("", _Result + "\n\n The system will continue to upload remaining audits.", "OK");
                                            continue;
                                        }
                                        else
                                        {
                                            await DisplayAlert("", _Result, "OK");
                                            continue;
                                        }
                                    }
                                    else
                                    {


                                        // Any other reply is shown and logged under
                                        // LoginPage/PostFor_ProcessAudit, and it ends the run.
                                        DialogHelper.HideLoading();
                                        await DisplayAlert("Exception occurred", "Description :" + _Result + "\n\n Please Contact Contoso Systems .Ltd", "OK");

                                        using (FileHelper objFileHelper = new FileHelper())
                                        {
                                            objFileHelper.WriteText(_Result, "LoginPage/PostFor_ProcessAudit");
                                        }
                                        Application.Current.MainPage = new LoginPage();
                                        return;
                                    }
                                }



                                using (IdleTimerManager t = new IdleTimerManager())
                                {
                                    t.IdleController(false);
                                }


                                // The collected keys are this audit's alone. Only the first level
                                // 2 and level 3 action flagged IsNew for each key is deleted.
                                if (ListOfSavedResultNlink.Any())
                                {
                                    // Runs only after the process call replied OK, so an audit
                                    // that failed or already existed keeps these local actions.
                                    foreach (var itemtodel in ListOfSavedResultNlink)
                                    {
                                        LSURVEY_LEVEL2_ACTIONS ResultForLevel2Action = ctx.GetAllSurvey_Level2_Actions().Where(p => p.NLINK == itemtodel && p.IsNew == true).FirstOrDefault();
                                        if (ResultForLevel2Action != null)
                                        {
                                            ctx.Delete_Specific_SL2_Action(ResultForLevel2Action.NPK);
                                        }

                                        LSURVEY_LEVEL3_ACTIONS ResultForLevel3Action = ctx.GetAllSurvey_Level3_Actions().Where(p => p.NLINK == itemtodel && p.IsNew == true).FirstOrDefault();
                                        if (ResultForLevel3Action != null)
                                        {
                                            ctx.Delete_Specific_SL3_Action(ResultForLevel3Action.NPK);
                                        }
                                    }
                                }

                                // Each existing action collected so far in this run is set to
                                // Status 3 and saved, which keeps it out of the Status < 3 query
                                // for later audits and calls.
                                if (ListOfExistingActions.Any())
                                {
                                    foreach (var item1 in ListOfExistingActions)
                                    {
                                        item1.Status = 3;
                                        ctx.UpdateSaved_Existing_Action(item1);
                                    }

                                }


                                // Marked last, after the process call and the local clean-up. A
                                // run that stops earlier leaves the audit "N", and the next call
                                // posts it again in full.
                                item.Status = "S";
                                ctx.UpdateSavedAudit(item);
                            }
                            else
                            {
                                // Reached when the audit post returns zero or less; of this audit,
                                // only the audit photo may have been sent.
                                DialogHelper.HideLoading();
                                await DisplayAlert("Fail", " Uploads result is incomplete", "OK");
                                using (FileHelper objFileHelper = new FileHelper())
                                {
                                    objFileHelper.WriteText("ReturnedAuditNPK < 0", "LoginPage/PostFor_SavedAudits");
                                }
                                Application.Current.MainPage = new LoginPage();
                                return;
                            }
                        }




                        // Reached once the loop ends without an early return, including when some
                        // audits were skipped as already existing. ImgFor_Upload is disabled, and
                        // survey levels whose CColor equals App.Color001 or App.Color002 are
                        // passed to ProcessManager.ClearSurveyLevels.
                        ImgFor_Upload.IsEnabled = false;
                        List<SSurvey_LevelMerged> tobeDel = ctx.GetAllSurvey_Levels().Where(p => p.CColor == App.Color001 || p.CColor == App.Color002).ToList();

                        ProcessManager.ClearSurveyLevels(tobeDel);

                        // Navigation values are reset before a new LoginPage replaces this one.
                        // Hazards are not looked at in this call.
                        NavParams.AuditNotes = "";
                        NavParams.IsQRPerson = false;
                        NavParams.SelectedEventID = -1;
                        DialogHelper.HideLoading();
                        Application.Current.MainPage = new LoginPage();
                        return;
                    }

                    // Hazards are handled only when no audit was pending, and again only those
                    // with Status "N".
                    List<LHazardHunter> SavedHazards = ctx.GetAllHazardHunter().Where(p => p.Status == "N").Select(p => p).ToList();

                    if (SavedHazards.Count() > 0)
                    {
                        // Counters for the final summary; every pending hazard adds one to exactly
                        // one of them.
                        int nHazardsUploaded = 0;
                        int nFailureCount = 0; //since we count failures from upload we can later upload these guys as newfresh again with the upload button
                        // Collects each file name already uploaded in this run as "{name}", so a
                        // file named in several answers or hazards is sent once.
                        string UploadResult = "";

                        foreach (var CurrentHazardHunter in SavedHazards)
                        {
                            // Starts false for each hazard. A failure in either photo step below
                            // blocks only this hazard's post.
                            bool lAnyPhotoFailures = false;

                            // PrePostData is a list of strQNpk|answer items joined by '~'. Only
                            // data that contains a slot-1 marker is rewritten; other data is
                            // posted as stored. A null PrePostData throws here, and the outer
                            // handler takes it.
                            if (CurrentHazardHunter.PrePostData.IndexOf("{-1-}") > -1)
                            {
                                string[] Hazard_Quest = CurrentHazardHunter.PrePostData.Split('~');
                                string strDataMerged = "";

                                //loop thru PrePostData
                                foreach (string Hazard_Item in Hazard_Quest)
                                {
                                    // Empty items, as produced by a trailing or doubled '~', are
                                    // dropped and not written back.
                                    if (Hazard_Item == string.Empty) continue;

                                    string strAnswer = "";
                                    // An item without '|' throws here, and the outer handler logs
                                    // it and reloads the page, ending the hazard run.
                                    string strQNpk = Hazard_Item.Split('|')[0];
                                    string strQNpk_AnswerStuff = Hazard_Item.Split('|')[1];

                                    // A photo answer carries a {-1-} local path followed by the
                                    // upload name in brackets. For example, "{-1-}a.jpg[up.jpg]"
                                    // gives cPhoto_Lo "a.jpg" and cUpFile "up.jpg", and the answer
                                    // written back is "up.jpg".
                                    if (strQNpk_AnswerStuff.IndexOf("{-1-}") > -1 && strQNpk_AnswerStuff.IndexOf('[') > -1)
                                    {
                                        string cPhoto_Lo = strQNpk_AnswerStuff.Split('[')[0].Replace("{-1-}", "");
                                        string cUpFile = "";
                                        string cphotonotes = "";

                                        // When the bracket part contains '#', the name is cut at
                                        // ']', and the segment after the first '#' in the answer
                                        // is taken as the photo note.
                                        if (strQNpk_AnswerStuff.Split('[')[1].IndexOf("#") > -1)
                                        {
                                            cUpFile = strQNpk_AnswerStuff.Split('[')[1];
                                            cUpFile = cUpFile.Split(']')[0];

                                            cphotonotes = strQNpk_AnswerStuff.Split('#')[1];
                                        }
                                        else
                                        {
                                            // Without '#', the bracket text minus ']' is the
                                            // upload name, and no note is added.
                                            cUpFile = strQNpk_AnswerStuff.Split('[')[1].Replace("]", "");
                                        }

                                        // A name already in UploadResult is not sent again, but
                                        // the answer is still rewritten to that name.
                                        if (UploadResult.IndexOf("{" + cUpFile + "}") == -1)
                                        {
                                            // UploadImage gets a stream that a new FileHelper
                                            // opens from the local path. On "Success", the name is
                                            // recorded and becomes the answer, with the note in
                                            // brackets when one was found.
                                            if (await UploadImage(new FileHelper().GetStream(cPhoto_Lo), cUpFile) == "Success")
                                            {
                                                strAnswer = cUpFile;
                                                UploadResult += "{" + cUpFile + "}";

                                                if (cphotonotes != string.Empty)
                                                {
                                                    strAnswer += "[" + cphotonotes + "]";
                                                }
                                            }
                                            else
                                            {
                                                // The first failed upload stops this hazard's answer
                                                // loop, and the partly merged text is discarded
                                                // below.
                                                lAnyPhotoFailures = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            strAnswer = cUpFile;
                                            if (cphotonotes != string.Empty)
                                            {
                                                strAnswer += "[" + cphotonotes + "]";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Items without a photo marker keep their answer
                                        // unchanged.
                                        strAnswer = strQNpk_AnswerStuff;
                                    }

                                    // Items are rejoined with '~', so
                                    // "12|{-1-}a.jpg[up.jpg]~13|Yes" becomes "12|up.jpg~13|Yes".
                                    if (strDataMerged != string.Empty) strDataMerged += "~";
                                    strDataMerged += (strQNpk + "|" + strAnswer);
                                }

                                // PrePostData is replaced only when every photo in it uploaded;
                                // otherwise the stored text is kept for the next attempt.
                                if (lAnyPhotoFailures == false)
                                {
                                    CurrentHazardHunter.PrePostData = strDataMerged;
                                }

                            }



                            // The hazard's own photo slots use the same prefix scheme as the audit
                            // results. Here, though, any reply other than "Success" only sets the
                            // flag instead of throwing, so the other slots are still tried and the
                            // loop moves on to the next hazard.
                            if (!String.IsNullOrWhiteSpace(CurrentHazardHunter.CPhoto))
                            {
                                CurrentHazardHunter.PhotoName = !string.IsNullOrWhiteSpace(CurrentHazardHunter.PhotoName) ? CurrentHazardHunter.PhotoName : "";
                                CurrentHazardHunter.PhotoNotes = !string.IsNullOrWhiteSpace(CurrentHazardHunter.PhotoNotes) ? CurrentHazardHunter.PhotoNotes : "";
                                string[] lNames = System.Text.RegularExpressions.Regex.Split(CurrentHazardHunter.PhotoName, "\\|");
                                string[] lNotes = System.Text.RegularExpressions.Regex.Split(CurrentHazardHunter.PhotoNotes, "\\|");
                                string[] lines = System.Text.RegularExpressions.Regex.Split(CurrentHazardHunter.CPhoto, "\\|");

                                foreach (string line in lines)
                                {
                                    var element = line;
                                    if (CurrentHazardHunter.Photo_Base64For_Img1 != null && element.StartsWith("{-1-}") && (CurrentHazardHunter.Photo_Base64For_Img1 != ""))
                                    {
                                        if (await PhotoUploader(element.Substring(5), lNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) != "Success")
                                        {
                                            lAnyPhotoFailures = true;
                                        };
                                    }
                                    if (CurrentHazardHunter.Photo_Base64For_Img2 != null && element.StartsWith("{-2-}") && (CurrentHazardHunter.Photo_Base64For_Img2 != ""))
                                    {
                                        if (await PhotoUploader(element.Substring(5), lNames.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) != "Success")
                                        {
                                            lAnyPhotoFailures = true;
                                        };
                                    }
                                    if (CurrentHazardHunter.Photo_Base64For_Img3 != null && element.StartsWith("{-3-}") && (CurrentHazardHunter.Photo_Base64For_Img3 != ""))
                                    {
                                        if (await PhotoUploader(element.Substring(5), lNames.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) != "Success")
                                        {
                                            lAnyPhotoFailures = true;
                                        }
                                    }
                                }
                                string tLine1 = lNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                string tNote1 = lNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                string tLine2 = lNames.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                string tNote2 = lNotes.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                string tLine3 = lNames.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                string tNote3 = lNotes.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                // CPhoto is rebuilt from the prefixed names and stripped notes
                                // whether or not the uploads succeeded; the length rules match the
                                // audit results.
                                CurrentHazardHunter.CPhoto = "";

                                if (tLine1 != null && tLine1.Length > 6)
                                {
                                    CurrentHazardHunter.CPhoto = tLine1;
                                    if (tNote1 != null && tNote1.Length > 1)
                                    {
                                        CurrentHazardHunter.CPhoto += "|" + tNote1;
                                    }
                                }

                                if (tLine2 != null && tLine2.Length > 6)
                                {
                                    CurrentHazardHunter.CPhoto += tLine2;
                                    if (tNote2 != null && tNote2.Length > 1)
                                    {
                                        CurrentHazardHunter.CPhoto += "|" + tNote2;
                                    }
                                }

                                if (tLine3 != null && tLine3.Length > 6)
                                {
                                    CurrentHazardHunter.CPhoto += tLine3;
                                    if (tNote3 != null && tNote3.Length > 1)
                                    {
                                        CurrentHazardHunter.CPhoto += "|" + tNote3;
                                    }
                                }

                                CurrentHazardHunter.Photo_Base64For_Img1 = "";
                                CurrentHazardHunter.Photo_Base64For_Img2 = "";
                                CurrentHazardHunter.Photo_Base64For_Img3 = "";
                            }

                            // A hazard with any failed photo is not posted, and one the service
                            // does not take is not marked. Either keeps Status "N" and is counted
                            // as a failure for the message.
                            if (lAnyPhotoFailures == false && await new ServicesManager().PostFor_HazardHunter(CurrentHazardHunter) > 0)
                            {
                                // The status becomes "S" once the service has taken the hazard.
                                CurrentHazardHunter.Status = "S";
                                ctx.UpdateHazardHunter(CurrentHazardHunter);
                                // Counted only after the status update, so a hazard that reaches
                                // this line is both posted and saved as "S".
                                nHazardsUploaded += 1;
                            }
                            else
                            {
                                nFailureCount += 1;
                            }

                        }

                        // With three hazards sent and one failed, the message reads "3 Hazards
                        // Uploaded", followed by a line saying 1 hazard upload failed and asking
                        // for another upload.
                        ImgFor_Upload.IsEnabled = false;
                        string strMessageToUploadUser = nHazardsUploaded.ToString() + " Hazards Uploaded";
                        if (nFailureCount > 0)
                        {
                            strMessageToUploadUser += "\n" + nFailureCount.ToString() + " Hazard Uploads Failed.\n\nPlease upload again from the Login Screen.";
                        }

                        DialogHelper.HideLoading();
                        // The summary is shown and the page reloaded. Failed hazards keep Status
                        // "N", so a later call tries them again.
                        await this.DisplayAlert("Upload Complete", strMessageToUploadUser, "OK");
                        Application.Current.MainPage = new LoginPage();
                        return;
                    }
                    else
                    {
                        //nothing to upload.  Check actions:
                        try
                        {
                            // Reached only when neither audits nor hazards are pending. Each local
                            // existing action of cActionType "S" points through Act_Npk to a saved
                            // record that carries the data to post.
                            List<LExisting_Actions> ListOfExistingAction = ctx.GetAllExisting_Actions().Where(p => p.cActionType == "S").ToList();

                            if (ListOfExistingAction.Count() > 0)
                            {
                                bool datainserted = false;
                                foreach (var itemtodelete in ListOfExistingAction.Where(p => p.cActionType == "S").ToList())
                                {
                                    // An entry with no saved record is skipped here and also left
                                    // alone by the delete loop below.
                                    LSaved_Existing_Action objForExAction = ctx.GetSpecificSavedExistingAction(itemtodelete.Act_Npk);

                                    if (objForExAction != null)
                                    {
                                        // Only the slot 1 photo is uploaded and kept in the
                                        // rebuilt Photo. A "Fail" reply throws into the handler at
                                        // the end of this branch.
                                        if (!String.IsNullOrWhiteSpace(objForExAction.Photo))
                                        {
                                            objForExAction.PhotoName = !string.IsNullOrWhiteSpace(objForExAction.PhotoName) ? objForExAction.PhotoName : "";
                                            objForExAction.PhotoNote = !string.IsNullOrWhiteSpace(objForExAction.PhotoNote) ? objForExAction.PhotoNote : "";
                                            string[] lNames1 = System.Text.RegularExpressions.Regex.Split(objForExAction.PhotoName, "\\|");
                                            string[] lNotes1 = System.Text.RegularExpressions.Regex.Split(objForExAction.PhotoNote, "\\|");
                                            string[] lines1 = System.Text.RegularExpressions.Regex.Split(objForExAction.Photo, "\\|");

                                            foreach (string line in lines1)
                                            {
                                                if (objForExAction.Photo != null && line.StartsWith("{-1-}") && (objForExAction.Photo != ""))
                                                {
                                                    if (await PhotoUploader(line.Substring(5), lNames1.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail") throw new Exception("A photo upload failed");
                                                }
                                            }
                                            string tLine11 = lNames1.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                            string tNote11 = lNotes1.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                            objForExAction.Photo = "";
                                            if (tLine11 != null && tLine11.Length > 6)
                                            {
                                                objForExAction.Photo = tLine11;
                                                if (tNote11 != null && tNote11.Length > 1)
                                                {
                                                    objForExAction.Photo += "|" + tNote11;
                                                }
                                            }
                                        }

                                        //again server check here
                                        int ReturnedExistingActionNPK = await new ServicesManager().PostExistingAction(objForExAction);
                                        // Any refused post ends the run at once, before the batch
                                        // call and before any local row is deleted, so all entries
                                        // are tried again next time.
                                        if (ReturnedExistingActionNPK > 0)
                                        {
                                            datainserted = true;
                                        }
                                        else
                                        {

                                            datainserted = false;
                                            DialogHelper.HideLoading();
                                            await DisplayAlert("Unsuccess", "Detail: Existing Actions couldn't upload", "OK");
                                            Application.Current.MainPage = new LoginPage();
                                            return;

                                        }



                                    }
                                }
                                // datainserted is true only when at least one saved record was
                                // found and every post succeeded. When no record was found, none
                                // of the steps below run.
                                if (datainserted)
                                {

                                    // Called once for the whole batch after all posts; the reply
                                    // must be exactly OK in double quotes.
                                    string quickcheckresult = await new ServicesManager().QuickPostExistingAction();

                                    if (quickcheckresult != "\"OK\"")
                                    {
                                        DialogHelper.HideLoading();
                                        await DisplayAlert("Unsuccess", "Detail:" + quickcheckresult, "OK");
                                        Application.Current.MainPage = new LoginPage();
                                        return;

                                    }


                                    // Both the local existing action and its saved record are
                                    // deleted only after the batch call succeeded. The saved
                                    // record is fetched again by Act_Npk, and entries without one
                                    // are kept.
                                    foreach (var itemtodelete in ListOfExistingAction.Where(p => p.cActionType == "S").ToList())
                                    {
                                        LSaved_Existing_Action objForExAction = ctx.GetSpecificSavedExistingAction(itemtodelete.Act_Npk);

                                        if (objForExAction != null)
                                        {
                                            ctx.DeleteSpecific_LExisting_Action(itemtodelete);
                                            ctx.DeleteSpecificLSaved_Existing_Action(objForExAction);
                                        }
                                    }
                                    DialogHelper.HideLoading();



                                    // ImgFor_Upload is hidden, and then a new LoginPage replaces
                                    // this one.
                                    ImgFor_Upload.IsVisible = false;
                                    Application.Current.MainPage = new LoginPage();
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors in the existing-action path, including a photo "Fail", are
                            // shown but not logged, and the page stays in place.
                            DialogHelper.HideLoading();
                            await DisplayAlert("Exception occurred!", "Description : " + ex.Message, "OK");
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Handles anything not caught inside: the message is logged under
                // LoginPage/UploadProcess and the page is reloaded without an alert, while records
                // not yet marked stay pending.
                DialogHelper.HideLoading();
                using (FileHelper objFileHelper = new FileHelper())
                {
                    objFileHelper.WriteText(ex.Message, "LoginPage/UploadProcess");
                }
                Application.Current.MainPage = new LoginPage();
            }
        }



    }

}
