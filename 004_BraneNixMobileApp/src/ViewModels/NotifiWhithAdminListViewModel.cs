using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using static BraneNix.Lib.Client.WebApi.OrganizationNotificationApi;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Notices of the user's organizations and the administrators, one row per sender: the
    /// sender's newest notice, newest senders first. A row opens that notice in
    /// NotifiIndividualPreview, with the keys that page reads.
    /// </summary>
    public class NotifiWhithAdminListViewModel : ViewModelBase
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;

        public NotifiWhithAdminListViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
        }

        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());

        private bool _InitLoaded = false;
        public bool InitLoaded
        {
            get => _InitLoaded;
            set => SetProperty(ref _InitLoaded, value);
        }

        /// <summary>
        /// Every notice received; the preview marks read ones in this same list.
        /// </summary>
        private ObservableCollection<OrganizationNotification> _NotificationList;
        public ObservableCollection<OrganizationNotification> NotificationList
        {
            get => _NotificationList ?? (_NotificationList = new ObservableCollection<OrganizationNotification>());
            set => SetProperty(ref _NotificationList, value);
        }

        private ObservableCollection<OrganizationNotification> _FromNotifiList;
        public ObservableCollection<OrganizationNotification> FromNotifiList
        {
            get => _FromNotifiList ?? (_FromNotifiList = new ObservableCollection<OrganizationNotification>());
            set => SetProperty(ref _FromNotifiList, value);
        }

        private DelegateCommand<OrganizationNotification> _Preview;
        public DelegateCommand<OrganizationNotification> Preview
            => _Preview ?? (_Preview = new DelegateCommand<OrganizationNotification>(async (data) =>
            {
                var navigationParameters = new NavigationParameters();
                navigationParameters.Add(NotifiIndividualPreviewViewModel.NotificationParameter, data);
                navigationParameters.Add("selectFrom", data);
                navigationParameters.Add("NotificationList", NotificationList);
                await Nav.NavigateAsync("NotifiIndividualPreview", navigationParameters);
            }));

        private DelegateCommand _reLoad;
        public DelegateCommand reLoad
            => _reLoad ?? (_reLoad = new DelegateCommand(async () =>
            {
                await LoadExec();
            }));

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                await LoadExec();
            }
            else
            {
                // Back from the preview: the read marks were set on the shared items.
                ShowFromList();
            }
        }

        private async Task LoadExec()
        {
            if (!await DeviceUtil.CheckConnectingNetwork(Dialog, false))
            {
                return;
            }
            try
            {
                using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Black))
                {
                    var userId = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;
                    var list = await new OrganizationNotificationApi(Config.WebApiBaseUrl, Config.ApiKey).ListWhithAdmin(userId, null);
                    NotificationList = new ObservableCollection<OrganizationNotification>(list);
                }
                ShowFromList();
                InitLoaded = true;
            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "お知らせを取得できませんでした。", "OK");
            }
        }

        private void ShowFromList()
        {
            var rows = NotificationList
                .GroupBy(d => d.MessageFrom)
                .Select(g => g.OrderByDescending(d => d.LastUpdatedTime).First())
                .OrderByDescending(d => d.LastUpdatedTime)
                .ToList();
            FromNotifiList = new ObservableCollection<OrganizationNotification>(rows);
        }
    }
}
