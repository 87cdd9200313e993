// Stand-in for the Xamarin.Forms.GoogleMaps Android set-up: the configuration the Android head passes to Xamarin.FormsGoogleMaps.Init.
using Xamarin.Forms.GoogleMaps.Android.Factories;

namespace Xamarin.Forms.GoogleMaps.Android
{
    public sealed class PlatformConfig
    {
        public IBitmapDescriptorFactory BitmapDescriptorFactory { get; set; }
    }
}
