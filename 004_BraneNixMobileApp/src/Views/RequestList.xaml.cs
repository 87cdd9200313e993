/*
 * Scrolls the gallery to the view model's first request on each list change and hands back-button
 * presses to the view model.
 */
using System.Linq;
using BraneNix.Lib.Client.Model;
using BraneNix.MobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestList : ContentPage
    {
        public RequestList()
        {
            this.InitializeComponent();
            // Requires InitializeComponent to have set a RequestListViewModel context.
            var data = BindingContext as RequestListViewModel;


            data.ListChanged += (sender, e) =>
            {
                if (data.RequestList.Any())
                {
                    var item = data.RequestList.ToList().FirstOrDefault();
                    // Aligns that item with the bottom of the view, animated.
                    lstGallery.ScrollTo(item, ScrollToPosition.End, true);
                }
            };
        }
        protected override bool OnBackButtonPressed()
        {
            var data = BindingContext as RequestListViewModel;
            data.GoBackDiary();
            // Returning true stops default back navigation.
            return true;
        }
    }
}
