/*
 * Drives a map screen that lists one user's photos and diary records for a date range and
 * action-type filter, and shows each record that has a location as a pin. OnNavigatedTo reads the
 * DiaryMapParams, builds GalleryList, turns it into pins with ShowPins and centres the map. Once
 * IsInited is set, each assignment to SelectedActionType starts RefreshListAndPins and stores it
 * in RefreshTask, which the camera, album and navigation paths await. The camera, album,
 * diary-creation and preview commands share one re-entry guard: isNotOperation refuses overlapping
 * starts and counts as stale after 3 seconds, and showChild marks an open child dialog. PinChanged
 * is raised after the pins are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using BraneNix.Lib.Client;
using BraneNix.Lib.Core;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using Prism.Services;
using Prism.Navigation;
using Prism.Mvvm;
using Acr.UserDialogs;
using Prism.Commands;
using AiForms.Dialogs;
using AiForms.Dialogs.Abstractions;
using Xamarin.Forms.GoogleMaps;
using BraneNix.Lib.Client.Model;
using System.Windows.Input;
using BoundsD = Xamarin.Forms.GoogleMaps.Bounds;
using PositionD = Xamarin.Forms.GoogleMaps.Position;
using CorePosition = BraneNix.Lib.Core.Position;
using Location = Xamarin.Essentials.Location;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Initialize is empty, so all setup runs in OnNavigatedTo.
    /// </summary>
    public class DiaryMapViewModel : ViewModelBase, IInitialize
    {
        /// <summary>
        /// Used only as the message of the KeyNotFoundException thrown when a new navigation has no
        /// "MapParam" entry; the lookup itself uses the literal "MapParam".
        /// </summary>
        public static readonly String ParamKey = "DiaryMapParms";

        #region vars
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;
        /// <summary>
        /// Stays false until the end of OnNavigatedTo, so filter assignments made during
        /// initialisation only store the value and start no refresh.
        /// </summary>
        private bool IsInited = false;
        /// <summary>
        /// Starts as a completed task, so awaiting it before any refresh has begun returns at once;
        /// it then holds the most recent refresh started by the SelectedActionType setter.
        /// </summary>
        private Task RefreshTask = Task.CompletedTask;

        /// <summary>
        /// Re-entry flag for the guarded operations. It is cleared by each operation on exit, by
        /// OnNavigatedTo, or by the next attempt once isOperatTime is more than 3 seconds old.
        /// </summary>
        private bool isNotOperation = false;
        /// <summary>
        /// True while the camera capture, album picker or photo preview dialog is open; the album
        /// and photo-preview paths return early while it is set.
        /// </summary>
        private volatile bool showChild = false;
        /// <summary>
        /// Time of the last attempt to start a guarded operation, updated even when the attempt is
        /// refused. Example: flag set at t=0, tap at t=2 moves the time to 2, tap at t=4 tests 2
        /// &lt; 1, which is false, so it is still refused.
        /// </summary>
        DateTime isOperatTime = DateTime.Now;

        //アクションタイプの変数
        private List<KeyValuePair<int, string>> _ActionTypeList;
        /// <summary>
        /// Holds default(KeyValuePair), key 0 with a null label, until first assigned.
        /// </summary>
        private KeyValuePair<int, string> _SelectedActionType;

        //マップ情報
        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }
        /// <summary>
        /// Manifest resource names whose order fixes the MarkrIconBitmap indexes.
        /// </summary>
        private List<string> MarkerAssets = new List<string>
        {
            "BraneNix.MobileApp.Asset.marker-disable.png",
            "BraneNix.MobileApp.Asset.marker-active.png",
            "BraneNix.MobileApp.Asset.marker-default.png",
        };
        public MapType _MapType;
        /// <summary>
        /// MapTypeIcon true goes with MapType.Street; GoMapSelectCommand flips both together.
        /// </summary>
        public bool _MapTypeIcon = true;
        /// <summary>
        /// Visible map area. ShowPins and OnNavigatedTo replace it whole.
        /// </summary>
        private MapSpan _region;

        private DiaryMapParams _Param;

        /// <summary>
        /// Created lazily by the getter; ShowList and OnNavigatedTo assign a new collection instead
        /// of clearing it.
        /// </summary>
        private ObservableCollection<MapListViweModel> _GalleryList;

        private bool _isReadCameraData = false;

        //操作系
        private DelegateCommand _List;
        private DelegateCommand _Camera;
        private DelegateCommand _Album;
        private DelegateCommand _MyLocationButtonClicked;
        private DelegateCommand _DiaryCreate;
        private DelegateCommand<MapListViweModel> _PinTap;
        private DelegateCommand<MapListViweModel> _GalleryTap;
        private DelegateCommand _GoMapSelectCommand;
        private bool _isLoaded = true;

        #endregion

        /// <summary>
        /// PinList is created once here and later cleared and refilled in place, so anything bound
        /// to it keeps the same instance.
        /// </summary>
        public DiaryMapViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog, IDialog aiDialog)
            : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;
            PinList = new ObservableCollection<Pin>();
            // Loads the three marker bitmaps from embedded resources on every construction.
            MarkrIconBitmap = LoadBitmapDescriptors();
        }

        #region prop
        public FontSizeModel FontSize
        {
            get
            {
                // A new FontSizeModel is built on each read.
                return new FontSizeModel(DeviceUtil.GetPlatform());
            }
        }
        /// <summary>
        /// Built once. It is the labels from Constant.ActionTypeLabel minus the last pair, plus a
        /// key-99 entry that Search treats as "records with no action type". ActionTypeList.First()
        /// is the value the camera and album paths reset the filter to.
        /// </summary>
        public List<KeyValuePair<int, string>> ActionTypeList
        {
            get
            {
                if (_ActionTypeList == null)
                {
                    var list = Constant.ActionTypeLabel.ToList();
                    // Last() throws InvalidOperationException if Constant.ActionTypeLabel is
                    // empty; Remove drops the first pair equal to the last one.
                    list.Remove(list.Last());
                    list.Add(new KeyValuePair<int, string>(99, "未登録"));
                    _ActionTypeList = list;
                }
                return _ActionTypeList;
            }
        }
        public KeyValuePair<int, string> SelectedActionType
        {
            get => _SelectedActionType;
            set
            {
                SetProperty(ref _SelectedActionType, value);
                if (Param != null)
                {
                    // Enum.ToObject accepts any int, so key 99 is stored as ActionType value 99
                    // even though Search only compares it as a number.
                    Param.SelectedActionType = (ActionType)Enum.ToObject(typeof(ActionType), value.Key);
                }

                // Changes made before OnNavigatedTo finishes only store the value. After that,
                // each change reloads the list and pins without blocking the caller. An error is
                // shown to the user, and PinChanged still fires.
                if (IsInited)
                {
                    // The new refresh is not awaited here. Callers that need current data assign
                    // the filter and then await RefreshTask, as getPhoto, DiaryAlbumExec and
                    // OnNavigatedTo do.
                    RefreshTask = RefreshListAndPins();
                }
            }
        }
        public bool MapTypeIcon
        {
            get { return _MapTypeIcon; }
            set { SetProperty(ref _MapTypeIcon, value); }
        }
        public MapType MapType
        {
            get { return _MapType; }
            set
            {
                SetProperty(ref _MapType, value);
            }
        }
        public MapSpan Region
        {
            get => _region;
            set
            {
                SetProperty(ref _region, value);
            }
        }
        public DiaryMapParams Param
        {
            get => _Param;
            set => SetProperty(ref _Param, value);
        }
        public ObservableCollection<MapListViweModel> GalleryList
        {
            get => _GalleryList ?? (_GalleryList = new ObservableCollection<MapListViweModel>());
            set => SetProperty(ref _GalleryList, value);
        }
        /// <summary>
        /// Bound pin collection; ShowPins fills it only when no pin is tapped and clears it when no
        /// record has a location.
        /// </summary>
        public ObservableCollection<Pin> PinList { get; set; }
        /// <summary>
        /// True while the photo-taking loop in getPhoto runs.
        /// </summary>
        public bool isReadCameraData
        {
            get => _isReadCameraData;
            set => SetProperty(ref _isReadCameraData, value);
        }

        //操作系
        public DelegateCommand List =>
        _List ?? (_List = new DelegateCommand(() =>
        {
            // Goes back without awaiting the navigation.
            Nav.GoBackAsync();
        }));
        /// <summary>
        /// Set false while the camera or album flow runs and back to true when it ends.
        /// </summary>
        public bool isLoaded
        {
            get { return _isLoaded; }
            set
            {
                SetProperty(ref _isLoaded, value);
            }
        }
        public DelegateCommand Camera =>
        _Camera ?? (_Camera = new DelegateCommand(async () =>
        {
            await DiaryCameraExec();
        }));
        /// <summary>
        /// Guarded camera flow. After the stale-flag check, a device-usage result of "CA" sends the
        /// user to the login page. Otherwise getPhoto runs with isLoaded false, and the flags are
        /// reset when it returns.
        /// </summary>
        public async Task DiaryCameraExec()
        {
            // Clears a flag left set by an attempt started more than 3 seconds ago, so a flow that
            // never reset it does not block the screen for good.
            if (isOperatTime < DateTime.Now.AddSeconds(-3)
               && isNotOperation)
            {
                isNotOperation = false;
            }
            isOperatTime = DateTime.Now;

            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;

            //ログインチェック
            if (DeviceUtil.DeviceUsageCheck() == "CA")
            {
                isNotOperation = false;
                var navigationParameters = new NavigationParameters();
                {
                    navigationParameters.Add("DeviceUsageCheck", "NG");
                }
                // The path starts with "/", so Prism replaces the navigation stack with the login
                // page instead of pushing onto it.
                await Nav.NavigateAsync("/NavigationPage/Login", navigationParameters);
                return;
            }

            isLoaded = false;
            // getPhoto turns its own exceptions into an alert, so the flag resets below run after
            // it returns.
            await getPhoto();

            showChild = false;
            isNotOperation = false;
            isLoaded = true;
        }
        /// <summary>
        /// Checks capture permission with TakePhotosCheck, then takes photos one after another
        /// until TakePhoto returns null or throws. Each photo with a real timestamp is saved as a
        /// PhotoModel. Afterwards the filter is reset under a loading overlay, the refresh is
        /// awaited and the pins are rebuilt once more.
        /// </summary>
        private async Task getPhoto()
        {
            try
            {
                showChild = true;
                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                Guid UserId = dataUtil.CurrentLoggedInInfo.UserId;
                // Starts at (0,0) and is overwritten with each captured photo's position, so each
                // TakePhoto call after the first gets the previous photo's location.
                Location pos = new Location(0, 0);

                if (await PhotoUtil.TakePhotosCheck(UserId, Dialog, AcrDialog))
                {
                    isReadCameraData = true;
                    bool BrakeFLG = false;
                    // Ends on a null result (break) or on any exception, which is swallowed here
                    // and only stops capturing.
                    do
                    {
                        BrakeFLG = false;
                        try
                        {
                            //写真を撮る
                            Guid PhotoId = Guid.NewGuid();
                            PhotoInfo PhotoInfo = await PhotoUtil.TakePhoto(UserId, PhotoId, pos, Dialog, AcrDialog);
                            if (PhotoInfo == null)
                            {
                                break;
                            }
                            pos.Latitude = PhotoInfo.Position.Lat;
                            pos.Longitude = PhotoInfo.Position.Lng;
                            // A timestamp of zero ticks marks a capture with nothing to store, so
                            // no PhotoModel is added.
                            if (PhotoInfo.Timestamp != new DateTime(0))
                            {
                                new PhotoModel(UserId, PhotoInfo.PhotoId)
                                {
                                    Lat = PhotoInfo.Position.Lat,
                                    Lng = PhotoInfo.Position.Lng,
                                    Timestamp = PhotoInfo.Timestamp,
                                }.Add(dataUtil);
                                // Each saved photo resets the filter. When IsInited is true this
                                // also starts a background refresh.
                                SelectedActionType = ActionTypeList.First();
                            }
                        }
                        catch
                        {
                            BrakeFLG = true;
                        }
                    } while (!BrakeFLG);
                    isReadCameraData = false;
                }

                //検索
                using (AcrDialog.Loading(title: "データ取得中...", onCancel: null, cancelText: null, maskType: MaskType.Gradient))
                {
                    // Starts RefreshListAndPins; awaiting RefreshTask makes GalleryList current
                    // before ShowPins reads it.
                    SelectedActionType = ActionTypeList.First();
                    await RefreshTask;

                    //ピン表示
                    await ShowPins();
                    PinChanged?.Invoke(this, new EventArgs());
                }
            }
            catch
            {
                // Any failure outside the capture loop, including in the refresh, ends here with
                // an alert.
                await Dialog.DisplayAlertAsync("エラー", "カメラ起動時に、エラーが発生しました。", "OK");
            }
            isReadCameraData = false;
        }
        public DelegateCommand Album =>
        _Album ?? (_Album = new DelegateCommand(async () =>
        {
            await DiaryAlbumExec();
        }));
        /// <summary>
        /// Guarded album flow. Like the camera flow, but it refuses to start while another child
        /// dialog is open, lets the user pick photos with TakePhotosPick, and then refreshes under
        /// a loading overlay.
        /// </summary>
        public async Task DiaryAlbumExec()
        {
            if (isOperatTime < DateTime.Now.AddSeconds(-3)
               && isNotOperation)
            {
                isNotOperation = false;
            }
            isOperatTime = DateTime.Now;

            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;

            // A child dialog from another flow is still open, so the flag just taken is released
            // before returning.
            if (showChild)
            {
                isNotOperation = false;
                return;
            }

            isLoaded = false;
            try
            {
                showChild = true;
                Guid UserId = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;
                //アルバムを開く
                await PhotoUtil.TakePhotosPick(UserId, Dialog, AcrDialog);
                //検索
                using (AcrDialog.Loading(title: "データ取得中...", onCancel: null, cancelText: null, maskType: MaskType.Gradient))
                {
                    SelectedActionType = ActionTypeList.First();
                    // The refresh both rebuilds the list and pins and raises PinChanged, so
                    // nothing more is needed here.
                    await RefreshTask;
                }
            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "カメラ起動時に、エラーが発生しました。", "OK");
            }
            // Runs after success and after the error alert alike.
            showChild = false;
            isNotOperation = false;
            isLoaded = true;
        }

        /// <summary>
        /// Runs the same diary-creation flow as DiaryCreate.
        /// </summary>
        public DelegateCommand MyLocationButtonClicked =>
        _MyLocationButtonClicked ?? (_MyLocationButtonClicked = new DelegateCommand(async () =>
        {
            await DiaryCreateExec();
        }));
        public DelegateCommand DiaryCreate =>
        _DiaryCreate ?? (_DiaryCreate = new DelegateCommand(async () =>
        {
            await DiaryCreateExec();
        }));
        /// <summary>
        /// 日誌作成への遷移
        /// </summary>
        /// <returns></returns>
        private async Task DiaryCreateExec()
        {
            if (isOperatTime < DateTime.Now.AddSeconds(-3)
               && isNotOperation)
            {
                isNotOperation = false;
            }
            isOperatTime = DateTime.Now;

            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;

            Guid UserId = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;
            var Parameters = new NavigationParameters();
            Guid PhotoId = Guid.Empty;
            {
                var p = SearchPhoto(PhotoId);
            }
            var model = DiaryModel.Create(UserId);
            model.ActionTypeEnum = ActionType.None;
            model.Catch = new DiaryCatchModel();
            Parameters.Add("DiaryModel", model);
            Parameters.Add("MapParam", Param);
            Parameters.Add("FromView", "DiaryMap");
            Parameters.Add("GoBackTo", "DiaryPreview");


            // The dialog writes the chosen action type into ConfirmationArgs.Result.
            var ConfirmationArgs = new Control.ActionTypeSelectDialog.DialogArgs()
            {
                Dialog = Dialog
            };
            // A false result (cancelled) ends the flow without navigating.
            if (await AiDialog.ShowAsync<Control.ActionTypeSelectDialog>(ConfirmationArgs))
            {
                Parameters.Add("SelectedActionType", ConfirmationArgs.Result);

                await Nav.NavigateAsync(
                    "NavigationPage/DiaryCreate",
                    Parameters,
                    true,
                    false);
            }

        }

        /// <summary>
        /// Finds the tapped record's pin by its Tag and toggles it between icon 1 and icon 0,
        /// setting every other pin to icon 0. On a second tap the selection is cleared and
        /// ShowPins(null) fits the map to all pins again. Otherwise ShowPins(model) centres a 3 km
        /// area on that record and leaves the pins as they are, so the icon change stays visible.
        /// </summary>
        public DelegateCommand<MapListViweModel> PinTap =>
        _PinTap ?? (_PinTap = new DelegateCommand<MapListViweModel>(async (model) =>
        {
            //ピンの特定IDを取得
            Guid tag = model.Gallery.Type == GalleryModel.RecordType.Photo ? model.Gallery.PhotoIdList.First() : model.Gallery.DiaryId.Value;

            bool resetFlg = false;
            //ピンの色を変更
            PinList.ToList().ForEach(item =>
            {
                if (item.Type != PinType.Generic)
                {
                    item.Type = PinType.Generic;
                }
                // Tag is an object holding a Guid, so both sides are compared as strings.
                if (item.Tag.ToString() == tag.ToString())
                {
                    // Reference comparison with the static icon list; it matches only because pins
                    // were given these same instances.
                    if (item.Icon == MarkrIconBitmap[1])
                    {
                        item.Icon = MarkrIconBitmap[0];
                        resetFlg = true;
                    }
                    else
                    {
                        item.Icon = MarkrIconBitmap[1];
                    }
                }
                else
                {
                    item.Icon = MarkrIconBitmap[0];
                }
            });

            // GalleryList may have been replaced since the last tap, so the earlier cell is looked
            // up by its GalleryModel reference before its highlight is cleared.
            if (GalleryTapedCell != null)
            {
                if (GalleryList.FirstOrDefault(d => d.Gallery == GalleryTapedCell.Gallery) != null)
                {
                    GalleryList.FirstOrDefault(d => d.Gallery == GalleryTapedCell.Gallery).MapPinStatus = false;
                }
            }

            if (resetFlg)
            {
                model.MapPinStatus = false;
                await ShowPins(null);
            }
            else
            {
                model.MapPinStatus = true;
                await ShowPins(model);
            }

            // Remembered so the next tap can clear this row's highlight.
            GalleryTapedCell = model;
            PinChanged?.Invoke(this, new EventArgs());
        }));


        private MapListViweModel GalleryTapedCell { get; set; }
        public DelegateCommand<MapListViweModel> GalleryTap =>
        _GalleryTap ?? (_GalleryTap = new DelegateCommand<MapListViweModel>(async (model) =>
        {
            await DiaryPreview(model);
        }));
        public DelegateCommand GoMapSelectCommand =>
        _GoMapSelectCommand ?? (_GoMapSelectCommand = new DelegateCommand(() =>
        {
            // Switches between Street and Hybrid and keeps the icon flag in step.
            if (MapTypeIcon)
            {
                MapTypeIcon = false;
                MapType = MapType.Hybrid;
            }
            else
            {
                MapTypeIcon = true;
                MapType = MapType.Street;
            }
        }));
        /// <summary>
        /// プレビューへの遷移
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private async Task DiaryPreview(MapListViweModel item)
        {
            if (isOperatTime < DateTime.Now.AddSeconds(-3)
                    && isNotOperation)
            {
                isNotOperation = false;
            }
            isOperatTime = DateTime.Now;

            if (isNotOperation) { return; }
            isNotOperation = true;

            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            Guid UserId = dataUtil.CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(UserId));



            ComplexPhotoId ImageFilePath;
            // With no small-size file name or no photo ids, the preview path is built with new
            // Guid() in place of the first photo id.
            if (item.Gallery.Files.FirstOrDefault(d => d.PhotoSize == PhotoSize.S)?.FileName == null || item.Gallery?.PhotoIdList == null || !item.Gallery.PhotoIdList.Any())
            {
                ImageFilePath = new ComplexPhotoId(UserId, new Guid(), PhotoSize.S);
            }
            else
            {
                ImageFilePath = new ComplexPhotoId(UserId, item.Gallery.PhotoIdList.First(), PhotoSize.S);
            }
            // 写真
            if (item.Gallery.ActionType == null)
            {
                // Another child dialog is open; the flag is released and nothing is shown.
                if (showChild)
                {
                    isNotOperation = false;
                    return;
                }
                // A photo record with no ids has nothing to preview, so the flow stops here.
                if (item.Gallery?.PhotoIdList == null || !item.Gallery.PhotoIdList.Any())
                {
                    isNotOperation = false;
                    return;
                }
                showChild = true;
                // Ph is read by the first photo id. Coordinates of exactly (0,0) mean no location,
                // which hides the map in the dialog, matching how ShowPins skips such photos.
                var Ph = new PhotoModel().Get(UserId, item.Gallery.PhotoIdList.First(), dataUtil.ConnectionString);
                var args = new Control.PhotoPreviewDialog.DialogArgs()
                {
                    Gallery = item.Gallery,
                    ImageFilePath = ImageFilePath,
                    Lat = Ph.Lat,
                    Lng = Ph.Lng,
                    mapDispFlg = Ph.Lat == 0 && Ph.Lng == 0 ? false : true,
                    fakingFlg = false,
                    Dialog = Dialog,
                };

                if (await AiDialog.ShowAsync<Control.PhotoPreviewDialog>(args))
                {
                    switch (args.Result)
                    {
                        case Control.PhotoPreviewDialog.DialogArgs.DialogActionResult.DiaryCreate:
                            // Copies the ids so the new diary does not share the gallery's list.
                            var PhotoIdList = item.Gallery.PhotoIdList.ToList();

                            var model = DiaryModel.Create(UserId);
                            model.ActionTypeEnum = ActionType.None;
                            model.Catch = new DiaryCatchModel();
                            model.PhotoIdList = PhotoIdList;

                            var Parameters = new NavigationParameters();
                            Parameters.Add("DiaryModel", model);
                            Parameters.Add("FromView", "DiaryMap");
                            Parameters.Add("GoBackTo", "DiaryPreview");

                            var ConfirmationArgs = new Control.ActionTypeSelectDialog.DialogArgs()
                            {
                                Dialog = Dialog,
                            };
                            // The action type is chosen after the photo dialog closes; cancelling
                            // leaves the user on the map.
                            if (await AiDialog.ShowAsync<Control.ActionTypeSelectDialog>(ConfirmationArgs))
                            {
                                Parameters.Add("SelectedActionType", ConfirmationArgs.Result);

                                await Nav.NavigateAsync(
                                    "NavigationPage/DiaryCreate",
                                    Parameters,
                                    true,
                                    false);
                            }
                            break;

                        case Control.PhotoPreviewDialog.DialogArgs.DialogActionResult.PhotoDelete:
                            // Deletes the photo, then rebuilds the list and pins directly instead
                            // of going through the SelectedActionType setter.
                            Ph.Delete(dataUtil.ConnectionString);
                            await ShowList();

                            await ShowPins();
                            PinChanged?.Invoke(this, new EventArgs());
                            break;
                    }
                }
                // Cleared after either dialog result, and also when the dialog returns false.
                showChild = false;
            }
            else
            {
                // Falls back to Guid.Empty when the record has no DiaryId.
                Guid DiaryId = item.Gallery.DiaryId ?? Guid.Empty;

                var diary = await new DiaryModel().GetId(UserId: UserId, DiaryId: DiaryId, ConnectionString: dataUtil.ConnectionString, PhotoDir: imgMan.PhotoDirPath);

                var Parameters = new NavigationParameters();
                Parameters.Add("DiaryModel", diary);
                Parameters.Add("IsApplied", item.Gallery.IsApplied);
                Parameters.Add("Serial", item.Gallery.Serial);

                // Relative path, so DiaryPreview is pushed on top of this page.
                await Nav.NavigateAsync("DiaryPreview", Parameters);
            }
            // The early returns above release the flag on their own; this releases it for both
            // completed branches.
            isNotOperation = false;
        }

        #endregion

        /// <summary>
        /// On a new navigation it requires a "MapParam" entry. On a return from DiaryCreate with
        /// GoBackTo "DiaryPreview" and a DiaryId, it pushes DiaryPreview for the new diary. It then
        /// loads the list and pins, applies the stored filter, clamps the start date, rebuilds the
        /// list, centres the map on the GPS position, and finally enables filter-driven refreshes.
        /// As an async void method, its exceptions are not returned to the caller.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            var Mode = parameters.GetNavigationMode();

            // Mapパラメータの受信
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            Guid UserId = dataUtil.CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(UserId));

            // Only a new navigation reads Param; on back navigation the Param set earlier is
            // reused.
            if (Mode == NavigationMode.New)
            {
                if (parameters == null) { throw new ArgumentNullException(nameof(parameters)); }
                if (parameters.ContainsKey("MapParam"))
                {
                    Param = (DiaryMapParams)
                        parameters["MapParam"];
                }
                else if (parameters.GetNavigationMode() == NavigationMode.New)
                {
                    throw new KeyNotFoundException(ParamKey);
                }
            }
            else
            {
                // FromView and GoBackTo are compared case-insensitively through ToLower.
                if (parameters.ContainsKey("FromView") && ((string)parameters["FromView"]).ToLower() == "diarycreate")
                {
                    if (parameters.ContainsKey("GoBackTo"))
                    {
                        string GoBackTo = (string)parameters["GoBackTo"];

                        if (GoBackTo.ToLower() == "diarypreview")
                        {
                            if (parameters.ContainsKey("DiaryId"))
                            {
                                var id = (Guid)parameters["DiaryId"];
                                var diary = await new DiaryModel().GetId(
                                    UserId: UserId,
                                    DiaryId: id,
                                    ConnectionString: dataUtil.ConnectionString, PhotoDir: imgMan.PhotoDirPath);

                                var Parameters = new NavigationParameters();
                                Parameters.Add("DiaryModel", diary);
                                // A diary just created is shown as not applied and with an empty
                                // serial.
                                Parameters.Add("IsApplied", false);
                                Parameters.Add("Serial", "");

                                await Nav.NavigateAsync(
                                    GoBackTo,
                                    Parameters);
                            }
                        }
                    }
                }
            }

            base.OnNavigatedTo(parameters);

            //リスト表示
            await ShowList();

            //ピン表示
            await ShowPins();
            PinChanged?.Invoke(this, new EventArgs());

            // On first entry IsInited is false, so this only stores the filter and RefreshTask is
            // still complete. On back navigation IsInited is already true, so this starts a
            // refresh. First() throws if Param holds a key that is not in ActionTypeList.
            if (Param.SelectedActionType != null)
            {
                SelectedActionType = ActionTypeList.First(d => d.Key == ((int)Param.SelectedActionType));
            }
            else
            {
                SelectedActionType = ActionTypeList.First(d => d.Key == 0);
            }
            await RefreshTask;

            // Moves the start to at most one year before today's date in JST; a start two years
            // back becomes exactly one year back. Only the search below and later ones see the
            // clamped start.
            if (Param.TimeSpanStart < TimeUtil.JstNow().Date.AddYears(-1))
                Param.TimeSpanStart = TimeUtil.JstNow().Date.AddYears(-1);

            GalleryList = new ObservableCollection<MapListViweModel>();
            (await Search(Param.SelectedActionType, Param.TimeSpanStart, Param.TimeSpanEnd)).ToList().ForEach(item =>
            {
                GalleryList.Add(new MapListViweModel(item, false));
            });

            bool GPSFlg = false;
            // Fixed fallback centre, used when GPS gives no position and there are no pins.
            Location LatestLocation = new Location(35.360626, 138.727363);

            //GPS起動チェック
            if (await DeviceUtil.GpsDeviceStatus())
            {
                try
                {
                    // Errors while reading the location are ignored and treated like an
                    // unavailable GPS.
                    var Lo = await DeviceUtil.GetLatestLocation();
                    if (Lo != null)
                    {
                        LatestLocation = Lo;
                        GPSFlg = true;
                    }
                }
                catch { }
            }

            if (!GPSFlg)
            {
                //富士山で表示
                await Dialog.DisplayAlertAsync("アラート", "GPSにアクセスできません\r\n設定を見直してください。", "OK");
                // Without GPS, the first pin's position is used when one exists; the coordinates
                // are copied into LatestLocation.
                if (PinList.Any())
                {
                    var d = PinList.First();
                    LatestLocation.Latitude = d.Position.Latitude;
                    LatestLocation.Longitude = d.Position.Longitude;
                }
            }
            try
            {
                //Map の表示範囲を指定する
                MapSpan mapSpan = new MapSpan(new PositionD(LatestLocation.Latitude, LatestLocation.Longitude), 0.01, 0.01);
                mapSpan = MapSpan.FromCenterAndRadius(mapSpan.Center, Distance.FromKilometers(3));
                Region = mapSpan;
            }
            catch
            {
            }

            // From here on, each filter assignment refreshes the list and pins.
            IsInited = true;
            isNotOperation = false;
        }

        public async void Initialize(INavigationParameters parameters)
        {
        }
        /// <summary>
        /// Raised after pins are rebuilt by the refresh, the camera flow, a pin tap, a photo delete
        /// and OnNavigatedTo.
        /// </summary>
        public event EventHandler PinChanged;
        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="ActionType"></param>
        /// <param name="Start"></param>
        /// <param name="End"></param>
        /// <returns></returns>
        private async Task<ObservableCollection<GalleryModel>> Search(ActionType? ActionType, DateTime Start, DateTime End)
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            Guid UserId = dataUtil.CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(UserId));
            List<GalleryModel> list = new List<GalleryModel>();

            // A null filter becomes 0 here and so selects all records.
            int intActionType = (int)ActionType.GetValueOrDefault();
            if (intActionType == 0 || intActionType == 99)
            {
                list = (await new GalleryModel().SearchRecord(
                    UserId: UserId,
                    Type: GalleryModel.SearchRecordType.AllRecords,
                    Start: Start,
                    End: End,
                    ConnectionString: dataUtil.ConnectionString, PhotoDir: imgMan.PhotoDirPath)).ToList();
                if (intActionType == 99)
                {
                    list = list.Where(d => d.ActionType == null).ToList();
                }
            }
            else
            {
                list = (await new GalleryModel().SearchRecord(
                    UserId: UserId,
                    Type: GalleryModel.SearchRecordType.AllDiary,
                    Start: Start,
                    End: End,
                    ConnectionString: dataUtil.ConnectionString, PhotoDir: imgMan.PhotoDirPath)).ToList();

                list = list.Where(d => d.ActionType == ActionType).ToList();
            }

            // Sorting by Timestamp.Date groups by calendar day, so two records on the same day are
            // ordered by PhotoTimestamp, not by time of day.
            List<GalleryModel> ret = list.OrderByDescending(d => d.Timestamp.Date)
                    .ThenByDescending(d => d.PhotoTimestamp)
                    .ToList();

            ObservableCollection<GalleryModel> retObs = new ObservableCollection<GalleryModel>();
            ret.ForEach(item =>
            {
                retObs.Add(item);
            });

            return retObs;
        }
        /// <summary>
        /// A failure in either step becomes an alert rather than a faulted RefreshTask, and
        /// PinChanged is raised either way, so awaiting callers continue.
        /// </summary>
        private async Task RefreshListAndPins()
        {
            try
            {
                //検索
                await ShowList();
                //ピン表示
                await ShowPins();
            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "データ取得時に、エラーが発生しました。", "OK");
            }
            PinChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Rebuilds GalleryList for the current filter and Param's date range. Key 0 passes null to
        /// Search (all records); positive keys, including 99, are converted to ActionType.
        /// </summary>
        private async Task ShowList()
        {
            ActionType? SelActionType = null;
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            Guid UserId = dataUtil.CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(UserId));

            if (SelectedActionType.Key > 0)
            {
                SelActionType = (ActionType)Enum.ToObject(typeof(ActionType), SelectedActionType.Key);
            }


            GalleryList = new ObservableCollection<MapListViweModel>();
            (await Search(SelActionType, Param.TimeSpanStart, Param.TimeSpanEnd)).ToList().ForEach(item =>
            {
                GalleryList.Add(new MapListViweModel(item, false));
            });


        }

        /// <summary>
        /// Collects the first photo id of each photo record and the DiaryId of each other record,
        /// then loads their stored positions and drops any at exactly (0,0). Trap-work diaries take
        /// their position from TrapWorkDiaryModel instead of the diary row. With at least one
        /// position, the map is fitted to all of them, or centred on TapPin when one is given. With
        /// none, it falls back to the GPS position and clears the pins.
        /// </summary>
        private async Task ShowPins(MapListViweModel TapPin = null)
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            Guid userId = dataUtil.CurrentLoggedInInfo.UserId;

            var imgMan = new ImageManager(Config.UserFilePath(userId));

            List<Guid> photoIdList = new List<Guid>();
            List<Guid> diaryIdList = new List<Guid>();

            GalleryList.ToList().ForEach(item =>
            {
                if (item.Gallery.Type == GalleryModel.RecordType.Photo)
                {
                    //取れないのは、撮影がないんだから、表示できないでいいでしょ。
                    if (item.Gallery.PhotoIdList.Any())
                    {
                        photoIdList.Add(item.Gallery.PhotoIdList.First());
                    }
                }
                else
                {
                    // Throws if a non-photo record has a null DiaryId.
                    diaryIdList.Add(item.Gallery.DiaryId.Value);
                }
            });

            var posList = new ObservableCollection<CorePosition>();
            var pinList = new ObservableCollection<Pin>();

            if (photoIdList.Any())
            {
                new PhotoModel().Get(userId, photoIdList, dataUtil.ConnectionString).ToList().ForEach(item =>
                {
                    // A point counts as located when either coordinate is nonzero, so a point on
                    // the equator or the prime meridian is kept.
                    if (item.Lat != 0 || item.Lng != 0)
                    {
                        pinList.Add(new Pin
                        {
                            Label = item.Timestamp.ToString("yyyy.MM.dd"),
                            Tag = item.PhotoId,
                            Position = new PositionD(item.Lat, item.Lng),
                            Icon = MarkrIconBitmap[0],
                        });
                        posList.Add(new CorePosition(item.Lat, item.Lng));
                    }
                });
            }
            if (diaryIdList.Any())
            {
                new DiaryModel().Load(userId, diaryIdList, dataUtil.ConnectionString).ToList().ForEach(item =>
                {
                    if (item.ActionTypeEnum == ActionType.TrapWork)
                    {
                        var work = new TrapWorkDiaryModel().GetByDiaryID(item.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath);
                        if (work.Lat != 0 || work.Lng != 0)
                        {
                            pinList.Add(new Pin
                            {
                                Label = work.EntryDate.ToString("yyyy.MM.dd"),
                                Tag = work.DiaryId,
                                Position = new PositionD(work.Lat, work.Lng),
                                Icon = MarkrIconBitmap[0],
                            });
                            posList.Add(new CorePosition(work.Lat, work.Lng));
                        }
                    }
                    else
                    {
                        if (item.Lat != 0 || item.Lng != 0)
                        {
                            pinList.Add(new Pin
                            {
                                Label = item.EntryDate.ToString("yyyy.MM.dd"),
                                Tag = item.DiaryId,
                                Position = new PositionD(item.Lat, item.Lng),
                                Icon = MarkrIconBitmap[0],
                            });
                            posList.Add(new CorePosition(item.Lat, item.Lng));
                        }
                    }

                });
            }
            if (posList.Any())
            {
                // The positions returned by MapUtil define the bounds; the span is taken from the
                // bounding box of those positions, not of the raw points.
                var retAreaInfo = MapUtil.CalcLimits(MapUtil.MergePoints(posList, null));
                ObservableCollection<PositionD> mapPosList = new ObservableCollection<PositionD>();
                retAreaInfo.ToList().ForEach(pos =>
                {
                    mapPosList.Add(new PositionD(pos.Lat, pos.Lng));
                });
                MapSpan mapArea = MapSpan.FromBounds(BoundsD.FromPositions(mapPosList));

                // Finds the first step lati (1.0, 1.1, … up to about 18.1) at which 360/2^lati
                // drops below the bounds' height, then uses the span one whole step larger.
                // Example: a height of 0.05° breaks at about lati 12.9, giving 360/2^11.9 ≈
                // 0.094°. A height of 200° gives 360°, and a tiny height ends the loop near lati
                // 18.1, giving about 0.0026°.
                double lati = 0.9;
                while (lati <= 18)
                {
                    lati += 0.1;
                    if (360 / Math.Pow(2, lati) < mapArea.LatitudeDegrees)
                    {
                        break;
                    }
                }
                var latitudeDegrees = (double)(360 / Math.Pow(2, lati - 1));
                lati = 0.9;
                while (lati <= 18)
                {
                    lati += 0.1;
                    if (360 / Math.Pow(2, lati) < mapArea.LongitudeDegrees)
                    {
                        break;
                    }
                }
                // Same search for the width; each axis is rounded up on its own.
                var lonitudeDegrees = (double)(360 / Math.Pow(2, lati - 1));

                // With no tapped record, the map is fitted to all pins and PinList is refilled.
                // With a tapped record, only the region moves, which keeps the icons PinTap just
                // set.
                if (TapPin == null)
                {
                    Region = new MapSpan(mapArea.Center, latitudeDegrees, lonitudeDegrees);

                    // Map の Pin に値セット
                    PinList.Clear();
                    pinList.ToList().ForEach((item) =>
                    {
                        PinList.Add(item);
                    });
                }
                else
                {
                    // Stays at its default-constructed value when the tapped record has no stored
                    // location.
                    var Pinp = new CorePosition();
                    if (TapPin.Gallery.DiaryId != null)
                    {
                        var Diary = new DiaryModel().LoadByDiaryId(userId, TapPin.Gallery.DiaryId.Value, dataUtil.ConnectionString);
                        // 罠作業
                        if (Diary.ActionTypeEnum == ActionType.TrapWork)
                        {
                            var work = new TrapWorkDiaryModel().GetByDiaryID(Diary.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath);
                            if (work.Lat != 0 || work.Lng != 0)
                            {
                                Pinp = new CorePosition(work.Lat, work.Lng);
                            }
                        }
                        // それ以外の日誌
                        else
                        {
                            if (Diary.Lat != 0 || Diary.Lng != 0)
                            {
                                Pinp = new CorePosition(Diary.Lat, Diary.Lng);
                            }
                        }
                    }
                    else if (TapPin.Gallery.DiaryId == null)
                    {
                        // 写真
                        if (TapPin.Gallery.PhotoId != null)
                        {
                            // Uses the gallery's PhotoId here, while the pin itself was tagged
                            // with the first id in PhotoIdList.
                            var Photo = new PhotoModel().SearchPhotoId(userId, (Guid)TapPin.Gallery.PhotoId, dataUtil.ConnectionString);
                            if (Photo.Any())
                            {
                                var P = Photo.First();
                                if (P.Lat != 0 || P.Lng != 0)
                                {
                                    Pinp = new CorePosition(P.Lat, P.Lng);
                                }
                            }
                        }
                    }

                    // As in OnNavigatedTo, only the centre is kept, and the span becomes a 3 km
                    // radius around it.
                    MapSpan mapSpan = new MapSpan(new PositionD(Pinp.Lat, Pinp.Lng), 0.01, 0.01);
                    mapSpan = MapSpan.FromCenterAndRadius(mapSpan.Center, Distance.FromKilometers(3));
                    Region = mapSpan;

                }
            }
            else
            {
                bool GPSFlg = false;
                Location LatestLocation = new Location(35.360626, 138.727363);

                //GPS起動チェック
                if (await DeviceUtil.GpsDeviceStatus())
                {
                    //GPS位置情報
                    try
                    {
                        var Lo = await DeviceUtil.GetLatestLocation();
                        if (Lo != null)
                        {
                            LatestLocation = Lo;
                            GPSFlg = true;
                        }
                    }
                    catch { }
                }

                if (!GPSFlg)
                {
                    //富士山で表示
                    await Dialog.DisplayAlertAsync("アラート", "GPSにアクセスできません\r\n設定を見直してください。", "OK");
                    // Reads the old pins before they are cleared below, so the previous first pin
                    // can still serve as the centre.
                    if (PinList.Any())
                    {
                        var d = PinList.First();
                        LatestLocation.Latitude = d.Position.Latitude;
                        LatestLocation.Longitude = d.Position.Longitude;
                    }
                }

                // Mapの表示に使うPosition情報をセットする。
                try
                {
                    //Map の表示範囲を指定する
                    MapSpan mapSpan = new MapSpan(new PositionD(LatestLocation.Latitude, LatestLocation.Longitude), 0.01, 0.01);
                    mapSpan = MapSpan.FromCenterAndRadius(mapSpan.Center, Distance.FromKilometers(3));
                    Region = mapSpan;
                }
                catch
                {
                }
                // No record has a location, so no pins are shown.
                PinList.Clear();
            }
        }


        /// <summary>
        /// 写真検索
        /// </summary>
        /// <param name="PhotoId"></param>
        /// <returns></returns>
        private IEnumerable<PhotoModel> SearchPhoto(Guid PhotoId)
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            Guid UserId = dataUtil.CurrentLoggedInInfo.UserId;

            return new PhotoModel().SearchPhotoId(UserId, PhotoId, dataUtil.ConnectionString).ToList();
        }
        /// <summary>
        /// Builds one BitmapDescriptor per MarkerAssets entry, in the same order, which gives
        /// MarkrIconBitmap its indexes.
        /// </summary>
        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            List<BitmapDescriptor> ret = new List<BitmapDescriptor>();
            ret.AddRange(this.MarkerAssets.Select((string fileName) =>
                BitmapDescriptorFactory.FromStream(
                    this.GetResourceStream(fileName), fileName)));
            return ret;
        }
        private Stream GetResourceStream(string fileName)
        {
            var assembly = GetType().GetTypeInfo().Assembly;
            // GetManifestResourceStream returns null when no resource has that name.
            return assembly.GetManifestResourceStream(fileName ?? "");
        }

        /// <summary>
        /// Filter and date range shared with other pages through the "MapParam" navigation entry.
        /// Search reads TimeSpanStart and TimeSpanEnd, and the SelectedActionType setter writes the
        /// chosen filter back here. Each setter raises change notification through BindableBase.
        /// </summary>
        public class DiaryMapParams : BindableBase
        {
            private string _TimeString;
            private DateTime _TimeSpanStart;
            private DateTime _TimeSpanEnd;
            private ActionType? _SelectedActionType;
            private int _TimeSplitSpan;

            public string TimeString
            {
                get
                {
                    return _TimeString;
                }
                set
                {
                    SetProperty(ref _TimeString, value);
                }
            }
            public DateTime TimeSpanStart
            {
                get
                {
                    return _TimeSpanStart;
                }
                set
                {
                    SetProperty(ref _TimeSpanStart, value);
                }
            }
            public DateTime TimeSpanEnd
            {
                get
                {
                    return _TimeSpanEnd;
                }
                set
                {
                    SetProperty(ref _TimeSpanEnd, value);
                }
            }
            public ActionType? SelectedActionType
            {
                get
                {
                    return _SelectedActionType;
                }
                set
                {
                    SetProperty(ref _SelectedActionType, value);
                }
            }
            public int TimeSplitSpan
            {
                get
                {
                    return _TimeSplitSpan;
                }
                set
                {
                    SetProperty(ref _TimeSplitSpan, value);
                }
            }
        }
        /// <summary>
        /// One list row: a GalleryModel plus MapPinStatus, the flag PinTap sets on the tapped row
        /// and clears on the previous one.
        /// </summary>
        public class MapListViweModel : BindableBase
        {
            private GalleryModel _Gallery;
            public GalleryModel Gallery
            {
                // Reading Gallery when it is null stores and returns a new empty GalleryModel.
                get => _Gallery ?? (_Gallery = new GalleryModel());
                set => SetProperty(ref _Gallery, value);
            }

            public bool _MapPinStatus;
            public bool MapPinStatus
            {
                get => _MapPinStatus;
                set => SetProperty(ref _MapPinStatus, value);
            }
            public MapListViweModel(GalleryModel GalleryItem, bool PinStatus)
            {
                // Assigns the field directly, so setting the gallery here raises no change
                // notification.
                _Gallery = GalleryItem;
                MapPinStatus = PinStatus;
            }
        }
    }
}
