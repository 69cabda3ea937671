using System.Linq;
using QuaveVan.Model;
using Xamarin.Forms;

namespace QuaveVan.Tests
{
    public static partial class Harness
    {
        /// <summary>
        /// Signs in, opens audit 1's questions at North Site, opens the section Housekeeping and taps its question
        /// "Handrails are secure", which has outstanding actions from an earlier audit (EA-301, then EA-302 to certify).
        /// </summary>
        public static void OpenOutstandingAction()
        {
            OpenSurvey();
            TapQuestion("Housekeeping");
            Until(() => Texts.Contains("Handrails are secure"), "the questions of Housekeeping");
            TapQuestion("Handrails are secure");
            Until(() => Shown is View.ExistingAction, "the outstanding action of the question");
        }

        /// <summary>Signs in and clicks the "Existing Actions" button of audit 1 on North Site's audit list.</summary>
        public static void OpenExistingActionsOfAudit1()
        {
            SignIn();
            TapArrow("listView", "North Site");
            Until(() => Shown is View.AuditPage, "the audit list");
            PressExistingActionsOfAudit1();
        }

        /// <summary>Clicks the "Existing Actions" button of audit 1 on the audit list shown.</summary>
        public static void PressExistingActionsOfAudit1()
        {
            var row = (ViewCell)Find<ListView>("ListViewFor_Audits").TemplatedItems.First(c => ((LAuditList)c.BindingContext).OriginNpk == 1);
            ((Grid)row.View).Children.OfType<Button>().Single(b => b.Text == "Existing Actions").SendClicked();
            Until(() => Shown is View.ExistingAction, "the audit's next outstanding action");
        }
    }
}
