/*
 * Runs the agreement check screen, which the previous page opens with an AgreeInfoModel and a
 * target page name; OnNavigatedTo reads both and then clears the loading flag. Agreeing sets the
 * current user's AgreeOrganizDateTime to the newest info date and sends it to the server. It
 * stores that date locally only if the call succeeds, then navigates by NextPage. Declining
 * reloads the link list into a seven-slot AgreeInfoModel and shows a notice before handing the
 * model to VariousLinks, or just goes back when NextPage is none of the three known pages.
 */
using Acr.UserDialogs;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.MobileApp.Control;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WebBrowserService;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BraneNix.MobileApp.ViewModels
{
    public class AgreeOrganizCheckViewModel : ViewModelBase, IInitialize
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;

        /// <summary>
        /// リンクURLを開くコマンド
        /// </summary>
        private DelegateCommand _LinkUrl1;
        /// <summary>
        /// Opens slot 0 of AgreeInfoData.LatestURL in the platform browser service, so it needs
        /// OnNavigatedTo to have set AgreeInfoData; the Uri constructor throws when that slot is
        /// null or not an absolute URI.
        /// </summary>
        public DelegateCommand LinkUrl1 => _LinkUrl1 ?? (_LinkUrl1 = new DelegateCommand(() =>
        {
						// web サイトを開く
						Uri uri = new Uri(AgreeInfoData.LatestURL[0]);
						DependencyService.Get<IWebBrowserService>().Open(uri);
        }));

        /// <summary>
        /// OKボタン押下時イベント
        /// </summary>
        private DelegateCommand _OKTap;
        public DelegateCommand OKTap
        => _OKTap ?? (_OKTap = new DelegateCommand(async () =>
        {
		        await AgreeExec();
        }));

		/// <summary>
        /// 同意ボタン押下時
        /// </summary>
        public async Task AgreeExec()
		{
            // Shows the loading state while the server update and navigation run.
            LodingFlg = true;
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
			// Takes the latest of the received info dates as the agreement timestamp; for example,
			// day 1 and day 3 give day 3. This runs outside the try, so an exception here, such as
			// Max on an empty sequence, reaches the caller.
			DateTime InfoDateTimeWork = AgreeInfoData.LatestInfoDateTime.Max();

			try
			{
				// The local record is written back only after PolicyAgreeUpdate returns. If the
				// call throws, the empty catch skips that write, navigation still follows, and the
				// stored agreement date stays as it was.
				var UserInInfo = dataUtil.CurrentUserInInfo;
				UserInInfo.AgreeOrganizDateTime = InfoDateTimeWork;
				await new AccountApi(Config.WebApiBaseUrl, Config.ApiKey).PolicyAgreeUpdate(UserInInfo);
				dataUtil.CurrentUserInInfo = UserInInfo;
			}
			catch
			{
			}
			// The three known names open their pages under the master navigation stack. Any other
			// value, including null when no NextPage parameter arrived, opens the
			// SettAutonomyRegist settings page.
			if (NextPage == "RequestMenu")
			{
				await Nav.NavigateAsync("/Master/NavigationPage/RequestMenu");
			}
			else if (NextPage == "RequestList")
			{
				await Nav.NavigateAsync("/Master/NavigationPage/RequestList");
			}
			else if (NextPage == "TeamMenu")
			{
				await Nav.NavigateAsync("/Master/NavigationPage/TeamMenu");
			}
			else
			{
				await Nav.NavigateAsync("/Master/NavigationPage/Sett/SettAutonomyRegist");
			}
		}

		/// <summary>
        /// NGボタン押下時イベント
        /// </summary>
        private DelegateCommand _NGTap;
        public DelegateCommand NGTap
        => _NGTap ?? (_NGTap = new DelegateCommand(async () =>
        {
            // The loading mask stays up until the using block ends, which is after the notice and
            // navigation awaits below have finished.
            using (var dialog = AcrDialog.Loading("処理中...", null, null, true, MaskType.Black))
            {
                try
                {
					// A failed fetch is swallowed, so AgreeLinkInfoData keeps its previous value
					// (null before any successful fetch), and that value is what gets passed to
					// VariousLinks.
					AgreeLinkInfoData = await getAgreeLinkInfoData();
                }
                catch
                { }

				NavigationParameters Parameters = new NavigationParameters();
				Parameters.Add("AgreeInfoData", AgreeLinkInfoData);

				var strTitle = "捕獲申請機能のご利用について";
                // Message and color lists are built to the same length, one color entry per
                // message line, with empty strings for the unused second and third lines.
                var strMessage = new List<string>();
                var strMessageColor = new List<string>();
                strMessage.Add("捕獲申請機能のご利用を終了するには、自治体登録を解除する必要があります。解除の方法についてはFAQをご参照ください。");
                strMessage.Add("");
                strMessage.Add("");
                strMessageColor.Add("");
                strMessageColor.Add("");
                strMessageColor.Add("");

                // The three known next pages all show the same notice and then open VariousLinks
                // with the link data; any other NextPage skips the notice and returns to the
                // previous page.
                if (NextPage== "RequestMenu")
                {
                    CommonDialog dialogX = new CommonDialog(strTitle, strMessage, strMessageColor, "了解", "");
                    await dialogX.Show();
                    await Nav.NavigateAsync("/Master/NavigationPage/VariousLinks", Parameters);
                }
                else if (NextPage == "RequestList")
                {
                    CommonDialog dialogX = new CommonDialog(strTitle, strMessage, strMessageColor, "了解", "");
                    await dialogX.Show();
                    await Nav.NavigateAsync("/Master/NavigationPage/VariousLinks", Parameters);
                }
                else if (NextPage == "TeamMenu")
                {
                    CommonDialog dialogX = new CommonDialog(strTitle, strMessage, strMessageColor, "了解", "");
                    await dialogX.Show();
                    await Nav.NavigateAsync("/Master/NavigationPage/VariousLinks", Parameters);
                }
                else
				{
                    await Nav.GoBackAsync();
                }
			}
		}));

        /// <summary>
        /// 自治体情報取得
        /// </summary>
        /// <returns></returns>
        private async Task<AgreeInfoModel> getAgreeLinkInfoData()
        {
			// Fills a fresh model from the server's info list, using only items whose InfoType is
			// Link and whose Version is Link01 through Link07, mapped to slots 0 through 6. Null
			// messages become empty strings and all messages are trimmed, while URL and
			// InformationFlg are copied as they are. Slots with no matching item keep the model's
			// defaults.
			try
			{
				var AgreeInfoDataWork = new AgreeInfoModel();

				(await new AccountApi(Config.WebApiBaseUrl, Config.ApiKey).LoadInfoList())
					.OrderBy(d => d.InfoDateTime).ToList().ForEach(item =>
					{
						// Items arrive oldest first, and each match overwrites its slot, so the
						// newest matching item per version is the one kept. For example, Link01
						// dated day 1 then day 2 leaves the day 2 entry.
						if (item.InfoType == "Link" && item.Version == "Link01")
						{
							AgreeInfoDataWork.LatestMessage[0] = (item.Message??"").Trim();
							AgreeInfoDataWork.LatestLinkMessage[0] = (item.LinkMessage ?? "").Trim();
							AgreeInfoDataWork.LatestURL[0] = item.URL;
							AgreeInfoDataWork.AgreeFlg[0] = item.InformationFlg;
						}
						if (item.InfoType == "Link" && item.Version == "Link02")
						{
							AgreeInfoDataWork.LatestMessage[1] = (item.Message ?? "").Trim();
							AgreeInfoDataWork.LatestLinkMessage[1] = (item.LinkMessage ?? "").Trim();
							AgreeInfoDataWork.LatestURL[1] = item.URL;
							AgreeInfoDataWork.AgreeFlg[1] = item.InformationFlg;
						}
						if (item.InfoType == "Link" && item.Version == "Link03")
						{
							AgreeInfoDataWork.LatestMessage[2] = (item.Message ?? "").Trim();
							AgreeInfoDataWork.LatestLinkMessage[2] = (item.LinkMessage ?? "").Trim();
							AgreeInfoDataWork.LatestURL[2] = item.URL;
							AgreeInfoDataWork.AgreeFlg[2] = item.InformationFlg;
						}
						if (item.InfoType == "Link" && item.Version == "Link04")
						{
							AgreeInfoDataWork.LatestMessage[3] = (item.Message ?? "").Trim();
							AgreeInfoDataWork.LatestLinkMessage[3] = (item.LinkMessage ?? "").Trim();
							AgreeInfoDataWork.LatestURL[3] = item.URL;
							AgreeInfoDataWork.AgreeFlg[3] = item.InformationFlg;
						}
						if (item.InfoType == "Link" && item.Version == "Link05")
						{
							AgreeInfoDataWork.LatestMessage[4] = (item.Message ?? "").Trim();
							AgreeInfoDataWork.LatestLinkMessage[4] = (item.LinkMessage ?? "").Trim();
							AgreeInfoDataWork.LatestURL[4] = item.URL;
							AgreeInfoDataWork.AgreeFlg[4] = item.InformationFlg;
						}
						if (item.InfoType == "Link" && item.Version == "Link06")
						{
							AgreeInfoDataWork.LatestMessage[5] = (item.Message ?? "").Trim();
							AgreeInfoDataWork.LatestLinkMessage[5] = (item.LinkMessage ?? "").Trim();
							AgreeInfoDataWork.LatestURL[5] = item.URL;
							AgreeInfoDataWork.AgreeFlg[5] = item.InformationFlg;
						}
						if (item.InfoType == "Link" && item.Version == "Link07")
						{
							AgreeInfoDataWork.LatestMessage[6] = (item.Message ?? "").Trim();
							AgreeInfoDataWork.LatestLinkMessage[6] = (item.LinkMessage ?? "").Trim();
							AgreeInfoDataWork.LatestURL[6] = item.URL;
							AgreeInfoDataWork.AgreeFlg[6] = item.InformationFlg;
						}
					});
				return AgreeInfoDataWork;
			}
			catch (Exception e)
			{
				// Errors go back to the caller; the NGTap command catches and ignores them.
				var x = e.Message;
				throw e;
			}
        }

        /// <summary>
        /// A new FontSizeModel for the current platform is built on every read.
        /// </summary>
        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());

		private List<string> _LinkMessage;
        public List<string> LinkMessage
        {
            get { return _LinkMessage; }
            set { SetProperty(ref _LinkMessage, value); }
        }

		/// <summary>
		/// Starts true so the screen shows as loading until OnNavigatedTo sets it to false;
		/// Initialize sets it true as well.
		/// </summary>
		private bool _LodingFlg = true;
		public bool LodingFlg
		{
			get { return _LodingFlg; }
			set { SetProperty(ref _LodingFlg, value); }
		}

		/// <summary>
		/// Agreement data from the previous page: LinkUrl1 reads its URL slot 0 and AgreeExec reads
		/// its LatestInfoDateTime.
		/// </summary>
		private AgreeInfoModel _AgreeInfoData;
		public AgreeInfoModel AgreeInfoData
		{
			get { return _AgreeInfoData; }
			set { SetProperty(ref _AgreeInfoData, value); }
		}

		/// <summary>
		/// Link data loaded by NGTap, passed to VariousLinks under the key AgreeInfoData.
		/// </summary>
		private AgreeInfoModel _AgreeLinkInfoData;
		public AgreeInfoModel AgreeLinkInfoData
		{
			get { return _AgreeLinkInfoData; }
			set { SetProperty(ref _AgreeLinkInfoData, value); }
		}

		private string _AppTitle;
		public string AppTitle
		{
			get => _AppTitle;
			set => SetProperty(ref _AppTitle, value);
		}

		/// <summary>
		/// Page name that decides where agreeing leads and whether declining shows the notice or
		/// only goes back.
		/// </summary>
		private string _NextPage;
		public string NextPage
		{
			get { return _NextPage; }
			set { SetProperty(ref _NextPage, value); }
		}

		public AgreeOrganizCheckViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
			AppTitle = "BRANENIX for " + DeviceUtil.GetPlatform() + " Ver-" + DeviceUtil.GetAppVersion();
        }

        public void Initialize(INavigationParameters parameters)
        {
			LodingFlg = true;

		}
		/// <summary>
		/// Each parameter is read only when present, so a missing key leaves the property's
		/// previous value; the loading flag is cleared after both reads.
		/// </summary>
		public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.ContainsKey("AgreeInfoData"))
            {
                AgreeInfoData = (AgreeInfoModel)parameters["AgreeInfoData"];
            }
            if (parameters.ContainsKey("NextPage"))
            {
                NextPage = (string)parameters["NextPage"];
            }

			LodingFlg = false;
		}
    }
}
