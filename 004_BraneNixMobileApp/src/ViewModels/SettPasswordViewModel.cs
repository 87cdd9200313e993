/*
 * Runs a password-change screen. The Post command calls PostExec. PostExec first checks that all
 * three fields hold only single-byte characters, and if any do not, it shows a toast naming the
 * bad fields. Next it shows any validation messages kept in the nested FormModel, checks the
 * network, asks the user to confirm, and calls AccountApi.ChangePassword with the email from the
 * local login record. On success, the new password is also written into both locally stored
 * records. FormModel checks each property every time it is set, using its data-annotation
 * attributes, and keeps the messages per property in CurrentErrors, which HasError reads.
 */
using Acr.UserDialogs;
using BraneNix.Lib.Client.WebApi;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Auth;
using Prism.Mvvm;
using BraneNix.Lib.Client.Model;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// パスワード変更ページのViewModel
    /// </summary>
    public class SettPasswordViewModel : ViewModelBase
    {
        #region プライベート変数

        #region サービス関連

        readonly INavigationService Nav;            //ナビゲーションサービス
        readonly IPageDialogService Dialog;         //ダイアログ表示サービス
        readonly IUserDialogs AcrDialog;            //Loading表示用
        #endregion

        #region Binding用

        /// <summary>
        /// パスワード変更コマンド変数
        /// </summary>
        private DelegateCommand _Post;

        /// <summary>
        /// フォーム情報変数
        /// </summary>
        private FormModel _Form;
        #endregion

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettPasswordViewModel(INavigationService navigationService , IPageDialogService dialogService , IUserDialogs acrDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
        }

        #region Binding用

        /// <summary>
        /// パスワード変更処理コマンド
        /// </summary>
        public DelegateCommand Post
            => _Post ?? (_Post = new DelegateCommand(async () =>
            {
                // DelegateCommand runs this async lambda without awaiting it, so the command
                // returns before PostExec finishes.
                await PostExec();
            }));

        /// <summary>
        /// パスワード変更処理実行
        /// </summary>
        private async Task PostExec()
        {
            //受け取ったパスが全角じゃなかったら処理開始
            if(DeviceUtil.isOneByteChar(Form.OldPassword) && DeviceUtil.isOneByteChar(Form.Password) && DeviceUtil.isOneByteChar(Form.PasswordConfirm))
            {
                //汎用エラーチェック
                if (Form.HasError)
                {
                    //エラーメッセージを表示する変数
                    var errorMessage = new StringBuilder();

                    //エラーが起きているフォームのメッセージを追加する
                    Form.CurrentErrors.ToList().ForEach(item =>
                        errorMessage.AppendLine(string.Join("\n", item.Value))
                    );

                    //Toastの標準設定
                    ToastConfig.DefaultPosition = ToastPosition.Bottom;
                    // ToastConfig defaults are static, so these settings also stay in effect for
                    // toasts shown later anywhere in the app.
                    ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                    ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                    // Each failing property adds its messages joined by newlines, then a line
                    // break, so each property's messages start on a new line of the toast. The
                    // return stops the API call from running while any field is invalid.
                    AcrDialog.Toast(errorMessage.ToString(), TimeSpan.FromSeconds(3));
                    return;
                }

                //通信環境がない場合は処理を終了する
                if (!await DeviceUtil.CheckConnectingNetwork(Dialog, false))
                    return;

                //確認メッセージを表示する
                if(await Dialog.DisplayAlertAsync("確認", "変更してよろしいですか？", "OK" , "キャンセル"))
                {
                    //エラー判定用
                    bool resultFlag = default(bool);
                    // If ChangePassword returns false, the user sees the wrong-current-password
                    // alert. Any exception thrown while loading, calling the API or using the
                    // local database shows the generic communication alert instead.
                    try
                    {

                        //ループプログレスダイアログ
                        var progressDialog = AcrDialog.Loading("通信中...", null, null, true, MaskType.Black);

                        // Disposing the loading dialog here, before the result alert, keeps the
                        // mask from covering that alert. This also happens when an exception
                        // leaves the block.
                        using (progressDialog)
                        {
                            //API用インスタンス生成
                            var api = new AccountApi(Config.WebApiBaseUrl, Config.ApiKey);

                            //データベース用クラスをインスタンス化
                            DataUtil data = new DataUtil(Config.DatabaseFilePath);

                            //ローカルデータベースにあるログイン情報を取得
                            LoginSettings logInfo = data.CurrentLoggedInInfo;

                            //パスワード変更処理
                            resultFlag = await api.ChangePassword(logInfo.Email, Form.OldPassword , Form.Password);
                            
                            //ローカルに保存されている情報も変更する
                            if (resultFlag)
                            {
                                // The login record and the user record both hold the password.
                                // Each is read, changed and assigned back through its DataUtil
                                // property, and only after the server accepted the change.
                                logInfo.Password = Form.Password;
                                data.CurrentLoggedInInfo = logInfo;
                                var userInfo = data.CurrentUserInInfo;
                                userInfo.Password = Form.Password;
                                data.CurrentUserInInfo = userInfo;
                            }

                            //Formのデータを空にする
                            Form.OldPassword = string.Empty;
                            // Clearing goes through the setters, which validate again. Empty
                            // values fail Required, so CurrentErrors is filled again. This runs
                            // whether or not the API call succeeded, but it is skipped if an
                            // exception is thrown before it.
                            Form.Password = string.Empty;
                            Form.PasswordConfirm = string.Empty;
                        }
                        
                        //変更が完了出来た場合
                        if (resultFlag)
                        {
                            //パスワード変更完了アラートを表示する
                            await Dialog.DisplayAlertAsync("パスワード変更", "パスワードの変更を\r\n完了しました。", "OK");
                        }
                        //変更が完了出来なかった場合
                        else
                        {
                            //エラーアラートを表示する
                            await Dialog.DisplayAlertAsync("エラー", "パスワードを変更できませんでした。\n現在のパスワードが間違っています。", "OK");
                        }
                    }
                    catch
                    {
                        //エラーメッセージを表示する
                        await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました。\n\n通信状況の良い場所に移動して、再度お試しください。", "OK");
                    }    
                }
            }
            //1バイトの文字じゃない場合
            else
            {
                //エラーメッセージを宣言
                string errorMessage = "";

                //1個もあっていない場合
                if (!DeviceUtil.isOneByteChar(Form.OldPassword) && !DeviceUtil.isOneByteChar(Form.Password) && !DeviceUtil.isOneByteChar(Form.PasswordConfirm))
                {
                    // Checks run from most to fewest failing fields, and the first match wins. The
                    // all-three check must come first, because that case would also match every
                    // pair condition. Example: OldPassword and PasswordConfirm fail but Password
                    // passes. The second condition is false because Password passes, the third is
                    // true, and the prefix becomes "現在と確認用パスワード".
                    errorMessage = "全てのパスワード";
                }
                else if(!DeviceUtil.isOneByteChar(Form.OldPassword) && !DeviceUtil.isOneByteChar(Form.Password))
                {
                    errorMessage = "現在と新しいパスワード";
                }
                else if(!DeviceUtil.isOneByteChar(Form.OldPassword) && !DeviceUtil.isOneByteChar(Form.PasswordConfirm))
                {
                    errorMessage = "現在と確認用パスワード";
                }
                else if(!DeviceUtil.isOneByteChar(Form.Password) && !DeviceUtil.isOneByteChar(Form.PasswordConfirm))
                {
                    errorMessage = "新しいパスワードの両方";
                }
                else if(!DeviceUtil.isOneByteChar(Form.OldPassword))
                {
                    errorMessage = "現在のパスワード";
                }
                else if(!DeviceUtil.isOneByteChar(Form.Password))
                {
                    errorMessage = "新しいパスワード";
                }
                else if(!DeviceUtil.isOneByteChar(Form.PasswordConfirm))
                {
                    errorMessage = "確認用パスワード";
                }

                //エラーメッセージに追加文を加える
                errorMessage += "に全角文字等の不正な文字があります。";

                //Toastの標準設定
                ToastConfig.DefaultPosition = ToastPosition.Bottom;
                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                // This toast stays for 5 seconds, while the validation toast stays for 3. It uses
                // the same static colour and position defaults.
                AcrDialog.Toast(errorMessage, TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>
        /// Each read builds a new FontSizeModel from the current platform.
        /// </summary>
        public FontSizeModel FontSize { get => new FontSizeModel(DeviceUtil.GetPlatform()); }
        #endregion

        #region プロパティ

        /// <summary>
        /// フォーム情報を書き換えるプロパティ
        /// </summary>
        public FormModel Form
        {
            // The object initializer runs each setter, so Validate runs right away and Required
            // rejects the empty strings. A new form therefore already has errors for all three
            // properties, and pressing Post before typing shows the "please enter" messages.
            get => _Form ?? (_Form = new FormModel() {
                OldPassword = string.Empty,
                Password = string.Empty,
                PasswordConfirm = string.Empty });
            // SetProperty raises the change notification so bindings pick up the new form. A
            // replacing FormModel brings its own CurrentErrors.
            set => SetProperty(ref _Form, value);
        }
        #endregion

        /// <summary>
        /// フォーム情報クラス
        /// </summary>
        public class FormModel : BindableBase
        {
            #region プライベート変数

            /// <summary>
            /// 旧パスワードフォーム変数
            /// </summary>
            private string _OldPassword;

            /// <summary>
            /// パスワードフォーム変数
            /// </summary>
            private string _Password;

            /// <summary>
            /// パスワード確認用フォーム変数
            /// </summary>
            private string _PasswordConfirm;

            #endregion

            #region プロパティ

            /// <summary>
            /// 旧パスワード値を変更するプロパティ
            /// </summary>
            [Required(ErrorMessage = "現在のパスワードを入力してください")]
            public string OldPassword
            {
                // The getter never returns null. A null backing field becomes an empty string, so
                // the single-byte checks and the API call always get a string.
                get => _OldPassword ?? (_OldPassword = string.Empty);
                set
                {
                    SetProperty(ref _OldPassword, value);
                    Validate(nameof(OldPassword), value);
                }
            }

            /// <summary>
            /// パスワードを値を変更するプロパティ
            /// </summary>
            [Required(ErrorMessage = "新しいパスワード入力してください")]
            [RegularExpression(@"^(?=.*?[a-z])(?=.*?\d)(?=.*?[!-\/:-@[-`{-~])[!-~]{8,100}$", ErrorMessage = "英字・数字・記号を含む8文字以上で入力してください")]
            public string Password
            {
                // The Password pattern needs at least one lowercase ASCII letter, one digit and
                // one ASCII symbol, in 8 to 100 printable ASCII characters with no space.
                // Uppercase letters are allowed but not required. For example, "abc12345!" passes
                // and "ABC12345!" fails.
                get => _Password ?? (_Password = string.Empty);
                set
                {
                    SetProperty(ref _Password, value);
                    // Validate on Password also checks PasswordConfirm again, so a mismatch error
                    // appears or clears whichever side is edited.
                    Validate(nameof(Password), value);
                }
            }

            /// <summary>
            /// パスワード確認用を値を変更するプロパティ
            /// </summary>
            [Required(ErrorMessage = "確認用パスワードを入力してください")]
            [Compare("Password", ErrorMessage = "新しいパスワードと確認用で、同じパスワードを入力してください")]
            public string PasswordConfirm
            {
                get => _PasswordConfirm ?? (_PasswordConfirm = string.Empty);
                set
                {
                    // The Compare attribute reads Password from this instance. The new value is
                    // checked against the Password already stored.
                    SetProperty(ref _PasswordConfirm, value);
                    Validate(nameof(PasswordConfirm), value);
                }
            }
            #endregion

            #region エラーに関するプロパティ

            /// <summary>
            /// ユーザー情報で発生しているエラーリスト
            /// </summary>
            public readonly Dictionary<string, List<string>> CurrentErrors = new Dictionary<string, List<string>>();

            /// <summary>
            /// プロパティにエラーがあるかどうかを取得する
            /// </summary>
            public bool HasError => CurrentErrors.Any();
            #endregion

            #region バリデート処理

            /// <summary>
            /// バリデート処理
            /// </summary>
            /// <param name="PropertyName">プロパティ名</param>
            /// <param name="Value">値</param>
            private void Validate(string PropertyName, object Value)
            {
                // MemberName makes the Validator apply only this property's attributes. The passed
                // Value is what gets checked, not the backing field.
                var vrcontext = new ValidationContext(this)
                {
                    MemberName = PropertyName
                };

                List<ValidationResult> results = new List<ValidationResult>();

                // TryValidateProperty fills results only with the failures. An empty string fails
                // Required alone, because a Required failure stops the other attributes from
                // running.
                if (Validator.TryValidateProperty(Value, vrcontext, results))
                {
                    if (CurrentErrors.ContainsKey(PropertyName))
                    {
                        // Removing the entry on success lets HasError become false once every
                        // property has passed.
                        CurrentErrors.Remove(PropertyName);
                    }
                }
                else
                {
                    if (!CurrentErrors.ContainsKey(PropertyName))
                    {
                        CurrentErrors.Add(PropertyName, new List<string>());
                    }

                    // Clearing before adding means the list holds only the messages from the
                    // latest check, so old ones do not pile up over repeated edits.
                    CurrentErrors[PropertyName].Clear();
                    results.ForEach(error =>
                    {
                        CurrentErrors[PropertyName].Add(error.ErrorMessage);
                    });
                }

                // Compare on PasswordConfirm depends on Password, so a change to Password checks
                // the stored confirmation again. Example: both are "abc12345!", then Password
                // becomes "abc12345?", and PasswordConfirm gets the Compare error without being
                // edited. The recursion stops because the nested call is for PasswordConfirm.
                if (PropertyName == nameof(Password))
                {
                    Validate(nameof(PasswordConfirm), PasswordConfirm);
                }
            }
            #endregion
        }
    }
}
