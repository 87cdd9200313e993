/*
 * Backs a trap preview screen: on arrival it reads the trap's gallery record from the local
 * database (re-read by diary id both on first entry and on return), then fills the photo strip,
 * one map pin with its region, the memo text, the button-visibility flags and the list of
 * work-diary entries. Commands open a diary preview, diary creation, the work-diary list, and map
 * or photo dialogs; two confirm-then-update commands flip the trap's visibility on its latest
 * history entry and go back. One shared flag, isNotOperation, drops taps while an action runs.
 * Commands that navigate away leave it set, and OnNavigatedTo clears it when the screen is shown
 * again. Marker icons are read from embedded resources into a static list that each constructor
 * call reloads.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms.GoogleMaps;
using BraneNix.Lib.Core;
using Rg.Plugins.Popup.Services;
using System.IO;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.MobileApp.Control;
using Prism.Navigation;
using Prism.Services;
using Prism.Commands;
using Prism.Mvvm;
using System;
using AiForms.Dialogs.Abstractions;
using Acr.UserDialogs;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Initialize from IInitialize has an empty body, so every piece of screen state is set up in
    /// OnNavigatedTo.
    /// </summary>
    public class SetTrapPreviewViewModel : ViewModelBase, Prism.Navigation.IInitialize
    {
        /// <summary>
        /// The same navigation service that the constructor passes to the base class; every page
        /// change here goes through it.
        /// </summary>
        INavigationService Nav;
        IPageDialogService Dialog;
        IUserDialogs AcrDialog;
        /// <summary>
        /// Shows MapPreviewDialog and PhotoPinchDialog; the bool it returns only decides which
        /// branch clears the busy flag, and both branches do the same thing.
        /// </summary>
        IDialog AiDialog;

        /// <summary>
        /// Read from the parameters on a New navigation and passed back unchanged through
        /// GoBackAsync after a visibility change.
        /// </summary>
        public KeyValuePair<int, string> SelectedTrapStatus { get; set; }
        public KeyValuePair<Guid?, string> SelectedTrapOwner { get; set; }

        /// <summary>
        /// Manifest resource names of the marker images. Their order sets the icon indexes:
        /// ShowPins uses index 0.
        /// </summary>
        private List<string> MarkerAssets = new List<string>() {
            "BraneNix.MobileApp.Asset.marker-default.png",
            "BraneNix.MobileApp.Asset.marker-active.png",
            "BraneNix.MobileApp.Asset.marker-disable.png",
        };
        /// <summary>
        /// Static, so every instance shares it, and each construction replaces it with a freshly
        /// loaded list.
        /// </summary>
        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }

        /// <summary>
        /// Stays false until the first OnNavigatedTo finishes. Until then GoMapDetailExec ignores
        /// taps.
        /// </summary>
        private volatile bool showChild = false;

        /// <summary>
        /// Re-entrancy guard shared by all commands: set before work starts, and while true further
        /// taps return at once.
        /// </summary>
        private bool isNotOperation = false;
        /// <summary>
        /// Time of the last tap on a diary entry. GoDetailCommand uses it to release a guard that
        /// has been held for more than 5 seconds.
        /// </summary>
        private System.DateTime _isOperatTime = System.DateTime.Now;
        public System.DateTime isOperatTime { get { return _isOperatTime; } set { SetProperty(ref _isOperatTime, value); } }

        private ObservableCollection<WorkDiaryGalleryBlock> _WorkDiaryBlockData;
        /// <summary>
        /// 巡回日誌項目リスト
        /// </summary>
        public ObservableCollection<WorkDiaryGalleryBlock> WorkDiaryBlockData
        {
            get { return _WorkDiaryBlockData; }
            set { SetProperty(ref _WorkDiaryBlockData, value); }
        }

        private DelegateCommand<object> _GoDetailCommand;
        public DelegateCommand<object> GoDetailCommand
        {
            get
            {
                // The command is created on first access and cached, so the binding keeps one
                // instance.
                return _GoDetailCommand = _GoDetailCommand ?? new DelegateCommand<object>(async (o) =>
                {
                    try
                    {
                        // A guard older than 5 seconds counts as stale. Example: a tap at t=0 sets
                        // the flag; a tap at t=3 s is dropped; a tap at t=7 s clears the flag and
                        // runs even if the first preview has not finished.
                        if (isOperatTime < DateTime.Now.AddSeconds(-5))
                        {
                            isNotOperation = false;
                        }
                        // The time is stored before the guard is checked, so each dropped tap also
                        // pushes the 5-second window forward.
                        isOperatTime = DateTime.Now;
                        if (isNotOperation)
                        {
                            return;
                        }

                        isNotOperation = true;
                        await PreviewExec(o as WorkDiaryGalleryBlock);
                    }
                    catch { }
                    // Runs after PreviewExec returns or throws, because the empty catch above
                    // swallows every exception.
                    isNotOperation = false;
                });
            }
        }

        /// <summary>
        /// Builds a DiaryModel for the tapped entry and opens DiaryPreview. The entry's owner
        /// decides whether the diary is read from the database or built from the entry itself.
        /// </summary>
        private async Task PreviewExec(WorkDiaryGalleryBlock GalleryData)
        {
            try
            {
                NavigationParameters Parameters = new NavigationParameters();

                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                var myUserId = dataUtil.CurrentLoggedInInfo.UserId;
                var myimgMan = new ImageManager(Config.UserFilePath(myUserId));

                var id = GalleryData.WorkDiaryItem.DiaryId;
                var model = new DiaryModel();
                // Only the current user's own diary is loaded by id with that user's photo
                // directory. For another user's entry, a stand-alone model with an empty DiaryId,
                // no photos and the entry's coordinates is built.
                if (GalleryData.WorkDiaryItem.UserId == myUserId)
                {
                    model = await model.GetId(myUserId, id, dataUtil.ConnectionString, myimgMan.PhotoDirPath);
                }
                else
                {
                    model = DiaryModel.Create(GalleryData.WorkDiaryItem.UserId);
                    model.DiaryId = Guid.Empty;
                    model.ActionTypeEnum = ActionType.WorkDiary; //巡回日誌
                    model.PhotoIdList = new List<Guid>();
                    model.Lat = GalleryData.WorkDiaryItem.Lat;
                    model.Lng = GalleryData.WorkDiaryItem.Lng;
                    model.LatOriginal = GalleryData.WorkDiaryItem.LatOriginal;
                    model.LngOriginal = GalleryData.WorkDiaryItem.LngOriginal;
                    model.Catch = DiaryCatchModel.Create();
                }

                Parameters.Add("DiaryModel", model);
                Parameters.Add("TrapWorkDiaryGalleryModel", GalleryData.WorkDiaryItem);
                // TrapGallery is the record loaded in OnNavigatedTo, so this command depends on
                // that having run first.
                Parameters.Add("SetupLocationName", TrapGallery.SetupLocationName);


                await Nav.NavigateAsync("DiaryPreview", Parameters);

            }
            catch
            {
            }
            finally
            {
                // The finally block clears the guard on every exit path, including a failed
                // navigation.
                isNotOperation = false;
            }
        }

        private DelegateCommand _WorkDiaryCreate;
        public DelegateCommand WorkDiaryCreate => _WorkDiaryCreate ?? (_WorkDiaryCreate = new DelegateCommand(async () =>
        {
            await WorkDiaryCreateExec();
        }));

        /// <summary>
        /// Opens DiaryCreate prefilled for a new work diary at this trap. The guard is set and not
        /// cleared here, so it stays set until OnNavigatedTo runs on return.
        /// </summary>
        private async Task WorkDiaryCreateExec()
        {
            // The database and login lookups run before the guard check, so they also run for taps
            // that are then dropped.
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;

            NavigationParameters Parameters = new NavigationParameters();

            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;

            Guid id = Guid.Empty;

            //写真取得
            SearchPhoto(id);

            // The new diary belongs to the current user and takes only the trap's Lat/Lng; the
            // original coordinates are not copied.
            DiaryModel model = DiaryModel.Create(myUserId);
            model.ActionTypeEnum = ActionType.WorkDiary; //巡回日誌
            model.Lat = TrapGallery.Lat;
            model.Lng = TrapGallery.Lng;

            Parameters.Add("DiaryModel", model);

            // GoBackForm and SetTrapGalleryData go with the model so the create page gets the list
            // name and the trap record.
            Parameters.Add("GoBackForm", "WorkDiaryList");
            Parameters.Add("SetTrapGalleryData", TrapGallery);

            // A fixed action-type pair, key 6 with the work-diary label, given to the create page
            // as its preselected type.
            var selectedActionType = new KeyValuePair<int, string>(6, "巡回日誌");
            Parameters.Add("SelectedActionType", selectedActionType);

            await Nav.NavigateAsync("DiaryCreate", Parameters);

        }

        private DelegateCommand _ShowWorkDiaryList;
        public DelegateCommand ShowWorkDiaryList => _ShowWorkDiaryList ?? (_ShowWorkDiaryList = new DelegateCommand(async () =>
        {
            await ShowWorkDiaryListExec();
        }));


        /// <summary>
        /// Opens the work-diary list for this trap. As with creation, the guard is cleared only
        /// when OnNavigatedTo runs again.
        /// </summary>
        private async Task ShowWorkDiaryListExec()
        {
            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;

            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;
            var myimgMan = new ImageManager(Config.UserFilePath(myUserId));

            NavigationParameters Parameters = new NavigationParameters();

            //写真取得
            Guid id = Guid.Empty;
            SearchPhoto(id);

            Parameters.Add("SetTrapGalleryModel", TrapGallery);
            Parameters.Add("GoBackForm", "SetTrapPreview");

            await Nav.NavigateAsync("WorkDiaryList", Parameters);

        }

        private DelegateCommand _MemoDisp;
        public DelegateCommand MemoDisp => _MemoDisp ?? (_MemoDisp = new DelegateCommand(async () =>
        {
            // Shows the full memo with its line breaks, unlike MemoSTR, which has them removed.
            // This command does not use the guard.
            await Dialog.DisplayAlertAsync("メモ内容", TrapGallery.Memo, "OK");
        }));


        private DelegateCommand _GoDiaryPreview;
        public DelegateCommand GoDiaryPreview => _GoDiaryPreview ?? (_GoDiaryPreview = new DelegateCommand(async () =>
        {
            await GoDiaryPreviewExec();
        }));

        /// <summary>
        /// Opens DiaryPreview for the trap's own diary, read by TrapGallery.DiaryId under the
        /// current user's id whoever owns the trap, with an empty Serial and IsApplied set to
        /// false.
        /// </summary>
        private async Task GoDiaryPreviewExec()
        {
            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;
            string Serial = "";

            NavigationParameters Parameters = new NavigationParameters();
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;
            var myimgMan = new ImageManager(Config.UserFilePath(myUserId));

            // GetId runs before navigation, so the guard stays set if it throws; nothing here
            // catches the exception.
            DiaryModel model = await new DiaryModel().GetId(myUserId, TrapGallery.DiaryId, dataUtil.ConnectionString, myimgMan.PhotoDirPath);

            Parameters.Add("DiaryModel", model);
            Parameters.Add("IsApplied", false);
            Parameters.Add("Serial", Serial);
            Parameters.Add("FromView", "SetTrapPreview");

            await Nav.NavigateAsync("DiaryPreview", Parameters);

        }

        private DelegateCommand _SetTrapVisible;
        public DelegateCommand SetTrapVisible => _SetTrapVisible ?? (_SetTrapVisible = new DelegateCommand(async () =>
        {
            await SetTrapVisibleExec();
        }));
        /// <summary>
        /// After an OK confirmation, re-reads the trap, marks it visible, writes that to its latest
        /// history entry, then goes back with an "Update" marker and the saved status and owner
        /// pairs.
        /// </summary>
        private async Task SetTrapVisibleExec() {
            if (isNotOperation) {
                return;
            }
            isNotOperation = true;
            var now = new DateTime();
            // Overwrites the default DateTime with the current Japan-standard time used as the
            // update timestamp.
            now = TimeUtil.JstNow();
            string _StrMessage = string.Format("「{0}」を再表示しますか？\r\n日誌作成時に選択できるようになります。", _TrapData.TrapName);
            var doing = await Dialog.DisplayAlertAsync("非表示確認", _StrMessage, "OK", "キャンセル");
            if (doing) {
                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                var updTrap = await Search(_TrapData.TrapId);
                // First() throws if no history entry has IsLatest set, and that exception is not
                // caught in this method.
                var TargetTrapModel = updTrap.HistoryList.Where(d => d.IsLatest == true).ToList().First();
                updTrap.IsVisibled = true;
                // Passes the latest history entry, the JST time and the connection string; the
                // last argument is true.
                updTrap.Update(TargetTrapModel, now, dataUtil.ConnectionString, true);

                NavigationParameters Parameters = new NavigationParameters();
                Parameters.Add("Update", "Update");
                Parameters.Add("SelectedTrapStatus", SelectedTrapStatus);
                Parameters.Add("SelectedTrapOwner", SelectedTrapOwner);
                await Nav.GoBackAsync(Parameters);
            }
            else {
                // On cancel the guard is cleared so the screen responds again. On OK it stays set
                // because the page is being left.
                isNotOperation = false;
            }
        }

        private DelegateCommand _SetTrapInVisible;
        public DelegateCommand SetTrapInVisible => _SetTrapInVisible ?? (_SetTrapInVisible = new DelegateCommand(async () =>
        {
            await SetTrapInVisibleExec();
        }));


        /// <summary>
        /// Mirror of SetTrapVisibleExec: after a delete confirmation it sets IsVisibled to false on
        /// the same latest history entry and returns with the same parameters.
        /// </summary>
        private async Task SetTrapInVisibleExec()
        {
            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;
            var now = new DateTime();
            now = TimeUtil.JstNow();
            string _StrMessage = string.Format("「{0}」を削除しますか？\r\nわなの設置時に本ワナが選択できなくなります。", _TrapData.TrapName);
            var doing = await Dialog.DisplayAlertAsync("削除確認", _StrMessage, "OK", "キャンセル");
            if (doing)
            {
                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                var updTrap = await Search(_TrapData.TrapId);
                var TargetTrapModel = updTrap.HistoryList.Where(d => d.IsLatest == true).ToList().First();
                updTrap.IsVisibled = false;
                updTrap.Update(TargetTrapModel, now, dataUtil.ConnectionString, true);

                NavigationParameters Parameters = new NavigationParameters();
                Parameters.Add("Update", "Update");
                Parameters.Add("SelectedTrapStatus", SelectedTrapStatus);
                Parameters.Add("SelectedTrapOwner", SelectedTrapOwner);
                await Nav.GoBackAsync(Parameters);
            }
            else
            {
                isNotOperation = false;
            }
        }

        private DelegateCommand _LinkEdit;
        public DelegateCommand LinkEdit => _LinkEdit ?? (_LinkEdit = new DelegateCommand(async () =>
        {
            await LinkEditExec();
        }));

        /// <summary>
        /// Public backing fields, so code can change them without raising the change notification
        /// that IsLink and IsInited raise.
        /// </summary>
        public bool _IsLink;
        public bool _IsInited;

        /// <summary>
        /// Builds a new FontSizeModel for the current platform on each read.
        /// </summary>
        public BraneNix.Lib.Client.Model.FontSizeModel FontSize => new Lib.Client.Model.FontSizeModel(DeviceUtil.GetPlatform());

        /// <summary>
        /// Only shows an alert and releases the guard; no link editing happens here.
        /// </summary>
        private async Task LinkEditExec()
        {
            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;

            await Dialog.DisplayAlertAsync("アラート", "LINKは工事中です", "OK");
            isNotOperation = false;
        }

        #region "Properties"
        public bool IsLink
        {
            get { return _IsLink; }
            set { SetProperty(ref _IsLink, value); }
        }
        public bool IsInited
        {
            get { return _IsInited; }
            set { SetProperty(ref _IsInited, value); }
        }

        private bool _ShowRemoveTrap;
        /// <summary>
        /// Set by ButtonSelect from the trap's removal state on a New navigation.
        /// </summary>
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

        private bool _LinkBtVisible;

        public bool LinkBtVisible
        {
            get { return _LinkBtVisible; }
            set { SetProperty(ref _LinkBtVisible, value); }
        }

        /// <summary>
        /// Set to true at the start of each OnNavigatedTo and turned off for removed traps.
        /// </summary>
        private bool _WorkCreateVisible;

        public bool WorkCreateVisible
        {
            get { return _WorkCreateVisible; }
            set { SetProperty(ref _WorkCreateVisible, value); }
        }



        private TrapModel _TrapData;
        public TrapModel TrapData
        {
            get { return _TrapData; }
            set { SetProperty(ref _TrapData, value); }
        }

        /// <summary>
        /// Rebuilt by GetPhotoFileList. Its ComplexPhotoId entries pair the owner id with each
        /// photo id.
        /// </summary>
        private ObservableCollection<ComplexPhotoId> _ImagePathList = null;
        public ObservableCollection<ComplexPhotoId> ImagePathList
        {
            get { return _ImagePathList; }
            set { SetProperty(ref _ImagePathList, value); }
        }
        /// <summary>
        /// Holds only photos that have database records for the current user's own traps; it stays
        /// empty for another user's trap.
        /// </summary>
        private List<PhotoModel> _PhotoDataList = null;
        public List<PhotoModel> PhotoDataList
        {
            get { return _PhotoDataList; }
            set { SetProperty(ref _PhotoDataList, value); }
        }
        private string _PhotoDate;

        public string PhotoDate
        {
            get { return _PhotoDate; }
            set { SetProperty(ref _PhotoDate, value); }
        }

        /// <summary>
        /// OnNavigatedTo fills the trap coordinates in here before GetPhotoFileList reads
        /// _DiaryData to place the pin, so that order matters.
        /// </summary>
        public DiaryModel _DiaryData = new DiaryModel();
        public DiaryModel DiaryData
        {
            get { return _DiaryData; }
            set { SetProperty(ref _DiaryData, value); }
        }


        /// <summary>
        /// Starts as an empty model and is replaced by the database record in OnNavigatedTo.
        /// </summary>
        public SetTrapGalleryModel _TrapGallery = new SetTrapGalleryModel();
        public SetTrapGalleryModel TrapGallery
        {
            get { return _TrapGallery; }
            set { SetProperty(ref _TrapGallery, value); }
        }

        /// <summary>
        /// Read by ImagePreview; an entry with an empty photo id opens nothing.
        /// </summary>
        public ComplexPhotoId SelectedImage { get; set; }

        private DelegateCommand _GoMapDetailCommand;
        public DelegateCommand GoMapDetailCommand =>
            _GoMapDetailCommand ?? (_GoMapDetailCommand = new DelegateCommand(async () =>
            {
                await GoMapDetailExec();
            }));

        /// <summary>
        /// Opens the map dialog at the trap's coordinates once showChild is true; both dialog
        /// outcomes clear the guard.
        /// </summary>
        private async Task GoMapDetailExec()
        {
            if (showChild)
            {
                if (isNotOperation)
                {
                    return;
                }
                isNotOperation = true;
                double Lat = TrapGallery.Lat;
                double Lng = TrapGallery.Lng;
                var Args = new MapPreviewDialog.DialogArgs()
                {
                    Lat = Lat,
                    Lng = Lng,
                    Dialog = Dialog,
                };

                if (await AiDialog.ShowAsync<MapPreviewDialog>(Args))
                {
                    isNotOperation = false;
                }
                else
                { // 表示できなかった場合
                    isNotOperation = false;
                }
            }
        }

        private MapSpan _region;
        public MapSpan Region
        {
            get { return _region; }
            set { SetProperty(ref _region, value); }
        }
        /// <summary>
        /// One collection instance for the page's lifetime. ShowPins replaces its contents rather
        /// than the collection itself.
        /// </summary>
        public ObservableCollection<Pin> PinList { get; set; }

        #endregion

        #region "Methods"

        /// <summary>
        /// Returns the current user's photos matching one id, materialized to a list.
        /// </summary>
        private IEnumerable<PhotoModel> SearchPhoto(Guid PhotoId)
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;

            List<PhotoModel> result = new List<PhotoModel>();
            return new PhotoModel().SearchPhotoId(myUserId, PhotoId, dataUtil.ConnectionString).ToList();
        }


        #endregion

        /// <summary>
        /// Stores the injected services, creates the empty pin list and reloads the shared marker
        /// icons.
        /// </summary>
        public SetTrapPreviewViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog, IDialog aiDialog)
            : base(navigationService)
        {
            this.IsInited = false;

            this.Dialog = dialogService;
            this.AcrDialog = acrDialog;
            this.AiDialog = aiDialog;

            PinList = new ObservableCollection<Pin>();
            // Replaces the static icon list on each construction by reading the embedded marker
            // images again.
            MarkrIconBitmap = LoadBitmapDescriptors();
            this.Nav = navigationService;
        }



        /// <summary>
        /// 前画面で選択されたイベントを取得する
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Cleared first; GetWorkDiaryGalleryBlockList sets it again if the trap has no
            // diaries.
            IsNoTrap = false;
            try
            {
                //読み込み中
                using (AcrDialog.Loading("データ読込中...", null, null, true, MaskType.Clear))
                {



                    var dataUtil = new DataUtil(Config.DatabaseFilePath);
                    var myUserId = dataUtil.CurrentLoggedInInfo.UserId;
                    var myimgMan = new ImageManager(Config.UserFilePath(myUserId));

                    // The navigation mode picks the loading path: Back re-reads the current
                    // record, New reads the record passed by the previous page. Other modes keep
                    // the existing TrapGallery.
                    NavigationMode mode = parameters.GetNavigationMode();

                    // Both buttons start visible and are hidden further down only for removed
                    // traps.
                    WorkCreateVisible = true;
                    LinkBtVisible = true;

                    // On return, the record is re-read by its stored DiaryId, so changes made on
                    // the pages opened from here show up.
                    if (mode == Prism.Navigation.NavigationMode.Back)
                    {
                        //巡回日誌から遷移してきた場合
                        var userimgMan = new ImageManager(Config.UserFilePath(TrapGallery.UserId));
                        var temp = new SetTrapGalleryModel();
                        temp = temp.SearchItem(myUserId, TrapGallery.DiaryId, dataUtil.ConnectionString, myimgMan.PhotoDirPath);

                        List<Guid> list = new List<Guid>();
                        if (temp.PhotoIdList.Any())
                        {
                            list = temp.PhotoIdList.ToList();
                        }

                        // Guid.Empty is added when there are no photos, so First() below always
                        // has an element; Files then describes a photo with the empty id.
                        if (list.Count == 0)
                        {
                            list.Add(Guid.Empty);
                        }

                        var Files = PhotoFileName.Create(list.First());
                        // Each file name becomes a full path under the trap owner's photo
                        // directory, while SearchItem above used the current user's directory.
                        Files.ToList().ForEach(d => d.FileName = Path.Combine(userimgMan.PhotoDirPath, d.FileName));
                        temp.Files = Files;

                        temp.IsLink = temp.IsLink ?? false;


                        TrapGallery = temp;
                    }


                    // Only DiaryId is taken from the passed model; the full record is read again
                    // from the database. A missing or wrongly typed parameter throws, and the
                    // catch below handles it.
                    if (mode == Prism.Navigation.NavigationMode.New)
                    {
                        IsRemoved = false;
                        // A placeholder that GetPhotoFileList overwrites with the first photo's
                        // date when one exists.
                        InstallationDate = "---";

                        var cloneData = (SetTrapGalleryModel)parameters["SetTrapGalleryModel"];
                        TrapGallery = new SetTrapGalleryModel().SearchItem(myUserId, cloneData.DiaryId, dataUtil.ConnectionString, myimgMan.PhotoDirPath);

                        SelectedTrapStatus = (KeyValuePair<int, string>)parameters["SelectedTrapStatus"];
                        SelectedTrapOwner = (KeyValuePair<Guid?, string>)parameters["SelectedTrapOwner"];

                        ButtonSelect(TrapGallery);

                        // Built from the trap's coordinates before GetPhotoFileList, which reads
                        // these values to place the map pin.
                        DiaryData =
                            new DiaryModel()
                            {
                                Lat = (double)TrapGallery.Lat,
                                Lng = (double)TrapGallery.Lng,
                                LatOriginal = (double)TrapGallery.LatOriginal,
                                LngOriginal = (double)TrapGallery.LngOriginal,
                                Catch = new DiaryCatchModel()
                            };

                        // Photos are looked up under the trap owner's id; both branches pass the
                        // id that equals TrapGallery.UserId.
                        if (TrapGallery.UserId == myUserId)
                        {
                            GetPhotoFileList(TrapGallery.PhotoIdList.ToList(), myUserId);
                        }
                        else
                        {
                            GetPhotoFileList(TrapGallery.PhotoIdList.ToList(), TrapGallery.UserId);
                        }

                    }
                    if (TrapGallery.IsRemoved)
                    {
                        Title = "巡回リスト(撤去済み)";
                    }
                    else
                    {
                        Title = "巡回リスト(設置中)";
                    }


                    // Runs in every navigation mode, so the diary list matches whichever record is
                    // loaded.
                    GetWorkDiaryGalleryBlockList(); //巡回日誌一覧取得処理

                    if (string.IsNullOrEmpty(TrapGallery.Memo))
                    {
                        MemoFlg = false;
                        MemoSTR = "";
                    }
                    else
                    {
                        MemoFlg = true;
                        // Line breaks are removed for a one-line preview, e.g. "a\r\nb" becomes
                        // "ab".
                        MemoSTR = TrapGallery.Memo
                            .Replace("\r", "")
                            .Replace("\n", "")
                            .ToString();
                    }

                    // Covers the New path; the Back path already turned a null IsLink into false.
                    if (TrapGallery.IsLink == null)
                    {
                        TrapGallery.IsLink = false;
                    }
                    IsLink = (bool)TrapGallery.IsLink;

                    if (TrapGallery.IsRemoved)
                    {
                        WorkCreateVisible = false;
                        LinkBtVisible = false;
                    }

                    IsRemoved = TrapGallery.IsRemoved;

                    // Three states: null for another user's trap, otherwise the removal flag of
                    // the user's own trap.
                    if (TrapGallery.UserId != myUserId)
                    {
                        RemovedButton = null;
                    }
                    else
                    {
                        RemovedButton = IsRemoved;
                    }
                }
            }
            catch (Exception ex)
            {
                var messag = ex.Message;
            }

            base.OnNavigatedTo(parameters);

            // Turned on only after the first load, which enables the map dialog command.
            showChild = true;

            this.IsInited = true;

            // Releases a guard left set by a command that navigated away, so buttons work again
            // after returning.
            isNotOperation = false;

            this.IsLoading = false;
        }

        /// <summary>
        /// Sets the remove-button and icon flags from the removal state; ShowEye is false in both
        /// branches.
        /// </summary>
        private void ButtonSelect(SetTrapGalleryModel TrapGallery)
        {
            if (!TrapGallery.IsRemoved)
            {
                ShowRemoveTrap = true;
                ShowEye = false;        //アイコン（目）
                ShowEyeSlash = false;   //アイコン（斜線のいった目）
            }
            else
            {
                ShowRemoveTrap = false;
                ShowEye = false;       //アイコン（目）
                ShowEyeSlash = true;    //アイコン（斜線のいった目）
            }
        }

        /// <summary>
        /// Loads the trap by id for the current user and replaces a null SerialNo or Memo with an
        /// empty string.
        /// </summary>
        private async Task<TrapModel> Search(Guid TrapId)
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;
            var myimgMan = new ImageManager(Config.UserFilePath(myUserId));


            TrapModel data = await new TrapModel().Get(myUserId, TrapId, dataUtil.ConnectionString);

            data.SerialNo = data.SerialNo??"";
            data.Memo = data.Memo??"";

            return data;
        }

        /// <summary>
        /// Fills ImagePathList, PhotoDataList, the photo dates and the pin for a list of photo ids
        /// owned by userId. It starts from a fallback photo at the default region's center, with
        /// the current JST time and an empty id.
        /// </summary>
        private void GetPhotoFileList(List<Guid> PhotoIdList, Guid userId)
        {
            try
            {

                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                var myUserId = dataUtil.CurrentLoggedInInfo.UserId;
                var myimgMan = new ImageManager(Config.UserFilePath(userId));

                ImagePathList = new ObservableCollection<ComplexPhotoId>();
                PhotoDataList = new List<PhotoModel>();

                var origPhotoDataList = new PhotoModel().SearchPhotoIdList(userId,
                                                                            PhotoIdList,
                                                                            dataUtil.ConnectionString).ToList();

                PhotoModel Photo = new PhotoModel();
                Photo.Lat = DeviceUtil.regionInit.Center.Latitude;
                Photo.Lng = DeviceUtil.regionInit.Center.Longitude;
                Photo.Timestamp = Lib.Core.TimeUtil.JstNow();
                Photo.PhotoId = Guid.Empty;



                // For another user's trap, an image entry is added for every id without checking
                // records. PhotoDataList stays empty, so PhotoDate becomes "" and the pin stays at
                // the fallback unless the coordinate override below applies.
                if (myUserId != userId)
                {
                    PhotoIdList.ForEach(item =>
                    {
                        var file = new BraneNix.Lib.Core.ComplexPhotoId(userId, item, PhotoSize.Raw);
                        ImagePathList.Add(file);
                    });
                }
                else if (origPhotoDataList.Count == 0)
                {
                    //新規作成したワナ専用
                    var file = new BraneNix.Lib.Core.ComplexPhotoId(userId, Guid.Empty, PhotoSize.Raw);
                    ImagePathList.Add(file);
                }
                else
                {
                    // Keeps the order of PhotoIdList and skips ids that have no record. A repeated
                    // id adds the same record and image again.
                    PhotoIdList.ForEach(PhotoId =>
                    {
                        var PhotoData = origPhotoDataList.Where(d => d.PhotoId == PhotoId).FirstOrDefault();
                        if (PhotoData != null)
                        {
                            PhotoDataList.Add(PhotoData);
                            var file = new BraneNix.Lib.Core.ComplexPhotoId(userId, PhotoId, PhotoSize.Raw);
                            ImagePathList.Add(file);
                        }
                    });

                    if (PhotoDataList.Any())
                    {
                        // The first matched photo supplies the pin's position, timestamp and tag.
                        Photo = PhotoDataList[0];
                    }

                }

                if (PhotoDataList.Count == 0)
                {
                    PhotoDate = "";
                }
                else
                {
                    PhotoDate = PhotoDataList.First().Timestamp.ToString("yyyy年MM月dd日 撮影");
                    // The first photo's timestamp is used both as the shooting-date label and as
                    // the installation date.
                    InstallationDate = PhotoDataList.First().Timestamp.ToString("yyyy.MM.dd");
                }



                // Only strictly positive lat and lng override the photo position. With lat 35.0
                // and lng 135.0 the pin moves to the trap; with lng -70.0 or 0 the photo's own
                // position stays.
                if (_DiaryData.Lat > 0 && _DiaryData.Lng > 0)
                {
                    Photo.Lat = _DiaryData.Lat;
                    Photo.Lng = _DiaryData.Lng;
                }

                ShowPins(Photo);

            }
            catch
            {
                // On any failure the map falls back to the default region, and the pins are left
                // as they were.
                Region = DeviceUtil.regionInit;
            }
        }

        public async Task ImagePreview()
        {
            // Checked before the guard, so tapping an empty placeholder never sets the busy flag.
            if (SelectedImage.PhotoId == System.Guid.Empty)
            {
                return;
            }

            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;
            var Args = new PhotoPinchDialog.DialogArgs() {
                ImageFilePath = SelectedImage,
                Dialog = Dialog,
            };

            if (await AiDialog.ShowAsync<PhotoPinchDialog>(Args))
            {
                isNotOperation = false;
            }
            else
            {
                isNotOperation = false;
            }
        }

        /// <summary>
        /// 巡回日誌の一覧表示
        /// </summary>
        public void GetWorkDiaryGalleryBlockList()
        {
            NoTrapLabelText = "";
            IsNoTrap = false;

            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var myUserId = dataUtil.CurrentLoggedInInfo.UserId;

            var result = new ObservableCollection<WorkDiaryGalleryBlock>();

            if (!TrapGallery.WorkDiaryList.Any())
            {
                NoTrapLabelText = "「" + TrapGallery.SetupLocationName + "」の巡回日誌はありません。";
                IsNoTrap = true;
            }
            else
            {


                TrapGallery.WorkDiaryList.ForEach(item =>
                {
                    WorkDiaryGalleryBlock worlDiaryModel = new WorkDiaryGalleryBlock()
                    {
                        WorkDiaryItem = (TrapWorkDiaryGalleryModel)item
                    };

                    // MyUserId is written onto the entry object itself, so the TrapGallery list
                    // holds the same tagged entries.
                    worlDiaryModel.WorkDiaryItem.MyUserId = myUserId;

                    result.Add(worlDiaryModel);
                });
            }

            // A new collection is assigned in one step, so the bound list refreshes once, not once
            // per entry.
            WorkDiaryBlockData = result;
        }

        /// <summary>
        /// 非表示項目 - 日誌List
        /// </summary>
        public class WorkDiaryGalleryBlock : BindableBase
        {
            private TrapWorkDiaryGalleryModel _WorkDiaryItem;

            public TrapWorkDiaryGalleryModel WorkDiaryItem
            {
                get { return _WorkDiaryItem; }
                set { SetProperty(ref _WorkDiaryItem, value); }
            }
        }


        private bool _IsNoTrap;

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

        /// <summary>
        /// 画面項目-設置日
        /// </summary>
        public string _InstallationDate;
        public string InstallationDate
        {
            get { return _InstallationDate; }
            set { SetProperty(ref _InstallationDate, value); }
        }
        /// <summary>
        /// 画面項目-撤去日
        /// </summary>
        public string _RemovedDate;
        public string RemovedDate
        {
            get { return _RemovedDate; }
            set { SetProperty(ref _RemovedDate, value); }
        }
        /// <summary>
        /// 画面項目-用途
        /// </summary>
        public string _TrapTypeName;
        public string TrapTypeName
        {
            get { return _TrapTypeName; }
            set { SetProperty(ref _TrapTypeName, value); }
        }

        /// <summary>
        /// 撤去フラグ
        /// （撤去済み：True、設置中：False）
        /// </summary>
        public bool _IsRemoved = false;
        public bool IsRemoved
        {
            get { return _IsRemoved; }
            set { SetProperty(ref _IsRemoved, value); }
        }

        /// <summary>
        /// 撤去再表示ボタン
        /// </summary>
        public bool? _RemovedButton = false;
        /// <summary>
        /// Nullable so the view can tell another user's trap (null) apart from the user's own trap,
        /// removed (true) or installed (false).
        /// </summary>
        public bool? RemovedButton
        {
            get { return _RemovedButton; }
            set { SetProperty(ref _RemovedButton, value); }
        }

        /// <summary>
        /// ローディング画面
        /// （True:ローディング中、Falseはコンテンツ表示）
        /// </summary>
        private bool _IsLoading = true;
        /// <summary>
        /// Starts true and is set to false at the end of OnNavigatedTo, even after a failed load.
        /// </summary>
        public bool IsLoading
        {
            get { return _IsLoading; }
            set { SetProperty(ref _IsLoading, value); }
        }



        /// <summary>
        /// メモ（▼ボタン）押下
        /// </summary>
        private bool _MemoFlg = false;
        public bool MemoFlg
        {
            get { return _MemoFlg; }
            set { SetProperty(ref _MemoFlg, value); }
        }

        /// <summary>
        /// メモ（ポップアップ）
        /// </summary>
        private string _MemoSTR = null;
        public string MemoSTR
        {
            get { return _MemoSTR; }
            set { SetProperty(ref _MemoSTR, value); }
        }


        /// <summary>
        /// IInitialize iplementation
        /// </summary>
        /// <param name="parameters"></param>
        public void Initialize(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Only defers to the base class; no state is saved when leaving.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }


        #region "Pin表示Region"

        /// <summary>
        /// Raised after Region and PinList have been updated.
        /// </summary>
        public event EventHandler PinChanged;

        /// <summary>
        /// Places a single pin for the photo and sets the map region around it. If the computed
        /// span's radius is under 1 km, it becomes a 3 km radius around the same center, e.g. 200 m
        /// becomes 3000 m.
        /// </summary>
        void ShowPins(PhotoModel Photo)
        {
            var _RouteList = new ObservableCollection<Lib.Core.Position>();

            //新規作成の場合がありえるので、安全策として、lat,lngで計算したバウンダリーを画面表示する

            //デフォルトの位置情報を表示する時は、画面の大きさに合わせて縮尺調整して表示
            ObservableCollection<Pin> pins = new ObservableCollection<Pin>(){
                    new Pin()
                    {
                        // The pin label is the photo timestamp and the tag is its id, which is
                        // Guid.Empty for the fallback photo.
                        Label = Photo.Timestamp.ToString("yyyy.MM.dd HH:mm:ss"),
                        Tag = Photo.PhotoId,
                        Position = new Xamarin.Forms.GoogleMaps.Position(Photo.Lat, Photo.Lng),
                        Icon = MarkrIconBitmap[0],
                    },
                };

            _RouteList.Add(new Lib.Core.Position(Photo.Lat, Photo.Lng));

            var points = Lib.Client.MapUtil.MergePoints(_RouteList, null);
            var limitedPoints = Lib.Client.MapUtil.CalcLimits(points);

            ObservableCollection<Xamarin.Forms.GoogleMaps.Position> mapPosList = new ObservableCollection<Xamarin.Forms.GoogleMaps.Position>();

            limitedPoints.ToList().ForEach(pos =>
            {
                mapPosList.Add(new Xamarin.Forms.GoogleMaps.Position(pos.Lat, pos.Lng));
            });

            var mapSpan = Xamarin.Forms.GoogleMaps.MapSpan.FromBounds(Bounds.FromPositions(mapPosList));

            if (mapSpan.Radius.Meters < Xamarin.Forms.GoogleMaps.Distance.FromKilometers(1).Meters)
            {//最小の縮尺の制限（1キロ）
                mapSpan = Xamarin.Forms.GoogleMaps.MapSpan.FromCenterAndRadius(mapSpan.Center, Xamarin.Forms.GoogleMaps.Distance.FromKilometers(3));
            }

            Region = mapSpan;

            // Cleared and refilled rather than replaced, so the bound collection instance stays
            // the same.
            PinList.Clear();

            pins.ToList().ForEach(item =>
            {
                PinList.Add(item);
            });

            PinChanged?.Invoke(this, new EventArgs());

        }

        /// <summary>
        /// Returns one BitmapDescriptor per entry in MarkerAssets, in the same order, with the
        /// resource name as its id.
        /// </summary>
        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {//痛ましいほどに無機質ではあるが、アセットに追加した画像ファイルを配列にしてに収める
            var assemly = GetType().GetTypeInfo().Assembly;
            var bitmap = new List<BitmapDescriptor>();
            bitmap.AddRange(
                        MarkerAssets.Select(fileName =>
                        BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName))
        );
            return bitmap;

        }
        /// <summary>
        /// Opens an embedded resource from this assembly, passing an empty name when fileName is
        /// null.
        /// </summary>
        private Stream GetResourceStream(string fileName)
        {
            var assemly = GetType().GetTypeInfo().Assembly;
            return assemly.GetManifestResourceStream((fileName == null ? "" : fileName));
        }
        #endregion


    }
}
