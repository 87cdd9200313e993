/*
 * Builds a page whose bottom button padding depends on the platform.
 */
using System;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views {
    public partial class Withdrew : ContentPage {
        public Withdrew() {
            InitializeComponent();
            // OSの判定
            if (DeviceUtil.GetPlatform().ToLower() == "ios") {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
            } else {
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
        }
    }
}
