/*
 * Builds the page from its XAML, then sets BottomButton's bottom padding by platform name: 20 on
 * iOS, 5 elsewhere.
 */
using System;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{

	public partial class WorkDiaryList : ContentPage
	{
		public WorkDiaryList()
		{
			// Must run first, since it creates BottomButton.
			InitializeComponent();

            // プラットフォームで余白を調整
            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                this.BottomButton.Padding = new Thickness(0, 0, 0, 20);
            }
            else
            {
                this.BottomButton.Padding = new Thickness(0, 0, 0, 5);
            }
        }
	}
}
