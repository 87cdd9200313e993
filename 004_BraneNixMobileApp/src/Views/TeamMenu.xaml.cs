/*
 * Page whose hardware back press calls the bound TeamMenuViewModel's GoBackDiary instead of the
 * default navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneNix.MobileApp.ViewModels;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamMenu : ContentPage
    {
        public TeamMenu()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            (this.BindingContext as TeamMenuViewModel).GoBackDiary();
            // Returning true marks the press as handled, so Xamarin.Forms skips its own page pop.
            return true;
        }
    }
}
