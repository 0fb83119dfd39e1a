// Stand-in for FFImageLoading.Forms: CachedImage is a Forms Image that reports, when its source changes,
// Finish for a loadable source, or Error for a file source whose absolute path does not exist.
using System;
using System.IO;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }

        public class FinishEventArgs : EventArgs
        {
        }
    }

    public class CachedImage : Xamarin.Forms.Image
    {
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;

        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != SourceProperty.PropertyName || Source == null)
            {
                return;
            }
            if (Source is FileImageSource file && Path.IsPathRooted(file.File ?? string.Empty) && !File.Exists(file.File))
            {
                Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(new FileNotFoundException("Image not found.", file.File)));
            }
            else
            {
                Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs());
            }
        }
    }
}

namespace FFImageLoading.Transformations
{
    // Imported by the app but none of its types are used.
    internal static class TransformationsNamespace
    {
    }
}
