/*
 * Page code-behind that hands the hardware back press to its bound view model.
 */
using BraneNix.MobileApp.ViewModels;
using Prism.Mvvm;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class RequestMenu : ContentPage
    {
        public RequestMenu()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as RequestMenuViewModel).GoBackDiary();
            // Returning true suppresses the default back navigation.
            return true;
        }
    }
}
