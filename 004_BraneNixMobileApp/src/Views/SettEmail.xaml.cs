/*
 * Code-behind for a Xamarin.Forms page that loads its XAML, then gives BottomButton more bottom
 * padding on iOS than elsewhere.
 */
using System;
using BraneNix.Lib.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Contracts;
using Acr.UserDialogs;
using ZXing.Net.Mobile.Forms;
using Plugin.InputKit.Shared.Controls;
using BraneNix.MobileApp.ViewModels;
using xClient = BraneNix.Lib.Client;
using Newtonsoft.Json;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettEmail : ContentPage
    {
        public SettEmail()
        {
            // Must run first, because it creates the XAML elements that BottomButton refers to.
            InitializeComponent();

            #region 判定OS
            // Lowercasing lets "iOS" match; any other platform gets 5 units instead of 20.
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
            #endregion
        }
    }
}
