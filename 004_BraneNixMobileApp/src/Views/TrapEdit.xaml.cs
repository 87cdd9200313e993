/*
 * Page for editing a trap: it picks bottom padding and Android info visibility by platform,
 * redraws the map pins from the view model's PinList on each PinChanged, and passes image taps and
 * map long-presses to the view model, discarding any exception.
 */
using System;
using System.Linq;
using BraneNix.MobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrapEdit : ContentPage
    {
        public TrapEdit()
        {
            InitializeComponent();

            // Lowercasing makes the check case-insensitive; every non-iOS platform gets the
            // Android layout.
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
                AndroidInfo.IsVisible = false;
            }
            else
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
                AndroidInfo.IsVisible = true;
            }

            // If BindingContext is not a TrapEditViewModel after InitializeComponent, vm is null
            // and subscribing throws.
            var vm = BindingContext as TrapEditViewModel;
            vm.PinChanged += (sender, e) =>
            {
                // Clearing first keeps the map from holding stale or duplicate pins.
                TEMap.Pins.Clear();
                vm.PinList.ToList().ForEach(item => { TEMap.Pins.Add(item); });
            };
        }

        void OnImageTaped(object sender, EventArgs e)
        {
            try
            {
                (BindingContext as TrapEditViewModel).ImagePreview();
            }
            catch (Exception)
            {
            }
        }

        private void TEMap_MapLongClicked(object sender, MapLongClickedEventArgs e)
        {
            // A long-press becomes the view model's TapPos.
            try
            {
                (BindingContext as TrapEditViewModel).TapPos = e.Point;
            }
            catch (Exception)
            {
            }
        }
    }
}
