using System;
using System.Collections.Generic;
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
            for (int i = 0; i < places.Length; i++)
            {
                var list = Find<ListView>("listView");
                var row = list.TemplatedItems.OfType<ViewCell>().First(c => Within(c.View).OfType<Label>().Any(l => l.Text == places[i]));
                if (i < places.Length - 1)
                {
                    var before = Shown;
                    list.NotifyRowTapped(list.TemplatedItems.IndexOf(row), null);
                    Until(() => Shown != before, "the places in " + places[i]);
                    continue;
                }
                var arrow = Within(row.View).OfType<Label>().First(l => l.Text == ">");
                arrow.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(arrow);
            }
            Until(() => Shown is View.AuditPage, "the audit list");
            ChooseRow<LAuditList>("ListViewFor_Audits", a => a.CDESC.Trim() == audit);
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
            int before = Xamarin.Forms.PlatformStandIn.Platform.Dialogs.Count;
            Tap("BtnFor_AllComplated");
            NextDialog(before, "upload now or a summary").Answer(true);
            Find<SignaturePad.Forms.SignaturePadView>("padView1").Points = new[] { new Point(1, 1), new Point(20, 20) };
            Type("EntryFor_padView1", "Ann Lee");
            Tap("BtnFor_SignatureSave");
            Until(() => Shown is View.PreAndPostPage, "the post questions", 30);
        }

        /// <summary>Taps the first row of the named list whose item matches.</summary>
        public static void ChooseRow<T>(string list, Func<T, bool> which)
        {
            var view = Find<ListView>(list) ?? throw new Xunit.Sdk.XunitException("No list named " + list);
            int index = view.ItemsSource.Cast<object>().ToList().FindIndex(o => o is T item && which(item));
            if (index < 0) throw new Xunit.Sdk.XunitException("No such row in " + list);
            view.NotifyRowTapped(index, null);
        }

        static IEnumerable<Element> Within(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Within));
    }
}
