/*
 * Edit page that shows a photo list, pads its bottom button per platform, and rebuilds map pins
 * from the view model whenever PinChanged fires.
 */
using System;
using BraneNix.MobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using Xamarin.Forms.GoogleMaps;
namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyRequestEdit : ContentPage
    {
        public MyRequestEdit()
        {
            InitializeComponent ();
            cv.ItemTemplate = CreatePhotoTemplate();
            if(DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
            // Read after InitializeComponent; a missing binding context leaves data null, and the
            // subscription below throws.
            var data = this.BindingContext as MyRequestEditViewModel;
            data.PinChanged += (sender, e) =>
            {
                // Clearing first keeps the map equal to PinList, without repeat pins.
                MREMap.Pins.Clear();
                data.PinList.ToList().ForEach(item => {
                    MREMap.Pins.Add(item);
                });
            };
        }

        void OnImageTaped(object sender, EventArgs e)
        {
            // Exceptions from the preview are swallowed, so a failed tap does nothing.
            try
            {
                (this.BindingContext as MyRequestEditViewModel).ImagePreview();
            }
            catch
            {
            }

        }
	}
}
