/*
 * Page code-behind that loads its XAML, then sets BottomButton's bottom padding depending on the
 * platform.
 */
using BraneNix.MobileApp.ViewModels;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class RequestReject : ContentPage
    {
        public RequestReject()
        {

            // This must run first, because BottomButton is only assigned once the XAML is loaded.
            InitializeComponent();

            // Lowercasing makes the match case-insensitive, so "iOS" gets 20 units of bottom
            // padding and any other value gets 5.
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
