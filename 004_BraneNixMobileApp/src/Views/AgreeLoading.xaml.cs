/*
 * Builds a loading page that shows the embedded logo and sizes its labels and button texts from a
 * platform-dependent font size model.
 */
using BraneNix.Lib.Client.Model;
using Prism.Mvvm;
using System;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class AgreeLoading : ContentPage
    {
        public AgreeLoading()
        {
            InitializeComponent();

            Image1.Source = ImageSource.FromResource("BraneNix.MobileApp.Asset.logo.png");
            // The sizes arrive as strings chosen for the current platform, and Double.Parse throws
            // if one is not numeric.
            var frmSize = new FontSizeModel(DeviceUtil.GetPlatform());
            var sizeS = Double.Parse(frmSize.Small);
            var sizeM = Double.Parse(frmSize.Medium);
            var sizeL = Double.Parse(frmSize.Large);
            Label1.FontSize = sizeM;
            Label2.FontSize = sizeM;
            Label3.FontSize = sizeM;
            Label4.FontSize = sizeM;
            Label5.FontSize = sizeM;
            Button1Text.FontSize = sizeM;
            Button2Text.FontSize = sizeM;
            // Only this loading label gets the small size, while the other texts use the medium
            // one.
            Loding1.FontSize = sizeS;
        }

        //Androidのハードバック機能を削除する
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
