/*
 * Builds a Xamarin.Forms page whose content is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetTrapPreview : ContentPage
    {
        public SetTrapPreview()
        {
            // Loads the XAML-declared controls into this page.
            InitializeComponent();
        }
    }
}
