/*
 * Xamarin.Forms page code-behind; the constructor only loads its XAML markup, which is compiled at
 * build time.
 */
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dummy : ContentPage
    {
        public Dummy()
        {
            InitializeComponent();

        }
    }
}
