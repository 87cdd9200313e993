/*
 * Code-behind for a diary-creation page: it applies platform-specific bottom padding, mirrors the
 * view model's pin list onto the map, and forwards map long presses, image taps and date picks to
 * the view model.
 */
using System;
using Xamarin.Forms;
using XamEffects;
using Xamarin.Forms.Xaml;
using Prism.Unity;
using BraneNix.MobileApp.ViewModels;
using System.Linq;
using Xamarin.Forms.GoogleMaps;
namespace BraneNix.MobileApp.Views
{
  
    public partial class DiaryCreate : ContentPage
    {
        public DiaryCreate()
        {
            InitializeComponent();
            // The template receives this page so its items can refer back to it.
            cv.ItemTemplate = new DiaryPhotoSelect(this);
            #region IOSとAndroidでボタンの高さの調整
            // Lower-casing lets values like "iOS" match.
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                //Buildanberの高さを変える
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
                AndroidInfo.IsVisible = false;
            }
            else
            {
                //Buildanberの高さを変える
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
                AndroidInfo.IsVisible = true;
            }
            #endregion
            // This needs BindingContext to already be a DiaryCreateViewModel after
            // InitializeComponent; otherwise data is null and the subscription below throws.
            DiaryCreateViewModel data = (BindingContext as DiaryCreateViewModel);
            #region map//Pin設定
            data.PinChanged += (sender, e) =>
            {
                // Each change clears the map's pins and re-adds the whole list, so the map matches
                // PinList exactly.
                DCMap.Pins.Clear();
                data.PinList.ToList().ForEach(item => { DCMap.Pins.Add(item); });
            };
            #endregion

        }

        private void DCMap_MapLongClicked(object sender, MapLongClickedEventArgs e)
        {
            (BindingContext as DiaryCreateViewModel).TapPos = e.Point;
        }
        private void OnImageTaped(object sender, EventArgs e)
        {
            try
            {
                (BindingContext as DiaryCreateViewModel).ImagePreview();
            }
            catch
            {

            }
        }

        protected override bool OnBackButtonPressed()
        {

            // Returning true consumes the hardware back press, so it doesn't leave the page.
            return true;
        }

        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            (BindingContext as DiaryCreateViewModel).EntryDateChanged();
        }
    }
}
