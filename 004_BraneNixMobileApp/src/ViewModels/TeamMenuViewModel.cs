using BraneNix.Lib.Client.Model;
using Prism.Commands;
using Prism.Navigation;
using System.Threading.Tasks;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// The team menu: opens the profile and the member list. One flag guards both entries, so only
    /// one navigation runs at a time.
    /// </summary>
    public class TeamMenuViewModel : ViewModelBase
    {
        readonly INavigationService Nav;

        volatile bool isExec = false;

        public TeamMenuViewModel(INavigationService navigationService) : base(navigationService)
        {
            Nav = navigationService;
        }

        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());

        DelegateCommand _Profile;
        public DelegateCommand Profile => _Profile ?? (_Profile = new DelegateCommand(async () =>
        {
            await NavigateExec("SettProfile");
        }));

        DelegateCommand _TeamMemberList;
        public DelegateCommand TeamMemberList => _TeamMemberList ?? (_TeamMemberList = new DelegateCommand(async () =>
        {
            await NavigateExec("TeamMemberList");
        }));

        private async Task NavigateExec(string name)
        {
            if (isExec) { return; }
            isExec = true;
            try
            {
                await Nav.NavigateAsync(name);
            }
            finally
            {
                isExec = false;
            }
        }

        /// <summary>
        /// The hardware back button leads to the diary list, the app's home.
        /// </summary>
        public Task GoBackDiary() => NavigateExec("/Master/NavigationPage/DiaryList");
    }
}
