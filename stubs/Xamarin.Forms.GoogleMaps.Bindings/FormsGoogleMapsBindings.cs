// Stand-in for the Xamarin.Forms.GoogleMaps.Bindings library: the start-up call the Android head makes (nothing to set up here).
namespace Xamarin
{
    public static class FormsGoogleMapsBindings
    {
        public static void Init()
        {
        }
    }
}
