using System;
using System.IO;
using RalriZa.Core.Services;
using SkiaSharp;

namespace RalriZa.Services
{
	/// <summary>
	/// Scales a photo by a factor with SkiaSharp and returns it as a JPEG in a seekable stream at position 0.
	/// </summary>
	public class BitmapResizingHelper : IBitmapResizingHelper
	{
		public Stream ResizePhoto(Stream photo, float factor)
		{
			using (var original = SKBitmap.Decode(photo))
			{
				var width = Math.Max(1, (int)(original.Width * factor));
				var height = Math.Max(1, (int)(original.Height * factor));
				using (var resized = original.Resize(new SKImageInfo(width, height), SKFilterQuality.Medium))
				using (var image = SKImage.FromBitmap(resized))
				using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
				{
					var result = new MemoryStream();
					data.SaveTo(result);
					result.Position = 0;
					return result;
				}
			}
		}
	}
}
