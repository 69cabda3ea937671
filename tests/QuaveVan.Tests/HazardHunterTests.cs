using System.Linq;
using Xamarin.Forms.PlatformStandIn;
using Xunit;
using Xunit.Abstractions;

namespace QuaveVan.Tests
{
    public class HazardHunterTests
    {
        readonly ITestOutputHelper output;
        public HazardHunterTests(ITestOutputHelper output) => this.output = output;
        void Dump(string step) { output.WriteLine("== " + step + ": " + Harness.Shown?.GetType().Name); output.WriteLine(Harness.Texts); foreach (var d in Platform.Dialogs) output.WriteLine("Dialog: " + d.Title + " | " + d.Message + " answered=" + d.Answered); }

        [Fact]
        public void Explore()
        {
            try {
            Harness.OpenHazardHunter();
            Dump("hh");
            Harness.Tap("BtnFor_Focus");
            Harness.Until(() => Harness.Find<Xamarin.Forms.View>("GFor_FocusListView").IsVisible, "focus list");
            Dump("focus");
            Harness.ChooseRow<Model.SSurvey_LevelMerged>("ListViewFor_Focus", f => f.CDESC == "Electrical");
            Harness.Tap("BtnFor_Responsible");
            Harness.ChooseRow<Model.LSURVEY_ACTION_TYPES>("ListViewFor_Responsible", f => f.CDESC == "Site Manager");
            Harness.Tap("BtnFor_Priority");
            Harness.ChooseRow<Model.LSURVEY_ACTION_TIMES>("ListViewFor_Priority", f => f.CDESC == "High - 1 Day");
            Harness.Type("EntryFor_CNote", "Cable across the walkway");
            Dump("filled");
            Harness.Tap("Btn1");
            Harness.Tap("Btn1_TakeAPicture");
            Harness.Until(() => Harness.Find<Xamarin.Forms.View>("SPnlFor_ImageToDraw").IsVisible, "photo");
            Harness.Tap("BtnFor_DrawDone");
            Harness.Type("EditorFor_Img1Note", "by the door");
            Harness.Tap("BtnFor_Done");
            Dump("photo");
            int n = Platform.Dialogs.Count;
            Harness.Tap("BtnFor_Save");
            Harness.NextDialog(n, "now or later").Answer(true);
            Harness.NextDialog(n + 1, "upload result");
            } finally { Dump("end");
            using (var db = new Common.LocalDB()) foreach (var h in db.GetAllHazardHunter()) output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(h));
            output.WriteLine(System.IO.File.ReadAllText(Harness.Web.StorePath).Split("\"Uploads\"").Last());
            }
        }
    }
}
