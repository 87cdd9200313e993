/*
 * Code-behind for a diary edit page that pairs a map with a photo collection, both driven by
 * DiaryEditViewModel. The constructor builds the photo template in code and subscribes to the view
 * model's PinChanged event so the map's pins are rebuilt from PinList. Long presses on the map and
 * taps on a photo are passed on to the same view model.
 */
using System;
using System.Linq;
using FFImageLoading.Forms;
using BraneNix.MobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace BraneNix.MobileApp.Views
{
    public partial class DiaryEdit : ContentPage
    {
        public DiaryEdit()
        {
            InitializeComponent();
            cv.ItemTemplate = new DataTemplate(LoadDataTemplate);
            // The platform string is lowercased first, so any casing of "ios" gets the larger
            // 20-unit bottom padding.
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
            var data = BindingContext as DiaryEditViewModel;
            data.PinChanged += (sender, e) =>
            {
                // Pins are cleared first so the map ends up showing exactly PinList instead of
                // piling up duplicates.
                DEMap.Pins.Clear();
                data.PinList.ToList().ForEach(item => DEMap.Pins.Add(item));
            };
        }

        private void DEMap_MapLongClicked(object sender, MapLongClickedEventArgs e)
        {
            (BindingContext as DiaryEditViewModel).TapPos = e.Point;
        }

        private void OnImageTaped(object sender, EventArgs e)
        {
            try
            {
                (BindingContext as DiaryEditViewModel).ImagePreview();
            }
            catch
            {
            }
        }

        object LoadDataTemplate()
        {
            var image = new CachedImage
            {
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0),
                LoadingPlaceholder = "photo_loading",
                ErrorPlaceholder = "photo_loading"
            };
            // Binding to "." hands the whole item to the PhotoLoader converter; if no converter is
            // found, the binding gets null and runs without one.
            image.SetBinding(CachedImage.SourceProperty, new Binding(".", converter: FindConverter("PhotoLoader")));

            var tap = new TapGestureRecognizer();
            // Every image shares this handler, and ImagePreview takes no argument, so the tapped
            // item itself is not passed.
            tap.Tapped += OnImageTaped;
            image.GestureRecognizers.Add(tap);

            return new ContentView { Content = image };
        }

        private IValueConverter FindConverter(string key)
        {
            object converter = null;
            // Page resources win; application resources are searched only when the page has none
            // or lacks the key.
            if (Resources == null || !Resources.TryGetValue(key, out converter))
            {
                if (Application.Current?.Resources != null)
                {
                    Application.Current.Resources.TryGetValue(key, out converter);
                }
            }
            return converter as IValueConverter;
        }
    }
}
