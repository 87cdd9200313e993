/*
 * Builds a compiled XAML page, then gives BottomButton more bottom padding on iOS than elsewhere.
 */
using Prism.Mvvm;
using Prism.Unity;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPick : ContentPage
    {
        public PhotoPick()
        {
            // Must run first, because it creates BottomButton from the XAML.
            InitializeComponent();
            // Lowercasing lets any casing of "ios" match; every other platform gets 5.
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
