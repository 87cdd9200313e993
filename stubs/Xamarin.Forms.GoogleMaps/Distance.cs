// Stand-in for the Xamarin.Forms.GoogleMaps library: a distance in meters.
namespace Xamarin.Forms.GoogleMaps
{
    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / 1000;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }
}
