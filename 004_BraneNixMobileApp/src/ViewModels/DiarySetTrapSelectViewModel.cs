/*
 * Drives a map-and-list screen for choosing the set trap that a catch belongs to. It loads
 * trap-setting diaries from the local database, first syncing shared traps of linked users from
 * the web API when allowed, and lists those within 2000 m of the catch location, nearest first.
 * GetSetTrapGalleryBlockList syncs and fills SetTrapGalleryBlockDataAll and the owner picker
 * through SearchAll. After that the status and owner setters run Search and ShowPins to narrow the
 * list and rebuild the map pins, raising PinChanged and MoveToRegion for the view. PinTapExec
 * toggles one selected trap, recolours the pins and zooms to it, while isInited and isNotOperation
 * decide when setters refresh and when navigation may start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using BraneNix.MobileApp.Views;
using AiForms.Dialogs.Abstractions;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// View model for the trap selection page. It implements Prism's IInitialize, so Initialize
    /// receives the navigation parameters when the page is created, and OnNavigatedTo handles both
    /// the first arrival and every return.
    /// </summary>
    public class DiarySetTrapSelectViewModel : ViewModelBase, IInitialize
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;

        /// <summary>
        /// While false, assigning SelectedTrapStatus or SelectedTrapOwner only stores the value.
        /// While true, each assignment re-runs Search and ShowPins. OnNavigatedTo and RedoCommand
        /// switch it off to set pickers without triggering extra searches.
        /// </summary>
        private bool isInited = false;
        /// <summary>
        /// Guard against overlapping navigation. TrapPreviewExec, WorkDiaryListExec and GoBackDiary
        /// return at once while it is set and set it themselves. OnNavigatedTo clears it on every
        /// arrival.
        /// </summary>
        private bool isNotOperation = false;

        /// <summary>
        /// The gallery block the user last tapped, or null after a tap on the same trap cleared the
        /// selection. OnNavigatedTo and RedoCommand pass it back to PinTapExec to restore the
        /// highlight after reloading.
        /// </summary>
        public SetTrapGalleryBlock SelestPin; 
        /// <summary>
        /// Scratch list that ShowPins clears and refills on each call: one entry per listed trap
        /// with a non-zero coordinate, then the catch location appended last.
        /// </summary>
        private List<PinListModel> PinDataList = new List<PinListModel>();

        public DiarySetTrapSelectViewModel(INavigationService navigationService
            , IPageDialogService dialogService
            , IUserDialogs acrDialog
            , IDialog aiDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;

            PinList = new ObservableCollection<Pin>();
            // MarkrIconBitmap is static, so each new instance reloads it. The indexes used for
            // icons later follow the order of MarkerAssets.
            MarkrIconBitmap = LoadBitmapDescriptors();
        }

        private DelegateCommand _RedoCommand;
        /// <summary>
        /// Reloads with retry true, which forces a server sync attempt even when the last state was
        /// offline or the link flag is off. It then restores the owner choice and the tapped trap
        /// the same way the return branch of OnNavigatedTo does.
        /// </summary>
        public DelegateCommand RedoCommand
        {
            get
            {
                return _RedoCommand = _RedoCommand ?? new DelegateCommand(async () =>
                {
                    await GetSetTrapGalleryBlockList(true);
                    // The owner is blanked while isInited is false so that the next assignment
                    // differs from the stored value and SetProperty raises a change for the
                    // picker. The setter runs Search on that assignment either way.
                    isInited = false;
                    var key = SelectedTrapOwner.Key;
                    SelectedTrapOwner = new KeyValuePair<Guid?, string>();
                    isInited = true;
                    // TrapOwnerList was just rebuilt by SearchAll, so the previous owner may be
                    // gone. In that case the first entry is used, which is the Guid.Empty choice
                    // meaning every owner.
                    var SelectedOwners = TrapOwnerList.Where(d => d.Key == key);
                    if (SelectedOwners.Any())
                    {
                        SelectedTrapOwner = SelectedOwners.First();
                    }
                    else
                    {
                        SelectedTrapOwner = TrapOwnerList.First();
                    }
                    // Search rebuilt every block with MapPinStatus false, so this re-selects the
                    // remembered trap by DiaryId instead of toggling it off. A null SelestPin is
                    // ignored.
                    PinTapExec(SelestPin);
                });
            }
        }

        DelegateCommand<object> _GoDetailCommand;
        /// <summary>
        /// Opens the preview of a trap-setting diary. A command parameter that is not a
        /// SetTrapGalleryBlock becomes null through the as cast.
        /// </summary>
        public DelegateCommand<object> GoDetailCommand
        {
            get
            {
                return _GoDetailCommand = _GoDetailCommand ?? new DelegateCommand<object>(async o =>
                {
                    var target = o as SetTrapGalleryBlock;
                    await TrapPreviewExec(target);
                });
            }
        }
        /// <summary>
        /// Builds a DiaryModel for the tapped trap and navigates to DiaryPreview. A trap owned by
        /// the current user is reloaded in full from the local database along with its photo
        /// folder. A linked user's trap is built from the gallery item's own fields with the
        /// work-diary action type. After a successful navigation isNotOperation stays set until
        /// OnNavigatedTo clears it. When an exception occurs it is cleared at once.
        /// </summary>
        private async Task TrapPreviewExec(SetTrapGalleryBlock GalleryData)
        {
            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;
            var Parameters = new NavigationParameters();
            var dataUtil = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            ImageManager imageManager = new ImageManager(Config.UserFilePath(userId));

            try
            {
                DiaryModel diaryModel;
                if (GalleryData.TrapGalleryItem.UserId == userId)
                {
                    //自分
                    diaryModel = await new DiaryModel().GetId(userId, GalleryData.TrapGalleryItem.DiaryId, dataUtil.ConnectionString,imageManager.PhotoDirPath);
                }
                else
                {
                    //リンク先
                    diaryModel = new DiaryModel
                    {
                        UserId = GalleryData.TrapGalleryItem.UserId,
                        DiaryId = GalleryData.TrapGalleryItem.DiaryId,
                        EntryDate = GalleryData.TrapGalleryItem.EntryDate,
                        ActionTypeEnum = ActionType.作業日誌,
                        PhotoIdList = GalleryData.TrapGalleryItem.PhotoIdList,
                        Lat = GalleryData.TrapGalleryItem.Lat,
                        Lng = GalleryData.TrapGalleryItem.Lng,
                        LatOriginal = GalleryData.TrapGalleryItem.LatOriginal,
                        LngOriginal = GalleryData.TrapGalleryItem.LngOriginal,
                        Memo = GalleryData.TrapGalleryItem.Memo,
                        WeatherTypeEnum = GalleryData.TrapGalleryItem.WeatherType,

                    };
                }

                // Keys handed to DiaryPreview. Every preview opened from here passes IsApplied
                // false, an empty Serial, and a FromView naming this screen.
                Parameters.Add("DiaryModel", diaryModel);
                Parameters.Add("IsApplied", false);
                Parameters.Add("Serial", "");
                Parameters.Add("FromView", "SetTrapPreview");

                await Nav.NavigateAsync("DiaryPreview", Parameters);
            }
            catch (Exception ex)
            {
                var mes = ex.Message;
                isNotOperation = false;
            }
        }

        DelegateCommand<object> _GoWorkDiaryListCommand;
        /// <summary>
        /// Starts a new patrol diary for the catch at the chosen trap. A trap more than 200 m from
        /// the catch, using the MapDistance that Search computed, first needs OK in the
        /// confirmation alert. Cancel returns without navigating.
        /// </summary>
        public DelegateCommand<object> GoWorkDiaryListCommand
        {
            get
            {
                return _GoWorkDiaryListCommand = _GoWorkDiaryListCommand ?? new DelegateCommand<object>(async o =>
                {
                    var SetTrapGalleryData = o as SetTrapGalleryBlock;

                    if (SetTrapGalleryData.MapDistance > 200)
                    {
                        var ans = await Dialog.DisplayAlertAsync("アラート", "捕獲地点とワナ設置地点が、200m以上離れています。\r\n登録を行いますか？", "ＯＫ", "キャンセル");
                        if (ans == false)
                        {
                            return;
                        }
                    }
                    var userId = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;
                    NavigationParameters Parameters = new NavigationParameters();
                    // The new diary takes its position, original position and photo list from
                    // CatchData rather than from the trap, so the patrol record sits at the catch
                    // location.
                    DiaryModel diary = DiaryModel.Create(userId);
                    diary.ActionTypeEnum = ActionType.巡回日誌;

                    diary.Lat = CatchData.Lat;
                    diary.Lng = CatchData.Lng;
                    diary.LatOriginal = CatchData.LatOriginal;
                    diary.LngOriginal = CatchData.LngOriginal;
                    diary.PhotoIdList = CatchData.PhotoIdList;
                    Parameters.Add("DiaryModel", diary);
                    Parameters.Add("GoBackForm", "DiarySetTrapSelec");
                    // The trap item and CatchData are passed along as well. SelectedActionType
                    // pairs key 6 with the patrol-diary label for the action picker on the next
                    // page.
                    Parameters.Add("SetTrapGalleryData", SetTrapGalleryData.TrapGalleryItem);
                    Parameters.Add("CatchData", CatchData);
                    var selectType = new KeyValuePair<int, string>(6, "巡回日誌");
                    Parameters.Add("SelectedActionType", selectType);
                    Parameters.Add("FromView", "DiarySetTrapSelec");

                    // Prism's NavigateAsync with useModalNavigation true and animated false opens
                    // DiaryCreate inside its own NavigationPage, modally and without animation.
                    await Nav.NavigateAsync("NavigationPage/DiaryCreate", Parameters, true,false);
                });
            }
        }
        /// <summary>
        /// Opens WorkDiaryList for one trap under the isNotOperation guard. The guard is released
        /// afterwards whether navigation succeeded or threw.
        /// </summary>
        private async Task WorkDiaryListExec(SetTrapGalleryBlock GalleryData)
        {
            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;
            var d = new NavigationParameters();
            var userId = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;

            try
            {
                // A null IsLink is replaced with false before the model is passed to the next
                // page.
                GalleryData.TrapGalleryItem.IsLink = GalleryData.TrapGalleryItem.IsLink.GetValueOrDefault();
                d.Add("SetTrapGalleryModel", GalleryData.TrapGalleryItem);
                d.Add("GoBackForm", "DiarySetTrapSelect");

                await Nav.NavigateAsync("WorkDiaryList", d);
            }
            catch (Exception ex)
            {
                var mes = ex.Message;
            }
             isNotOperation = false;
        }

        /// <summary>
        /// Marker icons shared by all instances, in MarkerAssets order. Index 0 (marker-disable) is
        /// used for unselected traps, 1 (marker-active) for the tapped trap and 5 (map_pin) for the
        /// catch location.
        /// </summary>
        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }

        public FontSizeModel FontSize
        {
            get
            {
                // A new FontSizeModel for the current platform is built on every read.
                return new FontSizeModel(DeviceUtil.GetPlatform());
            }
        }

        public bool _MapTypeIcon = true;
        /// <summary>
        /// True while the street map is shown. GoMapSelectCommand flips it together with MapType.
        /// </summary>
        public bool MapTypeIcon
        {
            get { return _MapTypeIcon; }
            set { SetProperty(ref _MapTypeIcon, value); }
        }

        public MapType _MapType;
        public MapType MapType
        {
            get { return _MapType; }
            set { SetProperty(ref _MapType, value); }
        }
        /// <summary>
        /// Embedded resource names that LoadBitmapDescriptors turns into MarkrIconBitmap. Their
        /// positions are the indexes ShowPins and PinTapExec use, so reordering this list changes
        /// which icon each pin gets.
        /// </summary>
        private List<string> MarkerAssets = new List<string>{
                "BraneNix.MobileApp.Asset.marker-disable.png",
                "BraneNix.MobileApp.Asset.marker-active.png",
                "BraneNix.MobileApp.Asset.marker-default.png",
                "BraneNix.MobileApp.Asset.list.png",
                "BraneNix.MobileApp.Asset.icon_detail.png"
                ,"BraneNix.MobileApp.Asset.map_pin.png"
            };
        private MapSpan _region;
        /// <summary>
        /// The visible map area, set by Initialize, ShowPins and PinTapExec and usually followed by
        /// a MoveToRegion event.
        /// </summary>
        public MapSpan Region
        {
            get { return _region; }
            set { SetProperty(ref _region, value); }
        }

        private bool _IsNoTrap;
        /// <summary>
        /// Shown together with NoTrapLabelText when reading fails or no trap matches. SearchAll and
        /// Search both set and reset the pair.
        /// </summary>
        public bool IsNoTrap
        {
            get { return _IsNoTrap; }
            set { SetProperty(ref _IsNoTrap, value); }
        }
        private string _NoTrapLabelText;
        public string NoTrapLabelText
        {
            get { return _NoTrapLabelText; }
            set { SetProperty(ref _NoTrapLabelText, value); }
        }

        private List<Guid> _LinkUserList;
        /// <summary>
        /// Ids of linked users returned by the web API. They are also stored in the role info as
        /// GroupUserIDList, which SearchAll passes to the local query so those users' traps are
        /// included.
        /// </summary>
        public List<Guid> LinkUserList
        {
            get { return _LinkUserList; }
            set { SetProperty(ref _LinkUserList, value); }
        }
        /// <summary>
        /// Pins bound to the map. ShowPins clears and refills this same collection, while
        /// OnNavigatedTo swaps in a new one.
        /// </summary>
        public ObservableCollection<Pin> PinList { get; set; }
        /// <summary>
        /// The catch diary received on a New navigation, an empty DiaryModel until then. Its
        /// coordinates are the reference point for distances in Search and for the catch pin in
        /// ShowPins, and its position and photos seed the new patrol diary.
        /// </summary>
        private DiaryModel CatchData = new DiaryModel();
        public BraneNix.Lib.Core.Position nowPos { get; set; }

        private List<KeyValuePair<int, string>> _TrapStatusList;
        public List<KeyValuePair<int, string>> TrapStatusList
        {
            // Built once from Constant.TrapStatusLabel without its first entry. Search treats key
            // 1 as listing traps that are not removed, and any other key as listing removed traps.
            get { return _TrapStatusList ?? (_TrapStatusList = Constant.TrapStatusLabel.ToList().Skip(1).ToList()); }
        }

        /// <summary>
        /// Starts at the same entry that TrapStatusList.First() returns, the second one of
        /// TrapStatusLabel.
        /// </summary>
        private KeyValuePair<int, string> _SelectedTrapStatus = Constant.TrapStatusLabel.Skip(1).First();
        public KeyValuePair<int, string> SelectedTrapStatus
        {
            get { return _SelectedTrapStatus; }
            set
            {
                SetProperty(ref _SelectedTrapStatus, value);
                // Once isInited is true, every assignment, even of an unchanged value, rebuilds
                // SetTrapGalleryBlockData from SetTrapGalleryBlockDataAll, redraws the pins and
                // raises PinChanged.
                if (isInited)
                {
                    if (SetTrapGalleryBlockData != null)
                    {
                        SetTrapGalleryBlockData.ToList().RemoveAll(_ => true);
                    }
                    SetTrapGalleryBlockData = Search();
                    ShowPins();
                    PinChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        private List<KeyValuePair<Guid?, string>> _TrapOwnerList;
        /// <summary>
        /// Owner choices built by SearchAll: Guid.Empty for all owners, then the current user, then
        /// other owners sorted by name.
        /// </summary>
        public List<KeyValuePair<Guid?, string>> TrapOwnerList
        {
            get { return _TrapOwnerList; }
            set { SetProperty(ref _TrapOwnerList, value); }
        }

        private KeyValuePair<Guid?, string> _SelectedTrapOwner;
        public KeyValuePair<Guid?, string> SelectedTrapOwner
        {
            get { return _SelectedTrapOwner; }
            set
            {
                SetProperty(ref _SelectedTrapOwner, value);
                // Refreshes the same way as SelectedTrapStatus. The key filters Search by UserId,
                // and Guid.Empty means every owner.
                if (isInited)
                {
                    if (SetTrapGalleryBlockData != null)
                    {
                        SetTrapGalleryBlockData.ToList().RemoveAll(_ => true);
                    }
                    SetTrapGalleryBlockData = Search();
                    ShowPins();
                    PinChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Resets the navigation stack to the diary list through an absolute URI. Any navigation
        /// failure is ignored and the guard is released afterwards.
        /// </summary>
        public async Task GoBackDiary()
        {
            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;
            try
            {
                await Nav.NavigateAsync("/Master/NavigationPage/DiaryList");
            }
            catch
            {
            }
            isNotOperation = false;
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Centres the map with a 0.05-degree span on the device location. When GPS is off or
            // returns nothing, it uses the first pin if any exist, otherwise the fixed coordinates
            // below.
            var GPSFlg = false;
            Xamarin.Essentials.Location LatestLocation = new Xamarin.Essentials.Location(35.360626, 138.727363);

            try
            {
                // Blocks on the GPS lookup with Wait so Region is set before Initialize returns.
                // Any failure inside is swallowed. The alert is queued to the UI thread.
                Task.Run(async () =>
                {
                    var Sts = await DeviceUtil.GpsDeviceStatus();
                    if (Sts == true)
                    {
                        try
                        {
                            var loc = await DeviceUtil.GetLatestLocation();
                            if (loc != null)
                            {
                                LatestLocation = loc;
                                GPSFlg = true;
                            }
                        }
                        catch
                        {
                        }
                    }

                    if (GPSFlg == false)
                    {
                        Device.BeginInvokeOnMainThread(async () => await Dialog.DisplayAlertAsync("アラート", "GPSにアクセスできません\r\n設定を見直してください。", "OK"));
                        // LatestLocation is a captured local variable, so changes made here inside
                        // Task.Run are visible after Wait returns.
                        if (PinList.Any())
                        {
                            var selectedPin = PinList.First();
                            LatestLocation.Latitude = selectedPin.Position.Latitude;
                            LatestLocation.Longitude = selectedPin.Position.Longitude;
                        }
                    }
                }).Wait();
            }
            catch { }
            try
            {
                // A span of 0.05 degrees in both directions around the chosen point. MoveToRegion
                // lets listeners move the map there.
                MapSpan mapSpan = new MapSpan(new Position(LatestLocation.Latitude, LatestLocation.Longitude), 0.05, 0.05);
                Region = mapSpan;
                MoveToRegion?.Invoke(this, new EventArgs());

            }
            catch (Exception ex)
            {
                var mes = ex.Message;
            }
        }

        /// <summary>
        /// Resets the title, the no-data label, the guard and PinList, then branches on the
        /// navigation mode. A New visit takes CatchData and loads everything with a forced sync. A
        /// return either jumps on to the diary list or reloads and restores the user's owner and
        /// trap choices.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            var mode = parameters.GetNavigationMode();

            var dataUtil = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            UserDefault defaultList = dataUtil.CurrentUserDefault;

            bool LinkFlg = false;
            if (defaultList.Default.ContainsKey(1) && defaultList.Default[1] is bool)
            {
                LinkFlg = (bool)defaultList.Default[1];
            }

            if (dataUtil.CurrentUserRoleInInfo.isServerOnline)
            {
                Title = "わな選択画面";
            }
            else
            {
                Title = "わな選択画面(未接続)";

            }

            isInited = false;
            NoTrapLabelText = "";
            IsNoTrap = false;
            isNotOperation = false;
            // A fresh collection is assigned here, replacing the one created in the constructor.
            PinList = new ObservableCollection<Pin>();

            if (mode == NavigationMode.New)
            {
                // CatchData is taken only on a New navigation. On a return the value from the
                // first visit is kept.
                if (parameters.ContainsKey("CatchData"))
                {
                    CatchData = (DiaryModel)parameters["CatchData"];
                }

                try
                {
                    // retry true forces a sync attempt. Any exception is swallowed so that the
                    // pickers below are still assigned.
                    await GetSetTrapGalleryBlockList(true);
                }
                catch { }

                // The status is assigned while isInited is still false, so only the owner
                // assignment after it runs Search and ShowPins, and it does so once.
                SelectedTrapStatus = TrapStatusList.First();
                isInited = true;
                SelectedTrapOwner = TrapOwnerList.First();
            }
            else
            {
                var FromView = "";
                var GoBackTo = "";
                if (parameters.ContainsKey("FromView"))
                {
                    FromView = (string)parameters["FromView"];
                }
                if (parameters.ContainsKey("GoBackTo"))
                {
                    GoBackTo = (string)parameters["GoBackTo"];
                }

                // Coming back from DiaryCreate with GoBackTo set to diarylist (both compared in
                // lower case) skips this screen and goes straight to the diary list.
                if (FromView.ToLower() == "diarycreate" && GoBackTo.ToLower() == "diarylist")
                {
                    await Nav.NavigateAsync("/Master/NavigationPage/DiaryList");
                }
                else
                {
                    try
                    {
                        // retry false syncs only when the server was last online and the
                        // user-default link flag at key 1 is true.
                        await GetSetTrapGalleryBlockList(false);
                    }
                    catch { }

                    // Restores the owner choice and the tapped trap exactly as RedoCommand does.
                    isInited = false;
                    var key = SelectedTrapOwner.Key;
                    SelectedTrapOwner = new KeyValuePair<Guid?, string>();
                    isInited = true;
                    var SelectedOwners = TrapOwnerList.Where(d => d.Key == key);
                    if (SelectedOwners.Any())
                    {
                        SelectedTrapOwner = SelectedOwners.First();
                    }
                    else
                    {
                        SelectedTrapOwner = TrapOwnerList.First();
                    }
                    PinTapExec(SelestPin);
                }
            }
            base.OnNavigatedTo(parameters);
            isNotOperation = false;
            // Asks listeners to move the map to Region, which may have been set by Initialize or
            // by ShowPins during this call.
            MoveToRegion?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Syncs with the server when allowed, then reloads all trap rows locally through
        /// SearchAll. The sync runs when (online or retry) and (link flag or retry): offline with
        /// retry false skips it, and retry true always tries. Inside the sync, the network check,
        /// the upload of unsent set-trap and work-diary records, fetching linked users and their
        /// traps changed since the last link date, and merging them locally must all succeed. Any
        /// failure ends in one alert and marks the role info offline.
        /// </summary>
        public async Task GetSetTrapGalleryBlockList(bool retry=false)
        {
            var dataUtil = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            var RoleInInfo = dataUtil.CurrentUserRoleInInfo;
            UserDefault defaultList = dataUtil.CurrentUserDefault;

            bool LinkFlg = false;
            if (defaultList.Default.ContainsKey(1) && defaultList.Default[1] is bool)
            {
                LinkFlg = (bool)defaultList.Default[1];
            }

            bool updateFlg = true;

            if ((dataUtil.CurrentUserRoleInInfo.isServerOnline || retry) && (LinkFlg || retry))
            {
                try
                {
                    if (DeviceUtil.IsConnectingNetwork)
                    {
                        // The loading overlay closes when the using block exits, including when an
                        // exception leaves it, so the failure alert in the outer catch appears
                        // after the overlay is gone.
                        using (var dialog = AcrDialog.Loading("共有データ取得中...", maskType: MaskType.Gradient))
                        {
                            var status = DeviceUtil.CheckConnectingNetwork();
                            if (status == true)
                            {
                                RoleInInfo.isServerOnline = true;
                                try
                                {
                                    //オフライン時にデータがあるかどうか
                                    if (RoleInInfo.SetTrapUnsentList.Any() || RoleInInfo.WorkDiaryUnsentList.Any())
                                    {
                                        // Unsent records from offline use are uploaded first. A
                                        // false result aborts the whole sync.
                                        var ret = await DataSyncUtil.SyncDataUpload(userId, false);

                                        if (ret == true)
                                        {
                                            RoleInInfo.isServerOnline = true;
                                        }
                                        else
                                        {
                                            throw new Exception();
                                        }
                                    }
                                    //更新処理
                                    DateTime lastUpDate = new SetTrapGalleryModel().GetLinkLastDate(dataUtil.ConnectionString);
                                    var userList = UserAccountExtensions.GetAllUseID(dataUtil.ConnectionString);
                                    var Api = new SetTrapApi(Config.WebApiBaseUrl, Config.ApiKey);

                                    LinkUserList = await Api.GetLinkUsersList(userId);//API
                                    RoleInInfo.GroupUserIDList = LinkUserList;
                                    // Saved straight away, so the stored role info already holds
                                    // the linked user ids even if the trap fetch below fails.
                                    dataUtil.CurrentUserRoleInInfo = RoleInInfo;//リンクUseIDの保存
                                    var serverItemList = await Api.GetLinkSetTrapList(userId, userList, lastUpDate);//API

                                    try
                                    {
                                        // A merge error shows its own alert with the exception
                                        // message. The rethrows that follow then produce the
                                        // general failure alert as well.
                                        new SetTrapGalleryModel().AddLinkData(serverItemList, userId, userList, dataUtil);
                                    }
                                    catch (Exception ex)
                                    {
                                        await Dialog.DisplayAlertAsync("アラート", "更新中にエラーがありました。\r\nERR=" + ex.Message, "OK");
                                        updateFlg = false;
                                    }
                                    if (updateFlg == true)
                                    {
                                        //データ取得終了
                                        RoleInInfo.isServerOnline = true;
                                    }
                                    else
                                    {
                                        RoleInInfo.isServerOnline = false;
                                        throw new Exception();
                                    }
                                }
                                catch
                                {
                                    // Every inner failure is rethrown as a plain exception so the
                                    // outer catch treats them all alike.
                                    throw new Exception();
                                }
                            }
                            else
                            {
                                throw new Exception();
                            }
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }

                }
                catch
                {
                    var mes = "データ通信が出来ませんでした。\r\n以前のネット接続時状態のデータで表示します。\r\nまた、巡回日誌等のデータの送信は出来ません。";
                    await Dialog.DisplayAlertAsync("アラート", mes, "OK");
                    RoleInInfo.isServerOnline = false;
                }
            }

            // The link flag at key 1 is cleared unless merging failed, including when no sync was
            // attempted. While it stays false, later calls with retry false skip the sync.
            if (updateFlg == true)
            {
                defaultList.Default[1] = false;
                dataUtil.CurrentUserDefault = defaultList;
            }
            // The role info, with its current online state, is saved whether or not the sync ran.
            dataUtil.CurrentUserRoleInInfo = RoleInInfo;

            if (dataUtil.CurrentUserRoleInInfo.isServerOnline)
            {
                Title = "わな選択画面";
            }
            else
            {
                Title = "わな選択画面（未接続）";

            }

            NoTrapLabelText = "";
            IsNoTrap = false;

            // Only the full list is refreshed here. Callers assign a picker afterwards to run
            // Search on it.
            SetTrapGalleryBlockDataAll = SearchAll();

        }

        /// <summary>
        /// Reads every trap-setting diary of the user and of the GroupUserIDList users from the
        /// local database, and rebuilds TrapOwnerList as a side effect. Other owners are
        /// deduplicated by UserId, keeping the first OwnerName seen, and sorted by name. For
        /// example, traps owned by B, A, B give the choices all, self, A, B. On a read error the
        /// label shows the message, and only the all and self choices remain.
        /// </summary>
        private List<SetTrapGalleryModel> SearchAll()
        {
            var dataUtil = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            var RoleInInfo = dataUtil.CurrentUserRoleInInfo;
            ImageManager imageManager = new ImageManager(Config.UserFilePath(userId));
            List<SetTrapGalleryModel> TrapData = new List<SetTrapGalleryModel>();

            var OwnerList = new List<KeyValuePair<Guid?, string>>();
            OwnerList.Add(new KeyValuePair<Guid?, string>(Guid.Empty, "すべて"));
            OwnerList.Add(new KeyValuePair<Guid?, string>(userId, "自分のわな"));

            try
            {
                TrapData = new SetTrapGalleryModel().SearchList(userId, RoleInInfo.GroupUserIDList, dataUtil.ConnectionString, imageManager.PhotoDirPath, null).ToList();
                if (TrapData.Any())
                {
                    var OtherOwnerList = new List<KeyValuePair<Guid?, string>>();
                    TrapData.ForEach(item =>
                    {
                        if (item.UserId != userId)
                        {
                            var ownerItem = new KeyValuePair<Guid?, string>(item.UserId, item.OwnerName);
                            if (OtherOwnerList.Where(d => d.Key == item.UserId).Any() == false)
                            {
                                OtherOwnerList.Add(ownerItem);
                            }
                        }
                    });
                    OwnerList.AddRange(OtherOwnerList.OrderBy(d => d.Value));
                }
                TrapOwnerList = OwnerList;
            }
            catch (Exception ex)
            {

                var mes = ex.Message;
                NoTrapLabelText = "データ読込中にエラー：" + mes;
                IsNoTrap = true;
                TrapOwnerList = OwnerList;
                return TrapData;
            }
            // This runs only after a successful read, and shows the "no data" text whenever
            // TrapData is empty.
            if (!TrapData.Any())
            {
                NoTrapLabelText = "「わな設置日誌」の情報はありません。";
                IsNoTrap = true;
            }
            return TrapData;
        }

        /// <summary>
        /// Narrows SetTrapGalleryBlockDataAll using the pickers and the catch location. Status key
        /// 1 keeps traps not removed, newest EntryDate day first. Other keys keep removed traps,
        /// latest ReMoveDate first. Both break ties by newest CreatedTime. A non-empty owner key
        /// keeps only that UserId. Each remaining trap gets a MapDistance from CatchData, and only
        /// those under 2000 m are returned, nearest first.
        /// </summary>
        private List<SetTrapGalleryBlock> Search()
        {
            NoTrapLabelText = "";
            IsNoTrap = false;

            bool InputOff = SelectedTrapStatus.Key != 1;
            var owner = SelectedTrapOwner.Key;

            var result_w = new ObservableCollection<SetTrapGalleryBlock>();
            var dataUtil = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            try
            {
                var TrapData = SetTrapGalleryBlockDataAll;
                if (TrapData.Any())
                {
                    if (InputOff)
                    {
                        if (owner == Guid.Empty)
                        {
                            TrapData = TrapData.Where(d => d.IsRemoved == true).OrderByDescending(d => d.ReMoveDate).ThenByDescending(d => d.CreatedTime).ToList();
                        }
                        else
                        {
                            TrapData = TrapData.Where(d => d.IsRemoved == true && d.UserId == owner).OrderByDescending(d => d.ReMoveDate).ThenByDescending(d => d.CreatedTime).ToList();
                        }
                    }
                    else
                    {
                        if (owner == Guid.Empty)
                        {
                            TrapData = TrapData.Where(d => d.IsRemoved != true).OrderByDescending(d => d.EntryDate.Date).ThenByDescending(d => d.CreatedTime).ToList();
                        }
                        else
                        {
                            TrapData = TrapData.Where(d => d.IsRemoved != true && d.UserId == owner).OrderByDescending(d => d.EntryDate.Date).ThenByDescending(d => d.CreatedTime).ToList();
                        }
                    }
                }
                if (TrapData.Any())
                {
                    TrapData.ForEach(item =>
                    {
                        // MyUserId is written onto the model objects shared with
                        // SetTrapGalleryBlockDataAll, and each new block starts unselected.
                        item.MyUserId = userId;
                        result_w.Add(new SetTrapGalleryBlock(item, false));
                    });
                }
            }
            catch (Exception ex)
            {
                var mes = ex.Message;
            }
            // The no-data label is decided from the count before the distance cut below.
            if (!result_w.Any())
            {
                NoTrapLabelText = "「わな設置日誌」の情報はありません。";
                IsNoTrap = true;
            }
            else
            {
                IsNoTrap = false;
            }
            var result = new List<SetTrapGalleryBlock>();
            try
            {
                result_w.ForEach(item =>
                {
                    // A point at exactly 0,0 counts as having no position. It then gets
                    // double.MaxValue as MapDistance and is dropped by the 2000 m test. For
                    // example, a trap 0.01 degrees of latitude north of the catch is about 1113 m
                    // away and is kept.
                    if ((CatchData.Lat != 0 || CatchData.Lng != 0)
                        && (item.TrapGalleryItem.Lat != 0 || item.TrapGalleryItem.Lng != 0))
                    {
                        item.MapDistance = distance(CatchData.Lat, CatchData.Lng, item.TrapGalleryItem.Lat, item.TrapGalleryItem.Lng);
                    }
                    else { item.MapDistance = double.MaxValue; }
                    if (item.MapDistance < 2000)  //2000M
                    {
                        result.Add(item);
                    }

                });
                result = result.OrderBy(d => d.MapDistance).ToList();
            }
            catch (Exception ex)
            {
                var mes = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Waits asynchronously for milisec milliseconds and then runs the action. An exception
        /// thrown by the action surfaces through the returned task.
        /// </summary>
        protected async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute.Invoke();

        }

        /// <summary>
        /// Looks up photo records with the given id for the logged-in user in the local database.
        /// </summary>
        private IEnumerable<PhotoModel> SearchPhoto(Guid PhotoId)
        {
            var dataUtil = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            List<PhotoModel> result = new List<PhotoModel>();

            return new PhotoModel().SearchPhotoId(userId, PhotoId, dataUtil.ConnectionString).ToList();
        }
        /// <summary>
        /// Raised by the picker setters and by PinTapExec after the block list or the pin icons
        /// change.
        /// </summary>
        public event EventHandler PinChanged;
        /// <summary>
        /// The filtered, distance-sorted list from Search that the list view binds to. MapPinStatus
        /// on its items marks the tapped trap.
        /// </summary>
        public List<SetTrapGalleryBlock> SetTrapGalleryBlockData
        {
            get { return _SetTrapGalleryBlockData; }
            set { SetProperty(ref _SetTrapGalleryBlockData, value); }
        }
        private List<SetTrapGalleryBlock> _SetTrapGalleryBlockData;
        public List<SetTrapGalleryBlock> SetTrapGalleryBlockDataDistance
        {
            get { return _SetTrapGalleryBlockDataDistance; }
            set { SetProperty(ref _SetTrapGalleryBlockDataDistance, value); }
        }
        private List<SetTrapGalleryBlock> _SetTrapGalleryBlockDataDistance;
        /// <summary>
        /// Every trap row read by SearchAll, before any filtering. Search always starts from this
        /// list.
        /// </summary>
        public List<SetTrapGalleryModel> SetTrapGalleryBlockDataAll
        {
            get { return _SetTrapGalleryBlockDataAll; }
            set { SetProperty(ref _SetTrapGalleryBlockDataAll, value); }
        }
        private List<SetTrapGalleryModel> _SetTrapGalleryBlockDataAll;

        /// <summary>
        /// The pin that PinTapExec highlighted, or null when the selection was cleared.
        /// </summary>
        public Pin MapSelectPin
        {
            get { return _MapSelectPin; }
            set { SetProperty(ref _MapSelectPin, value); }
        }
        private Pin _MapSelectPin;
        //Pin生成
        private void ShowPins(Position? TapPosition = default(Position?))
        {
            try
            {
                var userId = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;

                PinDataList.RemoveAll(_ => true);

                if (SetTrapGalleryBlockData.Any())
                {
                    SetTrapGalleryBlockData.ToList().ForEach(item =>
                    {
                        if (item.TrapGalleryItem.Lat != 0 || item.TrapGalleryItem.Lng != 0)
                        {
                            PinDataList.Add(new PinListModel(item.TrapGalleryItem));
                        }
                    });
                }
                PinListModel Catch = new PinListModel()
                {
                    Lat = CatchData.Lat,
                    Lng = CatchData.Lng,
                    SetupLocationName = "捕獲場所",
                    Id = Guid.Empty,

                };
                PinDataList.Add(Catch);

                PinList.Clear();
                if (PinDataList.Count == 0)
                {
                    Region = DeviceUtil.regionInit;
                    return;
                }

                ObservableCollection<BraneNix.Lib.Core.Position> posList = new ObservableCollection<BraneNix.Lib.Core.Position>();
                ObservableCollection<Pin> ListPins = new ObservableCollection<Pin>();
                PinDataList.ForEach(item =>
                {
                    // Pins are made only for strictly positive latitude and longitude, so a point
                    // south of the equator or west of Greenwich gets none. The catch entry, with
                    // Id Guid.Empty, gets the map_pin icon, and traps get the disabled marker.
                    if (item.Lat > 0 && item.Lng > 0)
                    {

                        if (item.Id != Guid.Empty)
                        {
                            ListPins.Add(new Pin()
                            {
                                Label = item.SetupLocationName,
                                Tag = item.Id,
                                Position = new Position(item.Lat, item.Lng),
                                Icon = MarkrIconBitmap[0],
                            });
                        }
                        else
                        {
                            ListPins.Add(new Pin()
                            {
                                Label = item.SetupLocationName,
                                Tag = item.Id,
                                Position = new Position(item.Lat, item.Lng),
                                Icon = MarkrIconBitmap[5],
                            });
                        }
                        posList.Add(new BraneNix.Lib.Core.Position(item.Lat, item.Lng));
                    }
                });
                if (!TapPosition.HasValue)
                {
                    // MapUtil.MergePoints and CalcLimits produce the positions whose bounds define
                    // the region to fit.
                    var pointRight = MapUtil.CalcLimits(MapUtil.MergePoints(posList, null));
                    var mapPosList = new List<Position>();
                    pointRight.ToList().ForEach(pos =>
                    {
                        mapPosList.Add(new Position(pos.Lat, pos.Lng));
                    });
                    MapSpan region = MapSpan.FromBounds(Bounds.FromPositions(mapPosList));
                    // i rises from 1.0 in steps of 0.1 until 360/2^i first drops below the
                    // region's latitude span. The span used is then 360/2^(i-1), twice that value.
                    // For example, a 0.5-degree span stops near i = 9.5 (360/2^9.5 ≈ 0.497) and
                    // gives about 0.994 degrees. A tiny span runs i past 18, which gives a floor
                    // of about 0.0026 degrees.
                    var i = 0.9;
                    while (i <= 18)
                    {
                        i += 0.1;
                        if (360 / Math.Pow(2, i) < region.LatitudeDegrees)
                        {
                            break;
                        }
                    }
                    var latDegree = 360 / Math.Pow(2, i - 1);
                    i = 0.9;

                    // The same search, this time for the longitude span.
                    while (i <= 18)
                    {
                        i += 0.1;
                        if (360 / Math.Pow(2, i) < region.LongitudeDegrees)
                        {
                            break;
                        }
                    }

                    var lngDegree = 360 / Math.Pow(2, i - 1);
                    if (!ListPins.Any())
                    {
                        Region = DeviceUtil.regionInit;
                    }
                    else
                    {
                        Region = new MapSpan(region.Center, latDegree, lngDegree);
                        MoveToRegion?.Invoke(this, new EventArgs());
                    }
                }
                else
                {
                    // The 0.01-degree span only supplies the centre. FromCenterAndRadius then sets
                    // a 150 m radius around the tapped trap.
                    MapSpan span = new MapSpan(TapPosition.Value, 0.01, 0.01);
                    span = MapSpan.FromCenterAndRadius(span.Center, Distance.FromMeters(150.0));
                    Region = span;
                    MoveToRegion?.Invoke(this, new EventArgs());
                }

                // New pins are added one by one to the existing bound collection instead of
                // replacing it.
                ListPins.ToList().ForEach(item =>
                {
                    PinList.Add(item);
                });

            }
            catch (Exception ex)
            {
                var mes = ex.Message;
            }
        }

        /// <summary>
        /// Creates one descriptor per MarkerAssets entry, in the same order. Each is read from an
        /// embedded resource of this assembly, with the resource name as its id.
        /// </summary>
        List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            var assembly = this.GetType().GetTypeInfo().Assembly;
            List<BitmapDescriptor> listInfo = new List<BitmapDescriptor>();
            listInfo.AddRange(MarkerAssets.Select(fileName =>
                BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));
            return listInfo;
        }


        private Stream GetResourceStream(string fileName)
        {
            Assembly assembly = this.GetType().GetTypeInfo().Assembly;
            // GetManifestResourceStream returns null for a name that is not embedded in the
            // assembly.
            return assembly.GetManifestResourceStream(fileName ?? "");
        }



        /// <summary>
        /// Raised after Region is set so a listener can move the map to it.
        /// </summary>
        public event EventHandler MoveToRegion;


        private DelegateCommand _GoMapSelectCommand;
        /// <summary>
        /// Toggles between street and hybrid map types. MapTypeIcon true means the street view is
        /// active.
        /// </summary>
        public DelegateCommand GoMapSelectCommand
        {
            get
            {
                return _GoMapSelectCommand = _GoMapSelectCommand ?? new DelegateCommand(() =>
                {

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

                });
            }
        }

        private DelegateCommand<SetTrapGalleryBlock> _ListPinTap;
        /// <summary>
        /// Remembers the tapped list item in SelestPin before calling PinTapExec, which clears it
        /// again if the tap deselects that trap.
        /// </summary>
        public DelegateCommand<SetTrapGalleryBlock> ListPinTap
        {
            get
            {
                return _ListPinTap = _ListPinTap ?? new DelegateCommand<SetTrapGalleryBlock>(model =>
                {
                    SelestPin = model;
                    PinTapExec(model);
                });
            }
        }
        /// <summary>
        /// Toggles the selection of one trap. If its block already has MapPinStatus true, the
        /// selection is cleared, the map fits all pins and every pin gets the disabled marker.
        /// Otherwise the map zooms to 150 m around the trap and its pin, matched by comparing the
        /// Tag and the DiaryId as strings, turns active while the others turn disabled. Only the
        /// tapped block then keeps MapPinStatus true. In both cases the last pin gets map_pin,
        /// PinChanged is raised and MapSelectPin is updated.
        /// </summary>
        public void PinTapExec(SetTrapGalleryBlock model)
        {
            if (model == null) { return; }
            var tag = model.TrapGalleryItem.DiaryId;
            Pin selectPin = new Pin();

            bool SetFlg = true;
            SetTrapGalleryBlockData.ToList().ForEach(item =>
            {
                if (item.TrapGalleryItem.DiaryId == model.TrapGalleryItem.DiaryId && item.MapPinStatus == true)
                {
                    SetFlg = false;
                    item.MapPinStatus = false;
                    SelestPin = null;
                }
            });
            if (SetFlg == true)
            {
                Position position = new Position(model.TrapGalleryItem.Lat, model.TrapGalleryItem.Lng);
                ShowPins(position);

                // ShowPins adds the catch location last, so the pin at PinsCont - 1 is re-marked
                // with map_pin after the loop has recoloured everything.
                var PinsCont = PinList.Count;
                PinList.ToList().ForEach(item =>
                {
                    // Any pin type other than Generic is reset before the icon is applied.
                    if (item.Type != PinType.Generic)
                    {
                        item.Type = PinType.Generic;
                    }
                    if (item.Tag.ToString() == tag.ToString())
                    {
                        item.Icon = MarkrIconBitmap[1];
                        selectPin = item;
                    }
                    else
                    {
                        item.Icon = MarkrIconBitmap[0];
                    }
                });
                if (PinsCont > 0)
                {
                    PinList[PinsCont - 1].Icon = MarkrIconBitmap[5];
                }

                // Leaves exactly one block marked: the tapped trap turns true and any other
                // previously marked block turns false.
                SetTrapGalleryBlockData.ToList().ForEach(item =>
                {
                    if (item.MapPinStatus == true)
                    {
                        if (item.TrapGalleryItem.DiaryId != model.TrapGalleryItem.DiaryId)
                        {
                            item.MapPinStatus = false;
                        }
                    }
                    else
                    {
                        if (item.TrapGalleryItem.DiaryId == model.TrapGalleryItem.DiaryId)
                        {
                            item.MapPinStatus = true;
                        }
                    }
                });

            }
            else
            {
                // Fits the map to all pins again, since no trap is selected any more.
                ShowPins();
                var PinsCont = PinList.Count;
                PinList.ToList().ForEach(item =>
                {
                    if (item.Type != PinType.Generic)
                    {
                        item.Type = PinType.Generic;
                    }
                    item.Icon = MarkrIconBitmap[0];
                });
                if (PinsCont > 0)
                {
                    PinList[PinsCont - 1].Icon = MarkrIconBitmap[5];
                }
                selectPin = null;
            }
            PinChanged?.Invoke(this, new EventArgs());

            MapSelectPin = selectPin;
        }
        /// <summary>
        /// Bindable wrapper for one list row: the trap model, whether it is the tapped trap, and
        /// its distance in metres from the catch location as set by Search.
        /// </summary>
        public class SetTrapGalleryBlock : BindableBase
        {
            public SetTrapGalleryBlock(SetTrapGalleryModel TrapData, bool pin)
            {
                TrapGalleryItem = TrapData;
                MapPinStatus = pin;
            }
            private SetTrapGalleryModel _TrapGalleryItem;
            public SetTrapGalleryModel TrapGalleryItem
            {
                get { return _TrapGalleryItem; }
                set { SetProperty(ref _TrapGalleryItem, value); }
            }

            private bool _MapPinStatus;
            public bool MapPinStatus
            {
                get { return _MapPinStatus; }
                set { SetProperty(ref _MapPinStatus, value); }
            }
            private double _MapDistance;
            public double MapDistance
            {
                get { return _MapDistance; }
                set { SetProperty(ref _MapDistance, value); }
            }

        }
        /// <summary>
        /// Plain data for one pin before it becomes a map Pin. An Id of Guid.Empty marks the catch
        /// location.
        /// </summary>
        public class PinListModel
        {
            public Guid Id { get; set; }
            public DateTime Timestamp { get; set; }

            public double Lat { get; set; }
            public double Lng { get; set; }
            public string SetupLocationName { get; set; }

            public PinListModel() { }
            public PinListModel(SetTrapGalleryModel TrapData)
            {
                Id = TrapData.DiaryId;
                Timestamp = TrapData.DataTimestamp;
                Lat = TrapData.Lat;
                Lng = TrapData.Lng;
                // The label joins the location and the owner. For example, location Ridge owned by
                // Owner1 becomes Ridge(Owner1).
                SetupLocationName = TrapData.SetupLocationName + "(" + TrapData.OwnerName + ")";
            }
        }
        /// <summary>
        /// Great-circle distance in metres by the spherical law of cosines, with degrees converted
        /// to radians and 6378.142 km as the sphere radius. For example, two points 0.01 degrees of
        /// latitude apart on one meridian are 0.000174533 rad apart, which times 6,378,142 m gives
        /// about 1113 m.
        /// </summary>
        private double distance(double lat1, double lng1, double lat2, double lng2)
        {
            var rlat1 = lat1 * Math.PI / 180;
            var rlng1 = lng1 * Math.PI / 180;
            var rlat2 = lat2 * Math.PI / 180;
            var rlng2 = lng2 * Math.PI / 180;

            var deg = Math.Acos(Math.Sin(rlat1) * Math.Sin(rlat2) +
                    Math.Cos(rlat1) * Math.Cos(rlat2) * Math.Cos(rlng1 - rlng2));
            return 6378.142 * 1000 * deg;
        }
    }
}
