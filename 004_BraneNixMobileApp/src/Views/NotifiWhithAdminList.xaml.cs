/*
 * Code-behind for a Xamarin.Forms page that loads its XAML, then pads BottomButton's bottom by 20
 * on iOS and 5 elsewhere.
 */
using System;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class NotifiWhithAdminList : ContentPage
    {
        public NotifiWhithAdminList()
        {
            // Must run first, because it creates BottomButton from the XAML.
            InitializeComponent();
            // Lowercasing makes the iOS check ignore case.
            if(DeviceUtil.GetPlatform().ToLower()=="ios")
            {
                BottomButton.Padding = new Thickness(0,0,0,20);
            }else
            {
                BottomButton.Padding = new Thickness(0,0,0,5);
            }
        }
    }
}
