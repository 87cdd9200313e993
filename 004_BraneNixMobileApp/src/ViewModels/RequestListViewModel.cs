/*
 * Loads and shows the logged-in user's requests for one request status, and remembers which row
 * was opened so the list can be updated on return. Setting SelectedStatus starts
 * GetOrganizationList without awaiting it. That method calls DataSearch against the web API,
 * stores the result in both origRequestList and RequestList, and then raises ListChanged. A row
 * tap goes through CellTap to GoRequestPreview, which records the row's DiaryId; OnNavigatedTo
 * later uses that id to remove or refresh the row. The isNotOperation flag is shared by the load,
 * preview and back-navigation paths, so a second one started while one runs returns at once.
 */
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using AiForms.Dialogs.Abstractions;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using System.Diagnostics;
using ExifLib;
using Exif = ExifLib.ExifReader;

using static BraneNix.MobileApp.ViewModels.MyRequestListViewModel;

namespace BraneNix.MobileApp.ViewModels
{
    public class RequestListViewModel : ViewModelBase, IInitialize
    {
        /// <summary>
        /// Read once from the local database in the constructor and passed as the user to the API
        /// calls in DataSearch.
        /// </summary>
        readonly Guid CurrentUserId;
        readonly INavigationService Nav;
        readonly IPageDialogService Dialog;
        readonly IUserDialogs AcrDialog;
        readonly IDialog AiDialog;

        private bool IsInited = false;
        /// <summary>
        /// Re-entry guard shared by GetOrganizationList, GoBackDiary and GoRequestPreview.
        /// OnNavigatedTo forces it back to false on entry and on exit, so a guard left set by an
        /// earlier navigation does not lock the page.
        /// </summary>
        private bool isNotOperation = false;

        public Xamarin.Forms.ImageSource IconBitmap
        {
#pragma warning disable
            // Builds a new ImageSource from the first MarkerAssets entry on every read.
            get { return Xamarin.Forms.ImageSource.FromResource(MarkerAssets[0]); ; }
#pragma warning restore
        }

        /// <summary>
        /// A new FontSizeModel is built for the current platform on every read.
        /// </summary>
        public FontSizeModel FontSize { get { return new FontSizeModel(DeviceUtil.GetPlatform()); } }

        public MasterViewModel SideMenu { get; set; }

        /// <summary>
        /// Starts true through the public backing field and is set false once a status load
        /// finishes.
        /// </summary>
        public bool isDataloading
        {
            get => _isDataloading;
            set => SetProperty(ref _isDataloading, value);
        }

        public RequestRouteModel _RequestRouteData;
        public RequestRouteModel RequestRouteData
        {
            get => _RequestRouteData;
            set => SetProperty(ref _RequestRouteData, value);
        }
        /// <summary>
        /// Holds the last server result. After a non-empty result, RequestList points at this same
        /// instance, so a removal from one shows in the other.
        /// </summary>
        ObservableCollection<BonusExtendModel> _origRequestList;
        public ObservableCollection<BonusExtendModel> origRequestList
        {
            get => _origRequestList = _origRequestList ?? new ObservableCollection<BonusExtendModel>();
            set => SetProperty(ref _origRequestList, value);
        }
        ObservableCollection<BonusExtendModel> _RequestList;
        public ObservableCollection<BonusExtendModel> RequestList
        {
            get => _RequestList = _RequestList ?? new ObservableCollection<BonusExtendModel>();
            set => SetProperty(ref _RequestList, value);
        }

        private List<KeyValuePair<int, string>> _RequestStatusList;
        /// <summary>
        /// Rebuilt on every read, which also refreshes the backing field that OnNavigatedTo reads
        /// directly. Keys 1 and 0 take their labels from positions 1 and 0 of
        /// Constant.RequestStatusLabel, and the other labels are fixed here. Key 1 comes first, so
        /// it is the default status.
        /// </summary>
        public List<KeyValuePair<int, string>> RequestStatusList
        {
            get
            {
                var org = Constant.RequestStatusLabel.ToList();
                _RequestStatusList = new List<KeyValuePair<int, string>>();
                _RequestStatusList.Add(new KeyValuePair<int, string>(1, org[1].Value));     //申請中
                _RequestStatusList.Add(new KeyValuePair<int, string>(64, "差し戻し"));      //差し戻し
                _RequestStatusList.Add(new KeyValuePair<int, string>(128,"棄却"));          //棄却
                _RequestStatusList.Add(new KeyValuePair<int, string>(4,  "行政処理中"));    //行政処理中
                _RequestStatusList.Add(new KeyValuePair<int, string>(8,  "全て承認済"));    //全て承認済
                _RequestStatusList.Add(new KeyValuePair<int, string>(0,  org[0].Value));    //未達成
                return _RequestStatusList;
            }
        }

        private KeyValuePair<int, string> _SelectedStatus;
        public KeyValuePair<int, string> SelectedStatus
        {
            get => _SelectedStatus;
            set
            {
                // A default KeyValuePair has a null Value, so resetting the selection starts no
                // fetch. The fetch is not awaited, so the property changes before the data
                // arrives.
                if (!string.IsNullOrEmpty(value.Value))
                {
                    _ = GetOrganizationList(value);
                }
                SetProperty(ref _SelectedStatus, value);
            }
        }

        private async Task GetOrganizationList(KeyValuePair<int, string> value)
        {
            // Returns at once while another guarded operation runs; SelectedStatus still changes
            // in that case, but the list is not reloaded.
            if (isNotOperation) { return; }
            isNotOperation = true;
            try
            {
                // The loading mask is disposed when the block ends, including when something
                // inside it throws.
                using (AcrDialog.Loading("通信中...", null, null, true, MaskType.Black))
                {
                    origRequestList = await DataSearch(value.Key);

                    // A non-empty result makes both properties share one collection, while an
                    // empty result gives RequestList its own new empty collection.
                    if (origRequestList.Any())
                    {
                        RequestList = origRequestList;
                    }
                    else
                    {
                        RequestList = new ObservableCollection<BonusExtendModel>();
                    }
                    isDataloading = false;
                    // Raised only after both lists and isDataloading are updated, so handlers see
                    // the new data.
                    ListChanged?.Invoke(this, new EventArgs());
                }
            }
            catch { }
            // Cleared after the catch, so a failure still releases the guard.
            isNotOperation = false;
        }

        public async Task GoBackDiary()
        {
            if (isNotOperation) { return; }
            isNotOperation = true;
            try
            {
                // The absolute path replaces the navigation stack with the master page, its
                // navigation page and the diary list.
                await Nav.NavigateAsync("/Master/NavigationPage/DiaryList");
            }
            catch { }
            isNotOperation = false;
        }

        /// <summary>
        /// Loads the marker icon streams into the shared static list and reads the logged-in user
        /// id from the local database; that id stays fixed for the life of this instance.
        /// </summary>
        public RequestListViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog, IDialog aiDialog)
            : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;
            MarkrIconBitmap = LoadBitmapDescriptors();
            var Database = new DataUtil(Config.DatabaseFilePath);

            CurrentUserId = Database.CurrentLoggedInInfo.UserId;
        }

        private DelegateCommand<BonusExtendModel> _CellTap;
        public DelegateCommand<BonusExtendModel> CellTap => _CellTap ?? (_CellTap = new DelegateCommand<BonusExtendModel>(async model =>
        {
            await GoRequestPreview(model);
        }));

        private async Task GoRequestPreview(BonusExtendModel model)
        {
            if (isNotOperation) { return; }
            isNotOperation = true;
            // The id is recorded only for status 1; for any other status it stays Guid.Empty, so
            // OnNavigatedTo leaves the list alone. For example, a row tapped under status 64
            // leaves CellTapDiaryId empty.
            CellTapDiaryId = Guid.Empty;
            if (SelectedStatus.Key == 1)
            {
                CellTapDiaryId = model.DiaryId;
            }
            var p = new NavigationParameters();
            // The tapped model goes into the parameters under the key held in CellParameter.
            p.Add(CellParameter, model);
            await Nav.NavigateAsync("RequestPreview", p);
            isNotOperation = false;
        }

        /// <summary>
        /// Static, so each constructor replaces the list seen by all instances. Entries follow the
        /// order of MarkerAssets and are null where no resource has that name.
        /// </summary>
        private static List<Stream> MarkrIconBitmap { get; set; }
        private List<string> MarkerAssets = new List<string>() { "BraneNix.MobileApp.Asset.wait.png", "BraneNix.MobileApp.Asset.end.png" , "BraneNix.MobileApp.Asset.end2.png" , "BraneNix.MobileApp.Asset.rerurn.png" , "BraneNix.MobileApp.Asset.reject.png" };

        /// <summary>
        /// Diary id of the last row opened under status 1, or Guid.Empty. OnNavigatedTo reads it
        /// and clears it after a return from the reject page.
        /// </summary>
        public Guid CellTapDiaryId { get; set; }

        public void Initialize(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reset on entry to release any guard that was still set when another page was opened.
            isNotOperation = false;
            try
            {
                if (parameters.GetNavigationMode() == NavigationMode.New)
                {
                    // Runs only when the page is pushed new with no status chosen, and picks key
                    // 1. The backing field is filled only once RequestStatusList has been read.
                    // First throws while the field is null or empty, and the catch below absorbs
                    // that.
                    if (string.IsNullOrEmpty(SelectedStatus.Value))
                    {
                        SelectedStatus = _RequestStatusList.First();
                    }
                }
                else if (parameters.ContainsKey("From"))
                {
                    // On return from the reject page, the tapped row is removed from RequestList.
                    // After a non-empty load RequestList shares its instance with origRequestList,
                    // so the row leaves both.
                    if ((string)parameters["From"] == "RequestReject")
                    {
                        if (!string.IsNullOrEmpty(SelectedStatus.Value))
                        {
                            var cellTap = RequestList.Where(d => d.DiaryId == CellTapDiaryId);
                            if (cellTap.Any())
                            {
                                RequestList.Remove(cellTap.First());
                            }
                        }
                        CellTapDiaryId = Guid.Empty;
                    }
                }
                else if (CellTapDiaryId != Guid.Empty && origRequestList.Any())
                {
                    // On any other return with a remembered row, First throws if that row is no
                    // longer listed, and the catch below ignores the exception.
                    var listData = RequestList.Where(d => d.DiaryId == CellTapDiaryId).First();
                    if (listData.IsNew == true)
                    {
                        listData.IsNew = false;
                        // After IsNew is cleared, a copy is stored back at the same index. Setting
                        // an ObservableCollection element raises a Replace change, so a bound list
                        // redraws that cell.
                        var newModel = new BonusExtendModel(listData);
                        RequestList[RequestList.IndexOf(listData)] = newModel;
                        // When both properties hold one collection, this finds the copy just
                        // stored. When they are separate collections, it clears IsNew in
                        // origRequestList as well.
                        origRequestList.Where(d => d.DiaryId == CellTapDiaryId).First().IsNew = false;
                    }
                }
            }
            catch { }
            base.OnNavigatedTo(parameters);
            isNotOperation = false;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Returns an empty collection without calling the API when the network check fails. It
        /// also returns one after any exception, once the message has been shown in an alert and
        /// traced. The query covers one year before the current JST time to one day after it, and
        /// rows whose Diary is null are dropped.
        /// </summary>
        private async Task<ObservableCollection<BonusExtendModel>> DataSearch(int RequestStatus)
        {
            if (await DeviceUtil.CheckConnectingNetwork(Dialog, false))
            {
                try
                {
                    ObservableCollection<BonusExtendModel> result = new ObservableCollection<BonusExtendModel>();
                    var requests = new List<RequestTaskModel>();

                    // Status 1 asks for up to 10000 rows at offset 0. Every other status asks for
                    // 500 and warns that only the first 500 are shown.
                    if (RequestStatus == 1)
                    { 
                        (await new RequestApi(Config.WebApiBaseUrl, Config.ApiKey).OrganizationList(CurrentUserId, TimeUtil.JstNow().AddYears(-1), TimeUtil.JstNow().AddDays(1), 10000, 0, RequestStatus))
                                .ToList().Where(d => d.Diary != null).ToList().ForEach(d =>
                        {
                            result.Add(new BonusExtendModel(d));
                        });
                    }
                    else
                    {
                        (await new RequestApi(Config.WebApiBaseUrl, Config.ApiKey).OrganizationList(CurrentUserId, TimeUtil.JstNow().AddYears(-1), TimeUtil.JstNow().AddDays(1), 500, 0, RequestStatus))
                                .ToList().Where(d => d.Diary != null).ToList().ForEach(d =>
                                {
                                    result.Add(new BonusExtendModel(d));
                                });
                        // The count is taken after rows without a Diary are dropped: if the server
                        // returns 500 rows and 3 have no Diary, 497 remain and no warning is
                        // shown.
                        if (result.Count >= 500)
                        {
                            await Dialog.DisplayAlertAsync("【注意】", "先頭500件を表示します。", "OK");
                        }
                    }
                    return result;
                }
                catch(Exception e)
                {
                    await Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました。\r\n" + e.Message, "OK");
                    Trace.TraceError(e.Message);
                    return new ObservableCollection<BonusExtendModel>();
                }
            }
            else
            {
                return new ObservableCollection<BonusExtendModel>();
            }
        }

        /// <summary>
        /// Collects the DiaryId of each RequestModel and asks DiaryModel for matching diaries,
        /// using the local database connection and the user's photo folder. The results are ordered
        /// newest EntryDate first.
        /// </summary>
        private async Task<List<DiaryModel>> SearchTimeCatch(List<RequestModel> LeaderList)
        {
            var Database = new DataUtil(Config.DatabaseFilePath);
            var CurrentLoggedInUserId = Database.CurrentLoggedInInfo.UserId;
            var Manager = new ImageManager(Config.UserFilePath(CurrentLoggedInUserId));

            List<Guid> diaryIdList = new List<Guid>();
            LeaderList.ForEach(item => { diaryIdList.Add(item.DiaryId); });

            return (await (new DiaryModel()).GetCatchDiaryIdList(CurrentLoggedInUserId, diaryIdList, Database.ConnectionString, Manager.PhotoDirPath)).OrderByDescending(d => d.EntryDate).ToList();
        }

        private List<Stream> LoadBitmapDescriptors()
        {
            var assembly = GetType().GetTypeInfo().Assembly;
#pragma warning disable
            List<Stream> iconBitmap = new List<Stream>();
            // One stream per MarkerAssets entry, in the same order, so index 0 is the same
            // resource that IconBitmap uses.
            iconBitmap.AddRange(MarkerAssets.Select(fileName => GetResourceStream(fileName)));
#pragma warning restore
            return iconBitmap;
        }

        private List<BitmapDescriptor> LoadBitmapDescriptors3()
        {
            var assembly = GetType().GetTypeInfo().Assembly;
#pragma warning disable
            List<BitmapDescriptor> iconBitmap = new List<BitmapDescriptor>();
            // Wraps the same resources as Google Maps marker bitmaps, each identified by its
            // resource name.
            iconBitmap.AddRange(MarkerAssets.Select(fileName => BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));
#pragma warning restore
            return iconBitmap;
        }

        private Stream GetResourceStream(string fileName)
        {
            var assembly = GetType().GetTypeInfo().Assembly;
#pragma warning disable
            // A null name becomes an empty string. GetManifestResourceStream returns null for a
            // name the assembly does not contain.
            return assembly.GetManifestResourceStream(fileName ?? "");
#pragma warning restore
        }

        //変更通知
        public event EventHandler ListChanged;

        /// <summary>
        /// Navigation parameter keys held as static strings; CellParameter is the key
        /// GoRequestPreview uses for the tapped model.
        /// </summary>
        public static readonly string RequestParameter = "RequestParam";
        public static readonly string CellParameter = "BonusExtendModel";

        /// <summary>
        /// Public field behind isDataloading; its initial true marks the list as loading until the
        /// first fetch completes.
        /// </summary>
        public bool _isDataloading = true;
    }
}
