/*
 * Edits one stored diary entry. OnNavigatedTo loads the diary, the user's traps and the diary's
 * photos into bindable properties while IsInited is false, then SetActionType picks which sub-form
 * is shown for the entry's ActionType and seeds its pickers. Once IsInited is true, most picker
 * setters write each choice straight into DiaryData and its Catch child, so the in-memory model
 * works as the edit buffer. SaveExec validates, records the picks as user defaults, reassigns
 * photo ownership, shapes the record per action type, writes the diary, set-trap, work-diary and
 * trap rows, then queues and tries to upload shared records before navigating back with parameters
 * chosen from FromView. DiaryDelete checks whether the entry may be removed, then follows a
 * similar delete, queue and send path. Commands are serialized through the isNotOperation flag,
 * and the Orig* fields snapshot the loaded state so save and delete can tell what the user
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.IO;

using BraneNix.Lib.Core;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using AiForms.Dialogs.Abstractions;
using Xamarin.Forms.GoogleMaps;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.WebApi;
using BraneNix.MobileApp.Control;
using System.Reflection;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Prism view model for the diary edit page. Initialize is empty, so all loading happens in
    /// OnNavigatedTo, which handles both the first visit and returns from the photo picker and QR
    /// scanner.
    /// </summary>
    public class DiaryEditViewModel : ViewModelBase, IInitialize
    {
        /// <summary>
        /// Holds the same navigation service that the constructor also passes to the base class;
        /// every go-back and forward navigation in this class goes through it.
        /// </summary>
        private readonly INavigationService Nav;
        private readonly Prism.Services.IPageDialogService Dialog;
        private readonly Acr.UserDialogs.IUserDialogs AcrDialog;
        /// <summary>
        /// Dialog host used for the photo pinch preview and the map preview; both calls await the
        /// dialog before releasing the operation guard.
        /// </summary>
        private readonly IDialog AiDialog;

        /// <summary>
        /// TrapId of the Catch record as loaded, captured before any picker setter can clear it.
        /// The Catch branch of SaveExec compares it with the trap chosen at save to set
        /// TrapChangeFlg, and HistoryRollBack is called with this id when the trap changed.
        /// </summary>
        private Guid OrigTrapId = Guid.Empty;
        /// <summary>
        /// Shallow copy of the photo rows as loaded. PhotoUpdate walks it to find photos that were
        /// attached at load but are no longer in PhotoDataList, and marks those as unassigned.
        /// </summary>
        private List<PhotoModel> OrigPhotoDataList = new List<PhotoModel>();
        /// <summary>
        /// Photo ids as loaded, kept in a separate list so that replacing DiaryData.PhotoIdList
        /// after the photo picker does not alter it. The Catch save compares against it, and
        /// DiaryDelete restores it onto DiaryData before deleting.
        /// </summary>
        private List<Guid> OrigPhotoIdList = new List<Guid>();
        /// <summary>
        /// All of the user's traps plus a placeholder at index 0 whose TrapId is Guid.Empty, built
        /// once per first navigation. SelectedTrapType filters it into TrapNameList, SetTrapData
        /// looks up the diary's trap in it, and TrapNameCheck tests new names against it.
        /// </summary>
        private volatile List<TrapModel> OrigTrapList = new List<TrapModel>();
        /// <summary>
        /// Stays false until OnNavigatedTo has run to its end, so a map tap that arrives while the
        /// page is still loading is ignored by GoMapDetailExec.
        /// </summary>
        private volatile bool showChild = false;

        /// <summary>
        /// False while OnNavigatedTo fills the properties, so setters that would copy a picker
        /// value into DiaryData or mark isUpdate skip that step during the load. It is set true at
        /// the end of OnNavigatedTo and nothing in this class sets it back.
        /// </summary>
        bool IsInited = false;

        /// <summary>
        /// Re-entrancy guard shared by every command and dialog path. Each handler returns at once
        /// if it is set, sets it, and must clear it on every exit; a path that leaves it set blocks
        /// all buttons until OnNavigatedTo clears it again.
        /// </summary>
        bool isNotOperation = false;
        /// <summary>
        /// Marks that the user changed something after loading. The DiaryData setter, action-type
        /// switch, map tap, GPS set and photo pick set it, and OnNavigatedTo clears it as its last
        /// state reset.
        /// </summary>
        bool isUpdate = false;
        /// <summary>
        /// Services come from the Prism container. The marker bitmaps are loaded from embedded
        /// resources on every construction, and the result replaces the static list shared by all
        /// instances.
        /// </summary>
        public DiaryEditViewModel(INavigationService navigationService, Prism.Services.IPageDialogService dialogService, Acr.UserDialogs.IUserDialogs acrDialog, IDialog aiDialog) : base(navigationService)
        {
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;
            PinList = new ObservableCollection<Pin>();
            // Writes the static MarkrIconBitmap; ShowPins reads index 0 of it, so the first entry
            // of MarkerAssets is the icon every pin gets.
            MarkrIconBitmap = LoadBitmapDescriptors();

            Nav = navigationService;
        }
        /// <summary>
        /// Navigation path of the calling page, taken from the "FromView" parameter. Its last
        /// segment after splitting on "/" decides the go-back target of Save and Delete and whether
        /// the trash button is shown. It defaults to "" so Split and IndexOf never see null.
        /// </summary>
        public string FromView { get; set; } = "";
        public string EnqText { get; set; }
        private static List<BitmapDescriptor> MarkrIconBitmap { get; set; }

        /// <summary>
        /// Manifest resource names of the marker images, in the order LoadBitmapDescriptors turns
        /// them into descriptors; a missing resource makes GetManifestResourceStream return null
        /// for that entry.
        /// </summary>
        List<string> MarkerAssets = new List<string>()
        {
            "BraneNix.MobileApp.Asset.marker-default.png",
            "BraneNix.MobileApp.Asset.marker-active.png",
            "BraneNix.MobileApp.Asset.marker-disable.png"
        };



        /// <summary>
        /// Sent back as the "IsApplied" navigation parameter on the normal save path; the
        /// MyRequestPreview return path does not include it.
        /// </summary>
        public bool IsApplied { get; set; }

        string _MinEntryDate;
        /// <summary>
        /// Lower bound for the entry date picker, computed once on first read as one year before
        /// the current JST time and formatted yyyy/MM/dd; it does not move if the page stays open
        /// across midnight.
        /// </summary>
        public string MinEntryDate => _MinEntryDate ?? (_MinEntryDate = BraneNix.Lib.Core.TimeUtil.JstNow().AddYears(-1).ToString("yyyy/MM/dd"));

        string _MaxEntryDate;
        /// <summary>
        /// Upper bound for the entry date picker, fixed to the JST date at first read.
        /// </summary>
        public string MaxEntryDate => _MaxEntryDate ?? (_MaxEntryDate = BraneNix.Lib.Core.TimeUtil.JstNow().ToString("yyyy/MM/dd"));



        /// <summary>
        /// Set when the user moves the pin by tapping or sets the current GPS fix. At save it
        /// counts as a trap change, so it stamps Catch.TrapTimestamp and lets UpdateTrapTBL run.
        /// </summary>
        public bool GPSUpdateFlg { get; set; }
        /// <summary>
        /// Recomputed in the Catch branch of SaveExec from the photo comparison against
        /// OrigPhotoIdList, then used with TrapChangeFlg and GPSUpdateFlg to decide the trap
        /// timestamp and trap-table update.
        /// </summary>
        public bool PhotoUpdateFlg { get; set; }
        /// <summary>
        /// Team data taken from the "TeamParam" navigation parameter and handed back as "TeamParam"
        /// when a save returns to the request edit page.
        /// </summary>
        public TeamModel TeamData { get; set; }
        /// <summary>
        /// Taken from the "RequestId" parameter and returned unchanged on the MyRequestPreview save
        /// path.
        /// </summary>
        public Guid RequestId { get; set; }
        /// <summary>
        /// Taken from the "RequestStatus" parameter, or 0 when absent. ReSetActionType shows the
        /// trash button for MyRequestPreview callers only when it equals 64 or 128.
        /// </summary>
        public int RequestStatus { get; set; }
        /// <summary>
        /// Request list item from "MyRegistListModel"; returned as the same parameter on the
        /// MyRequestPreview save path only when it is not null.
        /// </summary>
        public MyRequestListViewModel.BonusExtendModel MyRequestData { get; set; }

        /// <summary>
        /// Builds a new FontSizeModel on every read from the current platform, so bindings always
        /// see a fresh instance.
        /// </summary>
        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());


        DiaryModel _DiaryData;
        /// <summary>
        /// The diary being edited. Most setters in this class write into it or its Catch child
        /// directly, so it holds unsaved edits until SaveExec persists them.
        /// </summary>
        public DiaryModel DiaryData
        {
            get
            {
                return _DiaryData;
            }
            set
            {
                // Only a replacement after loading counts as a user change; the assignment made
                // inside OnNavigatedTo runs with IsInited false and leaves isUpdate alone.
                if (IsInited)
                {
                    isUpdate = true;
                }

                SetProperty(ref _DiaryData, value);
            }
        }

        /// <summary>
        /// True pairs with the Street map type; GoMapSelectCommand flips this icon flag and the map
        /// type together.
        /// </summary>
        public bool _MapTypeIcon = true;

        public bool MapTypeIcon
        {
            get
            {
                return _MapTypeIcon;
            }
            set
            {
                SetProperty(ref _MapTypeIcon, value);
            }
        }

        public MapType _MapType;
        public MapType MapType
        {
            get
            {
                return _MapType;
            }
            set
            {
                SetProperty(ref _MapType, value);
            }
        }


        public SetTrapGalleryModel _SetTrapGalleryData;
        public SetTrapGalleryModel SetTrapGalleryData
        {
            get { return _SetTrapGalleryData; }
            set { SetProperty(ref _SetTrapGalleryData, value); }
        }


        /// <summary>
        /// Time-of-day part of the entry. SetActionType resets it to 00:00 and, for a work diary,
        /// loads HH:mm from the stored entry date; the WorkDiary save joins it back onto
        /// DiaryData.EntryDate.
        /// </summary>
        TimeSpan _EntryTime;
        public TimeSpan EntryTime
        {
            get
            {
                return _EntryTime;
            }
            set
            {
                SetProperty(ref _EntryTime, value);
            }
        }




        /// <summary>
        /// Work diary row of this entry, loaded in SetActionType for the WorkDiary action. Its
        /// AnimalTypeDescription and Memo are the values the save copies back onto DiaryData.
        /// </summary>
        TrapWorkDiaryModel _WorkDiaryData;
        public TrapWorkDiaryModel WorkDiaryData
        {
            get
            {
                return _WorkDiaryData;
            }
            set
            {
                SetProperty(ref _WorkDiaryData, value);
            }
        }

        /// <summary>
        /// For a SetTrap entry this is the diary's own set-trap record; for a WorkDiary entry it is
        /// the set-trap record found through WorkDiaryData.WorkDiaryId. Save and delete read its
        /// DiaryId and IsLink to decide what is allowed and what must be uploaded.
        /// </summary>
        DiarySetTrapModel _DiarySetTrapData;
        public DiarySetTrapModel DiarySetTrapData
        {
            get
            {
                return _DiarySetTrapData;
            }
            set
            {
                SetProperty(ref _DiarySetTrapData, value);
            }
        }

        /// <summary>
        /// Diary passed in by the caller; only its DiaryId is used, to reload the full record from
        /// the database.
        /// </summary>
        public DiaryModel ParamDiaryData
        { get; set; }
        public DiarySetTrapModel ParamSetTrap
        { get; set; }
        /// <summary>
        /// Work diary gallery model passed in as "TrapWorkDiaryModel"; SetActionType reads its
        /// TrapStatus to preselect the trap status picker.
        /// </summary>
        public TrapWorkDiaryGalleryModel ParamWorkDiary
        { get; set; }

        /// <summary>
        /// Visibility of the entry date field; both SetActionType and ReSetActionType set it true
        /// for every action type.
        /// </summary>
        bool _ShowEntryDate;
        public bool ShowEntryDate
        {
            get
            {
                return _ShowEntryDate;
            }
            set
            {
                SetProperty(ref _ShowEntryDate, value);
            }
        }

        /// <summary>
        /// The Show*Form flags each expose one sub-form; SetActionType clears them all before
        /// turning one on so only one form is visible at a time.
        /// </summary>
        bool _ShowPatrolForm;
        public bool ShowPatrolForm
        {
            get
            {
                return _ShowPatrolForm;
            }
            set
            {
                SetProperty(ref _ShowPatrolForm, value);
            }
        }

        /// <summary>
        /// While true, SaveExec links the chosen trap to this diary through UpdateDiaryTrap after
        /// saving.
        /// </summary>
        bool _ShowCatchForm;
        public bool ShowCatchForm
        {
            get
            {
                return _ShowCatchForm;
            }
            set
            {
                SetProperty(ref _ShowCatchForm, value);
            }
        }

        bool _ShowDiscoverForm;
        public bool ShowDiscoverForm
        {
            get
            {
                return _ShowDiscoverForm;
            }
            set
            {
                SetProperty(ref _ShowDiscoverForm, value);
            }
        }

        bool _ShowSetTrapForm;
        public bool ShowSetTrapForm
        {
            get
            {
                return _ShowSetTrapForm;
            }
            set
            {
                SetProperty(ref _ShowSetTrapForm, value);
            }
        }

        bool _ShowWorkDiaryForm;
        public bool ShowWorkDiaryForm
        {
            get
            {
                return _ShowWorkDiaryForm;
            }
            set
            {
                SetProperty(ref _ShowWorkDiaryForm, value);
            }
        }


        /// <summary>
        /// Chosen trap status for a work diary; the save casts its key to TrapStatusType, and
        /// InputDataSave remembers the key as a default.
        /// </summary>
        KeyValuePair<int, string> _SelectedTrapStatusType;
        public KeyValuePair<int, string> SelectedTrapStatusType
        {
            get
            {
                return _SelectedTrapStatusType;
            }
            set
            {
                SetProperty(ref _SelectedTrapStatusType, value);
            }
        }

        List<KeyValuePair<int, string>> _TrapStatusTypeList;
        public List<KeyValuePair<int, string>> TrapStatusTypeList
        {
            get
            {
                // Rebuilt from Constant.TrapStatusTypeLabel on every read and stored into the
                // field each time. KeyValuePair compares by value, so a selection made from an
                // earlier list still matches an entry of a new one.
                return _TrapStatusTypeList =
                    Constant.TrapStatusTypeLabel
                    .ToList().ToList();
            }
        }


        /// <summary>
        /// Chosen trap type for a SetTrap entry; saved into DiarySetTrapData.TrapType and
        /// remembered under user default key 0 and the "SelectedSetTrapType" default.
        /// </summary>
        KeyValuePair<int, string> _SelectedSetTrapType;
        public KeyValuePair<int, string> SelectedSetTrapType
        {
            get
            {
                return _SelectedSetTrapType;
            }
            set
            {
                SetProperty(ref _SelectedSetTrapType, value);
            }
        }

        /// <summary>
        /// Visibility of the trap placement form; while true, SaveExec may update the trap table
        /// and roll back trap history.
        /// </summary>
        bool _ShowTrapForm;
        public bool ShowTrapForm
        {
            get
            {
                return _ShowTrapForm;
            }
            set
            {
                SetProperty(ref _ShowTrapForm, value);
            }
        }

        /// <summary>
        /// Set from CheckByWorkDiaryID for SetTrap entries, reporting whether work diaries are
        /// attached to this set-trap diary; reset to false on every SetActionType call.
        /// </summary>
        bool _isWorkDiary = false;
        public bool isWorkDiary
        {
            get
            {
                return _isWorkDiary;
            }
            set
            {
                SetProperty(ref _isWorkDiary, value);
            }
        }

        /// <summary>
        /// True when the placeholder entry (TrapId Guid.Empty) is chosen as the trap. The DownTrap
        /// save then gives that trap a new Guid, and UpdateTrapTBL adds it as a new trap instead of
        /// updating one.
        /// </summary>
        bool _IsNewtrap = false;
        public bool IsNewtrap
        {
            get
            {
                return _IsNewtrap;
            }
            set
            {
                SetProperty(ref _IsNewtrap, value);
            }
        }

        /// <summary>
        /// Shows the name entry for a new trap; set when the placeholder is chosen and cleared on
        /// any trap type change.
        /// </summary>
        bool _IsTrapNameInput = false;
        public bool IsTrapNameInput
        {
            get
            {
                return _IsTrapNameInput;
            }
            set
            {
                SetProperty(ref _IsTrapNameInput, value);
            }
        }

        /// <summary>
        /// False when the gun label is picked as trap type, which hides the trap-specific inputs.
        /// </summary>
        bool _IsTrap = true;
        public bool IsTrap
        {
            get
            {
                return _IsTrap;
            }
            set
            {
                SetProperty(ref _IsTrap, value);
            }
        }

        /// <summary>
        /// True once a trap type with a non-empty label is picked; an empty pick clears it.
        /// </summary>
        bool _IsSelectedTrapType = false;
        public bool IsSelectedTrapType
        {
            get
            {
                return _IsSelectedTrapType;
            }
            set
            {
                SetProperty(ref _IsSelectedTrapType, value);
            }
        }


        /// <summary>
        /// True when the selected animal key is 1000; it reveals the free-text animal name, which
        /// InputCheck then requires and InputDataSave remembers.
        /// </summary>
        bool _ShowAnimalInput;
        public bool ShowAnimalInput
        {
            get
            {
                return _ShowAnimalInput;
            }
            set
            {
                SetProperty(ref _ShowAnimalInput, value);
            }
        }

        List<KeyValuePair<int, string>> _WeatherTypeList;
        /// <summary>
        /// Weather choices, built once from Constant.WeatherLabel on first read.
        /// </summary>
        public List<KeyValuePair<int, string>> WeatherTypeList => _WeatherTypeList ?? (_WeatherTypeList = Constant.WeatherLabel.ToList());

        /// <summary>
        /// Trap rows returned by TrapModel.AddDefault at load. The Catch save picks the oldest row
        /// of the chosen trap type from this list to fill Catch.TrapId.
        /// </summary>
        List<MstTrap> _DefaultTrapList;
        public List<MstTrap> DefaultTrapList
        {
            get
            {
                return _DefaultTrapList;
            }
            set
            {
                SetProperty(ref _DefaultTrapList, value);
            }
        }


        KeyValuePair<int, string> _SelectedWeatherType;
        public KeyValuePair<int, string> SelectedWeatherType
        {
            get
            {
                return _SelectedWeatherType;
            }
            set
            {
                // Copies the choice into DiaryData only after loading. A key of 0 clears the
                // weather to null; any other key is cast to WeatherType, so for example key 2
                // becomes (WeatherType)2 whether or not that enum defines it.
                if (IsInited)
                {
                    if (DiaryData != null)
                    {
                        if (value.Key == 0)
                        {
                            DiaryData.WeatherTypeEnum = null;
                        }
                        else
                        {
                            DiaryData.WeatherTypeEnum = (WeatherType)Enum.ToObject(typeof(WeatherType), value.Key);
                        }
                    }
                }

                SetProperty(ref _SelectedWeatherType, value);
            }
        }

        List<KeyValuePair<int, string>> _ActionTypeList;
        /// <summary>
        /// Choices for switching the action type, built once: keys 0 and below and key 4 are left
        /// out.
        /// </summary>
        public List<KeyValuePair<int, string>> ActionTypeList => _ActionTypeList ?? (_ActionTypeList = Constant.ActionTypeLabel.Where(d => d.Key > 0 && d.Key != 4).ToList());

        KeyValuePair<int, string> _SelectedActionType;
        public KeyValuePair<int, string> SelectedActionType
        {
            get
            {
                return _SelectedActionType;
            }
            set
            {
                // The form is rebuilt only when the label changes from one non-empty value to
                // another. The first assignment in OnNavigatedTo comes from an empty previous
                // label, so it is just stored without calling ReSetActionType.
                if (!string.IsNullOrEmpty(value.Value))
                {
                    if (_SelectedActionType.Value != value.Value)
                    {
                        if (!string.IsNullOrEmpty(_SelectedActionType.Value))
                        {
                            // ReSetActionType is async void, so it runs synchronously up to its
                            // first await and the rest, such as the trap lookup for DownTrap,
                            // finishes after this setter has already stored the new value.
                            ReSetActionType(value.Key, true);
                            isUpdate = true;
                        }
                    }
                }

                SetProperty(ref _SelectedActionType, value);
            }
        }

        bool _IsVisibleActionType;
        public bool IsVisibleActionType
        {
            get
            {
                return _IsVisibleActionType;
            }
            set
            {
                SetProperty(ref _IsVisibleActionType, value);
            }
        }

        List<KeyValuePair<int, string>> _SetTrapTypeList;
        /// <summary>
        /// Rebuilt on every read: the trap type labels without their first entry. Callers select
        /// with First on a matching key, which throws when the stored key is not in this list.
        /// </summary>
        public List<KeyValuePair<int, string>> SetTrapTypeList =>
            _SetTrapTypeList = Constant.TrapTypeLabel.ToList().Skip(1).ToList();

        /// <summary>
        /// Label of the trap or method field; InputCheck puts it into the "not set" messages for
        /// the Catch and DownTrap checks.
        /// </summary>
        string _TrapLabel;
        public string TrapLabel
        {
            get
            {
                return _TrapLabel;
            }
            set
            {
                SetProperty(ref _TrapLabel, value);
            }
        }

        List<KeyValuePair<int, string>> _CatchIntentList;
        /// <summary>
        /// Catch intent choices, built once from Constant.CatchIntentLabel on first read.
        /// </summary>
        public List<KeyValuePair<int, string>> CatchIntentList => _CatchIntentList ?? (_CatchIntentList = Constant.CatchIntentLabel.ToList());

        KeyValuePair<int, string> _SelectedCatchIntent;
        public KeyValuePair<int, string> SelectedCatchIntent
        {
            get
            {
                return _SelectedCatchIntent;
            }
            // For an empty value the intent falls back to 1. The selected item is then taken by
            // list index, so CatchIntentList must be in key order starting at 0, with index equal
            // to key.
            set
            {
                int No = 1;
                if (!string.IsNullOrEmpty(value.Value))
                {
                    No = value.Key;
                }

                DiaryData.Catch.CatchIntent = (CatchIntent)Enum.ToObject(typeof(CatchIntent), No);
                // Catch must already exist, or the assignment above throws. SetActionType creates
                // it before calling this setter.
                SetProperty(ref _SelectedCatchIntent, CatchIntentList[No]);
            }
        }


        /// <summary>
        /// Traps offered for the chosen trap type: entries of OrigTrapList whose TrapEnum equals
        /// the type key, plus the placeholder.
        /// </summary>
        List<TrapModel> _TrapNameList;
        public List<TrapModel> TrapNameList
        {
            get
            {
                return _TrapNameList;
            }
            set
            {
                SetProperty(ref _TrapNameList, value);
            }
        }

        TrapModel _SelectedTrapData;
        public TrapModel SelectedTrapData
        {
            get
            {
                return _SelectedTrapData;
            }
            set
            {
                // During loading the value is stored without side effects. Afterwards, choosing
                // the placeholder switches to new-trap mode with a default name of the trap type
                // label followed by the JST date in parentheses and an empty serial number;
                // choosing a real trap shows its own name. A null value changes nothing but the
                // stored field.
                if (IsInited)
                {
                    if (value != null)
                    {
                        IsTrapNameInput = false;
                        if (value.TrapId == Guid.Empty)
                        {
                            IsNewtrap = true;
                            NewTrapName = SelectedTrapType.Value + TimeUtil.JstNow().ToString(" (yyyy.MM.dd)");
                            SerialNo = "";
                            IsTrapNameInput = true;
                        }
                        else
                        {
                            IsNewtrap = false;
                            NewTrapName = value.TrapName;
                        }
                    }
                }

                SetProperty(ref _SelectedTrapData, value);
            }
        }

        /// <summary>
        /// When true, UpdateTrapTBL writes through HistoryUpdate instead of Update, and the Catch
        /// save skips SetTrapEnum and the photo comparison. OnNavigatedTo and both trap-change
        /// confirmations set it false.
        /// </summary>
        public bool _isHistoryTrap = false;
        public bool isHistoryTrap
        {
            get
            {
                return _isHistoryTrap;
            }
            set
            {
                SetProperty(ref _isHistoryTrap, value);
            }
        }

        /// <summary>
        /// True right after loading, meaning the trap is still the stored one. While it is true,
        /// InputCheck accepts a DownTrap entry with no trap selected; the trap-change confirmations
        /// and a trap type change clear it.
        /// </summary>
        public bool _isInitDisp = false;
        public bool isInitDisp
        {
            get
            {
                return _isInitDisp;
            }
            set
            {
                SetProperty(ref _isInitDisp, value);
            }
        }
        /// <summary>
        /// Turned on when the user confirms a trap change or picks another trap type after loading,
        /// and turned off again by OnNavigatedTo.
        /// </summary>
        public bool _isTrapEdit = false;
        public bool isTrapEdit
        {
            get
            {
                return _isTrapEdit;
            }
            set
            {
                SetProperty(ref _isTrapEdit, value);
            }
        }

        /// <summary>
        /// Name of the trap currently linked to this diary, filled by SetTrapData.
        /// </summary>
        public string _HistoryTrapName;
        public string HistoryTrapName
        {
            get
            {
                return _HistoryTrapName;
            }
            set
            {
                SetProperty(ref _HistoryTrapName, value);
            }
        }



        /// <summary>
        /// Serial number stored on a new trap by UpdateTrapTBL; cleared when the placeholder is
        /// chosen or no trap is linked.
        /// </summary>
        string _SerialNo;
        public string SerialNo
        {
            get
            {
                return _SerialNo;
            }
            set
            {
                SetProperty(ref _SerialNo, value);
            }
        }

        /// <summary>
        /// Name for the trap: the existing trap's name, the generated default for a new trap, or
        /// the gun label when the gun type is chosen. For a new trap InputCheck requires it and
        /// rejects any name already in OrigTrapList.
        /// </summary>
        string _NewTrapName;
        public string NewTrapName
        {
            get
            {
                return _NewTrapName;
            }
            set
            {
                SetProperty(ref _NewTrapName, value);
            }
        }

        /// <summary>
        /// Catch method choices, built on every read: the trap type labels without their first
        /// entry, with a key-0 entry carrying the gun label inserted at position 1. If the labels
        /// were [X, A, B, C], the result is [A, gun(0), B, C].
        /// </summary>
        public List<KeyValuePair<int, string>> CatchTrapTypeList
        {
            get
            {
                List<KeyValuePair<int, string>> retLists = Constant.TrapTypeLabel.ToList().Skip(1).ToList();
                retLists.Insert(1, new KeyValuePair<int, string>(0, Constant.GunTypeLabel.First().Value));

                return retLists;
            }
        }

        /// <summary>
        /// Trap placement choices: the trap type labels without their first two entries, rebuilt on
        /// every read.
        /// </summary>
        public List<KeyValuePair<int, string>> TrapTypeList => Constant.TrapTypeLabel.ToList().Skip(2).ToList();

        KeyValuePair<int, string> _SelectedCatchTrapType;
        public KeyValuePair<int, string> SelectedCatchTrapType
        {
            get
            {
                return _SelectedCatchTrapType;
            }
            set
            {
                // Acts only on a real change with a non-empty label, and creates Catch if it is
                // missing. Key 2000 maps to ToolType.UnKnown, key 0 (the inserted gun entry) to
                // Gun, and any other key to Trap. TrapId is cleared in every case; the Catch save
                // fills it again from DefaultTrapList.
                if (!string.IsNullOrEmpty(value.Value))
                {
                    if (value.Key != _SelectedCatchTrapType.Key)
                    {
                        if (DiaryData.Catch == null)
                        {
                            DiaryData.Catch = new DiaryCatchModel(DiaryData.UserId, DiaryData.DiaryId);
                        }

                        if (value.Key == 2000)
                        {
                            DiaryData.Catch.ToolType = ToolType.UnKnown;
                            DiaryData.Catch.TrapId = Guid.Empty;
                        }
                        else if (value.Key == 0)
                        {
                            DiaryData.Catch.ToolType = ToolType.Gun;
                            DiaryData.Catch.TrapId = Guid.Empty;
                        }
                        else
                        {
                            DiaryData.Catch.ToolType = ToolType.Trap;
                            DiaryData.Catch.TrapId = Guid.Empty;
                        }
                    }
                }

                SetProperty(ref _SelectedCatchTrapType, value);
            }
        }


        KeyValuePair<int, string> _SelectedTrapType;
        /// <summary>
        /// Picking a trap type refilters TrapNameList. After loading it also drops the chosen trap
        /// and switches into trap edit mode, so the user must pick a trap of the new type.
        /// </summary>
        public KeyValuePair<int, string> SelectedTrapType
        {
            get
            {
                return _SelectedTrapType;
            }
            set
            {
                if (!string.IsNullOrEmpty(value.Value))
                {
                    if (value.Key != _SelectedTrapType.Key)
                    {
                        IsTrapNameInput = false;
                        IsSelectedTrapType = true;

                        TrapNameList = OrigTrapList.Where(d => (int?)d.TrapEnum == value.Key || d.TrapId == Guid.Empty).ToList();

                        if (IsInited)
                        {
                            SelectedTrapData = null;
                            IsNewtrap = false;
                            isInitDisp = false;
                            isHistoryTrap = false;
                            isTrapEdit = true;
                        }

                        // The gun label turns the entry into a gun record with no trap and reuses
                        // the label as the name; this branch writes to DiaryData.Catch without a
                        // null check, so Catch must already exist when the gun label is chosen.
                        if (value.Value == Constant.GunTypeLabel.First().Value)
                        {
                            IsTrap = false;
                            DiaryData.Catch.TrapId = Guid.Empty;
                            DiaryData.Catch.ToolType = ToolType.Gun;
                            NewTrapName = value.Value;
                        }
                        else
                        {
                            IsTrap = true;
                            if (DiaryData.Catch != null)
                            {
                                DiaryData.Catch.ToolType = ToolType.Trap;
                            }
                        }
                    }
                }
                else
                {
                    // An empty label, as SetTrapData sets when no trap is linked, only clears
                    // IsSelectedTrapType and keeps the current Catch and trap list.
                    IsSelectedTrapType = false;
                }

                SetProperty(ref _SelectedTrapType, value);
            }
        }


        List<KeyValuePair<int, string>> _AnimalTypeList;
        /// <summary>
        /// Animal choices, built once: the animal labels without their first entry.
        /// </summary>
        public List<KeyValuePair<int, string>> AnimalTypeList => _AnimalTypeList ?? (_AnimalTypeList = Constant.AnimalTypeLabel.ToList().Skip(1).ToList());

        KeyValuePair<int, string> _SelectedAnimalType;
        public KeyValuePair<int, string> SelectedAnimalType
        {
            get
            {
                return _SelectedAnimalType;
            }
            set
            {
                // The animal is written into Catch only after loading, while ShowAnimalInput is
                // recomputed on every assignment, including during the load, from whether the
                // stored key is 1000.
                if (IsInited)
                {
                    if (!string.IsNullOrEmpty(value.Value))
                    {
                        DiaryData.Catch.AnimalType = (AnimalType)Enum.ToObject(typeof(AnimalType), value.Key);
                    }
                }

                SetProperty(ref _SelectedAnimalType, value);

                if (_SelectedAnimalType.Key == 1000)
                {
                    ShowAnimalInput = true;
                }
                else
                {
                    ShowAnimalInput = false;
                }
            }
        }

        KeyValuePair<int, string> _SelectedDiaryAnimalType;
        public KeyValuePair<int, string> SelectedDiaryAnimalType
        {
            get
            {
                return _SelectedDiaryAnimalType;
            }
            set
            {
                // Writes the animal onto DiaryData itself, as used by Discover and WorkDiary
                // entries. If the cast or the write throws, the pick falls back to key 2000 with
                // an empty description; that fallback writes to DiaryData even before IsInited is
                // set.
                try
                {
                    if (IsInited)
                    {
                        if (!string.IsNullOrEmpty(value.Value))
                        {
                            DiaryData.AnimalTypeEnum = (AnimalType)Enum.ToObject(typeof(AnimalType), value.Key);
                        }
                    }

                    SetProperty(ref _SelectedDiaryAnimalType, value);
                }
                catch
                {
                    DiaryData.AnimalTypeEnum = (AnimalType)Enum.ToObject(typeof(AnimalType), 2000);
                    SetProperty(ref _SelectedDiaryAnimalType, AnimalTypeList.FirstOrDefault(d => d.Key == 2000));
                    DiaryData.AnimalTypeDescription = "";
                }

                if (_SelectedDiaryAnimalType.Key == 1000)
                {
                    ShowAnimalInput = true;
                }
                else
                {
                    ShowAnimalInput = false;
                }
            }
        }

        List<KeyValuePair<int, string>> _CatchDisposalList;
        public List<KeyValuePair<int, string>> CatchDisposalList => _CatchDisposalList ?? (_CatchDisposalList = Constant.CatchDisposalLabel.ToList().Skip(1).ToList());

        KeyValuePair<int, string> _SelectedCatchDisposal;
        public KeyValuePair<int, string> SelectedCatchDisposal
        {
            get
            {
                return _SelectedCatchDisposal;
            }
            set
            {
                // Copies the disposal key into Catch only after loading and only when a Catch
                // record exists.
                if (IsInited)
                {
                    if (DiaryData.Catch != null)
                    {
                        DiaryData.Catch.CatchDisposalEnum = value.Key;
                    }
                }

                SetProperty(ref _SelectedCatchDisposal, value);
            }
        }

        string _IndividualNumber;
        public string IndividualNumber
        {
            get
            {
                return _IndividualNumber;
            }
            set
            {
                // A null or empty entry is stored in Catch as "" so the saved number is never
                // null.
                if (IsInited)
                {
                    if (DiaryData.Catch != null)
                    {
                        DiaryData.Catch.IndividualNumber = string.IsNullOrEmpty(value) ? "" : value;
                    }
                }

                SetProperty(ref _IndividualNumber, value);

            }
        }

        int? _IsAdultIndex;
        public int? IsAdultIndex
        {
            get
            {
                return _IsAdultIndex;
            }
            set
            {
                // Maps the picker index to Catch.IsChild: 0 becomes 0, 1 becomes 1, and any other
                // value, such as the 2 SetCatchData uses, becomes null. A null index leaves Catch
                // unchanged; a non-null index needs Catch to exist.
                if (_DiaryData != null)
                {
                    if (value.HasValue)
                    {
                        switch (value)
                        {
                            case 0:
                                _DiaryData.Catch.IsChild = Convert.ToInt32(false);
                                break;
                            case 1:
                                _DiaryData.Catch.IsChild = Convert.ToInt32(true);
                                break;
                            default:
                                _DiaryData.Catch.IsChild = null;
                                break;
                        }
                    }
                }
                SetProperty(ref _IsAdultIndex, value);
            }
        }

        int? _AnimalGender;
        public int? AnimalGender
        {
            get
            {
                return _AnimalGender;
            }
            set
            {
                // Maps the picker index to Catch.Gender: 0 Male, 1 Female, 2 Unknown. Other
                // numbers and null leave the stored gender as it is.
                if (_DiaryData != null)
                {
                    if (value.HasValue)
                    {
                        switch (value)
                        {
                            case 0:
                                _DiaryData.Catch.Gender = Gender.Male;
                                break;
                            case 1:
                                _DiaryData.Catch.Gender = Gender.Female;
                                break;
                            case 2:
                                _DiaryData.Catch.Gender = Gender.Unknown;
                                break;
                        }
                    }
                }
                SetProperty(ref _AnimalGender, value);
            }
        }


        string _AnimalHeight;
        public string AnimalHeight
        {
            get
            {
                return _AnimalHeight;
            }
            set
            {
                // Input is parsed with double.TryParse in the current culture. For example "12.5"
                // stores 12.5 in Catch and keeps the text, while "abc" clears Catch.Height to null
                // and resets the field to "". An empty value also clears it, writing through
                // _DiaryData.Catch without a null check.
                if (!string.IsNullOrEmpty(value))
                {
                    if (double.TryParse(value, out double outVal))
                    {
                        if (DiaryData?.Catch != null)
                        {
                            _DiaryData.Catch.Height = outVal;
                        }

                        SetProperty(ref _AnimalHeight, value);
                    }
                    else
                    {
                        if (DiaryData?.Catch != null)
                        {
                            _DiaryData.Catch.Height = null;
                        }
                        SetProperty(ref _AnimalHeight, "");
                    }
                }
                else
                {
                    _DiaryData.Catch.Height = null;
                    SetProperty(ref _AnimalHeight, "");
                }
            }
        }


        string _AnimalWeight;
        public string AnimalWeight
        {
            get
            {
                return _AnimalWeight;
            }
            set
            {
                // Same rules as AnimalHeight: parsable text goes into Catch.Weight as a number,
                // unparsable text clears both the number and the field, and an empty value writes
                // null into Catch.Weight without a null check.
                if (!string.IsNullOrEmpty(value))
                {
                    if (double.TryParse(value, out double outVal))
                    {

                        if (DiaryData?.Catch != null)
                        {
                            DiaryData.Catch.Weight = outVal;
                        }

                        SetProperty(ref _AnimalWeight, value);
                    }
                    else
                    {
                        if (DiaryData?.Catch != null)
                        {
                            DiaryData.Catch.Weight = null;
                        }
                        SetProperty(ref _AnimalWeight, "");
                    }
                }
                else
                {
                    DiaryData.Catch.Weight = null;
                    SetProperty(ref _AnimalWeight, "");
                }
            }
        }

        string _Memo;
        public string Memo
        {
            get
            {
                return _Memo;
            }
            set
            {
                SetProperty(ref _Memo, value);
            }
        }


        ObservableCollection<ComplexPhotoId> _ImagePathList;
        /// <summary>
        /// Created on first read if nothing has been assigned. GetImagePathList fills it with one
        /// entry per photo, or with a single Guid.Empty entry when the diary has no photos.
        /// </summary>
        public ObservableCollection<ComplexPhotoId> ImagePathList
        {
            get
            {
                return _ImagePathList ?? (_ImagePathList = new ObservableCollection<ComplexPhotoId>());
            }
            set
            {
                SetProperty(ref _ImagePathList, value);
            }
        }

        /// <summary>
        /// Photo tapped in the gallery; ImagePreview ignores the Guid.Empty entry and expects this
        /// to be set before it runs.
        /// </summary>
        public ComplexPhotoId SelectedImage { get; set; }


        /// <summary>
        /// Photo rows currently attached, kept in the order of DiaryData.PhotoIdList by
        /// PhotoDataListSort. PhotoUpdate marks these as assigned and diffs them against
        /// OrigPhotoDataList.
        /// </summary>
        List<PhotoModel> _PhotoDataList;
        public List<PhotoModel> PhotoDataList
        {
            get
            {
                return _PhotoDataList;
            }
            set
            {
                SetProperty(ref _PhotoDataList, value);
            }
        }


        /// <summary>
        /// mapDispFlg and noMapLabeltDispFlg are set as an opposite pair: the map shows when the
        /// diary has a position and the no-map label shows otherwise.
        /// </summary>
        bool _mapDispFlg;
        public bool mapDispFlg
        {
            get
            {
                return _mapDispFlg;
            }
            set
            {
                SetProperty(ref _mapDispFlg, value);
            }
        }

        bool _noMapLabeltDispFlg;
        public bool noMapLabeltDispFlg
        {
            get
            {
                return _noMapLabeltDispFlg;
            }
            set
            {
                SetProperty(ref _noMapLabeltDispFlg, value);
            }
        }

        /// <summary>
        /// Flags a position that differs from the originally recorded one. OnNavigatedTo derives it
        /// from Lat/Lng against LatOriginal/LngOriginal, and moving the pin or taking a new GPS fix
        /// sets it.
        /// </summary>
        bool _fakingFlg;
        public bool fakingFlg
        {
            get
            {
                return _fakingFlg;
            }
            set
            {
                SetProperty(ref _fakingFlg, value);
            }
        }


        MapSpan _region;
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

        /// <summary>
        /// Pins shown on the map; ShowPins clears it and adds a single pin. The tap and GPS
        /// handlers move its first pin, so they depend on ShowPins having added one.
        /// </summary>
        public ObservableCollection<Pin> PinList { get; set; }
        public Position _TapPos;
        /// <summary>
        /// Write-only target for the map tap. TapPosExec is started without being awaited, so
        /// _TapPos changes at once while DiaryData changes only after the user confirms.
        /// </summary>
        public Position TapPos
        {
            set
            {
                TapPosExec(value);

                SetProperty(ref _TapPos, value);
            }
        }

        /// <summary>
        /// Asks before moving the position. On OK it moves the first pin, copies the coordinates
        /// into DiaryData, raises PinChanged and sets fakingFlg; if there is no pin it shows a
        /// failure alert instead. GPSUpdateFlg is set on any OK, even when no pin could be moved.
        /// </summary>
        public async Task TapPosExec(Position pos)
        {
            bool result = await Dialog.DisplayAlertAsync("位置情報アラート", "位置情報を変更します。\r\nよろしいですか？\r\n\r\n位置情報の更新履歴は、保存されます。", "OK", "キャンセル");
            if (result)
            {
                if (PinList.Any())
                {
                    PinList.First().Position = pos;
                    DiaryData.Lat = pos.Latitude;
                    DiaryData.Lng = pos.Longitude;
                    PinChanged?.Invoke(this, new EventArgs());

                    if (IsInited)
                    {
                        isUpdate = true;
                    }
                    fakingFlg = true;
                }
                else
                {
                    await Dialog.DisplayAlertAsync("位置情報アラート", "位置情報を変更できませんでした。", "OK");
                }
                GPSUpdateFlg = true;
            }
        }

        public BraneNix.Lib.Core.Position nowPos { get; set; }



        DelegateCommand _DiaryDelete;
        /// <summary>
        /// Deletes the diary after checks and a confirmation. A SetTrap entry that is shared, or
        /// that already has work diaries by this user, is refused. A WorkDiary entry's work-diary
        /// row is deleted first, then the diary is saved back through the duplicate-photo map and
        /// deleted. Linked work diaries are queued for upload and sent when possible, and the page
        /// goes back to a target chosen from FromView.
        /// </summary>
        public DelegateCommand DiaryDelete => _DiaryDelete ?? (_DiaryDelete = new DelegateCommand(async () =>
                                             {
                                                 if (isNotOperation)
                                                 {
                                                     return;
                                                 }
                                                 isNotOperation = true;

                                                 // Each command opens its own DataUtil on the shared
                                                 // database file and reads the logged-in user from
                                                 // it.
                                                 var dataUtil = new DataUtil(Config.DatabaseFilePath);
                                                 Guid userId = dataUtil.CurrentLoggedInInfo.UserId;
                                                 ImageManager imgMan = new ImageManager(Config.UserFilePath(userId));

                                                 #region - 送信必要フラグ
                                                 bool DataSendFlg = false;
                                                 #endregion

                                                 #region - 存在エラーチェックデータ
                                                 // The work diary list is read before the IsLink
                                                 // test, but the shared check is applied first, so a
                                                 // shared set-trap diary is refused even when it has
                                                 // no work diaries.
                                                 if (DiaryData.ActionTypeEnum == ActionType.SetTrap)
                                                 {
                                                     var WorkDiaryList = new TrapWorkDiaryModel().GetByWorkDiaryID(DiarySetTrapData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath);
                                                     if (DiarySetTrapData.IsLink.GetValueOrDefault())
                                                     {
                                                         await Dialog.DisplayAlertAsync("取消確認", "このわな設置日誌は「共有」されているため取消出来ません。", "OK");
                                                         isNotOperation = false;
                                                         return;
                                                     }

                                                     if (WorkDiaryList != null)
                                                     {
                                                         // Only work diaries written by the current user
                                                         // block deletion; diaries by other users under the
                                                         // same set-trap record do not.
                                                         var list = WorkDiaryList.Where(d => d.UserId == userId);
                                                         if (list != null && list.Any())
                                                         {
                                                             await Dialog.DisplayAlertAsync("取消確認", "「巡回日誌」が登録されているため取消出来ません。", "OK");
                                                             isNotOperation = false;
                                                             return;
                                                         }
                                                     }
                                                 }
                                                 #endregion

                                                 #region - 未登録処理(重複写真の判定処理)
                                                 // Photo id to count map covering the last year. The
                                                 // Japanese comment below says it shows whether a
                                                 // photo is used by other diaries; a value of 1 marks
                                                 // a photo this delete would leave unused.
                                                 var PhotoIDList = await new DiaryModel().GetDuplicationPhotoID(userId, TimeUtil.JstNow().AddYears(-1), dataUtil.ConnectionString);

                                                 // フラグの初期化
                                                 // 未登録に戻す写真が含まれているかどうかのフラグ
                                                 bool UnDuplicatFlg = false;

                                                 // 削除対象の写真が、他の日誌で使われているかどうかの判定
                                                 DiaryData.PhotoIdList.ToList().ForEach(item =>
                                                 {
                                                     // Example: PhotoIdList [p1, p2] with map {p1: 1, p2:
                                                     // 3} sets the flag because of p1, so the prompt
                                                     // offers to turn the entry back into an unregistered
                                                     // diary instead of deleting it outright.
                                                     if (PhotoIDList.ContainsKey(item))
                                                     {
                                                         if (PhotoIDList[item] == 1)
                                                         {
                                                             UnDuplicatFlg = true;
                                                         }
                                                     }
                                                 });
                                                 #endregion

                                                 string message = "この「日誌」を削除します。\r\n本当によろしいですか？";

                                                 // 写真が含まれていて、写真の紐づけが外れる場合(他との重複が無い場合)は、メッセージを変更
                                                 if (DiaryData.PhotoIdList.Any()
                                                     && UnDuplicatFlg)
                                                 {
                                                     message = "この「日誌」を未登録日誌に戻します。\r\n本当によろしいですか？";
                                                 }

                                                 var result = await Dialog.DisplayAlertAsync("取消確認", message, "OK", "キャンセル");
                                                 if (result)
                                                 {
                                                     #region - 巡回日誌削除
                                                     // A bare model carrying only the ids and creation
                                                     // time is enough for the work-diary Delete call.
                                                     TrapWorkDiaryModel NoUseData = new TrapWorkDiaryModel();

                                                     if (DiaryData.ActionTypeEnum == ActionType.WorkDiary)
                                                     {
                                                         // An upload is queued when the linked set-trap
                                                         // record no longer exists (its DiaryId is
                                                         // Guid.Empty) or is shared, since other users may
                                                         // hold a copy of this work diary.
                                                         if (DiarySetTrapData.DiaryId == Guid.Empty
                                                             || DiarySetTrapData.IsLink.GetValueOrDefault())
                                                         {
                                                             DataSendFlg = true;
                                                         }

                                                         NoUseData.UserId = DiaryData.UserId;
                                                         NoUseData.DiaryId = DiaryData.DiaryId;
                                                         NoUseData.CreatedTime = DiaryData.CreatedTime;
                                                         try
                                                         {
                                                             // A failed work-diary delete is ignored, and the
                                                             // diary delete below still runs.
                                                             NoUseData.Delete(dataUtil.ConnectionString);
                                                         }
                                                         catch { }
                                                     }
                                                     #endregion

                                                     #region - 日誌削除
                                                     // SaveNew runs with the duplicate-photo map before
                                                     // the row is deleted. This is where a diary whose
                                                     // photos are used only here is turned back into an
                                                     // unregistered entry instead of being lost. It takes
                                                     // the photos as stored, not an unsaved pick.
                                                     DiaryData.PhotoIdList = OrigPhotoIdList;
                                                     DiaryData.SaveNew(PhotoIDList, dataUtil.ConnectionString);

                                                     // The row is removed after SaveNew so the
                                                     // unregistered copy is written first.
                                                     DiaryData.Delete(dataUtil.ConnectionString);
                                                     #endregion

                                                     #region - 送信必要データ保持・送信

                                                     // The diary id goes onto both pending lists before
                                                     // any network attempt. A successful upload removes
                                                     // it again; on failure it stays there to be sent
                                                     // later. The role info is written back either way.
                                                     if (DataSendFlg)
                                                     {
                                                         var roleInfo = dataUtil.CurrentUserRoleInInfo;
                                                         roleInfo.WorkDiaryUnsentList.Add(DiaryData.DiaryId);
                                                         roleInfo.DiaryUpdateList.Add(DiaryData.DiaryId);

                                                         // Only a UserRole of 4 or higher tries an immediate
                                                         // upload; lower roles just keep the queued ids.
                                                         if (roleInfo.UserRole >= 4)
                                                         {
                                                             try
                                                             {
                                                                 // Both the cached connectivity flag and a live check
                                                                 // must pass. Each failure, and a non-"true" reply,
                                                                 // is thrown so that a single catch shows the resend
                                                                 // alert.
                                                                 if (!DeviceUtil.IsConnectingNetwork)
                                                                 {
                                                                     throw new Exception();
                                                                 }

                                                                 using (Acr.UserDialogs.IProgressDialog loading = AcrDialog.Loading("データ送信中...", null, null, true, Acr.UserDialogs.MaskType.Black))
                                                                 {
                                                                     if (DeviceUtil.CheckConnectingNetwork())
                                                                     {
                                                                         var WorkDiaryData = new TrapWorkDiaryModel().GetByDiaryID(DiaryData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath);
                                                                         var uploadResult = await new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey).LinkWorkDiaryUpload(WorkDiaryData);
                                                                         // Only the exact string "true" counts as success
                                                                         // here; the SetTrap upload in SaveExec lowercases
                                                                         // its reply first.
                                                                         if (uploadResult != "true")
                                                                         {
                                                                             throw new Exception();
                                                                         }

                                                                         roleInfo.WorkDiaryUnsentList.Remove(DiaryData.DiaryId);
                                                                         roleInfo.DiaryUpdateList.Remove(DiaryData.DiaryId);
                                                                     }
                                                                     else
                                                                     {
                                                                         throw new Exception();
                                                                     }
                                                                 }
                                                             }
                                                             catch
                                                             {
                                                                 await Dialog.DisplayAlertAsync("アラート", "共有中の巡回日誌が送信出来ませんでした。\r\nネット環境の良い所でハンターゴーを起動すれば送信されます。", "OK");

                                                             }
                                                         }
                                                         dataUtil.CurrentUserRoleInInfo = roleInfo;
                                                     }
                                                     #endregion
                                                     NavigationParameters param = new NavigationParameters();
                                                     param.Add("DiaryModel", DiaryData);

                                                     #region - 戻り先の場合わけ
                                                     // Last path segment "MyRequestPreview" returns to
                                                     // the request list. Otherwise a path holding
                                                     // "/WorkDiaryList/DiaryPreview" at an index above 0
                                                     // returns to the work diary list:
                                                     // "A/WorkDiaryList/DiaryPreview" matches at index 1,
                                                     // while a path starting with that text matches at
                                                     // index 0 and falls through to the diary list.
                                                     if (FromView.Split("/").Last() == "MyRequestPreview")
                                                     {
                                                         param.Add("GoBack", "MyRequestList");

                                                         await Nav.GoBackAsync(param, true, false);
                                                     }
                                                     else
                                                     {
                                                         if (FromView.IndexOf("/WorkDiaryList/DiaryPreview") > 0)
                                                         {
                                                             param.Add("GoBack", "WorkDiaryList");

                                                             await Nav.GoBackAsync(param, true, false);

                                                         }
                                                         else
                                                         {
                                                             param.Add("GoBack", "DiaryList");

                                                             await Nav.GoBackAsync(param, true, false);
                                                         }
                                                     }
                                                     #endregion

                                                 }

                                                 // Reached after a confirmed delete and after a
                                                 // cancel; the refusal paths above clear the guard
                                                 // themselves before returning.
                                                 isNotOperation = false;

                                             }));

        /// <summary>
        /// Controls the delete button; SetActionType and ReSetActionType set it from the caller
        /// page named in FromView.
        /// </summary>
        private bool _isVisibleTrash = false;
        public bool isVisibleTrash
        {
            get
            {
                return _isVisibleTrash;
            }
            set
            {
                SetProperty(ref _isVisibleTrash, value);
            }
        }

        DelegateCommand _PhotoPick;
        /// <summary>
        /// Copies the current photo ids into a new list for the picker, so its edits do not touch
        /// DiaryData until the picker returns. The guard stays set during navigation; OnNavigatedTo
        /// clears it when the page is shown again and applies the returned list.
        /// </summary>
        public DelegateCommand PhotoPick => _PhotoPick ?? (_PhotoPick = new DelegateCommand(async () =>
                                            {
                                                if (isNotOperation)
                                                {
                                                    return;
                                                }

                                                isNotOperation = true;

                                                List<Guid> photoList = new List<Guid>();
                                                var list = DiaryData.PhotoIdList;
                                                if (list != null)
                                                {
                                                    list.ToList().ForEach(item =>
                                                    {
                                                        photoList.Add(item);
                                                    });
                                                }

                                                var _param = new PhotoPickViewModel.Param
                                                {
                                                    SelectedPhotoIdList = photoList
                                                };

                                                NavigationParameters param = new NavigationParameters();
                                                param.Add(PhotoPickViewModel.InParamName, _param);

                                                isUpdate = true;

                                                //遷移処理
                                                await Nav.NavigateAsync("PhotoPick", param);

                                            }));

        DelegateCommand _TrapChengeHistory;
        /// <summary>
        /// Trap change for a trap whose data was already updated; the guard is held while the
        /// confirmation dialog is open.
        /// </summary>
        public DelegateCommand TrapChengeHistory => _TrapChengeHistory ?? (_TrapChengeHistory = new DelegateCommand(async () =>
                                                    {
                                                        if (isNotOperation)
                                                        {
                                                            return;
                                                        }
                                                        isNotOperation = true;

                                                        await TrapChengeHistoryAlert();

                                                        isNotOperation = false;
                                                    }));

        /// <summary>
        /// On OK it leaves the loaded-trap state: isInitDisp false makes InputCheck require a trap
        /// name for DownTrap, isHistoryTrap false sends UpdateTrapTBL through the normal Update
        /// path, and isTrapEdit true shows the editing controls.
        /// </summary>
        private async Task TrapChengeHistoryAlert()
        {
            var result = await Dialog.DisplayAlertAsync("編集確認", "この「わな」の情報は、\r\n既に更新されています。\r\nわなを変更しますか？", "OK", "キャンセル");
            if (result)
            {
                isInitDisp = false;
                isHistoryTrap = false;
                isTrapEdit = true;
            }
        }


        DelegateCommand _TrapChenge;
        public DelegateCommand TrapChenge => _TrapChenge ?? (_TrapChenge = new DelegateCommand(async () =>
                                             {
                                                 if (isNotOperation)
                                                 {
                                                     return;
                                                 }
                                                 isNotOperation = true;

                                                 await TrapChengeAlert();

                                                 isNotOperation = false;
                                             }));

        /// <summary>
        /// Same state change as TrapChengeHistoryAlert, behind a plainer confirmation text.
        /// </summary>
        private async Task TrapChengeAlert()
        {
            var result = await Dialog.DisplayAlertAsync("編集確認", "わなを変更しますか？", "OK", "キャンセル");
            if (result)
            {
                isInitDisp = false;
                isHistoryTrap = false;
                isTrapEdit = true;
            }
        }

        DelegateCommand _GoBack;
        public DelegateCommand GoBack => _GoBack ?? (_GoBack = new DelegateCommand(async () =>
                                         {
                                             await GoBackExec();
                                         }));
        /// <summary>
        /// Leaves without saving once the user confirms discarding. DiaryData is passed back as it
        /// is in memory, including picks that setters already wrote into it, but nothing is written
        /// to the database here.
        /// </summary>
        public async Task GoBackExec()
        {
            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;

            var result = await Dialog.DisplayAlertAsync("保存アラート", "編集中の内容が破棄されます。\r\nよろしいですか？", "OK", "キャンセル");
            if (result)
            {
                DataUtil scopeDb = new DataUtil(Config.DatabaseFilePath);
                Guid userId = scopeDb.CurrentLoggedInInfo.UserId;

                NavigationParameters param = new NavigationParameters();
                param.Add("DiaryModel", DiaryData);

                await Nav.GoBackAsync(param, true, false);
            }
            isNotOperation = false;

        }

        string _qrcode;
        /// <summary>
        /// A code of 17 or more characters exposes 12 characters starting at index 3 as the short
        /// code: for a 20-character code those are characters 3 to 14. Shorter codes give "". The
        /// value must not be null, which is why OnNavigatedTo replaces null with "" first.
        /// </summary>
        public string QRCode
        {
            get
            {
                return _qrcode;
            }
            set
            {
                if (value.Length >= 17)
                {
                    QRCode_S = value.Substring(3, 12);
                }
                else
                {
                    QRCode_S = "";
                }
                SetProperty(ref _qrcode, value);
            }
        }

        string _qrcode_s;
        public string QRCode_S
        {
            get
            {
                return _qrcode_s;
            }
            set
            {
                SetProperty(ref _qrcode_s, value);
            }
        }

        DelegateCommand _QRCodeRead;
        /// <summary>
        /// Opens the scanner page; the scanned text comes back through the "QRCode" parameter
        /// handled in OnNavigatedTo.
        /// </summary>
        public DelegateCommand QRCodeRead => _QRCodeRead ?? (_QRCodeRead = new DelegateCommand(async () =>
                                             {
                                                 await QRCodeExec();
                                             }));
        private async Task QRCodeExec()
        {
            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;
            NavigationParameters param = new NavigationParameters();

            //遷移処理
            await Nav.NavigateAsync("QRScanPage");

            isNotOperation = false;
        }

        DelegateCommand _QRClear;
        public DelegateCommand QRClear => _QRClear ?? (_QRClear = new DelegateCommand(QRClearExec));
        /// <summary>
        /// Clears both the shown code and the stored Catch.QRCode and enables reading again; it
        /// expects a Catch record to exist.
        /// </summary>
        private void QRClearExec()
        {
            QRCode = "";
            DiaryData.Catch.QRCode = "";
            QRReadFlg = true;
        }


        /// <summary>
        /// True while no code is set, which lets the user scan; OnNavigatedTo recomputes it from
        /// QRCode each time the page appears.
        /// </summary>
        bool _QRReadFlg = false;
        public bool QRReadFlg
        {
            get
            {
                return _QRReadFlg;
            }
            set
            {
                SetProperty(ref _QRReadFlg, value);
            }
        }


        DelegateCommand _LocationCreate;
        public DelegateCommand LocationCreate => _LocationCreate ?? (_LocationCreate = new DelegateCommand(async () =>
                                                 {
                                                     await LocationCreateExec();
                                                 }));

        /// <summary>
        /// Reads the device position and treats exactly (0, 0) as a failed fix. On success it moves
        /// the first pin, which must exist, stores the coordinates, rebuilds the pins and map
        /// region through ShowPins, shows the map and flags the position as changed and as
        /// differing from the original.
        /// </summary>
        private async Task LocationCreateExec()
        {
            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;

            var loca = await PhotoUtil.getGPS(Dialog, AcrDialog, false);

            if (loca.Latitude == 0
                && loca.Longitude == 0)
            {
                await Dialog.DisplayAlertAsync("アラート", "GPS情報が取得できませんでした。", "OK");
            }
            else
            {
                PinList.First().Position = new Position(loca.Latitude, loca.Longitude);
                DiaryData.Lat = loca.Latitude;
                DiaryData.Lng = loca.Longitude;

                ShowPins();

                if (IsInited)
                {
                    isUpdate = true;
                }

                GPSUpdateFlg = true;
                mapDispFlg = true;
                noMapLabeltDispFlg = false;
                fakingFlg = true;
                await Dialog.DisplayAlertAsync("確認","現在のGPS位置データをセットしました。","OK");

            }

            isNotOperation = false;

        }

        DelegateCommand _Save;
        public DelegateCommand Save => _Save ?? (_Save = new DelegateCommand(async () =>
                                       {
                                           await SaveExec();

                                       }));
        /// <summary>
        /// Validates, records defaults, fixes photo ownership, shapes the record by action type and
        /// persists it, then updates traps, queues and tries uploads, and navigates back. Each
        /// early return clears isNotOperation, and the returns inside the using block also close
        /// the loading dialog.
        /// </summary>
        private async Task SaveExec()
        {
            // 処理が重なる場合は、処理を中断する
            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;

            // ActionTypeEnum is converted through Enum.ToObject, so the value picked in the form
            // decides every branch below.
            ActionType actionType = (ActionType)Enum.ToObject(typeof(ActionType), _DiaryData.ActionTypeEnum);

            #region - 巡回日誌の原本編集不可メッセージ
            // A work diary whose set-trap record is gone (DiaryId Guid.Empty) can only be deleted,
            // not saved.
            if (actionType == ActionType.WorkDiary)
            {
                if (this.DiarySetTrapData.DiaryId == Guid.Empty)
                {
                    await Dialog.DisplayAlertAsync("アラート", "わな設置日誌の共有が解除されたため巡回日誌の変更は出来ません。\r\n削除のみ可能です。", "OK");
                    isNotOperation = false;
                    return;
                }
            }
            #endregion

            // When DeviceUsageCheck returns "CA", the save is abandoned and the page goes back
            // modally toward login with "DeviceUsageCheck" set to "NG".
            if (DeviceUtil.DeviceUsageCheck() == "CA")
            {
                isNotOperation = false;
                NavigationParameters param = new NavigationParameters();
                param.Add("DeviceUsageCheck", "NG");
                param.Add("GoBack", "Login");

                await Nav.GoBackAsync(param, useModalNavigation: true);
                return;

            }


            // The loading dialog stays up through validation, saving, uploads and the final
            // navigation, and is closed when the using block exits on any path.
            using (Acr.UserDialogs.IProgressDialog loading = AcrDialog.Loading("データ保存中...", null, null, true, Acr.UserDialogs.MaskType.Black))
            {
                DataUtil scopeDb = new DataUtil(Config.DatabaseFilePath);
                Guid userId = scopeDb.CurrentLoggedInInfo.UserId;
                ImageManager imgMan = new ImageManager(Config.UserFilePath(userId));
                DateTime nowTime = TimeUtil.JstNow();

                bool TrapChangeFlg = false;
                try
                {
                    // InputCheck shows its own toast listing every missing field, so this branch
                    // only releases the guard.
                    if (!InputCheck())
                    {
                        isNotOperation = false;
                        return;
                    }

                    // Defaults are written before the QR and location checks, so they are kept
                    // even when one of those checks stops the save.
                    InputDataSave();

                    // A catch whose QR code is already used by another record is rejected, and
                    // nothing has been written to the diary tables yet.
                    if (actionType == ActionType.Catch && !DiaryData.CheckQR(scopeDb.ConnectionString))
                    {
                        ToastConfig.DefaultPosition = ToastPosition.Top;
                        ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                        ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                        var message = "指定のQRコードは、既に使用されています。";

                        AcrDialog.Toast(message, TimeSpan.FromSeconds(3.0));

                        isNotOperation = false;
                        return;
                    }

                    #region - 写真の付け替え
                    // Photo rows are re-flagged before the per-type switch, so they are already
                    // updated when a later location check aborts the save.
                    PhotoUpdate(scopeDb);
                    #endregion

                    switch (actionType)
                    {
                        case ActionType.Patrol:
                            _DiaryData.Catch = null;
                            break;
                        case ActionType.Catch:
                            // Catch save: HasBaby is cleared, the tool type follows the method
                            // picker, and for a trap method TrapId becomes the oldest
                            // DefaultTrapList row with the same trap type key. For example, with
                            // two rows of key 3 the earlier created one is used; with none, TrapId
                            // stays Guid.Empty.
                            _DiaryData.Catch.HasBaby = null;
                            if (SelectedCatchTrapType.Value == Constant.GunTypeLabel.First().Value)
                            {
                                DiaryData.Catch.ToolType = ToolType.Gun;
                                DiaryData.Catch.TrapId = Guid.Empty;
                            }
                            else
                            {
                                if (SelectedCatchTrapType.Key == 2000)
                                {
                                    DiaryData.Catch.ToolType = ToolType.UnKnown;
                                    DiaryData.Catch.TrapId = Guid.Empty;
                                }
                                else
                                {
                                    DiaryData.Catch.ToolType = ToolType.Trap;
                                    List<MstTrap> NowTrapList = DefaultTrapList.Where(d => d.TrapEnum == SelectedCatchTrapType.Key).OrderBy(d => d.CreatedTime).ToList();
                                    if (NowTrapList.Any())
                                    {
                                        DiaryData.Catch.TrapId = NowTrapList.First().TrapId;
                                    }
                                    else
                                    {
                                        DiaryData.Catch.TrapId = Guid.Empty;
                                    }
                                }
                            }

                            TrapChangeFlg = false;
                            PhotoUpdateFlg = false;
                            // OrigTrapId is a Guid while Catch.TrapId is nullable; every branch
                            // above has just given TrapId a value, so this compares two concrete
                            // ids.
                            if (this.OrigTrapId != this._DiaryData.Catch.TrapId)	// わなが変更になった
                            {
                                TrapChangeFlg = true;
                            }

                            // Photos count as changed unless the count is equal and every current
                            // id was there at load. Original [a, b] against current [b, a] is no
                            // change; [a, c] or [a] is a change.
                            if (!isHistoryTrap)
                            {
                                //わな情報変更
                                SetTrapEnum();

                                if (OrigPhotoIdList.Count == DiaryData.PhotoIdList.ToList().Count)
                                {
                                    DiaryData.PhotoIdList.ToList().ForEach(item =>
                                    {
                                        if (OrigPhotoIdList.IndexOf(item) < 0)
                                        {
                                            PhotoUpdateFlg = true;
                                        }
                                    });
                                }
                                else
                                {
                                    PhotoUpdateFlg = true;
                                }
                            }


                            // Any change to the trap, position or photos stamps the trap timestamp
                            // with this save's time.
                            if (TrapChangeFlg || GPSUpdateFlg || PhotoUpdateFlg)
                            {
                                _DiaryData.Catch.TrapTimestamp = nowTime;       // わなの更新日付を更新
                            }
                            break;
                        case ActionType.Discover:
                            _DiaryData.Catch = null;
                            break;
                        case ActionType.SetTrap:
                            // A set-trap entry needs a position; exactly (0, 0) is treated as
                            // missing and stops the save with a toast.
                            if (DiaryData.Lat == 0 && DiaryData.Lng == 0)
                            {
                                ToastConfig.DefaultPosition = ToastPosition.Top;
                                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                                var message = "位置情報が、設定されていません。";

                                AcrDialog.Toast(message, TimeSpan.FromSeconds(3.0));

                                isNotOperation = false;
                                return;
                            }
                            // A SetTrap entry keeps no Catch or Trap child; its details are copied
                            // into DiarySetTrapData, which is saved as its own row below.
                            _DiaryData.Catch = null;
                            _DiaryData.Trap = null;

                            DiarySetTrapData.EntryDate = DiaryData.EntryDate;
                            DiarySetTrapData.PhotoIdList = DiaryData.PhotoIdList;
                            DiarySetTrapData.Lat = DiaryData.Lat;
                            DiarySetTrapData.Lng = DiaryData.Lng;
                            DiarySetTrapData.LatOriginal = DiaryData.LatOriginal;
                            DiarySetTrapData.LngOriginal = DiaryData.LngOriginal;
                            DiarySetTrapData.TrapType = (TrapType)SelectedSetTrapType.Key;
                            DiarySetTrapData.WeatherType = DiaryData.WeatherTypeEnum;
                            DiarySetTrapData.Memo = DiaryData.Memo;
                            DiarySetTrapData.EntryDate = DiaryData.EntryDate;
                            // The owner name is the trimmed nickname, or "？？？" when the trimmed
                            // nickname is empty; the nickname itself must not be null because Trim
                            // is called on it.
                            DiarySetTrapData.OwnerName = string.IsNullOrEmpty(scopeDb.CurrentLoggedInInfo.Nickname.Trim()) ? "？？？" : scopeDb.CurrentLoggedInInfo.Nickname.Trim();

                            // User default key 0 remembers the last chosen set-trap type key; the
                            // default entry is read, changed and written back as a whole.
                            UserDefault tempUserDefault = scopeDb.CurrentUserDefault;
                            if (tempUserDefault.Default.ContainsKey(0))
                            {
                                tempUserDefault.Default[0] = SelectedSetTrapType.Key;
                            }
                            else
                            {
                                tempUserDefault.Default.Add(0, SelectedSetTrapType.Key);
                            }
                            scopeDb.CurrentUserDefault = tempUserDefault;
                            break;

                        case ActionType.WorkDiary:
                            if (DiaryData.Lat == 0 && DiaryData.Lng == 0)
                            {
                                ToastConfig.DefaultPosition = ToastPosition.Top;
                                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                                var message = "位置情報が、設定されていません。";

                                AcrDialog.Toast(message, TimeSpan.FromSeconds(3.0));

                                isNotOperation = false;
                                return;
                            }
                            _DiaryData.Catch = null;
                            _DiaryData.Trap = null;

                            // The stored entry date's yyyy/MM/dd text and EntryTime's "hh:mm:ss"
                            // text are joined and parsed with DateTime.Parse in the current
                            // culture, so an EntryTime of 07:30 gives that day at 07:30:00.
                            WorkDiaryData.EntryDate = DateTime.Parse(_DiaryData.EntryDate.ToString("yyyy/MM/dd") + " " + EntryTime.ToString());
                            WorkDiaryData.PhotoIdList = DiaryData.PhotoIdList;
                            WorkDiaryData.Lat = DiaryData.Lat;
                            WorkDiaryData.Lng = DiaryData.Lng;
                            WorkDiaryData.LatOriginal = DiaryData.LatOriginal;
                            WorkDiaryData.LngOriginal = DiaryData.LngOriginal;
                            WorkDiaryData.TrapStatus = (TrapStatusType)SelectedTrapStatusType.Key;
                            WorkDiaryData.AnimalType = (AnimalType)SelectedDiaryAnimalType.Key;
                            // Here the description and memo flow from WorkDiaryData onto
                            // DiaryData, because the work-diary form edits WorkDiaryData.
                            DiaryData.AnimalTypeDescription = WorkDiaryData.AnimalTypeDescription;
                            WorkDiaryData.CreaterName = string.IsNullOrEmpty(scopeDb.CurrentLoggedInInfo.Nickname.Trim()) ? "？？？" : scopeDb.CurrentLoggedInInfo.Nickname.Trim();

                            WorkDiaryData.WeatherType = DiaryData.WeatherTypeEnum;
                            DiaryData.Memo = WorkDiaryData.Memo;
                            break;

                        case ActionType.DownTrap:
                            if (DiaryData.Lat == 0 && DiaryData.Lng == 0)
                            {
                                ToastConfig.DefaultPosition = ToastPosition.Top;
                                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                                var message = "位置情報が、設定されていません。";

                                AcrDialog.Toast(message, TimeSpan.FromSeconds(3.0));

                                isNotOperation = false;
                                return;
                            }
                            _DiaryData.Catch = null;
                            // A new trap gets its Guid only now, so SetTrapEnum and UpdateTrapTBL
                            // below work with a real id rather than the placeholder's Guid.Empty.
                            if (IsNewtrap)
                            {
                                _SelectedTrapData.TrapId = Guid.NewGuid();
                            }
                            SetTrapEnum();
                            break;
                    }

                    // The diary row is written first; the set-trap or work-diary row follows, both
                    // with the same timestamp.
                    DiaryData.AddOrUpdate(nowTime, scopeDb.ConnectionString);

                    if (actionType == ActionType.SetTrap)
                    {
                        DiarySetTrapData.AddOrUpdate(nowTime, scopeDb.ConnectionString);
                    }
                    if (actionType == ActionType.WorkDiary)
                    {
                        WorkDiaryData.Update(nowTime, scopeDb.ConnectionString);
                    }

                    // After a SetTrap or WorkDiary save, user default key 1 is set to true.
                    if (actionType == ActionType.WorkDiary || actionType == ActionType.SetTrap)
                    {
                        UserDefault tempUserDefault = scopeDb.CurrentUserDefault;
                        if (tempUserDefault.Default.ContainsKey(1))
                        {
                            tempUserDefault.Default[1] = true;
                        }
                        else
                        {
                            tempUserDefault.Default.Add(1, true);
                        }
                        scopeDb.CurrentUserDefault = tempUserDefault;
                    }


                    if (ShowCatchForm)
                    {
                        // Only a real trap is relinked to this diary; a new trap keeps pointing at
                        // the diary it came from, as the Japanese comment notes.
                        Guid _TrapId = _DiaryData.Catch.TrapId.HasValue ? _DiaryData.Catch.TrapId.Value : Guid.Empty;
                        if (_TrapId != Guid.Empty)	// 新規わなは、辿る元のDiary情報があるのでDiaryId変更をしない
                        {
                            new TrapModel(userId, _TrapId).UpdateDiaryTrap(_DiaryData.DiaryId, scopeDb.ConnectionString);
                        }
                    }


                    if (ShowTrapForm)
                    {
                        // The trap table is touched for every DownTrap save and otherwise only
                        // when the trap, position or photos changed; when the trap itself changed,
                        // the old trap's history is rolled back through OrigTrapId.
                        if ((actionType == ActionType.DownTrap) || TrapChangeFlg || GPSUpdateFlg || PhotoUpdateFlg)
                        {
                            UpdateTrapTBL(nowTime, scopeDb);
                        }

                        if (TrapChangeFlg)
                        {
                            TrapModelExtensions.HistoryRollBack(userId, OrigTrapId, scopeDb.ConnectionString);
                        }
                    }

                    #region - 送信が必要なフラグ判定
                    var roleInfo = scopeDb.CurrentUserRoleInInfo;

                    // The DiaryUpdateList entry is added only if missing here, while the line
                    // after these blocks adds the id again unconditionally.
                    if (this.DiaryData.ActionTypeEnum == ActionType.WorkDiary)
                    {
                        if (!roleInfo.DiaryUpdateList.Contains(this.DiaryData.DiaryId))
                        {
                            roleInfo.DiaryUpdateList.Add(this.DiaryData.DiaryId);
                        }

                        if (roleInfo.UserRole >= 4)
                        {
                            // The linked set-trap record is fetched again from the database so
                            // that IsLink reflects its current state.
                            DiarySetTrapModel LinkSetTrapModel = new DiarySetTrapModel();
                            LinkSetTrapModel = this.DiarySetTrapData.GetByDiaryID(WorkDiaryData.WorkDiaryId, scopeDb.ConnectionString, imgMan.PhotoDirPath, true);
                            if (LinkSetTrapModel.IsLink == true)
                            {
                                if (!roleInfo.WorkDiaryUnsentList.Contains(this.DiaryData.DiaryId))
                                {
                                    roleInfo.WorkDiaryUnsentList.Add(this.DiaryData.DiaryId);
                                }
                                try
                                {
                                    if (!DeviceUtil.IsConnectingNetwork)
                                    {
                                        throw new Exception();
                                    }

                                    if (DeviceUtil.CheckConnectingNetwork())
                                    {
                                        // Every queued work diary is uploaded as one list, but
                                        // only this diary's id is removed from the unsent list on
                                        // success.
                                        var UnSendList = roleInfo.WorkDiaryUnsentList;
                                        var UploadlList = new TrapWorkDiaryModel().GetByDiaryIDList(UnSendList, scopeDb.ConnectionString, imgMan.PhotoDirPath);
                                        var uploadResult = await new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey).LinkWorkDiaryUploadList(UploadlList);
                                        if (uploadResult != "true")
                                        {
                                            throw new Exception();
                                        }

                                        roleInfo.WorkDiaryUnsentList.Remove(this.DiaryData.DiaryId);
                                    }
                                    else
                                    {
                                        throw new Exception();
                                    }
                                }
                                catch
                                {
                                    await Dialog.DisplayAlertAsync("アラート", "共有中の巡回日誌が送信出来ませんでした。\r\nネット環境の良い所でハンターゴーを起動すれば送信されます。", "OK");
                                }
                            }
                        }
                    }
                    if (this.DiaryData.ActionTypeEnum == ActionType.SetTrap)
                    {
                        if (!roleInfo.DiaryUpdateList.Contains(this.DiaryData.DiaryId))
                        {
                            roleInfo.DiaryUpdateList.Add(this.DiaryData.DiaryId);
                        }
                        if (roleInfo.UserRole >= 4)
                        {
                            if (!roleInfo.SetTrapUnsentList.Contains(this.DiaryData.DiaryId))
                            {
                                roleInfo.SetTrapUnsentList.Add(this.DiaryData.DiaryId);
                            }
                            try
                            {
                                if (!DeviceUtil.IsConnectingNetwork)
                                {
                                    throw new Exception();
                                }

                                if (DeviceUtil.CheckConnectingNetwork())
                                {
                                    var Sendlist = DiarySetTrapData.GetByDiaryID(this.DiarySetTrapData.DiaryId, scopeDb.ConnectionString, imgMan.PhotoDirPath, false);
                                    var uploadResult = await new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey).LinkSetTrapUpload(Sendlist);
                                    // The reply is lowercased first, so "True" and "TRUE" also
                                    // count as success.
                                    if (uploadResult.ToLower() != "true")
                                    {
                                        throw new Exception();
                                    }

                                    roleInfo.SetTrapUnsentList.Remove(DiarySetTrapData.DiaryId);
                                }
                                else
                                {
                                    throw new Exception();
                                }
                            }
                            catch
                            {
                                await Dialog.DisplayAlertAsync("アラート", "わな設置情報が送信出来ませんでした。\r\nネット環境の良い所でハンターゴーを起動すれば送信されます。", "OK");
                            }
                        }
                    }

                    roleInfo.DiaryUpdateList.Add(DiaryData.DiaryId);
                    scopeDb.CurrentUserRoleInInfo = roleInfo;

                    #endregion

                    NavigationParameters param = new NavigationParameters();

                    #region - GoBackパラメータは、呼び先により変更ある為
                    // Returning to the request edit page requires at least one photo, with the
                    // first id not Guid.Empty. Otherwise a toast asks for a photo and the page
                    // stays open, although the diary was already saved above.
                    if (FromView.Split("/").Last() == "MyRequestPreview")
                    {
                        if (DiaryData.PhotoIdList != null && DiaryData.PhotoIdList.Any() && DiaryData.PhotoIdList.First() != Guid.Empty)
                        {
                            if (MyRequestData != null)
                            {
                                param.Add("MyRegistListModel", MyRequestData);
                            }

                            param.Add("DiaryModel", DiaryData);
                            param.Add("TeamParam", this.TeamData);
                            param.Add("RequestId", this.RequestId);
                            param.Add("GoBack", "MyRequestEdit");

                            await Nav.GoBackAsync(param, true, false);

                        }
                        else
                        {
                            ToastConfig.DefaultPosition = ToastPosition.Top;
                            ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                            ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                            var message = "再申請するには、写真を登録してください。";

                            AcrDialog.Toast(message, TimeSpan.FromSeconds(3.0));
                        }
                    }
                    else
                    {
                        param.Add("DiaryModel", DiaryData);
                        param.Add("IsApplied", IsApplied);

                        await Nav.GoBackAsync(param, true, false);

                    }
                    #endregion

                    roleInfo = null;
                }
                catch (Exception ex)
                {
                    // Any exception raised while saving is shown as an alert with its message; the
                    // guard is still cleared afterwards.
                    await Dialog.DisplayAlertAsync("アラート", ex.Message, "OK");
                }
                finally
                {
                    scopeDb = null;
                }

            }


            isNotOperation = false;

        }

        /// <summary>
        /// Shows the tapped photo in a zoomable dialog. The Guid.Empty entry is ignored, and that
        /// check comes before the guard so it never leaves the guard set.
        /// </summary>
        public async Task ImagePreview()
        {
            if (SelectedImage.PhotoId == Guid.Empty)
            {
                return;
            }

            if (isNotOperation)
            {
                return;
            }
            isNotOperation = true;

            var param = new PhotoPinchDialog.DialogArgs
            {
                ImageFilePath = this.SelectedImage,
                Dialog = Dialog
            };
            await AiDialog.ShowAsync<PhotoPinchDialog>(param);
            isNotOperation = false;

        }

        DelegateCommand<object> _GoMapDetailCommand;
        public DelegateCommand<object> GoMapDetailCommand => _GoMapDetailCommand ?? (_GoMapDetailCommand = new DelegateCommand<object>(async (o) =>
                                                     {
                                                         await GoMapDetailExec();
                                                     }));

        /// <summary>
        /// Opens the map preview at the diary's position, but only after loading has finished. Both
        /// dialog results just release the guard.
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

                var param = new MapPreviewDialog.DialogArgs
                {
                    Lat = this._DiaryData.Lat,
                    Lng = this._DiaryData.Lng,
                    Dialog = this.Dialog
                };
                var rst = await AiDialog.ShowAsync<MapPreviewDialog>(param);
                if (!rst)
                {
                    isNotOperation = false;
                }
                else
                {
                    isNotOperation = false;
                }
            }
        }


        public async Task EnqueteSend()
        {
            var text = EnqText;

        }

        DelegateCommand _GoMapSelectCommand;
        /// <summary>
        /// Flips between street and hybrid maps; the icon flag and the map type change together, so
        /// they never disagree.
        /// </summary>
        public DelegateCommand GoMapSelectCommand => _GoMapSelectCommand ?? (_GoMapSelectCommand = new DelegateCommand(() =>
                                                     {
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


        /// <summary>
        /// Left empty; setup happens in OnNavigatedTo so that returns from the picker and scanner
        /// use the same entry point.
        /// </summary>
        public void Initialize(INavigationParameters parameters) { }
        /// <summary>
        /// A new navigation loads everything. A back navigation applies the photo picker's result
        /// or a scanned QR code. Both then recompute the QR, map and position flags and reset the
        /// trap edit state, and only at the end turn on IsInited, which makes setters write into
        /// DiaryData.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            DataUtil scopeDb = new DataUtil(Config.DatabaseFilePath);
            Guid userId = scopeDb.CurrentLoggedInInfo.UserId;

            var navType = parameters.GetNavigationMode();

            ImageManager imgMan = new ImageManager(Config.UserFilePath(userId));

            // QRCode must never be null because its setter reads Length.
            this.QRCode = this.QRCode ?? "";
            QRReadFlg = true;

            mapDispFlg = false;
            noMapLabeltDispFlg = false;
            fakingFlg = false;

            // Clearing the guard here releases commands that navigated away while holding it, such
            // as PhotoPick.
            isNotOperation = false;

            try
            {
                #region - 画面初期表示
                if (navType == NavigationMode.New)
                {
                    PinList = new ObservableCollection<Pin>();

                    IsNewtrap = false;

                    // The "DiaryModel" parameter is required on a new navigation; a missing key or
                    // wrong type throws and is caught by the outer handler.
                    this.ParamDiaryData = (DiaryModel)parameters["DiaryModel"];

                    this.ParamSetTrap = new DiarySetTrapModel();
                    if (parameters.ContainsKey("DiarySetTrapModel"))
                    {
                        this.ParamSetTrap = (DiarySetTrapModel)parameters["DiarySetTrapModel"];
                    }
                    // Null location names and a null IsLink are normalized so later string and
                    // bool reads need no null checks.
                    if (this.ParamSetTrap.SetupLocationName == null)
                    {
                        this.ParamSetTrap.SetupLocationName = "";
                    }
                    if (!this.ParamSetTrap.IsLink.HasValue)
                    {
                        this.ParamSetTrap.IsLink = false;
                    }


                    #region - わな設置写真ギャラリー
                    // Empty gallery model used when the caller passes no "SetTrapGalleryData";
                    // only MyUserId carries real data.
                    SetTrapGalleryData = new SetTrapGalleryModel
                    {
                        UserId = Guid.Empty,
                        DiaryId = Guid.Empty,
                        SetupLocationName = "",
                        OwnerName = "",
                        TrapType = TrapType.UnKnown,
                        MyUserId = userId,
                    };

                    if (parameters.ContainsKey("SetTrapGalleryData"))
                    {
                        SetTrapGalleryData = (SetTrapGalleryModel)parameters["SetTrapGalleryData"];
                    }
                    #endregion

                    #region - 巡回日誌写真ギャラリー
                    ParamWorkDiary = new TrapWorkDiaryGalleryModel();

                    if (parameters.ContainsKey("TrapWorkDiaryModel"))
                    {
                        this.ParamWorkDiary = (TrapWorkDiaryGalleryModel)parameters["TrapWorkDiaryModel"];

                    }
                    #endregion

                    TrapModel AliveTrap = new TrapModel(userId, Guid.Empty);
                    // AddDefault's result is the pool the Catch save chooses a trap from, by trap
                    // type and creation time.
                    DefaultTrapList = AliveTrap.AddDefault(scopeDb.ConnectionString);

                    if (parameters.ContainsKey("FromView"))
                    {
                        this.FromView = (string)parameters["FromView"];
                    }
                    this.FromView = this.FromView ?? "";

                    if (parameters.ContainsKey("TeamParam"))
                    {
                        this.TeamData = (TeamModel)parameters["TeamParam"];
                    }
                    if (parameters.ContainsKey("MyRegistListModel"))
                    {
                        this.MyRequestData = (MyRequestListViewModel.BonusExtendModel)parameters["MyRegistListModel"];
                    }
                    if (parameters.ContainsKey("RequestId"))
                    {
                        this.RequestId = (Guid)parameters["RequestId"];
                    }
                    if (parameters.ContainsKey("RequestStatus"))
                    {
                        this.RequestStatus = (int)parameters["RequestStatus"];
                    }
                    else
                    {
                        this.RequestStatus = 0;
                    }

                    List<TrapModel> TrapList = new List<TrapModel>();
                    // OnNavigatedTo is not async, so the trap query runs on a pool thread and is
                    // waited for here. Any error is swallowed and leaves an empty list.
                    Task.Run(async () =>
                    {
                        try
                        {
                            TrapList = await GetTrapList(userId, scopeDb);
                        }
                        catch { }
                    }).Wait();

                    // The placeholder is put at index 0 so it appears in every filtered
                    // TrapNameList and can always be chosen as a new trap.
                    TrapList.Insert(0, new TrapModel(userId, Guid.Empty, "（新規わな）"));
                    OrigTrapList = TrapList;

                    Task.Run(async () =>
                    {
                        try
                        {
                            // Assigned while IsInited is still false on a first load, so this does
                            // not count as a user edit. OrigTrapId is taken here, before
                            // SetCatchData can clear Catch.TrapId through the method picker.
                            DiaryData = await new DiaryModel().GetId(userId, ParamDiaryData.DiaryId, scopeDb.ConnectionString, imgMan.PhotoDirPath);
                            if (DiaryData.Catch != null)
                            {
                                OrigTrapId = DiaryData.Catch.TrapId.GetValueOrDefault();
                            }
                        }
                        catch { }
                    }).Wait();

                    // Photos are searched by id and then put back into the diary's order. Example:
                    // ids [c, a] with search rows [a, b, c] give [c, a].
                    PhotoDataList = PhotoDataListSort(new PhotoModel().SearchPhotoIdList(userId, DiaryData.PhotoIdList.ToList(), scopeDb.ConnectionString).ToList(), DiaryData.PhotoIdList.ToList());
                    OrigPhotoDataList = new List<PhotoModel>(PhotoDataList);
                    ImagePathList = GetImagePathList(userId, PhotoDataList);

                    // A separate id list so that replacing DiaryData.PhotoIdList later leaves this
                    // snapshot unchanged.
                    OrigPhotoIdList = new List<Guid>();
                    DiaryData.PhotoIdList.ToList().ForEach(item =>
                    {
                        OrigPhotoIdList.Add(item);
                    });

                    // The action type picker is shown only for Discover and Patrol entries.
                    if ((ActionType.Discover == _DiaryData.ActionTypeEnum) || (ActionType.Patrol == _DiaryData.ActionTypeEnum))
                    {
                        IsVisibleActionType = true;
                    }
                    else
                    {
                        IsVisibleActionType = false;
                    }

                    // The picker is preselected for every type except WorkDiary. Because its
                    // previous label is empty, the setter stores the value without rebuilding the
                    // form; SetActionType below does that work.
                    if (DiaryData.ActionTypeEnum != ActionType.WorkDiary)
                    {
                        SelectedActionType = Constant.ActionTypeLabel.Where(d => d.Key == (int)_DiaryData.ActionTypeEnum).First();
                    }

                    // Waited on like the trap query, so the forms and pickers are filled before
                    // the weather and catch fields below; its own catch already swallows most
                    // errors.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await SetActionType((int)_DiaryData.ActionTypeEnum);
                        }
                        catch { }
                    }).Wait();

                    // No weather, or a value missing from WeatherTypeList, maps to the key-0 empty
                    // entry, which the setter treats as no weather once loading is done.
                    if (!DiaryData.WeatherTypeEnum.HasValue)
                    {
                        SelectedWeatherType = new KeyValuePair<int, string>(0, "");
                    }
                    else
                    {
                        var list = WeatherTypeList.Where(d => d.Key == (int)DiaryData.WeatherTypeEnum);
                        if (list.Any())
                        {
                            SelectedWeatherType = list.First();
                        }
                        else
                        {
                            SelectedWeatherType = new KeyValuePair<int, string>(0, "");
                        }
                    }

                    if (DiaryData.Catch != null)
                    {
                        QRCode = DiaryData.Catch.QRCode ?? "";

                        // A disposal key known to Constant.CatchDisposalLabel is shown with its
                        // label; a missing or unknown key falls back to the first entry of
                        // CatchDisposalList.
                        if (DiaryData.Catch.CatchDisposalEnum.HasValue)
                        {
                            if (Constant.CatchDisposalLabel.ContainsKey(DiaryData.Catch.CatchDisposalEnum.Value))
                            {
                                SelectedCatchDisposal = new KeyValuePair<int, string>(DiaryData.Catch.CatchDisposalEnum.Value, Constant.CatchDisposalLabel[DiaryData.Catch.CatchDisposalEnum.Value]);
                            }
                            else
                            {
                                SelectedCatchDisposal = CatchDisposalList.First();
                            }
                        }
                        else
                        {
                            SelectedCatchDisposal = CatchDisposalList.First();
                        }

                        IndividualNumber = DiaryData.Catch.IndividualNumber ?? "";
                    }

                }
                #endregion

                #region - 画像選択から戻ってきた時(カメラ構造で統一体)
                else if (navType == NavigationMode.Back)
                {
                    // The picker's selection replaces the diary's photo ids in memory only; photo
                    // ownership changes are written at save by PhotoUpdate.
                    if (parameters.ContainsKey(PhotoPickViewModel.PhotoPickGoBackParam))
                    {
                        var nextParam = ((PhotoPickViewModel.Param)parameters[PhotoPickViewModel.PhotoPickGoBackParam]);

                        List<Guid> selectedList = nextParam.SelectedPhotoIdList.ToList();

                        DiaryData.PhotoIdList = selectedList;

                        PhotoDataList = PhotoDataListSort(new PhotoModel().SearchPhotoIdList(userId, selectedList, scopeDb.ConnectionString).ToList(), selectedList.ToList());
                        ImagePathList = GetImagePathList(userId, PhotoDataList);
                    }
                    else if (parameters.ContainsKey("QRCode"))
                    {
                        // A scanned code is written straight into Catch, so a Catch record must
                        // exist, and a null code is stored as "".
                        DiaryData.Catch.QRCode = (string)parameters["QRCode"] ?? "";
                        QRCode = DiaryData.Catch.QRCode;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Load errors are captured without being shown, and the flag updates below still
                // run on whatever data was loaded.
                var aa = ex.Message;
            }

            if (this.QRCode == "")
            {
                this.QRReadFlg = true;
            }
            else
            {
                this.QRReadFlg = false;
            }

            // The map is hidden only when both coordinates are exactly 0; Lat 0 with Lng 135 still
            // shows the map.
            if (DiaryData.Lat != 0
                || DiaryData.Lng != 0)
            {
                mapDispFlg = true;
                noMapLabeltDispFlg = false;
            }
            else
            {
                mapDispFlg = false;
                noMapLabeltDispFlg = true;
            }

            // With both originals null the position counts as unchanged. Otherwise a null original
            // reads as 0 through GetValueOrDefault, so LatOriginal null, LngOriginal 135, Lat 35
            // and Lng 135 sets the flag because 35 differs from 0.
            if (this.DiaryData.LatOriginal == null && this.DiaryData.LngOriginal == null)
            {
                this.fakingFlg = false;
            }
            else
            {

                if ((this.DiaryData.Lat != this.DiaryData.LatOriginal.GetValueOrDefault()) || (this.DiaryData.Lng != this.DiaryData.LngOriginal.GetValueOrDefault()))
                {
                    this.fakingFlg = true;
                }
                else
                {
                    this.fakingFlg = false;
                }
            }

            base.OnNavigatedTo(parameters);


            // These resets also run on back navigation, so returning from the photo picker or
            // scanner drops any trap edit mode started before leaving.
            isInitDisp = true;
            isTrapEdit = false;
            isHistoryTrap = false;
            IsNewtrap = false;


            // From here on, setters write into DiaryData and mark isUpdate.
            IsInited = true;
            isNotOperation = false;

            isUpdate = false;

            showChild = true;

        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }



        /// <summary>
        /// Writes the chosen trap after a save. The gun type skips this. A new trap gets the
        /// diary's photos, name and serial number and is added with a history key holding the
        /// position and time. An existing trap is updated with the new position, using one Update
        /// flag for Catch and another for DownTrap. A trap picked from history is written through
        /// HistoryUpdate instead.
        /// </summary>
        private void UpdateTrapTBL(DateTime nowTime, DataUtil dataUtil)
        {
            string selectedTrapString = _SelectedTrapType.Value;

            if (selectedTrapString == Constant.GunTypeLabel.First().Value)
            {
                return;
            }

            if (IsNewtrap)		// 新規わなの場合は、わな考査の更新
            {
                _SelectedTrapData.PhotoIdList = DiaryData.PhotoIdList.ToList();
                _SelectedTrapData.TrapName = NewTrapName;
                _SelectedTrapData.SerialNo = SerialNo;
                _SelectedTrapData.IsVisibled = true;

                // The history key is produced by an explicit conversion of the trap and gets the
                // diary's position before Add; only this new-trap branch sets its Timestamp.
                var key = (TrapHistoryModel)_SelectedTrapData;
                key.Lat = _DiaryData.Lat;
                key.Lng = _DiaryData.Lng;
                key.Timestamp = nowTime;
                _SelectedTrapData.Add(key, nowTime, dataUtil.ConnectionString, true);
                _SelectedTrapData.UpdateDiaryTrap(_DiaryData.DiaryId, dataUtil.ConnectionString);
            }
            else
            {
                if (!isHistoryTrap)     // true:わな履歴からわなを選択
                {
                    var key = (TrapHistoryModel)_SelectedTrapData;
                    key.Lat = _DiaryData.Lat;
                    key.Lng = _DiaryData.Lng;
                    // The action comes from SelectedActionType's key, which OnNavigatedTo sets for
                    // every type except WorkDiary, so Catch and DownTrap entries reach these
                    // branches.
                    if ((ActionType)Enum.ToObject(typeof(ActionType), _SelectedActionType.Key) == ActionType.Catch)  // わなの捕獲元を更新する
                    {
                        _SelectedTrapData.Update(key, nowTime, dataUtil.ConnectionString, false);
                    }
                    if ((ActionType)Enum.ToObject(typeof(ActionType), _SelectedActionType.Key) == ActionType.DownTrap)  // わなの設置元を更新する
                    {
                        _SelectedTrapData.Update(key, nowTime, dataUtil.ConnectionString, true);
                    }
                    _SelectedTrapData.UpdateDiaryTrap(_DiaryData.DiaryId, dataUtil.ConnectionString);
                }
                else
                {
                    var key = (TrapHistoryModel)_SelectedTrapData;
                    key.Lat = _DiaryData.Lat;
                    key.Lng = _DiaryData.Lng;
                    _SelectedTrapData.HistoryUpdate(nowTime, key, dataUtil.ConnectionString);
                }
            }
        }

        /// <summary>
        /// Copies the chosen trap type key onto the selected trap; a null trap is skipped and a
        /// failed conversion is ignored.
        /// </summary>
        private void SetTrapEnum()
        {
            try
            {
                if (SelectedTrapData != null)
                {
                    SelectedTrapData.TrapEnum = (TrapType)Enum.ToObject(typeof(TrapType), _SelectedTrapType.Key);
                }
            }
            catch { }
        }

        /// <summary>
        /// Prepares the form for the loaded action type: sets the title, clears every form flag,
        /// turns on the one for this type and seeds its pickers from the stored record. Trash
        /// visibility then comes from FromView. Any exception leaves the trash button visible.
        /// </summary>
        private async Task SetActionType(int ActionKey)
        {
            DataUtil scopeDb = new DataUtil(Config.DatabaseFilePath);
            Guid userId = scopeDb.CurrentLoggedInInfo.UserId;
            ImageManager imgMan = new ImageManager(Config.UserFilePath(userId));

            // Every action type starts from 00:00; only the WorkDiary branch replaces it with the
            // stored time.
            EntryTime = TimeSpan.Parse("00:00");

            try
            {
                // Key 6 takes the linked title path: the title shows as shared when the set-trap
                // record is gone (DiaryId Guid.Empty) or linked, and plain otherwise. If no record
                // is found the title is left unchanged.
                if (ActionKey != 6)
                {
                    Title = Constant.ActionTypeLabel[ActionKey] + "日誌";
                }
                else
                {
                    var wModel = new DiarySetTrapModel().GetByDiaryID(DiaryData.DiaryId, scopeDb.ConnectionString, imgMan.PhotoDirPath, true);
                    if (wModel != null)
                    {
                        if (wModel.DiaryId == Guid.Empty)		// わな設置日誌が共有を解除された
                        {
                            Title = "巡回日誌(共有済)";
                        }
                        else
                        {
                            if (wModel.IsLink.GetValueOrDefault())
                            {
                                Title = "巡回日誌(共有済)";
                            }
                            else
                            {
                                Title = "巡回日誌";
                            }
                        }
                    }
                }

                isWorkDiary = false;

                ShowEntryDate = true;
                ShowPatrolForm = ShowCatchForm = ShowDiscoverForm = ShowSetTrapForm = ShowWorkDiaryForm = ShowTrapForm = false;
                IsNewtrap = false;
                IsTrapNameInput = false;

                ActionType nowActionType = (ActionType)Enum.ToObject(typeof(ActionType), ActionKey);

                switch (nowActionType)
                {
                    case ActionType.Patrol:
                        ShowPatrolForm = true;
                        break;
                    case ActionType.Catch:

                        TrapLabel = "捕獲方法";  //Trap項目

                        // A catch entry with no Catch record gets a new one. The empty intent pick
                        // then becomes intent 1 through the SelectedCatchIntent setter.
                        if (_DiaryData.Catch == null)
                        {
                            DiaryData.Catch = new DiaryCatchModel(userId, _DiaryData.DiaryId);
                            SelectedCatchIntent = new KeyValuePair<int, string>(0, "");
                        }
                        else
                        {
                            var tempCatchInte = CatchIntentList.Where(d => d.Key == (int)_DiaryData.Catch.CatchIntent);
                            if (tempCatchInte.Any())
                            {
                                SelectedCatchIntent = tempCatchInte.First();
                            }
                        }
                        // SetCatchData is not awaited, so it runs up to its trap lookup and the
                        // weight and height below may be set before the method picker is resolved.
                        SetCatchData(_DiaryData);

                        ShowCatchForm = true;

                        // The stored numbers are turned into text and pass back through the
                        // setters, which parse them again and write the same values into Catch.
                        AnimalWeight = !_DiaryData.Catch.Weight.HasValue ? "" : _DiaryData.Catch.Weight.ToString();
                        AnimalHeight = !_DiaryData.Catch.Height.HasValue ? "" : _DiaryData.Catch.Height.ToString();
                        break;
                    case ActionType.Discover:
                        ShowDiscoverForm = true;

                        // Discover entries show their stored animal; a missing value or a key not
                        // in AnimalTypeList falls back to the key-2000 entry.
                        if (!DiaryData.AnimalTypeEnum.HasValue)
                        {
                            SelectedDiaryAnimalType = AnimalTypeList.FirstOrDefault(d => d.Key == 2000);
                        }
                        else if (AnimalTypeList.Where(d => d.Key == (int)DiaryData.AnimalTypeEnum.Value).ToList().Count == 0)
                        {
                            SelectedDiaryAnimalType = AnimalTypeList.FirstOrDefault(d => d.Key == 2000);
                        }
                        else
                        {
                            SelectedDiaryAnimalType = AnimalTypeList.Where(d => d.Key == (int)DiaryData.AnimalTypeEnum.Value).First();
                        }
                        break;
                    case ActionType.SetTrap:
                        ShowSetTrapForm = true;

                        // Loads this diary's set-trap record; a missing trap type uses key 2000.
                        // First throws if that key is not in SetTrapTypeList, and the exception is
                        // caught below.
                        DiarySetTrapData = new DiarySetTrapModel().GetByDiaryID(DiaryData.DiaryId, scopeDb.ConnectionString, imgMan.PhotoDirPath, false);
                        isWorkDiary = new TrapWorkDiaryModel().CheckByWorkDiaryID(DiaryData.DiaryId, scopeDb.ConnectionString);

                        int TrapTypeNo = 2000;
                        if (DiarySetTrapData.TrapType.HasValue)
                        {
                            TrapTypeNo = (int)DiarySetTrapData.TrapType.Value;
                        }
                        SelectedSetTrapType = SetTrapTypeList.Where(d => d.Key == TrapTypeNo).First();

                        break;
                    case ActionType.WorkDiary:
                        ShowWorkDiaryForm = true;

                        // The work diary's WorkDiaryId leads to its set-trap record. Location
                        // name, owner and trap type are copied from it only when that record still
                        // exists.
                        WorkDiaryData = new TrapWorkDiaryModel().GetByDiaryID(DiaryData.DiaryId, scopeDb.ConnectionString, imgMan.PhotoDirPath);
                        DiarySetTrapData = new DiarySetTrapModel().GetByDiaryID(WorkDiaryData.WorkDiaryId, scopeDb.ConnectionString, imgMan.PhotoDirPath, true);

                        if (DiarySetTrapData != null)
                        {
                            if (DiarySetTrapData.DiaryId != Guid.Empty)
                            {
                                WorkDiaryData.SetupLocationName = DiarySetTrapData.SetupLocationName;
                                WorkDiaryData.TrapOwnerName = DiarySetTrapData.OwnerName;
                                WorkDiaryData.TrapType = DiarySetTrapData.TrapType;
                            }
                        }

                        EntryTime = TimeSpan.Parse(WorkDiaryData.EntryDate.ToString("HH:mm"));

                        // The trap status comes from the caller's gallery model, not from
                        // WorkDiaryData; without a status, or with an unknown one, the key-2000
                        // entry is used.
                        var status = TrapStatusTypeList.FirstOrDefault(d => d.Key == 2000);
                        if (!ParamWorkDiary.TrapStatus.HasValue)
                        {
                            SelectedTrapStatusType = status;
                        }
                        else
                        {
                            var nowTstus = TrapStatusTypeList.Where(d => d.Key == (int)ParamWorkDiary.TrapStatus.Value);

                            if (nowTstus.Any())
                            {
                                SelectedTrapStatusType = nowTstus.First();
                            }
                            else
                            {
                                SelectedTrapStatusType = status;
                            }
                        }


                        if (!DiaryData.AnimalTypeEnum.HasValue)
                        {
                            SelectedDiaryAnimalType = AnimalTypeList.FirstOrDefault(d => d.Key == 2000);
                        }
                        else if (AnimalTypeList.Where(d => d.Key == (int)DiaryData.AnimalTypeEnum.Value).ToList().Count == 0)
                        {
                            SelectedDiaryAnimalType = AnimalTypeList.FirstOrDefault(d => d.Key == 2000);
                        }
                        else
                        {
                            SelectedDiaryAnimalType = AnimalTypeList.Where(d => d.Key == (int)DiaryData.AnimalTypeEnum.Value).First();
                        }
                        break;
                    case ActionType.DownTrap:
                        TrapLabel = "設置わな";
                        ShowTrapForm = true;
                        await SetTrapData(_DiaryData);
                        break;
                }

                // The trash button is hidden for callers whose last path segment is
                // MyRequestPreview, MyRequestEdit or TrapPreview, and shown otherwise.
                if (FromView.Split("/").Last() == "MyRequestPreview")
                {
                    isVisibleTrash = false;
                }
                else if (FromView.Split("/").Last() == "MyRequestEdit")
                {
                    isVisibleTrash = false;

                }
                else if (FromView.Split("/").Last() == "TrapPreview")
                {
                    isVisibleTrash = false;
                }
                else
                {
                    isVisibleTrash = true;
                }
            }
            catch (Exception eq)
            {
                var exq = eq.Message;
                isVisibleTrash = true;


            }
        }

        /// <summary>
        /// Rebuilds the form after the user switches action type. Unlike SetActionType it also
        /// writes the new type into DiaryData.ActionTypeEnum, turns forms off per case instead of
        /// all at once, does nothing for WorkDiary, and for MyRequestPreview callers shows the
        /// trash button only when RequestStatus is 64 or 128. Errors are swallowed.
        /// </summary>
        private async void ReSetActionType(int ActionKey, bool clearFlg)
        {
            DataUtil scopeDb = new DataUtil(Config.DatabaseFilePath);
            Guid userId = scopeDb.CurrentLoggedInInfo.UserId;
            ImageManager imgMan = new ImageManager(Config.UserFilePath(userId));

            try
            {
                Title = Constant.ActionTypeLabel[ActionKey] + "日誌";
                ShowEntryDate = true;

                ActionType nowActionType = (ActionType)Enum.ToObject(typeof(ActionType), ActionKey);

                if (_DiaryData != null)
                {
                    _DiaryData.ActionTypeEnum = nowActionType;
                }

                IsTrapNameInput = false;
                switch (nowActionType)
                {
                    case ActionType.Patrol:
                        ShowPatrolForm = true;
                        IsNewtrap = ShowSetTrapForm = ShowDiscoverForm = ShowCatchForm = ShowTrapForm = false;
                        break;
                    case ActionType.Catch:

                        TrapLabel = "捕獲方法";

                        // A new Catch record seeds the animal, trap type and disposal pickers from
                        // the values it starts with, and clears the chosen trap.
                        if (_DiaryData.Catch == null)
                        {
                            DiaryData.Catch = new DiaryCatchModel(userId, _DiaryData.DiaryId);

                            SelectedCatchIntent = new KeyValuePair<int, string>(0, "");
                            SelectedAnimalType = new KeyValuePair<int, string>((int)DiaryData.Catch.AnimalType, Constant.AnimalTypeLabel[(int)DiaryData.Catch.AnimalType]);
                            SelectedTrapType = new KeyValuePair<int, string>(0, "");
                            SelectedCatchDisposal = new KeyValuePair<int, string>(DiaryData.Catch.CatchDisposalEnum.Value, Constant.CatchDisposalLabel[DiaryData.Catch.CatchDisposalEnum.Value]);
                            SelectedTrapData = null;
                        }
                        else
                        {
                            KeyValuePair<int, string> _SelectedCatchData = new KeyValuePair<int, string>(0, "");
                            if (_DiaryData.Catch != null)
                            {
                                // Reads the backing field directly, so it relies on
                                // CatchIntentList having been read before.
                                var tempCatchInte = _CatchIntentList.Where(d => d.Key == (int)_DiaryData.Catch.CatchIntent);
                                if (tempCatchInte.Any())
                                {
                                    _SelectedCatchData = tempCatchInte.First();
                                }
                            }
                            SelectedCatchIntent = _SelectedCatchData;
                        }

                        // As in SetActionType, SetCatchData is not awaited, so its trap lookup can
                        // finish after the code below.
                        SetCatchData(_DiaryData);

                        ShowCatchForm = true;
                        ShowTrapForm = ShowSetTrapForm = IsNewtrap = ShowDiscoverForm = ShowPatrolForm = false;

                        AnimalWeight = !_DiaryData.Catch.Weight.HasValue ? "" : _DiaryData.Catch.Weight.ToString();
                        AnimalHeight = !_DiaryData.Catch.Height.HasValue ? "" : _DiaryData.Catch.Height.ToString();
                        break;
                    case ActionType.Discover:
                        ShowDiscoverForm = true;
                        IsNewtrap = ShowSetTrapForm = ShowCatchForm = ShowPatrolForm = ShowTrapForm = false;


                        if (!DiaryData.AnimalTypeEnum.HasValue)
                        {
                            SelectedDiaryAnimalType = AnimalTypeList.FirstOrDefault(d => d.Key == 2000);
                        }
                        else if (AnimalTypeList.Where(d => d.Key == (int)DiaryData.AnimalTypeEnum.Value).ToList().Count == 0)
                        {
                            SelectedDiaryAnimalType = AnimalTypeList.FirstOrDefault(d => d.Key == 2000);
                        }
                        else
                        {
                            SelectedDiaryAnimalType = AnimalTypeList.Where(d => d.Key == (int)DiaryData.AnimalTypeEnum.Value).First();
                        }
                        break;
                    case ActionType.SetTrap:
                        TrapLabel = "設置わな";
                        ShowSetTrapForm = true;
                        IsNewtrap = ShowTrapForm = ShowCatchForm = ShowPatrolForm = ShowDiscoverForm = false;

                        // Reloads the set-trap record for this diary with the same key-2000
                        // fallback as SetActionType.
                        DiarySetTrapData = new DiarySetTrapModel().GetByDiaryID(DiaryData.DiaryId, scopeDb.ConnectionString, imgMan.PhotoDirPath, false);

                        int TrapTypeNo = 2000;
                        if (DiarySetTrapData.TrapType.HasValue)
                        {
                            TrapTypeNo = (int)DiarySetTrapData.TrapType.Value;
                        }
                        SelectedSetTrapType = SetTrapTypeList.Where(d => d.Key == TrapTypeNo).First();
                        break;
                    case ActionType.WorkDiary:
                        break;
                    case ActionType.DownTrap:
                        TrapLabel = "設置わな";
                        ShowTrapForm = true;
                        IsNewtrap = ShowSetTrapForm = ShowCatchForm = ShowPatrolForm = ShowDiscoverForm = false;
                        await SetTrapData(_DiaryData);
                        break;
                }

                if (FromView.Split("/").Last() == "MyRequestPreview")
                {
                    isVisibleTrash = (RequestStatus == 64 || RequestStatus == 128) ? true : false;
                }
                else if (FromView.Split("/").Last() == "TrapPreview")
                {
                    isVisibleTrash = false;
                }
                else
                {
                    isVisibleTrash = true;
                }
            }
            catch (Exception eym)
            {
                var exm = eym.Message;
            }
        }

        /// <summary>
        /// Copies a catch record into the catch pickers. The tool type picks gun, unknown or a trap
        /// type, where the trap type is taken from the stored trap only if that trap and its type
        /// still exist. Then the animal, its description, the adult and gender indexes are set. It
        /// always returns true.
        /// </summary>
        private async Task<bool> SetCatchData(DiaryModel PDiaryData)
        {
            DataUtil scopeDb = new DataUtil(Config.DatabaseFilePath);
            Guid userId = scopeDb.CurrentLoggedInInfo.UserId;

            if (PDiaryData.ActionTypeEnum == ActionType.Catch)
            {
                // Entry with key 2000 used as the fallback for every unresolved case; it is read
                // before the try block, so a missing key throws to the caller.
                var Unknown = CatchTrapTypeList.Where(d => d.Key == 2000).First();

                try
                {
                    if (PDiaryData.Catch.ToolType == ToolType.Gun)
                    {
                        SelectedCatchTrapType = CatchTrapTypeList.Where(d => d.Value == Constant.GunTypeLabel.First().Value).First();
                    }
                    else if (PDiaryData.Catch.ToolType == ToolType.Unknown)
                    {
                        SelectedCatchTrapType = Unknown;
                    }
                    else if (PDiaryData.Catch.ToolType == ToolType.Trap)
                    {
                        // The trap is looked up by the stored TrapId, or Guid.Empty when none is
                        // stored; OrigTrapId was captured earlier, because the picker assignment
                        // below can clear TrapId.
                        TrapModel NowTrap = await new TrapModel().Get(userId, DiaryData.Catch.TrapId.HasValue ? DiaryData.Catch.TrapId.Value : Guid.Empty, scopeDb.ConnectionString);
                        if (NowTrap != null)
                        {
                            if (NowTrap.TrapEnum.HasValue)
                            {
                                int CatchTrapType = (int)NowTrap.TrapEnum;
                                // The stored trap's type must still appear in
                                // Constant.TrapTypeLabel; otherwise the unknown entry is shown, as
                                // for a deleted trap.
                                if (Constant.TrapTypeLabel.Where(d => d.Key == CatchTrapType).Any())
                                {
                                    SelectedCatchTrapType = CatchTrapTypeList.Where(d => d.Key == (int)NowTrap.TrapEnum).First();
                                }
                                else
                                {
                                    // わなの削除
                                    SelectedCatchTrapType = Unknown;
                                }
                            }
                            else
                            {
                                SelectedCatchTrapType = Unknown;
                            }
                        }
                        else
                        {
                            // わなの削除
                            SelectedCatchTrapType = Unknown;
                        }
                    }
                    else
                    {
                        // わなの削除
                        SelectedCatchTrapType = Unknown;
                    }
                }
                catch
                {
                    SelectedCatchTrapType = Unknown;

                }

                // An animal missing from AnimalTypeList shows as the key-2000 entry.
                if (AnimalTypeList.Where(d => d.Key == (int)DiaryData.Catch.AnimalType).ToList().Count == 0)
                {
                    SelectedAnimalType = AnimalTypeList.FirstOrDefault(d => d.Key == 2000);
                }
                else
                {
                    SelectedAnimalType = AnimalTypeList.Where(d => d.Key == (int)DiaryData.Catch.AnimalType).First();
                }
                // The free-text name is kept only for animal 1000 and cleared for any other
                // animal.
                if ((int)PDiaryData.Catch.AnimalType == 1000)
                {
                    DiaryData.Catch.AnimalTypeDescription = PDiaryData.Catch.AnimalTypeDescription;
                }
                else
                {
                    DiaryData.Catch.AnimalTypeDescription = "";
                }

                #region - 成獣の場合
                // IsChild 0 or 1 passes through unchanged, and null or any other value becomes
                // index 2. For example IsChild 1 gives index 1, which the IsAdultIndex setter
                // writes back as 1, while index 2 writes null.
                if (PDiaryData.Catch.IsChild == null)
                {
                    IsAdultIndex = 2;
                }
                if (PDiaryData.Catch.IsChild == 0 || PDiaryData.Catch.IsChild == 1)
                {
                    IsAdultIndex = PDiaryData.Catch.IsChild.Value;
                }
                else
                {
                    IsAdultIndex = 2;
                }
                #endregion

                // Male gives 0, Female 1, and any other value or no value gives 2, which the
                // AnimalGender setter stores as Gender.Unknown.
                if (PDiaryData.Catch.Gender.HasValue)
                {
                    if (PDiaryData.Catch.Gender == Gender.Male)
                    {
                        AnimalGender = 0;
                    }
                    else if (PDiaryData.Catch.Gender == Gender.Female)
                    {
                        AnimalGender = 1;
                    }
                    else
                    {
                        AnimalGender = 2;
                    }
                }
                else
                {
                    AnimalGender = 2;
                }
            }

            return true;
        }

        /// <summary>
        /// Shows the trap linked to this diary. Its type is set first, because that setter filters
        /// TrapNameList and, after loading, clears SelectedTrapData; the trap is then picked as the
        /// matching instance from OrigTrapList. With no linked trap, the type, trap and serial
        /// number are cleared.
        /// </summary>
        private async Task SetTrapData(DiaryModel PDiaryData)
        {
            DataUtil scopeDb = new DataUtil(Config.DatabaseFilePath);
            Guid userId = scopeDb.CurrentLoggedInInfo.UserId;

            var _Trap = await new TrapModel().GetDiatyTrap(userId, PDiaryData.DiaryId, scopeDb.ConnectionString);
            if (_Trap != null)
            {
                HistoryTrapName = _Trap.TrapName;
                // A trap with no stored type is treated as TrapType.Other; First throws if that
                // key is not in TrapTypeList.
                TrapType intTrapType = _Trap.TrapEnum == null ? TrapType.Other : (TrapType)_Trap.TrapEnum;

                var nowTrap = TrapTypeList.Where(d => d.Key == (int)intTrapType).First();
                SelectedTrapType = nowTrap;

                var list = OrigTrapList.Where(d => d.TrapId == _Trap.TrapId);
                if (list.Any())
                {
                    SelectedTrapData = list.First();
                }
                else
                {
                    SelectedTrapData = null;
                }
            }
            else
            {
                SelectedTrapData = null;
                SelectedTrapType = new KeyValuePair<int, string>(0, "");
                SerialNo = "";
            }
        }

        async Task<List<TrapModel>> GetTrapList(Guid userId, DataUtil scopeDb)
        {
            // Loads all traps of the user for OrigTrapList.
            return await new TrapModel().GetAll(userId, scopeDb.ConnectionString);
        }

        /// <summary>
        /// 写真をDiaryDataの並びに入れなおす
        /// </summary>
        /// <returns></returns>
        List<PhotoModel> PhotoDataListSort(List<PhotoModel> origPhotoDataList, List<Guid> photoIdList)
        {
            // Walks photoIdList in order and keeps the first row found for each id; ids with no
            // matching row are dropped, and rows not listed are left out.
            List<PhotoModel> retPhotoDataList = new List<PhotoModel>();

            photoIdList.ForEach(PhotoId =>
            {
                var tempPhotoData = origPhotoDataList.Where(d => d.PhotoId == PhotoId).FirstOrDefault();
                if (tempPhotoData != null)
                {
                    retPhotoDataList.Add(tempPhotoData);
                }
            });

            return retPhotoDataList;
        }

        /// <summary>
        /// Builds the gallery sources as small-size photo ids, with one Guid.Empty entry when there
        /// are no photos. It also calls ShowPins, so every gallery rebuild recenters the map from
        /// DiaryData.
        /// </summary>
        ObservableCollection<ComplexPhotoId> GetImagePathList(Guid userId, List<PhotoModel> PhotoList)
        {
            ImageManager imgMan = new ImageManager(Config.UserFilePath(userId));

            ObservableCollection<ComplexPhotoId> imageSourcesList = new ObservableCollection<ComplexPhotoId>();

            if (PhotoList.Count == 0)
            {
                imageSourcesList.Add(new ComplexPhotoId(userId, Guid.Empty, PhotoSize.S));
            }
            else
            {
                PhotoList.ForEach(PhotoData => 
                {
                    imageSourcesList.Add(new ComplexPhotoId(userId, PhotoData.PhotoId, PhotoSize.S));

                });
            }

            ShowPins();
            return imageSourcesList;
        }

        /// <summary>
        /// Remembers the user's last picks per action type in UserDefaultData. The whole settings
        /// object is read, the matching dictionary is created if missing and updated, and the
        /// object is written back.
        /// </summary>
        private void InputDataSave()
        {
            #region - 入力保持
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            ImageManager imgMan = new ImageManager(Config.UserFilePath(dataUtil.CurrentLoggedInInfo.UserId));

            UserDefaultSettings tempDefaultData = dataUtil.UserDefaultData;

            int intAction = (int)_DiaryData.ActionTypeEnum;
            switch ((ActionType)Enum.ToObject(typeof(ActionType), intAction))
            {
                case ActionType.Catch:
                    if (tempDefaultData.Catch == null)
                    {
                        tempDefaultData.Catch = new Dictionary<string, object>();
                    }

                    // A free-text animal name is stored only while the free-text input is shown
                    // and not empty, so an earlier remembered name is not replaced by an empty
                    // one.
                    if (ShowAnimalInput)
                    {
                        if (!string.IsNullOrEmpty(DiaryData.Catch.AnimalTypeDescription))
                        {
                            if (tempDefaultData.Catch.ContainsKey("AnimalTypeDescription"))
                            {
                                tempDefaultData.Catch["AnimalTypeDescription"] = DiaryData.Catch.AnimalTypeDescription == null ? "" : DiaryData.Catch.AnimalTypeDescription;
                            }
                            else
                            {
                                tempDefaultData.Catch.Add("AnimalTypeDescription", DiaryData.Catch.AnimalTypeDescription == null ? "" : DiaryData.Catch.AnimalTypeDescription);
                            }
                        }
                    }

                    if (tempDefaultData.Catch.ContainsKey("SelectedAnimalType"))
                    {
                        tempDefaultData.Catch["SelectedAnimalType"] = SelectedAnimalType.Key;
                    }
                    else
                    {
                        tempDefaultData.Catch.Add("SelectedAnimalType", SelectedAnimalType.Key);
                    }
                    if (tempDefaultData.Catch.ContainsKey("SelectedCatchTrapType"))
                    {
                        tempDefaultData.Catch["SelectedCatchTrapType"] = SelectedCatchTrapType.Key;
                    }
                    else
                    {
                        tempDefaultData.Catch.Add("SelectedCatchTrapType", SelectedCatchTrapType.Key);
                    }
                    if (tempDefaultData.Catch.ContainsKey("SelectedCatchDisposal"))
                    {
                        tempDefaultData.Catch["SelectedCatchDisposal"] = SelectedCatchDisposal.Key;
                    }
                    else
                    {
                        tempDefaultData.Catch.Add("SelectedCatchDisposal", SelectedCatchDisposal.Key);
                    }
                    break;

                case ActionType.Discover:
                    if (tempDefaultData.Discover == null)
                    {
                        tempDefaultData.Discover = new Dictionary<string, object>();
                    }
                    if (ShowAnimalInput)
                    {
                        if (!string.IsNullOrEmpty(_DiaryData.AnimalTypeDescription))
                        {
                            if (tempDefaultData.Discover.ContainsKey("AnimalTypeDescription"))
                            {
                                tempDefaultData.Discover["AnimalTypeDescription"] = DiaryData.AnimalTypeDescription == null ? "" : DiaryData.AnimalTypeDescription;
                            }
                            else
                            {
                                tempDefaultData.Discover.Add("AnimalTypeDescription", DiaryData.AnimalTypeDescription == null ? "" : DiaryData.AnimalTypeDescription);
                            }
                        }
                    }

                    if (tempDefaultData.Discover.ContainsKey("SelectedAnimalType"))
                    {
                        tempDefaultData.Discover["SelectedAnimalType"] = SelectedDiaryAnimalType.Key;
                    }
                    else
                    {
                        tempDefaultData.Discover.Add("SelectedAnimalType", SelectedDiaryAnimalType.Key);
                    }

                    break;

                case ActionType.SetTrap:

                    if (tempDefaultData.TrapSet == null)
                    {
                        tempDefaultData.TrapSet = new Dictionary<string, object>();
                    }

                    if (tempDefaultData.TrapSet.ContainsKey("SelectedSetTrapType"))
                    {
                        tempDefaultData.TrapSet["SelectedSetTrapType"] = _SelectedSetTrapType.Key;
                    }
                    else
                    {
                        tempDefaultData.TrapSet.Add("SelectedSetTrapType", _SelectedSetTrapType.Key);
                    }
                    break;
                case ActionType.WorkDiary:
                    if (tempDefaultData.WorkDiary == null)
                    {
                        tempDefaultData.WorkDiary = new Dictionary<string, object>();
                    }
                    if (tempDefaultData.WorkDiary.ContainsKey("SelectedTrapStatusType"))
                    {
                        tempDefaultData.WorkDiary["SelectedTrapStatusType"] = _SelectedTrapStatusType.Key;
                    }
                    else
                    {
                        tempDefaultData.WorkDiary.Add("SelectedTrapStatusType", _SelectedTrapStatusType.Key);
                    }

                    // Work diaries store their free-text name under "SelectedDiaryAnimalType" and
                    // the catch animal picker's key under "SelectedAnimalType".
                    if (ShowAnimalInput)
                    {
                        if (!string.IsNullOrEmpty(WorkDiaryData.AnimalTypeDescription))
                        {
                            if (tempDefaultData.WorkDiary.ContainsKey("SelectedDiaryAnimalType"))
                            {
                                tempDefaultData.WorkDiary["SelectedDiaryAnimalType"] = WorkDiaryData.AnimalTypeDescription == null ? "" : WorkDiaryData.AnimalTypeDescription;
                            }
                            else
                            {
                                tempDefaultData.WorkDiary.Add("SelectedDiaryAnimalType", WorkDiaryData.AnimalTypeDescription == null ? "" : WorkDiaryData.AnimalTypeDescription);
                            }
                        }
                    }

                    if (tempDefaultData.WorkDiary.ContainsKey("SelectedAnimalType"))
                    {
                        tempDefaultData.WorkDiary["SelectedAnimalType"] = SelectedAnimalType.Key;
                    }
                    else
                    {
                        tempDefaultData.WorkDiary.Add("SelectedAnimalType", SelectedAnimalType.Key);
                    }


                    break;

                case ActionType.Patrol:
                    break;
            }

            dataUtil.UserDefaultData = tempDefaultData;
            #endregion
        }

        /// <summary>
        /// Refreshes the title by the same rules as SetActionType, then collects a line for each
        /// missing field of the current action type. If any line was collected, it shows them as
        /// one toast and returns false.
        /// </summary>
        private bool InputCheck()
        {
            DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
            ImageManager imgMan = new ImageManager(Config.UserFilePath(dataUtil.CurrentLoggedInInfo.UserId));

            string errMessage = "";
            int intAction = (int)_DiaryData.ActionTypeEnum;


            if (ActionType.WorkDiary == _DiaryData.ActionTypeEnum)
            {
                var wModel = new DiarySetTrapModel().GetByDiaryID(DiaryData.DiaryId, dataUtil.ConnectionString, imgMan.PhotoDirPath, true);
                if (wModel != null)
                {
                    if (wModel.DiaryId == Guid.Empty)		// わな設置日誌が共有を解除された
                    {
                        Title = "巡回日誌(共有済)";
                    }
                    else
                    {
                        if (wModel.IsLink.GetValueOrDefault())
                        {
                            Title = "巡回日誌(共有済)";
                        }
                        else
                        {
                            Title = "巡回日誌";
                        }
                    }
                }
            }
            else
            {
                Title = Constant.ActionTypeLabel[intAction] + "日誌";
            }


            switch ((ActionType)Enum.ToObject(typeof(ActionType), intAction))
            {
                case ActionType.Catch:
                    #region - 捕獲方法
                    // An empty intent label fails the check even though the setter has already
                    // stored intent 1 in the Catch record.
                    if (string.IsNullOrEmpty(_SelectedCatchIntent.Value))
                    {
                        errMessage += "「狩猟区分」が、未設定です。\r\n";
                    }
                    #endregion

                    #region - 鳥獣種類の入力がなされていない場合
                    if (string.IsNullOrEmpty(_SelectedAnimalType.Value))
                    {
                        errMessage += "「鳥獣種類」が、未設定です。\r\n";
                    }
                    // Animal key 1000 also needs the free-text name on the Catch record.
                    if (_SelectedAnimalType.Key == 1000 && string.IsNullOrEmpty(_DiaryData.Catch.AnimalTypeDescription))
                    {
                        errMessage += "「鳥獣名」が、未設定です。\r\n";
                    }
                    #endregion


                    #region - わなについての入力がなされていない場合
                    if (string.IsNullOrEmpty(SelectedCatchTrapType.Value))
                    {
                        errMessage += "「" + TrapLabel + "」が、未設定です。\r\n";
                    }
                    #endregion
                    break;

                case ActionType.Discover:
                    #region - 鳥獣種類の入力がなされていない場合
                    if (string.IsNullOrEmpty(_SelectedDiaryAnimalType.Value))
                    {
                        errMessage += "「鳥獣種類」が、未設定です。\r\n";
                    }
                    if (_SelectedDiaryAnimalType.Key == 1000 && string.IsNullOrEmpty(_DiaryData.AnimalTypeDescription))
                    {
                        errMessage += "「鳥獣名」が、未設定です。\r\n";
                    }
                    #endregion
                    break;

                case ActionType.DownTrap:	//わなの名称について

                    #region - わな種別未選択
                    if (string.IsNullOrEmpty(_SelectedTrapType.Value))
                    {
                        errMessage += "「" + TrapLabel + "」が、未設定です。\r\n";
                    }
                    #endregion
                    #region - わな種別は、選択したが、わな名称が選択されていない場合
                    // No trap is only an error after the user has chosen to change the trap; while
                    // isInitDisp is true the stored link is kept.
                    if (_SelectedTrapData == null)
                    {
                        if (!isInitDisp)
                        {
                            errMessage += "「わな名称」が、未設定です。\r\n";
                        }
                    }
                    else if (_SelectedTrapData.TrapId == Guid.Empty)
                    {
                        // 新規わなの場合の入力チェック
                        if (string.IsNullOrEmpty(_NewTrapName))
                        {
                            errMessage += "「新規わな名称」が、未設定です。\r\n";
                        }

                        // A new trap's name must not equal any name in OrigTrapList, compared
                        // exactly and including the placeholder's own name.
                        if (TrapNameCheck(_NewTrapName))
                        {
                            errMessage += "「新規わな名称」が、既に使用されています。\r\n";
                        }
                    }


                    #endregion
                    break;

                case ActionType.Patrol:		// 見回る
                    break;
            }

            if (string.IsNullOrEmpty(errMessage))
            {
                return true;
            }
            else
            {
                ToastConfig.DefaultPosition = ToastPosition.Top;
                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(231, 76, 60);
                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                // Each message ends with "\r\n"; cutting the last two characters drops the final
                // break, so two errors give exactly two lines.
                errMessage = errMessage.Substring(0, errMessage.Length - 2);

                AcrDialog.Toast(errMessage, TimeSpan.FromSeconds(3.0));

                return false;
            }

        }

        /// <summary>
        /// Returns true when the name equals a TrapName in OrigTrapList, using exact,
        /// case-sensitive string equality.
        /// </summary>
        private bool TrapNameCheck(string NewTrapName)
        {
            var list = OrigTrapList.Where(d => d.TrapName == NewTrapName);
            if (list.Any())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies photo ownership changes at save time. Every current photo not yet assigned is
        /// marked assigned, and every photo from the load that is no longer present is marked
        /// unassigned. With [a, b] at load and [b, c] now, where c is unassigned, c becomes
        /// assigned, a becomes unassigned and b is left as it is.
        /// </summary>
        private void PhotoUpdate(DataUtil dataUtil)
        {
            #region - 未割当写真を割当写真に更新する(isAssiged = true)
            _PhotoDataList.Where(d => d.IsAssinged == false).ToList().ForEach(PhotoData =>
            {
                PhotoData.IsAssinged = true;
                PhotoData.Update(dataUtil.ConnectionString);

            });
            #endregion
            #region - 削除写真を未割当写真に更新する（isAssiged = false⇒割当Diaryを更新する）
            OrigPhotoDataList.ForEach(PhotoData =>
            {
                if (_PhotoDataList.Where(d => d.PhotoId == PhotoData.PhotoId).ToList().Count == 0)
                {
                    PhotoData.IsAssinged = false;
                    PhotoData.Update(dataUtil.ConnectionString);
                }
            });
            #endregion
        }




        /// <summary>
        /// Replaces the map pins with a single pin at the diary's position, tagged with its first
        /// photo id or Guid.Empty, and using the first marker icon. It sets Region from the limits
        /// around that point and raises PinChanged so the view redraws.
        /// </summary>
        private void ShowPins()
        {
            var CurrentUserId = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;
            var PhotoId = Guid.Empty;
            if (DiaryData.PhotoIdList != null
                && DiaryData.PhotoIdList.Any())
            {
                PhotoId = DiaryData.PhotoIdList.First();
            }

            var photoData = new PhotoModel(CurrentUserId, PhotoId);
            photoData.Lat = DiaryData.Lat;
            photoData.Lng = DiaryData.Lng;

            var centerPosList = new ObservableCollection<BraneNix.Lib.Core.Position>();
            var pinList = new ObservableCollection<Pin>();

            pinList.Add(new Pin
            {
                Label = photoData.Timestamp.ToString("yyyy.MM.dd HH:mm:ss"),
                Tag = photoData.PhotoId,
                Position = new Position(photoData.Lat, photoData.Lng),
                Icon = MarkrIconBitmap[0]
            });
            centerPosList.Add(new BraneNix.Lib.Core.Position(photoData.Lat, photoData.Lng));

            var limits = MapUtil.CalcLimits(MapUtil.MergePoints(centerPosList, null));
            var mapPosList = new ObservableCollection<Position>();
            limits.ToList().ForEach(pos =>
            {
                mapPosList.Add(new Position(pos.Lat, pos.Lng));
            });

            var region = MapSpan.FromBounds(Bounds.FromPositions(mapPosList));
            // A region whose radius is under 1000 m, for example 400 m, is widened to a 3 km
            // radius around the same center, so a single point does not zoom the map in too far.
            if (region.Radius.Meters < Distance.FromKilometers(1).Meters)      // 1Km未満の場合
            {
                region = MapSpan.FromCenterAndRadius(region.Center, Distance.FromKilometers(3));    // 半径3Km
            }

            Region = region;



            // The existing collection is cleared and refilled rather than replaced, so bindings to
            // PinList keep the same instance.
            PinList.Clear();
            pinList.ToList().ForEach(item =>
            {
                PinList.Add(item);
            });

            PinChanged?.Invoke(this, new EventArgs());
        }

        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            var bitmapList = new List<BitmapDescriptor>();
            // One descriptor per asset name, in MarkerAssets order, with the resource name as its
            // id.
            bitmapList.AddRange(MarkerAssets.Select(fileName => BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));
            return bitmapList;
        }

        private Stream GetResourceStream(string fileName)
        {
            // A null name is passed as "", and an unknown name makes GetManifestResourceStream
            // return null.
            return GetType().GetTypeInfo().Assembly.GetManifestResourceStream(fileName ?? "");
        }


        /// <summary>
        /// Raised after the pin moves or the pins are rebuilt, so the map view can refresh markers
        /// that it does not pick up through binding.
        /// </summary>
        public event EventHandler PinChanged;

        /// <summary>
        /// あとで実行する処理メソッド
        /// </summary>
        /// <param name="milisec"></param>
        /// <param name="actionToExecute"></param>
        protected async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            // The action runs on the continuation after the delay, on the caller's synchronization
            // context when there is one.
            await Task.Delay(milisec);
            actionToExecute.Invoke();
        }

        public static readonly string InParamName = "DiaryEditInParam";
        public static readonly string OutParamName = "DiaryEditOutParam";

    }
}
