/*
 * Code-behind that sets the bottom button's padding per platform and copies the view model's pins
 * onto the map each time it signals a change. Tapping the image asks the view model to preview it.
 */
using System.Linq;
using PanCardView;
using Plugin.Iconize;
using Prism.Navigation;
using Xamarin.Forms;
using XamEffects;

namespace BraneNix.MobileApp.Views
{
    public partial class TrapPreview : ContentPage
    {
        public TrapPreview()
        {
            InitializeComponent();

            // The platform name is lowercased, so any casing of "ios" gets 20 units of bottom
            // padding.
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }


            // The binding context must already be a TrapPreviewViewModel after
            // InitializeComponent, or the subscription below throws.
            var data = BindingContext as ViewModels.TrapPreviewViewModel;

            data.PinChanged += (sender, e) => {
                // Clearing before re-adding keeps the map identical to PinList, with no duplicate
                // pins.
                TPMap.Pins.Clear();
                data.PinList.ToList().ForEach(item => {
                    TPMap.Pins.Add(item);
                });
            };
        }


        void OnImageTaped(object sender, System.EventArgs e)
        {
            // Exceptions from ImagePreview, including a missing context, are swallowed.
            try
            {
                (BindingContext as ViewModels.TrapPreviewViewModel).ImagePreview();
            }
            catch
            {

            }
        }
    }
}
