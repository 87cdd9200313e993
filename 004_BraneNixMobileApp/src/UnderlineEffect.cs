/*
 * Routing effect that Xamarin.Forms resolves at runtime by its effect ID.
 */
using Xamarin.Forms;

namespace BraneNix.MobileApp
{
    public class UnderlineEffect : RoutingEffect
    {
        public UnderlineEffect() : base("BraneNix.MobileApp.UnderlineEffect")
        {
        }
    }
}
