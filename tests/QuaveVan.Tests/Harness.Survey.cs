using System.Collections.Generic;
using System.Linq;
using QuaveVan.Model;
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
            SignIn();
            var arrow = SurveyElements(((ViewCell)Find<ListView>("listView").TemplatedItems[0]).View).OfType<Label>().First(l => l.GestureRecognizers.Count > 0);
            arrow.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(arrow);
            Until(() => Shown is View.AuditPage, "the audit list");
            TapQuestion("ListViewFor_Audits", audit);
            Until(() => Shown is View.PreAndPostPage || Shown is View.SurveyLevel1, "the audit");
            if (Shown is View.PreAndPostPage)
            {
                Type("EntryFor_TextEntry", "Sunny");
                Tap("BtnFor_CustomDialog_Save");
                var questions = Find<ListView>("ListViewFor_PreAndPost");
                questions.SelectedItem = questions.ItemsSource.Cast<Lweb_audit_setup_question>().First(q => q.type == 2);
                var lookup = Find<ListView>("listViewFor_Lookup");
                lookup.SelectedItem = lookup.ItemsSource.Cast<Lweb_audit_setup_lookup>().First();
                Until(() => Find<Button>("BtnFor_AllComplated").IsVisible, "the pre questions answered");
                Tap("BtnFor_AllComplated");
            }
            return SurveyShown();
        }

        /// <summary>Waits for the audit's questions to be listed.</summary>
        public static View.SurveyLevel1 SurveyShown()
        {
            Until(() => Shown is View.SurveyLevel1 && Find<ListView>("listViewFor_Slevels").TemplatedItems.Count > 0, "the audit's questions");
            return (View.SurveyLevel1)Shown;
        }

        /// <summary>Taps the row of the list (by default the questions) that shows the text.</summary>
        public static void TapQuestion(string list, string text)
        {
            var view = Find<ListView>(list);
            view.NotifyRowTapped(SurveyRow(view, text), null);
        }

        public static void TapQuestion(string text) => TapQuestion("listViewFor_Slevels", text);

        /// <summary>Clicks the visible button of this text in the question row that shows the text.</summary>
        public static void TapInQuestion(string text, string button)
        {
            var view = Find<ListView>("listViewFor_Slevels");
            SurveyElements(view.TemplatedItems[SurveyRow(view, text)]).OfType<Button>().First(b => b.Text == button && b.IsVisible).SendClicked();
        }

        /// <summary>Clicks the button of this text that shows on the page (one the page does not name).</summary>
        public static void TapButton(string text) =>
            SurveyElements(Shown).OfType<Button>().First(b => b.Text == text && Showing(b)).SendClicked();

        static bool Showing(Element e) => e == null || (!(e is VisualElement v) || v.IsVisible) && Showing(e.Parent);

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


        static int SurveyRow(ListView view, string text)
        {
            int index = view.TemplatedItems.ToList().FindIndex(c => Console.Head.VisibleTexts(c).Contains(text));
            return index >= 0 ? index : throw new Xunit.Sdk.XunitException("No row " + text + " in " + string.Join(" / ", Texts.Split('\n')));
        }

        static IEnumerable<Element> SurveyElements(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(SurveyElements));
    }
}
