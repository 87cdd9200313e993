/*
 * Sets up a diary preview page: assigns the photo list template, pads the bottom button by
 * platform, and rebuilds the map's pins whenever the view model reports a pin change.
 */
using System;
using System.Linq;
using BraneNix.MobileApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace BraneNix.MobileApp.Views
{
    public partial class DiaryPreview: ContentPage
    {
        public DiaryPreview()
        {
            InitializeComponent();
            cv.ItemTemplate = CreatePhotoTemplate();
            // iOS gets 20 units of bottom padding; every other platform gets 5.
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
            // If the binding context is not this view model, `data` is null and subscribing
            // throws.
            DiaryPreviewViewModel data = this.BindingContext as DiaryPreviewViewModel;
            data.PinChanged += (sender, e) =>
            {
                // Clearing before re-adding keeps the map an exact copy of PinList, without
                // duplicates.
                DPMap.Pins.Clear();
                data.PinList.ToList().ForEach(item => DPMap.Pins.Add(item));
            };
        }
    }
}
