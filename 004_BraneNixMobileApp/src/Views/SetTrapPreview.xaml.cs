/*
 * Shows a map preview page whose pins are rebuilt from the view model's pin list on every change
 * signal, and forwards image taps to the view model.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using BraneNix.MobileApp.ViewModels;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetTrapPreview : ContentPage
    {
        public SetTrapPreview()
        {
            InitializeComponent();
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                this.BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                this.BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
            if (TPMap != null)
            {
                TPMap.UiSettings.MyLocationButtonEnabled = true;//按回中心位置按鈕
                TPMap.MyLocationEnabled = true;//圖中藍點
            }
            // Relies on InitializeComponent having already set BindingContext to this view model.
            var data = BindingContext as SetTrapPreviewViewModel;
            data.PinChanged += (sender, e) =>
            {
                // Clearing first makes each change replace the whole pin set rather than append to
                // it.
                TPMap.Pins.Clear();
                data.PinList.Select(b => b).ToList().ForEach(item =>
                {
                    TPMap.Pins.Add(item);
                });
            };
        }

        void OnImageTaped(object sender, EventArgs e)
        {
            // Any exception from the preview is swallowed, so a failed preview leaves the page
            // unchanged.
            try
            {
                (BindingContext as SetTrapPreviewViewModel).ImagePreview();
            }
            catch
            {
            }
        }
    }
}
