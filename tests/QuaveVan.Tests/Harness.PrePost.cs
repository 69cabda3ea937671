using System.Linq;
using QuaveVan.Model;
using Xamarin.Forms;

namespace QuaveVan.Tests
{
    public static partial class Harness
    {
        /// <summary>Signs in and picks the audit at North Site, as a person would (see PickAudit).</summary>
        public static void OpenAudit(string audit)
        {
            SignIn();
            PickAudit(audit);
        }

        /// <summary>
        /// On the location list, taps the rows of the places before the last (down the levels) and the arrow of the
        /// last place (its audits; North Site when none is named), then taps the audit named on the audit list.
        /// </summary>
        public static void PickAudit(string audit, params string[] places)
        {
            if (places.Length == 0) places = new[] { "North Site" };
            foreach (var place in places.SkipLast(1))
            {
                var before = Shown;
                TapRow("listView", place);
                Until(() => Shown != before, "the places in " + place);
            }
            TapArrow("listView", places.Last());
            Until(() => Shown is View.AuditPage, "the audit list");
            ChooseRow<LAuditList>("ListViewFor_Audits", a => a.CDESC.Trim() == audit);
        }

        /// <summary>
        /// Answers audit 1's pre questions as a person would (the weather "Sunny", the shift picked: Day) and taps
        /// All Completed once it shows.
        /// </summary>
        public static void AnswerPreQuestions()
        {
            Type("EntryFor_TextEntry", "Sunny");
            Tap("BtnFor_CustomDialog_Save");
            ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.type == 2, select: true);
            ChooseRow<Lweb_audit_setup_lookup>("listViewFor_Lookup", l => l.caption == "Day", select: true);
            Until(() => Find<Button>("BtnFor_AllComplated").IsVisible, "the pre questions answered");
            Tap("BtnFor_AllComplated");
        }

        /// <summary>
        /// Signs in and takes audit 1 at Workshop (no outstanding actions there) through its pre questions, its
        /// questions (the first choice of each), Audit Complete, Upload Now and the auditor's signature, up to its
        /// post questions.
        /// </summary>
        public static void OpenPostQuestions()
        {
            SignIn();
            PickAudit("Workplace Safety Inspection", "North Site", "Workshop");
            Until(() => Shown is View.PreAndPostPage, "the pre questions");
            Type("EntryFor_TextEntry", "Sunny");
            Tap("BtnFor_CustomDialog_Save");
            ChooseRow<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.caption == "Shift");
            ChooseRow<Lweb_audit_setup_lookup>("listViewFor_Lookup", l => l.caption == "Night");
            Tap("BtnFor_AllComplated");
            foreach (var question in new[] { "Housekeeping", "Walkways", "Handrails", "Fire Safety", "Extinguishers", "Fire exits" })
            {
                Until(() => Shown is View.SurveyLevel1 && Find<ListView>("listViewFor_Slevels").ItemsSource.Cast<SSurvey_LevelMerged>().Any(q => q.CDESC.Trim() == question), "the question " + question);
                ChooseRow<SSurvey_LevelMerged>("listViewFor_Slevels", q => q.CDESC.Trim() == question);
                if (question != "Housekeeping" && question != "Fire Safety")
                {
                    Tap("LookupEntry1");
                    Tap("BtnFor_CustomDialog_Save");
                }
            }
            UploadNow();
            Sign("Ann Lee");
            Until(() => Shown is View.PreAndPostPage, "the post questions", 30);
        }
    }
}
