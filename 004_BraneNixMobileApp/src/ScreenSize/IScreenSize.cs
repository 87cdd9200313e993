/*
 * Declares a contract that reports the screen size as a Xamarin.Forms Size.
 */
using Xamarin.Forms;

namespace ScreenSize
{
    public interface IScreenSize
    {
        Size GetScreenSize();
    }
}
