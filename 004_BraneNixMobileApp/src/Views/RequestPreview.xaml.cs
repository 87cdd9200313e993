/*
 * Code-behind for a request preview page: it sets the bottom button's padding per platform, copies
 * the view model's pins onto the map whenever PinChanged fires, and passes image taps to the view
 * model.
 */
using System;
using System.Linq;
using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Client.Data;
using BraneNix.MobileApp.ViewModels;
using Plugin.Iconize;
using Rg.Plugins.Popup.Extensions;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestPreview : ContentPage
    {

        public RequestPreview()
        {
            InitializeComponent();
            // iOS gets 20 units of bottom padding and every other platform gets 5.
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                this.BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                this.BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
            // BindingContext must already be a RequestPreviewViewModel once InitializeComponent
            // returns, because the handler is attached right away.
            var targetModel = this.BindingContext as BraneNix.MobileApp.ViewModels.RequestPreviewViewModel;
            targetModel.PinChanged += (sender, e) =>
            {
                // The pins are cleared first, so the map shows only the current PinList.
                this.RPMap.Pins.Clear();
                targetModel.PinList.ToList().ForEach(item =>
                {
                    this.RPMap.Pins.Add(item);
                });
            };

        }

        void OnImageTaped(object sender, EventArgs e)
        {
            // Exceptions from ImagePreview are caught and ignored.
            try
            {
                ((BraneNix.MobileApp.ViewModels.RequestPreviewViewModel)this.BindingContext).ImagePreview();
            }
            catch
            {

            }
        }
    }
}
