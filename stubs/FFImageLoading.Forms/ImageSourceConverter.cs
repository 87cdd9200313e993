// Stand-in for the FFImageLoading.Forms library: turns a string (address, file or resource name) into an ImageSource.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class ImageSourceConverter
    {
        public ImageSource ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            if (Uri.TryCreate(value, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
                return ImageSource.FromUri(uri);
            return ImageSource.FromFile(value);
        }
    }
}
