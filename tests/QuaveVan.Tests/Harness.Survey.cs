using System.Linq;
using Xamarin.Forms;

namespace QuaveVan.Tests
{
    public static partial class Harness
    {
        /// <summary>
        /// Signs in, taps the arrow of North Site (its audits) and the named audit; for audit 1 answers its pre
        /// questions (a text, then a pick) and finishes them, as a person would, up to the audit's questions.
        /// </summary>
        public static View.SurveyLevel1 OpenSurvey(string audit = "Workplace Safety Inspection")
        {
            OpenAudit(audit);
            Until(() => Shown is View.PreAndPostPage || Shown is View.SurveyLevel1, "the audit");
            if (Shown is View.PreAndPostPage)
                AnswerPreQuestions();
            return SurveyShown();
        }

        /// <summary>Waits for the audit's questions to be listed.</summary>
        public static View.SurveyLevel1 SurveyShown()
        {
            Until(() => Shown is View.SurveyLevel1 && Find<ListView>("listViewFor_Slevels").TemplatedItems.Count > 0, "the audit's questions");
            return (View.SurveyLevel1)Shown;
        }

        /// <summary>Taps the row of the questions that shows the text.</summary>
        public static void TapQuestion(string text) => TapRow("listViewFor_Slevels", text);

        /// <summary>Opens the section of the question unless the question already shows.</summary>
        public static void ShowQuestion(string section, string question)
        {
            if (!Texts.Contains(question)) TapQuestion(section);
        }

        /// <summary>Answers audit 3 "Vehicle Check" as a person would: its tyres OK (in the section Vehicle), its records No.</summary>
        public static void AnswerVehicleCheck()
        {
            TapQuestion("Vehicle");
            TapInQuestion("Tyres are in good condition", "OK");
            TapInQuestion("Records", "No");
        }

        /// <summary>Clicks the visible button of this text in the question row that shows the text.</summary>
        public static void TapInQuestion(string text, string button)
        {
            var view = Find<ListView>("listViewFor_Slevels");
            Elements(view.TemplatedItems[RowShowing(view, text)]).OfType<Button>().First(b => b.Text == button && b.IsVisible).SendClicked();
        }

        /// <summary>
        /// Follows up each outstanding action of the tapped question as a person would (what was undertaken, or the
        /// certifier's comment, then Save) until the questions show again.
        /// </summary>
        public static void FollowUpOutstandingActions(string comment)
        {
            Until(() => Shown is View.ExistingAction, "the outstanding action");
            while (Shown is View.ExistingAction page)
            {
                string action = Texts.Split('\n').First(t => t.Contains("Action Ref"));
                Type(Find<Xamarin.Forms.View>("SPanelFor_CertifiersComment").IsVisible ? "EditorFor_CertifiersComment" : "EditorFor_What_was_Undertaken", comment);
                Tap("BtnFor_Save");
                Until(() => Shown != page || !Texts.Contains(action), "the next action or the questions");
            }
            SurveyShown();
        }
    }
}
