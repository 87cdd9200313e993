// Stand-in for the ZXing.Net.Mobile.Forms Android platform start-up: the scanner view needs no
// renderer on the host, so there is nothing to set up.
namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
