/*
 * Takes an earlier audit's outstanding actions through the ExistingAction page, reached either
 * from a survey question or from audit 1's "Existing Actions" button. The test then checks LocalDB
 * and the uploads Harness captured. Action 301 comes up first for follow-up and 302 follows to be
 * certified. The tests cover saving, abandoning, going back, and the two routes by which a
 * follow-up is uploaded.
 */
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms;
using Xamarin.Forms.PlatformStandIn;
using Xunit;

namespace QuaveVan.Tests
{
    public class ExistingActionTests
    {
        /// <summary>
        /// These getters call Find on every access, so they see the controls of whatever page is
        /// shown at that moment.
        /// </summary>
        static Button Save => Harness.Find<Button>("BtnFor_Save");
        static Button Abandon => Harness.Find<Button>("BtnFor_Abandon");
        static string Title => Harness.Find<Label>("LblFor_Title").Text;

        /// <summary>
        /// Single fails the test if act has no saved record or has more than one.
        /// </summary>
        static LSaved_Existing_Action Saved(int act)
        {
            using (var db = new LocalDB())
                return db.GetAllLSaved_Existing_Actions().Single(s => s.Existing_Action_Npk == act);
        }

        static LExisting_Actions Action(int act)
        {
            using (var db = new LocalDB())
                return db.GetAllExisting_Actions().Single(a => a.Act_Npk == act);
        }

        [Fact]
        public void CompletingThenCertifyingTheQuestionsActionsStoresThemAndReturnsToTheSurvey()
        {
            Harness.OpenOutstandingAction();
            Assert.Contains("Repair the loose handrail on the mezzanine stairs", Harness.Texts);
            // Save stays hidden until something is entered for the action.
            Assert.False(Save.IsVisible);
            // A photo deleted and taken again is stored once.
            Harness.TakePhoto("Btn1", "rail");
            Harness.Tap("BtnFor_DrawDone");
            Harness.Answered(() => Harness.Tap("BtnFor_Delete"), what: "the delete question");
            Harness.TakePhoto("Btn1", "rail again");
            Harness.Tap("BtnFor_DrawDone");
            Harness.Tap("BtnFor_Done");
            Harness.Type("EditorFor_What_was_Undertaken", "Handrail re-fixed");
            Assert.True(Save.IsVisible && Abandon.IsVisible);
            Harness.Tap("BtnFor_Save");

            // The question's next outstanding action, one to certify, follows on the same page.
            Harness.Until(() => Title == "Action - Certify", "the action to certify");
            // The certify step relabels the buttons and hides Save again until a certifier comment
            // is typed.
            Assert.Equal(new[] { "Certify Reject", "Certify" }, new[] { Abandon.Text, Save.Text });
            Assert.False(Save.IsVisible);
            Harness.Tap("BtnFor_AuditNoteAndPhoto");
            Harness.Until(() => Harness.Find<Frame>("FrmFor_AuditNoteContainer").IsVisible, "the audit note of the next action");
            Harness.Press("CLOSE");
            Harness.Type("EditorFor_CertifiersComment", "Checked on site");
            Harness.Tap("BtnFor_Save");
            Harness.Until(() => Harness.Shown is View.SurveyLevel1, "the survey");

            // The followed-up action is stored with status 1 and its comment. The certified one
            // gets 2, the certifier's comment and the auditor's name.
            Assert.Equal((1, "Handrail re-fixed"), (Saved(301).Status.Value, Saved(301).Comment));
            // A PhotoName with no "|" is how this test checks that the photo was stored once.
            Assert.DoesNotContain("|", Saved(301).PhotoName);
            Assert.Equal((2, "Checked on site"), (Saved(302).Status.Value, Saved(302).Comment));
            Assert.Equal("Test Auditor", Saved(302).Display_Name);
            Assert.Equal(new[] { "S", "S" }, new[] { Action(301).cActionType, Action(302).cActionType });
            using (var db = new LocalDB())
                Assert.False(db.GetAllSurvey_Levels().Single(q => q.OriginNPK == 112).lEAOn);
        }

        [Fact]
        public void AbandoningKeepsTheActionOutstandingAnswersTheQuestionLowestAndOpensTheActionPage()
        {
            Harness.OpenOutstandingAction();
            Harness.Type("EditorFor_What_was_Undertaken", "Parts on order");
            // Counting the dialogs first lets NextDialog wait for one raised by this tap rather
            // than an earlier one.
            int before = Platform.Dialogs.Count;
            Harness.Tap("BtnFor_Abandon");
            var notice = Harness.NextDialog(before, "the notice");
            Assert.StartsWith("Because this action is still outstanding", notice.Message);
            // Answering the notice true moves on to the question's next action.
            notice.Answer(true);
            Harness.Until(() => Title == "Action - Certify", "the next action of the question");

            Harness.Type("EditorFor_CertifiersComment", "Not fitted");
            Harness.Answered(() => Harness.Tap("BtnFor_Abandon"), what: "the notice");
            Harness.Until(() => Harness.Shown is View.ActionPage, "the corrective action page");

            // Both abandoned actions keep their comments with status 0, and the question is
            // answered "No".
            Assert.Equal((0, "Parts on order"), (Saved(301).Status.Value, Saved(301).Comment));
            Assert.Equal((0, "Not fitted"), (Saved(302).Status.Value, Saved(302).Comment));
            using (var db = new LocalDB())
                Assert.Equal("No", db.GetAllSurvey_Levels().Single(q => q.OriginNPK == 112).CAnswer);
        }

        [Fact]
        public void FromTheAuditListAbandonMarksTheActionIncompleteAndBackLeavesTheNextOutstanding()
        {
            Harness.OpenExistingActionsOfAudit1();
            Harness.Type("EditorFor_What_was_Undertaken", "Parts on order");
            Harness.Answered(() => Harness.Tap("BtnFor_Abandon"), what: "the notice");
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list");
            // Abandoning from the audit list returns there and marks the action "I".
            Assert.Equal(("I", 0), (Action(301).cActionType, Saved(301).Status.Value));

            Harness.PressExistingActionsOfAudit1();
            // Pressing again shows the certify step. Going back from it leaves action 302 marked
            // "C".
            Assert.Equal("Action - Certify", Title);
            Harness.Tap("ImgFor_Back");
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list");
            Assert.Equal("C", Action(302).cActionType);
        }

        [Fact]
        public void FollowingUpFromTheAuditListThenUploadingFromTheLoginScreenSendsTheAction()
        {
            Harness.OpenExistingActionsOfAudit1();
            Harness.Type("EditorFor_What_was_Undertaken", "Handrail re-fixed");
            Harness.Tap("BtnFor_Save");
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list");
            Harness.Tap("BtnFor_Back");
            Harness.Until(() => Harness.Shown is Location01, "the location pick");
            Harness.Tap("ImgFor_Back");
            // On the login screen the upload icon shows while the follow-up waits to be sent.
            Harness.Until(() => Harness.Shown is View.LoginPage && Harness.Find<Image>("ImgFor_Upload").IsVisible, "the upload waiting on the login screen");
            Harness.Tap("ImgFor_Upload");

            // The upload counts as confirmed once no saved follow-up remains. The last
            // PostExistingAction payload carries the key, the comment and status 1, and action 301
            // is then gone locally.
            Harness.Until(() => { using (var db = new LocalDB()) return !db.GetAllLSaved_Existing_Actions().Any(); }, "the upload confirmed");
            var sent = Harness.Uploads("PostExistingAction").Select(kv => kv.Value).Last();
            Assert.Equal((301, "Handrail re-fixed", 1), ((int)sent["Existing_Action_Npk"], (string)sent["Comment"], (int)sent["Status"]));
            using (var db = new LocalDB())
                Assert.DoesNotContain(db.GetAllExisting_Actions(), a => a.Act_Npk == 301);
        }

        [Fact]
        public void TheFollowUpGoesUpWithTheNextAuditUploaded()
        {
            Harness.OpenExistingActionsOfAudit1();
            Harness.Type("EditorFor_What_was_Undertaken", "Handrail re-fixed");
            Harness.Tap("BtnFor_Save");
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list");
            // Here the follow-up is not sent from the login screen; it goes up with the Vehicle
            // Check audit answered, uploaded and signed in this test.
            Harness.TapRow("ListViewFor_Audits", "Vehicle Check");
            Harness.SurveyShown();
            Harness.AnswerVehicleCheck();
            Harness.UploadNow();
            Harness.Sign("Sam Driver");
            Harness.Until(() => Harness.Shown is View.AuditPage, "the audit list after the upload");

            var sent = Harness.Uploads("PostExistingAction").Select(kv => kv.Value).Last();
            Assert.Equal((301, "Handrail re-fixed"), ((int)sent["Existing_Action_Npk"], (string)sent["Comment"]));
            // After that upload, the saved record remains with status 3.
            Assert.Equal(3, Saved(301).Status);
        }
    }
}
