/*
 * Shows one approval request to a leader and lets them approve it, reject it, check the sample's
 * QR code, and view its photos and map location. When the page is first opened, OnNavigatedTo
 * takes the request from the navigation parameters and works out the trap label. It then loads the
 * photo carousel and places the single map pin, marks the request read on the server, and sets the
 * location-faking flag from the stored diary. The isNotOperation flag is shared by every button
 * handler to block a second tap while one action is running. It is cleared again at the end of
 * each OnNavigatedTo, so approve and reject stay locked until this page is navigated back to. When
 * the page is returned to, it either passes a reject-page return further back or reports a QR code
 * match.
 */
using Acr.UserDialogs;
using AiForms.Dialogs.Abstractions;
using FFImageLoading;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using BraneNix.MobileApp.Control;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Position = Xamarin.Forms.GoogleMaps.Position;

using static BraneNix.MobileApp.ViewModels.MyRequestListViewModel;

namespace BraneNix.MobileApp.ViewModels
{

	public class RequestPreviewViewModel : ViewModelBase, IInitialize
	{
		readonly INavigationService Nav;
		readonly IPageDialogService Dialog;
		readonly IUserDialogs AcrDialog;
		readonly IDialog AiDialog;
		readonly IImageService Img;

        /// <summary>
        /// Set to true only after the photo list and pins are built in OnNavigatedTo; until then
        /// GoMapDetailExec does nothing.
        /// </summary>
        private volatile bool showChild = false;
        /// <summary>
        /// Busy lock shared by all button handlers; a handler returns at once while it is true.
        /// </summary>
        private bool isNotOperation = false;

        public static readonly string RequestParameter = "RequestParam";
        public static readonly string RequestIdParameter = "RequestIdParam";
        /// <summary>
        /// Manifest resource names for the marker icons. Their order fixes the indexes into
        /// MarkrIconBitmap, and ShowPins uses index 0.
        /// </summary>
        private List<string> MarkerAssets = new List<string>() {
            "BraneNix.MobileApp.Asset.marker-default.png",
            "BraneNix.MobileApp.Asset.marker-active.png",
            "BraneNix.MobileApp.Asset.marker-disable.png",
        };
        /// <summary>
        /// Read once in the constructor from the local database's logged-in info; used as the
        /// reader's id in the mark-read call.
        /// </summary>
        private readonly System.Guid CurrentUserId;
        /// <summary>
        /// Static, so every new instance reloads and replaces the icons shared by all instances.
        /// </summary>
        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }
        #region "デバイスフォント情報"
        /// <summary>
        /// Builds a new model on every read from the current platform.
        /// </summary>
        public FontSizeModel FontSize { get { return new FontSizeModel(DeviceUtil.GetPlatform()); } }
        #endregion

        #region "申請詳細件数情報"
        private BonusExtendModel _RequestData;
        /// <summary>
        /// 承認申請カード
        /// </summary>
        public BonusExtendModel RequestData
        {
            get { return _RequestData; }
            set { SetProperty(ref _RequestData, value); }
        }
        /// <summary>
        /// Waitingフラグ
        /// </summary>
        public bool _isWaiting;
        public bool isWaiting
        {
            get { return _isWaiting; }
            set { SetProperty(ref _isWaiting, value); }
        }
        public List<TrapModel> TrapNameList { get; set; }
        /// <summary>
        /// 罠カテゴリー名
        /// </summary>
        public string _TrapName;
        public string TrapName
        {
            // Returns an empty string instead of null so bindings never see null.
            get { return _TrapName ?? ""; }
            set { SetProperty(ref _TrapName, value); }
        }
        private TrapHistoryModel _HistoryTrapData;
        /// <summary>
        /// 最新捕獲罠記録
        /// </summary>
        public TrapHistoryModel HistoryTrapData
        {
            get { return _HistoryTrapData; }
            set { SetProperty(ref _HistoryTrapData, value); }
        }
        private ObservableCollection<ImageSource> _ImagePathList;
        /// <summary>
        /// フォトリスト
        /// </summary>
        public ObservableCollection<ImageSource> ImagePathList
        {
            get { return _ImagePathList; }
            set { SetProperty(ref _ImagePathList, value); }
        }
        private List<PhotoModel> _PhotoDataList;
        public List<PhotoModel> PhotoDataList
        {
            get { return _PhotoDataList; }
            set { SetProperty(ref _PhotoDataList, value); }
        }
        /// <summary>
        /// Set by the view before ImagePreview runs; ImagePreview does not check it for null.
        /// </summary>
        public ImageSource SelectedImage { get; set; }
        private DelegateCommand _PassRequest;
        /// <summary>
        /// 保護申請承認ボタン
        /// </summary>
        public DelegateCommand PassRequest => _PassRequest ?? (_PassRequest = new DelegateCommand(async () =>
        {
            await PassRequestExec();
        }));
        /// <summary>
        /// 保護申請承認クリックイベント
        /// </summary>
        private async Task PassRequestExec()
        {
            // The lock taken here is not released in this method; it is cleared when OnNavigatedTo
            // runs on the way back to this page.
            if (isNotOperation) { return; }
            isNotOperation = true;
            // Collapses a blank line before the closing phrase into a single line break, e.g.
            // "...\r\n\r\nよろしくお願いいたします。" becomes "...\r\nよろしくお願いいたします。".
            string messageFmt = _RequestData.Message.Replace("\r\n\r\nよろしくお願いいたします。", "\r\nよろしくお願いいたします。");
            var prm = new NavigationParameters();
            //申請モデルパラメータセット
            prm.Add(RequestIdParameter, _RequestData.RequestId);
            prm.Add("Title", "申請");
            // Approval reuses the RequestReject page; this "Request" value and the title are what
            // set it apart from a rejection, which sends "Reject".
            prm.Add("Request", "Request");
            prm.Add("Message", messageFmt);
            // The scanned result comes back through OnNavigatedTo as the "QRCode" parameter.
            await Nav.NavigateAsync("RequestReject", prm);
        }
        private string _qrcode;
        public string QRCode
        {
            get { return _qrcode; }
            set { SetProperty(ref _qrcode, value); }
        }
        private DelegateCommand _QRCodeRead;
        /// <summary>
        /// QRコード読み込みボタン
        /// </summary>
        public DelegateCommand QRCodeRead => _QRCodeRead ?? (_QRCodeRead = new DelegateCommand(async () =>
        {
            await QRCodeExec();
        }));
        /// <summary>
        /// QRコード読み込みクリックイベント
        /// </summary>
        private async Task QRCodeExec()
        {
            if (isNotOperation) { return; }
            isNotOperation = true;
            var prm = new NavigationParameters();
            await Nav.NavigateAsync("QRScanPage");
            // Released once navigation to the scanner returns, unlike approve and reject, which
            // wait for OnNavigatedTo.
            isNotOperation = false;
        }
        private string _IndividualNumber;
        /// <summary>
        /// 個体番号(内部管理番号)
        /// </summary>
        public string IndividualNumber
        {
            // Null and empty both come back as an empty string.
            get { if (!string.IsNullOrEmpty(_IndividualNumber)) { return _IndividualNumber; } else { return ""; } }
            set { SetProperty(ref _IndividualNumber, value); }
        }
        private int? _CatchDisposalEnum;
        /// <summary>
        /// 処分方法
        /// </summary>
        public int? CatchDisposalEnum
        {
            get { return _CatchDisposalEnum; }
            set { SetProperty(ref _CatchDisposalEnum, value); }
        }
        private DelegateCommand _RequestReject;
        /// <summary>
        /// 申請棄却ボタン
        /// </summary>
        public DelegateCommand RequestReject => _RequestReject ?? (_RequestReject = new DelegateCommand(async () =>
        {
            await RequestRejectExec();
        }));
        /// <summary>
        /// 申請棄却クリックイベント
        /// </summary>
        private async Task RequestRejectExec()
        {
            if (isNotOperation) { return; }
            // Like approval, the lock stays set until OnNavigatedTo runs again.
            isNotOperation = true;
            var prm = new NavigationParameters();
            //申請モデルパラメータセット
            prm.Add(RequestIdParameter, _RequestData.RequestId);
            prm.Add("Title", "申請棄却");
            prm.Add("Request", "Reject");
            await Nav.NavigateAsync("RequestReject", prm);
        }
        private DelegateCommand<object> _GoMapDetailCommand;
        /// <summary>
        /// 申請地図
        /// </summary>
        public DelegateCommand<object> GoMapDetailCommand => _GoMapDetailCommand ?? (_GoMapDetailCommand = new DelegateCommand<object>(async (o) =>
        {
            await GoMapDetailExec();
        }));
        /// <summary>
        /// 申請地図クリックイベント
        /// </summary>
        private async Task GoMapDetailExec()
        {
            // Ignores taps made before the request data and photos are loaded.
            if (showChild)
            {
                if (isNotOperation) { return; }
                isNotOperation = true;

                // Centres the preview on the diary's stored coordinates, and passes the page
                // dialog service so the popup can show its own alerts.
                MapPreviewDialog.DialogArgs dialogArgs = new MapPreviewDialog.DialogArgs()
                {
                    Lat = this._RequestData.Diary.Lat,
                    Lng = this._RequestData.Diary.Lng,
                    Dialog = this.Dialog
                };
                // Both outcomes only release the lock; the dialog's result is not used.
                if (await AiDialog.ShowAsync<MapPreviewDialog>(dialogArgs))
                {
                    isNotOperation = false;
                }
                else
                {
                    isNotOperation = false;
                }
            }
        }
        /// <summary>
        /// Raised by ShowPins after PinList is refilled, so the view can redraw its map pins.
        /// </summary>
        public event EventHandler PinChanged;
        private bool _mapDispFlg;
        /// <summary>
        /// マップ表示フラグ
        /// </summary>
        public bool mapDispFlg
        {
            get { return _mapDispFlg; }
            set { SetProperty(ref _mapDispFlg, value); }
        }
        private bool _noMapLabeltDispFlg;
        /// <summary>
        /// 地点情報非設定ラベル表示フラグ
        /// </summary>
        public bool noMapLabeltDispFlg
        {
            get { return _noMapLabeltDispFlg; }
            set { SetProperty(ref _noMapLabeltDispFlg, value); }
        }
        /// <summary>
        /// True when the diary's current coordinates differ from the recorded originals, which is
        /// worked out near the end of OnNavigatedTo.
        /// </summary>
        private bool _fakingFlg;
        /// <summary>
        /// 位置情報転写フラグ
        /// </summary>
        public bool fakingFlg
        {
            get { return _fakingFlg; }
            set { SetProperty(ref _fakingFlg, value); }
        }
        private MapSpan _region;
        /// <summary>
        /// 表示エリア
        /// </summary>
        public MapSpan Region
        {
            get { return _region; }
            set { SetProperty(ref _region, value); }
        }
        public ObservableCollection<Pin> PinList { get; set; }
        #endregion
        public RequestPreviewViewModel(INavigationService navigationService
            , IPageDialogService dialogService
            , IUserDialogs acrDialog
            , IDialog aiDialog
            , IImageService img) : base(navigationService)
        {
            this.Dialog = dialogService;
            this.AcrDialog = acrDialog;
            this.AiDialog = aiDialog;
            // Created once and only cleared and refilled later, so bindings keep the same
            // collection instance.
            this.PinList = new ObservableCollection<Pin>();
            MarkrIconBitmap = LoadBitmapDescriptors();
            this.Nav = navigationService;
            this.Img = img;
            // Opens the local database to read who is logged in.
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            this.CurrentUserId = dataUtil.CurrentLoggedInInfo.UserId;
         }
        public void Initialize(INavigationParameters parameters)
        {
        }
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The full load runs only on forward navigation; returning from a child page runs the
            // else branch instead.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // All display flags are reset before loading, so a failure partway through leaves
                // the map and labels hidden.
                mapDispFlg = false;
                noMapLabeltDispFlg = false;
                fakingFlg = false;
                // If the key is missing, the earlier _RequestData value is used, and the
                // dereferences below need it to be set.
                if (parameters.ContainsKey(RequestListViewModel.CellParameter))
                {
                    RequestData = (BonusExtendModel)parameters[RequestListViewModel.CellParameter];
                }
                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                Guid UserId = dataUtil.CurrentLoggedInInfo.UserId;
                ImageManager imgMan = new ImageManager(Config.UserFilePath(UserId));
                // Placeholder label, kept only if the trap branch below sets nothing.
                TrapName = "―――";
                if (_RequestData.Diary.Catch.ToolType == ToolType.Gun)
                {
                    // Gun tools take the first entry of the gun label dictionary in its
                    // enumeration order.
                    TrapName = Constant.GunTypeLabel.ToList().First().Value;
                }
                else if (_RequestData.Diary.Catch.ToolType == (ToolType)2000)
                {
                    // This tool type is looked up directly in the trap label dictionary by the
                    // same key.
                    TrapName = Constant.TrapTypeLabel[2000];
                }
                else
                {
                    // The first label entry is skipped, so that key can never be matched by the
                    // lookups below.
                    var TrapTypeList = Constant.TrapTypeLabel.ToList()   // Dictionaryから変換して
                        .Skip(1).ToList();
                    try
                    {

                        // 最終捕獲罠情報から罠名称をリストで取得する。
                        var trap = await new TrapModel().Get(UserId, _RequestData.Diary.Catch.TrapId ?? Guid.Empty, dataUtil.ConnectionString);
                        if (trap != null)
                        {
                            // A trap with no TrapEnum falls back to Other.
                            var KeyIndex = trap.TrapEnum ?? TrapType.Other;
                            // First throws when no label has that key, and the catch below then
                            // sets the Other label.
                            var resultTrap = TrapTypeList.Where(d => d.Key == (int)KeyIndex).First().Value;
                            TrapName = resultTrap;
                        }
                        else
                        {
                            TrapName = TrapTypeList.Where(d => d.Key == (int)TrapType.Other).First().Value;
                        }

                    }
                    catch
                    {
                        // Any failure, whether a database error or a missing key, ends with the
                        // Other label.
                        TrapName = TrapTypeList.Where(d => d.Key == (int)TrapType.Other).First().Value;
                    }

                }
                // Status 1 means the request waits for the leader's first approval: only then is
                // the approve button shown. The mark-read call further down changes the leader's
                // read state, not the status.
                isWaiting = false;
                if (RequestData.Status==1)
                {
                    //画面起動時ステータスが申請中の場合は承認可
                    isWaiting = true;
                }
                //写真ファイル一覧取得初期化＆写真表示コントロール領域初期化
                await showPhotoFileList(RequestData.RequestFrom, RequestData.Diary.PhotoIdList);

                showChild = true; //地図情報取得後、画面の表示ステータスを「表示」にする。
                                  //申請ステータスを既読にする。
                List<RequestApi.MarkReadArg> markReadList = new List<RequestApi.MarkReadArg>();
                // The list holds a single entry for this request, tied to its responsible
                // organization.
                markReadList.Add(new RequestApi.MarkReadArg()
                {
                    UserId = CurrentUserId,
                    OrganizationId = RequestData.ResponsibleOrganization,
                    ReqestId = RequestData.RequestId
                });
                await new RequestApi(Config.WebApiBaseUrl, Config.ApiKey).MarkReadForLeader(markReadList);

                // Null QR codes become an empty string, so the comparison in the back-navigation
                // branch is always against a non-null value.
                QRCode = RequestData.Diary.Catch.QRCode ?? "";
                IndividualNumber = RequestData.Diary.Catch.IndividualNumber ?? "";
                CatchDisposalEnum = RequestData.Diary.Catch.CatchDisposalEnum;

                // The map is shown even if the diary lookup below returns null; in that case
                // fakingFlg stays false.
                mapDispFlg = true;
                noMapLabeltDispFlg = false;
                fakingFlg = false;
                //位置情報取得
                var dbModelD = await new DiaryModel().GetId(
                                    UserId, RequestData.Diary.DiaryId,
                                    dataUtil.ConnectionString, imgMan.PhotoDirPath);

                //日誌の情報から、選択しているactiveIDの情報を取得する。
                if (dbModelD != null)
                {

                    // No originals recorded means the position was never changed, so it is not
                    // flagged.
                    if (dbModelD.LatOriginal == null && dbModelD.LngOriginal == null)
                    {
                        fakingFlg = false;
                    }
                    else
                    {
                        // A missing original counts as 0.0. Example: Lat 35.10 with LatOriginal
                        // 35.00 sets the flag, and equal Lat and Lng on both sides clear it.
                        if ((dbModelD.Lat != (dbModelD.LatOriginal ?? 0.000)) || (dbModelD.Lng != (dbModelD.LngOriginal ?? 0.000)))
                        {
                            fakingFlg = true;
                        }
                        else
                        {
                            fakingFlg = false;
                        }
                    }
                }
            }
            else
            {
                if (parameters.GetNavigationMode() == NavigationMode.Back)
                {
                    //申請棄却で戻るボタンが押された場合に申請リストと遷移するために、
                    //連続した画面遷移を行う場合は、既定遷移経路以外の遷移先をあれば、
                    //ナビゲーションスタックから削除する。
                    if (parameters.ContainsKey("From"))
                    {
                        // When the reject page returns here with From = RequestReject, this page
                        // goes straight back again and passes the same marker on, so the user
                        // lands back on the request list.
                        if ((string)parameters["From"] == "RequestReject")
                        {
                            NavigationParameters prm = new NavigationParameters();//バック画面の戻る情報
                            prm.Add("From", "RequestReject");
                            await Nav.GoBackAsync(prm);
                        }
                    }
                    // QRScanPage hands back the code read from the sample; it is checked against
                    // the catch's code.
                    if (parameters.ContainsKey("QRCode"))
                    {
                        // Exact, case-sensitive string comparison between the scanned code and the
                        // catch's code.
                        string message = (string)parameters["QRCode"] == QRCode ? "検体のQRコードが一致しました。" : "検体のQRコードが一致しません。";
                        await Dialog.DisplayAlertAsync("QRコード確認", message, "OK");
                    }
                }
            }
            // Runs on every path, including the plain back navigation that ends an approve or
            // reject flow, and releases the lock those handlers left set.
            isNotOperation = false;
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }
        #region "カルーセル写真一覧取得処理"
        /// <summary>
        /// ファイル一覧取得処理
        /// </summary>
        /// <param name="UserId">利用者NO</param>
        private async Task showPhotoFileList(Guid UserId, IEnumerable<Guid> PhotoIdList)
        {
            try
            {
                // Built from the user id passed in but not used further in this method.
                var imgMan = new ImageManager(Config.UserFilePath(UserId));
                // A new collection is assigned on each call, so the carousel is rebuilt rather
                // than appended to.
                ImagePathList = new ObservableCollection<ImageSource>();
                var Photo = new PhotoModel();
                Photo.Timestamp = _RequestData.Diary.DataTimestamp;
                Photo.Lat = DeviceUtil.regionInit.Center.Latitude;
                Photo.Lng = DeviceUtil.regionInit.Center.Longitude;

                // Each photo is shown through a server download URL for the medium size, not from
                // local files.
                var api = new PhotoApi(Config.WebApiBaseUrl, Config.ApiKey);
                //写真情報を取得
                if (PhotoIdList.Any())
                {
                    // URLs are fetched one at a time in list order, and that order is the carousel
                    // order.
                    foreach (Guid photoId in PhotoIdList)
                    {
                        string PathUrl = await api.DownloadUrl(UserId, photoId, PhotoSize.M);
                        ImagePathList.Add(ImageSource.FromUri(new Uri(PathUrl)));
                    }
                }
                else
                {
                    // With no photo ids, one URL is still fetched and added, so the carousel
                    // always holds at least one item.
                    string PathUrl = await api.DownloadUrl(UserId, Guid.Empty, PhotoSize.M);
                    ImagePathList.Add(ImageSource.FromUri(new Uri(PathUrl)));
                }
                // 画像の中に、PhotoIDlistがあるか（なければEmpty)の場合と日誌に画像があったら、それが最優先
                if (_RequestData.Diary.PhotoIdList.Any())
                {
                    Photo.PhotoId = _RequestData.Diary.PhotoIdList.First();
                }
                else
                {
                    Photo.PhotoId = Guid.Empty;
                    Photo.Timestamp = TimeUtil.JstNow(); // 写真に番号がない場合は、現在の端末時刻を転写する
                }
                // The pin is always placed at the diary position, replacing the default centre set
                // above.
                Photo.Lat = _RequestData.Diary.Lat;
                Photo.Lng = _RequestData.Diary.Lng;
                // Runs only if every download succeeded; any exception skips it and falls back to
                // the default region below, leaving PinList unchanged.
                ShowPins(Photo);
                
            }
            catch
            {
                Region = DeviceUtil.regionInit;
            }
        }
        #endregion

        public async Task ImagePreview()
        {
            // Returns without opening a preview when the source's lower-case text contains this
            // fixed file name after position 0.
            if (this.SelectedImage.ToString().ToLower().IndexOf("00000000-0000-0000-0000-000000000000.l.jpg") > 0)
            {
                return;
            }
            if (isNotOperation) { return; }
            isNotOperation = true;

            PhotoPinchDialog.DialogArgs dialogArgs = new PhotoPinchDialog.DialogArgs()
            {
                ImageSourcePath = this.SelectedImage,
                PhotoIdFlg = false,
                Dialog = this.Dialog
            };
            // The lock is released whatever the dialog returns.
            if (await AiDialog.ShowAsync<PhotoPinchDialog>(dialogArgs))
            {
                isNotOperation = false;
            }
            else
            {
                isNotOperation = false;
            }

        }
        private void ShowPins(PhotoModel Photo)
        {
            // Holds one point, which is merged and turned into map limits by the library helpers.
            ObservableCollection<BraneNix.Lib.Core.Position> positions = new ObservableCollection<BraneNix.Lib.Core.Position>();

            ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
            pins.Add(new Pin
            {
                Label = Photo.Timestamp.ToString("yyyy.MM.dd HH:mm:ss"),
                Tag = Photo.PhotoId,
                Position = new Position(Photo.Lat, Photo.Lng),
                Icon = MarkrIconBitmap[0]
            });
            positions.Add(new BraneNix.Lib.Core.Position(Photo.Lat, Photo.Lng));
            var balance = MapUtil.CalcLimits(MapUtil.MergePoints(positions, null));
            ObservableCollection<Position> mapPosList = new ObservableCollection<Position>();
            balance.ToList().ForEach(pos =>
            {
                mapPosList.Add(new Position(pos.Lat, pos.Lng));
            });
            // Builds the visible area from the bounds of the computed limit points.
            MapSpan mapSpanInit = MapSpan.FromBounds(Bounds.FromPositions(mapPosList));
            // Spans under 1 km in radius are widened. Example: a 200 m span becomes a 3 km radius
            // around the same centre, so a single pin is not shown zoomed right in.
            if (mapSpanInit.Radius.Meters < Distance.FromKilometers(1).Meters)
            {
                mapSpanInit = MapSpan.FromCenterAndRadius(mapSpanInit.Center, Distance.FromKilometers(3));
            }
            Region = mapSpanInit;
            // Cleared and refilled in place, then PinChanged tells the view to update.
            PinList.Clear();
            pins.ToList().ForEach(item =>
            {
                PinList.Add(item);
            });
            PinChanged?.Invoke(this, new EventArgs());

        }
        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            var assembly = GetType().GetTypeInfo().Assembly;
            List<BitmapDescriptor> icons = new List<BitmapDescriptor>();

            // One descriptor per resource name, kept in the same order as MarkerAssets.
            icons.AddRange(MarkerAssets.Select(fileName =>
            BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));
            return icons;
        }
        private Stream GetResourceStream(string fileName)
        {
            // A null name is replaced by an empty string before the lookup.
            return GetType().GetTypeInfo().Assembly.GetManifestResourceStream(fileName ?? "");
        }
    }
}
