// Stand-in for the ZXing.Net.Mobile.Forms default overlay: the frame drawn over the camera view
// (nothing to draw on the host).
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
    }
}
