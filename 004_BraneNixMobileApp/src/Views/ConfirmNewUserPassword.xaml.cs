/*
 * Page whose layout comes from compiled XAML; its constructor then sets the bottom padding of
 * BottomButton according to the running platform.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmNewUserPassword : ContentPage
    {
        public ConfirmNewUserPassword()
        {
            // Must run before the padding is set, because it creates BottomButton from the XAML.
            InitializeComponent();

            // Lowercasing lets "iOS" match; iOS gets 20 units of bottom padding and any other
            // platform gets 5.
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
