// The console head: sets up the phone platform stand-in, registers this platform's implementations of
// the app's DependencyService interfaces, creates App, starts it and prints the page it shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuaveVan.Interfaces;
using QuaveVan.SQLite.ISQLite;
using Xamarin.Forms;

namespace QuaveVan.Console
{
    public static class Head
    {
        /// <summary>
        /// Full path of the data folder, set only by Init. The console services build every file
        /// path from it, so Init must run before any of them is used.
        /// </summary>
        public static string DataFolder { get; private set; }

        public static void Init(string dataFolder)
        {
            // CreateDirectory creates any missing folders and leaves an existing folder as it is.
            // FullName turns a relative argument into an absolute path, so later Path.Combine
            // calls do not depend on the working directory.
            DataFolder = Directory.CreateDirectory(dataFolder).FullName;
            Xamarin.Forms.PlatformStandIn.Platform.DataFolder = DataFolder;
            Xamarin.Essentials.Preferences.Folder = Path.Combine(DataFolder, "Preferences");
            Plugin.Media.CrossMedia.MediaFolder = Path.Combine(DataFolder, "Media");
            Xamarin.Forms.PlatformStandIn.Platform.Init();
            // Each Register maps an app interface to its console class. A later
            // DependencyService.Get in the app, such as the one in DeviceIDTracker, then gets
            // these types.
            DependencyService.Register<ISQLite, SQLite_Console>();
            DependencyService.Register<IFileHelper, FileHelper_Console>();
            DependencyService.Register<IImageResizer, ImageResizer_Console>();
            DependencyService.Register<IVersionTracker, VersionTracker_Console>();
            DependencyService.Register<IIdleTimer, IdleTimer_Console>();
            DependencyService.Register<IKeyboardHelper, KeyboardHelper_Console>();
            DependencyService.Register<IDeviceIDTracker, DeviceIDTracker_Console>();
            DependencyService.Register<IScreenshotManager, ScreenshotManager_Console>();
        }

        /// <summary>Creates the app and starts it, as the phone's platform does.</summary>
        public static App Start()
        {
            var app = new App();
            Xamarin.Forms.PlatformStandIn.Platform.Attach(app);
            app.SendStart();
            return app;
        }

        /// <summary>The page on top: the current page of a navigation page, else the modal or main page.</summary>
        public static Page ShownPage(Application app)
        {
            // With a modal pushed, the last modal on the stack is the one on top. The loop then
            // unwraps nested navigation pages to their current page. A null MainPage falls through
            // the null-conditional check and comes back as null.
            Page page = app.MainPage;
            if (page?.Navigation.ModalStack.Count > 0) page = page.Navigation.ModalStack.Last();
            while (page is NavigationPage nav) page = nav.CurrentPage;
            return page;
        }

        /// <summary>The texts a person would see: visible labels, buttons and entries, in tree order.</summary>
        public static IEnumerable<string> VisibleTexts(Element element)
        {
            // An invisible element cuts off its whole subtree, so hidden containers hide their
            // children's texts too.
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            // A label with no Text falls back to its formatted text. An empty entry reports its
            // placeholder. Every other element type adds no text of its own.
            string text = element switch
            {
                Label label => label.Text ?? label.FormattedText?.ToString(),
                Button button => button.Text,
                Entry entry => string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text,
                Editor editor => editor.Text,
                TextCell cell => cell.Text,
                _ => null
            };
            // Texts that are null, empty or only whitespace are skipped, and the rest are trimmed.
            if (!string.IsNullOrWhiteSpace(text)) yield return text.Trim();
            // The rows of a ListView are walked through TemplatedItems, and each row's subtree is
            // searched in turn.
            if (element is ListView list)
                foreach (Cell row in list.TemplatedItems)
                    foreach (var t in VisibleTexts(row)) yield return t;
            foreach (var child in element.LogicalChildren)
                foreach (var t in VisibleTexts(child)) yield return t;
        }

        public static void Main(string[] args)
        {
            // The first argument, when given, is the data folder. Otherwise a "QuaveVan" folder
            // under the local application data folder is used.
            Init(args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuaveVan"));
            // The handler is added before Start, so dialogs raised while the app starts are
            // printed too.
            Xamarin.Forms.PlatformStandIn.Platform.DialogShown += dialog =>
                System.Console.WriteLine($"Dialog: {dialog.Title} | {dialog.Message} | {dialog.Accept} {dialog.Cancel} {string.Join(" ", dialog.Buttons)}");
            var app = Start();
            // Work the app starts asynchronously gets one second to change the page before the
            // page is read. Anything slower is not reflected in the output.
            System.Threading.Thread.Sleep(1000);
            var page = ShownPage(app);
            System.Console.WriteLine($"Page: {page?.GetType().Name}");
            foreach (var text in VisibleTexts(page)) System.Console.WriteLine(text);
        }
    }
}
