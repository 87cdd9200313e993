/*
 * Backs a page that previews one diary entry. On navigation it loads the entry from the local
 * database, together with any trap-setting record and patrol-diary gallery linked to it. From
 * these it derives the page title, the section visibility flags, the photo list and a single map
 * pin. Commands let the owner edit the entry, copy it, share or unshare a trap setting and mark a
 * trap removed or restored; the last two save locally first and then upload through SetTrapUpload.
 * Most commands share one busy flag, isNotOperation, so a second tap is dropped while an operation
 * runs, and each operation reads the logged-in user afresh from a new DataUtil.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Acr.UserDialogs;
using AiForms.Dialogs.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using BraneNix.MobileApp.Control;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Implements IInitialize, so Prism calls Initialize with the navigation parameters before
    /// OnNavigatedTo runs on a newly created page.
    /// </summary>
    public class DiaryPreviewViewModel: ViewModelBase, IInitialize
    {
        /// <summary>
        /// Raised by ShowPins after PinList has been refilled, so a view can redraw its map
        /// markers.
        /// </summary>
        public event EventHandler PinChanged;
        private readonly INavigationService Nav;

        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;

        /// <summary>
        /// Time of the latest tap on a command that uses the 3-second recovery (edit, map detail,
        /// photo preview). The time is restamped even on refused taps, so taps less than 3 seconds
        /// apart keep a set flag in force. For example, with the flag set, taps at 0 s, 2 s and 4 s
        /// are all refused, and only a pause of over 3 seconds clears it.
        /// </summary>
        private DateTime isOperatTime = DateTime.Now;
        /// <summary>
        /// Becomes true once OnNavigatedTo has finished a load; GoMapDetailExec does nothing until
        /// then. No code here sets it back to false.
        /// </summary>
        private volatile bool showChild;
        /// <summary>
        /// Shared busy flag: set when a command starts and cleared when it ends or bails out, so
        /// overlapping commands are dropped rather than queued. OnNavigatedTo also clears it on
        /// each normal arrival.
        /// </summary>
        private bool isNotOperation;

        public FontSizeModel FontSize
        {
            get
            {
                // Builds a new FontSizeModel for the current platform on every read; nothing is
                // cached.
                return new FontSizeModel(DeviceUtil.GetPlatform());
            }
        }
        /// <summary>
        /// Marker icons shared by all instances and reloaded by every constructor; ShowPins uses
        /// only the first one.
        /// </summary>
        private static List<global::Xamarin.Forms.GoogleMaps.BitmapDescriptor> MarkrIconBitmap { get; set; }

        private DelegateCommand _DiaryEdit;
        public DelegateCommand DiaryEdit =>
            _DiaryEdit ?? (_DiaryEdit = new DelegateCommand(async () =>
            {
                await DiaryEditExec();
            }));

        /// <summary>
        /// Opens the edit page only when the entry belongs to the logged-in user and CanModify
        /// agrees. For another user's patrol diary, OnNavigatedTo has already replaced
        /// DiaryData.UserId with the patrol diary's owner, so this check compares against that
        /// owner.
        /// </summary>
        private async Task DiaryEditExec()
        {

            #region 操作排他制御
            // Recovers from a stale busy flag: if the flag is still set but the previous tap was
            // more than 3 seconds ago, it is treated as abandoned and cleared before the normal
            // check.
            if (this.isOperatTime < DateTime.Now.AddSeconds(-3) && isNotOperation == true)
            {
                isNotOperation = false;
            }
            // Stamped before the busy check, so even a refused tap moves the 3-second window
            // forward.
            this.isOperatTime = DateTime.Now;

            if (isNotOperation == true)
            {
                return;
            }
            isNotOperation = true;
            #endregion

            // CurrentLoggedInInfo supplies the user that the entry's owner is compared with.
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            if (DiaryData.UserId != userId)
            {
                string message = "自分で登録した日誌でないため編集出来ません。";

                await Dialog.DisplayAlertAsync("編集アラート", message, "OK");

            }
            else
            {
                if (await CanModify(this._DiaryData.DiaryId))
                {
                    // The edit page gets the entry, its trap-setting, gallery and patrol-diary
                    // data and the current navigation path under these keys. When it comes back
                    // with a "DiaryModel" parameter, OnNavigatedTo treats the visit as an edit
                    // return and reloads the entry from the database.
                    NavigationParameters param = new NavigationParameters();
                    param.Add("DiaryModel", DiaryData);
                    param.Add("DiarySetTrapModel", DiarySetTrapData);
                    param.Add("SetTrapGalleryData", SetTrapGalleryData);
                    param.Add("TrapWorkDiaryModel", WorkDiaryData);
                    param.Add("FromView", this.Nav.GetNavigationUriPath());

                    // Pushed as NavigationPage/DiaryEdit, modally and without animation, through
                    // Prism's useModalNavigation and animated arguments.
                    await Nav.NavigateAsync($"NavigationPage/DiaryEdit", param, true, false);

                }

            }
            // No branch above returns early, so the flag is cleared after a refusal, a CanModify
            // veto or a completed navigation alike.
            isNotOperation = false;

        }

        #region プロパティ関係

        /// <summary>
        /// Prism's container supplies the services. PinList is created here, before any navigation,
        /// because ShowPins clears and refills it rather than replacing it. MarkerAssets is a field
        /// initializer, so it is already filled when LoadBitmapDescriptors runs in this body.
        /// </summary>
        public DiaryPreviewViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IUserDialogs acrDialog,
            IDialog aiDialog) : base(navigationService)
        {
            this.Dialog = dialogService;
            this.AcrDialog = acrDialog;
            this.AiDialog = aiDialog;
            this.PinList = new ObservableCollection<Pin>();

            DiaryPreviewViewModel.MarkrIconBitmap = LoadBitmapDescriptors();

            // The base class and Nav get the same navigation service; this class navigates through
            // Nav.
            this.Nav = navigationService;

        }
        
        public byte _UserRole;
        /// <summary>
        /// Copied from the stored UserRoleInfo on each normal arrival. SetTrapUpload checks the
        /// stored role against MemberRoleType.Assign, not this property.
        /// </summary>
        public byte UserRole
        {
            get { return _UserRole; }
            set { SetProperty(ref _UserRole, value); }
        }

        public SetTrapGalleryModel? _SetTrapGalleryData = default(SetTrapGalleryModel?);
        /// <summary>
        /// Summary handed to the edit page; OnNavigatedTo rebuilds it from DiarySetTrapData for
        /// patrol diaries and for trap-setting entries.
        /// </summary>
        public SetTrapGalleryModel? SetTrapGalleryData
        {
            get { return _SetTrapGalleryData; }
            set { SetProperty(ref _SetTrapGalleryData, value); }
        }

        public bool _isMyDiary;
        public bool isMyDiary
        {
            get { return _isMyDiary; }
            set { SetProperty(ref _isMyDiary, value); }
        }

        /// <summary>
        /// 選択中のImagePathを一時的に取っておく用
        /// </summary>
        public ComplexPhotoId SelectedImage { get;  set; }


        private DateTime _EntryDateTime;
        /// <summary>
        /// Reset to DateTime.MinValue on a new push; only patrol diaries set it, from the gallery
        /// record's EntryDate.
        /// </summary>
        public DateTime EntryDateTime
        {
            get { return _EntryDateTime; }
            set { SetProperty(ref _EntryDateTime, value); }
        }

        private List<PhotoModel> _PhotoDataList;
        /// <summary>
        /// Replaced with a new empty list each time GetPhotoFileList runs.
        /// </summary>
        public List<PhotoModel> PhotoDataList
        {
            get { return this._PhotoDataList; }
            set { SetProperty(ref _PhotoDataList, value); }
        }


        private DiaryModel _DiaryData;
        /// <summary>
        /// The entry being shown. Depending on the route it is either the very object held in
        /// ParamDiaryData or a copy loaded from the database. In the first case, fields written
        /// onto it also change ParamDiaryData.
        /// </summary>
        public DiaryModel DiaryData
        {
            get { return _DiaryData; }
            set { SetProperty(ref _DiaryData, value); }
        }

        //wkImg追加
        private TrapWorkDiaryGalleryModel _WorkDiaryData;
        /// <summary>
        /// Gallery record of a patrol diary. It is set only on the patrol-diary route of
        /// OnNavigatedTo and read by GetPhotoFileList and by the unsent-title check.
        /// </summary>
        public TrapWorkDiaryGalleryModel WorkDiaryData
        {
            get { return _WorkDiaryData; }
            set { SetProperty(ref _WorkDiaryData, value); }
        }

        private DiarySetTrapModel _DiarySetTrapData;
        /// <summary>
        /// Trap-setting record shown, sent and edited by the share and removal commands.
        /// OnNavigatedTo sets it to null first and then assigns a loaded record or a placeholder
        /// whose DiaryId is Guid.Empty. SetTrapDBUpdate replaces it with the record it has just
        /// saved.
        /// </summary>
        public DiarySetTrapModel DiarySetTrapData
        {
            get { return _DiarySetTrapData; }
            set { SetProperty(ref _DiarySetTrapData, value); }
        }

        /// <summary>
        /// Entry model received on a new push. It is kept across back navigations, where its
        /// DiaryId is used to reload the entry.
        /// </summary>
        public DiaryModel ParamDiaryData { get; set; }
        public  TrapWorkDiaryModel ParamWorkDiary { get; set;}

        private bool _EditVisible;
        /// <summary>
        /// Starts true on each new push; cleared for patrol diaries written by someone else and for
        /// shared trap settings.
        /// </summary>
        public bool EditVisible
        {
            get { return _EditVisible; }
            set { SetProperty(ref _EditVisible, value); }
        }

        private bool _IsApplied;
        /// <summary>
        /// Taken from the "IsApplied" navigation parameter; when true, CanModify refuses to open
        /// the editor.
        /// </summary>
        public bool IsApplied
        {
            get { return _IsApplied; }
            set { SetProperty(ref _IsApplied, value); }
        }

        private string _FromView;
        /// <summary>
        /// Name of the page that navigated here. "SetTrapPreview" makes a trap-setting entry show
        /// the passed model instead of a database copy.
        /// </summary>
        public string FromView
        {
            get { return _FromView; }
            set { SetProperty(ref _FromView, value); }
        }


        private ObservableCollection<ComplexPhotoId> _ImagePathList;
        /// <summary>
        /// Created on first read, so bindings and GetPhotoFileList never see null; GetPhotoFileList
        /// clears and refills this same instance.
        /// </summary>
        public ObservableCollection<ComplexPhotoId> ImagePathList
        {
            get => _ImagePathList ?? (_ImagePathList = new ObservableCollection<ComplexPhotoId>());
            set { SetProperty(ref _ImagePathList, value); }
        }

        private bool _IsRemoved;
        /// <summary>
        /// Starts true on a new push, then follows the trap setting's stored removal state.
        /// </summary>
        public bool IsRemoved
        {
            get { return _IsRemoved; }
            set { SetProperty(ref _IsRemoved, value); }
        }

        private bool _IsLink;
        /// <summary>
        /// Mirrors whether the trap setting is shared; SetTrapDBUpdate updates it after each share
        /// change.
        /// </summary>
        public bool IsLink
        {
            get { return _IsLink; }
            set { SetProperty(ref _IsLink, value); }
        }

        private bool _MenuVisible;
        /// <summary>
        /// Hidden when the trap setting is removed or its record could not be found;
        /// SetTrapDBUpdate sets it to the inverse of the removal state.
        /// </summary>
        public bool MenuVisible
        {
            get { return _MenuVisible; }
            set { SetProperty(ref _MenuVisible, value); }
        }
        
        private bool _ErrorVisible;
        /// <summary>
        /// Turned on only for a trap-setting entry without a usable trap-setting record.
        /// </summary>
        public bool ErrorVisible
        {
            get { return _ErrorVisible; }
            set { SetProperty(ref _ErrorVisible, value); }
        }

        private bool _CatchVisible;
        /// <summary>
        /// This flag and the visibility flags below choose which sections the page shows. All start
        /// false on a new push, and the switch near the end of OnNavigatedTo turns on the ones for
        /// the entry's action type.
        /// </summary>
        public bool CatchVisible
        {
            get { return _CatchVisible; }
            set { SetProperty(ref _CatchVisible, value); }
        }

        private bool _MemoVisible;
        public bool MemoVisible
        {
            get { return _MemoVisible; }
            set { SetProperty(ref _MemoVisible, value); }
        }

        private bool _PatrolVisible;
        public bool PatrolVisible
        {
            get { return _PatrolVisible; }
            set { SetProperty(ref _PatrolVisible, value); }
        }

        private bool _TrapVisible;
        public bool TrapVisible
        {
            get { return _TrapVisible; }
            set { SetProperty(ref _TrapVisible, value); }
        }

        private bool _DiscoverVisible;
        public bool DiscoverVisible
        {
            get { return _DiscoverVisible; }
            set { SetProperty(ref _DiscoverVisible, value); }
        }

        //wkImg追加
        private bool _WorkDiaryVisible;
        public bool WorkDiaryVisible
        {
            get { return _WorkDiaryVisible; }
            set { SetProperty(ref _WorkDiaryVisible, value); }
        }

        //wkImg追加
        private bool _TrapSetVisible;
        public bool TrapSetVisible
        {
            get { return _TrapSetVisible; }
            set { SetProperty(ref _TrapSetVisible, value); }
        }

        private List<TrapModel> _TrapNameList;
        /// <summary>
        /// Each read reloads every trap of the logged-in user by running getTrapList on a pool
        /// thread and blocking until it finishes. There is no setter and no change notification.
        /// </summary>
        public List<TrapModel> TrapNameList
        {
            get
            {
                Task.Run(() => getTrapList()).GetAwaiter().GetResult();
                return _TrapNameList;
            }
        }

        private string _CatchIntent;
        /// <summary>
        /// Holds label text, not the enum value; SetCatchData fills it from
        /// Constant.CatchIntentLabel.
        /// </summary>
        public string CatchIntent
        {
            get { return _CatchIntent; }
            set { SetProperty(ref _CatchIntent, value); }
        }

        private string _CatchTrapName;
        public string CatchTrapName
        {
            get { return _CatchTrapName; }
            set { SetProperty(ref _CatchTrapName, value); }
        }

        private string _AnimalTypeName;
        public string AnimalTypeName
        {
            get { return _AnimalTypeName; }
            set { SetProperty(ref _AnimalTypeName, value); }
        }

        private string _IndividualNumber;
        /// <summary>
        /// Reads as an empty string when unset, so bindings never receive null.
        /// </summary>
        public string IndividualNumber
        {
            get { return !string.IsNullOrEmpty(_IndividualNumber) ? _IndividualNumber : ""; }
            set { SetProperty(ref _IndividualNumber, value); }
        }

        private int? _CatchDisposalEnum;
        public int? CatchDisposalEnum
        {
            get { return _CatchDisposalEnum; }
            set { SetProperty(ref _CatchDisposalEnum, value); }
        }


        private TrapModel _DiatyTrap;
        /// <summary>
        /// Trap record behind a trap-removal entry, loaded by SetTrapData; it becomes null when
        /// that lookup finds nothing.
        /// </summary>
        public TrapModel DiatyTrap
        {
            get { return _DiatyTrap; }
            set { SetProperty(ref _DiatyTrap, value); }
        }

        private string _TrapTypeNmae;
        public string TrapTypeNmae
        {
            get { return _TrapTypeNmae; }
            set { SetProperty(ref _TrapTypeNmae, value); }
        }

        private string _qrcode;
        /// <summary>
        /// Set for catch entries, as an empty string when the catch has no code.
        /// </summary>
        public string QRCode
        {
            get { return _qrcode; }
            set { SetProperty(ref _qrcode, value); }
        }

        #endregion

        #region WorkDiaryCopyEXEC
        private DelegateCommand<object> _WorkDiaryCopy;
        /// <summary>
        /// The command parameter is ignored.
        /// </summary>
        public DelegateCommand<object> WorkDiaryCopy =>
            _WorkDiaryCopy ?? (_WorkDiaryCopy = new DelegateCommand<object>(async (o) =>
            {        
                await WorkDiaryCopyExec();
            }));

        /// <summary>
        /// Starts a copy of the entry by navigating to DiarySetTrapSelect with the entry under
        /// "CatchData". This command checks the busy flag without the 3-second recovery used by the
        /// edit command. It refuses when a photo of the entry is flagged as duplicated or when the
        /// entry has no location.
        /// </summary>
        async Task WorkDiaryCopyExec()
        {
            if (isNotOperation == true)
            {
                return;
            }
            isNotOperation = true;

            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;

            //既に複製された画像かチェックする
            var PhotoIDList = await DiaryModelExtensions.GetDuplicationPhotoID(new DiaryModel(), userId,TimeUtil.JstNow().AddYears(-1), dataUtil.ConnectionString);
            // Set when any listed photo maps to a count above 1 in the dictionary that
            // GetDuplicationPhotoID builds for this user from one year back (JST). Photos absent
            // from it, or with a count of 1, pass. For example, counts {A:1, B:2} for photos A and
            // B set the flag because of B.
            var DuplicatFlg = false;
            ImagePathList.ToList().ForEach(item =>
            {
                if (
                    (PhotoIDList.ContainsKey(item.PhotoId) == true) &&
                    (PhotoIDList[item.PhotoId] > 1)
                   )
                {
                    DuplicatFlg = true;
                }
            });
            if (DuplicatFlg == true)
            {
                await Dialog.DisplayAlertAsync("編集アラート", "既に複製されています", "OK");
            }
            else if (DiaryData.Lat == 0.0 && DiaryData.Lng == 0.0)
            {
                // Reached when both coordinates are exactly 0.0, the same "no location" test that
                // mapDispFlg uses.
                await Dialog.DisplayAlertAsync("編集アラート", "位置データを設定しやり直して下さい", "OK");
            }
            else
            {

                NavigationParameters param = new NavigationParameters();
                param.Add("CatchData", DiaryData);

                // Pushed onto the current stack without modal navigation, unlike the edit page.
                await Nav.NavigateAsync("DiarySetTrapSelect", param);

            }

            // Cleared after each of the three outcomes above.
            isNotOperation = false;

        }
        #endregion

        #region SetTrapRemoveEXEC
        private DelegateCommand<object> _TrapLink;
        /// <summary>
        /// TrapLink and TrapUnLink both run SetTrapLinkExec and differ only in the flag; both
        /// ignore the command parameter.
        /// </summary>
        public DelegateCommand<object> TrapLink =>
            _TrapLink ?? (_TrapLink = new DelegateCommand<object>(async (o) =>
            {
                await SetTrapLinkExec(true);
            }));

        private DelegateCommand<object> _TrapUnLink;
        public DelegateCommand<object> TrapUnLink =>
            _TrapUnLink ?? (_TrapUnLink = new DelegateCommand<object>(async (o) =>
            {
                await SetTrapLinkExec(false);
            }));


        /// <summary>
        /// Shares (true) or unshares (false) the trap setting. The steps run in this order:
        /// ownership check, online fetch of the groups the user may share with, queuing the id for
        /// upload, a confirmation dialog, a local save and then SetTrapUpload. An exception during
        /// the group fetch ends the command with an alert and leaves the queues untouched.
        /// </summary>
        async Task SetTrapLinkExec(bool LinkFlg)
        {

            if (isNotOperation == true)
            {
                return;
            }
            isNotOperation = true;

            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            var nowTime = TimeUtil.JstNow();
            if (DiaryData.UserId != userId)
            {
                string message = "自分で登録した日誌でないため編集出来ません。";

                await Dialog.DisplayAlertAsync("編集アラート", message, "OK");
                isNotOperation = false;
                return;
            }

            UserRoleInfo RoleInInfo = dataUtil.CurrentUserRoleInInfo;

            bool LinkOK = false;
            List<OrganizationModel> OrganizationList = new List<OrganizationModel>();

            try
            {
                // Connectivity is checked twice: the IsConnectingNetwork property before the
                // loading overlay and the CheckConnectingNetwork call inside it. Either one
                // failing throws into the catch below.
                if (DeviceUtil.IsConnectingNetwork == false) throw new Exception();

                // The overlay is disposed when the using block ends, including through the early
                // return and through exceptions.
                using (AcrDialog.Loading("準備中...", null, null, true, MaskType.Gradient))
                {

                    if (DeviceUtil.CheckConnectingNetwork() == false)
                    {
                        throw new Exception();
                    }

                    OrganizationList = await loadLinkOrganizationList();

                    // With no group to share with, the stored group list is emptied and the
                    // command ends here, for unsharing as well as sharing.
                    if (OrganizationList.Any() == false)
                    {
                        await Dialog.DisplayAlertAsync("アラート", "共有できるわな設置グループがありません。\r\n各種リンクよりお問い合わせ下さい。", "OK");
                        LinkOK = false;
                        isNotOperation = false;

                        RoleInInfo.OrganizationList = new List<OrganizationModel>();
                        dataUtil.CurrentUserRoleInInfo = RoleInInfo;
                        return;

                    }

                    // The fetched groups stay in RoleInInfo and are written to storage below
                    // together with the queued ids.
                    RoleInInfo.OrganizationList = OrganizationList;

                }
                LinkOK = true;

            }
            catch
            {
                //送信出来なかった場合はアラート
                await Dialog.DisplayAlertAsync("アラート", "わな設置共有情報が送信出来ません。\r\nネット環境の良い所に移動して、もう一度お試し下さい。", "OK");
                LinkOK = false;
                isNotOperation = false;

                return;
            }

            //アップロード待ちリストに登録しておく
            RoleInInfo.SetTrapUnsentList.Add(DiarySetTrapData.DiaryId);

            //アップロード待ちリストに登録しておく
            RoleInInfo.DiaryUpdateList.Add(this.DiarySetTrapData.DiaryId);

            // Stored before the confirmation, so the id is already in SetTrapUnsentList and
            // DiaryUpdateList when the user answers. SetTrapUpload rereads this stored info and
            // removes the id from SetTrapUnsentList only after a successful upload.
            dataUtil.CurrentUserRoleInInfo = RoleInInfo;

            // On the share path LinkOK is true here, because every failure above returned; the
            // confirmation then replaces it with the user's answer.
            if (LinkFlg == true)
            {
                if (LinkOK == true)
                {

                    string strMessage = $"「{DiarySetTrapData.SetupLocationName}」を共有しますか？\r\n下記グループに共有されます。";

                    // Adds each group name on a new line; for example, groups A and B turn the
                    // question into "...\r\nA\r\nB".
                    OrganizationList.ForEach(Item =>
                    {
                        strMessage = $"{strMessage}\r\n{Item.Name}";
                    });

                    LinkOK = await Dialog.DisplayAlertAsync("共有の確認", strMessage, "OK", "キャンセル");
                }
            }
            else
            {
                var strMessage = $"「{DiarySetTrapData.SetupLocationName}」の共有を解除しますか？";
                LinkOK = await Dialog.DisplayAlertAsync("共有解除の確認", strMessage, "OK", "キャンセル");
            }



            if (LinkOK == true)
            {

                // The entry row is reloaded and saved back with nowTime, so the entry is rewritten
                // alongside the trap setting.
                var imgMan = new ImageManager(Config.UserFilePath(userId));

                //関連テーブル情報も更新する
                (await DiaryModelExtensions.GetId(new Lib.Client.Model.DiaryModel(), userId, this.DiaryData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath))
                    .AddOrUpdate(nowTime, dataUtil.ConnectionString);
                
                // Null for removal keeps the stored removal state, so only the link state changes.
                // The success alert appears only when the upload step returns true.
                if (await SetTrapUpload(null, LinkFlg) == true)
                {
                    if (LinkFlg == true)
                    {
                        await Dialog.DisplayAlertAsync("共有の確認", "共有されました","OK");
                    }
                    else
                    {
                        await Dialog.DisplayAlertAsync("共有解除の確認", "共有が解除されました", "OK");
                    }
                }
            }
            isNotOperation = false;
        }

        /// <summary>
        /// わな情報テーブル更新
        /// </summary>
        /// <param name="RemovedFlg"></param>
        /// <param name="LinkFlg"></param>
        private void SetTrapDBUpdate(bool? RemovedFlg, bool? LinkFlg)
        {

            // Rereads the trap setting for DiaryData's id instead of using DiarySetTrapData,
            // applies the change, saves, then mirrors the result onto the page. A null argument
            // keeps the stored value, and a stored IsLink of null counts as false.
            var nowTime = TimeUtil.JstNow();
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            var imgMan = new ImageManager(Config.UserFilePath(dataUtil.CurrentLoggedInInfo.UserId));
            var DiarySetTrap = DiarySetTrapModelExtensions.GetByDiaryID(new Lib.Client.Model.DiarySetTrapModel(), DiaryData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath, false);

            bool _RemovedFlg = RemovedFlg ?? DiarySetTrap.IsRemoved;
            bool _LinkFlg = LinkFlg ?? DiarySetTrap.IsLink.GetValueOrDefault();

            DiarySetTrap.IsLink = _LinkFlg;

            //わな設置を撤去したか情報の更新
            DiarySetTrap.IsRemoved = _RemovedFlg;
            // Removal stamps ReMoveDate with the current time and restoring clears it, so the date
            // exists only while the trap is removed.
            if (_RemovedFlg == true)
            {
                DiarySetTrap.ReMoveDate = nowTime;
            }
            else
            {
                DiarySetTrap.ReMoveDate = null;
            }
            // Both timestamps get the same nowTime used for ReMoveDate and the save.
            DiarySetTrap.LastUpdatedTime = nowTime;
            DiarySetTrap.DataTimestamp = nowTime;

            //わな日誌を更新する
            DiarySetTrap.AddOrUpdate(nowTime, dataUtil.ConnectionString);

            this.IsLink = _LinkFlg;
            this.MenuVisible = !_RemovedFlg;
            this.IsRemoved = _RemovedFlg;

            // SetTrapUpload sends DiarySetTrapData, so replacing it here makes the upload carry
            // the values just saved.
            this.DiarySetTrapData = DiarySetTrap;

        }

        /// <summary>
        /// Saves the change locally. For users whose stored role is at least MemberRoleType.Assign,
        /// it then uploads the trap setting and, when the trap is shared, every queued patrol
        /// diary; lower roles get only the local save and a true result. Either way the role info
        /// is written back and the DataEditFlg user default is set to true.
        /// </summary>
        private async Task<bool> SetTrapUpload(bool? RemovedFlg, bool? LinkFlg)
        {
            //わな情報テーブル更新
            SetTrapDBUpdate(RemovedFlg, LinkFlg);

            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(userId));
            bool result = false;


            // Read after SetTrapDBUpdate and after the callers have stored their queue additions,
            // so it includes ids queued by SetTrapLinkExec.
            UserRoleInfo RoleInInfo = dataUtil.CurrentUserRoleInInfo;

            try
            {
                if (RoleInInfo.UserRole >= (byte)MemberRoleType.Assign)
                {
                    //わな設置共有が可能な権限の場合
                    //日誌の更新
                    if (DeviceUtil.IsConnectingNetwork == false) throw new Exception();

                    // The overlay covers all uploads below and is disposed even when one of them
                    // throws.
                    using (AcrDialog.Loading("データ送信中...", null, null, true, MaskType.Gradient))
                    {

                        if (DeviceUtil.CheckConnectingNetwork() == false)
                        {
                            throw new Exception();
                        }

                        // The server's reply is lower-cased and compared with "true": "True"
                        // passes, while any other text throws and skips every queue change below.
                        if ((await new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey).LinkSetTrapUpload(DiarySetTrapData)).ToLower() != "true")
                        {
                            throw new Exception();
                        }

                        // Dropped from the unsent queue only once the server has accepted the trap
                        // setting.
                        RoleInInfo.SetTrapUnsentList.Remove(DiarySetTrapData.DiaryId);

                        // For a shared trap, the patrol diaries that GetByWorkDiaryID finds for
                        // this trap setting's id are queued as well. The whole
                        // WorkDiaryUnsentList, including diaries queued earlier, is then sent in
                        // one call.
                        if (DiarySetTrapData.IsLink == true)
                        {
                            //わなに対する巡回日誌も更新しておく
                            TrapWorkDiaryModelExtensions.GetByWorkDiaryID(TrapWorkDiaryModel.Create(userId, this.DiarySetTrapData.DiaryId), dataUtil.ConnectionString, imgMan.PhotoDirPath).ForEach(item =>
                            {
                                RoleInInfo.WorkDiaryUnsentList.Add(item.DiaryId);
                            });

                            var DiaryIdList = RoleInInfo.WorkDiaryUnsentList;

                            var TrapWorkDiaryList = TrapWorkDiaryModelExtensions.GetByDiaryIDList(new TrapWorkDiaryModel(), DiaryIdList, dataUtil.ConnectionString, imgMan.PhotoDirPath);

                            // This reply is compared with "true" as returned, without lowering its
                            // case.
                            if ((await new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey).LinkWorkDiaryUploadList(TrapWorkDiaryList)) != "true")
                            {
                                throw new Exception();
                            }

                            // The list is emptied only after the batch upload succeeds; after a
                            // failure the stored role info keeps every queued id.
                            RoleInInfo.WorkDiaryUnsentList = new List<Guid>();
                            RoleInInfo.SetTrapUnsentList.Remove(DiarySetTrapData.DiaryId);

                        }
                        else
                        {
                            RoleInInfo.SetTrapUnsentList.Remove(DiarySetTrapData.DiaryId);
                        }
                    }
                }

                // Also reached when the role is below Assign and nothing was sent.
                result = true;
            }
            catch 
            {
                // Every failure in the block lands here, connectivity included. Ids removed from
                // the lists before the failure stay removed, because RoleInInfo is saved below in
                // every case.
                await Dialog.DisplayAlertAsync("アラート", "共有中のわな設置情報が送信出来ませんでした。\r\nネット環境の良い所でハンターゴーを起動すれば送信されます。", "OK");
                result = false;
            }
            dataUtil.CurrentUserRoleInInfo = RoleInInfo;

            UserDefault UD = dataUtil.CurrentUserDefault;

            // Set whether or not the upload succeeded, since the local record changed either way.
            if (UD.Default.ContainsKey((int)UserDefaultNo.DataEditFlg) == true)
            {
                UD.Default[(int)UserDefaultNo.DataEditFlg] = true;
            }
            else
            {
                UD.Default.Add((int)UserDefaultNo.DataEditFlg, true);
            }
            dataUtil.CurrentUserDefault = UD;

            return result;
        }

        #endregion


        #region SetTrapRemoveEXEC
        private DelegateCommand _SetRemoveTrap;
        /// <summary>
        /// SetRemoveTrap and SetUnRemoveTrap both run SetRemoveTrapExec, with true to mark the trap
        /// removed and false to undo the removal.
        /// </summary>
        public DelegateCommand SetRemoveTrap =>
            _SetRemoveTrap ?? (_SetRemoveTrap = new DelegateCommand(async () =>
            {
                await SetRemoveTrapExec(true);
            }));

        private DelegateCommand _SetUnRemoveTrap;
        public DelegateCommand SetUnRemoveTrap =>
            _SetUnRemoveTrap ?? (_SetUnRemoveTrap = new DelegateCommand(async () =>
            {
                await SetRemoveTrapExec(false);
            }));

        /// <summary>
        /// Marks the trap setting removed or restores it after the owner confirms. Its busy check
        /// has no 3-second recovery. The entry row is saved again, and SetTrapUpload gets a null
        /// link flag so the sharing state is kept; the success alert appears only if that call
        /// returns true.
        /// </summary>
        async Task SetRemoveTrapExec(bool RemovedFLG)
        {

            if (isNotOperation == true)
            {
                return;
            }
            isNotOperation = true;

            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;

            if (DiaryData.UserId != userId)
            {
                string message = "自分で登録した日誌でないため編集出来ません。";

                await Dialog.DisplayAlertAsync("編集アラート", message, "OK");
                isNotOperation = false;
                return;
            }

            var nowTime = TimeUtil.JstNow();
            bool LinkOK = false;

            if (RemovedFLG == true)
            {
                var strMessage = $"「{DiarySetTrapData.SetupLocationName}」を撤去しますか？";
                LinkOK = await Dialog.DisplayAlertAsync("撤去確認", strMessage, "OK", "キャンセル");
            }
            else
            {
                var strMessage = $"「{DiarySetTrapData.SetupLocationName}」の撤去を取消ますか？";
                LinkOK = await Dialog.DisplayAlertAsync("撤去取消確認", strMessage, "OK", "キャンセル");
            }

            if (LinkOK == true)
            {
                var imgMan = new ImageManager(Config.UserFilePath(userId));
                
                //関連テーブル情報も更新する
                (await DiaryModelExtensions.GetId(new Lib.Client.Model.DiaryModel(), userId, this.DiaryData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath))
                    .AddOrUpdate(nowTime, dataUtil.ConnectionString);

                if (await SetTrapUpload(RemovedFLG, null) == true)
                {
                    if (RemovedFLG == true)
                    {
                        await Dialog.DisplayAlertAsync("撤去確認", "撤去されました", "OK");
                    }
                    else
                    {
                        await Dialog.DisplayAlertAsync("撤去取消確認", "撤去が取消されました", "OK");
                    }
                }
            }
            isNotOperation = false;
        }
        #endregion


        #region Map Control
        private DelegateCommand<object> _GoMapDetailCommand;
        /// <summary>
        /// The command parameter is ignored.
        /// </summary>
        public DelegateCommand<object> GoMapDetailCommand =>
            _GoMapDetailCommand ?? (_GoMapDetailCommand = new DelegateCommand<object>(async (o) =>
            {
                await GoMapDetailExec();
            }));

        private bool _mapDispFlg;
        /// <summary>
        /// True when the entry has a location, meaning the coordinates are not both 0; State and
        /// noMapLabeltDispFlg follow it.
        /// </summary>
        public bool mapDispFlg
        {
            get { return this._mapDispFlg; }
            set { SetProperty(ref _mapDispFlg, value); }
        }

        /// <summary>
        /// What the shown entry has. The page reads it when a photo is enlarged, to swap the map
        /// for its placeholder only when there is a map.
        /// </summary>
        public static class Data
        {
            [Flags]
            public enum States
            {
                None = 0,
                State_Have_Map = 1
            }
        }

        /// <summary>
        /// Computed on each read with no change notification of its own, so a reader gets the value
        /// current at the time it reads.
        /// </summary>
        public Data.States State => mapDispFlg ? Data.States.State_Have_Map : Data.States.None;

        // Cleared by the page while a photo is enlarged, which hides the buttons bound to it.
        private bool _VisibleButtons = true;
        public bool VisibleButtons
        {
            get { return this._VisibleButtons; }
            set { SetProperty(ref _VisibleButtons, value); }
        }

        private bool _noMapLabeltDispFlg;
        /// <summary>
        /// Always the inverse of mapDispFlg after a load.
        /// </summary>
        public bool noMapLabeltDispFlg
        {
            get { return this._noMapLabeltDispFlg; }
            set { SetProperty(ref _noMapLabeltDispFlg, value); }
        }

        private bool _fakingFlg;
        /// <summary>
        /// Computed at the end of OnNavigatedTo from the shown and the original coordinates.
        /// </summary>
        public bool fakingFlg
        {
            get { return this._fakingFlg; }
            set { SetProperty(ref _fakingFlg, value); }
        }

        private MapSpan _region;
        /// <summary>
        /// Set by ShowPins, or to DeviceUtil.regionInit when building the photo list fails.
        /// </summary>
        public MapSpan Region
        {
            get => _region;
            set => SetProperty(ref _region, value);
        }
        /// <summary>
        /// Never replaced after construction; ShowPins changes this same collection.
        /// </summary>
        public ObservableCollection<Pin> PinList { get; set; }

        /// <summary>
        /// Opens MapPreviewDialog at the entry's coordinates, but only after OnNavigatedTo has
        /// finished a load. Exceptions from the dialog are swallowed, and the busy flag is cleared
        /// whatever the dialog returns.
        /// </summary>
        private async Task GoMapDetailExec()
        {
            try
            {
                if (showChild == true)
                {
                    #region 操作排他制御
                    if (this.isOperatTime < DateTime.Now.AddSeconds(-3) && isNotOperation == true)
                    {
                        isNotOperation = false;
                    }
                    this.isOperatTime = DateTime.Now;

                    if (isNotOperation == true)
                    {
                        return;
                    }
                    isNotOperation = true;
                    #endregion

                    // The dialog gets the entry's coordinates and this page's dialog service.
                    var MapPreviewDialogArgs = new MapPreviewDialog.DialogArgs
                    {
                        Lat = _DiaryData.Lat,
                        Lng = _DiaryData.Lng,
                        Dialog = Dialog
                    };
                    if (await AiDialog.ShowAsync<MapPreviewDialog>(MapPreviewDialogArgs))
                    {
                        isNotOperation = false;
                    }
                }
            }
            catch { }
            isNotOperation = false;
        }

        #endregion

        /// <summary>
        /// Prism calls this on every arrival, both for new pushes and for returns. A "GoBack"
        /// parameter turns the visit into a relay: the page forwards any "DiaryModel" back to the
        /// previous page for "DiaryList" or "WorkDiaryList", or switches to login for "Login".
        /// Otherwise it rebuilds all shown state, and any exception is caught at the end, keeping
        /// whatever was set before it.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("GoBack"))
            {
                string param = (string)parameters["GoBack"];
                // Carries only the forwarded "DiaryModel", when there is one, to the page gone
                // back to.
                NavigationParameters para = new NavigationParameters();

                //selfReloadする場合、DiaryModelが渡されるギミック 
                if (parameters.ContainsKey("DiaryModel"))
                {
                    para.Add("DiaryModel", (DiaryModel) parameters["DiaryModel"]);
                }

                if (param == "DiaryList")
                {
                    await Nav.GoBackAsync(para);
                }
                else if (param == "WorkDiaryList")
                {
                    await Nav.GoBackAsync(para);
                }
                else if (param == "Login")
                {
                    if(para.ContainsKey("DeviceUsageCheck")==true)
                    {
                        para.Add("DeviceUsageCheck", "NG");
                    }
                    // The leading slash makes Prism replace the whole navigation stack with the
                    // login page; para is not passed along.
                    await Nav.NavigateAsync($"/NavigationPage/Login");
                }
                return;
            }
            // A normal arrival clears any busy flag left over from before the page was left.
            isNotOperation = false;

            try
            {
                var navigationMode = parameters.GetNavigationMode();

                DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
                var userId = dataUtil.CurrentLoggedInInfo.UserId;
                var imgMan = new ImageManager(Config.UserFilePath(userId));
                UserRoleInfo RoleInInfo = dataUtil.CurrentUserRoleInInfo;

                // Cleared first, so each route below starts without the previous entry's trap
                // setting.
                DiarySetTrapData = null;
                UserRole = RoleInInfo.UserRole;

                // Defaults and parameters are read only for new navigation. On back navigation the
                // earlier ParamDiaryData is reused and reloaded from the database; DiaryEdit goes back
                // with a "DiaryModel", after which the entry is always shown as stored.
                var editReturn = navigationMode != NavigationMode.New && parameters.ContainsKey("DiaryModel");
                if (navigationMode == NavigationMode.New)
                {
                    // Defaults are restored only on a new push; a return keeps the earlier values
                    // until the code below overwrites them.
                    this.mapDispFlg = false;
                    this.noMapLabeltDispFlg = false;
                    this.fakingFlg = false;

                    this.ErrorVisible = false;
                    this.EntryDateTime = DateTime.MinValue;

                    this.ParamWorkDiary = new TrapWorkDiaryModel();

                    this.EditVisible = true;
                    this.TrapSetVisible = false;
                    this.WorkDiaryVisible = false;
                    this.PatrolVisible = false;
                    this.DiscoverVisible = false;
                    this.CatchVisible = false;
                    this.TrapVisible = false;
                    this.MemoVisible = false;
                    this.ErrorVisible = false;
                    this.MenuVisible = true;
                    this.IsRemoved = true;
                    this.FromView = "";

                    // With no parameters there is no entry to show, so the page goes straight
                    // back.
                    if (parameters.Count == 0)
                    {
                        await Nav.GoBackAsync();
                    }
                    else
                    {
                        if (parameters.ContainsKey("DiaryModel"))
                        {
                            this.ParamDiaryData = (DiaryModel) parameters["DiaryModel"];
                        }

                        if (parameters.ContainsKey("IsApplied"))
                        {
                            this.IsApplied = (bool) parameters["IsApplied"];
                        }

                        if (parameters.ContainsKey("FromView"))
                        {
                            this.FromView = (string) parameters["FromView"];
                        }

                    }
                }

                // Patrol diaries take their own route. The entry is paired with its gallery record
                // and with the trap setting it was recorded against; when another user wrote the
                // patrol diary, its photos, location and owner are copied onto DiaryData.
                if (ParamDiaryData.ActionTypeEnum == ActionType.ActionType6_WorkDiary)
                {
                    Title = "巡回日誌";

                    this.DiaryData = editReturn ? await DiaryModelExtensions.GetId(new DiaryModel(), userId, this.ParamDiaryData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath) : ParamDiaryData;

                    // The parameter supplies only the DiaryId; the gallery record is then reloaded
                    // from the database under that id.
                    if (parameters.ContainsKey("TrapWorkDiaryGalleryModel"))
                    {
                        this.WorkDiaryData = (TrapWorkDiaryGalleryModel)parameters["TrapWorkDiaryGalleryModel"];
                        WorkDiaryData = TrapWorkDiaryGalleryExtentions.GetByDiaryData(new TrapWorkDiaryGalleryModel(), userId, this.WorkDiaryData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath);

                        // The trap setting is found by the gallery's WorkDiaryId, with a final
                        // argument of true, unlike the false used for trap-setting entries.
                        this.DiarySetTrapData = DiarySetTrapModelExtensions.GetByDiaryID(new DiarySetTrapModel(), this.WorkDiaryData.WorkDiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath, true);
                        // When no trap setting is found locally (DiaryId is Guid.Empty), a
                        // placeholder is built from the names and type stored on the gallery
                        // record, with null names becoming "" and a null type becoming
                        // TrapTypeUnknown. Otherwise the trap setting's values overwrite the
                        // gallery's.
                        if (DiarySetTrapData.DiaryId == Guid.Empty)
                        {
                            DiarySetTrapData = new DiarySetTrapModel()
                            {
                                UserId = Guid.Empty,
                                DiaryId = Guid.Empty,
                                SetupLocationName = WorkDiaryData.SetupLocationName ?? "",
                                OwnerName = WorkDiaryData.TrapOwnerName ?? "",
                                TrapType=WorkDiaryData.TrapType ?? TrapType.TrapTypeUnknown,
                            };
                        }
                        else
                        {
                            WorkDiaryData.SetupLocationName = DiarySetTrapData.SetupLocationName ?? "";
                            WorkDiaryData.TrapOwnerName = DiarySetTrapData.OwnerName ?? "";
                            WorkDiaryData.TrapType = DiarySetTrapData.TrapType ?? TrapType.TrapTypeUnknown;
                        }
                    }
                    else
                    {
                        this.WorkDiaryData = TrapWorkDiaryGalleryExtentions.GetByDiaryData(new TrapWorkDiaryGalleryModel(), userId, this.ParamDiaryData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath);
                        this.DiarySetTrapData = DiarySetTrapModelExtensions.GetByDiaryID(new DiarySetTrapModel(), this.WorkDiaryData.WorkDiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath, true);
                        // This route accepts a null result as well as an empty id, and keeps the
                        // gallery's own values in both cases.
                        if (this.DiarySetTrapData != null && this.DiarySetTrapData.DiaryId != Guid.Empty)
                        {
                            WorkDiaryData.SetupLocationName = DiarySetTrapData.SetupLocationName;
                            WorkDiaryData.TrapOwnerName = DiarySetTrapData.OwnerName;
                            WorkDiaryData.TrapType = DiarySetTrapData.TrapType;
                        }

                    }

                    // When the gallery record belongs to another user, its photos and coordinates
                    // replace DiaryData's. The photo list, map pin and fakingFlg below then
                    // describe that patrol diary.
                    if (this.WorkDiaryData.UserId != userId)
                    {
                        //ハンター視点
                        this.EditVisible = false;
                        this.DiaryData.PhotoIdList = this.WorkDiaryData.PhotoIdList;
                        this.DiaryData.Lat = this.WorkDiaryData.Lat;
                        this.DiaryData.Lng = this.WorkDiaryData.Lng;
                        this.DiaryData.LatOriginal = this.WorkDiaryData.LatOriginal;
                        this.DiaryData.LngOriginal = this.WorkDiaryData.LngOriginal;
                        //WorkDiaryデータがWorkDiary保有者userIdを保有しないから捻じ込む。
                        this.DiaryData.UserId = this.WorkDiaryData.UserId; 
                    }
                    this.EntryDateTime = WorkDiaryData.EntryDate;

                    // Names and trap type come from the gallery record, which by now holds either
                    // the trap setting's values or its own.
                    this.SetTrapGalleryData = new SetTrapGalleryModel()
                    {
                        UserId = this.DiarySetTrapData.UserId,
                        DiaryId = this.DiarySetTrapData.DiaryId,
                        MyUserId = userId,
                        IsLink = this.DiarySetTrapData.IsLink,
                        IsRemoved = this.DiarySetTrapData.IsRemoved,
                        SetupLocationName = WorkDiaryData.SetupLocationName,
                        OwnerName = WorkDiaryData.TrapOwnerName,
                        TrapType = WorkDiaryData.TrapType
                    };
                    if (this.DiarySetTrapData != null)
                    {
                        // A placeholder trap setting (empty id) and a shared one both get the
                        // "shared" title; only a found, unshared trap setting keeps the plain
                        // patrol-diary title.
                        if (this.DiarySetTrapData.DiaryId == Guid.Empty)
                        {
                            //上のユーザの場合ここに来る
                            Title = "巡回日誌(共有済)";
                        }
                        else if (DiarySetTrapData.IsLink == true)
                        {
                            //ここネットで共有したむなコメントの場合、ここに来る。
                            Title = "巡回日誌(共有済)";
                        }
                        else
                        {
                            //まだ共有していないわな設置コメントの場合ここに来る。
                            Title = "巡回日誌";
                        }
                    }

                }
                else
                {
                    //FromView = "SetTrapPreview"のケースも考慮

                    if (FromView == "SetTrapPreview" && ParamDiaryData.ActionTypeEnum == ActionType.ActionType5_TrapCreate && !editReturn)
                    {
                        // When coming from the trap preview, the passed model is shown as is,
                        // without reloading from the database, until an edit is saved or discarded.
                        this.DiaryData = ParamDiaryData;
                    }
                    else
                    {
                        // Every other case reads the entry fresh from the database by
                        // ParamDiaryData's id.
                        this.DiaryData = await DiaryModelExtensions.GetId(new DiaryModel(), userId, this.ParamDiaryData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath);
                    }

                    //【こちら作成済みテーブル】和結果と合わせてタイトルを作る
                    var ActionTypeList = Constant.ActionTypeLabel.ToList().Skip(1).ToList();

                    // Only trap-setting entries load a real trap setting; all others get a
                    // placeholder marked removed and unshared, so they never leave it null.
                    if (this.ParamDiaryData.ActionTypeEnum == ActionType.ActionType5_TrapCreate)
                    {
                        this.DiarySetTrapData = DiarySetTrapModelExtensions.GetByDiaryID(new DiarySetTrapModel(), this.ParamDiaryData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath, false);
                    }
                    else
                    {
                        this.DiarySetTrapData = new DiarySetTrapModel();
                        this.DiarySetTrapData.IsRemoved = true;
                        this.DiarySetTrapData.IsLink = false;
                    }
                    // The title is the label whose key equals the entry's action type, from
                    // Constant.ActionTypeLabel without its first entry. If no key matches, the
                    // title keeps its previous value, which is empty on a new page after
                    // Initialize.
                    ActionTypeList.ForEach(Action =>
                    {
                        if (Action.Key == (int)this.DiaryData.ActionTypeEnum)
                        {
                            Title = Action.Value;
                        }
                    });
                }

                //未送信データに対して未送信ラベルを付けるロジック
                if (
                    (this.ParamDiaryData.ActionTypeEnum == ActionType.ActionType5_TrapCreate) && 
                    (this.DiarySetTrapData.DiaryId != Guid.Empty) && 
                    (RoleInInfo.SetTrapUnsentList.Contains(this.DiarySetTrapData.DiaryId) == true)
                    )
                {
                    // Added while this trap setting's id is still in SetTrapUnsentList, as happens
                    // after SetTrapLinkExec has queued it and SetTrapUpload has not succeeded.
                    Title += "(未送信)";
                }

                //巡回捕獲の場合のみ判定する
                if (
                    (this.ParamDiaryData.ActionTypeEnum == ActionType.ActionType6_WorkDiary) &&
                    (RoleInInfo.WorkDiaryUnsentList.Contains(this.WorkDiaryData.DiaryId) == true)
                    )
                {
                    // The same marker for a patrol diary whose id is still in WorkDiaryUnsentList.
                    Title += "(未送信)";
                }


                // Uses DiaryData's action type; any action type without a case here leaves the
                // section flags as they were.
                switch (this.DiaryData.ActionTypeEnum)
                {
                    case ActionType.ActionType1_Patrol:
                        CatchVisible = false;
                        MemoVisible = true;
                        TrapVisible = false;
                        DiscoverVisible = false;
                        PatrolVisible = true;
                        break;

                    case ActionType.ActionType2_Catch:
                        CatchVisible = true;
                        MemoVisible = false;
                        TrapVisible = false;
                        DiscoverVisible = false;
                        // Awaited before QRCode is read; both read DiaryData.Catch.
                        await SetCatchData(userId, dataUtil);
                        QRCode = DiaryData.Catch.QRCode ?? "";

                        break;
                    case ActionType.ActionType3_Discover:
                        CatchVisible = false;
                        MemoVisible = true;
                        TrapVisible = false;
                        DiscoverVisible = true;
                        break;

                    case ActionType.ActionType5_TrapCreate:
                        //nullとかdefaultとかの場合はエラー画面
                        if (DiarySetTrapData == null || this.DiarySetTrapData.DiaryId == Guid.Empty)
                        {
                            this.ErrorVisible = true;
                            this.MenuVisible = false;
                        }
                        else
                        {
                            this.MemoVisible = true;
                            this.TrapSetVisible = true;
                            // A removed trap hides the menu, while the sections stay visible.
                            if (DiarySetTrapData.IsRemoved == true)
                            {
                                MenuVisible = false;
                            }

                            this.IsRemoved = DiarySetTrapData.IsRemoved;
                            // A shared trap setting is not editable here; a null IsLink counts as
                            // unshared.
                            this.EditVisible = !this.DiarySetTrapData.IsLink.GetValueOrDefault();
                            this.IsLink = this.DiarySetTrapData.IsLink.GetValueOrDefault();

                        }

                        this.SetTrapGalleryData = new SetTrapGalleryModel()
                        {
                            UserId = this.DiarySetTrapData.UserId,
                            DiaryId =this.DiarySetTrapData.DiaryId,
                            MyUserId = userId,
                            IsLink = this.DiarySetTrapData.IsLink,
                            IsRemoved = this.DiarySetTrapData.IsRemoved,
                            SetupLocationName = this.DiarySetTrapData.SetupLocationName,
                            OwnerName = this.DiarySetTrapData.OwnerName,
                            TrapType = this.DiarySetTrapData.TrapType
                        };

                        break;

                    case ActionType.ActionType6_WorkDiary:
                        CatchVisible = false;
                        MemoVisible = true;
                        TrapVisible = false;
                        DiscoverVisible = false;
                        //wkImg追加
                        WorkDiaryVisible = true;
                        break;

                    case ActionType.ActionType4_TrapRemove:
                        await SetTrapData(dataUtil);
                        CatchVisible = false;
                        MemoVisible = false;
                        TrapVisible = true;
                        DiscoverVisible = false;
                        break;
                }

                // Runs once DiaryData and DiarySetTrapData are final, since it reads the photo
                // ids, the owner, the coordinates and the trap setting's names for the pin label.
                GetPhotoFileList(dataUtil);

                #region map連携
                // Only (0,0) counts as no location, so the map is hidden and the no-map label
                // shown; a Lat of 0 with a Lng of 139.7 still counts as a location.
                this.mapDispFlg = (!(this.DiaryData.Lat == 0 && this.DiaryData.Lng == 0));
                this.noMapLabeltDispFlg = !this.mapDispFlg;
                // With neither original coordinate stored, fakingFlg is false. Otherwise it is
                // true when either shown coordinate differs from its original, a missing original
                // counting as 0. For example, a Lat of 35.68 against a LatOriginal of 35.70 sets
                // it.
                if ((!this.DiaryData.LatOriginal.HasValue) && (!this.DiaryData.LngOriginal.HasValue))
                {
                    this.fakingFlg = false;
                }
                else
                {
                    this.fakingFlg = ((this.DiaryData.Lat != this.DiaryData.LatOriginal.GetValueOrDefault()) ||
                                      (this.DiaryData.Lng != this.DiaryData.LngOriginal.GetValueOrDefault()));
                }
                #endregion

                // The base call and showChild come last, once all state is in place, so map detail
                // can open only after a full load.
                base.OnNavigatedTo(parameters);
                this.showChild = true;
            }
            catch (System.Exception ex)
            {
                // The exception is discarded; the page keeps the state set before the failure, and
                // showChild keeps its earlier value.
                var dmy = ex.Message;
            }
        }

        /// <summary>
        /// Loads all traps of the logged-in user into the backing field that TrapNameList returns.
        /// </summary>
        private async Task getTrapList()
        {
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            this._TrapNameList = await TrapModelExtensions.GetAll(new TrapModel(), userId, dataUtil.ConnectionString);

        }

        /// <summary>
        /// Turns the catch record on DiaryData into display labels. The label tables are indexed by
        /// enum value, for example Constant.AnimalTypeLabel[(int)AnimalType].
        /// </summary>
        private async Task SetCatchData(Guid userId, DataUtil dataUtil)
        {
            // An intent of CatchIntentNot is shown with the CatchIntentTrm label.
            if (this.DiaryData.Catch.CatchIntent == Lib.Core.CatchIntent.CatchIntentNot)
            {
                this.CatchIntent = Constant.CatchIntentLabel[(int)Lib.Core.CatchIntent.CatchIntentTrm];
            }
            else
            {
                this.CatchIntent = Constant.CatchIntentLabel[(int)this.DiaryData.Catch.CatchIntent];
            }

            //## CatchTrapName
            this.CatchTrapName = "―――";

            // With no trap id, the tool decides the name: ShortGun shows the first gun label,
            // ToolTypeUnKnown shows the unknown-trap label, and any other tool keeps the "―――"
            // placeholder.
            if (this.DiaryData.Catch.TrapId == Guid.Empty)
            {
                //# 罠以外　ShortGunと、Otherとと
                if (this.DiaryData.Catch.ToolType ==
                    ToolType.ToolTypeShortGun)
                {
                    this.CatchTrapName = Constant.GunTypeLabel.ToList().First().Value;
                }
                else if (this.DiaryData.Catch.ToolType == ToolType.ToolTypeUnKnown)
                {
                    this.CatchTrapName = Constant.TrapTypeLabel[(int)TrapType.TrapTypeUnknown];
                }
            }
            else
            {
                // Trap labels skip the first table entry and are matched by key. A trap without a
                // type, a trap that cannot be found and any failure in the lookup all fall back to
                // the TrapTypeRectangularB label.
                var TrapTypeList = Constant.TrapTypeLabel.ToList().Skip(1).ToList();

                //# 罠の場合、Trap種類ラベル
                try
                {
                    TrapModel trap = await TrapModelExtensions.Get(new TrapModel(), userId, this.DiaryData.Catch.TrapId ?? Guid.Empty, dataUtil.ConnectionString);
                    if (trap != null)
                    {
                        var KeyIndex = trap.TrapEnum ?? TrapType.TrapTypeRectangularB;
                        var result = TrapTypeList.Where(d => d.Key == (int)KeyIndex).First().Value;
                        this.CatchTrapName = result;
                    }
                    else
                    {
                        this.CatchTrapName = TrapTypeList.Where(d => d.Key == (int)TrapType.TrapTypeRectangularB).First().Value;
                    }
                }
                catch
                {
                    this.CatchTrapName = TrapTypeList.Where(d => d.Key == (int)TrapType.TrapTypeRectangularB).First().Value;
                }
            }

            //## AnimalTypeName
            if (this.DiaryData.Catch.AnimalType == AnimalType.AnimalTypeSelf)
            {
                // A self-described animal shows its free-text description instead of a table
                // label.
                this.AnimalTypeName = this.DiaryData.Catch.AnimalTypeDescription;
            }
            else
            {
                this.AnimalTypeName = Constant.AnimalTypeLabel[(int)this.DiaryData.Catch.AnimalType];
            }

            //# IndividualNumber
            this.IndividualNumber = this.DiaryData.Catch.IndividualNumber ?? "";

            //## CatchDisposalEnum
            this.CatchDisposalEnum = this.DiaryData.Catch.CatchDisposalEnum;

        }

        /// <summary>
        /// Loads the trap behind a trap-removal entry by the entry's id and derives its type label.
        /// When no trap is found, DiatyTrap becomes null and TrapTypeNmae keeps its previous value.
        /// </summary>
        private async Task SetTrapData(DataUtil dataUtil)
        {
            var userId = dataUtil.CurrentLoggedInInfo.UserId;

            this.DiatyTrap = await TrapModelExtensions.GetDiatyTrap(new TrapModel(), userId, this.DiaryData.DiaryId, dataUtil.ConnectionString);
            if (this.DiatyTrap != null)
            {
                if (this.DiatyTrap.TrapEnum.HasValue == false)
                {
                    //cs上のDefaultはA型の矩型になる。これは、DefaultをシステムディレクトリのDefault設定をおこなうためである。
                    this.TrapTypeNmae = Constant.TrapTypeLabel.ToList().Last().Value;
                }
                else
                {
                    this.TrapTypeNmae = Constant.TrapTypeLabel[(int)this.DiatyTrap.TrapEnum.Value];
                }
            }
        }

        /// <summary>
        /// Rebuilds ImagePathList and chooses the photo that anchors the map pin. Entries treated
        /// as the user's own are resolved through the local photo table: if none of their ids is
        /// found, a single Guid.Empty placeholder is listed; otherwise every id is listed and the
        /// first found record serves the pin. Other users' entries are listed straight from their
        /// ids under the owner's id, and an exception sets Region to DeviceUtil.regionInit and
        /// leaves the pins as they were.
        /// </summary>
        private void GetPhotoFileList(DataUtil dataUtil)
        {
            try
            {
                var userId = dataUtil.CurrentLoggedInInfo.UserId;
                var imgMan = new ImageManager(Config.UserFilePath(userId));
                string PinStr;

                this.ImagePathList.Clear();
                this.PhotoDataList = new List<PhotoModel>();

                var Photo = new PhotoModel();
                // Starting coordinates only; the entry's own coordinates overwrite them before the
                // pin is placed.
                Photo.Lat = DeviceUtil.regionInit.Center.Latitude;
                Photo.Lng = DeviceUtil.regionInit.Center.Longitude;

                if (this.DiaryData.ActionTypeEnum == ActionType.ActionType6_WorkDiary)
                {
                    // Ownership here is the gallery record's UserId. For another user's patrol
                    // diary, OnNavigatedTo has already copied the gallery's photo ids onto
                    // DiaryData.
                    if (WorkDiaryData.UserId == userId)
                    {
                        //自分の記載なら、付随するデータ
                        var ListPhoto = ((PhotoModelExtensions.SearchPhotoIdList(new PhotoModel(), userId, this._DiaryData.PhotoIdList.ToList(), dataUtil.ConnectionString)).ToList());
                        if (ListPhoto.Count == 0)
                        {
                            this.ImagePathList.Add(new ComplexPhotoId(userId, Guid.Empty, PhotoSize.L));
                            Photo.Timestamp = TimeUtil.JstNow();
                            Photo.PhotoId = Guid.Empty;
                        }
                        else
                        {
                            this.DiaryData.PhotoIdList.ToList().ForEach(PhotoId =>
                            {
                                this.ImagePathList.Add(new ComplexPhotoId(userId, PhotoId, PhotoSize.L));
                            });

                            Photo = ListPhoto[0];
                        }
                    }
                    else
                    {
                        //他人の記載なら元データから

                        if (this.DiaryData.PhotoIdList.Any() == true)
                        {
                            //画像が何かしらある場合

                            this.DiaryData.PhotoIdList.ToList().ForEach(PhotoId =>
                            {
                                // A Guid.Empty id in another user's list becomes a placeholder
                                // under the current user's id; real ids are addressed under the
                                // owner's id.
                                if (PhotoId == Guid.Empty)
                                {
                                    this.ImagePathList.Add(new ComplexPhotoId(userId, Guid.Empty, PhotoSize.L));
                                    Photo.Timestamp = TimeUtil.JstNow();
                                    Photo.PhotoId = Guid.Empty;
                                }
                                else
                                {
                                    this.ImagePathList.Add(new ComplexPhotoId(this.WorkDiaryData.UserId, PhotoId, PhotoSize.L));
                                }

                            });


                            // The pin photo is rebuilt from the first gallery id and dated with
                            // the entry date, replacing placeholder values set in the loop. For a
                            // list [Empty, X], the pin still uses Empty, the first id.
                            Photo = new PhotoModel(this.WorkDiaryData.UserId, this.WorkDiaryData.PhotoIdList.First());
                            Photo.Timestamp = this.WorkDiaryData.EntryDate;
                        }
                        else
                        {
                            this.ImagePathList.Add(new ComplexPhotoId(userId, Guid.Empty, PhotoSize.L));
                            Photo.Timestamp = TimeUtil.JstNow();
                            Photo.PhotoId = Guid.Empty;
                        }                    }
                }
                else if (this.DiaryData.ActionTypeEnum == ActionType.ActionType5_TrapCreate)
                {
                    // For trap-setting entries, ownership is DiaryData's UserId.
                    if (DiaryData.UserId == userId)
                    {
                        //その日誌が自分の場合は自分のファイルにする。
                        var ListPhoto = ((PhotoModelExtensions.SearchPhotoIdList(new PhotoModel(), userId, this.DiaryData.PhotoIdList.ToList(), dataUtil.ConnectionString)).ToList());
                        if (ListPhoto.Count == 0)
                        {
                            this.ImagePathList.Add(new ComplexPhotoId(userId, Guid.Empty, PhotoSize.L));
                            Photo.Timestamp = TimeUtil.JstNow();
                            Photo.PhotoId = Guid.Empty;
                        }
                        else
                        {
                            this.DiaryData.PhotoIdList.ToList().ForEach(PhotoId =>
                            {
                                this.ImagePathList.Add(new ComplexPhotoId(userId, PhotoId, PhotoSize.L));
                            });
   
                            Photo = ListPhoto[0];
                        }
                    }
                    else
                    {
                        //他人の記載なら元データから

                        if (this.DiaryData.PhotoIdList.Any() == true)
                        {
                            //画像が何かしらある場合

                            this.DiaryData.PhotoIdList.ToList().ForEach(PhotoId =>
                            {
                                if (PhotoId == Guid.Empty)
                                {
                                    this.ImagePathList.Add(new ComplexPhotoId(userId, Guid.Empty, PhotoSize.L));
                                    Photo.Timestamp = TimeUtil.JstNow();
                                    Photo.PhotoId = Guid.Empty;
                                }
                                else
                                {
                                    this.ImagePathList.Add(new ComplexPhotoId(this.DiaryData.UserId, PhotoId, PhotoSize.L));
                                }

                            });


                            Photo = new PhotoModel(this.DiaryData.UserId, this.DiaryData.PhotoIdList.First());
                            Photo.Timestamp = this.DiaryData.EntryDate;
                        }
                        else
                        {
                            this.ImagePathList.Add(new ComplexPhotoId(userId, Guid.Empty, PhotoSize.L));
                            Photo.Timestamp = TimeUtil.JstNow();
                            Photo.PhotoId = Guid.Empty;
                        }

                    }

                }
                else
                {
                    // Every other action type is resolved as the current user's own entry.
                    var ListPhoto = ((PhotoModelExtensions.SearchPhotoIdList(new PhotoModel(), userId, this._DiaryData.PhotoIdList.ToList(), dataUtil.ConnectionString)).ToList());
                    if (ListPhoto.Count == 0)
                    {
                        this.ImagePathList.Add(new ComplexPhotoId(userId, Guid.Empty, PhotoSize.L));
                        Photo.Timestamp = TimeUtil.JstNow();
                        Photo.PhotoId = Guid.Empty;
                    }
                    else
                    {
                        this.DiaryData.PhotoIdList.ToList().ForEach(PhotoId =>
                        {
                            this.ImagePathList.Add(new ComplexPhotoId(userId, PhotoId, PhotoSize.L));
                        });

                        Photo = ListPhoto[0];
                    }
                }


                // The pin always sits at the entry's location, not at the photo record's.
                Photo.Lat = DiaryData.Lat;
                Photo.Lng = DiaryData.Lng;
                PinStr = "";

                // Trap-setting pins are labelled "location(owner)", so location A and owner B give
                // "A(B)". Other entries pass an empty label, which ShowPins turns into a
                // timestamp.
                if (this.DiaryData.ActionTypeEnum == ActionType.ActionType5_TrapCreate)
                {
                    PinStr = this.DiarySetTrapData.SetupLocationName + "(" + this.DiarySetTrapData.OwnerName + ")";
                }
                ShowPins(Photo, PinStr);
            }
            catch
            {
                // Only the region is reset; the pins and PinChanged are left as they were.
                Region = DeviceUtil.regionInit;
            }
        }


        #region 

        /// <summary>
        /// Decides whether the edit page may open and shows the reason when it may not. The checks
        /// run in order: a patrol diary with an empty DiaryId, then a trap-removal entry for which
        /// TrapModelExtensions.isDeleteTrap returns false, then an entry flagged IsApplied. The
        /// first check that matches returns false.
        /// </summary>
        private async Task<bool> CanModify(Guid DiaryId)
        {
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(userId));

            //巡回日誌で、巡回者が消された、医術による更新の場合。
            if (this._DiaryData.ActionTypeEnum == Lib.Core.ActionType.ActionType6_WorkDiary && DiaryData.DiaryId == Guid.Empty)
            {
                await this.Dialog.DisplayAlertAsync("編集アラート", "このわな設置日誌は、ご自身のものでないため編集できません。", "OK");
                return false;
            }

            //残存している場合にちぇっくする奴。
            if (this._DiaryData.ActionTypeEnum == Lib.Core.ActionType.ActionType4_TrapRemove)
            {
                if (await TrapModelExtensions.isDeleteTrap(userId, this._DiaryData.DiaryId, dataUtil.ConnectionString) == false)
                {
                    await this.Dialog.DisplayAlertAsync("編集アラート", "この日誌（わな）は、\r\n既に削除されているため、\r\n編集できません。", "OK");
                    return false;
                }
            }

            try
            {
                if (this.IsApplied)
                {
                    await this.Dialog.DisplayAlertAsync("編集アラート", "この捕獲情報は、申請中のため編集できません。", "OK");
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                await this.Dialog.DisplayAlertAsync("エラー", "通信中にエラーが発生しました。\r\n日誌を編集できません。", "OK");
                return false;
            }
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Prism runs this before OnNavigatedTo on a new page, so an action type with no label
            // ends up with an empty title.
            this.Title = "";
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }


        public static readonly string InParamName = "DiaryPreviewInParam";
        public static readonly string OutParamName = "DiaryPreviewOutParam";

        #endregion

        #region トリミングとピンチアウト系



        /// <summary>
        /// Opens PhotoPinchDialog for SelectedImage, which must be set before the call because its
        /// PhotoId is read first. Placeholder paths (Guid.Empty) are ignored, so tapping the
        /// no-photo image does nothing. Uses the same 3-second busy-flag recovery as the edit
        /// command and clears the flag whatever the dialog returns.
        /// </summary>
        public async Task ImagePreview()
        {
            if (this.SelectedImage.PhotoId == Guid.Empty)
            {
                return;
            }

            #region 操作排他制御
            if (this.isOperatTime < DateTime.Now.AddSeconds(-3) && isNotOperation == true)
            {
                isNotOperation = false;
            }
            this.isOperatTime = DateTime.Now;

            if (isNotOperation == true)
            {
                return;
            }
            isNotOperation = true;
            #endregion

            var PhotoPinchDialogArgs = new PhotoPinchDialog.DialogArgs
            {
                ImageFilePath = this.SelectedImage,
                Dialog = Dialog
            };
            if (await this.AiDialog.ShowAsync<PhotoPinchDialog>(PhotoPinchDialogArgs))
            {
                isNotOperation = false;
            }
            else
            {
                isNotOperation = false;
            }
        }

        #endregion

        #region map
        /// <summary>
        /// Replaces the map pins with one pin for Photo and frames the map around it. A span with a
        /// radius under 1 km is widened to a 3 km radius around the same centre: a computed 200 m
        /// becomes 3 km, while 5 km is kept.
        /// </summary>
        private void ShowPins(PhotoModel Photo, string PinStr)
        {
            var args = new ObservableCollection<global::BraneNix.Lib.Core.Position>();
            var ListPin = new ObservableCollection<Pin>();

            if (string.IsNullOrEmpty(PinStr))
            {
                // Without a label, the pin shows the photo time in the yyyy.MM.dd HH:mm:ss
                // pattern.
                PinStr = Photo.Timestamp.ToString("yyyy.MM.dd HH:mm:ss");
            }

            // The pin's Tag carries the photo id (Guid.Empty for a placeholder), and its icon is
            // the first loaded marker.
            ListPin.Add(
                new Pin
                {
                    Label = PinStr,
                    Tag = Photo.PhotoId,
                    Position = new Xamarin.Forms.GoogleMaps.Position(Photo.Lat, Photo.Lng),
                    Icon = DiaryPreviewViewModel.MarkrIconBitmap.ElementAt(0)
                });

            args.Add(new global::BraneNix.Lib.Core.Position(Photo.Lat, Photo.Lng));
            //ズームのサイズがズームし過ぎな場面を作らないように調整する
            var limits = MapUtil.CalcLimits(MapUtil.MergePoints(args, null));

            var mapPosList = new ObservableCollection<Xamarin.Forms.GoogleMaps.Position>();
            // The computed limits become map positions so that the display bounds can be built
            // from them.
            limits.ToList().ForEach(pos =>
            {
                mapPosList.Add(new Xamarin.Forms.GoogleMaps.Position(pos.Lat, pos.Lng));
            });
            var dispRegion = MapSpan.FromBounds(Bounds.FromPositions(mapPosList));
            if (dispRegion.Radius.Meters < Distance.FromKilometers(1).Meters)
            {
                dispRegion = MapSpan.FromCenterAndRadius(dispRegion.Center, Distance.FromKilometers(3));
            }
            Region = dispRegion;

            // Cleared and refilled in place, so views bound to the collection see the change;
            // PinChanged then signals it.
            PinList.Clear();
            ListPin.ToList().ForEach(item =>
            {
                PinList.Add(item);
            });

            PinChanged?.Invoke(this, new EventArgs());

        }

        /// <summary>
        /// Pin画像読み込み処理
        /// </summary>
        /// <returns></returns>
        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            // Builds one marker descriptor per MarkerAssets entry, in list order, from resources
            // embedded in this assembly, so index 0 is the default marker that ShowPins uses.
            var assembly = GetType().GetTypeInfo().Assembly;

            var bitmapDescriptorList = new List<BitmapDescriptor>();

            // BitmapDescriptorの生成
            //配色ありver
            bitmapDescriptorList.AddRange(MarkerAssets.Select(fileName => BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));

            return bitmapDescriptorList;
        }
        /// <summary>
        /// Full manifest resource names; their order fixes the index of each descriptor in
        /// MarkrIconBitmap.
        /// </summary>
        List<string> MarkerAssets = new List<string>
        {
            "BraneNix.MobileApp.Asset.marker-default.png",  //通常マーカー
            "BraneNix.MobileApp.Asset.marker-active.png",  //選択中マーカー
            "BraneNix.MobileApp.Asset.marker-disable.png",  //選択可能ではないマーカー

        };

        private Stream GetResourceStream(string fileName)
        {
            var assembly = GetType().GetTypeInfo().Assembly;
            // Reads an embedded resource by its full manifest name; a null name is looked up as
            // "".
            return assembly.GetManifestResourceStream(fileName ?? "");
        }

        /// <summary>
        /// 申請可能な組織リストを取得する
        /// </summary>
        /// <returns></returns>
        private async Task<List<OrganizationModel>> loadLinkOrganizationList()
        {
            // Asks the web API for the groups the logged-in user may share trap settings with. Any
            // failure is rethrown as a plain Exception carrying only the message, which the catch
            // in SetTrapLinkExec turns into its send-failure alert.
            try
            {
                var api = new OrganizationApi(Config.WebApiBaseUrl, Config.ApiKey);
                var me = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo;

                return (await api.LoadLinkOrganizationList(me.UserId)).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion
    }
}
