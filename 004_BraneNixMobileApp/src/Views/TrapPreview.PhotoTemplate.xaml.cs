/*
 * Builds the item template for a photo carousel: each item becomes a cached image bound to the
 * item itself, optionally through a "PhotoLoader" converter, wrapped in a ContentView and wired to
 * a tap handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using PanCardView;
using FFImageLoading.Forms;
using PanCardView.Controls;
using FFImageLoading;

using BraneNix.Lib.Client;

namespace BraneNix.MobileApp.Views
{
    public partial class TrapPreview : ContentPage
    {
        private DataTemplate CreatePhotoTemplate()
        {
            return new DataTemplate(() =>
            {
                var image = new CachedImage
                {
                    DownsampleToViewSize = true,
                    LoadingPlaceholder = ImageSource.FromFile("photo_loading"),
                    ErrorPlaceholder = ImageSource.FromFile("photo_loading"),
                    Aspect = Aspect.AspectFit
                };

                // The page's resources are checked first and the application's only as a fallback;
                // if neither has the key, the converter stays null.
                object converter;
                if (!Resources.TryGetValue("PhotoLoader", out converter) && Application.Current != null)
                    Application.Current.Resources.TryGetValue("PhotoLoader", out converter);

                // The path "." binds the whole item; a missing or non-converter resource leaves
                // the item passed unconverted.
                image.SetBinding(CachedImage.SourceProperty, new Binding(".", converter: converter as IValueConverter));
                image.Margin = new Thickness(0);

                // Each created item gets its own recognizer, but all of them share the page's
                // OnImageTaped handler.
                var tap = new TapGestureRecognizer();
                tap.Tapped += OnImageTaped;
                image.GestureRecognizers.Add(tap);

                return new ContentView { Content = image };
            });
        }
    }
}
