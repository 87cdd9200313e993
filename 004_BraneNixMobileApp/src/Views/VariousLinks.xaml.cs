/*
 * Shows the logo and sets all seven links to the platform's large font size, leaving back presses
 * to the default behaviour.
 */
using BraneNix.Lib.Client.Model;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VariousLinks : ContentPage
    {

        public VariousLinks()
        {
            InitializeComponent();
            // A null assembly makes Xamarin.Forms look up the embedded logo in the calling
            // assembly.
            Image1.Source = ImageSource.FromResource("BraneNix.MobileApp.Asset.logo.png", (System.Reflection.Assembly)null);
            var FontSize = new FontSizeModel(DeviceUtil.GetPlatform());
            // double.Parse throws if a size string is not numeric in the current culture.
            var FontSizeSmall = double.Parse(FontSize.Small);
            var FontSizeMedium = double.Parse(FontSize.Medium);
            var FontSizeLarge = double.Parse(FontSize.Large);
            Link1.FontSize = FontSizeLarge;
            Link2.FontSize = FontSizeLarge;
            Link3.FontSize = FontSizeLarge;
            Link4.FontSize = FontSizeLarge;
            Link5.FontSize = FontSizeLarge;
            Link6.FontSize = FontSizeLarge;
            Link7.FontSize = FontSizeLarge;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false lets the default back navigation run; returning true would cancel
            // it.
            return false; //击返回按钮
        }
    }
}
