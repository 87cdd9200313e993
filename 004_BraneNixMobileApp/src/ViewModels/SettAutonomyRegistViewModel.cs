/*
 * A page model where the logged-in user applies to register with an organization by entering an
 * organization ID, a PIN and their real name. FormModel re-validates each field through its
 * data-annotation attributes whenever it is set and keeps the failures in CurrentErrors. Post
 * submits the form only when it has no errors and the network is reachable. It then asks for
 * confirmation, calls the organization API and, on success, saves the real name to the local login
 * record and goes back. Initialize, on a fresh navigation, pre-fills the real name from the
 * account API.
 */
using Acr.UserDialogs;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core.Auth;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace BraneNix.MobileApp.ViewModels
{
    public class SettAutonomyRegistViewModel : ViewModelBase, IInitialize
    {

        /// <summary>
        /// Bindable form state. Validation runs inside each setter after SetProperty, so
        /// CurrentErrors always reflects the latest assigned value of every property that has been
        /// set at least once.
        /// </summary>
        public class FormModel : BindableBase
        {
            string _OrganizaNumber;

            /// <summary>
            /// Accepts one to six digits, so "123456" passes and "1234567" fails. An empty string
            /// is rejected by Required, because RegularExpression lets empty values through.
            /// </summary>
            [Required(AllowEmptyStrings = false, ErrorMessage = "【自治体ID】入力してください")]
            [RegularExpression(@"^\d{1,6}$", ErrorMessage = "【自治体ID】数値を入力してください")]
            public string OrganizaNumber
            {
                get => _OrganizaNumber;
                set { SetProperty(ref _OrganizaNumber, value); Validate(nameof(OrganizaNumber), value); }
            }


            string _PassNumber;

            /// <summary>
            /// The PIN accepts one to four digits, so "0123" passes and "12345" fails.
            /// </summary>
            [Required(AllowEmptyStrings = false, ErrorMessage = "【暗証番号】入力してください")]
            [RegularExpression(@"^\d{1,4}$", ErrorMessage = "【暗証番号】数値を入力してください")]
            public string PassNumber
            {
                get => _PassNumber;
                set { SetProperty(ref _PassNumber, value); Validate(nameof(PassNumber), value); }
            }

            string _Realname;

            [Required(AllowEmptyStrings = false, ErrorMessage = "【本名】入力してください")]
            public string Realname
            {
                get => _Realname;
                set { SetProperty(ref _Realname, value); Validate(nameof(Realname), value); }
            }

            /// <summary>
            /// バリデーションを行う
            /// </summary>
            private void Validate(string PropertyName, object Value)
            {
                // Setting MemberName makes TryValidateProperty check only this property's
                // attributes against Value, not against the field's current contents.
                var context = new ValidationContext(this) { MemberName = PropertyName };
                var results = new List<ValidationResult>();

                if (!Validator.TryValidateProperty(Value, context, results))
                {
                    // エラーが見つかった場合
                    if (!CurrentErrors.ContainsKey(PropertyName))
                    {
                        CurrentErrors.Add(PropertyName, new List<string>());
                    }
                    // Old messages are cleared first so that repeated failing values replace the
                    // list instead of piling up duplicates.
                    CurrentErrors[PropertyName].Clear();
                    results.ForEach(error => CurrentErrors[PropertyName].Add(error.ErrorMessage));
                }
                else
                {
                    // エラーが見つからない場合
                    if (CurrentErrors.ContainsKey(PropertyName))
                    {
                        // Removing the key is what clears the error, since HasError counts keys
                        // rather than messages.
                        CurrentErrors.Remove(PropertyName);
                    }
                }
            }

            /// <summary>
            /// エラーがあるかどうかのDictionary
            /// </summary>
            public readonly Dictionary<string, List<string>> CurrentErrors = new Dictionary<string, List<string>>();

            /// <summary>
            /// エラーがあるかどうか
            /// </summary>
            public bool HasError => CurrentErrors.Any();



        }


        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;



        public SettAutonomyRegistViewModel(INavigationService navigationService ,
                                IPageDialogService dialogService,
                                IUserDialogs acrDialog
            ) : base(navigationService)
        {

            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;

        }

        /// <summary>
        /// A new FontSizeModel is built on every read, chosen by the current platform.
        /// </summary>
        public FontSizeModel FontSize
        {
            get => new FontSizeModel(DeviceUtil.GetPlatform());
        }

        FormModel _Form;
        public FormModel Form
        {
            // Created lazily with empty strings. Because the setters validate, a form the user
            // never touched already holds a Required error for all three fields, so Post shows
            // three messages instead of submitting.
            get => _Form ?? (_Form = new FormModel()
            {
                OrganizaNumber = string.Empty,
                PassNumber = string.Empty,
                Realname = string.Empty
            });
            set => SetProperty(ref _Form, value);
        }


        DelegateCommand _Post;
        /// <summary>
        /// Created once and cached. Each run goes through the same order: validation errors,
        /// network check, user confirmation, then the API call.
        /// </summary>
        public DelegateCommand Post => _Post ??
                    (_Post = new DelegateCommand(async () =>
                    {
                        if (Form.HasError)
                        {
                            var errorMessage = new StringBuilder();
                            // Each property with errors becomes one line in the toast, and its
                            // messages are joined by newlines.
                            Form.CurrentErrors.ToList().ForEach(item =>
                            {
                                errorMessage.AppendLine(string.Join("\n", item.Value));
                            });
                            // These ToastConfig defaults are static, so they also affect any toast
                            // shown later through the same library.
                            ToastConfig.DefaultPosition = ToastPosition.Top;
                            ToastConfig.DefaultBackgroundColor = Color.FromArgb(231, 76, 60);
                            ToastConfig.DefaultMessageTextColor = Color.White;
                            AcrDialog.Toast(errorMessage.ToString(), TimeSpan.FromSeconds(3));
                            return;
                        }

                        // Returns without further action when there is no connection. Any message
                        // to the user is left to CheckConnectingNetwork.
                        if (!await DeviceUtil.CheckConnectingNetwork(Dialog, UrlFlg: false))
                        {
                            return;
                        }
                        
                        if (!await Dialog.DisplayAlertAsync("確認","申請してよろしいですか？", "OK" ,"キャンセル"))
                        {
                            return;
                        }

                        // The loading indicator is disposed when the block exits, including on the
                        // early return after success and after a caught exception.
                        using (var loding = AcrDialog.Loading("通信中..."))
                        {
                            var WebApi = new OrganizationApi(Config.WebApiBaseUrl, Config.ApiKey);
                            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
                            // The user ID sent to the server comes from the login record stored in
                            // the local database.
                            LoginSettings userInfo = dataUtil.CurrentLoggedInInfo;
                            try
                            {
                                var res = await WebApi.RegisterMember(userInfo.UserId, Form.OrganizaNumber, Form.PassNumber, Form.Realname);
                                // Only HTTP 200 counts as success. Any other status shows the
                                // response body as the error text and leaves the user on the page.
                                if (res.StatusCode == HttpStatusCode.OK)
                                {
                                    // The real name is written back to the local record only after
                                    // the server has accepted the application.
                                    userInfo.Realname = Form.Realname;
                                    dataUtil.CurrentLoggedInInfo = userInfo;
                                    await Dialog.DisplayAlertAsync("完了", "登録申請しました。\r\n管理者が、登録を受理するまでお待ちください。", "OK");
                                    await Nav.GoBackAsync();
                                    return; 
                                }
                                var errMessage = await res.Content.ReadAsStringAsync();
                                await Dialog.DisplayAlertAsync("エラー", errMessage, "OK");
                            }
                            catch (Exception ex)
                            {
                                // Any exception from the call or from reading the response is
                                // logged by message only, and the user gets a generic retry
                                // prompt.
                                Trace.TraceError(ex.Message);
                                await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました。\n\n通信状況の良い場所に移動して、再度お試しください。", "OK");
                            }
                        }
                    }));



      

        /// <summary>
        /// Because this is async void, the caller cannot await it. Exceptions that escape, such as
        /// the NotSupportedException below, are not returned to the navigation code.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
         

            var mode = parameters.GetNavigationMode();
            if (await DeviceUtil.CheckConnectingNetwork(Dialog, UrlFlg: false))
            {

                // Only a new navigation is handled. Any other mode throws after the network check
                // has succeeded.
                if (mode == NavigationMode.New)
                {
                    DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
                    LoginSettings userInfo = dataUtil.CurrentLoggedInInfo;
                    var WebApi = new AccountApi(Config.WebApiBaseUrl, Config.ApiKey);
                    try
                    {
                        using (var loding = AcrDialog.Loading("通信中..."))
                        {
                            // Overwriting Form.Realname with the account's name also re-runs its
                            // validation, so a non-empty name clears the initial Required error.
                            var userAccount = await WebApi.GetUser(userInfo.UserId);
                            Form.Realname = userAccount.RealName;
                        }
                    }
                    catch (HttpRequestException ex)
                    {
                        await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました。\n\n通信状況の良い場所に移動して、再度お試しください。", "OK");
                        await Nav.GoBackAsync();
                    }


                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            else
            {
                // Without a connection the page is left immediately and no account data is loaded.
                await Nav.GoBackAsync();
            }
        }

    }
}
