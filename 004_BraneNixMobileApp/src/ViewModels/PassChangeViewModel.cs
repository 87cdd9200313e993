using Acr.UserDialogs;
using Prism.Navigation;
using Prism.Services;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// The PassChange page changes the password as SettPassword does (current password, new
    /// password twice, Post), so it takes SettPassword's view model and adds the back handling its
    /// page asks for.
    /// </summary>
    public class PassChangeViewModel : SettPasswordViewModel
    {
        public PassChangeViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog)
            : base(navigationService, dialogService, acrDialog)
        {
        }

        /// <summary>
        /// The page blocks the default back navigation and calls this instead: back to the screen
        /// that opened it.
        /// </summary>
        public async void BackButtonPressed()
        {
            await NavigationService.GoBackAsync();
        }
    }
}
