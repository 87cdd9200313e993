/*
 * Shows the work diary entries recorded for one set trap, and starts either a preview of an entry
 * or the creation of a new Fix diary. OnNavigatedTo takes the trap from the navigation parameters
 * and must run first. It then calls GetWorkDiaryGalleryBlockList, which runs Search against the
 * local database and wraps each result for binding. GoDetailCommand and WorkDiaryCreate navigate
 * to other pages. One isNotOperation flag, shared by both commands and reset in OnNavigatedTo,
 * blocks a second navigation while one is in progress.
 */
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.IO;
using Acr.UserDialogs;
using AiForms.Dialogs;
using AiForms.Dialogs.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Device = Xamarin.Forms.Device;
using Position = BraneNix.Lib.Core.Position;

namespace BraneNix.MobileApp.ViewModels
{
    public class WorkDiaryListViewModel : ViewModelBase
    {
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;
        private bool isInited = false;
        /// <summary>
        /// LoadBitmapDescriptors turns these embedded resource names into marker icons, keeping the
        /// order of this list.
        /// </summary>
        private List<string> MarkerAssets = new List<string>() { "BraneNix.MobileApp.Asset.marker-disable.png",
                                                                 "BraneNix.MobileApp.Asset.marker-active.png",
                                                                 "BraneNix.MobileApp.Asset.marker-default.png" };

        public WorkDiaryListViewModel(
        INavigationService navigationService,
        IPageDialogService dialogService,
        IUserDialogs acrDialog,
        IDialog aiDialog)

        : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;
            PinList = new ObservableCollection<Pin>();

            // MarkrIconBitmap is static, so each new instance reloads it and replaces the icons
            // for every instance.
            MarkrIconBitmap = LoadBitmapDescriptors();
        }

        private DateTime _isOperatTime = DateTime.Now;
        /// <summary>連打防止用</summary>
        public DateTime isOperatTime
        {
            get => _isOperatTime;
            set => SetProperty(ref _isOperatTime, value);
        }

        /// <summary>
        /// Busy flag shared by GoDetailCommand, PreviewExec, WorkDiaryCreateExec and OnNavigatedTo.
        /// While it is true, new taps are ignored.
        /// </summary>
        private bool isNotOperation = false;
        private DelegateCommand<object> _GoDetailCommand;
        public DelegateCommand<object> GoDetailCommand => _GoDetailCommand ??= new DelegateCommand<object>(
            async (o) =>
            {
                try //連打防止
                {
                    // Releases a flag left set for more than 5 seconds. The time is updated even
                    // on ignored taps, so a tap at t=0 followed by taps every 2 seconds keeps
                    // pushing the release back.
                    if (isOperatTime < DateTime.Now.AddSeconds(-5) && isNotOperation)
                    {
                        isNotOperation = false;
                    }
                    isOperatTime = DateTime.Now;
                    if (isNotOperation)
                    {
                        return;
                    }
                    isNotOperation = true;
                    // A parameter that is not a WorkDiaryGalleryBlock becomes null here.
                    // PreviewExec then throws inside its own try and does not navigate.
                    await PreviewExec(o as WorkDiaryGalleryBlock);
                }
                catch { }
                // Errors are swallowed, so the flag is cleared on every path through the command.
                isNotOperation = false;
            }
        );

        private async Task PreviewExec(WorkDiaryGalleryBlock GalleryData)
        {
            try
            {
                NavigationParameters parameters = new NavigationParameters();
                DataUtil DataUtil = new DataUtil(Config.DatabaseFilePath);
                Guid Id = DataUtil.CurrentLoggedInInfo.UserId;
                ImageManager ImageManager = new ImageManager(Config.UserFilePath(Id));
                Guid diaryId = GalleryData.WorkDiaryItem.DiaryId;

                DiaryModel DiaryModel = new DiaryModel();
                // Entries written by the current user are reloaded in full from the local
                // database. For other users' entries, the code builds a Fix diary with an empty
                // id, no photos, a new catch and the entry's coordinates.
                if (GalleryData.WorkDiaryItem.UserId == Id)
                {
                    DiaryModel = await new DiaryModel().GetId(Id, diaryId, DataUtil.ConnectionString, ImageManager.PhotoDirPath);
                }
                else
                {
                    DiaryModel = DiaryModel.Create(GalleryData.WorkDiaryItem.UserId);
                    DiaryModel.DiaryId = Guid.Empty;
                    DiaryModel.ActionTypeEnum = ActionType.Fix;
                    DiaryModel.PhotoIdList = new List<Guid>();
                    DiaryModel.Lat = GalleryData.WorkDiaryItem.Lat;
                    DiaryModel.Lng = GalleryData.WorkDiaryItem.Lng;
                    DiaryModel.LatOriginal = GalleryData.WorkDiaryItem.LatOriginal;
                    DiaryModel.LngOriginal = GalleryData.WorkDiaryItem.LngOriginal;
                    DiaryModel.Catch = DiaryCatchModel.Create();
                }

                // The preview page gets both the diary built here and the original gallery entry.
                parameters.Add("DiaryModel", DiaryModel);
                parameters.Add("TrapWorkDiaryGalleryModel", GalleryData.WorkDiaryItem);
                await Nav.NavigateAsync("DiaryPreview", parameters);
            }
            catch (Exception)
            {
            }
            // Cleared here as well as in the command, so a direct call also leaves the flag
            // released.
            isNotOperation = false;
        }

        private DelegateCommand _WorkDiaryCreate;
        public DelegateCommand WorkDiaryCreate => _WorkDiaryCreate ??= new DelegateCommand(
                async () =>
                {
                    await WorkDiaryCreateExec();
                }
            );

        private async Task WorkDiaryCreateExec()
        {
            DataUtil DataUtil = new DataUtil(Config.DatabaseFilePath);
            Guid Id = DataUtil.CurrentLoggedInInfo.UserId;
            NavigationParameters parameters = new NavigationParameters();
            // The database lookup above runs even when the tap is then ignored. The flag set below
            // is not cleared in this method; OnNavigatedTo clears it when this page is shown
            // again.
            if (isNotOperation)
            {
                return;
            }

            isNotOperation = true;

            //最新写真の取得
            Guid Pid = Guid.Empty;
            var tmp = SearchPhoto(Pid);

            DiaryModel Diary = DiaryModel.Create(Id);
            Diary.ActionTypeEnum = ActionType.Fix;
            // The new diary takes its position from the trap, so SetTrapGalleryData must already
            // be set by OnNavigatedTo.
            Diary.Lat = SetTrapGalleryData.Lat;
            Diary.Lng = SetTrapGalleryData.Lng;
            parameters.Add("DiaryModel", Diary);
            parameters.Add("GoBackForm", "WorkDiaryList");
            parameters.Add("SetTrapGalleryData", SetTrapGalleryData);
            // Sent as the chosen action type, together with ActionTypeEnum set to Fix on the
            // diary.
            KeyValuePair<int, string> iddd = new KeyValuePair<int, string>(6, "巡回日誌");
            parameters.Add("SelectedActionType", iddd);
            parameters.Add("FromView", "WorkDiaryList");

            // Opens the create page modally, without animation, inside a NavigationPage.
            await Nav.NavigateAsync("NavigationPage/DiaryCreate", parameters, true, false);
        }

        /// <summary>
        /// Static, so one icon list is shared by every instance of this view model.
        /// </summary>
        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }

        /// <summary>
        /// Builds a new FontSizeModel for the current platform on every read.
        /// </summary>
        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());

        #region Bind property

        private MapSpan _region;
        /// <summary>Google Mapのリージョン</summary>
        public MapSpan Region
        {
            get => _region;
            set => SetProperty(ref _region, value);
        }

        private bool _WorkCreateVisible;
        public bool WorkCreateVisible
        {
            get => _WorkCreateVisible;
            set => SetProperty(ref _WorkCreateVisible, value);
        }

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

        public ObservableCollection<Pin> PinList { get; set; }

        public Position nowPos { get; set; }

        private List<KeyValuePair<int, string>> _TrapStatusList;
        /// <summary>
        /// Drops the first entry of Constant.TrapStatusLabel and caches the rest on first read.
        /// </summary>
        public List<KeyValuePair<int, string>> TrapStatusList
            => _TrapStatusList ??= Constant.TrapStatusLabel.ToList().Skip(1).ToList();

        #endregion

        /// <summary>
        /// Clears the empty-list message and the busy flag, and shows the create button again,
        /// before reloading.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            NoTrapLabelText = "";
            IsNoTrap = false;
            isNotOperation = false;
            WorkCreateVisible = true;

            try
            {
                var mode = parameters.GetNavigationMode();

                // Both keys are optional. When a key is missing, the value from an earlier
                // navigation stays, so coming back from a page that does not send them keeps the
                // same trap.
                if (parameters.ContainsKey("SetTrapGalleryModel"))
                {
                    SetTrapGalleryData = (SetTrapGalleryModel)parameters["SetTrapGalleryModel"];
                }
                if (parameters.ContainsKey("GoBackForm"))
                {
                    GoBackForm = (string)parameters["GoBackForm"];
                }

                isInited = true;
                // Any exception from the casts or the reload is caught, so the page still opens
                // with whatever data it already had.
                GetWorkDiaryGalleryBlockList();
            }
            catch (Exception e)
            {
                string message = e.Message;
            }

            base.OnNavigatedTo(parameters);

            // These reads are outside the try block, so a null SetTrapGalleryData throws here.
            if (SetTrapGalleryData.IsRemoved)
            {
                WorkCreateVisible = false;
            }

            string t = "巡回日誌リスト";
            if (SetTrapGalleryData.IsLink.GetValueOrDefault())
            {
                t += "(共有中)";
            }
            this.Title = t;
            isNotOperation = false;
        }

        /// <summary>
        /// Replaces WorkDiaryBlockData with fresh results. It shows a message naming the trap's
        /// setup location when there are none.
        /// </summary>
        public void GetWorkDiaryGalleryBlockList()
        {
            NoTrapLabelText = "";
            IsNoTrap = false;
            WorkDiaryBlockData = Search();
            if (!WorkDiaryBlockData.Any())
            {
                NoTrapLabelText = "「" + SetTrapGalleryData.SetupLocationName + "」の巡回日誌はありません。";
                IsNoTrap = true;
            }
        }

        /// <summary>
        /// Loads the trap's work diaries for the logged-in user from the local database and wraps
        /// each one in a WorkDiaryGalleryBlock.
        /// </summary>
        private ObservableCollection<WorkDiaryGalleryBlock> Search()
        {
            var resultList = new ObservableCollection<WorkDiaryGalleryBlock>();
            DataUtil DataUtil = new DataUtil(Config.DatabaseFilePath);
            Guid UserId = DataUtil.CurrentLoggedInInfo.UserId;
            ImageManager ImageManager = new ImageManager(Config.UserFilePath(UserId));

            var list = new List<TrapWorkDiaryGalleryModel>();
            try
            {
                list = new TrapWorkDiaryGalleryModel()
                        .SearchList(UserId, SetTrapGalleryData.DiaryId, DataUtil.ConnectionString, ImageManager.PhotoDirPath)
                        .ToList();

                if (list.Any())
                {
                    list.ForEach(item =>
                    {
                        var ComplexPhotoIdList = new List<ComplexPhotoId>();
                        // Each photo id becomes a medium-size ComplexPhotoId. An entry with no
                        // photos gets a single Guid.Empty id, so every block has at least one
                        // item.
                        if (item.PhotoIdList.Any())
                        {
                            item.PhotoIdList.ToList().ForEach(photo =>
                            {
                                ComplexPhotoIdList.Add(new ComplexPhotoId(item.UserId, photo, PhotoSize.M));
                            });
                        }
                        else
                        {
                            ComplexPhotoIdList.Add(new ComplexPhotoId(item.UserId, Guid.Empty, PhotoSize.M));
                        }
                        item.ComplexPhotoIdList = ComplexPhotoIdList;
                        // Records the viewing user on each entry, next to the entry's own UserId.
                        item.MyUserId = UserId;
                        resultList.Add(new WorkDiaryGalleryBlock() { WorkDiaryItem = item });
                    });

                    return resultList;
                }
                else
                {
                    return resultList;
                }
            }
            catch (Exception e)
            {
                // On failure, returns the blocks added before the exception, which may be a
                // partial list.
                string message = e.Message;
                return resultList;
            }
        }

        /// <summary>
        /// Waits the given number of milliseconds, then runs the action on the context the await
        /// resumes on.
        /// </summary>
        protected async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute();
        }

        /// <summary>
        /// Bindable wrapper so that replacing an entry raises a property change.
        /// </summary>
        public class WorkDiaryGalleryBlock : BindableBase
        {
            private TrapWorkDiaryGalleryModel _WorkDiaryItem;
            public TrapWorkDiaryGalleryModel WorkDiaryItem
            {
                get => _WorkDiaryItem;
                set => SetProperty(ref _WorkDiaryItem, value);
            }
        }

        private IEnumerable<PhotoModel> SearchPhoto(Guid PhotoId)
        {
            var DataUtil = new DataUtil(Config.DatabaseFilePath);
            Guid UserId = DataUtil.CurrentLoggedInInfo.UserId;
            // ToList runs the query now, before the DataUtil it uses goes out of scope.
            return PhotoModelExtensions.SearchPhotoId(new PhotoModel(), UserId, PhotoId, DataUtil.ConnectionString).ToList();
        }

        /// <summary>
        /// The trap whose diaries are listed. Search, WorkDiaryCreateExec and OnNavigatedTo all
        /// read it without a null check.
        /// </summary>
        public SetTrapGalleryModel SetTrapGalleryData
        {
            get => _SetTrapGalleryData;
            set => SetProperty(ref _SetTrapGalleryData, value);
        }
        private SetTrapGalleryModel _SetTrapGalleryData;

        public string GoBackForm
        {
            get => _GoBackForm;
            set => SetProperty(ref _GoBackForm, value);
        }
        private string _GoBackForm;

        public ObservableCollection<WorkDiaryGalleryBlock> WorkDiaryBlockData
        {
            get => _WorkDiaryBlockData;
            set => SetProperty(ref _WorkDiaryBlockData, value);
        }
        private ObservableCollection<WorkDiaryGalleryBlock> _WorkDiaryBlockData;

        /// <summary>
        /// Yields one descriptor per name in MarkerAssets, in the same order.
        /// </summary>
        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            var bitmapDescriptors = new List<BitmapDescriptor>();
            bitmapDescriptors.AddRange(MarkerAssets.Select(fileName =>
                BitmapDescriptorFactory.FromStream(this.GetResourceStream(fileName), fileName)
            ));
            return bitmapDescriptors;
        }

        private Stream GetResourceStream(string fileName)
        {
            var assembly = GetType().GetTypeInfo().Assembly;
            // A null name becomes an empty string before the lookup.
            return assembly.GetManifestResourceStream(fileName??"");
        }

    }
}
