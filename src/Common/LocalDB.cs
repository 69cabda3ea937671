/*
 * Keeps the app's local SQLite store: one connection per instance, a table for each model class,
 * and insert, read, update and delete helpers for each table. A caller creates a LocalDB, calls
 * its helpers and disposes it, and Dispose closes the connection. Several queries read the static
 * NavParams values (AuditNpk, LocationLevel, Ltier01 to Ltier03), so those must be set before such
 * calls. Saved work forms a chain of rows: saved results point at a saved audit through nlink,
 * saved actions point at a result through nLink, and pre/post answers point at the audit.
 * DeleteOldAudits walks this chain from the bottom up. Survey questions for every level share one
 * merged table, told apart by SurveyLevel and linked to a parent row through NLINK.
 */
using QuaveVan.Model;
using QuaveVan.SQLite.ISQLite;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace QuaveVan.Common
{
    /// <summary>
    /// Each instance gets its own connection from the platform service. Code that holds two
    /// instances at once, as DeleteOldAudits does, is working on two separate connections, and each
    /// one must be disposed.
    /// </summary>
    public class LocalDB : IDisposable
    {
        /// <summary>
        /// Set once in the constructor and closed by Dispose. Every method goes through it, so no
        /// method may be called on an instance after it has been disposed.
        /// </summary>
        readonly SQLiteConnection Db;
        public LocalDB()
        {
            // DependencyService finds the platform's ISQLite implementation, and that supplies the
            // connection. The CreateTable calls follow at once, so every table exists before any
            // helper runs a query against it.
            Db = DependencyService.Get<ISQLite>().GetConnection();
            // These calls run each time an instance is built. sqlite-net's CreateTable creates a
            // table that is missing and adds any new mapped columns to one that exists, and it
            // keeps the rows already stored, so constructing an instance repeatedly is harmless.
            Db.CreateTable<LAppSetting>();
            Db.CreateTable<ServiceSetting>();
            Db.CreateTable<LUser>();
            Db.CreateTable<LAuditList>();
            Db.CreateTable<Syncronisation>();
            Db.CreateTable<LAPP_TIER01>();
            Db.CreateTable<LAPP_TIER02>();
            Db.CreateTable<LAPP_TIER03>();
            Db.CreateTable<LControlAnswer>();
            Db.CreateTable<LSURVEY_LEVEL2_ACTIONS>();
            Db.CreateTable<LSURVEY_LEVEL3_ACTIONS>();
            Db.CreateTable<LSURVEY_ACTION_TIMES>();
            Db.CreateTable<LSURVEY_ACTION_TYPES>();
            Db.CreateTable<LSURVEY_ACTION_TYPES_V2> ();
            Db.CreateTable<LSaved_Audit>();
            Db.CreateTable<LSaved_Result>();
            Db.CreateTable<LSaved_Actions>();
            Db.CreateTable<LSaved_PrePost>();
            Db.CreateTable<LSaved_Existing_Action>();
            Db.CreateTable<SSurvey_LevelMerged>();
            Db.CreateTable<LExisting_Actions>();
            Db.CreateTable<LCaptions>();
            Db.CreateTable<Lweb_audit_setup_question>();
            Db.CreateTable<Lweb_audit_setup_lookup>();
            Db.CreateTable<LHazardHunter>();
            Db.CreateTable<Modify>();
            Db.CreateTable<Lsurvey_tier_due_date>();
            Db.CreateTable<LAudits_Risk_Matrix>();
            Db.CreateTable<LAudits_Risk_Severity>();
            Db.CreateTable<LAudits_Risk_Likelihood>();
            Db.CreateTable<LResponsiblePerson>();
            Db.CreateTable<ELNEBEXAuditLocation>();
            Db.CreateTable<LAppSettings>();
            Db.CreateTable<AuditEvent>();
            Db.CreateTable<LApp_Breif>();
            Db.CreateTable<LApp_Audit>();
        }

        public void AddModify(Modify _modify)
        {
            Db.Insert(_modify);
        }

        /// <summary>
        /// Never returns null. When the table is empty it returns a new, unsaved Modify, so a
        /// caller cannot tell "no row" from "a row holding default values" by checking for null.
        /// </summary>
        public Modify GetModify()
        {
            Modify mod = Db.Table<Modify>().FirstOrDefault();
            if (mod != null)
            {
                return mod;
            }
            return new Modify();
        }

        /// <summary>
        /// Removes every Modify row. DeleteOldAudits calls this once for each saved result it
        /// deletes.
        /// </summary>
        public void DeleteAllModify()
        {
            Db.DeleteAll<Modify>();
        }

        /// <summary>
        /// Deletes up to five saved audits that have the given status and a send time more than
        /// _Days ago, together with their results, actions and pre/post answers. It returns "OK"
        /// when at least one audit was handled, "" when none qualified, and the exception message
        /// when a step fails. Example: with 12 qualifying audits, four calls return "OK", "OK",
        /// "OK" (removing 5, 5 and 2 audits) and then "", because no audit is left.
        /// </summary>
        public string DeleteOldAudits(string _Status, int _Days)
        {
            string resultString = "";
            try
            {
                // The candidate audits are read through this instance's connection. Every lookup
                // and delete inside the loop goes through dB instead, a second instance with its
                // own connection, which the using block closes even when an exception escapes.
                using (LocalDB dB = new LocalDB())
                {
                    // Take(5) caps the work done in one call. Callers that need to clear
                    // everything must keep calling until the result is no longer "OK".
                    var _LoadedSavedAudits = GetAllLSaved_Audits(_Status, _Days).Take(5).ToList();
                    if (_LoadedSavedAudits.Count()>0)
                    {
                        foreach (var item in _LoadedSavedAudits)
                        {
                            // Loads the whole LSaved_Result table again for each audit and keeps
                            // only the rows whose nlink equals the audit's npk. The filter runs in
                            // memory, not in SQL.
                            var LIsSaved_Result = dB.GetAllLSaved_Results().Where(p => p.nlink == item.npk).ToList();
                            if (LIsSaved_Result.Count > 0)
                            {
                                foreach (var itemToDeleteResult in LIsSaved_Result)
                                {
                                    dB.DeleteSpecificLSaved_Result(itemToDeleteResult);
                                    // This clears the entire Modify table, not only rows tied to
                                    // this result, and it repeats for each result deleted.
                                    dB.DeleteAllModify();
                                    // Actions are tied to a result, not to the audit: their nLink
                                    // holds the result's npk. Because of that they are collected
                                    // inside the result loop, while that result's npk is still at
                                    // hand.
                                    var LForActionsToDelete = dB.GetAllLSaved_Actions().Where(p => p.nLink == itemToDeleteResult.npk).ToList();
                                    if (LForActionsToDelete.Count > 0)
                                    {
                                        foreach (var itemToDeleteAction in LForActionsToDelete)
                                        {
                                            dB.DeleteSpecificLSaved_Action(itemToDeleteAction);
                                        }
                                    }
                                }
                            }
                            // Pre/post answers hang directly off the audit through nlink. They are
                            // gathered after all of its results have been handled.
                            var LPrePostQuestions = dB.GetAllLSaved_PrePosts().Where(p => p.nlink == item.npk).ToList();
                            if (LPrePostQuestions.Count > 0)
                            {
                                foreach (var itemToDeletePrePost in LPrePostQuestions)
                                {
                                    dB.DeleteSpecificLSaved_PrePost(itemToDeletePrePost);
                                }
                            }
                            // The audit row goes last, after the rows that point at it, so no
                            // child row is deleted while its parent is still missing.
                            dB.DeleteSpecificLSaved_Audit(item);
                        }
                        // This is set only when the batch had at least one audit. An empty batch
                        // leaves resultString as "".
                        resultString = "OK";
                    }
                }
            }
            catch (Exception ex)
            {
                // Nothing here runs in a transaction. Rows already deleted before the failure stay
                // deleted, and the caller only receives the message text.
                resultString = ex.Message.ToString();
            }
            return resultString;
        }

        /// <summary>
        /// Selects saved audits by exact Status in SQL, then keeps in memory only those whose
        /// SendDateTime is earlier than now minus _Days. DeleteOldAudits uses this overload; the
        /// one without parameters returns every row.
        /// </summary>
        public IEnumerable<LSaved_Audit> GetAllLSaved_Audits(string _Status, int _Days)
        {
            // Example: with _Days = 30 the cutoff is exactly 30 days before the current local
            // time. An audit sent 31 days ago qualifies, and one sent 29 days ago does not. With
            // _Days = 0 every audit sent before this moment qualifies.
            DateTime ExpiredDatetime = DateTime.Now.AddDays(-_Days);
            List<LSaved_Audit> lAudits = new List<LSaved_Audit>();
            List<LSaved_Audit> items = (from t in Db.Table<LSaved_Audit>()
                    where t.Status == _Status select t).ToList();
            if (items != null && items.Any())
            {
                foreach (var item in items)
                {
                    // .Value throws InvalidOperationException when a row with the matching status
                    // has no SendDateTime. The exception leaves this method, and DeleteOldAudits
                    // turns it into its returned message.
                    DateTime Sendtime = item.SendDateTime.Value;
                    // The comparison is strict, so an audit sent exactly at the cutoff instant is
                    // kept.
                    if (Sendtime<ExpiredDatetime)
                    {
                        lAudits.Add(item);
                    }
                }
            }
            return lAudits;
        }

        #region LUser
        /// <summary>
        /// Returns the first stored LUser, or null when the table is empty. UpdateUser also works
        /// on this first row, so code that stores more than one user only ever edits the first.
        /// </summary>
        public LUser GetUser()
        {
            LUser user = (from p in Db.Table<LUser>() select p).AsEnumerable().Select(p => p).FirstOrDefault();
            return user;
        }

        /// <summary>
        /// Matches the identifier column exactly and returns null when no row matches. No exception
        /// handling here, unlike CheckUser.
        /// </summary>
        public LUser GetUserByAzureID(string _AzureID)
        {
            return Db.Table<LUser>().Where(p => p.AzureId == _AzureID).FirstOrDefault();
        }

        /// <summary>
        /// Returns the row whose UserID matches, or null when none matches. A query failure returns
        /// an empty new LUser instead of throwing, so callers must handle both null and an empty
        /// object.
        /// </summary>
        public LUser CheckUser(int UserId)
        {
            try
            {
                return Db.Table<LUser>().Where((p) => p.UserID == UserId).FirstOrDefault();
            }
            catch
            {
                return new LUser();
            }
        }

        /// <summary>
        /// Both Name and Password must equal the stored values exactly in the query. No match gives
        /// null, and an exception gives an empty new LUser.
        /// </summary>
        public LUser CheckUserLocaly(string userName, string password)
        {
            try
            {
                return Db.Table<LUser>().Where(p => p.Name == userName && p.Password == password).FirstOrDefault();
            }
            catch (Exception)
            {
                return new LUser();
            }
        }

        /// <summary>
        /// Copies the identity, name, display-name and flag fields from luser onto the first stored
        /// user and saves it. Fields not listed here keep their stored values. With no stored user
        /// the method returns null and writes nothing.
        /// </summary>
        public LUser UpdateUser(LUser luser)
        {
            try
            {
                LUser user = Db.Table<LUser>().FirstOrDefault();
                if (user is LUser)
                {
                    user.UserID = luser.UserID;
                    // A null luser.Name makes Trim throw. The catch then returns an empty LUser,
                    // and no field is saved.
                    user.Name = luser.Name.Trim();                    
                    user.cDisplay_name = luser.cDisplay_name;
                    user.OldDisplay_name = luser.OldDisplay_name;
                    user.RememberMe = luser.RememberMe;
                    user.RemindMe = luser.RemindMe;
                    user.IsGuest = luser.IsGuest;
                    Db.Update(user);
                }
                // Returns the stored row after the update, not the argument, so the caller sees
                // the trimmed Name.
                return user;
            }
            catch (Exception)
            {
                return new LUser();
            }
        }

        /// <summary>
        /// sqlite-net deletes by primary-key value, so id must be the table's key. A key that
        /// matches no row deletes nothing.
        /// </summary>
        public void DeleteUser(int id)
        {
            Db.Delete<LUser>(id);
        }

        public void DeleteAllUsers()
        {
            Db.DeleteAll<LUser>();
        }

        public void AddUser(LUser user)
        {
            Db.Insert(user);
        }

        #endregion

        #region LAuditList
        /// <summary>
        /// runInTransaction makes the batch all-or-nothing: if any row fails, none of the list is
        /// kept.
        /// </summary>
        public void AddAudits(IEnumerable<LAuditList> lauditList)
        {
            Db.InsertAll(lauditList, runInTransaction:true);
        }

        public void AddNewAudit(LAuditList _saudit)
        {
            Db.Insert(_saudit);
        }

        public IEnumerable<LAuditList> GetAllAuditList()
        {
            return (from t in Db.Table<LAuditList>() select t).AsEnumerable().Select(t => t).ToList();
        }

        /// <summary>
        /// Builds the audit menu for tier level 1, 2 or 3. It keeps audits enabled for that tier
        /// and sets button titles, icons and colours from existing actions and in-progress saved
        /// audits. Any other level leaves both the list and TierNpk empty, so the result is an
        /// empty list. The display fields are changed on the returned objects only and are never
        /// written back.
        /// </summary>
        public IEnumerable<LAuditList> GetAuditListByTierLevel(int _TierLevel)
        {
            int TierNpk = 0;
            var listOfAudits = new List<LAuditList>();
            // The tier key comes from the shared NavParams. The caller must have chosen the
            // location at this level, or TierNpk will not match the rows in LExisting_Actions and
            // LSaved_Audit.
            switch (_TierLevel)
            {
                case 1:
                    TierNpk = NavParams.Ltier01;
                    listOfAudits= Db.Table<LAuditList>().Where(p => p.LTIER_L1ON==true).ToList();
                    break;
                case 2:
                    TierNpk = NavParams.Ltier02;
                    listOfAudits = Db.Table<LAuditList>().Where(p => p.LTIER_L2ON == true).ToList();
                    break;
                case 3:
                    TierNpk = NavParams.Ltier03;
                    listOfAudits = Db.Table<LAuditList>().Where(p => p.LTIER_L3ON == true).ToList();
                    break;
            }
            foreach (var AuditObj in listOfAudits)
            {
                // Defaults before any existing actions are checked: the button follows
                // IsExistingActionsOnlineMode, and the title is "Get Actions" when online and
                // "Existing Actions" when not.
                AuditObj.IsExistingActionBtnOn = AuditObj.IsExistingActionsOnlineMode == true ? true : false;
                AuditObj.ExistingActionBtnBgColor = "#FB8506"; //orange 
                AuditObj.IconForExistingAction = "\U0000f381"; //Backup
                AuditObj.ExistingActionBtnTitle = AuditObj.IsExistingActionsOnlineMode == true ? "Get Actions" : "Existing Actions";

                // Runs one query per audit against LExisting_Actions, matching tier level, tier
                // key and the audit's OriginNpk. Together with the saved-audit check below, that
                // is two queries for each listed audit.
                List<LExisting_Actions> listExisting = Db.Table<LExisting_Actions>().Where(p => p.Tier_Npk == TierNpk && p.Tier == _TierLevel && p.Audit_Npk == AuditObj.OriginNpk).ToList();
                if (listExisting!=null && listExisting.Count()>0)
                {
                    // When existing actions are found the button is switched on whatever the mode.
                    // An online audit with actions gets the title "Check Actions".
                    AuditObj.IsExistingActionBtnOn = true;
                    AuditObj.ExistingActionBtnTitle = AuditObj.IsExistingActionsOnlineMode == true ? "Check Actions" : "Existing Actions";
                    AuditObj.IconForExistingAction = AuditObj.IsExistingActionsOnlineMode == true ? "\U0000f381" : "\U0000f0e7";//Backup or bolt
                    
                    // Example: an audit with two existing actions, of types "S" and "X", gets a
                    // Green background, because at least one action is "S" or "I". With only type
                    // "X" actions it keeps the default background.
                    if (listExisting.Where(p=>p.cActionType=="S" || p.cActionType== "I").Count()>0)
                    {
                        AuditObj.ExistingActionBtnBgColor = "Green";
                    }
                }
                // If any one of the three appearance fields is blank, all four are reset together.
                // This avoids mixing a stored colour with a default icon.
                if (string.IsNullOrWhiteSpace(AuditObj.AppBgColor) || string.IsNullOrWhiteSpace(AuditObj.AppIconUrl) || string.IsNullOrWhiteSpace(AuditObj.AppTitleColor))
                {
                    AuditObj.AppBgColor = App.AppBarBackground;
                    AuditObj.AppIconUrl = "\U0000f04b";//AngleRightBold
                    AuditObj.AppTitleColor = "#333";
                    AuditObj.ActivityIconColor = "#FFFFFF";
                }
                // A saved audit with Status "I" for this tier and audit overrides the appearance.
                // It runs after the defaults above, so its Red background and icon win even when
                // the defaults were just applied.
                if (Db.Table<LSaved_Audit>().Where(p => p.Status == "I" &&
                        p.Tier_Level == _TierLevel && p.Tier_Npk == TierNpk && p.Audit_Npk== AuditObj.OriginNpk).ToList()
                        .Count() > 0)
                {
                    AuditObj.ActivityIcon = "Num001";
                    AuditObj.AppIconUrl = "\U0000f044";// "PencilAltBold";
                    AuditObj.ActivityIconShowHide = true;
                    AuditObj.AppBgColor = "Red";                    
                }
            }
            // Sorts by Name in memory. The changed display fields stay on these objects only.
            return listOfAudits.OrderBy(p => p.Name).ToList();
        }

        /// <summary>
        /// Looks up by OriginNpk, not by the local primary key, and returns null when nothing
        /// matches.
        /// </summary>
        public LAuditList GetSpecificAuditByNpk(int _auditNPK)
        {
            return Db.Table<LAuditList>().Where(t => t.OriginNpk == _auditNPK).FirstOrDefault();
        }

        /// <summary>
        /// Counts by loading every row into a list first, so the cost grows with the size of the
        /// table.
        /// </summary>
        public int GetCountOfAudits()
        {
            return (from p in Db.Table<LAuditList>() select p).AsEnumerable().Select(p => p).ToList().Count;
        }

        public void UpdateAllAudits(List<LAuditList> laudits)
        {
            // The true argument is sqlite-net's runInTransaction, so all rows are updated together
            // or none are.
            Db.UpdateAll(laudits,true);
        }

        public void UpdateSpecificAudit(LAuditList _laudit)
        {
            Db.Update(_laudit);
        }

        public void DeleteAllAuditList()
        {
            Db.DeleteAll<LAuditList>();
        }

        #endregion

        #region LSaved_Audit

        /// <summary>
        /// Inserts the row and returns the npk of the row the table query yields last, which
        /// callers take as the new audit's key. That key is what saved results and pre/post answers
        /// store in their nlink.
        /// </summary>
        public int AddLSaved_Audits(LSaved_Audit _LSaved_Audit)
        {
            Db.Insert(_LSaved_Audit);
            return Db.Table<LSaved_Audit>().LastOrDefault().npk;
        }

        public IEnumerable<LSaved_Audit> GetAllLSaved_Audits()
        {
            return (from t in Db.Table<LSaved_Audit>() select t).AsEnumerable().Select(t => t).ToList();
        }

        public void UpdateSavedAudit(LSaved_Audit laudits)
        {
            Db.Update(laudits);
        }

        public LSaved_Audit GetSpecificSavedAuditByNpk(int _AuditNpk)
        {
            // Matches Audit_Npk, not npk. When an audit has been saved more than once, this
            // returns the match that comes last, not the first.
            return Db.Table<LSaved_Audit>().Where(t => t.Audit_Npk == _AuditNpk).LastOrDefault();
        }

        public void DeleteAllLSaved_Audits()
        {
            Db.DeleteAll<LSaved_Audit>();
        }

        /// <summary>
        /// Delete(object) removes the row by its primary key. Its results, actions and pre/post
        /// answers are not touched; DeleteOldAudits removes those before calling this.
        /// </summary>
        public void DeleteSpecificLSaved_Audit(LSaved_Audit _LSaved_Audit)
        {
            Db.Delete(_LSaved_Audit);
            var id = Db.Table<LSaved_Audit>().ToList();//for Check if data deleted
        }

        #endregion

        #region SSurvey_LevelMerged

        /// <summary>
        /// Questions for all three survey levels share this one table. SurveyLevel tells them
        /// apart, and NLINK points at the parent row's OriginNPK.
        /// </summary>
        public void AddSurvey_Levels(IEnumerable<SSurvey_LevelMerged> lsurvey_Levelslist)
        {
            Db.InsertAll(lsurvey_Levelslist, runInTransaction:true);
        }

        public void AddSurvey_Level(SSurvey_LevelMerged _slMerged)
        {
            Db.Insert(_slMerged);
        }

        public IEnumerable<SSurvey_LevelMerged> GetAllSurvey_Levels()
        {
            return (from t in Db.Table<SSurvey_LevelMerged>() select t).AsEnumerable().Select(t => t).ToList();
        }

        /// <summary>
        /// Returns the answered questions of one audit that count toward the score. A row must have
        /// a non-empty CAnswer, and a NULL answer also fails the SQL comparison. Both NTYPE cases
        /// already have SurveyLevel above 1, so in effect every answered row above level 1 is
        /// returned. Example: a level-2 row with NTYPE 5 and an answer is included, and a level-1
        /// row is never included.
        /// </summary>
        public IEnumerable<SSurvey_LevelMerged> GetAnsweredQuestionsForScore(int _AuditID)
        {
            return Db.Table<SSurvey_LevelMerged>().Where(t => t.AuditNpk == _AuditID && t.CAnswer != "" && (t.SurveyLevel > 1 || ((t.NTYPE== 7 && t.SurveyLevel == 3) || (t.NTYPE==8 && t.SurveyLevel == 2)))).ToList();
        }

        public IEnumerable<SSurvey_LevelMerged> GetAllSurvey_LevelsByAuditNpk(int _AuditNpk)
        {
            // The database filters, but the sort by Index happens in memory on the loaded list.
            // The OrderBy is lazy, so the list is sorted again each time the result is enumerated.
            return Db.Table<SSurvey_LevelMerged>().Where(t => t.AuditNpk == _AuditNpk).ToList().OrderBy(p=>p.Index);
        }

        public void UpdateSurvey_Levels(List<SSurvey_LevelMerged> lSurveyLevelslist)
        {
            // All rows of the list are updated in one transaction.
            Db.UpdateAll(lSurveyLevelslist,true);
        }
        public void UpdateSurvey_Levels(SSurvey_LevelMerged lSurveyLevelslist)
        {
            Db.Update(lSurveyLevelslist);
        }

        public void DeleteAllSurvey_Levels()
        {
            Db.DeleteAll<SSurvey_LevelMerged>();
        }
        #endregion

        #region SSurvey_LevelMerged SurveyLevel1
        
        public void AddSurvey_Level1(IEnumerable<SSurvey_LevelMerged> lsurvey_Level1list)
        {
            Db.InsertAll(lsurvey_Level1list,runInTransaction:true);
        }

        public IEnumerable<SSurvey_LevelMerged> GetAllSurvey_Level1(int _auditNPK)
        {
            // Returns the top-level questions of one audit, the rows with SurveyLevel 1.
            return (from p in Db.Table<SSurvey_LevelMerged>().Where( p=>p.AuditNpk== _auditNPK && p.SurveyLevel==1) select p).AsEnumerable().Select(p => p).ToList();
        }

        public SSurvey_LevelMerged GetSurvey_Level1ByOriginNPK(int _originNPK)
        {
            // The audit comes from NavParams.AuditNpk, not from a parameter, so the caller must
            // have set the current audit first. GetSL1ByOriginNPK is the variant that does not
            // filter by audit.
            return Db.Table<SSurvey_LevelMerged>().Where(p => p.AuditNpk == NavParams.AuditNpk && p.OriginNPK == _originNPK && p.SurveyLevel==1).FirstOrDefault();
        }

        public SSurvey_LevelMerged GetSL1ByOriginNPK(int _originNPK)
        {
            // Searches every audit, so when the same OriginNPK is used in several audits it
            // returns whichever level-1 match comes first.
            return Db.Table<SSurvey_LevelMerged>().Where(p => p.OriginNPK == _originNPK && p.SurveyLevel == 1).FirstOrDefault();
        }

        public void UpdateSurvey_Level1(List<SSurvey_LevelMerged> lSurveyLevel1list)
        {
            // Uses sqlite-net's default for UpdateAll, which runs the updates in a transaction.
            Db.UpdateAll(lSurveyLevel1list);
        }
        public void UpdateSurvey_Level1(SSurvey_LevelMerged lSurveyLevel1list)
        {
            Db.Update(lSurveyLevel1list);
        }

        /// <summary>
        /// Any exception from the delete is swallowed, so callers get no signal that it failed.
        /// </summary>
        public void DeleteAllSurvey_Level1()
        {
            try
            {
                Db.DeleteAll<LSurvey_Level1>();
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region SSurvey_LevelMerged SurveyLevel2

        public void AddSurvey_Level2(IEnumerable<SSurvey_LevelMerged> lsurvey_Level2list)
        {
            Db.InsertAll(lsurvey_Level2list, runInTransaction:true);
        }

        public IEnumerable<SSurvey_LevelMerged> GetAllSurvey_Level2ByNpk(int _AuditNpk, int _SL1OriginNpk)
        {
            // Returns the level-2 children of a level-1 question: level-2 rows in the audit whose
            // NLINK equals the parent's OriginNPK.
            return (from t in Db.Table<SSurvey_LevelMerged>().Where(t => t.SurveyLevel == 2 && t.AuditNpk == _AuditNpk && t.NLINK == _SL1OriginNpk) select t).ToList().Select(t => t).ToList();
        }

        public SSurvey_LevelMerged GetSL2ByOriginNPK(int _originNPK)
        {
            return Db.Table<SSurvey_LevelMerged>().Where(p => p.OriginNPK == _originNPK && p.SurveyLevel == 2).FirstOrDefault();
        }

        public SSurvey_LevelMerged GetSurvey_Level2ByOriginNPK(int _originNPK)
        {
            // Like the level-1 version, this reads the audit from NavParams.AuditNpk. It returns
            // null when the current audit has no such level-2 row.
            return Db.Table<SSurvey_LevelMerged>().Where(p => p.AuditNpk == NavParams.AuditNpk && p.OriginNPK == _originNPK && p.SurveyLevel==2).FirstOrDefault();
        }

        public void UpdateSurvey_Level2(SSurvey_LevelMerged lSurveyLevel2list)
        {
            Db.Update(lSurveyLevel2list);
        }

        public IEnumerable<SSurvey_LevelMerged> GetListOfSL2ByOriginNpk(int _auditNpk, int _originNpk)
        {
            // Matches OriginNPK rather than NLINK, so it returns the level-2 rows that share one
            // origin key within an audit. That can be more than one row.
            return (from t in Db.Table<SSurvey_LevelMerged>().Where(t => t.SurveyLevel == 2 && t.AuditNpk == _auditNpk && t.OriginNPK == _originNpk) select t).ToList().Select(t => t).ToList();
        }

        /// <summary>
        /// Clears the whole merged table, so the rows of every survey level go, not only level 2.
        /// </summary>
        public void DeleteAllSurvey_Level2()
        {
            Db.DeleteAll<SSurvey_LevelMerged>();
        }
        #endregion

        #region SSurvey_LevelMerged SurveyLevel3

        public void AddSurvey_Level3(IEnumerable<SSurvey_LevelMerged> lsurvey_Level3list)
        {
            Db.InsertAll(lsurvey_Level3list, runInTransaction:true);
        }

        public IEnumerable<SSurvey_LevelMerged> GetListOf_SL3ByOriginNPK(int _originNPK)
        {
            // Returns level-3 rows whose NLINK equals the given key, limited to the current audit
            // in NavParams.AuditNpk.
            return Db.Table<SSurvey_LevelMerged>().Where(t => t.SurveyLevel == 3 && t.NLINK== _originNPK && t.AuditNpk == NavParams.AuditNpk).ToList();
        }

        public IEnumerable<SSurvey_LevelMerged> GetListOfSL3ByOriginNpk(int _auditNpk, int _originNpk)
        {
            return (from t in Db.Table<SSurvey_LevelMerged>().Where(t => t.SurveyLevel == 3 && t.AuditNpk == _auditNpk && t.OriginNPK == _originNpk) select t).ToList().Select(t => t).ToList();
        }

        public SSurvey_LevelMerged GetSL3ByOriginNPK(int _originNPK)
        {
            return Db.Table<SSurvey_LevelMerged>().Where(t => t.OriginNPK == _originNPK && t.AuditNpk == NavParams.AuditNpk && t.SurveyLevel == 3).FirstOrDefault();
        }

        /// <summary>
        /// Has no audit filter, so it finds a level-3 row with this OriginNPK in any audit. Judging
        /// by its name, it is used to choose between an update and an insert.
        /// </summary>
        public SSurvey_LevelMerged GetSL3ByOriginNPKForUpdateOrInsert(int _originNPK)
        {
            return Db.Table<SSurvey_LevelMerged>().Where(p => p.OriginNPK == _originNPK && p.SurveyLevel == 3).FirstOrDefault();
        }

        public void UpdateSurvey_Level3(SSurvey_LevelMerged lSurveyLevel3list)
        {
            Db.Update(lSurveyLevel3list);
        }

        /// <summary>
        /// Also clears the whole merged table, including level-1 and level-2 rows.
        /// </summary>
        public void DeleteAllSurvey_Level3()
        {
            Db.DeleteAll<SSurvey_LevelMerged>();
        }
        #endregion

        #region Service Setting table

        public void AddServiceSetting(ServiceSetting _ServiceSetting)
        {
            Db.Insert(_ServiceSetting);
        }

        /// <summary>
        /// Returns the first setting whose Address is not empty. A NULL Address fails that
        /// comparison as well. Never returns null: no match, or an exception, gives a new empty
        /// ServiceSetting.
        /// </summary>
        public ServiceSetting GetServiceAdress()
        {
            try
            {
                ServiceSetting setting = Db.Table<ServiceSetting>().Where(p => p.Address != "").FirstOrDefault();
                if (setting != null)
                {
                    return setting;
                }
                return new ServiceSetting();
            }
            catch (Exception)
            {
                return new ServiceSetting();
            }
        }

        /// <summary>
        /// Changes only the first ServiceSetting row. When the table is empty nothing is inserted,
        /// and any exception, including one from a null argument, is swallowed.
        /// </summary>
        public void UpdateServiceSetting(ServiceSetting _ServiceSetting)
        {
            try
            {
                ServiceSetting setting = Db.Table<ServiceSetting>().FirstOrDefault();
                if (setting != null)
                {
                    // Blank or whitespace values are saved as "". A cleared Address then makes
                    // GetServiceAdress skip this row.
                    setting.Name = !string.IsNullOrWhiteSpace(_ServiceSetting.Name) ? _ServiceSetting.Name : "";
                    setting.Address = !string.IsNullOrWhiteSpace(_ServiceSetting.Address) ? _ServiceSetting.Address : "";
                    Db.Update(setting);
                }
            }
            catch (Exception)
            {
            }
        }

        public void DeleteAllServiceSettings()
        {
            try
            {
                Db.DeleteAll<ServiceSetting>();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Syncronisation

        public void AddSyncTime(Syncronisation Sync)
        {
            Db.Insert(Sync);
        }

        /// <summary>
        /// Changes the first Syncronisation row and has no guard: with an empty table, syncTime is
        /// null and the assignment below throws NullReferenceException. AddSyncTime must have run
        /// once before.
        /// </summary>
        public void UpdateSyncTime(Syncronisation Sync)
        {
            Syncronisation syncTime = Db.Table<Syncronisation>().FirstOrDefault();
            // The stored time is always the local time of this call. Sync.SyncTime is ignored;
            // only the name and password fields are copied from the argument.
            syncTime.SyncTime = DateTime.Now;
            syncTime.UserName = Sync.UserName;
            syncTime.Password = Sync.Password;
            Db.Update(syncTime);
        }

        /// <summary>
        /// Returns null when no sync has been recorded.
        /// </summary>
        public Syncronisation GetSycronDetail()
        {
            return Db.Table<Syncronisation>().FirstOrDefault();
        }

        public void DeleteAllSyncronisation()
        {
            Db.DeleteAll<Syncronisation>();
        }

        #endregion

        #region LHazardHunter
        public void AddHazardHunter(LHazardHunter _hazardhunter)
        {
            Db.Insert(_hazardhunter);
        }

        public IEnumerable<LHazardHunter> GetAllHazardHunter()
        {
            return (from t in Db.Table<LHazardHunter>() select t).AsEnumerable().Select(t => t).ToList();
        }

        public void UpdateHazardHunter(LHazardHunter _hazardHunter)
        {
            Db.Update(_hazardHunter);
        }

        public void DeleteAllHazardHunter()
        {
            Db.DeleteAll<LHazardHunter>();
        }

        public void DeleteSpecificSaved_HazardHunter(LHazardHunter _lHazardHunter)
        {
            Db.Delete(_lHazardHunter);
        }

        #endregion

        /// <summary>
        /// Closes the connection. Any later call on this instance uses a closed connection, so use
        /// an instance inside a using block, as DeleteOldAudits does.
        /// </summary>
        public void Dispose()
        {
            Db.Close();
        }

        #region AuditDetail

        /// <summary>
        /// LSaved_Result
        /// </summary>

        public int AddLSaved_Results(LSaved_Result _LSaved_Result)
        {
            // Returns the npk of the row the table query yields last, taken as the new result's
            // key. Saved actions store this value in their nLink.
            Db.Insert(_LSaved_Result);
            return Db.Table<LSaved_Result>().LastOrDefault().npk;
        }

        public IEnumerable<LSaved_Result> GetAllLSaved_Results()
        {
            return (from t in Db.Table<LSaved_Result>() select t).AsEnumerable().Select(t => t).ToList();
        }

        /// <summary>
        /// nlink holds the saved audit's key and sl1_npk the level-1 question. Returns the first
        /// matching result, or null.
        /// </summary>
        public LSaved_Result GetSpecificSaved_Result(int _AuditNpk, int _SL1OriginNpk)
        {
            return Db.Table<LSaved_Result>().Where(t => t.nlink == _AuditNpk && t.sl1_npk == _SL1OriginNpk).FirstOrDefault();
        }

        /// <summary>
        /// Writes every stored result to the console, then returns only the results for this audit
        /// and level-1 question. The logging loop reads the whole table on each call, whatever the
        /// filter.
        /// </summary>
        public List<LSaved_Result> GetListOfSaved_ResultBySL1OriginNpk(int _AuditNpk, int _SL1OriginNpk)
        {
            var savedResults = (from t in Db.Table<LSaved_Result>() select t).AsEnumerable().Select(t => t).ToList();
            foreach (LSaved_Result item in savedResults)
            {
                System.Console.WriteLine($"\n\n saved Result = AuditNpk:{item.nlink}, npk:{item.npk}," +
                    $"sl1_npk:{item.sl1_npk}, sl2_npk:{item.sl2_npk}, sl3_npk:{item.sl3_npk}, nscore:{item.nscore}, nmaxscore:{item.nmaxscore}");
            }
            return Db.Table<LSaved_Result>().Where(t => t.nlink == _AuditNpk && t.sl1_npk == _SL1OriginNpk).ToList();
        }

        public void UpdateSavedResult(LSaved_Result lSavedResult)
        {
            Db.Update(lSavedResult);
        }

        public void DeleteAllLSaved_Results()
        {
            Db.DeleteAll<LSaved_Result>();
        }
        public void DeleteSpecificLSaved_Result(LSaved_Result _LSaved_Result)
        {
            // Deletes by the result's npk. Its saved actions stay in place unless the caller
            // removes them, as DeleteOldAudits does.
            Db.Delete<LSaved_Result>(_LSaved_Result.npk);
        }

        /// <summary>
        /// LSaved_Actions
        /// </summary>

        public void AddLSaved_Action(LSaved_Actions _LSaved_Actions)
        {
            Db.Insert(_LSaved_Actions);
        }
        public void UpdateSaved_Action(LSaved_Actions _LSaved_Actions)
        {
            Db.Update(_LSaved_Actions);
        }
        public IEnumerable<LSaved_Actions> GetAllLSaved_Actions()
        {
            return (from t in Db.Table<LSaved_Actions>() select t).AsEnumerable().Select(t => t).ToList();
        }

        public void DeleteAllLSaved_Actions()
        {
            Db.DeleteAll<LSaved_Actions>();
        }

        public void DeleteSpecificLSaved_Action(LSaved_Actions _LSaved_Action)
        {
            Db.Delete(_LSaved_Action);
        }

        /// <summary>
        /// LSaved_PrePost
        /// </summary>

        public int AddLSaved_PrePosts(LSaved_PrePost _LSaved_PrePost)
        {
            // Returns the npk of the row the table query yields last, taken as the new pre/post
            // answer's key.
            Db.Insert(_LSaved_PrePost);
            return Db.Table<LSaved_PrePost>().LastOrDefault().npk;
        }

        public IEnumerable<LSaved_PrePost> GetAllLSaved_PrePosts()
        {
            return (from t in Db.Table<LSaved_PrePost>() select t).AsEnumerable().Select(t => t).ToList();
        }

        public void UpdateSavedPrePostQuestion(LSaved_PrePost _sPrePostQuestion)
        {
            Db.Update(_sPrePostQuestion);
        }

        public void DeleteAllSaved_PrePosts()
        {
            Db.DeleteAll<LSaved_PrePost>();
        }

        public void DeleteSpecificLSaved_PrePost(LSaved_PrePost _LSaved_PrePost)
        {
            Db.Delete(_LSaved_PrePost);
        }
        #endregion 

        #region Existing Action-[Start of Existing_Actions CRUD ]

        public void AddExisting_Action(IEnumerable<LExisting_Actions> _LExisting_Action)
        {
            // The batch is inserted in one transaction, so a failing row leaves none of the list
            // stored.
            Db.InsertAll(_LExisting_Action, runInTransaction:true);
        }
        public void AddOneExisting_Action(LExisting_Actions _lExisting_Action)
        {
            Db.Insert(_lExisting_Action);
        }
        public IEnumerable<LExisting_Actions> GetAllExisting_Actions()
        {
            return (from t in Db.Table<LExisting_Actions>() select t).AsEnumerable().Select(t => t).ToList();
        }

        /// <summary>
        /// Loads existing actions for one tier level, tier key and audit, and fills each one's
        /// display fields. It sets the due-date and reference flags, the type colour and arrow, and
        /// the titles of the linked survey questions. The changes stay on the returned objects and
        /// are not saved. A level-1, level-2 or level-3 link adds one more query for each action
        /// that has it.
        /// </summary>
        public IEnumerable<LExisting_Actions> GetExistingActionsByTierAndAuditNpk(int _TierLvl, int _TierNpk, int _AuditNpk)
        {
            List<LExisting_Actions> lExisting = Db.Table<LExisting_Actions>().Where(p => p.Tier == _TierLvl && p.Tier_Npk == _TierNpk && p.Audit_Npk == _AuditNpk).ToList();
            if (lExisting.Count()>0)
            {
                foreach (LExisting_Actions EActionItem in lExisting)
                {
                    // 1 January 1900 is the value that marks "no due date". Any other date
                    // switches IsDueByOn on. The flag is only ever set to true here, never back to
                    // false.
                    DateTime emptyDate = new DateTime(1900, 1, 1);
                    #region Due by Date Control
                    if (EActionItem.DACTION_BY != emptyDate)
                    {
                        EActionItem.IsDueByOn = true;
                    }
                    #endregion
                    #region Imported ActionRef Control                   
                    EActionItem.IsActionRefForTablet = false;
                    EActionItem.IsActionRefForMobile = false;
                    EActionItem.IsActionRefOn = true;
                    EActionItem.IconForSL1 = "\U0000f111";
                    EActionItem.IconForSL2 = "\U0000f111";
                    EActionItem.IconForSL3 = "\U0000f111";
                    // App.DeviceType true selects the mobile layout for the reference and false
                    // selects the tablet layout, so exactly one of the two flags ends up true.
                    EActionItem.IsActionRefForMobile = App.DeviceType == true ? true : false;
                    EActionItem.IsActionRefForTablet = App.DeviceType == true ? false : true;
                    // A blank ActionRef hides the reference even though IsActionRefOn was set to
                    // true just above.
                    if (string.IsNullOrWhiteSpace(EActionItem.ActionRef))
                    {
                        EActionItem.IsActionRefOn = false;
                    }
                    #endregion
                    // Types "S" and "I" both get the check icon, Green for "S" and Red for "I".
                    // Every other type, including null, gets the app bar colour and the arrow.
                    // GetAuditListByTierLevel uses the same two codes to turn an audit's button
                    // Green.
                    switch (EActionItem.cActionType)
                    {
                        case "S":
                            EActionItem.IconColor = "Green";
                            EActionItem.IconForArrow = "\U0000f00c";//check
                            break;
                        case "I":
                            EActionItem.IconColor = "Red";
                            EActionItem.IconForArrow = "\U0000f00c";//check
                            break;
                        default:
                            EActionItem.IconColor = App.AppBarBackground;
                            EActionItem.IconForArrow = "\U0000F054";//ArrowRight Icon
                            break;
                    }
                    #region For Sublevels Conrol
                    // A level key of 0 or less means no link. Example: NLevel1 = 12 and NLevel2 =
                    // 0 look up only the level-1 title, and the level-2 icon flag is left as
                    // loaded.
                    if (EActionItem.NLevel1 > 0)
                    {
                        EActionItem.IsSL1IconOn = true;
                        // The title lookup matches OriginNPK and level but not the audit, so the
                        // first question with that key in any audit supplies CDESC. With no match
                        // the title is null.
                        EActionItem.SL1Title = Db.Table<SSurvey_LevelMerged>().Where(p => p.OriginNPK == EActionItem.NLevel1 && p.SurveyLevel == 1).Select(p => p.CDESC).FirstOrDefault();
                    }
                    if (EActionItem.NLevel2 > 0)
                    {
                        EActionItem.IsSL2IconOn = true;
                        EActionItem.SL2Title = Db.Table<SSurvey_LevelMerged>().Where(p => p.OriginNPK == EActionItem.NLevel2 && p.SurveyLevel == 2).Select(p => p.CDESC).FirstOrDefault();
                    }
                    if (EActionItem.NLevel3 > 0)
                    {
                        EActionItem.IsSL3IconOn = true;
                        EActionItem.SL3Title = Db.Table<SSurvey_LevelMerged>().Where(p => p.OriginNPK == EActionItem.NLevel3 && p.SurveyLevel == 3).Select(p => p.CDESC).FirstOrDefault();
                    }
                    #endregion
                }
            }
            // Returns the same objects that were changed above. Saving them is up to the caller,
            // through UpdateSpecificExisting_Action or UpdateAllExisting_Actions.
            return lExisting.ToList();
        }

        public LExisting_Actions GetSpecificExisting_ActionByNpk(int _act_Npk)
        {
            // Looks up by Act_Npk, not by the local key, and returns null when nothing matches.
            return Db.Table<LExisting_Actions>().Where(t => t.Act_Npk == _act_Npk).FirstOrDefault();
        }

        public void UpdateAllExisting_Actions(List<LExisting_Actions> lExisting_Actions)
        {
            // Each row is updated on its own with no transaction, so a failure partway leaves the
            // earlier updates in place.
            foreach (var item in lExisting_Actions)
            {
                Db.Update(item);
            }
        }

        public void UpdateSpecificExisting_Action(LExisting_Actions _lExisting_Action)
        {
            Db.Update(_lExisting_Action);
        }

        public void DeleteAllExisting_Actions()
        {
            Db.DeleteAll<LExisting_Actions>();
        }

        public void DeleteSpecific_LExisting_Action(LExisting_Actions _LExisting_Action)
        {
            Db.Delete(_LExisting_Action);
        }
        #endregion [End of Existing_Actions CRUD ]
        #region [Start of Web_Audit_Setup_PrePost_Lookup CRUD]
        public void AddPrePostLookup(IEnumerable<Lweb_audit_setup_lookup> lPrePostLookup)
        {
            Db.InsertAll(lPrePostLookup, runInTransaction:true);
        }

        public void AddPrePostLookup(Lweb_audit_setup_lookup _lPrePostLookup)
        {
            Db.Insert(_lPrePostLookup);
        }

        public IEnumerable<Lweb_audit_setup_lookup> GetAllPrePostLookup()
        {
            // Both branches give a list that holds all rows, an empty list when there are none.
            // Callers never get null.
            var lPrePostLookup = (from t in Db.Table<Lweb_audit_setup_lookup>() select t).AsEnumerable().Select(t => t).ToList();
            if (lPrePostLookup.Count()>0)
            {
                return lPrePostLookup;
            }
            return new List<Lweb_audit_setup_lookup>();
        }

        public void UpdateAllPrePostLookups(List<Lweb_audit_setup_lookup> lPrePostLookups)
        {
            foreach (var item in lPrePostLookups)
            {
                Db.Update(item);
            }
        }

        public void UpdatePrePostLookup(Lweb_audit_setup_lookup _lPrePostLookup)
        {
            Db.Update(_lPrePostLookup);
        }

        public void DeleteAllPrePostLookup()
        {
            Db.DeleteAll<Lweb_audit_setup_lookup>();
        }
        #endregion [End of Web_Audit_Setup_PrePost_Lookup CRUD]
        #region [Start of AuditEvent CRUD]
        public void AddAuditEvents(IEnumerable<AuditEvent> _AuditEventList)
        {
            // The batch is inserted in one transaction.
            Db.InsertAll(_AuditEventList, runInTransaction:true);
            var list = (from t in Db.Table<AuditEvent>() select t).AsEnumerable().Select(t => t).ToList();
        }

        public void AddNewAuditEvent(AuditEvent _AuditEvent)
        {
            Db.Insert(_AuditEvent);
        }

        public IEnumerable<AuditEvent> GetAllAuditEvent()
        {
            return (from t in Db.Table<AuditEvent>() select t).AsEnumerable().Select(t => t).ToList();
        }

        public AuditEvent GetSpecificAuditEventByNpk(int _AuditEventID)
        {
            // Matches EventID and returns null when no event has it.
            return Db.Table<AuditEvent>().Where(t => t.EventID == _AuditEventID).FirstOrDefault();
        }

        public int GetCountOfAuditEvents()
        {
            // Loads every row to count them.
            return (from p in Db.Table<AuditEvent>() select p).AsEnumerable().Select(p => p).ToList().Count;
        }

        public void UpdateSpecificAuditEvent(AuditEvent _AuditEvent)
        {
            Db.Update(_AuditEvent);
        }

        public void DeleteAllAuditEventList()
        {
            Db.DeleteAll<AuditEvent>();
        }

        public void DeleteSpecificAuditEvent(AuditEvent _AuditEvent)
        {
            // EventID is passed as the primary-key value to delete, so it has to be the AuditEvent
            // table's key.
            Db.Delete<AuditEvent>(_AuditEvent.EventID);
        }
        #endregion

        #region Application setting
        /// <summary>
        /// Keeps LAppSettings to a single row: all rows are deleted, then this one is inserted.
        /// Exceptions do not propagate; they are written through FileHelper with this method's name
        /// as the first argument.
        /// </summary>
        public void AddAppSettings(LAppSettings _appSetting)
        {
            try
            {                
                // The delete and the insert are not in a transaction. If the insert throws, the
                // table stays empty and GetAppSettings returns null until a later add succeeds.
                DeleteAllAppSetting();
                Db.Insert(_appSetting);
                LAppSettings asf = (from p in Db.Table<LAppSettings>() select p).AsEnumerable().Select(p => p).FirstOrDefault();
            }
            catch (Exception ex)
            {
                using (var fHelper = new FileHelper())
                {
                    fHelper.WriteText("AddAppSettings(LAppSettings)", ex.Message);
                }
            }
        }
        public LAppSettings GetAppSettings()
        {
            // Returns the single settings row that AddAppSettings keeps, or null when it has not
            // run yet.
            return (from p in Db.Table<LAppSettings>() select p).AsEnumerable().Select(p => p).FirstOrDefault();
        }
        public void UpdateAppSetting(LAppSettings _appSetting)
        {
            Db.Update(_appSetting);
        }
        public void DeleteAllAppSetting()
        {
            Db.DeleteAll<LAppSettings>();
        }
        #endregion
        
        public void UpdateSpecificLookup(Lweb_audit_setup_lookup _lookup)
        {
            try
            {
                Db.Update(_lookup);
            }
            catch (Exception ex)
            {
                // The loading dialog is hidden before the error is logged, so a failed update does
                // not leave the spinner on screen. The exception does not reach the caller.
                DialogHelper.HideLoading();
                using (var fHelper = new FileHelper())
                {
                    fHelper.WriteText(ex.Message, "LocalDB()/UpdateSpecificLookup");
                }
            }            
        }
        #region Application setting
        public void AddAppSetting(List<LAppSetting> _resxList)
        {
            // An empty list is skipped. A null list throws at Count, before any insert.
            if (_resxList.Count > 0)
            {
                Db.InsertAll(_resxList,runInTransaction:true);
            }
        }

        public LAppSetting GetAppSetting()
        {
            return (from p in Db.Table<LAppSetting>() select p).AsEnumerable().Select(p => p).FirstOrDefault();
        }

        public void UpdateAppSetting(LAppSetting _appSetting)
        {
            try
            {
                Db.Update(_appSetting);
            }
            catch (Exception)
            {
            }
        }

        public List<LAppSetting> GetResxList()
        {
            // ToList always returns a list, so the null branch below does not change what callers
            // receive: an empty table still yields an empty list.
            List<LAppSetting> _resxList = Db.Table<LAppSetting>().ToList();
            if (_resxList != null)
            {
                return _resxList;
            }
            return new List<LAppSetting>();
        }

        /// <summary>
        /// Finds the resource row with the same Ref, copies Content and Description onto it, stamps
        /// SyncTime with the local now and saves it. Returns the stored row, null when no Ref
        /// matches, or a new empty LAppSetting when an exception occurs.
        /// </summary>
        public LAppSetting UpdateSpecificResx(LAppSetting _ref)
        {
            try
            {
                LAppSetting setting = Db.Table<LAppSetting>().Where(p => p.Ref == _ref.Ref).FirstOrDefault();
                if (setting != null)
                {
                    setting.Ref = _ref.Ref;
                    setting.Content = _ref.Content;
                    setting.Description = _ref.Description;
                    setting.SyncTime = DateTime.Now;
                    Db.Update(setting);
                }
                // A Ref that matches no row returns null, and nothing is inserted.
                return setting;
            }
            catch (Exception)
            {
                return new LAppSetting();
            }
        }

        public void DeleteAllResxList()
        {
            Db.DeleteAll<LAppSetting>();
        }

        #endregion
        #region LCaption
        public void AddLocationsCaption(LCaptions _lCaptions)
        {
            Db.Insert(_lCaptions);
        }

        /// <summary>
        /// Returns the caption of tier level 1, 2 or 3 from the first LCaptions row, falling back
        /// to "Tier 1", "Tier 2" or "Tier 3" when the caption is blank or there is no row. Example:
        /// level 2 with Location2Caption "Site" returns "Site", and with a blank caption returns
        /// "Tier 2".
        /// </summary>
        public string GetLocationCaptions(int LocationLevel)
        {
            var LocationsCaption = "";
            switch (LocationLevel)
            {
                case 1:
                    if (Db.Table<LCaptions>().FirstOrDefault() != null)
                    {
                        LocationsCaption = Db.Table<LCaptions>().FirstOrDefault().Location1Caption;
                    }
                    LocationsCaption = !string.IsNullOrWhiteSpace(LocationsCaption) ? LocationsCaption : "Tier 1";
                    break;
                case 2:
                    if (Db.Table<LCaptions>().FirstOrDefault() != null)
                    {
                        LocationsCaption = Db.Table<LCaptions>().FirstOrDefault().Location2Caption;
                    }
                    LocationsCaption = !string.IsNullOrWhiteSpace(LocationsCaption) ? LocationsCaption : "Tier 2";
                    break;
                case 3:
                    if (Db.Table<LCaptions>().FirstOrDefault() != null)
                    {
                        LocationsCaption = Db.Table<LCaptions>().FirstOrDefault().Location3Caption;
                    }
                    LocationsCaption = !string.IsNullOrWhiteSpace(LocationsCaption) ? LocationsCaption : "Tier 3";
                    break;
                // A level outside 1 to 3 gets no fallback and returns "".
                default:
                    break;
            }
            return LocationsCaption;
        }

        public LCaptions GetLocationCaptionsForSync()
        {
            // Never returns null: with no row the caller gets a new empty LCaptions to fill in.
            LCaptions CaptionObj = Db.Table<LCaptions>().FirstOrDefault();
            if (CaptionObj!= null)
            {
                return CaptionObj;
            }
            return new LCaptions();
        }

        /// <summary>
        /// This overload writes the three location captions onto the first LCaptions row, not a
        /// time. With no stored row, caption is null and the first assignment throws
        /// NullReferenceException.
        /// </summary>
        public void UpdateSyncTime(LCaptions _LCaption)
        {
            LCaptions caption = Db.Table<LCaptions>().FirstOrDefault();
            caption.Location1Caption = _LCaption.Location1Caption;
            caption.Location2Caption = _LCaption.Location2Caption;
            caption.Location3Caption = _LCaption.Location3Caption;
            Db.Update(caption);
        }
        
        public void DeleteAllLocationCaptions()
        {
            Db.DeleteAll<LCaptions>();
        }
        #endregion
        #region LWeb_Setup_Questions
        /// <summary>
        /// Inserts each pre/post question on its own, with no transaction. A failure partway leaves
        /// the earlier questions stored. Type-9 captions are split before the insert, and the split
        /// changes the caller's objects.
        /// </summary>
        public void AddPrePostQuestions(IEnumerable<Lweb_audit_setup_question> _listOfPrePostQuestion)
        {
            foreach (Lweb_audit_setup_question _lPrePostQuestion in _listOfPrePostQuestion)
            {
                // A type-9 caption holding exactly three '|'-separated parts is split. Example:
                // "A|B|C" becomes caption "A" and PhotoNames "B|C". Captions with two or four
                // parts are stored unchanged.
                if (_lPrePostQuestion.type == 9 && !string.IsNullOrWhiteSpace(_lPrePostQuestion.caption))
                {
                    var valuesOfOthersType = _lPrePostQuestion.caption.Split('|');
                    if (valuesOfOthersType.Count()==3)
                    {
                        _lPrePostQuestion.caption = valuesOfOthersType[0];
                        _lPrePostQuestion.PhotoNames = valuesOfOthersType[1] + "|" + valuesOfOthersType[2];
                    }
                }
                Db.Insert(_lPrePostQuestion);
            }
        }

        public void AddPrePostQuestion(Lweb_audit_setup_question _lPrePostQuestion)
        {
            Db.Insert(_lPrePostQuestion);
        }

        public IEnumerable<Lweb_audit_setup_question> GetAllPrePostQuestions()
        {
            try
            {
                // Leaves out questions whose type equals PrePostType.MultyTabs. No rows gives an
                // empty list, not null.
                var lPrePostQuestion = Db.Table<Lweb_audit_setup_question>().Where(t=>t.type!=(int)Common.Enums.PrePostType.MultyTabs).ToList();
                if (lPrePostQuestion.Count() > 0)
                {
                    return lPrePostQuestion;
                }
                return new List<Lweb_audit_setup_question>();
            }
            catch (Exception)
            {
                // The catch rethrows with the original stack, so errors reach the caller exactly
                // as the query raised them.
                throw;
            }
        }

        public void UpdatePrePostQuestions(List<Lweb_audit_setup_question> lPrePostQuestions)
        {
            // Uses sqlite-net's default for UpdateAll, which runs the updates in a transaction,
            // unlike UpdateAllPrePostQuestion below.
            Db.UpdateAll(lPrePostQuestions);
        }

        public void UpdateAllPrePostQuestion(List<Lweb_audit_setup_question> lPrePostQuestion)
        {
            foreach (var item in lPrePostQuestion)
            {
                Db.Update(item);
            }
        }

        public void UpdatePrePostQuestion(Lweb_audit_setup_question _lPrePostQuestion)
        {
            Db.Update(_lPrePostQuestion);
        }

        public void DeleteAllPrePostQuestions()
        {
            Db.DeleteAll<Lweb_audit_setup_question>();
        }

        #endregion
        #region LResponsiblePerson
        public void AddRPerson(LResponsiblePerson _rPerson)
        {
            try
            {
                // A person with a blank Name is quietly skipped. Insert errors are swallowed as
                // well, so callers cannot tell whether a row was added.
                if (!string.IsNullOrWhiteSpace(_rPerson.Name))
                {
                    Db.Insert(_rPerson);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the people attached to one saved audit at a given tier key and level. The list
        /// is empty, never null, when none match.
        /// </summary>
        public List<LResponsiblePerson> GetRPersonList(int _savedAuditNpk, int _tierNpk, int _tierLevel)
        {
            List<LResponsiblePerson> rPersons = Db.Table<LResponsiblePerson>().Where(p =>
                p.SavedAuditPK == _savedAuditNpk && p.Tier_Npk == _tierNpk && p.Tier_Level == _tierLevel).ToList();
            if (rPersons != null)
            {
                return rPersons;
            }
            return new List<LResponsiblePerson>();
        }

        /// <summary>
        /// Detaches every person from a saved audit by setting SavedAuditPK to 0 instead of
        /// deleting them, one update per row. They stay available for GetAllRPersonList.
        /// </summary>
        public void Init_RPersonListForSavedAudit(int _savedAuditNpk)
        {
            List<LResponsiblePerson> rPersons = Db.Table<LResponsiblePerson>().Where(p => p.SavedAuditPK == _savedAuditNpk).ToList();
            foreach (var rPerson in rPersons)
            {
                rPerson.SavedAuditPK = 0;
                Db.Update(rPerson);
            }
        }

        public List<LResponsiblePerson> GetAllRPersonList()
        {
            List<LResponsiblePerson> rPersons = (from p in Db.Table<LResponsiblePerson>() select p).AsEnumerable().Select(p => p).ToList();
            if (rPersons != null)
            {
                return rPersons;
            }
            return new List<LResponsiblePerson>();
        }

        /// <summary>
        /// Finds the person by ID, copies the name, role, selection, email, saved-audit and tier
        /// fields onto it, and saves it. Returns the stored row, null when the ID is not found, or
        /// a new empty object when an exception occurs.
        /// </summary>
        public LResponsiblePerson UpdateRPerson(LResponsiblePerson _rPerson)
        {
            try
            {
                LResponsiblePerson lRPerson = Db.Table<LResponsiblePerson>().Where(p => p.ID == _rPerson.ID).FirstOrDefault();
                if (lRPerson != null)
                {
                    lRPerson.Name = _rPerson.Name;
                    lRPerson.Role = _rPerson.Role;
                    lRPerson.IsSelected = _rPerson.IsSelected;
                    lRPerson.EMail = _rPerson.EMail;
                    lRPerson.SavedAuditPK = _rPerson.SavedAuditPK;
                    lRPerson.Tier_Level = _rPerson.Tier_Level;
                    lRPerson.Tier_Npk = _rPerson.Tier_Npk;
                    Db.Update(lRPerson);
                }
                return lRPerson;
            }
            catch (Exception)
            {
                return new LResponsiblePerson();
            }
        }

        /// <summary>
        /// Deletes every person linked to the saved audit, not just one. Use
        /// Init_RPersonListForSavedAudit to keep them and only unlink them.
        /// </summary>
        public void DeleteSpecificRPerson(int _savedAuditNpk)
        {
            List<LResponsiblePerson> rPersons = Db.Table<LResponsiblePerson>().Where(p => p.SavedAuditPK == _savedAuditNpk).ToList();
            if (rPersons.Count() > 0)
            {
                foreach (var rPerson in rPersons)
                {
                    Db.Delete(rPerson);
                }
            }
        }

        public void DeleteAllRPersonList()
        {            
            Db.DeleteAll<LResponsiblePerson>();
        }
        #endregion

        #region LAudits_Risk_Matrix

        public void AddLAudits_Risk_Matrix(IEnumerable<LAudits_Risk_Matrix> _LSAudits_Risk_Matrix)
        {
            try
            {
                // An empty sequence is skipped. Any insert error is swallowed, and because the
                // insert runs in a transaction, a failure stores none of the rows.
                if (_LSAudits_Risk_Matrix.Count() > 0)
                {
                    Db.InsertAll(_LSAudits_Risk_Matrix,runInTransaction:true);
                }
            }
            catch (Exception)
            {

            }
        }
        public int InsertLAudits_Risk_Matrix(LAudits_Risk_Matrix _LAudits_Risk_Matrix)
        {
            Db.Insert(_LAudits_Risk_Matrix);
            // Returns the npk of the row the table query yields last, taken as the new matrix
            // entry's key.
            return Db.Table<LAudits_Risk_Matrix>().LastOrDefault().npk;
        }

        public void UpdateAllLAudits_Risk_Matrix(IEnumerable<LAudits_Risk_Matrix> _LAudits_Risk_Matrix)
        {
            try
            {
                if (_LAudits_Risk_Matrix.Count() > 0)
                {
                    Db.UpdateAll(_LAudits_Risk_Matrix,runInTransaction:true);
                }
            }
            catch (Exception)
            {

            }
        }

        public void UpdateLAudits_Risk_Matrix(LAudits_Risk_Matrix _LAudits_Risk_Matrix)
        {
            try
            {
                if (_LAudits_Risk_Matrix != null)
                {
                    Db.Update(_LAudits_Risk_Matrix);
                }
            }
            catch (Exception)
            {

            }
        }

        public void DeleteAllLAudits_Risk_Matrix()
        {
            try
            {
                Db.DeleteAll<LAudits_Risk_Matrix>();
            }
            catch (Exception)
            {

            }
        }

        public IEnumerable<LAudits_Risk_Matrix> GetAllLAudits_Risk_Matrix()
        {
            return Db.Table<LAudits_Risk_Matrix>().ToList();
        }
        #endregion

        #region [Start of Survey_LBA_Tier_Due_Dates CRUD]
        public void AddLBA(IEnumerable<Lsurvey_tier_due_date> LBAList)
        {
            // Rows are inserted one at a time with no transaction, so a failure leaves the earlier
            // rows stored.
            foreach (var item in LBAList)
            {
                Db.Insert(item);
            }
        }

        public void AddNewLBA(Lsurvey_tier_due_date _lba)
        {
            Db.Insert(_lba);
        }

        public IEnumerable<Lsurvey_tier_due_date> GetAllLBAList()
        {
            return (from t in Db.Table<Lsurvey_tier_due_date>() select t).AsEnumerable().Select(t => t).ToList();
        }

        public int GetCountOfLBA()
        {
            return (from p in Db.Table<Lsurvey_tier_due_date>() select p).AsEnumerable().Select(p => p).ToList().Count;
        }

        public void UpdateAllLBA(List<Lsurvey_tier_due_date> _lba)
        {
            foreach (var item in _lba)
            {
                Db.Update(item);
            }
        }

        public void UpdateSpecificLBA(Lsurvey_tier_due_date _lba)
        {
            Db.Update(_lba);
        }

        public void DeleteAllLBA()
        {
            Db.DeleteAll<Lsurvey_tier_due_date>();
        }
        #endregion[End of Survey_LBA_Tier_Due_Dates CRUD]

        #region [Start of LSURVEY_ACTION_TYPES CRUD]

        public void AddSurvey_Action_Types(IEnumerable<LSURVEY_ACTION_TYPES> LSurvey_Action_Types)
        {
            foreach (LSURVEY_ACTION_TYPES LPerson in LSurvey_Action_Types)
            {
                Db.Insert(LPerson);
            }
        }

        public void AddOneSurvey_Action_Type(LSURVEY_ACTION_TYPES _LSurvey_Action_Types)
        {
            Db.Insert(_LSurvey_Action_Types);
        }

        public void AddOneSurvey_Action_Type_V2(LSURVEY_ACTION_TYPES_V2 _LSurvey_Action_Types)
        {
            Db.Insert(_LSurvey_Action_Types);
        }

        public IEnumerable<LSURVEY_ACTION_TYPES> GetAllSurvey_Action_Types()
        {
            return (from t in Db.Table<LSURVEY_ACTION_TYPES>() select t).AsEnumerable().Select(t => t).ToList();
        }

        public IEnumerable<LSURVEY_ACTION_TYPES_V2> GetAllSurvey_Action_Types_V2()
        {
            return (from t in Db.Table<LSURVEY_ACTION_TYPES_V2>() select t).AsEnumerable().Select(t => t).ToList();
        }
        
        /// <summary>
        /// Returns cdesc with an email address in square brackets when one is known, and cdesc
        /// alone when not. The per-tier contact in LSURVEY_ACTION_TYPES_V2 for the current level,
        /// tier key and audit is tried first. Then the first LSURVEY_ACTION_TYPES row with that
        /// description and a non-empty address is tried. Example: cdesc "Team A" with a V2 email e
        /// returns "Team A [e]", with no email anywhere "Team A".
        /// </summary>
        public string GetSurvey_Action_Type_And_Email(string cdesc)
        {
            var email = "";
            int nTierNpk = 0;
            // The tier key follows NavParams.LocationLevel. A level outside 1 to 3 leaves it at 0,
            // which then matches only V2 rows stored with TierNpk 0.
            switch (NavParams.LocationLevel)
            {
                case 1:
                    nTierNpk = NavParams.Ltier01;
                    break;
                case 2:
                    nTierNpk = NavParams.Ltier02;
                    break;
                case 3:
                    nTierNpk = NavParams.Ltier03;
                    break;
            }
            LSURVEY_ACTION_TYPES_V2 LPerson = Db.Table<LSURVEY_ACTION_TYPES_V2>().Where(p => p.PersonName == cdesc && 
            p.TierLevel == NavParams.LocationLevel && p.TierNpk == nTierNpk && p.AuditNpk== NavParams.AuditNpk).AsEnumerable().Select(p => p).FirstOrDefault();
            if (LPerson != null)
            {
                // A V2 row with a null PersonEmail makes Trim throw. An email that trims to empty
                // falls through to the LSURVEY_ACTION_TYPES lookup.
                email = LPerson.PersonEmail.Trim();
                if (email != string.Empty)
                {
                    return cdesc + " " + "[" + email + "]";
                }
            }
            // The SQL test excludes empty addresses, but one made only of spaces passes it. That
            // one trims to "" below, and cdesc is then returned without brackets.
            LSURVEY_ACTION_TYPES LType = Db.Table<LSURVEY_ACTION_TYPES>().Where(p => p.CDESC == cdesc && p.cEmail_address != string.Empty).AsEnumerable().Select(p => p).FirstOrDefault();
            if (LType != null)
            {
                email = LType.cEmail_address.Trim();
            }
            if (email != string.Empty)
            {
                email = cdesc + " " + "[" + email + "]";
            }
            else
            {
                email = cdesc;
            }
            return email;
        }

        public string GetSurvey_Action_Types_Email(string cdesc)
        {
            var email = "";
            // Takes the first row with a matching description and returns its trimmed address, or
            // "" when no row matches. A null address on a matched row makes Trim throw.
            LSURVEY_ACTION_TYPES LType = Db.Table<LSURVEY_ACTION_TYPES>().Where(p => p.CDESC == cdesc).AsEnumerable().Select(p => p).FirstOrDefault();
            if (LType != null)
            {
                email = LType.cEmail_address.Trim();
            }
            return email;
        }

        public void UpdateAllSurvey_Action_Types(List<LSURVEY_ACTION_TYPES> lSurvey_Action_Types_List)
        {
            foreach (var item in lSurvey_Action_Types_List)
            {
                Db.Update(item);
            }
        }
        
        public void UpdateSurvey_Action_Types(LSURVEY_ACTION_TYPES lSurvey_Action_Types_List)
        {
            Db.Update(lSurvey_Action_Types_List);
        }

        public void DeleteAllSurvey_Action_Types()
        {
            Db.DeleteAll<LSURVEY_ACTION_TYPES>();
        }

        public void DeleteAllSurvey_Action_Types2()
        {
            Db.DeleteAll<LSURVEY_ACTION_TYPES_V2>();
        }

        public void DeleteSpecific_SurveyActionTypes(int Pk)
        {
            Db.Delete<LSURVEY_ACTION_TYPES>(Pk);
        }

        public void DeleteSurvey_Action_TypesByAuditNpk(int _AuditNpk)
        {
            // For this table NLINK holds the audit key. Matching rows are deleted one by one by
            // NPK, outside any transaction.
            List<LSURVEY_ACTION_TYPES> lACTIONSToDelete = Db.Table<LSURVEY_ACTION_TYPES>().Where(p => p.NLINK == _AuditNpk).ToList();
            if (lACTIONSToDelete.Count() >0)
            {
                foreach (LSURVEY_ACTION_TYPES item in lACTIONSToDelete)
                {
                    Db.Delete<LSURVEY_ACTION_TYPES>(item.NPK);
                }
            }
        }
        public void DeleteSurvey_Action_TypesV2ByAuditNpk(int _AuditNpk)
        {
            List<LSURVEY_ACTION_TYPES_V2> lACTIONSToDelete = Db.Table<LSURVEY_ACTION_TYPES_V2>().Where(p => p.AuditNpk == _AuditNpk).ToList();
            if (lACTIONSToDelete.Count() > 0)
            {
                foreach (LSURVEY_ACTION_TYPES_V2 item in lACTIONSToDelete)
                {
                    // The V2 table is keyed by PersonId, so that value is passed as the primary
                    // key to delete.
                    Db.Delete<LSURVEY_ACTION_TYPES_V2>(item.PersonId);
                }
            }
        }
        #endregion[End of LSURVEY_ACTION_TYPES CRUD]
        #region [Start of LSURVEY_ACTION_TIMES CRUD]

        public void AddSurvey_Action_Times(IEnumerable<LSURVEY_ACTION_TIMES> LSurvey_Action_Times)
        {
            Db.InsertAll(LSurvey_Action_Times,runInTransaction:true);
        }

        public void AddOneSurvey_Action_Time(LSURVEY_ACTION_TIMES _Survey_Action_Time)
        {
            Db.Insert(_Survey_Action_Time);
        }

        public IEnumerable<LSURVEY_ACTION_TIMES> GetAllSurvey_Action_Times()
        {
            return (from t in Db.Table<LSURVEY_ACTION_TIMES>() select t).AsEnumerable().Select(t => t).ToList();
        }

        public IEnumerable<LSURVEY_ACTION_TIMES> GetListOfDueDateByAuditNpk(int _AuditNpk)
        {
            // Due-date rows belong to an audit through NLINK.
            return Db.Table<LSURVEY_ACTION_TIMES>().Where(t => t.NLINK == _AuditNpk).ToList();
        }

        public void UpdateAllSurvey_Action_Times(List<LSURVEY_ACTION_TIMES> lSurvey_Action_Times_List)
        {
            foreach (var item in lSurvey_Action_Times_List)
            {
                Db.Update(item);
            }
        }

        public void UpdateSurvey_Action_Times(LSURVEY_ACTION_TIMES lSurvey_Action_Times_List)
        {
            Db.Update(lSurvey_Action_Times_List);
        }

        public void DeleteAllSurvey_Action_Times()
        {
            Db.DeleteAll<LSURVEY_ACTION_TIMES>();
        }

        public void DeleteSpecific_SurveyActionTimes(int Pk)
        {
            Db.Delete<LSURVEY_ACTION_TIMES>(Pk);
        }
        #endregion
        #region LAudits_Risk_Severity

        public void AddLAudits_Risk_Severity(IEnumerable<LAudits_Risk_Severity> _LAudits_Risk_Severity)
        {
            // Unlike the matrix and likelihood versions, these severity helpers have no try/catch,
            // so insert and update errors reach the caller.
            if (_LAudits_Risk_Severity.Count() > 0)
            {
                Db.InsertAll(_LAudits_Risk_Severity,runInTransaction:true);
            }
        }
        public int InsertLAudits_Risk_Severity(LAudits_Risk_Severity _LAudits_Risk_Severity)
        {
            Db.Insert(_LAudits_Risk_Severity);
            return Db.Table<LAudits_Risk_Severity>().LastOrDefault().npk;
        }
        public void UpdateAllLAudits_Risk_Severity(IEnumerable<LAudits_Risk_Severity> _LAudits_Risk_Severity)
        {
            if (_LAudits_Risk_Severity.Count() > 0)
            {
                Db.UpdateAll(_LAudits_Risk_Severity,runInTransaction:true);
            }
        }

        public void UpdateLAudits_Risk_Severity(LAudits_Risk_Severity _LAudits_Risk_Severity)
        {
            if (_LAudits_Risk_Severity != null)
            {
                Db.Update(_LAudits_Risk_Severity);                
            }
        }

        public void DeleteAllLAudits_Risk_Severity()
        {
            Db.DeleteAll<LAudits_Risk_Severity>();
        }

        public IEnumerable<LAudits_Risk_Severity> GetAllLAudits_Risk_Severity()
        {
            return Db.Table<LAudits_Risk_Severity>().ToList();
        }

        #endregion
        #region LAPP_TIER01
        public void AddLocation01List(IEnumerable<LAPP_TIER01> location01)
        {
            foreach (LAPP_TIER01 LLocation in location01)
            {
                Db.Insert(LLocation);
            }
        }

        public void AddAppTier1(LAPP_TIER01 _lAppTier1)
        {
            Db.Insert(_lAppTier1);
        }

        public IEnumerable<LAPP_TIER01> GetFilteredTier01List(string _SearchText)
        {
            // Both sides are lower-cased, so the name search ignores case. The matches are sorted
            // by FIELD02.
            return Db.Table<LAPP_TIER01>().Where(t => t.FIELD02.ToLower().Contains(_SearchText.ToLower())).OrderBy(p=>p.FIELD02).ToList();
        }
        public IEnumerable<LAPP_TIER02> GetFilteredTier02List(int _Tier01ID, string _SearchText)
        {
            // Searches only the tier-2 rows under the given tier-1 row, matched through NLINK,
            // with the same case-insensitive name test.
            return Db.Table<LAPP_TIER02>().Where(t => t.NLINK == _Tier01ID && t.FIELD02.ToLower().Contains(_SearchText.ToLower())).OrderBy(p => p.FIELD02).ToList();
        }
        public IEnumerable<LAPP_TIER03> GetFilteredTier03List(int _Tier02ID, string _SearchText)
        {
            return Db.Table<LAPP_TIER03>().Where(t => t.NLINK == _Tier02ID && t.FIELD02.ToLower().Contains(_SearchText.ToLower())).OrderBy(p => p.FIELD02).ToList();
        }

        /// <summary>
        /// Returns every tier-1 row, or an empty list when there are none. Only
        /// NullReferenceException is caught here; other exceptions reach the caller.
        /// </summary>
        public IEnumerable<LAPP_TIER01> GetLocation01List()
        {
            try
            {
                var lAppTier1 = (from t in Db.Table<LAPP_TIER01>() select t).AsEnumerable().Select(t => t).ToList();
                if (lAppTier1.Any())
                {
                    return lAppTier1;
                }
            }
            catch (NullReferenceException)
            {
                return new List<LAPP_TIER01>();
            }

            return new List<LAPP_TIER01>();
        }

        public LAPP_TIER01 GetTier01ByID(int _ID)
        {
            // These three lookups match OriginNpk, not the local key, and return null when nothing
            // matches.
            return Db.Table<LAPP_TIER01>().Where(t => t.OriginNpk == _ID).FirstOrDefault();
        }

        public LAPP_TIER02 GetTier02ByID(int _ID)
        {
            return Db.Table<LAPP_TIER02>().Where(t => t.OriginNpk == _ID).FirstOrDefault();
        }
        public LAPP_TIER03 GetTier03ByID(int _ID)
        {
            return Db.Table<LAPP_TIER03>().Where(t => t.OriginNpk == _ID).FirstOrDefault();
        }

        public void UpdateLocations01(List<LAPP_TIER01> locations01)
        {
            Db.UpdateAll(locations01);
        }

        public void UpdateAppTier1(LAPP_TIER01 _lAppTier1)
        {
            Db.Update(_lAppTier1);
        }

        public void DeleteAllLocations01()
        {
            Db.DeleteAll<LAPP_TIER01>();
        }
        #endregion
        #region LAPP_TIER02
        /// <summary>
        /// Rows are inserted one at a time. On the first failure the loop stops, the earlier rows
        /// stay stored, the later ones are skipped, and the exception is not passed on.
        /// </summary>
        public void AddLocation02List(IEnumerable<LAPP_TIER02> location02)
        {
            try
            {
                foreach (LAPP_TIER02 LLocation in location02)
                {
                    Db.Insert(LLocation);
                }
            }
            catch (Exception ex)
            {
                var x = ex.Message;
            }
        }

        public void AddAppTier2(LAPP_TIER02 _lAppTier2)
        {
            Db.Insert(_lAppTier2);
        }

        public IEnumerable<LAPP_TIER02> GetLocation02List()
        {
            try
            {
                var lAppTier2 = (from t in Db.Table<LAPP_TIER02>() select t).AsEnumerable().Select(t => t).ToList();
                if (lAppTier2.Count() > 0)
                {
                    return lAppTier2;
                }
            }
            catch (NullReferenceException)
            {
                return new List<LAPP_TIER02>();
            }
            return new List<LAPP_TIER02>();
        }
        public IEnumerable<LAPP_TIER02> GetLocation02ListForSyncronize()
        {
            List<LAPP_TIER02> lAppTier2 = (from t in Db.Table<LAPP_TIER02>() select t).AsEnumerable().Select(t => t).ToList();            
            if (lAppTier2.Count > 0) 
            {
                return lAppTier2;
            }
            return new List<LAPP_TIER02>();
        }
        public IEnumerable<LAPP_TIER02> GetLocation02List(int idOfLocation01)
        {
            // Returns the tier-2 rows under one tier-1 row, whose NLINK holds that tier-1 row's
            // OriginNpk.
            List<LAPP_TIER02> lAppTier2 = (from t in Db.Table<LAPP_TIER02>().Where(t => t.NLINK == idOfLocation01) select t).AsEnumerable().Select(t => t).ToList();
            if (lAppTier2.Count > 0)
            {
                return lAppTier2;
            }
            return new List<LAPP_TIER02>();
        }

        public void UpdateLocations02(List<LAPP_TIER02> locations02)
        {
            Db.UpdateAll(locations02);
        }

        public void UpdateAppTier2(LAPP_TIER02 _lAppTier2)
        {
            Db.Update(_lAppTier2);
        }

        public void DeleteAllLocations02()
        {
            Db.DeleteAll<LAPP_TIER02>();
        }
        #endregion
        #region LAPP_TIER03
        public void AddLocation03List(IEnumerable<LAPP_TIER03> _ListOfTier03)
        {
            Db.InsertAll(_ListOfTier03, runInTransaction: true);
        }

        public void AddAppTier3(LAPP_TIER03 _Tier3)
        {
            Db.Insert(_Tier3);
        }

        public IEnumerable<LAPP_TIER03> GetLocation03ListForSyncronize()
        {
            List<LAPP_TIER03> lAppTier3 = (from t in Db.Table<LAPP_TIER03>() select t).AsEnumerable().Select(t => t).ToList();
            if (lAppTier3.Count > 0)
            {
                return lAppTier3;
            }
            return new List<LAPP_TIER03>();
        }

        public IEnumerable<LAPP_TIER03> GetLocation03List(int idOfLocation02)
        {
            // Besides the parent link, rows with an empty FIELD02 are left out. NULL names also
            // fail that comparison in SQL.
            List<LAPP_TIER03> lAppTier3 = (from t in Db.Table<LAPP_TIER03>().Where(t => t.NLINK == idOfLocation02 && t.FIELD02!="") select t).AsEnumerable().Select(t => t).ToList();
            if (lAppTier3.Count > 0)
            {
                return lAppTier3;
            }
            return new List<LAPP_TIER03>();
        }

        public IEnumerable<LAPP_TIER03> GetLocation03List()
        {
            try
            {
                var lAppTier3 = (from t in Db.Table<LAPP_TIER03>() select t).AsEnumerable().Select(t => t).ToList();
                if (lAppTier3.Count() > 0)
                {
                    return lAppTier3;
                }
            }
            catch (NullReferenceException)
            {
                return new List<LAPP_TIER03>();
            }

            return new List<LAPP_TIER03>();
        }

        public void UpdateLocations03(List<LAPP_TIER03> locations03)
        {
            Db.UpdateAll(locations03);
        }

        public void UpdateAppTier3(LAPP_TIER03 _lAppTier3)
        {
            Db.Update(_lAppTier3);
        }

        public void DeleteAllLocations03()
        {
            Db.DeleteAll<LAPP_TIER03>();
        }
        #endregion
        #region LSURVEY_LEVEL2_ACTIONS

        public void AddSurvey_Level2_Action(IEnumerable<LSURVEY_LEVEL2_ACTIONS> LSurvey_Level2_Actions)
        {
            Db.InsertAll(LSurvey_Level2_Actions,runInTransaction:true);
        }

        public int AddNewSurvey_Action2(LSURVEY_LEVEL2_ACTIONS NewAction2)
        {
            Db.Insert(NewAction2);
            // Returns the NPK of the row the table query yields last, taken as the new level-2
            // action's key.
            return Db.Table<LSURVEY_LEVEL2_ACTIONS>().LastOrDefault().NPK;
        }

        public IEnumerable<LSURVEY_LEVEL2_ACTIONS> GetAllSurvey_Level2_Actions()
        {
            return Db.Table<LSURVEY_LEVEL2_ACTIONS>().ToList();
        }
        
        public int GetSL2_ActionNPKFor_Del(LSurvey_LevelsActionsMerged _ObjToDel)
        {
            // Finds the level-2 action with the same MACTION and NLINK as the merged object and
            // returns its NPK. When none matches the result is 0, the default for int.
            return Db.Table<LSURVEY_LEVEL2_ACTIONS>().Where(t => t.MACTION == _ObjToDel.MACTION && t.NLINK == _ObjToDel.NLINK).Select(t=>t.NPK).FirstOrDefault();
        }

        public IEnumerable<LSURVEY_LEVEL2_ACTIONS> GetAnsweredSL2_Actions(string _color)
        {
            // Selects actions by exact Color text. The colour value is what marks an action as
            // answered.
            return Db.Table<LSURVEY_LEVEL2_ACTIONS>().Where(t => t.Color == _color).ToList();
        }

        public LSURVEY_LEVEL2_ACTIONS GetSpecificSL2_Action(int _originNPK)
        {
            return Db.Table<LSURVEY_LEVEL2_ACTIONS>().Where(t => t.OriginNpk == _originNPK).FirstOrDefault();
        }
        
        public void UpdateSurvey_Level2_Actions(LSURVEY_LEVEL2_ACTIONS _sL2_Action)
        {
            Db.Update(_sL2_Action);
        }
        public void UpdateAllSurvey_Level2_Action(IEnumerable<LSURVEY_LEVEL2_ACTIONS> _listOf_SL2_Action)
        {
            Db.UpdateAll(_listOf_SL2_Action,runInTransaction:true);
        }
        public void DeleteAllSurvey_Level2_Actions()
        {
            Db.DeleteAll<LSURVEY_LEVEL2_ACTIONS>();
        }

        public void Delete_Specific_SL2_Action(int _npk)
        {
            Db.Delete<LSURVEY_LEVEL2_ACTIONS>(_npk);
        }

        #endregion
        #region LSURVEY_LEVEL3_ACTIONS

        public void AddSurvey_Level3_Action(IEnumerable<LSURVEY_LEVEL3_ACTIONS> LSurvey_Level3_Actions)
        {
            Db.InsertAll(LSurvey_Level3_Actions,runInTransaction:true);
        }
        public void AddNewSurvey_Action3(LSURVEY_LEVEL3_ACTIONS NewAction3)
        {
            Db.Insert(NewAction3);
        }

        public void Add_SL3_Action(LSURVEY_LEVEL3_ACTIONS _sL3_Actions)
        {
            Db.Insert(_sL3_Actions);
        }
        public IEnumerable<LSURVEY_LEVEL3_ACTIONS> GetAllSurvey_Level3_Actions()
        {
            return (from t in Db.Table<LSURVEY_LEVEL3_ACTIONS>() select t).AsEnumerable().Select(t => t).ToList();
        }

        public IEnumerable<LSURVEY_LEVEL3_ACTIONS> GetAnsweredSL3_Actions(string _color)
        {
            return Db.Table<LSURVEY_LEVEL3_ACTIONS>().Where(t => t.Color == _color).ToList();
        }

        public LSURVEY_LEVEL3_ACTIONS GetSpecificSL3_Action(int _originNPK)
        {
            return Db.Table<LSURVEY_LEVEL3_ACTIONS>().Where(t => t.OriginNpk == _originNPK).FirstOrDefault();
        }

        public int GetSL3_ActionByNPKFor_Del(int _nPK)
        {
            // Returns _nPK itself when such a row exists and 0 when it does not, so callers can
            // use it as an existence check before deleting.
            return Db.Table<LSURVEY_LEVEL3_ACTIONS>().Where(t=> t.NPK == _nPK).Select(t=> t.NPK).FirstOrDefault(); ;
        }

        public int GetSL3_ActionNPKFor_Del(LSurvey_LevelsActionsMerged _ObjToDel)
        {
            return Db.Table<LSURVEY_LEVEL3_ACTIONS>().Where(t => t.MACTION == _ObjToDel.MACTION && t.NLINK == _ObjToDel.NLINK).Select(t => t.NPK).FirstOrDefault();
        }

        public void UpdateAllSurvey_Level3_Actions(List<LSURVEY_LEVEL3_ACTIONS> lSurveyLevel3_Actionlist)
        {
            Db.UpdateAll(lSurveyLevel3_Actionlist,runInTransaction:true);            
        }
        public void UpdateSurvey_Level3_Actions(LSURVEY_LEVEL3_ACTIONS _sl3_Action)
        {
            Db.Update(_sl3_Action);
        }
        public void DeleteAllSurvey_Level3_Actions()
        {
            Db.DeleteAll<LSURVEY_LEVEL3_ACTIONS>();
        }
        public void Delete_Specific_SL3_Action(int _npk)
        {
            Db.Delete<LSURVEY_LEVEL3_ACTIONS>(_npk);
        }
        #endregion
        #region LControlAnswer
        public void AddAuditControlAnswer(IEnumerable<LControlAnswer> lcontrollist)
        {
            // Answers are inserted one at a time, not in a transaction.
            foreach (LControlAnswer _lAuditControlAnswer in lcontrollist)
            {
                Db.Insert(_lAuditControlAnswer);
            }
        }

        public void AddAuditControlAnswerAtSync(LControlAnswer _lcontrollist)
        {
            Db.Insert(_lcontrollist);
        }

        public IEnumerable<LControlAnswer> GetAllAuditControlAnswers()
        {
            return (from t in Db.Table<LControlAnswer>() select t).AsEnumerable().Select(t => t).ToList();
        }
        public void UpdateAuditControlAnswer(LControlAnswer _lauditControlAnswer)
        {
            Db.Update(_lauditControlAnswer);
        }

        public void DeleteAllAuditControlAnswers()
        {
            Db.DeleteAll<LControlAnswer>();
        }
        #endregion

        #region LAudits_Risk_Likelihood

        public void AddLAudits_Risk_Likelihood(IEnumerable<LAudits_Risk_Likelihood> _LAudits_Risk_Likelihood)
        {
            try
            {
                // An empty sequence is skipped. Insert errors are swallowed, and the transactional
                // insert keeps either all rows or none.
                if (_LAudits_Risk_Likelihood.Count() > 0)
                {
                    Db.InsertAll(_LAudits_Risk_Likelihood,runInTransaction:true);
                }
            }
            catch (Exception)
            {

            }
        }
        public int InsertLAudits_Risk_Likelihood(LAudits_Risk_Likelihood _LAudits_Risk_Likelihood)
        {
            Db.Insert(_LAudits_Risk_Likelihood);
            return Db.Table<LAudits_Risk_Likelihood>().LastOrDefault().npk;
        }
        public void UpdateAllLAudits_Risk_Likelihood(IEnumerable<LAudits_Risk_Likelihood> _LAudits_Risk_Likelihood)
        {
            try
            {
                if (_LAudits_Risk_Likelihood.Count() > 0)
                {
                    Db.UpdateAll(_LAudits_Risk_Likelihood,runInTransaction:true);
                }
            }
            catch (Exception)
            {

            }
        }

        public void UpdateLAudits_Risk_Likelihood(LAudits_Risk_Likelihood _LAudits_Risk_Likelihood)
        {
            try
            {
                if (_LAudits_Risk_Likelihood != null)
                {
                    Db.Update(_LAudits_Risk_Likelihood);
                }
            }
            catch (Exception)
            {

            }
        }

        public void DeleteAllLAudits_Risk_Likelihood()
        {
            try
            {
                Db.DeleteAll<LAudits_Risk_Likelihood>();
            }
            catch (Exception)
            {

            }
        }

        public IEnumerable<LAudits_Risk_Likelihood> GetAllLAudits_Risk_Likelihood()
        {
            return Db.Table<LAudits_Risk_Likelihood>().ToList();
        }
        #endregion
        #region LSaved_Existing_Action

        public void AddLSaved_Existing_Action(LSaved_Existing_Action _LSaved_Existing_Actions)
        {
            Db.Insert(_LSaved_Existing_Actions);
        }
        public void UpdateSaved_Existing_Action(LSaved_Existing_Action _LSaved_Existing_Actions)
        {
            Db.Update(_LSaved_Existing_Actions);
        }
        public IEnumerable<LSaved_Existing_Action> GetAllLSaved_Existing_Actions()
        {
            return (from t in Db.Table<LSaved_Existing_Action>() select t).AsEnumerable().Select(t => t).ToList();
        }
        public LSaved_Existing_Action GetSpecificSavedExistingAction(int _Act_Npk)
        {
            // Only a saved existing action whose Status is below 3 is returned. One with a higher
            // status is treated as not found, giving null.
            return Db.Table<LSaved_Existing_Action>().Where(t => t.Existing_Action_Npk == _Act_Npk && t.Status <3).FirstOrDefault();
        }

        public void DeleteAllLSaved_Existing_Actions()
        {
            Db.DeleteAll<LSaved_Existing_Action>();
        }

        public void DeleteSpecificLSaved_Existing_Action(LSaved_Existing_Action _LSaved_Existing_Action)
        {
            Db.Delete(_LSaved_Existing_Action);
        }

        #endregion



        #region ELNEBEXAuditLocation
        public void AddELNEBEXLocationList(IEnumerable<ELNEBEXAuditLocation> _Loc)
        {
            Db.InsertAll(_Loc,runInTransaction:true);
        }
        public IEnumerable<ELNEBEXAuditLocation> GetELNEBEXLocationList()
        {
            // Locations, regions and roles share one table. Type, compared to the UserLocationType
            // values, tells them apart, and each list is sorted by Content.
            return Db.Table<ELNEBEXAuditLocation>().Where(r => r.Type == (int)Common.Enums.UserLocationType.Location).OrderBy(o=> o.Content).ToList();
        }
        public void DeleteAllELNEBEXLocations()
        {
            Db.DeleteAll<ELNEBEXAuditLocation>();
        }
        public IEnumerable<ELNEBEXAuditLocation> GetELNEBEXRegionList()
        {
            return Db.Table<ELNEBEXAuditLocation>().Where(r => r.Type == (int)Common.Enums.UserLocationType.Region).OrderBy(o => o.Content).ToList();
        }
        public IEnumerable<ELNEBEXAuditLocation> GetELNEBEXRoleList(int _RegionID)
        {
            // A region id of 0 or less returns every role. A positive id returns only the roles
            // whose Link equals that region.
            if(_RegionID <= 0)
                return Db.Table<ELNEBEXAuditLocation>().Where(r => r.Type == (int)Common.Enums.UserLocationType.Role).OrderBy(o => o.Content).ToList();
            else
                return Db.Table<ELNEBEXAuditLocation>().Where(r => r.Type == (int)Common.Enums.UserLocationType.Role && r.Link == _RegionID).OrderBy(o => o.Content).ToList();
        }


        #endregion

        #region Guest set-up download (ServicesManager.UserLogin): each table is emptied row by row, then filled
        /// <summary>
        /// Same effect as DeleteAllUsers.
        /// </summary>
        public void DeleteAllUser() { Db.DeleteAll<LUser>(); }

        public IEnumerable<LApp_Breif> Get_LApp_Breif() { return Db.Table<LApp_Breif>().ToList(); }
        public void Delete_LApp_Breif(LApp_Breif _item) { Db.Delete(_item); }
        public void Add_LApp_Brief(LApp_Breif _item) { Db.Insert(_item); }

        /// <summary>
        /// Goes through GetLocation01List, so a NullReferenceException while reading gives an empty
        /// list rather than an error.
        /// </summary>
        public IEnumerable<LAPP_TIER01> GetAll_LAPP_Tier01() { return GetLocation01List(); }
        public void Delete_LAppTier01(LAPP_TIER01 _item) { Db.Delete(_item); }
        public void Add_LAppTier_01List(List<LAPP_TIER01> _list) { Db.InsertAll(_list, runInTransaction: true); }

        public IEnumerable<LAPP_TIER02> GetAll_LAPP_Tier02() { return GetLocation02List(); }
        public void Delete_LAppTier02(LAPP_TIER02 _item) { Db.Delete(_item); }
        public void Add_LAppTier_02List(List<LAPP_TIER02> _list) { Db.InsertAll(_list, runInTransaction: true); }

        public IEnumerable<LAPP_TIER03> GetAll_LAPP_Tier03() { return GetLocation03List(); }
        public void Delete_LAppTier03(LAPP_TIER03 _item) { Db.Delete(_item); }
        /// <summary>
        /// Goes through AddLocation03List, so the tier-3 list is inserted in one transaction, as
        /// are the tier-1 and tier-2 lists above.
        /// </summary>
        public void Add_LAppTier_03List(List<LAPP_TIER03> _list) { AddLocation03List(_list); }

        public IEnumerable<LApp_Audit> GetAll_LApp_Audit() { return Db.Table<LApp_Audit>().ToList(); }
        public void Delete_LAppAudit(LApp_Audit _item) { Db.Delete(_item); }
        public void Add_LAppAudit(List<LApp_Audit> _list) { Db.InsertAll(_list, runInTransaction: true); }

        public IEnumerable<LSURVEY_LEVEL2_ACTIONS> GetAllLBS2() { return GetAllSurvey_Level2_Actions(); }
        public void Delete_LBS2(LSURVEY_LEVEL2_ACTIONS _item) { Db.Delete(_item); }
        /// <summary>
        /// Both action-list adds go through the transactional helpers, so each list is stored whole
        /// or not at all.
        /// </summary>
        public void AddLBS2(List<LSURVEY_LEVEL2_ACTIONS> _list) { AddSurvey_Level2_Action(_list); }

        public IEnumerable<LSURVEY_LEVEL3_ACTIONS> GetAllLBS3() { return GetAllSurvey_Level3_Actions(); }
        public void Delete_LBS3(LSURVEY_LEVEL3_ACTIONS _item) { Db.Delete(_item); }
        public void AddLBS3(List<LSURVEY_LEVEL3_ACTIONS> _list) { AddSurvey_Level3_Action(_list); }

        public IEnumerable<Lweb_audit_setup_question> Get_LWeb_Audit_Setup_Question() { return Db.Table<Lweb_audit_setup_question>().ToList(); }
        public void Delete_LWeb_Audit_Setup_Question(Lweb_audit_setup_question _item) { Db.Delete(_item); }
        /// <summary>
        /// Goes through AddPrePostQuestions, so type-9 captions are split before they are stored.
        /// </summary>
        public void Add_LWeb_Audit_Setup_Question(List<Lweb_audit_setup_question> _list) { AddPrePostQuestions(_list); }

        public IEnumerable<ELNEBEXAuditLocation> GetAllELNEBEXAuditLocations() { return Db.Table<ELNEBEXAuditLocation>().ToList(); }
        public void DeleteELNEBEXAuditLocation(ELNEBEXAuditLocation _item) { Db.Delete(_item); }
        /// <summary>
        /// Goes through AddELNEBEXLocationList, which inserts the list in one transaction.
        /// </summary>
        public void AddELNEBEXAuditLocations(List<ELNEBEXAuditLocation> _list) { AddELNEBEXLocationList(_list); }

        /// <summary>
        /// Stamps the app settings row with the time the downloaded set-up was last checked against the web service version.
        /// </summary>
        public void UpdateCacheValidate()
        {
            LAppSettings setting = GetAppSettings();
            // With no settings row, nothing is stamped and no row is created.
            if (setting != null)
            {
                setting.SyncTime = DateTime.Now;
                UpdateAppSetting(setting);
            }
        }
        #endregion

    }

}
