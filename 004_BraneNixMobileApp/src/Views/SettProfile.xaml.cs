/*
 * Builds the page's XAML layout, then gives BottomButton more bottom padding on iOS than on other
 * platforms.
 */
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views {

    public partial class SettProfile : ContentPage {

        public SettProfile() {
            InitializeComponent();
            // Lowercasing makes any casing of the platform name match "ios"; iOS gets 20 units,
            // every other platform gets 5.
            if (DeviceUtil.GetPlatform().ToLower() == "ios") {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else {
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
        }
    }
}
