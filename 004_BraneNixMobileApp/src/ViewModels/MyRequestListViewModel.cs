/*
 * Backs a page listing the current user's requests. On each arrival it downloads the past year's
 * requests from the web API and filters them by a bit-flag status picker into the bound ViewList.
 * It then records each diary's serial in a local table and starts an upload sync. OnNavigatedTo
 * loads DeleDiary and MyList and then re-assigns SelectedStatus, whose setter rebuilds ViewList,
 * so the setter depends on DeleDiary being loaded first. The three commands navigate away and set
 * isNotOperation, which blocks further taps until OnNavigatedTo clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using Microsoft.EntityFrameworkCore;
using Plugin.InputKit.Shared.Controls;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace BraneNix.MobileApp.ViewModels
{
    public class MyRequestListViewModel : ViewModelBase
    {
        /// <summary>
        /// Read once from the local database in the constructor, so it stays fixed for the life of
        /// this view model and scopes every query and sync below.
        /// </summary>
        private readonly Guid CurrentUserId;
        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;


        public static readonly string CellParameter = nameof(BonusExtendModel);
        public static readonly string From = "MyRequestList";


        /// <summary>
        /// Set by each navigation command and cleared at the end of OnNavigatedTo, so a second tap
        /// before the page is shown again does nothing.
        /// </summary>
        private bool isNotOperation = false;
        public bool _isDataloading = true;
        private IEnumerable<BonusExtendModel> _MyList;
        private ObservableCollection<BonusExtendModel> _ViewList;
        private List<KeyValuePair<int, string>> _RequestStatusList;
        private KeyValuePair<int, string> _SelectedStatus;

        private DelegateCommand _DiaryPick;
        private DelegateCommand<BonusExtendModel> _CellTap;
        private DelegateCommand _RequestPreview;

        /// <summary>
        /// Holds the diary of the tapped row while the preview page is open; on return its row's
        /// IsNew is cleared and the field is reset to empty.
        /// </summary>
        private Guid DoneRequestDiaryID = Guid.Empty;

        public MyRequestListViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog,
            IDialog aiDialog) : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;
            // The database file is opened here only to read the logged-in user, before any
            // navigation.
            DataUtil _d = new DataUtil(Config.DatabaseFilePath);
            CurrentUserId = _d.CurrentLoggedInInfo.UserId;
        }


        /// <summary>
        /// A new instance is built on every read, sized for the current platform.
        /// </summary>
        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());

        /// <summary>
        /// Diaries of this user marked deleted within the last year, refreshed in OnNavigatedTo;
        /// rows whose DiaryId appears here are left out of ViewList.
        /// </summary>
        public List<TblDiary> DeleDiary { get; set; }

        public bool isDataloading
        {
            get => _isDataloading;
            set => SetProperty(ref _isDataloading, value);
        }

        /// <summary>
        /// Lazily starts as an empty list, so filtering before the first download yields an empty
        /// view instead of failing.
        /// </summary>
        IEnumerable<BonusExtendModel> MyList { get => _MyList ?? (_MyList = new List<BonusExtendModel>()); set => SetProperty(ref _MyList, value); }
        public ObservableCollection<BonusExtendModel> ViewList { get => _ViewList ?? (_ViewList = new ObservableCollection<BonusExtendModel>()); set => SetProperty(ref _ViewList, value); }

        /// <summary>
        /// Keys are bit flags tested with a bitwise AND against each item's Status; key 0 stands
        /// for the unfiltered choice.
        /// </summary>
        public List<KeyValuePair<int, string>> RequestStatusList => _RequestStatusList ?? (_RequestStatusList = new List<KeyValuePair<int, string>>
        {
            new KeyValuePair<int,string>(0, "すべて"),
            new KeyValuePair<int,string>(1, "一次承認待ち"),
            new KeyValuePair<int,string>(4, "行政処理中"),
            new KeyValuePair<int,string>(8, "全て承認済"),
            new KeyValuePair<int,string>(64, "差し戻し"),
            new KeyValuePair<int,string>(128, "棄却"),
        });

        public KeyValuePair<int, string> SelectedStatus
        {
            get => _SelectedStatus;
            set
            {
                // A pair with an empty label, such as the default value, leaves ViewList as it is
                // and only updates the selection.
                if (!string.IsNullOrEmpty(value.Value))
                {
                    // ViewList is replaced rather than cleared, so the binding receives a new
                    // collection through SetProperty.
                    ViewList = new ObservableCollection<BonusExtendModel>();
                    // The first key of Constant.RequestStatusLabel selects every downloaded item,
                    // minus the deleted diaries.
                    if (value.Key == Constant.RequestStatusLabel.First().Key)
                        MyList.ToList().ForEach(item =>
                        {
                            if (DeleDiary.Where(d => d.DiaryId == item.DiaryId).Any() == false)
                                ViewList.Add(item);
                        });
                    else
                    {
                        int keyInt = value.Key;
                        // Key 4 widens to mask 6, so items with flag 2 or 4 match; for example,
                        // Status 2 gives 2 & 6 = 2, which is kept, while Status 8 gives 8 & 6 = 0,
                        // which is dropped.
                        if (value.Key == 4)
                            keyInt += 2;
                        // Any shared bit is enough: with key 8, Status 9 gives 9 & 8 = 8 and is
                        // kept.
                        MyList.Where(d => (d.Status & keyInt) > 0).ToList().ForEach(item =>
                        {
                            if (DeleDiary.Where(d => d.DiaryId == item.DiaryId).Any() == false)
                                ViewList.Add(item);
                        });
                    }
                }
                // The event fires before the new value is stored, so handlers reading
                // SelectedStatus still see the previous pair; re-assigning the same key does not
                // fire it.
                if (_SelectedStatus.Key != value.Key)
                    ListChanged?.Invoke(this, new EventArgs());
                SetProperty(ref _SelectedStatus, value);
            }
        }

        public event EventHandler ListChanged;

        /// <summary>
        /// Opens the diary picker tagged with From so that page knows where it was opened from.
        /// </summary>
        public DelegateCommand DiaryPick => _DiaryPick ?? (_DiaryPick = new DelegateCommand(async () => { await DiaryPickExec(); }));
        private async Task DiaryPickExec()
        {
            if (isNotOperation)
                return;
            isNotOperation = true;
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(From, From);
            await Nav.NavigateAsync("DiaryPick", navigationParameters);
        }

        /// <summary>
        /// Passes the tapped model and From to the preview page and remembers its DiaryId in
        /// DoneRequestDiaryID; the navigation is started without awaiting it.
        /// </summary>
        public DelegateCommand<BonusExtendModel> CellTap => _CellTap ?? (_CellTap = new DelegateCommand<BonusExtendModel>(model =>
        {
            if (isNotOperation)
                return;
            isNotOperation = true;
            DoneRequestDiaryID = model.DiaryId;
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(CellParameter, model);
            navigationParameters.Add(From, From);
            Nav.NavigateAsync("MyRequestPreview", navigationParameters);
        }));

        /// <summary>
        /// Opens the request preview page with no parameters, guarded like the other commands.
        /// </summary>
        public DelegateCommand RequestPreview => _RequestPreview ?? (_RequestPreview = new DelegateCommand(async () => { await RequestPreviewExec(); }));

        private async Task RequestPreviewExec()
        {
            if (isNotOperation)
                return;
            isNotOperation = true;
            await Nav.NavigateAsync("RequestPreview");
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // A GoBack parameter makes this page forward to the named page with the same five
            // parameters and skip the reload; that early return also skips the flag resets at the
            // end of this method.
            if (parameters.Count > 0 && parameters.ContainsKey("GoBack"))
            {
                await Nav.NavigateAsync(
                                (string)parameters["GoBack"],
                                    new NavigationParameters {
                                        { "MyRegistListModel", (BonusExtendModel)parameters["MyRegistListModel"] },
                                        { "DiaryModel", (DiaryModel)parameters["DiaryModel"] },
                                        { "TeamParam", (TeamModel)parameters["TeamParam"] },
                                        { "RequestId", (Guid)parameters["RequestId"] },
                                        { "GoBack",  (string)parameters["GoBack"] }
                                    });
                return;
            }
            else
            {
                // The navigation mode decides between a full reload from the server and a local
                // patch of the rows already shown.
                NavigationMode mode = parameters.GetNavigationMode();

                Guid NewRequestDiaryID = Guid.Empty;
                DataUtil _d = new DataUtil(Config.DatabaseFilePath);
                try
                {
                    // Loaded first because the SelectedStatus setter below filters against it.
                    DeleDiary = new HgContext(_d.ConnectionString).TblDiary
                        .Where(_ => _.UserId == CurrentUserId && _.DeletedTime != null && _.EntryDate >= DateTime.Now.AddYears(-1))
                        .ToList();
                    // The server is queried again, and the serial table rebuilt, on every
                    // arrival but a back navigation, which only patches the rows it already has.
                    if (mode != NavigationMode.Back)
                    {
                        if (parameters.ContainsKey("NewRequestDiaryID"))
                            NewRequestDiaryID = (Guid)parameters["NewRequestDiaryID"];
                        // The switch has only a default branch, so it always runs when mode is
                        // not Back.
                        switch (mode)
                        {
                            default:
                                using (var loading = AcrDialog.Loading("通信中..."))
                                {
                                    // A failed or offline download yields an empty list, which
                                    // then also empties the serial table rebuilt below.
                                    MyList = await BonusRequesSearch(CurrentUserId);
                                    // The diary passed back as NewRequestDiaryID is flagged new so
                                    // the list can mark it.
                                    if (NewRequestDiaryID != Guid.Empty)
                                        if (MyList.Where(d => d.DiaryId == NewRequestDiaryID).Any())
                                            MyList.Where(d => d.DiaryId == NewRequestDiaryID).FirstOrDefault().IsNew = true;
                                    // The row tapped before leaving is un-flagged after the fresh
                                    // download, since the download replaced the objects patched
                                    // earlier.
                                    if (DoneRequestDiaryID != Guid.Empty)
                                    {
                                        if (MyList.Where(d => d.DiaryId == DoneRequestDiaryID).Any())
                                            MyList.Where(d => d.DiaryId == DoneRequestDiaryID).FirstOrDefault().IsNew = false;
                                        DoneRequestDiaryID = Guid.Empty;
                                    }

                                    // Re-assigning the current pair runs the setter again to
                                    // rebuild ViewList from the new MyList; the key is unchanged,
                                    // so ListChanged is not raised. An empty selection falls back
                                    // to the first status entry instead.
                                    var ot = SelectedStatus;
                                    if (string.IsNullOrEmpty(ot.Value))
                                        SelectedStatus = _RequestStatusList.First();
                                    else
                                        SelectedStatus = SelectedStatus;

                                    // The serial table is dropped and recreated on each reload,
                                    // and failures of either step are caught so a missing or
                                    // already present table does not stop the refresh.
                                    using (var context = new HgContext(_d.ConnectionString))
                                    { 
                                        context.Database.OpenConnection();
                                        try
                                        { 
                                            context.Database.ExecuteSqlRaw("DROP TABLE TBL_REQUESTSERIAL;"); 
                                        }
                                        catch (Exception ex)
                                        {
                                            var message = ex.Message;
                                        }
                                        context.Database.CloseConnection();
                                    }
                                    using ( var context = new HgContext(_d.ConnectionString))
                                    {
                                        context.Database.OpenConnection();
                                        try
                                        {                                    
                                            // The primary key on UserId and DiaryId allows only
                                            // one row per diary for this user.
                                            var commandText = @"CREATE TABLE IF NOT EXISTS TBL_REQUESTSERIAL ( UserId TEXT NOT NULL, DiaryId TEXT NOT NULL, Serial TEXT NULL, DataTimestamp TEXT NULL, PRIMARY KEY (UserId, DiaryId));";
                                            context.Database.ExecuteSqlRaw(commandText);
                                        } 
                                        catch (Exception ex)
                                        {
                                            var message = ex.Message;
                                        }
                                        context.Database.CloseConnection();
                                    }
                                    using (var context = new HgContext(_d.ConnectionString))
                                    {
                                        // Tracks the diary ids already added, so only the first
                                        // item per DiaryId is inserted and the primary key is not
                                        // violated when several tasks share a diary.
                                        Dictionary<Guid, string> did = new Dictionary<Guid, string>();
                                        MyList.ToList().ForEach(item =>       // Serial番号取得
                                        {
                                            TblRequestserial req = new TblRequestserial();
                                            req.UserId = this.CurrentUserId;
                                            req.DiaryId = item.DiaryId;
                                            if (did.ContainsKey(item.DiaryId) == false)
                                            {
                                                did.Add(item.DiaryId, item.DiaryId.ToString());
                                                // Status 128 marks a rejected request, so its serial
                                                // is stored empty.
                                                if (item.Status == 128)
                                                    req.Serial = "";    //棄却の場合は検体番号を空にする
                                                else
                                                    req.Serial = item.Serial;
                                                context.TblRequestserial.Add(req);
                                            }
                                        });
                                        await context.SaveChangesAsync();
                                    }
                                    // Runs after the serial rows are saved, so the upload works
                                    // from the table just rebuilt.
                                    await DataSyncUtil.SyncDataUpload(CurrentUserId, false);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // On a back navigation nothing is downloaded; only the row tapped before
                        // leaving has IsNew cleared, in place on the shown objects.
                        if (DoneRequestDiaryID != Guid.Empty)
                        {
                            var newViewList = new ObservableCollection<BonusExtendModel>();
                            ViewList.ToList().ForEach(item =>
                            {
                                if (item.DiaryId == DoneRequestDiaryID)
                                    item.IsNew = false;
                                if (DeleDiary.Where(d => d.DiaryId == item.DiaryId).Any() == false)
                                    newViewList.Add(item);
                            });
                            this.DoneRequestDiaryID = Guid.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while loading is caught here, so the loading flags below are
                    // still reset and the page stays usable.
                    var message = ex.Message;
                }
            }
            // Reached on every path except the GoBack forward, so the commands become usable again
            // once the page has loaded.
            isDataloading = false;
            isNotOperation = false;
            base.OnNavigatedTo(parameters);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }


        /// <summary>
        /// Only queries when both the device network and the app URL report connected; otherwise,
        /// or after an error, it returns an empty list.
        /// </summary>
        private async Task<IEnumerable<BonusExtendModel>> BonusRequesSearch(Guid UserId)
        {
            if (DeviceUtil.IsConnectingNetwork && App.IsConnectingUrl)
            {
                try
                {
                    var apiClient = new RequestApi(Config.WebApiBaseUrl, Config.ApiKey);
                    // Requests span one year back to one day ahead of the current JST time, with
                    // Guid.Empty passed as the second id.
                    var lisst = (await apiClient.MyList(UserId, Guid.Empty, TimeUtil.JstNow().AddYears(-1), TimeUtil.JstNow().AddDays(+1))).ToList();
                    if (lisst != null)
                    {
                        List<BonusExtendModel> result = new List<BonusExtendModel>();
                        lisst.ForEach(item =>
                        {
                            // Requests whose diary catch is marked deleted are dropped before
                            // conversion.
                            if (null == item.Diary.Catch.DeletedTime)
                                result.Add(new BonusExtendModel(item));
                        });
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown to the user and traced, then the method falls through to
                    // the empty result.
                    await Dialog.DisplayAlertAsync("送信エラー", "通信中にエラーが発生しました。、\r\n" + "MyList：" + ex.Message, "OK");
                    Trace.TraceError(ex.Message);
                }
            }
            return new List<BonusExtendModel>();
        }

        /// <summary>
        /// A bindable copy of a request task row, whose IsNew flag drives the "new" marking in the
        /// list.
        /// </summary>
        public class BonusExtendModel : INotifyPropertyChanged
        {
            public string AutonomyName { get; set; }
            public DateTime CreatedTime { get; set; }
            public DateTime DataTimestamp { get; set; }
            public DateTime? DeletedTime { get; set; }

            private DiaryModel _Diary;
            public DiaryModel Diary
            {
                get => _Diary;
                set
                {
                    _Diary = value;
                    // Setting Diary raises a change for IsNew, not for Diary, so bindings on IsNew
                    // re-read after a diary is assigned.
                    NotifyPropertyChanged(nameof(IsNew));
                }
            }

            public Guid DiaryId { get; set; }

            private bool _IsNew;
            public bool IsNew
            {
                get { return _IsNew; }
                set
                {
                    if (_IsNew != value)
                    {
                        _IsNew = value;
                    }
                    // The notification is raised even when the value is unchanged, so re-setting
                    // the same value still refreshes bindings.
                    NotifyPropertyChanged(nameof(IsNew));
                }
            }
            public DateTime LastUpdatedTime { get; set; }
            public string Message { get; set; }
            public string OrganizationName { get; set; }
            public string QRCode { get; set; }
            public string GenderCorrected { get; set; }
            public Guid RequestFrom { get; set; }
            public Guid RequestId { get; set; }
            public string RequestRouteName { get; set; }
            public UserModel RequestUser { get; set; }
            public int RequestTo { get; set; }
            public Guid ResponsibleOrganization { get; set; }
            public Guid RootOrganization { get; set; }
            public Guid RoutePatternId { get; set; }
            public DateTime? SampleCheckedDate { get; set; }
            public string Serial { get; set; }
            public int Status { get; set; }
            public int TaskBranchNo { get; set; }
            public int TaskOrder { get; set; }
            public Guid UpdateUserId { get; set; }

            public BonusExtendModel(BonusExtendModel Src)
            {
                // Copies every writable public property by reflection; reference-typed values such
                // as Diary and RequestUser are shared with the source, and read-only
                // ComplexPhotoIdList is skipped.
                typeof(BonusExtendModel).GetProperties().Where(p => p.CanWrite).ToList().ForEach(p => p.SetValue(this, p.GetValue(Src)));
            }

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
                OrganizationName = Src.OrganizationName;
                // A missing QR code becomes an empty string, and missing organization and updater
                // ids below become Guid.Empty.
                QRCode = Src.QRCode ?? "";
                GenderCorrected = Src.GenderCorrected;
                RequestFrom = Src.RequestFrom;
                RequestId = Src.RequestId;
                RequestRouteName = Src.RequestRouteName;
                RequestUser = Src.RequestUser;
                ResponsibleOrganization = Src.ResponsibleOrganization ?? Guid.Empty;        //UIから取得したタイミングでは値無し
                RootOrganization = Src.RootOrganization;
                RoutePatternId = Src.RoutePatternId;
                SampleCheckedDate = Src.SampleCheckedDate;
                Serial = Src.Serial;
                Status = Src.Status;
                TaskBranchNo = Src.TaskBranchNo;
                TaskOrder = Src.TaskOrder;
                UpdateUserId = Src.UpdateUserId ?? Guid.Empty;
            }

            public IEnumerable<ComplexPhotoId> ComplexPhotoIdList
            {
                get
                {
                    // Builds a fresh list on each read, one medium-size photo id per diary photo,
                    // keyed by the diary's UserId; with no diary or no photos it returns an empty
                    // list.
                    if (Diary != null && Diary.PhotoIdList != null && Diary.PhotoIdList.Any())
                    {
                        List<ComplexPhotoId> result = new List<ComplexPhotoId>();
                        Diary.PhotoIdList.ToList().ForEach(item =>
                        {
                            result.Add(new ComplexPhotoId(Diary.UserId, item, PhotoSize.M));
                        });
                        return result;
                    }
                    else
                        return new List<ComplexPhotoId>();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Callers pass the property name explicitly, so the CallerMemberName default is not
            /// relied on.
            /// </summary>
            private void NotifyPropertyChanged([CallerMemberName] string propertyName = "IsNew")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
