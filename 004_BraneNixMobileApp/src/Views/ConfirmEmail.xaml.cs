/*
 * Xamarin.Forms page code-behind that only loads its XAML layout.
 */
using Prism.Navigation;
using BraneNix.MobileApp.ViewModels;
using Xamarin.Forms;


using Prism.Services;
using Prism.Mvvm;
using Prism.Navigation;

using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;



namespace BraneNix.MobileApp.Views
{
	public partial class ConfirmEmail : ContentPage
	{		
		public ConfirmEmail()
		{
			// Creates the XAML-declared controls; skipping it leaves the page empty.
			InitializeComponent();			
		}
	}
}
