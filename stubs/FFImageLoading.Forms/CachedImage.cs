// Stand-in for FFImageLoading.Forms: CachedImage is a Xamarin.Forms Image (no download cache) that also
// holds its list of transformations; ImageSourceConverter turns a name or URL into an ImageSource.
using System;
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading
{
    // The app imports this namespace without using a type from it.
    internal static class ImageService
    {
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
        public bool DownsampleToViewSize { get; set; }
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            return Uri.TryCreate(value, UriKind.Absolute, out Uri uri) && uri.Scheme != "file"
                ? ImageSource.FromUri(uri)
                : ImageSource.FromFile(value);
        }
    }
}
