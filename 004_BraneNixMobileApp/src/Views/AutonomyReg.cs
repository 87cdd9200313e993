/*
 * XAML-compiled page whose constructor only loads its markup, adding no behavior.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AutonomyReg : ContentPage
	{
		public AutonomyReg()
		{
			InitializeComponent ();
        }
	}
}
