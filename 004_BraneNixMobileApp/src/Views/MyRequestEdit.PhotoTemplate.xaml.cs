/*
 * Builds a template that shows each bound item as a downsampled, aspect-fit cached image with taps
 * routed to OnImageTaped, converting the item through a PhotoLoader converter found in page or
 * application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PanCardView;
using FFImageLoading.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class MyRequestEdit : ContentPage
    {

        private DataTemplate CreatePhotoTemplate()
        {
            // The factory runs once per realized item, so each item gets its own image and tap
            // recognizer.
            return new DataTemplate(() =>
            {
                var image = new CachedImage
                {
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0),
                    LoadingPlaceholder = "photo_loading",
                    ErrorPlaceholder = "photo_loading"
                };
                // The path "." binds the whole item; with no converter found, the item itself
                // becomes the source.
                image.SetBinding(CachedImage.SourceProperty, new Binding(".", converter: FindPhotoLoader()));

                var tap = new TapGestureRecognizer();
                tap.Tapped += OnImageTaped;
                image.GestureRecognizers.Add(tap);

                return new ContentView { Content = image };
            });
        }

        private IValueConverter FindPhotoLoader()
        {
            // Page resources win; a found value that isn't an IValueConverter returns null without
            // checking application resources.
            if (Resources != null && Resources.TryGetValue("PhotoLoader", out var value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("PhotoLoader", out value))
                return value as IValueConverter;
            return null;
        }
    }
}
