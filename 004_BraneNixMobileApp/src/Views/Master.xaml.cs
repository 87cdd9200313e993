/*
 * Slide-out menu page that runs the bound view model's menu-open command each time the menu opens.
 */
using BraneNix.MobileApp.ViewModels;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class Master : MasterDetailPage
    {
        public Master()
        {
            InitializeComponent();
            // Lowercasing makes the check case-insensitive; only iOS loses swipe-to-open.
            if(DeviceUtil.GetPlatform().ToLower()=="ios")
            {
                IsGestureEnabled = false;
            }
            IsPresentedChanged += Master_IsPresentedChanged;
        }

        private void Master_IsPresentedChanged(object sender, System.EventArgs e)
        {
            // Fires on open and close, so only opening acts; BindingContext must be a
            // MasterViewModel, and a null MenuOpen is skipped.
            if (IsPresented)  (this.BindingContext as MasterViewModel).MenuOpen?.Execute();
        }
    }
}
