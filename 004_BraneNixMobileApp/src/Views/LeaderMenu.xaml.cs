/*
 * Xamarin.Forms page whose constructor only loads its compiled XAML layout; it holds no other
 * logic.
 */
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class LeaderMenu : ContentPage {
    public LeaderMenu() {
      InitializeComponent();
    }
  }
}
