/*
 * Backs the password reminder screen with an email form that validates itself through its data
 * annotation attributes on every assignment, plus a Post command that runs the send flow. Sending
 * passes three gates in order (a single-byte character check, the form's recorded errors, then a
 * network check) before calling the account API under a loading indicator. On a successful reply
 * the address is saved to the local database, an instruction alert is shown and the app navigates
 * to Login. The static App.ReminderEmail and App.reDirectFlg values are also written here.
 */
using Acr.UserDialogs;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BraneNix.MobileApp.ViewModels
{
    public class PasswordReminderViewModel : ViewModelBase
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;

        public PasswordReminderViewModel(INavigationService navigationService,
            IPageDialogService dialogService,
            IUserDialogs acrDialog)
            : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {

            // Prefilling runs only on a fresh navigation, so returning to this page by going back
            // leaves what the user typed untouched.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                DataUtil data = new DataUtil(Config.DatabaseFilePath);

                // Cleared on each new visit; PostExec sets it again just before the API call.
                App.ReminderEmail = "";
                if (data.CurrentUserInInfo != null)
                {
                    // Assigning runs validation, so the empty string records the Required error
                    // and HasError stays true until a valid address is entered.
                    Form.Email = "";
                    // Prefills only when the stored email is non-empty and the stored isCheck flag
                    // is set; trimming removes surrounding spaces before validation runs.
                    if (!string.IsNullOrEmpty(data.CurrentUserInInfo.Email) && data.CurrentUserInInfo.isCheck)
                    {
                        Form.Email = data.CurrentUserInInfo.Email.Trim();
                    }

                }
            }

            base.OnNavigatedTo(parameters);
        }

        public FontSizeModel FontSize
        {
            get
            {
                // A new model is built from the current platform on each read.
                return new FontSizeModel(DeviceUtil.GetPlatform());

            }
        }

        private DelegateCommand _Post;
        /// <summary>
        /// Created lazily on first access and cached, so every binding gets the same command
        /// instance.
        /// </summary>
        public DelegateCommand Post =>
            _Post ?? (_Post = new DelegateCommand(async () =>
               {
                   await PostExec();
               }));


        async Task PostExec()
        {

            // This check comes before the annotation errors, so an address with full-width
            // characters gets this toast instead of the validation messages.
            if (DeviceUtil.isOneByteChar(Form.Email))
            {
                if (this.Form.HasError)
                {
                    StringBuilder errorMessage = new StringBuilder();
                    // Each property's messages are joined by newlines and appended as one line;
                    // for example, an empty Email yields only the Required message.
                    this.Form.CurrentErrors.ToList().ForEach(item => errorMessage.AppendLine(string.Join("\n", item.Value)));
                    // ToastConfig defaults are static, so these settings remain in effect for
                    // later toasts.
                    ToastConfig.DefaultPosition = ToastPosition.Top;
                    ToastConfig.DefaultBackgroundColor = Color.FromArgb(231, 76, 60);
                    ToastConfig.DefaultMessageTextColor = Color.White;
                    this.AcrDialog.Toast(errorMessage.ToString(), TimeSpan.FromSeconds(5));
                }
                else
                {
                    // When this returns false, nothing further happens in this method.
                    bool connectChk = await DeviceUtil.CheckConnectingNetwork(Dialog, false);

                    if (connectChk)
                    {

                        // Stays false when either catch runs, so a failed request skips the saving
                        // and navigation below.
                        var isAlert = false;
                        // The catch alerts are awaited inside this using block, so the loading
                        // indicator closes only after they are dismissed.
                        using (var progress = AcrDialog.Loading("通信中...", null, null, true, MaskType.Clear))
                        {
                            try
                            {
                                // Set before the call, so it keeps the address even if the request
                                // throws.
                                App.ReminderEmail = Form.Email;

                                isAlert = await new AccountApi(Config.WebApiBaseUrl, Config.ApiKey).PasswordReminder(Form.Email);
                            }
                            catch (HttpRequestException ex)
                            {
                                // HTTP failures show the exception's own message; any other
                                // exception shows a fixed message asking the user to retry from a
                                // place with better connectivity.
                                await Dialog.DisplayAlertAsync("エラー", ex.Message, "OK");
                            }
                            catch (Exception)
                            {
                                await Dialog.DisplayAlertAsync(
                                                 "エラー",
                                                 "通信中にエラーが発生しました。\n\n通信状況の良い場所に移動して、再度お試しください。",
                                                 "OK");
                            }
                        }

                        if (isAlert)
                        {
                            // The existing user record is updated only if one exists, while the
                            // reminder settings are written on every successful reply.
                            DataUtil data = new DataUtil(Config.DatabaseFilePath);
                            var user = data.CurrentUserInInfo;
                            if (user != null)
                            {
                                user.ResetEmail = Form.Email;
                                data.CurrentUserInInfo = user;
                            }
                            App.reDirectFlg = true;
                            var login = new LoginSettings();
                            login.Email = Form.Email;
                            data.PasswordReminderInfo = login;
                            await Dialog.DisplayAlertAsync(
                                            "アプリを終了させずにメールを確認して下さい",
                                            "パスワード再設定用のメールを送信しました。" +
                                            "\n\n" +
                                            "この画面の「OK」ボタンを押した後、このアプリを終了させずにメールアプリを起動して下さい。　受信したメールの記載の内容にしたがって操作して下さい。",
                                            "OK");

                            // Read after the alert has been awaited, so navigation to Login
                            // happens only if the flag is still true at that point.
                            if (App.reDirectFlg)
                            {
                                await Nav.NavigateAsync("branenix:///NavigationPage/Login");
                            }
                        }

                    }
                }
            }
            else
            {
                string msg = "";

                if (!DeviceUtil.isOneByteChar(Form.Email))
                {
                    msg = "メールアドレス";
                }

                msg += "に全角文字等の不正な文字があります。";
                ToastConfig.DefaultPosition = ToastPosition.Top;
                ToastConfig.DefaultBackgroundColor = Color.FromArgb(231, 76, 60);
                ToastConfig.DefaultMessageTextColor = Color.White;
                this.AcrDialog.Toast(msg, TimeSpan.FromSeconds(5));
            }

        }


        private FormModel _Form;
        public FormModel Form
        {
            // Lazy creation goes through the Email setter, so a fresh form already holds the
            // Required error.
            get => _Form ?? (_Form = new FormModel() { Email = string.Empty });
            set => SetProperty(ref _Form, value);
        }


        public class FormModel : BindableBase
        {

            private string _Email;
            [Required(ErrorMessage = "メールアドレスを入力してください")]
            [EmailAddress(ErrorMessage = "メールアドレス形式が間違っているか、不正な文字があります")]
            public string Email
            {
                get => _Email ?? (_Email = string.Empty);
                set
                {

                    this.SetProperty(ref _Email, value);

                    // Runs on every assignment after the value is stored, so CurrentErrors always
                    // reflects the latest Email.
                    Validate(nameof(Email), value);

                }
            }


            /// <summary>
            /// Checks the named property against its data annotation attributes. Success removes
            /// that property's entry; failure replaces its messages. For example, "abc" passes
            /// Required but fails EmailAddress, leaving one message.
            /// </summary>
            private void Validate(string PropertyName, object value)
            {
                ValidationContext context = new ValidationContext(this)
                {
                    MemberName = PropertyName
                };

                var results = new List<ValidationResult>();

                if (Validator.TryValidateProperty(value, context, results))
                {
                    if (CurrentErrors.ContainsKey(PropertyName))
                        CurrentErrors.Remove(PropertyName);
                }
                else
                {
                    if (!CurrentErrors.ContainsKey(PropertyName))
                        CurrentErrors.Add(PropertyName, new List<string>());
                    // Clearing first keeps one list per property, so messages never pile up across
                    // edits.
                    CurrentErrors[PropertyName].Clear();
                    results.ForEach(error => CurrentErrors[PropertyName].Add(error.ErrorMessage));
                }

            }

            /// <summary>
            /// True while any property has at least one recorded error.
            /// </summary>
            public bool HasError => this.CurrentErrors.Any();

            public readonly Dictionary<string, List<string>> CurrentErrors = new Dictionary<string, List<string>>();

        }

    }
}
