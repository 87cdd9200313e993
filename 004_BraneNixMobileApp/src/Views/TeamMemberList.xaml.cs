/*
 * Code-behind for a XAML content page whose constructor only loads its compiled markup.
 */
using BraneNix.MobileApp.UIHelper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TeamMemberList : ContentPage
	{
		public TeamMemberList()
		{
			// Builds the page's controls from its XAML before the page is used.
			InitializeComponent();
		}
	}
}
