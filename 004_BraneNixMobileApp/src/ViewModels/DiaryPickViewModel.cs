/*
 * Backs a page that lists the user's diary entries still open for a new request next to a map of
 * their locations. When the page is first reached, it fetches the user's request routes and leaves
 * if there are none. On every arrival it loads diaries from the past year from the local database
 * and drops those whose latest request is in a non-128 status. ShowPins then turns the listed
 * diaries into map pins and fits the visible region to them. Tapping a list image highlights its
 * pin and zooms to it, and tapping the entry opens the edit page with the diary and the route
 * list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Navigation;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ExifLib;
using Xamarin.Essentials;
using Acr.UserDialogs;
using AiForms.Dialogs.Abstractions;

using BraneNix.Lib.Core;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using System.Net.Http;
using Prism.Services;
using Xamarin.Forms.GoogleMaps;
using Plugin.InputKit.Shared.Controls;
using Newtonsoft.Json.Converters;
using System.Collections;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Bound view model; PinChanged is raised whenever pins or the region are rebuilt, so the view
    /// can redraw the map.
    /// </summary>
    public class DiaryPickViewModel : ViewModelBase, IInitialize
    {
        public static readonly string DiaryPickParameter = "DiaryPick";
        public static readonly string ParamKey = "DiaryMapParms";
        private readonly Guid CurrentUserId;
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;
        public DiaryPickViewModel(INavigationService navigationService
            , IPageDialogService dialogService
            , IUserDialogs acrDialog
            , IDialog aiDialog
            ) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;

            PinList = new ObservableCollection<Pin>();
            // Icons are loaded into a static list on every construction; index 0 is the normal pin
            // icon and index 1 marks the tapped diary.
            MarkrIconBitmap = LoadBitmapDescriptors();
                  
            // The user id is read once here from the local login record and used for the route
            // lookup; the helper methods reread it themselves.
            var um = new DataUtil(Config.DatabaseFilePath);
            CurrentUserId = um.CurrentLoggedInInfo.UserId;
        }

        #region Property

        private bool IsInited;

        /// <summary>
        /// Set when DiaryTap starts navigating and cleared only at the end of OnNavigatedTo, so
        /// repeated taps cannot push the edit page twice.
        /// </summary>
        private bool isNotOperation;

        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }

        private ObservableCollection<RequestRouteModel> _RequestRouteList;

        public ObservableCollection<RequestRouteModel> RequestRouteList
        {
            // Lazily created so bindings never see null before the first load.
            get => _RequestRouteList ?? (_RequestRouteList = new ObservableCollection<RequestRouteModel>());
            set => SetProperty(ref _RequestRouteList, value);
        }

        private ObservableCollection<DiaryListViweModel> _GalleryList;

        public ObservableCollection<DiaryListViweModel> GalleryList
        {
            get => _GalleryList ?? (_GalleryList = new ObservableCollection<DiaryListViweModel>());
            set => SetProperty(ref _GalleryList, value);
        }

        private DiaryMapParams _Param;

        public DiaryMapParams Param
        {
            get => _Param;
            set => SetProperty(ref _Param, value);
        }

        /// <summary>
        /// Bindable holder for a time window and an optional action type, each raising change
        /// notification through SetProperty.
        /// </summary>
        public class DiaryMapParams : BindableBase
        {
            private string _TimeString;
            private DateTime _TimeSpanStart;
            private DateTime _TimeSpanEnd;

            private ActionType? _SelectedActionType;
            public string TimeString
            {
                get => _TimeString;
                set => SetProperty(ref _TimeString, value);
            }
            public DateTime TimeSpanStart
            {
                get => _TimeSpanStart;
                set
                {
                    SetProperty(ref _TimeSpanStart, value);
                }
            }
            public DateTime TimeSpanEnd
            {
                get => _TimeSpanEnd;
                set
                {
                    SetProperty(ref _TimeSpanEnd, value);
                }
            }

            public ActionType? SelectedActionType
            {
                get => _SelectedActionType;
                set => SetProperty(ref _SelectedActionType, value);
            }
        }

        public ObservableCollection<Pin> PinList { get; set; }

        /// <summary>
        /// Starts at the app's default region until ShowPins computes one from the diary positions
        /// or the device location.
        /// </summary>
        private MapSpan _region = DeviceUtil.regionInit;

        public MapSpan Region
        {
            get
            {
                return _region;
            }
            set
            {
                SetProperty(ref _region, value);

            }
        }

        public MapType _MapType;
        public MapType MapType
        {
            get { return _MapType; }
            set { SetProperty(ref _MapType, value); }
        }

        public bool _MapTypeIcon = true;
        public bool MapTypeIcon
        {
            get { return _MapTypeIcon; }
            set { SetProperty(ref _MapTypeIcon, value); }
        }

        private string _MapStr;
        public string MapStr
        {
            get { return _MapStr; }
            set { SetProperty(ref _MapStr, value); }
        }

        #endregion Property

        #region Command

        private DelegateCommand _GoMapSelectCommand;

        /// <summary>
        /// Toggles between street and hybrid maps; MapTypeIcon true always pairs with Street, so
        /// the icon tracks the current map type.
        /// </summary>
        public DelegateCommand GoMapSelectCommand =>
            _GoMapSelectCommand ?? (_GoMapSelectCommand = new DelegateCommand(() =>
            {
                if (MapTypeIcon)
                {
                    MapTypeIcon = false; MapType = MapType.Hybrid;
                }
                else
                {
                    MapTypeIcon = true; MapType = MapType.Street;
                }
            }));

        private DelegateCommand<DiaryListViweModel> _ImageTap;

        public DelegateCommand<DiaryListViweModel> ImageTap =>
            _ImageTap ?? (_ImageTap = new DelegateCommand<DiaryListViweModel>(async (model) =>
            {
                // Pins carry the diary id in Tag, so the tapped row is matched to its pin by
                // comparing string forms of the ids.
                Guid tag = model.DiaryList.DiaryId;
                var resetFlg = false;

                // Every pin is reset to the generic type and the normal icon, except the tapped
                // one, whose icon flips; if it was already highlighted, the tap counts as a
                // deselect and resetFlg is set.
                PinList.ToList().ForEach(item =>
                {
                    if (item.Type != PinType.Generic)
                    {
                        item.Type = PinType.Generic;
                    }
                    if (item.Tag.ToString() == tag.ToString())
                    {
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

                // Clears the highlight flag on the row tapped before, found by reference equality
                // of its DiaryModel, since GalleryList may have been rebuilt since then.
                if (DiaryLisrTapedCell != null)
                {
                    if (GalleryList.FirstOrDefault(d => d.DiaryList == DiaryLisrTapedCell.DiaryList) != null)
                    {
                        GalleryList.FirstOrDefault(d => d.DiaryList == DiaryLisrTapedCell.DiaryList).MapPinStatus = false;
                    }
                }

                // On deselect ShowPins rebuilds every pin with the normal icon and refits the
                // region to all of them; otherwise only the region moves to the tapped diary, and
                // the pins keep the icons set above.
                if (resetFlg)
                {
                    model.MapPinStatus = false;
                    await ShowPins();
                }
                else
                {
                    model.MapPinStatus = true;
                    await ShowPins(model);
                }

                DiaryLisrTapedCell = model;
                PinChanged?.Invoke(this, new EventArgs());

            }));

        private DiaryListViweModel DiaryLisrTapedCell { get; set; }

        private DelegateCommand<DiaryListViweModel> _DiaryTap;

        public DelegateCommand<DiaryListViweModel> DiaryTap =>
            _DiaryTap ?? (_DiaryTap = new DelegateCommand<DiaryListViweModel>((model) =>
            {
                // Ignores taps while a navigation is already in progress.
                if(isNotOperation)
                {
                    return;
                }

                isNotOperation = true;
                NavigationParameters p = new NavigationParameters();
                p.Add("DiaryModel", model.DiaryList);
                // The edit page receives the routes fetched on first arrival along with the tapped
                // diary.
                p.Add("RequestRouteList", RequestRouteList);

                // Not awaited; isNotOperation stays true until this page is shown again and
                // reloads.
                Nav.NavigateAsync("MyRequestEdit", p);

            }));


        #endregion

        #region INavigation

        public event EventHandler PinChanged;

        public async void Initialize(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Runs on first arrival and again on returning from the edit page; only the first arrival
        /// fetches routes, while the list and pins reload every time.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            var navigationMode = parameters.GetNavigationMode();

            // The search window runs from one year before now to one day after, both from
            // TimeUtil.JstNow.
            DateTime TimeSpanStart = TimeUtil.JstNow().AddYears(-1);
            DateTime TimeSpanEnd = TimeUtil.JstNow().AddDays(1);

            if (navigationMode == NavigationMode.New)
            {
                try
                {
                    var CatchRoute = await new RequestApi(Config.WebApiBaseUrl, Config.ApiKey).GetRequestRoutes(CurrentUserId);

                    // With no routes the edit page has nothing to offer, so the user is alerted
                    // and sent back before any diary loading.
                    if (!CatchRoute.Any())
                    {
                        await Dialog.DisplayAlertAsync("アラート", "申請のルートが登録されていません。", "OK");
                        await Nav.GoBackAsync();
                        return;
                    }

                    RequestRouteList.Clear();
                    CatchRoute.ToList().ForEach(item =>
                    {
                        RequestRouteList.Add(item);
                    });
                }
                catch (Exception e)
                {
                    // Any failure of the route request is treated like an empty result: log,
                    // alert, go back.
                    Trace.TraceError(e.Message);
                    await Dialog.DisplayAlertAsync("エラー", "申請ルート情報を取得できませんでした。", "OK");
                    await Nav.GoBackAsync();
                    return;
                }
            }

            ObservableCollection<DiaryListViweModel> ListData = new ObservableCollection<DiaryListViweModel>();

            // The loading dialog stays up for the search, the request fetch and pin building, and
            // the using block closes it even if they throw.
            using (var progress = AcrDialog.Loading("データ読込中...", null, null, true, MaskType.Clear))
            {
                var DiaryDataList = await Search(TimeSpanStart, TimeSpanEnd);
                var RequesMyListData = await BonusRequesSearch();
                var MyList = RequesMyListData;

                // A diary with no request is listed; a diary with requests is listed only if its
                // most recently updated request has Status 128, and is dropped otherwise. Every
                // row starts with MapPinStatus false.
                DiaryDataList.ToList().ForEach(Item =>
                {
                    var t = MyList.Where(d => d.DiaryId == Item.DiaryId).ToList();

                    if (!t.Any())
                    {
                        ListData.Add(new DiaryListViweModel(Item, false));
                    }
                    else
                    {
                        // Always true here, because the empty case was handled above.
                        if (t.Any())
                        {
                            if (t.OrderByDescending(d => d.LastUpdatedTime).FirstOrDefault().Status == 128)
                            {
                                ListData.Add(new DiaryListViweModel(Item, false));
                            }
                        }
                    }
                });

                GalleryList = ListData;
                // A new collection is assigned before ShowPins, which clears and fills it when the
                // diaries have positions.
                PinList = new ObservableCollection<Pin>();
                IsInited = true;

                await ShowPins();
                // Re-enables DiaryTap only after the reload finishes.
                isNotOperation = false;
            }

            base.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// Reads the user's records for the window from the local database, fills each with
        /// small-size photo ids, and returns them newest entry date first, ties broken by newer
        /// creation time.
        /// </summary>
        async Task<IEnumerable<DiaryModel>> Search(DateTime Start, DateTime End)
        {
            var um = new DataUtil(Config.DatabaseFilePath);
            var CurrentUserId = um.CurrentLoggedInInfo.UserId;

            var im = new ImageManager(Config.UserFilePath(CurrentUserId));

            var CatchData = await new DiaryModel().GetCatchRecord(CurrentUserId, Start, End, um.ConnectionString, im.PhotoDirPath);
            CatchData.ToList().ForEach(item =>
            {
                item.FillComplexPhotoIdList(PhotoSize.S);
            });

            return CatchData.OrderByDescending(d => d.EntryDate.Date).ThenByDescending(d => d.CreatedTime);
        }

        /// <summary>
        /// Fetches the user's requests for the same one-year-back, one-day-ahead window and wraps
        /// each in a BonusExtendModel.
        /// </summary>
        async Task<List<BonusExtendModel>> BonusRequesSearch()
        {
            var CurrentUserId = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;

            try
            {
                var result = new List<BonusExtendModel>();

                (await new RequestApi(Config.WebApiBaseUrl, Config.ApiKey).MyList(CurrentUserId, Guid.Empty, TimeUtil.JstNow().AddYears(-1), TimeUtil.JstNow().AddDays(1)))
                    .ToList().ForEach(item => result.Add(new BonusExtendModel(item)));

                return result;
            }
            catch (Exception)
            {
            }

            // Any failure yields an empty list, so every diary then looks unrequested and
            // OnNavigatedTo lists them all.
            return new List<BonusExtendModel>();
        }

        /// <summary>
        /// With TapPin null, rebuilds PinList and fits the region around all listed diaries; with
        /// TapPin set, leaves the pins alone and centres a 3 km region on that diary. When no
        /// listed diary has a position, it falls back to the device location.
        /// </summary>
        async Task ShowPins(DiaryListViweModel TapPin = null)
        {
            var um = new DataUtil(Config.DatabaseFilePath);
            var CurrentUserId = um.CurrentLoggedInInfo.UserId;

            var im = new ImageManager(Config.UserFilePath(CurrentUserId));

            var diaryIdList = new List<Guid>();

            GalleryList.ToList().ForEach(item => diaryIdList.Add(item.DiaryList.DiaryId));

            ObservableCollection<BraneNix.Lib.Core.Position> posList = new ObservableCollection<BraneNix.Lib.Core.Position>();
            ObservableCollection<Pin> pinList = new ObservableCollection<Pin>();

            // Positions are reloaded from the database by id, not taken from the rows, and only
            // rows still in GalleryList are used.
            if (diaryIdList.Any())
            {
                (new DiaryModel().Load(CurrentUserId, diaryIdList, um.ConnectionString)).ToList().ForEach(item =>
                {
                    // A position of exactly (0, 0) is treated as "no location" and gets no pin.
                    if (item.Lat != 0 || item.Lng != 0)
                    {
                        pinList.Add(new Pin
                        {
                            Label = item.EntryDate.ToString("yyyy.MM.dd"),
                            Tag = item.DiaryId,
                            Position = new Xamarin.Forms.GoogleMaps.Position(item.Lat, item.Lng),
                            Icon = MarkrIconBitmap[0],
                        });

                        posList.Add(new BraneNix.Lib.Core.Position(item.Lat, item.Lng));
                    }
                });
            }

            if (posList.Count > 0)
            {
                // The bounding box of the merged points from MapUtil gives the span that the zoom
                // steps below are fitted to.
                var Positions = MapUtil.CalcLimits(MapUtil.MergePoints(posList, null));
                var mapPosList = new List<Xamarin.Forms.GoogleMaps.Position>();
                Positions.ToList().ForEach(pos => mapPosList.Add(new Xamarin.Forms.GoogleMaps.Position(pos.Lat, pos.Lng)));

                var tmpSpan = MapSpan.FromBounds(Bounds.FromPositions(mapPosList));

                // Steps n up by 0.1 until 360 / 2^n falls below the span, then uses 360 / 2^(n-1),
                // which is twice that width. For a 1.0 degree span the loop stops near n = 8.5
                // (about 0.994 degrees), giving about 1.99 degrees, so the points sit inside with
                // margin. Tiny spans run the loop to n around 18, a floor of about 0.0027 degrees.
                double n = 0.9;
                while (n <= 18.0)
                {
                    n += 0.1;
                    double w = 360.0 / Math.Pow(2.0, n);

                    if (w < tmpSpan.LatitudeDegrees)
                    {
                        break;
                    }
                }

                double LatDegress = 360.0 / Math.Pow(2.0, (n - 1));

                // The same stepping is repeated for the longitude span.
                n = 0.9;
                while (n <= 18.0)
                {
                    n += 0.1;
                    double w = 360.0 / Math.Pow(2.0, n);

                    if (w < tmpSpan.LongitudeDegrees)
                    {
                        break;
                    }
                }

                double LongDegress = 360.0 / Math.Pow(2.0, (n - 1));

                if (TapPin == null)
                {
                    // Keeps the bounding box's centre with the widened spans, then refills the
                    // bound PinList in place so the view keeps the same collection.
                    Region = new MapSpan(tmpSpan.Center, LatDegress, LongDegress);
                    PinList.Clear();
                    pinList.ToList().ForEach(item => PinList.Add(item));
                }
                else
                {
                    // If the tapped diary has no stored position, p stays a default Position, and
                    // the region is centred on whatever coordinates that gives.
                    var p = new BraneNix.Lib.Core.Position();
                    var loadDiaryItem = new DiaryModel().LoadByDiaryId(CurrentUserId, TapPin.DiaryList.DiaryId, um.ConnectionString);
                    if (loadDiaryItem.Lat != 0 || loadDiaryItem.Lng != 0)
                    {
                        p = new BraneNix.Lib.Core.Position(loadDiaryItem.Lat, loadDiaryItem.Lng);
                    }
                    var w = new MapSpan(new Xamarin.Forms.GoogleMaps.Position(p.Lat, p.Lng), 0.01, 0.01);
                    // The small span only provides a centre point; the region used is a 3 km
                    // radius around it.
                    w = MapSpan.FromCenterAndRadius(w.Center, Distance.FromKilometers(3));
                    Region = w;
                }

                // Raised only in the branch that had positions; the fallback branch changes just
                // Region.
                PinChanged?.Invoke(this, new EventArgs());
            }
            else
            {
                bool GPSFlg = false;
                // A fixed fallback centre is used when no location can be obtained.
                var LatestLocation = new Xamarin.Essentials.Location(35.360626, 138.727363);

                if (await DeviceUtil.GpsDeviceStatus())
                {

                    // Any exception from the location lookup is swallowed, leaving GPSFlg false so
                    // the alert below appears.
                    try
                    {
                        var l = await DeviceUtil.GetLatestLocation();
                        if (l != null)
                        {
                            LatestLocation = l;
                            GPSFlg = true;
                        }
                    }
                    catch { }
                }

                if (!GPSFlg)
                {
                    await Dialog.DisplayAlertAsync("アラート", "GPSにアクセスできません\r\n設定を見直してください。", "OK");
                    // Without GPS, the first existing pin, if any, overrides the fallback centre.
                    if (PinList.Any())
                    {
                        var p = PinList.First();
                        LatestLocation.Latitude = p.Position.Latitude;
                        LatestLocation.Longitude = p.Position.Longitude;
                    }
                }

                // Region construction failures are ignored, leaving the previous region visible.
                try
                {
                    var p = new MapSpan(new Xamarin.Forms.GoogleMaps.Position(LatestLocation.Latitude, LatestLocation.Longitude), 0.01, 0.01);
                    p = MapSpan.FromCenterAndRadius(p.Center, Distance.FromKilometers(3));

                    Region = p;
                }
                catch { }
            }
        }

        List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            var l = new List<BitmapDescriptor>();
            // Each entry becomes a BitmapDescriptor read from an embedded resource stream, in list
            // order, so indexes match MarkerAssets.
            l.AddRange(MarkerAssets.Select(fileName => BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));
            return l;
        }

        List<string> MarkerAssets = new List<string>
        {
            "BraneNix.MobileApp.Asset.marker-disable.png",
            "BraneNix.MobileApp.Asset.marker-active.png",
            "BraneNix.MobileApp.Asset.marker-default.png"
        };

        Stream GetResourceStream(string fileName)
        {
            var assembly = GetType().GetTypeInfo().Assembly;
            // Looks up an embedded resource of this assembly by its full manifest name; a null
            // name becomes an empty one.
            return assembly.GetManifestResourceStream(fileName ?? "");
        }
        #endregion

        #region ViewModel

        /// <summary>
        /// One list row: the diary, whether its pin is highlighted, and whether it has a location
        /// to show on the map.
        /// </summary>
        public class DiaryListViweModel : BindableBase
        {
            public DiaryListViweModel(DiaryModel DiaryItem, bool PinStatus)
            {
                DiaryList = DiaryItem;
                MapPinStatus = PinStatus;
                // Same rule as the pins: only an exact (0, 0) counts as no location.
                MapPinDisp = (DiaryItem.Lat != 0 || DiaryItem.Lng != 0);
            }

            private DiaryModel _DiaryList;

            public DiaryModel DiaryList
            {
                // Returns a new empty DiaryModel instead of null if none was set.
                get => _DiaryList ?? (_DiaryList = new DiaryModel());
                set => SetProperty(ref _DiaryList, value);
            }

            public bool _MapPinStatus;

            public bool MapPinStatus
            {
                get => _MapPinStatus;
                set => SetProperty(ref _MapPinStatus, value);
            }
            public bool _MapPinDisp;
            public bool MapPinDisp
            {
                get => _MapPinDisp;
                set => SetProperty(ref _MapPinDisp, value);
            }
        }

        /// <summary>
        /// Copies a request's fields into a RequestModel shape, so OnNavigatedTo can match requests
        /// to diaries by DiaryId and rank them by LastUpdatedTime.
        /// </summary>
        public class BonusExtendModel : RequestModel
        {
            public BonusExtendModel(RequestTaskModel Src)
            {
                AutonomyName = Src.AutonomyName;
                CreatedTime = Src.CreatedTime;
                DataTimestamp = Src.DataTimestamp;
                DeletedTime = Src.DeletedTime;
                Diary = Src.Diary;
                DiaryId = Src.DiaryId;
                IsNew = Src.IsNew;
                LastUpdatedTime = Src.LastUpdatedTime;
                Message = Src.Message;
                RequestFrom = Src.RequestFrom;
                RequestId = Src.RequestId;
                RequestUser = Src.RequestUser;
                SampleCheckedDate = Src.SampleCheckedDate;
                Serial = Src.Serial;
                Status = Src.Status;
                // A null updater id becomes Guid.Empty, and below a null QRCode becomes an empty
                // string.
                UpdateUserId = Src.UpdateUserId ?? System.Guid.Empty;
                OrganizationName = Src.OrganizationName;
                RequestRouteName = Src.RequestRouteName;
                QRCode = Src.QRCode ?? "";
            }
        }
        #endregion
    }
}
