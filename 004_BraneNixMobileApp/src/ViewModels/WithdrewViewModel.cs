/*
 * Handles account withdrawal for the logged-in user. Prism calls Initialize once when the page is
 * created. It reads the current login and role through DataUtil, fills the form's OldEmail and
 * chooses between the general and business form flags. The Post command first checks the network
 * and asks for confirmation. It then calls AccountApi.WithdrawUser, calls DataUtil.LoggedOut, and
 * drops and recreates the local database. Last, it navigates to the login page with an absolute
 * path. The nested FormModel validates Email through data annotations and collects the messages in
 * CurrentErrors.
 */
using Acr.UserDialogs;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.WebApi;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using BraneNix.Lib.Client.Model;

namespace BraneNix.MobileApp.ViewModels
{
    public class WithdrewViewModel : ViewModelBase, IInitialize
    {
        #region private
        /// <summary>
        /// Nav is the same instance that the constructor also passes to the base class.
        /// </summary>
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        #endregion

        #region [PropertyChanged。フォーム表示切り替え]

        /// <summary>
        /// 一般ユーザー用フォーム表示フラグ
        /// </summary>
        private bool _GeneralFlg;
        /// <summary>
        /// 一般ユーザー用フォーム表示フラグ
        /// </summary>
        public bool GeneralFlg
        {
            // Initialize sets GeneralFlg and BusinessFlg as an opposite pair, so exactly one of
            // them is true.
            get { return _GeneralFlg; }
            set { SetProperty(ref _GeneralFlg, value); }
        }
        /// <summary>
        /// 法人ユーザー用フォーム表示フラグ
        /// </summary>
        private bool _BusinessFlg;
        /// <summary>
        /// 法人ユーザー用フォーム表示フラグ
        /// </summary>
        public bool BusinessFlg
        {
            get { return _BusinessFlg; }
            set { SetProperty(ref _BusinessFlg, value); }
        }
        #endregion

        #region [Commands。コマンドプロパティ]

        /// <summary>
        /// 退会するボタン
        /// </summary>
        private DelegateCommand _Post;
        /// <summary>
        /// 退会するボタン
        /// </summary>
        public DelegateCommand Post =>
            _Post ?? (_Post = new DelegateCommand(async () =>
            {

            // A new DataUtil is read on each tap, so the user data reflects the state at that
            // moment. A null userInfo only fails at the UserId access inside the try below, where
            // the generic error alert catches it.
            var DataUtil = new DataUtil(Config.DatabaseFilePath);
            var userInfo = DataUtil.CurrentLoggedInInfo;
            var userRole = DataUtil.CurrentUserRoleInInfo;

                //ネットワーク接続チェック
                if (await DeviceUtil.CheckConnectingNetwork(Dialog))
                {
                    // HttpRequestException shows its own message. Any other failure shows the
                    // generic retry message. The specific catch has to come before the general
                    // one.
                    try
                    {
                        // Only the OK answer returns true; on cancel nothing further happens.
                        if (await Dialog.DisplayAlertAsync("確認", "退会してよろしいですか？", "OK", "キャンセル"))
                        {
                            // Loading returns an IDisposable, so the indicator closes when this
                            // block exits, including on an exception. The alerts below then never
                            // appear under the spinner.
                            using (AcrDialog.Loading("通信中..."))
                            {
                                var accountApi = new AccountApi(Config.WebApiBaseUrl, Config.ApiKey);
                                // The server call runs first. If it throws, LoggedOut and the
                                // database reset are skipped and the local data stays as it was.
                                await accountApi.WithdrawUser(userInfo.UserId);
                                DataUtil.LoggedOut(userInfo.UserId);
                                // LoggedOut has already run against the existing database. The
                                // file is then removed, created and altered in that order.
                                var dbManager = new BraneNix.Lib.Client.Data.Database.DbManager(Config.DatabaseFilePath);
                                dbManager.RemoveDb();
                                dbManager.CreateDb();
                                dbManager.AlterDb();
                            }
                            await Dialog.DisplayAlertAsync("退会", "退会しました。", "OK");

                            // The leading slash makes this an absolute navigation, which replaces
                            // the navigation stack.
                            await Nav.NavigateAsync("/NavigationPage/Login");

                        }
                    }
                    catch (HttpRequestException ex)
                    {
                        await Dialog.DisplayAlertAsync("エラー", ex.Message, "OK");
                    }
                    catch (Exception)
                    {
                        await Dialog.DisplayAlertAsync("エラー", "退会処理時にエラーが発生しました。\r\n 再度お試しください。", "OK");
                    }
                }
            }));

        #endregion
        #region [Properties. プロパティ]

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
        /// フォーム
        /// </summary>
        private FormModel _Form;
        /// <summary>
        /// フォーム
        /// </summary>
        public FormModel Form
        {
            // Created on first read with empty strings, so bindings and Initialize never see a
            // null Form.
            get { return _Form ?? (_Form = new FormModel() { OldEmail = string.Empty, Email = string.Empty }); }
            set { SetProperty(ref _Form, value); }
        }

        #endregion
        #region [Constructors。コンストラクタ]
        public WithdrewViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;

        }

        public void Initialize(INavigationParameters parameters)
        {

            // Initialize runs once, before OnNavigatedTo, and reads the stored login and role.
            var DataUtil = new DataUtil(Config.DatabaseFilePath);
            var userInfo = DataUtil.CurrentLoggedInInfo;
            var userRole = DataUtil.CurrentUserRoleInInfo;

            // Only a New navigation is accepted. Any other mode throws NotSupportedException out
            // of Initialize.
            if (parameters.GetNavigationMode() == Prism.Navigation.NavigationMode.New)
            {
                Form.OldEmail = userInfo.Email;
            }
            else
            {
                throw new NotSupportedException();
            }

            // Role 4 or higher shows the business form: for example, role 4 gives BusinessFlg true
            // and GeneralFlg false. Role 3 gives the reverse.
            if (userRole.UserRole >= 4)
            {
                GeneralFlg = false;
                BusinessFlg = true;
            }
            else
            {
                GeneralFlg = true;
                BusinessFlg = false;
            }

        }
        #endregion




        #region [FormModel。フォームデータモデルクラス]
        /// <summary>
        /// Bindable form data whose Email setter feeds the Validate method below. Errors are kept
        /// as property name mapped to a list of messages.
        /// </summary>
        public class FormModel : BindableBase
        {
            /// <summary>
            /// 現在のメールアドレス
            /// </summary>
            private string _OldEmail;
            /// <summary>
            /// 現在のメールアドレス
            /// </summary>
            [Required(AllowEmptyStrings = false, ErrorMessage = "現在のメールアドレスを入力してください")]
            [EmailAddress(ErrorMessage = "現在のメールアドレス形式が間違っているか、不正な文字があります")]
            public string OldEmail
            {
                // The getter never returns null, because a null field is replaced by an empty
                // string on first read.
                get { return _OldEmail ?? (_OldEmail = string.Empty); }
                set { SetProperty(ref _OldEmail, value); }
            }

            /// <summary>
            /// メールアドレス
            /// </summary>
            private string _Email;
            /// <summary>
            /// メールアドレス
            /// </summary>
            [Required(AllowEmptyStrings = false, ErrorMessage = "新しいメールアドレスを入力してください")]
            [EmailAddress(ErrorMessage = "新しいメールアドレス形式が間違っているか、不正な文字があります")]
            public string Email
            {
                get { return _Email ?? (_Email = string.Empty); }
                // Validate runs after every assignment, even when SetProperty sees no change, so
                // CurrentErrors always matches the latest value.
                set { SetProperty(ref _Email, value); Validate(nameof(Email), value); }
            }


            #region バリデーション

            /// <summary>
            /// TryValidateProperty runs the property's attributes against the given value. Success
            /// removes the property's entry; failure replaces its message list. For example,
            /// setting Email to "abc" fails the EmailAddress attribute and stores its message under
            /// "Email". A later valid address removes the key.
            /// </summary>
            private void Validate(string PropertyName, object Value)
            {
                // 検証
                var validationContext = new ValidationContext(this)
                {
                    // プロパティの指定
                    MemberName = PropertyName,
                };
                var results = new List<ValidationResult>();
                if (Validator.TryValidateProperty(Value, validationContext, results))
                {
                    // エラーがなかった場合

                    if (CurrentErrors.ContainsKey(PropertyName))
                    {
                        CurrentErrors.Remove(PropertyName);
                    }
                }
                else
                {
                    // エラーがあった場合

                    if (!CurrentErrors.ContainsKey(PropertyName))
                    {
                        CurrentErrors.Add(PropertyName, new List<string>());
                    }

                    // The list is cleared first so messages from an earlier failure do not pile
                    // up.
                    CurrentErrors[PropertyName].Clear();
                    results.ForEach(error =>
                    {
                        // エラーを追加
                        CurrentErrors[PropertyName].Add(error.ErrorMessage);
                    });

                }
            }

            #region Implementation of INotifyDataErrorInfo
            /// <summary>
            /// エラーがあるかを調べます
            /// </summary>
            public bool HasError
            {
                get
                {
                    // HasError stays true while any property key remains. It is computed on each
                    // read and raises no change notification itself.
                    return CurrentErrors.Any();
                }
            }

            /// <summary>
            /// エラーのリストを取得します
            /// </summary>
            public readonly Dictionary<string, List<string>> CurrentErrors = new Dictionary<string, List<string>>();

            #endregion

            #endregion
        }
        #endregion


    }
}
