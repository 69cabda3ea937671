/*
 * Drives the login page end to end through Harness: each fact starts the program on a new or
 * activated device, types and taps elements by name, waits with Until, and checks the outcome in
 * LocalDB, NavParams, App flags or the requests that Harness.Uploads reports the web service
 * received. Dialogs are followed by position: a fact reads Platform.Dialogs.Count first,
 * NextDialog waits for the dialog at that index, and later dialogs in the same fact use before +
 * 1, before + 2 and so on. Connectivity and App.WebServiceUrl are shared, so the facts that change
 * them put them back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformStandIn;
using Xunit;

namespace QuaveVan.Tests
{
    /// <summary>The login page's jobs, from the program's start on the platform stand-in.</summary>
    public class LoginTests
    {
        // The access code goes to the activation server, which can't be had, so the attempt fails.
        [Fact]
        public void ActivationWithAnAccessCodeFailsHere()
        {
            // A new device that is not activated opens on the activation choice.
            Harness.NewDevice();
            Harness.Start();
            Harness.Tap("BtnFor_ActivateApp");
            // One character per box: i = 0 types "a" into EntryFor_ActivationCode001, and i = 7
            // types "4" into EntryFor_ActivationCode008.
            for (int i = 0; i < 8; i++) Harness.Type("EntryFor_ActivationCode00" + (i + 1), "abcd1234".Substring(i, 1));
            // The box shows the typed "a" as "A", so the entry upper-cases what is typed.
            Assert.Equal("A", Harness.Find<Entry>("EntryFor_ActivationCode001").Text);

            Harness.Tap("FrmFor_SignInBtn");

            Harness.Until(() => Harness.Texts.Contains("Sorry your activation code was incorrect"), "the wrong-code message");
            using (var db = new LocalDB())
            {
                // The failed attempt stores neither app settings nor a service address.
                Assert.Null(db.GetAppSettings());
                Assert.Null(db.GetServiceAdress().Address);
            }
        }

        // The welcome panel's guest path writes the built-in guest user and turns free mode on.
        [Fact]
        public void GuestPathSetsTheGuestUserAndFreeMode()
        {
            Harness.NewDevice();
            // IsFreeMode is static, so it is cleared first; the true asserted below can then only
            // come from the guest path.
            App.IsFreeMode = false;
            Harness.Start();
            Harness.Tap("BtnFor_ContinueAsGuest");
            Harness.Tap("BtnFor_StartAsGuest");

            Harness.Until(() => Harness.Find<Label>("LblFor_GuestModeMessage").IsVisible, "the guest message");
            Assert.True(App.IsFreeMode);
            // In guest mode the username entry is hidden.
            Assert.False(Harness.Find<Entry>("EntryFor_Username").IsVisible);
            using (var db = new LocalDB())
            {
                var user = db.GetUser();
                Assert.Equal("audits", user.Name);
                Assert.True(user.IsGuest);
                // The guest's rules hold FREEMODE, which is the rule that later turns free mode on
                // at sign-in.
                Assert.Contains("FREEMODE", user.Rules);
            }
        }

        // An empty password is asked for before anything goes to the server.
        [Fact]
        public void SignInWithoutPasswordAsksForIt()
        {
            // An activated device shows the login page straight away.
            Harness.StartBehindActivation();
            Harness.Type("EntryFor_Username", "auditor");
            Harness.Tap("ImgFor_Login");
            Harness.Until(() => Harness.Texts.Contains("Please enter your password"), "the password banner");
            Assert.IsType<View.LoginPage>(Harness.Shown);
        }

        // A wrong password is refused and cleared.
        [Fact]
        public void WrongPasswordIsRefused()
        {
            Harness.StartBehindActivation();
            // The helper returns the dialog still open, so its message is read before it is
            // answered.
            var dialog = LogIn("wrong", "the not-valid message");
            Assert.StartsWith("Sorry but your Username or Password is not valid", dialog.Message);
            dialog.Answer(true);
            // The password entry is emptied once the dialog is answered.
            Harness.Until(() => string.IsNullOrEmpty(Harness.Find<Entry>("EntryFor_Password").Text), "the password cleared");
            Assert.IsType<View.LoginPage>(Harness.Shown);
        }

        // A web service older than App.MinWebApiVersion blocks the sign-in.
        [Fact]
        public void OldWebServiceVersionBlocksSignIn()
        {
            // Copies the service's JSON store to a new file beside it. The "N" GUID format gives
            // 32 hex digits without hyphens, so each run gets its own name.
            string store = Path.Combine(Path.GetDirectoryName(Harness.Web.StorePath), "old-" + Guid.NewGuid().ToString("N") + ".json");
            var seed = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Harness.Web.StorePath));
            // Only the Version field of the copy changes; the rest of the seeded data stays the
            // same.
            seed["Version"] = "1.0.5.0";
            File.WriteAllText(store, seed.ToJsonString());
            // A second service runs on the copied store and is stopped by the using block. Port 0
            // lets the system pick a free port.
            using (var old = WebService.WebService.Start(store, 0))
            {
                // The device is activated against the old service's lower-cased address.
                Harness.StartBehindActivation(old.BaseUrl.ToLower());
                var dialog = LogIn("Password1", "the version message");
                Assert.Contains("minimum version required is " + App.MinWebApiVersion, dialog.Message);
                dialog.Answer(true);
                Assert.IsType<View.LoginPage>(Harness.Shown);
                // No audits were stored, so the setup download did not run.
                using (var db = new LocalDB()) Assert.Empty(db.GetAllAuditList());
            }
        }

        // With the connection off, the setup and credentials of the last online sign-in let the user in.
        [Fact]
        public void OfflineSignInUsesTheStoredSetupAndCredentials()
        {
            // One online sign-in stores the setup and the credentials. Start then brings back the
            // login page.
            Harness.SignIn();
            Harness.Start();
            // The network is cut only inside the try; the finally block restores it for the facts
            // that follow.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            try
            {
                // Offline, a wrong password is refused with the no-signal message and the login
                // page stays.
                var refused = LogIn("Wrong1", "the refusal");
                Assert.Contains("you do not have a Signal", refused.Message);
                refused.Answer(true);
                Assert.IsType<View.LoginPage>(Harness.Shown);

                // The stored password is accepted offline, and answering the notice continues to
                // the location pick.
                var allowed = LogIn("Password1", "the offline notice");
                Assert.Contains("continue using the App with the current SETUP", allowed.Message);
                allowed.Answer(true);
                Harness.Until(() => Harness.Shown is Location01, "the location pick");
            }
            finally { Connectivity.SetNetworkAccess(NetworkAccess.Internet); }
        }

        // Another user's sign-in drops the stored setup (the Syncronisation row names its user) and downloads theirs.
        [Fact]
        public void AnotherUsersSignInReplacesTheStoredSetup()
        {
            Harness.SignIn();
            Harness.Start();
            // The built-in guest credentials sign in as a different user than the auditor whose
            // setup is stored. The longer wait limit of 60 covers the new download.
            Harness.LogIn("audits", "audits");
            Harness.Until(() => Harness.Find<Frame>("GFor_DisplayNamePopUp").IsVisible, "the new user's display-name popup", 60);
            using (var db = new LocalDB()) Assert.Equal("audits", db.GetSycronDetail().UserName);
        }

        // A password whose encoding holds "+" and "/" goes escaped in the query, so the service reads it back whole.
        [Fact]
        public void APasswordWhoseEncodingHoldsAPlusSignsIn() => Harness.SignIn("inspector", "Welcome1");

        // The user's rules are applied at sign-in; the AUTOLOGOUT countdown returns to the login page.
        [Fact]
        public void AutoLogOutRuleReturnsToTheLoginPage()
        {
            Harness.SignIn();
            // Signing in as auditor turns the logout timer on and leaves event mode and free mode
            // off.
            Assert.True(App.IsTimerOn);
            Assert.False(App.IsEventModeOn);
            Assert.False(App.IsFreeMode);
            // The countdown starts near 24 minutes, so its TotalMinutes falls between 23 and 24.
            Assert.InRange(ProcessManager.TimeSpanFor24Hours.TotalMinutes, 23, 24);

            ProcessManager.TimeSpanFor24Hours = TimeSpan.FromSeconds(2); // as if 24 minutes had gone by
            Harness.Until(() => Harness.Shown is View.LoginPage, "the log-out");
        }

        // The sign-in service can't be had; its deep link back signs the user in through the web service.
        [Fact]
        public void SingleSignOnOpensTheSignInAddressAndTheDeepLinkSignsIn()
        {
            Harness.NewDevice();
            Harness.BehindActivation();
            using (var db = new LocalDB())
            {
                var settings = db.GetAppSettings();
                // The settings are rewritten by deleting every row and adding the changed copy
                // back, with both single sign-on flags set.
                settings.IsAzureSSO = true;
                settings.IsSignedByWorkDayAssertion = true;
                db.DeleteAllAppSetting();
                db.AddAppSettings(settings);
            }
            Harness.Start();

            // The identity parameter is Base64 of UTF-8 JSON holding an objectidentifier.
            string identity = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"objectidentifier\":\"00000000-0000-0000-0000-000000000001\"}"));
            // LoginByDeepLink is called the same way the link back into the program would call it.
            ProcessManager.LoginByDeepLink("/auth/azure", new Dictionary<string, string> { ["identity"] = identity });
            Harness.Until(() => Harness.Shown is Location01, "the location pick after the deep link", 60);
            using (var db = new LocalDB())
            {
                // The deep link marks the settings as signed in by Azure SSO and stores auditor as
                // the user.
                Assert.True(db.GetAppSettings().IsSignedByAzureSSO);
                Assert.Equal("auditor", db.GetUser().Name);
            }

            // On a later start with single sign-on on, the login tap opens the sign-in address
            // through Launcher. No credentials are typed.
            Harness.Start();
            Harness.Tap("ImgFor_Login");
            // The null-conditional call with == true treats "nothing opened yet" as not done, so
            // Until keeps polling.
            Harness.Until(() => Launcher.LastOpened?.ToString().Contains("/Customer/TEST0001/Azure/Saml/Login") == true, "the sign-in address opened");
        }

        // An audit broken off after NavParams.SaveNavParams is offered at the next start; OK reopens it, Ignore clears it.
        [Fact]
        public void InterruptedAuditIsOfferedAgain()
        {
            Harness.SignIn();
            // Puts an audit in progress on tier 1 at North Site (11). SaveNavParams stores it
            // under the "NavParams" preference that is checked below.
            NavParams.AuditNpk = 1;
            NavParams.AuditTitle = "Workplace Safety Inspection";
            NavParams.LocationLevel = 1;
            NavParams.Ltier01 = 11;
            NavParams.T1_FIELD02 = "North Site";
            NavParams.AuditStartTime = DateTime.Now;
            NavParams.SaveNavParams();

            Harness.Start();
            Harness.Tap("ImgFor_Login");
            Harness.Until(() => Harness.Texts.Contains("An Unsaved Audit was found"), "the recovery offer");
            Assert.Contains("Workplace Safety Inspection", Harness.Texts);
            // Ignore removes the stored "NavParams" preference.
            Harness.Tap("BtnFor_IgnoreRecoveryMode");
            Harness.Until(() => Preferences.Get("NavParams", null) == null, "the saved place cleared");

            // The audit's saved note comes back with it.
            using (var db = new LocalDB())
                db.AddLSaved_Audits(new LSaved_Audit { Status = "I", Audit_Npk = 1, Tier_Level = 1, Tier_Npk = 11, User_Npk = db.GetUser().UserID, AuditDateTimeStart = DateTime.Now, Audit_Notes = "Gate left open" });
            // The earlier Ignore cleared the stored place, so it is saved again.
            NavParams.SaveNavParams();
            Harness.Start();
            Harness.Tap("ImgFor_Login");
            Harness.Until(() => Harness.Texts.Contains("An Unsaved Audit was found"), "the recovery offer");
            // OK reopens the audit at its survey, and the saved note appears in the note editor.
            Harness.Tap("BtnFor_RecoveryModeOK");
            Harness.Until(() => Harness.Shown is View.SurveyLevel1, "the survey reopened");
            Harness.Until(() => Harness.Find<Editor>("EditorFor_AuditNote").Text == "Gate left open", "the saved note");
        }

        // The FREEMODE rule: the guest signs in as the built-in user, in free mode, and names itself first.
        [Fact]
        public void GuestSignsInInFreeModeAfterGivingADisplayName()
        {
            Harness.NewDevice();
            Harness.Start();
            // Takes the guest path of the earlier fact, which writes the guest user and the
            // FREEMODE rule.
            Harness.Tap("BtnFor_ContinueAsGuest");
            Harness.Tap("BtnFor_StartAsGuest");
            Harness.Until(() => Harness.Find<Label>("LblFor_GuestModeMessage").IsVisible, "the guest message");
            Harness.BehindActivation("7655D68D"); // the free activation can't be had here

            Harness.Start();
            Harness.Tap("ImgFor_Login");
            // The guest user has no display name yet, so the popup asks for one before going on.
            Harness.Until(() => Harness.Find<Frame>("GFor_DisplayNamePopUp").IsVisible, "the display-name popup", 60);
            Assert.True(App.IsFreeMode);
            Harness.Type("TbxFor_DisplayNamePopUp", "Guest Tester");
            Harness.Tap("BtnFor_DisplayNamePopUpContinue");
            Harness.Until(() => Harness.Shown is Location01, "the location pick");
            // The stored user keeps the name "audits" and takes the display name typed into the
            // popup.
            using (var db = new LocalDB()) Assert.Equal(("audits", "Guest Tester"), (db.GetUser().Name, db.GetUser().cDisplay_name));
        }

        // A saved audit goes up with its answers; the waiting banner counted it and it is marked sent.
        [Fact]
        public void SavedAuditIsUploadedFromTheLoginPage()
        {
            Harness.NewDevice();
            Harness.BehindActivation();
            int npk;
            using (var db = new LocalDB())
            {
                // AddLSaved_Audits returns the new key, and the result and pre/post rows link to
                // it through nlink. The GUID in the name lets this audit's upload be picked out
                // later.
                npk = db.AddLSaved_Audits(new LSaved_Audit { Status = "N", Audit_Npk = 1, Audit_Name = "Upload " + Guid.NewGuid().ToString("N"), Tier_Level = 1, Tier_Npk = 11, User_Npk = 1, DisplayName = "Test Auditor", AuditDateTimeStart = DateTime.Now, AuditDateTimeFinish = DateTime.Now });
                db.AddLSaved_Results(new LSaved_Result { nlink = npk, sl1_npk = 101, sl2_npk = 111, sl3_npk = 0, canswer = "Yes", cnotes = "" });
                db.AddLSaved_PrePosts(new LSaved_PrePost { nlink = npk, nquestion_link = 601, type = 0, canswer = "Sunny" });
            }
            // An earlier guest fact can leave the static IsFreeMode true, so it is cleared before
            // Start.
            App.IsFreeMode = false;
            Harness.Start();
            // The banner counts the one audit with status "N".
            Harness.Until(() => Harness.Texts.Contains("1 Upload Waiting"), "the waiting banner");

            Harness.Tap("ImgFor_Upload");

            // Each poll opens its own LocalDB, so every check sees the current rows.
            Harness.Until(() => { using (var db = new LocalDB()) return db.GetAllLSaved_Audits().Single().Status == "S"; }, "the audit marked sent");
            // Uploads holds each request under a key. The audit's key is what its results and
            // pre/post rows must carry as nlink.
            var audit = Harness.Uploads("PostSavedAudit").Single(a => a.Value.ToJsonString().Contains("Upload "));
            Assert.Contains(Harness.Uploads("PostSavedResult"), r => $"{r.Value["nlink"]}" == audit.Key);
            Assert.Contains(Harness.Uploads("PostSavedPrePost"), r => $"{r.Value["nlink"]}" == audit.Key && $"{r.Value["canswer"]}" == "Sunny");
            // The processing request is keyed by the same audit.
            Assert.True(Harness.Uploads("ProcessingAudit").ContainsKey(audit.Key));
        }

        // With no audit waiting, hazards go up, then the completed existing actions.
        [Fact]
        public void HazardsThenExistingActionsAreUploadedFromTheLoginPage()
        {
            Harness.NewDevice();
            Harness.BehindActivation();
            // The same unique text is the hazard's note and the existing action's comment, so each
            // upload can be found by it.
            string note = "Hazard " + Guid.NewGuid().ToString("N");
            using (var db = new LocalDB())
            {
                db.AddHazardHunter(new LHazardHunter { Status = "N", Audit_Npk = 2, nTierLevel = 1, nTierNpk = 11, PrePostData = "", Note = note, datetime = DateTime.Now, DisplayName = "Test Auditor" });
                db.AddOneExisting_Action(new LExisting_Actions { Act_Npk = 301, Audit_Npk = 1, Tier = 1, Tier_Npk = 11, CActions = "Repair the loose handrail", cActionType = "S", cActionType_Temp = "O" });
                // The saved existing action points at action 301, added just above.
                db.AddLSaved_Existing_Action(new LSaved_Existing_Action { Existing_Action_Npk = 301, Comment = note, Status = 1, DtStamp = DateTime.Now, DTForUndertaken = DateTime.Now });
            }
            App.IsFreeMode = false;
            Harness.Start();
            // With no saved audit waiting, the banner counts the one saved existing action.
            Harness.Until(() => Harness.Texts.Contains("1 Existing Action Upload Waiting"), "the waiting banner");

            int before = Platform.Dialogs.Count;
            var first = Harness.Shown;
            Harness.Tap("ImgFor_Upload");
            // The first upload tap sends only the hazards, and its result dialog counts them.
            var done = Harness.NextDialog(before, "the hazard upload result");
            Assert.Equal("1 Hazards Uploaded", done.Message);
            done.Answer(true);
            Assert.Contains(Harness.Uploads("PostHazardHunter"), h => $"{h.Value["Note"]}" == note);

            // Answering leads to a new login page; the wait compares against the page from before
            // the tap.
            Harness.Until(() => Harness.Shown != first, "the login page reloaded");
            Harness.Tap("ImgFor_Upload");
            // The second tap sends the existing action and empties both existing-action tables.
            Harness.Until(() => { using (var db = new LocalDB()) return !db.GetAllExisting_Actions().Any() && !db.GetAllLSaved_Existing_Actions().Any(); }, "the existing action sent");
            Assert.Contains(Harness.Uploads("PostExistingAction"), a => $"{a.Value["Comment"]}" == note);
            // The hazard sent by the first tap is marked "S".
            using (var db = new LocalDB()) Assert.Equal("S", db.GetAllHazardHunter().Single().Status);
        }

        // A hazard the service does not take stays waiting for the next upload.
        [Fact]
        public void AHazardTheServiceDoesNotTakeStaysWaiting()
        {
            Harness.NewDevice();
            Harness.BehindActivation();
            using (var db = new LocalDB())
                db.AddHazardHunter(new LHazardHunter { Status = "N", Audit_Npk = 2, nTierLevel = 1, nTierNpk = 11, PrePostData = "", Note = "Loose cable", datetime = DateTime.Now, DisplayName = "Test Auditor" });
            App.IsFreeMode = false;
            Harness.Start();
            // The address is changed after Start so that this upload, not the page's start, meets
            // a service that cannot be reached.
            App.WebServiceUrl = "http://127.0.0.1:9/api/";
            int before = Platform.Dialogs.Count;
            Harness.Tap("ImgFor_Upload");
            var done = Harness.NextDialog(before, "the hazard upload result");
            // The message counts 0 hazards sent and 1 failed, then asks for another try from the
            // login page.
            Assert.Equal("0 Hazards Uploaded\n1 Hazard Uploads Failed.\n\nPlease upload again from the Login Screen.", done.Message);
            done.Answer(true);
            // The failed hazard keeps status "N".
            using (var db = new LocalDB()) Assert.Equal("N", db.GetAllHazardHunter().Single().Status);
        }

        // Twenty quick taps on the version label open the menu with the device's state; its wipes ask first.
        [Fact]
        public void HiddenMenuShowsTheDeviceStateAndWipesOnConfirm()
        {
            Harness.SignIn();
            // One saved audit with status "N" makes the menu show 1 awaiting upload.
            using (var db = new LocalDB()) db.AddLSaved_Audits(new LSaved_Audit { Status = "N", Audit_Npk = 1 });
            Harness.Start();
            // Nineteen taps leave the menu hidden; the twentieth opens it.
            for (int i = 0; i < 19; i++) Harness.Tap("LblFor_AntAds");
            Assert.False(Harness.Find<Grid>("GFor_Menu").IsVisible);
            Harness.Tap("LblFor_AntAds");
            Harness.Until(() => Harness.Find<Grid>("GFor_Menu").IsVisible, "the hidden menu");
            var info = Harness.Texts;
            // The menu's text lists each label with its value on the following line.
            Assert.Contains("Setup\nExist\nLast User\nauditor\nAwaiting Upload\n1", info);
            Assert.Contains(Harness.Web.BaseUrl.ToLower(), info);

            int before = Platform.Dialogs.Count;
            Harness.Choose("Delete Setup Data");
            // Declining the confirmation keeps the setup, as the non-empty audit list below shows.
            Harness.NextDialog(before, "the setup confirmation").Answer(false);
            Harness.Choose("Delete Saved Data");
            // Deleting saved data takes the saved audits but leaves the setup.
            Harness.NextDialog(before + 1, "the saved-data confirmation").Answer(true);
            using (var db = new LocalDB())
            {
                Assert.NotEmpty(db.GetAllAuditList());
                Assert.Empty(db.GetAllLSaved_Audits());
            }
            Harness.Choose("Delete Setup Data");
            Harness.NextDialog(before + 2, "the setup confirmation").Answer(true);
            using (var db = new LocalDB()) Assert.Empty(db.GetAllAuditList());

            Harness.Choose("Enter Activation Code"); // wipes everything without asking
            Assert.Contains("Please enter your Dravinix Customer Number", Harness.Texts);
            // After the wipe there is no user, no app settings and no service address.
            using (var db = new LocalDB()) Assert.Equal((null, null, null), (db.GetUser(), db.GetAppSettings(), db.GetServiceAdress().Address));
        }

        // "Send Diagnostic Data" sends the local database to the web service.
        [Fact]
        public void HiddenMenuSendsTheLocalDatabase()
        {
            Harness.StartBehindActivation();
            // Twenty taps open the hidden menu.
            for (int i = 0; i < 20; i++) Harness.Tap("LblFor_AntAds");
            // Answered makes the choice and answers the confirmation that follows.
            Harness.Answered(() => Harness.Choose("Send Diagnostic Data"), what: "the confirmation");
            Harness.Until(() => Harness.Texts.Contains("Upload Result : Success"), "the upload result");
            // The service stores the sent database as LocalDb.jpg in its files folder.
            byte[] sent = File.ReadAllBytes(Path.Combine(Harness.Web.FilesFolder, "LocalDb.jpg"));
            // A SQLite database file begins with the 16-byte header "SQLite format 3" plus a NUL;
            // the first 15 bytes are enough here.
            Assert.Equal("SQLite format 3", Encoding.ASCII.GetString(sent, 0, 15));
        }

        // "Mode" switches to Beta, whose address is empty, and back to Live, each after a warning.
        [Fact]
        public void HiddenMenuSwitchesTheMode()
        {
            Harness.StartBehindActivation();
            for (int i = 0; i < 20; i++) Harness.Tap("LblFor_AntAds");
            int before = Platform.Dialogs.Count;
            try
            {
                Harness.Choose("Mode");
                var sheet = Harness.NextDialog(before, "the mode sheet");
                // The sheet's title names the mode in use, Live at first.
                Assert.Contains("currently connected to the: Live", sheet.Title);
                sheet.Choose("Beta");
                Harness.NextDialog(before + 1, "the warning").Choose("Yes");
                Harness.NextDialog(before + 2, "the change notice").Answer(true);
                Assert.EndsWith("- Beta", Harness.Find<Label>("LblFor_AntAds").Text);
                // Beta has an empty address, so after the switch App.WebServiceUrl is empty.
                Assert.Equal("", App.WebServiceUrl);

                Harness.Choose("Mode");
                Harness.NextDialog(before + 3, "the mode sheet").Choose("Live");
                Harness.NextDialog(before + 4, "the warning").Choose("Yes");
                // The dialog at before + 5 is the change notice; it is answered through
                // Platform.Dialogs at the same index.
                Assert.Equal("Mode Changed to Live", Harness.NextDialog(before + 5, "the change notice").Title);
                Platform.Dialogs[before + 5].Answer(true);
                Assert.EndsWith("- Live", Harness.Find<Label>("LblFor_AntAds").Text);
                // Switching back to Live restores the Live address, and the label ends in "-
                // Live".
                Assert.Equal("https://transfer.example/api/", App.WebServiceUrl);
            }
            finally { App.WebServiceUrl = ""; }
        }

        // Background: a connection lost as an upload starts shows the upload failure popup.
        [Fact]
        public void ConnectionLostAsTheUploadStartsShowsTheFailurePopup()
        {
            Harness.StartBehindActivation();
            int before = Platform.Dialogs.Count;
            try
            {
                Harness.Tap("GFor_ExpanderButton002"); // the mini menu's upload
                // The network is cut right after the upload tap.
                Connectivity.SetNetworkAccess(NetworkAccess.None);
                // IsConnected follows the network change at once, and the failure popup is already
                // showing.
                Assert.False(App.IsConnected);
                Assert.True(Harness.Find<Frame>("GFor_ExceptionPopup").IsVisible);
                Assert.Contains("No Signal transfer later", Harness.Texts);
                // The upload's own alert comes later, so it is looked for among the dialogs after
                // before and answered.
                Harness.Until(() => Platform.Dialogs.Skip(before).Any(d => d.Title == "NO WIFI SIGNAL"), "the upload's no-signal alert");
                Platform.Dialogs.Skip(before).First(d => d.Title == "NO WIFI SIGNAL").Answer(true);
            }
            finally { Connectivity.SetNetworkAccess(NetworkAccess.Internet); }
            // After the finally block restores the network, IsConnected is true again.
            Assert.True(App.IsConnected);
        }

        // Background: the saved error logs are sent at sign-in and deleted once the service has them.
        [Fact]
        public void SignInSubmitsTheErrorLogs()
        {
            Harness.StartBehindActivation();
            string marker = "marker " + Guid.NewGuid().ToString("N");
            // Writes a unique marker into an error log before signing in.
            using (var fh = new FileHelper()) fh.WriteText(marker, "LoginTests");
            Harness.LogIn("auditor", "Password1");
            Harness.Until(() => Harness.Shown is Location01, "the location pick", 60);
            // The sign-in sent an error report holding the marker, and no remaining log file
            // contains it.
            Assert.Contains(Harness.Uploads("SubmitErrorReport"), r => $"{r.Value["ErrorDesc"]}".Contains(marker));
            using (var fh = new FileHelper()) Assert.DoesNotContain(fh.GetErrorLogs(), log => File.ReadAllText(log).Contains(marker));
        }

        /// <summary>Signs in as the auditor with the password and gives the dialog it brings up, unanswered.</summary>
        static Dialog LogIn(string password, string what)
        {
            // Counting the dialogs before signing in lets NextDialog return the first dialog the
            // sign-in opens.
            int before = Platform.Dialogs.Count;
            Harness.LogIn("auditor", password);
            return Harness.NextDialog(before, what);
        }
    }
}
