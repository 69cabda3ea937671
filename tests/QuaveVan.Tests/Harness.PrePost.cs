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
        /// On the location list, opens the audits of North Site (the arrow of its row) and taps the audit named on
        /// the audit list.
        /// </summary>
        public static void PickAudit(string audit)
        {
            var site = Find<ListView>("listView").TemplatedItems.OfType<ViewCell>().First(c => (c.BindingContext as LAPP_TIER01)?.FIELD02 == "North Site");
            var arrow = Within(site.View).OfType<Label>().First(l => l.Text == ">");
            arrow.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(arrow);
            Until(() => Shown is View.AuditPage, "the audit list");
            ChooseRow<LAuditList>("ListViewFor_Audits", a => a.CDESC.Trim() == audit);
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
