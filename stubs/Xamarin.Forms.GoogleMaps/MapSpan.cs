// Stand-in for the Xamarin.Forms.GoogleMaps library: a map region (centre and extent in degrees).
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class MapSpan
    {
        // Length of one degree of latitude on a sphere of the Earth's mean radius.
        const double MetersPerDegree = 2 * Math.PI * 6371000 / 360;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        // Half the smaller side of the region.
        public Distance Radius
        {
            get
            {
                var latMeters = LatitudeDegrees * MetersPerDegree;
                var lngMeters = LongitudeDegrees * MetersPerDegree * Math.Cos(Center.Latitude * Math.PI / 180);
                return Distance.FromMeters(Math.Min(latMeters, lngMeters) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latDegrees = 2 * radius.Meters / MetersPerDegree;
            var lngDegrees = latDegrees / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, latDegrees, lngDegrees);
        }

        public static MapSpan FromBounds(Bounds bounds)
        {
            var center = new Position(
                (bounds.SouthWest.Latitude + bounds.NorthEast.Latitude) / 2,
                (bounds.SouthWest.Longitude + bounds.NorthEast.Longitude) / 2);
            return new MapSpan(center,
                bounds.NorthEast.Latitude - bounds.SouthWest.Latitude,
                bounds.NorthEast.Longitude - bounds.SouthWest.Longitude);
        }
    }
}
