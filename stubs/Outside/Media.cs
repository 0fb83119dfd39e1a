// Stand-in for Plugin.Media: taking a photo asks the device's camera hook for an image file; no file
// means the user cancelled (the result is then null).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear,
        Front,
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
    }

    public class StoreCameraMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>A new stream over the photo each time.</summary>
        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public class MediaImplementation : IMedia
    {
        /// <summary>The device's camera: returns the path of the photo taken, or null when cancelled.</summary>
        public static Func<StoreCameraMediaOptions, Task<string>> Camera { get; set; }

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var camera = Camera;
            var path = camera == null ? null : await camera(options ?? new StoreCameraMediaOptions()).ConfigureAwait(false);
            return string.IsNullOrEmpty(path) ? null : new MediaFile(path);
        }
    }
}
