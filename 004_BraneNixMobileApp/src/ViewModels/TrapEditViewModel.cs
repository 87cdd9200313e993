/*
 * Backs a screen for editing a trap that is linked to one diary entry, with a single map pin that
 * shows the diary's position. OnNavigatedTo reads the trap, photo list, removed flag and diary id
 * from the navigation parameters. It then loads the diary, places the pin through ShowPins and
 * sets the map and label flags. Tapping the map (TapPos) or LocationCreate moves the pin and
 * writes the new coordinates into DiaryData. Save checks that the trap name is unique, stores the
 * diary and trap locally, starts an upload and navigates back. The isNotOperation flag is shared
 * by the commands so that a second tap is ignored while one runs.
 */
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.MobileApp.Control;
using BraneNix.Lib.Core;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;
using System.IO;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BraneNix.Lib.Client.Data.Extension;
using AiForms.Dialogs.Abstractions;
using static BraneNix.Lib.Client.Model.Constant;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace BraneNix.MobileApp.ViewModels
{
    public class TrapEditViewModel : ViewModelBase, IInitialize
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;
        private bool isUpdate;
        /// <summary>
        /// Stays false until OnNavigatedTo has loaded the diary, so GoMapDetailExec does nothing
        /// before then.
        /// </summary>
        private volatile bool showChild = false;
        /// <summary>
        /// Busy flag set at the start of each guarded command and cleared on every exit path; a
        /// path that returned without clearing it would block all guarded commands.
        /// </summary>
        private bool isNotOperation = false;
        private List<PhotoModel> OrigPhotoDataList = new List<PhotoModel>();
        private List<TrapModel> TrapList = new List<TrapModel>();
        private Guid OrigTrapId;

        public bool _IsInited;

        /// <summary>
        /// Static, so each new instance reloads the shared icons in its constructor; index 0 is the
        /// icon from the first MarkerAssets entry.
        /// </summary>
        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }
        List<string> MarkerAssets = new List<string>() { "BraneNix.MobileApp.Asset.marker-default.png", "BraneNix.MobileApp.Asset.marker-active.png", "BraneNix.MobileApp.Asset.marker-disable.png" };


        public TrapEditViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IUserDialogs acrDialog,
            IDialog aiDialog) : base(navigationService)
        {
            IsInited = false;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;
            PinList = new ObservableCollection<Pin>();

            MarkrIconBitmap = LoadBitmapDescriptors();
            Nav = navigationService;

        }
        public FontSizeModel FontSize
        {
            get
            {
                // Builds a new FontSizeModel on every read, based on the current platform.
                return new FontSizeModel(DeviceUtil.GetPlatform());
            }
        }

        public bool IsInited
        {
            get { return _IsInited; }
            set { SetProperty(ref _IsInited, value); }
        }

        ObservableCollection<ComplexPhotoId> _ImagePathList;
        public ObservableCollection<ComplexPhotoId> ImagePathList
        {
            get { return _ImagePathList; }
            set { SetProperty(ref _ImagePathList, value); }
        }

        public ComplexPhotoId SelectedImage { get; set; }

        List<KeyValuePair<int, string>> _TrapTypeList;
        public List<KeyValuePair<int, string>> TrapTypeList => _TrapTypeList
           ?? (_TrapTypeList = TrapTypeLabel.ToList().Skip(1).ToList());

        public bool GPSUpdateFlg { get; set; }

        KeyValuePair<int, string> _SelectedTrapType;

        public KeyValuePair<int, string> SelectedTrapType
        {
            get { return _SelectedTrapType; }
            set
            {
                if (_TrapData != null)
                {
                    // The last entry of the list stands for "no type", so picking it stores null.
                    // With keys 1 to 4, picking 4 clears TrapEnum and picking 2 stores
                    // (TrapType)2. The model is only touched once TrapData is set.
                    if (value.Key == _TrapTypeList.Last().Key)
                    {
                        TrapData.TrapEnum = null;
                    }
                    else
                    {
                        TrapData.TrapEnum = (TrapType?)value.Key;
                    }
                }
                SetProperty(ref _SelectedTrapType, value);
            }
        }

        TrapModel _TrapData;

        public TrapModel TrapData
        {
            get { return _TrapData; }
            set { SetProperty(ref _TrapData, value); }
        }

        bool _mapDispFlg;
        public bool mapDispFlg
        {
            get { return _mapDispFlg; }
            set { SetProperty(ref _mapDispFlg, value); }
        }
        bool _noMapLabeltDispFlg;
        public bool noMapLabeltDispFlg
        {
            get { return _noMapLabeltDispFlg; }
            set { SetProperty(ref _noMapLabeltDispFlg, value); }
        }
        bool _fakingFlg;
        public bool fakingFlg
        {
            get { return _fakingFlg; }
            set { SetProperty(ref _fakingFlg, value); }
        }
        Guid _DiaryId;
        /// <summary>
        /// 編集対象日記ID
        /// </summary>
        public Guid DiaryId
        {
            get { return _DiaryId; }
            set { SetProperty(ref _DiaryId, value); }
        }
        DiaryModel _DiaryData;
        /// <summary>
        /// 編集対象日記
        /// </summary>
        public DiaryModel DiaryData
        {
            get { return _DiaryData; }
            set { SetProperty(ref _DiaryData, value); }
        }

        bool _isVisibleTrash;

        public bool isVisibleTrash
        {
            get { return _isVisibleTrash; }
            set { SetProperty(ref _isVisibleTrash, value); }
        }

        public bool IsRemoved { get; set; }

        DelegateCommand<object> _GoMapDetailCommand;

        public DelegateCommand<object> GoMapDetailCommand =>
            _GoMapDetailCommand ?? (_GoMapDetailCommand = new DelegateCommand<object>(async o =>
            {
                await GoMapDetailExec();
            }));

        async Task GoMapDetailExec()
        {
            // showChild is set only at the end of OnNavigatedTo, so a tap during loading is
            // ignored.
            if (showChild)
            {
                if (isNotOperation) return;
                isNotOperation = true;

                // Keeps only history entries marked IsLatest, newest first, and previews the first
                // one's coordinates; with no such entry the flag is released and nothing opens.
                var RouteList = _TrapData.HistoryList.OrderByDescending(d => d.Timestamp).Where(d => d.IsLatest).ToList();

                if (RouteList.Count == 0)
                {
                    isNotOperation = false;
                    return;
                }
                double Lat = (double)RouteList.First().Lat.Value;
                double Lng = (double)RouteList.First().Lng.Value;

                var args = new MapPreviewDialog.DialogArgs
                {
                    Lat = Lat,
                    Lng = Lng,
                    Dialog = Dialog
                };
                var result = await AiDialog.ShowAsync<MapPreviewDialog>(args);

                // Both outcomes of the preview dialog only release the busy flag.
                if (result == true)
                {

                    isNotOperation = false;
                    return;
                }
                isNotOperation = false;
            }
        }

        MapSpan _region;

        public MapSpan Region
        {
            get { return _region; }
            set { SetProperty(ref _region, value); }
        }

        public ObservableCollection<Pin> PinList { get; set; }

        public BraneNix.Lib.Core.Position nowPos { get; set; }

        public Position _TapPos;

        public Position TapPos
        {
            set
            {
                // The confirmation runs without being awaited, so the setter returns before the
                // user answers.
                TapPosExec(value);
                SetProperty(ref _TapPos, value);
            }
        }

        public async Task TapPosExec(Position pos)
        {
            var result = await Dialog.DisplayAlertAsync("位置情報アラート", "位置情報を変更します。\r\nよろしいですか？\r\n\r\n位置情報の更新履歴は、保存されます。", "OK", "キャンセル");

            if (result)
            {
                // Only the first pin is moved, and its new position goes into DiaryData. isUpdate
                // is set only after initialisation, so changes made while the page loads are not
                // counted.
                if (PinList.Any(d => true))
                {
                    PinList.First().Position = pos;
                    DiaryData.Lat = pos.Latitude;
                    DiaryData.Lng = pos.Longitude;

                    PinChanged?.Invoke(this, new EventArgs());
                    if (IsInited) isUpdate = true;
                }
                else
                {
                    await Dialog.DisplayAlertAsync("位置情報アラート", "位置情報を変更できませんでした。", "OK");
                }
                // Set after any confirmed change, including the case where no pin existed and the
                // move failed. Unlike LocationCreateExec this path does not call ShowPins, so
                // Region is not recentred.
                GPSUpdateFlg = true;
            }
        }

        DelegateCommand _LocationCreate;

        public DelegateCommand LocationCreate =>
            _LocationCreate ?? (_LocationCreate = new DelegateCommand(async () =>
            {
                await LocationCreateExec();
            }));

        async Task LocationCreateExec()
        {
            if (isNotOperation)
                return;
            isNotOperation = true;
            //GPS取得
            var loc = await PhotoUtil.getGPS(Dialog, AcrDialog, false);


            // A fix of exactly 0,0 is treated as "no GPS data" and leaves the diary unchanged.
            if (loc.Latitude == 0 && loc.Longitude == 0)
            {
                await Dialog.DisplayAlertAsync("アラート", "GPS情報が取得できませんでした。", "OK");
            }
            else
            {
                PinList.First().Position = new Position(loc.Latitude, loc.Longitude);
                DiaryData.Lat = loc.Latitude;
                DiaryData.Lng = loc.Longitude;
                // ShowPins rebuilds the pin and recentres the map around the new coordinates. The
                // flags after it show the map, hide the no-map label and set fakingFlg to true
                // without comparing against the original coordinates.
                ShowPins();
                if (IsInited) isUpdate = true;
                GPSUpdateFlg = true;
                mapDispFlg = true;
                noMapLabeltDispFlg = false;
                fakingFlg = true;
                await Dialog.DisplayAlertAsync("確認", "現在のGPS位置データをセットしました。" , "OK");
            }
            isNotOperation = false;

        }

        DelegateCommand _Save;

        public DelegateCommand Save =>
            _Save ?? (_Save = new DelegateCommand(async () =>
            {
                await SaveExec();
            }));

        async Task SaveExec()
        {
            if (isNotOperation)
                return;
            isNotOperation = true;

            // When the device check returns "CA", the save is abandoned and the app is reset to
            // the Login page with a "DeviceUsageCheck" parameter of "NG".
            if (DeviceUtil.DeviceUsageCheck() == "CA")
            {
                isNotOperation = false;
                var np = new NavigationParameters();
                np.Add("DeviceUsageCheck", "NG");
                await Nav.NavigateAsync("/NavigationPage/Login", np);
                return;
            }
            //アプリDB
            var Client = new DataUtil(Config.DatabaseFilePath);
            var LoginUserId = Client.CurrentLoggedInInfo.UserId;
            //画像保存用のディレクトリパスを作る
            ImageManager Photo = new ImageManager(Config.UserFilePath(LoginUserId));

            var NoweMd = TimeUtil.JstNow();

            //変更後のわなデータ
            var NewHistory = (TrapHistoryModel)TrapData;

            NewHistory.IsRemoved = IsRemoved;

            DiaryData.Lat = DiaryData.Lat;
            DiaryData.Lng = DiaryData.Lng;
            //入力チェック
            var st = "";
            // TrapNameCheck returns true when another trap already has this name, and that adds an
            // error line.
            if (await TrapNameCheck(TrapData.TrapId, _TrapData.TrapName))
                st += "「わな名称」が、既に使用されています。\r\n";
            if (!String.IsNullOrEmpty(st))
            {
                // These set the library-wide toast defaults, not just this one toast.
                ToastConfig.DefaultPosition = ToastPosition.Top;
                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60); //(ReddishOrange);
                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                // Each error line ends with "\r\n", and the trailing pair is cut off before the
                // toast is shown.
                st = st.Substring(0, st.Length - 2);
                AcrDialog.Toast(st, TimeSpan.FromSeconds(3));
                isNotOperation = false;
                return;
            }

            // Saves the registration entry and the trap with the same time, locally first; the
            // upload is then started while the loading overlay is shown.
            DiaryData.AddOrUpdate(NoweMd, Client.ConnectionString);
            // The diary and the trap are written with the same NoweMd timestamp; UpdateDiaryTrap
            // then links the trap to DiaryId.
            TrapData.Update(NewHistory, NoweMd, Client.ConnectionString, true);
            TrapData.UpdateDiaryTrap(DiaryId, Client.ConnectionString);

            using (var loading = AcrDialog.Loading("データ同期中...", null, null, true, MaskType.Clear))
            {
                // The loading overlay is disposed as soon as this call returns.
                DataSyncUtil.SyncDataUploadNoRes(LoginUserId);
            }

            await Nav.GoBackAsync();
        }


        /// <summary>
        /// Needs the parameters "TrapModel", "ImagePathList", "IsRemoved" and "DiaryId"; the
        /// unboxing casts of the last two throw if either is missing.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            //アプリDB
            var Client = new DataUtil(Config.DatabaseFilePath);
            var LoginUserId = Client.CurrentLoggedInInfo.UserId;

            var Photo = new ImageManager(Config.UserFilePath(LoginUserId));

            mapDispFlg = false;
            noMapLabeltDispFlg = false;
            fakingFlg = false;

            TrapData = parameters["TrapModel"] as TrapModel;
            ImagePathList = parameters["ImagePathList"] as ObservableCollection<ComplexPhotoId>;

            IsRemoved = (bool)parameters["IsRemoved"];
            DiaryId = (Guid)parameters["DiaryId"];

            //罠の種類を作る
            if (_TrapData.TrapEnum == null)
            {
                // A null TrapEnum selects the last label, which matches the "no type" entry
                // handled by the SelectedTrapType setter.
                SelectedTrapType = TrapTypeLabel.Last();
            }
            else
            {
                SelectedTrapType = TrapTypeLabel.Where(d => d.Key == (int)_TrapData.TrapEnum).First();
            }
            //地図セット用仮セット
            PhotoModel Photo1 = new PhotoModel();
            Photo1.Lat = DeviceUtil.regionInit.Center.Latitude;
            Photo1.Lng = DeviceUtil.regionInit.Center.Longitude;

            // DiaryData is loaded before ShowPins, which reads its coordinates and photo ids.
            DiaryData = await new DiaryModel().GetId(LoginUserId, DiaryId, Client.ConnectionString, Photo.PhotoDirPath);
            Photo1.Lat = DiaryData.Lat;
            Photo1.Lng = DiaryData.Lng;
            ShowPins();

            base.OnNavigatedTo(parameters);
            // IsInited and showChild are set only after the diary and the pin are ready.
            IsInited = true;
            showChild = true;

            // The map is shown when either coordinate is non-zero; otherwise the no-map label is
            // shown instead.
            mapDispFlg = (DiaryData.Lat != 0 || DiaryData.Lng != 0) ? true : false;
            noMapLabeltDispFlg = !mapDispFlg;
            
            if (DiaryData.LatOriginal == null && DiaryData.LngOriginal == null)
            {
                fakingFlg = false;
            }
            else
            {
                // True when the current position differs from the recorded original. For example,
                // LatOriginal 35.0 and Lat 35.1 give true. If only one original is null, it is
                // compared as 0.
                fakingFlg = (DiaryData.Lat != DiaryData.LatOriginal.GetValueOrDefault() || DiaryData.Lng != DiaryData.LngOriginal.GetValueOrDefault()) ? true : false;
            }

            // Releases any guarded command that started while the page was loading.
            isNotOperation = false;
        }

        public void Initialize(INavigationParameters parameters)
        {

        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        async Task<List<TrapModel>> GetTrapList(Guid userId, DataUtil dataUtil)
        {
            return await new TrapModel().GetAll(userId, dataUtil.ConnectionString);
        }

        async Task<bool> TrapNameCheck(Guid TrapId, string NewTrapName)
        {
            //アプリDB
            var Client = new DataUtil(Config.DatabaseFilePath);
            var LoginUserId = Client.CurrentLoggedInInfo.UserId;
            var dataList = await new TrapModel().GetAll(LoginUserId, Client.ConnectionString);
            // The trap being edited is excluded by its id. For example, with traps A "X" and B
            // "Y", renaming B to "X" returns true, while keeping B as "Y" returns false.
            if (dataList.Any() && dataList.Where(d => d.TrapName == NewTrapName && d.TrapId != TrapId).Any())
            {

                return true;
            }
            return false;
        }

        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            var assembly = GetType().GetTypeInfo().Assembly;
            var Bitmaps = new List<BitmapDescriptor>();
            // Reads each MarkerAssets name as an embedded manifest resource of this assembly and
            // creates one descriptor per asset, in list order.
            Bitmaps.AddRange(MarkerAssets.Select(fileName => BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));
            return Bitmaps;
        }
        private Stream GetResourceStream(string fileName)
        {
            // A null name is replaced by an empty string before the lookup.
            return GetType().GetTypeInfo().Assembly.GetManifestResourceStream(fileName ?? "");
        }

        public async Task ImagePreview()
        {
            // A selection with an empty photo id opens no preview.
            if (SelectedImage.PhotoId == Guid.Empty)
                return;

            if (isNotOperation) return;
            isNotOperation = true;
            var args = new PhotoPinchDialog.DialogArgs
            {
                ImageFilePath = this.SelectedImage,
                Dialog = Dialog
            };
            var result = await AiDialog.ShowAsync<PhotoPinchDialog>(args);

            if (result == true)
            {
                isNotOperation = false;
                return;
            }
            isNotOperation = false;
            return;
        }

        private void ShowPins()
        {
            //アプリDB
            var Client = new DataUtil(Config.DatabaseFilePath);
            var LoginUserId = Client.CurrentLoggedInInfo.UserId;

            Guid PhotoId = Guid.Empty;
            // The pin uses the diary's first photo id, or Guid.Empty when the diary has no photos.
            if (DiaryData.PhotoIdList != null && DiaryData.PhotoIdList.Any())
            {
                PhotoId = DiaryData.PhotoIdList.First();
            }
            var CamPhotoDataList = new PhotoModel(LoginUserId, PhotoId);

            CamPhotoDataList.Lat = DiaryData.Lat;
            CamPhotoDataList.Lng = DiaryData.Lng;
            var CalcPosList = new ObservableCollection<BraneNix.Lib.Core.Position> { };
            var _PinList = new ObservableCollection<Pin>
            {
                new Pin{
                    // The pin label is the photo model's timestamp in year.month.day
                    // hour:minute:second form.
                    Label = CamPhotoDataList.Timestamp.ToString("yyyy.MM.dd HH:mm:ss"),
                    Tag = CamPhotoDataList.PhotoId,
                    Position = new Position(CamPhotoDataList.Lat,CamPhotoDataList.Lng),
                    Icon = MarkrIconBitmap[0]
                }
            };
            CalcPosList.Add(new BraneNix.Lib.Core.Position(CamPhotoDataList.Lat, CamPhotoDataList.Lng));

            // The bounds are computed from the single pin position through MapUtil, and the
            // visible region is fitted to the resulting points.
            var points = MapUtil.CalcLimits(MapUtil.MergePoints(CalcPosList, null));
            var mapPosList = new ObservableCollection<Position> { };
            points.ToList().ForEach(pos => mapPosList.Add(new Position(pos.Lat, pos.Lng)));

            var CenterRegion = MapSpan.FromBounds(Bounds.FromPositions(mapPosList));

            // A span with a radius under 1 km is widened to a 3 km radius around the same centre,
            // so a single point does not zoom in too far.
            if (CenterRegion.Radius.Meters < Distance.FromKilometers(1).Meters)
            {
                CenterRegion = MapSpan.FromCenterAndRadius(
                    CenterRegion.Center,
                    Distance.FromKilometers(3)
                );
            }

            Region = CenterRegion;
            // The bound collection is cleared and refilled rather than replaced, so views keep the
            // same PinList instance; PinChanged then tells listeners to redraw.
            PinList.Clear();
            _PinList.ToList().ForEach(item => PinList.Add(item));

            PinChanged?.Invoke(this, new EventArgs());
        }

        public event EventHandler PinChanged;
    }
}
