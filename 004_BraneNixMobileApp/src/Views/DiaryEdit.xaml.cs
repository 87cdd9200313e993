using FFImageLoading.Forms;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class DiaryEdit : ContentPage
    {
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
            // Binds to the whole carousel item, so the converter receives each photo item and
            // produces the image source.
            image.SetBinding(CachedImage.SourceProperty, new Binding(".", converter: FindConverter("PhotoLoader")));

            var tap = new TapGestureRecognizer();
            tap.Tapped += OnImageTaped;
            image.GestureRecognizers.Add(tap);

            return new ContentView { Content = image };
        }

        private IValueConverter FindConverter(string key)
        {
            object converter = null;
            // Page resources take precedence; application resources are searched only when the
            // page has no resource dictionary or lacks the key.
            if (Resources == null || !Resources.TryGetValue(key, out converter))
            {
                if (Application.Current?.Resources != null)
                {
                    Application.Current.Resources.TryGetValue(key, out converter);
                }
            }
            // Yields null when the key is missing everywhere or the resource is not an
            // IValueConverter, leaving the binding unconverted.
            return converter as IValueConverter;
        }
    }
}
