/*
 * Lets the user write a notice with a title and body and send it to the team passed in on
 * navigation. Initialize takes the team from the "TeamParam" parameter. FormModel validates each
 * field against its data annotation attributes whenever the field is set, and keeps the messages
 * in CurrentErrors. The Send command either shows those messages in a toast or, when there are
 * none and the network is up, posts the notice through the web API and returns to the previous
 * page. The isExec flag stops a second Send from starting while one is running.
 */
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace BraneNix.MobileApp.ViewModels
{
    public class NotificationSendViewModel : ViewModelBase, IInitialize
    {

        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;

        #region Constructor
        public NotificationSendViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// フォントサイズ
        /// </summary>
        public FontSizeModel FontSize { get { return new FontSizeModel(DeviceUtil.GetPlatform()); } }


        /// <summary>
        /// Team the notice goes to; it is set once in Initialize, and Send reads its TeamId.
        /// </summary>
        public TeamModel SelectedTeam
        {
            get { return _SelectedTeam; }
            set { SetProperty(ref _SelectedTeam, value); }
        }
        private TeamModel _SelectedTeam;

        /// <summary>
        /// お知らせ情報(フォーム)
        /// </summary>
        public FormModel Form
        {
            get
            {
                // The object initializer runs the Title and Body setters with empty strings, so
                // both fail their Required check and a new form starts with two errors. HasError
                // stays true until both fields are filled.
                return _Form ?? (_Form = new FormModel()
                {
                    Body = string.Empty,
                    Title = string.Empty,
                });
            }
            set { SetProperty(ref _Form, value); }

        }
        private FormModel _Form;
        /// <summary>
        /// フォームクラス
        /// </summary>
        public class FormModel : BindableBase

        {
            /// <summary>
            /// エラー情報
            /// </summary>
            public readonly Dictionary<string, List<string>> CurrentErrors = new Dictionary<string, List<string>>();
          

            /// <summary>
            /// CurrentErrors maps a property name to its current messages; a property with no entry
            /// passed its last validation.
            /// </summary>
            private string _Title;

            /// <summary>
            /// Empty strings are rejected as well as null, and this message is what the toast
            /// shows.
            /// </summary>
            [Required(AllowEmptyStrings = false, ErrorMessage = "【件名】入力してください")]
            public string Title
            {
                get { return _Title; }
                // Validation runs after the value is stored, so invalid text is still kept.
                set { SetProperty(ref _Title, value); Validate(nameof(Title), value); }
            }

            private string _Body;
            

            [Required(AllowEmptyStrings = false, ErrorMessage = "【本文】入力してください")]
            public string Body
            {
                get { return _Body; }
                set { SetProperty(ref _Body, value); Validate(nameof(Body), value); }
            }


            /// <summary>
            /// Validates one property against its attributes using the value being set. On success
            /// its entry is removed; on failure the entry is created if needed and its messages are
            /// replaced by the new ones, so old messages never pile up.
            /// </summary>
            private void Validate(string PropertyName, object Value)
            {
                var context = new ValidationContext(this) { MemberName = PropertyName };
                var result = new List<ValidationResult>();

                // バリデーションする
                if (Validator.TryValidateProperty(Value, context, result))
                {
                    // ErrorsからKeyがある場合は削除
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
                    CurrentErrors[PropertyName].Clear();
                    result.ForEach((error) => { CurrentErrors[PropertyName].Add(error.ErrorMessage); });
                }
            }

            /// <summary>
            /// エラーの有無を返す
            /// </summary>
            /// <returns></returns>
            public bool HasError
            {
                // True whenever any property holds an entry, meaning it failed its latest
                // validation.
                get { return CurrentErrors.Any(); }
            }
        }

        #endregion

        #region コマンド

        /// <summary>
        /// 送信
        /// </summary>
        public DelegateCommand Send
        {
            get
            {
                return _Send ?? (_Send = new DelegateCommand(async () =>
                {
                    //処理負荷対策
                    if (isExec)
                    {
                        // A tap that arrives while an earlier Send is still running returns at
                        // once.
                        return;
                    }
                    isExec = true;
                    if (Form.HasError)
                    {
                        StringBuilder errorMessage = new StringBuilder();
                        // Each failing property's messages are joined with newlines and appended
                        // as one line, so two empty fields give two lines.
                        Form.CurrentErrors.ToList().ForEach(item => { errorMessage.AppendLine(string.Join("\n", item.Value)); });
                        // These ToastConfig defaults are static, so they also apply to toasts
                        // shown later elsewhere.
                        ToastConfig.DefaultPosition = ToastPosition.Bottom;
                        ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                        ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                        AcrDialog.Toast(
                            errorMessage.ToString(),
                             TimeSpan.FromSeconds(3)
                            );
                        // The flag is cleared right after the toast call; the toast itself stays
                        // up for three seconds.
                        isExec = false;
                    }
                    else
                    {
                        var DU = new DataUtil(Config.DatabaseFilePath);
                        var userInfo = DU.CurrentLoggedInInfo;
                        var api = new NotificationApi(Config.WebApiBaseUrl, Config.ApiKey);
                        // If the network check fails, nothing is sent and the flag is still
                        // cleared below.
                        if (await DeviceUtil.CheckConnectingNetwork(Dialog,false))
                        {
                            try
                            {
                                // Sends with the logged-in user's id and the team from Initialize;
                                // on success the user sees a confirmation and is returned to the
                                // previous page.
                                await api.Send(userInfo.UserId, SelectedTeam.TeamId, Form.Title, Form.Body);
                                await Dialog.DisplayAlertAsync("完了", "お知らせを送信しました。", "OK");
                                await Nav.GoBackAsync();
                            }
                            catch (Exception e)
                            {
                                // A failed send is traced and reported, and the form stays open so
                                // the user can try again.
                                Trace.TraceError(e.Message);
                                await Dialog.DisplayAlertAsync("エラー", "お知らせを送信できませんでした。", "OK");
                            }
                        }

                        isExec = false;
                    }

                }));
            }
        }
        private DelegateCommand _Send;
        #endregion

        #region イベントハンドラ

        //コマンドの実行対策
        private volatile bool isExec = false;


        /// <summary>
        /// Urlで指定されたページの初期化処理
        /// </summary>
        /// <param name="parameters"></param>
        public void Initialize(INavigationParameters parameters)
        {
            var NaviMode = parameters.GetNavigationMode();

            if (NaviMode == NavigationMode.New)
            {

                // The team must be passed under "TeamParam"; without it, or in any mode other than
                // New, Initialize throws NotSupportedException.
                if (parameters.ContainsKey("TeamParam"))
                {
                    // A value that is not a TeamModel leaves SelectedTeam null.
                    SelectedTeam = parameters["TeamParam"] as TeamModel;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
    }
