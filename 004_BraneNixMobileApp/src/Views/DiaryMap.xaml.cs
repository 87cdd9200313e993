/*
 * Code-behind for a map page that pads the bottom button per platform, turns on the map's
 * my-location features, and redraws its pins whenever the view model raises PinChanged.
 */
using BraneNix.MobileApp.UIHelper;
using BraneNix.MobileApp.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiaryMap : ContentPage
    {
        public CameraUpdate FirstCameraUpdate { get; }

        public DiaryMap()
        {
            InitializeComponent();
            //iOSの場合、ボタンを上に上げる
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
            // InitializeComponent must already have set BindingContext to a DiaryMapViewModel,
            // since the handler below subscribes through data without a null check.
            var data = BindingContext as DiaryMapViewModel;

            //ピン表示
            if (gmap != null)
            {
                gmap.UiSettings.MyLocationButtonEnabled = true;
                gmap.MyLocationEnabled = true;
            }
            data.PinChanged += (sender, e) =>
            {
                // Clearing first makes each event replace the pin set rather than append
                // duplicates.
                gmap.Pins.Clear();
                // ToList copies PinList before the pins are added.
                data.PinList.ToList().ForEach(item =>
                {
                    gmap.Pins.Add(item);
                });
            };
        }
    }
}
