/*
 * Xamarin.Forms page whose constructor builds its layout from the paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
	public partial class NotificationList : ContentPage
	{
		public NotificationList()
		{
			InitializeComponent();
		}
    }
}
