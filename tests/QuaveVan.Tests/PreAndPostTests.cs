/*
 * Drives the pre and post question page through Harness the way a person would, then reads LocalDB
 * afresh to check what each step stored. Each test opens an audit or its post stage and answers
 * questions by typing, choosing rows or taking a photo. It then checks the stored answer and its
 * colour, and where the all-completed button leads. The Question and Visible helpers open their
 * own database or look up a named element on every call. Assertions therefore see the state after
 * the last tap, not values held on by a page.
 */
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.View;
using Xamarin.Forms;
using Xamarin.Forms.PlatformStandIn;
using Xunit;

namespace QuaveVan.Tests
{
    /// <summary>The pre and post questions of an audit (PreAndPostPage).</summary>
    public class PreAndPostTests
    {
        /// <summary>
        /// Opens a new LocalDB on each call and returns the setup question whose OriginNpk matches.
        /// First throws when no question has that number, so a wrong number fails the test at once.
        /// </summary>
        static Lweb_audit_setup_question Question(int npk)
        {
            using (var db = new LocalDB())
                return db.GetAllPrePostQuestions().First(q => q.OriginNpk == npk);
        }

        /// <summary>
        /// Looks the named element up again on every call, so it reports visibility after the
        /// latest tap.
        /// </summary>
        static bool Visible(string name) => Harness.Find<VisualElement>(name).IsVisible;

        [Fact]
        public void PreAnswersAreSavedOnTheirQuestionsAndAllCompletedLeadsToTheSurvey()
        {
            Harness.OpenAudit("Workplace Safety Inspection");
            // Audit 1 has pre questions, so opening it lands on this page. Shift is one of its pre
            // questions and Overall risk rating a post one, which is why one is listed and the
            // other is not.
            Harness.Until(() => Harness.Shown is PreAndPostPage, "the pre questions");
            Assert.Contains("Shift", Harness.Texts);
            Assert.DoesNotContain("Overall risk rating", Harness.Texts);
            // The all-completed button stays hidden while any pre question is unanswered, and
            // neither is answered yet.
            Assert.False(Visible("BtnFor_AllComplated"));

            Harness.Type("EntryFor_TextEntry", "Sunny");
            // The text question's dialog saves on the custom save button. Question 601 then holds
            // the typed text and the colour compared here. Shift is still unanswered, so the
            // button stays hidden.
            Harness.Tap("BtnFor_CustomDialog_Save");
            Assert.Equal(("Sunny", "#a9d668"), (Question(601).CAnswer, Question(601).color));
            Assert.False(Visible("BtnFor_AllComplated"));

            // Shift is a lookup question. Choosing its row opens the lookup list, and choosing a
            // lookup row stores that caption as the answer. With both pre questions answered, the
            // all-completed button appears.
            Harness.ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.caption == "Shift");
            Harness.ChooseRow<Lweb_audit_setup_lookup>("listViewFor_Lookup", l => l.caption == "Night");
            Assert.Equal(("Night", "#a9d668"), (Question(602).CAnswer, Question(602).color));
            Assert.True(Visible("BtnFor_AllComplated"));

            // From the pre questions, all completed moves on to the audit's own questions on
            // SurveyLevel1.
            Harness.Tap("BtnFor_AllComplated");
            Harness.Until(() => Harness.Shown is SurveyLevel1, "the audit's questions");
        }

        [Fact]
        public void AHazardAuditsPreAnswersGoToHazardHunter()
        {
            Harness.OpenAudit("Hazard Spotting");
            Harness.Until(() => Harness.Shown is PreAndPostPage, "the pre questions");
            // Hazard Spotting opens straight onto a multi-select pre question, so its option list
            // can be picked from without tapping a question first.
            Harness.ChooseRow<SelectableData<Lweb_audit_setup_lookup>>("ListviewFor_MultiSelect", l => l.Data.caption == "Staff");
            Harness.ChooseRow<SelectableData<Lweb_audit_setup_lookup>>("ListviewFor_MultiSelect", l => l.Data.caption == "Visitors");
            // Saving two picks stores the count with the word Selected as the answer and the
            // captions joined by a bar in PhotoNames. Each picked lookup is marked IsSelected,
            // here 703 and 704.
            Harness.Tap("BtnFor_CustomDialog_Save");
            Assert.Equal(("2, Selected", "Staff|Visitors"), (Question(605).CAnswer, Question(605).PhotoNames));
            using (var db = new LocalDB())
                Assert.Equal(new[] { 703, 704 }, db.GetAllPrePostLookup().Where(l => l.IsSelected).Select(l => l.OriginNpk).OrderBy(n => n));

            // The photo question takes a camera picture, then Done on the drawing page. The stored
            // CPhoto carries a fixed prefix before the file path, which the test strips by its
            // length to check that the file exists.
            Harness.ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.caption == "Photo of the hazard");
            Harness.TakePhoto();
            Harness.Tap("BtnFor_DrawDone");
            var photo = Question(606);
            Assert.Equal("Photo selected", photo.CAnswer);
            Assert.True(System.IO.File.Exists(photo.CPhoto.Substring("{-1-}".Length)));

            // For this audit, all completed opens HazardHunter instead of the survey and stores
            // exactly one hazard entry, for audit 2. Its PrePostData joins answered questions as a
            // tilde, the question number, a bar and the answer. The photo answer is its CPhoto
            // followed by the PhotoNames, prefix removed, in square brackets.
            Harness.Tap("BtnFor_AllComplated");
            Harness.Until(() => Harness.Shown is HazardHunter, "Hazard Hunter");
            using (var db = new LocalDB())
            {
                var hazard = db.GetAllHazardHunter().Single();
                Assert.Equal(2, hazard.Audit_Npk);
                Assert.Equal($"~605|2, Selected~606|{photo.CPhoto}[{photo.PhotoNames.Replace("{-1-}", "")}]", hazard.PrePostData);
            }
        }

        [Fact]
        public void PostAnswersAreSavedWithTheAuditAndLeadToTheSummary()
        {
            // The post stage shows no back image and lists no pre question such as Weather
            // conditions.
            Harness.OpenPostQuestions();
            Assert.False(Visible("ImgFor_Back"));
            Assert.DoesNotContain("Weather conditions", Harness.Texts);

            Harness.ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.caption == "Next review date");
            // Not applicable answers the date question without any picked date. Question 607 then
            // stores a fixed timestamp, as the final check shows.
            Harness.Tap("BtnFor_DateNotApplicable");
            Harness.ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.caption == "Overall risk rating");
            // Choosing a severity and then a likelihood shows the combined rating letter: Serious
            // with Likely gives B. The stored answer is B followed by two numbers, separated by
            // bars.
            Harness.ChooseRow<LAudits_Risk_Severity>("listViewFor_Severity", s => s.cDesc == "Serious");
            Harness.ChooseRow<LAudits_Risk_Likelihood>("listViewFor_Likelihood", l => l.cDesc == "Likely");
            Assert.Contains("Risk Rating [B]", Harness.Texts);
            Harness.Tap("BtnFor_RiskContinue");

            Harness.ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.caption == "Person in charge");
            // Person in charge needs both a name and a role. With the name alone, saving leaves
            // 604 empty and red, and all completed stays hidden.
            Harness.Type("EntryFor_FullName", "Ann Lee");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Assert.Equal(("", "Red"), (Question(604).CAnswer, Question(604).color));
            Assert.False(Visible("BtnFor_AllComplated"));
            Harness.ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.caption == "Person in charge");
            Harness.Type("EntryFor_Role", "Supervisor");
            Harness.Tap("BtnFor_CustomDialog_Save");

            // All completed here opens the summary and copies the answers into LSaved_PrePosts,
            // linked by nlink to the single saved audit. The sorted list holds the pre answers 601
            // and 602 beside the post ones. Name and role are joined by a spaced dash, and the
            // risk is stored as letter and numbers.
            Harness.Tap("BtnFor_AllComplated");
            Harness.Until(() => Harness.Shown is SummaryPage, "the summary");
            using (var db = new LocalDB())
            {
                var audit = db.GetAllLSaved_Audits().Single();
                Assert.Equal(new[] { "601 Sunny", "602 Night", "603 B|2|3 ", "604 Ann Lee - Supervisor", "607 1900-01-01 00:00:00.000" },
                    db.GetAllLSaved_PrePosts().Where(p => p.nlink == audit.npk).Select(p => $"{p.nquestion_link} {p.canswer}").OrderBy(a => a));
            }
        }

        [Fact]
        public void APhotoIsDrawnOnThroughTheCanvas()
        {
            Harness.OpenAudit("Hazard Spotting");
            Harness.Until(() => Harness.Shown is PreAndPostPage, "the pre questions");
            Harness.ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.caption == "Photo of the hazard");
            Harness.TakePhoto();
            // Choosing edit on a freshly taken photo brings up the Skia drawing canvas.
            Harness.Answered(() => Harness.Tap("BtnFor_EditMobileMode"), what: "the edit choice");

            var canvas = Harness.Find<SkiaSharp.Views.Forms.SKCanvasView>("CanvasView");
            Harness.Until(() => canvas.IsVisible, "the drawing canvas");
            // Laying the canvas out at 100 by 100 makes pixel 50,50 its centre.
            canvas.Layout(new Rectangle(0, 0, 100, 100));
            SkiaSharp.SKColor painted = SkiaSharp.SKColors.Empty;
            // The handler is attached before any stroke, so each later repaint overwrites painted,
            // and the last paint decides the result. The surface is copied into a bitmap because
            // the colour is read back from real pixels.
            canvas.PaintSurface += (_, e) =>
            {
                using (var bitmap = new SkiaSharp.SKBitmap(e.Info))
                {
                    e.Surface.ReadPixels(e.Info, bitmap.GetPixels(), e.Info.RowBytes, 0, 0);
                    painted = bitmap.GetPixel(50, 50);
                }
            };
            var surface = Harness.Find<Grid>("GFor_DrawingSurface");
            var touch = surface.Effects.OfType<TouchTracking.TouchEffect>().Single();
            // A press, a move and a release with the same id draw a vertical stroke from 50,20 to
            // 50,80, through the centre. The centre must therefore come out blue, and after
            // drawing the done button reads Continue.
            touch.OnTouchAction(surface, new TouchTracking.TouchActionEventArgs(1, TouchTracking.TouchActionType.Pressed, new Point(50, 20)));
            touch.OnTouchAction(surface, new TouchTracking.TouchActionEventArgs(1, TouchTracking.TouchActionType.Moved, new Point(50, 80)));
            touch.OnTouchAction(surface, new TouchTracking.TouchActionEventArgs(1, TouchTracking.TouchActionType.Released, new Point(50, 80)));
            Assert.Equal(SkiaSharp.SKColors.Blue, painted);
            Assert.Equal("Continue", Harness.Find<Button>("BtnFor_DrawDone").Text);
        }

        [Fact]
        public void AMultiSelectWithNothingPickedIsNotSaved()
        {
            Harness.OpenAudit("Hazard Spotting");
            Harness.Until(() => Harness.Shown is PreAndPostPage, "the pre questions");
            // The panel of save buttons shows only while at least one option is picked. Picking
            // Staff shows it, and picking Staff again unpicks it and hides the panel.
            Assert.False(Visible("SPanelFor_Buttons"));
            Harness.ChooseRow<SelectableData<Lweb_audit_setup_lookup>>("ListviewFor_MultiSelect", l => l.Data.caption == "Staff");
            Assert.True(Visible("SPanelFor_Buttons"));
            Harness.ChooseRow<SelectableData<Lweb_audit_setup_lookup>>("ListviewFor_MultiSelect", l => l.Data.caption == "Staff");
            Assert.False(Visible("SPanelFor_Buttons"));

            // Counting dialogs first lets NextDialog pick out the notice raised by this save. The
            // question is then still empty and red.
            int before = Platform.Dialogs.Count;
            Harness.Tap("BtnFor_CustomDialog_Save");
            Assert.Equal("Please select and tap on save button", Harness.NextDialog(before, "the notice").Message);
            Assert.Equal(("", "Red"), (Question(605).CAnswer, Question(605).color));
        }

        [Fact]
        public void ABlankTextIsNotSavedAndBackClearsTheAnswersAfterItsWarning()
        {
            Harness.OpenAudit("Workplace Safety Inspection");
            Harness.Until(() => Harness.Shown is PreAndPostPage, "the pre questions");
            // Whitespace alone counts as no answer: the dialog closes, yet 601 keeps an empty
            // answer and the colour Red.
            Harness.Type("EntryFor_TextEntry", "  ");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Assert.False(Visible("CustomDialog"));
            Assert.Equal(("", "Red"), (Question(601).CAnswer, Question(601).color));

            Harness.ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.caption == "Shift");
            Harness.ChooseRow<Lweb_audit_setup_lookup>("listViewFor_Lookup", l => l.caption == "Day");
            Assert.Equal("Day", Question(602).CAnswer);

            int before = Platform.Dialogs.Count;
            // Back from the pre questions warns that everything entered will be cleared. Accepting
            // returns to Location01 and empties the Shift answer stored a moment earlier.
            Harness.Tap("ImgFor_Back");
            var warning = Harness.NextDialog(before, "the warning");
            Assert.Contains("all Pre/Post question information AND the Audit information entered will be cleared", warning.Message);
            warning.Answer(true);
            Harness.Until(() => Harness.Shown is Location01, "the location pick");
            Assert.Equal(("", "Red"), (Question(602).CAnswer, Question(602).color));
        }

        [Fact]
        public void AnAuditWithoutPreQuestionsGoesStraightToItsQuestions()
        {
            // Setting every mode 0 question of audit 1 to mode 1 leaves it no mode 0 question.
            // Picking the audit then opens SurveyLevel1 directly, without the pre and post page.
            Harness.SignIn();
            using (var db = new LocalDB())
                foreach (var question in db.GetAllPrePostQuestions().Where(q => q.audit_link == 1 && q.mode == 0).ToList())
                {
                    question.mode = 1;
                    db.UpdatePrePostQuestion(question);
                }
            Harness.PickAudit("Workplace Safety Inspection");
            Harness.Until(() => Harness.Shown is SurveyLevel1, "the audit's questions");
        }
    }
}
