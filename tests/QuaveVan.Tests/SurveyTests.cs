/*
 * Drives SurveyLevel1 through Harness and checks LocalDB after each step. It reads answers and
 * colours from the SSurvey_LevelMerged rows of questions and their sections, along with saved
 * audits, results and uploads. Sections are opened by tapping their title. Questions are answered
 * by a choice, or by a typed, dated, rated or multi-select dialog saved with the custom save
 * button. Later tests return to an audit later, abandon it, sign and upload it, or complete it
 * offline, checking the Status each saved audit takes.
 */
using System.IO;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms;
using Xamarin.Forms.PlatformStandIn;
using Xunit;

namespace QuaveVan.Tests
{
    /// <summary>
    /// Conducting an audit on SurveyLevel1, pausing it, abandoning it and completing it.
    /// Audit 1 "Workplace Safety Inspection" has pre and post questions and an outstanding action; audit 3
    /// "Vehicle Check" has none of them, a yes/no section of typed questions and one signature.
    /// </summary>
    public class SurveyTests
    {
        /// <summary>
        /// Reads the row again from a new LocalDB on each call. Single fails when OriginNPK matches
        /// no row or several.
        /// </summary>
        static SSurvey_LevelMerged Question(int npk)
        {
            using (var db = new LocalDB())
                return db.GetAllSurvey_Levels().Single(q => q.OriginNPK == npk);
        }

        /// <summary>
        /// Tapping the question brings up its choices, and the choice is then pressed by its text.
        /// </summary>
        static void Answer(string question, string choice)
        {
            Harness.TapQuestion(question);
            Harness.Press(choice);
        }

        /// <summary>
        /// Taps a button that asks for confirmation, then accepts the dialog.
        /// </summary>
        static void Confirm(string button) => Harness.Answered(() => Harness.Tap(button), what: "the confirmation");

        [Fact]
        public void AnswersAreKeptOnTheirQuestionsAndColourTheirSections()
        {
            Harness.OpenSurvey();
            Harness.TapQuestion("Housekeeping");
            // Yes leads on to the photo and note steps: a picked image in the first slot, Done on
            // the drawing page, a note for that image, then the question's own note. All of it is
            // stored on question 111 when saved.
            Answer("Walkways are clear of obstructions", "Yes");
            Harness.TakePhoto("Btn1", "walkway", pick: true);
            Harness.Tap("BtnFor_DrawDone");
            Harness.Type("EditorFor_Img1Note", "Pallet moved");
            Harness.Tap("BtnFor_Done");
            Harness.Type("EntryFor_CNote", "Checked both aisles");
            Harness.Tap("BtnFor_CustomDialog_Save");

            // An answered question takes App.Color001. Its photo path carries a marker the test
            // removes before checking the file, and the photo note keeps the same marker.
            // Housekeeping, with one of its questions answered, takes App.Color002.
            var walkways = Question(111);
            Assert.Equal(("Yes", App.Color001, "Checked both aisles"), (walkways.CAnswer, walkways.CColor, walkways.CNote));
            Assert.True(File.Exists(walkways.CPhoto.Replace("{-1-}", "")));
            Assert.Contains("{-1-}Pallet moved", walkways.PhotoNotes);
            Assert.Equal(App.Color002, Question(101).CColor);
            Assert.Contains("Walkways are clear of obstructions\nYes", Harness.Texts);

            Harness.TapQuestion("Fire Safety");
            // OK inside a question stores Yes. Fire Safety, with both its questions answered,
            // takes App.Color001.
            Harness.TapInQuestion("Fire extinguishers are in date", "OK");
            Harness.TapInQuestion("Fire exits are signed and unlocked", "OK");
            Assert.Equal("Yes", Question(122).CAnswer);
            Assert.Equal(App.Color001, Question(102).CColor);

            Harness.TapQuestion("Housekeeping");
            Harness.TapQuestion("Walkways are clear of obstructions");
            // After confirmation, clearing resets answer, colour and photo to empty, White and
            // empty.
            Confirm("BtnFor_Clear1");
            Assert.Equal(("", "White", ""), (Question(111).CAnswer, Question(111).CColor, Question(111).CPhoto));
        }

        [Fact]
        public void ANegativeAnswerOpensTheCorrectiveActionsAndAnOutstandingActionItsFollowUp()
        {
            Harness.OpenSurvey();
            Harness.TapQuestion("Housekeeping");
            // A No answer opens ActionPage, with NavParams holding the answer and question number
            // 111.
            Answer("Walkways are clear of obstructions", "No");
            Harness.Until(() => Harness.Shown is View.ActionPage, "the corrective action page");
            Assert.Equal(("No", 111), (NavParams.ChoosenAnswer, NavParams.SLNpk));

            Harness.Tap("BtnFor_GoBack");
            Harness.SurveyShown();
            // Handrails has an outstanding action, so tapping it opens ExistingAction showing that
            // action's text.
            Harness.ShowQuestion("Housekeeping", "Handrails are secure");
            Harness.TapQuestion("Handrails are secure");
            Harness.Until(() => Harness.Shown is View.ExistingAction, "the outstanding action");
            Assert.Contains("Repair the loose handrail on the mezzanine stairs", Harness.Texts);
        }

        [Fact]
        public void TypedAnswersCaptionAndAuditNoteAndPhotoAreKept()
        {
            Harness.OpenSurvey("Vehicle Check");
            // Answering Records Yes allows its caption to be edited, and the new caption is stored
            // as mdesc_long of 152.
            Harness.TapInQuestion("Records", "Yes");
            Harness.Type("EntrFor_NewAcaption", "Records of van 7");
            Harness.Tap("BtnFor_UpdateCaption");
            Assert.Equal("Records of van 7", Question(152).mdesc_long);

            Harness.TapQuestion("Driver name");
            Harness.Type("NotepadFor_TextType", "Sam Driver");
            Harness.Press("Continue");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Harness.TapQuestion("Mileage reading");
            Harness.Type("EntrFor_NumericType", "48213");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Harness.TapQuestion("Date of the last service");
            Harness.Tap("BtnFor_SelectTheDate");
            // The date is set on the picker directly. The stored answer is day, month and year,
            // each zero padded and separated by slashes.
            Harness.Find<DatePicker>("DPickerForQuestion").Date = new System.DateTime(2024, 3, 5);
            Harness.Tap("BtnFor_CustomDialog_Save");
            Harness.TapQuestion("Risk of the load shifting");
            // Taking the first severity row and the first likelihood row gives rating D.
            Harness.ChooseRow<object>("listViewFor_Severity", _ => true, select: true);
            Harness.ChooseRow<object>("listViewFor_Likelihood", _ => true, select: true);
            Harness.Tap("BtnFor_RiskContinue");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Harness.TapQuestion("Equipment carried");
            foreach (var option in new[] { "First aid kit", "Warning triangle" })
                Harness.ChooseRow<SelectableData<Lweb_audit_setup_lookup>>("ListviewFor_MultiSelect", o => o.Data.caption == option, select: true);
            Harness.Tap("BtnFor_CustomDialog_Save");

            Assert.Equal(new[] { "Sam Driver", "48213", "05/03/2024", "Risk Rating [D]", "First aid kit-Warning triangle" },
                new[] { 171, 172, 173, 174, 175 }.Select(n => Question(n).CAnswer));
            // With each of its questions answered, section 152 takes App.Color001.
            Assert.Equal(App.Color001, Question(152).CColor);

            Harness.Tap("BtnFor_AuditNoteAndPhoto");
            Harness.Until(() => Harness.Find<Editor>("EditorFor_AuditNote").IsVisible, "the audit note");
            Harness.Type("EditorFor_AuditNote", "Van parked at bay 3");
            // Take uses the harness photo path. CLOSE keeps the note in NavParams.AuditNotes and
            // the photo path on audit 3's record.
            Plugin.Media.CrossMedia.NextPhotoPath = Harness.Photo("van");
            Harness.Press("Take");
            Harness.Press("CLOSE");
            Harness.Until(() => NavParams.AuditNotes == "Van parked at bay 3", "the note kept");
            using (var db = new LocalDB())
                Assert.True(File.Exists(db.GetSpecificAuditByNpk(3).AuditPhotoPath));
        }

        [Fact]
        public void AnswerChecksKeepTheQuestionUnanswered()
        {
            Harness.OpenSurvey("Vehicle Check");
            Harness.TapInQuestion("Records", "Yes");

            Harness.TapQuestion("Mileage reading");
            int before = Platform.Dialogs.Count;
            // A letter typed into the numeric entry raises the check dialog and is removed,
            // leaving only the digits.
            Harness.Type("EntrFor_NumericType", "48a");
            Assert.Equal("Please type numeric characters only", Harness.NextDialog(before, "the numeric check").Message);
            Assert.Equal("48", Harness.Find<Editor>("EntrFor_NumericType").Text);
            // Each check below leaves its question unanswered. An empty number and a cleared text
            // show a notice label. A date never picked and a multi-select with nothing chosen
            // raise a dialog. Abandoning the risk question simply closes the dialog.
            Harness.Type("EntrFor_NumericType", "");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Assert.Equal("Please Enter numeric characters and hit save button", Harness.Find<Label>("LblFor_NotifyFor_NumericType").Text);

            Harness.TapQuestion("Driver name");
            Harness.Type("NotepadFor_TextType", "Sam");
            Harness.Press("Continue");
            Confirm("BtnFor_TextClear");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Assert.Equal("Please type Answer and hit save button", Harness.Find<Label>("LblFor_NotifyFor_TextType").Text);

            Harness.TapQuestion("Date of the last service");
            before = Platform.Dialogs.Count;
            Harness.Tap("BtnFor_CustomDialog_Save");
            Assert.Equal("Please select a Date", Harness.NextDialog(before, "the date check").Message);

            Harness.TapQuestion("Equipment carried");
            before = Platform.Dialogs.Count;
            Harness.Tap("BtnFor_CustomDialog_Save");
            Assert.Equal("Please choose one of the answer and hit save button", Harness.NextDialog(before, "the choice check").Message);

            Harness.TapQuestion("Risk of the load shifting");
            Confirm("BtnFor_CustomDialog_Abandon");
            Assert.False(Harness.Find<Xamarin.Forms.View>("CustomDialog").IsVisible);

            // None of 171 to 175 holds an answer, so section 152 does not take App.Color001.
            Assert.All(new[] { 171, 172, 173, 174, 175 }, n => Assert.True(string.IsNullOrEmpty(Question(n).CAnswer)));
            Assert.NotEqual(App.Color001, Question(152).CColor);
        }

        [Fact]
        public void ReturnToItLaterSavesTheAuditAndReopeningRestoresIt()
        {
            Harness.OpenSurvey();
            Harness.TapQuestion("Housekeeping");
            Answer("Walkways are clear of obstructions", "Yes");
            Harness.TakePhoto("Btn3", "walkway");
            Harness.Tap("BtnFor_DrawDone");
            Harness.Tap("BtnFor_Done");
            Harness.Tap("BtnFor_CustomDialog_Save");
            // The Base64 of the third image slot is kept, to compare once the audit is restored.
            string photo = Question(111).Photo_Base64For_Img3;
            Harness.Tap("ImgFor_Back");
            // Return to it later stores the audit as I, with tier level 1 and tier 11 and its Yes
            // result, and empties the live question.
            Confirm("BtnFor_ReturnToItLater");
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list");
            using (var db = new LocalDB())
            {
                var saved = db.GetAllLSaved_Audits().Single(a => a.Audit_Npk == 1);
                Assert.Equal(("I", 1, 11), (saved.Status, saved.Tier_Level, saved.Tier_Npk));
                Assert.Equal("Yes", db.GetAllLSaved_Results().Single(r => r.nlink == saved.npk).canswer);
            }
            Assert.Equal("", Question(111).CAnswer);

            Harness.TapRow("ListViewFor_Audits", "Workplace Safety Inspection");
            Harness.Until(() => Harness.Shown is View.PreAndPostPage, "the pre questions");
            Harness.Tap("BtnFor_AllComplated");
            Harness.SurveyShown();
            Assert.Equal(("Yes", App.Color001, photo), (Question(111).CAnswer, Question(111).CColor, Question(111).Photo_Base64For_Img3));
            Assert.Contains("Housekeeping", Harness.Texts);
            using (var db = new LocalDB())
                Assert.DoesNotContain(db.GetAllLSaved_Audits(), a => a.Audit_Npk == 1 && a.Status == "I");
        }

        [Fact]
        public void AbandonClearsTheAnswersAndTheSavedFollowUps()
        {
            Harness.OpenSurvey();
            Harness.TapQuestion("Housekeeping");
            Harness.TapInQuestion("Walkways are clear of obstructions", "OK");
            Harness.TapQuestion("Handrails are secure");
            // Following up the outstanding action stores an LSaved_Existing_Actions entry, which
            // abandon must remove.
            Harness.FollowUpOutstandingActions("Handrail bolted");
            Harness.SurveyShown();
            using (var db = new LocalDB())
                Assert.NotEmpty(db.GetAllLSaved_Existing_Actions());
            Harness.Tap("ImgFor_Back");
            int before = Platform.Dialogs.Count;
            Harness.Tap("BtnFor_AbandonOptions");
            var warning = Harness.NextDialog(before, "the warning");
            Assert.Equal("WARNING", warning.Title);
            // Accepting the warning empties the answers and sets them to White. It resets the
            // Housekeeping section to the tested colour and its plain caption and clears audit 1's
            // pre and post answers. It also sets each existing action's cActionType back to its
            // cActionType_Temp.
            warning.Answer(true);
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list");

            Assert.Equal(("", "White"), (Question(111).CAnswer, Question(111).CColor));
            Assert.Equal(("#949494", "Housekeeping"), (Question(101).CColor, Question(101).mdesc_long));
            using (var db = new LocalDB())
            {
                Assert.All(db.GetAllPrePostQuestions().Where(q => q.audit_link == 1), q => Assert.True(string.IsNullOrEmpty(q.CAnswer)));
                Assert.Empty(db.GetAllLSaved_Existing_Actions());
                Assert.All(db.GetAllExisting_Actions(), a => Assert.Equal(a.cActionType_Temp, a.cActionType));
            }
        }

        [Fact]
        public void AllCompletedSignsUploadsTheAuditAndMarksItSent()
        {
            Harness.OpenSurvey("Vehicle Check");
            Harness.TapQuestion("Vehicle");
            Answer("Tyres are in good condition", "Yes");
            Harness.TakePhoto("Btn1", "tyre");
            Harness.Tap("BtnFor_DrawDone");
            Harness.Tap("BtnFor_Done");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Harness.TapInQuestion("Records", "No");
            Harness.Tap("BtnFor_AuditNoteAndPhoto");
            Harness.Type("EditorFor_AuditNote", "Van 7");
            Harness.Press("CLOSE");

            Harness.UploadNow();
            Assert.Contains("Driver signature", Harness.Texts);
            // A typed name alone does not sign: Signature1 stays empty until the pad holds points,
            // and the next save then uploads the audit.
            Harness.Type("EntryFor_padView1", "Sam Driver");
            Harness.Tap("BtnFor_SignatureSave");
            using (var db = new LocalDB())
                Assert.Equal("", db.GetSpecificAuditByNpk(3).Signature1);
            Harness.Find<SignaturePad.Forms.SignaturePadView>("padView1").Points = new[] { new Point(2, 2), new Point(30, 18), new Point(60, 4) };
            Harness.Tap("BtnFor_SignatureSave");
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list after the upload");

            // The last upload for audit 3 carries the signature name and the audit note, and
            // exactly one result is linked to its key: question 161 with Yes. The signature file
            // must be found by its stored name without the last four characters. The photo must be
            // found by cPhoto without its first five characters, each as a file-name prefix. The
            // saved audit ends as S.
            var audit = Harness.Uploads("PostSavedAudit").Last(a => (int)a.Value["Audit_Npk"] == 3);
            Assert.Equal(("Sam Driver", "Van 7"), ((string)audit.Value["Signature1_Name"], (string)audit.Value["Audit_Notes"]));
            var result = Harness.Uploads("PostSavedResult").Single(r => r.Value["nlink"].ToString() == audit.Key).Value;
            Assert.Equal((161, "Yes"), ((int)result["sl2_npk"], (string)result["canswer"]));
            Assert.Contains(audit.Key, Harness.Uploads("ProcessingAudit").Select(p => p.Key));
            var files = Directory.GetFiles(Harness.Web.FilesFolder).Select(Path.GetFileName).ToList();
            Assert.Contains(files, f => f.StartsWith(((string)audit.Value["Signature1"])[..^4]));
            Assert.Contains(files, f => f.StartsWith(((string)result["cPhoto"])[5..]));
            using (var db = new LocalDB())
                Assert.Equal("S", db.GetAllLSaved_Audits().Single(a => a.Audit_Npk == 3).Status);
        }

        [Fact]
        public void AnAuditWithPostQuestionsGoesToThemAfterTheSignature()
        {
            Harness.OpenSurvey();
            Harness.TapQuestion("Housekeeping");
            Harness.TapInQuestion("Walkways are clear of obstructions", "OK");
            Harness.TapQuestion("Handrails are secure");
            Harness.FollowUpOutstandingActions("Handrail bolted");
            Harness.SurveyShown();
            Harness.ShowQuestion("Housekeeping", "Handrails are secure");
            Harness.TapInQuestion("Handrails are secure", "OK");
            Harness.TapQuestion("Fire Safety");
            Harness.TapInQuestion("Fire extinguishers are in date", "OK");
            Harness.TapInQuestion("Fire exits are signed and unlocked", "OK");

            Harness.UploadNow();
            Harness.Sign("Alex Auditor");
            Harness.Until(() => Harness.Shown is View.PreAndPostPage, "the post questions");
            Assert.Contains("Overall risk rating", Harness.Texts);
            using (var db = new LocalDB())
            {
                var saved = db.GetAllLSaved_Audits().Single(a => a.Audit_Npk == 1);
                Assert.Equal(("I", "Alex Auditor"), (saved.Status, saved.Signature1_Name));
                Assert.Equal(4, db.GetAllLSaved_Results().Count(r => r.nlink == saved.npk));
            }
        }

        [Fact]
        public void AllCompletedWithoutAConnectionSavesTheAuditAndOpensTheSummary()
        {
            Harness.OpenSurvey("Vehicle Check");
            Harness.AnswerVehicleCheck();
            Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.None);
            Harness.Until(() => !App.IsConnected, "the connection lost");
            Harness.Tap("BtnFor_AllComplated");
            Harness.Until(() => Harness.Shown is View.SummaryPage, "the summary");
            using (var db = new LocalDB())
            {
                var saved = db.GetAllLSaved_Audits().Single(a => a.Audit_Npk == 3);
                Assert.Equal("I", saved.Status);
                Assert.Equal("Yes", db.GetAllLSaved_Results().Single(r => r.nlink == saved.npk).canswer);
            }
        }
    }
}
