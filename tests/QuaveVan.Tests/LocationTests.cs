/*
 * Drives the location pages through the statically imported Harness helpers: sign in, tap rows or
 * their arrows on the tier lists, wait with Until for the shown page to change, then assert on the
 * page, its texts or NavParams. The facts rely on the data present after SignIn, with North Site
 * (NPK 11) holding Warehouse (NPK 21) and Workshop, and Racking Aisles (NPK 32) as an area.
 * Several facts edit LocalDB between taps to give blank names, missing captions, missing rows or
 * audits switched off. NavParams carries the chosen level, location, audit and event from page to
 * page.
 */
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms.PlatformStandIn;
using Xunit;
using static QuaveVan.Tests.Harness;

namespace QuaveVan.Tests
{
    public class LocationTests
    {
        [Fact]
        public void WalkTheTiersSearchGoBackAndStartAnAuditOnItsPreQuestions()
        {
            // SignIn leaves the program on tier 1, which shows its caption "Select Site".
            SignIn();
            Assert.Contains("Select Site", Texts);
            TapRow("listView", "North Site");
            Until(() => Shown is Location02, "tier 2");
            // Each row's text ends in " >", the arrow that opens the audits of that level instead
            // of the next tier.
            Assert.Equal(new[] { "Warehouse >", "Workshop >" }, Rows("listView"));
            Assert.Contains("Select Department", Texts);
            // The search matches part of a name regardless of case: "shop" keeps only Workshop.
            Search("shop");
            Assert.Equal(new[] { "Workshop >" }, Rows("listView"));
            Tap("ImgFor_Back");
            Until(() => Shown is Location01, "back on tier 1");
            TapRow("listView", "North Site");
            Until(() => Shown is Location02, "tier 2 again");
            TapRow("listView", "Warehouse");
            Until(() => Shown is Location03, "tier 3");
            Assert.Contains("Select Area", Texts);
            // The search keeps to the areas of the chosen department.
            using (var db = new LocalDB())
                db.AddAppTier3(new LAPP_TIER03 { NPK = 33, OriginNpk = 33, NLINK = 22, FIELD02 = "Paint Bay" });
            // Paint Bay hangs under NLINK 22 rather than Warehouse's 21, so only Loading Bay is
            // left even though both names hold "bay".
            Search("bay");
            Assert.Equal(new[] { "Loading Bay >" }, Rows("listView"));
            // Clearing the search brings the full area list back before Racking Aisles is tapped.
            Search("");
            TapRow("listView", "Racking Aisles");
            Until(() => Shown is View.AuditPage, "the audits of the location");
            // An area on tier 3 opens its audits with level 3, NPK 32, and the area's name as the
            // page title.
            Assert.Equal((3, 32, "Racking Aisles"), (NavParams.LocationLevel, NavParams.LocationNPK.Value, Find<Xamarin.Forms.Label>("LblFor_Title").Text));
            TapRow("ListViewFor_Audits", "Workplace Safety Inspection");
            Until(() => Shown is View.PreAndPostPage, "the pre-audit questions");
            // Workplace Safety Inspection is audit 1, and it has pre-audit questions, so they come
            // before its survey.
            Assert.Equal(1, NavParams.AuditNpk);
            Assert.Contains("Weather conditions", Texts);
        }

        [Fact]
        public void AuditThisLevelListsItsAuditsAndOneWithoutPreQuestionsOpensItsSurvey()
        {
            SignIn();
            // Removing audit 1's pre/post questions makes picking it skip PreAndPostPage. ToList
            // reads all the rows before any of them is deleted.
            using (var db = new LocalDB())
                foreach (var q in db.GetAllPrePostQuestions().Where(q => q.audit_link == 1).ToList()) db.Delete_LWeb_Audit_Setup_Question(q);
            TapRow("listView", "North Site");
            Until(() => Shown is Location02, "tier 2");
            // Tapping the arrow opens the audits of Warehouse itself on tier 2, instead of
            // descending to tier 3.
            TapArrow("listView", "Warehouse");
            Until(() => Shown is View.AuditPage, "the audits of tier 2");
            // Ltier02On records that the audits were asked for at tier 2.
            Assert.Equal((2, 21, true), (NavParams.LocationLevel, NavParams.LocationNPK.Value, NavParams.Ltier02On));
            Assert.Equal(new[] { "Hazard Spotting", "Workplace Safety Inspection" }, Rows("ListViewFor_Audits"));
            Tap("BtnFor_Back");
            Until(() => Shown is Location02, "back on tier 2");
            TapArrow("listView", "Warehouse");
            Until(() => Shown is View.AuditPage, "the audits again");
            TapRow("ListViewFor_Audits", "Workplace Safety Inspection");
            Until(() => Shown is View.SurveyLevel1, "the audit's survey");
            Assert.Equal("Workplace Safety Inspection", NavParams.AuditTitle);
        }

        [Fact]
        public void BlankNamesAndLevelsWithoutAuditsStayOnTheTier()
        {
            SignIn();
            using (var db = new LocalDB())
            {
                // " " names at tier 1 and at tier 2 under North Site (NLINK 11) give rows with no
                // usable FIELD02.
                db.AddAppTier1(new LAPP_TIER01 { NPK = 12, OriginNpk = 12, FIELD02 = " " });
                db.AddAppTier2(new LAPP_TIER02 { NPK = 23, OriginNpk = 23, NLINK = 11, FIELD02 = " " });
                // Switching LTIER_L2ON off on every audit leaves no audit to offer at any tier 2
                // location.
                foreach (var a in db.GetAllAuditList().ToList()) { a.LTIER_L2ON = false; db.UpdateSpecificAudit(a); }
            }
            Search("");
            // After the empty search the list shows the blank row as a bare ">" before North Site.
            Assert.Equal(new[] { ">", "North Site >" }, Rows("listView"));
            // The dialog count taken here lets NextDialog wait for the next one. Later notices in
            // this fact are at before + 1 and before + 2.
            int before = Platform.Dialogs.Count;
            TapArrow("listView", "");
            Assert.Equal("Couldn't collect Tier1's FIELD02", NextDialog(before, "the blank tier 1 notice").Message);
            Platform.LastDialog.Answer(true);
            TapRow("listView", "North Site");
            Until(() => Shown is Location02, "tier 2");
            TapArrow("listView", "");
            Assert.Equal("Couldn't collect Tier2's FIELD02", NextDialog(before + 1, "the blank tier 2 notice").Message);
            Platform.LastDialog.Answer(true);
            TapRow("listView", "Workshop");
            // Workshop has no audit left after the LTIER_L2ON change, so a notice appears and tier
            // 2 stays shown.
            Assert.Equal("There isn't any Audit under this department :Workshop", NextDialog(before + 2, "no audit notice").Message);
            Platform.LastDialog.Answer(true);
            Assert.IsType<Location02>(Shown);
        }

        [Fact]
        public void TiersWithoutCaptionsOrRowsShowTheDefaultCaptionAndAnEmptyList()
        {
            SignIn();
            using (var db = new LocalDB())
            {
                // With no captions stored, each tier falls back to "Select Tier N". With tier 3
                // gone, Warehouse has nothing under it.
                db.DeleteAllLocationCaptions();
                db.DeleteAllLocations03();
            }
            TapRow("listView", "North Site");
            Until(() => Shown is Location02, "tier 2");
            Assert.Contains("Select Tier 2", Texts);
            int before = Platform.Dialogs.Count;
            TapRow("listView", "Warehouse");
            // A row with no tier beneath it goes straight to its audits.
            Until(() => Shown is View.AuditPage, "the audits of Warehouse (no tier 3 under it)");
            using (var db = new LocalDB())
                db.DeleteAllLocations01();
            Tap("BtnFor_Back");
            Until(() => Shown is Location02, "back on tier 2");
            Tap("ImgFor_Back");
            Until(() => Shown is Location01, "tier 1");
            Assert.Empty(Rows("listView"));
            Assert.Contains("Select Tier 1", Texts);
            // None of these steps raised a dialog.
            Assert.Equal(before, Platform.Dialogs.Count);
        }

        [Fact]
        public void EventModeShowsTheUsersEventsAndAPickStartsItsAudit()
        {
            // Signing in as planner through this path opens the event page instead of the tier 1
            // pick.
            SignInAt("/api/", "planner", () => Shown is View.EventPage);
            // Each event row carries its title followed by its date and time.
            Assert.Equal(new[] { "Monthly safety inspection 01/01/2024 08:00" }, Rows("ListViewFor_Events"));
            TapRow("ListViewFor_Events", "Monthly safety inspection");
            Until(() => Shown is View.PreAndPostPage, "the event's pre-audit questions");
            // Event 901 starts audit 1 at Warehouse on tier 2.
            Assert.Equal((901, 1, 2, "Warehouse"), (NavParams.SelectedEventID, NavParams.AuditNpk, NavParams.LocationLevel, NavParams.T2_FIELD02));
        }

        [Fact]
        public void CustomerLocationPageConfirmsALocationOrARegionsRole()
        {
            // The other service path opens the customer location page after sign-in.
            SignInAt("/elnebex-ws/api/", "auditor", () => Shown is View.ELNEBEXLocationPage);
            Assert.Contains("What are you Auditing?", Texts);
            Press("Location");
            TapRow("ListViewFor_Location", "Warehouse");
            Assert.Contains("Confirm Location", Texts);
            Press("No");
            // Answering No gives the single location row the background colour asserted here.
            Assert.Equal("#C0C0C0", Find<Xamarin.Forms.ListView>("ListViewFor_Location").ItemsSource.Cast<ELNEBEXAuditLocation>().Single().BgColor);
            // Back builds a new page, so the wait compares against this reference rather than the
            // page type.
            var page = Shown;
            Press("< BACK");
            Until(() => Shown != page, "the location page anew");
            Press("Role");
            TapRow("ListViewFor_Region", "North Region");
            TapRow("ListViewFor_Role", "Site Manager");
            Assert.Contains("Confirm Region Role", Texts);
            Press("Yes");
            Until(() => Shown is View.AuditPage, "the audits of the role's tier");
            // Confirming a region role opens the audits of tier 1, location 11, titled with the
            // role's name.
            Assert.Equal((1, 11, "Site Manager"), (NavParams.LocationLevel, NavParams.LocationNPK.Value, Find<Xamarin.Forms.Label>("LblFor_Title").Text));
        }

        [Fact]
        public void InHazardHunterModeBackAndAbandonReturnToTheMainPage()
        {
            SignIn();
            try
            {
                // HHunter is static, so the finally block turns it off again whatever happens.
                NavParams.HHunter = true;
                // With HHunter on, back from tier 1 leads to the main page rather than the login
                // page.
                Tap("ImgFor_Back");
                Until(() => Shown is View.Main_Page, "the main page");
                Tap("BtnFor_Audits");
                Until(() => Shown is Location01, "the location pick");
                PickAudit("Workplace Safety Inspection");
                Until(() => Shown is View.PreAndPostPage, "the pre-audit questions");
                // Going back from the pre-audit questions warns first. Answering it abandons the
                // audit and clears HHunter.
                Answered(() => Tap("ImgFor_Back"), what: "the warning");
                Until(() => Shown is View.Main_Page, "the main page after abandoning");
                Assert.False(NavParams.HHunter);
                Tap("BtnFor_Audits");
                Until(() => Shown is Location01, "the location pick");
                // With HHunter now off, back from tier 1 returns to the login page.
                Tap("ImgFor_Back");
                Until(() => Shown is View.LoginPage, "the login page");
            }
            finally { NavParams.HHunter = false; }
        }
    }
}
