using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// The settings menu: opens the e-mail, password, municipality registration and withdrawal
    /// screens. One flag guards every entry, so only one navigation runs at a time.
    /// </summary>
    public class SettViewModel : ViewModelBase
    {
        readonly INavigationService Nav;
        readonly IPageDialogService Dialog;

        volatile bool isExec = false;

        public SettViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
        }

        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());

        DelegateCommand _Email;
        public DelegateCommand Email => _Email ?? (_Email = new DelegateCommand(async () =>
        {
            await NavigateExec("SettEmail");
        }));

        DelegateCommand _Password;
        public DelegateCommand Password => _Password ?? (_Password = new DelegateCommand(async () =>
        {
            await NavigateExec("SettPassword");
        }));

        DelegateCommand _Withdrew;
        public DelegateCommand Withdrew => _Withdrew ?? (_Withdrew = new DelegateCommand(async () =>
        {
            await NavigateExec("Withdrew");
        }));

        DelegateCommand _AutonomyRegist;
        /// <summary>
        /// Municipality registration needs the organization terms agreed, as the menu's request
        /// entries do: when newer terms are flagged than the user last agreed to, AgreeOrganizCheck
        /// comes first and goes on to Sett/SettAutonomyRegist once agreed.
        /// </summary>
        public DelegateCommand AutonomyRegist => _AutonomyRegist ?? (_AutonomyRegist = new DelegateCommand(async () =>
        {
            if (isExec) { return; }
            isExec = true;
            try
            {
                if (DeviceUtil.IsConnectingNetwork == false)
                {
                    await Dialog.DisplayAlertAsync("接続アラート", "インターネットに接続されていません。\r\nモバイル通信／Wi-FiをONにしてください。", "OK");
                    return;
                }

                var infoData = await MasterViewModel.getAgreeOrganizRegistration();
                var UserInInfo = new DataUtil(Config.DatabaseFilePath).CurrentUserInInfo;

                if (UserInInfo.AgreeOrganizDateTime < infoData.InformationDateTime[0])
                {
                    // 2000-01-01 marks a user who has never agreed.
                    infoData.FirstAgreeFlg = UserInInfo.AgreeOrganizDateTime == new DateTime(2000, 1, 1);
                    infoData.AgreeFlg[0] = true;
                    var Parameter = new NavigationParameters();
                    Parameter.Add("AgreeInfoData", infoData);
                    Parameter.Add("NextPage", "SettAutonomyRegist");
                    await Nav.NavigateAsync("AgreeOrganizCheck", Parameter);
                }
                else
                {
                    await Nav.NavigateAsync("SettAutonomyRegist");
                }
            }
            finally
            {
                isExec = false;
            }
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
