/*
 * View model for the screen where a newly registered user confirms their account by choosing a
 * password. On arrival it fills the email and nickname, either from the server using a
 * registration key passed as a navigation parameter or from the pending new-user record stored
 * locally. The Post command checks the password on the device and then confirms the registration
 * with the server. It then signs in, stores the login settings, user record and access token, and
 * creates placeholder photos. After a data sync it clears the pending record and opens the diary
 * list. The unPost command asks for confirmation, discards the pending record and returns to the
 * login page.
 */
using Acr.UserDialogs;
using DeviceInfoDic;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using BraneNix.Lib.Core.Auth;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Text;
using System.ComponentModel.DataAnnotations;
using BraneNix.MobileApp.ViewModels;


namespace BraneNix.MobileApp.ViewModels
{
	public class ConfirmNewUserPasswordViewModel : ViewModelBase
	{
		private readonly INavigationService Nav;
		private readonly IPageDialogService Dialog;
		private readonly IUserDialogs AcrDialog;

        public ConfirmNewUserPasswordViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
		{
			Nav = navigationService;
			Dialog = dialogService;
			AcrDialog = acrDialog;
		}

		/// <summary>
		/// The loading overlay is disposed before any alert appears, so it only covers the network
		/// work in PostExec. On success the absolute URI replaces the navigation stack, and
		/// "from=Login" and "async" go to the diary list as parameters.
		/// </summary>
		public DelegateCommand Post => _Post ?? (_Post = new DelegateCommand(async() =>
        {
            bool result=false;
            using (AcrDialog.Loading("通信中...", null, null, true, MaskType.None)) { 
                result = await PostExec();
            }
            if (result)
            {
                await Dialog.DisplayAlertAsync("本登録", "本登録を完了しました。", "OK");
                App.reDirectFlg = false;
                var parameters = new NavigationParameters();
                parameters.Add("async", "async");
                parameters.Add("from","Login");
                await Nav.NavigateAsync("branenix:///Master/NavigationPage/DiaryList", parameters);
            }
        }));
		private DelegateCommand _Post;

		public DelegateCommand unPost =>
			_unPost ?? (_unPost = new DelegateCommand(async () =>
			{
				await unPostExec();
			}));
		private DelegateCommand _unPost;

		/// <summary>
		/// A new FontSizeModel is built for the current platform on every read; nothing is cached.
		/// </summary>
		public FontSizeModel FontSize
		{
			get
			{
				return new FontSizeModel(DeviceUtil.GetPlatform());
			}

		}

		/// <summary>
		/// Cancelling the alert leaves everything untouched. Confirming clears the stored pending
		/// registration, and the leading slash in the path makes Prism reset the stack to the login
		/// page.
		/// </summary>
		private async Task unPostExec()
		{            
            if (!await Dialog.DisplayAlertAsync("アラート", "登録処理を取り消します。\r\n本当によろしいですか。", "OK", "キャンセル"))
            {
                return;
            }
            var AppData = new DataUtil(Config.DatabaseFilePath);
            AppData.NewUserInInfo = null;
            await Nav.NavigateAsync("/NavigationPage/Login");
        }

		/// <summary>
		/// Returns true only when the registration is confirmed, the sign-in succeeds and the local
		/// data is stored and synced. Every failure has already shown its own toast or alert, so
		/// the caller simply does nothing on false.
		/// </summary>
		private async Task<bool> PostExec()
		{
            
			// Both password fields must pass the one-byte check before any other validation runs;
			// otherwise the else branch reports which of the fields failed.
			if (DeviceUtil.isOneByteChar(Form.PasswordConfirm) && DeviceUtil.isOneByteChar(Form.Password))
			{
                //バリデーション
                var errorMessage = new StringBuilder();
                // RegKey's getter never returns null, so Trim cannot fail here.
                if (String.IsNullOrEmpty(Form.RegKey.Trim()))
                {
                    // string.Join with a single string returns it unchanged, and AppendLine puts
                    // each message on its own line.
                    errorMessage.AppendLine(string.Join("\n", "受付番号が入力されていません。"));
                }

                // Lower-casing first means an upper-case letter also satisfies this check.
                bool isValuePass = Regex.IsMatch(Form.Password.ToLower(), @"[a-zA-Z]"); //半角英字チェック
                bool isValueNum= Regex.IsMatch(Form.Password, @"[0-9]"); //半角数字チェック
                bool isValueSym = Regex.IsMatch(Form.Password, @"[^0-9A-Za-z]"); //半角記号チェック
                // True when at least one character lies between '!' and '~', not when all do.
                bool isValueHankaku = Regex.IsMatch(Form.Password, @"[!-~]");
                bool isValueLength = Form.Password.Length >= 8; //8文字以上チェック


                // && binds tighter than ||, so the symbol rule fails only when there is no symbol
                // and at least one ASCII character. For "abcd1234" the letter, digit and length
                // checks pass but there is no symbol, so the password is rejected. HasError also
                // brings in the attribute rules on FormModel. For "ABCD123!" the checks here pass,
                // but the attribute pattern needs a lower-case letter, so Password has an error
                // entry and the password is still rejected.
                if (Form.HasError || !isValuePass || !isValueNum || !isValueSym && isValueHankaku || !isValueHankaku || !isValueLength)
                {
					// Each entry's value is a list, so Join puts that property's messages on
					// separate lines.
					Form.CurrentErrors.ToList().ForEach(item =>
					{
						errorMessage.AppendLine(string.Join("\n", item.Value));
					});

                    if (!isValuePass)
                    {
                        errorMessage.AppendLine(string.Join("\n", "半角英字が含まれていません。"));
                    }
                    if (!isValueNum)
                    {
                        errorMessage.AppendLine(string.Join("\n", "半角数字が含まれていません。"));
                    }
                    if (!isValueSym && isValueHankaku)
                    {
                        errorMessage.AppendLine(string.Join("\n", "半角記号が含まれていません。"));
                    }
                    if (!isValueHankaku)
                    {
                        errorMessage.AppendLine(string.Join("\n", "半角英数字・記号以外が含まれていま。"));
                    }
                    if (!isValueLength)
                    {
                        errorMessage.AppendLine(string.Join("\n", "8文字以上を設定してください。"));
                    }

                    // ToastConfig defaults are static, so these colours and this position persist
                    // for later toasts in the app.
                    ToastConfig.DefaultPosition = ToastPosition.Bottom;
                    ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                    ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                    AcrDialog.Toast(errorMessage.ToString(), TimeSpan.FromSeconds(3));
                    return false;
                }

                // The device-info dictionary goes with the sign-in request, and its "deviceID"
                // entry is read again when the user record is stored.
                var dic = DependencyService.Get<IDeviceInfoDic>().GetDeviceInfo();

                dic["appVersion"] = DeviceUtil.GetAppVersion();

                // Returns before any server call when the network check fails.
                if (!await DeviceUtil.CheckConnectingNetwork(Dialog, false))
                {
                    return false;
                }
                var accountApi = new AccountApi(Config.WebApiBaseUrl, Config.ApiKey);
                var result = await accountApi.ConfirmRegister(Form.RegKey, Form.Password);

                // Any reply other than "OK" is treated as an error text and shown as is in the
                // alert below.
                if (result == "OK")
                {
                    try
                    {
                        var signInResult = await accountApi.PasswordLogin(Form.Email, Form.Password, dic);
                        // The comparison ignores case, so "SUCCESS" or "success" both count.
                        if (signInResult.Result.ToLower() == "Success".ToLower())
                        {
                            var user = await accountApi.GetUser(signInResult.UserId);

                            var loginData = new LoginSettings() { UserId = user.UserId, Nickname = user.Nickname, Email = user.Email, Password = Form.Password, Realname = user.RealName };
                            var AppData = new DataUtil(Config.DatabaseFilePath);
                            await AppData.InsertOrUpdate(loginData);
                            // The previous current-user record must exist, because its agreement
                            // timestamps and role flag are copied into the new record.
                            var tmp = AppData.CurrentUserInInfo;
                            AppData.CurrentUserInInfo = new BraneNix.Lib.Client.Auth.UserSettings() { UserId = user.UserId, Email = user.Email, ResetEmail = "", Password = Form.Password, ResetPassword = "", DeviceID = dic["deviceID"], LoginStatus = true ,isCheck=true, AgreeDateTime=tmp.AgreeDateTime, AgreeOrganizDateTime=tmp.AgreeOrganizDateTime, RoleFlg=tmp.RoleFlg};
                            // The expiry is absolute UTC time. For example, expires_in of 3600
                            // gives one hour after now.
                            AppData.CurrentAccessToken = new Token() { AccessToken = signInResult.Token.access_token, RefreshToken = signInResult.Token.refresh_token, TokenExpire = DateTime.UtcNow.AddSeconds(signInResult.Token.expires_in) };

                            //画像準備
                            PrepairNoPhoto();

                            //データ同期
                            await DataSyncUtil.SyncData(user.UserId);
							// The pending registration is cleared only after the sync, so any
							// exception above leaves it in place.
							AppData.NewUserInInfo = null;
							return true;
                        }
                        else
                        {
                            
                            // A result starting with "a:" in either case is shown as an alert with
                            // the prefix removed, and the message about a wrong login ID or
                            // password is narrowed to a wrong password. A result shorter than two
                            // characters makes Substring throw, and the catch below reports it as
                            // a toast.
                            if(signInResult.Result.Substring(0,2).ToLower() == "a:")
                            {
                                string signResult = signInResult.Result.Substring(2).Replace("ログインID 又は パスワードが間違っています", "パスワードが間違っています");

                                await Dialog.DisplayAlertAsync("アラート", signResult, "OK");
                                await Dialog.DisplayAlertAsync("アラート", "この端末でアプリを使用したい場合は、「パスワードを忘れた場合」で、パスワードの変更を行ってください。\r\nパスワード変更した場合、既に使用中の端末はログイン画面に戻り、サーバーに送られていないデータは、引く次ぐ事はできません。", "OK");
                            }
                            else
                            {
                                // Any other failure text is shown as a red toast exactly as
                                // received.
                                var cts = signInResult.Result;
                                ToastConfig.DefaultPosition = ToastPosition.Bottom;
                                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                                AcrDialog.Toast(cts, TimeSpan.FromSeconds(3));
                            }

                            //ログイン失敗、メールアドレス、パスワードを間違っていたらここに入る。
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from sign-in, the user lookup, local storage, photo preparation
                        // or sync all end here, and the method returns false.
                        var exten = ex.Message;
                        AcrDialog.Toast("データ通信が、出来ていません。\r\n" + exten, TimeSpan.FromSeconds(3));
                    }

                }
                else
                {
                    await Dialog.DisplayAlertAsync("アラート", result, "OK");
                }
            }
            else
            {
                // The name of the failing field, or both fields, is put in front of the common
                // invalid-character message.
                string s = "";
                if(!DeviceUtil.isOneByteChar(Form.PasswordConfirm) && !DeviceUtil.isOneByteChar(Form.Password))
                {
                    s = "両方のパスワード";
                }
                else if(!DeviceUtil.isOneByteChar(Form.Password))
                {
                    s = "パスワード";
                }
                else if(!DeviceUtil.isOneByteChar(Form.PasswordConfirm))
                {
                    s = "確認用パスワード";
                }
                s += "に全角文字等の不正な文字があります。";
                
                ToastConfig.DefaultPosition = ToastPosition.Bottom;
                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                AcrDialog.Toast(s, TimeSpan.FromSeconds(5));
            }

			return false;
		}

        /// <summary>
        /// Being async void, the base call runs only after the awaited lookup completes. A "key"
        /// parameter means the registration key came in through navigation. Without one, the stored
        /// pending record must exist, because its fields are read directly.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            
            if (parameters.ContainsKey("key"))
            {
                string regKey = parameters["key"].ToString();
                
                using (AcrDialog.Loading("通信中...", null, null, true, MaskType.None))
                {
                    var api = new AccountApi(Config.WebApiBaseUrl, Config.ApiKey);
                    var data = await api.GetRegUser(regKey);
                    Form.RegKey = regKey;
                    Form.Email = data.Email;
                    Form.Nickname = data.Nickname;
                }
            }
            else
            {
                var AppData = new DataUtil(Config.DatabaseFilePath);
                var userInfo = AppData.NewUserInInfo;

                Form.Email = userInfo.Email;
                Form.Nickname = userInfo.Nickname;
            }
            base.OnNavigatedTo(parameters);
        }


        public FormModel Form
        {
            // The form is created lazily with empty email and nickname, so bindings never see
            // null.
            get { return _Form ?? (_Form = new FormModel() { Email = string.Empty, Nickname=string.Empty }); }
            set
            {
                SetProperty(ref _Form, value);
            }
        }
        private FormModel _Form;
        public class FormModel : BindableBase
        {
            public string Email { get { return _Email ?? (_Email = string.Empty); } set { SetProperty(ref _Email, value); } }
			private string _Email;
			public string Nickname { get { return _Nickname ?? (_Nickname = string.Empty); } set { SetProperty(ref _Nickname, value); } }
			private string _Nickname;

			/// <summary>
			/// Requires at least one lower-case letter, one digit and one ASCII symbol, and 8 to
			/// 100 printable ASCII characters in total.
			/// </summary>
			[Required(ErrorMessage = "パスワードを入力してください"), RegularExpression(@"^(?=.*?[a-z])(?=.*?\d)(?=.*?[!-\/:-@[-`{-~])[!-~]{8,100}$", ErrorMessage = "英字・数字・記号を含む8文字以上で入力してください")]
			public string Password { get { return _Password ?? (_Password = string.Empty); } set { SetProperty(ref _Password, value); Validate("Password", value); } }
			private string _Password;
			/// <summary>
			/// Compare reads Password from the same instance. The Password setter stores its value
			/// before validating, so the comparison sees the new password.
			/// </summary>
			[Required(ErrorMessage = "確認用パスワードを入力してください"), Compare("Password", ErrorMessage = "新しいパスワードと確認用で、同じパスワードを入力してください")]
			public string PasswordConfirm { get { return _PasswordConfirm ?? (_PasswordConfirm = string.Empty); } set { SetProperty(ref _PasswordConfirm, value); Validate("PasswordConfirm", value); } }
			private string _PasswordConfirm;
			public string RegKey { get { return _RegKey ?? (_RegKey = string.Empty); } set { SetProperty(ref _RegKey, value); } }
			private string _RegKey;


			/// <summary>
			/// Runs the property's data-annotation attributes. A pass removes the property's entry,
			/// and a failure replaces its old messages with the current ones.
			/// </summary>
			private void Validate(string PropertyName, object Value)
            {
                var context = new ValidationContext(this) { MemberName = PropertyName };
                var results = new List<ValidationResult>();
                if (Validator.TryValidateProperty(Value, context, results))
                {
                    if (CurrentErrors.ContainsKey(PropertyName)) { CurrentErrors.Remove(PropertyName); }
                }
                else
                {
                    if (!CurrentErrors.ContainsKey(PropertyName)) { CurrentErrors.Add(PropertyName, new List<string>()); }
                    CurrentErrors[PropertyName].Clear();
                    results.ForEach(error =>
                    {
                        CurrentErrors[PropertyName].Add(error.ErrorMessage);
                    });
                }

                // Changing Password re-runs the confirmation check, so a mismatch error appears or
                // clears without touching the confirmation field.
                if (PropertyName == "Password") Validate("PasswordConfirm", PasswordConfirm);
            }
            /// <summary>
            /// Entries are removed as soon as a property passes, so any remaining entry is a live
            /// error. Fields that were never set have no entry.
            /// </summary>
            public bool HasError => CurrentErrors.Any();
            public readonly Dictionary<string, List<string>> CurrentErrors = new Dictionary<string, List<string>>();
        }

		/// <summary>
		/// Copies embedded placeholder images for the empty-GUID photo into the user's folder, one
		/// per size, skipping files already present. S appears twice, so the second pass finds the
		/// file and skips it. The resource name is "BraneNix.MobileApp.Asset." plus the lower-cased
		/// file name. CreateNew is reached only after the Exists check, so it does not collide with
		/// an existing file.
		/// </summary>
		private void PrepairNoPhoto()
		{
			var userId = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;
			var imgMan = new ImageManager(Config.UserFilePath(userId));

			new List<PhotoSize> { PhotoSize.S, PhotoSize.S, PhotoSize.M, PhotoSize.Raw }.ForEach(size =>
			{
				var file = imgMan.PhotoFileInfo(Guid.Empty, size);
				if (!file.Exists)
				{
					var assembly = this.GetType().GetTypeInfo().Assembly;
					if (!file.Directory.Exists) { file.Directory.Create(); }
					using (var input = assembly.GetManifestResourceStream("BraneNix.MobileApp.Asset." + file.Name.ToLower()))
					{
						using (var output = file.Open(FileMode.CreateNew, FileAccess.Write, FileShare.None))
						{
							input.CopyTo(output);
						}
					}
				}
			});
		}
	}
}
