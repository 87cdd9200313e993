/*
 * Page code-behind that sends hardware back presses to SettViewModel.GoBackDiary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneNix.MobileApp.ViewModels;

namespace BraneNix.MobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Sett : ContentPage
	{
		public Sett ()
		{
			InitializeComponent ();
		}

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as SettViewModel).GoBackDiary();
            // True marks the press as handled, so Xamarin.Forms does not pop the page itself.
            return true;
        }
    }
}
