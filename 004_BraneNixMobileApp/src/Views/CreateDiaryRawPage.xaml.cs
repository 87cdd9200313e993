/*
 * Sets up a diary list page with date group headers, a gallery item template for its list view,
 * and bottom button padding that depends on the platform.
 */
using System;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class DiaryList : ContentPage
    {
        public DiaryList()
        {
            InitializeComponent();
            GalleryBlockListView.GroupHeaderTemplate = CreateDateHeaderTemplate();
            // The template object is given the list view, the stack and the page.
            GalleryBlockListView.ItemTemplate = new DataTemplate(new GalleryItemTemplate { parentValues = new object[] { GalleryBlockListView, ListStack, this } }.LoadDataTemplate);
            // Lowercasing makes the platform match case-insensitive.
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
