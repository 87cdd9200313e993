/*
 * Drives the password reset screen. The page arrives with a key parameter whose tail becomes a
 * six-digit reception number, and the user enters a new password twice. The Post command validates
 * everything before sending it to the account API. FormModel validates each password as it is set
 * and keeps the messages in CurrentErrors, which PostExec turns into a toast when anything is
 * wrong. After a successful reset, the reminder email and the new password are saved as the
 * current login and the reminder record is cleared before navigating to Login; unPost clears the
 * reminder record and leaves without resetting.
 */
using Acr.UserDialogs;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace BraneNix.MobileApp.ViewModels
{
    public class PasswordReminderRenewViewModel : ViewModelBase
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;

        public PasswordReminderRenewViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IUserDialogs acrDialog)
            : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
        }


        // 端末ごとの文字サイズ
        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());
        
        private string _RegKey;
        /// <summary>
        /// Null reads as empty, so the regex and Length checks in PostExec never see null;
        /// OnNavigatedTo fills it from the navigation key.
        /// </summary>
        public string RegKey
        {
            get => _RegKey ?? string.Empty;
            set => SetProperty(ref _RegKey, value);
        }

        private DelegateCommand<object> _Post;
        /// <summary>
        /// The command parameter is ignored; all work happens in PostExec.
        /// </summary>
        public DelegateCommand<object> Post =>
            _Post ?? (_Post = new DelegateCommand<object>(async (o) =>
            {
                await PostExec();
            }));

        /// <summary>
        /// Runs in three stages: a single-byte check on both password fields, then form and
        /// reception-number validation that ends in an error toast, then the network check,
        /// confirmation, API call and local save.
        /// </summary>
        async Task PostExec()
        {
            if(DeviceUtil.isOneByteChar(Form.Password) && DeviceUtil.isOneByteChar(Form.PasswordConfirm))
            {
                // 6桁かどうかをチェックする
                var NumFlg = !Regex.IsMatch(RegKey, @"\d{6}");

                // Guidとして値を取り出せるかをチェックする
                var TguidCheck = Guid.TryParse(Guid.Empty.ToString().Substring(0, 30) + RegKey, out var Resetkey);

                // NumFlg only proves that a six-digit run exists somewhere, so the exact length
                // check is also needed: "1234567" contains a match but Length rejects it. The GUID
                // parse requires the six characters to complete the final segment of the GUID text
                // built from the 30-character prefix, and it supplies Resetkey for the API call.
                if (Form.HasError || NumFlg || RegKey.Length != 6 || !TguidCheck)
                {
                    var errorMessage = new System.Text.StringBuilder();
                    if (NumFlg || RegKey.Length != 6 || !TguidCheck)
                    {
                        errorMessage.AppendLine(string.Join("\n", "受付番号は6桁の半角数字です"));
                    }

                    // Every entry in CurrentErrors is appended, and each entry's list is joined
                    // with newlines, so a property with several messages contributes all of them
                    // after the reception-number message.
                    Form.CurrentErrors.ToList().ForEach(item =>
                    {
                        errorMessage.AppendLine(string.Join("\n", item.Value));
                    });

                    var config = new System.Drawing.Color();
                    // Each mask-and-shift pulls one byte out of 0xE74C3C, e.g. (0xE74C3C &
                    // 0xFF0000) >> 16 = 0xE7 = 231, giving the red, green and blue parts of an
                    // opaque colour.
                    config = System.Drawing.Color.FromArgb(
                        (int)(((uint)0xE74C3C & 0xFF0000) >> 16),
                        (int)(((uint)0xE74C3C & 0x00FF00) >> 8),
                        (int)(((uint)0xE74C3C & 0x0000FF) >> 0));

                    // ToastConfig's defaults are static, so these settings apply to every later
                    // toast in the app, not just this one.
                    ToastConfig.DefaultPosition = ToastPosition.Top; // 表示位置の変更：トースト
                    ToastConfig.DefaultBackgroundColor = config;// 表示形式の色変更：トースト
                    ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;// 表示形式の文字列変更：トースト

                    AcrDialog.Toast(errorMessage.ToString(), TimeSpan.FromSeconds(3));
                }
                else if (await DeviceUtil.CheckConnectingNetwork(Dialog))
                {
                    // 確認ダイアログ表示
                    if (await Dialog.DisplayAlertAsync("パスワード再設定", "パスワードを再設定してよろしいですか？", "OK", "キャンセル"))
                    {
                        // Stays false unless the API call returns true, so an exception falls
                        // through to the failure dialog and navigation below, after its own error
                        // dialog.
                        bool success = false;
                        // 取得していない端末情報を再取得する
                        var DeviceInfoDic = DependencyService.Get<DeviceInfoDic.IDeviceInfoDic>().GetDeviceInfo();

                        // Adds or overwrites the app version in the device info sent with the
                        // reset.
                        DeviceInfoDic["appVersion"] = DeviceUtil.GetAppVersion();

                        // Disposing the loading handle at the end of the using block hides it
                        // before the result dialogs; the catch dialogs are awaited while it is
                        // still shown.
                        using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Black))
                        {
                            try
                            {
                                // Sends the parsed key in N format (32 hex digits, no hyphens)
                                // with Password; PasswordConfirm is only used for the local
                                // Compare check.
                                success = await new AccountApi(Config.WebApiBaseUrl, Config.ApiKey).PasswordReminderConfirm(Resetkey.ToString("N"), Form.Password, DeviceInfoDic);
                            }
                            catch (System.Net.Http.HttpRequestException e)
                            {
                                var errMsg = e.Message;
                                await Dialog.DisplayAlertAsync("エラー", errMsg, "OK");
                            }
                            catch (Exception)
                            {
                                await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました。\n\n通信状況の良い場所に移動して、再度お試しください。", "OK");
                            }
                        }

                        if (success)
                        {
                            await Dialog.DisplayAlertAsync("パスワード再設定", "パスワードの再設定を\r\n完了しました。", "OK");
                            App.reDirectFlg = true;

                            var DataUtil = new DataUtil(Config.DatabaseFilePath);
                            var LoginInfo = DataUtil.CurrentUserInInfo;

                            // Email must be read from PasswordReminderInfo before that record is
                            // cleared below; the saved login info ends up holding the reminder's
                            // email and the new password.
                            LoginInfo.Email = DataUtil.PasswordReminderInfo.Email;
                            LoginInfo.Password = Form.Password;
                            DataUtil.CurrentUserInInfo = LoginInfo;
                            DataUtil.PasswordReminderInfo = null;

                            var aaa = new NavigationParameters();
                            aaa.Add("ResetLogin", "ResetLogin");

                            // The absolute URI replaces the navigation stack with
                            // NavigationPage/Login and passes the ResetLogin entry along.
                            await Nav.NavigateAsync(new System.Uri("branenix:///NavigationPage/Login", System.UriKind.Absolute), aaa);
                        }
                        else
                        {
                            await Dialog.DisplayAlertAsync("エラー", "パスワードの再設定時にエラーが発生しました。\n再度操作をしなおしてください。", "OK");
                            // On failure, the stored reminder record is kept and the app returns
                            // to Login.
                            await Nav.NavigateAsync("/NavigationPage/Login");
                        }
                    }
                }

            }
            //全半角チェックを行った時、片方または両方ともおかしくなった場所にエラー表示
            else
            {
                var Text = "";
                // The both-fields case is tested first so that one message names both; otherwise
                // only the failing field is named, e.g. a bad Password with a good confirmation
                // gives the new-password label.
                if (!DeviceUtil.isOneByteChar(Form.Password) && !DeviceUtil.isOneByteChar(Form.PasswordConfirm))
                {
                    Text = "両方のパスワード";
                }
                else if (!DeviceUtil.isOneByteChar(Form.Password))
                {
                    Text = "新しいパスワード";
                }
                else if(!DeviceUtil.isOneByteChar(Form.PasswordConfirm))
                {
                    Text = "確認用パスワード";
                }
                Text = Text + "に全角文字等の不正な文字があります。";

                var config = new System.Drawing.Color();
                config = System.Drawing.Color.FromArgb(
                    (int)(((uint)0xE74C3C & 0xFF0000) >> 16),
                    (int)(((uint)0xE74C3C & 0x00FF00) >> 8),
                    (int)(((uint)0xE74C3C & 0x0000FF) >> 0));

                ToastConfig.DefaultPosition = ToastPosition.Top; // 表示位置の変更：トースト
                ToastConfig.DefaultBackgroundColor = config;// 表示形式の色変更：トースト
                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;// 表示形式の文字列変更：トースト

                // Shown for five seconds, two longer than the validation toast.
                AcrDialog.Toast(Text, TimeSpan.FromSeconds(5));
            }
        }

        private DelegateCommand _unPost;
        public DelegateCommand unPost =>
            _unPost ?? (_unPost = new DelegateCommand(async () =>
            {
                await unPostExec();
            }));

        /// <summary>
        /// The alert has one OK button and its result is not read, so once it is dismissed the
        /// reminder record is always cleared and the app always returns to Login.
        /// </summary>
        async Task unPostExec()
        {
            await Dialog.DisplayAlertAsync("アラート", "変更処理を取り消します。\r\n本当によろしいですか。", "OK");

            var DataUtil = new DataUtil(Config.DatabaseFilePath);
            DataUtil.PasswordReminderInfo = null;

            await Nav.NavigateAsync("/NavigationPage/Login");
        }

        /// <summary>
        /// Without a key the page leaves for Login at once. Both fields are cleared first, so a key
        /// of 30 characters or fewer leaves RegKey empty and PostExec later rejects it. A longer
        /// key contributes everything after its first 30 characters, e.g. a 36-character key gives
        /// a 6-character RegKey.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (!parameters.ContainsKey("key"))
            {
                await NavigationService.NavigateAsync("/NavigationPage/Login");
                return;
            }

            var key = parameters["key"].ToString();
            Form.ResetKey = "";
            RegKey = "";
            if (key.Length > 30)
            {
                RegKey = key.Substring(30);
                Form.ResetKey = RegKey;
            }
        }

        private FormModel _Form;
        public FormModel Form
        {
            // Created lazily, with the empty strings passing through the setters and running
            // Validate. A new form therefore already has Required errors for both passwords, and
            // HasError stays true until valid values are entered.
            get => _Form ?? (_Form = new FormModel
            {
                Password = string.Empty,
                PasswordConfirm = string.Empty,
                ResetKey = string.Empty
            });
            // Replacing the form also replaces its CurrentErrors dictionary.
            set => SetProperty(ref _Form, value);
        }


        public class FormModel : BindableBase
        {
            private string _Password;
            /// <summary>
            /// The pattern needs a lowercase letter, a digit and an ASCII symbol, and allows only
            /// printable ASCII from '!' to '~' at 8–100 characters. "abcd1234!" passes, "ABCD1234!"
            /// fails for lack of a lowercase letter, and a space never matches.
            /// </summary>
            [Required(ErrorMessage = "パスワードを入力してください")]
            [RegularExpression(@"^(?=.*?[a-z])(?=.*?\d)(?=.*?[!-\/:-@[-`{-~])[!-~]{8,100}$", ErrorMessage = "英字・数字・記号を含む8文字以上で入力してください")]
            public string Password
            {
                get => _Password ?? string.Empty;
                set
                {
                    // Storing before validating matters: the PasswordConfirm recheck triggered in
                    // Validate compares against this new value read from the instance.
                    SetProperty(ref _Password, value);
                    Validate(nameof(Password), value);
                }
            }

            private string _PasswordConfirm;
            /// <summary>
            /// Compare reads Password from the object held by the ValidationContext, not from the
            /// setter's argument.
            /// </summary>
            [Required(ErrorMessage = "確認用パスワードを入力してください")]
            [Compare(nameof(Password), ErrorMessage = "新しいパスワードと確認用で、同じパスワードを入力してください")]
            public string PasswordConfirm
            {
                get => _PasswordConfirm ?? string.Empty;
                set
                {
                    SetProperty(ref _PasswordConfirm, value);
                    Validate(nameof(PasswordConfirm), value);
                }
            }

            private string _ResetKey;
            public string ResetKey
            {
                get => _ResetKey ?? string.Empty;
                set => SetProperty(ref _ResetKey, value);
            }

            /// <summary>
            /// Checks one property against its attributes, dropping its entry on success and
            /// replacing its messages on failure, so HasError is true exactly while some entry
            /// exists. A Password change also revalidates PasswordConfirm, so a mismatch appears or
            /// clears at once; that nested call does not recurse further.
            /// </summary>
            private void Validate(string PropertyName, object Value)
            {
                var vc = new ValidationContext(this)
                {
                    MemberName = PropertyName
                };

                var results = new List<ValidationResult>();

                if (Validator.TryValidateProperty(Value, vc, results))
                {
                    if (CurrentErrors.ContainsKey(PropertyName))
                    {
                        CurrentErrors.Remove(PropertyName);
                    }
                }
                else
                {
                    if (!CurrentErrors.ContainsKey(PropertyName))
                    {
                        CurrentErrors.Add(PropertyName, new List<string>());
                    }

                    // Clearing before adding keeps repeated failures from piling up duplicate
                    // messages.
                    CurrentErrors[PropertyName].Clear();

                    results.ForEach(error =>
                    {
                        CurrentErrors[PropertyName].Add(error.ErrorMessage);
                    });
                }
                if (PropertyName == nameof(Password))
                {
                    Validate(nameof(PasswordConfirm), PasswordConfirm);
                }

            }

            public bool HasError => CurrentErrors.Any();
            public readonly Dictionary<string, List<string>> CurrentErrors = new Dictionary<string, List<string>>();
        }
    }
}
