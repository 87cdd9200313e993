/*
 * Shows the terms-of-service and privacy-policy agreement screen and records the user's agreement.
 * Navigation hands in an AgreeInfoModel, which OnNavigatedTo stores; on a first agreement it also
 * builds the two link captions from it. LinkUrl1 and LinkUrl2 open the matching URLs from the same
 * model. Accepting writes the later of the two latest document times into the stored user record.
 * It then routes to Login or the diary list depending on first agreement, login state and a device
 * usage check.
 */
using Acr.UserDialogs;
using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.MobileApp.Control;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BraneNix.MobileApp.ViewModels
{
    public class AgreeCheckViewModel : ViewModelBase, IInitialize
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;

        public AgreeCheckViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog)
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
            // Prism calls Initialize before OnNavigatedTo, so the loading state is already on
            // while the parameters are read.
            LodingFlg = true;
        }

        /// <summary>
        /// ページ表示後処理
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            //ダイアログで表示するメッセージの設定
            if (parameters.ContainsKey("AgreeInfoData"))
            {
                // Without this key AgreeInfoData stays null, and the link and OK commands that
                // read it would then fail.
                AgreeInfoData = (AgreeInfoModel)parameters["AgreeInfoData"];
                var Message = new List<string>();
                // Captions are filled only for a first agreement; on an update LinkMessage becomes
                // an empty list, so no link text is shown. Null entries become empty strings.
                if (AgreeInfoData.FirstAgreeFlg == true)
                {
                    Message.Add(AgreeInfoData.LatestLinkMessage[0]??"");
                    Message.Add(AgreeInfoData.LatestLinkMessage[1]??"");
                }
                LinkMessage = Message;
            }

            LodingFlg = false;
        }
        #endregion
        #region "外部公開"
        /// <summary>
        /// URLオープン1
        /// </summary>
        public DelegateCommand LinkUrl1
        {
            get => _LinkUrl1 ?? (_LinkUrl1 = new DelegateCommand(() =>
            {
                // Index 0 is the terms-of-service slot filled by the loading screen; new Uri
                // throws if that URL is null or not a valid absolute URI.
                var uri = new Uri(AgreeInfoData.LatestURL[0]);
                DependencyService.Get<WebBrowserService.IWebBrowserService>().Open(uri);

            }));
        }
        /// <summary>
        /// URLオープン2
        /// </summary>
        public DelegateCommand LinkUrl2
        {
            get => _LinkUrl2 ?? (_LinkUrl2 = new DelegateCommand(() =>
            {
                var uri = new Uri(AgreeInfoData.LatestURL[1]);
                DependencyService.Get<WebBrowserService.IWebBrowserService>().Open(uri);

            }));
        }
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
            // Disposing the loading dialog at the end of the using block hides it only after the
            // navigation below has been awaited.
            using (var Dialog = AcrDialog.Loading(
                "データ読込中...", null, null, true, MaskType.Gradient))
            {
                LodingFlg = true;

                //最新の情報日時を2章程を「利用規約に同意」のユーザー設定項目に書込
                var DataUtil = new DataUtil(Config.DatabaseFilePath);
                // Takes the later of the two documents' latest times. If the terms last changed at
                // T1 and the policy at a later T2, T2 is stored. Each InformationDateTime is no
                // later than its LatestInfoDateTime, so the next loading check finds nothing newer
                // until a later flagged item arrives.
                var LatestDateTime = AgreeInfoData.LatestInfoDateTime.Max();
                var UserInInfo = DataUtil.CurrentUserInInfo;
                UserInInfo.AgreeDateTime = LatestDateTime;
                DataUtil.CurrentUserInInfo = UserInInfo;

                //遷移先情報
                var Parameters = new NavigationParameters();
                Parameters.Add("AgreeDateTime", LatestDateTime);

                //利用規約が初回の場合は、Loginへ遷移。ログインをしていない場合はLoginへ遷移。
                if (AgreeInfoData.FirstAgreeFlg == true)
                {
                    //初回登録後は、ログインへ遷移
                    Parameters.Add("async", "async");
                    await Nav.NavigateAsync("/NavigationPage/Login", Parameters);
                }
                else if (DataUtil.CurrentLoggedInInfo == null)
                {
                    Parameters.Add("async", "async");
                    await Nav.NavigateAsync("/NavigationPage/Login", Parameters);
                }
                else
                {
                    // A logged-in user still goes to Login, marked with DeviceUsageCheck=NG, when
                    // the device usage check returns "CA"; any other result opens the diary list
                    // under the master page.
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
            }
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
        /// フォントサイズ
        /// </summary>
        public FontSizeModel FontSize
        {
            // A new FontSizeModel is built on every read.
            get => new FontSizeModel(DeviceUtil.GetPlatform());
        }
        #endregion
        #region プロパティ
        private DelegateCommand _LinkUrl1;
        private DelegateCommand _LinkUrl2;
        private DelegateCommand _OKTap;
        private DelegateCommand _NGTap;
        /// <summary>
        /// リンク表示用メッセージ
        /// </summary>

        private List<string> _LinkMessage;
        /// <summary>
        /// SetProperty raises change notification only when a different list instance is assigned,
        /// which is why OnNavigatedTo assigns a new list rather than editing this one.
        /// </summary>
        public List<string> LinkMessage { get => _LinkMessage; set => SetProperty(ref _LinkMessage, value); }
        /// <summary>
        /// ローディング
        /// </summary>
        private bool _LodingFlg = true;
        public bool LodingFlg { get => _LodingFlg; set => SetProperty(ref _LodingFlg, value); }
        /// <summary>
        /// 初期表示データ
        /// </summary>
        private AgreeInfoModel _AgreeInfoData;
        public AgreeInfoModel AgreeInfoData { get => _AgreeInfoData; set => SetProperty(ref _AgreeInfoData, value); }
        /// <summary>
        /// APPのタイトル表示
        /// </summary>
        private string _AppTitle;
        public string AppTitle { get => _AppTitle; set => SetProperty(ref _AppTitle, value); }
        #endregion
    }
}
