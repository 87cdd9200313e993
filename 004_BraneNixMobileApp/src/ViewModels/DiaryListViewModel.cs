/*
 * Backs a diary list screen that shows the user's gallery records from the past year, grouped into
 * day, month or year blocks and filtered by an action type. OnNavigatedTo looks at the navigation
 * mode and the incoming parameters to decide its branch: reset the selections, forward to a diary
 * preview, start diary creation from picked photos, or reload the gallery through
 * GetGalleryBlockList, which calls Search. The commands open previews, create diaries, take or
 * pick photos, open the map with the current selections kept in MapParam, and request a diary CSV
 * export after a sync. All commands share the isNotOperation busy flag and its isOperatTime
 * timestamp, and showChild keeps dialog flows from overlapping. Once isInited is true, changing
 * either selection property reloads the gallery in the background.
 */
using AiForms.Dialogs;
using AiForms.Dialogs.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using BraneNix.MobileApp.Control;
using Xamarin.Essentials;
using BraneNix.MobileApp.Views;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Acr.UserDialogs;

#pragma warning disable EF1001    // Entity FrameworkのInternalUsageWarningを非表示
namespace BraneNix.MobileApp.ViewModels
{
    public class DiaryListViewModel : ViewModelBase, Prism.Navigation.IInitialize
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;
        /// <summary>
        /// Captured once in the constructor. MenuCommandDiaryInfo and RedoCommand use this value,
        /// while the other methods re-read the logged-in user id from a fresh DataUtil on each
        /// call.
        /// </summary>
        private readonly Guid CurrentUserId; 
        public static readonly string SelectedTimeSplit = "SelectedTimeSplit";    // PagerResultParameterKey, 
        public static readonly string ParamActionTypeKey = "ActionType";
        private string MsgFrom = "";

        public DiaryListViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog, IDialog aiDialog)
            : base(navigationService)
        {            
            this.Nav = navigationService;
            this.Dialog = dialogService;
            this.AcrDialog = acrDialog;
            this.AiDialog = aiDialog;

            // A DataUtil is built from the database path wherever data is needed; this one only
            // supplies the user id stored in CurrentUserId.
            var d = new DataUtil(Config.DatabaseFilePath);
            CurrentUserId = d.CurrentLoggedInInfo.UserId;
        }

        private DelegateCommand _MenuCommandDiaryInfo;
        public DelegateCommand MenuCommandDiaryInfo
        {
            get
            {
                // The command is created on the first read of the property and cached in the
                // backing field.
                return _MenuCommandDiaryInfo ?? (_MenuCommandDiaryInfo = new DelegateCommand(async () =>
                {
                    try
                    {
                        // Busy gate: a flag left set for more than five seconds is cleared before
                        // the check. Example: a tap at t=0 sets the flag; a tap at t=3 finds
                        // isOperatTime not older than five seconds and is rejected; a tap at t=9
                        // finds the last attempt (t=3) older than five seconds, clears the flag
                        // and proceeds.
                        if (isOperatTime < DateTime.Now.AddSeconds(-5) & isNotOperation)
                        {
                            isNotOperation = false;
                        }
                        // The timestamp is refreshed even when the tap is rejected below, so taps
                        // repeated within five seconds of each other keep the flag from expiring.
                        this.isOperatTime = DateTime.Now;
                        if (isNotOperation == true)
                        {
                            return;
                        }
                        isNotOperation = true;

                        var d = new DataUtil(Config.DatabaseFilePath);

                        // 自治体確認
                        if (DeviceUtil.IsConnectingNetwork)
                        {
                            try
                            {
                                var api = new OrganizationApi(Config.WebApiBaseUrl, Config.ApiKey);

                                // The role check needs the network. Any exception from this call
                                // or from the updates below lands in the catch that shows the
                                // connection alert.
                                var list = await api.UserRoleFlg(CurrentUserId);

                                // Keeps the highest RoleFlg over all returned rows. For example,
                                // roles 1 and 4 give 4, and an empty list leaves 0, which fails
                                // the check below.
                                byte RoleFlg = 0;
                                list.ForEach(UserData =>
                                {
                                    if (RoleFlg < UserData.RoleFlg)
                                    {
                                        RoleFlg = UserData.RoleFlg;
                                    };
                                });

                                // Both stored user records get the highest role. Each is read,
                                // changed and assigned back so the change passes through the
                                // DataUtil setters.
                                var si = d.CurrentUserInInfo;
                                si.RoleFlg = RoleFlg;
                                d.CurrentUserInInfo = si;

                                var cr = d.CurrentUserRoleInInfo;
                                cr.UserRole = RoleFlg;
                                d.CurrentUserRoleInInfo = cr;

                                // Roles below 4 stop here with an alert. The value was just
                                // stored, so this reads back the same highest role.
                                if (d.CurrentUserRoleInInfo.UserRole < 4)
                                {
                                    await Dialog.DisplayAlertAsync("アラート", "自治体連携機能です。\r\n自治体に登録されていないユーザーは使用出来ません。", "OK");
                                    isNotOperation = false;
                                    return;
                                }
                            }
                            catch
                            {
                                // Any failure of the role lookup is reported with the connection
                                // alert, and the busy flag is cleared before returning.
                                await Dialog.DisplayAlertAsync("接続アラート", "インターネットに接続されていません。\r\nモバイル通信／Wi-FiをONにしてください。", "OK");
                                isNotOperation = false;
                                return;
                            }
                        }
                        else
                        {
                            // Without a network the export is not attempted; the busy flag is
                            // cleared before each early return.
                            await Dialog.DisplayAlertAsync("接続アラート", "インターネットに接続されていません。\r\nモバイル通信／Wi-FiをONにしてください。", "OK");
                            isNotOperation = false;
                            return;
                        }

                        string OtherMail = "";
                        var Result = "";

                        // OtherEmail starts empty. After the dialog, the args carry the user's
                        // answer and an optional second address.
                        var ConfirmationArgs = new RequestDiaryInfoDialog.DialogArgs()
                        {
                            OtherEmail = OtherMail,
                            Dialog = Dialog
                        };

                        // Result stays empty when the dialog is dismissed or returns no result, so
                        // the export below runs only on an explicit ok answer, compared
                        // case-insensitively.
                        if (await AiDialog.ShowAsync<RequestDiaryInfoDialog>(ConfirmationArgs))
                        {
                            if (ConfirmationArgs.Result is not null)
                            {
                                Result = ConfirmationArgs.Result;
                                OtherMail = ConfirmationArgs.OtherEmail;
                            }
                        }
                        if (Result.ToLower() == "ok")
                        {
                            var DeviceUsageCheck = DeviceUtil.DeviceUsageCheck();

                            // The loading overlay covers both the upload sync and the export
                            // request, and it closes when the using block ends, including on the
                            // early return.
                            using (var dialog = AcrDialog.Loading("データ通信中...", null, null, true, MaskType.Black))
                            {

                                // Local data is uploaded before the export is requested. If the
                                // sync reports false, an alert is shown and no export is
                                // requested.
                                var SyncResut = await DataSyncUtil.SyncDataUpload(CurrentUserId, true);
                                if (SyncResut == false)
                                {
                                    await Dialog.DisplayAlertAsync("アラート", "データ同期が出来ませんでした。\r\nネット環境の良い所で再度申請してください。", "OK");
                                    isNotOperation = false;
                                    return;
                                }
                                
                                //WebAPIデータ作成要求
                                var api = new AccountApi(Config.WebApiBaseUrl, Config.ApiKey);
                                // With no extra address, the user's own email is passed as both
                                // arguments to ReportDiary; otherwise the second argument is the
                                // extra address.
                                var RequestMail = string.IsNullOrEmpty(OtherMail) ? d.CurrentUserInInfo.Email! : OtherMail;
                                var Res = await api.ReportDiary(d.CurrentUserInInfo.Email!, RequestMail);

                                // Only HTTP 200 counts as success. The message then lists the
                                // user's email and, when given, the extra address on its own line.
                                if (Res.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    var msg3 = "日誌情報のCSVファイルを下記メールアドレスに送信しました。\r\n" + d.CurrentUserInInfo.Email!;
                                    if(!string.IsNullOrEmpty(OtherMail))
                                    {
                                        msg3 = msg3 + "\r\n" + OtherMail!;
                                    }
                                    await Dialog.DisplayAlertAsync("日誌情報出力", msg3, "OK");
                                }
                                else
                                {
                                    await Dialog.DisplayAlertAsync("日誌情報出力", "日誌情報のCSVファイル作成時にエラーが発生しまし。", "OK");
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Reached on every path that does not return early, including swallowed
                    // exceptions, so the busy flag is cleared; the early returns above clear it
                    // themselves.
                    isNotOperation = false;
                }));
            }
        }

        private DelegateCommand<object> _GoDetailCommand;
        public DelegateCommand<object> GoDetailCommand
        {
            get
            {
                // The command parameter is cast with as, so anything other than a GalleryModel
                // reaches PreviewExec as null.
                return _GoDetailCommand ?? (_GoDetailCommand = new DelegateCommand<object>(async (object o) =>
                {
                    try
                    {
                        // Same five-second busy gate as MenuCommandDiaryInfo.
                        if (isOperatTime < DateTime.Now.AddSeconds(-5) & isNotOperation)
                        {
                            isNotOperation = false;
                        }
                        isOperatTime = DateTime.Now;
                        if (isNotOperation == true)
                        {
                            return;
                        }

                        isNotOperation = true;

                        // The busy flag stays set while the preview dialog and any follow-up flow
                        // from CleateDialy are open.
                        await PreviewExec(o as GalleryModel);

                    }
                    catch
                    {
                    }
                    isNotOperation = false;
                }));
            }
        }

        /// <summary>
        /// Opens a preview for one gallery record. Photo records open PhotoPreviewDialog and pass
        /// its answer to CleateDialy; other records load their diary and navigate to DiaryPreview.
        /// Nothing opens while showChild is set, and exceptions are swallowed.
        /// </summary>
        private async Task PreviewExec(GalleryModel GalleryData)
        {
            try
            {
                Prism.Navigation.NavigationParameters Parameters = new Prism.Navigation.NavigationParameters();

                var d = new DataUtil(Config.DatabaseFilePath);
                var userId = d.CurrentLoggedInInfo.UserId;
                var m = new ImageManager(Config.UserFilePath(userId));

                var fileName = GalleryData.Files
                                .FirstOrDefault(d => d.PhotoSize == PhotoSize.M);

                // The preview image id uses the first photo id at size M, or Guid.Empty when the
                // record has no photos.
                var cid = new ComplexPhotoId(userId,
                    (GalleryData?.PhotoIdList != null && GalleryData.PhotoIdList.Any())
                    ? GalleryData.PhotoIdList.First() : Guid.Empty,
                    PhotoSize.M);

                var filepath = fileName?.FileName ?? string.Empty;

                if (GalleryData.Type == GalleryModel.RecordType.photo)
                {
                    if (!showChild)
                    {
                        // Loads the stored row of the first photo to get its position for the
                        // preview map.
                        var PhotoTimestamp = BraneNix.Lib.Client.Data.Extension.PhotoModelExtensions.Get(new PhotoModel(), userId,
                                GalleryData.PhotoIdList.First(), d.ConnectionString);

                        var ConfirmationArgs = new PhotoPreviewDialog.DialogArgs()
                        {
                            Gallery = GalleryData,
                            ImageFilePath = cid,
                            Lat = PhotoTimestamp!.Lat,
                            Lng = PhotoTimestamp!.Lng,
                        };

                        // The map is shown unless both coordinates are exactly zero; Lat 0 with
                        // Lng 1.5 still shows it.
                        ConfirmationArgs.mapDispFlg = (PhotoTimestamp!.Lat != 0 || PhotoTimestamp!.Lng != 0);
                        ConfirmationArgs.fakingFlg = false;
                        ConfirmationArgs.Dialog = Dialog;

                        int iResult = 0;

                        if (await AiDialog.ShowAsync<PhotoPreviewDialog>(ConfirmationArgs))
                        {
                            // The dialog result is converted to an int for CleateDialy, where 1
                            // creates a diary, 2 deletes the photo, and any other value does
                            // nothing.
                            iResult = (int)ConfirmationArgs.Result;
                            await CleateDialy(GalleryData, PhotoTimestamp!, iResult);
                            // CleateDialy sets showChild to true; it is cleared here once that
                            // flow has returned.
                            showChild = false;
                        }
                        PhotoTimestamp = null;
                        ConfirmationArgs = null;
                    }
                }
                else
                {
                    if (!showChild)
                    {
                        // A record without a DiaryId looks up Guid.Empty.
                        var DailyId = GalleryData.DiaryId is null ? Guid.Empty : (Guid)GalleryData!.DiaryId;
                        var Daily = await BraneNix.Lib.Client.Data.Extension.DiaryModelExtensions.GetId(new DiaryModel(),
                                userId, DailyId, d.ConnectionString, m.PhotoDirPath);

                        // DiaryPreview receives the loaded diary plus the record's IsApplied and
                        // Serial values under these keys.
                        Parameters.Add("DiaryModel", Daily);
                        Parameters.Add("IsApplied", GalleryData.IsApplied);
                        Parameters.Add("Serial", GalleryData.Serial);

                        await Nav.NavigateAsync($"DiaryPreview", Parameters);
                    }
                    else
                    {
                        // This early return skips the showChild reset at the end of the method.
                        return;
                    }
                    Parameters = null;
                }
                showChild = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 日誌情報作成処理(日誌選択処理へ移行）
        /// </summary>
        private async Task CleateDialy(GalleryModel GalleryData, PhotoModel photoModel, int Result)
        {
            try
            {
                // isLoaded stays false for the whole flow and is set back to true after it, even
                // when an exception is swallowed.
                this.isLoaded = false;
                NavigationParameters Parameters = new NavigationParameters();

                var d = new DataUtil(Config.DatabaseFilePath);
                var userId = d.CurrentLoggedInInfo.UserId;

                // showChild blocks other preview or creation flows while this runs; case 1 clears
                // it again before showing its own dialog.
                showChild = true;

                switch (Result)
                {
                    // 日誌作成
                    case 1:
                        // The new diary starts as a Catch action with an empty catch record and
                        // takes over every photo id of the gallery record.
                        var Photos = GalleryData.PhotoIdList.ToList();

                        var DiaryId = GalleryData.DiaryId is null ? Guid.Empty : (Guid)GalleryData!.DiaryId;

                        var Diary = DiaryModel.Create(userId);
                        Diary.ActionTypeEnum = ActionType.Catch;
                        Diary.Catch = new DiaryCatchModel();
                        Diary.PhotoIdList = Photos;

                        showChild = false;
                        Parameters.Add("DiaryModel", Diary);
                        Parameters.Add("FromView", "DiaryList");
                        Parameters.Add("GoBackTo", "DiaryPreviwe");
                        // The user picks the action type in ActionTypeSelectDialog. Only a
                        // confirmed dialog adds SelectedActionType and navigates to DiaryCreate; a
                        // cancel leaves the list as it is.
                        var ConfirmationArgs = new ActionTypeSelectDialog.DialogArgs()
                        {
                            Dialog = Dialog
                        };

                        if (await AiDialog.ShowAsync<ActionTypeSelectDialog>(ConfirmationArgs))
                        {
                            Parameters.Add("SelectedActionType", ConfirmationArgs.Result);
                            await Nav.NavigateAsync($"NavigationPage/DiaryCreate", Parameters, true, false);
                        }
                        break;
                    // 静画像削除
                    case 2:
                        // The photo row is deleted before the gallery is reloaded under a loading
                        // overlay, so the removed photo drops out of the blocks.
                        photoModel.Delete(d.ConnectionString);
                        using (var userDialog = AcrDialog.Loading("データ取得中...", null, null, true, MaskType.Black))
                        {
                            await GetGalleryBlockList();
                        }
                        break;
                }
                Parameters = null;
            }
            catch
            {
            }
            this.isLoaded = true;
        }

        DelegateCommand _DiaryCreate;
        public DelegateCommand DiaryCreate
        {
            get
            {
                return _DiaryCreate ?? (_DiaryCreate = new DelegateCommand(async () =>
                {
                    try
                    {
                        // Same busy gate as MenuCommandDiaryInfo, but with a three-second window.
                        if (isOperatTime < DateTime.Now.AddSeconds(-3) & isNotOperation)
                        {
                            isNotOperation = false;
                        }
                        this.isOperatTime = DateTime.Now;
                        if (isNotOperation == true)
                        {
                            return;
                        }
                        isNotOperation = true;
                        await DiaryCreateExec();
                    }
                    catch
                    {
                    }
                    isNotOperation = false;
                }));
            }
        }

        /// <summary>
        /// Starts a new diary with no photos. It checks device usage, opens the action type dialog
        /// and navigates to DiaryCreate with the chosen type. Exceptions are swallowed, and
        /// showChild is cleared at the end.
        /// </summary>
        public async Task DiaryCreateExec()
        {
            try
            {
                var d = new DataUtil(Config.DatabaseFilePath);
                var CurrentUserId = d.CurrentLoggedInInfo.UserId;
                NavigationParameters Parameters = new NavigationParameters();

                var DeviceUsageCheck = DeviceUtil.DeviceUsageCheck();
                // A DeviceUsageCheck result of CA sends the user to Login with DeviceUsageCheck
                // set to NG. The leading slash makes this an absolute navigation that replaces the
                // navigation stack.
                if (DeviceUsageCheck == "CA")
                {
                    Parameters.Add("DeviceUsageCheck", "NG");
                    await Nav.NavigateAsync($"/NavigationPage/Login", Parameters);
                    return;
                }

                // Returns while a preview or photo flow holds showChild; this leaves through the
                // end of the method, so the showChild reset still runs.
                if (showChild == true)
                {
                    return;
                }
                var photoId = Guid.Empty;

                var PhotoList = SearchPhoto(photoId);

                // Same diary set-up as case 1 of CleateDialy, but without photos.
                var Diary = DiaryModel.Create(CurrentUserId);
                Diary.ActionTypeEnum = ActionType.Catch;
                Diary.Catch = new DiaryCatchModel();

                Parameters.Add("DiaryModel", Diary);
                Parameters.Add("FromView", "DiaryList");
                Parameters.Add("GoBackTo", "DiaryPreview");
                var ConfirmationArgs = new ActionTypeSelectDialog.DialogArgs()
                {
                    Dialog = Dialog
                };

                if (await AiDialog.ShowAsync<ActionTypeSelectDialog>(ConfirmationArgs))
                {
                    Parameters.Add("SelectedActionType", ConfirmationArgs.Result);
                    await Nav.NavigateAsync($"NavigationPage/DiaryCreate", Parameters, true, false);
                }
            }
            catch
            {
            }
            showChild = false;
        }

        DelegateCommand _newMap;
        public DelegateCommand newMap
        {
            get
            {
                return _newMap ?? (_newMap = new DelegateCommand(async () =>
                {
                    // Formatting and then parsing today's date drops the time of day; the span
                    // runs from that midnight to the next.
                    var newDate = DateTime.Now.ToString("yyyy.MM.dd");
                    var start = DateTime.Parse(newDate);
                    var end = start.AddDays(1);

                    // Same three-second busy gate as DiaryCreate.
                    if (isOperatTime < DateTime.Now.AddSeconds(-3) & isNotOperation)
                    {
                        isNotOperation = false;
                    }
                    this.isOperatTime = DateTime.Now;
                    if (isNotOperation == true)
                    {
                        return;
                    }
                    isNotOperation = true;

                    try
                    {
                        NavigationParameters Parameters = new NavigationParameters();

                        var ConfirmationArgs = new DiaryMapViewModel.DiaryMapParams()
                        {
                            TimeSpanStart = (start.Date >= TimeUtil.JstNow().AddYears(-1).Date) ? start.Date : TimeUtil.JstNow().AddYears(-1).Date,
                            TimeSpanEnd = end,
                            TimeString = newDate
                        };
                        // The selected action type key is converted to the ActionType enum with
                        // Enum.ToObject, which also accepts keys such as 99 that ActionTypeList
                        // adds.
                        ConfirmationArgs.SelectedActionType = (ActionType)Enum.ToObject(typeof(ActionType),
                                                                                        _SelectedActionType.Key);
                        ConfirmationArgs.TimeSplitSpan = this.SelectedTimeSplitSpan.Key;
                        // Keeping the parameters in MapParam lets SetSelectedActionType and
                        // SetSelectedTimeSplit restore both selections when this page is shown
                        // again after the map.
                        MapParam = ConfirmationArgs;

                        Parameters.Add("MapParam", MapParam);
                        await Nav.NavigateAsync($"DiaryMap", Parameters);
                    }
                    catch
                    {
                    }
                    isNotOperation = false;
                }));
            }
        }

        DelegateCommand<GalleryBlock> _Map;
        public DelegateCommand<GalleryBlock> Map
        {
            get
            {
                // The parameter is the tapped GalleryBlock, whose span and label come from Search.
                return _Map ?? (_Map = new DelegateCommand<GalleryBlock>(async (param) =>
                {
                    if (isOperatTime < DateTime.Now.AddSeconds(-3) & isNotOperation)
                    {
                        isNotOperation = false;
                    }
                    this.isOperatTime = DateTime.Now;
                    if (isNotOperation == true)
                    {
                        return;
                    }
                    isNotOperation = true;

                    try
                    {
                        NavigationParameters Parameters = new NavigationParameters();

                        var ConfirmationArgs = new DiaryMapViewModel.DiaryMapParams()
                        {
                            TimeSpanStart = (param.TimeSpanStart.Date >= TimeUtil.JstNow().AddYears(-1).Date) ?
                                param.TimeSpanStart.Date : TimeUtil.JstNow().AddYears(-1).Date,
                            TimeSpanEnd = param.TimeSpanEnd,
                            TimeString = param.TimeString,

                        };
                        ConfirmationArgs.SelectedActionType = (ActionType)Enum.ToObject(typeof(ActionType),
                                                                                        _SelectedActionType.Key);
                        ConfirmationArgs.TimeSplitSpan = this.SelectedTimeSplitSpan.Key;
                        MapParam = ConfirmationArgs;

                        Parameters.Add("MapParam", MapParam);
                        await Nav.NavigateAsync($"DiaryMap", Parameters);
                    }
                    catch
                    {
                    }
                    isNotOperation = false;
                }));
            }
        }

        DelegateCommand _Camera;
        /// <summary>
        /// Delegates to DiaryCameraExec, which does its own busy and showChild checks.
        /// </summary>
        public DelegateCommand Camera =>
            _Camera ?? (_Camera = new DelegateCommand(async () =>
            {
                await DiaryCameraExec();
                return;
            }));

        /// <summary>
        /// True only while the photo-taking loop in DiaryCameraExec runs, so the view can bind to
        /// it.
        /// </summary>
        bool _isReadCameraData;
        public bool isReadCameraData
        {
            get { return _isReadCameraData; }
            set
            {
                SetProperty(ref _isReadCameraData, value);
            }
        }

        /// <summary>
        /// Takes photos one after another until the camera flow ends and stores each photo with its
        /// position. When at least one photo was stored, it marks the photo list as changed. It
        /// then starts a photo upload and resets the action type filter.
        /// </summary>
        public async Task DiaryCameraExec()
        {
            // Unlike the other commands, this entry has no stale-flag reset: it proceeds only when
            // isNotOperation is false.
            if (isNotOperation == true)
            {
                return;
            }
            isNotOperation = true;

            var DeviceUsageCheck = DeviceUtil.DeviceUsageCheck();
            if (DeviceUsageCheck == "CA")
            {
                isNotOperation = false;
                NavigationParameters Parameters = new NavigationParameters();
                Parameters.Add("DeviceUsageCheck", "NG");
                await Nav.NavigateAsync($"/NavigationPage/Login", Parameters);
                return;
            }

            if (showChild == true)
            {
                isNotOperation = false;
                return;
            }
            this.isLoaded = false;
            try
            {
                showChild = true;
                var d = new DataUtil(Config.DatabaseFilePath);
                var userId = d.CurrentLoggedInInfo.UserId;
                var RoleInfo = d.CurrentUserRoleInInfo;

                // The position starts at 0,0 and is replaced by each photo's position, so every
                // TakePhoto call after the first gets the previous photo's coordinates.
                var pos = new Location(0, 0);

                // LopImdex counts the loop passes from 0 and is passed to TakePhoto on each call.
                var LopImdex = 0; 
                bool TakePhotoFlg = false;

                // The loop runs only when TakePhotosCheck returns true; otherwise no photo is
                // taken, but the upload and filter reset below still run.
                if(await PhotoUtil.TakePhotosCheck(userId, Dialog, AcrDialog) == true)
                {
                    isReadCameraData = true;
                    while (true)
                    {
                        var BrakeFLG = false;
                        try
                        {
                            var guid = Guid.NewGuid();
                            var info = await PhotoUtil.TakePhoto(userId, guid, pos, Dialog, AcrDialog, LopImdex);

                            // A null result ends the loop. Any exception ends it too, through
                            // BrakeFLG.
                            if (info is null)
                            {
                                break;
                            }

                            pos.Latitude = info.Position.Lat;
                            pos.Longitude = info.Position.Lng;

                            // Only results with a real timestamp are stored. A DateTime.MinValue
                            // timestamp still updates the position for the next shot but adds no
                            // photo.
                            if (info.Timestamp != DateTime.MinValue)
                            {
                                var photoInfo = new PhotoModel(userId, info.PhotoId);
                                photoInfo.Lat = info.Position.Lat;
                                photoInfo.Lng = info.Position.Lng;
                                photoInfo.Timestamp = info.Timestamp;
                                photoInfo.Add(d);

                                // Each stored photo resets the filter to the first action type,
                                // and once isInited is true the setter starts a background gallery
                                // reload.
                                SelectedActionType = ActionTypeList.First();

                                TakePhotoFlg = true;
                            }
                        }
                        catch 
                        {
                            BrakeFLG = true;
                        }

                        if (BrakeFLG == true)
                        {
                            break;
                        }
                        LopImdex++;
                    }
                    isReadCameraData = false;
                }

                // When at least one photo was stored, Guid.Empty is appended to PhotoUpdateList,
                // and the role info is assigned back so the change goes through the DataUtil
                // setter.
                if (TakePhotoFlg == true)
                {
                    RoleInfo = d.CurrentUserRoleInInfo;
                    RoleInfo.PhotoUpdateList.Add(Guid.Empty);
                    d.CurrentUserRoleInInfo = RoleInfo;
                }

                TakePhotoFlg = false;
                // Called after every camera session, whether or not a photo was stored.
                DataSyncUtil.SyncPhotoUploadNoRes(userId);

                // Resetting the filter under the overlay triggers the background reload through
                // the SelectedActionType setter.
                using (var userDialog = AcrDialog.Loading("データ取得中...", null, null, true, MaskType.Black))
                {
                    SelectedActionType = ActionTypeList.First();
                }
            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "カメラ起動時に、エラーが発生しました。", "OK");
            }
            // These resets run after both the normal path and the error path; the early returns
            // above clear isNotOperation themselves.
            isReadCameraData = false;
            showChild = false;
            isNotOperation = false;
            this.isLoaded = true;
        }

        DelegateCommand _Album;
        public DelegateCommand Album =>
            _Album ?? (_Album = new DelegateCommand(async () =>
            {
                await DiaryAlbumExec();
                return;
            }));

        /// <summary>
        /// Picks photos from the album through PhotoUtil.TakePhotosPick, then applies the same
        /// marking, upload and filter reset as DiaryCameraExec, behind a three-second busy gate.
        /// </summary>
        public async Task DiaryAlbumExec()
        {
            var d = new DataUtil(Config.DatabaseFilePath);
            var userId = d.CurrentLoggedInInfo.UserId;
            var RoleInfo = d.CurrentUserRoleInInfo;

            if (isOperatTime < DateTime.Now.AddSeconds(-3) & isNotOperation)
            {
                isNotOperation = false;
            }
            this.isOperatTime = DateTime.Now;
            if (isNotOperation == true)
            {
                return;
            }
            isNotOperation = true;

            if (showChild == true)
            {
                isNotOperation = false;
                return;
            }
            this.isLoaded = false;
            try
            {
                showChild = true;
                var PhotoInfo = await PhotoUtil.TakePhotosPick(userId, Dialog, AcrDialog);

                // The PhotoUpdateList marker is added only when at least one photo came back from
                // the picker.
                if (PhotoInfo.Any())
                {
                    RoleInfo = d.CurrentUserRoleInInfo;
                    RoleInfo.PhotoUpdateList.Add(Guid.Empty);
                    d.CurrentUserRoleInInfo = RoleInfo;
                }

                DataSyncUtil.SyncPhotoUploadNoRes(userId);
                using (var userDialog = AcrDialog.Loading("データ取得中...", null, null, true, MaskType.Black))
                {
                    SelectedActionType = ActionTypeList.First();
                }

            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "カメラ起動時に、エラーが発生しました。", "OK");
            }

            showChild = false;
            isNotOperation = false;
            this.isLoaded = true;
        }

        DelegateCommand _RedoCommand;
        public DelegateCommand RedoCommand
        {
            get
            {
                // Only the busy flag gates this command; there is no stale-flag reset.
                return _RedoCommand ?? (_RedoCommand = new DelegateCommand(async () =>
                {
                    if (isNotOperation)
                    {
                        return;
                    }
                    isNotOperation = true;

                    using (var userDialog = AcrDialog.Loading("データ取得中...", null, null, true, MaskType.Black))
                    {
                        // The gallery is reloaded before the upload sync, both under the same
                        // overlay. A failed sync only shows an alert, and exceptions from the sync
                        // are swallowed.
                        await GetGalleryBlockList();

                        var d = new DataUtil(Config.DatabaseFilePath);
                        try
                        {
                            var userId = d.CurrentLoggedInInfo.UserId;
                            // Syncs with CurrentUserId, captured in the constructor.
                            var SyncResut = await DataSyncUtil.SyncDataUpload(CurrentUserId, true);
                            if (SyncResut == false)
                            {
                                await Dialog.DisplayAlertAsync("アラート", "データ同期が出来ませんでした。\r\nネット環境の良い所で再度申請してください。", "OK");
                            }
                        }
                        catch
                        {
                        }
                    }

                    isNotOperation = false;
                }));
            }
        }

#pragma warning restore EF1001    // Entity FrameworkのInternalUsageWarningを非表示
        #region --- 検索 ---

        /// <summary>
        /// 捕獲ギャラリーを検索
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="timeSplit"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private async Task<IEnumerable<GalleryBlock>> Search(
            int ActionType, int TimeSplitSpan, DateTime Start, DateTime End)
        {
            // Builds gallery blocks for the user's records between Start and End, filtered by the
            // action type key and grouped by TimeSplitSpan.
            var d = new DataUtil(Config.DatabaseFilePath);

            var userId = d.CurrentLoggedInInfo.UserId;
            var RoleInfo = d.CurrentUserRoleInInfo;

            var m = new ImageManager(Config.UserFilePath(userId));
            var result = new List<GalleryBlock>();

            List<GalleryModel> records = new List<BraneNix.Lib.Client.Model.GalleryModel>();

            // Key 0 lists all records by timestamp, and key 99 keeps only records without an
            // action type. Any other key searches by action type and keeps the records whose type
            // equals the key.
            if (ActionType == 0 || ActionType == 99)
            {
                records = (await BraneNix.Lib.Client.Data.Extension.GalleryExtentions.SearchRecord(new GalleryModel(),
                                userId, GalleryModel.SearchRecordType.TimeStamp, Start, End,
                                d.ConnectionString, m.PhotoDirPath)).ToList();
                if (ActionType == 99)
                {
                    // 未登録
                    records = records.Where(d => !d.ActionType.HasValue).ToList();
                }
            }
            else
            {
                // 種別あり
                records = (await BraneNix.Lib.Client.Data.Extension.GalleryExtentions.SearchRecord(new GalleryModel(),
                            userId, GalleryModel.SearchRecordType.ActionType, Start, End,
                            d.ConnectionString, m.PhotoDirPath)).ToList();
                // Records are kept when their ActionType, cast to int, equals the key; for
                // example, key 2 keeps only type 2.
                records = records.Where(d => (int)d.ActionType! == ActionType).ToList();
            }

            // Each record gets S-size photo ids for its thumbnails and an UnSendList made of the
            // trap and work-diary unsent ids from the role info; every record receives the same
            // combined list.
            records.ForEach(group =>
            {
                var list = new List<ComplexPhotoId>();
                group.PhotoIdList.ToList().ForEach(photo =>
                {
                    list.Add(new ComplexPhotoId(group.UserId, photo, Lib.Core.PhotoSize.S));
                });
                group.ComplexPhotoIdList = list;

                group.UnSendList = new List<Guid>();
                group.UnSendList.AddRange(RoleInfo.SetTrapUnsentList);
                group.UnSendList.AddRange(RoleInfo.WorkDiaryUnsentList);
            });
            // 取得日時で撮影日ごとにグループ化

            if (TimeSplitSpan == 1)
            {
                // 日
                records.GroupBy(d => d.Timestamp.ToString("yyyy.MM.dd"))
                .ToList().ForEach(item => result.Add(new GalleryBlock(
                    item.OrderByDescending(d => d.Timestamp.Date).ThenByDescending(d => d.PhotoTimestamp).ThenByDescending(d => d.ActionType))
                {
                    TimeString = item.First().Timestamp.ToString("yyyy.MM.dd"),
                    TimeSpanStart = item.First().Timestamp.Date,
                    TimeSpanEnd = item.First().Timestamp.Date.AddDays(1)
                }));
            }
            else if (TimeSplitSpan == 2)
            {
                // 月
                records.GroupBy(d => d.Timestamp.ToString("yyyy.MM"))
                .ToList().ForEach(item => result.Add(new GalleryBlock(
                    item.OrderByDescending(d => d.Timestamp.Date).ThenByDescending(d => d.PhotoTimestamp).ThenByDescending(d => d.ActionType))
                {
                    TimeString = item.First().Timestamp.ToString("yyyy.MM"),
                    TimeSpanStart = new DateTime(item.First().Timestamp.Year, item.First().Timestamp.Month, 1),
                    TimeSpanEnd = new DateTime(item.First().Timestamp.Year, item.First().Timestamp.Month, 1).AddMonths(1)
                }));
            }
            else
            {
                // 年
                records.GroupBy(d => d.Timestamp.Year.ToString())
                .ToList().ForEach(item => result.Add(new GalleryBlock(item.OrderByDescending(d => d.Timestamp.Date).ThenByDescending(d => d.PhotoTimestamp).ThenByDescending(d => d.ActionType))
                {
                    TimeString = item.First().Timestamp.Year.ToString(),
                    TimeSpanStart = new DateTime(item.First().Timestamp.Year, 1, 1),
                    TimeSpanEnd = new DateTime(item.First().Timestamp.Year, 1, 1).AddYears(1)
                }));
            }

            // Blocks appear in the order in which the first record of each group appears in
            // records. Within a block, records are sorted newest date first, then by
            // PhotoTimestamp and ActionType, both descending. Span 1 groups by day, 2 by month,
            // and any other value by year. Each block takes its label and its start and end from
            // the first record of its group; for example, the month key Y.MM gets day 1 of that
            // month as start and day 1 of the next month as end.
            return result;
        }

        /// <summary>
        /// フォトIDより撮影日を検索
        /// </summary>
        /// <param name="PhotoId"></param>
        /// <returns></returns>
        private IEnumerable<PhotoModel> SearchPhoto(Guid PhotoId)
        {
            // Returns the stored photo rows that SearchPhotoId finds for the given id,
            // materialized into a list.
            var d = new DataUtil(Config.DatabaseFilePath);
            var userId = d.CurrentLoggedInInfo.UserId;
            return PhotoModelExtensions.SearchPhotoId(new PhotoModel(), userId, PhotoId, d.ConnectionString)
                .ToList();
        }

        /// <summary>
        /// ギャラリーブロック
        /// </summary>
        public class GalleryBlock : ObservableCollection<GalleryModel>
        {
            /// <summary>
            /// The records are copied into the collection in the given order. TimeString,
            /// TimeSpanStart and TimeSpanEnd are set by Search and passed to the map by the Map
            /// command.
            /// </summary>
            public GalleryBlock(IEnumerable<GalleryModel> GalleryList)
                : base(GalleryList)
            {
            }

            public string TimeString { get; set; }
            public DateTime TimeSpanStart { get; set; }
            public DateTime TimeSpanEnd { get; set; }
            public bool IsFirst { get; set; }
        }
        /// <summary>
        /// Satisfies Prism's IInitialize with an empty body; all set-up happens in OnNavigatedTo.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
        }
        #endregion

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // isInited is cleared first, so SetSelectedActionType and SetSelectedTimeSplit in the
            // back-navigation branch change the selections without each starting a reload; the
            // branches below set it again.
            isInited = false;

            var d = new DataUtil(Config.DatabaseFilePath);
            var userId = d.CurrentLoggedInInfo.UserId;
            var m = new ImageManager(Config.UserFilePath(userId));

            // Read before the busy gate. New means a fresh page; any other mode means a return
            // from another page.
            var NavigationMode = parameters.GetNavigationMode();

            try
            {
                // Three-second busy gate. On its early return isInited stays false and
                // base.OnNavigatedTo is not called.
                if (isOperatTime < DateTime.Now.AddSeconds(-3) & isNotOperation)
                {
                    isNotOperation = false;
                }
                this.isOperatTime = DateTime.Now;
                if (isNotOperation == true)
                {
                    return;
                }
            }
            catch
            {
            }

            isNotOperation = true;

            base.OnNavigatedTo(parameters);

            try
            {
                if (NavigationMode == NavigationMode.New)
                {
                    isInited = true;

                    MapParam = null;
                    MsgFrom = "";

                    // On a fresh page, MapParam and MsgFrom are reset and the device is checked.
                    // Selecting the first action type then starts the first gallery load through
                    // its setter, since isInited is already true.
                    await DeviceUtil.DeviceCheck();

                    SelectedActionType = ActionTypeList.First();
                }
                else
                {
                    SetSelectedActionType();
                    SetSelectedTimeSplit();

                    // Any FromView parameter ends this method without a reload. Only a DiaryCreate
                    // origin with GoBackTo diarypreview and a DiaryId forwards to the preview of
                    // that diary.
                    if (parameters.ContainsKey("FromView"))
                    {
                        // The value is cast to string, so a non-string value throws and the catch
                        // below shows its message.
                        if ((string)parameters["FromView"] is not "" && (string)parameters["FromView"] is not null &&
                            ((string)parameters["FromView"]).ToLower() == "diarycreate")
                        {
                            if (parameters.ContainsKey("GoBackTo"))
                            {
                                var GoBackTo = (string)parameters["GoBackTo"];

                                if (GoBackTo.ToLower() == "diarypreview")
                                {
                                    if (parameters.ContainsKey("DiaryId"))
                                    {
                                        var DiaryId = (Guid)parameters["DiaryId"];

                                        var Diary = await BraneNix.Lib.Client.Data.Extension.DiaryModelExtensions.GetId(new DiaryModel(),
                                                userId, DiaryId, d.ConnectionString, m.PhotoDirPath);

                                        var navParm = new NavigationParameters();

                                        navParm.Add("DiaryModel", Diary);
                                        // A diary reached this way is previewed with IsApplied
                                        // false and an empty Serial.
                                        navParm.Add("IsApplied", false);
                                        navParm.Add("Serial", "");

                                        await Nav.NavigateAsync($"{GoBackTo}", navParm);

                                    }
                                }
                            }
                        }
                        isNotOperation = false;
                        return;
                    }

                    // Return from photo picking: a new diary is built from the selected photo ids
                    // and placed at the first photo's position when that photo is found. It is
                    // then handed to DiaryCreate after the action type dialog.
                    if (parameters.ContainsKey(PhotoPickViewModel.PhotoPickGoBackParam))
                    {
                        var PhotoInfo = (PhotoPickViewModel.Param)parameters[PhotoPickViewModel.PhotoPickGoBackParam];

                        var photoIdList = PhotoInfo.SelectedPhotoIdList.ToList();

                        var Diary = DiaryModel.Create(userId);

                        Diary.PhotoIdList = photoIdList;

                        if (Diary.PhotoIdList.Any())
                        {
                            var PhotoInfos = BraneNix.Lib.Client.Data.Extension.PhotoModelExtensions.Get(new PhotoModel(), userId,
                                        Diary.PhotoIdList, d.ConnectionString);

                            var PhotoInfoFirst = BraneNix.Lib.Client.Data.Extension.PhotoModelExtensions.Get(new PhotoModel(), userId,
                                        Diary.PhotoIdList.First(), d.ConnectionString);
                            if (PhotoInfoFirst is not null)
                            {
                                Diary.Lat = PhotoInfoFirst.Lat;
                                Diary.Lng = PhotoInfoFirst.Lng;
                            };
                        }

                        // isInited is set before leaving, so later selection changes reload the
                        // gallery.
                        isInited = true;
                        NavigationParameters navParm = new NavigationParameters();
                        navParm.Add("DiaryModel", Diary);
                        navParm.Add("FromView", "DiaryList");
                        navParm.Add("GoBackTo", "DiaryPreview");

                        var ConfirmationArgs = new ActionTypeSelectDialog.DialogArgs()
                        {
                            Dialog = Dialog
                        };

                        if (await AiDialog.ShowAsync<ActionTypeSelectDialog>(ConfirmationArgs))
                        {
                            navParm.Add("SelectedActionType", ConfirmationArgs.Result);
                            await Nav.NavigateAsync($"NavigationPage/DiaryCreate", navParm, true, false);
                        }

                        isNotOperation = false;
                        return;
                    }
                    // Any other return, such as from the map, reloads the gallery once here with
                    // the restored selections.
                    isInited = true;
                    using (var userDialog = AcrDialog.Loading("データ取得中...", null, null, true, MaskType.Black))
                    {
                        await GetGalleryBlockList();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the branches above is shown with its message, and then the
                // busy flag is cleared.
                await Dialog.DisplayAlertAsync("アラート", $"{ex.Message}", "OK");
            }

            isNotOperation = false;
        }

        /// <summary>
        /// 画面遷移後処理
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// After the map, the action type selection is restored from MapParam; a null type becomes
        /// the enum default cast to int. The key must exist in ActionTypeList, or First throws.
        /// Without MapParam, an unset selection falls back to the first entry.
        /// </summary>
        private void SetSelectedActionType()
        {
            if (MapParam is not null)
            {
                int Pkey = (int)MapParam.SelectedActionType.GetValueOrDefault();

                this.SelectedActionType = ActionTypeList.Where(d => d.Key == Pkey).ToList().First();
            }
            else
            {
                if (string.IsNullOrEmpty(SelectedActionType.Value))
                {
                    this.SelectedActionType = ActionTypeList.First();
                }
            }
        }

        /// <summary>
        /// Restores the time split from MapParam the same way; MapParam.TimeSplitSpan must match a
        /// key in Constant.TimeSplitSpanLabel, or First throws.
        /// </summary>
        private void SetSelectedTimeSplit()
        {
            if (MapParam is not null)
            {
                this.SelectedTimeSplitSpan = Constant.TimeSplitSpanLabel.Where(d => d.Key == MapParam.TimeSplitSpan).ToList().First();
            }
            else
            {
                if (string.IsNullOrEmpty(SelectedTimeSplitSpan.Value))
                {
                    this.SelectedTimeSplitSpan = Constant.TimeSplitSpanLabel.First();
                }
            }
        }

        /// <summary>
        /// ギャラリー情報取得
        /// </summary>
        /// <returns></returns>
        public async Task<ObservableCollection<GalleryBlock>> GetGalleryBlockList()
        {
            // Returns the new collection, or an empty one when isInited is false or an exception
            // is swallowed.
            ObservableCollection<GalleryBlock> UpGList = new ObservableCollection<GalleryBlock>();
            try
            {
                if (isInited == true)
                {
                    // The search covers the span from today's JST date one year back up to JST now
                    // plus one day, so records timestamped later today are included.
                    DateTime Start = (TimeUtil.JstNow().AddYears(-1)).Date;
                    DateTime End = (TimeUtil.JstNow().AddDays(1));

                    var Diaries = (await Search(SelectedActionType.Key, SelectedTimeSplitSpan.Key, Start, End)).ToList();

                    // The bound list is cleared on the main thread before the new collection is
                    // built, so the view stays empty while the rest runs.
                    await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => GalleryBlockList.Clear());

                    Diaries.ForEach(item =>
                    {
                        UpGList.Add(item);
                    });

                    if (UpGList.Any())
                    {
                        // isPassDate is true when the first block's span has ended by local time.
                        // With day blocks, a first block for today ends at tomorrow's midnight and
                        // gives false, while one for yesterday gives true. No blocks at all also
                        // gives true.
                        if (UpGList.First().TimeSpanEnd <= DateTime.Now)
                        {
                            isPassDate = true;
                        }
                        else
                        {
                            isPassDate = false;
                        }
                    }
                    else
                    {
                        isPassDate = true;
                    }
                    // The whole collection is replaced on the main thread, so the setter raises a
                    // single change notification.
                    await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => GalleryBlockList = UpGList);
                }
            }
            catch
            {
            }
            return UpGList;
        }

        #region -- プロパティ --

        /// <summary>
        /// Bindable map icon size, 16 by default.
        /// </summary>
        private double _MapIconSize = 16;
        public double MapIconSize
        {
            get { return _MapIconSize; }
            set
            {
                SetProperty(ref _MapIconSize, value);
            }
        }
        /// <summary>
        /// A new FontSizeModel is built for the current platform on every read.
        /// </summary>
        public FontSizeModel FontSize
        {
            get
            {
                return new BraneNix.Lib.Client.Model.FontSizeModel(DeviceUtil.GetPlatform());
            }
        }
        /// <summary>
        /// Set by the newMap and Map commands, cleared on a fresh navigation, and read by
        /// SetSelectedActionType and SetSelectedTimeSplit.
        /// </summary>
        public DiaryMapViewModel.DiaryMapParams? MapParam { get; set; }

        /// <summary>
        /// Time of the last command attempt, which the busy gates use to clear a flag left set for
        /// more than three or five seconds.
        /// </summary>
        private DateTime _isOperatTime = DateTime.Now;
        public DateTime isOperatTime
        {
            get { return _isOperatTime; }
            set
            {
                SetProperty(ref _isOperatTime, value);
            }
        }

        /// <summary>
        /// Guards the selection setters and GetGalleryBlockList, so no reload runs until
        /// OnNavigatedTo has chosen its branch.
        /// </summary>
        private bool isInited = false;
        /// <summary>
        /// True while a command runs; each command checks it on entry and clears it when done.
        /// </summary>
        private bool isNotOperation = false;

        /// <summary>
        /// Marked volatile. It is set while a preview, creation or photo flow is open, so new flows
        /// return at once.
        /// </summary>
        private volatile bool showChild = false;

        /// <summary>
        /// False while the camera, album or CleateDialy flows run, and true otherwise.
        /// </summary>
        private bool _isLoaded = true;
        public bool isLoaded
        {
            get { return _isLoaded; }
            set
            {
                SetProperty(ref _isLoaded, value);
            }
        }

        /// <summary>
        /// 追加終了日付
        /// </summary>
        private bool _isPassDate = false;
        /// <summary>
        /// Set by GetGalleryBlockList from the first block's end time.
        /// </summary>
        public bool isPassDate
        {
            get { return _isPassDate; }
            set
            {
                SetProperty(ref _isPassDate, value);
            }
        }

        /// <summary>
        /// Today's date in yyyy.MM.dd form, computed on every read.
        /// </summary>
        public string newDate
        {
            get
            {
                return DateTime.Now.ToString("yyyy.MM.dd");
            }
        }

        /// <summary>
        /// 日時情報
        /// </summary>
        private List<KeyValuePair<int, string>>? _TimeSplitSpanList;
        /// <summary>
        /// Copied from Constant.TimeSplitSpanLabel on the first read and cached after that.
        /// </summary>
        public List<KeyValuePair<int, string>> TimeSplitSpanList
        {
            get
            {
                if (_TimeSplitSpanList is null)
                {
                    _TimeSplitSpanList = Constant.TimeSplitSpanLabel.ToList();
                }
                return _TimeSplitSpanList;
            }
        }

        /// <summary>
        /// 日時
        /// </summary>
        private KeyValuePair<int, string> _SelectedTimeSplitSpan;
        /// <summary>
        /// Falls back to the first time split entry while the stored pair has no label, as with the
        /// default pair before any assignment; any exception also returns the first entry.
        /// </summary>
        public KeyValuePair<int, string> SelectedTimeSplitSpan
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(_SelectedTimeSplitSpan.Value))
                    {
                        return TimeSplitSpanList.First();
                    }
                    return _SelectedTimeSplitSpan;
                }
                catch
                {
                    return TimeSplitSpanList.First();
                }
            }
            set
            {
                // Once isInited is true, a change reloads the gallery on a background task under a
                // loading overlay, and exceptions there are swallowed.
                SetProperty(ref _SelectedTimeSplitSpan, value);
                if (isInited == true)
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            using (var userDialog = AcrDialog.Loading("データ取得中...", null, null, true, MaskType.Black))
                            {
                                await GetGalleryBlockList();
                            }
                        }
                        catch
                        {
                        }
                    });
                }
            }
        }

        /// <summary>
        /// アクション種別情報
        /// </summary>
        public List<KeyValuePair<int, string>>? _ActionTypeList;
        /// <summary>
        /// While _ActionTypeList is null, each read builds a new list: every
        /// Constant.ActionTypeLabel entry except key 4, then key 6 and key 99, where 99 is the
        /// unregistered filter that Search understands.
        /// </summary>
        public List<KeyValuePair<int, string>> ActionTypeList
        {
            get
            {
                if (_ActionTypeList is not null)
                {
                    return _ActionTypeList;
                }

                var ActionTypeData = new List<KeyValuePair<int, string>>();

                Constant.ActionTypeLabel.ToList().ForEach(item =>
                {
                    if (item.Key != 4)
                    {
                        ActionTypeData.Add(item);
                    }
                });
                ActionTypeData.Add(new KeyValuePair<int, string>(6, "巡回日誌"));
                ActionTypeData.Add(new KeyValuePair<int, string>(99, "未登録"));

                return ActionTypeData;
            }
        }

        /// <summary>
        /// アクション種別
        /// </summary>
        private KeyValuePair<int, string> _SelectedActionType;
        /// <summary>
        /// Falls back to the first action type while the stored label is empty, including before
        /// any assignment.
        /// </summary>
        public KeyValuePair<int, string> SelectedActionType
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(_SelectedActionType.Value))
                    {
                        return ActionTypeList.First();
                    }
                    return _SelectedActionType;
                }
                catch
                {
                    return ActionTypeList.First();
                }
            }
            set
            {
                // Once isInited is true, a change reloads the gallery on a background task; unlike
                // SelectedTimeSplitSpan, no overlay is shown.
                SetProperty(ref _SelectedActionType, value);

                if (isInited == true)
                {
                    Task.Run(async () =>
                    {
                        await GetGalleryBlockList();
                    });
                }
            }
        }

        /// <summary>
        /// Cleared on the main thread and then replaced wholesale by GetGalleryBlockList.
        /// </summary>
        private ObservableCollection<GalleryBlock> _GalleryBlockList = new ObservableCollection<GalleryBlock>();
        public ObservableCollection<GalleryBlock> GalleryBlockList
        {
            get { return _GalleryBlockList; }
            set
            {
                SetProperty(ref _GalleryBlockList, value);
            }
        }

        /// <summary>
        /// 機種情報
        /// </summary>
        private INavigationParameters? _DeviceInfo;
        public INavigationParameters? DeviceInfo
        {
            get { return _DeviceInfo; }
            set
            {
                SetProperty(ref _DeviceInfo, value);
            }
        }

        #endregion
    }
}
