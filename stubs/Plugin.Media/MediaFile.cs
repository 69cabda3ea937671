// Stand-in for Plugin.Media.Abstractions' MediaFile, the capture options and PhotoSize, as the app uses them.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
    public sealed class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        /// <summary>A new seekable stream over the photo on every call; the file itself is not held open.</summary>
        public Stream GetStream() => new MemoryStream(File.ReadAllBytes(Path), false);

        public void Dispose() { }
    }

    public enum PhotoSize { Full, Medium }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }
}
