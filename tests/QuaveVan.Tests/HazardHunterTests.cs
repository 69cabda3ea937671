using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using QuaveVan.Common;
using QuaveVan.View;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformStandIn;
using Xunit;

namespace QuaveVan.Tests
{
    public class HazardHunterTests
    {
        /// <summary>The hazards the web service stand-in has been sent so far (all tests share it).</summary>
        static JsonNode[] Posted() => Harness.Uploads("PostHazardHunter").Select(kv => kv.Value).ToArray();

        /// <summary>
        /// Only rows with a Focus are taken as recorded hazards, so rows stored without one never
        /// count here.
        /// </summary>
        static Model.LHazardHunter[] Hazards()
        {
            using (var db = new LocalDB())
                return db.GetAllHazardHunter().Where(h => h.Focus != null).ToArray();
        }

        /// <summary>Taps Save and answers the dialogs it brings: now (true) or later (false), then the result.</summary>
        static Dialog Save(bool now)
        {
            // The count comes before the tap, so the now-or-later question is Dialogs[before] and
            // the upload result is Dialogs[before + 1]. On "later" no result is awaited, and the
            // question itself is returned.
            int before = Platform.Dialogs.Count;
            Harness.Tap("BtnFor_Save");
            var ask = Harness.NextDialog(before, "now or later");
            Assert.Equal("Do you wish to transfer now or later?", ask.Message);
            ask.Answer(now);
            if (!now) return ask;
            var result = Harness.NextDialog(before + 1, "the upload result");
            result.Answer(true);
            return result;
        }

        /// <summary>
        /// The focus button showing "Focus" again is taken as the sign that the form was reset
        /// after a save.
        /// </summary>
        static void UntilCleared() => Harness.Until(() => Harness.Find<Button>("BtnFor_Focus").Text == "Focus", "the form cleared");

        [Fact]
        public void AHazardWithItsPhotoIsRecordedAndSentNow()
        {
            Harness.OpenHazardHunter();
            // This is a snapshot of the shared store, so the Skip(posted) below isolates this
            // test's single upload.
            int posted = Posted().Length;
            Harness.FillHazard("Cable across the walkway");
            Harness.Tap("LblFor_CheckBoxIcon");
            Harness.Type("EntryFor_ActionComplateNote", "Cable taped down");
            Harness.Type("EntryFor_WithWho", "Site Manager");
            Harness.Tap("BtnFor_ActionComplateSave");
            Harness.TakePhoto();
            Harness.Tap("BtnFor_DrawDone");
            Harness.Type("EditorFor_Img1Note", "by the door");
            Harness.Tap("BtnFor_Done");

            var result = Save(now: true);
            Assert.Equal(("Upload Complete", "1 Hazards Uploaded"), (result.Title, result.Message));
            UntilCleared();
            Assert.Equal("Finish", Harness.Find<Button>("BtnFor_Abandon").Text);

            var hazard = Hazards().Single();
            Assert.Equal(("S", "Electrical", "Site Manager", "High - 1 Day", "Cable across the walkway"), (hazard.Status, hazard.Focus, hazard.Responsible, hazard.Priority, hazard.Note));
            Assert.Equal((true, "Cable taped down", "Site Manager"), (hazard.lCompleted, hazard.CompletedNotes, hazard.CompletedBy));
            var sent = Posted().Skip(posted).Single();
            Assert.Equal(("Electrical", "Cable across the walkway", true, 2), ((string)sent["Focus"], (string)sent["Note"], (bool)sent["lCompleted"], (int)sent["Audit_Npk"]));
            string photo = hazard.PhotoName.Substring("{-1-}".Length), prePhoto = hazard.PrePostData.Split('|').Last();
            Assert.Equal("{-1-}" + photo + "|by the door", (string)sent["CPhoto"]);
            Assert.True(File.Exists(Path.Combine(Harness.Web.FilesFolder, photo + ".jpg")));
            Assert.True(File.Exists(Path.Combine(Harness.Web.FilesFolder, prePhoto + ".jpg")));
        }

        [Fact]
        public void HazardsKeptForLaterAreAllSentByTheNextNow()
        {
            Harness.OpenHazardHunter();
            int posted = Posted().Length;
            // With no network, Save takes the no-signal path: it shows only a notice and asks no
            // now-or-later question, and the hazard is kept for later.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            Harness.FillHazard("Loose cable");
            int before = Platform.Dialogs.Count;
            Harness.Tap("BtnFor_Save");
            var offline = Harness.NextDialog(before, "the no signal notice");
            Assert.Equal(("NO WIFI/INTERNET SIGNAL", "Saving to transfer later as there is no signal"), (offline.Title, offline.Message));
            offline.Answer(true);
            UntilCleared();

            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            Harness.FillHazard("Wet floor");
            Save(now: false);
            UntilCleared();
            // Both kept hazards stay at status "N" and nothing is posted. The next "now" save then
            // sends all three, so the message counts 3, and the notes arrive in the order they
            // were saved.
            Assert.Equal(new[] { "N", "N" }, Hazards().Select(h => h.Status));
            Assert.Equal(posted, Posted().Length);

            Harness.FillHazard("Blocked exit");
            Assert.Equal("3 Hazards Uploaded", Save(now: true).Message);
            Assert.All(Hazards(), h => Assert.Equal("S", h.Status));
            Assert.Equal(new[] { "Loose cable", "Wet floor", "Blocked exit" }, Posted().Skip(posted).Select(h => (string)h["Note"]));
        }

        [Fact]
        public void AHazardTheServiceDoesNotTakeIsCountedFailedAndKept()
        {
            Harness.OpenHazardHunter();
            int posted = Posted().Length;
            Harness.FillHazard("Loose cable");
            string service = App.WebServiceUrl;
            App.WebServiceUrl = "http://127.0.0.1:9/api/";
            try
            {
                // The result message counts 0 sent and 1 failed. The hazard stays at "N" and
                // nothing reaches the store.
                Assert.Equal("0 Hazards Uploaded\n1 Hazard Uploads Failed.\n\nPlease upload again from the Login Screen.", Save(now: true).Message);
            }
            finally { App.WebServiceUrl = service; }
            Assert.Equal("N", Hazards().Single().Status);
            Assert.Equal(posted, Posted().Length);
        }

        [Fact]
        public void FocusResponsibleAndPriorityAreRequiredInTurn()
        {
            Harness.OpenHazardHunter();
            Harness.Type("EntryFor_CNote", "Loose cable");
            // Each refusal shows the same Required notice and turns the first still-missing
            // field's border red. Filling them one at a time therefore checks the order Focus,
            // Responsible, Priority.
            void SaveIsRefused(string field)
            {
                int before = Platform.Dialogs.Count;
                Harness.Tap("BtnFor_Save");
                var required = Harness.NextDialog(before, "the required notice");
                Assert.Equal(("Required", "Focus, Reponsible, Priority and note is required Please complete"), (required.Title, required.Message));
                required.Answer(true);
                Assert.Equal(Color.Red, Harness.Find<Button>(field).BorderColor);
            }
            SaveIsRefused("BtnFor_Focus");
            Harness.Tap("BtnFor_Focus");
            Harness.Until(() => Harness.Find<Xamarin.Forms.View>("GFor_FocusListView").IsVisible, "the focus list");
            Harness.ChooseRow<Model.SSurvey_LevelMerged>("ListViewFor_Focus", f => f.CDESC == "Electrical");
            SaveIsRefused("BtnFor_Responsible");
            Harness.Tap("BtnFor_Responsible");
            Harness.ChooseRow<Model.LSURVEY_ACTION_TYPES>("ListViewFor_Responsible", r => r.CDESC == "Site Manager");
            SaveIsRefused("BtnFor_Priority");
            // No refused save may store a hazard.
            Assert.Empty(Hazards());

            // A note of only a space hides the Save button altogether rather than raising the
            // notice.
            Harness.Type("EntryFor_CNote", " ");
            Assert.False(Harness.Find<Button>("BtnFor_Save").IsVisible);
        }

        [Fact]
        public void AbandonAsksFirstAndFinishGoesBackToTheClearedPreQuestions()
        {
            Harness.OpenHazardHunter();
            Harness.FillHazard("Loose cable");
            int before = Platform.Dialogs.Count;
            Harness.Tap("BtnFor_Abandon");
            var ask = Harness.NextDialog(before, "the abandon question");
            Assert.Equal(("Abandon", "\nAre you sure as all information will be lost?"), (ask.Title, ask.Message));
            // Answering no keeps the form exactly as filled, and the button still reads Abandon.
            ask.Answer(false);
            Assert.Equal(("Electrical", "Abandon"), (Harness.Find<Button>("BtnFor_Focus").Text, Harness.Find<Button>("BtnFor_Abandon").Text));

            Harness.Tap("BtnFor_Abandon");
            Harness.NextDialog(before + 1, "the abandon question").Answer(true);
            // After a confirmed abandon the fields clear and the button turns to Finish. Tapping
            // Finish returns to the pre questions of audit_link 2, which are reset to Red with no
            // answer.
            Harness.Until(() => Harness.Find<Button>("BtnFor_Abandon").Text == "Finish", "the form abandoned");
            Assert.Equal(("Focus", ""), (Harness.Find<Button>("BtnFor_Focus").Text, Harness.Find<Editor>("EntryFor_CNote").Text));

            Harness.Tap("BtnFor_Abandon");
            Harness.Until(() => Harness.Shown is PreAndPostPage, "the pre questions");
            Assert.Empty(Hazards());
            using (var db = new LocalDB())
                Assert.All(db.GetAllPrePostQuestions().Where(q => q.audit_link == 2), q => Assert.Equal(("Red", ""), (q.color, q.CAnswer)));
        }
    }
}
