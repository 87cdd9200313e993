using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static BraneNix.Lib.Client.WebApi.OrganizationApi;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Members of one of the user's organizations. On arrival the organizations are loaded and the
    /// first is selected; selecting one loads its members.
    /// </summary>
    public class TeamMemberListViewModel : ViewModelBase
    {
        readonly INavigationService Nav;
        readonly IPageDialogService Dialog;

        public TeamMemberListViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
        }

        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());

        private ObservableCollection<OrganizationModel> _OrganizationList;
        public ObservableCollection<OrganizationModel> OrganizationList
        {
            get => _OrganizationList ?? (_OrganizationList = new ObservableCollection<OrganizationModel>());
            set => SetProperty(ref _OrganizationList, value);
        }

        private OrganizationModel _SelectedOrganization;
        public OrganizationModel SelectedOrganization
        {
            get => _SelectedOrganization;
            set
            {
                var changed = value != null && value != _SelectedOrganization;
                SetProperty(ref _SelectedOrganization, value);
                if (changed)
                {
                    LoadMemberList(value.OrganizationId);
                }
            }
        }

        private ObservableCollection<OrganizationMemberModel> _MemberList;
        public ObservableCollection<OrganizationMemberModel> MemberList
        {
            get => _MemberList ?? (_MemberList = new ObservableCollection<OrganizationMemberModel>());
            set => SetProperty(ref _MemberList, value);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.GetNavigationMode() != NavigationMode.New)
            {
                return;
            }
            if (!await DeviceUtil.CheckConnectingNetwork(Dialog, false))
            {
                return;
            }
            try
            {
                var userId = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;
                var list = await new OrganizationApi(Config.WebApiBaseUrl, Config.ApiKey).LoadLinkOrganizationList(userId);
                OrganizationList = new ObservableCollection<OrganizationModel>(list);
                if (!OrganizationList.Any())
                {
                    await Dialog.DisplayAlertAsync("エラー", "所属組織が登録されていません。", "OK");
                    return;
                }
                SelectedOrganization = OrganizationList.First();
            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "組織を取得できませんでした。", "OK");
            }
        }

        /// <summary>
        /// Runs from the selection setter and is not awaited; failures show an alert.
        /// </summary>
        private async Task LoadMemberList(Guid OrganizationId)
        {
            try
            {
                var userId = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;
                var members = await new OrganizationApi(Config.WebApiBaseUrl, Config.ApiKey).ListMember(userId, OrganizationId);
                MemberList = new ObservableCollection<OrganizationMemberModel>(members);
            }
            catch
            {
                MemberList = new ObservableCollection<OrganizationMemberModel>();
                await Dialog.DisplayAlertAsync("エラー", "メンバーを取得できませんでした。", "OK");
            }
        }
    }
}
