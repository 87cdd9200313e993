/*
 * Builds a page whose layout comes from XAML markup, compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiarySetTrapList : ContentPage
    {
        public DiarySetTrapList()
        {
            // Creates the XAML-declared controls, and named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
