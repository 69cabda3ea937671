using System.Linq;
using Xamarin.Forms.PlatformStandIn;
using Xunit;
using Xunit.Abstractions;

namespace QuaveVan.Tests
{
    public class SummaryTests
    {
        readonly ITestOutputHelper output;
        public SummaryTests(ITestOutputHelper output) => this.output = output;

        void Dump(string step) { System.Threading.Thread.Sleep(700); output.WriteLine("== " + step + ": " + Harness.Shown?.GetType().Name); output.WriteLine(Harness.Texts); foreach (var d in Platform.Dialogs) output.WriteLine("Dialog: " + d.Title + " | " + d.Message + " answered=" + d.Answered); }

        [Fact]
        public void Explore()
        {
            Harness.OpenSurveyOfAudit1();
            Dump("survey");
            Harness.TapSummaryRow("listViewFor_Slevels", "Housekeeping");
            Dump("housekeeping");
            Harness.TapSummaryRow("listViewFor_Slevels", "Walkways");
            Dump("walkways");
            Harness.Tap("LookupEntry1");
            Dump("yes");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Dump("saved");
            Harness.TapSummaryRow("listViewFor_Slevels", "Handrails");
            Harness.Tap("LookupEntry1");
            Dump("handrails no");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Dump("saved2");
            Harness.TapSummaryRow("listViewFor_Slevels", "Fire Safety");
            Harness.TapSummaryRow("listViewFor_Slevels", "Fire extinguishers");
            Harness.Tap("LookupEntry1");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Dump("saved3");
            Harness.TapSummaryRow("listViewFor_Slevels", "Fire exits");
            Harness.Tap("LookupEntry1");
            Harness.Tap("BtnFor_CustomDialog_Save");
            Dump("saved4");
            Harness.Tap("BtnFor_AllComplated");
            Dump("complete");
            System.Threading.Thread.Sleep(2000);
            Dump("complete2");
        }
    }
}
