// Stand-in for the Xamarin.Forms.GoogleMaps library: small types the map is set with (map type, UI settings, initial camera).
namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType
    {
        Street,
        Hybrid,
    }

    public sealed class UiSettings
    {
        public bool MyLocationButtonEnabled { get; set; }
    }

    // Only passed around by the app (never built), so it carries nothing.
    public sealed class CameraUpdate
    {
    }
}
