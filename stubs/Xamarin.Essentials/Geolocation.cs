// Stand-in for Xamarin.Essentials Geolocation: the fix comes from the environment variable
// BRANENIX_GPS="lat,lng"; when it is not set (or unreadable) there is no fix and null is returned.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
            : this(latitude, longitude, DateTimeOffset.UtcNow)
        {
        }

        public Location(double latitude, double longitude, DateTimeOffset timestamp)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = timestamp;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }

    public enum GeolocationAccuracy
    {
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(ReadFix());

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(ReadFix());
        }

        private static Location ReadFix()
        {
            var setting = Environment.GetEnvironmentVariable("BRANENIX_GPS");
            if (string.IsNullOrWhiteSpace(setting))
            {
                return null;
            }
            var parts = setting.Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
            {
                return new Location(lat, lng, DateTimeOffset.Now);
            }
            return null;
        }
    }
}
