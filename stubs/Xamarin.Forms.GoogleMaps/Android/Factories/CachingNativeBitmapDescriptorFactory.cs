// Stand-in for the Xamarin.Forms.GoogleMaps Android marker-picture factory: only handed to PlatformConfig (nothing is drawn here).
namespace Xamarin.Forms.GoogleMaps.Android.Factories
{
    public interface IBitmapDescriptorFactory
    {
    }

    public sealed class CachingNativeBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
    }
}
