using System.Linq;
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
        /// Audit Complete goes straight to the summary). signedIn runs once the user is signed in.
        /// </summary>
        public static View.SummaryPage ToSummary(string user = "auditor", string password = "Password1", bool offline = false, System.Action signedIn = null, params (string question, string choice)[] answers)
        {
            if (user == "audits")
            {
                // The guest of free mode names itself once.
                SignInTo(() => Find<Xamarin.Forms.View>("GFor_DisplayNamePopUp")?.IsVisible == true, "the display name asked", user, password);
                Type("TbxFor_DisplayNamePopUp", "Guest Auditor");
                Tap("BtnFor_DisplayNamePopUpContinue");
                Until(() => Shown is Location01, "the location pick");
            }
            else
                SignIn(user, password);
            signedIn?.Invoke();
            PickAudit("Workplace Safety Inspection");
            Until(() => Shown is View.PreAndPostPage, "the pre questions");
            AnswerPreQuestions();
            SurveyShown();
            foreach (var (section, items) in new[] { ("Housekeeping", new[] { "Walkways are clear of obstructions", "Handrails are secure" }), ("Fire Safety", new[] { "Fire extinguishers are in date", "Fire exits are signed and unlocked" }) })
                foreach (var question in items)
                {
                    ShowQuestion(section, question);
                    TapQuestion(question);
                    Until(() => Shown is View.ExistingAction || Find<Xamarin.Forms.View>("CustomDialog").IsVisible, "the choices of " + question);
                    if (Shown is View.ExistingAction)
                    {
                        // The question's outstanding actions from earlier audits are followed up first.
                        FollowUpOutstandingActions("Done");
                        Until(() => Shown is View.SurveyLevel1 && Find<ListView>("listViewFor_Slevels").IsVisible, "the questions after the outstanding actions");
                        ShowQuestion(section, question);
                        TapQuestion(question);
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
                        ChooseRow<object>("listViewFor_Actions", _ => true, select: true);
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

        /// <summary>Moves the focus out of the named entry, as a person's next tap elsewhere does.</summary>
        public static void LeaveEntry(string name)
        {
            var entry = Find<Entry>(name);
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }
    }
}
