using System;
using System.Linq;
using QuaveVan.Console;
using Xamarin.Forms;

namespace QuaveVan.Tests
{
    public static partial class Harness
    {
        /// <summary>
        /// Taps the tappable label ("audit this level" arrow) in the row of the named list whose name (its first label)
        /// is the text; a blank name is "".
        /// </summary>
        public static void TapArrow(string list, string text)
        {
            var view = Find<ListView>(list);
            var row = view.TemplatedItems.FirstOrDefault(c => Elements(c).OfType<Label>().First().Text?.Trim() == text)
                ?? throw new Xunit.Sdk.XunitException("No row " + text);
            var arrow = Elements(row).OfType<Label>().First(l => l.GestureRecognizers.Any());
            arrow.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(arrow);
        }

        /// <summary>Types into the page's search bar.</summary>
        public static void Search(string text) => Elements(Shown).OfType<SearchBar>().First().Text = text;

        /// <summary>The texts of the rows of the named list.</summary>
        public static string[] Rows(string list) => Find<ListView>(list).TemplatedItems.Select(c => string.Join(" ", Head.VisibleTexts(c))).ToArray();

        /// <summary>Signs in as SignIn does, on the given service path of the web stand-in, and waits for the page.</summary>
        public static void SignInAt(string servicePath, string user, Func<bool> page) =>
            SignInTo(page, "the page after sign-in", user, address: Web.BaseUrl.ToLower().Replace("/api/", servicePath));
    }
}
