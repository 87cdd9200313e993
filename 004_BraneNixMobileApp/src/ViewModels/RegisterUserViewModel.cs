/*
 * Drives user registration: Post checks the bound FormModel, asks the user to confirm, calls
 * AccountApi.Register with the nickname and email, then navigates back and passes the entered
 * values to DataUtil. FormModel validates each property against its data annotation attributes
 * whenever it is assigned, and keeps the failing messages in CurrentErrors, which PostExec reads
 * through HasError. Failures are shown as five-second toasts at the top of the screen. These
 * include a DeviceUtil.isOneByteChar rejection of the email, validation errors, and an exception
 * during registration. A false network check or a cancelled confirmation ends the method with no
 * further action here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;

namespace BraneNix.MobileApp.ViewModels
{
    public class RegisterUserViewModel : ViewModelBase
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        public RegisterUserViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
        {
           this.Nav = navigationService;
           this.Dialog = dialogService;
           this.AcrDialog = acrDialog;
        }
        //---

        DelegateCommand _Post;
        /// <summary>
        /// The command is created on first access and cached in _Post, so every binding gets the
        /// same instance.
        /// </summary>
        public DelegateCommand Post =>
        _Post ?? (_Post = new DelegateCommand(async () =>
        {
            await PostExec();
        }));
        async Task PostExec()
        {
            //クライアント側の入力チェック
            if (DeviceUtil.isOneByteChar(Form.Email))
            {

                //Formのエラーを利用して入力されたデータを検証する
                if (Form.HasError)
                {
                    StringBuilder errorMessage = new StringBuilder();
                    // Each property's messages are joined with newlines and then ended with a line
                    // break, so every message appears on its own line in one toast.
                    Form.CurrentErrors.ToList().ForEach(item => errorMessage.AppendLine(string.Join("\n", item.Value)));
                    // ToastConfig holds static defaults, so these assignments also affect any
                    // later toast that does not set its own styling.
                    ToastConfig.DefaultPosition = ToastPosition.Top;
                    ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                    ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                    AcrDialog.Toast(errorMessage.ToString(), TimeSpan.FromSeconds(5.0));
                }
                else
                {
                    // Registration goes ahead only when this returns true.
                    if (await DeviceUtil.CheckConnectingNetwork(Dialog, false))
                    {
                        //ユーザー確認ダイアログを出す
                        if (await Dialog.DisplayAlertAsync("確認", "登録してよろしいですか？", "OK", "キャンセル"))
                        {
                            try
                            {
                                // Disposing the loading overlay at the end of the using block
                                // hides it whether Register completes or throws, so the catch
                                // below never runs with the overlay still showing.
                                using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Clear))
                                {
                                    await new AccountApi(Config.WebApiBaseUrl, Config.ApiKey).Register(Form.Nickname,
                                Form.Email);
                                }

                                App.reDirectFlg = true;

                                await Dialog.DisplayAlertAsync("アプリを終了させずにメールを確認して下さい", "ご登録のメールアドレス宛に登録確認メールを送信しました。\n\nこの画面の「OK」ボタンを押した後、サンプルアプリを終了させずにメールアプリを起動して下さい。\u3000受信したメールの記載の内容にしたがって操作して下さい。", "OK");

                                // The page is left before the LoginSettings below are built, so an
                                // exception from DataUtil is shown as a toast after navigation has
                                // already happened.
                                await NavigationService.GoBackAsync();

                                //サーバと接続がうまくいった
                                //ローカルのファイルに保存する

                                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                                LoginSettings loginSet = new LoginSettings();
                                loginSet.Email = Form.Email;
                                loginSet.Nickname = Form.Nickname;
                                dataUtil.NewUserInInfo = loginSet;
                            }
                            catch (Exception e)
                            {
                                // Any exception from the API call, the alerts, navigation or
                                // DataUtil ends up here, and only its Message is shown.
                                string errMessage = e.Message;
                                ToastConfig.DefaultPosition = ToastPosition.Top;
                                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                                AcrDialog.Toast(errMessage, TimeSpan.FromSeconds(5.0));
                            }
                        }
                    }
                }
            }
            else
            {
                string errMessage = "";
                if (!DeviceUtil.isOneByteChar(Form.Email))
                {
                    errMessage = "メールアドレス";
                }
                errMessage += "に全角文字等の不正な文字があります。";
                ToastConfig.DefaultPosition = ToastPosition.Top;
                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                AcrDialog.Toast(errMessage, TimeSpan.FromSeconds(5.0));
            }
        }

        #region UIバインディングプロパティ
        /// <summary>
        /// ユーザー情報の入力モデルを返す
        /// </summary>
        public FormModel Form
        {
            set { SetProperty(ref _Form, value); }
            // The object initializer runs the Email and Nickname setters, so validation runs on
            // the empty strings at once. Both Required checks fail, and HasError is therefore true
            // until the user enters valid values.
            get { return _Form ?? (_Form = new FormModel() { Email = System.String.Empty, Nickname = System.String.Empty }); }
        }
        FormModel _Form;

        public FontSizeModel FontSize
        {
            // A new FontSizeModel is built on every read, based on DeviceUtil.GetPlatform().
            get { return new FontSizeModel(DeviceUtil.GetPlatform()); }
        }
        #endregion

        #region 画面側でフォームの入力値を検証するプロパティ
        public class FormModel : BindableBase
        {
            [Required(ErrorMessage = "メールアドレスを入力してください")]
            [EmailAddress(ErrorMessage = "メールアドレス形式が間違っているか、不正な文字があります")]
            public string Email
            {
                set
                {
                    // The value is stored before it is validated, so invalid input stays in the
                    // property and only CurrentErrors shows that it is wrong.
                    SetProperty(ref _Email, value);
                    Validate(nameof(Email), value);
                }
                // A null assignment is validated as null, but the getter then replaces it with an
                // empty string. The getter does not validate again.
                get { return _Email ?? (_Email = System.String.Empty); }
            }
            string _Email;

            /// <summary>
            /// ニックネーム
            /// </summary>
            [Required(ErrorMessage = "ニックネームを入力してください")]
            [MinLength(3, ErrorMessage = "ニックネームを3文字以上で入力してください")]
            public string Nickname
            {
                set
                {
                    SetProperty(ref _Nickname, value);
                    Validate(nameof(Nickname), value);
                }
                get { return _Nickname ?? (_Nickname = System.String.Empty); }
            }
            string _Nickname;

            //検証ロジック
            private void Validate(string PropertyName, object value)
            {
                // MemberName tells the validator which property's attributes to apply to the value
                // passed in.
                var vcontext = new ValidationContext(this) { MemberName = PropertyName };
                var results = new List<ValidationResult>();
                if (Validator.TryValidateProperty(value, vcontext, results))
                {
                    // Removing the key on success keeps HasError true only while some property is
                    // currently failing.
                    if (CurrentErrors.ContainsKey(PropertyName))
                        CurrentErrors.Remove(PropertyName);
                }
                else
                {
                    if (!CurrentErrors.ContainsKey(PropertyName))
                        CurrentErrors.Add(PropertyName, new List<string>());
                    // The list is cleared before the new messages are added, so messages from an
                    // earlier failed value are replaced rather than piling up.
                    CurrentErrors[PropertyName].Clear();
                    results.ForEach(error => CurrentErrors[PropertyName].Add(error.ErrorMessage));
                }
            }

            /// <summary>
            /// 検証エラーの状態プロパティ
            /// </summary>
            public bool HasError => CurrentErrors.Any();

            /// <summary>
            /// 現在のエラーを保持する
            /// </summary>
            public readonly Dictionary<string, List<string>> CurrentErrors = new Dictionary<string, List<string>>();
        }
        #endregion
    }
}
