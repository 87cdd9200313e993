/*
 * Builds the item template that shows each diary photo as a downsampled, aspect-fit cached image
 * bound to the item itself through a "PhotoLoader" converter. Taps on any image go to the page's
 * OnImageTaped handler.
 */
using BraneNix.MobileApp.UIHelper;
using Plugin.ImageEdit.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Prism;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Map = Xamarin.Forms.GoogleMaps.Map;
using Position = Xamarin.Forms.GoogleMaps.Position;
using PanCardView;
using Color = Xamarin.Forms.Color;
using ExifLib;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class DiaryCreate : ContentPage
    {
        class DiaryPhotoSelect : DataTemplate
        {
            /// <summary>
            /// The factory runs for each templated item, so each item gets its own image, tap
            /// recognizer and wrapping view.
            /// </summary>
            public DiaryPhotoSelect(DiaryCreate root) : base(() =>
            {
                var img = new FFImageLoading.Forms.CachedImage();
                img.DownsampleToViewSize = true;
                img.Aspect = Aspect.AspectFit;
                var tg = new TapGestureRecognizer();
                object converter;
                // Page resources win over application resources; if neither has the key, converter
                // stays null and the binding passes the item unchanged.
                if (!root.Resources.TryGetValue("PhotoLoader", out converter))
                {
                    Application.Current.Resources.TryGetValue("PhotoLoader", out converter);
                }
                img.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding(".", converter: converter as IValueConverter));

                img.Margin = new Thickness(0);
                // The same placeholder shows while loading and after a load failure.
                img.LoadingPlaceholder = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("photo_loading");
                img.ErrorPlaceholder = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("photo_loading");
                tg.Tapped += root.OnImageTaped;
                img.GestureRecognizers.Add(tg);
                return new ContentView
                {
                    Content = img
                };
            })
            {
            }
        }
    }
}
