using System.Linq;
using QuaveVan.Console;
using Xamarin.Forms;

namespace QuaveVan.Tests
{
    public static partial class Harness
    {
        /// <summary>Taps the row of the named list whose texts hold the text (the platform's row tap).</summary>
        public static void TapSummaryRow(string list, string text)
        {
            var view = Find<ListView>(list);
            var cells = view.TemplatedItems.ToList();
            int index = cells.FindIndex(c => Head.VisibleTexts(c).Any(t => t.Contains(text)));
            if (index < 0) throw new Xunit.Sdk.XunitException("No row " + text + " in " + list);
            view.NotifyRowTapped(index, cells[index]);
        }
    }
}
