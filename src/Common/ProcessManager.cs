/*
 * Static helpers for a Xamarin.Forms audit app: string checks, answer scoring, an auto-logout
 * countdown switched on by a JSON feature list, deep-link login, and routines that upload or reset
 * locally saved audits. Upload takes the audit, tier and level from NavParams. It posts each
 * pending saved audit first to get a server key. It then relinks that audit's pre/post answers,
 * results and actions to the key, posts them, and asks the service to process the audit.
 * ClearSurveyLevels after an upload, and Defaulter on abandon or recovery, wipe local answers,
 * photos and new actions and reset NavParams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using QuaveVan.Model;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaveVan.Common
{
    /// <summary>
    /// Declared static so its methods can be extension methods on string, int, Stream, Frame and
    /// SSurvey_LevelMerged; every field it keeps is static and shared app-wide.
    /// </summary>
    public static class ProcessManager
    {
        public static LogOutTimer _TimerFor24Hours;
        /// <summary>
        /// Set by Upload from the local database's user record; only saved audits whose User_Npk
        /// equals its UserID are sent, and the value stays here after the call returns.
        /// </summary>
        public static LUser luser;

        /// <summary>
        /// Backing store for the auto-logout countdown, first loaded from App.TSFor_AutoLogOut; the
        /// timer callback in StartCountDown reads it every second and writes it back one second
        /// shorter.
        /// </summary>
        private static TimeSpan _TimeSpanFor24Hours { get; set; } = App.TSFor_AutoLogOut;
        /// <summary>
        /// Public view of the remaining countdown; the setter stores a value only when it differs
        /// and has no other effect, so assigning it directly shortens or extends a running
        /// countdown.
        /// </summary>
        public static TimeSpan TimeSpanFor24Hours
        {
            get { return _TimeSpanFor24Hours; }
            set
            {
                if (_TimeSpanFor24Hours != value)
                {
                    _TimeSpanFor24Hours = value;
                }
            }
        }

        /// <summary>
        /// True only for a non-blank string that double.TryParse accepts in the current culture:
        /// "12.5" and "-3" pass, while "abc", "" and "   " fail, and null fails at the blank check
        /// before any parse.
        /// </summary>
        public static bool IsValid(this string _inputVal)
        {
            return !string.IsNullOrWhiteSpace(_inputVal) && double.TryParse(_inputVal, out _) ? true : false;
        }

        /// <summary>
        /// Unlike IsValid, this treats whitespace as content, so "  ".IsNullOrEmpty() is false; as
        /// an extension it can also be called on a null reference and then returns true.
        /// </summary>
        public static bool IsNullOrEmpty(this string _inputVal) => string.IsNullOrEmpty(_inputVal);

        public static bool IsValidEmail(this string inputEmail)
        {
            // The local part allows letters, digits, underscore, hyphen and dot; the domain is
            // either dotted labels or a bracket followed by three numeric groups, and it must end
            // in a 2 to 4 letter or 1 to 3 digit label, optionally followed by a closing bracket.
            return !string.IsNullOrWhiteSpace(inputEmail) &&
                    new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$").IsMatch(inputEmail)
                   ? true : false;
        }

        /// <summary>
        /// Posts the stream as a single multipart part and reports "Success" only when the reply
        /// status is 200 OK; any other status, or any exception, gives "Fail", and exception
        /// messages are also written to the FileHelper log.
        /// </summary>
        public static async Task<string> UploadImage(Stream ImagePath, string _ImgName)
        {
            string Status = "";
            try
            {
                // The part is named "image" and its file name is the given name plus ".jpg", so
                // callers pass names without an extension; UploadSignature builds the same layout.
                var content = new MultipartFormDataContent
                {
                    {
                        new StreamContent(ImagePath),
                        "image",
                        $"{_ImgName}.jpg"
                    }
                };

                using (var httpClient = new HttpClient())
                {
                    // Every image goes to the same endpoint, App.WebServiceUrl followed by
                    // "/Post"; with ConfigureAwait(false) the rest may run off the UI context, and
                    // nothing after it touches the UI.
                    var httpResult = await httpClient.PostAsync($"{App.WebServiceUrl}/Post", content).ConfigureAwait(false);

                    // Compares the enum's name, so HttpStatusCode.OK maps to "Success", while for
                    // example 201, whose name is "Created", maps to "Fail".
                    Status = httpResult.StatusCode.ToString() != "OK" ? "Fail" : "Success";
                }

                // On this path, disposing the multipart content also disposes the StreamContent
                // and the caller's stream inside it, so that stream cannot be reused afterwards.
                content.Dispose();
                content = null;
            }
            catch (Exception ex)
            {
                // The exception message is logged through FileHelper, and the method returns
                // "Fail" normally instead of rethrowing.
                using (var Fio = new FileHelper())
                {
                    Fio.WriteText($"{ex.Message}", "LoginPage/UploadImage");
                }
                Status = "Fail";
            }

            return Status;
        }

        /// <summary>
        /// Sends every pending saved audit for the current audit, tier, level and user, together
        /// with its photos, signatures, pre/post answers, results and actions, and returns the
        /// processing reply for the last audit sent. It returns "false" when offline, when nothing
        /// is pending or when a step aborts. It returns "fail" when the audit post itself is
        /// rejected, and "" if an unexpected exception is caught before any audit completes.
        /// </summary>
        public static async Task<string> Upload(this string _UploadFrom)
        {
            string Returner = "";
            // Server-side keys start at -1 and are replaced by each post's reply; throughout, a
            // reply of 0 or below is treated as a failed post.
            int ReturnedAuditNPK = -1;
            int ReturnedAuditResultNPK = -1;
            int TierNpk = 0;

            // The tier key follows the selected location level, so level 2 uses NavParams.Ltier02;
            // any level outside 1 to 3 leaves TierNpk at 0, and then only saved audits stored with
            // tier 0 can match.
            switch (NavParams.LocationLevel)
            {
                case 1:
                    TierNpk = NavParams.Ltier01;
                    break;
                case 2:
                    TierNpk = NavParams.Ltier02;
                    break;
                case 3:
                    TierNpk = NavParams.Ltier03;
                    break;
                default:
                    break;
            }

            //Check wifi signal here
            if (!App.IsConnected)
            {
                // Reads the cached App.IsConnected flag rather than querying the network, so
                // CheckConnection must have run recently for this test to match the current state.
                await Application.Current.MainPage.DisplayAlert("NO WIFI SIGNAL", "No Signal transfer later", "OK");
                return "false";
            }
            try
            {
                // One LocalDB context serves the whole upload; ClearSurveyLevels, called at the
                // end, opens a second one of its own while this one is still open.
                using (var ctx = new LocalDB())
                {
                    // The current user is loaded before filtering because the user key is part of
                    // the match below.
                    luser = ctx.GetUser();
                    // Both lists collect what was sent for the audit in hand, so that once the
                    // service has processed it, the matching new local actions can be deleted and
                    // the existing actions marked as sent.
                    List<int> ListOfSavedResultNlink = new List<int>();
                    List<LSaved_Existing_Action> ListOfExistingActions = new List<LSaved_Existing_Action>();

                    // Pending means Status "I" or "N". A processed audit is set to "S" at the end,
                    // which keeps it out of later runs, while one that fails part way stays "N"
                    // and is picked up again next time.
                    var ResultItems = ctx.GetAllLSaved_Audits().Where(p => (p.Status == "I" || p.Status == "N") && p.Tier_Npk == TierNpk && p.Tier_Level == NavParams.LocationLevel && p.Audit_Npk == NavParams.AuditNpk && p.User_Npk == luser.UserID)
                        .Select(p => p)
                        .ToList();

                    // With no pending audits the idle timer is left alone and the method falls
                    // through to return "false".
                    if (ResultItems.Count() > 0)
                    {
                        // The idle timer is paused for the whole upload and restarted in the
                        // success branch further down, after the service accepts the audit.
                        using (var Itmr = new IdleTimerManager())
                        {
                            //stop idle timer before upload
                            Itmr.IdleController(true);
                        }

                        foreach (var item in ResultItems)
                        {
                            // Cleared per audit so that the keys collected for deletion belong
                            // only to the audit currently being sent.
                            ListOfSavedResultNlink.Clear();

                            // Marked "N" and saved before anything is posted, so an audit that
                            // started as "I" still counts as pending if a later step fails.
                            item.Status = "N";
                            ctx.UpdateSavedAudit(item);

                            // In event mode, the selected event record gets status "Upload",
                            // IsCompleted true and a new color and icon.
                            // GetSpecificAuditEventByNpk must find NavParams.SelectedEventID,
                            // otherwise the property writes throw and the outer catch ends the
                            // run.
                            if (App.IsEventModeOn)
                            {
                                var ObjForEvent = ctx.GetSpecificAuditEventByNpk(NavParams.SelectedEventID);
                                ObjForEvent.AuditStatus = "Upload";
                                ObjForEvent.ColorBg = "#0000ff";
                                ObjForEvent.IsCompleted = true;
                                ObjForEvent.Icon = "\uf382";

                                ctx.UpdateSpecificAuditEvent(ObjForEvent);
                            }

                            // The audit photo goes up first and its name is copied into
                            // Audit_Photo, so the audit record posted next refers to the uploaded
                            // file name.
                            if (item.isAuditPhotoOn && !string.IsNullOrWhiteSpace(item.AuditPhotoPath))
                            {
                                item.Audit_Photo = item.AuditPhotoName;
                                await PhotoUploader(item.AuditPhotoPath, item.AuditPhotoName);
                            }
                            // Stamped with device local time immediately before the post.
                            item.SendDateTime = DateTime.Now;

                            // A new ServicesManager is created for each request; the returned
                            // integer is the server key for this audit, and every child record
                            // below is relinked to it.
                            var ItemReturnedFromService = await new ServicesManager().PostFor_SavedAudits(item);
                            ReturnedAuditNPK = ItemReturnedFromService;

                            // A key of 0 or less skips all child uploads and goes to the failure
                            // branch at the end of this item.
                            if (ReturnedAuditNPK > 0)
                            {
                                // A signature is sent only when both its file name and its Base64
                                // data are present. Remove drops the last four characters, turning
                                // "sig1.jpg" into "sig1", because UploadSignature appends ".jpg"
                                // itself; the stored name must therefore be at least four
                                // characters long.
                                if (!string.IsNullOrWhiteSpace(item.Signature1) && !string.IsNullOrWhiteSpace(item.Signature1Base64))
                                {
                                    bool _Res = (await UploadSignature(item.Signature1Base64, item.Signature1.Remove(item.Signature1.Length - 4))) == "Success";
                                }
                                if (!string.IsNullOrWhiteSpace(item.Signature2) && !string.IsNullOrWhiteSpace(item.Signature2Base64))
                                {
                                    bool _Res = (await UploadSignature(item.Signature2Base64, item.Signature2.Remove(item.Signature2.Length - 4))) == "Success";
                                }


                                //Dealing with PrePostChck nLink 
                                try
                                {
                                    // Pre/post answers are matched on the local audit key
                                    // item.npk, before their nlink is rewritten to the server key.
                                    var ResultPre = ctx.GetAllLSaved_PrePosts().Where(p => p.nlink == item.npk).ToList();

                                    if (ResultPre.Count() > 0)
                                    {
                                        foreach (var itemForPrePost in ResultPre)
                                        {
                                            // The answer text sent depends on the question type;
                                            // types not listed here keep their canswer as it is.
                                            switch (itemForPrePost.type)
                                            {
                                                case 1:
                                                    // A type 1 answer of "Not Applicable" is replaced by
                                                    // the photo names; any other type 1 answer is sent
                                                    // as typed.
                                                    if (itemForPrePost.canswer == "Not Applicable")
                                                    {
                                                        itemForPrePost.canswer = itemForPrePost.PhotoNames;
                                                    }
                                                    break;
                                                case 6:
                                                    itemForPrePost.canswer = itemForPrePost.PhotoNames;
                                                    break;
                                                case 7:
                                                    // Type 7 sends the photo name without its
                                                    // five-character slot prefix, then a pipe, then the
                                                    // notes. PhotoNames "{-1-}door.jpg" with notes
                                                    // "cracked" becomes "door.jpg|cracked", and with no
                                                    // notes "door.jpg|". PhotoNames must be at least
                                                    // five characters long or Substring throws.
                                                    itemForPrePost.canswer = $"{itemForPrePost.PhotoNames.Substring(5)}{ "|"}{(!string.IsNullOrWhiteSpace(itemForPrePost.PhotoNotes) ? itemForPrePost.PhotoNotes : "")}";
                                                    // The local path in CPhoto carries the same
                                                    // five-character prefix, which is stripped before
                                                    // the file lookup.
                                                    if (!string.IsNullOrWhiteSpace(itemForPrePost.CPhoto) && await PhotoUploader(itemForPrePost.CPhoto.Substring(5), itemForPrePost.PhotoNames.Substring(5)) == "Success")
                                                    {
                                                    }
                                                    break;
                                                case 8:
                                                    // Type 8 sends the photo names, or an empty string
                                                    // when they are blank.
                                                    itemForPrePost.canswer = !string.IsNullOrWhiteSpace(itemForPrePost.PhotoNames) ? itemForPrePost.PhotoNames : "";
                                                    break;
                                                case 9:
                                                    // Type 9 clears PhotoNames but sends canswer
                                                    // unchanged.
                                                    itemForPrePost.PhotoNames = "";
                                                    break;
                                                default:
                                                    break;
                                            }

                                            // Each answer is relinked to the server key of its
                                            // audit before it is posted.
                                            itemForPrePost.nlink = ReturnedAuditNPK;
                                            var Res_pere = await new ServicesManager().PostFor_Saved_PrePost(itemForPrePost);
                                            // A reply of 0 or less only shows an alert, and the
                                            // loop goes on to the next answer; only an exception
                                            // aborts the upload.
                                            if (Res_pere <= 0)
                                            {
                                                await Application.Current.MainPage.DisplayAlert("Result of Pre and Post Upload", "Uploading Pre or Post questions returned 0", "OK");
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception while sending answers aborts the whole upload
                                    // with "false"; the audit stays "N" locally, so a later run
                                    // selects it again.
                                    await Application.Current.MainPage.DisplayAlert("Unsuccess!..", $"Uploading Pre or Post questions returned fail here is the detail" + ex.Message, "OK");
                                    return "false";
                                }

                                //then reorder the save audit result || Work area Start

                                try
                                {
                                    // Results are likewise found by the local audit key; the query
                                    // is enumerated once by the foreach below.
                                    var _ResultForSaveResults = ctx.GetAllLSaved_Results().Where(p => p.nlink == item.npk);

                                    foreach (var objForResult in _ResultForSaveResults)
                                    {
                                        // Every result is sent with its scores set to 0 and its
                                        // nlink set to the server audit key.
                                        objForResult.nlink = ReturnedAuditNPK;
                                        objForResult.nscore = 0;
                                        objForResult.nmaxscore = 0;

                                        // Records the level-3 key when it is positive, else the
                                        // level-2 key, for the deletion of new actions after
                                        // processing. sl3_npk must have a value, and so must
                                        // sl2_npk whenever sl3_npk is 0 or less, otherwise .Value
                                        // throws.
                                        ListOfSavedResultNlink.Add(objForResult.sl3_npk.Value > 0 ? (int)objForResult.sl3_npk.Value : (int)objForResult.sl2_npk.Value);

                                        // cPhoto holds pipe-separated entries such as
                                        // "{-1-}/path/a.jpg|{-2-}/path/b.jpg", where the
                                        // five-character prefix names one of three photo slots;
                                        // PhotoNames and PhotoNotes use the same prefixes.
                                        if (!string.IsNullOrWhiteSpace(objForResult.cPhoto))
                                        {
                                            // Null names or notes become "" so the Split calls
                                            // below always receive a string.
                                            objForResult.PhotoNames = (!string.IsNullOrWhiteSpace(objForResult.PhotoNames)) ? objForResult.PhotoNames : "";
                                            objForResult.PhotoNotes = (!string.IsNullOrWhiteSpace(objForResult.PhotoNotes)) ? objForResult.PhotoNotes : "";

                                            var linesForNames = objForResult.PhotoNames.Split('|');
                                            var linesForNotes = objForResult.PhotoNotes.Split('|');
                                            var linesForAll = objForResult.cPhoto.Split('|');

                                            foreach (var PhotoInMergedString in linesForAll)
                                            {
                                                // A slot is uploaded only when its cPhoto entry has
                                                // that slot's prefix and the matching Base64 field
                                                // is non-empty. The file name is the first
                                                // PhotoNames entry with the same prefix, with the
                                                // prefix removed.
                                                if (objForResult.Photo_Base64For_Img1 != null && PhotoInMergedString.StartsWith("{-1-}") && objForResult.Photo_Base64For_Img1 != "")
                                                {
                                                    var Upload = (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success");
                                                }
                                                if (objForResult.Photo_Base64For_Img2 != null && PhotoInMergedString.StartsWith("{-2-}") && objForResult.Photo_Base64For_Img2 != "")
                                                {
                                                    var Upload = (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success");
                                                }
                                                if (objForResult.Photo_Base64For_Img3 != null && PhotoInMergedString.StartsWith("{-3-}") && objForResult.Photo_Base64For_Img3 != "")
                                                {
                                                    var Upload = (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success");
                                                }
                                            }

                                            // Names keep their prefix but notes lose it, because
                                            // the rebuilt cPhoto below sends each name with its
                                            // prefix and each note bare.
                                            var _img1 = linesForNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                            var _img1Notes = linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                            var _img2 = linesForNames.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                            var _img2Notes = linesForNotes.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                            var _img3 = linesForNames.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                            var _img3Notes = linesForNotes.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                            // cPhoto is rebuilt from names and notes instead of
                                            // local paths: names "{-1-}a.jpg|{-2-}b.jpg" with
                                            // notes "{-1-}dent" give "{-1-}a.jpg|dent{-2-}b.jpg".
                                            // A name counts only when it is longer than six
                                            // characters (the prefix plus at least two), and a
                                            // note only when it is longer than one character.
                                            objForResult.cPhoto = "";
                                            if (_img1 != null && _img1.Length > 6)
                                            {
                                                objForResult.cPhoto = _img1;
                                                if (_img1Notes != null && _img1Notes.Length > 1)
                                                    objForResult.cPhoto = objForResult.cPhoto + "|" + _img1Notes;
                                            }
                                            if (_img2 != null && _img2.Length > 6)
                                            {
                                                objForResult.cPhoto = objForResult.cPhoto + _img2;
                                                if (_img2Notes != null && _img2Notes.Length > 1)
                                                    objForResult.cPhoto = objForResult.cPhoto + "|" + _img2Notes;
                                            }
                                            if (_img3 != null && _img3.Length > 6)
                                            {
                                                objForResult.cPhoto = objForResult.cPhoto + _img3;
                                                if (_img3Notes != null && _img3Notes.Length > 1)
                                                    objForResult.cPhoto = objForResult.cPhoto + "|" + _img3Notes;
                                            }

                                            // The Base64 image data is blanked before the post, so
                                            // the record sent carries names and notes only; the
                                            // files themselves went up through PhotoUploader.
                                            objForResult.Photo_Base64For_Img1 = "";
                                            objForResult.Photo_Base64For_Img2 = "";
                                            objForResult.Photo_Base64For_Img3 = "";

                                        }

                                        // The returned integer is the server key for this result
                                        // and becomes the nLink of its actions.
                                        var _Res = await new ServicesManager().PostFor_SavedResults(objForResult);

                                        ReturnedAuditResultNPK = _Res;
                                        if (ReturnedAuditResultNPK > 0)
                                        {
                                            //Store Saved Actions 
                                            int P2 = 0;
                                            // The exception and the P2 flag carry a failure out of
                                            // the try, so that the alert and the "false" return
                                            // happen after it.
                                            Exception _Exp1 = new Exception();
                                            try
                                            {
                                                // Level-2 actions are looked up by the result's
                                                // local npk, which the code above left unchanged.
                                                var ResultActions = ctx.GetAllLSaved_Actions().Where(p => p.nLink == objForResult.npk && p.nActionLevel == 2).Select(p => p).ToList();

                                                if (ResultActions.Count() > 0)
                                                {
                                                    foreach (var ItemActions in ResultActions)
                                                    {
                                                        var itemForSavedAction = ItemActions;
                                                        // Each action is sent with npk 0 and the result's
                                                        // server key as nLink; the entity from the local
                                                        // query is changed in place but not saved back here.
                                                        itemForSavedAction.npk = 0;
                                                        itemForSavedAction.nLink = ReturnedAuditResultNPK;
                                                        itemForSavedAction.nActionLevel = 2;
                                                        // Null, empty or whitespace-only text fields are all
                                                        // sent as "".
                                                        itemForSavedAction.cAction = !string.IsNullOrWhiteSpace(itemForSavedAction.cAction) ? itemForSavedAction.cAction : "";
                                                        itemForSavedAction.cNotes = !string.IsNullOrWhiteSpace(itemForSavedAction.cNotes) ? itemForSavedAction.cNotes : "";
                                                        itemForSavedAction.cResponsible = !string.IsNullOrWhiteSpace(itemForSavedAction.cResponsible) ? itemForSavedAction.cResponsible : "";
                                                        itemForSavedAction.cActionStatus = !string.IsNullOrWhiteSpace(itemForSavedAction.cActionStatus) ? itemForSavedAction.cActionStatus : "";
                                                        // Action photos use the same slot format, upload
                                                        // test and rebuild rules as the result photos above.
                                                        if (!string.IsNullOrWhiteSpace(itemForSavedAction.cPhoto))
                                                        {
                                                            itemForSavedAction.PhotoNames = (!string.IsNullOrWhiteSpace(itemForSavedAction.PhotoNames)) ? itemForSavedAction.PhotoNames : "";
                                                            itemForSavedAction.PhotoNotes = (!string.IsNullOrWhiteSpace(itemForSavedAction.PhotoNotes)) ? itemForSavedAction.PhotoNotes : "";

                                                            var linesForNames = itemForSavedAction.PhotoNames.Split('|');
                                                            var linesForNotes = itemForSavedAction.PhotoNotes.Split('|');
                                                            var linesForAll = itemForSavedAction.cPhoto.Split('|');

                                                            foreach (var PhotoInMergedString in linesForAll)
                                                            {
                                                                if (itemForSavedAction.Photo_Base64For_Img1 != null && PhotoInMergedString.StartsWith("{-1-}") && itemForSavedAction.Photo_Base64For_Img1 != "")
                                                                {
                                                                    var Upload = (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success");
                                                                }
                                                                if (itemForSavedAction.Photo_Base64For_Img2 != null && PhotoInMergedString.StartsWith("{-2-}") && itemForSavedAction.Photo_Base64For_Img2 != "")
                                                                {
                                                                    var Upload = (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success");
                                                                }
                                                                if (itemForSavedAction.Photo_Base64For_Img3 != null && PhotoInMergedString.StartsWith("{-3-}") && itemForSavedAction.Photo_Base64For_Img3 != "")
                                                                {
                                                                    var Upload = (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success");
                                                                }
                                                            }

                                                            var _img1 = linesForNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                            var _img1Notes = linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                            var _img2 = linesForNames.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                                            var _img2Notes = linesForNotes.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                            var _img3 = linesForNames.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                                            var _img3Notes = linesForNotes.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                            itemForSavedAction.cPhoto = "";
                                                            if (_img1 != null && _img1.Length > 6)
                                                            {
                                                                itemForSavedAction.cPhoto = _img1;
                                                                if (_img1Notes != null && _img1Notes.Length > 1)
                                                                    itemForSavedAction.cPhoto = itemForSavedAction.cPhoto + "|" + _img1Notes;
                                                            }
                                                            if (_img2 != null && _img2.Length > 6)
                                                            {
                                                                itemForSavedAction.cPhoto = itemForSavedAction.cPhoto + _img2;
                                                                if (_img2Notes != null && _img2Notes.Length > 1)
                                                                    itemForSavedAction.cPhoto = itemForSavedAction.cPhoto + "|" + _img2Notes;
                                                            }
                                                            if (_img3 != null && _img3.Length > 6)
                                                            {
                                                                itemForSavedAction.cPhoto = itemForSavedAction.cPhoto + _img3;
                                                                if (_img3Notes != null && _img3Notes.Length > 1)
                                                                    itemForSavedAction.cPhoto = itemForSavedAction.cPhoto + "|" + _img3Notes;
                                                            }

                                                            itemForSavedAction.Photo_Base64For_Img1 = "";
                                                            itemForSavedAction.Photo_Base64For_Img2 = "";
                                                            itemForSavedAction.Photo_Base64For_Img3 = "";
                                                        }

                                                        // A reply of 0 or less only raises an alert; the
                                                        // remaining actions and results are still sent.
                                                        var _Result = await new ServicesManager().PostFor_SavedActions(itemForSavedAction);
                                                        if (_Result <= 0)
                                                        {
                                                            await Application.Current.MainPage.DisplayAlert("Action Upload Result", " Action Upload Result : FailResult Num :" + _Result, "OK");
                                                        }

                                                    }
                                                }

                                                // Level-3 actions go through the same steps, with
                                                // nActionLevel 3.
                                                var ResultActions1 = ctx.GetAllLSaved_Actions().Where(p => p.nLink == objForResult.npk && p.nActionLevel == 3).Select(p => p).ToList();

                                                if (ResultActions1.Count() > 0)
                                                {
                                                    foreach (var ItemActions in ResultActions1)
                                                    {
                                                        var itemForSavedAction = ItemActions;
                                                        var npkForActionSaved = itemForSavedAction.npk;
                                                        itemForSavedAction.npk = 0;
                                                        itemForSavedAction.nLink = ReturnedAuditResultNPK;
                                                        itemForSavedAction.nActionLevel = 3;
                                                        itemForSavedAction.cAction = !string.IsNullOrWhiteSpace(itemForSavedAction.cAction) ? itemForSavedAction.cAction : "";
                                                        itemForSavedAction.cNotes = !string.IsNullOrWhiteSpace(itemForSavedAction.cNotes) ? itemForSavedAction.cNotes : "";
                                                        itemForSavedAction.cResponsible = !string.IsNullOrWhiteSpace(itemForSavedAction.cResponsible) ? itemForSavedAction.cResponsible : "";
                                                        itemForSavedAction.cActionStatus = !string.IsNullOrWhiteSpace(itemForSavedAction.cActionStatus) ? itemForSavedAction.cActionStatus : "";
                                                        if (!string.IsNullOrWhiteSpace(itemForSavedAction.cPhoto))
                                                        {
                                                            itemForSavedAction.PhotoNames = (!string.IsNullOrWhiteSpace(itemForSavedAction.PhotoNames)) ? itemForSavedAction.PhotoNames : "";
                                                            itemForSavedAction.PhotoNotes = (!string.IsNullOrWhiteSpace(itemForSavedAction.PhotoNotes)) ? itemForSavedAction.PhotoNotes : "";

                                                            var linesForNames = itemForSavedAction.PhotoNames.Split('|');
                                                            var linesForNotes = itemForSavedAction.PhotoNotes.Split('|');
                                                            var linesForAll = itemForSavedAction.cPhoto.Split('|');

                                                            foreach (var PhotoInMergedString in linesForAll)
                                                            {
                                                                if (itemForSavedAction.Photo_Base64For_Img1 != null && PhotoInMergedString.StartsWith("{-1-}") && itemForSavedAction.Photo_Base64For_Img1 != "")
                                                                {
                                                                    var Upload = (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success");
                                                                }
                                                                if (itemForSavedAction.Photo_Base64For_Img2 != null && PhotoInMergedString.StartsWith("{-2-}") && itemForSavedAction.Photo_Base64For_Img2 != "")
                                                                {
                                                                    var Upload = (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success");
                                                                }
                                                                if (itemForSavedAction.Photo_Base64For_Img3 != null && PhotoInMergedString.StartsWith("{-3-}") && itemForSavedAction.Photo_Base64For_Img3 != "")
                                                                {
                                                                    var Upload = (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success");
                                                                }
                                                            }

                                                            var _img1 = linesForNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                            var _img1Notes = linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                            var _img2 = linesForNames.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                                            var _img2Notes = linesForNotes.Where(p => p.StartsWith("{-2-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                            var _img3 = linesForNames.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                                            var _img3Notes = linesForNotes.Where(p => p.StartsWith("{-3-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                            itemForSavedAction.cPhoto = "";
                                                            if (_img1 != null && _img1.Length > 6)
                                                            {
                                                                itemForSavedAction.cPhoto = _img1;
                                                                if (_img1Notes != null && _img1Notes.Length > 1)
                                                                    itemForSavedAction.cPhoto = itemForSavedAction.cPhoto + "|" + _img1Notes;
                                                            }
                                                            if (_img2 != null && _img2.Length > 6)
                                                            {
                                                                itemForSavedAction.cPhoto = itemForSavedAction.cPhoto + _img2;
                                                                if (_img2Notes != null && _img2Notes.Length > 1)
                                                                    itemForSavedAction.cPhoto = itemForSavedAction.cPhoto + "|" + _img2Notes;
                                                            }
                                                            if (_img3 != null && _img3.Length > 6)
                                                            {
                                                                itemForSavedAction.cPhoto = itemForSavedAction.cPhoto + _img3;
                                                                if (_img3Notes != null && _img3Notes.Length > 1)
                                                                    itemForSavedAction.cPhoto = itemForSavedAction.cPhoto + "|" + _img3Notes;
                                                            }

                                                            itemForSavedAction.Photo_Base64For_Img1 = "";
                                                            itemForSavedAction.Photo_Base64For_Img2 = "";
                                                            itemForSavedAction.Photo_Base64For_Img3 = "";
                                                        }
                                                        var _Result = await new ServicesManager().PostFor_SavedActions(itemForSavedAction);
                                                        if (_Result <= 0)
                                                        {
                                                            await Application.Current.MainPage.DisplayAlert("Action Upload Result", " Action Upload Result : FailResult Num :" + _Result, "OK");
                                                        }
                                                        itemForSavedAction = null;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                _Exp1 = ex;
                                                P2 = 1;
                                            }

                                            // Any exception while sending actions stops the upload
                                            // with "false" after the alert.
                                            if (P2 == 1)
                                            {
                                                await Application.Current.MainPage.DisplayAlert("Fail!...", $"While Uploading Saved_Action Error occured and Description of error is:{_Exp1.Message}", "OK");
                                                return "false";
                                            }

                                            //ends of saved_actions
                                        }
                                        else
                                        {
                                            // A result post that returns 0 or less aborts the
                                            // upload with "false"; nothing already posted for this
                                            // audit is undone here.
                                            await Application.Current.MainPage.DisplayAlert("Post s.result Fail!...", $"Error occured while transfer and upload process was cancel.  Please contact Fabrikam Systems", "OK");
                                            return "false";
                                        }
                                    }
                                    //then reorder the save audit result | Work area Ends
                                    //Dump all answers one by one from the list to the backend table

                                    //initiate ExistingAction
                                    int P3 = 0;
                                    // Existing actions are sent only after every result of this
                                    // audit.
                                    Exception _Exp = new Exception();
                                    try
                                    {
                                        // Selects every saved existing action with Status below 3,
                                        // not only those of the current audit. Accepted ones are
                                        // set to 3 once the audit is processed, which keeps them
                                        // out of later runs.
                                        var ActionResults = ctx.GetAllLSaved_Existing_Actions().Where(p => p.Status < 3).ToList();
                                        if (ActionResults.Count() > 0)
                                        {
                                            foreach (var objForExAction in ActionResults)
                                            {
                                                // Existing actions have a single photo slot,
                                                // "{-1-}", and the upload test checks the Photo
                                                // field itself, already known to be non-blank, so
                                                // every "{-1-}" entry is uploaded.
                                                if (!string.IsNullOrWhiteSpace(objForExAction.Photo))
                                                {
                                                    objForExAction.PhotoName = (!string.IsNullOrWhiteSpace(objForExAction.PhotoName)) ? objForExAction.PhotoName : "";
                                                    objForExAction.PhotoNote = (!string.IsNullOrWhiteSpace(objForExAction.PhotoNote)) ? objForExAction.PhotoNote : "";

                                                    var linesForNames = objForExAction.PhotoName.Split('|');
                                                    var linesForNotes = objForExAction.PhotoNote.Split('|');
                                                    var linesForAll = objForExAction.Photo.Split('|');

                                                    foreach (var PhotoInMergedString in linesForAll)
                                                    {
                                                        if (objForExAction.Photo != null && PhotoInMergedString.StartsWith("{-1-}") && objForExAction.Photo != "")
                                                        {
                                                            var Upload = (await PhotoUploader(PhotoInMergedString.Substring(5), linesForNames.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault()) == "Success");
                                                        }
                                                    }

                                                    var _img1 = linesForNames.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                                    var _img1Notes = linesForNotes.Where(p => p.StartsWith("{-1-}")).Select(p => p.Substring(5)).FirstOrDefault();

                                                    objForExAction.Photo = "";
                                                    if (_img1 != null && _img1.Length > 6)
                                                    {
                                                        objForExAction.Photo = _img1;
                                                        if (_img1Notes != null && _img1Notes.Length > 1)
                                                            objForExAction.Photo = objForExAction.Photo + "|" + _img1Notes;
                                                    }

                                                }

                                                // Only actions the service accepted are remembered
                                                // for the status update after processing.
                                                if (await new ServicesManager().PostExistingAction(objForExAction) > 0)
                                                {
                                                    ListOfExistingActions.Add(objForExAction);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _Exp = ex;
                                        P3 = 1;
                                    }

                                    if (P3 == 1)
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Error occured.", $"Description of Existing Action error is: {_Exp.Message}", "OK");
                                        return "false";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Outer catch for the results and existing-action section;
                                    // besides aborting with "false", it clears NavParams.SLNpk and
                                    // SLvl.
                                    await Application.Current.MainPage.DisplayAlert("Error occured.", $"Description of error is:" + ex.Message, "OK");
                                    NavParams.SLNpk = 0;
                                    NavParams.SLvl = 0;
                                    return "false";
                                }

                                // Asks the service to process the audit posted under
                                // ReturnedAuditNPK, after all its children have been sent.
                                var _ReturnedData = (await new ServicesManager().PostFor_ProcessAudit(ReturnedAuditNPK));

                                // Success is either the JSON string "OK" including its quotes, or
                                // a reply that begins with a quote followed by http in any letter
                                // case; an unquoted OK reply counts as failure.
                                if (_ReturnedData != "\"OK\"" && !_ReturnedData.ToLower().StartsWith("\"http"))
                                {
                                    NavParams.SLNpk = 0;
                                    NavParams.SLvl = 0;
                                    // A reply containing "Audit Already exists" gets its own alert
                                    // title; every failure here ends on the login page with
                                    // "false".
                                    if (_ReturnedData.IndexOf("Audit Already exists") > -1)
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Cannot Upload", $"{_ReturnedData}", "OK");
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Exception occured.", $"Detail is:{_ReturnedData }\n\n Please Contact Fabrikam Systems.", "OK");
                                    }
                                    // Replacing MainPage with the login page drops the current
                                    // navigation stack.
                                    Application.Current.MainPage = new QuaveVan.View.LoginPage();
                                    return "false";
                                }
                                else
                                {
                                    //start idle timer after upload process is over
                                    using (var Itmr = new IdleTimerManager())
                                    {
                                        // The idle timer paused before the loop is restarted once
                                        // the service accepts the audit.
                                        Itmr.IdleController(false);
                                    }

                                    // For each result key collected above, the first new level-2
                                    // action and the first new level-3 action linked to it are
                                    // deleted locally; any further matches are left in place.
                                    if (ListOfSavedResultNlink.Count() > 0)
                                    {
                                        foreach (var itemtodel in ListOfSavedResultNlink)
                                        {
                                            #region //Delete new SL2 Action
                                            var ActionResults = ctx.GetAllSurvey_Level2_Actions().Where(p => p.NLINK == itemtodel && p.IsNew == true).Select(p => p).FirstOrDefault();
                                            if (ActionResults != null)
                                            {
                                                ctx.Delete_Specific_SL2_Action(ActionResults.NPK);
                                            }
                                            #endregion

                                            #region //Delete new SL3 Action
                                            var ActionResults1 = ctx.GetAllSurvey_Level3_Actions().Where(p => p.NLINK == itemtodel && p.IsNew == true).Select(p => p).FirstOrDefault();
                                            if (ActionResults1 != null)
                                            {
                                                ctx.Delete_Specific_SL3_Action(ActionResults1.NPK);
                                            }
                                            #endregion
                                        }
                                    }

                                    // Existing actions accepted earlier get Status 3, the value
                                    // the selection above excludes.
                                    if (ListOfExistingActions.Count() > 0)
                                    {
                                        foreach (var item3 in ListOfExistingActions)
                                        {
                                            item3.Status = 3;
                                            ctx.UpdateSaved_Existing_Action(item3);
                                        }
                                    }

                                    // Status "S" removes this audit from the pending filter on
                                    // later calls.
                                    item.Status = "S";
                                    ctx.UpdateSavedAudit(item);
                                    // Clearing IsInAudit lets the auto-logout countdown switch to
                                    // the login page once it reaches zero.
                                    App.IsInAudit = false;
                                    // Returner keeps the processing reply of the latest audit
                                    // sent.
                                    Returner = _ReturnedData;
                                }
                            }
                            else
                            {
                                // Reached when the audit post returns 0 or less. With the cached
                                // flag showing no connection, the user goes to the login page
                                // without an alert; otherwise an alert is shown. Both paths return
                                // "fail".
                                App.IsInAudit = false;
                                if (!App.IsConnected)
                                {
                                    NavParams.SLNpk = 0;
                                    NavParams.SLvl = 0;
                                    Application.Current.MainPage = new QuaveVan.View.LoginPage();
                                    return "fail";
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert("Fail", $" Uploads is incomplete  result is : Fail Uploading Audits", "OK");
                                    return "fail";
                                }
                            }
                        }
                        //need to clear Level 1 and 2 for audit survey after returned success
                        ClearSurveyLevels(ctx.GetAllSurvey_Levels().Where(p => p.CColor == App.Color001 || p.CColor == App.Color002).ToList());
                        // The survey levels cleared just before this return are those whose CColor
                        // is App.Color001 or App.Color002. ClearSurveyLevels is async void, so it
                        // is not awaited, and any alert it shows may still be open when this
                        // returns.
                        return Returner;
                    }
                    // Reached only when no pending audit matched the filter.
                    return "false";
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are shown to the user, and the method then returns
                // whatever Returner held, which is "" unless an audit had already been processed.
                await Application.Current.MainPage.DisplayAlert("Fail!...", $"Error Detail is :{ex.Message}", "OK");
            }

            return Returner;
        }

        /// <summary>
        /// Uploads the file at _Path under the name _Name. It returns UploadImage's "Success" or
        /// "Fail", "Fail" on an exception, and an empty string when the file does not exist, which
        /// callers comparing with "Success" treat as failure.
        /// </summary>
        public static async Task<string> PhotoUploader(string _Path, string _Name)
        {
            string _BackStatus = string.Empty;
            try
            {
                using (var Fio = new FileHelper())
                {
                    if (Fio.Exists(_Path))
                    {
                        // A second FileHelper opens the stream that UploadImage posts.
                        _BackStatus = await UploadImage(new FileHelper().GetStream(_Path), $"{_Name}") == "Success" ? "Success" : "Fail";
                    }
                }
            }
            catch (Exception)
            {
                _BackStatus = "Fail";
            }

            return _BackStatus;
        }

        public static void ProcessFor_Upload()
        {
        }

        /// <summary>
        /// Copies the Connectivity plugin's current state into App.IsConnected, the flag Upload
        /// tests, and returns it.
        /// </summary>
        public static bool CheckConnection()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                App.IsConnected = false;
            }
            else
            {
                App.IsConnected = true;
            }

            return App.IsConnected;
        }

        /// <summary>
        /// Checks a UK-style postcode against several format patterns. Upper or lower case is
        /// accepted, as are any number of spaces, including none, before the final
        /// digit-plus-two-letters part; a null argument makes Regex.IsMatch throw.
        /// </summary>
        public static bool IsPostCode(this string postcode)
        {
            // Each pattern is anchored at both ends, so trailing text fails: "NW1 0GD" and
            // "nw10gd" match the third pattern, while "NW1 0GD x" matches none. The last two
            // letters may not be C, I, K, M, O or V.
            if (Regex.IsMatch(postcode, @"(^[A-PR-UWYZa-pr-uwyz][0-9][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") // eg: N19 3UA => for category A
             || Regex.IsMatch(postcode, @"(^[A-PR-UWYZa-pr-uwyz][0-9][0-9][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") // eg: N123 UAB => for category A
                || Regex.IsMatch(postcode, @"(^[A-PR-UWYZa-pr-uwyz][A-HK-Ya-hk-y][0-9][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") // eg: NW1 0GD => for category B
                 || Regex.IsMatch(postcode, @"(^[A-PR-UWYZa-pr-uwyz][A-HK-Ya-hk-y][0-9][0-9][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") // eg: NW10 0GD => for category B
                  || Regex.IsMatch(postcode, @"(^[A-PR-UWYZa-pr-uwyz][0-9][A-HJKS-UWa-hjks-uw][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") // eg: N1P 3WA => for category C
                   || Regex.IsMatch(postcode, @"(^[A-PR-UWYZa-pr-uwyz][A-HK-Ya-hk-y][0-9][A-Za-z][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") // eg: NW1W 0DB => for category D
                      || Regex.IsMatch(postcode, @"(^[Gg][Ii][Rr][]*0[Aa][Aa]$)")  // eg: GIR0AA => for category
            )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Stores the build number reported by VersionTracker in App.VersionNumber_OnClient.
        /// </summary>
        public static void GetBuildNumber() => App.VersionNumber_OnClient = new VersionTracker().GetBuildNumber();
        /// <summary>
        /// Applies a JSON array of features, each a name with property name/value pairs, to the App
        /// flags. Returns true when AUTOLOGOUT or EVENTMODE is active; FREEMODE alone still returns
        /// false.
        /// </summary>
        public static bool FeatureProcessor(this string _Rules)
        {
            bool FlagToCheck = false;
            // These four flags are cleared first, so any feature missing from the list ends up
            // off; App.IsEventModeMandatory and App.IsVerifyMode are not reset here. Clearing
            // IsTimerOn also makes an already running countdown stop at its next tick.
            App.IsEventModeOn = false;
            App.IsInAudit = false;
            App.IsTimerOn = false;
            App.IsFreeMode = false;
            try
            {
                // Malformed JSON, or a property value that Convert cannot turn into a bool or an
                // int, throws and ends in the catch below with false.
                var _ListOfFeatureModel = JsonConvert.DeserializeObject<List<FeatureModel>>(_Rules);

                // The JSON literal null deserializes to null and leaves every flag cleared.
                if (_ListOfFeatureModel != null)
                {
                    foreach (var item in _ListOfFeatureModel)
                    {
                        // Entries with a blank name are skipped; names are matched
                        // case-sensitively.
                        if (!string.IsNullOrWhiteSpace(item.Name))
                        {
                            switch (item.Name)
                            {
                                case "AUTOLOGOUT":
                                    // Active when some isActive property converts to true, such as
                                    // "true" or "True"; a value like "yes" throws FormatException.
                                    if (item.Props.Where(p => p.PropName == "isActive" && Convert.ToBoolean(p.PropValue)).Select(p => Convert.ToBoolean(p.PropValue)).FirstOrDefault())
                                    {
                                        FlagToCheck = true;
                                        App.IsTimerOn = true;
                                        // Takes the first positive duration, in minutes. With
                                        // none, FirstOrDefault yields 0, and a zero countdown goes
                                        // to the login page on its first tick unless an audit is
                                        // in progress.
                                        var _invalue = item.Props.Where(p => p.PropName == "duration" && Convert.ToInt32(p.PropValue) > 0).Select(p => Convert.ToInt32(p.PropValue)).FirstOrDefault();
                                        StartCountDown(_invalue);
                                    }
                                    break;
                                case "EVENTMODE":
                                    if (item.Props.Where(p => p.PropName == "isActive" && Convert.ToBoolean(p.PropValue)).Select(p => Convert.ToBoolean(p.PropValue)).FirstOrDefault())
                                    {
                                        FlagToCheck = true;
                                        App.IsEventModeOn = true;
                                        // Mandatory is only ever set to true here, so a later
                                        // feature list without it leaves the earlier value in
                                        // place.
                                        if (item.Props.Where(p => p.PropName == "mandatory" && Convert.ToBoolean(p.PropValue)).Select(p => Convert.ToBoolean(p.PropValue)).FirstOrDefault())
                                        {
                                            App.IsEventModeMandatory = true;
                                        }
                                    }
                                    break;
                                case "FREEMODE":
                                    // FREEMODE needs no isActive property, also switches verify
                                    // mode off, and does not change the return value.
                                    App.IsFreeMode = true;
                                    App.IsVerifyMode = false;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the message and returns false; flags set by features processed before the
                // exception stay set.
                using (var Fio = new FileHelper())
                {
                    Fio.WriteText($"{ex.Message}", "QuaveVan/FeatureProcessor()");
                    return false;
                }
            }
            return FlagToCheck;
        }

        /// <summary>
        /// Starts a one-second Device timer that counts the shared TimeSpanFor24Hours down from
        /// _Minute minutes: 15 gives 00:15:00 and reaches zero after 900 ticks. Each call starts a
        /// separate timer, and all running timers decrement the same shared value.
        /// </summary>
        public static void StartCountDown(int _Minute)
        {
            TimeSpanFor24Hours = new TimeSpan(0, _Minute, 0);
            Device.StartTimer(new TimeSpan(0, 0, 1), () => {
                // At zero the user is sent to the login page unless App.IsInAudit is set. Either
                // way, returning false stops this timer, so an audit in progress is not
                // interrupted and the countdown does not restart by itself.
                if (_TimeSpanFor24Hours.TotalSeconds == 0)
                {
                    if (!App.IsInAudit)
                        Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage = new QuaveVan.View.LoginPage(); });
                    return false;
                }
                else
                    TimeSpanFor24Hours = _TimeSpanFor24Hours.Subtract(new TimeSpan(0, 0, 0, 1));

                // Returning true keeps the timer running, so clearing App.IsTimerOn stops the
                // countdown at the next tick without a logout.
                return App.IsTimerOn;
            });
        }

        /// <summary>
        /// Returns the remaining time in TimeSpan's default format, for example "00:14:59".
        /// </summary>
        public static string CheckCountDown()
        {
            return TimeSpanFor24Hours.ToString();
        }

        /// <summary>
        /// Substring test with a caller-chosen comparison: "Audit".CContains("AUD",
        /// StringComparison.OrdinalIgnoreCase) is true. An empty toCheck always matches, and a null
        /// source throws.
        /// </summary>
        public static bool CContains(this string source, string toCheck, StringComparison comp)
        {
            return source.IndexOf(toCheck, comp) >= 0;
        }

        /// <summary>
        /// Copies from the stream's current position to its end into a new array; the source stream
        /// is left open.
        /// </summary>
        public static byte[] StreamToByteArray(this Stream str)
        {
            using (var ms = new MemoryStream())
            {
                str.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Decodes a Base64 image and posts it the same way UploadImage does, returning "Success"
        /// only for a 200 OK reply; an invalid Base64 string or any other exception shows an alert
        /// and returns "Fail".
        /// </summary>
        public static async Task<string> UploadSignature(string _ImgBase64, string _ImgName)
        {
            string Status = "";
            try
            {
                byte[] ImgByteArray = Convert.FromBase64String(_ImgBase64);
                Stream Mystream = new MemoryStream(ImgByteArray);
                var content = new MultipartFormDataContent();

                content.Add(new StreamContent(Mystream), "image", $"{_ImgName}.jpg");

                using (var httpClient = new HttpClient())
                {
                    // Posts to the same App.WebServiceUrl plus "/Post" endpoint that UploadImage
                    // uses.
                    var httpResult = await httpClient.PostAsync($"{App.WebServiceUrl}/Post", content);

                    Status = httpResult.StatusCode.ToString() != "OK" ? "Fail" : "Success";
                }
                Mystream.Dispose();
                ImgByteArray = null;
                Mystream = null;
                content.Dispose();
                content = null;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Signature upload has fail", $"Error detail is :{ex.Message.ToString()}", "OK");
                Status = "Fail";
            }
            return Status;
        }

        /// <summary>
        /// Builds the list of people an action can be assigned to for one audit: the audit's action
        /// types sorted by CDESC, or the tier-specific entries sorted by person name when any exist
        /// for this tier level, tier key and audit. A non-empty result gets background "#eee" on
        /// every entry plus a leading "BLANK" entry.
        /// </summary>
        public static List<LSURVEY_ACTION_TYPES> GetListOfResponsiblePeople(this int _TierLevel, int _TierNpk, int _AuditNpk)
        {
            List<LSURVEY_ACTION_TYPES> _Returner = new List<LSURVEY_ACTION_TYPES>();
            using (var ctx = new LocalDB())
            {

                _Returner = ctx.GetAllSurvey_Action_Types()
                                .Where(p => p.NLINK == _AuditNpk)
                                .OrderBy(p => p.CDESC)
                                .ToList();

                // Tier-specific entries replace the audit-wide list entirely rather than being
                // merged into it.
                var _rs = ctx.GetAllSurvey_Action_Types_V2().Where(p => p.AuditNpk == _AuditNpk && p.TierLevel == _TierLevel && p.TierNpk == _TierNpk).OrderBy(p => p.PersonName).ToList();
                if (_rs.Count() > 0)
                {
                    _Returner.Clear();
                    foreach (var itemV2 in _rs)
                    {
                        _Returner.Add(new LSURVEY_ACTION_TYPES()
                        {
                            CDESC = itemV2.PersonName,
                            cEmail_address = itemV2.PersonEmail,
                            IsNew = false,
                            NLINK = _AuditNpk,
                            CUPDATE_USER = "",
                            NID = 0,
                            OriginNPK = 0
                        });
                    }
                }

                if (_Returner.Count() > 0)
                {
                    // The Select runs only because ToList forces it; it is evaluated for its side
                    // effect of setting BGColor to "#eee" on each entry, and the list it produces
                    // is discarded.
                    _Returner.Where(p => p.BGColor != "#eee").Select(p => { p.BGColor = "#eee"; return p; }).ToList();

                    // A "BLANK" entry with its own color is inserted at index 0 unless one is
                    // already present, so "Ann" and "Bob" become "BLANK", "Ann", "Bob"; an empty
                    // list gets no BLANK entry.
                    var flagForBlank = _Returner.Where(p => p.CDESC == "BLANK").FirstOrDefault();

                    if (flagForBlank == null)
                    {
                        _Returner.Insert(0, new LSURVEY_ACTION_TYPES()
                        {
                            CDESC = "BLANK",
                            cEmail_address = "N/A",
                            IsNew = true,
                            OriginNPK = 0,
                            TCREATION_DTIME = DateTime.Now,
                            BGColor = "#FFDC73"
                        });
                    }
                }
            }
            return _Returner;
        }

        /// <summary>
        /// Deletes the file at the given path through FileHelper; null or blank paths are ignored.
        /// </summary>
        public static void DeletePhoto(this string _PhotoPath)
        {
            if (!string.IsNullOrWhiteSpace(_PhotoPath))
            {
                using (var Fio = new FileHelper())
                {
                    Fio.Delete(_PhotoPath);
                }
            }
        }

        /// <summary>
        /// Sums the positive scores of the current audit's answered questions; answers with no
        /// matching option (score -1) or a score of 0 add nothing, so scores 3, -1 and 2 give 5.
        /// </summary>
        public static int QuestionScoreCalculate()
        {
            int scoreToB = 0;
            using (var ctx = new LocalDB())
            {
                var ListOfQuestions = ctx.GetAnsweredQuestionsForScore(Convert.ToInt32(NavParams.AuditNpk));
                if (ListOfQuestions.Any())
                {
                    foreach (var item in ListOfQuestions)
                    {
                        // Convert.ToInt32 on a decimal rounds to the nearest integer with ties to
                        // even, so 2.5 becomes 2 and 3.5 becomes 4 before the positive test.
                        var _Score = Convert.ToInt32(item.GetActualScore());
                        if (_Score > 0)
                        {
                            scoreToB += _Score;
                        }
                    }
                }
            }
            return scoreToB;
        }

        /// <summary>
        /// Returns the score of the option whose text equals the answer, checking options 1 to 10
        /// in order among those whose lmultiN_anson flag is true. If several match, the last one
        /// wins, and -1 means no enabled option matched. Answer "Yes" with CMULTI1 "Yes" scoring 5
        /// returns 5.
        /// </summary>
        public static decimal GetActualScore(this SSurvey_LevelMerged rec)
        {
            decimal _Returner = -1;
            if (rec.lmulti1_anson == true && rec.CMULTI1 == rec.CAnswer)
            {
                _Returner = rec.NMULTI1;
            }
            if (rec.lmulti2_anson == true && rec.CMULTI2 == rec.CAnswer)
            {
                _Returner = rec.NMULTI2;
            }
            if (rec.lmulti3_anson == true && rec.CMULTI3 == rec.CAnswer)
            {
                _Returner = rec.NMULTI3;
            }
            if (rec.lmulti4_anson == true && rec.CMULTI4 == rec.CAnswer)
            {
                _Returner = rec.NMULTI4;
            }
            if (rec.lmulti5_anson == true && rec.CMULTI5 == rec.CAnswer)
            {
                _Returner = rec.NMULTI5;
            }
            if (rec.lmulti6_anson == true && rec.CMULTI6 == rec.CAnswer)
            {
                _Returner = rec.NMULTI6;
            }
            if (rec.lmulti7_anson == true && rec.CMULTI7 == rec.CAnswer)
            {
                _Returner = rec.NMULTI7;
            }
            if (rec.lmulti8_anson == true && rec.CMULTI8 == rec.CAnswer)
            {
                _Returner = rec.NMULTI8;
            }
            if (rec.lmulti9_anson == true && rec.CMULTI9 == rec.CAnswer)
            {
                _Returner = rec.NMULTI9;
            }
            if (rec.lmulti10_anson == true && rec.CMULTI10 == rec.CAnswer)
            {
                _Returner = rec.NMULTI10;
            }
            return _Returner;
        }

        /// <summary>
        /// Builds a brush from a hex string parsed by Color.FromHex, with the alpha replaced
        /// through WithAlpha.
        /// </summary>
        public static SolidColorBrush GetColorBrushFromHex(string _HexColour) => new SolidColorBrush(Color.FromHex(_HexColour).WithAlpha(100));

        /// <summary>
        /// Returns the highest non-negative score among enabled options, or -1 when no option is
        /// enabled or every enabled score is negative. Enabled scores 2, 5 and -1 give 5; the
        /// answer text plays no part.
        /// </summary>
        public static decimal GetMaxScore(this SSurvey_LevelMerged rec)
        {
            decimal _Returner = -1;

            if (rec.lmulti1_anson == true && rec.NMULTI1 > -1 && rec.NMULTI1 > _Returner)
            {
                _Returner = rec.NMULTI1;
            }
            if (rec.lmulti2_anson == true && rec.NMULTI2 > -1 && rec.NMULTI2 > _Returner)
            {
                _Returner = rec.NMULTI2;
            }
            if (rec.lmulti3_anson == true && rec.NMULTI3 > -1 && rec.NMULTI3 > _Returner)
            {
                _Returner = rec.NMULTI3;
            }
            if (rec.lmulti4_anson == true && rec.NMULTI4 > -1 && rec.NMULTI4 > _Returner)
            {
                _Returner = rec.NMULTI4;
            }
            if (rec.lmulti5_anson == true && rec.NMULTI5 > -1 && rec.NMULTI5 > _Returner)
            {
                _Returner = rec.NMULTI5;
            }
            if (rec.lmulti6_anson == true && rec.NMULTI6 > -1 && rec.NMULTI6 > _Returner)
            {
                _Returner = rec.NMULTI6;
            }
            if (rec.lmulti7_anson == true && rec.NMULTI7 > -1 && rec.NMULTI7 > _Returner)
            {
                _Returner = rec.NMULTI7;
            }
            if (rec.lmulti8_anson == true && rec.NMULTI8 > -1 && rec.NMULTI8 > _Returner)
            {
                _Returner = rec.NMULTI8;
            }
            if (rec.lmulti9_anson == true && rec.NMULTI9 > -1 && rec.NMULTI9 > _Returner)
            {
                _Returner = rec.NMULTI9;
            }
            if (rec.lmulti10_anson == true && rec.NMULTI10 > -1 && rec.NMULTI10 > _Returner)
            {
                _Returner = rec.NMULTI10;
            }

            return _Returner;
        }

        /// <summary>
        /// Converts text to a bool without throwing: "True" or " false " parse case-insensitively,
        /// null gives false, and any other text, such as "1", is caught and gives false.
        /// </summary>
        public static bool BoolNullCheck(string _input)
        {
            bool _ReturnedValue = false;
            try
            {
                _ReturnedValue = Convert.ToBoolean(_input);
            }
            catch { }

            return _ReturnedValue;
        }

        /// <summary>
        /// Resets the given survey levels after an upload. It clears answers, notes and photos,
        /// deletes actions and action data added during the audit, and resets pre/post questions,
        /// event data and the audit photo. It then clears NavParams and, unless free mode is on,
        /// shows the login page. Being async void, it cannot be awaited by callers; its own catch
        /// shows an alert instead.
        /// </summary>
        public static async void ClearSurveyLevels(List<SSurvey_LevelMerged> _obj)
        {
            try
            {
                using (var ctx = new LocalDB())
                {
                    foreach (var SLevel in _obj)
                    {
                        #region compulsory block
                        // This block returns each level to its unanswered state before saving it.
                        SLevel.CAnswer = "";
                        SLevel.lOKOn = BoolNullCheck(SLevel.TemplOKOn.ToString());
                        SLevel.CAnsverShowHide = true;
                        SLevel.CNote = "";
                        SLevel.CNoteShowHide = false;
                        // FlagForBlack ends up true for every question type except NTYPE 1.
                        SLevel.FlagForBlack = SLevel.NTYPE != 1;
                        SLevel.FlagForGreen = false;
                        SLevel.FlagForRed = false;
                        SLevel.CPhotoShowHide = false;
                        SLevel.CPhoto = "";
                        SLevel.CChoosenColor = "White";
                        SLevel.FlagFor_CChoosenColor = false;
                        SLevel.PhotoNames = "";
                        SLevel.PhotoNotes = "";
                        SLevel.Photo_Base64For_Img1 = "";
                        SLevel.Photo_Base64For_Img2 = "";
                        SLevel.Photo_Base64For_Img3 = "";
                        // Only level 1 stays visible. A level above 1 that is not NTYPE 1 gets
                        // CColor "White"; level 1 and NTYPE 1 levels get "#949494".
                        SLevel.ShowHide = SLevel.SurveyLevel > 1 ? false : true;
                        SLevel.CColor = SLevel.SurveyLevel > 1 && SLevel.NTYPE != 1 ? "White" : "#949494";
                        // Multi-select options return to their stored default, or to "" when no
                        // default is stored.
                        SLevel.cMultiSelectOptions = SLevel.Def_MultiSelectOptions.IsNullOrEmpty() ? "" : SLevel.Def_MultiSelectOptions;
                        SLevel.QRPerson = "";

                        ctx.UpdateSurvey_Levels(SLevel);
                        #endregion

                        #region Reset Action if SuveyLevel = 3
                        // For a level-3 question, the level-2 record whose origin key equals this
                        // question's NLINK gets its color reset as well.
                        if (SLevel.SurveyLevel == 3)
                        {
                            var _objL2 = ctx.GetSurvey_Level2ByOriginNPK(SLevel.NLINK);
                            if (_objL2 != null)
                            {
                                _objL2.CColor = "#949494";
                                ctx.UpdateSurvey_Levels(_objL2);
                            }
                        }
                        #endregion

                        #region Action Time Deleter
                        // This deletion and the two that follow do not depend on SLevel, so they
                        // run once per level in the list; after the first pass, later queries find
                        // nothing left that is marked new.
                        var _listOfActionTimes = ctx.GetAllSurvey_Action_Times().Where(p => p.IsNew == true).Select(p => p).ToList();
                        if (_listOfActionTimes.Count() > 0)
                        {
                            foreach (var itemDel in _listOfActionTimes)
                            {
                                ctx.DeleteSpecific_SurveyActionTimes(itemDel.NPK);
                            }
                        }
                        #endregion

                        #region Action Type Deleter
                        var _listOfActionTypes = ctx.GetAllSurvey_Action_Types().Where(p => p.IsNew == true).Select(p => p).ToList();
                        if (_listOfActionTypes.Count() > 0)
                        {
                            foreach (var itemDel in _listOfActionTypes)
                            {
                                ctx.DeleteSpecific_SurveyActionTypes(itemDel.NPK);
                            }
                        }
                        #endregion

                        #region Clear Existing Action
                        // Existing actions of type "S" for the current audit are removed together
                        // with their saved copies, which are matched on Act_Npk.
                        var _ResultExisting = ctx.GetAllExisting_Actions().Where(p => p.cActionType == "S" && p.Audit_Npk == NavParams.AuditNpk).ToList();

                        if (_ResultExisting.Count > 0)
                        {
                            foreach (var item in _ResultExisting)
                            {
                                ctx.DeleteSpecific_LExisting_Action(item);
                                var exlFlag = ctx.GetAllLSaved_Existing_Actions().Where(p => p.Existing_Action_Npk == item.Act_Npk).FirstOrDefault();
                                if (exlFlag != null)
                                    ctx.DeleteSpecificLSaved_Existing_Action(exlFlag);
                            }
                        }
                        #endregion

                        #region Survey Level Action Clearer
                        // Actions colored "#FF0000" and linked to this level's OriginNPK are
                        // handled per level: new ones are deleted, and the rest are reset to their
                        // defaults and saved.
                        switch (SLevel.SurveyLevel)
                        {
                            case 2:
                                var resultL2Action = ctx.GetAllSurvey_Level2_Actions().Where(p => p.Color == "#FF0000" && p.NLINK == SLevel.OriginNPK).Select(p => p);
                                if (resultL2Action.Count() > 0)
                                {
                                    foreach (var itemL2Action in resultL2Action)
                                    {
                                        if (itemL2Action.IsNew)
                                        {
                                            ctx.Delete_Specific_SL2_Action(itemL2Action.NPK);
                                        }
                                        else
                                        {
                                            // A default time base above 0 keeps the stored due
                                            // date; otherwise the due date becomes now and the
                                            // time base 0. nType_id likewise takes its default
                                            // when positive, else 0.
                                            itemL2Action.cDueDate = itemL2Action.DefaultNtimebase > 0 ? itemL2Action.cDueDate : DateTime.Now;
                                            itemL2Action.ntimebase = itemL2Action.DefaultNtimebase > 0 ? itemL2Action.DefaultNtimebase : 0;
                                            itemL2Action.nType_id = itemL2Action.DefaultNType_id > 0 ? itemL2Action.DefaultNType_id : 0;
                                            itemL2Action.ActionBy = "";
                                            itemL2Action.cNote = "";
                                            itemL2Action.IsNew = false;
                                            itemL2Action.Color = "#c7c7c7";
                                            itemL2Action.FontIcon = "\uE0D9";
                                            itemL2Action.CPhoto = "";
                                            itemL2Action.PhotoNames = "";
                                            itemL2Action.PhotoNotes = "";
                                            itemL2Action.Photo_Base64For_Img1 = "";
                                            itemL2Action.Photo_Base64For_Img2 = "";
                                            itemL2Action.Photo_Base64For_Img3 = "";
                                            itemL2Action.cActionStatus = "";
                                            ctx.UpdateSurvey_Level2_Actions(itemL2Action);
                                        }
                                    }
                                }
                                break;
                            case 3:
                                var resultL3Action = ctx.GetAllSurvey_Level3_Actions().Where(p => p.Color == "#FF0000" && p.NLINK == SLevel.OriginNPK).Select(p => p);
                                if (resultL3Action.Count() > 0)
                                {
                                    foreach (var itemL3Action in resultL3Action)
                                    {
                                        if (itemL3Action.IsNew)
                                        {
                                            ctx.Delete_Specific_SL3_Action(itemL3Action.NPK);
                                        }
                                        else
                                        {
                                            itemL3Action.cDueDate = itemL3Action.DefaultNtimebase > 0 ? itemL3Action.cDueDate : DateTime.Now;
                                            itemL3Action.nTimeBase = itemL3Action.DefaultNtimebase > 0 ? itemL3Action.DefaultNtimebase : 0;
                                            itemL3Action.nType_id = itemL3Action.DefaultNType_id > 0 ? itemL3Action.DefaultNType_id : 0;
                                            itemL3Action.ActionBy = "";
                                            itemL3Action.cNote = "";
                                            itemL3Action.IsNew = false;
                                            itemL3Action.Color = "#c7c7c7";
                                            itemL3Action.FontIcon = "\uE0D9";
                                            itemL3Action.CPhoto = "";
                                            itemL3Action.PhotoNames = "";
                                            itemL3Action.PhotoNotes = "";
                                            itemL3Action.Photo_Base64For_Img1 = "";
                                            itemL3Action.Photo_Base64For_Img2 = "";
                                            itemL3Action.Photo_Base64For_Img3 = "";
                                            itemL3Action.cActionStatus = "";
                                            ctx.UpdateSurvey_Level3_Actions(itemL3Action);
                                        }
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                        #endregion

                        #region Pair PreCheck and PostCheck
                        // Pre/post questions of this level's audit are cleared and their selected
                        // lookups deselected; lookups are matched by question_link against each
                        // question's OriginNpk.
                        var ResultQ = ctx.GetAllPrePostQuestions().Where(p => p.audit_link == SLevel.AuditNpk).ToList();

                        if (ResultQ.Count() > 0)
                        {
                            var _lookListOfTrnL = ctx.GetAllPrePostLookup().Where(p => p.IsSelected == true && ResultQ.Any(q => q.OriginNpk == p.question_link)).ToList();
                            if (_lookListOfTrnL.Count() > 0)
                            {
                                foreach (var item in _lookListOfTrnL)
                                {
                                    item.IsSelected = false;
                                    ctx.UpdatePrePostLookup(item);
                                }
                            }

                            foreach (var itemFor_Q in ResultQ)
                            {
                                itemFor_Q.CAnswer = "";
                                itemFor_Q.CPhoto = "";
                                itemFor_Q.CPhotoShowHide = false;
                                itemFor_Q.PhotoNotes = "";
                                // Type 9 questions keep their color and photo names; every other
                                // type goes back to "Red" with its names cleared.
                                if (itemFor_Q.type != 9)
                                {
                                    itemFor_Q.color = "Red";
                                    itemFor_Q.PhotoNames = "";
                                }
                                ctx.UpdatePrePostQuestion(itemFor_Q);
                            }
                        }
                        #endregion

                        // Deletes the RPerson entry keyed by the npk of the first saved audit
                        // whose Audit_Npk equals this level's NLINK; when no such audit exists,
                        // the key passed is 0.
                        ctx.DeleteSpecificRPerson(ctx.GetAllLSaved_Audits().Where(p => p.Audit_Npk == SLevel.NLINK).Select(p => p.npk).FirstOrDefault());
                    }

                    // After the loop, the current audit's level-1 rows with LPROMPT and LCAPTION
                    // set get their caption, prompt, color and button colors restored.
                    var _listOfAnsweredOnLevel1 = ctx.GetAllSurvey_Levels().Where(p => p.AuditNpk == NavParams.AuditNpk && p.SurveyLevel == 1 && p.LPROMPT && p.LCAPTION).ToList();
                    if (_listOfAnsweredOnLevel1.Count() > 0)
                    {
                        foreach (var itemL1 in _listOfAnsweredOnLevel1)
                        {
                            itemL1.CColor = App.Color001;
                            itemL1.AnswerAll_IsOn = false;
                            itemL1.mdesc_long = itemL1.LCAPTION_TEMP;
                            itemL1.LPROMPT = itemL1.Def_LPROMPT;
                            itemL1.BtnNO_BGColor = "#f00";
                            itemL1.BtnYes_BGColor = "#3E8D01";
                            ctx.UpdateSurvey_Levels(itemL1);
                        }
                    }

                    // In event mode the selected event record is deleted locally.
                    if (App.IsEventModeOn)
                    {
                        var ObjForEventDel = ctx.GetSpecificAuditEventByNpk(NavParams.SelectedEventID);
                        ctx.DeleteSpecificAuditEvent(ObjForEventDel);
                    }

                    // When the audit uses a photo, the file is deleted from the device and the
                    // stored name and path are cleared; GetSpecificAuditByNpk must return a
                    // record, or the catch below runs.
                    var ObjForAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);

                    if (ObjForAudit.isAuditPhotoOn)
                    {
                        DeletePhoto(ObjForAudit.AuditPhotoPath);

                        ObjForAudit.AuditPhotoName = "";
                        ObjForAudit.AuditPhotoPath = "";
                        NavParams.AuditNotes = "";
                        ctx.UpdateSpecificAudit(ObjForAudit);
                    }


                    // The loading dialog is hidden on both the normal path and the exception path.
                    DialogHelper.HideLoading();
                }
            }
            catch (Exception ex)
            {
                DialogHelper.HideLoading();
                await Application.Current.MainPage.DisplayAlert("Exception occurred! while clear 'Survey Levels' ", $"Detail: {ex.Message}", "OK");
            }

            //Clear the nav parameter
            NavParams.AuditNotes = "";
            // These navigation values are reset whether or not the clearing succeeded.
            NavParams.IsQRPerson = false;
            NavParams.SelectedEventID = -1;

            // In free mode the user stays on the current page instead of returning to the login
            // page.
            if (!App.IsFreeMode)
                Application.Current.MainPage = new QuaveVan.View.LoginPage();
        }

        /// <summary>
        /// Handles a login deep link. The path's third segment chooses the identity type, and the
        /// "identity" query value carries it as URL-encoded Base64 of UTF-8 JSON. A recognized
        /// identity is sent through MessagingCenter under the message "LoginPageViewModelNotify".
        /// </summary>
        public static void LoginByDeepLink(string path, Dictionary<string, string> queryParams)
        {
            try
            {
                // The value is URL-decoded, then Base64-decoded, then read as UTF-8; a missing
                // "identity" key or invalid Base64 throws and ends in the catch.
                string identity = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(System.Net.WebUtility.UrlDecode(queryParams["identity"])));
                // Splitting "/sso/azure" on '/' gives "", "sso" and "azure", so index 2 is
                // "azure"; a path with fewer than two slashes throws.
                string workday = path.Split('/')[2];
                Identity ienum;

                // Only "azure" and "workday" are recognized, matched case-sensitively; any other
                // segment yields Identity.Empty().
                switch (workday)
                {
                    case "azure":
                        ienum = JsonConvert.DeserializeObject<AzureIdentity>(identity);
                        break;
                    case "workday":
                        ienum = JsonConvert.DeserializeObject<WorkdayIdentity>(identity);
                        break;
                    default:
                        ienum = Identity.Empty();
                        break;
                }

                // Type patterns pick the message to send; an empty identity matches neither case,
                // and nothing is sent.
                switch (ienum)
                {
                    case AzureIdentity azureIdentity:
                        // An Azure identity is sent with SubTitle "AzureId~EmployeeId".
                        MessagingCenter.Send(new MessageModel() { Title = "LoginForAzureActiveDirectorySSO", SubTitle = $"{azureIdentity.AzureId}~{azureIdentity.EmployeeId}", Count = 3000 }, "LoginPageViewModelNotify", "EnterBtn_Tapped");
                        MessagingCenter.Unsubscribe<MessageModel>("LoginPageViewModelNotify", "");
                        break;
                    case WorkdayIdentity workdayIdentity:
                        // A Workday identity is sent with SubTitle
                        // "WorkdayEmployeeId|customerCode", so the link must also carry a
                        // "customerCode" query value, or the lookup throws.
                        MessagingCenter.Send(new MessageModel() { Title = "LoginForWorkday", SubTitle = $"{workdayIdentity.WorkdayEmployeeId}|{queryParams["customerCode"]}", Count = 3000 }, "LoginPageViewModelNotify", "EnterBtn_Tapped");
                        MessagingCenter.Unsubscribe<MessageModel>("LoginPageViewModelNotify", "");
                        break;
                }

            }
            catch (Exception ex)
            {
                // The alert is started without being awaited, and the message is also written to
                // the FileHelper log.
                Application.Current.MainPage.DisplayAlert("Exception occurred @: LoginByDeepLink", "Detail: " + $"{ex.Message} ", "OK");
                using (var Fio = new FileHelper())
                {
                    Fio.WriteText($"{ex.Message}", "ProcessManager/LoginByDeepLink");
                }

            }

        }

        /// <summary>
        /// Animates a Frame's background from its current color to newColor over length
        /// milliseconds and returns a task that completes when the animation ends. If an animation
        /// with the same name is already running, or setup throws, an already completed false task
        /// is returned and the color stays as it was.
        /// </summary>
        public static Task<bool> ChangeBackgroundColorTo(this Frame self, Color newColor, uint length = 250, Easing easing = null)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Completed with false in advance, so the early-return paths can hand back a finished
            // task.
            tcs.SetResult(false);

            if (self.AnimationIsRunning("ChangeBackgroundColorTo"))
                return tcs.Task;

            var fromColor = self.BackgroundColor;
            try
            {
                // Each channel moves linearly with t from 0 to 1: red going from 0.2 to 1.0 is 0.6
                // at t = 0.5. Easing reshapes how t advances over time, not this formula.
                Func<double, Color> transform = (t) =>
                  Color.FromRgba(fromColor.R + t * (newColor.R - fromColor.R),
                                 fromColor.G + t * (newColor.G - fromColor.G),
                                 fromColor.B + t * (newColor.B - fromColor.B),
                                 fromColor.A + t * (newColor.A - fromColor.A));
                return TransmuteColorAnimation(self, "ChangeBackgroundColorTo", transform, length, easing);
            }
            catch (Exception)
            {
                self.BackgroundColor = fromColor;
                return tcs.Task;
            }
        }

        /// <summary>
        /// Runs the named animation and turns its completion callback into a task; easing defaults
        /// to linear when none is given.
        /// </summary>
        static Task<bool> TransmuteColorAnimation(Frame button, string name, Func<double, Color> transform, uint length, Easing easing)
        {
            easing = easing ?? Easing.Linear;
            var taskCompletionSource = new TaskCompletionSource<bool>();
            // 16 is the frame interval in milliseconds; the finished callback's bool, which
            // Xamarin.Forms passes as the cancelled flag, becomes the task's result.
            button.Animate<Color>(name, transform, color => button.BackgroundColor = color, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Resets the current audit's local state, with _from deciding how far. "Return to it
        /// Later" skips the loader and the pre/post and existing-action resets. "Abandon" and
        /// "RecoveryClear" also clear saved navigation, the audit photo fields and the RPerson
        /// entry, and "Abandon" then opens the event or audit page. Exceptions are logged and
        /// swallowed.
        /// </summary>
        public static async Task Defaulter(this string _from)
        {
            try
            {
                // The 60 ms delay yields to the UI before the synchronous database work that
                // follows.
                if (_from != "Return to it Later") { DialogHelper.ShowLoading("Processing..."); await Task.Delay(60); }

                // With NavParams.LBA set, the tier keys and location level are cleared first, so
                // TierNpk below stays 0 and the existing-action reset matches only entries stored
                // with tier 0 and level 0.
                if (NavParams.LBA)
                {
                    NavParams.Ltier01 = 0;
                    NavParams.Ltier02 = 0;
                    NavParams.Ltier03 = 0;
                    NavParams.LocationLevel = 0;
                }

                NavParams.ChoosenAnswerColor = "White";
                NavParams.ChoosenAnswer = "";
                NavParams.SL1_NPK = 0;
                NavParams.SL2_NPK = 0;
                NavParams.SL3_NPK = 0;
                NavParams.SLNpk = 0;
                NavParams.SLvl = 0;
                using (var ctx = new LocalDB())
                {
                    int TierNpk = 0;
                    // Same tier selection as in Upload: levels 1 to 3 pick the matching tier key,
                    // and anything else gives 0.
                    switch (NavParams.LocationLevel)
                    {
                        case 1:
                            TierNpk = NavParams.Ltier01;
                            break;
                        case 2:
                            TierNpk = NavParams.Ltier02;
                            break;
                        case 3:
                            TierNpk = NavParams.Ltier03;
                            break;
                        default:
                            break;
                    }

                    var _ObjForLAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);

                    // Pre/post and existing-action state is kept when the user will return to the
                    // audit later.
                    if (_from != "Return to it Later")
                    {
                        //Then make each flag of pre or post to 0
                        var ResultQ = ctx.GetAllPrePostQuestions().Where(p => p.audit_link == NavParams.AuditNpk && p.color != "Red").ToList();
                        // Only questions not already "Red" are touched; type 9 questions keep
                        // their color and photo names.
                        if (ResultQ.Any())
                        {
                            foreach (var itemFor_Q in ResultQ)
                            {
                                itemFor_Q.CAnswer = "";
                                itemFor_Q.CPhoto = "";
                                itemFor_Q.CPhotoShowHide = false;
                                itemFor_Q.PhotoNotes = "";
                                if (itemFor_Q.type != 9)
                                {
                                    itemFor_Q.color = "Red";
                                    itemFor_Q.PhotoNames = "";
                                }
                                ctx.UpdatePrePostQuestion(itemFor_Q);
                            }
                        }

                        // Selected lookups are cleared only for this audit's questions, matched by
                        // question_link against OriginNpk.
                        var AuditQuestionKeys = ctx.GetAllPrePostQuestions().Where(q => q.audit_link == NavParams.AuditNpk).Select(q => q.OriginNpk).ToList();
                        var ResultL = ctx.GetAllPrePostLookup().Where(p => p.IsSelected == true && AuditQuestionKeys.Contains(p.question_link)).ToList();
                        if (ResultL.Any())
                        {
                            foreach (var itemForL in ResultL)
                            {
                                itemForL.IsSelected = false;
                                ctx.UpdatePrePostLookup(itemForL);
                            }
                        }

                        // Existing actions of type "S" or "I" for this tier, level and audit get
                        // their type restored from cActionType_Temp, and their saved copies are
                        // deleted; a temporary type of "I" also clears ActionUndertaken.
                        var ResultExisting = ctx.GetAllExisting_Actions().Where(p => (p.cActionType == "S" || p.cActionType == "I") && p.Tier_Npk == TierNpk && p.Tier == NavParams.LocationLevel && p.Audit_Npk == NavParams.AuditNpk).ToList();

                        if (ResultExisting.Any())
                        {
                            foreach (var item in ResultExisting)
                            {
                                if (item.cActionType_Temp == "I")
                                {
                                    item.ActionUndertaken = "";
                                }
                                item.cActionType = item.cActionType_Temp;
                                ctx.UpdateSpecificExisting_Action(item);

                                var exlFlag = ctx.GetAllLSaved_Existing_Actions().Where(p => p.Existing_Action_Npk == item.Act_Npk).FirstOrDefault();
                                if (exlFlag != null)
                                    ctx.DeleteSpecificLSaved_Existing_Action(exlFlag);
                            }
                        }
                    }

                    // Runs for every _from value, including "Return to it Later"; from here on,
                    // the reset is the same for all callers.
                    ctx.DeleteAllModify();

                    // Answered actions colored "#FF0000" are reset: new ones are deleted, and the
                    // rest get their defaults back with the due date always set to now, unlike
                    // ClearSurveyLevels, which keeps it when a default time base exists.
                    var result = ctx.GetAnsweredSL2_Actions("#FF0000").Select(p => p).ToList();

                    if (result != null && result.Any())
                    {
                        foreach (var item in result)
                        {
                            if (item.IsNew)
                            {
                                ctx.Delete_Specific_SL2_Action(item.NPK);
                            }
                            else
                            {
                                item.Color = "#c7c7c7";
                                item.cDueDate = DateTime.Now;
                                item.ActionBy = "";
                                item.ntimebase = item.DefaultNtimebase > 0 ? item.DefaultNtimebase : 0;
                                item.nType_id = item.DefaultNType_id > 0 ? item.DefaultNType_id : 0;
                                item.ChoosenDueDate = "";
                                item.CPhoto = "";
                                item.PhotoNames = "";
                                item.PhotoNotes = "";
                                item.Photo_Base64For_Img1 = "";
                                item.Photo_Base64For_Img2 = "";
                                item.Photo_Base64For_Img3 = "";
                                item.cNote = "";
                                item.FontIcon = "--";
                                ctx.UpdateSurvey_Level2_Actions(item);
                            }
                        }
                    }

                    var result1 = ctx.GetAnsweredSL3_Actions("#FF0000").Select(p => p).ToList();

                    if (result1 != null && result1.Any())
                    {
                        foreach (var item in result1)
                        {
                            if (item.IsNew)
                            {
                                ctx.Delete_Specific_SL3_Action(item.NPK);
                            }
                            else
                            {
                                item.Color = "#c7c7c7";
                                item.cDueDate = DateTime.Now;
                                item.ActionBy = "";
                                item.nTimeBase = item.DefaultNtimebase > 0 ? item.DefaultNtimebase : 0;
                                item.nType_id = item.DefaultNType_id > 0 ? item.DefaultNType_id : 0;
                                item.ChoosenDueDate = "";
                                item.CPhoto = "";
                                item.PhotoNames = "";
                                item.PhotoNotes = "";
                                item.Photo_Base64For_Img1 = "";
                                item.Photo_Base64For_Img2 = "";
                                item.Photo_Base64For_Img3 = "";
                                item.cNote = "";
                                item.FontIcon = "--";
                                ctx.UpdateSurvey_Level3_Actions(item);
                            }
                        }
                    }

                    NavParams.IncrementChecker = -1;

                    // Only the first condition is limited to the current audit; any level colored
                    // App.Color001 or App.Color002, or with changed Yes/No button colors, is reset
                    // whatever its audit.
                    var ResultsForAnsweredQuestions = ctx.GetAllSurvey_Levels().Where(p => (p.AuditNpk == NavParams.AuditNpk && p.CColor == "White") || (p.CColor == App.Color001) || (p.CColor == App.Color002) || p.BtnNO_BGColor != "#f00" || p.BtnYes_BGColor == "#f00").Select(p => p).ToList();

                    if (ResultsForAnsweredQuestions != null && ResultsForAnsweredQuestions.Any())
                    {
                        foreach (var item in ResultsForAnsweredQuestions)
                        {
                            item.CAnswer = "";
                            item.FlagForRed = false;
                            item.CChoosenColor = "White";
                            item.CColor = "White";
                            item.CNote = "";
                            item.CNoteShowHide = false;
                            item.FlagForBlack = !false;
                            item.lOKOn = item.TemplOKOn;
                            item.lEAOn = false;
                            item.FlagFor_CChoosenColor = false;
                            item.CPhotoShowHide = false;
                            item.CPhoto = "";
                            item.CPhoto = "";
                            item.PhotoNotes = "";
                            item.PhotoNames = "";
                            item.Photo_Base64For_Img1 = "";
                            item.Photo_Base64For_Img2 = "";
                            item.Photo_Base64For_Img3 = "";
                            item.CAnsverShowHide = false;
                            item.cMultiSelectOptions = item.Def_MultiSelectOptions.IsNullOrEmpty() ? "" : item.Def_MultiSelectOptions;

                            switch (item.SurveyLevel)
                            {
                                // Level 1 rows are collapsed, marked not completed, and given back
                                // their stored caption, color "#949494" and default button colors;
                                // level 3 rows keep only the common reset above.
                                case 1:
                                    item.IsExpanded = false;
                                    item.IsCompleted = false;
                                    item.mdesc_long = item.LCAPTION_TEMP;
                                    item.CColor = "#949494";
                                    item.FlagForBlack = false;
                                    item.BtnNO_BGColor = "#f00";
                                    item.BtnYes_BGColor = "#3E8D01";
                                    break;
                                case 2:
                                    // At level 2, NTYPE 1 gets "#949494" with FlagForBlack false,
                                    // and every other type gets "White" with FlagForBlack true.
                                    item.FlagForBlack = item.NTYPE != 1;
                                    item.CColor = item.NTYPE == 1 ? "#949494" : "White";
                                    break;
                                case 3:
                                    break;
                                default:
                                    break;
                            }

                            ctx.UpdateSurvey_Levels(item);
                        }
                    }

                    // Level-1 rows whose default prompt and caption flags are set go back to
                    // App.Color001 with their default prompt; when App.DeviceType is set, both
                    // button widths become 120.
                    var ResultsForAnsweredQuestions1 = ctx.GetAllSurvey_Level1(NavParams.AuditNpk).Where(p => p.Def_LPROMPT && p.LCAPTION).ToList();

                    if (ResultsForAnsweredQuestions1 != null && ResultsForAnsweredQuestions1.Any())
                    {
                        if (App.DeviceType)
                        {
                            App.BtnYesWidth = 120;
                            App.BtnNoWidth = 120;
                        }

                        foreach (var item in ResultsForAnsweredQuestions1)
                        {
                            item.CColor = App.Color001;
                            item.AnswerAll_IsOn = false;
                            item.LPROMPT = item.Def_LPROMPT;
                            item.mdesc_long = item.LCAPTION_TEMP;

                            ctx.UpdateSurvey_Levels(item);
                        }
                    }
                }

                // Navigation values are cleared again after the database work.
                NavParams.AuditNotes = "";

                NavParams.ChoosenAnswer = "";
                NavParams.ChoosenAnswerColor = "White";

                NavParams.SL1_NPK = 0;
                NavParams.SL2_NPK = 0;
                NavParams.SL3_NPK = 0;
                NavParams.SLNpk = 0;
                NavParams.SLvl = 0;
                using (var ctx = new LocalDB())
                {
                    // A second context reads the audit and its saved audit by the same key; the
                    // saved audit may be null, in which case the RPerson deletion below uses key
                    // 0.
                    var ObjForLAudit = ctx.GetSpecificAuditByNpk(NavParams.AuditNpk);
                    var _ObjForSavedResult = ctx.GetSpecificSavedAuditByNpk(NavParams.AuditNpk);

                    switch (_from)
                    {
                        // Abandon clears saved navigation and the photo fields of both audit
                        // records, then switches to the event page in event mode or to the audit
                        // page otherwise.
                        case "Abandon":
                            #region abandon works
                            NavParams.ClearSavedNavParams();
                            ObjForLAudit.AuditPhotoName = "";
                            ObjForLAudit.AuditPhotoPath = "";
                            ctx.UpdateSpecificAudit(ObjForLAudit);
                            if (_ObjForSavedResult != null)
                            {
                                _ObjForSavedResult.AuditPhotoName = "";
                                _ObjForSavedResult.AuditPhotoPath = "";
                                ctx.UpdateSavedAudit(_ObjForSavedResult);
                                ctx.DeleteSpecificRPerson(NavParams.AuditNpk);
                            }
                            else
                            {
                                ctx.DeleteSpecificRPerson(0);
                            }
                            // The loader is shown again before the page switch.
                            DialogHelper.ShowLoading("Processing...");
                            await Task.Delay(60);

                            NavParams.SelectedEventID = -1;

                            if (App.IsEventModeOn)
                                Application.Current.MainPage = new QuaveVan.View.EventPage();
                            else
                                Application.Current.MainPage = new QuaveVan.View.AuditPage();

                            break;
                        #endregion
                        // Nothing more is done for this value, and no page is shown.
                        case "Return to it Later":
                            break;
                        // RecoveryClear does the same clearing as Abandon but stays on the current
                        // page and hides the loader.
                        case "RecoveryClear":
                            NavParams.ClearSavedNavParams();
                            ObjForLAudit.AuditPhotoName = "";
                            ObjForLAudit.AuditPhotoPath = "";
                            ctx.UpdateSpecificAudit(ObjForLAudit);
                            if (_ObjForSavedResult != null)
                            {
                                _ObjForSavedResult.AuditPhotoName = "";
                                _ObjForSavedResult.AuditPhotoPath = "";
                                ctx.UpdateSavedAudit(_ObjForSavedResult);
                                ctx.DeleteSpecificRPerson(NavParams.AuditNpk);
                            }
                            else
                            {
                                ctx.DeleteSpecificRPerson(0);
                            }
                            NavParams.SelectedEventID = -1;
                            DialogHelper.HideLoading();
                            break;
                        default:
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception hides the loader and is logged under a fixed tag, and the returned
                // task completes normally.
                DialogHelper.HideLoading();
                using (var Fio = new FileHelper())
                {
                    Fio.WriteText($"{ex.Message}", "QuaveVan/FeatureProcessor/Defaulter(this string _from)");
                    return;
                }
            }
        }
    }
}
