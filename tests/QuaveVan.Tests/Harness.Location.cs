using System;
using System.Collections.Generic;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Console;
using QuaveVan.Model;
using Xamarin.Forms;

namespace QuaveVan.Tests
{
    public static partial class Harness
    {
        /// <summary>Taps the row of the named list that shows the text, as a person's tap (the platform's row tap).</summary>
        public static void TapRow(string list, string text)
        {
            var view = Find<ListView>(list);
            view.NotifyRowTapped(Row(view, text), null);
        }

        /// <summary>Taps the tappable label ("audit this level" arrow) in the row that shows the text.</summary>
        public static void TapArrow(string list, string text)
        {
            var view = Find<ListView>(list);
            var arrow = All(view.TemplatedItems[Row(view, text)]).OfType<Label>().First(l => l.GestureRecognizers.Any());
            arrow.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(arrow);
        }

        /// <summary>Clicks the visible button that shows the text (buttons bound to commands have no name).</summary>
        public static void Press(string text) =>
            All(Shown).OfType<Button>().First(b => b.Text == text && Seen(b)).SendClicked();

        static bool Seen(Element e) => e == null || (!(e is VisualElement v) || v.IsVisible) && Seen(e.Parent);

        /// <summary>Types into the page's search bar.</summary>
        public static void Search(string text) => All(Shown).OfType<SearchBar>().First().Text = text;

        /// <summary>The texts of the rows of the named list.</summary>
        public static string[] Rows(string list) => Find<ListView>(list).TemplatedItems.Select(c => string.Join(" ", Head.VisibleTexts(c))).ToArray();

        static int Row(ListView view, string text)
        {
            var rows = view.TemplatedItems.ToList();
            int index = rows.FindIndex(c => All(c).OfType<Label>().First().Text?.Trim() == text);
            return index >= 0 ? index : throw new Xunit.Sdk.XunitException("No row " + text);
        }

        static IEnumerable<Element> All(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(All));

        /// <summary>Signs in as SignIn does, on the given service path of the web stand-in, and waits for the page.</summary>
        public static void SignInAt(string servicePath, string user, Func<bool> page)
        {
            NewDevice();
            BehindActivation();
            using (var db = new LocalDB())
                db.UpdateServiceSetting(new ServiceSetting { Name = "TEST0001", Address = Web.BaseUrl.ToLower().Replace("/api/", servicePath) });
            App.IsFreeMode = false;
            Start();
            Until(() => Shown is View.LoginPage, "the login page");
            Type("EntryFor_Username", user);
            Type("EntryFor_Password", "Password1");
            Tap("ImgFor_Login");
            Until(page, "the page after sign-in", 60);
        }
    }
}
