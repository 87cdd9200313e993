/*
 * Builds the page from its XAML, then gives the BottomButton element bottom padding of 20 on iOS
 * and 5 on every other platform.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettAutonomyRegist : ContentPage
    {
        public SettAutonomyRegist()
        {
            InitializeComponent();
            // Lowercasing makes the match ignore case; any other platform string falls to the
            // 5-unit branch.
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                this.BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                this.BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
        }
    }
}
