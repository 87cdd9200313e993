/*
 * Builds the login page from its XAML, enlarges its text on iOS, and leaves hardware back-button
 * handling to the default.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Plugin.InputKit.Shared.Controls;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        public Login()
        {
            InitializeComponent();
            // The platform name is lowercased so any casing of "ios" matches. Other platforms set
            // only the two entry fields, so the button and links keep their XAML sizes.
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                LoginID.TextFontSize = 30;
                Password.TextFontSize = 30;
                LoginButton.FontSize = 30;
                this.Link1.FontSize = 20;
                this.Link2.FontSize = 20;
                this.Link3.FontSize = 20;

            }
            else
            {
                LoginID.TextFontSize = 20;
                Password.TextFontSize = 20;
            }

        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false lets Xamarin.Forms carry out its default back navigation. Returning
            // true would cancel it.
            return false;
        }
    }
}
