/*
 * A Xamarin.Forms page with no behavior beyond construction.
 */
namespace BraneNix.MobileApp.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class NotifiIndividualPreview : global::Xamarin.Forms.ContentPage
    {
        public NotifiIndividualPreview()
        {
            // Builds the XAML-declared controls, which stay unset until this call.
            this.InitializeComponent();
        }
    }
}
