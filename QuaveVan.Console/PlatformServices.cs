// This platform's implementations of the app's DependencyService interfaces, as the Android head
// holds them: own code of the console head, on this machine's file system, SQLite and SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuaveVan.Interfaces;
using QuaveVan.SQLite.ISQLite;
using SkiaSharp;

namespace QuaveVan.Console
{
    public class SQLite_Console : ISQLite
    {
        // The file the app reads back by the name "admin" to send as diagnostic data (LoginPage hidden menu).
        public global::SQLite.SQLiteConnection GetConnection() =>
            new global::SQLite.SQLiteConnection(Path.Combine(Head.DataFolder, "admin"));
    }

    public class FileHelper_Console : IFileHelper
    {
        static string ErrorFolder => Directory.CreateDirectory(Path.Combine(Head.DataFolder, "ErrorLogs")).FullName;

        static string Full(string filename) => Path.Combine(Head.DataFolder, filename);

        public string[] GetErrorLogs() => Directory.GetFiles(ErrorFolder);

        public bool Exists(string filename) => File.Exists(Full(filename));

        static readonly object errorLog = new object();

        // Threads may write at the same moment, and two appends at once keep one line: the log takes one at a time.
        public void WriteText(string ExceptionName, string ExceptionPlace)
        {
            lock (errorLog)
                File.AppendAllText(Path.Combine(ErrorFolder, $"Error_{DateTime.Now:yyyyMMdd}.txt"),
                    $"{DateTime.Now:O} {ExceptionPlace}: {ExceptionName}{Environment.NewLine}");
        }

        public string ReadText(string filename) => File.ReadAllText(Full(filename));

        public IEnumerable<string> GetFiles() => Directory.GetFiles(Head.DataFolder);

        public void Delete(string filename) => File.Delete(Full(filename));

        public Stream GetStream(string _Path) => File.OpenRead(Full(_Path));

        public bool SaveImage(Stream _data, string _path)
        {
            var bytes = new MemoryStream();
            _data.CopyTo(bytes);
            _data.Dispose();
            File.WriteAllBytes(Full(_path), bytes.ToArray());
            return true;
        }
    }

    public class ImageResizer_Console : IImageResizer
    {
        public Stream ResizeImage(string _Path, double _Width, double _Height)
        {
            using (var original = SKBitmap.Decode(Path.Combine(Head.DataFolder, _Path)))
            using (var resized = original.Resize(new SKImageInfo((int)_Width, (int)_Height), SKFilterQuality.Medium))
            using (var image = SKImage.FromBitmap(resized))
            {
                return new MemoryStream(image.Encode(SKEncodedImageFormat.Jpeg, App.ImageCompressionLevel).ToArray());
            }
        }
    }

    public class VersionTracker_Console : IVersionTracker
    {
        public string GetBuildNumber() => typeof(App).Assembly.GetName().Version.Build.ToString();
    }

    public class IdleTimer_Console : IIdleTimer
    {
        /// <summary>A console has no screen to keep awake; the state is kept for whoever asks.</summary>
        public static bool IdleDisabled { get; private set; }

        public void IdleController(bool _idle) => IdleDisabled = _idle;
    }

    public class DeviceIDTracker_Console : IDeviceIDTracker
    {
        /// <summary>This machine's id (systemd's machine-id), else its name.</summary>
        public string GetDeviceID() =>
            File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
    }

    public class KeyboardHelper_Console : IKeyboardHelper
    {
        public void HideKeyboard() { }
    }

    public class ScreenshotManager_Console : IScreenshotManager
    {
        /// <summary>No screen is drawn here (no renderer): the capture is an empty image of the page's size.</summary>
        public string Capture(string _Path)
        {
            var page = Xamarin.Forms.Application.Current?.MainPage;
            int width = Math.Max(1, (int)(page?.Width ?? 1)), height = Math.Max(1, (int)(page?.Height ?? 1));
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var data = surface.Snapshot().Encode(SKEncodedImageFormat.Png, 100))
            {
                File.WriteAllBytes(Path.Combine(Head.DataFolder, _Path), data.ToArray());
            }
            return _Path;
        }
    }
}
