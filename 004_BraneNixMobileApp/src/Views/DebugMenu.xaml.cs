using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    /// <summary>
    /// Page to display the debug menu
    /// </summary>
	public partial class DebugMenu : ContentPage
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public DebugMenu ()
		{
            // Builds the XAML menu rows; Prism autowires the view model their commands bind to.
            InitializeComponent ();
		}
    }
}
