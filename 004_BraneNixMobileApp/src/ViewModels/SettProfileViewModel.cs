/*
 * Backs the profile-editing screen: when the page is shown it fetches the logged-in user's
 * nickname and real name from the account Web API into the nested form model, and the Post command
 * sends edits back. The form validates each property in its setter through data annotations and
 * records the messages in CurrentErrors, which PostExec reads through HasError before doing
 * anything else. Posting then needs a live network and the user's confirmation before it calls the
 * API. Only after that call returns does it write the new names to the locally stored login info
 * and the local user account record.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Data.Extension;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// アカウント情報編集
    /// </summary>
    public class SettProfileViewModel : ViewModelBase
    {
        readonly INavigationService Nav;
        readonly IPageDialogService Dialog;
        readonly IUserDialogs AcrDialog;

        public SettProfileViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog)
            : base(navigationService)
        {
            this.Nav = navigationService;
            this.Dialog = dialogService;
            this.AcrDialog = acrDialog;
        }

        /// <summary>
        /// Created on first access and then reused, so bindings see the same command instance.
        /// </summary>
        DelegateCommand _Post;
        public DelegateCommand Post =>
            _Post ?? (_Post = new DelegateCommand(async () =>
            {
                await PostExec();
            }));

        async Task PostExec()
        {
            // Because the setters validate, the initial empty values already fail Required, so
            // until OnNavigatedTo fills them, posting shows errors instead of calling the API.
            if (Form.HasError)
            {
                StringBuilder errorMessage = new StringBuilder();
                // Each property's messages are joined by newlines and ended with one, so Nickname
                // "ab" adds the three-character message as its own line.
                Form.CurrentErrors.ToList().ForEach(item =>
                {
                    errorMessage.AppendLine(string.Join("\n", item.Value));
                });
                // ToastConfig defaults are static, so this red, top-positioned styling also
                // applies to later toasts that don't set their own.
                ToastConfig.DefaultPosition = ToastPosition.Top;
                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;

                AcrDialog.Toast(errorMessage.ToString(), TimeSpan.FromSeconds(3));
                return;
            }
            if (await DeviceUtil.CheckConnectingNetwork(Dialog) == false)
            {
                return;
            }
            if (await Dialog.DisplayAlertAsync("確認", "変更してよろしいですか？", "OK", "キャンセル") == false)
            {
                return;
            }
            try
            {
                // The loading indicator is disposed when this block ends, so the completion alert
                // appears only after it has closed.
                using (var acrDialog = AcrDialog.Loading("通信中...", maskType: MaskType.None))
                {
                    var api = new AccountApi(Config.WebApiBaseUrl, Config.ApiKey);

                    DataUtil du = new DataUtil(Config.DatabaseFilePath);
                    var loggedInInfo = du.CurrentLoggedInInfo;
                    // If this call throws, the local updates below are skipped and the catch shows
                    // the communication error, so local data changes only after the server
                    // accepted the edit.
                    var parameter = await api.ChangeProfile(loggedInInfo.Email, Form.Nickname, Form.Realname);

                    loggedInInfo.Nickname = Form.Nickname;
                    du.CurrentLoggedInInfo = loggedInInfo;

                    // Localのデータも更新
                    loggedInInfo.Nickname = Form.Nickname;
                    loggedInInfo.Realname = Form.Realname;
                    du.CurrentLoggedInInfo = loggedInInfo;

                    // The local account record is loaded by UserId, changed and saved so that it
                    // matches the values sent to the server.
                    var user = new BraneNix.Lib.Core.Auth.UserAccount().Get(loggedInInfo.UserId, du.ConnectionString);
                    user.Nickname = Form.Nickname;
                    user.RealName = Form.Realname;
                    user.ChangeProfile(du.ConnectionString);

                    du = null;
                    loggedInInfo = null;
                }

                await Dialog.DisplayAlertAsync("完了", "変更しました。", "OK");
            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました。\n\n通信状況の良い場所に移動して、再度お試しください。", "OK");
                return;
            }
        }


        /// <summary>
        /// Runs when the page is shown; if the fetch fails, it shows an error and navigates back
        /// rather than leaving the screen with blank fields.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            var api = new AccountApi(Config.WebApiBaseUrl, Config.ApiKey);
            var du = new DataUtil(Config.DatabaseFilePath);
            var ls = du.CurrentLoggedInInfo;
            try
            {
                using (AcrDialog.Loading("通信中...", maskType: MaskType.None))
                {
                    var userInfo = await api.GetUser(ls.UserId);
                    // Assigning through the setters revalidates, so valid server values clear the
                    // initial Required errors.
                    this.Form.Nickname = userInfo.Nickname;
                    this.Form.Realname = userInfo.RealName;
                }
            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました。\n\n通信状況の良い場所に移動して、再度お試しください。", "OK");
                await Nav.GoBackAsync();
            }
        }

        public Lib.Client.Model.FontSizeModel FontSize
        {
            get
            {
                // A new model is built on each read, based on the current platform.
                return new Lib.Client.Model.FontSizeModel(DeviceUtil.GetPlatform());
            }
        }

        FormModel _Form;
        public FormModel Form
        {
            // Lazily created with empty strings; the initializer goes through the setters, so both
            // Required checks fail and CurrentErrors starts with two entries.
            get => _Form ?? (_Form = new FormModel()
            {
                Realname = string.Empty,
                Nickname = string.Empty,
            });
            set => SetProperty(ref _Form, value);
        }

        public class FormModel : BindableBase
        {
            private string _Nickname;
            [Required(ErrorMessage = "【ニックネーム】入力してください")]
            [MinLength(3, ErrorMessage = "【ニックネーム】3文字以上で入力してください")]
            public string Nickname
            {
                // Null is replaced by, and stored as, an empty string, so readers never get null.
                get { return _Nickname ?? (_Nickname = string.Empty); }
                set
                {
                    SetProperty(ref this._Nickname, value);
                    // Validation runs after SetProperty, so the bound UI shows the new value even
                    // when it is invalid.
                    Validate(nameof(Nickname), value);
                }
            }

            private string _Realname;
            [Required(ErrorMessage = "【本名】入力してください", AllowEmptyStrings = false)]
            public string Realname
            {
                get { return _Realname ?? (_Realname = string.Empty); }
                set
                {
                    SetProperty(ref this._Realname, value);
                    Validate(nameof(Realname), value);
                }
            }

            void Validate(string PropertyName, object Value)
            {
                // Only the attributes on the named member are checked, and they are checked
                // against the passed value.
                var context = new ValidationContext(this) { MemberName = PropertyName };
                var results = new List<ValidationResult>();
                if (System.ComponentModel.DataAnnotations.Validator.TryValidateProperty(Value, context, results))
                {
                    // A passing value removes the property's key, so HasError becomes false once
                    // every property passes.
                    if (CurrentErrors.ContainsKey(PropertyName))
                        CurrentErrors.Remove(PropertyName);
                }
                else
                {
                    if (!CurrentErrors.ContainsKey(PropertyName))
                        CurrentErrors.Add(PropertyName, new List<string>());
                    // Old messages are cleared before new ones are added, so a property holds only
                    // its latest failures; for example, Nickname "ab" holds just the MinLength
                    // message.
                    CurrentErrors[PropertyName].Clear();
                    results.ForEach(error => CurrentErrors[PropertyName].Add(error.ErrorMessage));
                }
            }

            /// <summary>
            /// True while any property has a failing value recorded.
            /// </summary>
            public bool HasError { get { return this.CurrentErrors.Any(); } }
            public readonly Dictionary<string, List<string>> CurrentErrors = new Dictionary<string, List<string>>();
        }
    }
}
