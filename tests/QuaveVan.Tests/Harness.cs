using System;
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
        public static void BehindActivation(string accessCode = "TEST0001")
        {
            using (var db = new LocalDB())
            {
                db.DeleteAllAppSetting();
                db.AddAppSettings(new LAppSettings { ID = 1, IsVerified = true, AccessCode = accessCode });
                db.AddServiceSetting(new ServiceSetting { Address = Web.BaseUrl.ToLower(), Name = accessCode });
            }
        }

        public static App Start() => Head.Start();

        /// <summary>Waits for the next dialog the app shows (a person would answer it).</summary>
        public static Dialog NextDialog(int before, string what) {
            Until(() => Platform.Dialogs.Count > before, what);
            return Platform.Dialogs[before];
        }

        public static Page Shown => Head.ShownPage(Application.Current);

        public static T Find<T>(string name) where T : class => Shown.FindByName<T>(name);

        /// <summary>Waits until the condition holds (the app's handlers run async work), or fails.</summary>
        public static void Until(Func<bool> condition, string what, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) throw new Xunit.Sdk.XunitException("Timed out waiting for: " + what);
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

        /// <summary>
        /// Signs in on a new device behind a paid activation (which turns free mode off in the run that
        /// activates) and waits for the location pick.
        /// </summary>
        public static void SignIn(string user = "auditor", string password = "Password1")
        {
            NewDevice();
            BehindActivation();
            App.IsFreeMode = false;
            Start();
            Until(() => Shown is View.LoginPage, "the login page");
            Type("EntryFor_Username", user);
            Type("EntryFor_Password", password);
            Tap("ImgFor_Login");
            Until(() => Shown is Location01, "the location pick after sign-in", 60);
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
    }
}
