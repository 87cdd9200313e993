// Stand-in for the Xamarin.Forms.GoogleMaps library: a marker on the map.
namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        Generic,
    }

    public class Pin
    {
        public string Label { get; set; }

        public Position Position { get; set; }

        public BitmapDescriptor Icon { get; set; }

        public PinType Type { get; set; } = PinType.Generic;

        public object Tag { get; set; }
    }
}
