/*
 * Lets the signed-in user request a change of their email address. The form's new-address field is
 * checked by data-annotation attributes as it is set, and the Post command then checks that both
 * fields pass DeviceUtil.isOneByteChar and the form has no recorded errors. After a network check
 * and a confirmation prompt, it calls the account Web API, stores the new address in the local
 * database and navigates back. Initialize must run with a New navigation mode to load the current
 * address into the form before Post is used.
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
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.ComponentModel.DataAnnotations;
using Prism.Mvvm;
using System.Linq;

namespace BraneNix.MobileApp.ViewModels
{
    public class SettEmailViewModel: ViewModelBase , IInitialize
    {
        readonly INavigationService Nav;
        readonly IPageDialogService Dialog;
        readonly IUserDialogs AcrDialog;
        public SettEmailViewModel(INavigationService navigationService,
            IPageDialogService dialogService,
            IUserDialogs acrDialog) : base(navigationService)
        {
            this.Nav = navigationService;
            this.Dialog = dialogService;
            this.AcrDialog = acrDialog;
        }

        private DelegateCommand _Post;

        /// <summary>
        /// The command is created on first access and then reused. Any failure along the way ends
        /// in a toast or alert rather than an exception leaving the command.
        /// </summary>
        public DelegateCommand Post => _Post ?? (_Post = new DelegateCommand(async () =>
        {

            // The one-byte check runs before the attribute errors are shown, so a full-width
            // character is reported by field name even when HasError is also true.
            if (
                    DeviceUtil.isOneByteChar(Form.OldEmail) &&
                    DeviceUtil.isOneByteChar(Form.Email)
               )
            {
                // HasError is true on a fresh form, because the Form initializer assigns Email
                // through its setter and the empty string fails Required. It stays true until a
                // valid new address is entered. OldEmail is never passed to Validate, so its
                // attributes add nothing here.
                if (Form.HasError)
                {
                    StringBuilder errorMessage = new StringBuilder();
                    // Each property's messages are joined with newlines and each property gets its
                    // own line, so every recorded message appears in one toast.
                    Form.CurrentErrors.ToList().ForEach(item => errorMessage.AppendLine(string.Join("\n", item.Value)));

                    // ToastConfig holds static defaults, so these settings also apply to any later
                    // toast shown through the library.
                    ToastConfig.DefaultPosition = ToastPosition.Top;
                    ToastConfig.DefaultBackgroundColor = Color.FromArgb(231, 76, 60);
                    ToastConfig.DefaultMessageTextColor = Color.White;
                    AcrDialog.Toast(errorMessage.ToString(), TimeSpan.FromSeconds(5));
                }
                else
                {

                    // A failed connectivity check ends the command without showing a message of
                    // its own here.
                    if (await DeviceUtil.CheckConnectingNetwork(Dialog, false) == false)
                    {
                        return;
                    }
                    else
                    {
                        if (await Dialog.DisplayAlertAsync("確認", "変更してよろしいですか？", "OK", "キャンセル"))
                        {
                            try
                            {
                                // Because of the using block, the loading dialog is disposed when
                                // the request finishes or throws, before any catch handler shows
                                // its alert.
                                using (var loadingDialog = AcrDialog.Loading("通信中...", null, null, true, MaskType.None))
                                {
                                    var accountApi = new AccountApi(Config.WebApiBaseUrl, Config.ApiKey);
                                    var dataUtil = new DataUtil(Config.DatabaseFilePath);
                                    var logineUser = dataUtil.CurrentLoggedInInfo;
                                    // ChangeEmail's boolean result decides between the success
                                    // path and the generic failure alert.
                                    if (await accountApi.ChangeEmail(logineUser.UserId, Form.Email))
                                    {
                                        App.reDirectFlg = true;//beta1.0.6 メールからアプリ起動するとのときに、ディープリンクでのページ遷移実行をブロックする

                                        await Dialog.DisplayAlertAsync("アプリを終了させずにメールを確認して下さい", 
                                            "新しいメールアドレス宛に、変更完了手順を記載したメールを送信しました。\n\nこの画面の「OK」ボタンを押した後、ハンターゴーアプリを終了させずにメールアプリを起動して下さい。\u3000受信したメールの記載の内容にしたがって変更を完了して下さい。", "OK");                                        

                                        //アプリ内のDBに保存してある
                                        LoginSettings ChangeAccountInfo = new LoginSettings();
                                        ChangeAccountInfo.Email = Form.Email;
                                        // Only Email is set on a new LoginSettings before it is
                                        // handed to ChangeEmailInfo.
                                        dataUtil.ChangeEmailInfo = ChangeAccountInfo;


                                        // Navigation back happens only after the user dismisses
                                        // the instruction alert.
                                        await Nav.GoBackAsync();
                                    }
                                    else
                                    {
                                        await Dialog.DisplayAlertAsync("エラー", "メールアドレスを変更できませんでした。\r\n 再度お試しください。", "OK");
                                    }
                                }
                            }
                            catch(System.Net.Http.HttpRequestException e)
                            {
                                // For HTTP failures, the exception's own message is shown instead
                                // of the generic text.
                                await Dialog.DisplayAlertAsync("エラー", e.Message, "OK");
                            }
                            catch (Exception)
                            {
                                await Dialog.DisplayAlertAsync("エラー", "メールアドレスを変更できませんでした。\r\n 再度お試しください。", "OK");
                            }
                        }
                    }
                }
            }
            else
            {
                // This branch runs only when at least one field fails the one-byte check, so one
                // of the three prefixes is always chosen before the shared suffix is appended.
                string result = "";

                if (
                        (DeviceUtil.isOneByteChar(Form.OldEmail) == false) &&
                        (DeviceUtil.isOneByteChar(Form.Email) == false)
                   )
                {
                    result = "両方のメールアドレス";
                }
                else if (DeviceUtil.isOneByteChar(Form.OldEmail) == false)
                {
                    result = "現在のメールアドレス";
                }
                else if (DeviceUtil.isOneByteChar(Form.Email) == false)
                {
                    result = "新しいメールアドレス";
                }
                result += "に全角文字等の不正な文字があります。";


                ToastConfig.DefaultPosition = ToastPosition.Top;
                ToastConfig.DefaultBackgroundColor = Color.FromArgb(231, 76, 60);
                ToastConfig.DefaultMessageTextColor = Color.White;
                AcrDialog.Toast(result, TimeSpan.FromSeconds(5));

            }
        }));

        public void Initialize(INavigationParameters parameters)
        {

            // 遷移先パラメータ受け取り
            var mode = parameters.GetNavigationMode();
            // The current address is read from the local database only for a New navigation.
            if (mode == NavigationMode.New)
            {
                var Model = new DataUtil(Config.DatabaseFilePath);
                var _account = Model.CurrentLoggedInInfo;
                this.Form.OldEmail = _account.Email;
            }
            else
            {
                // Any other navigation mode, such as returning to this page, throws here.
                throw new NotSupportedException();
            }

        }

        /// <summary>
        /// A new FontSizeModel is built on every read, based on the current platform.
        /// </summary>
        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());


        public FormModel Form
        {
            // Setting the initial values in the object initializer runs the property setters,
            // which is what triggers the first Email validation.
            get => _Form ?? (_Form = new FormModel { 
                    OldEmail = string.Empty,
                    Email = string.Empty
                });
            set => SetProperty(ref _Form, value);
        }

        FormModel _Form;

        /// <summary>
        /// Holds both addresses and a per-property error list that Post reads through HasError and
        /// CurrentErrors.
        /// </summary>
        public class FormModel : BindableBase
        {
            private string _OldEmail;
            [Required(AllowEmptyStrings = false, ErrorMessage = "現在のメールアドレスを入力してください")]
            [EmailAddress(ErrorMessage = "現在のメールアドレス形式が間違っているか、不正な文字があります")]
            public string OldEmail
            {
                // The getter never returns null, so the one-byte check and the API call always
                // receive a string.
                get => this._OldEmail ?? (_OldEmail = string.Empty);
                set => SetProperty(ref this._OldEmail, value);
            }

            private string _Email;
            [Required(AllowEmptyStrings = false, ErrorMessage = "新しいメールアドレスを入力してください")]
            [EmailAddress(ErrorMessage = "新しいメールアドレス形式が間違っているか、不正な文字があります")]
            public string Email
            {
                get => this._Email ?? (_Email = string.Empty);
                set
                {
                    // The value is stored before it is validated, so an invalid address is still
                    // kept and sent to the bindings.
                    SetProperty(ref this._Email, value);
                    // 更新と同時にバリデーションチェック
                    this.Validate(nameof(this.Email), value);
                }
            }
            void Validate(string PropertyName, object Value)
            {
                // バリデーションチェックのためのコンテキストを作る
                var context = new ValidationContext(this) { MemberName = PropertyName };

                // バリデーション結果返却用のコレクションを作る
                var resultList = new List<ValidationResult>();

                // チェック
                var isValid = Validator.TryValidateProperty(
                    Value,
                    context,
                    resultList);

                // 正常な値が入力されたらエラー一覧からは削除
                if (isValid)
                {
                    if (this.CurrentErrors.ContainsKey(PropertyName))
                    {
                        this.CurrentErrors.Remove(PropertyName);
                    }
                }

                // エラーがあった場合はエラーメッセージを更新
                else
                {
                    if (!this.CurrentErrors.ContainsKey(PropertyName))
                    {
                        this.CurrentErrors.Add(PropertyName, new List<string>());
                    }

                    // Clearing the list before adding keeps messages from piling up over repeated
                    // edits.
                    this.CurrentErrors[PropertyName].Clear();

                    resultList.ForEach(error => this.CurrentErrors[PropertyName].Add(error.ErrorMessage));
                }
            }

            /// <summary>
            /// The dictionary is keyed by property name. A key is present only while that property
            /// has at least one error.
            /// </summary>
            public readonly Dictionary<string, List<string>> CurrentErrors = new Dictionary<string, List<string>>();

            /// <summary>
            /// This is true whenever any key remains, which is why Validate removes keys instead of
            /// leaving empty lists.
            /// </summary>
            public bool HasError => this.CurrentErrors.Any();

        }
    }
}
