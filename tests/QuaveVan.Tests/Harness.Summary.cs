using System.Linq;
using QuaveVan.Console;
using QuaveVan.Model;
using Xamarin.Forms;
using Xamarin.Forms.PlatformStandIn;

namespace QuaveVan.Tests
{
    public static partial class Harness
    {
        /// <summary>
        /// From sign-in to the summary of audit 1 at North Site as a person would: the site's arrow, the audit,
        /// its pre questions (a text, a pick), each section's questions answered with the choice named in
        /// answers ("Yes" unless named), then Audit Complete and "Summary" (offline: the connection goes first, and
        /// Audit Complete goes straight to the summary).
        /// </summary>
        public static View.SummaryPage ToSummary(string user = "auditor", string password = "Password1", bool offline = false, params (string question, string choice)[] answers)
        {
            if (user == "audits")
            {
                // The guest of free mode names itself once.
                NewDevice();
                BehindActivation();
                App.IsFreeMode = false;
                Start();
                Until(() => Shown is View.LoginPage, "the login page");
                Type("EntryFor_Username", user);
                Type("EntryFor_Password", password);
                Tap("ImgFor_Login");
                Until(() => Find<Xamarin.Forms.View>("GFor_DisplayNamePopUp")?.IsVisible == true, "the display name asked", 60);
                Type("TbxFor_DisplayNamePopUp", "Guest Auditor");
                Tap("BtnFor_DisplayNamePopUpContinue");
                Until(() => Shown is Location01, "the location pick");
            }
            else
                SignIn(user, password);
            var site = Find<ListView>("listView").TemplatedItems.OfType<ViewCell>().First(c => Head.VisibleTexts(c).Contains("North Site"));
            var arrow = SummaryElements(site.View).OfType<Label>().First(l => l.GestureRecognizers.Count > 0);
            arrow.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(arrow);
            Until(() => Shown is View.AuditPage, "the audit list");
            TapSummaryRow("ListViewFor_Audits", "Workplace Safety Inspection");
            Until(() => Shown is View.PreAndPostPage, "the pre questions");
            Type("EntryFor_TextEntry", "Sunny");
            Tap("BtnFor_CustomDialog_Save");
            var questions = Find<ListView>("ListViewFor_PreAndPost");
            questions.SelectedItem = questions.ItemsSource.Cast<Lweb_audit_setup_question>().First(q => q.type == 2);
            var lookup = Find<ListView>("listViewFor_Lookup");
            lookup.SelectedItem = lookup.ItemsSource.Cast<Lweb_audit_setup_lookup>().First();
            Until(() => Find<Button>("BtnFor_AllComplated").IsVisible, "the pre questions answered");
            Tap("BtnFor_AllComplated");
            Until(() => Shown is View.SurveyLevel1 && Find<ListView>("listViewFor_Slevels").TemplatedItems.Count > 0, "the audit's questions");
            foreach (var (section, items) in new[] { ("Housekeeping", new[] { "Walkways", "Handrails" }), ("Fire Safety", new[] { "Fire extinguishers", "Fire exits" }) })
                foreach (var question in items)
                {
                    if (!Texts.Contains(question)) TapSummaryRow("listViewFor_Slevels", section);
                    TapSummaryRow("listViewFor_Slevels", question);
                    Until(() => Shown is View.ExistingAction || Find<Xamarin.Forms.View>("CustomDialog").IsVisible, "the choices of " + question);
                    if (Shown is View.ExistingAction)
                    {
                        // The question's outstanding actions from earlier audits are followed up first.
                        while (Shown is View.ExistingAction page)
                        {
                            string action = Texts.Split('\n').First(t => t.Contains("Action Ref"));
                            Type(Find<Xamarin.Forms.View>("SPanelFor_CertifiersComment").IsVisible ? "EditorFor_CertifiersComment" : "EditorFor_What_was_Undertaken", "Done");
                            Tap("BtnFor_Save");
                            Until(() => Shown != page || !Texts.Contains(action), "the next outstanding action or the questions");
                        }
                        Until(() => Shown is View.SurveyLevel1 && Find<ListView>("listViewFor_Slevels").IsVisible, "the questions after the outstanding actions");
                        if (!Texts.Contains(question)) TapSummaryRow("listViewFor_Slevels", section);
                        TapSummaryRow("listViewFor_Slevels", question);
                        Until(() => Find<Xamarin.Forms.View>("CustomDialog").IsVisible, "the choices of " + question);
                    }
                    string choice = answers.FirstOrDefault(a => a.question == question).choice ?? "Yes";
                    Tap(Enumerable.Range(1, 10).Select(i => "LookupEntry" + i).First(b => Find<Button>(b).Text == choice));
                    Until(() => Shown is View.ActionPage || Find<Xamarin.Forms.View>("BtnFor_CustomDialog_Save").IsVisible, "the answer to " + question);
                    if (Shown is View.SurveyLevel1)
                        Tap("BtnFor_CustomDialog_Save");
                    else
                    {
                        // A choice that needs an action opens the action page: the first listed action, saved.
                        var actions = Find<ListView>("listViewFor_Actions");
                        actions.SelectedItem = actions.ItemsSource.Cast<object>().First();
                        Tap("BtnFor_CustomDialog_Save");
                        Until(() => Find<ListView>("listViewFor_Actions").IsVisible, "the action saved");
                        Tap("BtnFor_GoBack");
                    }
                    Until(() => Shown is View.SurveyLevel1 && Find<ListView>("listViewFor_Slevels").IsVisible, "the questions after " + question);
                }
            int before = Platform.Dialogs.Count;
            if (offline)
                Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.None);
            Tap("BtnFor_AllComplated");
            if (!offline)
                NextDialog(before, "upload now or view a summary").Answer(false);
            Until(() => Shown is View.SummaryPage, "the summary");
            return (View.SummaryPage)Shown;
        }

        /// <summary>Taps the row of the named list whose texts hold the text (the platform's row tap).</summary>
        public static void TapSummaryRow(string list, string text)
        {
            var view = Find<ListView>(list);
            var cells = view.TemplatedItems.ToList();
            int index = cells.FindIndex(c => Head.VisibleTexts(c).Any(t => t.Contains(text)));
            if (index < 0) throw new Xunit.Sdk.XunitException("No row " + text + " in " + list + ": " + Texts);
            view.NotifyRowTapped(index, cells[index]);
        }

        /// <summary>Clicks the visible button of this text on the shown page (one the page does not name).</summary>
        public static void TapSummaryButton(string text) => ShownViews<Button>().Last(b => b.Text == text).SendClicked();

        /// <summary>Moves the focus out of the named entry, as a person's next tap elsewhere does.</summary>
        public static void LeaveEntry(string name)
        {
            var entry = Find<Entry>(name);
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        /// <summary>The views of this kind that the shown page shows.</summary>
        public static System.Collections.Generic.IEnumerable<T> ShownViews<T>() where T : VisualElement =>
            SummaryElements(Shown).OfType<T>().Where(v => SummaryShows(v));

        static bool SummaryShows(Element e) => e == null || (!(e is VisualElement v) || v.IsVisible) && SummaryShows(e.Parent);

        static System.Collections.Generic.IEnumerable<Element> SummaryElements(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(SummaryElements));
    }
}
