/*
 * Builds this XAML page and sets its bottom button's bottom padding according to the platform.
 */
using BraneNix.MobileApp.ViewModels;
using System;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    public partial class SettPassword : ContentPage
    {
        public SettPassword()
        {
            // Must run first, because it creates BottomButton from the XAML.
            InitializeComponent();
            // Lowercasing matches "iOS" in any casing; every other platform gets 5 instead of 20.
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
