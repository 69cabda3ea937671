/*
 * Uploads locally saved audits to the server and, once the server has processed one, marks its
 * local records as sent. UploadProcess takes one audit at a time through a fixed order: the audit
 * row, its two signatures and its pre/post checks, then each result with its photos and its
 * level-2 and level-3 actions, then the existing actions, and last a process request. Each server
 * key that comes back is written into the nlink or nLink of the children posted after it, so the
 * posts cannot be reordered without breaking those links. One LocalDB context serves the whole
 * run. Nearly every failure ends in NavToSummaryPageOffline and leaves the audit at "I".
 */
using QuaveVan.Common;
using static QuaveVan.Common.ProcessManager;
using QuaveVan.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// Uploads every saved audit still at status "I" for the current NavParams.AuditNpk, with
        /// all its child records, then asks the server to process it. This is async void, so
        /// callers cannot await it, and any exception not handled inside is caught at the outer
        /// catch, which sends the user to the summary.
        /// </summary>
        private async void UploadProcess()
        {
            // The list is built before the connection check, so it is replaced even when the
            // method stops for lack of signal. It keeps only the levels whose CColor equals
            // App.Color001. The same list is passed to ClearSurveyLevels at the end of a run that
            // is not stopped by ShouldWeKillProcess.
            PageVm.SurveyLevelsList = new ObservableCollection<SSurvey_LevelMerged>(GetExpanded_SurveyLevels().Where(p => p.CColor == App.Color001).ToList());

            // Both keys start at -1 and are shared by all passes of the audit loop. Each key is
            // overwritten by a post before it is read, so a value left from an earlier audit is
            // never used for a later one.
            int ReturnedAuditNPK = -1;
            int ReturnedAuditResultNPK = -1;

            // With no connection the user sees an alert and stays on this page. Nothing is read
            // from the database, the idle controller is not touched and no navigation happens.
            if (!App.IsConnected)
            {
                await DisplayAlert("NO WIFI SIGNAL", "No signal transfer later", "OK");
                return;
            }

            try
            {
                // This one context serves every query, update and delete for all audits in the
                // run. It is disposed when the block ends, and that includes each early return
                // inside it.
                using (LocalDB ctx = new LocalDB())
                {
                    // ListOfSavedResultNlink is cleared for every audit. ListOfExistingActions is
                    // never cleared, so with several audits it keeps the rows added in earlier
                    // passes. Those rows are set to Status 3 again in later passes, which repeats
                    // the same update.
                    List<int> ListOfSavedResultNlink = new List<int>();
                    List<LSaved_Existing_Action> ListOfExistingActions = new List<LSaved_Existing_Action>();

                    // Only audits still at "I" are picked up. The end of the loop sets an audit to "S" once
                    // it is fully sent, which stops it being picked up again. If the list is
                    // empty, nothing runs, including ClearSurveyLevels.
                    List<LSaved_Audit> LSavedList = ctx.GetAllLSaved_Audits().Where(p => p.Status == "I" && p.Audit_Npk == NavParams.AuditNpk).Select(p => p).ToList();
                    // When no audit matches, the method does nothing else. Nothing is sent, the
                    // idle controller is not called and the levels are not cleared.
                    if (LSavedList.Count() > 0)
                    {
                        // IdleController(true) runs once, before any audit is sent, and the
                        // manager is disposed right after the call. The matching
                        // IdleController(false) call comes only after an audit has been processed.
                        // A return before that point therefore ends the method without the false
                        // call.
                        using (IdleTimerManager myIdleControl = new IdleTimerManager())
                        {
                            myIdleControl.IdleController(true);
                        }
                        // Audits are sent in list order. A failure in one of them returns from the
                        // whole method, so the audits after it in the list are not tried in this
                        // run and stay at "I" as well.
                        foreach (LSaved_Audit itemInLSaved_Audit in LSavedList)
                        {
                            ListOfSavedResultNlink.Clear();

                            // The time is set on the in-memory audit before it is posted, so the
                            // server gets it. The same object is written back locally by
                            // UpdateSavedAudit only at the end of a successful pass.
                            itemInLSaved_Audit.SendDateTime = DateTime.Now;
                            // A positive return is the server key for the audit. Any other value
                            // sends the user to the summary (the else branch below), and the audit stays at "I".
                            ReturnedAuditNPK = await new ServicesManager().PostFor_SavedAudits(itemInLSaved_Audit);
                            // Every child record posted below needs this key as its link, so
                            // nothing else for the audit is sent until the key is known.
                            if (ReturnedAuditNPK > 0)
                            {
                                // Pre/post checks are uploaded only when both signatures have a
                                // name and data, and both uploads return "Success". A signature
                                // upload that returns anything else goes to the summary, and the audit
                                // stays at "I". A missing signature skips them without a message,
                                // and results and actions still go up.
                                if (!string.IsNullOrWhiteSpace(itemInLSaved_Audit.Signature1) && !string.IsNullOrWhiteSpace(itemInLSaved_Audit.Signature1Base64))
                                {
                                    // Remove drops the last four characters of the file name, so
                                    // "sig1.png" becomes "sig1". A name shorter than four
                                    // characters throws, and the outer catch then goes to the summary.
                                    if (await UploadSignature(itemInLSaved_Audit.Signature1Base64, itemInLSaved_Audit.Signature1.Remove(itemInLSaved_Audit.Signature1.Length - 4)) == "Success")
                                    {
                                        // Signature 2 is checked only after signature 1 has
                                        // uploaded with "Success". So signature 1 can already be
                                        // on the server while a missing signature 2 makes the
                                        // pre/post step be skipped.
                                        if (!string.IsNullOrWhiteSpace(itemInLSaved_Audit.Signature2) && !string.IsNullOrWhiteSpace(itemInLSaved_Audit.Signature2Base64))
                                        {
                                            // The name is trimmed the same way as for signature 1.
                                            // A file name such as "sig2.png" is sent as "sig2".
                                            if (await UploadSignature(itemInLSaved_Audit.Signature2Base64, itemInLSaved_Audit.Signature2.Remove(itemInLSaved_Audit.Signature2.Length - 4)) == "Success")
                                            {
                                                // Only an exception in the block below sets this
                                                // flag. The value each PostFor_Saved_PrePost call
                                                // returns is not read, so the loop goes on whatever
                                                // the server answers.
                                                int postFailed = 0;
                                                try
                                                {
                                                    // Filtered by the local audit npk. The nlink values
                                                    // are only re-pointed to the server key in the loop below,
                                                    // after this query has run.
                                                    List<LSaved_PrePost> localList = ctx.GetAllLSaved_PrePosts().Where(p => p.nlink == itemInLSaved_Audit.npk).ToList();
                                                    // With no pre/post rows for this audit, the step
                                                    // finishes with postFailed still 0 and the results
                                                    // are sent next.
                                                    if (localList.Count() > 0)
                                                    {
                                                        // Each row is changed in place according to its type
                                                        // and then posted. Rows whose type has no case here
                                                        // are posted with canswer unchanged, though nlink is
                                                        // still re-pointed.
                                                        foreach (var itemForPrePost in localList)
                                                        {
                                                            switch (itemForPrePost.type)
                                                            {
                                                                // A type 1 answer keeps its own text. Only an answer
                                                                // that is exactly "Not Applicable" is replaced by
                                                                // PhotoNames.
                                                                case 1:
                                                                    if (itemForPrePost.canswer == "Not Applicable")
                                                                    {
                                                                        itemForPrePost.canswer = itemForPrePost.PhotoNames;
                                                                    }
                                                                    break;
                                                                // A type 6 row always sends PhotoNames as its answer
                                                                // and drops whatever canswer held.
                                                                case 6:
                                                                    itemForPrePost.canswer = itemForPrePost.PhotoNames;
                                                                    break;
                                                                case 7:
                                                                    // A type 7 row sends names and notes joined by a
                                                                    // bar, and a null or blank note is sent as empty.
                                                                    // For example, PhotoNames "{-1-}x.jpg" with
                                                                    // PhotoNotes null gives the answer "{-1-}x.jpg|".
                                                                    itemForPrePost.canswer = String.Format("{0}|{1}", itemForPrePost.PhotoNames, (!string.IsNullOrWhiteSpace(itemForPrePost.PhotoNotes) ? itemForPrePost.PhotoNotes : ""));
                                                                    // CPhoto and PhotoNames both lose their first five
                                                                    // characters before the upload, which strips a
                                                                    // five-character tag such as "{-1-}". Substring(5)
                                                                    // throws when PhotoNames is null or shorter than
                                                                    // five characters, and that exception marks the
                                                                    // pre/post step as failed. Whatever the upload
                                                                    // returns does not change the flow.
                                                                    if (!string.IsNullOrWhiteSpace(itemForPrePost.CPhoto))
                                                                    {
                                                                        if (await PhotoUploader(itemForPrePost.CPhoto.Substring(5), itemForPrePost.PhotoNames.Substring(5)) == "Success")
                                                                        { }
                                                                    }
                                                                    break;
                                                                // A type 8 row sends PhotoNames, or an empty string
                                                                // when PhotoNames is null or blank.
                                                                case 8:
                                                                    itemForPrePost.canswer = !string.IsNullOrWhiteSpace(itemForPrePost.PhotoNames) ? itemForPrePost.PhotoNames : "";
                                                                    break;
                                                                // A type 9 row only has PhotoNames cleared. Its
                                                                // canswer is sent as stored.
                                                                case 9:
                                                                    itemForPrePost.PhotoNames = "";
                                                                    break;
                                                            }
                                                            // The query at the top of this block has already
                                                            // picked the rows by the local key, so re-pointing
                                                            // nlink here does not affect which rows are sent.
                                                            itemForPrePost.nlink = ReturnedAuditNPK;
                                                            // The row is posted with the server audit key as its
                                                            // link.
                                                            await new ServicesManager().PostFor_Saved_PrePost(itemForPrePost);
                                                        }
                                                    }
                                                }
                                                catch (Exception exc)
                                                {
                                                    // A pre/post failure shows an alert. Like action
                                                    // failures, the upload then goes to the summary.
                                                    postFailed = 1;
                                                }
                                                // This point is reached after every row was posted
                                                // or after the first exception. Rows posted before
                                                // an exception stay on the server.
                                                if (postFailed == 1)
                                                {
                                                    await DisplayAlert("Fail!...", "Uploading Saved_PrePost returned fail press OK to continue", "OK");
                                                    NavToSummaryPageOffline();
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                // Signature 2 did not upload with "Success", but
                                                // signature 1 may already be on the server. The
                                                // method navigates with no alert.
                                                NavToSummaryPageOffline();
                                                return;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Signature 1 did not upload with "Success". Signature 2
                                        // and pre/post are not tried, and the method navigates
                                        // with no alert.
                                        NavToSummaryPageOffline();
                                        return;
                                    }
                                }
                                // From here on, an exception that no inner try catches, such as a
                                // failed result photo upload or a null level key, reaches the
                                // catch that matches this try. That catch navigates with no alert.
                                try
                                {
                                    // Results are also matched by the local audit npk.
                                    // objForResult.npk itself is never changed, which is why the
                                    // level-2 and level-3 action queries below can still find their
                                    // children by it.
                                    List<LSaved_Result> localListForResult = ctx.GetAllLSaved_Results().Where(p => p.nlink == itemInLSaved_Audit.npk).ToList();
                                    // With no results, the method goes straight on to the existing
                                    // actions.
                                    if (localListForResult.Count() > 0)
                                    {
                                        // Results are posted one at a time, and each result's
                                        // actions are sent right after it. This way the server key
                                        // of the result is known before its actions are sent.
                                        foreach (LSaved_Result objForResult in localListForResult)
                                        {
                                            // Before posting, nlink points at the server audit key
                                            // and both scores are set to zero.
                                            objForResult.nlink = ReturnedAuditNPK;
                                            objForResult.nscore = 0m;
                                            objForResult.nmaxscore = 0m;
                                            // The level 3 key is preferred when it is positive,
                                            // otherwise the level 2 key is used. These keys drive
                                            // the deletion of new SL2/SL3 actions once the audit is processed.
                                            // Value throws if the key is null.
                                            if (objForResult.sl3_npk.Value > 0)
                                            {
                                                ListOfSavedResultNlink.Add(objForResult.sl3_npk.Value);
                                            }
                                            else
                                            {
                                                ListOfSavedResultNlink.Add(objForResult.sl2_npk.Value);
                                            }
                                            // Photo fields are handled only when cPhoto is set.
                                            // After the uploads, cPhoto is rebuilt from the names
                                            // and notes, and the three base64 fields are emptied,
                                            // so the result is posted with them empty.
                                            if (!string.IsNullOrWhiteSpace(objForResult.cPhoto))
                                            {
                                                objForResult.PhotoNames = !string.IsNullOrWhiteSpace(objForResult.PhotoNames) ? objForResult.PhotoNames : "";
                                                objForResult.PhotoNotes = !string.IsNullOrWhiteSpace(objForResult.PhotoNotes) ? objForResult.PhotoNotes : "";
                                                // PhotoNames, PhotoNotes and cPhoto each hold parts
                                                // separated by bars. Each part belongs to a slot,
                                                // which its leading "{-1-}", "{-2-}" or "{-3-}" tag
                                                // names.
                                                string[] linesForNames = Regex.Split(objForResult.PhotoNames, @"\|");
                                                string[] linesForNotes = Regex.Split(objForResult.PhotoNotes, @"\|");
                                                string[] linesForMainString = Regex.Split(objForResult.cPhoto, @"\|");
                                                // For each part of cPhoto, the slot tag picks the
                                                // first matching name from PhotoNames, and both lose
                                                // their tag before the upload. A slot whose base64
                                                // field is null or empty is not uploaded even when
                                                // its tag appears. Only a "Fail" reply throws; any
                                                // other reply counts as done.
                                                foreach (string PhotoInMergedString in linesForMainString)
                                                {
                                                    // Grab the first Img1 2 or 3 | a failed upload stops the upload
                                                    // only if tag exists in the string
                                                    if (objForResult.Photo_Base64For_Img1 != null && PhotoInMergedString.StartsWith("{-1-}") && objForResult.Photo_Base64For_Img1 != "")
                                                    {
                                                        if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                        { throw new Exception("A photo upload failed"); }
                                                    }

                                                    if (objForResult.Photo_Base64For_Img2 != null && PhotoInMergedString.StartsWith("{-2-}") && objForResult.Photo_Base64For_Img2 != "")
                                                    {
                                                        if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                        { throw new Exception("A photo upload failed"); }
                                                    }

                                                    if (objForResult.Photo_Base64For_Img3 != null && PhotoInMergedString.StartsWith("{-3-}") && objForResult.Photo_Base64For_Img3 != "")
                                                    {
                                                        if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                        { throw new Exception("A photo upload failed"); }
                                                    }
                                                }
                                                // The tag values keep their "{-n-}" prefix, while
                                                // the notes have it removed. FirstOrDefault gives
                                                // null when a slot has no part.
                                                string Tag1, Note1 = "empty";
                                                string Tag2, Note2 = "empty";
                                                string Tag3, Note3 = "empty";

                                                Tag1 = linesForNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                Note1 = linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                Tag2 = linesForNames.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                                Note2 = linesForNotes.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                Tag3 = linesForNames.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                                Note3 = linesForNotes.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                // cPhoto is rebuilt from nothing. A name is kept
                                                // only when it is longer than six characters, which
                                                // with the five-character tag means at least two
                                                // characters after it. A note is kept only when it
                                                // is longer than one character. Slots are appended
                                                // with no bar between them. For example, names
                                                // "{-1-}a.jpg|{-2-}b.jpg" and notes
                                                // "{-1-}rust|{-2-}" give
                                                // "{-1-}a.jpg|rust{-2-}b.jpg", because note 2 is
                                                // empty once its tag is removed.
                                                objForResult.cPhoto = "";
                                                if (Tag1 != null && Tag1.Length > 6)
                                                {
                                                    objForResult.cPhoto = Tag1;
                                                    if (Note1 != null && Note1.Length > 1)
                                                    {
                                                        objForResult.cPhoto = objForResult.cPhoto + "|" + Note1;
                                                    }
                                                }
                                                // When slot 1 was not kept, cPhoto is still empty
                                                // here, so slot 2 starts the string.
                                                if (Tag2 != null && Tag2.Length > 6)
                                                {
                                                    objForResult.cPhoto = objForResult.cPhoto + Tag2;
                                                    if (Note2 != null && Note2.Length > 1)
                                                    {
                                                        objForResult.cPhoto = objForResult.cPhoto + "|" + Note2;
                                                    }
                                                }
                                                if (Tag3 != null && Tag3.Length > 6)
                                                {
                                                    objForResult.cPhoto = objForResult.cPhoto + Tag3;
                                                    if (Note3 != null && Note3.Length > 1)
                                                    {
                                                        objForResult.cPhoto = objForResult.cPhoto + "|" + Note3;
                                                    }
                                                }
                                                // The three base64 fields are emptied after the
                                                // uploads and before the result is posted.
                                                objForResult.Photo_Base64For_Img1 = "";
                                                objForResult.Photo_Base64For_Img2 = "";
                                                objForResult.Photo_Base64For_Img3 = "";
                                            }
                                            // A positive key is needed as nLink for this result's
                                            // actions. Any other value goes to the summary (the else branch below).
                                            ReturnedAuditResultNPK = await new ServicesManager().PostFor_SavedResults(objForResult);
                                            if (ReturnedAuditResultNPK > 0)
                                            {
                                                // As in the pre/post step, only an exception sets
                                                // this flag. A non-positive action post shows its
                                                // own alert and returns from inside the try.
                                                int postFailed = 0;
                                                Exception actionError = null;
                                                try
                                                {
                                                    // Actions are found by the local result npk, which
                                                    // objForResult still holds. Every level 2 action of
                                                    // this result is posted before any of its level 3
                                                    // actions.
                                                    List<LSaved_Actions> localListForAction2 = ctx.GetAllLSaved_Actions().Where(p => p.nLink == objForResult.npk && p.nActionLevel == 2).Select(p => p).ToList();
                                                    // A result with no level 2 actions goes straight on
                                                    // to its level 3 query.
                                                    if (localListForAction2.Count() > 0)
                                                    {
                                                        foreach (var itemForSavedAction2 in localListForAction2)
                                                        {
                                                            // npk is reset to 0, nLink is re-pointed to the
                                                            // server result key, and nActionLevel is set to the
                                                            // level the row was filtered by. Null or blank text
                                                            // fields are sent as empty strings.
                                                            itemForSavedAction2.npk = 0;
                                                            itemForSavedAction2.nLink = ReturnedAuditResultNPK;
                                                            itemForSavedAction2.nActionLevel = 2;
                                                            itemForSavedAction2.cAction = !string.IsNullOrWhiteSpace(itemForSavedAction2.cAction) ? itemForSavedAction2.cAction : "";
                                                            itemForSavedAction2.cNotes = !string.IsNullOrWhiteSpace(itemForSavedAction2.cNotes) ? itemForSavedAction2.cNotes : "";
                                                            itemForSavedAction2.cResponsible = !string.IsNullOrWhiteSpace(itemForSavedAction2.cResponsible) ? itemForSavedAction2.cResponsible : "";
                                                            itemForSavedAction2.cActionStatus = !string.IsNullOrWhiteSpace(itemForSavedAction2.cActionStatus) ? itemForSavedAction2.cActionStatus : "";
                                                            // The photo handling follows the result block above,
                                                            // but the array names are swapped. Here
                                                            // linesForNotes is split from PhotoNames and
                                                            // linesForNames from PhotoNotes, so the tags and
                                                            // upload names still come from PhotoNames and the
                                                            // notes from PhotoNotes.
                                                            if (!string.IsNullOrWhiteSpace(itemForSavedAction2.cPhoto))
                                                            {
                                                                itemForSavedAction2.PhotoNames = !string.IsNullOrWhiteSpace(itemForSavedAction2.PhotoNames) ? itemForSavedAction2.PhotoNames : "";
                                                                itemForSavedAction2.PhotoNotes = !string.IsNullOrWhiteSpace(itemForSavedAction2.PhotoNotes) ? itemForSavedAction2.PhotoNotes : "";
                                                                string[] linesForNotes = Regex.Split(itemForSavedAction2.PhotoNames, @"\|");
                                                                string[] linesForNames = Regex.Split(itemForSavedAction2.PhotoNotes, @"\|");
                                                                string[] linesForMainString = Regex.Split(itemForSavedAction2.cPhoto, @"\|");
                                                                foreach (string PhotoInMergedString in linesForMainString)
                                                                {
                                                                    // Grab the first Img1 2 or 3 | a failed upload stops the upload
                                                                    // only if tag exists in the string
                                                                    if (itemForSavedAction2.Photo_Base64For_Img1 != null && PhotoInMergedString.StartsWith("{-1-}") && itemForSavedAction2.Photo_Base64For_Img1 != "")
                                                                    {
                                                                        // A "Fail" reply throws. The catch for this try then
                                                                        // shows the message "A photo upload failed" in its
                                                                        // alert.
                                                                        if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                                        { throw new Exception("A photo upload failed"); }
                                                                    }

                                                                    if (itemForSavedAction2.Photo_Base64For_Img2 != null && PhotoInMergedString.StartsWith("{-2-}") && itemForSavedAction2.Photo_Base64For_Img2 != "")
                                                                    {
                                                                        if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNotes.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                                        { throw new Exception("A photo upload failed"); }
                                                                    }

                                                                    if (itemForSavedAction2.Photo_Base64For_Img3 != null && PhotoInMergedString.StartsWith("{-3-}") && itemForSavedAction2.Photo_Base64For_Img3 != "")
                                                                    {
                                                                        if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNotes.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                                        { throw new Exception("A photo upload failed"); }
                                                                    }
                                                                }
                                                                string Tag1, Note1 = "empty";
                                                                string Tag2, Note2 = "empty";
                                                                string Tag3, Note3 = "empty";

                                                                Tag1 = linesForNotes.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                                Note1 = linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                                Tag2 = linesForNotes.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                                                Note2 = linesForNames.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                                Tag3 = linesForNotes.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                                                Note3 = linesForNames.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                                // cPhoto is rebuilt by the same rules as a result's
                                                                // cPhoto. Names must be longer than six characters
                                                                // and notes longer than one, and slots are appended
                                                                // with no bar between them.
                                                                itemForSavedAction2.cPhoto = "";
                                                                if (Tag1 != null && Tag1.Length > 6)
                                                                {
                                                                    itemForSavedAction2.cPhoto = Tag1;
                                                                    if (Note1 != null && Note1.Length > 1)
                                                                    {
                                                                        itemForSavedAction2.cPhoto = itemForSavedAction2.cPhoto + "|" + Note1;
                                                                    }
                                                                }
                                                                if (Tag2 != null && Tag2.Length > 6)
                                                                {
                                                                    itemForSavedAction2.cPhoto = itemForSavedAction2.cPhoto + Tag2;
                                                                    if (Note2 != null && Note2.Length > 1)
                                                                    {
                                                                        itemForSavedAction2.cPhoto = itemForSavedAction2.cPhoto + "|" + Note2;
                                                                    }
                                                                }
                                                                if (Tag3 != null && Tag3.Length > 6)
                                                                {
                                                                    itemForSavedAction2.cPhoto = itemForSavedAction2.cPhoto + Tag3;
                                                                    if (Note3 != null && Note3.Length > 1)
                                                                    {
                                                                        itemForSavedAction2.cPhoto = itemForSavedAction2.cPhoto + "|" + Note3;
                                                                    }
                                                                }
                                                                itemForSavedAction2.Photo_Base64For_Img1 = "";
                                                                itemForSavedAction2.Photo_Base64For_Img2 = "";
                                                                itemForSavedAction2.Photo_Base64For_Img3 = "";
                                                            }
                                                            // The returned value is only checked for being
                                                            // positive. No key from it is used later.
                                                            int PostActionRt = await new ServicesManager().PostFor_SavedActions(itemForSavedAction2);
                                                            // A failed action post aborts the whole upload and
                                                            // goes to the summary. The audit stays at "I", so this
                                                            // audit and everything already posted for it will be
                                                            // picked up again by the "I" query at the top.
                                                            if (PostActionRt <= 0)
                                                            {
                                                                // Actions and results posted before this point are
                                                                // not undone on the server.
                                                                await DisplayAlert("Action Upload Result", " Action Upload Result : FailResult Num :" + PostActionRt.ToString(), "OK");
                                                                NavToSummaryPageOffline();
                                                                return;
                                                            }
                                                        }
                                                    }
                                                    // This query runs only after every level 2 action of
                                                    // the same result has been posted.
                                                    List<LSaved_Actions> localListForAction3 = ctx.GetAllLSaved_Actions().Where(p => p.nLink == objForResult.npk && p.nActionLevel == 3).Select(p => p).ToList();
                                                    // A result with no level 3 actions has its actions
                                                    // finished here, and the loop goes on to the next
                                                    // result.
                                                    if (localListForAction3.Count() > 0)
                                                    {
                                                        foreach (var itemForSavedAction3 in localListForAction3)
                                                        {
                                                            // The preparation is the same as for level 2
                                                            // actions. Here the names array is split from
                                                            // PhotoNames and the notes array from PhotoNotes, as
                                                            // for results.
                                                            itemForSavedAction3.npk = 0;
                                                            itemForSavedAction3.nLink = ReturnedAuditResultNPK;
                                                            itemForSavedAction3.nActionLevel = 3;
                                                            itemForSavedAction3.cAction = !string.IsNullOrWhiteSpace(itemForSavedAction3.cAction) ? itemForSavedAction3.cAction : "";
                                                            itemForSavedAction3.cNotes = !string.IsNullOrWhiteSpace(itemForSavedAction3.cNotes) ? itemForSavedAction3.cNotes : "";
                                                            itemForSavedAction3.cResponsible = !string.IsNullOrWhiteSpace(itemForSavedAction3.cResponsible) ? itemForSavedAction3.cResponsible : "";
                                                            itemForSavedAction3.cActionStatus = !string.IsNullOrWhiteSpace(itemForSavedAction3.cActionStatus) ? itemForSavedAction3.cActionStatus : "";
                                                            if (!string.IsNullOrWhiteSpace(itemForSavedAction3.cPhoto))
                                                            {
                                                                itemForSavedAction3.PhotoNames = !string.IsNullOrWhiteSpace(itemForSavedAction3.PhotoNames) ? itemForSavedAction3.PhotoNames : "";
                                                                itemForSavedAction3.PhotoNotes = !string.IsNullOrWhiteSpace(itemForSavedAction3.PhotoNotes) ? itemForSavedAction3.PhotoNotes : "";
                                                                string[] linesForNames = Regex.Split(itemForSavedAction3.PhotoNames, @"\|");
                                                                string[] linesForNotes = Regex.Split(itemForSavedAction3.PhotoNotes, @"\|");
                                                                string[] linesForMainString = Regex.Split(itemForSavedAction3.cPhoto, @"\|");
                                                                foreach (string PhotoInMergedString in linesForMainString)
                                                                {
                                                                    // Grab the first Img1 2 or 3 | a failed upload stops the upload
                                                                    // only if tag exists in the string
                                                                    if (itemForSavedAction3.Photo_Base64For_Img1 != null && PhotoInMergedString.StartsWith("{-1-}") && itemForSavedAction3.Photo_Base64For_Img1 != "")
                                                                    {
                                                                        if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                                        { throw new Exception("A photo upload failed"); }
                                                                    }

                                                                    if (itemForSavedAction3.Photo_Base64For_Img2 != null && PhotoInMergedString.StartsWith("{-2-}") && itemForSavedAction3.Photo_Base64For_Img2 != "")
                                                                    {
                                                                        if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                                        { throw new Exception("A photo upload failed"); }
                                                                    }

                                                                    if (itemForSavedAction3.Photo_Base64For_Img3 != null && PhotoInMergedString.StartsWith("{-3-}") && itemForSavedAction3.Photo_Base64For_Img3 != "")
                                                                    {
                                                                        if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                                        { throw new Exception("A photo upload failed"); }
                                                                    }
                                                                }
                                                                string Tag1, Note1 = "empty";
                                                                string Tag2, Note2 = "empty";
                                                                string Tag3, Note3 = "empty";

                                                                Tag1 = linesForNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                                Note1 = linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                                Tag2 = linesForNames.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                                                Note2 = linesForNotes.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                                Tag3 = linesForNames.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                                                Note3 = linesForNotes.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                                // cPhoto is rebuilt by the same rules as above.
                                                                itemForSavedAction3.cPhoto = "";
                                                                if (Tag1 != null && Tag1.Length > 6)
                                                                {
                                                                    itemForSavedAction3.cPhoto = Tag1;
                                                                    if (Note1 != null && Note1.Length > 1)
                                                                    {
                                                                        itemForSavedAction3.cPhoto = itemForSavedAction3.cPhoto + "|" + Note1;
                                                                    }
                                                                }
                                                                if (Tag2 != null && Tag2.Length > 6)
                                                                {
                                                                    itemForSavedAction3.cPhoto = itemForSavedAction3.cPhoto + Tag2;
                                                                    if (Note2 != null && Note2.Length > 1)
                                                                    {
                                                                        itemForSavedAction3.cPhoto = itemForSavedAction3.cPhoto + "|" + Note2;
                                                                    }
                                                                }
                                                                if (Tag3 != null && Tag3.Length > 6)
                                                                {
                                                                    itemForSavedAction3.cPhoto = itemForSavedAction3.cPhoto + Tag3;
                                                                    if (Note3 != null && Note3.Length > 1)
                                                                    {
                                                                        itemForSavedAction3.cPhoto = itemForSavedAction3.cPhoto + "|" + Note3;
                                                                    }
                                                                }
                                                                itemForSavedAction3.Photo_Base64For_Img1 = "";
                                                                itemForSavedAction3.Photo_Base64For_Img2 = "";
                                                                itemForSavedAction3.Photo_Base64For_Img3 = "";
                                                            }
                                                            // As with level 2, any non-positive value aborts the
                                                            // upload for this audit.
                                                            int PostActionRt = await new ServicesManager().PostFor_SavedActions(itemForSavedAction3);
                                                            if (PostActionRt <= 0)
                                                            {
                                                                await DisplayAlert("Action Upload(SLA3) Result", " Action Upload Result : Un-SuccessResult num :" + PostActionRt.ToString(), "OK");
                                                                NavToSummaryPageOffline();
                                                                return;
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception exc)
                                                {
                                                    // Kept so the alert below can show the
                                                    // message. The flag is only set here, so actionError
                                                    // is never null when it is read.
                                                    actionError = exc;
                                                    postFailed = 1;
                                                }
                                                if (postFailed == 1)
                                                {
                                                    // The alert covers photo upload failures and any
                                                    // other exception from either action level. It shows
                                                    // the message of the exception that was caught.
                                                    await DisplayAlert("Fail!...", "While Uploading Saved_Action Error occurred and description of error is:" + actionError.Message, "OK");
                                                    NavToSummaryPageOffline();
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                // The result post did not return a positive key. The
                                                // method navigates with no alert, and earlier
                                                // results of this audit stay posted.
                                                NavToSummaryPageOffline();
                                                return;
                                            }
                                        }
                                    }
                                    // Existing actions are sent only after every result of the
                                    // audit and its actions have been posted.
                                    int existingPostFailed = 0;
                                    Exception existingActionError = null;
                                    try
                                    {
                                        // The query takes every existing action with Status below
                                        // 3 in the local database, not only those tied to this
                                        // audit.
                                        List<LSaved_Existing_Action> localListExActions = ctx.GetAllLSaved_Existing_Actions().Where(p => p.Status < 3).ToList();
                                        // With none pending, the step finishes without posting and
                                        // the process request comes next.
                                        if (localListExActions.Count() > 0)
                                        {
                                            foreach (LSaved_Existing_Action objForExAction in localListExActions)
                                            {
                                                // Existing actions handle slot 1 only. Parts tagged
                                                // "{-2-}" or "{-3-}" are neither uploaded nor kept
                                                // when Photo is rebuilt.
                                                if (!string.IsNullOrWhiteSpace(objForExAction.Photo))
                                                {
                                                    objForExAction.PhotoName = !string.IsNullOrWhiteSpace(objForExAction.PhotoName) ? objForExAction.PhotoName : "";
                                                    objForExAction.PhotoNote = !string.IsNullOrWhiteSpace(objForExAction.PhotoNote) ? objForExAction.PhotoNote : "";
                                                    string[] linesForNames = Regex.Split(objForExAction.PhotoName, @"\|");
                                                    string[] linesForNotes = Regex.Split(objForExAction.PhotoNote, @"\|");
                                                    string[] linesForMainString = Regex.Split(objForExAction.Photo, @"\|");
                                                    foreach (string PhotoInMergedString in linesForMainString)
                                                    {
                                                        // only if tag exists in the string
                                                        if (objForExAction.Photo != null && PhotoInMergedString.StartsWith("{-1-}") && objForExAction.Photo != "")
                                                        {
                                                            if (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Fail")
                                                            { throw new Exception("A photo upload failed"); }
                                                        }
                                                    }
                                                    string Tag1, Note1 = "empty";
                                                    Tag1 = linesForNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                    Note1 = linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                    // Photo is rebuilt as the tagged name plus an
                                                    // optional "|note". The same length limits apply as
                                                    // for results: the name must be longer than six
                                                    // characters and the note longer than one.
                                                    objForExAction.Photo = "";
                                                    if (Tag1 != null && Tag1.Length > 6)
                                                    {
                                                        objForExAction.Photo = Tag1;
                                                        if (Note1 != null && Note1.Length > 1)
                                                        {
                                                            objForExAction.Photo = objForExAction.Photo + "|" + Note1;
                                                        }
                                                    }
                                                }
                                                // Only actions whose post returns a positive value
                                                // are collected for marking. Any other reply leaves
                                                // the row below Status 3, so it is picked up and
                                                // sent again on a later run.
                                                if (await new ServicesManager().PostExistingAction(objForExAction) > 0)
                                                {
                                                    ListOfExistingActions.Add(objForExAction);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        // The exception is kept so the alert can show its message.
                                        // The message is "A photo upload failed" when the photo
                                        // step threw.
                                        existingActionError = exc;
                                        existingPostFailed = 1;
                                    }
                                    if (existingPostFailed == 1)
                                    {
                                        await DisplayAlert("Error occurred.", "Description of Existing Action error is: " + existingActionError.Message, "OK");
                                        NavToSummaryPageOffline();
                                        return;
                                    }
                                }
                                catch (Exception)
                                {
                                    // This catches exceptions from the result, photo and action
                                    // steps that no inner try caught. It navigates with no alert.
                                    NavToSummaryPageOffline();
                                    return;
                                }
                            }
                            else
                            {
                                // The audit post did not return a positive key, and nothing else
                                // was sent for this audit.
                                NavToSummaryPageOffline();
                                return;
                            }
                            // The reply is compared with quotes included, because the text
                            // returned is "OK" wrapped in quotes. Any other reply goes to the summary
                            // before anything local is cleaned up.
                            if (await new ServicesManager().PostFor_ProcessAudit(ReturnedAuditNPK) != "\"OK\"")
                            {
                                // Everything for the audit is on the server at this point. The
                                // local rows are not cleaned up and the audit stays at "I".
                                NavToSummaryPageOffline();
                                return;
                            }

                            using (IdleTimerManager myIdleControl2 = new IdleTimerManager())
                            {
                                // This runs after each processed audit. With several audits it
                                // runs once per audit, while the true call ran only once, before
                                // the loop.
                                myIdleControl2.IdleController(false);
                            }
                            // The list holds this audit's keys alone, as it is cleared at the
                            // start of each pass.
                            if (ListOfSavedResultNlink.Count() > 0)
                            {
                                // For each level key taken from the results, the first new (IsNew)
                                // SL2 action with that NLINK is deleted, and then the first new
                                // SL3 action with it. Any further matches with the same key are
                                // left in place.
                                foreach (var itemtodel in ListOfSavedResultNlink)
                                {
                                    var existingResultToDeleteInSL2 = ctx.GetAllSurvey_Level2_Actions().Where(p => p.NLINK == itemtodel && p.IsNew == true).FirstOrDefault();
                                    if (existingResultToDeleteInSL2 != null)
                                    {
                                        ctx.Delete_Specific_SL2_Action(existingResultToDeleteInSL2.NPK);
                                    }
                                    var existingResultToDeleteInSL3 = ctx.GetAllSurvey_Level3_Actions().Where(p => p.NLINK == itemtodel && p.IsNew == true).FirstOrDefault();
                                    if (existingResultToDeleteInSL3 != null)
                                    {
                                        ctx.Delete_Specific_SL3_Action(existingResultToDeleteInSL3.NPK);
                                    }
                                }
                            }
                            // This runs only after the process request returned the quoted OK.
                            if (ListOfExistingActions.Count() > 0)
                            {
                                foreach (var itemIN in  ListOfExistingActions)
                                {
                                    // Status 3 excludes these rows from the existing-action query above.
                                    // They are marked only after the audit was processed, so a
                                    // failure before that point leaves them to be sent again.
                                    itemIN.Status = 3;
                                    ctx.UpdateSaved_Existing_Action(itemIN);
                                }
                            }
                            // Saving "S" is the last step, so any earlier failure leaves the audit
                            // eligible for the "I" query at the top.
                            itemInLSaved_Audit.Status = "S";
                            ctx.UpdateSavedAudit(itemInLSaved_Audit);
                            // App.IsInAudit is cleared after each audit's status is saved. With
                            // several audits it is cleared more than once.
                            App.IsInAudit = false;
                        }
                        // When ShouldWeKillProcess is true after the loop, the method returns
                        // before ClearSurveyLevels, and the filtered levels are left as they are.
                        if (ShouldWeKillProcess)
                        {
                            return;
                        }
                        // Clears the levels filtered at the top of this method.
                        ClearSurveyLevels(PageVm.SurveyLevelsList.ToList());
                    }
                }
            }
            catch (Exception exc)
            {
                // Any uncaught failure goes straight to the summary with no message. Whatever was posted
                // before that point stays on the server, and the audit stays at "I".
                NavToSummaryPageOffline();
            }
        }
    }
}
