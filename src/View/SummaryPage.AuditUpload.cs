/*
 * Uploads this user's pending audits for the current location and audit to the server, one audit
 * at a time, as a chain of dependent posts. Each audit is posted first. The key the server returns
 * replaces the local key as the link on the audit's pre/post answers and results, and each
 * result's returned key in turn links its level 2 and level 3 actions. Photos and signatures named
 * by these records are uploaded before the record itself is posted, and the record's photo fields
 * are rebuilt into the form the service receives. After pending existing actions are posted, the
 * server is asked to process the audit, and only a quoted OK reply leads to local cleanup and
 * status "S". Some failures only raise an alert and carry on; others end the run and leave the
 * audit at "N", so the same query finds it again next time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace QuaveVan.View
{
    public partial class SummaryPage : ContentPage
    {
        /// <summary>
        /// Runs the whole upload from the page. Being async void, it reports every failure through
        /// alerts and its own catch blocks, not to a caller. It reads the page's Location_NPK,
        /// luser and UploadLater and the NavParams values. Several exit paths reset
        /// baseViewModel.IsBusyFRL, listViewFor_Slevel1 and the selected survey level, but they
        /// differ in which of these they reset, so check each path when adding a new exit.
        /// </summary>
        private async void UploadProcess()
        {
            // Both keys start at -1, and the code treats only values above zero as a successful
            // post. The audit key links every child record of the audit. The result key links the
            // actions of the result currently being posted.
            int ReturnedAuditNPK = -1;
            int ReturnedAuditResultNPK = -1;

            // Without a connection nothing is read or changed locally, so the audits keep their
            // status and can be sent later.
            if (!App.IsConnected)
            {
                await DisplayAlert("NO WIFI SIGNAL", "No Signal transfer later", "OK");
                return;
            }

            try
            {
                // One local database context serves every read and write in the run. It is
                // disposed when the run ends, including on each early return.
                using (var ctx = new LocalDB())
                {
                    // Collects, for each result of the audit in progress, its sl3 key or else its
                    // sl2 key. After the server processes the audit, these keys select the new
                    // local level 2 and level 3 actions to delete.
                    var ListOfSavedResultNlink = new List<int>();
                    // Gathers the existing actions the server accepted. Unlike the key list above,
                    // it is not cleared per audit, so it spans the whole run.
                    var ListOfExistingActions = new List<LSaved_Existing_Action>();

                    // Selects this user's audits for the current location, location level and
                    // audit that are still "I" or "N". A finished upload sets "S" and drops out of
                    // this query, while an audit whose upload stopped part way stays "N" and
                    // returns here next time. Example: an "I" audit is set to "N" before posting;
                    // if its result post then fails, it is still "N" on the next call.
                    var auditsToBeUploaded = ctx.GetAllLSaved_Audits().Where(p => (p.Status == "I" || p.Status == "N") && p.Tier_Npk == Location_NPK && p.Tier_Level == NavParams.LocationLevel && p.Audit_Npk == NavParams.AuditNpk && p.User_Npk == luser.UserID).Select(p => p).ToList();
                    if (auditsToBeUploaded.Count() > 0)
                    {
                        // The idle timer manager is called with true before any audit is sent and
                        // with false only after the server has processed an audit. Each manager is
                        // disposed right after its single call.
                        using (IdleTimerManager itm = new IdleTimerManager())
                        {
                            itm.IdleController(true);
                        }

                        foreach (var item in auditsToBeUploaded)
                        {
                            #region Saving Audit

                            // Cleared per audit so that only the result keys of the audit that
                            // just succeeded drive the deletions further down.
                            ListOfSavedResultNlink.Clear();

                            // The status is written as "N" before anything is sent, so an audit
                            // that fails part way is stored as "N" and stays in the upload query.
                            item.Status = "N";
                            ctx.UpdateSavedAudit(item);

                            // Marks the selected event as uploaded and completed. This happens
                            // before the audit is posted, so the event's state does not wait on
                            // the outcome of the upload. A SelectedEventID of -1 or lower means no
                            // event is chosen, and the block is skipped.
                            if (App.IsEventModeOn && NavParams.SelectedEventID > -1)
                            {
                                var aevent = ctx.GetSpecificAuditEventByNpk(NavParams.SelectedEventID);
                                aevent.AuditStatus = "Upload";
                                aevent.ColorBg = "#0000ff";
                                aevent.IsCompleted = true;
                                aevent.Icon = "\uF382";
                                ctx.UpdateSpecificAuditEvent(aevent);
                            }

                            // The audit photo is uploaded first and its name stored in
                            // Audit_Photo, so the posted audit record names a file sent just
                            // before it. The result of this upload is not checked.
                            if (item.isAuditPhotoOn && !string.IsNullOrWhiteSpace(item.AuditPhotoPath))
                            {
                                item.Audit_Photo = item.AuditPhotoName;
                                await PhotoUploader(item.AuditPhotoPath, item.AuditPhotoName);
                            }

                            // Local device time, set just before the post so that it records when
                            // the audit was sent.
                            item.SendDateTime = DateTime.Now;

                            // The server's key for the new audit. It replaces the local npk as the
                            // link on pre/post answers and results below. Zero or less sends
                            // control to the else branch at the end of the loop body.
                            ReturnedAuditNPK = await new ServicesManager().PostFor_SavedAudits(item);


                            #endregion

                            #region Signature 1 and 2 Upload

                            // Everything in this branch depends on the server key, so no child
                            // record is posted for an audit the server rejected.
                            if (ReturnedAuditNPK > 0)
                            {
                                #region Signature

                                // A signature is sent only when both its name and its base64 data
                                // are present, so a named signature with no image is skipped.
                                if (!string.IsNullOrWhiteSpace(item.Signature1) && !string.IsNullOrWhiteSpace(item.Signature1Base64))
                                {
                                    // Remove drops the last four characters of the stored name, so
                                    // "sig1.png" is uploaded as "sig1". A name shorter than four
                                    // characters makes Remove throw, and the outermost catch then
                                    // ends the run.
                                    await UploadSignature(item.Signature1Base64, item.Signature1.Remove(item.Signature1.Length - 4));
                                }

                                if (!string.IsNullOrWhiteSpace(item.Signature2) && !string.IsNullOrWhiteSpace(item.Signature2Base64))
                                {
                                    await UploadSignature(item.Signature2Base64, item.Signature2.Remove(item.Signature2.Length - 4));
                                }

                                #endregion

                                #region Pre and Post setting
                                try
                                {
                                    #region Pre and post uploading
                                    // Pre/post answers are found by the audit's local npk, because
                                    // their nlink still holds that key until it is overwritten
                                    // below.
                                    var AllSavedPrePostsOfThatAudit = ctx.GetAllLSaved_PrePosts().Where(p => p.nlink == item.npk).ToList();
                                    if (AllSavedPrePostsOfThatAudit.Count() > 0)
                                    {
                                        foreach (var itemForPrePost in AllSavedPrePostsOfThatAudit)
                                        {
                                            // The answer sent depends on the question type, and
                                            // types not listed keep their stored answer. For types
                                            // 1, 6, 7 and 8 the photo names can replace the typed
                                            // answer.
                                            switch (itemForPrePost.type)
                                            {
                                                case 1:
                                                    #region Block for foto
                                                    // For type 1, only a "Not Applicable" answer is
                                                    // swapped for the photo names; any other answer is
                                                    // sent as stored.
                                                    if (itemForPrePost.canswer == "Not Applicable")
                                                    {
                                                        itemForPrePost.canswer = itemForPrePost.PhotoNames;
                                                    }
                                                    #endregion
                                                    break;
                                                case 6:
                                                    #region Block for foto
                                                    // Type 6 always sends the photo names as the answer,
                                                    // even when they are null or blank.
                                                    itemForPrePost.canswer = itemForPrePost.PhotoNames;
                                                    #endregion
                                                    break;
                                                case 7:
                                                    #region Block for C type
                                                    // Type 7 sends "name|notes", with the first five
                                                    // characters cut from PhotoNames and blank notes
                                                    // sent as an empty string. For example, PhotoNames
                                                    // "{-1-}p.jpg" with no notes gives "p.jpg|". A null
                                                    // PhotoNames, or one shorter than five characters,
                                                    // makes Substring throw, and the catch below then
                                                    // ends the upload.
                                                    itemForPrePost.canswer = string.Format("{0}|{1}", itemForPrePost.PhotoNames.Substring(5), !string.IsNullOrWhiteSpace(itemForPrePost.PhotoNotes) ? itemForPrePost.PhotoNotes : "");
                                                    // The file is sent only when CPhoto holds a path.
                                                    // The path and the name each lose their first five
                                                    // characters, and the upload's outcome is not acted
                                                    // on.
                                                    if (!string.IsNullOrWhiteSpace(itemForPrePost.CPhoto))
                                                    {
                                                        if (await PhotoUploader(itemForPrePost.CPhoto.Substring(5), itemForPrePost.PhotoNames.Substring(5)) == "Success")
                                                        {
                                                        }
                                                    }
                                                    #endregion
                                                    break;
                                                case 8:
                                                    #region Block for foto
                                                    // Type 8 sends the photo names, or an empty string
                                                    // when they are null or blank.
                                                    itemForPrePost.canswer = !string.IsNullOrWhiteSpace(itemForPrePost.PhotoNames) ? itemForPrePost.PhotoNames : "";
                                                    #endregion
                                                    break;
                                                case 9:
                                                    #region Block for foto
                                                    // Type 9 keeps its answer and only clears the photo
                                                    // names before posting.
                                                    itemForPrePost.PhotoNames = "";
                                                    #endregion
                                                    break;
                                            }
                                            // Relinks the answer to the server audit key, and this
                                            // in-memory value is what the post carries.
                                            itemForPrePost.nlink = ReturnedAuditNPK;
                                            // A post returning zero or less only shows an alert.
                                            // The loop goes on with the next answer, and the audit
                                            // upload continues.
                                            if (await new ServicesManager().PostFor_Saved_PrePost(itemForPrePost) <= 0)
                                            {
                                                await DisplayAlert("Result of Pre and Post Upload", "Uploading Pre or Post questions returned 0", "OK");
                                            }
                                        }
                                    }
                                    #endregion
                                }
                                catch (Exception e)
                                {
                                    // A failure in the pre/post block ends the upload, as one
                                    // while posting results does, and the audit remains "N".
                                    await DisplayAlert("Unsuccess!..", "Uploading Pre or Post questions returned fail here is the detail" + e.Message, "OK");
                                    // Returns the page to its list state: the busy flag is
                                    // cleared, the level list is shown and the selected survey
                                    // level is reset.
                                    baseViewModel.IsBusyFRL = false;
                                    listViewFor_Slevel1.IsVisible = true;
                                    NavParams.SLNpk = 0;
                                    NavParams.SLvl = 0;
                                    return;
                                }
                                #endregion

                                try
                                {
                                    #region Section For Saved_Result

                                    // Results are selected by the audit's local npk. Where is
                                    // deferred, so the filter runs as the loop enumerates, and
                                    // each result is posted before the next one is read.
                                    var AllSaved_ResultForUpload = ctx.GetAllLSaved_Results().Where(p => p.nlink == item.npk);
                                    // Shared by the result, action and existing-action blocks.
                                    // Each block assigns both arrays before reading them, so no
                                    // values carry over between records.
                                    string[] linesForNames;
                                    string[] linesForNotes;
                                    foreach (var objForResult in AllSaved_ResultForUpload)
                                    {
                                        // The result is relinked to the server audit key and its
                                        // scores are zeroed before posting, so the scores held on
                                        // the device are not what is sent.
                                        objForResult.nlink = ReturnedAuditNPK;
                                        objForResult.nscore = 0;
                                        objForResult.nmaxscore = 0;

                                        // Records the level 3 key when it is above zero, otherwise
                                        // the level 2 key. sl3_npk must have a value, and so must
                                        // sl2_npk whenever sl3 is zero or less; otherwise Value
                                        // throws and the outer catch ends the upload. Example: sl3
                                        // 0 with sl2 41 adds 41, and sl3 7 adds 7.
                                        ListOfSavedResultNlink.Add(objForResult.sl3_npk.Value > 0 ? objForResult.sl3_npk.Value : objForResult.sl2_npk.Value);

                                        #region Section For Restructuring Photo Strings for WebService
                                        // cPhoto, PhotoNames and PhotoNotes are "|"-separated
                                        // lists whose entries start with a five-character slot
                                        // tag, {-1-}, {-2-} or {-3-). Entries with the same tag
                                        // belong together across the three lists, and this block
                                        // runs only when cPhoto lists something.
                                        if (!string.IsNullOrWhiteSpace(objForResult.cPhoto))
                                        {
                                            // Null or blank names and notes become empty strings
                                            // so the splits below have input. An empty string
                                            // splits into one empty entry, which matches no tag.
                                            objForResult.PhotoNames = !string.IsNullOrWhiteSpace(objForResult.PhotoNames) ? objForResult.PhotoNames : "";
                                            objForResult.PhotoNotes = !string.IsNullOrWhiteSpace(objForResult.PhotoNotes) ? objForResult.PhotoNotes : "";
                                            linesForNames = System.Text.RegularExpressions.Regex.Split(objForResult.PhotoNames, @"\|");
                                            linesForNotes = System.Text.RegularExpressions.Regex.Split(objForResult.PhotoNotes, @"\|");
                                            string[] F1Lines = System.Text.RegularExpressions.Regex.Split(objForResult.cPhoto, @"\|");
                                            // Each tagged cPhoto entry is a local file path. It is
                                            // uploaded under the PhotoNames entry with the same
                                            // tag, with the tag removed from both. A slot is sent
                                            // only when its base64 field holds data, and the first
                                            // name carrying a given tag is the one used.
                                            foreach (var aMergedItem in F1Lines)
                                            {
                                                string PhotoInMergedString = aMergedItem;
                                                #region Cphoto block
                                                if (objForResult.Photo_Base64For_Img1 != null && PhotoInMergedString.StartsWith("{-1-}") && objForResult.Photo_Base64For_Img1 != "")
                                                {
                                                    // A "Fail" from the uploader throws, and the catch
                                                    // around the result block turns that into an alert
                                                    // and an ended upload, with the audit left at "N".
                                                    // If no name carries the tag, null is passed as the
                                                    // name.
                                                    if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                    {
                                                        throw new Exception("A photo upload failed");
                                                    }
                                                }
                                                if (objForResult.Photo_Base64For_Img2 != null && PhotoInMergedString.StartsWith("{-2-}") && objForResult.Photo_Base64For_Img2 != "")
                                                {
                                                    if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                    {
                                                        throw new Exception("A photo upload failed");
                                                    }
                                                }
                                                if (objForResult.Photo_Base64For_Img3 != null && PhotoInMergedString.StartsWith("{-3-}") && objForResult.Photo_Base64For_Img3 != "")
                                                {
                                                    if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                    {
                                                        throw new Exception("A photo upload failed");
                                                    }
                                                }
                                                #endregion
                                            }
                                            // The names keep their slot tag while the notes lose
                                            // theirs, so the rebuilt cPhoto still marks where each
                                            // slot starts.
                                            string newPhoto1 = linesForNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                            string newNote1 = linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                            string newPhoto2 = linesForNames.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                            string newNote2 = linesForNotes.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                            string newPhoto3 = linesForNames.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                            string newNote3 = linesForNotes.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                            // cPhoto is rebuilt from names and notes instead of
                                            // local paths. A slot adds its tagged name when the
                                            // name is longer than six characters (the tag plus at
                                            // least two), then "|" and its note when the note is
                                            // longer than one character. Slots are joined with no
                                            // separator. Example: names "{-1-}a.jpg|{-2-}b.jpg"
                                            // and notes "{-1-}dent|{-2-}x" give
                                            // "{-1-}a.jpg|dent{-2-}b.jpg", because the
                                            // one-character note "x" is dropped.
                                            objForResult.cPhoto = "";
                                            if (newPhoto1 != null && newPhoto1.Length > 6)
                                            {
                                                objForResult.cPhoto = newPhoto1;
                                                if (newNote1 != null && newNote1.Length > 1)
                                                    objForResult.cPhoto = objForResult.cPhoto + "|" + newNote1;
                                            }
                                            if (newPhoto2 != null && newPhoto2.Length > 6)
                                            {
                                                objForResult.cPhoto = objForResult.cPhoto + newPhoto2;
                                                if (newNote2 != null && newNote2.Length > 1)
                                                    objForResult.cPhoto = objForResult.cPhoto + "|" + newNote2;
                                            }
                                            if (newPhoto3 != null && newPhoto3.Length > 6)
                                            {
                                                objForResult.cPhoto = objForResult.cPhoto + newPhoto3;
                                                if (newNote3 != null && newNote3.Length > 1)
                                                    objForResult.cPhoto = objForResult.cPhoto + "|" + newNote3;
                                            }
                                            // The base64 data is cleared once the photos are sent,
                                            // so the result post does not carry the image data.
                                            objForResult.Photo_Base64For_Img1 = "";
                                            objForResult.Photo_Base64For_Img2 = "";
                                            objForResult.Photo_Base64For_Img3 = "";
                                        }
                                        #endregion
                                        // The server key for this result. The result's actions are
                                        // relinked to it, and zero or less ends the whole upload
                                        // in the else branch below.
                                        ReturnedAuditResultNPK = await new ServicesManager().PostFor_SavedResults(objForResult);



                                        #region Part For Saved_Action

                                        if (ReturnedAuditResultNPK > 0)
                                        {
                                            // Errors in this block only raise an alert. The loop
                                            // continues with the next result, so a failed action
                                            // block does not keep the audit from being processed.
                                            try
                                            {
                                                // Level 2 actions are matched by the result's local
                                                // npk, which is still on objForResult because only
                                                // its nlink was replaced.
                                                var AllSavedActionsRelatedToAuditAndResult = ctx.GetAllLSaved_Actions().Where(p => p.nLink == objForResult.npk && p.nActionLevel == 2).Select(p => p).ToList();

                                                if (AllSavedActionsRelatedToAuditAndResult.Count() > 0)
                                                {
                                                    foreach (var itemForSavedAction in AllSavedActionsRelatedToAuditAndResult)
                                                    {
                                                        #region Structuring Objact for WebService Post

                                                        var objForSavedAction = itemForSavedAction;
                                                        // Before posting, the local key is zeroed and the
                                                        // link points at the server's result key, so the
                                                        // action is posted under the result just created.
                                                        objForSavedAction.npk = 0;
                                                        objForSavedAction.nLink = ReturnedAuditResultNPK;
                                                        objForSavedAction.nActionLevel = 2;
                                                        // Null or blank text fields are sent as empty
                                                        // strings.
                                                        objForSavedAction.cAction = !string.IsNullOrWhiteSpace(objForSavedAction.cAction) ? objForSavedAction.cAction : "";
                                                        objForSavedAction.cNotes = !string.IsNullOrWhiteSpace(objForSavedAction.cNotes) ? objForSavedAction.cNotes : "";
                                                        objForSavedAction.cResponsible = !string.IsNullOrWhiteSpace(objForSavedAction.cResponsible) ? objForSavedAction.cResponsible : "";
                                                        objForSavedAction.cActionStatus = !string.IsNullOrWhiteSpace(objForSavedAction.cActionStatus) ? objForSavedAction.cActionStatus : "";

                                                        #region Section For Resturcturing Photo
                                                        // Slots are handled as for results, with one
                                                        // difference: the uploader's outcome is not acted on
                                                        // here, so a failed photo upload does not stop the
                                                        // action from being posted.
                                                        if (!string.IsNullOrWhiteSpace(objForSavedAction.cPhoto))
                                                        {
                                                            objForSavedAction.PhotoNames = !string.IsNullOrWhiteSpace(objForSavedAction.PhotoNames) ? objForSavedAction.PhotoNames : "";
                                                            objForSavedAction.PhotoNotes = !string.IsNullOrWhiteSpace(objForSavedAction.PhotoNotes) ? objForSavedAction.PhotoNotes : "";
                                                            linesForNames = System.Text.RegularExpressions.Regex.Split(objForSavedAction.PhotoNames, @"\|");
                                                            linesForNotes = System.Text.RegularExpressions.Regex.Split(objForSavedAction.PhotoNotes, @"\|");
                                                            string[] F1Lines = System.Text.RegularExpressions.Regex.Split(objForSavedAction.cPhoto, @"\|");
                                                            foreach (var aMergedItem in F1Lines)
                                                            {
                                                                string PhotoInMergedString = aMergedItem;
                                                                #region Cphoto block
                                                                if (objForSavedAction.Photo_Base64For_Img1 != null && PhotoInMergedString.StartsWith("{-1-}") && objForSavedAction.Photo_Base64For_Img1 != "")
                                                                {
                                                                    if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success")
                                                                    {

                                                                    }
                                                                }
                                                                if (objForSavedAction.Photo_Base64For_Img2 != null && PhotoInMergedString.StartsWith("{-2-}") && objForSavedAction.Photo_Base64For_Img2 != "")
                                                                {
                                                                    if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success")
                                                                    {

                                                                    }
                                                                }
                                                                if (objForSavedAction.Photo_Base64For_Img3 != null && PhotoInMergedString.StartsWith("{-3-}") && objForSavedAction.Photo_Base64For_Img3 != "")
                                                                {

                                                                    if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success")
                                                                    {
                                                                    }
                                                                }
                                                                #endregion
                                                            }
                                                            // Rebuilt the same way as the result's cPhoto. Each
                                                            // tagged name longer than six characters is added,
                                                            // followed by "|" and its note when the note is
                                                            // longer than one character.
                                                            string newPhoto1 = linesForNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                            string newNote1 = linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                            string newPhoto2 = linesForNames.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                                            string newNote2 = linesForNotes.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                            string newPhoto3 = linesForNames.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                                            string newNote3 = linesForNotes.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                            objForSavedAction.cPhoto = "";
                                                            if (newPhoto1 != null && newPhoto1.Length > 6)
                                                            {
                                                                objForSavedAction.cPhoto = newPhoto1;
                                                                if (newNote1 != null && newNote1.Length > 1)
                                                                    objForSavedAction.cPhoto = objForSavedAction.cPhoto + "|" + newNote1;
                                                            }
                                                            if (newPhoto2 != null && newPhoto2.Length > 6)
                                                            {
                                                                objForSavedAction.cPhoto = objForSavedAction.cPhoto + newPhoto2;
                                                                if (newNote2 != null && newNote2.Length > 1)
                                                                    objForSavedAction.cPhoto = objForSavedAction.cPhoto + "|" + newNote2;

                                                            }
                                                            if (newPhoto3 != null && newPhoto3.Length > 6)
                                                            {
                                                                objForSavedAction.cPhoto = objForSavedAction.cPhoto + newPhoto3;
                                                                if (newNote3 != null && newNote3.Length > 1)
                                                                    objForSavedAction.cPhoto = objForSavedAction.cPhoto + "|" + newNote3;
                                                            }

                                                            // Cleared so that the action post does not carry the
                                                            // image data.
                                                            objForSavedAction.Photo_Base64For_Img1 = "";
                                                            objForSavedAction.Photo_Base64For_Img2 = "";
                                                            objForSavedAction.Photo_Base64For_Img3 = "";

                                                        }
                                                        #endregion

                                                        #endregion
                                                        // A post returning zero or less shows the returned
                                                        // number in an alert, and the loop moves on to the
                                                        // next action.
                                                        int actionPostResult = await new ServicesManager().PostFor_SavedActions(objForSavedAction);
                                                        if (actionPostResult <= 0)
                                                        {
                                                            await DisplayAlert("Action Upload Result", " Action Upload Result : FailResult Num :" + actionPostResult.ToString(), "OK");
                                                        }
                                                    };
                                                }

                                                // The result's level 3 actions come next. They are
                                                // handled like level 2 except for the level they are
                                                // matched on and posted with.
                                                var AllSavedActionForLvl3 = ctx.GetAllLSaved_Actions().Where(p => p.nLink == objForResult.npk && p.nActionLevel == 3).Select(p => p).ToList();

                                                if (AllSavedActionForLvl3.Count() > 0)
                                                {
                                                    foreach (var itemForSavedAction1 in AllSavedActionForLvl3)
                                                    {
                                                        #region Formating Objact to Post

                                                        var objForSavedAction = itemForSavedAction1;
                                                        objForSavedAction.npk = 0;
                                                        objForSavedAction.nLink = ReturnedAuditResultNPK;
                                                        objForSavedAction.nActionLevel = 3;
                                                        objForSavedAction.cAction = !string.IsNullOrWhiteSpace(objForSavedAction.cAction) ? objForSavedAction.cAction : "";
                                                        objForSavedAction.cNotes = !string.IsNullOrWhiteSpace(objForSavedAction.cNotes) ? objForSavedAction.cNotes : "";
                                                        objForSavedAction.cResponsible = !string.IsNullOrWhiteSpace(objForSavedAction.cResponsible) ? objForSavedAction.cResponsible : "";
                                                        objForSavedAction.cActionStatus = !string.IsNullOrWhiteSpace(objForSavedAction.cActionStatus) ? objForSavedAction.cActionStatus : "";

                                                        #region Section For Resturcturing Photo
                                                        // Slot handling is the same as in the level 2 block,
                                                        // and upload outcomes are not acted on here either.
                                                        if (!string.IsNullOrWhiteSpace(objForSavedAction.cPhoto))
                                                        {
                                                            objForSavedAction.PhotoNames = !string.IsNullOrWhiteSpace(objForSavedAction.PhotoNames) ? objForSavedAction.PhotoNames : "";
                                                            objForSavedAction.PhotoNotes = !string.IsNullOrWhiteSpace(objForSavedAction.PhotoNotes) ? objForSavedAction.PhotoNotes : "";
                                                            linesForNames = System.Text.RegularExpressions.Regex.Split(objForSavedAction.PhotoNames, @"\|");
                                                            linesForNotes = System.Text.RegularExpressions.Regex.Split(objForSavedAction.PhotoNotes, @"\|");
                                                            string[] F1Lines = System.Text.RegularExpressions.Regex.Split(objForSavedAction.cPhoto, @"\|");
                                                            foreach (var aMergedItem in F1Lines)
                                                            {
                                                                string PhotoInMergedString = aMergedItem;
                                                                #region Cphoto block
                                                                if (objForSavedAction.Photo_Base64For_Img1 != null && PhotoInMergedString.StartsWith("{-1-}") && objForSavedAction.Photo_Base64For_Img1 != "")
                                                                {
                                                                    if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success")
                                                                    {

                                                                    }
                                                                }
                                                                if (objForSavedAction.Photo_Base64For_Img2 != null && PhotoInMergedString.StartsWith("{-2-}") && objForSavedAction.Photo_Base64For_Img2 != "")
                                                                {
                                                                    if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success")
                                                                    {

                                                                    }
                                                                }
                                                                if (objForSavedAction.Photo_Base64For_Img3 != null && PhotoInMergedString.StartsWith("{-3-}") && objForSavedAction.Photo_Base64For_Img3 != "")
                                                                {

                                                                    if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success")
                                                                    {
                                                                    }
                                                                }
                                                                #endregion
                                                            }
                                                            // Same rebuild as for level 2 actions, with the same
                                                            // length limits for names and notes.
                                                            string newPhoto1 = linesForNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                            string newNote1 = linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                            string newPhoto2 = linesForNames.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                                            string newNote2 = linesForNotes.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                            string newPhoto3 = linesForNames.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                                            string newNote3 = linesForNotes.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                            objForSavedAction.cPhoto = "";
                                                            if (newPhoto1 != null && newPhoto1.Length > 6)
                                                            {
                                                                objForSavedAction.cPhoto = newPhoto1;
                                                                if (newNote1 != null && newNote1.Length > 1)
                                                                    objForSavedAction.cPhoto = objForSavedAction.cPhoto + "|" + newNote1;
                                                            }
                                                            if (newPhoto2 != null && newPhoto2.Length > 6)
                                                            {
                                                                objForSavedAction.cPhoto = objForSavedAction.cPhoto + newPhoto2;
                                                                if (newNote2 != null && newNote2.Length > 1)
                                                                    objForSavedAction.cPhoto = objForSavedAction.cPhoto + "|" + newNote2;

                                                            }
                                                            if (newPhoto3 != null && newPhoto3.Length > 6)
                                                            {
                                                                objForSavedAction.cPhoto = objForSavedAction.cPhoto + newPhoto3;
                                                                if (newNote3 != null && newNote3.Length > 1)
                                                                    objForSavedAction.cPhoto = objForSavedAction.cPhoto + "|" + newNote3;
                                                            }

                                                            objForSavedAction.Photo_Base64For_Img1 = "";
                                                            objForSavedAction.Photo_Base64For_Img2 = "";
                                                            objForSavedAction.Photo_Base64For_Img3 = "";
                                                        }
                                                        #endregion
                                                        #endregion
                                                        // A failed post alerts with the returned number, and
                                                        // the loop moves on.
                                                        int actionPostResult = await new ServicesManager().PostFor_SavedActions(objForSavedAction);
                                                        if (actionPostResult <= 0)
                                                        {
                                                            await DisplayAlert("Action Upload Result", " Action Upload Result : FailResult Num :" + actionPostResult.ToString(), "OK");
                                                        }
                                                    }
                                                }

                                            }
                                            catch (Exception ex)
                                            {
                                                // The alert is the only effect, and control goes on
                                                // to the next result.
                                                await DisplayAlert("Fail!...", "While Uploading Saved_Action Error occured and Description of error is:" + ex.Message, "OK");
                                            }
                                        }

                                        #endregion
                                        else
                                        {
                                            // A rejected result ends the whole run with the audit
                                            // still "N". The busy flag and the list are reset
                                            // here, but NavParams.SLNpk and SLvl are left as they
                                            // are. Records already posted for this audit are not
                                            // withdrawn.
                                            await DisplayAlert("Post s.result Fail!...", "Error occured while transfer and upload process was cancel.  Please contact Contoso", "OK");
                                            baseViewModel.IsBusyFRL = false;
                                            listViewFor_Slevel1.IsVisible = true;
                                            return;
                                        }
                                    }

                                    #endregion
                                    try
                                    {
                                        #region Section For Existing Actions

                                        // Takes every existing action in the local store with
                                        // Status below 3, not only those tied to this audit.
                                        // Status 3 is set further down once the server processes
                                        // an audit, which keeps an action from being sent again.
                                        var pendingExistingActions = ctx.GetAllLSaved_Existing_Actions().Where(p => p.Status < 3).ToList();

                                        if (pendingExistingActions.Count() > 0)
                                        {
                                            foreach (var objForExAction in pendingExistingActions)
                                            {
                                                // Photo, PhotoName and PhotoNote use the same tagged
                                                // "|" lists as results.
                                                if (!string.IsNullOrWhiteSpace(objForExAction.Photo))
                                                {
                                                    objForExAction.PhotoName = !string.IsNullOrWhiteSpace(objForExAction.PhotoName) ? objForExAction.PhotoName : "";
                                                    objForExAction.PhotoNote = !string.IsNullOrWhiteSpace(objForExAction.PhotoNote) ? objForExAction.PhotoNote : "";
                                                    // Only slot {-1-} is handled.
                                                    linesForNames = System.Text.RegularExpressions.Regex.Split(objForExAction.PhotoName, @"\|");
                                                    linesForNotes = System.Text.RegularExpressions.Regex.Split(objForExAction.PhotoNote, @"\|");
                                                    string[] F1Lines = System.Text.RegularExpressions.Regex.Split(objForExAction.Photo, @"\|");
                                                    foreach (var aMergedItem in F1Lines)
                                                    {
                                                        #region Cphoto block
                                                        if (objForExAction.Photo != null && aMergedItem.StartsWith("{-1-}") && objForExAction.Photo != "")
                                                        {
                                                            // A "Fail" throws. The catch below then shows an
                                                            // alert and returns before the server is asked to
                                                            // process the audit, leaving the busy flag and list
                                                            // visibility unchanged.
                                                            if (await PhotoUploader(aMergedItem.Substring(5), linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                            {
                                                                throw new Exception("A photo upload failed");
                                                            }
                                                        }
                                                        #endregion
                                                    }
                                                    // Photo is rebuilt from the slot 1 name, with its
                                                    // tag kept, and from its note, using the same length
                                                    // limits as the results.
                                                    string newPhoto1 = linesForNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                    string newNote1 = linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();
                                                    objForExAction.Photo = "";
                                                    if (newPhoto1 != null && newPhoto1.Length > 6)
                                                    {
                                                        objForExAction.Photo = newPhoto1;
                                                        if (newNote1 != null && newNote1.Length > 1)
                                                            objForExAction.Photo = objForExAction.Photo + "|" + newNote1;
                                                    }
                                                }

                                                // Only actions the server accepts are gathered for
                                                // the status update. A rejected action keeps a
                                                // status below 3 and is tried again on a later
                                                // upload.
                                                int returnedVal = await new ServicesManager().PostExistingAction(objForExAction);
                                                if (returnedVal > 0)
                                                {
                                                    ListOfExistingActions.Add(objForExAction);
                                                }
                                            }
                                        }
                                        #endregion
                                    }
                                    catch (Exception ex)
                                    {
                                        // Ends the run with the audit still "N". Actions accepted
                                        // before the error are not marked status 3, because that
                                        // marking happens only after the audit is processed.
                                        await DisplayAlert("Error occured.", "Description of Existing Action error is: " + ex.Message, "OK");
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Receives the photo "Fail" exceptions thrown for results and
                                    // any other error from the result block. It ends the run and
                                    // leaves the audit at "N".
                                    await DisplayAlert("Error occured.", "Description of error is:" + ex.Message, "OK");
                                    baseViewModel.IsBusyFRL = false;
                                    listViewFor_Slevel1.IsVisible = true;
                                    NavParams.SLNpk = 0;
                                    NavParams.SLvl = 0;
                                    return;
                                }

                                // Asks the server to process the uploaded audit by its server key.
                                // The reply is compared with OK wrapped in double quotes, so only
                                // that exact text counts as success.
                                string Result = await new ServicesManager().PostFor_ProcessAudit(ReturnedAuditNPK);

                                if (Result != "\"OK\"")
                                {
                                    NavParams.SLNpk = 0;
                                    NavParams.SLvl = 0;
                                    baseViewModel.IsBusyFRL = false;
                                    // When UploadLater is set, the failure is silent: the method
                                    // returns with no alert and the page stays. Otherwise an alert
                                    // is shown and the app returns to LoginPage. A reply
                                    // containing "Audit Already exists" gets its own title and is
                                    // shown as the server sent it.
                                    if (!UploadLater)
                                    {
                                        if (Result.IndexOf("Audit Already exists") > -1)
                                        {
                                            await DisplayAlert("Cannot Upload", Result, "OK");
                                        }
                                        else
                                        {
                                            await DisplayAlert("Exception occured.", "Detail is:" + Result + "\n\n Please Contact Contoso Ltd.", "OK");
                                        }

                                        baseViewModel.IsBusyFRL = false;
                                        listViewFor_Slevel1.IsVisible = true;
                                        Application.Current.MainPage = new LoginPage();
                                    }
                                    return;
                                }

                                #region Disabling Timer Controller
                                // Counterpart of the true call made before the loop. It runs once
                                // for each audit the server processed.
                                using (IdleTimerManager itm = new IdleTimerManager())
                                {
                                    itm.IdleController(false);
                                }
                                #endregion
                                #region Delete all SaveResut's nLink is

                                // For each collected key, the first new level 2 action and the
                                // first new level 3 action linked to it are deleted. Older
                                // actions, and any further new actions with the same link, stay.
                                // Example: key 41 with two new level 2 actions loses only the
                                // first one found.
                                if (ListOfSavedResultNlink.Count() > 0)
                                {
                                    foreach (var itemtodel in ListOfSavedResultNlink)
                                    {
                                        var tempItemForSL2 = ctx.GetAllSurvey_Level2_Actions().Where(p => p.NLINK == itemtodel && p.IsNew == true).FirstOrDefault();
                                        if (tempItemForSL2 != null)
                                        {
                                            ctx.Delete_Specific_SL2_Action(tempItemForSL2.NPK);
                                        }
                                        var tempItemForSL3 = ctx.GetAllSurvey_Level3_Actions().Where(p => p.NLINK == itemtodel && p.IsNew == true).FirstOrDefault();
                                        if (tempItemForSL3 != null)
                                        {
                                            ctx.Delete_Specific_SL3_Action(tempItemForSL3.NPK);
                                        }
                                    }
                                }

                                #endregion
                                #region Delete Existing Actions
                                // Status 3 takes these actions out of the below-3 query, so they
                                // are not posted again. Because the list spans the run, a later
                                // audit marks the earlier entries again with the same value.
                                if (ListOfExistingActions.Count() > 0)
                                {
                                    foreach (var itemforExActiontUpdate in ListOfExistingActions)
                                    {
                                        itemforExActiontUpdate.Status = 3;
                                        ctx.UpdateSaved_Existing_Action(itemforExActiontUpdate);
                                    }
                                }

                                #endregion

                                // "S" takes the audit out of the upload query. It is written only
                                // after the server has processed the audit.
                                item.Status = "S";

                                ctx.UpdateSavedAudit(item);
                                // Cleared after each audit the server processed.
                                App.IsInAudit = false;
                            }
                            else
                            {
                                // The audit post returned zero or less, and the audit stays "N".
                                // Without a connection, the app goes straight to LoginPage with no
                                // alert and without resetting the busy flag. With a connection, an
                                // alert ends the run and the page is reset.
                                App.IsInAudit = false;
                                if (!App.IsConnected)
                                {
                                    NavParams.SLNpk = 0;
                                    NavParams.SLvl = 0;
                                    Application.Current.MainPage = new LoginPage();
                                    return;
                                }

                                await DisplayAlert("Fail", " Uploads is incomplete  result is : Fail Uploading Audits", "OK");
                                baseViewModel.IsBusyFRL = false;
                                listViewFor_Slevel1.IsVisible = true;
                                return;
                            }
                            #endregion
                        }
                        // Reached only when every selected audit was processed by the server,
                        // since each path that stops an audit short returns. The panel is hidden,
                        // the upload button is disabled and the survey levels are cleared.
                        GridFor_MainPanel.IsVisible = false;
                        BtnFor_Upload.IsEnabled = false;

                        ClearSurveyLevels(_GlobalComlatedSurveyList);
                    }
                    else
                    {
                        // No audit matched, so nothing is sent and the idle timer is not touched;
                        // only the page state is reset.
                        baseViewModel.IsBusyFRL = false;
                        listViewFor_Slevel1.IsVisible = true;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything not handled inside, such as a failed local read or a signature
                // name too short for Remove. An audit whose upload had started keeps the status
                // "N" written at the start of its loop pass.
                baseViewModel.IsBusyFRL = false;
                listViewFor_Slevel1.IsVisible = true;
                await DisplayAlert("Fail!...", "Error Detail is :" + ex.Message, "OK");
                return;
            }
        }
    }
}
