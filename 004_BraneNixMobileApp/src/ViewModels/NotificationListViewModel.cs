/*
 * Shows the logged-in user's organizations and the notices of the selected one, and opens a notice
 * in the preview page when it is picked. On first arrival, OnNavigatedTo fetches the organization
 * list from the web API and selects the first entry. That selection's setter starts
 * LoadNotificationListExec, which fetches that organization's notices into NotificationList.
 * BKGuid remembers the organization last requested, so selecting it again does not fetch again; it
 * is reset on every arrival. Picking a notice sets SelectedNotification, whose setter runs the
 * Preview command with it.
 */
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using AiForms.Dialogs;
using AiForms.Dialogs.Abstractions;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using static BraneNix.Lib.Client.WebApi.OrganizationNotificationApi;

namespace BraneNix.MobileApp.ViewModels
{
    public class NotificationListViewModel : ViewModelBase
    {

        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
		private readonly IUserDialogs AcrDialog;
		private readonly ILoading Loading;
		/// <summary>
		/// Id of the organization whose notices were last requested; Guid.Empty means none, so the
		/// next valid selection always loads.
		/// </summary>
		private Guid BKGuid;


		#region Constructor
		public NotificationListViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog, ILoading loading) : base(navigationService)
        {
			BKGuid = Guid.Empty;
			Nav = navigationService;
            Dialog = dialogService;
			AcrDialog = acrDialog;
			Loading = loading;

			// Sets the global AiForms loading overlay style that Loading.StartAsync uses in this
			// view model.
			Configurations.LoadingConfig = new LoadingConfig
			{
				IndicatorColor = Xamarin.Forms.Color.White,
				OverlayColor = Xamarin.Forms.Color.Black,
				Opacity = 0.4,
				DefaultMessage = "Loading...",
			};
		}
        #endregion

        #region プロパティ

        /// <summary>
        /// フォントサイズ
        /// </summary>
        public FontSizeModel FontSize { get { return new FontSizeModel(DeviceUtil.GetPlatform()); } }

		/// <summary>最初のロード完了</summary>
		public bool InitLoaded { get { return _InitLoaded; } set { SetProperty(ref _InitLoaded, value); } }
		/// <summary>
		/// Becomes true only after an arrival whose organization load neither failed nor came back
		/// empty; back navigation also sets it.
		/// </summary>
		private bool _InitLoaded = false;

		/// <summary>組織リスト</summary>
		public ObservableCollection<OrganizationModel> OrganizationList
		{
			// When the backing field is null this returns a new empty collection on each read
			// without storing it.
			get { return _OrganizationList ?? new ObservableCollection<OrganizationModel>(); }
			set { SetProperty(ref _OrganizationList, value); }
		}
		private ObservableCollection<OrganizationModel> _OrganizationList;

		/// <summary>選択した組織</summary>
		public OrganizationModel SelectedOrganization
		{
			get { return _SelectedOrganization; }
			set {
				// Loads only for a non-null selection whose id is not empty and differs from
				// BKGuid. For example, with BKGuid already A, selecting A again changes the
				// property but fetches nothing. The load is started but not awaited, so the
				// property is set before the notices arrive.
				if (value != null && BKGuid != value.OrganizationId && value.OrganizationId !=Guid.Empty) {
					LoadNotificationListExec(value.OrganizationId);
				}
				SetProperty(ref _SelectedOrganization, value); }
		}
		private OrganizationModel _SelectedOrganization;

		/// <summary>選択したお知らせ</summary>
		public OrganizationNotification SelectedNotification
		{
			get { return _SelectedNotification; }
			set
			{
                SetProperty(ref _SelectedNotification, value);

                // Clearing the selection passes null, which does not open the preview.
                if (value != null)
                {
                    Preview.Execute(value);
                }
            }
		}
		private OrganizationNotification _SelectedNotification;

		/// <summary>表示用のお知らせ</summary>
		public ObservableCollection<OrganizationNotification> NotificationList
		{
			get { return _NotificationList ?? (_NotificationList = new ObservableCollection<OrganizationNotification>()); }
			set { SetProperty(ref _NotificationList, value); }
		}
		private ObservableCollection<OrganizationNotification> _NotificationList;
        #endregion

        #region コマンド
        /// <summary>
        /// プレビューコマンド
        /// </summary>
        public DelegateCommand<OrganizationNotification> Preview
        {
            get
            {
                return _Preview ?? (_Preview = new DelegateCommand<OrganizationNotification>(async (data) =>
                {
                    // The notice travels under the key that NotificationPreviewViewModel reads in
                    // its Initialize.
                    NavigationParameters Param = new NavigationParameters();
                    Param.Add(NotificationPreviewViewModel.NotificationParameter, data);
                    Nav.NavigateAsync("NotificationPreview", Param);
                })
                );
            }
        }
        private DelegateCommand<OrganizationNotification> _Preview;
        #endregion

        #region イベントハンドラ

        /// <summary>
        /// このページにナビゲートした時
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
			var NaviMode = parameters.GetNavigationMode();
			var retFlg = true;
			// Clearing BKGuid here lets the first selection after this arrival load, even if it is
			// the same organization as last time.
			BKGuid = Guid.Empty;
			if (NaviMode == NavigationMode.New)
			{
				#region データ取得
				if (await DeviceUtil.CheckConnectingNetwork(Dialog,false))
				{
					await Loading.StartAsync(async progress =>
					{
						try
						{
							ObservableCollection<OrganizationModel> tempList = new ObservableCollection<OrganizationModel>();
							var OList = await loadOrganizationList();
							// An empty list is still assigned below, so FirstOrDefault later
							// yields null and no notices load.
							if (!OList.Any())
							{
								await Dialog.DisplayAlertAsync("エラー", "所属組織が登録されていません。", "OK");
								retFlg = false;
							}
							OList.ToList().ForEach(item =>
							{
								tempList.Add(item);
							});
							OrganizationList = tempList;

						}
						catch
						{
							await Dialog.DisplayAlertAsync("エラー", "所属組織が登録されていません。", "OK");
							retFlg = false;
						}

					});
                    // Runs after the loading overlay closes; assigning the first organization
                    // starts its notice load through the property setter.
                    SelectedOrganization = OrganizationList.FirstOrDefault();
				}
				#endregion
			}
			else
			{
				// Reloads the notices of the organization selected on an earlier visit, if any.
				if (SelectedOrganization != null)
				{
					await LoadNotificationListExec(SelectedOrganization.OrganizationId);
				}
			}
			#region 初期ロードのしたのでIsBusyとはOFFにしておいて子画面での余計な動作をさせないように
			// A failed or empty organization load leaves InitLoaded false.
			if (retFlg)
			{
				InitLoaded = true;
			}
			#endregion
		}
        #endregion

        #region メソッド

        private async Task loadNotification(Guid OrganizationId)
        {
            // Reads the current user from the local database at the configured path on every call.
            var UserInfo = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo;
            var Api = new BraneNix.Lib.Client.WebApi.OrganizationNotificationApi(Config.WebApiBaseUrl, Config.ApiKey);

            var res = await Api.List(UserInfo.UserId, OrganizationId);

            // The existing collection is cleared and refilled rather than replaced, so views bound
            // to it keep the same instance.
            NotificationList.Clear();
			res.ToList().ForEach(item =>
			{
				NotificationList.Add(item);
			});
		}

		/// <summary>
		/// お知らせ取得
		/// </summary>
		/// <param name="OrganizationId"></param>
		private async Task LoadNotificationListExec(Guid OrganizationId)
		{
			// BKGuid is set before the network check, so an organization whose load was skipped
			// while offline is not retried by selecting it again.
			BKGuid = OrganizationId;
			if (await DeviceUtil.CheckConnectingNetwork(Dialog,false))
			{
				await Loading.StartAsync(async progress =>
				{
					try
					{
						// A second blocking dialog is shown inside the overlay while the request
						// runs; any failure in loadNotification becomes a single error alert.
						using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Clear))
						{
							await loadNotification(OrganizationId);
						}
					}
					catch
					{
						await Dialog.DisplayAlertAsync("エラー", "お知らせを取得できませんでした。", "OK");
					}
				});
			}
		}

		/// <summary>組織リスト(テスト用)</summary>
		private async Task<List<OrganizationModel>> loadOrganizationList()
		{
			// Fetches the logged-in user's organizations as a list; the caller copies it into
			// OrganizationList.
			var OrganizationAPI = new OrganizationApi(Config.WebApiBaseUrl, Config.ApiKey);
			var UserInfo = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo;

			var res = await OrganizationAPI.LoadOrganizationList(UserInfo.UserId);

			OrganizationList.Clear();
			return res.ToList();
		}

        #endregion
    }
}
