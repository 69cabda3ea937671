using System.Linq;
using QuaveVan.Model;
using Xamarin.Forms;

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
            SignIn();
            var arrow = ((ViewCell)Find<ListView>("listView").TemplatedItems[0]).View.LogicalChildren.OfType<Label>().Last();
            arrow.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(arrow);
            Until(() => Shown is View.AuditPage, "the audit list");
            PickInList<LAuditList>("ListViewFor_Audits", a => a.OriginNpk == 1, tap: true);
            Until(() => Shown is View.PreAndPostPage, "the pre questions");
            Type("EntryFor_TextEntry", "Sunny");
            Tap("BtnFor_CustomDialog_Save");
            PickInList<Lweb_audit_setup_question>("ListViewFor_PreAndPost", q => q.type == 2);
            PickInList<Lweb_audit_setup_lookup>("listViewFor_Lookup", l => l.caption == "Day");
            Until(() => Find<Button>("BtnFor_AllComplated").IsVisible, "the pre questions answered");
            Tap("BtnFor_AllComplated");
            Until(() => Shown is View.SurveyLevel1, "the audit's questions");
            PickInList<SSurvey_LevelMerged>("listViewFor_Slevels", q => q.CDESC == "Housekeeping", tap: true);
            PickInList<SSurvey_LevelMerged>("listViewFor_Slevels", q => q.CDESC == "Walkways", tap: true);
            Tap("LookupEntry2");
            Until(() => Shown is View.ActionPage, "the action page");
            return (View.ActionPage)Shown;
        }


        /// <summary>Picks the first item of the named list that matches: selects it, or taps its row.</summary>
        public static void PickInList<T>(string list, System.Func<T, bool> which, bool tap = false)
        {
            var view = Find<ListView>(list);
            var items = view.ItemsSource.Cast<object>().ToList();
            int index = items.FindIndex(o => o is T item && which(item));
            if (index < 0) throw new Xunit.Sdk.XunitException("No such row in " + list);
            if (tap) view.NotifyRowTapped(index, null);
            else view.SelectedItem = items[index];
        }
    }
}
