// Stand-in for the Plugin.Iconize library: label and button whose Text is an icon key such as "fas-map".
using Xamarin.Forms;

namespace Plugin.Iconize
{
    public class IconLabel : Label
    {
    }

    public class IconButton : Button
    {
    }
}
