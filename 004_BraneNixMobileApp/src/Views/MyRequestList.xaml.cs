/*
 * Code-behind for the request list page that pads the bottom button by platform and scrolls the
 * gallery back to its first entry whenever the view model reports a list change.
 */
namespace BraneNix.MobileApp.Views
{
    using System;
    using Plugin.InputKit.Shared.Controls;
    using Xamarin.Forms;
    using static BraneNix.MobileApp.ViewModels.MyRequestListViewModel;

    public partial class MyRequestList : ContentPage
    {

        public MyRequestList()
        {
            InitializeComponent();
            // The lowercased platform name must equal "ios" to get 20 units of bottom padding; any
            // other platform gets 5.
            if(DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
            // This relies on InitializeComponent having set a MyRequestListViewModel as the
            // binding context, since model is used without a null check.
            var model = BindingContext as ViewModels.MyRequestListViewModel;
            model.ListChanged += delegate (object sender, EventArgs e) {
                // Skipping an empty list avoids indexing into it.
                if (model.ViewList.Count > 0)
                {
                    var item = model.ViewList[0];
                    lstGallery.ScrollTo(item, ScrollToPosition.Start, true);
                }
            };
        }
    }
}
