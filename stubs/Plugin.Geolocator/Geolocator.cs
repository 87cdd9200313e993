// Stand-in for the Plugin.Geolocator library: the device has a GPS; it is switched on when the
// environment variable BRANENIX_GPS="lat,lng" holds a position (the same setting that
// Xamarin.Essentials' Geolocation stand-in reads).
using System;
using System.Globalization;

namespace Plugin.Geolocator
{
    public class GeolocatorImplementation
    {
        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled
        {
            get
            {
                var parts = (Environment.GetEnvironmentVariable("BRANENIX_GPS") ?? "").Split(',');
                return parts.Length == 2
                    && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                    && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _);
            }
        }
    }

    public static class CrossGeolocator
    {
        public static bool IsSupported => true;

        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }
}
