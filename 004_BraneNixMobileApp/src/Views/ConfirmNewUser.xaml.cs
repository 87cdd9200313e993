/*
 * A Xamarin.Forms content page whose constructor only builds its XAML-declared layout.
 */
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class ConfirmNewUser : ContentPage
    {
        public ConfirmNewUser()
        {
            InitializeComponent();
        }
    }
}
