/*
 * Builds the password reminder page from its XAML, then sizes the footer button's bottom padding
 * by platform.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;

namespace BraneNix.MobileApp.Views
{
    /// <summary>
    /// パスワードリマインダの画面
    /// </summary>
    public partial class PasswordReminder : ContentPage
    {
        /// <summary>
        /// パスワードリマインダの画面
        /// </summary>
        public PasswordReminder()
        {
            // Must run first, since it creates BottomButton from the XAML that the padding below
            // is set on.
            InitializeComponent();
            // フッターにIOSの場合20, それ以外の場合5の余白を持たせる
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                // Any platform name other than ios, in any letter case, ends up here.
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
        }
    }
}
