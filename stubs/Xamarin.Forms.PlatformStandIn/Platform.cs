// Stand-in for the phone platform that Xamarin.Forms runs on (what the Android head's Forms.Init sets up),
// without renderers: an Android phone whose main thread is the caller's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.PlatformStandIn
{
    public static class Platform
    {
        static readonly List<Uri> openedUris = new List<Uri>();
        static readonly HashSet<Timer> timers = new HashSet<Timer>();
        static readonly List<Dialog> dialogs = new List<Dialog>();

        // The phone shows the alerts, action sheets and prompts that enabled pages send.
        static Platform()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(dialogs, Page.AlertSignalName,
                (_, a) => ShowDialog(new Dialog(DialogKind.Alert, a.Title, a.Message, a.Accept, a.Cancel, null, null, r => a.SetResult((bool)r))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(dialogs, Page.ActionSheetSignalName,
                (_, a) => ShowDialog(new Dialog(DialogKind.ActionSheet, a.Title, null, null, a.Cancel, a.Destruction, a.Buttons, r => a.SetResult((string)r))));
            MessagingCenter.Subscribe<Page, PromptArguments>(dialogs, Page.PromptSignalName,
                (_, a) => ShowDialog(new Dialog(DialogKind.Prompt, a.Title, a.Message, a.Accept, a.Cancel, null, null, r => a.SetResult((string)r))));
        }

        /// <summary>The folder of the application's own store (Xamarin.Forms keeps its properties there).</summary>
        public static string DataFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IsolatedStorage");

        /// <summary>The addresses the app asked the phone to open, oldest first.</summary>
        public static IReadOnlyList<Uri> OpenedUris => openedUris;

        /// <summary>True once the app asked to quit.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>The dialogs the app showed, oldest first, answered or waiting for a person to answer them.</summary>
        public static IReadOnlyList<Dialog> Dialogs { get { lock (dialogs) return dialogs.ToArray(); } }

        /// <summary>The dialog shown last, or null.</summary>
        public static Dialog LastDialog { get { lock (dialogs) return dialogs.Count == 0 ? null : dialogs[dialogs.Count - 1]; } }

        /// <summary>Raised when the app shows a dialog.</summary>
        public static event Action<Dialog> DialogShown;

        /// <summary>Starts the app's process: the timers of a process started before it end with that process.</summary>
        public static void Init()
        {
            lock (timers)
            {
                foreach (var timer in timers)
                    timer.Dispose();
                timers.Clear();
            }
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertyStore>();
        }

        /// <summary>Shows the app's pages as the phone does: the top modal page, else the main page, with the pages
        /// inside it, is enabled and sent Appearing; the page it replaces is sent Disappearing.</summary>
        public static void Attach(Application app)
        {
            Page shown = null;
            void Show()
            {
                var modals = app.NavigationProxy.ModalStack;
                var page = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
                if (page == shown)
                    return;
                shown?.SendDisappearing();
                Enable(shown = page);
                page?.SendAppearing();
            }
            app.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Application.MainPage)) Show(); };
            app.ModalPushed += (_, e) => Show();
            app.ModalPopped += (_, e) => Show();
            Show();
        }

        // Enables a page and the pages inside it, now and as they are added; a shown NavigationPage, TabbedPage or
        // CarouselPage sends Disappearing to the current page it leaves and Appearing to the one it goes to.
        static void Enable(Page page)
        {
            if (page == null || page.IsPlatformEnabled)
                return;
            page.IsPlatformEnabled = true;
            foreach (var child in page.LogicalChildren)
                Enable(child as Page);
            page.ChildAdded += (_, e) => Enable(e.Element as Page);
            if (page is IPageContainer<Page> container)
            {
                bool visible = false;
                page.Appearing += (_, e) => visible = true;
                page.Disappearing += (_, e) => visible = false;
                page.PropertyChanging += (_, e) => { if (visible && e.PropertyName == "CurrentPage") container.CurrentPage?.SendDisappearing(); };
                page.PropertyChanged += (_, e) => { if (visible && e.PropertyName == "CurrentPage") container.CurrentPage?.SendAppearing(); };
            }
        }

        static void ShowDialog(Dialog dialog)
        {
            lock (dialogs)
                dialogs.Add(dialog);
            DialogShown?.Invoke(dialog);
        }

        sealed class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => action();

            public Ticker CreateTicker() => new CallerTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => Hex(SHA256.Create(), input);

            public string GetMD5Hash(string input) => Hex(MD5.Create(), input);

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 16;
                    case NamedSize.Large: return 20;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            // Text-bearing views ask for their text's size at a fixed width per character; others 40x40.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Editor)?.Text;
                var size = text == null ? new Size(40, 40) : new Size(Math.Max(1, text.Length) * 8, 20);
                return new SizeRequest(new Size(Math.Min(size.Width, widthConstraint), Math.Min(size.Height, heightConstraint)));
            }

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false))
                    return new MemoryStream(await response.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore();

            public void OpenUriAction(Uri uri)
            {
                lock (openedUris)
                    openedUris.Add(uri);
            }

            public void QuitApplication() => QuitRequested = true;

            // Calls back on a thread-pool timer until the callback returns false.
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    var again = callback();
                    lock (timers)
                        if (!timers.Contains(timer))
                            return; // its process has ended
                        else if (again)
                            timer.Change(interval, Timeout.InfiniteTimeSpan);
                        else
                        {
                            timers.Remove(timer);
                            timer.Dispose();
                        }
                }, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                lock (timers)
                    timers.Add(timer); // held here so that a running timer is not collected
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            static string Hex(HashAlgorithm algorithm, string input)
            {
                using (algorithm)
                    return BitConverter.ToString(algorithm.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
            }
        }

        // Animations run to their end on the caller's thread, one 16 ms frame after another; callers
        // on other threads wait their turn, as a phone's single animation loop would have them.
        sealed class CallerTicker : Ticker
        {
            bool running;

            public override int Insert(Func<long, bool> timeout) { lock (this) return base.Insert(timeout); }

            public override void Remove(int handle) { lock (this) base.Remove(handle); }

            protected override void EnableTimer()
            {
                running = true;
                while (running)
                    SendSignals(16);
            }

            protected override void DisableTimer() => running = false;
        }

        // A phone of 1080x1920 pixels at 2.625 pixels per unit, held upright.
        sealed class PhoneInfo : DeviceInfo
        {
            public PhoneInfo() { CurrentOrientation = DeviceOrientation.Portrait; }

            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

            public override double ScalingFactor => 2.625;
        }

        sealed class FolderStore : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(DataFolder, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        // Application.Properties, kept in the application's store between runs.
        sealed class PropertyStore : IDeserializer
        {
            const string FileName = "PropertyStore.forms";

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                string path = Path.Combine(DataFolder, FileName);
                if (!File.Exists(path))
                    return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(path))
                    return Task.FromResult((IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                Directory.CreateDirectory(DataFolder);
                using (var stream = File.Create(Path.Combine(DataFolder, FileName)))
                    new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        // The styles behind Device.Styles, sized as on the phone.
        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle),
                [Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small),
                [Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption),
            };

            static Style LabelStyle(NamedSize size) => new Style(typeof(Label))
            {
                Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) } }
            };
        }
    }

    public enum DialogKind { Alert, ActionSheet, Prompt }

    /// <summary>An alert, action sheet or prompt on the phone's screen until a person answers it.</summary>
    public sealed class Dialog
    {
        readonly Action<object> answer;

        internal Dialog(DialogKind kind, string title, string message, string accept, string cancel, string destruction, IEnumerable<string> buttons, Action<object> answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Destruction = destruction;
            Buttons = new List<string>(buttons ?? new string[0]);
            this.answer = answer;
        }

        public DialogKind Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string Destruction { get; }

        /// <summary>The action sheet's other buttons.</summary>
        public IReadOnlyList<string> Buttons { get; }

        public bool Answered { get; private set; }

        /// <summary>Taps the alert's accept (true) or cancel (false) button.</summary>
        public void Answer(bool accept) => Complete(accept);

        /// <summary>Taps the action sheet's button of this text.</summary>
        public void Choose(string button) => Complete(button);

        /// <summary>Enters this text in the prompt and accepts it; null cancels the prompt.</summary>
        public void Enter(string text) => Complete(text);

        void Complete(object result)
        {
            Answered = true;
            answer(result);
        }
    }
}
