/*
 * Drives the login screen: it fills the form from locally stored user settings, signs the user in
 * through the web API, and routes to the registration or password-reminder pages. On arrival,
 * OnNavigatedTo restores saved credentials, picks the reminder link text from whether a pending
 * reminder exists, and reads an agreement timestamp from the navigation parameters. LoginExec
 * first checks that the ID and password hold only single-byte characters and then calls the
 * account API. On success it writes login settings, user settings, the access token and role and
 * organization data to the local store, syncs, and opens the diary list. The commands and the
 * isCheck setter share setCurrentUserInInfo, which rewrites the stored user settings with
 * LoginStatus cleared, and setting isResetLogin to true queues an automatic login.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using BraneNix.Lib.Client.Data;
using System.Collections.Generic;
using BraneNix.Lib.Client.WebApi;

using System.Reflection;
using Xamarin.Forms;
using System.IO;
using Xamarin.Essentials;
using System.Drawing;
using System.Linq;
using BraneNix.Lib.Client.Auth;
using Acr.UserDialogs;
using BraneNix.Lib.Core;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Model;
using Newtonsoft.Json;
using Color = System.Drawing.Color;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Each method opens its own DataUtil over the same database file, so state passes between
    /// methods only through that store and the bound properties.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;

        /// <summary>
        /// The ??= getters below create each command once, on first access, and keep it in these
        /// fields.
        /// </summary>
        private DelegateCommand _RegUser;
        private DelegateCommand _PasswordReminder;
        private DelegateCommand _Login;
        private DelegateCommand _Inquiry;
        private DelegateCommand _Manual;
        private FormModel _Form;
        private AgreeInfoModel _AgreeInfoData;
        private string _ReminderTex;
        private bool _isResetLogin;

        /// <summary>
        /// Remember-me flag, true by default; setCurrentUserInInfo and a successful login copy it
        /// into the stored user settings.
        /// </summary>
        private bool _isCheck = true;
        /// <summary>
        /// Fixed fallback agreement time, restored when the navigation parameter cannot be cast to
        /// DateTime; it is sent to the server as agreeDateTime.
        /// </summary>
        private DateTime _AgreeDateTime = new DateTime(2000, 1, 1);
        private string _AppTitle;

        public LoginViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog)
            : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            // The title joins the platform name and the app version reported by DeviceUtil.
            AppTitle = $"{"BRANENIX for " + DeviceUtil.GetPlatform()} Ver-" + DeviceUtil.GetAppVersion();
        }
        /// <summary>
        /// Declared async void to override Prism's void method, so navigation does not wait for the
        /// device check at the end.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            bool isResetLogin = false;
            // An exception while filling the form from stored settings is swallowed by the empty
            // catch, so the page still opens.
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            var testDB = new BraneNix.Lib.Client.Data.Database.DbManager(Config.DatabaseFilePath);
            if (dataUtil.CurrentUserInInfo != null)
            {
                try
                {
                    // A ResetLogin parameter restores the saved ID and password whether or not
                    // remember-me was ticked, and later starts an automatic login through
                    // isResetLogin.
                    if (parameters.ContainsKey("ResetLogin"))
                    {
                        if (dataUtil.CurrentUserInInfo.isCheck)
                        {
                            // Assigning through the property runs its setter, which also rewrites
                            // the stored user settings via setCurrentUserInInfo.
                            isCheck = true;
                        }
                        Form.Email = dataUtil.CurrentUserInInfo.Email ?? ""; ;
                        Form.Password = dataUtil.CurrentUserInInfo.Password ?? ""; ;
                        isResetLogin = true;
                    }
                    else
                    {
                        // On a normal visit the saved credentials are filled in only when
                        // remember-me was ticked.
                        if (dataUtil.CurrentUserInInfo.isCheck)
                        {
                            isCheck = true;
                            Form.Email = dataUtil.CurrentUserInInfo.Email ?? ""; ;
                            Form.Password = dataUtil.CurrentUserInInfo.Password ?? ""; ;
                        }
                    }
                }
                catch
                {}
            }

            // When IsDeviceUsageConfirm is "CA", a ten-second toast warns that one user ID cannot
            // be logged in on several devices.
            if (App.IsDeviceUsageConfirm== "CA")
            {
                string text = "1つのユーザーIDで、複数端末でのログインはできません。" + "\r\n" + "他の端末で、「ユーザーIDが使用されてる」又は「強制的にアプリの使用を中止されました」。";
                // These ToastConfig defaults are static, so they also apply to later toasts that
                // set no position or colors of their own.
                ToastConfig.DefaultPosition = ToastPosition.Bottom;
                ToastConfig.DefaultBackgroundColor = Color.FromArgb(231, 76, 60);
                ToastConfig.DefaultMessageTextColor = Color.White;
                AcrDialog.Toast(new ToastConfig(text).SetDuration(TimeSpan.FromSeconds(10)));
            }
            // With no pending reminder the link reads "forgot password", otherwise "change
            // password", matching the branch PasswordReminderExec takes.
            if (dataUtil.PasswordReminderInfo == null)
            {
                ReminderText = "パスワードを忘れた場合";
            }
            else
            {
                ReminderText = "パスワード変更";
            }

            // A missing key keeps the current value, and a value of another type falls back to the
            // default.
            if (parameters.ContainsKey("AgreeDateTime"))
            {
                try
                {
                    AgreeDateTime = (DateTime)parameters["AgreeDateTime"];
                }
                catch
                {
                    AgreeDateTime = new DateTime(2000, 1, 1);
                }
            }

            base.OnNavigatedTo(parameters);
            // Set after the form is filled, so the setter's automatic login uses the restored
            // credentials; on ordinary visits the local copy stays false.
            this.isResetLogin = isResetLogin;
            // Only ordinary visits run the device check; a reset login goes to LoginExec through
            // the setter instead.
            if (!isResetLogin)
            {
                await DeviceUtil.DeviceCheck();
            }
        }
        public DelegateCommand RegUser => _RegUser ??= new DelegateCommand(async () =>
        {
            await RegUserExec();
        });

        /// <summary>
        /// Without a stored new-user record, the remember-me state is saved and registration opens;
        /// with one, the password confirmation page opens instead.
        /// </summary>
        private async Task RegUserExec()
        {
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            if (dataUtil.NewUserInInfo == null)
            {
                setCurrentUserInInfo();
                await Nav.NavigateAsync(nameof(Views.RegisterUser));
            }
            else
            {
                await Nav.NavigateAsync(nameof(Views.ConfirmNewUserPassword));
            }
        }

        public DelegateCommand PasswordReminder => _PasswordReminder ??= new DelegateCommand(async () =>
        {
            await PasswordReminderExec();
        });

        /// <summary>
        /// Mirrors RegUserExec: without a stored reminder the request page opens, otherwise
        /// PasswordReminderRenew opens with an empty "key" parameter.
        /// </summary>
        private async Task PasswordReminderExec()
        {
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            if (dataUtil.PasswordReminderInfo == null)
            {
                setCurrentUserInInfo();
                await Nav.NavigateAsync(nameof(Views.PasswordReminder));
            }
            else
            {
                var para = new NavigationParameters { { "key", "" } };
                await Nav.NavigateAsync(nameof(Views.PasswordReminderRenew), para);
            }

        }

        public DelegateCommand Login => _Login ??= new DelegateCommand(async () =>
        {
            await LoginExec();
        });

        private async Task LoginExec()
        {
            //2022年2月22日仕様：
            //禁止文字「半角英字数字記号以外」は、全てHG対象外にしたいので、禁止文字の制御を行う。
            //事前にユーザーのIDとパスワードを禁止文字のチェックを行う。禁止文字がある場合は、制御警告を表示する。
            //前提種類：禁止文字「半角英字数字記号以外」
            if (DeviceUtil.isOneByteChar(Form.Email) && DeviceUtil.isOneByteChar(Form.Password))
            {
                // The character check above runs first, so full-width input never reaches the
                // server; a false result from either check here ends the method without a message.
                if(Form.IsValid && await DeviceUtil.CheckConnectingNetwork(Dialog, false))
                {
                    var webApi = new AccountApi(Config.WebApiBaseUrl, Config.ApiKey);
                    var organizApi = new OrganizationApi(Config.WebApiBaseUrl, Config.ApiKey);
                    // Platform device info comes from DependencyService and is extended with
                    // email, app version and agreement time; its "deviceID" entry is later stored
                    // in the user settings.
                    var deviceInfo = DependencyService.Get<DeviceInfoDic.IDeviceInfoDic>().GetDeviceInfo();
                    deviceInfo["email"] = Form.Email;
                    deviceInfo["appVersion"] = DeviceUtil.GetAppVersion();
                    deviceInfo["agreeDateTime"] = AgreeDateTime.ToString();

                    try
                    {
                        LoginResult loginResult = new LoginResult();
                        // Disposing the loading dialog at the end of the using block hides it once
                        // the request returns or throws.
                        using (var dialog = AcrDialog.Loading("通信中...", null, null, true, MaskType.Gradient))
                        {
                            loginResult = await webApi.PasswordLogin(Form.Email, Form.Password, deviceInfo);
                        }
                        // Compared case-insensitively with "success"; a result starting with "a:"
                        // means the ID is in use on another device, and any other result is shown
                        // as a toast.
                        if (loginResult.Result.ToLower() == "Success".ToLower())
                        {
                            using (var dialog = AcrDialog.Loading("通信中...", null, null, true, MaskType.Gradient))
                            {
                                var account = await webApi.GetUser(loginResult.UserId);
                                DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
                                var settings = new LoginSettings
                                {
                                    UserId = account.UserId,
                                    Nickname = account.Nickname,
                                    Email = account.LoginId,
                                    Password = Form.Password,
                                    Realname = account.RealName
                                };
                                // The saved login settings keep the password as typed, beside the
                                // server's account fields.
                                await dataUtil.InsertOrUpdate(settings);
                                // The previous settings are read before being replaced, so both
                                // agreement timestamps carry over into the new record.
                                var userSetting = dataUtil.CurrentUserInInfo;

                                dataUtil.CurrentUserInInfo = new UserSettings
                                {
                                    UserId = account.UserId,
                                    Email = account.LoginId,
                                    ResetEmail = "",
                                    Password = Form.Password,
                                    ResetPassword = "",
                                    DeviceID = deviceInfo["deviceID"],
                                    LoginStatus = true,
                                    isCheck = isCheck,
                                    AgreeDateTime = userSetting.AgreeDateTime,
                                    AgreeOrganizDateTime = userSetting.AgreeOrganizDateTime,
                                    RoleFlg = account.UserRole
                                };

                                // Expiry is stored in UTC; for example, an expires_in of 3600
                                // gives a time one hour after this line runs.
                                dataUtil.CurrentAccessToken = new Token
                                {
                                    AccessToken = loginResult.Token.access_token,
                                    RefreshToken = loginResult.Token.refresh_token,
                                    TokenExpire = DateTime.UtcNow.AddSeconds(loginResult.Token.expires_in)
                                };

                                // Places the placeholder photo files in the user's folder before
                                // the organization load and data sync.
                                PrepairNoPhoto();

                                // Linked organizations, user role and group user IDs form the role
                                // info stored for later pages; isServerOnline is true because the
                                // server has just answered.
                                var organiztions = await organizApi.LoadLinkOrganizationList(loginResult.UserId);
                                var userInfo = new UserRoleInfo();
                                userInfo.UserRole = account.UserRole;
                                userInfo.GroupUserIDList = account.GroupUserIDList;
                                userInfo.OrganizationList = organiztions.ToList();
                                userInfo.isServerOnline = true;
                                dataUtil.CurrentUserRoleInInfo = userInfo;

                                // The sync runs while the loading dialog is still shown.
                                await DataSyncUtil.SyncData(account.UserId);
                            
                                account = null;
                                dataUtil = null;
                            }

                            // Clears the app-wide redirect flag before leaving the page.
                            App.reDirectFlg = false;

                            var para = new NavigationParameters {
                                { "async", "async" }
                                , { "from", "Login" }
                            };
                            // An absolute URI resets Prism's navigation stack, so Back does not
                            // return here; the "from" parameter tells DiaryList it came from
                            // Login.
                            await Nav.NavigateAsync("branenix:///Master/NavigationPage/DiaryList", para);

                        }
                        else if (loginResult.Result.Substring(0, 2).ToLower() == "a:")
                        {
                            // Two alerts in turn: the first says the ID is in use elsewhere; the
                            // second says to log out there or change the password, which forces
                            // the other device out and loses its unsent data.
                            string strText = "このユーザーIDは他の端末で使用されています。" + "\r\n" + "１つのユーザーIDで複数端末でのログインはできません。";
                            await Dialog.DisplayAlertAsync("アラート", strText, "OK");
                            await Dialog.DisplayAlertAsync("アラート", "このユーザーIDでアプリを使用するには、使用中の端末をログアウトするか、又は「パスワードを忘れた場合」よりパスワード変更を行ってください。" + "\r\n" + "パスワードを変更した場合、使用中の端末は強制的にログアウトされ、サーバーに送られていないデータは引き継ぐ事ができません。", "OK");
                        }
                        else
                        {
                            // The server's message is shown as a five-second toast in the shared
                            // error style.
                            var text = loginResult.Result;
                            ToastConfig.DefaultPosition = ToastPosition.Bottom;
                            ToastConfig.DefaultBackgroundColor = Color.FromArgb(231, 76, 60);
                            ToastConfig.DefaultMessageTextColor = Color.White;
                            AcrDialog.Toast(new ToastConfig(text).SetDuration(TimeSpan.FromSeconds(5)));
                        }

                        loginResult = null;
                    }
                    catch (Exception ex)
                    {
                        // Failures in the request, storage or sync all land here; the message is
                        // held only in a local, and a generic "cannot communicate" toast is shown.
                        var test = ex.Message;
                        AcrDialog.Toast(new ToastConfig("データ通信が、出来ません。").SetDuration(TimeSpan.FromSeconds(3)));
                    }
                }

            }
            else
            {
                //半角英数字以外
                string strWaning = "";
                // Names the failing field (both, only the ID, or only the password), then the same
                // suffix about invalid full-width characters is added.
                if (!DeviceUtil.isOneByteChar(Form.Email) && !DeviceUtil.isOneByteChar(Form.Password))
                {
                    strWaning = "ユーザーID・パスワード";
                }
                else if (!DeviceUtil.isOneByteChar(Form.Email))
                {
                    strWaning = "ユーザーID";
                }
                else if (!DeviceUtil.isOneByteChar(Form.Password))
                {
                    strWaning = "パスワード";
                }
                strWaning+="に全角文字等の不正な文字があります。";
                ToastConfig.DefaultPosition = ToastPosition.Bottom;
                ToastConfig.DefaultBackgroundColor = Color.FromArgb(231, 76, 60);
                ToastConfig.DefaultMessageTextColor = Color.White;
                AcrDialog.Toast(new ToastConfig(strWaning).SetDuration(TimeSpan.FromSeconds(3)));
            }
        }
        /// <summary>
        /// Copies placeholder images for the empty Guid into the current user's photo folder, one
        /// per listed size, from embedded resources named after each target file in lower case.
        /// </summary>
        private void PrepairNoPhoto()
        {
            var userID = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(userID));
            new List<PhotoSize>() {
                PhotoSize.Raw
                , PhotoSize.L
                , PhotoSize.L
                , PhotoSize.M
            }
            .ForEach(size =>
            {
                // Existing files are left as they are, so repeated logins do not rewrite them.
                FileInfo file = imgMan.PhotoFileInfo(Guid.Empty, size);
                if (!file.Exists)
                {
                    Assembly assembly = GetType().GetTypeInfo().Assembly;
                    // Creates the folder on first use so the file can be opened.
                    if (file.Directory.Exists == false)
                    {
                        file.Directory.Create();
                    }
                    // FileMode.CreateNew throws if the file already exists, which the Exists check
                    // above avoids.
                    using (Stream stmRead = assembly.GetManifestResourceStream("BraneNix.MobileApp.Asset." + file.Name.ToLower()))
                    using (var stmCreate = file.Open(FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        stmRead.CopyTo(stmCreate);
                    }
                }
            }
           );
        }

        /// <summary>
        /// お問い合わせクリック時に起動
        /// </summary>
        public DelegateCommand Inquiry => _Inquiry ??= new DelegateCommand(() =>
        {
            // Opens the mail app with a prefilled inquiry subject.
            DeviceUtil.OpenUrl("mailto:info@app.example?subject=BraneNix!お問い合わせ");
        });

        /// <summary>
        /// 操作説明クリック時に起動
        /// </summary>
        public DelegateCommand Manual => _Manual ??= new DelegateCommand(() =>
        {
            // Opens the online manual through a platform browser service resolved from
            // DependencyService.
            var uri = new Uri("https://app.example/manual.html");
            DependencyService.Get<WebBrowserService.IWebBrowserService>().Open(uri);
        });

        /// <summary>
        /// デバイスごとのフォントサイズ定義
        /// </summary>
        public FontSizeModel FontSize
        {
            // Every read builds a new FontSizeModel for the current platform.
            get
            {
                return new FontSizeModel(DeviceUtil.GetPlatform());
            }
        }
        public FormModel Form
        {
            // Created on first read with empty fields, so bindings never see a null form.
            get => _Form ??= new FormModel
            {
                Email = string.Empty,
                Password = string.Empty
            };
            set => SetProperty(ref _Form, value);
        }

        public bool isCheck
        {
            get => _isCheck;
            // Every assignment, even of an unchanged value, rewrites the stored user settings
            // before the field changes.
            set
            {
                setCurrentUserInInfo();
                SetProperty(ref _isCheck, value);
            }
            
        }

        public AgreeInfoModel AgreeInfoData
        {
            get => _AgreeInfoData;
            set => SetProperty(ref _AgreeInfoData, value);
        }

        public DateTime AgreeDateTime
        {
            get => _AgreeDateTime;
            set => SetProperty(ref _AgreeDateTime, value);
        }

        public string ReminderText
        {
            get => _ReminderTex;
            set => SetProperty(ref _ReminderTex, value);
        }

        /// <summary>
        /// Updates the stored settings by clearing the reset fields and LoginStatus and saving the
        /// flag, or, when none exist, stores new settings holding only the flag.
        /// </summary>
        private void setCurrentUserInInfo()
        {
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userSettings = dataUtil.CurrentUserInInfo;
            if (userSettings != null)
            {
                userSettings.ResetEmail = "";
                userSettings.ResetPassword = "";
                userSettings.LoginStatus = false;
                userSettings.isCheck = isCheck;
                dataUtil.CurrentUserInInfo = userSettings;
            }
            else
            {
                var setting = new UserSettings();
                setting.isCheck = isCheck;
                dataUtil.CurrentUserInInfo = setting;
            }

        }
        public bool isResetLogin
        {
            get => _isResetLogin;
            set
            {
                if (value == true)
                {
                    // A true value queues LoginExec on the main thread, so a reset navigation logs
                    // in with the restored credentials without a tap.
                    Device.BeginInvokeOnMainThread(async () => await LoginExec());
                }
                SetProperty(ref _isResetLogin, value, "isResetLogin");
            }
        }
        public string AppTitle
        {
            get => _AppTitle;
            set => SetProperty(ref _AppTitle, value);
        }

        /// <summary>
        /// Email and Password never return null: their getters turn null into empty strings, so the
        /// character checks and the API call always get text.
        /// </summary>
        public class FormModel : BindableBase
        {
            private string _Email;
            private string _Password;
            public string Email
            {
                get => _Email ??= string.Empty;
                set => SetProperty(ref _Email, value);
            }
            public string Password
            {
                get => _Password ??= string.Empty;
                set => SetProperty(ref _Password, value);
            }
            /// <summary>
            /// Starts true; LoginExec proceeds only while it is true.
            /// </summary>
            public bool IsValid
            {
                get => _IsValid;
                set => SetProperty(ref _IsValid, value);
            }

            private bool _IsValid = true;
        }
    }
}
