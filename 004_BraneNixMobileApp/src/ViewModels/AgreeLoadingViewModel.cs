/*
 * Decides, each time the app reaches this loading page, whether the user must first see the
 * agreement screen. OnNavigatedTo checks connectivity and fetches the published documents through
 * getAgreeInfoData. It then compares the stored agreement time with the newest flagged
 * terms-of-service and privacy-policy times to choose between AgreeCheck, Login and the diary
 * list. getAgreeInfoData folds the server list into an AgreeInfoModel whose index 0 holds the
 * terms of service and index 1 the privacy policy. When the fetch fails the page raises its
 * failure flags, and OKTap waits two seconds and navigates back here to run the whole check again.
 */
using Acr.UserDialogs;
using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.MobileApp.Control;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraneNix.MobileApp.ViewModels
{
    public class AgreeLoadingViewModel : ViewModelBase, IInitialize
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;

        public AgreeLoadingViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog)
            : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;

            //デバイスの情報を表示
            AppTitle = "BRANENIX for " + DeviceUtil.GetPlatform() + " Ver-" + DeviceUtil.GetAppVersion();
        }

        #region "初期処理"
        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// ページ表示後処理
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            //利用規約を同意しているかどうかのflag
            var AgreeInfoFlg = false;
            // The stored user record is read once before branching; its AgreeDateTime drives every
            // decision below.
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var UserInInfo = dataUtil.CurrentUserInInfo;
            
            //遷移先情報
            var Parameters = new NavigationParameters();
            // This empty model is replaced by the fetched one on the online path; offline it is
            // never used.
            var AgreeInfoData = new AgreeInfoModel();

            base.OnNavigatedTo(parameters);

            //ネットワーク接続状況確認
            DeviceUtil.CheckConnectingNetwork();
            try
            {
                //オフラインの場合
                if (DeviceUtil.IsConnectingNetwork == false || App.IsConnectingUrl == false)
                {
                    // Offline, the agreement check is skipped and the diary list opens directly.
                    // AgreeInfoFlg stays false on this path, so UnConnectFlg and ButtonFlg are
                    // still set after navigating.
                    await Nav.NavigateAsync("/Master/NavigationPage/DiaryList",Parameters);
                }
                else
                {
                    // Any exception from the fetch jumps to the catch below, leaving AgreeInfoFlg
                    // false.
                    AgreeInfoData = await getAgreeInfoData();

                    //初めての起動の場合
                    if (UserInInfo.AgreeDateTime == new DateTime(2000, 1, 1))
                    {
                        // A stored time equal to the fixed initial value compared above counts as
                        // never having agreed, so both documents are marked for agreement
                        // regardless of their dates, and AgreeCheck will show the link captions.
                        AgreeInfoData.FirstAgreeFlg = true;

                        //AgreeFlgを追加
                        AgreeInfoData.AgreeFlg[0] = true;
                        AgreeInfoData.AgreeFlg[1] = true;

                        //フラグ更新
                        AgreeInfoFlg = true;

                        Parameters.Add("AgreeInfoData", AgreeInfoData);

                        await Nav.NavigateAsync("/NavigationPage/AgreeCheck", Parameters);
                    }
                    //情報の有無を判定
                    else if (UserInInfo.AgreeDateTime < AgreeInfoData.InformationDateTime[0] ||
                        UserInInfo.AgreeDateTime < AgreeInfoData.InformationDateTime[1])
                    {
                        // Both flags are recomputed against the stored time, overriding what
                        // getAgreeInfoData set. For example, if the stored time is later than
                        // InformationDateTime[0] but earlier than InformationDateTime[1], only
                        // AgreeFlg[1] ends up true.
                        AgreeInfoData.FirstAgreeFlg = false;

                        //AgreeFlgを追加
                        AgreeInfoData.AgreeFlg[0] = false;
                        AgreeInfoData.AgreeFlg[1] = false;

                        if (UserInInfo.AgreeDateTime < AgreeInfoData.InformationDateTime[0])
                        {
                            AgreeInfoData.AgreeFlg[0] = true;
                        }
                        if (UserInInfo.AgreeDateTime < AgreeInfoData.InformationDateTime[1])
                        {
                            AgreeInfoData.AgreeFlg[1] = true;
                        }

                        Parameters.Add("AgreeInfoData", AgreeInfoData);

                        //AgreeCheckViewModelへ移動
                        await Nav.NavigateAsync("/NavigationPage/AgreeCheck", Parameters);
                    }
                    else if (dataUtil.CurrentLoggedInInfo == null || App.IsCreateDB == true)
                    {
                        // Reached only when nothing newer needs agreement; a newly created
                        // database also sends the user to Login even when a logged-in record
                        // exists.
                        Parameters.Add("AgreeDateTime", UserInInfo.AgreeDateTime);

                        //ログイン情報がない場合はLoginページへ移動するように
                        await Nav.NavigateAsync("/NavigationPage/Login");
                    }
                    else
                    {
                        // Same device usage routing as in AgreeCheckViewModel.AgreeExec: "CA"
                        // leads to Login with DeviceUsageCheck=NG, anything else to the diary
                        // list.
                        var Flg = DeviceUtil.DeviceUsageCheck();
                        if (Flg == "CA")
                        {
                            Parameters.Add("async", "async");
                            Parameters.Add("DeviceUsageCheck", "NG");
                            await Nav.NavigateAsync("/NavigationPage/Login", Parameters);
                        }
                        else
                        {
                            await Nav.NavigateAsync("/Master/NavigationPage/DiaryList",Parameters);
                        }
                    }
                    //フラグ更新
                    AgreeInfoFlg = true;
                }
            }
            catch (Exception EX)
            {
                // The exception is not rethrown; the failure shows only through the flags set
                // below.
                var Message = EX.Message;
            }
            // UnConnectFlg and ButtonFlg, which show the connection-failure state and its buttons,
            // are raised whenever no navigation completed. Otherwise the page just stops loading.
            if (AgreeInfoFlg == false)
            {
                UnConnectFlg = true;
                ButtonFlg = true;
            }
            // Loading ends on every path, including after a failed fetch.
            LodingFlg = false;
        }
        #endregion
        #region "外部公開"
        /// <summary>
        /// OKボタン
        /// </summary>
        public DelegateCommand OKTap
        {
            get => _OKTap ?? (_OKTap = new DelegateCommand(async () =>
            {
                await AgreeExec();
            }));
        }
        public async Task AgreeExec()
        {
            // Turns the loading state back on before the retry so the failure view gives way
            // during the wait.
            LodingFlg = true;

            //２秒待つ
            await Task.Delay(2000);

            // Navigating to this same page runs OnNavigatedTo again and with it the full check.
            await Nav.NavigateAsync("/NavigationPage/AgreeLoading");
        }
        /// <summary>
        /// NGボタン
        /// </summary>
        public DelegateCommand NGTap
        {
            get => _NGTap ?? (_NGTap = new DelegateCommand(() =>
            {
                async Task Action()
                {

                    //利用できませんダイアログ
                    var EndDialog = new EndDialog();
                    await EndDialog.Show();
                }

                // The command returns at once; the end dialog is shown from a thread-pool task
                // that is not awaited.
                Task.Run(Action);

            }));
        }
        /// <summary>
        /// 利用規約及び個人情報保護方針を取得
        /// </summary>
        private async Task<AgreeInfoModel> getAgreeInfoData()
        {
            try
            {
                //利用規約及び個人情報保護方針を取得
                var Result = new AgreeInfoModel();
                // One call returns every information item; the model is then built in memory.
                var InfoList = await new AccountApi(Config.WebApiBaseUrl, Config.ApiKey).LoadInfoList();
                // Items are visited oldest first. The date comparisons keep the newest value in
                // any order, and for the message types the last item visited, the newest, wins.
                InfoList.OrderBy(d => d.InfoDateTime).ToList().ForEach(item =>
                {
                    // No date check is made for the two registration types, so the message of the
                    // newest item of each type is kept.
                    if (item.InfoType == "New_Registration")
                    {
                        Result.FirstMessage = item.Message;
                    }
                    else if (item.InfoType == "Update_Registration")
                    {
                        Result.UpdateMessage = item.Message;
                    }
                    else if (item.InfoType == "Terms_of_Service")
                    {
                        // The Latest slots track the newest terms-of-service item whatever its
                        // InformationFlg. Message and link text are trimmed, and null becomes an
                        // empty string.
                        if (Result.LatestInfoDateTime[0] < item.InfoDateTime)
                        {
                            Result.LatestVersion[0] = item.Version;
                            Result.LatestMessage[0] = (item.Message != null) ? item.Message.Trim() : "";
                            Result.LatestLinkMessage[0] = (item.LinkMessage != null) ? item.LinkMessage.Trim() : "";
                            Result.LatestInfoDateTime[0] = item.InfoDateTime;
                            Result.LatestURL[0] = item.URL;
                        }
                        // The Information slots track only items with InformationFlg set, so a
                        // newer unflagged item moves Latest but not Information. These are the
                        // times OnNavigatedTo compares with the stored agreement.
                        if (Result.InformationDateTime[0] < item.InfoDateTime && item.InformationFlg)
                        {
                            Result.InformationVersion[0] = item.Version;
                            Result.InformationLinkMessage[0] = (item.LinkMessage != null) ? item.LinkMessage.Trim() : "";
                            Result.InformationDateTime[0] = item.InfoDateTime;
                            Result.AgreeFlg[0] = true;
                        }
                    }
                    else if (item.InfoType == "Privacy_Policy")
                    {
                        // Same handling as the terms of service, using slot 1 for the privacy
                        // policy.
                        if (Result.LatestInfoDateTime[1] < item.InfoDateTime)
                        {
                            Result.LatestVersion[1] = item.Version;
                            Result.LatestMessage[1] = (item.Message != null) ? item.Message.Trim() : "";
                            Result.LatestLinkMessage[1] = (item.LinkMessage != null) ? item.LinkMessage.Trim() : "";
                            Result.LatestInfoDateTime[1] = item.InfoDateTime;
                            Result.LatestURL[1] = item.URL;
                        }
                        if (Result.InformationDateTime[1] < item.InfoDateTime && item.InformationFlg)
                        {
                            Result.InformationVersion[1] = item.Version;
                            Result.InformationLinkMessage[1] = (item.LinkMessage != null) ? item.LinkMessage.Trim() : "";
                            Result.InformationDateTime[1] = item.InfoDateTime;
                            Result.AgreeFlg[1] = true;
                        }
                    }
                });
                // Items with any other InfoType are ignored.
                return Result;
            }
            catch(Exception EX)
            {
                // The exception is passed on to OnNavigatedTo, whose catch leaves the failure
                // flags to be raised.
                var Message = EX.Message;
                throw(EX);
            }
        }
        /// <summary>
        /// フォントサイズ
        /// </summary>
        public FontSizeModel FontSize
        {
            get => new FontSizeModel(DeviceUtil.GetPlatform());
        }
        #endregion
        #region プロパティ
        private DelegateCommand _OKTap;
        private DelegateCommand _NGTap;
        /// <summary>
        /// 初期表示データ
        /// </summary>
        private AgreeInfoModel _AgreeInfoData;
        public AgreeInfoModel AgreeInfoData { get => _AgreeInfoData; set => SetProperty(ref _AgreeInfoData, value); }
        /// <summary>
        /// サーバー接続失敗フラグ
        /// </summary>
        private bool _UnConnectFlg;
        /// <summary>
        /// Raised together with ButtonFlg whenever OnNavigatedTo ends with AgreeInfoFlg false.
        /// </summary>
        public bool UnConnectFlg { get => _UnConnectFlg; set => SetProperty(ref _UnConnectFlg, value); }
        /// <summary>
        /// サーバーエラーフラグ
        /// </summary>
        private bool _ServerErrFlg;
        public bool ServerErrFlg { get => _ServerErrFlg; set => SetProperty(ref _ServerErrFlg, value); }
        /// <summary>
        /// ボタンフラグ
        /// </summary>
        private bool _ButtonFlg;
        public bool ButtonFlg { get => _ButtonFlg; set => SetProperty(ref _ButtonFlg, value); }
        /// <summary>
        /// ローディング
        /// </summary>
        private bool _LodingFlg = true;
        /// <summary>
        /// Starts true so the page shows loading until OnNavigatedTo finishes.
        /// </summary>
        public bool LodingFlg { get => _LodingFlg; set => SetProperty(ref _LodingFlg, value); }
        /// <summary>
        /// APPのタイトル表示
        /// </summary>
        private string _AppTitle;
        public string AppTitle { get => _AppTitle; set => SetProperty(ref _AppTitle, value); }
        #endregion
    }
}
