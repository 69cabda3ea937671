using System.IO;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms;
using Xunit;

namespace QuaveVan.Tests
{
    /// <summary>The summary of a completed audit, its upload, save for later, abandon and free-mode report.</summary>
    public class SummaryTests
    {
        /// <summary>Does what a person does, and answers the dialog it brings up; gives its title and message.</summary>
        static string Answered(System.Action act, bool accept = true)
        {
            // Joins the trimmed title and the message with a space, then trims again. NO WIFI
            // SIGNAL with No Signal transfer later gives NO WIFI SIGNAL No Signal transfer later.
            // A dialog with an empty title yields just its message.
            var dialog = Harness.Answered(act, accept);
            return (dialog.Title.Trim() + " " + dialog.Message).Trim();
        }

        static LSaved_Audit Saved()
        {
            // Single fails the test unless exactly one audit is saved.
            using (var db = new LocalDB())
                return db.GetAllLSaved_Audits().Single();
        }

        [Fact]
        public void UploadAfterTheSignatureSendsTheAuditAndReturnsToTheAuditList()
        {
            // One No among the audit's four questions. Upload first asks for the signature, and
            // signing sends the audit and returns to AuditPage.
            Harness.ToSummary(answers: ("Walkways are clear of obstructions", "No"));
            Harness.Tap("BtnFor_Upload");
            Assert.Contains("Auditor signature\nName\nComments", Harness.Texts);
            Harness.Sign("Ann Upload");
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list");

            Assert.Equal("S", Saved().Status);
            // Uploads are keyed records per service. The audit is found by its signature name and
            // its results by nlink equal to the audit's key. The corrective action is matched by
            // nLink equal to the key of the No result. The audit must also be listed under
            // ProcessingAudit, and the signature file it names must be in the web files folder.
            var (key, audit) = Harness.Uploads("PostSavedAudit").Single(a => (string)a.Value["Signature1_Name"] == "Ann Upload");
            var results = Harness.Uploads("PostSavedResult").Where(r => $"{r.Value["nlink"]}" == key).ToList();
            Assert.Equal(new[] { "No", "Yes", "Yes", "Yes" }, results.Select(r => (string)r.Value["canswer"]).OrderBy(a => a));
            // The corrective action raised on the negative answer goes up with its result.
            string negative = results.Single(r => (string)r.Value["canswer"] == "No").Key;
            Assert.Contains(Harness.Uploads("PostSavedAction"), a => $"{a.Value["nLink"]}" == negative && !string.IsNullOrEmpty((string)a.Value["cAction"]));
            Assert.True(Harness.Uploads("ProcessingAudit").ContainsKey(key));
            Assert.True(File.Exists(Path.Combine(Harness.Web.FilesFolder, (string)audit["Signature1"])), "the signature file");
        }

        [Fact]
        public void TheScoreAndTheColourFiltersShowTheAnswersAndModifyReturnsToTheSurveyOrTheActionPage()
        {
            Harness.ToSummary(answers: ("Walkways are clear of obstructions", "No"));
            // The score is the share of positive answers: three Yes of four gives 75%.
            // Housekeeping, with its No and one Yes, gives 50%, and Fire Safety, with two Yes,
            // gives 100%. The flag buttons count questions per colour: three for cmulti1 and one
            // for cmulti4.
            Assert.Contains("Audit Score: 75%", Harness.Texts);
            Assert.Equal(new[] { "Housekeeping 50%", "Fire Safety 100%" }, Harness.ShownViews<ListView>().First().TemplatedItems.Select(c => ((TextCell)c).Text + " " + ((TextCell)c).Detail));
            Assert.Equal(("3", "1"), (Harness.Find<Button>("BtnFor_FlagFor_cmulti1_color").Text, Harness.Find<Button>("BtnFor_FlagFor_cmulti4_color").Text));

            // A flag lists its questions. Modifying a positive one returns to SurveyLevel1, with
            // the modify record pointing at question 112 on level 2. Modifying the negative one
            // instead opens its corrective actions.
            Harness.Tap("BtnFor_FlagFor_cmulti1_color");
            Assert.Equal(new[] { "Extinguishers", "Handrails", "Fire exits" }.OrderBy(t => t), Harness.Find<ListView>("listViewFor_Slevel1").TemplatedItems.Select(c => ((TextCell)c).Text).OrderBy(t => t));
            Harness.TapRow("listViewFor_Slevel1", "Handrails");
            Harness.Tap("BtnFor_Modify");
            Harness.Until(() => Harness.Shown is View.SurveyLevel1, "the survey");
            using (var db = new LocalDB())
                Assert.Equal((112, 2), (db.GetModify().SLevel2_Npk, db.GetModify().SurveyLevel));

            // Declining the all-completed dialog leads back to the summary, so the second flag can
            // be checked.
            Answered(() => Harness.Tap("BtnFor_AllComplated"), accept: false);
            Harness.Until(() => Harness.Shown is View.SummaryPage, "the summary again");
            Harness.Tap("BtnFor_FlagFor_cmulti4_color");
            Assert.Equal(new[] { "Walkways" }, Harness.Find<ListView>("listViewFor_Slevel1").TemplatedItems.Select(c => ((TextCell)c).Text));
            Harness.TapRow("listViewFor_Slevel1", "Walkways");
            Harness.Tap("BtnFor_Modify");
            Harness.Until(() => Harness.Shown is View.ActionPage, "the corrective actions");
            Assert.Contains("Walkways are clear of obstructions", Harness.Texts);
        }

        [Fact]
        public void WithTheConnectionOffTheSummaryHidesUploadAndContinueSavesTheSignedAuditForTheLoginPagesUpload()
        {
            // The upload count is taken first, so the test can show the offline flow sends no
            // audit.
            int uploads = Harness.Uploads("PostSavedAudit").Count;
            // Offline, reaching the summary raises the no-signal dialog and hides Upload. Continue
            // still asks for the signature, and signing stores the audit as N with its signature
            // name.
            Assert.Equal("NO WIFI SIGNAL No Signal transfer later", Answered(() => Harness.ToSummary(offline: true)));
            Assert.False(Harness.Find<Button>("BtnFor_Upload").IsVisible);

            Harness.Tap("BtnFor_Continue");
            Assert.Contains("Auditor signature", Harness.Texts);
            Assert.Equal("Saved Results stored to upload later", Answered(() => Harness.Sign("Ann Later")));
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list");

            var saved = Saved();
            Assert.Equal(("N", "Ann Later"), (saved.Status, saved.Signature1_Name));
            Assert.Equal(uploads, Harness.Uploads("PostSavedAudit").Count);
            // Backing out to the login page reveals its upload image for the stored audit.
            Harness.Tap("BtnFor_Back");
            Harness.Until(() => Harness.Shown is Location01, "the location pick");
            Harness.Tap("ImgFor_Back");
            Harness.Until(() => Harness.Shown is View.LoginPage && Harness.Find<Image>("ImgFor_Upload").IsVisible, "the login page's upload");
        }

        // A retake the camera does not complete keeps the audit's photo.
        [Fact]
        public void ACancelledRetakeKeepsTheAuditPhoto()
        {
            Harness.ToSummary();
            Harness.Tap("BtnFor_AuditNoteAndPhoto");
            // The first press takes a photo from the harness path, and the test waits until audit
            // 1's record holds it. The path is then cleared so the retake finds no camera, and the
            // photo stored earlier must still exist.
            Plugin.Media.CrossMedia.NextPhotoPath = Harness.Photo("bay");
            Harness.Press("Camera");
            string photo = null;
            Harness.Until(() => { using (var db = new LocalDB()) return !string.IsNullOrEmpty(photo = db.GetSpecificAuditByNpk(1).AuditPhotoPath); }, "the audit photo");
            Plugin.Media.CrossMedia.NextPhotoPath = null;
            Assert.Equal("No Camera :( No Camera Awailable", Answered(() => Harness.Press("Retake")));
            Assert.True(File.Exists(photo));
        }

        [Fact]
        public void AbandonInFreeModeWarnsThenClearsTheAudit()
        {
            Harness.ToSummary("audits", "audits");
            // In free mode, Upload reads Generate Report and Continue reads Abandon.
            Assert.Equal(("Generate Report", "Abandon"), (Harness.Find<Button>("BtnFor_Upload").Text, Harness.Find<Button>("BtnFor_Continue").Text));

            // A pick made on another audit's question stays.
            var otherAudits = new Lweb_audit_setup_lookup { question_link = 605, caption = "Visitors", IsSelected = true };
            // Question 605 belongs to the Hazard Spotting audit. Abandoning audit 1 clears that
            // audit's pre and post answers but must leave this pick selected.
            using (var db = new LocalDB()) db.AddPrePostLookup(otherAudits);

            // Abandon warns first. Declining keeps the summary shown; accepting deletes the saved
            // audit and returns to Location01.
            Assert.StartsWith("WARNING", Answered(() => Harness.Tap("BtnFor_Continue"), accept: false));
            Assert.IsType<View.SummaryPage>(Harness.Shown);
            Assert.StartsWith("WARNING", Answered(() => Harness.Tap("BtnFor_Continue")));
            Harness.Until(() => Harness.Shown is Location01, "the location pick");

            using (var db = new LocalDB())
            {
                Assert.Empty(db.GetAllLSaved_Audits());
                Assert.All(db.GetAllPrePostQuestions().Where(q => q.audit_link == 1), q => Assert.Equal("", q.CAnswer));
                Assert.True(db.GetAllPrePostLookup().Single(l => l.npk == otherAudits.npk).IsSelected);
            }
        }

        [Fact]
        public void FreeModeSendsTheReportToAMatchingValidEmail()
        {
            Harness.ToSummary("audits", "audits");
            // E-mail me asks for the address twice. Leaving the first entry holding an incomplete
            // address brings up a dialog that quotes it. Continue is enabled only while both
            // entries match, and the test clicks it directly.
            Harness.Tap("BtnFor_Upload");
            Assert.Contains("How do you want the Report?", Harness.Texts);
            Harness.Press("E-mail me");

            Harness.Type("EntrFor_EmailMe", "guest@example");
            Assert.Equal("Please check the E-Mail: 'guest@example' and try again.", Answered(() => Harness.LeaveEntry("EntrFor_EmailMe")));
            Harness.Type("EntrFor_EmailMe", "guest@example.com");
            var send = Harness.ShownViews<Button>().Single(b => b.Text == "Continue");
            Harness.Type("EntrFor_RepeatEmail", "guest@example.com");
            Assert.True(send.IsEnabled);
            Harness.Type("EntrFor_RepeatEmail", "guest@example.org");
            Assert.False(send.IsEnabled);
            Harness.Type("EntrFor_RepeatEmail", "guest@example.com");
            send.SendClicked();
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list");

            Assert.Equal("S", Saved().Status);
            // The report choice travels in the audit's Rules as bar-separated key:value pairs:
            // free mode on, report by e-mail on, return of the generated report off, then the
            // address.
            Assert.Contains(Harness.Uploads("PostSavedAudit"), a => (string)a.Value["Rules"] == "IsFreeMode:true|IsReportToEmail:true|IsReturnGeneratedReport:false|EmailAddress:guest@example.com");
        }

        [Fact]
        public void FreeModeNeedsTheConnectionForTheReport()
        {
            // Without a connection, the report message appears both on reaching the summary and on
            // Upload, and the audit stays I.
            Assert.Equal("NO WIFI SIGNAL You need internet connection to generate Report", Answered(() => Harness.ToSummary("audits", "audits", offline: true)));
            Assert.Equal("NO WIFI SIGNAL You need internet connection to generate Report", Answered(() => Harness.Tap("BtnFor_Upload")));
            Assert.Equal("I", Saved().Status);
        }

        [Fact]
        public void FreeModeShowsTheReportLinkTheServiceReturns()
        {
            // Another audit's unfinished entry, stored first, is left as it is.
            var other = new LSaved_Audit { Status = "I", Audit_Npk = 3, AuditDateTimeStart = System.DateTime.Now };
            // The other audit is stored inside the signedIn callback, ahead of this one, so the
            // report flow must find audit 1 among two saved entries. The other entry's Rules must
            // stay null.
            Harness.ToSummary("audits", "audits", signedIn: () => { using (var db = new LocalDB()) db.AddLSaved_Audits(other); });
            Harness.Tap("BtnFor_Upload");
            Harness.Press("Download");
            Harness.Until(() => Harness.ShownViews<WebView>().Any(), "the report");

            // Download shows a WebView whose address ends in _npk= and the upload key. It must
            // equal the service base plus Report?_npk= and that key, and that upload's Rules ask
            // for the report back. Close then returns to AuditPage.
            string link = ((UrlWebViewSource)Harness.ShownViews<WebView>().Single().Source).Url;
            string key = link.Split("_npk=")[1];
            Assert.Equal(Harness.Web.BaseUrl + "Report?_npk=" + key, link);
            Assert.Contains("IsReturnGeneratedReport:true", (string)Harness.Uploads("PostSavedAudit")[key]["Rules"]);
            using (var db = new LocalDB())
            {
                Assert.Equal("S", db.GetAllLSaved_Audits().Single(a => a.Audit_Npk == 1).Status);
                Assert.Null(db.GetAllLSaved_Audits().Single(a => a.npk == other.npk).Rules);
            }
            Harness.Press("Close");
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list");
        }
    }
}
