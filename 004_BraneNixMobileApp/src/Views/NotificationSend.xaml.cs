/*
 * Loads the page from its compiled XAML, then gives BottomButton 20 units of bottom padding on iOS
 * and 5 on other platforms.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationSend : ContentPage
    {
        public NotificationSend()
        {
            // This must run first, because it creates BottomButton from the XAML.
            InitializeComponent();

            // Lowercasing makes the match ignore case.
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
