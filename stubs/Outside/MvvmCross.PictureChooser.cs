// Stand-in for MvvmCross 4's picture chooser plugin: taking a picture asks the device's camera hook for
// an image file; no file means the user cancelled.
using System;
using System.IO;
using System.Threading.Tasks;

namespace MvvmCross.Plugins.PictureChooser
{
    public interface IMvxPictureChooserTask
    {
        /// <summary>The third argument is passed by the app but has no effect here.</summary>
        Task<Stream> TakePictureAsync(int maxPixelDimension, int percentQuality, bool option);
    }

    public class MvxPictureChooserTask : IMvxPictureChooserTask
    {
        /// <summary>The device's camera: returns the path of the image taken, or null when cancelled.</summary>
        public static Func<Task<string>> Camera { get; set; }

        public async Task<Stream> TakePictureAsync(int maxPixelDimension, int percentQuality, bool option)
        {
            var camera = Camera;
            var path = camera == null ? null : await camera().ConfigureAwait(false);
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            return new MemoryStream(System.IO.File.ReadAllBytes(path));
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.PictureChooser
{
    // Imported by the app but none of its types are used.
    internal static class PictureChooserNamespace
    {
    }
}
