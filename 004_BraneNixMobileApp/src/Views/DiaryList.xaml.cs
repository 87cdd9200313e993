/*
 * Code-behind whose constructor builds the controls declared in the matching XAML markup.
 */
using BraneNix.MobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    public partial class DiaryList
    {
        public DiaryList()
        {
            InitializeComponent();
        }
    }
}
