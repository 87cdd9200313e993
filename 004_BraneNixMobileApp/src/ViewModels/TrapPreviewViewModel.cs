using Acr.UserDialogs;
using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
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
using Xamarin.Forms.GoogleMaps;
using static BraneNix.Lib.Client.Model.Constant;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Preview of one registered trap, opened from TrapList with "TrapGalleryModel" and
    /// "IsRemoved". Commands share the isNotOperation flag; those that leave the page keep it set
    /// until OnNavigatedTo clears it.
    /// </summary>
    public class TrapPreviewViewModel : ViewModelBase
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;
        private volatile bool showChild = false;
        private bool isNotOperation = false;

        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }
        private List<string> MarkerAssets = new List<string>() { "BraneNix.MobileApp.Asset.marker-default.png", "BraneNix.MobileApp.Asset.marker-active.png", "BraneNix.MobileApp.Asset.marker-disable.png" };

        public TrapPreviewViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IUserDialogs acrDialog,
            IDialog aiDialog) : base(navigationService)
        {
            IsInited = false;
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;
            PinList = new ObservableCollection<Pin>();
            MarkrIconBitmap = LoadBitmapDescriptors();
        }

        #region Properties

        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());

        private bool _IsInited;
        public bool IsInited
        {
            get { return _IsInited; }
            set { SetProperty(ref _IsInited, value); }
        }

        /// <summary>
        /// 撤去フラグ（撤去済み：True、設置中：False）
        /// </summary>
        private bool _IsRemoved;
        public bool IsRemoved
        {
            get { return _IsRemoved; }
            set { SetProperty(ref _IsRemoved, value); }
        }

        private bool _ShowRemoveTrap;
        public bool ShowRemoveTrap
        {
            get { return _ShowRemoveTrap; }
            set { SetProperty(ref _ShowRemoveTrap, value); }
        }

        private bool _ShowEye;
        public bool ShowEye
        {
            get { return _ShowEye; }
            set { SetProperty(ref _ShowEye, value); }
        }

        private bool _ShowEyeSlash;
        public bool ShowEyeSlash
        {
            get { return _ShowEyeSlash; }
            set { SetProperty(ref _ShowEyeSlash, value); }
        }

        private TrapGalleryModel _TrapGallery;
        public TrapGalleryModel TrapGallery
        {
            get { return _TrapGallery; }
            set { SetProperty(ref _TrapGallery, value); }
        }

        private TrapModel _TrapData;
        public TrapModel TrapData
        {
            get { return _TrapData; }
            set { SetProperty(ref _TrapData, value); }
        }

        /// <summary>
        /// わな登録の日誌（位置情報）
        /// </summary>
        private DiaryModel _DiaryData = new DiaryModel();
        public DiaryModel DiaryData
        {
            get { return _DiaryData; }
            set { SetProperty(ref _DiaryData, value); }
        }

        private string _TrapTypeName;
        public string TrapTypeName
        {
            get { return _TrapTypeName; }
            set { SetProperty(ref _TrapTypeName, value); }
        }

        private string _InstallationDate;
        public string InstallationDate
        {
            get { return _InstallationDate; }
            set { SetProperty(ref _InstallationDate, value); }
        }

        private string _RemovedDate;
        public string RemovedDate
        {
            get { return _RemovedDate; }
            set { SetProperty(ref _RemovedDate, value); }
        }

        private ObservableCollection<ComplexPhotoId> _ImagePathList;
        public ObservableCollection<ComplexPhotoId> ImagePathList
        {
            get { return _ImagePathList; }
            set { SetProperty(ref _ImagePathList, value); }
        }

        public ComplexPhotoId SelectedImage { get; set; }

        private MapSpan _region;
        public MapSpan Region
        {
            get { return _region; }
            set { SetProperty(ref _region, value); }
        }

        public ObservableCollection<Pin> PinList { get; set; }

        public event EventHandler PinChanged;

        #endregion

        #region Commands

        private DelegateCommand _GoMapDetailCommand;
        public DelegateCommand GoMapDetailCommand =>
            _GoMapDetailCommand ?? (_GoMapDetailCommand = new DelegateCommand(async () =>
            {
                await GoMapDetailExec();
            }));

        private async Task GoMapDetailExec()
        {
            if (!showChild) return;
            if (isNotOperation) return;
            isNotOperation = true;
            var args = new MapPreviewDialog.DialogArgs
            {
                Lat = DiaryData.Lat,
                Lng = DiaryData.Lng,
                Dialog = Dialog
            };
            await AiDialog.ShowAsync<MapPreviewDialog>(args);
            isNotOperation = false;
        }

        private DelegateCommand _TrapEdit;
        public DelegateCommand TrapEdit =>
            _TrapEdit ?? (_TrapEdit = new DelegateCommand(async () =>
            {
                await TrapEditExec();
            }));

        /// <summary>
        /// Hands TrapEdit the four parameters its OnNavigatedTo reads.
        /// </summary>
        private async Task TrapEditExec()
        {
            if (isNotOperation) return;
            isNotOperation = true;

            var param = new NavigationParameters();
            param.Add("TrapModel", TrapData);
            param.Add("ImagePathList", ImagePathList);
            param.Add("IsRemoved", IsRemoved);
            param.Add("DiaryId", DiaryData.DiaryId);
            await Nav.NavigateAsync("TrapEdit", param);
        }

        private DelegateCommand _SetRemoveTrap;
        public DelegateCommand SetRemoveTrap =>
            _SetRemoveTrap ?? (_SetRemoveTrap = new DelegateCommand(async () =>
            {
                await SetRemoveTrapExec();
            }));

        /// <summary>
        /// Marks the trap removed on its latest history entry, saves, starts the upload and goes
        /// back to the list. On cancel the flag is cleared.
        /// </summary>
        private async Task SetRemoveTrapExec()
        {
            if (isNotOperation) return;
            isNotOperation = true;

            var doing = await Dialog.DisplayAlertAsync("撤去確認", string.Format("「{0}」を撤去しますか？", TrapData.TrapName), "OK", "キャンセル");
            if (!doing)
            {
                isNotOperation = false;
                return;
            }
            var now = TimeUtil.JstNow();
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            var updTrap = await Search(TrapData.TrapId);
            var TargetTrapModel = updTrap.HistoryList.Where(d => d.IsLatest == true).ToList().First();
            TargetTrapModel.IsRemoved = true;
            // The registration entry is written with the same time, as TrapEdit's save does, so
            // that the trap list reads this state.
            DiaryData.AddOrUpdate(now, dataUtil.ConnectionString);
            updTrap.Update(TargetTrapModel, now, dataUtil.ConnectionString, true);

            using (AcrDialog.Loading("データ同期中...", null, null, true, MaskType.Clear))
            {
                await DataSyncUtil.SyncDataUploadNoRes(userId);
            }
            await Nav.GoBackAsync();
        }

        private DelegateCommand _SetTrapVisible;
        public DelegateCommand SetTrapVisible =>
            _SetTrapVisible ?? (_SetTrapVisible = new DelegateCommand(async () =>
            {
                await SetTrapVisibleExec(true);
            }));

        private DelegateCommand _SetTrapInVisible;
        public DelegateCommand SetTrapInVisible =>
            _SetTrapInVisible ?? (_SetTrapInVisible = new DelegateCommand(async () =>
            {
                await SetTrapVisibleExec(false);
            }));

        /// <summary>
        /// Shows (true) or hides (false) the trap, as SetTrapPreview does, then goes back.
        /// </summary>
        private async Task SetTrapVisibleExec(bool visible)
        {
            if (isNotOperation) return;
            isNotOperation = true;

            bool doing;
            if (visible)
            {
                doing = await Dialog.DisplayAlertAsync("非表示確認", string.Format("「{0}」を再表示しますか？\r\n日誌作成時に選択できるようになります。", TrapData.TrapName), "OK", "キャンセル");
            }
            else
            {
                doing = await Dialog.DisplayAlertAsync("削除確認", string.Format("「{0}」を削除しますか？\r\nわなの設置時に本ワナが選択できなくなります。", TrapData.TrapName), "OK", "キャンセル");
            }
            if (!doing)
            {
                isNotOperation = false;
                return;
            }
            var now = TimeUtil.JstNow();
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var updTrap = await Search(TrapData.TrapId);
            var TargetTrapModel = updTrap.HistoryList.Where(d => d.IsLatest == true).ToList().First();
            updTrap.IsVisibled = visible;
            DiaryData.AddOrUpdate(now, dataUtil.ConnectionString);
            updTrap.Update(TargetTrapModel, now, dataUtil.ConnectionString, true);
            await Nav.GoBackAsync();
        }

        #endregion

        /// <summary>
        /// New: takes the list's TrapGalleryModel and IsRemoved. Back (from TrapEdit): reloads the
        /// same trap and diary so edits show.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                var userId = dataUtil.CurrentLoggedInInfo.UserId;
                var imgMan = new ImageManager(Config.UserFilePath(userId));

                if (parameters.GetNavigationMode() == NavigationMode.New)
                {
                    TrapGallery = parameters["TrapGalleryModel"] as TrapGalleryModel;
                    IsRemoved = (bool)parameters["IsRemoved"];
                }

                TrapData = await Search(TrapGallery.TrapId);
                DiaryData = await new DiaryModel().GetId(userId, TrapGallery.DiaryData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath);

                // A trap with no type shows the last label, as TrapEdit's picker does.
                if (TrapData.TrapEnum == null || !TrapTypeLabel.ContainsKey((int)TrapData.TrapEnum))
                {
                    TrapTypeName = TrapTypeLabel.Last().Value;
                }
                else
                {
                    TrapTypeName = TrapTypeLabel[(int)TrapData.TrapEnum];
                }

                InstallationDate = DiaryData.EntryDate.ToString("yyyy.MM.dd");
                RemovedDate = "---";
                if (IsRemoved && TrapData.HistoryList != null)
                {
                    var latest = TrapData.HistoryList.Where(d => d.IsLatest).FirstOrDefault();
                    if (latest != null) RemovedDate = latest.Timestamp.ToString("yyyy.MM.dd");
                }

                Title = IsRemoved ? "わな詳細(撤去済み)" : "わな詳細(設置中)";

                ButtonSelect();

                // The trap's photos, or one Guid.Empty placeholder when it has none.
                var list = new ObservableCollection<ComplexPhotoId>();
                var photoIds = (TrapData.PhotoIdList ?? new List<Guid>()).ToList();
                if (!photoIds.Any() && DiaryData.PhotoIdList != null)
                {
                    photoIds = DiaryData.PhotoIdList.ToList();
                }
                photoIds.ForEach(id => list.Add(new ComplexPhotoId(userId, id, PhotoSize.Raw)));
                if (!list.Any())
                {
                    list.Add(new ComplexPhotoId(userId, Guid.Empty, PhotoSize.Raw));
                }
                ImagePathList = list;
                SelectedImage = list.First();

                ShowPins();
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                Region = DeviceUtil.regionInit;
            }

            base.OnNavigatedTo(parameters);
            showChild = true;
            IsInited = true;
            isNotOperation = false;
        }

        /// <summary>
        /// Set traps show edit and remove; removed ones show delete (hide), or show again when
        /// already hidden.
        /// </summary>
        private void ButtonSelect()
        {
            if (!IsRemoved)
            {
                ShowRemoveTrap = true;
                ShowEye = false;
                ShowEyeSlash = false;
            }
            else
            {
                ShowRemoveTrap = false;
                ShowEye = !TrapData.IsVisibled;
                ShowEyeSlash = TrapData.IsVisibled;
            }
        }

        /// <summary>
        /// Null SerialNo and Memo are replaced with "" so the page can test them as strings.
        /// </summary>
        private async Task<TrapModel> Search(Guid TrapId)
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;

            TrapModel data = await new TrapModel().Get(userId, TrapId, dataUtil.ConnectionString);
            data.SerialNo = data.SerialNo ?? "";
            data.Memo = data.Memo ?? "";
            return data;
        }

        public async Task ImagePreview()
        {
            if (SelectedImage == null || SelectedImage.PhotoId == Guid.Empty) return;
            if (isNotOperation) return;
            isNotOperation = true;
            var args = new PhotoPinchDialog.DialogArgs
            {
                ImageFilePath = SelectedImage,
                Dialog = Dialog
            };
            await AiDialog.ShowAsync<PhotoPinchDialog>(args);
            isNotOperation = false;
        }

        /// <summary>
        /// One pin at the diary position; a diary at 0,0 has no position and gets no pin.
        /// </summary>
        private void ShowPins()
        {
            PinList.Clear();
            if (DiaryData.Lat == 0 && DiaryData.Lng == 0)
            {
                Region = DeviceUtil.regionInit;
                PinChanged?.Invoke(this, new EventArgs());
                return;
            }

            var CalcPosList = new ObservableCollection<BraneNix.Lib.Core.Position> { new BraneNix.Lib.Core.Position(DiaryData.Lat, DiaryData.Lng) };
            var points = MapUtil.CalcLimits(MapUtil.MergePoints(CalcPosList, null));
            var mapPosList = new ObservableCollection<Xamarin.Forms.GoogleMaps.Position>();
            points.ToList().ForEach(pos => mapPosList.Add(new Xamarin.Forms.GoogleMaps.Position(pos.Lat, pos.Lng)));

            var CenterRegion = MapSpan.FromBounds(Bounds.FromPositions(mapPosList));
            if (CenterRegion.Radius.Meters < Distance.FromKilometers(1).Meters)
            {
                CenterRegion = MapSpan.FromCenterAndRadius(CenterRegion.Center, Distance.FromKilometers(3));
            }
            Region = CenterRegion;

            PinList.Add(new Pin
            {
                Label = DiaryData.EntryDate.ToString("yyyy.MM.dd HH:mm:ss"),
                Tag = DiaryData.DiaryId,
                Position = new Xamarin.Forms.GoogleMaps.Position(DiaryData.Lat, DiaryData.Lng),
                Icon = MarkrIconBitmap[0]
            });
            PinChanged?.Invoke(this, new EventArgs());
        }

        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            var Bitmaps = new List<BitmapDescriptor>();
            Bitmaps.AddRange(MarkerAssets.Select(fileName => BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));
            return Bitmaps;
        }

        private Stream GetResourceStream(string fileName)
        {
            return GetType().GetTypeInfo().Assembly.GetManifestResourceStream(fileName ?? "");
        }
    }
}
