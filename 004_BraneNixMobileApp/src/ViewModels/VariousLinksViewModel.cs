/*
 * Opens the links carried by the agreement data that navigation passes to this page. The data
 * arrives as the "AgreeInfoData" parameter in OnNavigatedTo and is stored in AgreeInfoData. Seven
 * lazily created commands each read one LatestURL entry from that property when they run. Six of
 * them wrap the entry in a Uri and hand it to the IWebBrowserService implementation resolved
 * through DependencyService. The sixth command appends a LatestMessage entry and passes the plain
 * string to DeviceUtil.OpenUrl. Every command therefore needs navigation to have supplied the
 * agreement data first.
 */
using Acr.UserDialogs;
using BraneNix.Lib.Client.Model;
using Prism.Navigation;
using Prism.Services;
using Prism.Commands;
using System;
using WebBrowserService;
using Xamarin.Forms;

namespace BraneNix.MobileApp.ViewModels
{
    public class VariousLinksViewModel : ViewModelBase
    {
        /// <summary>
        /// Nav holds the same navigation service instance that the constructor also hands to the
        /// base class.
        /// </summary>
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;

        /// <summary>
        /// リンク先URI1
        /// </summary>
        private DelegateCommand _LinkUrl1;
        /// <summary>
        /// リンク先URI1
        /// </summary>
        public DelegateCommand LinkUrl1 =>
            _LinkUrl1 ?? (_LinkUrl1 = new DelegateCommand(async () =>
            {
                // Reads index 0 at execution time, not at creation, so replacing AgreeInfoData
                // later changes the target. new Uri throws UriFormatException on a relative or
                // malformed string.
                Uri uri = new Uri(AgreeInfoData.LatestURL[0]);
                // The browser service is looked up on every execution, so the platform
                // registration must exist by the time the command runs.
                DependencyService.Get<IWebBrowserService>().Open(uri);
            }));

        /// <summary>
        /// リンク先URI2
        /// </summary>
        private DelegateCommand _LinkUrl2;
        /// <summary>
        /// リンク先URI2
        /// </summary>
        public DelegateCommand LinkUrl2 =>
            _LinkUrl2 ?? (_LinkUrl2 = new DelegateCommand(async () =>
            {
                // Same pattern as the first link, using index 1 of LatestURL.
                Uri uri = new Uri(AgreeInfoData.LatestURL[1]);
                DependencyService.Get<IWebBrowserService>().Open(uri);
            }));

        /// <summary>
        /// リンク先URI3
        /// </summary>
        private DelegateCommand _LinkUrl3;
        /// <summary>
        /// リンク先URI3
        /// </summary>
        public DelegateCommand LinkUrl3 =>
            _LinkUrl3 ?? (_LinkUrl3 = new DelegateCommand(async () =>
            {
                // Uses index 2, so LatestURL needs at least three entries for this command.
                Uri uri = new Uri(AgreeInfoData.LatestURL[2]);
                DependencyService.Get<IWebBrowserService>().Open(uri);
            }));

        /// <summary>
        /// リンク先URI4
        /// </summary>
        private DelegateCommand _LinkUrl4;
        /// <summary>
        /// リンク先URI4
        /// </summary>
        public DelegateCommand LinkUrl4 =>
            _LinkUrl4 ?? (_LinkUrl4 = new DelegateCommand(async () =>
            {
                // Uses index 3; an index past the end of LatestURL throws when the command runs.
                Uri uri = new Uri(AgreeInfoData.LatestURL[3]);
                DependencyService.Get<IWebBrowserService>().Open(uri);
            }));

        /// <summary>
        /// リンク先URI5
        /// </summary>
        private DelegateCommand _LinkUrl5;
        /// <summary>
        /// リンク先URI5
        /// </summary>
        public DelegateCommand LinkUrl5 =>
            _LinkUrl5 ?? (_LinkUrl5 = new DelegateCommand(async () =>
            {
                // Uses index 4 of LatestURL.
                Uri uri = new Uri(AgreeInfoData.LatestURL[4]);
                DependencyService.Get<IWebBrowserService>().Open(uri);

            }));

        /// <summary>
        /// リンク先URI6
        /// </summary>
        private DelegateCommand _LinkUrl6;
        /// <summary>
        /// リンク先URI6
        /// </summary>
        public DelegateCommand LinkUrl6 =>
            _LinkUrl6 ?? (_LinkUrl6 = new DelegateCommand(async () =>
            {
                // No Uri is built here, and the message is appended with no separator. For
                // example, a URL entry "a" and a message "b" give "ab". Both LatestURL and
                // LatestMessage need at least six entries.
                DeviceUtil.OpenUrl(AgreeInfoData.LatestURL[5] + AgreeInfoData.LatestMessage[5]);
            }));


        /// <summary>
        /// リンク先URI7
        /// </summary>
        private DelegateCommand _LinkUrl7;
        /// <summary>
        /// リンク先URI7
        /// </summary>
        public DelegateCommand LinkUrl7 =>
            _LinkUrl7 ?? (_LinkUrl7 = new DelegateCommand(async () =>
            {
                // Uses index 6, the highest index read, so this command needs at least seven
                // entries in LatestURL.
                Uri uri = new Uri(AgreeInfoData.LatestURL[6]);
                DependencyService.Get<IWebBrowserService>().Open(uri);
            }));


        /// <summary>
        /// フォントサイズ
        /// </summary>
        public FontSizeModel FontSize
        {
            get
            {
                // Each read builds a new FontSizeModel from the platform value.
                return new FontSizeModel(DeviceUtil.GetPlatform());
            }
        }

        /// <summary>
        /// 規約データ
        /// </summary>
        private AgreeInfoModel _AgreeInfoData;
        /// <summary>
        /// 規約データ
        /// </summary>
        public AgreeInfoModel AgreeInfoData
        {
            get { return _AgreeInfoData; }
            // SetProperty raises PropertyChanged only when the new value differs, so rebinding the
            // link targets happens on a real change.
            set { SetProperty(ref _AgreeInfoData, value); }
        }

        private string _AppTitle;
        public string AppTitle
        {
            get { return _AppTitle; }
            set { SetProperty(ref _AppTitle, value); }
        }

        public VariousLinksViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            // Built once, in the constructor. For example, if GetPlatform returned "iOS" and
            // GetAppVersion "2.1", the title reads "BRANENIX for iOS Ver-2.1".
            AppTitle = "BRANENIX for " + DeviceUtil.GetPlatform() + " Ver-" + DeviceUtil.GetAppVersion();
        }

        /// <summary>
        /// 画面遷移時の処理
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Without the key, AgreeInfoData keeps its previous value, which is null on a first
            // visit. The cast throws InvalidCastException if another type was passed under this
            // key.
            if (parameters.ContainsKey("AgreeInfoData"))
            {
                AgreeInfoData = (AgreeInfoModel)parameters["AgreeInfoData"];
            }
        }

    }
}
