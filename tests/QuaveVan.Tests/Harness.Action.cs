using QuaveVan.Model;

namespace QuaveVan.Tests
{
    public static partial class Harness
    {
        /// <summary>
        /// Signs in, opens audit 1 at North Site (its arrow, the audit, its two pre questions), opens Housekeeping
        /// and answers "No" on the walkways question, as a person would, up to the action page.
        /// </summary>
        public static View.ActionPage OpenWalkwaysActions()
        {
            OpenAudit("Workplace Safety Inspection");
            Until(() => Shown is View.PreAndPostPage, "the pre questions");
            AnswerPreQuestions();
            Until(() => Shown is View.SurveyLevel1, "the audit's questions");
            ChooseRow<SSurvey_LevelMerged>("listViewFor_Slevels", q => q.CDESC == "Housekeeping");
            ChooseRow<SSurvey_LevelMerged>("listViewFor_Slevels", q => q.CDESC == "Walkways");
            Tap("LookupEntry2");
            Until(() => Shown is View.ActionPage, "the action page");
            return (View.ActionPage)Shown;
        }
    }
}
