/*
 * Subclasses the Google Maps map control without adding any members.
 */
using Xamarin.Forms.GoogleMaps;

namespace BraneNix.MobileApp
{
    public class CustomMap : Map
    {
        public CustomMap()
        {
        }
    }
}
