/*
 * Builds each photo card for the page: a cached image bound to the item through a looked-up
 * converter, wrapped in a content view, with taps routed to the page.
 */
namespace BraneNix.MobileApp.Views
{
	/// <summary>
	/// Interaction logic for MyRequestPreview.xaml
	/// </summary>
	public partial class MyRequestPreview : global::Xamarin.Forms.ContentPage
	{
		private sealed class PhotoCardTemplate
		{
			internal object[] parentValues;
			internal MyRequestPreview root;

			public PhotoCardTemplate()
			{
			}

			internal object LoadDataTemplate()
			{
				var image = new global::FFImageLoading.Forms.CachedImage
				{
					// Decodes the image at its displayed size rather than at full resolution.
					DownsampleToViewSize = true,
					LoadingPlaceholder = global::Xamarin.Forms.ImageSource.FromFile("photo_loading"),
					ErrorPlaceholder = global::Xamarin.Forms.ImageSource.FromFile("photo_loading"),
					Aspect = global::Xamarin.Forms.Aspect.AspectFit,
				};

				object converter;
				// The page's resources are searched first; the application's are tried only when
				// the page lacks the key and an application exists.
				if (!root.Resources.TryGetValue("PhotoLoader", out converter) && global::Xamarin.Forms.Application.Current != null)
					global::Xamarin.Forms.Application.Current.Resources.TryGetValue("PhotoLoader", out converter);

				// The path "." binds the whole item, so the converter turns each item into the
				// image source.
				image.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty,
					new global::Xamarin.Forms.Binding(".", converter: (global::Xamarin.Forms.IValueConverter)converter));
				image.Margin = new global::Xamarin.Forms.Thickness(0.0);

				var tap = new global::Xamarin.Forms.TapGestureRecognizer();
				tap.Tapped += root.OnImageTaped;
				image.GestureRecognizers.Add(tap);

				return new global::Xamarin.Forms.ContentView
				{
					Content = image,
				};
			}
		}
	}
}
