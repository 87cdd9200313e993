/*
 * Shows one notice passed in from the notice list and marks it read on the server as soon as the
 * page opens. Initialize accepts only a fresh navigation that carries the notice under
 * NotificationParameter, and the notice becomes Form for display. If the device and the server URL
 * are reachable, a MarkRead call is sent with the user, organization and timestamp of the notice.
 * A failed call is only traced, so the page still shows the notice.
 */
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using static BraneNix.Lib.Client.WebApi.OrganizationNotificationApi;

namespace BraneNix.MobileApp.ViewModels
{
    public class NotificationPreviewViewModel : ViewModelBase, IInitialize
    {

        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;

        /// <summary>
        /// Key shared with NotificationListViewModel, which adds the selected notice under it
        /// before navigating here.
        /// </summary>
        public static readonly string NotificationParameter = "NotificationParam";

        #region Constructor
        public NotificationPreviewViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// フォントサイズ
        /// </summary>
        public FontSizeModel FontSize { get { return new FontSizeModel(DeviceUtil.GetPlatform()); } }


        public OrganizationNotification Form
        {
            // Never returns null: a null backing field is replaced by a new empty notice, which is
            // stored.
            get { return _Form ?? (_Form = new OrganizationNotification()); }
            set { SetProperty(ref _Form, value); }
        }
        private OrganizationNotification _Form;

        #endregion

        #region コマンド
        #endregion

        #region イベントハンドラ


        /// <summary>
        /// Urlで指定されたページの初期化処理
        /// </summary>
        /// <param name="parameters"></param>
        public async void Initialize(INavigationParameters parameters)
        {
            var NaviMode = parameters.GetNavigationMode();

            if (NaviMode == NavigationMode.New)
            {
                if (parameters.ContainsKey(NotificationParameter))
                {
                    var UserInfo = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo;
                    // A value that is not an OrganizationNotification gives null here, and the
                    // getter then supplies an empty notice.
                    Form = parameters[NotificationParameter] as OrganizationNotification;
                    // With no network or an unreachable server, the notice is still shown but not
                    // marked read.
                    if (DeviceUtil.IsConnectingNetwork)
                    {
                        if (App.IsConnectingUrl)
                        {
                            try
                            {
                                //サーバーの登録キックが確認メッセージに変わることにより送られてこないので確認中の時点で既読とする。
                                using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Clear))
                                {
                                    await new NotificationApi(Config.WebApiBaseUrl, Config.ApiKey).MarkRead(UserInfo.UserId, Form.OrganizationId, Form.Timestamp);
                                }
                                                                                                                
                            }
                            catch(Exception e)
                            {
                                Trace.TraceError(e.Message);
                            }
                        }
                    }

                }
                else
                {
                    // Arriving without the notice parameter is rejected.
                    throw new NotSupportedException();
                }

            }
            else
            {
                // Back navigation and other modes are rejected as well, so the page has to be
                // opened fresh each time.
                throw new NotSupportedException();
            }
        }
        #endregion
    }


}
