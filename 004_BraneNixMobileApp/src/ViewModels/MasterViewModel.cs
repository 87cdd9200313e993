/*
 * Runs the app's side menu: it picks which entries the signed-in user may see, sets the new-item
 * marks, and routes each menu tap to its page. The constructor starts a role lookup in the
 * background. Each time the menu opens, MenuOpen checks the device, then refreshes the role and
 * the marks again. Most tap handlers share the isExec flag and the static isOperatTime timestamp
 * so a repeated tap within three seconds is ignored. The request and team entries first ask
 * getAgreeOrganizRegistration whether the user must accept newer terms, and go to
 * AgreeOrganizCheck instead of their page if so.
 */
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using static BraneNix.Lib.Client.WebApi.OrganizationApi;
using static BraneNix.Lib.Client.WebApi.OrganizationNotificationApi;
using BraneNix.MobileApp.Views;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Acr.UserDialogs;
using DeviceInfoDic;
using Xamarin.Forms.GoogleMaps;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Bound to the menu page. The role flags ShowLeaderMenu, isAutonomy and isGuest choose which
    /// entries are offered, and isChecked reports that a role check has finished. The three HasNew
    /// flags drive the new-item marks.
    /// </summary>
    public class MasterViewModel : ViewModelBase
    {
        /// <summary>
        /// The user id is read once from the local database and kept for the life of the view
        /// model, so a later login change is not seen by this instance.
        /// </summary>
        public MasterViewModel(INavigationService navigationService, IPageDialogService dialogService,IUserDialogs acrDialog) : base(navigationService)
        {
            Nav = navigationService;
            this.Dialog = dialogService;
            this.AcrDialog = acrDialog;

            // DataUtil is opened on the local database file; each method here opens its own
            // instance rather than sharing one.
            var data = new DataUtil(Config.DatabaseFilePath);
            CurrentUserId = data.CurrentLoggedInInfo.UserId;

            //新着マーク
            this.HasNewInfo = false;
            this.HasNewLeader = false;
            this.HasNewMember = false;

            // Until checkUserInfo finishes, the menu starts in the lowest role state: guest, no
            // autonomy entries, no leader entries.
            this.isGuest = true;
            this.isAutonomy = false;
            this.ShowLeaderMenu = false;

            // The role check runs without being awaited, so the constructor returns at once and
            // the role properties change later, from a thread-pool thread.
            Task.Run(async () => {
                //ロール
                await checkUserInfo(CurrentUserId);
            });
        }

        //メニュー画面が開いたときに発生するイベントです。
        public event EventHandler Opened;

        private readonly Guid CurrentUserId;
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        /// <summary>
        /// Set while a menu action runs; read by every tap handler except NotificationListView, and
        /// checked together with isOperatTime.
        /// </summary>
        private volatile bool isExec;
        /// <summary>
        /// Static and public, so the three-second tap window is shared by every instance and also
        /// reset by MenuOpen. The initial minimum value makes the first check always pass.
        /// </summary>
        public static DateTime isOperatTime = DateTime.MinValue;

        private string _AppVersion;
        public string AppVersion
        {
            // Read from the device on first access and cached in the field; a later set replaces
            // the cached value and raises change notification.
            get => _AppVersion ?? (_AppVersion = DeviceUtil.GetAppVersion());
            set => SetProperty(ref _AppVersion, value);
        }

        private string _AppBuild;
        public string AppBuild
        {
            get => _AppBuild ?? (_AppBuild = DeviceUtil.GetAppBuild());
            set => SetProperty(ref _AppBuild, value);
        }

        private ObservableCollection<OrganizationNotification> _NotificationList;
        public ObservableCollection<OrganizationNotification> NotificationList
        {
            // Created empty on first read, so bindings never see null unless null is assigned.
            get => _NotificationList ?? (_NotificationList = new ObservableCollection<OrganizationNotification>());
            set => SetProperty(ref _NotificationList, value);
        }
        public FontSizeModel FontSize
        {
            // A new FontSizeModel is built for the current platform on every read; nothing is
            // cached.
            get => new FontSizeModel(DeviceUtil.GetPlatform());
        }
        private bool _HasNewMember;
        public bool HasNewMember { get => _HasNewMember; set => SetProperty(ref _HasNewMember, value); }
        private bool _HasNewLeader;
        public bool HasNewLeader { get => _HasNewLeader; set => SetProperty(ref _HasNewLeader, value); }
        private bool _HasNewInfo;
        public bool HasNewInfo { get => _HasNewInfo; set => SetProperty(ref _HasNewInfo, value); }

        /// <summary>
        /// Runs each time the menu opens. isLoaded is false while the checks run and becomes true
        /// again at the end, unless the device check sends the user to login, in which case it is
        /// set true before navigating.
        /// </summary>
        private DelegateCommand _MenuOpen;
        //画面が開いたときに呼ばれます。
        public DelegateCommand MenuOpen =>
            _MenuOpen ?? (_MenuOpen = new DelegateCommand(async () =>
            {
                isLoaded = false;

                try
                {
                    // The loading dialog is disposed when the using block ends, which happens
                    // right after the switch. The two checks in the "OK" branch are started but
                    // not awaited, so the dialog may close before they finish.
                    using (AcrDialog.Loading("しばらくお待ち下さい...", null, null, true, MaskType.Black))
                    {
                        // Only the "OK" and "CA" results are handled; any other result skips both
                        // branches and goes straight to the final reset.
                        switch (DeviceUtil.DeviceUsageCheck())
                        {
                            case "OK":
                                {
                                    // Clearing isExec and stamping isOperatTime here unlocks the
                                    // tap handlers, though the stamp still blocks taps for three
                                    // seconds from now if isExec is set again by a tap.
                                    isExec = false;
                                    IsConnectingNetwork = true;
                                    isOperatTime = DateTime.Now;

                                    //ロール
                                    checkHasNew1(CurrentUserId);

                                    //新着マーク
                                    checkHasNew2(CurrentUserId);
                                }
                                break;
                            // For "CA" the app leaves the menu: it goes first to Dummy and then to
                            // Login, passing DeviceUsageCheck = "NG" so the login page can react
                            // to it.
                            case "CA":
                                {
                                    isExec = false;
                                    IsConnectingNetwork = false;

                                    isLoaded = true;

                                    NavigationParameters ParametersNG = new NavigationParameters();

                                    ParametersNG.Add("DeviceUsageCheck", "NG");
                                    await Nav.NavigateAsync("/NavigationPage/Dummy");
                                    await Nav.NavigateAsync("/NavigationPage/Login", ParametersNG);
                                }
                                return;
                            default:
                                break;
                        }
                    }
                }
                catch
                {
                    // Any exception from the device check or the dialog lands here and marks the
                    // network as not connected. The method then falls through to the reset below.
                    IsConnectingNetwork = false;
                    isOperatTime = DateTime.Now;
                }

                {
                    // Runs after both the "OK" path and the catch path, but not after the "CA"
                    // path, which has already returned.
                    isExec = false;
                    isLoaded = true;
                }
            }));

        #region サブメニュー
        private DelegateCommand _MenuDiary;
        //「Diary一覧」メニューをタップした時に発生します。
        public DelegateCommand MenuDiary =>
            _MenuDiary ?? (_MenuDiary = new DelegateCommand(async () =>
            {
                await GoToDiaryList();
            }));

        /// <summary>
        /// Guarded by the shared tap window: if isExec is set and the last action began under three
        /// seconds ago, the tap is dropped. Unlike the other handlers, failures during navigation
        /// are caught and shown as an alert.
        /// </summary>
        private async Task GoToDiaryList()
        {
            // Worked example: tap at t=0 sets isExec and isOperatTime; a second tap at t=2 finds
            // isOperatTime later than now minus three seconds and returns. A tap at t=4 goes ahead
            // even if isExec is still set.
            if (isExec)
            {
                if (isOperatTime > DateTime.Now.AddSeconds(-3))
                {
                    return;
                }
            }
            isExec = true;
            isOperatTime = DateTime.Now;
            try
            {
                NavigationParameters Parameters = new NavigationParameters();
                Parameters.Add("MasterViwe", "MasterViwe");

                // Every page is reached in two steps under the same absolute root: first Dummy,
                // then the target page.
                await Nav.NavigateAsync("/Master/NavigationPage/Dummy");
                await Nav.NavigateAsync("/Master/NavigationPage/DiaryList");
            }
            catch (Exception ex)
            {
                // The exception message is shown to the user as is; isExec is then cleared on both
                // the success and the failure path.
                await Dialog.DisplayAlertAsync("アラート", ex.Message, "OK");
            }
            isExec = false;
        }

        private DelegateCommand _MenuTrap;
        //「わな検知一覧」メニューをタップした時に発生します。
        public DelegateCommand MenuTrap =>
            _MenuTrap ?? (_MenuTrap = new DelegateCommand(async () =>
            {
                // Same three-second guard as GoToDiaryList, but without a try/catch around
                // navigation.
                if (isExec)
                {
                    if (isOperatTime > DateTime.Now.AddSeconds(-3))
                    {
                        return;
                    }
                }
                isExec = true;
                isOperatTime = DateTime.Now;

                NavigationParameters Parameters = new NavigationParameters();
                Parameters.Add("MasterViwe", "MasterViwe");

                await Nav.NavigateAsync("/Master/NavigationPage/Dummy");
                await Nav.NavigateAsync("/Master/NavigationPage/DiarySetTrapList");
                isExec = false;
            }));

        private DelegateCommand _MenuRequest;
        //「Hunter Goサービス申請」メニューをタップした時に発生します。
        public DelegateCommand MenuRequest =>
            _MenuRequest ?? (_MenuRequest = new DelegateCommand(async () =>
            {
                if (isExec)
                {
                    if (isOperatTime > DateTime.Now.AddSeconds(-3))
                    {
                        return;
                    }
                }
                isExec = true;
                isOperatTime = DateTime.Now;

                // The result of DeviceUsageCheck is not used here; the next line reads
                // DeviceUtil.IsConnectingNetwork. MenuTeam and MenuSett read that flag without
                // calling DeviceUsageCheck first.
                DeviceUtil.DeviceUsageCheck();
                if (DeviceUtil.IsConnectingNetwork == false)
                {
                    await Dialog.DisplayAlertAsync("接続アラート", "インターネットに接続されていません。\r\nモバイル通信／Wi-FiをONにしてください。", string.Concat("OK"));
                    isExec = false;
                    return;
                }

                using (AcrDialog.Loading("データ同期中...", null, null, true, MaskType.Black))
                {
                    // Local data must be uploaded before a service request can be made. On failure
                    // the user is told, the page goes back, and the handler stops.
                    var DataSyncRet = await DataSyncUtil.SyncDataUpload(CurrentUserId,false);
                    if (!DataSyncRet)
                    {
                        await Dialog.DisplayAlertAsync("アラート", "データ同期が出来ませんでした。\r\nネット環境の良い所で再度申請してください。", "OK");
                        await Nav.GoBackAsync();
                        return;
                    }
                }

                // The user's stored agreement time is read after the upload, from a fresh DataUtil
                // instance.
                var data = new DataUtil(Config.DatabaseFilePath);

                var UserInInfo = data.CurrentUserInInfo;

                var infoData = await getAgreeOrganizRegistration();
                NavigationParameters Parameter = new NavigationParameters();
                // Terms must be accepted again when the user's last agreement is older than the
                // newest terms item marked for notice. Example: agreed at time T1, flagged item at
                // T2 with T1 < T2, so the handler goes to AgreeOrganizCheck. If T1 ≥ T2, it goes
                // straight to RequestMenu.
                if (UserInInfo.AgreeOrganizDateTime < infoData.InformationDateTime[0])
                {
                    // An agreement time equal to this fixed value is treated as never having
                    // agreed, so the check page is told that this is a first agreement rather than
                    // an update.
                    if (UserInInfo.AgreeOrganizDateTime == new DateTime(2000, 1, 1))
                    {
                        infoData.FirstAgreeFlg = true;
                    }
                    else
                    {
                        infoData.FirstAgreeFlg = false;
                    }
                    // Slot 0 is marked as needing agreement. NextPage tells AgreeOrganizCheck
                    // where to continue after the user accepts.
                    infoData.AgreeFlg[0] = true;
                    Parameter.Add("AgreeInfoData", infoData);
                    Parameter.Add("NextPage", "RequestMenu");
                    // This navigation is relative to the current page, not an absolute Master
                    // path, so the check page is pushed on top of the current stack.
                    await Nav.NavigateAsync("AgreeOrganizCheck", Parameter);
                }
                else
                {
                    Parameter.Add("MasterViwe", "MasterViwe");

                    await Nav.NavigateAsync("/Master/NavigationPage/Dummy");
                    await Nav.NavigateAsync("/Master/NavigationPage/RequestMenu");
                }

                isExec = false;
            }));
        private DelegateCommand _RequestList;
        //「Hunter Goサービス申請一覧」メニューをタップした時に発生します。
        public DelegateCommand RequestList =>
            _RequestList ?? (_RequestList = new DelegateCommand(async () =>
            {
                if (isExec)
                {
                    if (isOperatTime > DateTime.Now.AddSeconds(-3))
                    {
                        return;
                    }
                }
                isExec = true;
                isOperatTime = DateTime.Now;

                DeviceUtil.DeviceUsageCheck();
                if (DeviceUtil.IsConnectingNetwork == false)
                {
                    await Dialog.DisplayAlertAsync("接続アラート", "インターネットに接続されていません。\r\nモバイル通信／Wi-FiをONにしてください。", string.Concat("OK"));
                    isExec = false;
                    return;
                }

                // Only users with the leader role (ShowLeaderMenu, from the role checks) may open
                // the request list; for others the tap does nothing.
                if (this.ShowLeaderMenu == false)
                {
                    isExec = false;
                    return;
                }

                // The terms check and redirect follow the same rules as MenuRequest, with
                // RequestList as the page to continue to. No upload is done first.
                var infoData = await getAgreeOrganizRegistration();

                var data = new DataUtil(Config.DatabaseFilePath);

                var UserInInfo = data.CurrentUserInInfo;

                NavigationParameters Parameter = new NavigationParameters();
                if (UserInInfo.AgreeOrganizDateTime < infoData.InformationDateTime[0])
                {
                    if (UserInInfo.AgreeOrganizDateTime == new DateTime(2000, 1, 1))
                    {
                        infoData.FirstAgreeFlg = true;
                    }
                    else
                    {
                        infoData.FirstAgreeFlg = false;
                    }
                    infoData.AgreeFlg[0] = true;
                    Parameter.Add("AgreeInfoData", infoData);
                    Parameter.Add("NextPage", "RequestList");
                    await Nav.NavigateAsync("AgreeOrganizCheck", Parameter);
                }
                else
                {
                    Parameter.Add("MasterViwe", "MasterViwe");

                    await Nav.NavigateAsync("/Master/NavigationPage/Dummy");
                    await Nav.NavigateAsync("/Master/NavigationPage/RequestList");
                }

                isExec = false;
            }));

        private DelegateCommand _MenuTeam;
        public DelegateCommand MenuTeam =>
            _MenuTeam ?? (_MenuTeam = new DelegateCommand(async () =>
            {
                if (isExec)
                {
                    if (isOperatTime > DateTime.Now.AddSeconds(-3))
                    {
                        return;
                    }
                }
                isExec = true;
                isOperatTime = DateTime.Now;

                // The cached network flag is read without a fresh device check, then the same
                // terms check as MenuRequest routes the user to AgreeOrganizCheck or to TeamMenu.
                if (DeviceUtil.IsConnectingNetwork == false)
                {
                    await Dialog.DisplayAlertAsync("接続アラート", "インターネットに接続されていません。\r\nモバイル通信／Wi-FiをONにしてください。", string.Concat("OK"));
                    isExec = false;
                    return;
                }

                var infoData = await getAgreeOrganizRegistration();

                var data = new DataUtil(Config.DatabaseFilePath);

                var UserInInfo = data.CurrentUserInInfo;

                NavigationParameters Parameter = new NavigationParameters();
                if (UserInInfo.AgreeOrganizDateTime < infoData.InformationDateTime[0])
                {
                    if (UserInInfo.AgreeOrganizDateTime == new DateTime(2000, 1, 1))
                    {
                        infoData.FirstAgreeFlg = true;
                    }
                    else
                    {
                        infoData.FirstAgreeFlg = false;
                    }
                    infoData.AgreeFlg[0] = true;
                    Parameter.Add("AgreeInfoData", infoData);
                    Parameter.Add("NextPage", "TeamMenu");
                    await Nav.NavigateAsync("AgreeOrganizCheck", Parameter);
                }
                else
                {
                    Parameter.Add("MasterViwe", "MasterViwe");

                    await Nav.NavigateAsync("/Master/NavigationPage/Dummy");
                    await Nav.NavigateAsync("/Master/NavigationPage/TeamMenu");
                }

                isExec = false;
            }));

        private DelegateCommand _MenuSett;
        public DelegateCommand MenuSett =>
            _MenuSett ?? (_MenuSett = new DelegateCommand(async () =>
            {
                if (isExec)
                {
                    if (isOperatTime > DateTime.Now.AddSeconds(-3))
                    {
                        return;
                    }
                }
                isExec = true;
                isOperatTime = DateTime.Now;

                // Settings need only the network flag; no terms check or upload is done.
                if (DeviceUtil.IsConnectingNetwork == false)
                {
                    await Dialog.DisplayAlertAsync("接続アラート", "インターネットに接続されていません。\r\nモバイル通信／Wi-FiをONにしてください。", string.Concat("OK"));
                    isExec = false;
                    return;
                }

                NavigationParameters Parameters = new NavigationParameters();
                Parameters.Add("MasterViwe", "MasterViwe");

                await Nav.NavigateAsync("/Master/NavigationPage/Dummy");
                await Nav.NavigateAsync("/Master/NavigationPage/Sett");
                isExec = false;
            }));
        private DelegateCommand _MenuLink;
        public DelegateCommand MenuLink =>
            _MenuLink ?? (_MenuLink = new DelegateCommand(async () =>
            {
                // The loading dialog wraps the whole handler, including the tap guard, so it is
                // shown briefly even for a tap that is dropped.
                using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Black))
                {
                    if (isExec)
                    {
                        if (isOperatTime > DateTime.Now.AddSeconds(-3))
                        {
                            return;
                        }
                    }
                    isExec = true;
                    isOperatTime = DateTime.Now;

                    if (DeviceUtil.IsConnectingNetwork == false)
                    {
                        await Dialog.DisplayAlertAsync("接続アラート", "インターネットに接続されていません。\r\nモバイル通信／Wi-FiをONにしてください。", string.Concat("OK"));
                        isExec = false;
                        return;
                    }

                    AgreeInfoModel infoData;
                    try
                    {
                        // getAgreeInfoData rethrows any API error, so a failed load is handled
                        // here: the user gets a server alert and the handler stops without
                        // navigating.
                        infoData = await getAgreeInfoData();
                    }
                    catch
                    {
                        await Dialog.DisplayAlertAsync("接続アラート", "サーバーに接続できません。\r\n電波状態の良い場所でお試し下さい。", string.Concat("OK"));
                        isExec = false;
                        return;
                    }
                    NavigationParameters Parameters = new NavigationParameters();
                    // The link texts and URLs loaded above are handed to VariousLinks as
                    // AgreeInfoData.
                    Parameters.Add("AgreeInfoData", infoData);
                    await Nav.NavigateAsync("/Master/NavigationPage/Dummy");
                    await Nav.NavigateAsync("/Master/NavigationPage/VariousLinks", Parameters);

                    isExec = false;
                }
            }));

        private DelegateCommand _NotificationListView;
        public DelegateCommand NotificationListView =>
            _NotificationListView ?? (_NotificationListView = new DelegateCommand(async () =>
            {
                // This handler does not use the three-second guard; it only checks the network
                // flag. isExec is cleared on every exit path.
                if (DeviceUtil.IsConnectingNetwork == false)
                {
                    await Dialog.DisplayAlertAsync("接続アラート", "インターネットに接続されていません。\r\nモバイル通信／Wi-FiをONにしてください。", string.Concat("OK"));
                    isExec = false;
                    return;
                }
                try
                {
                    NavigationParameters Parameters = new NavigationParameters();
                    await Nav.NavigateAsync("/Master/NavigationPage/Dummy");
                    // The Parameters object is passed empty; the notification page gets no values
                    // from here.
                    await Nav.NavigateAsync("/Master/NavigationPage/NotifiWhithAdminList", Parameters);
                    isExec = false;
                }
                catch
                {
                    await Dialog.DisplayAlertAsync("接続アラート", "サーバーに接続できません。\r\n電波状態の良い場所でお試し下さい。", string.Concat("OK"));
                    isExec = false;
                }
            }));

        private DelegateCommand _MenuDebug;
        public DelegateCommand MenuDebug =>
            _MenuDebug ?? (_MenuDebug = new DelegateCommand(async () =>
            {
                // The debug page uses the same three-second guard but no network check.
                if (isExec)
                {
                    if (isOperatTime > DateTime.Now.AddSeconds(-3))
                    {
                        return;
                    }
                }
                isExec = true;
                isOperatTime = DateTime.Now;
                NavigationParameters Parameters = new NavigationParameters();
                Parameters.Add("MasterViwe", "MasterViwe");

                await Nav.NavigateAsync("/Master/NavigationPage/Dummy");
                await Nav.NavigateAsync("/Master/NavigationPage/DebugMenu");
                isExec = false;
            }));

        private DelegateCommand _MenuLogout;
        //「ログアウト/端末変更」メニューをタップした時に発生します。
        public DelegateCommand MenuLogout =>
            _MenuLogout ?? (_MenuLogout = new DelegateCommand(async () =>
            {
                // The network flag is checked before the tap guard, so an offline tap shows the
                // alert even while another action is running.
                if (DeviceUtil.IsConnectingNetwork == false)
                {
                    await Dialog.DisplayAlertAsync("接続アラート", "インターネットに接続されていません。\r\nモバイル通信／Wi-FiをONにしてください。", string.Concat("OK"));
                    isExec = false;
                    return;
                }
                int ErrFlg = 0;
                try
                {
                    // Stricter than the other handlers: any running action blocks logout, with no
                    // three-second expiry.
                    if (isExec) return;
                    isExec = true;
                    isOperatTime = DateTime.Now;
                    // "OK" continues to the confirmation. "CA" sends the user to Login with
                    // DeviceUsageCheck = "NG", as MenuOpen does. Any other result also continues.
                    switch (DeviceUtil.DeviceUsageCheck())
                    {
                        case "OK":
                            {
                                IsConnectingNetwork = true;
                            }
                            break;
                        case "CA":
                            {
                                isExec = false;
                                IsConnectingNetwork = false;

                                NavigationParameters ParametersNG = new NavigationParameters();

                                ParametersNG.Add("DeviceUsageCheck", "NG");
                                await Nav.NavigateAsync("/NavigationPage/Dummy");
                                await Nav.NavigateAsync("/NavigationPage/Login", ParametersNG);
                            }
                            return;
                        default:
                            break;
                    }
                }
                catch
                {
                    ErrFlg = 1;
                }

                // ErrFlg records that the device check threw, so the server alert is shown outside
                // the try block, after which the handler stops.
                if (ErrFlg == 1)
                {
                    await Dialog.DisplayAlertAsync("接続アラート", "サーバーに接続できません\r\n回線状態の良い場所で再度お試しください。", "OK");
                    isExec = false;
                    return;
                }

                // The user confirms with "OK" or cancels with "戻る". Cancelling skips straight to
                // clearing isExec.
                if (await Dialog.DisplayAlertAsync("ログアウト/端末変更", "アプリ内のデータをサーバーにバックアップします。", "OK", "戻る"))
                {
                    try
                    {
                        var data = new DataUtil(Config.DatabaseFilePath);

                        var account = data.CurrentLoggedInInfo;
                        // BKRet stays false unless the upload succeeds, and the logoff steps below
                        // only run when it is true, so a failed backup leaves the user logged in.
                        bool BKRet = false;
                        using (AcrDialog.Loading("バックアップ中...", null, null, true, MaskType.Black))
                        {
                            // logoutする前にデータをUploadしよう！
                            BKRet = await DataSyncUtil.SyncDataUpload(account.UserId, true);
                            if(!BKRet) await Dialog.DisplayAlertAsync("アラート", "データ同期が出来ませんでした。\r\nネット環境の良い所で再度申請してください。", "OK");
                        }
                        // The upload's loading dialog is closed before the logoff dialog opens, so
                        // the two are never shown at once.
                        if (BKRet)
                        {
                            using (AcrDialog.Loading("ログオフ中...", null, null, true, MaskType.Black))
                            {
                                // Device details come from the platform's IDeviceInfoDic service
                                // and are extended with the user's id, email and app version
                                // before being sent with the logoff call.
                                var deviceInfoDic = DependencyService.Get<IDeviceInfoDic>().GetDeviceInfo();
                                // Format "N" writes the Guid as 32 hex digits without hyphens.
                                deviceInfoDic["userID"] = account.UserId.ToString("N");
                                deviceInfoDic["email"] = account.Email;

                                deviceInfoDic["appVersion"] = DeviceUtil.GetAppVersion();
                                // The local logout is recorded before the server Logoff call, so
                                // if Logoff throws, the catch shows an alert after the local state
                                // has already changed.
                                data.LoggedOut(account.UserId);
                                await (new AccountApi(Config.WebApiBaseUrl, Config.ApiKey)).Logoff(deviceInfoDic);

                                await Nav.NavigateAsync("/NavigationPage/Dummy");
                                await Nav.NavigateAsync("/NavigationPage/Login");
                            }
                        }
                    }
                    catch
                    {
                        await Dialog.DisplayAlertAsync("送信アラート", "データ送信中にエラーが発生しました\r\n回線状態の良い場所で再度お試しください。", "OK");
                    }
                }
                isExec = false;
            }));
        #endregion
        #region お知らせ・申請関連
        /// <summary>
        /// Builds the data for the links page from the server's info list. Only items of type
        /// "Link" whose Version is Link01 to Link07 are used, each filling slot 0 to 6 in the same
        /// way. Other items are ignored. Any exception is passed on to the caller.
        /// </summary>
        private async Task<AgreeInfoModel> getAgreeInfoData()
        {
            try
            {
                AgreeInfoModel infoResult = new AgreeInfoModel();

                // One API call loads every info item. The list is sorted by InfoDateTime oldest
                // first, so when several items share a version, the newest one is written last and
                // is what remains.
                var list = await new AccountApi(Config.WebApiBaseUrl, Config.ApiKey).LoadInfoList();
                list.OrderBy(d => d.InfoDateTime).ToList().ForEach(item => 
                {
                    if (item.InfoType == "Link" && item.Version == "Link01")
                    {
                        // Null messages become empty strings before trimming, so the page never
                        // gets null text for a filled slot. URL is copied without a null check.
                        infoResult.LatestMessage[0] = (item.Message ?? "").Trim();
                        infoResult.LatestLinkMessage[0] = (item.LinkMessage ?? "").Trim();
                        infoResult.LatestURL[0] = item.URL;
                        infoResult.AgreeFlg[0] = item.InformationFlg;
                    }
                    else if (item.InfoType == "Link" && item.Version == "Link02")
                    {
                        infoResult.LatestMessage[1] = (item.Message ?? "").Trim();
                        infoResult.LatestLinkMessage[1] = (item.LinkMessage ?? "").Trim();
                        infoResult.LatestURL[1] = item.URL;
                        infoResult.AgreeFlg[1] = item.InformationFlg;
                    }
                    else if (item.InfoType == "Link" && item.Version == "Link03")
                    {
                        infoResult.LatestMessage[2] = (item.Message ?? "").Trim();
                        infoResult.LatestLinkMessage[2] = (item.LinkMessage ?? "").Trim();
                        infoResult.LatestURL[2] = item.URL;
                        infoResult.AgreeFlg[2] = item.InformationFlg;
                    }
                    else if (item.InfoType == "Link" && item.Version == "Link04")
                    {
                        infoResult.LatestMessage[3] = (item.Message ?? "").Trim();
                        infoResult.LatestLinkMessage[3] = (item.LinkMessage ?? "").Trim();
                        infoResult.LatestURL[3] = item.URL;
                        infoResult.AgreeFlg[3] = item.InformationFlg;
                    }
                    else if (item.InfoType == "Link" && item.Version == "Link05")
                    {
                        infoResult.LatestMessage[4] = (item.Message ?? "").Trim();
                        infoResult.LatestLinkMessage[4] = (item.LinkMessage ?? "").Trim();
                        infoResult.LatestURL[4] = item.URL;
                        infoResult.AgreeFlg[4] = item.InformationFlg;
                    }
                    else if (item.InfoType == "Link" && item.Version == "Link06")
                    {
                        infoResult.LatestMessage[5] = (item.Message ?? "").Trim();
                        infoResult.LatestLinkMessage[5] = (item.LinkMessage ?? "").Trim();
                        infoResult.LatestURL[5] = item.URL;
                        infoResult.AgreeFlg[5] = item.InformationFlg;
                    }
                    else if (item.InfoType == "Link" && item.Version == "Link07")
                    {
                        infoResult.LatestMessage[6] = (item.Message ?? "").Trim();
                        infoResult.LatestLinkMessage[6] = (item.LinkMessage ?? "").Trim();
                        infoResult.LatestURL[6] = item.URL;
                        infoResult.AgreeFlg[6] = item.InformationFlg;
                    }
                });

                // Slots with no matching item keep whatever AgreeInfoModel sets by default.
                return infoResult;
            }
            catch (Exception ex)
            {
                var e = ex.Message;
                // The message read into e is not used; the exception is thrown on to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Static, so the tap handlers and other code can call it without an instance. It collects
        /// the registration messages and the newest "Organization_of_Service" terms into slot 0. On
        /// any failure it returns a new, unfilled AgreeInfoModel instead of throwing.
        /// </summary>
        internal static async Task<AgreeInfoModel> getAgreeOrganizRegistration()
        {
            try
            {
                AgreeInfoModel infoResult = new AgreeInfoModel();
                // Items are processed oldest first. For the plain messages, the newest New_ and
                // Update_ items therefore win.
                var list = await new AccountApi(Config.WebApiBaseUrl, Config.ApiKey).LoadInfoList();
                list.OrderBy(d => d.InfoDateTime).ToList().ForEach(item =>
                {
                    // This test is separate from the chain below; a "New_OrganizRegistration" item
                    // matches neither branch there, so it only sets FirstMessage.
                    if(item.InfoType == "New_OrganizRegistration") infoResult.FirstMessage = item.Message;
                    if(item.InfoType == "Update_OrganizRegistration")
                    {
                        infoResult.UpdateMessage = item.Message;
                    }
                    else if (item.InfoType == "Organization_of_Service")
                    {
                        // Tracks the newest terms item of any kind. The strict < means that for
                        // two items with the same time, the first one seen is kept.
                        if (infoResult.LatestInfoDateTime[0] < item.InfoDateTime)
                        {
                            infoResult.LatestVersion[0] = item.Version;
                            infoResult.LatestMessage[0] = (item.Message ?? "").Trim();
                            infoResult.LatestLinkMessage[0] = (item.LinkMessage ?? "").Trim();
                            infoResult.LatestInfoDateTime[0] = item.InfoDateTime;
                            infoResult.LatestURL[0] = item.URL;
                        }
                        // Tracks only terms items with InformationFlg set. InformationDateTime[0]
                        // is what the tap handlers compare with the user's agreement time, so
                        // unflagged updates never force a new agreement.
                        if (infoResult.InformationDateTime[0] < item.InfoDateTime && item.InformationFlg)
                        {
                            infoResult.InformationVersion[0] = item.Version;
                            infoResult.InformationLinkMessage[0] = (item.LinkMessage ?? "").Trim();
                            infoResult.InformationDateTime[0] = item.InfoDateTime;
                            infoResult.AgreeFlg[0] = true;
                        }
                    }
                });

                return infoResult;
            }
            catch (Exception)
            {
                // The default model is returned silently; callers then compare against its
                // unfilled InformationDateTime[0].
                return new AgreeInfoModel();
            }


        }

        #endregion
        #region ロールチェック

        /// <summary>
        /// Set by the role checks when the highest role value is 8 or more; bound to the visibility
        /// of the leader menu and read by RequestList and checkHasNew2.
        /// </summary>
        private bool _ShowLeaderMenu;
        public bool ShowLeaderMenu
        {
            get => _ShowLeaderMenu;
            set
            {
                SetProperty(ref _ShowLeaderMenu, value);
            }
        }

        private bool _isAutonomy;
        public bool isAutonomy
        {
            get => _isAutonomy;
            set
            {
                SetProperty(ref _isAutonomy, value);
            }
        }
        private bool _isGuest;
        public bool isGuest
        {
            get => _isGuest;
            set
            {
                SetProperty(ref _isGuest, value);
            }
        }

        /// <summary>
        /// Set to true at the end of each role check and never reset here, so once true it stays
        /// true for this instance.
        /// </summary>
        private bool _isChecked;
        public bool isChecked
        {
            get => _isChecked;
            set
            {
                SetProperty(ref _isChecked, value);
            }
        }

        /// <summary>
        /// Set by MenuOpen and MenuLogout from the device check. Separate from
        /// DeviceUtil.IsConnectingNetwork, which the tap handlers read.
        /// </summary>
        private bool _IsConnectingNetwork;
        public bool IsConnectingNetwork
        {
            get => _IsConnectingNetwork;
            set
            {
                SetProperty(ref _IsConnectingNetwork, value);
            }
        }

        /// <summary>
        /// False while MenuOpen is working and true once it has finished or redirected.
        /// </summary>
        private bool _isLoaded;
        public bool isLoaded
        {
            get => _isLoaded;
            set
            {
                SetProperty(ref _isLoaded, value);
            }
        }

        /// <summary>
        /// Refreshes the user's role and sets the role flags. With both the device network flag and
        /// App.IsConnectingUrl true, it fetches the role from the server and stores it locally;
        /// otherwise it uses the role already stored. The server query uses the CurrentUserId
        /// field.
        /// </summary>
        private async Task checkUserInfo(Guid UserId)
        {
            var data = new DataUtil(Config.DatabaseFilePath);
            //自分の役割フラグ
            var UserInInfo = data.CurrentUserInInfo;

            if (DeviceUtil.IsConnectingNetwork)
            {
                if (App.IsConnectingUrl)
                {
                    // The server returns one entry per organization role; the loop below keeps the
                    // largest RoleFlg among them.
                    var UserData = await (new OrganizationApi(Config.WebApiBaseUrl, Config.ApiKey)).UserRoleFlg(CurrentUserId);
                    // Starting at 0 means an empty list gives role 0, which maps to the guest
                    // state below.
                    byte UserRole = 0;
                    UserData.ForEach(UserData =>
                    {
                        if (UserRole < UserData.RoleFlg) UserRole = UserData.RoleFlg;
                    });

                    // The highest role is written both to the user record and to the role record,
                    // each read, changed and written back through the DataUtil property setters.
                    UserInInfo.RoleFlg = UserRole;
                    data.CurrentUserInInfo = UserInInfo;

                    var Role = data.CurrentUserRoleInInfo;
                    Role.UserRole = UserRole;
                    data.CurrentUserRoleInInfo = Role;
                }
            }

            //自分の役割フラグで有効になるリーダーメニュー
            if (UserInInfo.RoleFlg >= 8)
            {
                // Worked example: entries with RoleFlg 2 and 8 give 8, which reaches this branch,
                // so the leader menu is shown. A highest value of 4 to 7 gives the autonomy state,
                // and anything below 4 gives the guest state.
                this.isGuest = false;
                this.isAutonomy = false;
                this.ShowLeaderMenu = true;
            }
            else if (UserInInfo.RoleFlg >= 4)
            {
                this.isGuest = false;
                this.isAutonomy = true;
                this.ShowLeaderMenu = false;
            }
            else
            {
                this.isGuest = true;
                this.isAutonomy = false;
                this.ShowLeaderMenu = false;
            }

            // Marks that the role state above is now final for this pass.
            this.isChecked = true;
        }

        /// <summary>
        /// Run from MenuOpen on each open; it repeats the role refresh of checkUserInfo step for
        /// step, so the role flags follow changes made on the server since the menu was built.
        /// </summary>
        private async Task checkHasNew1(Guid UserId)
        {
            var data = new DataUtil(Config.DatabaseFilePath);
            //自分の役割フラグ
            var UserInInfo = data.CurrentUserInInfo;

            // When offline, the stored RoleFlg from the last successful check decides the flags.
            if (DeviceUtil.IsConnectingNetwork)
            {
                if (App.IsConnectingUrl)
                {
                    var UserData = await (new OrganizationApi(Config.WebApiBaseUrl, Config.ApiKey)).UserRoleFlg(CurrentUserId);
                    byte UserRole = 0;
                    UserData.ForEach(UserData =>
                    {
                        if (UserRole < UserData.RoleFlg) UserRole = UserData.RoleFlg;
                    });

                    UserInInfo.RoleFlg = UserRole;
                    data.CurrentUserInInfo = UserInInfo;

                    var Role = data.CurrentUserRoleInInfo;
                    Role.UserRole = UserRole;
                    data.CurrentUserRoleInInfo = Role;
                }
            }

            //自分の役割フラグで有効になるリーダーメニュー
            if (UserInInfo.RoleFlg >= 8)
            {
                // The same thresholds as checkUserInfo: 8 or more for leader, 4 to 7 for autonomy,
                // lower for guest.
                this.isGuest = false;
                this.isAutonomy = false;
                this.ShowLeaderMenu = true;
            }
            else if (UserInInfo.RoleFlg >= 4)
            {
                this.isGuest = false;
                this.isAutonomy = true;
                this.ShowLeaderMenu = false;
            }
            else
            {
                this.isGuest = true;
                this.isAutonomy = false;
                this.ShowLeaderMenu = false;
            }

            this.isChecked = true;
        }

        /// <summary>
        /// Sets the new-item marks from the server when both connection flags are true. The marks
        /// are only ever set to true here; they start false in the constructor and nothing in this
        /// class clears them.
        /// </summary>
        private async Task checkHasNew2(Guid UserId)
        {
            var data = new DataUtil(Config.DatabaseFilePath);
            //新着マーク
            if (DeviceUtil.IsConnectingNetwork)
            {
                if (App.IsConnectingUrl)
                {
                    //新着情報
                    OrganizationApi teamapi = new OrganizationApi(Config.WebApiBaseUrl, Config.ApiKey);
                    try
                    {
                        OrganizationNotificationApi organizationNotificationApi = new OrganizationNotificationApi(Config.WebApiBaseUrl, Config.ApiKey);
                        // HasNewInfo reflects whether the notification API reports anything new
                        // for this user.
                        var HasNewWhithAdminValue = await organizationNotificationApi.HasNewWhithAdmin(UserId);
                        HasNewInfo = HasNewWhithAdminValue;

                        RequestApi requestApi = new RequestApi(Config.WebApiBaseUrl, Config.ApiKey);
                        // The user's request routes give the organizations to check; with no
                        // routes, neither the leader mark nor the member mark is checked.
                        var requestList = await requestApi.GetRequestRoutes(UserId);
                        if (requestList.Any())
                        {
                            // ShowLeaderMenu is read as the role checks have left it at this
                            // point. Leader marks are only looked up for users shown the leader
                            // menu.
                            if (this.ShowLeaderMenu == true)
                            {
                                foreach (var item in requestList)
                                {
                                    // One call per route. The loop stops at the first organization
                                    // that reports something new, so later routes are not queried.
                                    var HasNewLeaderVal = await requestApi.HasNewForLeader(UserId, item.ResponsibleOrganization);
                                    if (HasNewLeaderVal)
                                    {
                                        HasNewLeader = true;
                                        break;
                                    }
                                }
                            }
                            // Member marks are checked for every user with routes, leader or not,
                            // stopping at the first organization with something new.
                            foreach (var item in requestList)
                            {
                                var HasNewMemberVal = await requestApi.HasNewForMember(UserId, item.ResponsibleOrganization);
                                if (HasNewMemberVal)
                                {
                                    HasNewMember = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch (HttpRequestException ex)
                    {
                        // Only HTTP request failures are caught and written to the trace; the
                        // marks keep the values they had before the failing call.
                        Trace.TraceError(ex.Message);
                    }
                }
            }
        }
        #endregion

    }
}
