// Stand-in for the Android platform's IBitmapResizingHelper (the bitmap scaling the app registers on the
// platform side): decodes the photo, scales it by the factor and encodes it again as JPEG, with SkiaSharp.
using System;
using System.IO;
using RalriZa.Core.Services;
using SkiaSharp;

namespace RalriZa.Stubs.Phone
{
    public sealed class BitmapResizing : IBitmapResizingHelper
    {
        public Stream ResizePhoto(Stream photo, float factor)
        {
            using (var original = SKBitmap.Decode(photo))
            {
                if (original == null)
                {
                    throw new InvalidDataException("The photo is no image that can be decoded.");
                }
                var info = new SKImageInfo(Math.Max(1, (int)(original.Width * factor)), Math.Max(1, (int)(original.Height * factor)));
                using (var scaled = original.Resize(info, SKFilterQuality.Medium))
                using (var image = SKImage.FromBitmap(scaled))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                {
                    return new MemoryStream(data.ToArray());
                }
            }
        }
    }
}
