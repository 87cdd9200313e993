/*
 * Builds the template for each photo shown in cv and toggles a viewing mode when any photo is
 * tapped. Tapping hides or restores the bottom button, the view model's button flag and, when the
 * state has a map, swaps DPMap with DPMapAbs, then animates cv. The template finds its converter
 * in page resources first, then application resources.
 */
using FFImageLoading.Forms;
using BraneNix.MobileApp.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using static BraneNix.MobileApp.ViewModels.DiaryPreviewViewModel;

namespace BraneNix.MobileApp.Views
{
    public partial class DiaryPreview : ContentPage
    {
		private async void OnImageTaped(object sender, EventArgs e)
		{
			await Task.Delay(10);
			// A ScaleY of exactly 1 counts as normal; any other value, such as 7 after the first
			// tap, restores.
			if (cv.ScaleY == 1)
			{
				BottomButton.IsVisible = false;
				var vm = (DiaryPreviewViewModel)BindingContext;
				vm.VisibleButtons = false;
				if (vm.State.HasFlag(Data.States.State_Have_Map))
				{
					DPMapAbs.IsVisible = true;
					DPMap.IsVisible = false;
				}

				await cv.ScaleYTo(7, 200);
				await cv.FadeTo(0, 200);
			}
			else
			{
				BottomButton.IsVisible = true;
				var vm = (DiaryPreviewViewModel)BindingContext;
				vm.VisibleButtons = true;
				if (vm.State.HasFlag(Data.States.State_Have_Map))
				{
					DPMapAbs.IsVisible = false;
					DPMap.IsVisible = true;
				}
				await cv.ScaleYTo(1, 200);
				await cv.FadeTo(100, 200);
			}
			await Task.Delay(200);
		}

		private DataTemplate CreatePhotoTemplate()
		{
			return new DataTemplate(() =>
			{
				var image = new CachedImage
				{
					DownsampleToViewSize = true,
					LoadingPlaceholder = "photo_loading",
					ErrorPlaceholder = "photo_loading",
					Aspect = Aspect.AspectFit,
					Margin = new Thickness(0)
				};
				// Binds the item itself through "PhotoLoader"; if no converter is found, the
				// binding has none.
				image.SetBinding(CachedImage.SourceProperty, new Binding(".", converter: FindConverter("PhotoLoader")));

				var tap = new TapGestureRecognizer();
				// Every templated image shares this handler, so any tap toggles the whole view.
				tap.Tapped += OnImageTaped;
				image.GestureRecognizers.Add(tap);

				return new ContentView { Content = image };
			});
		}

		private IValueConverter FindConverter(string key)
		{
			// A same-key page entry wins, and a non-converter value returns null without checking
			// application resources.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value as IValueConverter;
			if (Xamarin.Forms.Application.Current?.Resources != null && Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out value))
				return value as IValueConverter;
			return null;
		}
	}
}
