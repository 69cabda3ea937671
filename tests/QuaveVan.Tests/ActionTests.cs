/*
 * Drives the walkways question's action page through Harness as a person would, by tapping, typing
 * and answering dialogs, then reads LocalDB to check what was stored. Each test starts from
 * Harness.OpenWalkwaysActions, which opens the page with the question's two stored actions listed.
 * Said and Asked capture the alert or confirmation a tap brings up, and Save waits for the list to
 * return before a test opens the database. The tests cover a new action, a listed action, a new
 * person, refused input, and abandoning or clearing.
 */
using System;
using System.IO;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms;
using Xunit;

namespace QuaveVan.Tests
{
    public class ActionTests
    {
        /// <summary>Does what a person does, answers the alert it brings up and gives its title and message.</summary>
        static string Said(Action act)
        {
            // The alert is answered with false, and its title and message are joined by one space,
            // so the tests compare a single string such as "Notice! Please select Responsible from
            // the list".
            var dialog = Harness.Answered(act, false, "an alert");
            return dialog.Title + " " + dialog.Message;
        }

        /// <summary>Taps the button, answers the confirmation it asks and gives its title.</summary>
        static string Asked(string button, bool yes) => Harness.Answered(() => Harness.Tap(button), yes, "the confirmation").Title;

        /// <summary>
        /// preset must equal the CDESC of a listed LSURVEY_ACTION_TIMES row, or no row can be
        /// chosen.
        /// </summary>
        static void PickDueDate(string preset)
        {
            Harness.Tap("BtnFor_Date");
            Harness.ChooseRow<LSURVEY_ACTION_TIMES>("listViewFor_Date", t => t.CDESC == preset, select: true);
        }

        static void PickActionBy(string person)
        {
            Harness.Tap("BtnFor_Lookup");
            Harness.ChooseRow<LSURVEY_ACTION_TYPES>("ListviewFor_Responsible", p => p.CDESC == person, select: true);
        }

        /// <summary>
        /// Callers open LocalDB only after the actions list is visible again, so this helper suits
        /// only saves that are expected to succeed.
        /// </summary>
        static void Save()
        {
            Harness.Tap("BtnFor_CustomDialog_Save");
            Harness.Until(() => Harness.Find<ListView>("listViewFor_Actions").IsVisible, "the actions listed again");
        }

        [Fact]
        public void NoOnWalkwaysRaisesANewActionThatIsStoredAndMarksTheQuestion()
        {
            Harness.OpenWalkwaysActions();
            // Before any answer, the question shows "?" and lists its two stored actions.
            Assert.Contains("Walkways are clear of obstructions\n?\nActions\nRemove stored items from the walkway\nPaint the walkway boundary lines", Harness.Texts);

            Harness.Tap("BtnFor_New");
            Harness.Type("EntrFor_NewAction", "Sweep the loading bay");
            PickDueDate("1 Week");
            PickActionBy("Site Manager");
            // Choosing completion on site is what stores status COMPLETE, and it makes completion
            // comments required, as the refusal test shows.
            Harness.Tap("BtnFor_ActionCompleteOnSiteYes");
            Harness.Type("EntryFor_CNote", "Swept during the visit");
            Harness.TakePhoto("Btn1", "walkway");
            Harness.Tap("BtnFor_DrawDone");
            Harness.Tap("BtnFor_Done");
            Save();

            // The new action is listed above the two stored ones.
            Assert.Contains("Actions\nSweep the loading bay\nRemove stored items from the walkway", Harness.Texts);
            using (var db = new LocalDB())
            {
                var action = db.GetAllSurvey_Level2_Actions().Single(a => a.MACTION == "Sweep the loading bay");
                // Picking "1 Week" keeps the preset name in ChoosenDueDate and sets cDueDate to
                // today plus 7 days. The action links to the question through NLINK 111 and is
                // flagged IsNew.
                Assert.Equal((111, "Site Manager", 401, "1 Week", DateTime.Today.AddDays(7), "COMPLETE", "Swept during the visit", true, "#FF0000"),
                    (action.NLINK, action.ActionBy, action.nType_id, action.ChoosenDueDate, action.cDueDate, action.cActionStatus, action.cNote, action.IsNew, action.Color));
                // CPhoto starts with the "{-1-}" prefix, and the rest must be the path of a photo
                // file that exists.
                Assert.True(File.Exists(action.CPhoto.Substring("{-1-}".Length)));
                var question = db.GetSurvey_Level2ByOriginNPK(111);
                // Storing the action answers the question "No" with the action's colour, flags it
                // red and turns its photo display on.
                Assert.Equal(("No", "#FF0000", true, true), (question.CAnswer, question.CChoosenColor, question.FlagForRed, question.CPhotoShowHide));
            }

            Harness.Tap("BtnFor_GoBack");
            Harness.Until(() => Harness.Shown is View.SurveyLevel1, "the survey");
            Assert.Contains("Walkways are clear of obstructions\nNo", Harness.Texts);
        }

        [Fact]
        public void PickingAListedActionStoresItWithItsDefaultPersonAndDueDate()
        {
            Harness.OpenWalkwaysActions();
            // The listed row with OriginNpk 201 opens with its default responsible and due date
            // already set, so only a note is typed.
            Harness.ChooseRow<LSurvey_LevelsActionsMerged>("listViewFor_Actions", a => a.OriginNpk == 201, select: true);
            Harness.Type("EntryFor_CNote", "Pallets in the way");
            Save();

            using (var db = new LocalDB())
            {
                var action = db.GetAllSurvey_Level2_Actions().Single(a => a.OriginNpk == 201);
                // Status is OPEN because completion on site was never chosen.
                Assert.Equal(("Site Manager", "OPEN", "Pallets in the way", "#FF0000"), (action.ActionBy, action.cActionStatus, action.cNote, action.Color));
                Assert.True(action.cDueDate >= DateTime.Today, "due date " + action.cDueDate);
                // Unlike a preset pick, ChoosenDueDate here holds cDueDate itself formatted
                // day/month/year, so the two must agree.
                Assert.Equal(action.cDueDate.ToString("dd/MM/yyyy"), action.ChoosenDueDate);
                Assert.Equal("No", db.GetSurvey_Level2ByOriginNPK(111).CAnswer);
            }
        }

        [Fact]
        public void ANewPersonIsAddedToTheAuditsPeopleAndTakesTheAction()
        {
            Harness.OpenWalkwaysActions();
            Harness.Tap("BtnFor_New");
            Harness.Type("EntrFor_NewAction", "Replace the broken light");
            PickDueDate("1 Day");
            Harness.Tap("BtnFor_Lookup");
            Harness.Tap("BtnFor_New_Lookup");
            Harness.Type("EntrFor_NameFor_New_ActionBy", "Jo Bloggs");
            Harness.Type("EntrFor_emailFor_New_ActionBy", "jo.bloggs@example.com");
            Harness.Tap("BtnFor_AddNewActionBy");
            // Right after adding, the responsible list holds only the new person.
            Assert.Equal(new[] { "Jo Bloggs" }, Harness.Find<ListView>("ListviewFor_Responsible").ItemsSource.Cast<LSURVEY_ACTION_TYPES>().Select(p => p.CDESC));
            Harness.ChooseRow<LSURVEY_ACTION_TYPES>("ListviewFor_Responsible", p => p.CDESC == "Jo Bloggs", select: true);
            Save();

            using (var db = new LocalDB())
            {
                var person = db.GetAllSurvey_Action_Types().Single(p => p.CDESC == "Jo Bloggs");
                // The person is stored with the typed email, NLINK 1 and IsNew set.
                Assert.Equal(("jo.bloggs@example.com", 1, true), (person.cEmail_address, person.NLINK, person.IsNew));
                Assert.Equal("Jo Bloggs", db.GetAllSurvey_Level2_Actions().Single(a => a.MACTION == "Replace the broken light").ActionBy);
            }
        }

        [Fact]
        public void SaveAndANewPersonAreRefusedWhileSomethingIsMissingOrWrong()
        {
            Harness.OpenWalkwaysActions();
            Harness.Tap("BtnFor_New");
            // Each refused save names what is still missing, and one item is supplied after each.
            // With nothing entered, all three items are asked for; then the responsible, then the
            // date, and finally, once completion on site is chosen, the comments.
            Assert.Equal("Notice! Please type new action, select Due By Date and Action By", Said(() => Harness.Tap("BtnFor_CustomDialog_Save")));
            Harness.Type("EntrFor_NewAction", "Sweep the loading bay");
            Assert.Equal("Notice! Please select Responsible from the list", Said(() => Harness.Tap("BtnFor_CustomDialog_Save")));
            PickActionBy("Site Manager");
            Assert.Equal("Notice! Please pick the date from the list", Said(() => Harness.Tap("BtnFor_CustomDialog_Save")));
            PickDueDate("1 Day");
            Harness.Tap("BtnFor_ActionCompleteOnSiteYes");
            Assert.Equal("Notice Please enter completion comments", Said(() => Harness.Tap("BtnFor_CustomDialog_Save")));

            Harness.Tap("BtnFor_Lookup");
            Harness.Tap("BtnFor_New_Lookup");
            // Adding a person is refused while the fields are empty, and again for an email
            // without "@".
            Assert.Equal("Notice! Please check Name and email and try again", Said(() => Harness.Tap("BtnFor_AddNewActionBy")));
            Harness.Type("EntrFor_NameFor_New_ActionBy", "Jo Bloggs");
            Harness.Type("EntrFor_emailFor_New_ActionBy", "jo.bloggs.example.com");
            Assert.Equal("Notice! Please check e-Mail and try again", Said(() => Harness.Tap("BtnFor_AddNewActionBy")));

            using (var db = new LocalDB())
            {
                // Nothing refused was stored: only the two original actions link to the question,
                // the person is absent and the answer is still empty.
                Assert.Equal(2, db.GetAllSurvey_Level2_Actions().Count(a => a.NLINK == 111));
                Assert.DoesNotContain(db.GetAllSurvey_Action_Types(), p => p.CDESC == "Jo Bloggs");
                Assert.True(string.IsNullOrEmpty(db.GetSurvey_Level2ByOriginNPK(111).CAnswer));
            }
        }

        [Fact]
        public void AbandonAndClearAskFirst()
        {
            const string Abandon = "Please confirm you wish to Abandon this information", Clear = "Clear your answer information";
            Harness.OpenWalkwaysActions();
            Harness.Tap("BtnFor_New");
            Harness.Type("EntrFor_NewAction", "Sweep the loading bay");
            // Declining the abandon confirmation keeps the dialog open. Accepting it returns to
            // the list without storing anything, which is why one later save gives three actions.
            Assert.Equal(Abandon, Asked("BtnFor_CustomDialog_Abandon", false));
            Assert.True(Harness.Find<Xamarin.Forms.View>("CustomDialog").IsVisible);
            Assert.Equal(Abandon, Asked("BtnFor_CustomDialog_Abandon", true));
            Harness.Until(() => Harness.Find<ListView>("listViewFor_Actions").IsVisible, "the actions listed again");

            Harness.Tap("BtnFor_New");
            Harness.Type("EntrFor_NewAction", "Sweep the loading bay");
            PickDueDate("1 Day");
            PickActionBy("Site Manager");
            Save();
            Harness.ChooseRow<LSurvey_LevelsActionsMerged>("listViewFor_Actions", a => a.MACTION == "Sweep the loading bay", select: true);
            Assert.Equal(Clear, Asked("BtnFor_Clear", false));
            using (var db = new LocalDB())
                Assert.Equal(3, db.GetAllSurvey_Level2_Actions().Count(a => a.NLINK == 111));
            Assert.Equal(Clear, Asked("BtnFor_Clear", true));
            Harness.Until(() => Harness.Find<ListView>("listViewFor_Actions").IsVisible, "the actions listed again");
            using (var db = new LocalDB())
            {
                // Confirming Clear removes the saved action and resets the question to an empty
                // answer, colour White and no red flag.
                Assert.Equal(2, db.GetAllSurvey_Level2_Actions().Count(a => a.NLINK == 111));
                var question = db.GetSurvey_Level2ByOriginNPK(111);
                Assert.Equal(("", "White", false), (question.CAnswer, question.CColor, question.FlagForRed));
            }
        }
    }
}
