/*
 * Completes an email-address change from a six-digit code, taken from the navigation parameter key
 * or sent again with the Post command. The code must be exactly six decimal digits and is appended
 * to 30 characters of the empty GUID to build the GUID sent to ConfirmEmail. On success the user
 * is logged out locally and on the server, and the stored user record takes the pending address
 * from ChangeEmailInfo. The pending record is then cleared and the app returns to Login; unPost
 * drops the pending change and goes back.
 */
using Acr.UserDialogs;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace BraneNix.MobileApp.ViewModels
{
    public class ConfirmEmailViewModel : ViewModelBase
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;

        /// <summary>
        /// 登録コード
        /// </summary>
        private string _RegKey;
        public string RegKey
        {
            // Returns an empty string instead of null, so the checks in PostExec always get a
            // string.
            get { return _RegKey ?? string.Empty; }
            set { SetProperty(ref _RegKey, value); }
        }

        /// <summary>
        /// 不正キー
        /// </summary>
        private bool _OnKey;
        public bool OnKey
        {
            get { return _OnKey; }
            set { SetProperty(ref _OnKey, value); }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="dialogService"></param>
        /// <param name="acrDialog"></param>
        public ConfirmEmailViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
        }

        /// <summary>
        /// 画面表示時イベント
        /// </summary>
        /// <param name="parameters"></param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                if (!parameters.ContainsKey("key"))
                    await NavigationService.NavigateAsync("/NavigationPage/Login");
                // The code is whatever follows the key's first 30 characters; a key of 30
                // characters or fewer leaves RegKey empty, and a 36-character key yields its last
                // 6.
                var x = parameters["key"]?.ToString() ?? "";
                RegKey = "";
                if (x.Length > 30)
                    RegKey = x.Substring(30,x.Length-30);

                Guid g;
                // The first 30 characters of Guid.Empty's string end inside its last group, so the
                // parse succeeds only when RegKey supplies exactly six more hex digits.
                bool isMobile = Guid.TryParse(Guid.Empty.ToString().Substring(0, 30) + RegKey, out g);

                // The | evaluates both sides; a blank key leaves RegKey empty and the parse false,
                // so this branch runs whenever the key has any non-space text, and PostExec does
                // the full validation.
                if (!string.IsNullOrEmpty(x.Trim()) | isMobile)
                {
                    OnKey = false;
                    await PostExec();
                }
                else
                {
                    OnKey = true;
                }
            }
            base.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// 登録ボタン押下時イベント
        /// </summary>
        private DelegateCommand _Post;
        public DelegateCommand Post
            => _Post ?? (_Post = new DelegateCommand(async () => await PostExec()));

        private async Task PostExec()
        {
            try
            {
                // 受付番号の確認
                bool isMatch1 = Regex.IsMatch(RegKey, "\\d{6}");
                Guid g;
                bool isMatch2 = Guid.TryParse(Guid.Empty.ToString().Substring(0, 30) + RegKey, out g);

                // \d{6} matches six digits anywhere, so the length check and the parse narrow it
                // to exactly six digits; for example, 123456 becomes
                // 00000000-0000-0000-0000-000000123456.
                if (isMatch1 && RegKey.Length == 6 && isMatch2)
                {
                    //---ネットチェック追加 2020/06/22
                    if (DeviceUtil.IsConnectingNetwork)
                    {
                        using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Black))
                        {
                            AccountApi api = new AccountApi(Config.WebApiBaseUrl, Config.ApiKey);
                            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
                            // The logged-in record is read before LoggedOut runs, and its user id
                            // and email are what the Logoff request carries.
                            LoginSettings userInfo = dataUtil.CurrentLoggedInInfo;

                            // The "N" format sends the GUID as 32 hex digits without hyphens.
                            var resWork = await api.ConfirmEmail(g.ToString("N"));
                            if (resWork == true)
                            {
                                await Dialog.DisplayAlertAsync("完了", $"メールアドレスの変更を完了しました。新しいメールアドレスを使って再ログインしてください。", "OK");

								// ﾃﾞﾊﾞｲｽ情報の取得
                                var deviceInfoDic = DependencyService.Get<DeviceInfoDic.IDeviceInfoDic>().GetDeviceInfo();
                                // The local logout happens before the server Logoff call, so a
                                // Logoff exception reaches the catch blocks after the local
                                // session has ended.
                                dataUtil.LoggedOut(userInfo.UserId);
                                deviceInfoDic["userID"] = userInfo.UserId.ToString("N");
                                deviceInfoDic["email"] = userInfo.Email;
                                deviceInfoDic["appVersion"] = DeviceUtil.GetAppVersion();

                                await api.Logoff(deviceInfoDic);

                                // ユーザー情報テーブルのメールアドレスを更新する。
                                var settignDataWork = dataUtil.CurrentUserInInfo;
                                // The pending address from ChangeEmailInfo becomes the stored
                                // email, and the pending record is cleared after that.
                                settignDataWork.Email = dataUtil.ChangeEmailInfo.Email;
                                dataUtil.CurrentUserInInfo = settignDataWork;

								// ChangeEmailInfoを削除する。
								dataUtil.ChangeEmailInfo = null;

                                await Nav.NavigateAsync("/NavigationPage/Login");
                            }
                            else
                            {
                                await Dialog.DisplayAlertAsync("エラー", $"メールアドレスを変更できませんでした。", "OK");
                                await NavigationService.NavigateAsync("/NavigationPage/Login");
                                return;
                            }
                        }
                    }
                    else
                    {
						// With no connection nothing is sent and the page stays open.
						await Dialog.DisplayAlertAsync("完了", $"通信設定がOFFになっています\r\nWiFiやデータ通信をONにしてください。", "OK");
					}
				}
                else
                {
                    await Dialog.DisplayAlertAsync("エラー", "受付番号は6桁の半角数字です。", "OK");

                }
            }
            catch (HttpRequestException e)
            {
                string s = e.Message;
                await Dialog.DisplayAlertAsync("エラー", s, "OK");
            }
            catch (Exception e)
            {
                _ = e;
                await Dialog.DisplayAlertAsync("エラー", "サーバーとの通信に失敗しました\r\n電波状態を確認してください", "OK");
            }
        }

        /// <summary>
        /// 登録取消ボタン押下時イベント
        /// </summary>
        private DelegateCommand _unPost;
        public DelegateCommand unPost
            => _unPost ?? (_unPost = new DelegateCommand(async () => await unPostExec()));

        private async Task unPostExec()
        {
            // The alert has a single OK button, so the pending change is cleared and the page goes
            // back after it closes.
            await Dialog.DisplayAlertAsync("アラート", "変更処理を取り消します。\r\n本当によろしいですか。", "OK");
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            dataUtil.ChangeEmailInfo = null;
            await Nav.GoBackAsync();
        }

    }
}
