/*
 * Wraps the app's HTTP calls to the web service and copies server data into the LocalDB store. The
 * login methods ask the server for a user and return an empty LUser when the server rejects it.
 * UserLogin also compares the server's version string with the one saved in app settings. On a
 * mismatch it hands off to the ChagesDetector field for a full refresh; otherwise it replaces each
 * lookup table by deleting the local rows and inserting the downloaded list. The PostFor_ methods
 * each send one saved record as JSON and read back an integer key, using -1 for failure. Encrypt
 * and Decrypt share a single-byte XOR scheme wrapped in Base64, which the login query strings and
 * the SSO/employee-ID replies rely on.
 */
using QuaveVan.Model;
using static QuaveVan.View.LoginPage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaveVan.Common
{
    public partial class ServicesManager
    {
        /// <summary>
        /// Shared change detector; only UserLogin uses it, to clear cached data and pull server
        /// changes when the stored service version differs from the server's.
        /// </summary>
        ChagesDetector cd = new ChagesDetector();

        /// <summary>
        /// Sends the activation details as query parameters and returns the reply without its first
        /// and last characters, which removes the quotes around a JSON string. For example, a
        /// 14-character reply made of 12 characters inside quotes comes back as those 12
        /// characters. Replies of 10 characters or fewer, and any exception, give an empty string.
        /// </summary>
        public async Task<string> GetRerify(string _AccessCode, string _DeviceType, string _SerialNo, string _ProgramID, string _Version)
        {
            string Result = "";
            try
            {
                HttpClient httpClient = new HttpClient();
                Result = await httpClient.GetStringAsync(App.UrlFor_Verify + "ActivateAppDevice?Code=" + _AccessCode + "&cDeviceType=" + _DeviceType + "&cSerialNo=" + _SerialNo + "&cProgramID=" + _ProgramID + "&cVersion=" + _Version);
                // Replies of 10 characters or fewer are treated as no activation and yield an
                // empty string.
                if (Result.Length > 10)
                {
                    return Result.Substring(1, Result.Length - 2);
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the raw body of GetVersion, which UserLogin compares character for character
        /// against the stored WSVersion. Only HttpRequestException maps to an empty string; other
        /// exceptions reach the caller.
        /// </summary>
        public async Task<string> GetVersion()
        {
            HttpClient httpClient = new HttpClient();
            try
            {
                return await httpClient.GetStringAsync(App.WebServiceUrl + "GetVersion").ConfigureAwait(false);
            }
            catch (HttpRequestException)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns "Reachable" only when the body is exactly the JSON-quoted string "Reachable".
        /// Any other body, or any exception, gives "Not Reachable".
        /// </summary>
        public async Task<string> GetConnection()
        {
            string Result = "";
            try
            {
                HttpClient httpClient = new HttpClient();
                Result = await httpClient.GetStringAsync(App.WebServiceUrl + "Ping");
                // The raw reply still carries its JSON quotes, so the comparison is made against
                // the quoted literal.
                Result = Result == @"""Reachable""" ? Result = "Reachable" : Result = "Not Reachable";
            }
            catch (Exception)
            {
                Result = "Not Reachable";
            }
            return Result;
        }

        /// <summary>
        /// The method has no try/catch, so network, JSON or Base64 errors reach the caller. The
        /// server replies with a JSON string. A "!!" prefix marks a failure and returns an LUser
        /// with default fields. Otherwise the decoded text holds the name and password separated by
        /// '|'.
        /// </summary>
        public async Task<LUser> SSOLogin(string _AzureID, string _PassKey)
        {
            LUser usr = new LUser();
            HttpClient httpClient = new HttpClient();
            string returnedMsg = JsonConvert.DeserializeObject<string>(await httpClient.GetStringAsync(App.WebServiceUrl + @"GetLoginByAzureId?AzureId=" + _AzureID + @"&cPassKey=" + _PassKey));
            if (returnedMsg.StartsWith("!!"))
            {
                return usr;
            }
            else
            {
                using (var ctx = new LocalDB())
                {
                    var SetMEUp = ctx.GetAppSettings();
                    // The flag is persisted by deleting every settings row and re-adding the
                    // modified object. This step is skipped when no settings row exists or when
                    // the flag is already set.
                    if (SetMEUp != null && SetMEUp.IsSignedByAzureSSO == false) { SetMEUp.IsSignedByAzureSSO = true; ctx.DeleteAllAppSetting(); ctx.AddAppSettings(SetMEUp); }
                }

                // Decrypt runs once per field, and each result is split on '|'. For example,
                // decoded text "abc|xyz" gives Name "abc" and Password "xyz". Decoded text without
                // a '|' makes index [1] throw IndexOutOfRangeException.
                usr.Name = Decrypt(returnedMsg).Split('|')[0];
                usr.Password = Decrypt(returnedMsg).Split('|')[1];
            }

            return usr;
        }

        /// <summary>
        /// Follows the same flow as SSOLogin but is keyed by employee ID, and it sets the same
        /// IsSignedByAzureSSO flag.
        /// </summary>
        public async Task<LUser> WorkDayLogin(string _EmployeeID, string _PassKey)
        {
            LUser usr = new LUser();
            HttpClient httpClient = new HttpClient();
            string returnedMsg = JsonConvert.DeserializeObject<string>(await httpClient.GetStringAsync(App.WebServiceUrl + @"GetLoginByEmployeeId?EmployeeId=" + _EmployeeID + @"&cPassKey=" + _PassKey));
            if (returnedMsg.StartsWith("!!"))
            {
                return usr;
            }
            else
            {
                using (var ctx = new LocalDB())
                {
                    var SetMEUp = ctx.GetAppSettings();
                    if (SetMEUp != null && SetMEUp.IsSignedByAzureSSO == false) { SetMEUp.IsSignedByAzureSSO = true; ctx.DeleteAllAppSetting(); ctx.AddAppSettings(SetMEUp); }
                }

                usr.Name = Decrypt(returnedMsg).Split('|')[0];
                usr.Password = Decrypt(returnedMsg).Split('|')[1];
            }

            return usr;
        }

        /// <summary>
        /// Logs in, replaces the locally stored existing actions for one audit and tier with the
        /// server's copy, and returns the local user found by CheckUser. On failure it returns an
        /// LUser named "Error" whose subtitle tells where the failure happened.
        /// </summary>
        public async Task<LUser> GetExistingActionsByAudit(string _UserName, string _Password, int _AuditNpk, int _TierLevel, int _TierNpk)
        {
            // Until the first request is built, any exception reports the "Global" subtitle.
            LUser UserWithError = new LUser { Name = "Error", subtitle = "Global" };
            try
            {
                //make the gzdata loading icon do a donwload animation    
                MessagingCenter.Send<MessageModel, string>(new MessageModel { Title = "Downloading", SubTitle = "Existing Actions", Count = 0, Percentage = 100 }, "NtfForProgressBarOn_AuditPage", "Existing Actions");
                // The one-second pause gives the progress indicator time to show before the
                // network work starts.
                await Task.Delay(1000);

                //start downloading data from server now                
                LUser Client = new LUser();
                HttpClient httpClient = new HttpClient();
                // From here until the download succeeds, any exception reports the
                // "GetExisting_Actions" subtitle.
                UserWithError = new LUser { Name = "Error", subtitle = "GetExisting_Actions" };
                // The password is trimmed at the end, XOR-encoded, prefixed with '*' and
                // URL-escaped. The same escaped value is reused for the second request.
                string EncryptedPassword = Uri.EscapeDataString("*" + Encrypt(_Password.TrimEnd()));
                // The integration time is fixed at 1900-01-01, which formats as "1900-01-01
                // 00:00:00.000".
                var responseMessage = await httpClient.GetStringAsync(App.WebServiceUrl + @"Login?Username=" + _UserName.Trim() + "&Password=" + EncryptedPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));//1900-01-01 00:00:00.000

                Client = JsonConvert.DeserializeObject<LUser>(responseMessage);

                // An id of zero or less means the server rejected the login. That case returns a
                // plain empty LUser, not the "Error" one.
                if (Client.id == 0 || Client.id < 0)
                { return new LUser(); }

                using (var ctx = new LocalDB())
                {
                    // now delete local Existing_Actions
                    var toDelete_Existing_Action = ctx.GetAllExisting_Actions().Where(p => p.Tier_Npk == _TierNpk && p.Audit_Npk == _AuditNpk).ToList();
                    if (toDelete_Existing_Action != null)
                    { if (toDelete_Existing_Action.Count() > 0) foreach (var item in toDelete_Existing_Action) { ctx.DeleteSpecific_LExisting_Action(item); } }

                    //now download from server
                    var serverResponse = await httpClient.GetStringAsync(App.WebServiceUrl + @"GetExisting_ActionsForAudit?Username=" + _UserName + "&Password=" + EncryptedPassword + "&AuditNpk=" + _AuditNpk.ToString() + "&LocationLevel=" + _TierLevel.ToString() + "&LocationNpk=" + _TierNpk.ToString());
                    // If the reply deserializes to null, the Count check throws, and the catch
                    // returns the "GetExisting_Actions" error.
                    var lstOfExistingActions = JsonConvert.DeserializeObject<List<LExisting_Actions>>(serverResponse);
                    if (lstOfExistingActions.Count > 0)
                    {
                        // Clearing UserWithError means any exception after this point returns the
                        // generic global-catch message instead of the stage-specific one.
                        UserWithError = null;
                        ctx.AddExisting_Action(lstOfExistingActions);
                        MessagingCenter.Send<MessageModel, string>(new MessageModel { Title = "Downloading", SubTitle = "Download Completed.", Count = 100, Percentage = 100 }, "NtfForProgressBarOn_AuditPage", "SETUP COMPLETE");
                        await Task.Delay(1000);
                    }
                    else
                    {
                        MessagingCenter.Send<MessageModel, string>(new MessageModel { Title = "Downloading", SubTitle = "No Existing Actions Found", Count = 0, Percentage = 100 }, "NtfForProgressBarOn_AuditPage", "Existing Actions");
                        await Task.Delay(1000);
                    }

                    // The result comes from the local store's CheckUser for the server's id, not
                    // from the deserialized Client.
                    return ctx.CheckUser(Client.id);
                }
            }
            catch (Exception)
            {
                // UserWithError is null only after a successful download, so only late failures
                // get the long generic subtitle.
                if (UserWithError != null)
                { return UserWithError; }
                else
                { return new LUser { Name = "Error", subtitle = "Exception location is: AuditPage/ServiceManager/GlobalExceptionCatch" }; }
            }
        }

        /// <summary>
        /// Logs a user in against the server. Depending on the cached service version and the guest
        /// flag, it either triggers a full change download, returns at once, or rebuilds every
        /// lookup table. Rejected logins and any exception inside the try both end in an empty
        /// LUser.
        /// </summary>
        public async Task<LUser> UserLogin(string UName, string Password, bool RememberMe, string DisplayName, bool _IsGuest)
        {
            //Get the webservice context
            LUser Client = new LUser();
            HttpClient httpClient = new HttpClient();
            // This line runs before the try, so a null Password throws to the caller instead of
            // producing the empty LUser.
            string EncryptedPassword = Uri.EscapeDataString("*" + Encrypt(Password.TrimEnd()));
            try
            {
                // This is the same login request that GetExistingActionsByAudit uses.
                var responseMessage = await httpClient.GetStringAsync(App.WebServiceUrl + @"Login?Username=" + UName.Trim() + "&Password=" + EncryptedPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));//1900-01-01 00:00:00.000
                Client = JsonConvert.DeserializeObject<LUser>(responseMessage);
                if (Client.id == 0 || Client.id < 0)
                { return new LUser(); }


                using (var ctx = new LocalDB())
                {
                    //Let's do cache invalidation here
                    string _version = await new ServicesManager().GetVersion();
                    string _wsVersion = ctx.GetAppSettings()?.WSVersion;
                    // A missing saved version, or one that differs from the server's (for example,
                    // saved "A" and server "B"), clears the cache and downloads changes through
                    // cd, then returns early.
                    if (string.IsNullOrEmpty(_wsVersion) || _version != _wsVersion)
                    {
                        cd.ClearCacheData(ctx);
                        // The new version is saved only after this download completes. If the
                        // download throws, the outer catch runs and the old WSVersion stays, so
                        // the next login tries again.
                        await cd.DownloadServerChanges_New(_version);
                        
                        // If no settings row exists, localsetup is null, the assignment throws,
                        // and the method ends in the outer catch's empty LUser.
                        var localsetup = ctx.GetAppSettings();
                        localsetup.WSVersion = _version;
                        ctx.DeleteAllAppSetting();
                        ctx.AddAppSettings(localsetup);                        
                        // This path returns before the per-table lookup refresh below and relies
                        // entirely on cd.
                        return Client;
                    }
                    else
                        Application.Current.Properties["IstSync"] = "0";                            

                    //if its a guest account do not download form server
                    if (_IsGuest == true)
                    {
                        // put the logged in user details in the local table LUser
                        ctx.DeleteAllUser();
                        ctx.AddUser(Client);
                    }
                    else
                    {
                        // Reaching this point means the saved version equalled the server's, so a
                        // non-guest login returns here and leaves the lookup tables as they are.
                        if (_version == _wsVersion)
                        {
                            return Client;
                        }
                        else
                        {
                            var _props = Client.GetType().GetProperties().Where(o => o.Name.StartsWith("ts")).ToArray();
                            foreach (var _p in _props)
                            {
                                var va = _p.GetValue(Client);
                                if (va != null) { _p.SetValue(Client, null); }
                            }
                            ctx.DeleteAllUser();
                            ctx.AddUser(Client);
                            MessagingCenter.Send(new MessageModel { Title = "Downloading", SubTitle = "Table Sync", Count = 0, Percentage = 100 }, "NtfForLabel");
                        }
                    }

                    // now download the local loockup
                    var toDelete_LApp_Breif = ctx.Get_LApp_Breif();
                    if (toDelete_LApp_Breif != null)
                    { if (toDelete_LApp_Breif.Count() > 0) foreach (var item in toDelete_LApp_Breif) { ctx.Delete_LApp_Breif(item); } }
                    var downloadedBrief = await httpClient.GetStringAsync(App.WebServiceUrl + @"Get_Lapp_Breif");
                    var lstOfLApp_Breif = JsonConvert.DeserializeObject<LApp_Breif>(downloadedBrief);
                    // The brief table holds a single row, and its key is forced to 1.
                    lstOfLApp_Breif.npk = 1; // this value can only be one
                    ctx.Add_LApp_Brief(lstOfLApp_Breif);


                    // now download tier level 1
                    var toDelete_LAPP_TIER01 = ctx.GetAll_LAPP_Tier01();
                    if (toDelete_LAPP_TIER01 != null)
                    { if (toDelete_LAPP_TIER01.Count() > 0) foreach (var item in toDelete_LAPP_TIER01) { ctx.Delete_LAppTier01(item); } }
                    var downloadedTier1 = await httpClient.GetStringAsync(App.WebServiceUrl + @"Get_LApp_Tier01");
                    var lstOfLAPP_TIER_01s = JsonConvert.DeserializeObject<List<LAPP_TIER01>>(downloadedTier1);
                    // Level names are assigned by list position: the first server row gets "SITE",
                    // the second "DEPARTMENT", and so on. A tenth row would index past the nine
                    // names and throw IndexOutOfRangeException, which lands in the outer catch.
                    var LociType = new string[]
                    {
                        "SITE",
                        "DEPARTMENT",
                        "SECTION",
                        "FUNCTION",
                        "WORK GROUP",
                        "CONTRACTORS",
                        "PROBLEM AREA",
                        "VEHICLE",
                        "THIRD PARTY"
                    };
                    // An empty or null tier-1 list skips the insert, leaving the table empty after
                    // the deletion above.
                    if (lstOfLAPP_TIER_01s != null && lstOfLAPP_TIER_01s.Count > 0)
                    {
                        for (int i = 0; i < lstOfLAPP_TIER_01s.Count; i++) { var item = lstOfLAPP_TIER_01s[i]; item.TBL_LEVELNAME = LociType[i]; }
                        ctx.Add_LAppTier_01List(lstOfLAPP_TIER_01s);
                    }

                    // now download tier level 2
                    var toDelete_LAPP_TIER02 = ctx.GetAll_LAPP_Tier02();
                    if (toDelete_LAPP_TIER02 != null)
                    { if (toDelete_LAPP_TIER02.Count() > 0) foreach (var item in toDelete_LAPP_TIER02) { ctx.Delete_LAppTier02(item); } }
                    var downloadedTier2 = await httpClient.GetStringAsync(App.WebServiceUrl + @"Get_LApp_Tier02");
                    var lstOfLAPP_TIER_02s = JsonConvert.DeserializeObject<List<LAPP_TIER02>>(downloadedTier2);
                    ctx.Add_LAppTier_02List(lstOfLAPP_TIER_02s);

                    // now download tier level 3
                    var toDelete_LAPP_TIER03 = ctx.GetAll_LAPP_Tier03();
                    if (toDelete_LAPP_TIER03 != null)
                    { if (toDelete_LAPP_TIER03.Count() > 0) foreach (var item in toDelete_LAPP_TIER03) { ctx.Delete_LAppTier03(item); } }
                    var downloadedTier3 = await httpClient.GetStringAsync(App.WebServiceUrl + @"Get_LApp_Tier03");
                    var lstOfLAPP_TIER_03s = JsonConvert.DeserializeObject<List<LAPP_TIER03>>(downloadedTier3);
                    ctx.Add_LAppTier_03List(lstOfLAPP_TIER_03s);

                    // Audits dropdown
                    // now download
                    var toDelete_LAudits = ctx.GetAll_LApp_Audit();
                    if (toDelete_LAudits != null)
                    { if (toDelete_LAudits.Count() > 0) foreach (var item in toDelete_LAudits) { ctx.Delete_LAppAudit(item); } }
                    var downloadedAudit = await httpClient.GetStringAsync(App.WebServiceUrl + @"Get_LApp_Audit");
                    var lstOfLAudits = JsonConvert.DeserializeObject<List<LApp_Audit>>(downloadedAudit);
                    ctx.Add_LAppAudit(lstOfLAudits);

                    // now download the levell2 actions
                    var toDelete_LBS2 = ctx.GetAllLBS2();
                    if (toDelete_LBS2 != null)
                    { if (toDelete_LBS2.Count() > 0) foreach (var item in toDelete_LBS2) { ctx.Delete_LBS2(item); } }
                    var downloadedLSURVEY_LEVEL2_ACTIONS_s = await httpClient.GetStringAsync(App.WebServiceUrl + @"Get_LSURVEY_LEVEL2_ACTIONS_s");
                    var lstOfLSURVEY_LEVEL2_ACTIONS_s = JsonConvert.DeserializeObject<List<LSURVEY_LEVEL2_ACTIONS>>(downloadedLSURVEY_LEVEL2_ACTIONS_s);
                    if (lstOfLSURVEY_LEVEL2_ACTIONS_s != null && lstOfLSURVEY_LEVEL2_ACTIONS_s.Count() > 0)
                    {
                        // Each downloaded row is given new local keys. ID is zeroed so the store
                        // inserts it, and NPK becomes the highest OriginNpk in the list plus the
                        // row's IndexOf position plus 1. For example, OriginNpks 5, 9 and 7 yield
                        // NPKs 10, 11 and 12. The Select is lazy and only runs when ToList is
                        // called.
                        var cloned_OFLSURVEY_LEVEL2_ACTIONS_s = lstOfLSURVEY_LEVEL2_ACTIONS_s.Select(p =>
                        {
                            p.ID = 0/*To enforce INSERT*/;
                            p.NPK = lstOfLSURVEY_LEVEL2_ACTIONS_s.Max(action => action.OriginNpk) + lstOfLSURVEY_LEVEL2_ACTIONS_s.IndexOf(p) + 1;
                            return p;
                        });
                        ctx.AddLBS2(cloned_OFLSURVEY_LEVEL2_ACTIONS_s.ToList());
                    }
                    // now download the levell3 actions
                    var toDelete_LBS3 = ctx.GetAllLBS3();
                    if (toDelete_LBS3 != null)
                    { if (toDelete_LBS3.Count() > 0) foreach (var item in toDelete_LBS3) { ctx.Delete_LBS3(item); } }
                    var downloadedLSURVEY_LEVEL3_ACTIONS_s = await httpClient.GetStringAsync(App.WebServiceUrl + @"Get_LSURVEY_LEVEL3_ACTIONS_s");
                    var lstOfLSURVEY_LEVEL3_ACTIONS_s = JsonConvert.DeserializeObject<List<LSURVEY_LEVEL3_ACTIONS>>(downloadedLSURVEY_LEVEL3_ACTIONS_s);
                    if (lstOfLSURVEY_LEVEL3_ACTIONS_s != null && lstOfLSURVEY_LEVEL3_ACTIONS_s.Count() > 0)
                    {
                        // Level-3 actions get the same key scheme as level-2, computed only within
                        // this list.
                        var cloned_OFLSURVEY_LEVEL3_ACTIONS_s = lstOfLSURVEY_LEVEL3_ACTIONS_s.Select(p =>
                        {
                            p.ID = 0/*To enforce INSERT*/;
                            p.NPK = lstOfLSURVEY_LEVEL3_ACTIONS_s.Max(action => action.OriginNpk) + lstOfLSURVEY_LEVEL3_ACTIONS_s.IndexOf(p) + 1;
                            return p;
                        });
                        ctx.AddLBS3(cloned_OFLSURVEY_LEVEL3_ACTIONS_s.ToList());
                    }

                    // now download the Setup Question
                    var toDelete_Lweb_audit_setup_question = ctx.Get_LWeb_Audit_Setup_Question();
                    if (toDelete_Lweb_audit_setup_question != null)
                    { if (toDelete_Lweb_audit_setup_question.Count() > 0) foreach (var item in toDelete_Lweb_audit_setup_question) { ctx.Delete_LWeb_Audit_Setup_Question(item); } }
                    var downloadedSetupQuestion = await httpClient.GetStringAsync(App.WebServiceUrl + @"Get_SetupQuestions");
                    var setupQuestion = JsonConvert.DeserializeObject<List<Lweb_audit_setup_question>>(downloadedSetupQuestion);
                    if (setupQuestion != null && setupQuestion.Count() > 0)
                    {
                        // Setup questions get the same key scheme: max OriginNpk plus position
                        // plus 1.
                        var uniq_setupQuestion = setupQuestion.Select(p =>
                        {
                            p.ID = 0/*To enforce INSERT*/;
                            p.NPK = setupQuestion.Max(action => action.OriginNpk) + setupQuestion.IndexOf(p) + 1;
                            return p;
                        });
                        ctx.Add_LWeb_Audit_Setup_Question(uniq_setupQuestion.ToList());
                    }
                    
                    // now download the audit location available
                    string _appVersion = VersionTracking.CurrentVersion;
                    var toDelete_elnebexAuditLocations = ctx.GetAllELNEBEXAuditLocations();
                    if (toDelete_elnebexAuditLocations != null)
                    { if (toDelete_elnebexAuditLocations.Count() > 0) { foreach (var item in toDelete_elnebexAuditLocations) { ctx.DeleteELNEBEXAuditLocation(item); } } }
                    var downloadedElnebexAuditLocations = await httpClient.GetStringAsync(App.WebServiceUrl + @"GetELNEBEXAuditLocationList?cUserName=" + UName.Trim() + "&cPassword=" + EncryptedPassword + @"&cAppVersion=" + _appVersion);
                    var elnebexAuditLocations = JsonConvert.DeserializeObject<List<ELNEBEXAuditLocation>>(downloadedElnebexAuditLocations);
                    if (elnebexAuditLocations?.Count > 0)
                    {
                        // Every downloaded location starts grey ("#C0C0C0") and unselected,
                        // overwriting whatever the server sent for those two fields.
                        var _cloned_elnebexAuditLocations = elnebexAuditLocations.Select(p => { p.BgColor = "#C0C0C0"; p.IsSelected = false; return p; });
                        ctx.AddELNEBEXAuditLocations(_cloned_elnebexAuditLocations.ToList());
                    }                    

                    // Invalidation timing                    
                    ctx.UpdateCacheValidate();

                    // Return object                    
                    return Client;
                }
            }
            catch (Exception)
            {
            }

            // Both a swallowed exception and any fall-through end here with the same empty LUser
            // that a rejected login returns.
            return new LUser();
        }

        /// <summary>
        /// Sends the record as a JSON body; the URL also carries the object's ToString text after
        /// '?'. On an OK status, the body is parsed as the integer key the server assigned. A
        /// non-OK status leaves -1, and any exception, including a non-numeric body, also gives -1.
        /// </summary>
        public async Task<int> PostFor_SavedAudits(LSaved_Audit _SavedAudits)
        {
            int ReturnedNPK = -1;
            try
            {
                using (var client = new HttpClient())
                {
                    var orderStatus = await client.PostAsync(new Uri(string.Format(App.WebServiceUrl + "PostSavedAudit?{0}", _SavedAudits)), new StringContent(JsonConvert.SerializeObject(_SavedAudits), Encoding.UTF8, "application/json"));
                    if (orderStatus != null)
                    {
                        if (orderStatus.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var _returned = await orderStatus.Content.ReadAsStringAsync();
                            // A body of "42" gives 42. A quoted or non-numeric body throws, and
                            // the catch returns -1.
                            ReturnedNPK = Convert.ToInt32(_returned);
                        }
                    }
                    else
                        return -1;
                }
                return ReturnedNPK;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Follows the same post-and-read-key pattern as PostFor_SavedAudits, against the
        /// PostHazardHunter endpoint.
        /// </summary>
        public async Task<int> PostFor_HazardHunter(LHazardHunter _hazardHunter)
        {
            int ReturnedNPK = -1;
            try
            {
                using (var client = new HttpClient())
                {
                    var orderStatus = await client.PostAsync(new Uri(string.Format(App.WebServiceUrl + "PostHazardHunter?{0}", _hazardHunter)), new StringContent(JsonConvert.SerializeObject(_hazardHunter), Encoding.UTF8, "application/json"));
                    if (orderStatus != null)
                    {
                        if (orderStatus.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var _returned = await orderStatus.Content.ReadAsStringAsync();
                            ReturnedNPK = Convert.ToInt32(_returned);
                        }
                    }
                    else
                        return -1;
                }
                return ReturnedNPK;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Follows the same post-and-read-key pattern, against the PostSavedResult endpoint.
        /// </summary>
        public async Task<int> PostFor_SavedResults(LSaved_Result _SavedAResults)
        {
            int ReturnedNPK = -1;
            try
            {
                using (var client = new HttpClient())
                {
                    var orderStatus = await client.PostAsync(new Uri(string.Format(App.WebServiceUrl + "PostSavedResult?{0}", _SavedAResults)), new StringContent(JsonConvert.SerializeObject(_SavedAResults), Encoding.UTF8, "application/json"));
                    if (orderStatus != null)
                    {
                        if (orderStatus.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var _returned = await orderStatus.Content.ReadAsStringAsync();
                            ReturnedNPK = Convert.ToInt32(_returned);
                        }
                    }
                    else
                        return -1;
                }
                return ReturnedNPK;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Asks the server to process the audit with this key. On an OK status it returns the body
        /// as text. Otherwise it returns "Fail... error is:" followed by the status name, for
        /// example "Fail... error is:InternalServerError".
        /// </summary>
        public async Task<string> PostFor_ProcessAudit(int _npk)
        {
            string ReturnedResult = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var orderStatus = await client.PostAsync(new Uri(string.Format(App.WebServiceUrl + "ProcessingAudit?_npk={0}", _npk)), new StringContent(JsonConvert.SerializeObject(_npk), Encoding.UTF8, "application/json"));
                    if (orderStatus != null)
                    {
                        if (orderStatus.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            ReturnedResult = await orderStatus.Content.ReadAsStringAsync();
                        }
                        else
                        {
                            return "Fail... error is:" + orderStatus.StatusCode;
                        }
                    }
                }
                return ReturnedResult;
            }
            catch (Exception ex)
            {
                // Concatenating a null InnerException adds nothing, so the result is just the
                // prefix when there is no inner exception.
                return "Fail... error is:" +
                    ex.InnerException ?? string.Empty;
            }
        }

        /// <summary>
        /// Follows the same post-and-read-key pattern, against the PostSavedAction endpoint.
        /// </summary>
        public async Task<int> PostFor_SavedActions(LSaved_Actions _SavedActions)
        {
            int ReturnedNPK = -1;
            try
            {
                using (var client = new HttpClient())
                {
                    var orderStatus = await client.PostAsync(new Uri(string.Format(App.WebServiceUrl + "PostSavedAction?{0}", _SavedActions)), new StringContent(JsonConvert.SerializeObject(_SavedActions), Encoding.UTF8, "application/json"));
                    if (orderStatus != null)
                    {
                        if (orderStatus.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var _returned = await orderStatus.Content.ReadAsStringAsync();
                            ReturnedNPK = Convert.ToInt32(_returned);
                        }
                    }
                    else
                        return -1;
                }
                return ReturnedNPK;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Posts the current local date in day-month-year form with two-digit day and month, both
        /// in the query and as a JSON string body. It returns the reply body on OK, a status
        /// message otherwise, or the exception message.
        /// </summary>
        public async Task<string> QuickPostExistingAction()
        {
            var ReturnedResult = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var orderStatus = await client.PostAsync(new Uri(string.Format(App.WebServiceUrl + "ProcessingExistingActions?DTStamp={0}", DateTime.Now.ToString("dd-MM-yyyy"))), new StringContent(JsonConvert.SerializeObject(DateTime.Now.ToString("dd-MM-yyyy")), Encoding.UTF8, "application/json"));
                    if (orderStatus != null && orderStatus.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        ReturnedResult = await orderStatus.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        // Produces text such as "Unsuccess NotFound ", including the trailing
                        // space. A null response would throw here, and the catch would return that
                        // exception's message.
                        return "Unsuccess " + orderStatus.StatusCode + " ";
                    }
                }
                return ReturnedResult;
            }
            catch (Exception ex)
            {
                return ex.Message ?? string.Empty;
            }
        }

        /// <summary>
        /// Follows the same post-and-read-key pattern as the other PostFor_ methods, against the
        /// PostExistingAction endpoint.
        /// </summary>
        public async Task<int> PostExistingAction(LSaved_Existing_Action _savedExistingAction)
        {
            int ReturnedNPK = -1;
            try
            {
                using (var client = new HttpClient())
                {
                    var orderStatus = await client.PostAsync(new Uri(string.Format(App.WebServiceUrl + "PostExistingAction?{0}", _savedExistingAction)), new StringContent(JsonConvert.SerializeObject(_savedExistingAction), Encoding.UTF8, "application/json"));
                    if (orderStatus != null)
                    {
                        if (orderStatus.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var _returned = await orderStatus.Content.ReadAsStringAsync();
                            ReturnedNPK = Convert.ToInt32(_returned);
                        }
                    }
                    else
                        return -1;
                }
                return ReturnedNPK;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// The method has no try/catch or status check; the response is discarded, and exceptions
        /// reach the caller.
        /// </summary>
        public async Task PostItemAsync(LUser item)
        {
            HttpClient httpClient = new HttpClient();
            await httpClient.PostAsync(new Uri(string.Format(App.WebServiceUrl + "InsertData?{0}", item)), new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json"));
        }

        /// <summary>
        /// Returns true only when the status is OK and the body converts to true through
        /// Convert.ToBoolean ("True" or "true"). Every other outcome gives false, including
        /// swallowed exceptions.
        /// </summary>
        public async Task<bool> SubmitError(ErrorStruct err)
        {
            bool Returner = false;
            try
            {
                using (var client = new HttpClient())
                {
                    var orderStatus = await client.PostAsync(new Uri(string.Format(App.WebServiceUrl + "SubmitErrorReport?{0}", err)), new StringContent(JsonConvert.SerializeObject(err), Encoding.UTF8, "application/json"));
                    if (orderStatus != null)
                        if (orderStatus.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            Returner = Convert.ToBoolean(await orderStatus.Content.ReadAsStringAsync());
                        }
                }
            }
            catch (Exception)
            {

            }

            return Returner;
        }

        /// <summary>
        /// Turns text into UTF-8 bytes, XORs each byte with one fixed key byte, and Base64-encodes
        /// the result. XOR with the same byte undoes itself, so Decrypt(Encrypt(s)) returns s.
        /// </summary>
        public string Encrypt(string input)
        {
            byte key = 83;
            var bytes = Encoding.UTF8.GetBytes(input);
            for (int i = 0; i < bytes.Length; i++)
            {
                // XOR of two bytes always stays within 0 to 255, so Convert.ToByte cannot
                // overflow.
                bytes[i] = Convert.ToByte(bytes[i] ^ key);
            }
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Reverses Encrypt. Input that is not valid Base64 throws FormatException, which SSOLogin
        /// and WorkDayLogin pass on to their callers.
        /// </summary>
        public string Decrypt(string input)
        {
            byte key = 83;
            var bytes = Convert.FromBase64String(input);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(bytes[i] ^ key);
            }
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Follows the same post-and-read-key pattern, against the PostSavedPrePost endpoint; -1
        /// means no key was obtained.
        /// </summary>
        public async Task<int> PostFor_Saved_PrePost(LSaved_PrePost _Saved_PrePosts)
        {
            int ReturnedNPK = -1;
            try
            {
                using (var client = new HttpClient())
                {
                    var orderStatus = await client.PostAsync(new Uri(string.Format(App.WebServiceUrl + "PostSavedPrePost?{0}", _Saved_PrePosts)), new StringContent(JsonConvert.SerializeObject(_Saved_PrePosts), Encoding.UTF8, "application/json"));
                    if (orderStatus != null)
                    {
                        if (orderStatus.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var _returned = await orderStatus.Content.ReadAsStringAsync();
                            ReturnedNPK = Convert.ToInt32(_returned);
                        }
                    }
                    else
                        return -1;
                }
                return ReturnedNPK;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
