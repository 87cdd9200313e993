/*
 * Drives a map-and-list screen of traps for the logged-in user. Choosing a status in
 * SelectedTrapStatus runs GetTrapGalleryBlockList. That calls Search, which queries and filters
 * trap records, builds the gallery blocks and refills PinDataList; ShowPins then turns PinDataList
 * into map pins and a Region, and PinChanged is raised. PinTap highlights one pin and its gallery
 * block. The isInited flag stops the status setter from loading before the first OnNavigatedTo,
 * and isNotOperation blocks a second navigation while one is running.
 */
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Microsoft.EntityFrameworkCore.Internal;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using static BraneNix.MobileApp.ViewModels.TrapListViewModel;
using File = System.IO.File;

namespace BraneNix.MobileApp.ViewModels
{
    public class TrapListViewModel : ViewModelBase
    {
        /// <summary>
        /// The marker bitmaps are loaded here into a static list that all instances share, so each
        /// new view model reloads and replaces it.
        /// </summary>
        public TrapListViewModel(INavigationService navigationService) : base(navigationService)
        {
            Nav = navigationService;
            PinList = new ObservableCollection<Pin>();
            MarkrIconBitmap = LoadBitmapDescriptors();
        }

        private readonly INavigationService Nav;
        /// <summary>
        /// Stays false until OnNavigatedTo, so the status setter skips loading while bindings
        /// assign initial values.
        /// </summary>
        private bool isInited = false;
        /// <summary>
        /// Set while a navigation is in progress, so repeated taps are ignored.
        /// </summary>
        private bool isNotOperation = false;

        private DelegateCommand<object> _GoDetailCommand;
        public DelegateCommand<object> GoDetailCommand =>
            _GoDetailCommand ?? (_GoDetailCommand = new DelegateCommand<object>(async o =>
            {
                // A parameter that is not a TrapGalleryBlock arrives as null.
                await TrapPreviewExec(o as TrapGalleryBlock);
            }));

        private async Task TrapPreviewExec(TrapGalleryBlock GalleryData)
        {
            if (isNotOperation) return;
            // The flag stays set after navigating to the preview; OnNavigatedTo clears it when
            // this page is shown again.
            isNotOperation = true;
            NavigationParameters param = new NavigationParameters();

            var data = new DataUtil(Config.DatabaseFilePath);
            Guid userId = data.CurrentLoggedInInfo.UserId;

            param.Add("TrapGalleryModel", GalleryData.TrapGalleryItem);
            // Every status other than Setting is passed as removed, e.g. a DeRemoving selection
            // sends true.
            param.Add("IsRemoved", SelectedTrapStatus.Key == (int)TrapStatus.Setting ? false : true);
            await Nav.NavigateAsync("TrapPreview", param);
        }

        /// <summary>
        /// マーカー読み込み
        /// </summary>
        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }

        public FontSizeModel FontSize
        {
            get { return new FontSizeModel(DeviceUtil.GetPlatform()); }
        }

        private MapSpan _region;
        public MapSpan Region
        {
            get => _region;
            set => SetProperty(ref _region, value);
        }

        #region わな無しのラベル

        private bool _IsNoTrap;
        public bool IsNoTrap
        {
            get => _IsNoTrap;
            set => SetProperty(ref _IsNoTrap, value);
        }

        private string _NoTrapLabelText;
        public string NoTrapLabelText
        {
            get => _NoTrapLabelText;
            set => SetProperty(ref _NoTrapLabelText, value);
        }

        #endregion
        /// <summary>
        /// Filled as a side effect of Search and then read by ShowPins, so Search must run first.
        /// </summary>
        private List<PinListModel> PinDataList = new List<PinListModel>();
        public ObservableCollection<Pin> PinList { get; set; }
        public BraneNix.Lib.Core.Position nowPos { get; set; }

        /// <summary>
        /// The order fixes the bitmap indexes: 0 is marker-disable (normal pins), 1 is
        /// marker-active (the tapped pin), 2 is marker-default. nameof gives resource names such as
        /// BraneNix.MobileApp.Asset.marker-active.png.
        /// </summary>
        private List<string> MarkerAssets = new List<string>()
        {
            $"{nameof(BraneNix)}.{nameof(MobileApp)}.Asset." + "marker-disable.png",
            $"{nameof(BraneNix)}.{nameof(MobileApp)}.Asset." + "marker-active.png",
            $"{nameof(BraneNix)}.{nameof(MobileApp)}.Asset." + "marker-default.png",
        };

        private List<KeyValuePair<int, string>> _TrapStatusList;
        public List<KeyValuePair<int, string>> TrapStatusList
        {
            get
            {
                // Built once and cached; Skip(1) drops the first entry of Constant.TrapStatusLabel
                // so it is never offered as a choice.
                return _TrapStatusList ??
                    (_TrapStatusList = Constant.TrapStatusLabel.ToList().Skip(1).ToList());
            }
        }


        private KeyValuePair<int, string> _SelectedTrapStatus;
        public KeyValuePair<int, string> SelectedTrapStatus
        {
            get => _SelectedTrapStatus;
            set
            {
                // Loads before SetProperty stores the value, so during the load SelectedTrapStatus
                // still returns the previous selection. A default pair has a null Value and is
                // skipped, and assigning an equal pair still reloads.
                if (!string.IsNullOrEmpty(value.Value) && isInited)
                {
                    GetTrapGalleryBlockList(value.Key);
                }
                SetProperty(ref _SelectedTrapStatus, value);
            }
        }
        /// <summary>
        /// Returns to the diary list with an absolute Prism URI, which rebuilds the navigation
        /// stack. Navigation errors are ignored and the guard is cleared either way.
        /// </summary>
        public async Task GoBackDiary()
        {
            if (isNotOperation) return;
            isNotOperation = true;
            try
            {
                await Nav.NavigateAsync("/Master/NavigationPage/DiaryList");
            }
            catch { }
            isNotOperation = false;
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            NoTrapLabelText = "";
            IsNoTrap = false;
            isNotOperation = false;
            try
            {
                // On a back navigation the earlier selection is kept if it has a label; otherwise
                // the list falls back to the first selectable status.
                var mode = parameters.GetNavigationMode();
                var selected = TrapStatusList.First();
                PinList = new ObservableCollection<Pin>();
                if (mode == NavigationMode.Back)
                {
                    if (!string.IsNullOrEmpty(SelectedTrapStatus.Value))
                    {
                        selected = SelectedTrapStatus;
                    }
                }
                // isInited must be set before the assignment below, so that the setter performs
                // the load.
                isInited = true;
                SelectedTrapStatus = selected;
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed; the message is only read into a local.
                var errmessage = ex.Message;
            }
            base.OnNavigatedTo(parameters);
            isNotOperation = false;
        }

        /// <summary>
        /// Replaces the gallery collection with a new Search result, shows the empty-state label
        /// when nothing matches, and redraws the pins from the PinDataList that Search just filled.
        /// </summary>
        public void GetTrapGalleryBlockList(int Key)
        {
            NoTrapLabelText = "";
            IsNoTrap = false;

            if (TrapGalleryBlockData != null)
            {
                TrapGalleryBlockData.ToList().RemoveAll(_ => true);
            }
            TrapGalleryBlockData = Search(Key);

            if (!TrapGalleryBlockData.Any())
            {
                // The label is the status text followed by a fixed suffix, e.g. the label of Key 1
                // plus "の「わな」はありません".
                NoTrapLabelText = Constant.TrapStatusLabel[Key] + "の「わな」はありません";
                IsNoTrap = true;
            }
            ShowPins(PinDataList);
            PinChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Queries records for the logged-in user through SearchRecord, then narrows them by
        /// IsRemoved for two statuses. Only visible items become gallery blocks, and only visible
        /// items with coordinates become pin data.
        /// </summary>
        private ObservableCollection<TrapGalleryBlock> Search(int trapStatus)
        {
            ObservableCollection<TrapGalleryBlock> result = new ObservableCollection<TrapGalleryBlock>();
            var Data = new DataUtil(Config.DatabaseFilePath);
            Guid UserId = Data.CurrentLoggedInInfo.UserId;
            ImageManager imageManager = new ImageManager(Config.UserFilePath(UserId));
            List<TrapGalleryModel> TrapList = new List<TrapGalleryModel>();



            // 共通検索処理(DRY原則対応)
            TrapList = new TrapGalleryModel().SearchRecord(UserId, Data.ConnectionString, imageManager.PhotoDirPath, trapStatus).ToList();
            // Setting keeps only records not removed, DeRemoving keeps only removed ones, and any
            // other key keeps the SearchRecord result unchanged.
            if (trapStatus == (int)TrapStatus.Setting)
            {
                TrapList = TrapList.Where(d => d.IsRemoved == false).ToList();
            }
            else if (trapStatus == (int)TrapStatus.DeRemoving)
            {
                TrapList = TrapList.Where(d => d.IsRemoved == true).ToList();
            }

            // Cleared in place so the list object shared with ShowPins is reused.
            PinDataList.RemoveAll(_ => true);

            TrapList.ForEach(item =>
            {
                if (item.IsVisibled)
                {
                    var complexPhotoIdList = new List<ComplexPhotoId>();
                    // Each photo gets a small-size id. A trap with no photos gets one id with
                    // Guid.Empty, so a visible item's list is never empty.
                    if (item.PhotoIdList.Any())
                    {
                        item.PhotoIdList.ToList().ForEach(photo =>
                        {
                            complexPhotoIdList.Add(new ComplexPhotoId(item.UserId, photo, PhotoSize.S));
                        });
                    }
                    else
                    {
                        complexPhotoIdList.Add(new ComplexPhotoId(item.UserId, Guid.Empty, PhotoSize.S));
                    }
                    item.ComplexPhotoIdList = complexPhotoIdList;

                    // A point is kept if either coordinate is non-zero, e.g. Lat 0 with Lng 135 is
                    // kept here. ShowPins later needs both to be positive and drops it.
                    if (item.Lat != 0 || item.Lng != 0)
                    {
                        PinDataList.Add(new PinListModel(item));
                    }

                    result.Add(new TrapGalleryBlock(item, false));
                }
            });
            return result;
        }

        /// <summary>
        /// Waits the given milliseconds, then runs the action after the await.
        /// </summary>
        protected async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute();
        }

        /// <summary>
        /// 写真ダウンロード
        /// </summary>
        /// <param name="PhotoId"></param>
        private IEnumerable<PhotoModel> SearchPhoto(Guid PhotoId)
        {
            // Looks up photo records by id for the logged-in user through the database connection
            // string.
            var Data = new DataUtil(Config.DatabaseFilePath);
            Guid UserId = Data.CurrentLoggedInInfo.UserId;
            var list = new List<PhotoModel>();

            //DBから一覧情報を取得
            return new PhotoModel().SearchPhotoId(UserId, PhotoId, Data.ConnectionString).ToList();
        }

        private ObservableCollection<TrapGalleryBlock> _TrapGalleryBlockData;

        /// <summary>
        /// Replaced as a whole on each load; SetProperty notifies the bound list.
        /// </summary>
        public ObservableCollection<TrapGalleryBlock> TrapGalleryBlockData
        {
            get => _TrapGalleryBlockData;
            set => SetProperty(ref _TrapGalleryBlockData, value);
        }
        /// <summary>
        /// Raised after each reload and after each pin tap.
        /// </summary>
        public event EventHandler PinChanged;

        /// <summary>
        /// 指定したピンを中央にもってくる
        /// </summary>
        /// <param name="ListPinData"></param>
        private void ShowPins(List<PinListModel> ListPinData)
        {
            try
            {
                // The same PinList instance is cleared and refilled, so bindings to it stay valid.
                this.PinList.Clear();

                // With no pin data the map shows the default region from DeviceUtil.
                if (ListPinData.Count == 0)
                {
                    Region = DeviceUtil.regionInit;
                    return;
                }

                var PosList = new ObservableCollection<BraneNix.Lib.Core.Position>();
                var ListPins = new ObservableCollection<Pin>();

                ListPinData.ForEach(item =>
                {
                    // Only strictly positive latitude and longitude become pins.
                    if (item.Lat > 0 && item.Lng > 0)
                    {
                        // Tag holds the diary id that PinTap compares against, and every pin
                        // starts with the normal icon at index 0.
                        ListPins.Add(new Pin
                        {
                            Label = item.Timestamp.ToString("yyyy.MM.dd HH:mm:ss"),
                            Tag = item.Id,
                            Position = new Xamarin.Forms.GoogleMaps.Position(item.Lat, item.Lng),
                            Icon = MarkrIconBitmap[0]
                        });
                        PosList.Add(new BraneNix.Lib.Core.Position(item.Lat, item.Lng));
                    }
                });
                // The kept positions go through MergePoints and CalcLimits, and the returned
                // points define the bounds.
                var points = MapUtil.CalcLimits(MapUtil.MergePoints(PosList, null));

                var positions = new List<Xamarin.Forms.GoogleMaps.Position>();
                points.ToList().ForEach(pos =>
                {
                    positions.Add(new Xamarin.Forms.GoogleMaps.Position(pos.Lat, pos.Lng));
                });

                MapSpan bounds = MapSpan.FromBounds(Bounds.FromPositions(positions));

                // The fitted radius is widened by tier: under 1 km shows 5 km, under 5 km shows 10
                // km, under 10 km shows 25 km, and otherwise three times the radius, e.g. 12 km
                // becomes 36 km.
                if (bounds.Radius.Meters < Distance.FromKilometers(1).Meters)
                {
                    bounds = MapSpan.FromCenterAndRadius(bounds.Center, Distance.FromKilometers(5));
                }
                else if (bounds.Radius.Meters < Distance.FromKilometers(5).Meters)
                {
                    bounds = MapSpan.FromCenterAndRadius(bounds.Center, Distance.FromKilometers(10));
                }
                else if (bounds.Radius.Meters < Distance.FromKilometers(10).Meters)
                {
                    bounds = MapSpan.FromCenterAndRadius(bounds.Center, Distance.FromKilometers(25));
                }
                else
                {
                    bounds = MapSpan.FromCenterAndRadius(bounds.Center, Distance.FromKilometers(bounds.Radius.Kilometers * 3));
                }
                // If every point failed the positive-coordinate check, the default region is used
                // instead of the computed span.
                if (!ListPins.Any())
                {
                    bounds = DeviceUtil.regionInit;
                }
                Region = bounds;

                ListPins.ToList().ForEach(item =>
                {
                    PinList.Add(item);
                });
            }
            catch (Exception ex)
            {
                // Errors are swallowed, so Region and PinList keep whatever was set before the
                // failure.
                string _ = ex.Message;
            }
        }

        /// <summary>
        /// マーカー作成
        /// </summary>
        /// <returns></returns>
        private List<BitmapDescriptor> LoadBitmapDescriptors()
            {
            Assembly assembly = GetType().GetTypeInfo().Assembly;

            var list = new List<BitmapDescriptor>();
            // AddRange enumerates Select at once, creating one descriptor per resource in
            // MarkerAssets order, each keyed by its resource name.
            list.AddRange
                (MarkerAssets.Select
                    (
                    fileName => BitmapDescriptorFactory.FromStream
                        (
                            GetResourceStream(fileName), fileName
                        )
                    ));
            return list;
        }

        /// <summary>
        /// マーカーファイル着口
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private Stream GetResourceStream(string fileName)
        {
            var assembly = GetType().GetTypeInfo().Assembly;
            // GetManifestResourceStream returns null when no resource has that name.
            return assembly.GetManifestResourceStream(fileName);
        }

        /// <summary>
        /// 地図ピンタップイベント
        /// </summary>
        private DelegateCommand<TrapGalleryBlock> _PinTap;
        /// <summary>
        /// Marks the tapped trap. Every pin's type is reset to Generic, and the pin whose Tag
        /// matches the block's diary id gets icon 1 while all others get icon 0. Then every block's
        /// MapPinStatus is cleared, the tapped one is set, and PinChanged is raised.
        /// </summary>
        public DelegateCommand<TrapGalleryBlock> PinTap =>
            _PinTap ?? (_PinTap = new DelegateCommand<TrapGalleryBlock>((model) =>
            {
                var tag = model.TrapGalleryItem.DiaryData.DiaryId;
                PinList.ToList().ForEach(item =>
                {
                    if (item.Type != PinType.Generic)
                    {
                        item.Type = PinType.Generic;
                    }
                    // The boxed Tag and the diary id are compared as strings, matching the diary
                    // id stored in ShowPins.
                    if (item.Tag.ToString() == tag.ToString())
                    {
                        item.Icon = MarkrIconBitmap[1];
                    }
                    else
                    {
                        item.Icon = MarkrIconBitmap[0];
                    }
                });
                TrapGalleryBlockData.ToList().ForEach(item =>
                {
                    if (item.MapPinStatus == true)
                    {
                        item.MapPinStatus = false;
                    }
                });
                model.MapPinStatus = true;
                this.PinChanged?.Invoke(this, new EventArgs());
            }));

        /// <summary>
        /// Bindable wrapper pairing a trap record with the flag that marks it as the tapped pin.
        /// </summary>
        public class TrapGalleryBlock : Prism.Mvvm.BindableBase
        {
            private TrapGalleryModel _TrapGalleryItem;
            private bool _MapPinStatus;
            public TrapGalleryModel TrapGalleryItem
            {
                get => _TrapGalleryItem;
                set => SetProperty(ref _TrapGalleryItem, value);
            }

            public bool MapPinStatus
            {
                get => _MapPinStatus;
                set => SetProperty(ref _MapPinStatus, value);
            }

            public TrapGalleryBlock(TrapGalleryModel TrapData, bool pin)
            {
                this.TrapGalleryItem = TrapData;
                this.MapPinStatus = pin;
            }
        }

        /// <summary>
        /// ピン表示情報
        /// </summary>
        public class PinListModel
        {
            public Guid Id { get; set; }

            public DateTime Timestamp { get; set; }

            public double Lat { get; set; }

            public double Lng { get; set; }

            public PinListModel()
            {

            }

            /// <summary>
            /// Id takes the diary id, the same value PinTap compares against a pin's Tag.
            /// </summary>
            public PinListModel(TrapGalleryModel TrapData)
            {
                this.Id = TrapData.DiaryData.DiaryId;
                this.Timestamp = TrapData.Timestamp;
                this.Lat = TrapData.Lat;
                this.Lng = TrapData.Lng;
            }
        }
    }
}
