// Stand-in for Plugin.Media's CrossMedia and its IMedia: there is no camera or gallery here, so the
// photo the "user" takes or picks is an image file that a test names in CrossMedia.NextPhotoPath.
// With none named the device has no camera and the user cancels a pick.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly IMedia current = new MediaImplementation();

        public static IMedia Current => current;

        /// <summary>The image file the next take or pick returns a copy of; null: no camera, a pick is cancelled.</summary>
        public static string NextPhotoPath { get; set; }

        /// <summary>Where taken and picked photos are stored (the app's picture folder).</summary>
        public static string MediaFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pictures");
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    sealed class MediaImplementation : IMedia
    {
        public Task Initialize() => Task.CompletedTask;

        public bool IsCameraAvailable => CrossMedia.NextPhotoPath != null;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) =>
            Task.FromResult(Store(options?.Name));

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) =>
            Task.FromResult(Store(null));

        // Copies the photo into the media folder under the given name (its own name plus a
        // timestamp when none), keeping the source's extension when the name has none.
        static MediaFile Store(string name)
        {
            string source = CrossMedia.NextPhotoPath;
            if (source == null)
                return null;
            if (string.IsNullOrEmpty(name))
                name = Path.GetFileNameWithoutExtension(source) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff");
            if (!Path.HasExtension(name))
                name += Path.GetExtension(source);
            Directory.CreateDirectory(CrossMedia.MediaFolder);
            string path = Path.Combine(CrossMedia.MediaFolder, name);
            File.Copy(source, path, true);
            return new MediaFile(path);
        }
    }
}
