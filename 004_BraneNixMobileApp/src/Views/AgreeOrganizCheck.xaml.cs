/*
 * Shows a page with an embedded logo and sizes its title, labels, link, button texts and loading
 * text from a per-platform font size model, all applied after InitializeComponent creates the
 * named elements.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneNix.Lib.Client.Model;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgreeOrganizCheck : ContentPage
    {
        public AgreeOrganizCheck()
        {
            InitializeComponent();
            //埋め込みリソースから画像読込
            this.Image1.Source = ImageSource.FromResource("BraneNix.MobileApp.Asset.logo.png");
            FontSizeModel fontsize = new FontSizeModel(DeviceUtil.GetPlatform());
            // The sizes arrive as strings; double.Parse throws on a non-numeric value and uses the
            // current culture's number format.
            double small = double.Parse(fontsize.Small);
            double medium = double.Parse(fontsize.Medium);
            double large = double.Parse(fontsize.Large);
            this.Title1.FontSize = large;
            this.Label1.FontSize = medium;
            this.Label3.FontSize = medium;
            this.Label4.FontSize = medium;
            this.Link1.FontSize = medium;
            this.Link1.TextDecorations = TextDecorations.Underline;
            this.Button1Text.FontSize = medium;
            this.Button2Text.FontSize = medium;
            // The loading text is the only element given the small size.
            this.Loding1.FontSize = small;
        }

        /// <summary> 戻るボタン処理 </summary>
        protected override bool OnBackButtonPressed()
        {
            //戻るボタン押下不可
            return false;
        }
    }
}
