using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using QuaveVan.Common;
using QuaveVan.Console;
using QuaveVan.Model;
using QuaveVan.WebService;
using Xamarin.Forms;
using Xamarin.Forms.PlatformStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaveVan.Tests
{
    /// <summary>
    /// Starts the app as the console head does, on a new device (data folder) for each test, with the web
    /// service stand-in on 127.0.0.1. Tests begin behind activation by writing the rows activation writes.
    /// </summary>
    public static partial class Harness
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "quavevan-tests-" + Guid.NewGuid().ToString("N"));

        public static readonly WebService.WebService Web = WebService.WebService.Start(Path.Combine(Root, "store.json"), 0);

        /// <summary>A new, empty device: its own SQLite file, preferences and media folder.</summary>
        public static void NewDevice()
        {
            ForgetThePreviousApp();
            Head.Init(Path.Combine(Root, Guid.NewGuid().ToString("N")));
            Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.Internet);
        }

        /// <summary>
        /// The pages of the app an earlier test started are gone with their device: they hear no more
        /// connectivity changes (the connectivity stand-ins' events are process-wide).
        /// </summary>
        static void ForgetThePreviousApp()
        {
            var plugin = Plugin.Connectivity.CrossConnectivity.Current;
            plugin.GetType().GetField("ConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(plugin, null);
            var essentials = typeof(Xamarin.Essentials.Connectivity).GetField("ConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Static);
            var kept = ((Delegate)essentials.GetValue(null))?.GetInvocationList().Where(handler => handler.Target == plugin);
            essentials.SetValue(null, kept == null ? null : Delegate.Combine(kept.ToArray()));
        }

        /// <summary>The rows a successful activation writes: the verified settings and the service address.</summary>
        /// <remarks>The service address is the web stand-in's unless one is given.</remarks>
        public static void BehindActivation(string accessCode = "TEST0001", string address = null)
        {
            using (var db = new LocalDB())
            {
                db.DeleteAllAppSetting();
                db.AddAppSettings(new LAppSettings { ID = 1, IsVerified = true, AccessCode = accessCode });
                db.AddServiceSetting(new ServiceSetting { Address = address ?? Web.BaseUrl.ToLower(), Name = accessCode });
            }
        }

        /// <summary>
        /// Starts a new device behind a paid activation (which turns free mode off in the run that activates), on the
        /// login page; the service address is the web stand-in's unless one is given.
        /// </summary>
        public static void StartBehindActivation(string address = null)
        {
            NewDevice();
            BehindActivation(address: address);
            App.IsFreeMode = false;
            Start();
        }

        public static App Start() => Head.Start();

        /// <summary>Waits for the next dialog the app shows (a person would answer it).</summary>
        public static Dialog NextDialog(int before, string what) {
            Until(() => Platform.Dialogs.Count > before, what);
            return Platform.Dialogs[before];
        }

        /// <summary>Does what a person does, answers the dialog it brings up (accepts it unless told) and gives it.</summary>
        public static Dialog Answered(Action act, bool accept = true, string what = "a dialog")
        {
            int before = Platform.Dialogs.Count;
            act();
            var dialog = NextDialog(before, what);
            dialog.Answer(accept);
            return dialog;
        }

        public static Page Shown => Head.ShownPage(Application.Current);

        public static T Find<T>(string name) where T : class => Shown.FindByName<T>(name);

        /// <summary>
        /// Waits until the condition holds (the app's handlers run async work), or fails. The app changes its pages on
        /// other threads, so a condition that throws, having read a page in the middle of a change, is read again.
        /// </summary>
        public static void Until(Func<bool> condition, string what, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            Exception error = null;
            while (true)
            {
                try { if (condition()) return; error = null; }
                catch (Exception e) { error = e; }
                if (DateTime.Now > end) throw new Xunit.Sdk.XunitException("Timed out waiting for: " + what, error);
                Thread.Sleep(50);
            }
        }

        /// <summary>Types into the named Entry or Editor of the shown page, as a person would.</summary>
        public static void Type(string name, string text) => Find<InputView>(name).Text = text;

        /// <summary>Clicks the named button, or taps the named view through its tap gesture.</summary>
        public static void Tap(string name)
        {
            var element = Find<Xamarin.Forms.View>(name) ?? throw new Xunit.Sdk.XunitException("No element named " + name);
            if (element is Button button) button.SendClicked();
            else element.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(element);
        }

        /// <summary>Types the user and the password on the login page and taps Login.</summary>
        public static void LogIn(string user, string password)
        {
            Type("EntryFor_Username", user);
            Type("EntryFor_Password", password);
            Tap("ImgFor_Login");
        }

        /// <summary>Signs in on a new device (see StartBehindActivation) and waits for the location pick.</summary>
        public static void SignIn(string user = "auditor", string password = "Password1") =>
            SignInTo(() => Shown is Location01, "the location pick after sign-in", user, password);

        /// <summary>Signs in on a new device (see StartBehindActivation) and waits for the page the sign-in leads to.</summary>
        public static void SignInTo(Func<bool> page, string what, string user = "auditor", string password = "Password1", string address = null)
        {
            StartBehindActivation(address);
            Until(() => Shown is View.LoginPage, "the login page");
            LogIn(user, password);
            Until(page, what, 60);
        }

        /// <summary>A small real JPEG in the data folder, for the camera stand-in to "take" or the gallery to give.</summary>
        public static string Photo(string name = "photo")
        {
            string path = Path.Combine(Head.DataFolder, name + ".jpg");
            using (var bitmap = new SkiaSharp.SKBitmap(8, 8))
            {
                bitmap.Erase(SkiaSharp.SKColors.Orange);
                using (var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 80))
                    File.WriteAllBytes(path, data.ToArray());
            }
            return path;
        }

        public static string Texts => string.Join("\n", Head.VisibleTexts(Shown));

        /// <summary>The element and all below it, in tree order.</summary>
        public static IEnumerable<Element> Elements(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(Elements));

        /// <summary>Whether the element shows: it and every element above it are visible.</summary>
        static bool Shows(Element e) => e == null || (!(e is VisualElement v) || v.IsVisible) && Shows(e.Parent);

        /// <summary>The views of this kind that the shown page shows.</summary>
        public static IEnumerable<T> ShownViews<T>() where T : VisualElement => Elements(Shown).OfType<T>().Where(v => Shows(v));

        /// <summary>Clicks the first button that shows the text on the shown page (buttons bound to commands have no name).</summary>
        public static void Press(string text) => ShownViews<Button>().First(b => b.Text == text).SendClicked();

        /// <summary>Taps the row of the named list that shows the text (one of its visible texts), as the platform's row tap.</summary>
        public static void TapRow(string list, string text)
        {
            var view = Find<ListView>(list);
            int index = RowShowing(view, text);
            view.NotifyRowTapped(index, view.TemplatedItems[index]);
        }

        /// <summary>The index of the first row of the list that shows the text (one of its visible texts).</summary>
        static int RowShowing(ListView view, string text)
        {
            int index = view.TemplatedItems.ToList().FindIndex(c => Head.VisibleTexts(c).Contains(text));
            return index >= 0 ? index : throw new Xunit.Sdk.XunitException("No row " + text + " in " + string.Join(" / ", Texts.Split('\n')));
        }

        /// <summary>
        /// Picks the first item of the named list that matches: taps its row (the platform's row tap), or with select
        /// sets it as the list's selected item (a selection without a tap).
        /// </summary>
        public static void ChooseRow<T>(string list, Func<T, bool> which, bool select = false)
        {
            var view = Find<ListView>(list) ?? throw new Xunit.Sdk.XunitException("No list named " + list);
            var items = view.ItemsSource.Cast<object>().ToList();
            int index = items.FindIndex(o => o is T item && which(item));
            if (index < 0) throw new Xunit.Sdk.XunitException("No such row in " + list);
            if (select) view.SelectedItem = items[index];
            else view.NotifyRowTapped(index, null);
        }

        /// <summary>
        /// Through the numbered photo button (Btn1, Btn3...) takes a photo, or with pick picks one from the gallery: the
        /// stand-in gives Photo(name). Waits for the photo to show for drawing on.
        /// </summary>
        public static void TakePhoto(string button = "Btn1", string name = "photo", bool pick = false)
        {
            Tap(button);
            Plugin.Media.CrossMedia.NextPhotoPath = Photo(name);
            Tap(button + (pick ? "_PickAPicture" : "_TakeAPicture"));
            Until(() => Find<Xamarin.Forms.View>("SPnlFor_ImageToDraw").IsVisible, pick ? "the photo picked" : "the photo taken");
        }

        /// <summary>Taps All Completed and answers "upload now" (not the summary): the signature is asked next.</summary>
        public static void UploadNow() => Answered(() => Tap("BtnFor_AllComplated"), what: "upload now or summary");

        /// <summary>Signs the shown pad, names the signer and saves it.</summary>
        public static void Sign(string name)
        {
            Find<SignaturePad.Forms.SignaturePadView>("padView1").Points = new[] { new Point(2, 2), new Point(30, 18) };
            Type("EntryFor_padView1", name);
            Tap("BtnFor_SignatureSave");
        }
    }
}
