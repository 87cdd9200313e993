/*
 * Xamarin.Forms page defined by its XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPreview : ContentPage
    {
        /// <summary>
        /// Builds the page's XAML-declared content; nothing else runs here.
        /// </summary>
        public NotificationPreview() => InitializeComponent();
    }
}
