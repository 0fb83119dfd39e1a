using System.IO;

namespace RalriZa.Core.Services
{
    /// <summary>
    /// Scales a photo by a factor; the platform registers it. The result is seekable.
    /// </summary>
    public interface IBitmapResizingHelper
    {
        Stream ResizePhoto(Stream photo, float factor);
    }
}
