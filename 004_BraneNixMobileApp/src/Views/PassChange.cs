/*
 * Page code-behind that focuses the default_password field when created and hands hardware back
 * presses to its PassChangeViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneNix.MobileApp.ViewModels;

namespace BraneNix.MobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PassChange : ContentPage
	{
		public PassChange ()
		{
			InitializeComponent ();
            // Runs after InitializeComponent because default_password exists only once the markup
            // is loaded.
            default_password.Focus();
        }
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PassChangeViewModel).BackButtonPressed();
            // True marks the press as handled, so the page is not popped automatically.
            return true;
        }
    }
}
