/*
 * Code-behind for a registration page that loads its XAML layout, then sets the bottom button's
 * bottom padding by platform: 20 on iOS, 5 elsewhere.
 */
using BraneNix.MobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterUser : ContentPage
    {
        public RegisterUser()
        {
            // Must run first, because BottomButton is created from the XAML here.
            InitializeComponent();
            // ToLower lets any casing of "ios" match.
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
        }
    }
}
