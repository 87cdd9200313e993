/*
 * Backs a map-and-list screen of trap-setting diary entries. It optionally syncs shared data with
 * the Web API, loads all entries from the local database, filters them by status and owner, and
 * turns the filtered rows into map pins. GetSetTrapGalleryBlockList fills
 * SetTrapGalleryBlockDataAll through SearchAll, which also rebuilds TrapOwnerList. Once isInited
 * is true, setting SelectedTrapStatus or SelectedTrapOwner runs Search, then ShowPins, then raises
 * PinChanged. PinTapExec toggles one entry's selection, recentring the map and swapping marker
 * icons, and the isNotOperation flag stops navigation commands from running twice at once.
 */
using Prism.Services;
using System;
using Xamarin.Forms.GoogleMaps;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Prism.Navigation;
using System.Reflection;
using System.IO;
using Xamarin.Essentials;

using Prism.Commands;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using AiForms.Dialogs.Abstractions;
using Xamarin.Forms;
using Acr.UserDialogs;
using BraneNix.Lib.Client.Model;
using Plugin.Iconize;
using BraneNix.Lib.Core;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Client.Auth;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace BraneNix.MobileApp.ViewModels
{
    public class DiarySetTrapListViewModel : ViewModelBase, IInitialize
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;
        /// <summary>
        /// While false, the SelectedTrapStatus and SelectedTrapOwner setters only store the value;
        /// once true, each assignment reruns Search and ShowPins, so callers flip it to control
        /// when filtering happens.
        /// </summary>
        bool isInited = false;
        /// <summary>
        /// Scratch list rebuilt by every ShowPins call, holding the filtered entries whose latitude
        /// or longitude is nonzero.
        /// </summary>
        private List<PinListModel> PinDataList = new List<PinListModel>();
        /// <summary>
        /// Embedded resource names, loaded in this order by LoadBitmapDescriptors; ShowPins and
        /// PinTapExec index the result, using entry 0 for unselected pins and entry 1 for the
        /// selected one.
        /// </summary>
        private List<string> MarkerAssets = new List<string>()
        {
             "BraneNix.MobileApp.Asset.marker-disable.png",
            "BraneNix.MobileApp.Asset.marker-active.png"
                    ,"BraneNix.MobileApp.Asset.marker-default.png"
                    ,"BraneNix.MobileApp.Asset.list.png"
                    ,"BraneNix.MobileApp.Asset.icon_detail.png"
        };
        /// <summary>
        /// Re-entrancy guard for navigation: each navigation method returns at once while it is
        /// true. OnNavigatedTo clears it, so after a successful TrapPreviewExec it stays set until
        /// this page is navigated to again.
        /// </summary>
        bool isNotOperation = false;
        /// <summary>
        /// Block last chosen through ListPinTap; RedoCommand and back navigation pass it to
        /// PinTapExec to restore the selection, and PinTapExec sets it to null when that selection
        /// is toggled off.
        /// </summary>
        public SetTrapGalleryBlock SelestPin;

        #region Command

        DelegateCommand _RedoCommand;
        /// <summary>
        /// Forces a sync attempt (retry true), then reapplies the previous owner filter, falling
        /// back to the first owner entry if that owner is no longer listed, and restores the
        /// selected pin.
        /// </summary>
        public DelegateCommand RedoCommand => _RedoCommand ?? (_RedoCommand = new DelegateCommand(async () =>
        {
            await GetSetTrapGalleryBlockList(true);
            isInited = false;

            // Setting the empty pair while isInited is false stores it without searching, so the
            // pair assigned below differs from the stored one and SetProperty raises a change
            // notification; the search runs once, on that later assignment.
            var OwnerCheck = SelectedTrapOwner.Key;
            SelectedTrapOwner = new KeyValuePair<Guid?, string>();
            isInited = true;
            var owner = TrapOwnerList.Where(d => d.Key == OwnerCheck);
            if (owner.Any())
            {
                SelectedTrapOwner = owner.First();
            }
            else
            {
                SelectedTrapOwner = TrapOwnerList.First();
            }
            // Search rebuilt every block with MapPinStatus false, so this call reselects the
            // remembered trap instead of toggling it off; a null SelestPin makes it return at
            // once.
            PinTapExec(SelestPin);
        }));

        DelegateCommand<object> _GoDetailCommand;
        public DelegateCommand<object> GoDetailCommand => _GoDetailCommand ?? (_GoDetailCommand = new DelegateCommand<object>(async (object obj) =>
        {
            // Anything that is not a SetTrapGalleryBlock becomes null here.
            var SelectedData = obj as SetTrapGalleryBlock;
            await TrapPreviewExec(SelectedData);
        }));

        /// <summary>
        /// Opens DiaryPreview for one entry. The user's own entries are reloaded from the local
        /// database; another user's entry is rebuilt from the fields already in the gallery row and
        /// marked as a set-trap action.
        /// </summary>
        async Task TrapPreviewExec(SetTrapGalleryBlock GalleryData)
        {

            if (isNotOperation) return;
            isNotOperation = true;

            var Parameters = new NavigationParameters();
            // Database access, the current user id and the image manager are created afresh on
            // each call.
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;
            var _imageManager = new ImageManager(Config.UserFilePath(myUserId));
            try
            {
                DiaryModel DiaryData;
                if (GalleryData.TrapGalleryItem.UserId == myUserId)
                {
                    // GetId is given the connection string and the user's photo directory path to
                    // load the stored entry.
                    DiaryData = await new DiaryModel().GetId(myUserId, GalleryData.TrapGalleryItem.DiaryId, dataUtil.ConnectionString, _imageManager.PhotoDirPath);
                }
                else
                {
                    DiaryData = new DiaryModel()
                    {
                        UserId = GalleryData.TrapGalleryItem.UserId,
                        DiaryId = GalleryData.TrapGalleryItem.DiaryId,
                        EntryDate = GalleryData.TrapGalleryItem.EntryDate,
                        ActionTypeEnum = ActionType.SetTrap,
                        PhotoIdList = GalleryData.TrapGalleryItem.PhotoIdList,
                        Lat = GalleryData.TrapGalleryItem.Lat,
                        Lng = GalleryData.TrapGalleryItem.Lng,
                        LatOriginal = GalleryData.TrapGalleryItem.LatOriginal,
                        LngOriginal = GalleryData.TrapGalleryItem.LngOriginal,
                        Memo = GalleryData.TrapGalleryItem.Memo,
                        WeatherTypeEnum = GalleryData.TrapGalleryItem.WeatherType,
                    };
                }
                // Parameters read by the DiaryPreview page; every call from here passes IsApplied
                // false, an empty Serial and SetTrapPreview as the origin.
                Parameters.Add("DiaryModel", DiaryData);
                Parameters.Add("IsApplied", false);
                Parameters.Add("Serial", "");
                Parameters.Add("FromView", "SetTrapPreview");
                await Nav.NavigateAsync("DiaryPreview", Parameters);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                // Only this failure path releases the guard inside the method.
                isNotOperation = false;
                return;
            }
        }

        DelegateCommand<object> _GoWorkDiaryListCommand;
        public DelegateCommand<object> GoWorkDiaryListCommand => _GoWorkDiaryListCommand ?? (_GoWorkDiaryListCommand = new DelegateCommand<object>(async (object obj) =>
        {
            var SelectedData = obj as SetTrapGalleryBlock;
            await WorkDiaryListExec(SelectedData);
        }));

        /// <summary>
        /// Opens WorkDiaryList for the entry's gallery model and names this page as the one to
        /// return to. Unlike TrapPreviewExec, it releases the guard after navigation whether or not
        /// navigation failed.
        /// </summary>
        async Task WorkDiaryListExec(SetTrapGalleryBlock GalleryData)
        {
            if (isNotOperation) return;
            isNotOperation = true;

            var Parameters = new NavigationParameters();
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;
            try
            {
                // Replaces a null IsLink with false before the model is passed on, so the next
                // page receives a concrete value.
                GalleryData.TrapGalleryItem.IsLink = GalleryData.TrapGalleryItem.IsLink.GetValueOrDefault();

                Parameters.Add("SetTrapGalleryModel", GalleryData.TrapGalleryItem);
                Parameters.Add("GoBackForm", "DiarySetTrapList");
                await Nav.NavigateAsync("WorkDiaryList", Parameters);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }

            isNotOperation = false;
        }
        #endregion

        #region field
        /// <summary>
        /// Marker icons shared by all instances; each constructor reloads them from the embedded
        /// resources.
        /// </summary>
        static List<BitmapDescriptor> MarkrIconBitmap { get; set; }
        /// <summary>
        /// A new instance is built on every read from the current platform.
        /// </summary>
        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());
        public bool _MapTypeIcon = true;
        /// <summary>
        /// True while the street map is shown; GoMapSelectCommand flips it together with MapType.
        /// </summary>
        public bool MapTypeIcon
        {
            get => _MapTypeIcon;
            set => SetProperty(ref _MapTypeIcon, value);
        }
        public MapType _MapType;
        public MapType MapType
        {
            get => _MapType;
            set => SetProperty(ref _MapType, value);
        }
        private MapSpan _region;
        /// <summary>
        /// Map area to show; methods set it and then raise MoveToRegion so the view can move the
        /// map.
        /// </summary>
        public MapSpan Region
        {
            get { return _region; }
            set { SetProperty(ref _region, value); }
        }
        private bool _IsNoTrap;
        /// <summary>
        /// True when the filtered list is empty or loading failed, with NoTrapLabelText holding the
        /// message to show.
        /// </summary>
        public bool IsNoTrap
        {
            get { return _IsNoTrap; }
            set { SetProperty(ref _IsNoTrap, value); }
        }

        private string _NoTrapLabelText = "";
        public string NoTrapLabelText
        {
            get { return _NoTrapLabelText; }
            set { SetProperty(ref _NoTrapLabelText, value); }
        }
        private List<Guid> _LinkUserList;
        /// <summary>
        /// Ids returned by the Web API as linked users; they are also stored in the role info as
        /// GroupUserIDList, which SearchAll passes to the local search.
        /// </summary>
        public List<Guid> LinkUserList
        {
            get { return _LinkUserList; }
            set { SetProperty(ref _LinkUserList, value); }
        }
        
        /// <summary>
        /// Pins shown on the map; ShowPins clears and refills it, and OnNavigatedTo replaces it
        /// with a new empty collection.
        /// </summary>
        public ObservableCollection<Pin> PinList { get; set; }
        public BraneNix.Lib.Core.Position nowPos { get; set; }

        private List<KeyValuePair<int, string>> _TrapStatusList;
        public List<KeyValuePair<int, string>> TrapStatusList
        {
            // Built once from Constant.TrapStatusLabel minus its first entry. Search treats key 1
            // as active traps and any other key as removed ones.
            get { return _TrapStatusList ?? (_TrapStatusList = Constant.TrapStatusLabel.ToList().Skip(1).ToList()); }
        }
        /// <summary>
        /// Starts on the same entry that TrapStatusList lists first.
        /// </summary>
        private KeyValuePair<int, string> _SelectedTrapStatus = Constant.TrapStatusLabel.Skip(1).First();
        public KeyValuePair<int, string> SelectedTrapStatus
        {
            get { return _SelectedTrapStatus; }
            set
            {
                SetProperty(ref _SelectedTrapStatus, value);
                // The refresh runs whenever isInited is true, even if the value did not change,
                // because the result of SetProperty is not checked. It rebuilds the filtered
                // blocks, redraws all pins with the map fitted to them, then raises PinChanged.
                if (isInited)
                {
                    if (SetTrapGalleryBlockData != null)
                        SetTrapGalleryBlockData.ToList().RemoveAll(_ => true);
                    SetTrapGalleryBlockData = Search();
                    ShowPins();
                    PinChanged?.Invoke(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Filter choices built by SearchAll: Guid.Empty for all owners, then the current user,
        /// then other owners sorted by name.
        /// </summary>
        private List<KeyValuePair<Guid?, string>> _TrapOwnerList;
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
                // Same refresh as SelectedTrapStatus. Search reads both selections, so the status
                // and owner filters always combine.
                if (isInited)
                {
                    if (SetTrapGalleryBlockData != null)
                        SetTrapGalleryBlockData.ToList().RemoveAll(_ => true);
                    SetTrapGalleryBlockData = Search();
                    ShowPins();
                    PinChanged?.Invoke(this, new EventArgs());
                }
            }
        }
        #endregion

        /// <summary>
        /// Navigates by absolute path, which in Prism replaces the navigation stack with
        /// Master/NavigationPage/DiaryList. Errors are swallowed, so the guard is always released.
        /// </summary>
        public async Task GoBackDiary()
        {
            if (isNotOperation) return;
            isNotOperation = true;

            try
            {
                await Nav.NavigateAsync($"/Master/NavigationPage/DiaryList");
            }
            catch
            {
            }
            isNotOperation = false;
        }

        public DiarySetTrapListViewModel(INavigationService navigationService,
            IPageDialogService dialogService,
                IUserDialogs acrDialog,
            IDialog aiDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;
            PinList = new ObservableCollection<Pin>();
            MarkrIconBitmap = LoadBitmapDescriptors();
        }

        /// <summary>
        /// Resets the screen state on each arrival. A new navigation forces a sync attempt and
        /// starts on the first status and owner. A return from another page syncs only when the
        /// server was online and the sync flag is set, then restores the previous owner filter and
        /// pin.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            var mode = parameters.GetNavigationMode();

            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var defaultList = dataUtil.CurrentUserDefault;
            bool SyncFlg = false;
            // User default key 1 holds the sync flag only when it is a bool; any other value
            // leaves it false.
            if (defaultList.Default.ContainsKey(1) && defaultList.Default[1] is bool)
            {
                SyncFlg = (bool)defaultList.Default[1];
            }
           
            if (dataUtil.CurrentUserRoleInInfo.isServerOnline)
            {
                Title = "わな設置状況";
            }
            else
            {
                Title = "わな設置状況(未接続)";
            }
            // Turned off first, so the property assignments that follow do not trigger searches
            // until the code chooses to enable them.
            isInited = false;
            NoTrapLabelText = "";
            IsNoTrap = false;
            isNotOperation = false;

            // A fresh collection each time; ShowPins fills it when the owner filter is set below.
            PinList = new ObservableCollection<Pin>();

            if (mode == NavigationMode.New)
            {
                try
                {
                    await GetSetTrapGalleryBlockList(true);
                }
                catch { }
                // SelectedTrapStatus is set while isInited is still false, so it only stores the
                // value. isInited is enabled just before the owner assignment, so that single
                // assignment runs Search and ShowPins. With no owner list, the empty pair is used.
                SelectedTrapStatus = TrapStatusList.First();
                isInited = true; 
                SelectedTrapOwner = TrapOwnerList != null ? TrapOwnerList.First() : new KeyValuePair<Guid?, string>(); 
            }
            else
            {
                try
                {
                    await GetSetTrapGalleryBlockList(false);
                }
                catch { }

                // Same owner-restore sequence as RedoCommand.
                isInited = false;
                var OwnerCheck = SelectedTrapOwner.Key;
                SelectedTrapOwner = new KeyValuePair<Guid?, string>();
                isInited = true;
                var owner = TrapOwnerList.Where(d => d.Key == OwnerCheck);
                if (owner.Any())
                {
                    SelectedTrapOwner = owner.First();
                }
                else
                {
                    SelectedTrapOwner = TrapOwnerList.First();
                }
                // Reselects the remembered trap, as in RedoCommand.
                PinTapExec(SelestPin);
            }
            base.OnNavigatedTo(parameters);
            isNotOperation = false;
            // Raised last, so the view moves to whatever Region was left set by ShowPins or
            // Initialize.
            MoveToRegion?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Prism calls IInitialize before OnNavigatedTo. This method blocks on a background task
        /// that reads the last known GPS location, otherwise takes the first existing pin,
        /// otherwise keeps the fixed fallback coordinates. It then centres a 0.05 by 0.05 degree
        /// region there.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            bool GPSFlg = false;
            Location LatestLocation = new Location(35.360626, 138.727363);

            try
            {
                Task.Run(async () =>
                {
                    if (await DeviceUtil.GpsDeviceStatus())
                    {
                        try
                        {
                            var location = await DeviceUtil.GetLatestLocation();
                            if (location != null)
                            {
                                // GPSFlg is set only when a non-null location arrives; an
                                // exception from the lookup leaves it false.
                                LatestLocation = location;
                                GPSFlg = true;
                            }

                        }
                        catch {; }
                    }
                    if (!GPSFlg)
                    {
                        // Without GPS, the first pin's coordinates replace the fallback when any
                        // pins exist.
                        if (PinList.Any())
                        {
                            var Pin = PinList.First();
                            LatestLocation.Latitude = Pin.Position.Latitude;
                            LatestLocation.Longitude = Pin.Position.Longitude;
                        }
                    }
                }).Wait();
            }
            catch { }

            if (!GPSFlg)
            {
                // Not awaited, so the region below is applied while the alert is still open.
                _ = Dialog.DisplayAlertAsync("アラート", "GPSにアクセスできません\r\n設定を見直してください。", "OK");
            }

            try
            {
                MapSpan region = new MapSpan(new Position(LatestLocation.Latitude, LatestLocation.Longitude), 0.05, 0.05);
                Region = region;
                MoveToRegion?.Invoke(this, new EventArgs());
            }
            catch (Exception ex) {

                System.Diagnostics.Debug.WriteLine(ex.Message); 
            }
        }

        /// <summary>
        /// Optionally syncs shared trap data with the Web API, records the online state, then
        /// reloads all entries from the local database into SetTrapGalleryBlockDataAll. With retry
        /// true a sync is attempted even when offline or when the sync flag is off; with retry
        /// false both must be set.
        /// </summary>
        public async Task GetSetTrapGalleryBlockList(bool retry = false)
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;
            var RoleInInfo = dataUtil.CurrentUserRoleInInfo;
            var defaultList = dataUtil.CurrentUserDefault;
            bool SyncFlg = false;
            if (defaultList.Default.ContainsKey(1) && defaultList.Default[1] is bool)
            {
                SyncFlg = (bool)defaultList.Default[1];
            }

            bool updateFlg = true;

            // Non-short-circuit ORs: with retry false, this needs isServerOnline and SyncFlg both
            // true; with retry true it always passes.
            if ((dataUtil.CurrentUserRoleInInfo.isServerOnline | retry) && (SyncFlg | retry))
            {
                try
                {
                    // Every failure in this block is turned into a plain exception and lands in
                    // the outer catch, which shows one alert and marks the server offline.
                    if (DeviceUtil.IsConnectingNetwork)
                    {
                        using (AcrDialog.Loading("共有データ取得中...", null, null, true, MaskType.Gradient))
                        {
                            if (DeviceUtil.CheckConnectingNetwork())
                            {
                                RoleInInfo.isServerOnline = true;
                                try
                                {
                                    // 送信データがあるか
                                    if (RoleInInfo.SetTrapUnsentList.Any() || RoleInInfo.WorkDiaryUnsentList.Any())
                                    {
                                        // Pending set-trap or work-diary entries are uploaded
                                        // before anything is downloaded; a failed upload aborts
                                        // the whole sync.
                                        bool syncFlg = await DataSyncUtil.SyncDataUpload(myUserId, false);
                                        if (syncFlg)
                                        {
                                            RoleInInfo.isServerOnline = true;
                                        }
                                        else
                                        {
                                            throw new Exception();
                                        }
                                    }
                                    // Only linked data newer than the latest stored link date is
                                    // requested, for the user ids present in the local database.
                                    DateTime lastUpDate = new SetTrapGalleryModel().GetLinkLastDate(dataUtil.ConnectionString);
                                    List<Guid> userList = UserAccountExtensions.GetAllUseID(dataUtil.ConnectionString);

                                    SetTrapApi Api = new SetTrapApi(Config.WebApiBaseUrl, Config.ApiKey);
                                    LinkUserList = await Api.GetLinkUsersList(myUserId);
                                    // The linked users are saved into the role info at this point,
                                    // before the download, so they are kept even if a later step
                                    // fails.
                                    RoleInInfo.GroupUserIDList = LinkUserList; ;
                                    dataUtil.CurrentUserRoleInInfo = RoleInInfo;
                                    List<SetTrapGalleryModel> updateData = await Api.GetLinkSetTrapList(myUserId, userList, lastUpDate);

                                    try
                                    {
                                        // A failure here is the only case that sets updateFlg
                                        // false, which keeps the sync flag set for the next
                                        // attempt.
                                        new SetTrapGalleryModel().AddLinkData(updateData, myUserId, userList, dataUtil);
                                    }
                                    catch (Exception ex)
                                    {
                                        // The error text from AddLinkData is shown to the user
                                        // before the sync is abandoned.
                                        await Dialog.DisplayAlertAsync("アラート", "更新中にエラーがありました。\r\nERR=" + ex.Message, "OK");
                                        updateFlg = false;
                                    }
                                    if (updateFlg)
                                    {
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
                    // One alert covers any sync failure; the screen then shows the data already in
                    // the local database.
                    await Dialog.DisplayAlertAsync("アラート", "データ通信が出来ませんでした。\r\n以前のネット接続時状態のデータで表示します。\r\nまた、巡回日誌等のデータの送信は出来ません。", "OK");
                    RoleInInfo.isServerOnline = false;
                }
            }
            // updateFlg is still true after a skipped sync or a network failure, so the sync flag
            // in user default key 1 is cleared in those cases too.
            if (updateFlg)
            {
                defaultList.Default[1] = false;
                dataUtil.CurrentUserDefault = defaultList;
            }

            // Stored again so that the title check below reads the final isServerOnline value,
            // whichever branch set it.
            dataUtil.CurrentUserRoleInInfo = RoleInInfo;

            if (dataUtil.CurrentUserRoleInInfo.isServerOnline)
            {
                Title = "わな設置状況";
            }
            else
            {
                Title = "わな設置状況（未接続）";
            }

            NoTrapLabelText = "";
            IsNoTrap = false;

            // Only the unfiltered list is refreshed here; callers apply the filters afterward by
            // setting SelectedTrapStatus or SelectedTrapOwner.
            SetTrapGalleryBlockDataAll = SearchAll();
        }

        /// <summary>
        /// Reads entries from the local database for the current user and the group user ids, and
        /// rebuilds TrapOwnerList from them. On a read error, the message goes to NoTrapLabelText
        /// and the previous owner list is kept.
        /// </summary>
        private List<SetTrapGalleryModel> SearchAll()
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;
            var roleInInfo = dataUtil.CurrentUserRoleInInfo;
            var _imageManager = new ImageManager(Config.UserFilePath(myUserId));

            List<SetTrapGalleryModel> searchResult = new List<SetTrapGalleryModel>();

            try
            {
                searchResult = new SetTrapGalleryModel().SearchList(myUserId, roleInInfo.GroupUserIDList, dataUtil.ConnectionString, _imageManager.PhotoDirPath).ToList();
                var OwnerList = new List<KeyValuePair<Guid?, string>>();
                OwnerList.Add(new KeyValuePair<Guid?, string>(Guid.Empty, "すべて"));
                OwnerList.Add(new KeyValuePair<Guid?, string>(myUserId, "自分のわな"));

                if (searchResult.Any())
                {
                    var OwnerList2 = new List<KeyValuePair<Guid?, string>>();
                    // Other owners are added once per UserId, keeping the OwnerName of the first
                    // entry seen. For example, three entries from one other user yield a single
                    // owner item.
                    searchResult.ForEach(item =>
                    {
                        if (item.UserId != myUserId)
                        {
                            var data = new KeyValuePair<Guid?, string>(item.UserId, item.OwnerName);
                            if (!OwnerList2.Where(d => d.Key == item.UserId).Any()) OwnerList2.Add(data);
                        }
                    });
                    OwnerList.AddRange(OwnerList2.OrderBy(d => d.Value));
                }
                // Assigned only when the read succeeds.
                TrapOwnerList = OwnerList;

            }
            catch (Exception ex)
            {
                var ErrorMessage = ex.Message;
                NoTrapLabelText = $"データ読込中にエラー：" + ErrorMessage;
                IsNoTrap = true;
            }

            if (!searchResult.Any())
            {
                NoTrapLabelText = $"「わな設置日誌」の情報はありません。";
                IsNoTrap = true;
            }
            return searchResult;
        }

        /// <summary>
        /// Filters SetTrapGalleryBlockDataAll by the selected status and owner, and wraps each
        /// match in a new block with MapPinStatus false. Key 1 keeps active traps, newest entry
        /// date first; other keys keep removed traps, newest removal first. CreatedTime breaks ties
        /// in both cases, and an owner of Guid.Empty means no owner filter.
        /// </summary>
        private ObservableCollection<SetTrapGalleryBlock> Search()
        {

            NoTrapLabelText = "";
            IsNoTrap = false;

            var SearchData = SelectedTrapStatus.Key != 1;
            var Owner = SelectedTrapOwner.Key;

            ObservableCollection<SetTrapGalleryBlock> result = new ObservableCollection<SetTrapGalleryBlock>();
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;

            try
            {
                List<SetTrapGalleryModel> searchResult = SetTrapGalleryBlockDataAll;

                if (searchResult.Any())
                {
                    if (SearchData)
                    {
                        if (Owner == Guid.Empty)
                        {
                            searchResult = searchResult
                            .Where(d => d.IsRemoved == true)
                            .OrderByDescending(d => d.ReMoveDate)
                            .ThenByDescending(d => d.CreatedTime)
                            .ToList();
                        }
                        else
                        {
                            searchResult = searchResult
                                .Where(d => d.IsRemoved == true && d.UserId == Owner)
                                .OrderByDescending(d => d.ReMoveDate)
                                .ThenByDescending(d => d.CreatedTime)
                                .ToList();
                        }
                    }
                    else
                    {
                        if (Owner == Guid.Empty)
                        {
                            searchResult = searchResult
                                    .Where(d => d.IsRemoved == false)
                                    .OrderByDescending(d => d.EntryDate.Date)
                                    .ThenByDescending(d => d.CreatedTime)
                                    .ToList();
                        }
                        else
                        {
                            searchResult = searchResult
                                    .Where(d => d.IsRemoved == false && d.UserId == Owner)
                                    .OrderByDescending(d => d.EntryDate.Date)
                                    .ThenByDescending(d => d.CreatedTime)
                                    .ToList();
                        }
                    }
                }
                if (searchResult.Any())
                    searchResult.ForEach(item =>
                    {
                        // Each model is stamped with the current user id before it is wrapped.
                        item.MyUserId = myUserId;
                        result.Add(new SetTrapGalleryBlock(item, false));
                    });
            }
            catch (Exception ex)
            {
                // A failure is only logged; whatever blocks were added before it are still
                // returned.
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }

            if (!result.Any())
            {
                NoTrapLabelText = $"「わな設置日誌」の情報はありません。";
                IsNoTrap = true;
            }
            else
            {
                IsNoTrap = false;
            }

            return result;
        }

        /// <summary>
        /// Waits the given number of milliseconds, then runs the action in the continuation.
        /// </summary>
        protected async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute();
        }

        /// <summary>
        /// Looks up photos by id in the local database for the current user, and returns them as a
        /// list.
        /// </summary>
        private IEnumerable<PhotoModel> SearchPhoto(Guid PhotoId)
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;

            return new PhotoModel().SearchPhotoId(myUserId, PhotoId, dataUtil.ConnectionString).ToList();
        }

        ObservableCollection<SetTrapGalleryBlock> _SetTrapGalleryBlockData;
        /// <summary>
        /// Filtered blocks shown in the list; replaced by a new collection on each Search.
        /// </summary>
        public ObservableCollection<SetTrapGalleryBlock> SetTrapGalleryBlockData
        {
            get { return _SetTrapGalleryBlockData; }
            set { SetProperty(ref _SetTrapGalleryBlockData, value); }
        }
        List<SetTrapGalleryModel> _SetTrapGalleryBlockDataAll;
        /// <summary>
        /// Unfiltered entries from the last SearchAll; Search filters this list without touching
        /// the database.
        /// </summary>
        public List<SetTrapGalleryModel> SetTrapGalleryBlockDataAll
        {
            get { return _SetTrapGalleryBlockDataAll; }
            set { SetProperty(ref _SetTrapGalleryBlockDataAll, value); }
        }

        Pin _MapSelectPin;
        /// <summary>
        /// Pin chosen by the last PinTapExec, or null after a deselection.
        /// </summary>
        public Pin MapSelectPin
        {
            get { return _MapSelectPin; }
            set { SetProperty(ref _MapSelectPin, value); }
        }

        /// <summary>
        /// Rebuilds PinList from the filtered blocks and sets Region. With no TapPosition the
        /// region fits every pin; with one, it is a 3 km radius around that point.
        /// </summary>
        private void ShowPins(Position? TapPosition = null)
        {
            try
            {
                PinDataList.RemoveAll(_ => true);
                if (SetTrapGalleryBlockData.Any())
                {

                    SetTrapGalleryBlockData.ToList().ForEach(item =>
                    {
                        // Entries at exactly 0,0 are skipped here; the loop below also drops any
                        // entry whose latitude or longitude is not positive.
                        if (item.TrapGalleryItem.Lat != 0 || item.TrapGalleryItem.Lng != 0)
                        {
                            PinDataList.Add(new PinListModel(item.TrapGalleryItem));
                        }
                    });
                }

                PinList.Clear();
                if (PinDataList.Count == 0)
                {
                    // No usable coordinates, so the default region is used and PinList stays
                    // empty; MoveToRegion is not raised on this path.
                    Region = DeviceUtil.regionInit;
                    return;
                }

                ObservableCollection<BraneNix.Lib.Core.Position> posList = new ObservableCollection<BraneNix.Lib.Core.Position>();

                ObservableCollection<Pin> ListPins = new ObservableCollection<Pin>();
                PinDataList.ForEach(item =>
                {
                    if (item.Lat > 0 && item.Lng > 0)
                    {
                        // Tag holds the DiaryId, which PinTapExec compares as a string to find the
                        // selected pin.
                        ListPins.Add(new Pin()
                        {
                            Label = item.SetupLocationName,
                            Tag = item.Id,
                            Position = new Position(item.Lat, item.Lng),
                            Icon = MarkrIconBitmap[0]
                        });

                        posList.Add(new BraneNix.Lib.Core.Position(item.Lat, item.Lng));
                    }
                });

                if (TapPosition == null)
                {
                    // The merged and limited points give the bounds that the map must show.
                    var points = MapUtil.CalcLimits(MapUtil.MergePoints(posList, null));
                    List<Position> mapPosList = new List<Position>();
                    points.ToList().ForEach(pos =>
                    {
                        mapPosList.Add(new Position(pos.Lat, pos.Lng));
                    });
                    MapSpan NewSpan = MapSpan.FromBounds(Bounds.FromPositions(mapPosList));
                    double zoom = 0.9;
                    double longitudeZoom;
                    double latitudeZoom;

                    // Steps zoom from 1.0 by 0.1 until the width of one tile in degrees, 360 /
                    // 2^zoom, drops below the latitude span, stopping after 18.0. The value kept
                    // is twice that tile width. For a 1 degree span the loop stops near zoom 8.5,
                    // since 360 / 2^8.5 is about 0.994, and longitudeZoom becomes 360 / 2^7.5,
                    // about 1.99. Very small spans end at about 0.0026.
                    while (zoom <= 18)
                    {
                        zoom += 0.1;

                        if (360.0 / Math.Pow(2, zoom) < NewSpan.LatitudeDegrees) break;
                    }

                    longitudeZoom = 360.0 / Math.Pow(2, zoom - 1);  /* 画像の横幅に対して、緯度の幅はどのくらい */

                    zoom = 0.9;

                    // Same search for the longitude span; this result is stored in latitudeZoom.
                    while (zoom <= 18)
                    {
                        zoom += 0.1;

                        if (360.0 / Math.Pow(2, zoom) < NewSpan.LongitudeDegrees) break;
                    }

                    latitudeZoom = 360.0 / Math.Pow(2, zoom - 1);  /* 画像の縦幅に対して、経度の幅はどのくらい */

                    // Reached when every entry with coordinates has a non-positive latitude or
                    // longitude; the default region is used and no pins are added.
                    if (!ListPins.Any())
                    {
                        Region = DeviceUtil.regionInit;
                        return;
                    }
                    // The value derived from the latitude span is passed as the latitude degrees,
                    // and the one from the longitude span as the longitude degrees. The map
                    // therefore shows a little under twice the bounds around their centre.
                    Region = new MapSpan(NewSpan.Center, longitudeZoom, latitudeZoom);
                    MoveToRegion?.Invoke(this, new EventArgs());
                }
                else
                {
                    // Only the centre of this 0.01 span is used; the next line replaces it with a
                    // 3 km radius around the tapped point.
                    var region = new MapSpan(TapPosition.GetValueOrDefault(), 0.01, 0.01);
                    region = MapSpan.FromCenterAndRadius(region.Center, Distance.FromKilometers(3));
                    Region = region;
                    MoveToRegion?.Invoke(this, new EventArgs());
                }
                // Pins are published only after Region has been set.
                ListPins.ToList().ForEach(item =>
                {
                    PinList.Add(item);
                });
            }
            catch (Exception ex) 
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
             }
        }

        /// <summary>
        /// Creates one BitmapDescriptor per MarkerAssets entry, in list order, from the assembly's
        /// embedded resources.
        /// </summary>
        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            var assembly = typeof(DiarySetTrapListViewModel).GetTypeInfo().Assembly;
            List<BitmapDescriptor> returnData = new List<BitmapDescriptor>();
            returnData.AddRange(MarkerAssets.Select(fileName => BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));
            return returnData;
        }

        /// <summary>
        /// Returns the manifest resource stream for the name exactly as given.
        /// </summary>
        private Stream GetResourceStream(string fileName)
        {
            var assembly = typeof(DiarySetTrapListViewModel).GetTypeInfo().Assembly;
            return assembly.GetManifestResourceStream(fileName);
        }

        /// <summary>
        /// Raised after the filtered list or the pin selection changes.
        /// </summary>
        public event EventHandler PinChanged;
        /// <summary>
        /// Raised after Region is set, so the view can move the map.
        /// </summary>
        public event EventHandler MoveToRegion;

        #region Command

        DelegateCommand _GoMapSelectCommand;
        public DelegateCommand GoMapSelectCommand => _GoMapSelectCommand ?? (_GoMapSelectCommand = new DelegateCommand(() =>
        {
            // Toggles between the street and hybrid maps; MapTypeIcon is true exactly when the
            // street map is set.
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

        DelegateCommand<SetTrapGalleryBlock> _ListPinTap;
        public DelegateCommand<SetTrapGalleryBlock> ListPinTap => _ListPinTap ?? (_ListPinTap = new DelegateCommand<SetTrapGalleryBlock>((model) =>
        {
            // The tapped block is remembered before toggling, so PinTapExec can clear SelestPin
            // when the tap is a deselection.
            SelestPin = model;
            PinTapExec(model);
        }));

        /// <summary>
        /// Toggles the map selection for one entry. If that entry's block already has MapPinStatus
        /// set, the flag is cleared and the pins are redrawn to fit all with unselected icons.
        /// Otherwise the map centres on the entry, its pin gets the selected icon and only its
        /// block is marked. PinChanged is raised before MapSelectPin is updated.
        /// </summary>
        public void PinTapExec(SetTrapGalleryBlock model)
        {
            if (model == null) return;
            Guid tag = model.TrapGalleryItem.DiaryId;
            Pin selectPin = new Pin();

            bool SetFlg = true;
            SetTrapGalleryBlockData.ToList().ForEach(item => 
            {
                // Finding the entry already selected means this tap is a deselection, so SetFlg
                // turns false and the fit-all branch runs.
                if ((item.TrapGalleryItem.DiaryId == model.TrapGalleryItem.DiaryId)&& item.MapPinStatus)
                {
                    SetFlg = false;
                    item.MapPinStatus = false;
                    SelestPin = null;

                }
            });

            if (SetFlg)
            {
                Position pos = new Position(model.TrapGalleryItem.Lat, model.TrapGalleryItem.Lng);
                // ShowPins runs first because it replaces every Pin object; the icons below must
                // be set on the new pins.
                ShowPins(pos);
                PinList.ToList().ForEach(item =>
                {
                   if( item.Type != PinType.Generic)
                        item.Type = PinType.Generic;
                    // Tags are compared as strings, matching the DiaryId stored as the Tag in
                    // ShowPins.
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
                // Leaves MapPinStatus true only on the block of the tapped entry.
                SetTrapGalleryBlockData.ToList().ForEach(item => 
                {
                    if (item.MapPinStatus)
                    {
                        if (item.TrapGalleryItem.DiaryId != model.TrapGalleryItem.DiaryId )
                        {
                            item.MapPinStatus = false;
                        }
                    }
                    else { 
                        if (item.TrapGalleryItem.DiaryId == model.TrapGalleryItem.DiaryId)
                            item.MapPinStatus = true;
                    }
                });
            }
            else 
            {
                // Redraws with the map fitted to all pins, then gives every pin the unselected
                // icon.
                ShowPins();
                PinList.ToList().ForEach(item =>
                {
                    if (item.Type != PinType.Generic)
                        item.Type = PinType.Generic;
                    item.Icon = MarkrIconBitmap[0];
                });
                selectPin = null;
            }
            // Raised in both branches, once the pin icons and block flags are final.
            PinChanged?.Invoke(this, new EventArgs());
            MapSelectPin = selectPin;
        }
        #endregion

        /// <summary>
        /// List row: a gallery model plus a bindable flag that says whether its pin is the selected
        /// one.
        /// </summary>
        public class SetTrapGalleryBlock : BindableBase
        {
            SetTrapGalleryModel _TrapGalleryItem;
            public SetTrapGalleryModel TrapGalleryItem
            {
                get { return _TrapGalleryItem; }
                set { SetProperty(ref _TrapGalleryItem, value); }
            }
            bool _MapPinStatus;
            public bool MapPinStatus
            {
                get { return _MapPinStatus; }
                set { SetProperty(ref _MapPinStatus, value); }
            }

            /// <summary>
            /// pin sets the initial MapPinStatus; Search always passes false.
            /// </summary>
            public SetTrapGalleryBlock(SetTrapGalleryModel TrapData, bool pin)
            {
                TrapGalleryItem = TrapData;
                MapPinStatus = pin;
            }

        }
        /// <summary>PIN用</summary>
        public class PinListModel
        {
            /// <summary>
            /// Holds the DiaryId, which ShowPins uses as the map pin's Tag.
            /// </summary>
            public Guid Id { get; set; }

            /// <summary>(Level2 Unit) 更新日時</summary>
           public DateTime Timestamp { get; set; }

            public double Lat { get; set; }
            public double Lng { get; set; }
            public string SetupLocationName { get; set; }

            public PinListModel()
            {
            }
            /// <summary>
            /// Copies the fields one pin needs. The label joins the setup location and the owner
            /// name, so location A owned by B gives A(B).
            /// </summary>
            public PinListModel(SetTrapGalleryModel TrapData)
            {
                Id = TrapData.DiaryId;
                Timestamp = TrapData.DataTimestamp;
                Lat = TrapData.Lat;
                Lng = TrapData.Lng;
                SetupLocationName = TrapData.SetupLocationName + "(" + TrapData.OwnerName+")";
            }
        }

    }
}
