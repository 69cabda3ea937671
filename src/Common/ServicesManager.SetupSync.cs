/*
 * Syncs the local database with the web service at login and returns the stored user. When a sync
 * record exists, it logs in with the last sync time and refreshes locations, events, tiers, app
 * settings and each changed audit with its questions, actions and risk tables. It then refreshes
 * resources, action people and open actions, and moves the sync time to now. Without a sync record
 * it clears the setup tables and downloads everything from the 1900 stamp. Progress goes out as
 * MessageModel messages under "Mes001". Before most requests, errorMessage names that step and is
 * cleared once the reply holds data, so a failure during that step returns its name.
 */
using QuaveVan.Model;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaveVan.Common
{
    public partial class ServicesManager
    {
        /// <summary>
        /// Returns one of three kinds of LUser. A blank one comes back when no service URL is set
        /// or the login id is zero or less. One with Name "Error" comes back when a request or
        /// parse throws. Otherwise it is the user read back by CheckUser. RememberMe is written
        /// onto the stored user on both paths. _IsGuest is used only when the full download creates
        /// the user row.
        /// </summary>
        public async Task<LUser> CheckSercerConnectionAndRecordCount(string UName, string Password, bool RememberMe, bool _IsGuest)
        {

            // This is the marker for failures before any named step, such as Encrypt or the first
            // login request throwing. Most later steps put their own marker object in this
            // variable before their request and set it to null once the reply holds data. The
            // catch block reads whatever is left.
            LUser errorMessage = new LUser { Name = "Error", subtitle = "Global" };

            try
            {
                // Only trailing whitespace is trimmed from the password. The result goes through
                // Encrypt, gets a leading '*', and is URL-escaped so characters such as '+' or '/'
                // reach the service as %2B and %2F rather than as query syntax. Every request
                // below that takes a password reuses this value.
                string tempPassword = Uri.EscapeDataString(string.Format("*{0}", Encrypt(Password.TrimEnd())));

                // This one client serves every GET in the method. Only the pre/post lookup POST
                // builds a second client, client13.
                var client = new HttpClient();

                // Every database read and write on both paths goes through this one LocalDB
                // instance.
                LocalDB _localDb = new LocalDB();

                // Without a configured service URL nothing is requested and nothing local changes.
                // The caller gets an LUser with no values set.
                if (string.IsNullOrWhiteSpace(App.WebServiceUrl))
                {
                    return new LUser();
                }
                else
                {

                    // The sync record decides the path. If it exists, an earlier full download got
                    // past its login, and only changes are pulled. If it is null, the full
                    // download in the outer else branch runs, and it clears the tables first.
                    // Deleting the sync record, as done below when the stored user is missing, is
                    // how the code forces the full path on the next call.
                    Syncronisation syncData = _localDb.GetSycronDetail();
                    if (syncData != null)
                    {

                        // userHas counts the progress steps reached and total the steps expected.
                        // The 6 covers the three tier steps, resources, action people and open
                        // actions. Each changed audit adds one to both. Example: if the tiers are
                        // fetched incrementally and two audits changed, total ends at 8 and the
                        // open-actions message reports Count 8 of 8.
                        int userHas = 0;
                        int total = 6;

                        // The login is sent with the stored sync time, formatted as year-month-day
                        // plus 24-hour time with milliseconds. The reply gives the user id, used
                        // by every id-keyed request below, and dUpdated, which decides how the
                        // tiers are fetched. GetStringAsync throws on a non-success status, which
                        // ends the method through the catch with the marker current at that time.
                        string response = await client.GetStringAsync(App.WebServiceUrl + "Login?Username=" + UName.Trim() + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                        LUser userResponse = JsonConvert.DeserializeObject<LUser>(response);


                        // All progress messages here go out under the "Mes001" message name. Count
                        // is the step reached and Percentage carries the expected total, so this
                        // first message reads 0 of 100.
                        MessagingCenter.Send(new MessageModel() { Title = "Checking Updates", SubTitle = "Please wait...", Count = 0, Percentage = 100 }, "Mes001", "Checking ELNEBEX Locations");

                        // Only service URLs containing one of these three substrings get the
                        // per-user location, region and role list. For any other URL the request
                        // is skipped and the stored list is left unchanged.
                        if (App.WebServiceUrl.Contains("brisara") || App.WebServiceUrl.Contains("elnebex-ws") || App.WebServiceUrl.Contains("mtrdev-ws"))
                        {

                            errorMessage = new LUser { Name = "Error", subtitle = "GetELNEBEXAuditLocations" };
                            // This list is requested from the fixed 1900-01-01 stamp rather than
                            // the sync time, and it replaces the stored list as a whole. Stored
                            // rows are deleted only when the reply has at least one row, so an
                            // empty reply keeps what is stored and leaves this step's marker set.
                            string getELNEBEXLocationResponse = await client.GetStringAsync(App.WebServiceUrl + "GetELNEBEXAuditLocations?UserID=" + userResponse.id + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<ELNEBEXAuditLocation> locationResponse = JsonConvert.DeserializeObject<List<ELNEBEXAuditLocation>>(getELNEBEXLocationResponse);
                            if (locationResponse.Count > 0)
                            {
                                errorMessage = null;
                                _localDb.DeleteAllELNEBEXLocations();
                                // Each row gets the grey background "#C0C0C0" and IsSelected false
                                // before storage. Select is lazy, so these assignments happen as
                                // the add call enumerates the sequence.
                                _localDb.AddELNEBEXLocationList(locationResponse.Select(p => { p.BgColor = "#C0C0C0"; p.IsSelected = false; return p; }));
                            }

                        }


                        // Audit events are requested with user name and password rather than the
                        // user id, and from the 1900 stamp. A non-empty reply replaces the stored
                        // list. This runs before the id check below, so it also happens when the
                        // login reply's id is zero or less.
                        errorMessage = new LUser { Name = "Error", subtitle = "GetAuditEventList" };
                        string getEventResponse = await client.GetStringAsync(App.WebServiceUrl + "GetUserEvents?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                        // As with every list reply in this method, a literal JSON null gives a
                        // null list and the Count call throws. The catch then returns this step's
                        // marker.
                        List<AuditEvent> eventResponse = JsonConvert.DeserializeObject<List<AuditEvent>>(getEventResponse);

                        if (eventResponse.Count > 0)
                        {
                            errorMessage = null;
                            _localDb.DeleteAllAuditEventList();
                            _localDb.AddAuditEvents(eventResponse);

                        }


                        // A login id of zero or less ends the sync with a blank LUser. The
                        // location and event tables rewritten above keep their new contents, and
                        // the sync time stays as it was.
                        if (userResponse.id <= 0)
                        {
                            return new LUser();
                        }

                        // If the user's server record changed after the last sync, all three tier
                        // lists are requested from the 1900 stamp so every row comes back.
                        // Otherwise only rows changed since the sync time are requested. Either
                        // way rows are upserted by NPK and none are deleted here. This branch
                        // sends no progress messages and leaves userHas at 0.
                        if (userResponse.dUpdated > syncData.SyncTime)
                        {

                            // 1. Tire 1

                            errorMessage = new LUser { Name = "Error", subtitle = "Tier01" };
                            // A failure in this request returns subtitle "Tier01", while the same
                            // request in the incremental branch below reports "GetApp_Tier01List".
                            // Code that matches on these subtitles must accept both.
                            string loc1 = await client.GetStringAsync(App.WebServiceUrl + "GetApp_Tier01List?UserID=" + userResponse.id + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LAPP_TIER01> Locations01 = JsonConvert.DeserializeObject<List<LAPP_TIER01>>(loc1);

                            if (Locations01.Count() > 0)
                            {
                                errorMessage = null;
                                foreach (LAPP_TIER01 Sitem002 in Locations01)
                                {
                                    // This is an upsert keyed on NPK. A local row with the same
                                    // NPK takes OriginNpk, FIELD01, FIELD02 and IsImageVisible
                                    // from the server and is updated. With no match, a new row
                                    // with NPK and those four fields is added. GetLocation01List
                                    // is called once for each incoming row.
                                    LAPP_TIER01 loc1Model = _localDb.GetLocation01List().Where(p => p.NPK == Sitem002.NPK).FirstOrDefault();

                                    if (loc1Model != null)
                                    {
                                        loc1Model.OriginNpk = Sitem002.OriginNpk;
                                        loc1Model.FIELD01 = Sitem002.FIELD01;
                                        loc1Model.FIELD02 = Sitem002.FIELD02;
                                        loc1Model.IsImageVisible = Sitem002.IsImageVisible;
                                        _localDb.UpdateAppTier1(loc1Model);
                                    }
                                    else
                                    {
                                        _localDb.AddAppTier1(new LAPP_TIER01
                                        {
                                            NPK = Sitem002.NPK,
                                            OriginNpk = Sitem002.OriginNpk,
                                            FIELD01 = Sitem002.FIELD01,
                                            FIELD02 = Sitem002.FIELD02,
                                            IsImageVisible = Sitem002.IsImageVisible
                                        });
                                    }
                                }
                            }

                            // 2. Tire 2

                            errorMessage = new LUser { Name = "Error", subtitle = "GetApp_Tier02List" };
                            string loc2 = await client.GetStringAsync(App.WebServiceUrl + "GetApp_Tier02List?UserID=" + userResponse.id + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LAPP_TIER02> Locations02 = JsonConvert.DeserializeObject<List<LAPP_TIER02>>(loc2);

                            if (Locations02.Count() > 0)
                            {
                                errorMessage = null;
                                foreach (LAPP_TIER02 Sitem004 in Locations02)
                                {
                                    // Tier 2 follows the tier 1 pattern but also copies NLINK.
                                    // Rows are found through GetLocation02ListForSyncronize rather
                                    // than a plain list getter.
                                    LAPP_TIER02 loc2Model = _localDb.GetLocation02ListForSyncronize().Where(p => p.NPK == Sitem004.NPK).FirstOrDefault();

                                    if (loc2Model != null)
                                    {

                                        loc2Model.OriginNpk = Sitem004.OriginNpk;
                                        loc2Model.NLINK = Sitem004.NLINK;
                                        loc2Model.FIELD01 = Sitem004.FIELD01;
                                        loc2Model.FIELD02 = Sitem004.FIELD02;
                                        loc2Model.IsImageVisible = Sitem004.IsImageVisible;
                                        _localDb.UpdateAppTier2(loc2Model);
                                    }
                                    else
                                    {

                                        _localDb.AddAppTier2(new LAPP_TIER02
                                        {
                                            NPK = Sitem004.NPK,
                                            OriginNpk = Sitem004.OriginNpk,
                                            NLINK = Sitem004.NLINK,
                                            FIELD01 = Sitem004.FIELD01,
                                            FIELD02 = Sitem004.FIELD02,
                                            IsImageVisible = Sitem004.IsImageVisible
                                        });
                                    }
                                }
                            }

                            // 3. Tire 3

                            errorMessage = new LUser { Name = "Error", subtitle = "GetApp_Tier03List" };
                            string loc3 = await client.GetStringAsync(App.WebServiceUrl + "GetApp_Tier03List?UserID=" + userResponse.id + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LAPP_TIER03> Locations03 = JsonConvert.DeserializeObject<List<LAPP_TIER03>>(loc3);

                            if (Locations03.Count() > 0)
                            {
                                errorMessage = null;
                                foreach (LAPP_TIER03 Sitem005 in Locations03)
                                {
                                    // Tier 3 matches the tier 2 pattern, NLINK included, and looks
                                    // rows up through GetLocation03ListForSyncronize.
                                    LAPP_TIER03 loc3Model = _localDb.GetLocation03ListForSyncronize().Where(p => p.NPK == Sitem005.NPK).FirstOrDefault();

                                    if (loc3Model != null)
                                    {

                                        loc3Model.OriginNpk = Sitem005.OriginNpk;
                                        loc3Model.NLINK = Sitem005.NLINK;
                                        loc3Model.FIELD01 = Sitem005.FIELD01;
                                        loc3Model.FIELD02 = Sitem005.FIELD02;
                                        loc3Model.IsImageVisible = Sitem005.IsImageVisible;
                                        _localDb.UpdateAppTier3(loc3Model);
                                    }
                                    else
                                    {
                                        _localDb.AddAppTier3(new LAPP_TIER03
                                        {
                                            NPK = Sitem005.NPK,
                                            OriginNpk = Sitem005.OriginNpk,
                                            FIELD01 = Sitem005.FIELD01,
                                            FIELD02 = Sitem005.FIELD02,
                                            IsImageVisible = Sitem005.IsImageVisible,
                                            NLINK = Sitem005.NLINK
                                        });
                                    }

                                }
                            }

                        }
                        else
                        {
                            // 4. Tire 1

                            userHas++;
                            // This is step 1 of the six fixed steps. It goes out as Count 1 of 6
                            // before any audit has raised the total.
                            MessagingCenter.Send(new MessageModel() { Title = "Checking Updates", SubTitle = "Please Wait...", Count = userHas, Percentage = total }, "Mes001", "GetApp_Tier01List");

                            errorMessage = new LUser { Name = "Error", subtitle = "GetApp_Tier01List" };
                            // Only tier 1 rows changed since the stored sync time are requested.
                            // Matching and copying below are the same as in the full-refetch
                            // branch above.
                            string tier01Response = await client.GetStringAsync(App.WebServiceUrl + "GetApp_Tier01List?UserID=" + userResponse.id + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LAPP_TIER01> Locations01 = JsonConvert.DeserializeObject<List<LAPP_TIER01>>(tier01Response);

                            if (Locations01.Count > 0)
                            {
                                errorMessage = null;
                                foreach (LAPP_TIER01 Sitem002 in Locations01)
                                {
                                    LAPP_TIER01 loc1Model = _localDb.GetLocation01List().Where(p => p.NPK == Sitem002.NPK).FirstOrDefault();

                                    if (loc1Model != null)
                                    {

                                        loc1Model.OriginNpk = Sitem002.OriginNpk;
                                        loc1Model.FIELD01 = Sitem002.FIELD01;
                                        loc1Model.FIELD02 = Sitem002.FIELD02;
                                        loc1Model.IsImageVisible = Sitem002.IsImageVisible;
                                        _localDb.UpdateAppTier1(loc1Model);
                                    }
                                    else
                                    {

                                        _localDb.AddAppTier1(new LAPP_TIER01
                                        {
                                            NPK = Sitem002.NPK,
                                            OriginNpk = Sitem002.OriginNpk,
                                            FIELD01 = Sitem002.FIELD01,
                                            FIELD02 = Sitem002.FIELD02,
                                            IsImageVisible = Sitem002.IsImageVisible
                                        });
                                    }
                                }
                            }

                            // 5. Tire 2

                            userHas++;
                            // Step 2 of 6. Tier 2 rows changed since the sync time are requested
                            // next and upserted on NPK with NLINK.
                            MessagingCenter.Send(new MessageModel() { Title = "Checking Updates", SubTitle = "Please Wait...", Count = userHas, Percentage = total }, "Mes001", "GetApp_Tier02List");

                            errorMessage = new LUser { Name = "Error", subtitle = "GetApp_Tier02List" };
                            string tier02Response = await client.GetStringAsync(App.WebServiceUrl + "GetApp_Tier02List?UserID=" + userResponse.id + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LAPP_TIER02> Locations02 = JsonConvert.DeserializeObject<List<LAPP_TIER02>>(tier02Response);

                            if (Locations02.Count() > 0)
                            {
                                errorMessage = null;
                                foreach (LAPP_TIER02 Sitem004 in Locations02)
                                {
                                    LAPP_TIER02 loc2Model = _localDb.GetLocation02ListForSyncronize().Where(p => p.NPK == Sitem004.NPK).FirstOrDefault();

                                    if (loc2Model != null)
                                    {
                                        loc2Model.OriginNpk = Sitem004.OriginNpk;
                                        loc2Model.NLINK = Sitem004.NLINK;
                                        loc2Model.FIELD01 = Sitem004.FIELD01;
                                        loc2Model.FIELD02 = Sitem004.FIELD02;
                                        loc2Model.IsImageVisible = Sitem004.IsImageVisible;
                                        _localDb.UpdateAppTier2(loc2Model);
                                    }
                                    else
                                    {

                                        _localDb.AddAppTier2(new LAPP_TIER02
                                        {
                                            NPK = Sitem004.NPK,
                                            NLINK = Sitem004.NLINK,
                                            OriginNpk = Sitem004.OriginNpk,
                                            FIELD01 = Sitem004.FIELD01,
                                            FIELD02 = Sitem004.FIELD02,
                                            IsImageVisible = Sitem004.IsImageVisible
                                        });
                                    }
                                }
                            }

                            // 6. Tire 3

                            userHas++;
                            // Step 3 of 6. With this, the tier steps are done and userHas stands
                            // at 3 before the audit loop.
                            MessagingCenter.Send(new MessageModel() { Title = "Checking Updates", SubTitle = "Please Wait...", Count = userHas, Percentage = total }, "Mes001", "GetApp_Tier03List");

                            errorMessage = new LUser { Name = "Error", subtitle = "GetApp_Tier03List" };
                            string tier03Response = await client.GetStringAsync(App.WebServiceUrl + "GetApp_Tier03List?UserID=" + userResponse.id + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LAPP_TIER03> Locations03 = JsonConvert.DeserializeObject<List<LAPP_TIER03>>(tier03Response);

                            if (Locations03.Count() > 0)
                            {
                                errorMessage = null;
                                foreach (LAPP_TIER03 Sitem005 in Locations03)
                                {
                                    LAPP_TIER03 loc3Model = _localDb.GetLocation03ListForSyncronize().Where(p => p.NPK == Sitem005.NPK).FirstOrDefault();

                                    if (loc3Model != null)
                                    {
                                        loc3Model.OriginNpk = Sitem005.OriginNpk;
                                        loc3Model.NLINK = Sitem005.NLINK;
                                        loc3Model.FIELD01 = Sitem005.FIELD01;
                                        loc3Model.FIELD02 = Sitem005.FIELD02;
                                        loc3Model.IsImageVisible = Sitem005.IsImageVisible;
                                        _localDb.UpdateAppTier3(loc3Model);
                                    }
                                    else
                                    {

                                        _localDb.AddAppTier3(new LAPP_TIER03
                                        {
                                            NPK = Sitem005.NPK,
                                            NLINK = Sitem005.NLINK,
                                            OriginNpk = Sitem005.OriginNpk,
                                            FIELD01 = Sitem005.FIELD01,
                                            FIELD02 = Sitem005.FIELD02,
                                            IsImageVisible = Sitem005.IsImageVisible
                                        });
                                    }

                                }
                            }
                        }

                        // App settings are requested with the cpasskey parameter instead of the
                        // user's credentials or a time stamp, so the whole settings record comes
                        // back on each incremental sync.
                        errorMessage = new LUser { Name = "Error", Password = "DynamicGetAppSettings" };
                        string appSettingsResponse = await client.GetStringAsync(App.WebServiceUrl + "DynamicGetAppSettings?cpasskey=YOUR_PASSKEY");

                        LAppSettings DynamicGetAppSettings = JsonConvert.DeserializeObject<LAppSettings>(appSettingsResponse);

                        // A literal JSON null deserializes to null. In that case nothing is stored
                        // and this step's marker stays set.
                        if (DynamicGetAppSettings != null)
                        {
                            errorMessage = null;
                            // Save WebSercie,  Update Edition & Update Deatails on LocalStorage                                    

                            LAppSettings existingAppSettings = _localDb.GetAppSettings();
                            // Downloaded settings are stored only when nothing is stored yet or
                            // the stored AppTitle is blank. Once a titled settings row exists,
                            // later syncs keep it and drop the downloaded one. When a blank-titled
                            // row is replaced, its IsSignedByAzureSSO value is carried into the
                            // new record, and the new record is marked IsVerified.
                            if (existingAppSettings == null || string.IsNullOrWhiteSpace(existingAppSettings.AppTitle))
                            {
                                DynamicGetAppSettings.IsVerified = true;
                                if (existingAppSettings != null)
                                {
                                    DynamicGetAppSettings.IsSignedByAzureSSO = existingAppSettings.IsSignedByAzureSSO;
                                }
                                // All stored settings rows are deleted before the single
                                // downloaded record is added.
                                _localDb.DeleteAllAppSetting();
                                _localDb.AddAppSettings(DynamicGetAppSettings);
                            }
                        }



                        // Getting Audit Lists from Api to notify user that the download complete
                        errorMessage = new LUser { Name = "Error", subtitle = "GetAuditList" };
                        // This request returns the audits changed on the server since the sync
                        // time. The list's size steers the rest. Each entry runs the per-audit
                        // block below. An empty list skips that block, gives the later progress
                        // messages generic titles, makes the action-people request incremental and
                        // adds a one-second pause after the final message.
                        string responseLoadGetAuditList = await client.GetStringAsync(App.WebServiceUrl + "GetAuditList?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        List<LAuditList> audits = JsonConvert.DeserializeObject<List<LAuditList>>(responseLoadGetAuditList);
                        if (audits.Count() > 0)
                        {
                            // some values in _localDb must keep it same (Questions, Actions, Actions Types and Times)
                            errorMessage = null;

                            // Local level 2 and level 3 actions are read once here, before any
                            // audit is processed. Every pass of the loop below matches server
                            // actions against these two reads.
                            IEnumerable<LSURVEY_LEVEL2_ACTIONS> localLevel2Actions = _localDb.GetAllSurvey_Level2_Actions();

                            IEnumerable<LSURVEY_LEVEL3_ACTIONS> localLevel3Actions = _localDb.GetAllSurvey_Level3_Actions();

                            // Each audit raises total and userHas together, so the gap between
                            // them stays the same while audits are counted.
                            foreach (LAuditList item in audits)
                            {
                                //Loader
                                total++;
                                userHas++;

                                // The progress title and subtitle name the audit by its untrimmed
                                // CDESC.
                                MessagingCenter.Send(new MessageModel() { Title = "Updating " + item.CDESC, SubTitle = item.CDESC, Count = userHas, Percentage = total }, "Mes001", "Audits");



                                // A server audit is matched to a local one by the server row's
                                // OriginNpk. A match takes the update branch, which refreshes the
                                // audit row and all its setup lists. No match takes the add
                                // branch, which refreshes only the risk tables and inserts the
                                // audit row.
                                LAuditList sitem1 = _localDb.GetSpecificAuditByNpk(item.OriginNpk);

                                if (sitem1 != null)
                                {
                                    errorMessage = new LUser { Name = "Error", subtitle = "GetRiskMatrix" };
                                    // Risk matrix rows are requested with the user's credentials
                                    // and the sync time, and the query names no audit. The same
                                    // request is therefore sent once for every audit in the list.
                                    // Each row is matched on nAuditNpk, nSeverity and nLikelihood
                                    // together.
                                    string responseGetRiskMatrix = await client.GetStringAsync(App.WebServiceUrl + "GetRiskMatrix?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                    List<LAudits_Risk_Matrix> rmResponse = JsonConvert.DeserializeObject<List<LAudits_Risk_Matrix>>(responseGetRiskMatrix);

                                    if (rmResponse.Count() > 0)
                                    {
                                        errorMessage = null;
                                        foreach (var RiskMatrix in rmResponse)
                                        {

                                            LAudits_Risk_Matrix riskMatrix = _localDb.GetAllLAudits_Risk_Matrix().Where(p => p.nAuditNpk == RiskMatrix.nAuditNpk && p.nSeverity == RiskMatrix.nSeverity && p.nLikelihood == RiskMatrix.nLikelihood).FirstOrDefault();

                                            // On a match, the local npk is copied onto the server
                                            // row, so the update targets the stored row. Example:
                                            // a server row for audit 12, severity 3, likelihood 2
                                            // takes the npk of the stored row with those three
                                            // values. Without such a row it is inserted as it
                                            // arrived.
                                            if (riskMatrix != null)
                                            {
                                                RiskMatrix.npk = riskMatrix.npk;
                                                _localDb.UpdateLAudits_Risk_Matrix(RiskMatrix);
                                            }
                                            else
                                            {
                                                _localDb.InsertLAudits_Risk_Matrix(RiskMatrix);
                                            }
                                        }
                                    }

                                    // GetRiskSeverity
                                    errorMessage = new LUser { Name = "Error", subtitle = "GetRiskSeverity" };
                                    string responseGetRiskSeverity = await client.GetStringAsync(App.WebServiceUrl + "GetRiskSeverity?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                    List<LAudits_Risk_Severity> rsResponse = JsonConvert.DeserializeObject<List<LAudits_Risk_Severity>>(responseGetRiskSeverity);

                                    if (rsResponse.Count() > 0)
                                    {
                                        errorMessage = null;
                                        foreach (var RiskSeverity in rsResponse)
                                        {

                                            // Severity rows follow the matrix pattern, matched on
                                            // nAuditNpk and nId. A match copies the stored npk
                                            // onto the server row before the update.
                                            LAudits_Risk_Severity riskSeverity = _localDb.GetAllLAudits_Risk_Severity().Where(p => p.nAuditNpk == RiskSeverity.nAuditNpk && p.nId == RiskSeverity.nId).FirstOrDefault();

                                            if (riskSeverity != null)
                                            {
                                                RiskSeverity.npk = riskSeverity.npk;
                                                _localDb.UpdateLAudits_Risk_Severity(RiskSeverity);
                                            }
                                            else
                                            {
                                                _localDb.InsertLAudits_Risk_Severity(RiskSeverity);
                                            }
                                        }
                                    }

                                    // GetRiskLikelihood
                                    errorMessage = new LUser { Name = "Error", subtitle = "GetRiskLikelihood" };
                                    string responseGetRiskLikelihood = await client.GetStringAsync(App.WebServiceUrl + "GetRiskLikelihood?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                    List<LAudits_Risk_Likelihood> rlResponse = JsonConvert.DeserializeObject<List<LAudits_Risk_Likelihood>>(responseGetRiskLikelihood);

                                    if (rlResponse.Count() > 0)
                                    {
                                        errorMessage = null;
                                        foreach (var RiskLikelihood in rlResponse)
                                        {

                                            // Likelihood rows are matched on nAuditNpk and nId,
                                            // like severity. A match takes the stored npk, and
                                            // anything else is inserted.
                                            LAudits_Risk_Likelihood riskLikelihood = _localDb.GetAllLAudits_Risk_Likelihood().Where(p => p.nAuditNpk == RiskLikelihood.nAuditNpk && p.nId == RiskLikelihood.nId).FirstOrDefault();

                                            if (riskLikelihood != null)
                                            {
                                                RiskLikelihood.npk = riskLikelihood.npk;
                                                _localDb.UpdateLAudits_Risk_Likelihood(RiskLikelihood);
                                            }
                                            else
                                            {
                                                _localDb.InsertLAudits_Risk_Likelihood(RiskLikelihood);
                                            }
                                        }
                                    }

                                    // The local audit's OriginNpk is set to the server row's NPK.
                                    // DeleteSurvey_Action_TypesByAuditNpk further down reads this
                                    // value, so this assignment must stay before that call. CDESC
                                    // loses trailing spaces, and a null CDESC from the server
                                    // throws at this point.
                                    sitem1.OriginNpk = item.NPK;
                                    sitem1.CDESC = item.CDESC.TrimEnd();
                                    sitem1.cHHT_tag = item.cHHT_tag;
                                    sitem1.LTIER_L1ON = item.LTIER_L1ON;
                                    sitem1.LTIER_L2ON = item.LTIER_L2ON;
                                    sitem1.LTIER_L3ON = item.LTIER_L3ON;
                                    sitem1.controlQuestion = item.controlQuestion;
                                    sitem1.nSpecificType = item.nSpecificType;
                                    sitem1.lOKOn = item.lOKOn;
                                    sitem1.lActionTypesOnOff = item.lActionTypesOnOff;
                                    sitem1.lActionTimesOnOff = item.lActionTimesOnOff;
                                    sitem1.llocationBased = item.llocationBased;
                                    sitem1.lCompleteAction = item.lCompleteAction;
                                    sitem1.LSIG1_ON = item.LSIG1_ON;
                                    sitem1.LSIG2_ON = item.LSIG2_ON;
                                    sitem1.CSIG1_CAPTION = item.CSIG1_CAPTION;
                                    sitem1.CSIG2_CAPTION = item.CSIG2_CAPTION;
                                    // Both signatures, with their base64 forms, names and
                                    // comments, are blanked. A changed audit therefore starts
                                    // without the signatures it held before. The update at the end
                                    // of this list writes every field in one call.
                                    sitem1.Signature1 = "";
                                    sitem1.Signature1Base64 = "";
                                    sitem1.Signature1_Name = "";
                                    sitem1.Signature2 = "";
                                    sitem1.Signature2Base64 = "";
                                    sitem1.Signature2_Name = "";
                                    sitem1.Signature1_Comments = "";
                                    sitem1.Signature2_Comments = "";
                                    sitem1.ICertifyAction = item.ICertifyAction;
                                    sitem1.HHFocusCaption = item.HHFocusCaption;
                                    sitem1.HHResponsibilityCaption = item.HHResponsibilityCaption;
                                    sitem1.HHDetailsCaption = item.HHDetailsCaption;
                                    sitem1.isActionByManual = item.isActionByManual;
                                    sitem1.HHPriorityCaption = item.HHPriorityCaption;
                                    _localDb.UpdateSpecificAudit(sitem1);

                                    /// update control answers
                                    errorMessage = new LUser { Name = "Error", subtitle = "GetControlAnswer" };
                                    // Control answers are requested with no credentials or time
                                    // stamp, so the whole list comes back, once for each updated
                                    // audit.
                                    string responseControlAnswer = await client.GetStringAsync(App.WebServiceUrl + "GetControlAnswer");

                                    List<LControlAnswer> responsevalue = JsonConvert.DeserializeObject<List<LControlAnswer>>(responseControlAnswer);

                                    if (responsevalue.Count() > 0)
                                    {
                                        errorMessage = null;
                                        foreach (LControlAnswer Sitem001 in responsevalue)
                                        {

                                            // Rows are upserted on npk, copying cdesc, lon, nlink
                                            // and token. New rows are added one by one with
                                            // AddAuditControlAnswerAtSync, while the full download
                                            // uses the bulk AddAuditControlAnswer.
                                            LControlAnswer controlAnswerModel = _localDb.GetAllAuditControlAnswers().Where(p => p.npk == Sitem001.npk).FirstOrDefault();

                                            if (controlAnswerModel != null)
                                            {

                                                controlAnswerModel.cdesc = Sitem001.cdesc;
                                                controlAnswerModel.lon = Sitem001.lon;
                                                controlAnswerModel.nlink = Sitem001.nlink;
                                                controlAnswerModel.token = Sitem001.token;
                                                _localDb.UpdateAuditControlAnswer(controlAnswerModel);
                                            }
                                            else
                                            {
                                                _localDb.AddAuditControlAnswerAtSync(new LControlAnswer
                                                {
                                                    npk = Sitem001.npk,
                                                    cdesc = Sitem001.cdesc,
                                                    lon = Sitem001.lon,
                                                    nlink = Sitem001.nlink,
                                                    token = Sitem001.token,
                                                });
                                            }
                                        }
                                    }

                                    errorMessage = new LUser { Name = "Error", subtitle = "GetAllSurveyLevels" };
                                    // This request returns survey levels changed since the sync
                                    // time, for all three levels in one list. SurveyLevel on each
                                    // row decides which lookup below is used.
                                    string SurveyLevels = await client.GetStringAsync(App.WebServiceUrl + "GetAllSurveyLevels?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                    List<SSurvey_LevelMerged> SurveyLevelsResponse = JsonConvert.DeserializeObject<List<SSurvey_LevelMerged>>(SurveyLevels);

                                    if (SurveyLevelsResponse.Count() > 0)
                                    {
                                        errorMessage = null;
                                        foreach (var newValue in SurveyLevelsResponse)
                                        {
                                            SSurvey_LevelMerged survey = new SSurvey_LevelMerged();
                                            // Level 1 and 2 rows are found with GetSL1ByOriginNPK
                                            // and GetSL2ByOriginNPK, and level 3 rows with the
                                            // update-or-insert variant. A SurveyLevel outside 1 to
                                            // 3 leaves survey holding the empty object made just
                                            // above. That object is not null, so such a row takes
                                            // the update branch.
                                            switch (newValue.SurveyLevel)
                                            {
                                                case 1:
                                                    survey = _localDb.GetSL1ByOriginNPK(newValue.OriginNPK);
                                                    break;
                                                case 2:
                                                    survey = _localDb.GetSL2ByOriginNPK(newValue.OriginNPK);
                                                    break;
                                                case 3:
                                                    survey = _localDb.GetSL3ByOriginNPKForUpdateOrInsert(newValue.OriginNPK);
                                                    break;
                                            }

                                            // A found row is updated in place. When a getter
                                            // returns null, a new row is added with the same
                                            // server fields, lEAOn false and the fixed button
                                            // colours.
                                            if (survey != null)
                                            {

                                                // On update, the Yes/No button colours (green
                                                // "#3E8D01", red "#f00"), the question button colour
                                                // "#a9fd8b" and its "OK" content are reset to the
                                                // same fixed values the add branch uses. Any local
                                                // change to them is lost.
                                                survey.BtnYes_BGColor = "#3E8D01";
                                                survey.BtnNO_BGColor = "#f00";

                                                survey.QBtn_BGColor = "#a9fd8b";
                                                survey.QBtn_Content = "OK";

                                                // From here each server field is copied across one
                                                // at a time. A field added to SSurvey_LevelMerged is
                                                // not synced until it is added here and in the add
                                                // branch below.
                                                survey.OriginNPK = newValue.OriginNPK;
                                                survey.AuditNpk = newValue.AuditNpk;
                                                survey.NLINK = newValue.NLINK;
                                                survey.CDESC = newValue.CDESC;
                                                survey.mdesc_long = newValue.mdesc_long;
                                                survey.NMAND = newValue.NMAND;
                                                survey.Index = newValue.Index;
                                                survey.lon = newValue.lon;
                                                survey.NTYPE = newValue.NTYPE;
                                                survey.CMULTI1 = newValue.CMULTI1;
                                                survey.CMULTI2 = newValue.CMULTI2;
                                                survey.CMULTI3 = newValue.CMULTI3;
                                                survey.CMULTI4 = newValue.CMULTI4;
                                                survey.CMULTI5 = newValue.CMULTI5;
                                                survey.CMULTI6 = newValue.CMULTI6;
                                                survey.CMULTI7 = newValue.CMULTI7;
                                                survey.CMULTI8 = newValue.CMULTI8;
                                                survey.CMULTI9 = newValue.CMULTI9;
                                                survey.CMULTI10 = newValue.CMULTI10;
                                                survey.LMULTI1_ON = newValue.LMULTI1_ON;
                                                survey.LMULTI2_ON = newValue.LMULTI2_ON;
                                                survey.LMULTI3_ON = newValue.LMULTI3_ON;
                                                survey.LMULTI4_ON = newValue.LMULTI4_ON;
                                                survey.LMULTI5_ON = newValue.LMULTI5_ON;
                                                survey.LMULTI6_ON = newValue.LMULTI6_ON;
                                                survey.LMULTI7_ON = newValue.LMULTI7_ON;
                                                survey.LMULTI8_ON = newValue.LMULTI8_ON;
                                                survey.LMULTI9_ON = newValue.LMULTI9_ON;
                                                survey.LMULTI10_ON = newValue.LMULTI10_ON;
                                                survey.NMULTI1 = newValue.NMULTI1;
                                                survey.NMULTI2 = newValue.NMULTI2;
                                                survey.NMULTI3 = newValue.NMULTI3;
                                                survey.NMULTI4 = newValue.NMULTI4;
                                                survey.NMULTI5 = newValue.NMULTI5;
                                                survey.NMULTI6 = newValue.NMULTI6;
                                                survey.NMULTI7 = newValue.NMULTI7;
                                                survey.NMULTI8 = newValue.NMULTI8;
                                                survey.NMULTI9 = newValue.NMULTI9;
                                                survey.NMULTI10 = newValue.NMULTI10;
                                                survey.nSequence_id = newValue.nSequence_id;
                                                survey.MGUIDANCE = newValue.MGUIDANCE;
                                                survey.cAuditcontrol = newValue.cAuditcontrol;
                                                survey.lmulti1_anson = newValue.lmulti1_anson;
                                                survey.lmulti2_anson = newValue.lmulti2_anson;
                                                survey.lmulti3_anson = newValue.lmulti3_anson;
                                                survey.lmulti4_anson = newValue.lmulti4_anson;
                                                survey.lmulti5_anson = newValue.lmulti5_anson;
                                                survey.lmulti6_anson = newValue.lmulti6_anson;
                                                survey.lmulti7_anson = newValue.lmulti7_anson;
                                                survey.lmulti8_anson = newValue.lmulti8_anson;
                                                survey.lmulti9_anson = newValue.lmulti9_anson;
                                                survey.lmulti10_anson = newValue.lmulti10_anson;
                                                survey.LMULTI1_ACT = newValue.LMULTI1_ACT;
                                                survey.LMULTI2_ACT = newValue.LMULTI2_ACT;
                                                survey.LMULTI3_ACT = newValue.LMULTI3_ACT;
                                                survey.LMULTI4_ACT = newValue.LMULTI4_ACT;
                                                survey.LMULTI5_ACT = newValue.LMULTI5_ACT;
                                                survey.LMULTI6_ACT = newValue.LMULTI6_ACT;
                                                survey.LMULTI7_ACT = newValue.LMULTI7_ACT;
                                                survey.LMULTI8_ACT = newValue.LMULTI8_ACT;
                                                survey.LMULTI9_ACT = newValue.LMULTI9_ACT;
                                                survey.LMULTI10_ACT = newValue.LMULTI10_ACT;
                                                survey.SurveyLevel = newValue.SurveyLevel;
                                                survey.CAnswer = newValue.CAnswer;
                                                survey.CColor = newValue.CColor;
                                                survey.FlagForIndent1 = newValue.FlagForIndent1;
                                                survey.FlagForIndent2 = newValue.FlagForIndent2;
                                                survey.FlagForGuidance = newValue.FlagForGuidance;
                                                survey.FlagForBlack = newValue.FlagForBlack;
                                                survey.FlagForGreen = newValue.FlagForGreen;
                                                survey.FlagForRed = newValue.FlagForRed;
                                                survey.CAnsverShowHide = newValue.CAnsverShowHide;
                                                survey.CNote = newValue.CNote;
                                                survey.CNoteShowHide = newValue.CNoteShowHide;
                                                survey.CPhoto = newValue.CPhoto;
                                                survey.CPhotoShowHide = newValue.CPhotoShowHide;
                                                survey.ShowHide = newValue.ShowHide;
                                                survey.cmulti1_color = newValue.cmulti1_color;
                                                survey.cmulti2_color = newValue.cmulti2_color;
                                                survey.cmulti3_color = newValue.cmulti3_color;
                                                survey.cmulti4_color = newValue.cmulti4_color;
                                                survey.cmulti5_color = newValue.cmulti5_color;
                                                survey.cmulti6_color = newValue.cmulti6_color;
                                                survey.cmulti7_color = newValue.cmulti7_color;
                                                survey.cmulti8_color = newValue.cmulti8_color;
                                                survey.cmulti9_color = newValue.cmulti9_color;
                                                survey.cmulti10_color = newValue.cmulti10_color;
                                                survey.TUPDATE_DTIME = newValue.TUPDATE_DTIME;
                                                survey.lOKOn = newValue.lOKOn;
                                                survey.TemplOKOn = survey.TemplOKOn;
                                                survey.LPROMPT = newValue.LPROMPT;
                                                // Def_LPROMPT also takes the server LPROMPT, so
                                                // after a sync the prompt and its default hold the
                                                // same value.
                                                survey.Def_LPROMPT = newValue.LPROMPT;


                                                // One update call is made per server row.
                                                _localDb.UpdateSurvey_Levels(survey);

                                            }
                                            else
                                            {

                                                //ADD NEW
                                                _localDb.AddSurvey_Level(new SSurvey_LevelMerged
                                                {
                                                    OriginNPK = newValue.OriginNPK,
                                                    AuditNpk = newValue.AuditNpk,
                                                    NLINK = newValue.NLINK,
                                                    CDESC = newValue.CDESC,
                                                    mdesc_long = newValue.mdesc_long,
                                                    NMAND = newValue.NMAND,
                                                    Index = newValue.Index,
                                                    lon = newValue.lon,
                                                    NTYPE = newValue.NTYPE,
                                                    CMULTI1 = newValue.CMULTI1,
                                                    CMULTI2 = newValue.CMULTI2,
                                                    CMULTI3 = newValue.CMULTI3,
                                                    CMULTI4 = newValue.CMULTI4,
                                                    CMULTI5 = newValue.CMULTI5,
                                                    CMULTI6 = newValue.CMULTI6,
                                                    CMULTI7 = newValue.CMULTI7,
                                                    CMULTI8 = newValue.CMULTI8,
                                                    CMULTI9 = newValue.CMULTI9,
                                                    CMULTI10 = newValue.CMULTI10,
                                                    LMULTI1_ON = newValue.LMULTI1_ON,
                                                    LMULTI2_ON = newValue.LMULTI2_ON,
                                                    LMULTI3_ON = newValue.LMULTI3_ON,
                                                    LMULTI4_ON = newValue.LMULTI4_ON,
                                                    LMULTI5_ON = newValue.LMULTI5_ON,
                                                    LMULTI6_ON = newValue.LMULTI6_ON,
                                                    LMULTI7_ON = newValue.LMULTI7_ON,
                                                    LMULTI8_ON = newValue.LMULTI8_ON,
                                                    LMULTI9_ON = newValue.LMULTI9_ON,
                                                    LMULTI10_ON = newValue.LMULTI10_ON,
                                                    NMULTI1 = newValue.NMULTI1,
                                                    NMULTI2 = newValue.NMULTI2,
                                                    NMULTI3 = newValue.NMULTI3,
                                                    NMULTI4 = newValue.NMULTI4,
                                                    NMULTI5 = newValue.NMULTI5,
                                                    NMULTI6 = newValue.NMULTI6,
                                                    NMULTI7 = newValue.NMULTI7,
                                                    NMULTI8 = newValue.NMULTI8,
                                                    NMULTI9 = newValue.NMULTI9,
                                                    NMULTI10 = newValue.NMULTI10,
                                                    nSequence_id = newValue.nSequence_id,
                                                    MGUIDANCE = newValue.MGUIDANCE,
                                                    cAuditcontrol = newValue.cAuditcontrol,
                                                    lmulti1_anson = newValue.lmulti1_anson,
                                                    lmulti2_anson = newValue.lmulti2_anson,
                                                    lmulti3_anson = newValue.lmulti3_anson,
                                                    lmulti4_anson = newValue.lmulti4_anson,
                                                    lmulti5_anson = newValue.lmulti5_anson,
                                                    lmulti6_anson = newValue.lmulti6_anson,
                                                    lmulti7_anson = newValue.lmulti7_anson,
                                                    lmulti8_anson = newValue.lmulti8_anson,
                                                    lmulti9_anson = newValue.lmulti9_anson,
                                                    lmulti10_anson = newValue.lmulti10_anson,
                                                    LMULTI1_ACT = newValue.LMULTI1_ACT,
                                                    LMULTI2_ACT = newValue.LMULTI2_ACT,
                                                    LMULTI3_ACT = newValue.LMULTI3_ACT,
                                                    LMULTI4_ACT = newValue.LMULTI4_ACT,
                                                    LMULTI5_ACT = newValue.LMULTI5_ACT,
                                                    LMULTI6_ACT = newValue.LMULTI6_ACT,
                                                    LMULTI7_ACT = newValue.LMULTI7_ACT,
                                                    LMULTI8_ACT = newValue.LMULTI8_ACT,
                                                    LMULTI9_ACT = newValue.LMULTI9_ACT,
                                                    LMULTI10_ACT = newValue.LMULTI10_ACT,
                                                    SurveyLevel = newValue.SurveyLevel,
                                                    CAnswer = newValue.CAnswer,
                                                    CColor = newValue.CColor,
                                                    FlagForIndent1 = newValue.FlagForIndent1,
                                                    FlagForIndent2 = newValue.FlagForIndent2,
                                                    FlagForGuidance = newValue.FlagForGuidance,
                                                    FlagForBlack = newValue.FlagForBlack,
                                                    FlagForGreen = newValue.FlagForGreen,
                                                    FlagForRed = newValue.FlagForRed,
                                                    CAnsverShowHide = newValue.CAnsverShowHide,
                                                    CNote = newValue.CNote,
                                                    CNoteShowHide = newValue.CNoteShowHide,
                                                    CPhoto = newValue.CPhoto,
                                                    CPhotoShowHide = newValue.CPhotoShowHide,
                                                    ShowHide = newValue.ShowHide,
                                                    cmulti1_color = newValue.cmulti1_color,
                                                    cmulti2_color = newValue.cmulti2_color,
                                                    cmulti3_color = newValue.cmulti3_color,
                                                    cmulti4_color = newValue.cmulti4_color,
                                                    cmulti5_color = newValue.cmulti5_color,
                                                    cmulti6_color = newValue.cmulti6_color,
                                                    cmulti7_color = newValue.cmulti7_color,
                                                    cmulti8_color = newValue.cmulti8_color,
                                                    cmulti9_color = newValue.cmulti9_color,
                                                    cmulti10_color = newValue.cmulti10_color,
                                                    TUPDATE_DTIME = newValue.TUPDATE_DTIME,
                                                    lOKOn = newValue.lOKOn,
                                                    TemplOKOn = newValue.TemplOKOn,
                                                    lEAOn = false,
                                                    LPROMPT = newValue.LPROMPT,
                                                    Def_LPROMPT = newValue.LPROMPT,
                                                    BtnYes_BGColor = "#3E8D01",
                                                    BtnNO_BGColor = "#f00",
                                                    QBtn_BGColor = "#a9fd8b",
                                                    QBtn_Content = "OK"
                                                });
                                            }
                                        }
                                    }

                                    // Action types changed since the sync time are requested. The
                                    // query names no audit, only the user's credentials.
                                    errorMessage = new LUser { Name = "Error", subtitle = "GetSurvey_Action_Types" };
                                    string GetSurvey_Action_Types = await client.GetStringAsync(App.WebServiceUrl + "GetSurvey_Action_Types?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                                    List<LSURVEY_ACTION_TYPES> actionTypes = JsonConvert.DeserializeObject<List<LSURVEY_ACTION_TYPES>>(GetSurvey_Action_Types);

                                    // Before the upsert, stored action types are deleted by this
                                    // audit's OriginNpk, which is the server NPK set above. The
                                    // delete happens even when the reply is empty. Matching below
                                    // then uses OriginNPK across all remaining stored types.
                                    _localDb.DeleteSurvey_Action_TypesByAuditNpk(sitem1.OriginNpk);

                                    if (actionTypes.Count() > 0)
                                    {
                                        errorMessage = null;

                                        foreach (LSURVEY_ACTION_TYPES Sitem006 in actionTypes)
                                        {

                                            // This is an upsert keyed on OriginNPK. A match takes
                                            // NLINK, CDESC, NID, both time stamps, CUPDATE_USER
                                            // and cEmail_address from the server. With no match, a
                                            // row with OriginNPK and those same fields is added.
                                            LSURVEY_ACTION_TYPES actionType = _localDb.GetAllSurvey_Action_Types().Where(p => p.OriginNPK == Sitem006.OriginNPK).FirstOrDefault();

                                            if (actionType != null)
                                            {

                                                actionType.OriginNPK = Sitem006.OriginNPK;
                                                actionType.NLINK = Sitem006.NLINK;
                                                actionType.CDESC = Sitem006.CDESC;
                                                actionType.NID = Sitem006.NID;
                                                actionType.TCREATION_DTIME = Sitem006.TCREATION_DTIME;
                                                actionType.TUPDATE_DTIME = Sitem006.TUPDATE_DTIME;
                                                actionType.CUPDATE_USER = Sitem006.CUPDATE_USER;
                                                actionType.cEmail_address = Sitem006.cEmail_address;
                                                _localDb.UpdateSurvey_Action_Types(actionType);
                                            }
                                            else
                                            {


                                                _localDb.AddOneSurvey_Action_Type(new LSURVEY_ACTION_TYPES
                                                {
                                                    OriginNPK = Sitem006.OriginNPK,
                                                    NLINK = Sitem006.NLINK,
                                                    CDESC = Sitem006.CDESC,
                                                    NID = Sitem006.NID,
                                                    TCREATION_DTIME = Sitem006.TCREATION_DTIME,
                                                    TUPDATE_DTIME = Sitem006.TUPDATE_DTIME,
                                                    CUPDATE_USER = Sitem006.CUPDATE_USER,
                                                    cEmail_address = Sitem006.cEmail_address
                                                });

                                            }
                                        }
                                    }

                                    // Load survey action times
                                    errorMessage = new LUser { Name = "Error", subtitle = "GetSurvey_Action_Times" };
                                    string GetSurvey_Action_Times = await client.GetStringAsync(App.WebServiceUrl + "GetSurvey_Action_Times?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                                    List<LSURVEY_ACTION_TIMES> actionTimes = JsonConvert.DeserializeObject<List<LSURVEY_ACTION_TIMES>>(GetSurvey_Action_Times);

                                    if (actionTimes.Count() > 0)
                                    {
                                        errorMessage = null;
                                        foreach (LSURVEY_ACTION_TIMES Sitem007 in actionTimes)
                                        {

                                            // Action times are upserted the same way on OriginNPK,
                                            // copying NLINK, NTIMEBASE, NFREQ and CDESC. Unlike
                                            // action types, nothing is deleted first.
                                            LSURVEY_ACTION_TIMES actionTime = _localDb.GetAllSurvey_Action_Times().Where(p => p.OriginNPK == Sitem007.OriginNPK).FirstOrDefault();

                                            if (actionTime != null)
                                            {
                                                actionTime.OriginNPK = Sitem007.OriginNPK;
                                                actionTime.NLINK = Sitem007.NLINK;
                                                actionTime.NTIMEBASE = Sitem007.NTIMEBASE;
                                                actionTime.NFREQ = Sitem007.NFREQ;
                                                actionTime.CDESC = Sitem007.CDESC;
                                                _localDb.UpdateSurvey_Action_Times(actionTime);
                                            }
                                            else
                                            {

                                                _localDb.AddOneSurvey_Action_Time(new LSURVEY_ACTION_TIMES
                                                {
                                                    OriginNPK = Sitem007.OriginNPK,
                                                    NLINK = Sitem007.NLINK,
                                                    NTIMEBASE = Sitem007.NTIMEBASE,
                                                    NFREQ = Sitem007.NFREQ,
                                                    CDESC = Sitem007.CDESC
                                                });

                                            }
                                        }
                                    }

                                    errorMessage = new LUser { Name = "Error", subtitle = "GetSurvey_Level2Actions" };
                                    string GetSurvey_Level2Actions = await client.GetStringAsync(App.WebServiceUrl + "GetSurvey_Level2Actions?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                                    List<LSURVEY_LEVEL2_ACTIONS> level2Actions = JsonConvert.DeserializeObject<List<LSURVEY_LEVEL2_ACTIONS>>(GetSurvey_Level2Actions);

                                    if (level2Actions.Count() > 0)
                                    {
                                        errorMessage = null;

                                        // Matched server rows are gathered for one batch update
                                        // and unmatched ones for one batch insert, rather than one
                                        // database call per row.
                                        var newSurveyLevel2Actions = new List<LSURVEY_LEVEL2_ACTIONS>();
                                        var newSurveyLevel2ActionsToInsert = new List<LSURVEY_LEVEL2_ACTIONS>();
                                        // The dictionary is keyed on each local action's
                                        // OriginNpk. ToDictionary throws on a repeated key, so two
                                        // local level 2 actions with the same OriginNpk make this
                                        // step throw. The marker was cleared just above, so the
                                        // catch then returns the generic error with the exception
                                        // text.
                                        var existingSurveyLevel2Actions = localLevel2Actions.ToDictionary(action => action.OriginNpk);
                                        foreach (var newValue in level2Actions)
                                        {
                                            // A server action matches when its NPK equals a local
                                            // OriginNpk. It then takes the local NPK and
                                            // OriginNpk, so the batch update writes onto the local
                                            // row. Example: local row NPK 7, OriginNpk 120, and
                                            // server row NPK 120. The server row becomes NPK 7,
                                            // OriginNpk 120, updates local row 7 and brings every
                                            // other field from the server.
                                            if (existingSurveyLevel2Actions.ContainsKey(newValue.NPK))
                                            {
                                                var actionFromDb = existingSurveyLevel2Actions[newValue.NPK];
                                                newValue.NPK = actionFromDb.NPK;
                                                newValue.OriginNpk = actionFromDb.OriginNpk;

                                                newSurveyLevel2Actions.Add(newValue);
                                            }
                                            else
                                            {
                                                // An unmatched server row is rebuilt with only the
                                                // listed fields. OriginNpk comes from the server
                                                // row's OriginNpk and NPK keeps its default. These
                                                // rows are inserted together after the loop.
                                                newSurveyLevel2ActionsToInsert.Add(new LSURVEY_LEVEL2_ACTIONS
                                                {
                                                    ActionBy = newValue.ActionBy,
                                                    OriginNpk = newValue.OriginNpk,
                                                    NLINK = newValue.NLINK,
                                                    CDESC = newValue.CDESC,
                                                    MACTION = newValue.MACTION,
                                                    nFreq = newValue.nFreq,
                                                    ntimebase = newValue.ntimebase,
                                                    DefaultNtimebase = newValue.DefaultNtimebase,
                                                    nType_id = newValue.nType_id,
                                                    DefaultNType_id = newValue.DefaultNType_id,
                                                    nSub_act_list = newValue.nSub_act_list,
                                                    nscore = newValue.nscore,
                                                    cDueDate = newValue.cDueDate,
                                                    cNote = newValue.cNote,
                                                    IsNew = newValue.IsNew,
                                                    Color = newValue.Color
                                                });

                                            }
                                        }

                                        // update all existing items locally in one STATEMENTS
                                        _localDb.UpdateAllSurvey_Level2_Action(newSurveyLevel2Actions);

                                        // insert all new items locally in one STATEMENTS
                                        _localDb.AddSurvey_Level2_Action(newSurveyLevel2ActionsToInsert);
                                    }

                                    errorMessage = new LUser { Name = "Error", subtitle = "GetSurvey_Level3Actions" };
                                    string GetSurvey_Level3Actions = await client.GetStringAsync(App.WebServiceUrl + "GetSurvey_Level3Actions?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                                    List<LSURVEY_LEVEL3_ACTIONS> level3Actions = JsonConvert.DeserializeObject<List<LSURVEY_LEVEL3_ACTIONS>>(GetSurvey_Level3Actions);

                                    if (level3Actions.Count() > 0)
                                    {
                                        errorMessage = null;


                                        var newSurveyLevel3Actions = new List<LSURVEY_LEVEL3_ACTIONS>();
                                        var newSurveyLevel3ActionsToInsert = new List<LSURVEY_LEVEL3_ACTIONS>();
                                        var existingSurveyLevel3Actions = localLevel3Actions.ToDictionary(action => action.OriginNpk);
                                        foreach (var newValue in level3Actions)
                                        {
                                            if (existingSurveyLevel3Actions.ContainsKey(newValue.NPK))
                                            {
                                                var actionFromDb = existingSurveyLevel3Actions[newValue.NPK];
                                                newValue.NPK = actionFromDb.NPK;
                                                newValue.OriginNpk = actionFromDb.OriginNpk;

                                                newSurveyLevel3Actions.Add(newValue);
                                            }
                                            else
                                            {
                                                newSurveyLevel3ActionsToInsert.Add(new LSURVEY_LEVEL3_ACTIONS
                                                {
                                                    ActionBy = newValue.ActionBy,
                                                    OriginNpk = newValue.OriginNpk,
                                                    NLINK = newValue.NLINK,
                                                    CDESC = newValue.CDESC,
                                                    MACTION = newValue.MACTION,
                                                    nFreq = newValue.nFreq,
                                                    nTimeBase = newValue.nTimeBase,
                                                    DefaultNtimebase = newValue.DefaultNtimebase,
                                                    nType_id = newValue.nType_id,
                                                    DefaultNType_id = newValue.DefaultNType_id,
                                                    nSub_act_list = newValue.nSub_act_list,
                                                    nscore = newValue.nscore,
                                                    cDueDate = newValue.cDueDate,
                                                    cNote = newValue.cNote,
                                                    IsNew = newValue.IsNew,
                                                    Color = newValue.Color
                                                });
                                            }
                                        }

                                        // Level 3 actions are matched the same way as level 2,
                                        // with nTimeBase in place of ntimebase. The batch update
                                        // runs before the batch insert.
                                        _localDb.UpdateAllSurvey_Level3_Actions(newSurveyLevel3Actions);
                                        _localDb.AddSurvey_Level3_Action(newSurveyLevel3ActionsToInsert);
                                    }



                                    errorMessage = new LUser { Name = "Error", subtitle = "GetLocationCaptions" };
                                    // Location captions arrive as one record, not a list.
                                    string GetLocationCaptions = await client.GetStringAsync(App.WebServiceUrl + "GetLocationCaptions?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                                    LCaptions caption = JsonConvert.DeserializeObject<LCaptions>(GetLocationCaptions);
                                    // Captions are stored only when the first caption is not
                                    // empty. A literal JSON null reply makes this check throw, and
                                    // the catch returns this step's marker.
                                    if (caption.Location1Caption != "")
                                    {

                                        errorMessage = null;

                                        // The stored record is updated only when its first caption
                                        // contains the new one, in an ordinal, case-sensitive
                                        // comparison. Otherwise a second caption record is added.
                                        // Example: stored "Site A" with new "Site" matches, and
                                        // all three captions are overwritten. Stored "Site" with
                                        // new "Building" does not match, so a new record is added.
                                        // The update is written with UpdateSyncTime.
                                        var existingCaptions = _localDb.GetLocationCaptionsForSync();

                                        // update
                                        if (existingCaptions.Location1Caption.Contains(caption.Location1Caption))
                                        {
                                            existingCaptions.Location1Caption = caption.Location1Caption;
                                            existingCaptions.Location2Caption = caption.Location2Caption;
                                            existingCaptions.Location3Caption = caption.Location3Caption;
                                            _localDb.UpdateSyncTime(existingCaptions);
                                        }
                                        else
                                        {
                                            _localDb.AddLocationsCaption(new LCaptions
                                            {
                                                Location1Caption = caption.Location1Caption,
                                                Location2Caption = caption.Location2Caption,
                                                Location3Caption = caption.Location3Caption
                                            });
                                        }
                                    }

                                    errorMessage = new LUser { Name = "Error", subtitle = "GetPrePostQuestions" };
                                    string GetPrePostQuestions = await client.GetStringAsync(App.WebServiceUrl + "GetPrePostQuestions?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                                    // This request returns the pre/post questions changed since
                                    // the sync time.
                                    List<Lweb_audit_setup_question> questions = JsonConvert.DeserializeObject<List<Lweb_audit_setup_question>>(GetPrePostQuestions);

                                    // updated
                                    if (questions.Count() > 0)
                                    {
                                        errorMessage = null;
                                        foreach (var Sitem12 in questions)
                                        {

                                            // check existing in _localDb
                                            var prePostQuestion = _localDb.GetAllPrePostQuestions().Where(p => p.OriginNpk == Sitem12.OriginNpk).FirstOrDefault();

                                            // update
                                            if (prePostQuestion != null)
                                            {
                                                // A stored question of type 9 (name/role, per the
                                                // Enums comment) is not overwritten by a sync. Other
                                                // stored types take audit_link, mode, type, caption
                                                // and colour from the server. The check reads the
                                                // stored type, so a stored type 1 question the
                                                // server changes to type 9 is still overwritten.
                                                if (prePostQuestion.type != 9)
                                                {
                                                    prePostQuestion.audit_link = Sitem12.audit_link;
                                                    prePostQuestion.mode = Sitem12.mode;
                                                    prePostQuestion.type = Sitem12.type;
                                                    prePostQuestion.caption = Sitem12.caption;
                                                    prePostQuestion.color = Sitem12.color;
                                                    _localDb.UpdatePrePostQuestion(prePostQuestion);
                                                }
                                            }
                                            else
                                            {
                                                // A new type 9 question whose caption has exactly
                                                // two '|' separators is split. The first part stays
                                                // as the caption, and the other two parts, joined
                                                // again with '|', go into PhotoNames. Example:
                                                // "Supervisor|a.jpg|b.jpg" gives caption
                                                // "Supervisor" and PhotoNames "a.jpg|b.jpg". A
                                                // caption with one or three separators is stored
                                                // unchanged.
                                                if (Sitem12.type == 9 && !string.IsNullOrWhiteSpace(Sitem12.caption))
                                                {
                                                    var array = Sitem12.caption.Split('|');

                                                    if (array.Count() == 3)
                                                    {
                                                        Sitem12.caption = array[0];
                                                        Sitem12.PhotoNames = array[1] + "|" + array[2];
                                                    }
                                                }
                                                _localDb.AddPrePostQuestion(Sitem12);
                                            }
                                        }
                                    }

                                    errorMessage = new LUser { Name = "Error", subtitle = "GetPrePostLookups" };
                                    // The lookup request lists the OriginNpk of every stored
                                    // question, including ones added just above. The list is sent
                                    // as the JSON body of a POST, together with the sync time in
                                    // the query.
                                    IEnumerable<Lweb_audit_setup_question> allIds = _localDb.GetAllPrePostQuestions();
                                    List<int> NpkOfPrePostQuestions = allIds.Select(p => p.OriginNpk).ToList();
                                    HttpClient client13 = new HttpClient();

                                    HttpResponseMessage response13 = await client13.PostAsync(new Uri(string.Format(App.WebServiceUrl + "GetPrePostLookups?NpkOfPrePostQuestions={0}&EntegrationTime={1}", NpkOfPrePostQuestions, syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"))), new StringContent(JsonConvert.SerializeObject(NpkOfPrePostQuestions), Encoding.UTF8, "application/json"));

                                    // The marker is cleared once a response object exists, before
                                    // its body is read. A body that is not a JSON list therefore
                                    // makes the catch return the generic error with the exception
                                    // text.
                                    if (response13 != null)
                                    {
                                        errorMessage = null;
                                        var jsonContent13 = await response13.Content.ReadAsStringAsync();
                                        List<Lweb_audit_setup_lookup> lookups = JsonConvert.DeserializeObject<List<Lweb_audit_setup_lookup>>(jsonContent13);
                                        if (lookups.Count > 0)
                                        {

                                            // updated
                                            foreach (var Sitem in lookups)
                                            {

                                                // A stored lookup matches when its OriginNpk equals
                                                // the server row's npk. It then takes OriginNpk,
                                                // question_link, caption, lon, tupdate_dtime and
                                                // IsSelected from the server. An unmatched row is
                                                // added with those six fields, with OriginNpk taken
                                                // from the server's OriginNpk.
                                                var prePostLookup = _localDb.GetAllPrePostLookup().Where(p => p.OriginNpk == Sitem.npk).FirstOrDefault();

                                                if (prePostLookup != null)
                                                {
                                                    prePostLookup.OriginNpk = Sitem.OriginNpk;
                                                    prePostLookup.question_link = Sitem.question_link;
                                                    prePostLookup.caption = Sitem.caption;
                                                    prePostLookup.lon = Sitem.lon;
                                                    prePostLookup.tupdate_dtime = Sitem.tupdate_dtime;
                                                    prePostLookup.IsSelected = Sitem.IsSelected;
                                                    _localDb.UpdatePrePostLookup(prePostLookup);
                                                }
                                                else
                                                {
                                                    _localDb.AddPrePostLookup(new Lweb_audit_setup_lookup
                                                    {
                                                        OriginNpk = Sitem.OriginNpk,
                                                        question_link = Sitem.question_link,
                                                        caption = Sitem.caption,
                                                        lon = Sitem.lon,
                                                        tupdate_dtime = Sitem.tupdate_dtime,
                                                        IsSelected = Sitem.IsSelected
                                                    });
                                                }
                                            }
                                        }
                                    }


                                    // The sync record is written back after each updated audit,
                                    // while its SyncTime still holds the old value. SyncTime moves
                                    // to the current time only near the end of the method.
                                    if (syncData.id > -1)
                                    {
                                        _localDb.UpdateSyncTime(syncData);
                                    }

                                }
                                else
                                {

                                    //ADD NEW
                                    errorMessage = new LUser { Name = "Error", subtitle = "GetRiskMatrix" };
                                    // An audit that is new on this device gets only the risk
                                    // tables refreshed, with the same queries and matching rules
                                    // as the update branch, followed by its audit row. Its
                                    // questions, answers and actions are not requested in this
                                    // branch.
                                    string responseGetRiskMatrix = await client.GetStringAsync(App.WebServiceUrl + "GetRiskMatrix?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                    List<LAudits_Risk_Matrix> rmResponseNew = JsonConvert.DeserializeObject<List<LAudits_Risk_Matrix>>(responseGetRiskMatrix);

                                    if (rmResponseNew.Count() > 0)
                                    {
                                        errorMessage = null;
                                        foreach (var RiskMatrix in rmResponseNew)
                                        {

                                            // The matrix upsert here matches on audit, severity
                                            // and likelihood together, like the update branch. A
                                            // match copies the stored npk onto the server row.
                                            LAudits_Risk_Matrix riskMatrix = _localDb.GetAllLAudits_Risk_Matrix().Where(p => p.nAuditNpk == RiskMatrix.nAuditNpk && p.nSeverity == RiskMatrix.nSeverity && p.nLikelihood == RiskMatrix.nLikelihood).FirstOrDefault();

                                            if (riskMatrix != null)
                                            {
                                                RiskMatrix.npk = riskMatrix.npk;
                                                _localDb.UpdateLAudits_Risk_Matrix(RiskMatrix);
                                            }
                                            else
                                            {
                                                _localDb.InsertLAudits_Risk_Matrix(RiskMatrix);
                                            }
                                        }
                                    }

                                    // GetRiskSeverity
                                    errorMessage = new LUser { Name = "Error", subtitle = "GetRiskSeverity" };
                                    string responseGetRiskSeverity = await client.GetStringAsync(App.WebServiceUrl + "GetRiskSeverity?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                    List<LAudits_Risk_Severity> rsResponseNew = JsonConvert.DeserializeObject<List<LAudits_Risk_Severity>>(responseGetRiskSeverity);

                                    if (rsResponseNew.Count() > 0)
                                    {
                                        errorMessage = null;
                                        foreach (var RiskSeverity in rsResponseNew)
                                        {

                                            LAudits_Risk_Severity riskSeverity = _localDb.GetAllLAudits_Risk_Severity().Where(p => p.nAuditNpk == RiskSeverity.nAuditNpk && p.nId == RiskSeverity.nId).FirstOrDefault();

                                            if (riskSeverity != null)
                                            {
                                                RiskSeverity.npk = riskSeverity.npk;
                                                _localDb.UpdateLAudits_Risk_Severity(RiskSeverity);
                                            }
                                            else
                                            {
                                                _localDb.InsertLAudits_Risk_Severity(RiskSeverity);
                                            }
                                        }
                                    }

                                    // GetRiskLikelihood
                                    errorMessage = new LUser { Name = "Error", subtitle = "GetRiskLikelihood" };
                                    string responseGetRiskLikelihood = await client.GetStringAsync(App.WebServiceUrl + "GetRiskLikelihood?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                    List<LAudits_Risk_Likelihood> rlResponseNew = JsonConvert.DeserializeObject<List<LAudits_Risk_Likelihood>>(responseGetRiskLikelihood);

                                    if (rlResponseNew.Count() > 0)
                                    {
                                        errorMessage = null;
                                        foreach (var RiskLikelihood in rlResponseNew)
                                        {

                                            LAudits_Risk_Likelihood riskLikelihood = _localDb.GetAllLAudits_Risk_Likelihood().Where(p => p.nAuditNpk == RiskLikelihood.nAuditNpk && p.nId == RiskLikelihood.nId).FirstOrDefault();

                                            if (riskLikelihood != null)
                                            {
                                                RiskLikelihood.npk = riskLikelihood.npk;
                                                _localDb.UpdateLAudits_Risk_Likelihood(RiskLikelihood);
                                            }
                                            else
                                            {
                                                _localDb.InsertLAudits_Risk_Likelihood(RiskLikelihood);
                                            }
                                        }
                                    }


                                    // The new audit row uses the server NPK as both NPK and
                                    // OriginNpk, with trailing spaces removed from CDESC and blank
                                    // signature fields. On the next sync, the lookup by the
                                    // server's OriginNpk decides whether this row is found.
                                    _localDb.AddNewAudit(new LAuditList
                                    {
                                        NPK = item.NPK,
                                        OriginNpk = item.NPK,
                                        CDESC = item.CDESC.TrimEnd(),
                                        cHHT_tag = item.cHHT_tag,
                                        LTIER_L1ON = item.LTIER_L1ON,
                                        LTIER_L2ON = item.LTIER_L2ON,
                                        LTIER_L3ON = item.LTIER_L3ON,
                                        controlQuestion = item.controlQuestion,
                                        nSpecificType = item.nSpecificType,
                                        lOKOn = item.lOKOn,
                                        lActionTypesOnOff = item.lActionTypesOnOff,
                                        lActionTimesOnOff = item.lActionTimesOnOff,
                                        llocationBased = item.llocationBased,
                                        lCompleteAction = item.lCompleteAction,
                                        LSIG1_ON = item.LSIG1_ON,
                                        LSIG2_ON = item.LSIG2_ON,
                                        CSIG1_CAPTION = item.CSIG1_CAPTION,
                                        CSIG2_CAPTION = item.CSIG2_CAPTION,
                                        Signature1 = "",
                                        Signature1Base64 = "",
                                        Signature1_Name = "",
                                        Signature2 = "",
                                        Signature2Base64 = "",
                                        Signature2_Name = "",
                                        Signature1_Comments = "",
                                        Signature2_Comments = "",
                                        ICertifyAction = item.ICertifyAction,
                                        HHFocusCaption = item.HHFocusCaption,
                                        HHResponsibilityCaption = item.HHResponsibilityCaption,
                                        HHDetailsCaption = item.HHDetailsCaption,
                                        HHPriorityCaption = item.HHPriorityCaption,
                                        isActionByManual = item.isActionByManual
                                    });
                                }
                            }

                        }

                        // loading action properties - GetResxList
                        userHas++;

                        // With changed audits, the progress title names the resources step. With
                        // none, it stays a generic "Checking Updates" message, as do the next two
                        // steps. The resource list replaces the stored one only when the reply is
                        // non-empty: DeleteAllResxList runs first, then AddAppSetting.
                        MessagingCenter.Send(new MessageModel() { Title = ((audits.Count > 0) ? "Updating  Resorces" : "Checking Updates"), SubTitle = ((audits.Count > 0) ? "Resorces" : "Please Wait..."), Count = userHas, Percentage = total }, "Mes001", "GetResxList");
                        errorMessage = new LUser { Name = "Error", subtitle = "GetResxList" };
                        string resxListResponse = await client.GetStringAsync(App.WebServiceUrl + "GetResxList?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + syncData.SyncTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                        List<LAppSetting> resxList = JsonConvert.DeserializeObject<List<LAppSetting>>(resxListResponse);

                        // clear resx from server
                        if (resxList.Count() > 0)
                        {
                            errorMessage = null;
                            _localDb.DeleteAllResxList();
                            _localDb.AddAppSetting(resxList);
                        }

                        // loading action properties - GetSurvey_Action_Types_V2
                        userHas++;

                        MessagingCenter.Send(new MessageModel() { Title = ((audits.Count > 0) ? "Updating  Action Properties" : "Checking Updates"), SubTitle = ((audits.Count > 0) ? "Action Properties" : "Please Wait..."), Count = userHas, Percentage = total }, "Mes001", "GetSurvey_Action_Types_V2");

                        // The await pauses this method for half a second before the action-people
                        // request, without blocking the thread.
                        await System.Threading.Tasks.Task.Delay(500);

                        errorMessage = new LUser { Name = "Error", subtitle = "GetSurvey_Action_Types_V2" };

                        // The action-people request starts from the 1900 stamp when audits changed
                        // and from the sync time when none did.
                        var date = new DateTime(1900, 01, 01);

                        if (audits.Count() == 0)
                        {
                            date = syncData.SyncTime;
                        }

                        string GetSurvey_Action_Types_V2 = await client.GetStringAsync(App.WebServiceUrl + "GetSurvey_Action_Types_V2?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + date.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                        List<LSURVEY_ACTION_TYPES_V2> GetSurveyActionTypes_V2 = JsonConvert.DeserializeObject<List<LSURVEY_ACTION_TYPES_V2>>(GetSurvey_Action_Types_V2);

                        // Any rows in the reply lead to a full replace of the stored list. If the
                        // first request was incremental, it is repeated from 1900, so the table is
                        // rebuilt from the complete list rather than from the changes alone.
                        // Example: with no changed audits and three people changed since the sync
                        // time, a second request is sent, all stored rows are deleted and every
                        // row of the full reply is inserted.
                        if (GetSurveyActionTypes_V2.Count() > 0)
                        {
                            errorMessage = null;

                            if (date != new DateTime(1900, 01, 01))
                            {
                                GetSurvey_Action_Types_V2 = await client.GetStringAsync(App.WebServiceUrl + "GetSurvey_Action_Types_V2?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                GetSurveyActionTypes_V2 = JsonConvert.DeserializeObject<List<LSURVEY_ACTION_TYPES_V2>>(GetSurvey_Action_Types_V2);
                            }

                            _localDb.DeleteAllSurvey_Action_Types2();

                            foreach (var myActionType in GetSurveyActionTypes_V2)
                            {
                                _localDb.AddOneSurvey_Action_Type_V2(new LSURVEY_ACTION_TYPES_V2
                                {
                                    PersonId = myActionType.PersonId,
                                    PersonName = myActionType.PersonName,
                                    PersonEmail = myActionType.PersonEmail,
                                    AuditNpk = myActionType.AuditNpk,
                                    TierLevel = myActionType.TierLevel,
                                    TierNpk = myActionType.TierNpk
                                });
                            }
                        }
                        // Unlike most steps, an empty reply also clears the marker here.
                        errorMessage = null;


                        // Loading  Existing actions
                        userHas++;

                        MessagingCenter.Send(new MessageModel() { Title = ((audits.Count > 0) ? "Updating  Outstanding Actions" : "Checking Updates"), SubTitle = ((audits.Count > 0) ? "Outstanding Actions" : "Please Wait..."), Count = userHas, Percentage = total }, "Mes001", "GetExisting_Actions");

                        await System.Threading.Tasks.Task.Delay(500);

                        errorMessage = new LUser { Name = "Error", subtitle = "GetExisting_Actions" };
                        // Open actions are requested from the 1900 stamp. The stored table is
                        // cleared before the reply's size is checked, so an empty reply leaves no
                        // stored open actions.
                        string GetExisting_Actions = await client.GetStringAsync(App.WebServiceUrl + "GetExisting_Actions?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                        List<LExisting_Actions> existingActions = JsonConvert.DeserializeObject<List<LExisting_Actions>>(GetExisting_Actions);
                        _localDb.DeleteAllExisting_Actions();

                        if (existingActions.Count() > 0)
                        {
                            errorMessage = null;

                            foreach (LExisting_Actions Sitem12 in existingActions)
                            {

                                // The table was just cleared, so the lookup by Act_Npk finds only
                                // rows added earlier in this loop. If the reply lists the same
                                // Act_Npk twice, the second copy updates the first row instead of
                                // adding another. A null ActionRef becomes empty only in the
                                // update branch; new rows keep the server value.
                                LExisting_Actions existingAction = _localDb.GetSpecificExisting_ActionByNpk(Sitem12.Act_Npk);

                                if (existingAction != null)
                                {
                                    existingAction.Act_Npk = Sitem12.Act_Npk;
                                    existingAction.Tier_Npk = Sitem12.Tier_Npk;
                                    existingAction.Tier = Sitem12.Tier;
                                    existingAction.Audit_Npk = Sitem12.Audit_Npk;
                                    existingAction.NLevel1 = Sitem12.NLevel1;
                                    existingAction.NLevel2 = Sitem12.NLevel2;
                                    existingAction.NLevel3 = Sitem12.NLevel3;
                                    existingAction.CActions = Sitem12.CActions;
                                    existingAction.CAction_Notes = Sitem12.CAction_Notes;
                                    existingAction.IOnHold = Sitem12.IOnHold;
                                    existingAction.DTForUndertaken = Sitem12.DTForUndertaken;
                                    existingAction.ActionUndertaken = Sitem12.ActionUndertaken;
                                    existingAction.cActionType = Sitem12.cActionType;
                                    existingAction.cActionType_Temp = Sitem12.cActionType_Temp;
                                    existingAction.DACTION_BY = Sitem12.DACTION_BY;
                                    existingAction.ActionRef = Sitem12.ActionRef ?? "";
                                    _localDb.UpdateSpecificExisting_Action(existingAction);
                                }
                                else
                                {

                                    _localDb.AddOneExisting_Action(new LExisting_Actions
                                    {
                                        ActionRef = Sitem12.ActionRef,
                                        Act_Npk = Sitem12.Act_Npk,
                                        Tier_Npk = Sitem12.Tier_Npk,
                                        Tier = Sitem12.Tier,
                                        Audit_Npk = Sitem12.Audit_Npk,
                                        NLevel1 = Sitem12.NLevel1,
                                        NLevel2 = Sitem12.NLevel2,
                                        NLevel3 = Sitem12.NLevel3,
                                        CActions = Sitem12.CActions,
                                        CAction_Notes = Sitem12.CAction_Notes,
                                        IOnHold = Sitem12.IOnHold,
                                        cActionType = Sitem12.cActionType,
                                        cActionType_Temp = Sitem12.cActionType_Temp,
                                        DACTION_BY = Sitem12.DACTION_BY,
                                        DTForUndertaken = Sitem12.DTForUndertaken,
                                        ActionUndertaken = Sitem12.ActionUndertaken
                                    });

                                }
                            }
                        }

                        // UPDATE _localDb WITH UTHE INFORMATION WE HAVE

                        _localDb.UpdateUser(new LUser
                        {
                            Rules = userResponse.Rules,
                            IsAutoLogoutTimerOn = userResponse.IsAutoLogoutTimerOn,
                            AzureId = userResponse.AzureId,
                            UserID = userResponse.id,
                            EntegrationTime = userResponse.EntegrationTime,
                            Name = userResponse.Name.Trim(),
                            Password = Decrypt(userResponse.Password.Trim()),
                            ISurveys_On = userResponse.ISurveys_On,
                            cDisplay_name = string.IsNullOrWhiteSpace(userResponse.cDisplay_name) ? "" : userResponse.cDisplay_name,
                            OldDisplay_name = userResponse.cDisplay_name,
                            Ltiers_on = userResponse.Ltiers_on,
                            nOverrideEndTier = userResponse.nOverrideEndTier,
                            RememberMe = RememberMe
                        });

                        // update syncronise time
                        syncData.SyncTime = DateTime.Now;
                        // Just before this, the user row is updated from the login reply. The
                        // password passes through Decrypt, a blank display name is stored as empty
                        // while OldDisplay_name keeps the server value, and RememberMe comes from
                        // the caller. SyncTime then becomes the local current time, so the next
                        // call asks for changes from this moment. A failure earlier in the method
                        // keeps the old sync time, and the next call asks for the same span again.
                        _localDb.UpdateSyncTime(syncData);

                        // Both branches send the same completion message. Only the no-audit case
                        // waits one second afterwards, before the user is read back.
                        if (audits.Count() > 0)
                        {
                            MessagingCenter.Send(new MessageModel() { Title = "SETUP Changes Download Complete", SubTitle = "Download Complete", Count = 100, Percentage = 100 }, "Mes001", "Done.");
                        }
                        else
                        {
                            MessagingCenter.Send(new MessageModel() { Title = "SETUP Changes Download Complete", SubTitle = "Download Complete", Count = 100, Percentage = 100 }, "Mes001", "Done.");
                            await System.Threading.Tasks.Task.Delay(1000);
                        }

                        // The user is read back by the login id. A result with UserID 0 clears the
                        // sync records, so the next call takes the full download path. The result
                        // is returned either way.
                        LUser checkedUser = _localDb.CheckUser(userResponse.id);
                        if (checkedUser.UserID == 0)
                        {
                            _localDb.DeleteAllSyncronisation();
                        }
                        return checkedUser;

                    }
                    else
                    {
                        // This is the full download. The opening message carries Percentage 100;
                        // the numbered steps after it run Count 1 to 18 against a total of 18.
                        MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Calculating...", Count = 0, Percentage = 100 }, "Mes001", "Checking Update");
                        /// user has tyo download, Delete all user local data

                        int total = 18;

                        // These 25 deletes clear the audits, answers, actions, tiers, users, sync
                        // records, captions, questions, risk tables, resources, people, locations
                        // and events before any download. A failure after this point leaves those
                        // tables empty or partly filled. App settings are not among them.
                        _localDb.DeleteAllAuditList();
                        _localDb.DeleteAllLBA();
                        _localDb.DeleteAllAuditControlAnswers();
                        _localDb.DeleteAllSurvey_Level2_Actions();
                        _localDb.DeleteAllSurvey_Level3_Actions();
                        _localDb.DeleteAllSurvey_Action_Times();
                        _localDb.DeleteAllSurvey_Action_Types();
                        _localDb.DeleteAllLocations01();
                        _localDb.DeleteAllLocations02();
                        _localDb.DeleteAllLocations03();
                        _localDb.DeleteAllUsers();
                        _localDb.DeleteAllSyncronisation();
                        _localDb.DeleteAllSurvey_Levels();
                        _localDb.DeleteAllExisting_Actions();
                        _localDb.DeleteAllLocationCaptions();
                        _localDb.DeleteAllPrePostQuestions();
                        _localDb.DeleteAllPrePostLookup();
                        _localDb.DeleteAllHazardHunter();
                        _localDb.DeleteAllLAudits_Risk_Matrix();
                        _localDb.DeleteAllLAudits_Risk_Severity();
                        _localDb.DeleteAllLAudits_Risk_Likelihood();
                        _localDb.DeleteAllResxList();
                        _localDb.DeleteAllRPersonList();
                        _localDb.DeleteAllELNEBEXLocations();
                        _localDb.DeleteAllAuditEventList();


                        // The login is sent with the 1900 stamp. The id in its reply is used by
                        // every id-keyed request below.
                        string response2 = await client.GetStringAsync(App.WebServiceUrl + "Login?Username=" + UName.Trim() + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                        LUser userResponse = JsonConvert.DeserializeObject<LUser>(response2);



                        // A rejected login returns a blank LUser. The tables are already cleared
                        // and no sync record is stored, so the next call runs the full download
                        // again.
                        if (userResponse.id <= 0)
                        {
                            return new LUser();
                        }
                        else
                        {
                            // The sync record is stored right after a valid login, before any
                            // setup list is downloaded, with SyncTime set to now. If a later
                            // request fails, the next call finds this record and takes the
                            // incremental path, asking only for changes since this moment.
                            Syncronisation _sync = new Syncronisation
                            {
                                UserID = userResponse.id,
                                SyncTime = DateTime.Now,
                                UserName = userResponse.Name,
                                Password = Decrypt(userResponse.Password.Trim())
                            };
                            _localDb.AddSyncTime(_sync);


                            // The new user row takes the guest flag and RememberMe from the
                            // caller, and the rules and options from the server. The password
                            // passes through Decrypt, and a blank display name is stored as empty.
                            LUser userModel = new LUser
                            {
                                UserID = userResponse.id,
                                IsGuest = _IsGuest,
                                Rules = userResponse.Rules,
                                EntegrationTime = userResponse.EntegrationTime,
                                Name = userResponse.Name.Trim(),
                                Password = Decrypt(userResponse.Password.Trim()),
                                ISurveys_On = userResponse.ISurveys_On,
                                cDisplay_name = string.IsNullOrWhiteSpace(userResponse.cDisplay_name) ? "" : userResponse.cDisplay_name,
                                OldDisplay_name = userResponse.cDisplay_name,
                                Ltiers_on = userResponse.Ltiers_on,
                                nOverrideEndTier = userResponse.nOverrideEndTier,
                                RememberMe = RememberMe,
                            };

                            // A user without surveys enabled still gets a stored row and the full
                            // download. Only the notice text is added.
                            if (!userResponse.ISurveys_On)
                            {
                                userModel.UserNotify = "You do not have access rights to undertake Audits !...";
                            }

                            _localDb.AddUser(userModel);


                            // Loading Apps
                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 1, Percentage = total }, "Mes001", "Apps");

                            // The initial "Global" marker object is changed in place here rather
                            // than replaced, since nothing on this path has assigned a new one
                            // yet.
                            errorMessage.Name = "Error";
                            errorMessage.subtitle = "GetAuditList";
                            string response = await client.GetStringAsync(App.WebServiceUrl + "GetAuditList?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                            List<LAuditList> audits = JsonConvert.DeserializeObject<List<LAuditList>>(response);
                            // Each step on this path adds a non-empty reply in bulk without
                            // deleting first, because the tables were cleared above.
                            if (audits.Count > 0)
                            {
                                errorMessage = null;
                                _localDb.AddAudits(audits);

                            }

                            // Control Answers

                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 2, Percentage = total }, "Mes001", "Apps");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetControlAnswer" };
                            // Control answers are requested without credentials or a time stamp,
                            // as in the update branch, and stored in one bulk call.
                            string responseControlAnswer = await client.GetStringAsync(App.WebServiceUrl + "GetControlAnswer");
                            List<LControlAnswer> resultsControlAnswer = JsonConvert.DeserializeObject<List<LControlAnswer>>(responseControlAnswer);

                            if (resultsControlAnswer.Count > 0)
                            {
                                errorMessage = null;
                                _localDb.AddAuditControlAnswer(resultsControlAnswer);

                            }

                            // GetAllSurveyLevels
                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 3, Percentage = total }, "Mes001", "Apps");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetAllSurveyLevels" };
                            // All survey levels of the user are requested from 1900 and stored in
                            // one call, with none of the colour or prompt adjustments the update
                            // path makes.
                            string SurveyLevels = await client.GetStringAsync(App.WebServiceUrl + "GetAllSurveyLevels?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                            List<SSurvey_LevelMerged> SurveyLevelsResponse = JsonConvert.DeserializeObject<List<SSurvey_LevelMerged>>(SurveyLevels);

                            if (SurveyLevelsResponse.Count() > 0)
                            {
                                errorMessage = null;
                                _localDb.AddSurvey_Levels(SurveyLevelsResponse);
                            }

                            // Survey Action Types
                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 4, Percentage = total }, "Mes001", "Apps");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetSurvey_Action_Types" };
                            // Action types, action times and level 2 and 3 actions follow, each
                            // requested from 1900 and added in bulk when non-empty.
                            string GetSurvey_Action_Types = await client.GetStringAsync(App.WebServiceUrl + "GetSurvey_Action_Types?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LSURVEY_ACTION_TYPES> responsevalue = JsonConvert.DeserializeObject<List<LSURVEY_ACTION_TYPES>>(GetSurvey_Action_Types);

                            if (responsevalue.Count > 0)
                            {
                                errorMessage = null;
                                _localDb.AddSurvey_Action_Types(responsevalue);

                            }

                            // Survey Action times
                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 5, Percentage = total }, "Mes001", "Apps");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetSurvey_Action_Times" };
                            string GetSurvey_Action_Times = await client.GetStringAsync(App.WebServiceUrl + "GetSurvey_Action_Times?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LSURVEY_ACTION_TIMES> resultsActionTimes = JsonConvert.DeserializeObject<List<LSURVEY_ACTION_TIMES>>(GetSurvey_Action_Times);

                            if (resultsActionTimes.Count > 0)
                            {
                                errorMessage = null;
                                _localDb.AddSurvey_Action_Times(resultsActionTimes);

                            }

                            // GetSurvey_Level2Actions
                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 6, Percentage = total }, "Mes001", "Apps");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetSurvey_Level2Actions" };
                            string GetSurvey_Level2Actions = await client.GetStringAsync(App.WebServiceUrl + "GetSurvey_Level2Actions?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LSURVEY_LEVEL2_ACTIONS> resultsSurveyLevel2Actions = JsonConvert.DeserializeObject<List<LSURVEY_LEVEL2_ACTIONS>>(GetSurvey_Level2Actions);

                            if (resultsSurveyLevel2Actions.Count > 0)
                            {
                                errorMessage = null;
                                _localDb.AddSurvey_Level2_Action(resultsSurveyLevel2Actions);

                            }

                            // GetSurvey_Level3Actions
                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 7, Percentage = total }, "Mes001", "Apps");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetSurvey_Level3Actions" };
                            string GetSurvey_Level3Actions = await client.GetStringAsync(App.WebServiceUrl + "GetSurvey_Level3Actions?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LSURVEY_LEVEL3_ACTIONS> resultsSurveyLevel3Actions = JsonConvert.DeserializeObject<List<LSURVEY_LEVEL3_ACTIONS>>(GetSurvey_Level3Actions);

                            if (resultsSurveyLevel3Actions.Count > 0)
                            {
                                errorMessage = null;
                                _localDb.AddSurvey_Level3_Action(resultsSurveyLevel3Actions);

                            }

                            // The same three URL substrings as in the incremental path decide this
                            // step. Here the app settings are added without the delete and
                            // AppTitle check used there. The location list is then stored with the
                            // grey background and deselected state. Both requests share one
                            // marker, and Count 8 is sent again for tier 1 below.
                            if (App.WebServiceUrl.Contains("brisara") || App.WebServiceUrl.Contains("elnebex-ws") || App.WebServiceUrl.Contains("mtrdev-ws"))
                            {
                                MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 8, Percentage = total }, "Mes001", "ELNEBEX only Locations, region and role");

                                // ELNEBEX only Locations, region and role

                                errorMessage = new LUser { Name = "Error", subtitle = "GetELNEBEXAuditLocations" };
                                string getELNEBEXAppSettings = await client.GetStringAsync(App.WebServiceUrl + "DynamicGetAppSettings?cpasskey=YOUR_PASSKEY");

                                LAppSettings AppSettings = JsonConvert.DeserializeObject<LAppSettings>(getELNEBEXAppSettings);

                                if (AppSettings != null)
                                {
                                    errorMessage = null;
                                    _localDb.AddAppSettings(AppSettings);
                                }

                                string getELNEBEXLocationResponse = await client.GetStringAsync(App.WebServiceUrl + "GetELNEBEXAuditLocations?UserID=" + userResponse.id + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                                List<ELNEBEXAuditLocation> locationResponse = JsonConvert.DeserializeObject<List<ELNEBEXAuditLocation>>(getELNEBEXLocationResponse);
                                if (locationResponse.Count > 0)
                                {
                                    errorMessage = null;
                                    _localDb.AddELNEBEXLocationList(locationResponse.Select(p => { p.BgColor = "#C0C0C0"; p.IsSelected = false; return p; }));

                                }
                            }

                            // 4. Tire 1

                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 8, Percentage = total }, "Mes001", "Apps");

                            errorMessage = new LUser { Name = "Error", subtitle = "GetApp_Tier01List" };
                            // The tier lists are requested by user id from 1900 and stored in
                            // bulk, with no NPK matching as on the incremental path.
                            string loc1 = await client.GetStringAsync(App.WebServiceUrl + "GetApp_Tier01List?UserID=" + userResponse.id + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LAPP_TIER01> Locations01 = JsonConvert.DeserializeObject<List<LAPP_TIER01>>(loc1);

                            if (Locations01.Count() > 0)
                            {
                                errorMessage = null;
                                _localDb.AddLocation01List(Locations01);
                            }

                            // 5. Tire 2

                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 9, Percentage = total }, "Mes001", "Apps");

                            errorMessage = new LUser { Name = "Error", subtitle = "GetApp_Tier02List" };
                            string loc2 = await client.GetStringAsync(App.WebServiceUrl + "GetApp_Tier02List?UserID=" + userResponse.id + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LAPP_TIER02> Locations02 = JsonConvert.DeserializeObject<List<LAPP_TIER02>>(loc2);

                            if (Locations02.Count() > 0)
                            {
                                errorMessage = null;
                                _localDb.AddLocation02List(Locations02);
                            }

                            // 6. Tire 3

                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 10, Percentage = total }, "Mes001", "Apps");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetApp_Tier03List" };
                            string loc3 = await client.GetStringAsync(App.WebServiceUrl + "GetApp_Tier03List?UserID=" + userResponse.id + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LAPP_TIER03> Locations03 = JsonConvert.DeserializeObject<List<LAPP_TIER03>>(loc3);

                            if (Locations03.Count() > 0)
                            {
                                errorMessage = null;
                                _localDb.AddLocation03List(Locations03);
                            }

                            // 7. Get Location Caption

                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 11, Percentage = total }, "Mes001", "Apps");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetLocationCaptions" };
                            string GetLocationCaptions = await client.GetStringAsync(App.WebServiceUrl + "GetLocationCaptions?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            // Unlike the update path, any non-null caption record is stored, even
                            // one whose captions are empty.
                            LCaptions caption = JsonConvert.DeserializeObject<LCaptions>(GetLocationCaptions);
                            if (caption != null)
                            {
                                errorMessage = null;
                                _localDb.AddLocationsCaption(caption);
                            }

                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 12, Percentage = total }, "Mes001", "Apps");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetSurvey_Action_Types_V2" };
                            string GetSurvey_Action_Types_V2 = await client.GetStringAsync(App.WebServiceUrl + "GetSurvey_Action_Types_V2?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LSURVEY_ACTION_TYPES_V2> GetSurveyActionTypes_V2 = JsonConvert.DeserializeObject<List<LSURVEY_ACTION_TYPES_V2>>(GetSurvey_Action_Types_V2);

                            // Stored action people are cleared only when the reply has rows, and
                            // then each row is added one at a time.
                            if (GetSurveyActionTypes_V2.Count() > 0)
                            {
                                errorMessage = null;
                                _localDb.DeleteAllSurvey_Action_Types2();

                                foreach (var myActionType in GetSurveyActionTypes_V2)
                                {
                                    _localDb.AddOneSurvey_Action_Type_V2(new LSURVEY_ACTION_TYPES_V2
                                    {
                                        PersonId = myActionType.PersonId,
                                        PersonName = myActionType.PersonName,
                                        PersonEmail = myActionType.PersonEmail,
                                        AuditNpk = myActionType.AuditNpk,
                                        TierLevel = myActionType.TierLevel,
                                        TierNpk = myActionType.TierNpk
                                    });
                                }
                            }


                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 13, Percentage = total }, "Mes001", "Apps");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetPrePostQuestions" };
                            string GetPrePostQuestions = await client.GetStringAsync(App.WebServiceUrl + "GetPrePostQuestions?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<Lweb_audit_setup_question> questions = JsonConvert.DeserializeObject<List<Lweb_audit_setup_question>>(GetPrePostQuestions);

                            if (questions.Count() > 0)
                            {
                                errorMessage = null;
                                _localDb.AddPrePostQuestions(questions);
                            }

                            // 9. PrePostLookup

                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 14, Percentage = total }, "Mes001", "Apps");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetPrePostLookups" };
                            // The lookup POST body lists the OriginNpk of the questions just
                            // stored. With no questions it sends an empty JSON list.
                            IEnumerable<Lweb_audit_setup_question> allIds = _localDb.GetAllPrePostQuestions();
                            List<int> NpkOfPrePostQuestions = allIds.Select(p => p.OriginNpk).ToList();

                            HttpClient client13 = new HttpClient();
                            HttpResponseMessage response13 = await client13.PostAsync(new Uri(string.Format(App.WebServiceUrl + "GetPrePostLookups?NpkOfPrePostQuestions={0}&EntegrationTime={1}", NpkOfPrePostQuestions, new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"))), new StringContent(JsonConvert.SerializeObject(NpkOfPrePostQuestions), Encoding.UTF8, "application/json"));

                            if (response13 != null)
                            {
                                errorMessage = null;
                                var jsonContent13 = await response13.Content.ReadAsStringAsync();
                                List<Lweb_audit_setup_lookup> lookups = JsonConvert.DeserializeObject<List<Lweb_audit_setup_lookup>>(jsonContent13);
                                if (lookups.Count > 0)
                                {
                                    _localDb.AddPrePostLookup(lookups);
                                }
                            }

                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 15, Percentage = total }, "Mes001", "Apps");

                            // GetRiskMatrix
                            errorMessage = new LUser { Name = "Error", subtitle = "GetRiskMatrix" };
                            string responseGetRiskMatrix = await client.GetStringAsync(App.WebServiceUrl + "GetRiskMatrix?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                            List<LAudits_Risk_Matrix> rmResponse = JsonConvert.DeserializeObject<List<LAudits_Risk_Matrix>>(responseGetRiskMatrix);
                            // Severity and likelihood are requested only when the matrix reply is
                            // not null. All three run under the GetRiskMatrix marker, which is
                            // cleared once the matrix reply parses, so a failure in the severity
                            // or likelihood request returns the generic error with the exception
                            // text.
                            if (rmResponse != null)
                            {
                                errorMessage = null;
                                if (rmResponse.Count() > 0)
                                {
                                    _localDb.AddLAudits_Risk_Matrix(rmResponse);
                                }

                                // GetRiskSeverity
                                string responseGetRiskSeverity = await client.GetStringAsync(App.WebServiceUrl + "GetRiskSeverity?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                List<LAudits_Risk_Severity> rsResponse = JsonConvert.DeserializeObject<List<LAudits_Risk_Severity>>(responseGetRiskSeverity);

                                if (rsResponse.Count() > 0)
                                {
                                    _localDb.AddLAudits_Risk_Severity(rsResponse);
                                }

                                // GetRiskLikelihood
                                string responseGetRiskLikelihood = await client.GetStringAsync(App.WebServiceUrl + "GetRiskLikelihood?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                List<LAudits_Risk_Likelihood> rlResponse = JsonConvert.DeserializeObject<List<LAudits_Risk_Likelihood>>(responseGetRiskLikelihood);

                                if (rlResponse.Count() > 0)
                                {
                                    _localDb.AddLAudits_Risk_Likelihood(rlResponse);
                                }

                            }


                            // loading action properties - GetResxList
                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 16, Percentage = total }, "Mes001", "GetResxList");
                            errorMessage = new LUser { Name = "Error", subtitle = "GetResxList" };
                            // Resources are added here without DeleteAllResxList, since the
                            // deletes above already cleared them.
                            string resxListResponse = await client.GetStringAsync(App.WebServiceUrl + "GetResxList?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LAppSetting> resxList = JsonConvert.DeserializeObject<List<LAppSetting>>(resxListResponse);

                            // clear resx from server
                            if (resxList.Count() > 0)
                            {
                                errorMessage = null;
                                _localDb.AddAppSetting(resxList);
                            }


                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "All of your Apps", Count = 16, Percentage = total }, "Mes001", "DynamicGetAppSettings");
                            errorMessage = new LUser { Name = "Error", Password = "DynamicGetAppSettings" };

                            errorMessage = null;

                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 17, Percentage = total }, "Mes001", "Apps");

                            errorMessage = new LUser { Name = "Error", subtitle = "GetExisting_Actions" };
                            // Open actions are requested from 1900 and added in bulk.
                            string GetExisting_Actions = await client.GetStringAsync(App.WebServiceUrl + "GetExisting_Actions?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<LExisting_Actions> existingActions = JsonConvert.DeserializeObject<List<LExisting_Actions>>(GetExisting_Actions);

                            if (existingActions.Count() > 0)
                            {
                                errorMessage = null;
                                _localDb.AddExisting_Action(existingActions);

                            }

                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Initial Setup", Count = 18, Percentage = total }, "Mes001", "AuditEvent");

                            errorMessage = new LUser { Name = "Error", subtitle = "GetAuditEventList" };
                            // Audit events come last on this path and are stored only when the
                            // reply has rows.
                            string getEventResponse = await client.GetStringAsync(App.WebServiceUrl + "GetUserEvents?Username=" + UName + "&Password=" + tempPassword + "&EntegrationTime=" + new DateTime(1900, 01, 01).ToString("yyyy-MM-dd HH:mm:ss.fff"));

                            List<AuditEvent> eventResponse = JsonConvert.DeserializeObject<List<AuditEvent>>(getEventResponse);

                            if (eventResponse.Count > 0)
                            {
                                errorMessage = null;
                                _localDb.AddAuditEvents(eventResponse);

                            }

                            // The final message carries Count 0 and Percentage 100, unlike the
                            // incremental path's Count 100 of 100.
                            MessagingCenter.Send(new MessageModel() { Title = "Downloading", SubTitle = "Download Completed.", Count = 0, Percentage = 100 }, "Mes001", "SETUP COMPLETE");

                            // The user is read back by id. Unlike the incremental path, a missing
                            // user here leaves the sync record stored above in place.
                            return _localDb.CheckUser(userResponse.id);

                        }


                    }
                }
            }
            catch (Exception error)
            {


                // The catch returns the marker of the step that was running when the exception was
                // thrown: an LUser with Name "Error" and the step in subtitle. If the marker had
                // been cleared, the result holds the exception message followed by a fixed
                // location text. In both cases, database changes made before the failure stay.
                if (errorMessage != null)
                {

                    return errorMessage;
                }
                else
                {
                    return new LUser { Name = "Error", subtitle = error.Message + ": LoginPage/ServiceManager/GlobalExceptionCatch" };

                }

            }
        }
    }
}
