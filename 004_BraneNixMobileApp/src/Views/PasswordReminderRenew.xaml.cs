/*
 * Builds a page from its compiled XAML and gives BottomButton more bottom padding on iOS than
 * elsewhere.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PasswordReminderRenew : ContentPage
	{
		public PasswordReminderRenew()
		{
			// Must run first, because it creates BottomButton from the XAML.
			InitializeComponent();
			// Lowercasing lets "iOS" match; any other platform gets 5 units.
			if (DeviceUtil.GetPlatform().ToLower() == "ios")
			{
				BottomButton.Padding = new Thickness(0, 0, 0, 20);
			}
			else
			{
				BottomButton.Padding = new Thickness(0, 0, 0, 5);
			}
		}
	}
}
