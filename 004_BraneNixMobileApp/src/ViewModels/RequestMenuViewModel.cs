/*
 * Drives a request menu page whose commands each navigate to another page, passing
 * TeamMenuParameter as both key and value. The volatile isExec flag is shared by the commands and
 * GoBackDiary, so repeated taps during a navigation are ignored. The constructor reads the current
 * user and uses the stored role flag to decide whether the leader menu is enabled. On each
 * arrival, OnNavigatedTo checks the network and device usage and may redirect to the login page.
 * Otherwise it starts loadHasNew, which sets Form.HasNewForMember from the web API.
 */
using Acr.UserDialogs;
using AiForms.Dialogs.Abstractions;
using HotTotem.RoundedContentView;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.MobileApp.Views;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraneNix.MobileApp.ViewModels
{
    public class RequestMenuViewModel : ViewModelBase, IInitialize
    {
        readonly Guid CurrentUserId;
        readonly INavigationService Nav;
        readonly IPageDialogService Dialog;
        readonly IUserDialogs AcrDialog;
        readonly ILoading Loading;

        bool resetEffect = false;
        /// <summary>
        /// Set before an awaited navigation and cleared after it, so a tap made while a page is
        /// opening returns at once.
        /// </summary>
        volatile bool isExec = false;

        public FontSizeModel FontSize { get { return new FontSizeModel(DeviceUtil.GetPlatform()); } }

        FormModel _Form;
        public FormModel Form
        {
            // Created on first access, which the constructor triggers when it sets ShowLeaderMenu.
            get => _Form = _Form ?? new FormModel();
            set => SetProperty(ref _Form, value);
        }

        DelegateCommand _DiaryPick;
        public DelegateCommand DiaryPick =>
            _DiaryPick ?? (_DiaryPick = new DelegateCommand(async () =>
            {
                if (isExec) { return; }
                isExec = true;
                var p = new NavigationParameters();
                // The parameter name is passed as its own value.
                p.Add(TeamMenuParameter, TeamMenuParameter);
                await Nav.NavigateAsync("DiaryPick", p);
                isExec = false;
            }));

        DelegateCommand _MyRequestList;
        public DelegateCommand MyRequestList => _MyRequestList ?? (_MyRequestList = new DelegateCommand(() => {
            if (isExec) { return; }
            isExec = true;
            // MyRequestListExec does not await the navigation, so isExec is cleared as soon as the
            // call starts and does not block taps while the page opens.
            MyRequestListExec();
            isExec = false;
        }));

        private void MyRequestListExec()
        {
            var p = new NavigationParameters();
            p.Add(TeamMenuParameter, TeamMenuParameter);
            Nav.NavigateAsync("MyRequestList", p);
        }

        DelegateCommand _LeaderMenu;
        public DelegateCommand LeaderMenu => _LeaderMenu ?? (_LeaderMenu = new DelegateCommand(async () =>
        {
            // Ignored unless the constructor's role check enabled the leader menu. This is tested
            // before the guard, so a disabled tap never sets isExec.
            if (!Form.ShowLeaderMenu) { return; }
            if (isExec) { return; }
            isExec = true;
            var p = new NavigationParameters();
            p.Add(TeamMenuParameter, TeamMenuParameter);
            await Nav.NavigateAsync("LeaderMenu", p);
            isExec = false;
        }));

        DelegateCommand _TeamMemberList;
        public DelegateCommand TeamMemberList => _TeamMemberList ?? (_TeamMemberList = new DelegateCommand(async () => {
            if (isExec) { return; }
            isExec = true;
            var p = new NavigationParameters();
            p.Add(TeamMenuParameter, TeamMenuParameter);
            await Nav.NavigateAsync("TeamMemberList", p);
            isExec = false;
        }));

        DelegateCommand _NotificationList;
        public DelegateCommand NotificationList => _NotificationList ?? (_NotificationList = new DelegateCommand(async () => {
            if (isExec) { return; }
            isExec = true;
            var p = new NavigationParameters();
            p.Add(TeamMenuParameter, TeamMenuParameter);
            await Nav.NavigateAsync("NotificationList", p);
            isExec = false;
        }));

        public RequestMenuViewModel(INavigationService navigationService, IPageDialogService dialogService
            , IUserDialogs acrDialog, ILoading loading)
            : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            Loading = loading;
            var Database = new DataUtil(Config.DatabaseFilePath);

            // User id from the local database, passed to loadHasNew on every arrival.
            CurrentUserId = Database.CurrentLoggedInInfo.UserId;
            //自分の役割フラグで有効になるリーダーメニュー
            Form.ShowLeaderMenu = Database.CurrentUserInInfo.RoleFlg >= 8;
        }

        /// <summary>
        /// Declared async void, so Prism does not wait for it. In any navigation mode it returns
        /// early when offline, after showing an alert and clearing isExec.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            var mode = parameters.GetNavigationMode();
            using (AcrDialog.Loading("通信チェック中...", null, null, true, MaskType.Black))
            {
                if (!DeviceUtil.IsConnectingNetwork)
                {
                    await Dialog.DisplayAlertAsync("接続アラート", "インターネットに接続されていません。\r\nモバイル通信／Wi-FiをONにしてください。", "OK");
                    isExec = false;
                    return;
                }
                // When DeviceUsageCheck reports "CA", the absolute path resets the stack to the
                // login page with DeviceUsageCheck set to NG, and nothing is loaded.
                if (DeviceUtil.DeviceUsageCheck() == "CA")
                {
                    var p = new NavigationParameters();
                    p.Add("DeviceUsageCheck", "NG");
                    await Nav.NavigateAsync("/NavigationPage/Login", p);
                    return;
                }
            }
            // Not awaited, so base.OnNavigatedTo runs while the API calls are still pending;
            // HasNewForMember updates later through change notification.
            loadHasNew(CurrentUserId);

            base.OnNavigatedTo(parameters);
            resetEffect = true;
        }

        public void Initialize(INavigationParameters parameters)
        {
        }

        public async Task GoBackDiary()
        {
            if (isExec) { return; }
            isExec = true;
            try
            {
                await Nav.NavigateAsync("/Master/NavigationPage/DiaryList");
            }
            catch { }
            isExec = false;
        }

        private async Task loadHasNew(Guid UserId)
        {
            // Cleared first, so a true value from an earlier visit is not shown while loading or
            // after the route call fails.
            Form.HasNewForMember = false;
            try
            {
                var api = new RequestApi(Config.WebApiBaseUrl, Config.ApiKey);
                var ss = (await api.GetRequestRoutes(UserId));

                Form.HasNewForMember = false;
                if (ss.Any())
                {
                    // Queries HasNewForMember for each route until one returns true; later routes
                    // are still looped over but skipped. For example, with routes A, B and C where
                    // B returns true, the API is called for A and B only.
                    foreach (var s in ss)
                    {
                        if (!Form.HasNewForMember)
                        {
                            Form.HasNewForMember = await api.HasNewForMember(UserId, s.ResponsibleOrganization);
                        }
                    }
                }
            }
            catch (HttpRequestException e)
            {
                // Only HttpRequestException is caught and traced, which leaves HasNewForMember at
                // its last value, false unless a route already returned true.
                Trace.TraceError(e.Message);
            }
        }

        /// <summary>
        /// Bindable state for the menu page; each setter raises change notification only when the
        /// value actually differs.
        /// </summary>
        public class FormModel : BindableBase
        {
            bool _ShowLeaderMenu;
            public bool ShowLeaderMenu
            {
                get => _ShowLeaderMenu;
                set => SetProperty(ref _ShowLeaderMenu, value);
            }

            bool _HasNewNotification;
            public bool HasNewNotification
            {
                get => _HasNewNotification;
                set => SetProperty(ref _HasNewNotification, value);
            }

            bool _HasNewForMember;
            public bool HasNewForMember
            {
                get => _HasNewForMember;
                set => SetProperty(ref _HasNewForMember, value);
            }

            bool _HasNewForLeader;
            public bool HasNewForLeader
            {
                get => _HasNewForLeader;
                set => SetProperty(ref _HasNewForLeader, value);
            }

            public event EventHandler SelectTeam;
        }

        /// <summary>
        /// Passed as both key and value by each navigation command.
        /// </summary>
        public static readonly string TeamMenuParameter = "TeamMenuParam";
    }
}
