/*
 * Backs the screen that shows one diary record before it is sent as a request or a reapplication.
 * On navigation it reloads the diary from the local database and works out a trap label, a
 * single-pin map region, location flags and the photo list. The request command first uploads
 * unsent local data. For a new request it then fetches request routes, filtered by QR code when
 * one is set, and opens the enquete page. When a RequestId was passed in, it goes straight to that
 * page with the id instead. All handlers share the isNotOperation busy flag to drop repeated taps,
 * and OnNavigatedTo clears it and sets showChild only once loading has finished.
 */
using Acr.UserDialogs;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using BraneNix.MobileApp.Control;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using AiForms.Dialogs;
using AiForms.Dialogs.Abstractions;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace BraneNix.MobileApp.ViewModels
{
    public class MyRequestEditViewModel : ViewModelBase
    {
        public class temp
        {
            public string ShowCatchForm { get; set; }
            public string CatchIntent { get; set; }
            public string TrapType { get; set; }
            public string AnimalType { get; set; }
            public string Sex { get; set; }
            public string Weight { get; set; }
            public string Length { get; set; }
        }
        public static readonly string RequestRouteParameter = "RequestRouteParam";
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        /// <summary>
        /// Shows MapPreviewDialog and PhotoPinchDialog modally and yields a bool for OK or cancel
        /// once the dialog closes.
        /// </summary>
        private readonly IDialog AiDialog;

        public Guid RequestId { get; set; } = Guid.Empty;
        /// <summary>
        /// OnNavigatedTo switches this label between its two values depending on whether a
        /// RequestId navigation parameter was supplied.
        /// </summary>
        public string _RequestLabel = "申請";

        /// <summary>
        /// Stays false until OnNavigatedTo has run to its end, so GoMapDetailExec ignores taps made
        /// while the diary is still loading.
        /// </summary>
        private volatile bool showChild;
        /// <summary>
        /// Busy flag shared by every command handler here: each checks it, sets it, and must clear
        /// it on every exit path, or later taps are silently ignored.
        /// </summary>
        private bool isNotOperation = false;


        public MyRequestEditViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IUserDialogs acrDialog,
            IDialog aiDialog
            )
            : base(navigationService)
        {
            this.Dialog = dialogService;
            this.AcrDialog = acrDialog;
            this.AiDialog = aiDialog;

            this.Title = "";
            this.PinList = new ObservableCollection<Pin>();
            // Field initializers run before the constructor body, so MarkerAssets is already
            // filled when LoadBitmapDescriptors reads it here.
            MarkrIconBitmap = LoadBitmapDescriptors();
            this.Nav = navigationService;
        }

        public event EventHandler PinChanged;
        /// <summary>
        /// Holds one marker icon per MarkerAssets entry, in the same order, so index 0 is the
        /// default marker used by ShowPins. Because the list is static, each construction replaces
        /// the list shared by all instances.
        /// </summary>
        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }
        private List<string> MarkerAssets = new List<string>() { "BraneNix.MobileApp.Asset.marker-default.png", "BraneNix.MobileApp.Asset.marker-active.png", "BraneNix.MobileApp.Asset.marker-disable.png" };
        /// <summary>
        /// Builds a new FontSizeModel for the current platform on every read, so bindings always
        /// get a fresh instance.
        /// </summary>
        public FontSizeModel FontSize { get { return new FontSizeModel(DeviceUtil.GetPlatform()); } }
        public ObservableCollection<RequestRouteModel> RequestRouteList { get; set; }
        public RequestRouteModel RequestRouteData { get; set; }
        public string FromView { get; set; }

        public string RequestLabel { get { return _RequestLabel; } set { SetProperty(ref _RequestLabel, value); } }
        public string Message
        {
            get { return _Message; }
            set { SetProperty(ref _Message, value); }
        }
        public string _Message;
        private DiaryModel _DiaryData;
        public DiaryModel DiaryData
        {
            get { return _DiaryData; }
            set
            {
                SetProperty(ref _DiaryData, value);
            }
        }
        private ObservableCollection<ComplexPhotoId> _ImagePathList;
        public ObservableCollection<ComplexPhotoId> ImagePathList
        {
            // Created lazily on first read, so GetPhotoFileList can Clear and Add without a null
            // check. A null set through the setter is replaced again on the next read.
            get { return _ImagePathList = _ImagePathList ?? new ObservableCollection<ComplexPhotoId>(); }
            set { SetProperty(ref _ImagePathList, value); }
        }
        private List<PhotoModel> _PhotoDataList;
        public List<PhotoModel> PhotoDataList
        {
            get { return _PhotoDataList; }
            set
            {
                SetProperty(ref _PhotoDataList, value);
            }
        }
        /// <summary>
        /// Set by the view when an image is tapped. ImagePreview reads its PhotoId, so it must be
        /// non-null before that call.
        /// </summary>
        public ComplexPhotoId SelectedImage { get; set; }
        private string _TrapName;
        public string TrapName { get { return _TrapName; } set { SetProperty(ref _TrapName, value); } }

        //**********
        private DelegateCommand<object> _GoMapDetailCommand;
        /// <summary>
        /// The command is created once on first access, and its parameter is ignored.
        /// </summary>
        public DelegateCommand<object> GoMapDetailCommand => _GoMapDetailCommand ?? (_GoMapDetailCommand = new DelegateCommand<object>(async (o) => { await GoMapDetailExec(); }));
        private async Task GoMapDetailExec()
		{
            // Before OnNavigatedTo finishes, DiaryData may not be loaded yet, so the preview is
            // only opened once showChild is true.
            if (showChild)
            {
                if (isNotOperation) { return; }
                isNotOperation = true;
                // モーダル表示
                var id = new MapPreviewDialog.DialogArgs()
                {
                    Lat = _DiaryData.Lat,
                    Lng = _DiaryData.Lng,
                    Dialog = Dialog,
                };

                // Both the OK and the cancel outcome clear the busy flag, so the result only
                // decides which branch runs, not what happens afterwards.
                var result = await AiDialog.ShowAsync<MapPreviewDialog>(id);

                if (result)
                {
                    // ok押下時の処理
                    isNotOperation = false;
                }
                else
                {
                    // cancel押下、モーダル表示以外の方法で処理
                    isNotOperation = false;
                }
            }
        }

        private DelegateCommand _Save;
        public DelegateCommand Save => _Save ?? (_Save = new DelegateCommand(SaveExec));
        void SaveExec()
        {

        }
        private DelegateCommand _MyRequestList;
        /// <summary>
        /// A single command serves both flows, and MyRequestListExec picks one by RequestId.
        /// </summary>
        public DelegateCommand MyRequestList => _MyRequestList ?? (_MyRequestList = new DelegateCommand(async () => { await MyRequestListExec(); }));


        /// <summary>
        /// True whenever the diary has a non-zero coordinate. noMapLabeltDispFlg is always set to
        /// its opposite.
        /// </summary>
        public bool mapDispFlg { get { return _mapDispFlg; } set { SetProperty(ref _mapDispFlg, value); } }
        private bool _mapDispFlg;
        public bool noMapLabeltDispFlg { get { return _noMapLabeltDispFlg; } set { SetProperty(ref _noMapLabeltDispFlg, value); } }
        private bool _noMapLabeltDispFlg;
        /// <summary>
        /// True only when the current coordinates differ from the stored original ones, as computed
        /// at the end of OnNavigatedTo.
        /// </summary>
        public bool fakingFlg { get { return _fakingFlg; } set { SetProperty(ref _fakingFlg, value); } }
        private bool _fakingFlg;
        public MapSpan Region { get { return _region; } set { SetProperty(ref _region, value); } }
        private MapSpan _region;
        /// <summary>
        /// ShowPins refills this same collection in place, so the reference bound by the view never
        /// changes.
        /// </summary>
        public ObservableCollection<Pin> PinList { get; set; }

        private async Task MyRequestListExec()
		{
            // Guid.Empty means no RequestId parameter arrived, so this is a first request. Any
            // other value sends the reapply flow.
            if (RequestId == Guid.Empty)
            {
                await MyRequestExec();
            }
            else {
                await MyReapplyExec();
            }
        }

        /// <summary>
        /// Runs in order: upload unsent data, reload the routes from the server into
        /// RequestRouteList, then navigate to the enquete page. Any failed step alerts the user and
        /// stops there.
        /// </summary>
        private async Task MyRequestExec()
		{
            if (isNotOperation) { return; }
            isNotOperation = true;
            try
            {
                // ローカルの未送信データをアップロードする
                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                var userId = dataUtil.CurrentLoggedInInfo.UserId;

				// The loading overlay is tied to the using block and closes when the upload step
				// ends, whether it succeeds or returns early.
				using (AcrDialog.Loading("データ同期中...", null, null, true, MaskType.Black))
				{
                    var result1 = await DataSyncUtil.SyncDataUpload(userId);
                    if (!result1) {
                        await Dialog.DisplayAlertAsync("アラート", "データ同期が出来ませんでした。\r\nネット環境の良い所で再度申請してください。", "OK");
                        // A return inside the try skips both later resets of the flag, so each
                        // early exit has to clear it itself.
                        isNotOperation = false;
                        return;
                    }
                }

                // Drops any previously chosen route, so only the freshly fetched list travels to
                // the next page.
                RequestRouteData = null;
                // 申請ルート詳細をサーバーから取得してDBのデータを同期する
                var req = new RequestApi(Config.WebApiBaseUrl, Config.ApiKey);
                try
                {
                    IEnumerable<RequestRouteModel> data;
                    // With a QR code, the server returns only the routes that match it, and an
                    // empty result means the code and the routes do not match. Without one, all of
                    // the user's routes are requested.
                    if (!string.IsNullOrEmpty(QRCode))
                    {
                        data = await req.GetRequestRoutesWithQR(userId, QRCode);
                        if (data.Any())
                        {
                            // RequestRouteList is filled in place, so it must already have been
                            // supplied by the navigation parameters. Clearing first keeps old
                            // routes from mixing with the new ones.
                            RequestRouteList.Clear();
                            data.ToList().ForEach(item => RequestRouteList.Add(item));
                        }
                        else
                        {
							await Dialog.DisplayAlertAsync("アラート", "QRコードと申請のルートが一致しません。\r\nご確認下さい", "OK");
                            isNotOperation = false;
                            return;
                        }
                    }
                    else
                    {
                        data = await req.GetRequestRoutes(userId);
                        if (data.Any())
                        {
                            RequestRouteList.Clear();
                            data.ToList().ForEach(item => RequestRouteList.Add(item));
                        }
                        else {
                            await Dialog.DisplayAlertAsync("アラート", "申請ルートがありません。", "OK");
                            isNotOperation = false;
                            return;
                        }
                    }
                }
                catch(Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.Message);
                    await Dialog.DisplayAlertAsync("エラー", "申請ルート情報を取得できませんでした。", "OK");
                    isNotOperation = false;
                    return;
                }

                try
                {
                    // The enquete page gets the diary, the routes, the edited message and an
                    // origin tag. No RequestId is added here, which marks this as a first request.
                    var param = new NavigationParameters();
                    param.Add("DiaryData", DiaryData);
                    param.Add("RequestRouteList", RequestRouteList);
                    param.Add("Message", Message);
                    //再申請の場合にパラメータとFromの考慮入れておく。
                    param.Add("From", "MyRequestEdit");
                    // A failure to navigate is swallowed, so execution still reaches the flag
                    // reset below.
                    await Nav.NavigateAsync("NavigationPage/RequestEnquete", param, true);
                }
                catch {
                }
                
                isNotOperation = false;
            }
            catch(Exception ex)
            {
                // Covers failures in the database lookup and the upload, and appends the exception
                // message to the alert.
                var s = ex.Message;
                await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました" + "\r\n"+ s , "OK");
            }
            isNotOperation = false;
        }

        async Task<bool> SendRequestCheckExec(Guid userId) {
            var org = RequestRouteData.ResponsibleOrganization;
            var act = RequestRouteData.RoutePatternId;
            using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Black))
            {
                var result2 = await new RequestApi(Config.WebApiBaseUrl, Config.ApiKey)
                .SendRequestCheck(
                    userId,
                    org,
                    DiaryData.DiaryId,
                    act,
                    RequestRouteData.TaskBranchNo,
                    QRCode ?? "",
                    Message,
                    RequestRouteData.RootOrganization ?? Guid.Empty);
                if (result2 == null)
                {
                    await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました", "OK");
                    isNotOperation = false;
                    return false;
                }
                if (string.IsNullOrEmpty(result2.SerialNo))
                {
                    await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました", "OK");
                    isNotOperation = false;
                    return false;
                }
                else
                {
                    if (result2.SerialNo.Substring(0, 4) == "ERR:")
                    {
                        if (result2.SerialNo == "ERR:QRコードが、既に使用されています。")
                        {
                            result2.SerialNo += "\r\n編集画面で、別のQRコードを再設定して申請してください。";
                        }

                        await Dialog.DisplayAlertAsync("エラー", result2.SerialNo.Substring(4), "OK");
                        isNotOperation = false;
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Same upload step as MyRequestExec, but without fetching routes. The RequestRouteList
        /// received on navigation is passed on unchanged, together with RequestId.
        /// </summary>
        async Task MyReapplyExec()
		{
            if (isNotOperation) { return; }
            isNotOperation = true;

            try
            {
                // ローカルの未送信データをアップロードする
                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                var userId = dataUtil.CurrentLoggedInInfo.UserId;

				using (AcrDialog.Loading("データ同期中...", null, null, true, MaskType.Black))
				{
                    var result1 = await DataSyncUtil.SyncDataUpload(userId);

                    if (!result1)
                    {
                        await Dialog.DisplayAlertAsync("アラート", "データ同期が出来ませんでした。\r\nネット環境の良い所で再度申請してください。", "OK");
                        isNotOperation = false;
                        return;
                    }
                }

                try
                {
                    var param = new NavigationParameters();
                    param.Add("DiaryData", DiaryData);
                    param.Add("RequestRouteList", RequestRouteList);
                    param.Add("Message", Message);
                    //再申請の場合にパラメータとFromの考慮入れておく。
                    param.Add("RequestId", RequestId);
                    param.Add("From", "MyRequestEdit");
                    await Nav.NavigateAsync("NavigationPage/RequestEnquete", param, true);
                }
                catch {
                }
            }
            catch (Exception ex)
            {
                var s = ex.Message;
                await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました。\r\nstatus = " + s, "OK");
            }

            // This single reset covers success, a swallowed navigation error and the outer catch.
            // The one early return above clears the flag itself.
            isNotOperation = false;
        }

        private DelegateCommand<object> _GoEditCommand;
        public DelegateCommand<object> GoEditCommand => _GoEditCommand ?? (_GoEditCommand = new DelegateCommand<object>(async(o) => { await GoEditExec(); }));
        /// <summary>
        /// The busy flag set here is not cleared in this method. It stays set while DiaryEdit is
        /// open, and OnNavigatedTo clears it when this page is shown again in Back mode.
        /// </summary>
        private async Task GoEditExec()
        {
            if (isNotOperation) { return; }
            isNotOperation = true;

            var param = new NavigationParameters();
            // Unlike the enquete navigation, the diary travels under the key "DiaryModel" together
            // with a FromView tag.
            param.Add("DiaryModel", DiaryData);
            param.Add("FromView", "MyRequestEdit");
            await Nav.NavigateAsync("NavigationPage/DiaryEdit", param, true);
        }

        //----各種設定
        private string _qrcode;
        public string QRCode
        {
            get { return _qrcode; }
            set { SetProperty(ref _qrcode, value); }
        }
        /// <summary>
        /// Builds exactly one pin at the diary's coordinates, fits the map region around it, and
        /// refills PinList. It reads DiaryData, so it must only run after the diary has been
        /// loaded.
        /// </summary>
        private void ShowPins()
        {
            var userId = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;
            var photoId = Guid.Empty;
            // With no photos, photoId stays Guid.Empty, so the pin's Tag is Guid.Empty.
            if (DiaryData.PhotoIdList != null && DiaryData.PhotoIdList.Any())
            {
                photoId = DiaryData.PhotoIdList.First();
            }
            var photoInfo = new PhotoModel(userId, photoId);

            // 緯度経度は Diary を基準とする
            photoInfo.Lat = DiaryData.Lat;
            photoInfo.Lng = DiaryData.Lng;

            var mpos = new ObservableCollection<Lib.Core.Position>();
            var pinList = new ObservableCollection<Pin>();
            // The label uses a 24-hour year.month.day hours:minutes:seconds pattern, and the icon
            // is the default marker at index 0.
            pinList.Add(new Pin()
            {
                Label = photoInfo.Timestamp.ToString("yyyy.MM.dd HH:mm:ss"),
                Tag = photoInfo.PhotoId,
                Position = (new Position(photoInfo.Lat, photoInfo.Lng)),
                Icon = MarkrIconBitmap[0]
            });

            mpos.Add(new Lib.Core.Position(photoInfo.Lat, photoInfo.Lng));


            // The positions returned by MapUtil are converted to GoogleMaps positions, and their
            // bounds give the starting region.
            var minMaxPos = MapUtil.CalcLimits(MapUtil.MergePoints(mpos, null));
            ObservableCollection<Position> mapPosList = new ObservableCollection<Position>();
            minMaxPos.ToList().ForEach(pos => mapPosList.Add(new Position(pos.Lat, pos.Lng)));

            // If the bounds span only, say, 400 m, the radius is below 1000 m, so the region is
            // replaced by a 3 km radius around the same center.
            var newRegion = MapSpan.FromBounds(Bounds.FromPositions(mapPosList));
            //表示領域が1キロ未満(たまたま近くだった)の場合3キロ四方にする。
            if (newRegion.Radius.Meters < Distance.FromKilometers(1).Meters)
            {
                newRegion = MapSpan.FromCenterAndRadius(newRegion.Center, Distance.FromKilometers(3));
            }
            Region = newRegion;
            // The region is set before the pins are replaced, and PinChanged then tells the page
            // to redraw.
            PinList.Clear();
            pinList.ToList().ForEach(item => PinList.Add(item));

            PinChanged?.Invoke(this, new EventArgs()); // 画面を再描画させる
        }
        /// <summary>
        /// Handles two modes. New reads the navigation parameters and loads the diary by the id
        /// that was passed in. Back reloads the current diary, because an edit page may have
        /// changed it. Both modes then share the flag, photo and unlock steps.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
		{
            var navigationMode = parameters.GetNavigationMode();
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(userId));
            // The display flags are reset up front, so stale values are not shown during the
            // awaits below.
            mapDispFlg = false;
            noMapLabeltDispFlg = false;
            fakingFlg = false;


            if (navigationMode == NavigationMode.New)
            {
                // A fresh navigation with no parameters has nothing to show, so the page closes
                // itself.
                if (parameters.Count == 0)
                {
                    await Nav.GoBackAsync();
                    return;
                }

                //現場情報リスト
                if (parameters.ContainsKey("RequestRouteList"))
                {
                    RequestRouteList = (ObservableCollection<RequestRouteModel>)parameters["RequestRouteList"];
                }
                //現場情報リスト
                if (parameters.ContainsKey("RequestRoute"))
                {
                    RequestRouteData = (RequestRouteModel)parameters["RequestRoute"];
                }
                //診ターンデータ
                if (parameters.ContainsKey("RequestRoute"))
                {
                    RequestRouteData = (RequestRouteModel)parameters["RequestRoute"];
                }
                //現場記録データ
                if (parameters.ContainsKey("DiaryModel"))
                {
                    // The passed instance is used only for its DiaryId. The record is reloaded
                    // from the local database with the user's photo directory, so the screen shows
                    // the saved state.
                    var diary = (DiaryModel)parameters["DiaryModel"];
                    var diaryModel = new DiaryModel();
                    DiaryData = await diaryModel.GetId(
                        userId, diary.DiaryId,
                        dataUtil.ConnectionString,
                        imgMan.PhotoDirPath);
                    QRCode = DiaryData.Catch.QRCode ?? "";
                }

                if (parameters.ContainsKey("From"))
                {
                    this.FromView = (string)parameters["From"];
                }
                // FromView becomes an empty string when no "From" parameter was given.
                this.FromView = this.FromView ?? "";

                //RequestId
                RequestId = Guid.Empty;
                if (parameters.ContainsKey("RequestId"))
                {
                    RequestId = (Guid)parameters["RequestId"];
                    RequestLabel = "再申請";
                }
                else
                {
                    RequestLabel = "申請";
                }

                var trap = new TrapModel(userId, Guid.Empty);
                trap.AddDefault(dataUtil.ConnectionString);

                var _trapList = await new TrapModel().GetAll(userId, dataUtil.ConnectionString);
                // This placeholder stays visible until one of the branches below sets the real
                // label.
                TrapName = "―――";
                if (_DiaryData.Catch.ToolType == Lib.Core.ToolType.Gun)
                {
                    // Any gun diary shows the first entry of GunTypeLabel.
                    var result = Constant.GunTypeLabel.ToList().First();
                    TrapName = result.Value;
                }
                else if((int)_DiaryData.Catch.ToolType == 2000)
				{
                    TrapName = Constant.TrapTypeLabel[2000];
                }
                else
                {
                    // The first TrapTypeLabel entry is skipped. The key is then matched among the
                    // remaining entries.
                    var TrapTypeList = Constant.TrapTypeLabel
                    .ToList()
                    .Skip(1)
                    .ToList();
                    try
                    {
                        //わな -1ならtrapidなし
                        var _trapModel = await new TrapModel().Get(userId, DiaryData.Catch.TrapId ?? Guid.Empty, dataUtil.ConnectionString);

                        if (_trapModel != null)
                        {
                            // A trap without a TrapEnum falls back to the Other key.
                            var KeyIndex = ((int?)_trapModel.TrapEnum) ?? ((int)Lib.Core.TrapType.Other);

                            var where = TrapTypeList.Where(d => d.Key == KeyIndex).First();
                            TrapName = where.Value;
                        }
                        else
                        {
                            var where = TrapTypeList.Where(d => d.Key == (int)Lib.Core.TrapType.Other).First();
                            TrapName = where.Value;
                        }
                    }
                    catch
                    {
                        var where = TrapTypeList.Where(d => d.Key == (int)Lib.Core.TrapType.Other).First();
                        TrapName = where.Value;
                    }
                }
                // Pre-fills the request message, which the user can edit and which is later passed
                // to the enquete page.
                Message = "\r\n\r\nよろしくお願いいたします。";
                
                //QRコード
                if (DiaryData.Catch != null)
                {
                    QRCode = DiaryData.Catch.QRCode ?? "";
                }
            }
			else if (navigationMode == NavigationMode.Back)
			{
                var diaryModel = new DiaryModel();
                DiaryData = await diaryModel.GetId(
                    userId, DiaryData.DiaryId,
                    dataUtil.ConnectionString,
                    imgMan.PhotoDirPath);
                QRCode = DiaryData.Catch.QRCode ?? "";

                // Draws the pin here. GetPhotoFileList below calls ShowPins again after rebuilding
                // the photo list.
                ShowPins();

                TrapName = "―――";
                if (_DiaryData.Catch.ToolType == Lib.Core.ToolType.Gun)
                {
                    var result = Constant.GunTypeLabel.ToList().First();
                    TrapName = result.Value;
                }
                else if ((int)_DiaryData.Catch.ToolType == 2000)
                {
                    TrapName = Constant.TrapTypeLabel[2000];
                }
                else
                {
                    var TrapTypeList = Constant.TrapTypeLabel
                    .ToList()
                    .Skip(1)
                    .ToList();
                    try
                    {
                        //わな -1ならtrapidなし
                        var _trapModel = await new TrapModel().Get(userId, DiaryData.Catch.TrapId ?? Guid.Empty, dataUtil.ConnectionString);

                        if (_trapModel != null)
                        {
                            var KeyIndex = ((int?)_trapModel.TrapEnum) ?? ((int)Lib.Core.TrapType.Other);

                            var where = TrapTypeList.Where(d => d.Key == KeyIndex).First();
                            TrapName = where.Value;
                        }
                        else
                        {
                            var where = TrapTypeList.Where(d => d.Key == (int)Lib.Core.TrapType.Other).First();
                            TrapName = where.Value;
                        }
                    }
                    catch
                    {
                        var where = TrapTypeList.Where(d => d.Key == (int)Lib.Core.TrapType.Other).First();
                        TrapName = where.Value;
                    }
                }
            }

            // False only when both coordinates are exactly zero. For example, Lat 35.0 with Lng 0
            // still counts as having a location.
            mapDispFlg = (DiaryData.Lat != 00) || (DiaryData.Lng != 00);
            noMapLabeltDispFlg = mapDispFlg != true;

            // With no original coordinates recorded there is nothing to compare against, so the
            // flag stays false.
            if (DiaryData.LatOriginal == null && DiaryData.LngOriginal == null)
            {
                fakingFlg = false;
            }
            else
            {
                // A missing original counts as 0.0. For example, LatOriginal 35.1, LngOriginal
                // null, Lat 35.1 and Lng 139.0 give true, because 139.0 differs from 0.0.
                fakingFlg = (DiaryData.Lat != (DiaryData.LatOriginal ?? 0.0) || DiaryData.Lng != (DiaryData.LngOriginal ?? 0.0));
            }

            GetPhotoFileList(dataUtil);

            base.OnNavigatedTo(parameters);

            // Set last, so map preview and all commands only become active once everything above
            // has finished. This also releases the flag left set by GoEditExec.
            showChild = true;
            isNotOperation = false;
        }
		/// <summary>
		/// Rebuilds ImagePathList from the diary's small-size photo ids and then redraws the pin.
		/// Any failure leaves the map at the device's initial region.
		/// </summary>
		private void GetPhotoFileList(DataUtil dataUtil)
        {
            try
            {
                var arg = new PhotoModel();
                arg.PhotoId = Guid.Empty;
                arg.Timestamp = TimeUtil.JstNow();
                arg.Lat = DeviceUtil.regionInit.Center.Latitude;
                arg.Lng = DeviceUtil.regionInit.Center.Longitude;

				if (DiaryData.Lat > 0 && DiaryData.Lng > 0)
				{
                    arg.Lat = DiaryData.Lat;
                    arg.Lng = DiaryData.Lng;
				}
                if (DiaryData.PhotoIdList.Any())
                {
                    arg.PhotoId = DiaryData.PhotoIdList.First();
                    arg.Timestamp = DiaryData.DataTimestamp;
                }

                // Small-size ids are filled into the diary before they are copied into the bound
                // collection in place.
                DiaryData.FillComplexPhotoIdList(PhotoSize.S);
                ImagePathList.Clear();
                DiaryData.ComplexPhotoIdList.ToList().ForEach(item => ImagePathList.Add(item));

                if (!ImagePathList.Any())
                {
                    // With no photos, a single Guid.Empty entry keeps one image slot visible.
                    // ImagePreview ignores taps on that entry.
                    ImagePathList.Add(new ComplexPhotoId(DiaryData.UserId, Guid.Empty, PhotoSize.S));
                }

                ShowPins();
            }
            catch
            {
                // ShowPins is inside this try, so a failure there also lands here, and the map
                // falls back to DeviceUtil.regionInit.
                Region = DeviceUtil.regionInit;
            }
        }


        /// <summary>
        /// The placeholder check comes before the busy flag is touched, so a tap on the empty slot
        /// neither opens a dialog nor locks other commands.
        /// </summary>
        public async Task ImagePreview()
        {
            if (SelectedImage.PhotoId == Guid.Empty)
            {
                return;
            }
            if (isNotOperation) { return; }
            isNotOperation = true;

            // モーダル表示
            var id = new PhotoPinchDialog.DialogArgs()
            {
                ImageFilePath = SelectedImage,
                Dialog = Dialog,
            };

            var result = await AiDialog.ShowAsync<PhotoPinchDialog>(id);

            if (result)
            {
                // ok押下時の処理
                isNotOperation = false;
            }
            else
            {
                // cancel押下、モーダル表示以外の方法で処理
                isNotOperation = false;
            }
        }


        /// <summary>
        /// Each MarkerAssets name is a full embedded resource name, and each becomes one
        /// descriptor, kept in list order so icon indexes match MarkerAssets positions.
        /// </summary>
        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            var assembly = this.GetType().GetTypeInfo().Assembly;

            List<BitmapDescriptor> list = new List<BitmapDescriptor>();
            list.AddRange(MarkerAssets.Select(fileName => BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));
            return list;
        }
        /// <summary>
        /// A null name is replaced by an empty string. GetManifestResourceStream returns null when
        /// no embedded resource has the given name.
        /// </summary>
        private Stream GetResourceStream(string fileName)
        {
            var assembly = this.GetType().GetTypeInfo().Assembly;
            return assembly.GetManifestResourceStream(fileName ?? "");
        }
    }
}
