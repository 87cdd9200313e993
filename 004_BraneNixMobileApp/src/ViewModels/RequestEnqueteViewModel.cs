/*
 * Drives a screen where the user picks a request route, answers the questionnaire that route
 * returns from the web API, and then submits a new request or resubmits an existing one.
 * OnNavigatedTo reads the navigation parameters. Without a RequestId it loads the route list and,
 * when there is exactly one route, selects it and loads its questionnaire. With a RequestId it
 * fetches the earlier answers for resubmission. Choosing a route through SelectedRequestRouteEX
 * runs a server precheck, fetches the questionnaire and raises PickerChanged so the page can
 * rebuild its inputs. The commands share isNotOperation and isOperatTime as a guard against
 * repeated taps, and a guard that is still set after three seconds is released.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.MobileApp.Control;

using Prism.Commands;
using Prism.Navigation;


namespace BraneNix.MobileApp.ViewModels
{  /// <summary>
   /// RequestEnqueteViewModel
   /// </summary>
    public class RequestEnqueteViewModel : ViewModelBase, IInitialize
    {
        private readonly INavigationService Nav;
        private readonly Prism.Services.IPageDialogService Dialog;
        private readonly Acr.UserDialogs.IUserDialogs AcrDialog;
        private readonly AiForms.Dialogs.Abstractions.IDialog AiDialog;
        /// <summary>
        /// Read once at construction. The send and navigation methods read the logged-in user from
        /// the database again instead of using this value.
        /// </summary>
        private readonly Guid CurrentUserId;
        /// <summary>
        /// Set to true the first time SelectedRequestRoute receives a non-null value, and never
        /// reset in this class. SelectedRequestRouteEX loads a questionnaire only after this is
        /// set.
        /// </summary>
        public bool PickerSetFlg = false;
        private bool isInited;
        /// <summary>
        /// Busy flag shared by RequestSend, RequestCancel, GoBackExec and OnNavigatedTo. While it
        /// is true, each of them returns early without doing anything.
        /// </summary>
        private bool isNotOperation;
        private volatile bool showChild;
        public static readonly string SelectedTimeSplit = "SelectedTimeSplit";
        public static readonly string ParamActionTypeKey = "ActionType";

        /// <summary>
        /// PickerChanged is raised after a questionnaire load and after a successful resubmission
        /// precheck. AnserTotalling is raised just before sending so subscribers can fill
        /// EnqueteAnsList. NoEnquete is raised when a resubmission has no sections.
        /// </summary>
        public event EventHandler PickerChanged;
        public event EventHandler AnserTotalling;
        public event EventHandler NoEnquete;

        public RequestEnqueteViewModel(INavigationService navigationService, Prism.Services.IPageDialogService dialogService
              , Acr.UserDialogs.IUserDialogs acrDialog
            , AiForms.Dialogs.Abstractions.IDialog aiDialog
        ) : base(navigationService)
        {
            this.Nav = navigationService;
            this.Dialog = dialogService;
            this.AcrDialog = acrDialog;
            this.AiDialog = aiDialog;
            // Looks up the logged-in user in the local database file named by Config.
            DataUtil d = new DataUtil(Config.DatabaseFilePath);
            CurrentUserId = d.CurrentLoggedInInfo.UserId;
        }

        #region ボタンのコマンド

        private DelegateCommand _RequestSend;
        /// <summary>
        /// Created lazily on first access. If the flag is still set but the last tap was more than
        /// three seconds ago, the flag is cleared. For example, with the last tap at 10:00:00 and
        /// the flag set, a tap at 10:00:05 proceeds and a tap at 10:00:02 returns. Each tap stamps
        /// isOperatTime again.
        /// </summary>
        public DelegateCommand RequestSend => _RequestSend ?? (_RequestSend = new DelegateCommand(async () =>
        {
            try
            {
                if ((isOperatTime < DateTime.Now.AddSeconds(-3)) && isNotOperation)
                {
                    isNotOperation = false;
                }
                isOperatTime = DateTime.Now;
                if (isNotOperation) { return; }
                isNotOperation = true;
                // An empty RequestId means a new request, because OnNavigatedTo sets it to
                // Guid.Empty when no RequestId parameter is passed. Any other value resubmits that
                // request.
                if (RequestId == Guid.Empty)
                    await RequestSendExec();
                else
                    await RequestReSendExec();
                isNotOperation = true;
            }
            catch
            {
            }
            // Reached after success and after any exception swallowed above, so the tap guard is
            // released in both cases.
            isNotOperation = false;
        }));
        /// <summary>
        /// Wraps SendRequestExec and shows the message of any exception it throws in an alert.
        /// Missing route or diary data therefore surfaces here as an exception message.
        /// </summary>
        public async Task RequestSendExec()
        {
            try
            {
                DataUtil d = new DataUtil(Config.DatabaseFilePath);
                var userId = d.CurrentLoggedInInfo.UserId;
                var parameters = new NavigationParameters { };
                await SendRequestExec(userId);
            }
            catch (Exception ex)
            {
                await Dialog.DisplayAlertAsync("エラー", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Builds the send from SelectedRequestRoute and DiaryData. Both must be non-null, or the
        /// exception is reported by RequestSendExec.
        /// </summary>
        private async Task SendRequestExec(Guid userId)
        {
            BraneNix.Lib.Client.WebApi.RequestApi client = new BraneNix.Lib.Client.WebApi.RequestApi(Config.WebApiBaseUrl, Config.ApiKey);


            var OrganizationId = this.SelectedRequestRoute.ResponsibleOrganization;
            var RoutePatternId = this.SelectedRequestRoute.RoutePatternId;
            int TaskBranchNo = this.SelectedRequestRoute.TaskBranchNo;            
            var qrcode = DiaryData.Catch.QRCode;
            var RootOrganization = this.SelectedRequestRoute.RootOrganization;

            var DiaryId = DiaryData.DiaryId;


            // Subscribers must fill EnqueteAnsList synchronously during this call, because the
            // list is passed to the API immediately afterwards.
            AnserTotalling?.Invoke(this, new EventArgs { });

            BraneNix.Lib.Client.WebApi.RequestApi.SendRequestResult rslt;
            // The loading overlay is disposed when this block ends, so it is gone before any
            // result dialog appears.
            using (AcrDialog.Loading("通信中...", null, null, true, Acr.UserDialogs.MaskType.Gradient))
            {
                // A null QR code is sent as an empty string, and a null root organization is sent
                // as Guid.Empty.
                rslt = await client.SendRequestWithEnquete(userId
                , OrganizationId
                , DiaryId
                , RoutePatternId
                , TaskBranchNo
                , qrcode ?? ""
                , Message
                , RootOrganization ?? Guid.Empty
                , EnqueteAnsList
            );
            }
                // Result cases: a null result or an empty SerialNo shows a generic error. A
                // SerialNo starting with "ERR:" shows the text after that prefix. Anything else is
                // treated as the issued serial number.
                if (rslt!=null)
                {
                    if (string.IsNullOrEmpty(rslt.SerialNo))
                    {
                        await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました", "OK");
                        return;
                    }
                    else if (rslt.SerialNo.Substring(0, 4) == "ERR:")
                    {
                        // Only the exact duplicate-QR reply gets the extra hint to set a different
                        // QR code on the edit screen. That hint is appended before the prefix is
                        // stripped.
                        if (rslt.SerialNo == "ERR:QRコードが、既に使用されています。")
                        {
                            rslt.SerialNo += "\r\n編集画面で、別のQRコードを再設定して申請してください。";
                        }
                        // Substring(4) removes the four-character "ERR:" prefix. For example,
                        // "ERR:abc" is shown as "abc".
                        await Dialog.DisplayAlertAsync("エラー", rslt.SerialNo.Substring(4), "OK");
                        return;
                    }
                    else
                    {
                        // isNotQR is true when the diary has no QR code, and the success dialog
                        // receives it.
                        bool isNotQR = true;
                        if (!string.IsNullOrEmpty(qrcode)) { isNotQR = false; }
                        var obj = new RequestPassedDialog.DialogArgs()
                        {
                            SerialNo = rslt.SerialNo,
                            isNotQR = isNotQR,
                            Dialog=this.Dialog
                        };
                  
                    // Waits for the success dialog to close before navigating.
                    await AiDialog.ShowAsync<RequestPassedDialog>(obj);

                        var Params = new NavigationParameters
                    {
                        { "RequestRouteParam", this.SelectedRequestRoute},
                        { "NewRequestDiaryID", DiaryData.DiaryId}
                    };

                    // The absolute URI resets the navigation stack to the request list and passes
                    // along the selected route and the diary id.
                    await Nav.NavigateAsync("/Master/NavigationPage/RequestMenu/MyRequestList", Params);
                }
            }
            else
                {
               await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました", "OK");
                    return;
                }

        }

        /// <summary>
        /// Asks the server to validate the request without sending it. Returns true only when
        /// SerialNo begins with "OK", ignoring case. Otherwise it sets CatchErr and CatchErrText
        /// for the page to show. Both are reset first so an earlier failure does not linger. An
        /// empty SerialNo shows an alert and returns false without setting CatchErr.
        /// </summary>
        private async Task<bool> SendRequestCheckExec(Guid OrganizationId, Guid RoutePatternId, int TaskBranchNo, Guid RootOrganization)
        {
            DataUtil d = new DataUtil(Config.DatabaseFilePath);
            var userId = d.CurrentLoggedInInfo.UserId;

            CatchErrText = "";
            CatchErr = false;

            BraneNix.Lib.Client.WebApi.RequestApi client = new BraneNix.Lib.Client.WebApi.RequestApi(Config.WebApiBaseUrl, Config.ApiKey);
            var rslt = await client.SendRequestCheck(userId, OrganizationId
                , this._DiaryData.DiaryId
                , RoutePatternId
                , TaskBranchNo
                , DiaryData.Catch.QRCode ?? ""
                , Message
                , RootOrganization
            );

            if (rslt != null)
            {
                if (string.IsNullOrEmpty(rslt.SerialNo))
                {
                    await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました", "OK");
                    return false;
                }
                else
                {
                    // IndexOf equal to zero means "OK" is a prefix. For example, "ok:123" becomes
                    // "OK:123" and passes.
                    if (rslt.SerialNo.ToUpper().IndexOf("OK") == 0)
                    {
                        CatchErr = false;
                        return true;
                    }
                    else
                    {
                        CatchErr = true;
                        // Unlike SendRequestExec, this matches the duplicate-QR text anywhere in
                        // the reply, not only as the whole reply.
                        if (rslt.SerialNo.IndexOf("QRコードが、既に使用されています。") >= 0)
                        {
                            rslt.SerialNo += "\r\n編集画面で、別のQRコードを再設定して申請してください。";
                        }
                        // Drops the first four characters as the prefix, then appends an
                        // instruction to press the back button and correct the request data.
                        CatchErrText = rslt.SerialNo.Substring(4);
                        CatchErrText += "\r\n\r\n戻るボタンを押し、申請データを修正してください。";
                    }
                }
            }
            else
            {
                // A null result also sets CatchErr, which makes GoBackExec skip its discard
                // confirmation.
                CatchErr = true;
                CatchErrText = "通信中にエラーが発生しました";
            }

            return false;

        }

        #endregion

        #region 再申請ボタンのコマンド

        /// <summary>
        /// Resubmits an existing request identified by RequestId along with the newly collected
        /// answers. Server error text and communication exceptions are shown to the user below.
        /// </summary>
        public async Task RequestReSendExec()
        {
            try
            {
                // Failures in this outer block, such as a null DiaryData, reach the bare catch
                // below and produce no message.
                DataUtil d = new DataUtil(Config.DatabaseFilePath);
                var UserId = d.CurrentLoggedInInfo.UserId;
                var DiaryId = DiaryData.DiaryId;
                var RoutePatternId = ResendSectionList.routePatternId;
                // Answers are collected into EnqueteAnsList before the resubmission, in the same
                // way as for a new send.
                AnserTotalling?.Invoke(this, new EventArgs { });
                try
                {
                    BraneNix.Lib.Client.WebApi.RequestApi client = new BraneNix.Lib.Client.WebApi.RequestApi(Config.WebApiBaseUrl, Config.ApiKey);
                    var msg = "";
                    bool isOK = false;
                    using (AcrDialog.Loading("通信中...", null, null, true, Acr.UserDialogs.MaskType.Gradient))
                    {
                        // A resubmission is identified by RequestId alone. No route or
                        // organization is sent, and the QR code is passed as-is, possibly null.
                        var response = await client.ResendRequestWithEnquete(UserId
                            , RequestId
                            , this.DiaryData.Catch.QRCode
                            , Message
                            , EnqueteAnsList
                        );

                        // Only HTTP 200 counts as success. For any other status, the response body
                        // text is shown as the error.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            isOK = true;
                            await Dialog.DisplayAlertAsync("申請確認", "再申請しました。", "OK");

                            var Params = new Prism.Navigation.NavigationParameters { };
                            await Nav.NavigateAsync("/Master/NavigationPage/RequestMenu/MyRequestList", Params);
                            // Returning here disposes the loading overlay, and the navigation
                            // above has already reset the stack.
                            return;
                        }
                        else
                        {
                            // The body is read inside the using block, so the overlay stays
                            // visible while it is being read.
                            msg = await response.Content.ReadAsStringAsync();
                            isOK = false;
                        }
                    }


                    if (isOK == false)
                    {
                        await Dialog.DisplayAlertAsync("エラー", msg, "OK");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the API call or from reading the body are shown with their
                    // own message.
                    var msg = ex.Message;
                    await Dialog.DisplayAlertAsync("エラー", msg, "OK");
                    return;
                }
            }
            catch
            {
            }
        }

        #endregion

        #region プロパティ

        public BraneNix.Lib.Client.Model.FontSizeModel FontSize
        {
            // Builds a new FontSizeModel for the current platform on every read.
            get { return new FontSizeModel(DeviceUtil.GetPlatform()); }
        }
        private DiaryModel _DiaryData;
        public DiaryModel DiaryData
        {
            get => _DiaryData;
            set => SetProperty(ref _DiaryData, value);
        }
        private string _DiaryDataLabel;
        public string DiaryDataLabel
        {
            get => _DiaryDataLabel;
            set => SetProperty(ref _DiaryDataLabel, value);
        }

        private ObservableCollection<RequestRouteModel> _RequestRouteList;
        public ObservableCollection<RequestRouteModel> RequestRouteList
        {
            get => _RequestRouteList;
            set => SetProperty(ref _RequestRouteList, value);
        }


        private RequestRouteModel _SelectedRequestRoute;
        public RequestRouteModel SelectedRequestRoute
        {
            get => _SelectedRequestRoute;
            // A non-null route clears isError and enables PickerSetFlg, and null sets isError.
            // isOK always mirrors !isError. This setter does not load a questionnaire.
            set 
            {
                if (value != null)
                {
                    isError = false;
                    PickerSetFlg = true;
                }
                else {
                                        isError = true;

                }
                isOK = !isError;
                SetProperty(ref _SelectedRequestRoute, value);
            }
        }
        private RequestRouteModel _SelectedRequestRouteEX;
        public RequestRouteModel SelectedRequestRouteEX
        {
            get => _SelectedRequestRouteEX;
            // Shares isError and isOK with SelectedRequestRoute, so whichever setter ran last
            // decides their values.
            set
            {
                if(value!=null)
                {
                    isError = false;
                }
                else
                {
                    isError = true;

                }
                isOK = !isError;
                SetProperty(ref _SelectedRequestRouteEX, value);
                // The load is fire-and-forget through an async void method, so this setter returns
                // before the load finishes. LoadingFlg tracks its progress.
                if(value!=null && PickerSetFlg)
                {
                    var rootOrganization = value.RootOrganization;

                    LoadEnqueteListInBackground(value.ResponsibleOrganization
                                    , value.RoutePatternId
                                    , value.TaskBranchNo
                                    , rootOrganization ?? Guid.Empty
                                    );
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs the precheck first. On a pass, it fetches the questionnaire, and a null scheme or a
        /// null section list becomes an empty one. On a failure, it installs an empty scheme and an
        /// empty list. PickerChanged is raised and true is returned whenever no exception occurs.
        /// Exceptions propagate with LoadingFlg still true, so callers reset it.
        /// </summary>
        public async Task<bool> LoadEnqueteList(Guid OrganizationId, Guid RoutePatternId, int TaskBranchNo, Guid RootOrganization)
        {
            LoadingFlg = true;
            if (await SendRequestCheckExec(OrganizationId
                , RoutePatternId
                , TaskBranchNo
                , RootOrganization
            ))
            {
                BraneNix.Lib.Client.WebApi.RequestApi client = new BraneNix.Lib.Client.WebApi.RequestApi(Config.WebApiBaseUrl, Config.ApiKey);
                // The questionnaire is requested by RootOrganization and route pattern.
                // OrganizationId and TaskBranchNo are used only by the precheck.
                EnqueteData = await client.GetEnqueteList(RootOrganization, RoutePatternId);

                            if (EnqueteData == null)
                EnqueteData = new RequestExtentionScheme();
                if (EnqueteData.SectionList != null)
                    SectionList = EnqueteData.SectionList;
                else
                {
                    SectionList = new List<RequestExtentionScheme.Section>();
                }
            }
            else {
                EnqueteData = new RequestExtentionScheme();
                SectionList = new List<RequestExtentionScheme.Section>();
            }
            PickerChanged?.Invoke(this, new EventArgs { });
            LoadingFlg = false;
            return true;
        }
        /// <summary>
        /// Declared async void so a property setter can start it. Its catch is the only handler for
        /// load failures: it resets LoadingFlg and shows the exception message.
        /// </summary>
        private async void LoadEnqueteListInBackground(Guid OrganizationId, Guid RoutePatternId, int TaskBranchNo, Guid RootOrganization)
        {
            try
            {
                await LoadEnqueteList(OrganizationId, RoutePatternId, TaskBranchNo, RootOrganization);
            }
            catch (Exception ex)
            {
                LoadingFlg = false;
                await Dialog.DisplayAlertAsync("アラート", ex.Message, "OK");
            }
        }
        #region バインドプロパティ

        /// <summary>
        /// Starts as true, so isOK stays false until a route is selected.
        /// </summary>
        private bool _isError = true;
        public bool isError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }

        private bool _isOK=false;
        public bool isOK
        {
            get => _isOK;
            set => SetProperty(ref _isOK, value);
        }

        private string _Message;
        public string Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }
        private bool _CatchErr;
        public bool CatchErr
        {
            get => _CatchErr;
            set => SetProperty(ref _CatchErr, value);
        }

        private bool _LoadingFlg;
        public bool LoadingFlg
        {
            get => _LoadingFlg;
            set => SetProperty(ref _LoadingFlg, value);
        }

        private string _CatchErrText;
        public string CatchErrText
        {
            get => _CatchErrText;
            set => SetProperty(ref _CatchErrText, value);
        }
        private List<RequestExtentionScheme.Section> _EnqueteAnsList;
        public List<RequestExtentionScheme.Section> EnqueteAnsList
        {
            get => _EnqueteAnsList;
            set => SetProperty(ref _EnqueteAnsList, value);
        }
        private List<RequestExtentionScheme.Section> _SectionList;
        public List<RequestExtentionScheme.Section> SectionList
        {
            get => _SectionList;
            set => SetProperty(ref _SectionList, value);
        }
        private RequestExtentionScheme _EnqueteData;
        public RequestExtentionScheme EnqueteData
        {
            get => _EnqueteData;
            set => SetProperty(ref _EnqueteData, value);
        }
        private Guid _RequestId;
        public Guid RequestId
        {
            get => _RequestId;
            set => SetProperty(ref _RequestId, value);
        }
        private ResendEnqueteList _ResendSectionList;
        public ResendEnqueteList ResendSectionList
        {
            get => _ResendSectionList;
            set => SetProperty(ref _ResendSectionList, value);
        }
        private bool _IsResend;
        public bool IsResend
        {
            get => _IsResend;
            set => SetProperty(ref _IsResend, value);
        }

        private string _Serial;
        public string Serial
        {
            get => _Serial;
            set => SetProperty(ref _Serial, value);
        }
        /// <summary>
        /// OnNavigatedTo resets this title and switches it when a RequestId is passed.
        /// </summary>
        private string _SendTitle = "申請";
        public string SendTitle
        {
            get => _SendTitle;
            set => SetProperty(ref _SendTitle, value);
        }
        /// <summary>
        /// Starts at construction time. Because isNotOperation also starts false, the first tap
        /// proceeds regardless of this value.
        /// </summary>
        private DateTime _isOperatTime = DateTime.Now;
        public DateTime isOperatTime
        {
            get => _isOperatTime;
            set => SetProperty(ref _isOperatTime, value);
        }
        private bool _isPassDate;
        public bool isPassDate
        {
            get => _isPassDate;
            set => SetProperty(ref _isPassDate, value);
        }

        #endregion

        private DelegateCommand _RequestCancel;
        /// <summary>
        /// Uses the same three-second guard as RequestSend but does not set the flag before calling
        /// GoBackExec, because GoBackExec checks the flag itself and would otherwise return
        /// immediately.
        /// </summary>
        public DelegateCommand RequestCancel => _RequestCancel ?? (_RequestCancel = new DelegateCommand(async () =>
        {
            try
            {
                if ((isOperatTime < DateTime.Now.AddSeconds(-3)) && isNotOperation)
                {
                    isNotOperation = false;
                }
                isOperatTime = DateTime.Now;
                if (isNotOperation) { return; }
                await GoBackExec();
                isNotOperation = true;
            }
            catch
            {
            }
            isNotOperation = false;
        }));
        private string MsgFrom = "";


        /// <summary>
        /// When CatchErr is set, it goes back without asking. Otherwise it asks the user to confirm
        /// discarding edits, and only the accept button triggers GoBackAsync.
        /// </summary>
        public async Task GoBackExec()
        {
            if (isNotOperation) { return; }
            isNotOperation = true;

            if (CatchErr)
                await Nav.GoBackAsync();
            else
                if (await Dialog.DisplayAlertAsync("保存アラート", "編集中の内容が破棄されます。\r\nよろしいですか？", "OK", "キャンセル"))
            {
                await Nav.GoBackAsync();
            }
            // If navigation throws, this line is skipped. RequestCancel's final assignment then
            // clears the flag instead.
            isNotOperation = false;
        }


        public void Initialize(INavigationParameters parameters)
        {

        }
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
        }
        /// <summary>
        /// Prism does not await this async void handler. Only a New navigation initializes state,
        /// so returning to this page by going back leaves the loaded data as it is.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            isInited = false;

            DataUtil d = new DataUtil(Config.DatabaseFilePath);
            var UserId = d.CurrentLoggedInInfo.UserId;
            new ImageManager(Config.UserFilePath(UserId));


            Prism.Navigation.NavigationMode navMode = parameters.GetNavigationMode();

            SendTitle = "申請";

            try
            {
                // Same three-second guard as the commands. If the page is busy, it returns before
                // LoadingFlg or base.OnNavigatedTo are touched.
                if ((isOperatTime < DateTime.Now.AddSeconds(-3)) && isNotOperation)
                {
                    isNotOperation = false;
                }
                isOperatTime = DateTime.Now;
                if (isNotOperation) { return; }
            }
            catch
            {
            }
            // Both flags stay set for the whole load and are cleared together at the end.
            isNotOperation = true;
            LoadingFlg = true;
            try
            {
                if (navMode == Prism.Navigation.NavigationMode.New)
                {
                    isInited = true;
                    if (parameters.ContainsKey("RequestRouteList"))
                    {
                        this.RequestRouteList = (ObservableCollection<RequestRouteModel>)parameters["RequestRouteList"];
                    }
                    if (parameters.ContainsKey("DiaryData"))
                    {
                        this.DiaryData = (DiaryModel)parameters["DiaryData"];

                        // The QR code is upper-cased, "HNT" and "GO" are removed, and the result
                        // is bracketed. For example, "hnt123go" becomes "[123]", and a null code
                        // gives "[]".
                        DiaryDataLabel = "[" + (DiaryData.Catch.QRCode ?? "").ToUpper().Replace("HNT", "").Replace("GO", "") + "]";
                    }
                    if (parameters.ContainsKey("Message"))
                    {
                        this.Message = (string)parameters["Message"];
                    }
                    if (!parameters.ContainsKey("RequestId"))
                    {
                        // Needs the RequestRouteList parameter, because a missing list throws and
                        // the outer catch reports it. With zero routes or several routes, nothing
                        // is selected until the user picks one.
                        if (this.RequestRouteList.Count == 1)
                        {
                            this.SelectedRequestRoute = this.RequestRouteList.First();
                            var OrganizationId = this.SelectedRequestRoute.ResponsibleOrganization;
                            var RoutePatternId = this.SelectedRequestRoute.RoutePatternId;
                            int TaskBranchNo = this.SelectedRequestRoute.TaskBranchNo;
                            var RootOrganization = this.SelectedRequestRoute.RootOrganization;

                            // Awaited directly here, unlike the picker path, so LoadingFlg is
                            // cleared only after the questionnaire arrives.
                            await LoadEnqueteList(OrganizationId, RoutePatternId, TaskBranchNo, RootOrganization ?? Guid.Empty);
                        }
                        IsResend = false;
                        this.RequestId = Guid.Empty;
                    }
                    else
                    {
                        // Resubmission mode: the title changes, and the earlier answers and serial
                        // are fetched by RequestId.
                        IsResend = true;
                        ResendSectionList = new ResendEnqueteList();
                        this.RequestId = (Guid)parameters["RequestId"];
                        SendTitle = "再申請";
                        Serial = "";
                        try
                        {
                            BraneNix.Lib.Client.WebApi.RequestApi client = new BraneNix.Lib.Client.WebApi.RequestApi(Config.WebApiBaseUrl, Config.ApiKey);

                            ResendSectionList = await client.ResendGetEnqueteList(UserId, RequestId,false);
                            // Throws if the server returned null data. The inner catch reports
                            // that, leaving Serial empty.
                            if (ResendSectionList.enqueteData.SectionList.Any())
                            {
                                Serial = ResendSectionList.Serial;

                                // A failed precheck leaves CatchErr and CatchErrText set for the
                                // page to show. Only a passing precheck raises PickerChanged.
                                if (!await SendRequestCheckExec(
                                    ResendSectionList.organizationId    
                                    , ResendSectionList.routePatternId
                                    , ResendSectionList.TaskBranchNo
                                    , ResendSectionList.RootOrganization
                                )) { }
                                else
                                {
                                    PickerChanged?.Invoke(this, new EventArgs { });
                                }

                            }
                            else
                            {
                                // The serial is still shown when there are no sections, and
                                // NoEnquete tells the page to display that case.
                                Serial = ResendSectionList.Serial;
                                NoEnquete?.Invoke(this, new EventArgs { });
                            }
                        }
                        catch (Exception ex)
                        {
                            // This inner catch shows a generic communication error rather than the
                            // exception text.
                            await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました", "OK");
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                // The outer catch shows the exception's own message, for example when a parameter
                // has the wrong type.
                await Dialog.DisplayAlertAsync("アラート", ex.Message, "OK");
            }
            // Runs after both the success and failure paths, releasing the tap guard and hiding
            // the loading state.
            base.OnNavigatedTo(parameters);
            isNotOperation = false;
            LoadingFlg = false;
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }




    }
}
