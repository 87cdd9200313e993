// Stand-in for the Xamarin.Forms.GoogleMaps library: the arguments of the map's click events.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }

        // Set by a handler to keep the map from selecting the pin.
        public bool Handled { get; set; }
    }

    public sealed class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point)
        {
            Point = point;
        }

        public Position Point { get; }
    }

    public sealed class MapLongClickedEventArgs : EventArgs
    {
        public MapLongClickedEventArgs(Position point)
        {
            Point = point;
        }

        public Position Point { get; }
    }
}
