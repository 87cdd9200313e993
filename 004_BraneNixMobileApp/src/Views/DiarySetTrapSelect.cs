/*
 * Xamarin.Forms page whose shown code only builds its layout on construction.
 */
using Microsoft.EntityFrameworkCore;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class DiarySetTrapSelect : ContentPage
    {
        public DiarySetTrapSelect()
        {
            // Creates the page's declared controls; they are unusable before this runs.
            InitializeComponent();
            
        }
    }
}
