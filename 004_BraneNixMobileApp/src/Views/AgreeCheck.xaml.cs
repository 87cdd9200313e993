/*
 * Shows an embedded logo and sizes the page's text from platform-specific font sizes, leaving the
 * back button's default behavior in place.
 */
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgreeCheck : ContentPage
    {
        public AgreeCheck()
        {
            InitializeComponent();

            Image1.Source = ImageSource.FromResource("BraneNix.MobileApp.Asset.logo.png");

            var fontSize = new FontSizeModel(DeviceUtil.GetPlatform());
            // Sizes arrive as strings; double.Parse reads them with the current culture and throws
            // on non-numeric text.
            var small = double.Parse(fontSize.Small);
            var medium = double.Parse(fontSize.Medium);
            var large = double.Parse(fontSize.Large);

            // Large goes only to the title, and small only to the loading text.
            Title1.FontSize = large;

            Label1.FontSize = medium;
            Label2.FontSize = medium;
            Label3.FontSize = medium;
            Label4.FontSize = medium;
            Link1.FontSize = medium;
            Link2.FontSize = medium;

            Button1Text.FontSize = medium;
            Button2Text.FontSize = medium;

            Loding1.FontSize = small;
        }

        /// <summary>
        /// Returning false marks the press unhandled, so the default back navigation runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
