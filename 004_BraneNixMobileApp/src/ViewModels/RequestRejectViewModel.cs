/*
 * Drives a Prism screen that either rejects a request or submits it, with the mode chosen by a
 * navigation parameter. OnNavigatedTo reads the request id, mode, team data and message from the
 * navigation parameters and sets the title. The RequestReject command checks the input for the
 * current mode, then calls RejectExec or RequestExec with the logged-in user's id, which is read
 * from the local database. Both paths ask for confirmation, call the web API under a loading
 * overlay, and show the result in a dialog. On success they go back with "From" and the team data.
 * The shared isNotOperation flag stops a second tap from starting another send while one is
 * pending.
 */
using Acr.UserDialogs;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using BraneNix.Lib.Core.Util;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace BraneNix.MobileApp.ViewModels
{
    public class RequestRejectViewModel : ViewModelBase, IInitialize
    {
        /// <summary>
        /// Guard flag shared by RequestExec and RejectExec, which return at once while it is true;
        /// OnNavigatedTo clears it on every visit.
        /// </summary>
        private bool isNotOperation = false;

        /// <summary>
        /// Defaults to true, so the reject path applies until OnNavigatedTo reads the "Request"
        /// parameter.
        /// </summary>
        public bool _isReject = true;

        /// <summary>
        /// Key for the request id; OnNavigatedTo also requires a "Request" key to be present before
        /// it reads either value.
        /// </summary>
        public static readonly string RequestIdParameter = "RequestIdParam";
        private readonly INavigationService Nav;

        private readonly IPageDialogService Dialog;

        private readonly IUserDialogs AcrDialog;

        public Guid _RequestId;

        public List<string> _RequestStatusLabels;

        public string _SelectedRequestStatus;

        public string _Message;

        public bool _SampleCheck;

        private DelegateCommand _RequestReject;

        public RequestRejectViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog) : base(navigationService)
        {
            Dialog = dialogService;
            Nav = navigationService;
            AcrDialog = acrDialog;
        }

        /// <summary>
        /// A new FontSizeModel is built for the current platform on every read.
        /// </summary>
        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());

        public Guid RequestId
        {
            get
            {
                return _RequestId;
            }
            set
            {
                SetProperty(ref _RequestId, value);
            }
        }

        public TeamModel TeamData { get; set; }

        /// <summary>
        /// The getter builds a fresh two-item list from the labels of BonusRequestStatus.差戻申請 and
        /// BonusRequestStatus.申請棄却. RejectExec compares the selected label against the first of
        /// these to choose which API call to make.
        /// </summary>
        public List<string> RequestStatusLabels
        {
            get
            {
                return new List<String> {
                    TypeUtil.ParseRequestStatusLabel(BonusRequestStatus.差戻申請),
                    TypeUtil.ParseRequestStatusLabel(BonusRequestStatus.申請棄却)
                };
            }
            set
            {
                SetProperty(ref _RequestStatusLabels, value);
            }
        }

        public string SelectedRequestStatus
        {
            get
            {
                return _SelectedRequestStatus;
            }
            set
            {
                SetProperty(ref _SelectedRequestStatus, value);
            }
        }

        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                SetProperty(ref _Message, value);
            }
        }

        public bool isReject
        {
            get
            {
                return _isReject;
            }
            set
            {
                SetProperty(ref _isReject, value);
            }
        }

        /// <summary>
        /// Text sent with PassRequest in submit mode, separate from Message, which is sent when
        /// rejecting. It is reset to empty on each navigation and filled from the "Message"
        /// parameter when that key is present.
        /// </summary>
        public string RequestMessage { get; set; }

        /// <summary>
        /// Confirmation check box; InputCheck blocks submit mode until it is true.
        /// </summary>
        public bool SampleCheck
        {
            get
            {
                return _SampleCheck;
            }
            set
            {
                SetProperty(ref _SampleCheck, value);
            }
        }

        public DelegateCommand RequestReject
        {
            get
            {
                // The command is created on first access and the cached instance is returned after
                // that.
                return _RequestReject ?? (_RequestReject = new DelegateCommand(async () =>
                    {
                        await RequestRejectExec();
                    }
                ));
            }
        }

        /// <summary>
        /// The user id is read from the local database before validation, and then the mode picks
        /// the path. For example, with isReject false and SampleCheck true, RequestExec(userId)
        /// runs.
        /// </summary>
        private async Task RequestRejectExec()
        {
            var client = new DataUtil(Config.DatabaseFilePath);
            Guid LoadUserId = client.CurrentLoggedInInfo.UserId;

            if (!await InputCheck())
                return;

            if (isReject)
                await RejectExec(LoadUserId);
            else
                await RequestExec(LoadUserId);

        }

        public void Initialize(INavigationParameters parameters)
        {
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The returned navigation mode is not used.
            parameters.GetNavigationMode();
            if (parameters.ContainsKey(RequestIdParameter) && parameters.ContainsKey("Request"))
            {
                RequestId = ((Guid)parameters[RequestIdParameter]);
                // ToLower makes the match case-insensitive: "Reject" or "REJECT" select reject
                // mode, and any other string selects submit mode.
                isReject = ((string)parameters["Request"]).ToLower() == "reject";
            }
            else
            {
                // This runs when either key is missing; the method then carries on with the steps
                // below.
                await Nav.GoBackAsync();
            }
            if (parameters.ContainsKey("TeamParam"))
            {
                TeamData = ((TeamModel)parameters["TeamParam"]);
            }
            RequestMessage = "";
            if (parameters.ContainsKey("Message"))
            {
                RequestMessage = ((string)parameters["Message"]);
            }

            if (isReject)
            {
                Title = "申請棄却";
            }
            else
            {
                Title = "申請";
            }
            // Clears the typed reject message and the guard flag, so each visit starts fresh.
            Message = "";
            isNotOperation = false;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Returns false after an alert when the required input for the mode is missing. Reject
        /// mode needs a selected status, and an empty string counts as unselected. Submit mode
        /// needs the check box ticked.
        /// </summary>
        private async Task<bool> InputCheck()
        {
            if (isReject)
            {
                if (string.IsNullOrEmpty(_SelectedRequestStatus))
                {
                    await Dialog.DisplayAlertAsync("入力アラート", "申請棄却区分が、未選択です。\r\n申請棄却区分を選択してください。", "OK");
                    return false;
                }
            }
            else
            {
                if (SampleCheck == false)
                {
                    await Dialog.DisplayAlertAsync("入力アラート", "申請内容の確認がされていません。\r\n申請内容を確認して、チェックを入れてください。", "OK");
                    return false;
                }
            }
            return true;
        }

        private async Task RequestExec(Guid userId)
        {
            // Blocks a repeat tap while a confirmation or an API call is in progress.
            if (isNotOperation)
                return;
            isNotOperation = true;
            // If the user picks Cancel, the else branch clears the flag so they can try again.
            if (await Dialog.DisplayAlertAsync("", "この内容で送信して\r\nよろしいですか？", "OK", "キャンセル"))
            {
                try
                {
                    HttpResponseMessage response = new HttpResponseMessage();
                    using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Clear))
                    {
                        // The request is sent in two steps. CheckSample must return 200 OK before
                        // PassRequest is called. Any other status shows the CheckSample response
                        // body, and PassRequest is not called.
                        response = await new RequestApi(Config.WebApiBaseUrl, Config.ApiKey).CheckSample(userId, RequestId);
                    }

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var response2 = new HttpResponseMessage();
                        using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Clear))
                        {
                            response2 = await new RequestApi(Config.WebApiBaseUrl, Config.ApiKey).PassRequest(userId, RequestId, RequestMessage);
                        }
                        if (response2.StatusCode == HttpStatusCode.OK)
                        {
                            await Dialog.DisplayAlertAsync("", "申請を送信しました。", "OK");
                            var param = new NavigationParameters();
                            param.Add("From", "RequestReject");
                            param.Add("TeamParam", TeamData);
                            // Returns before the flag is reset, so the flag stays true while the
                            // page navigates back.
                            await Nav.GoBackAsync(param);
                            return;
                        }
                        else
                        {
                            var error = await response2.Content.ReadAsStringAsync();
                            await Dialog.DisplayAlertAsync("登録時エラー", "申請を登録できませんでした。\r\n" + error, "OK");
                        }
                    }
                    else
                    {
                        var error = await response.Content.ReadAsStringAsync();
                        await Dialog.DisplayAlertAsync("登録時エラー", "申請を登録できませんでした。\r\n" + error, "OK");
                    }
                }
                catch (Exception ex)
                {

                    // An exception from either call, or from reading a response body, is shown
                    // using its message; the flag is then cleared below.
                    await Dialog.DisplayAlertAsync("登録時エラー", "申請を登録できませんでした。\r\n" + ex.Message, "OK");
                }
                isNotOperation = false;
            }
            else
                isNotOperation = false;


        }

        private async Task RejectExec(Guid userId)
        {
            if (isNotOperation)
                return;
            isNotOperation = true;
            // The confirmation text includes the selected label, so the user sees which action
            // they are about to take.
            if (await Dialog.DisplayAlertAsync("", "申請を「" + SelectedRequestStatus + "」\r\nしてよろしいですか？", "OK", "キャンセル"))
            {
                var response = new HttpResponseMessage();
                using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Clear))
                {
                    // If the selected label equals the 差戻申請 label, ReturnRequest is called; any
                    // other label calls CancelRequest. Both send the user's typed Message.
                    if (SelectedRequestStatus == TypeUtil.ParseRequestStatusLabel(BonusRequestStatus.差戻申請))
                    {
                        response = await new RequestApi(Config.WebApiBaseUrl, Config.ApiKey).ReturnRequest(userId, RequestId, Message);
                    }
                    else
                    {
                        response = await new RequestApi(Config.WebApiBaseUrl, Config.ApiKey).CancelRequest(userId, RequestId, Message);
                    }
                }

                // On success the flag stays set while the page goes back; on failure it is
                // cleared, so the user can retry.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Dialog.DisplayAlertAsync("", "申請を送信しました。", "OK");
                    var param = new NavigationParameters();
                    param.Add("From", "RequestReject");
                    param.Add("TeamParam", TeamData);
                    await Nav.GoBackAsync(param);
                }
                else
                {
                    var error = await response.Content.ReadAsStringAsync();
                    await Dialog.DisplayAlertAsync("登録時エラー", "申請を登録できませんでした。\r\n" + error, "OK");
                    isNotOperation = false;
                }
            }
            else
                isNotOperation = false;


        }

    }
}
