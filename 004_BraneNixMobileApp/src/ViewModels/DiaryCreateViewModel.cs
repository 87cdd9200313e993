/*
 * Drives a form that records one diary entry of several action types: patrol, discover, catch,
 * trap setting, work diary, or trap registration. Initialize and OnNavigatedTo load the diary
 * model, its photos, the trap list and the map pin, and pick up values passed by the calling page
 * or returned from the photo-pick and QR-scan pages. Choosing an action type runs SetActionType,
 * which switches the visible form and seeds the pickers from the previous inputs kept in the user
 * defaults. Most property setters write straight into DiaryData, and only once IsInited is set.
 * SaveExec validates, stores those defaults, writes the type-specific records, diary, trap rows
 * and photo assignments to the local database, tries an upload for roles 4 and above, then
 * navigates back; the isNotOperation flag keeps commands from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Acr.UserDialogs;

using AiForms.Dialogs;
using AiForms.Dialogs.Abstractions;

using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using BraneNix.MobileApp.Control;

using Position = Xamarin.Forms.GoogleMaps.Position;
using NavigationMode = Prism.Navigation.NavigationMode;

namespace BraneNix.MobileApp.ViewModels
{
    /// <summary>
    /// Implements Prism's IInitialize, so the page has two entry points. Initialize acts only when
    /// the navigation mode is New. OnNavigatedTo acts on both New and Back navigation.
    /// </summary>
    public class DiaryCreateViewModel : ViewModelBase, IInitialize
    {
        public static readonly string InParamName = "DiaryCreateInParam";
        /// <summary>
        /// Key under which the value "NewDateLoad" is handed back to the previous page, both when
        /// editing is discarded (GoBackExec) and after a save (SaveExec).
        /// </summary>
        public static readonly string OutParamName = "DiaryCreateOutParam";

        private readonly INavigationService Nav;
        private readonly IPageDialogService Dialog;
        private readonly IUserDialogs AcrDialog;
        private readonly IDialog AiDialog;

        private string GoBackTo = "";
        /// <summary>
        /// Name of the calling page, taken from the "FromView" parameter. It is compared in lower
        /// case to choose the return parameters, and SetActionType checks it to decide how a work
        /// diary is seeded.
        /// </summary>
        private string FromView = "";
        /// <summary>
        /// Diary passed in as "CatchData". OnNavigatedTo clears it on every navigation before
        /// reading the parameter. When set, it seeds a work diary opened from the trap-select page
        /// and overrides the coordinates taken from the first photo.
        /// </summary>
        private BraneNix.Lib.Client.Model.DiaryModel CatchData = new BraneNix.Lib.Client.Model.DiaryModel();

        /// <summary>
        /// Embedded resource names, loaded in this order into MarkrIconBitmap. ShowPins uses only
        /// the first entry (index 0).
        /// </summary>
        private List<string> MarkerAssets = new List<string> { "BraneNix.MobileApp.Asset.marker-default.png", "BraneNix.MobileApp.Asset.marker-active.png", "BraneNix.MobileApp.Asset.marker-disable.png" };
        /// <summary>
        /// Static, so every instance shares one icon list; each constructor call reloads it.
        /// </summary>
        private static List<BitmapDescriptor> MarkrIconBitmap {get;set;}

        //
        // ローディング最終処理の必要な変数
        //
        private volatile bool IsInited;
        /// <summary>
        /// Full trap list with a placeholder "new trap" entry (TrapId Guid.Empty) inserted at index
        /// 0 by Initialize. SelectedTrapType filters it into TrapNameList, and TrapNameCheck
        /// searches it for duplicate names.
        /// </summary>
        private volatile List<TrapModel> OrigTrapList = new List<TrapModel>();
        /// <summary>
        /// Snapshot of the photos attached when the page opened. PhotoUpdate compares the final
        /// selection against it to release photos that were removed.
        /// </summary>
        private volatile List<PhotoModel> OrigPhotoDataList = new List<PhotoModel>();

        // 二重イベント防止
        private bool isNotOperation = false;

        /// <summary>
        /// Raised after the pin list or a pin position changes, so the view can redraw the map;
        /// ShowPins and TapPosExec fire it.
        /// </summary>
        public event EventHandler PinChanged;

        //
        // 子ページクローズ
        //
        private volatile bool showChild = false;

        /// <summary>
        /// Each construction rebuilds the static marker bitmaps from the embedded resources and
        /// starts with an empty pin list, which Initialize replaces on a New navigation.
        /// </summary>
        public DiaryCreateViewModel(INavigationService navigationService, IPageDialogService dialogService, IUserDialogs acrDialog, IDialog aiDialog)
            : base(navigationService)
        {
            Nav = navigationService;
            Dialog = dialogService;
            AcrDialog = acrDialog;
            AiDialog = aiDialog;
            PinList = new ObservableCollection<Pin>();
            MarkrIconBitmap = LoadBitmapDescriptors();
        }

        public FontSizeModel FontSize
        {
            get
            {
                // Builds a new FontSizeModel for the current platform on every read; nothing is
                // cached.
                return new FontSizeModel(DeviceUtil.GetPlatform());
            }
        }

        private string _MinEntryDate;
        public string MinEntryDate
        {
            get
            {
                if (_MinEntryDate == null)
                {
                    // Computed once per instance from the JST clock, one year back, so the
                    // earliest allowed entry date stays fixed for as long as the page lives.
                    _MinEntryDate = TimeUtil.JstNow().AddYears(-1).ToString("yyyy/MM/dd");
                }

                return _MinEntryDate;
            }
        }

        private string _MaxEntryDate;
        public string MaxEntryDate
        {
            // Lazily cached like MinEntryDate; the latest allowed entry date is the JST date when
            // the value is first read.
            get => _MaxEntryDate = _MaxEntryDate ?? TimeUtil.JstNow().ToString("yyyy/MM/dd");
        }

        public MapType _MapType;
        public MapType MapType
        {
            get => _MapType;
            set => SetProperty(ref _MapType, value);
        }

        /// <summary>
        /// True while the street map is shown. GoMapSelectCommand flips it together with MapType.
        /// </summary>
        public bool _MapTypeIcon = true;
        public bool MapTypeIcon
        {
            get => _MapTypeIcon;
            set => SetProperty(ref _MapTypeIcon, value);
        }

        private DiaryModel _DiaryData;
        public DiaryModel DiaryData
        {
            get => _DiaryData;
            set => SetProperty(ref _DiaryData, value);
        }

        private TimeSpan _EntryTime;
        public TimeSpan EntryTime
        {
            get => _EntryTime;
            set => SetProperty(ref _EntryTime, value);
        }

        /// <summary>
        /// Diary id of the linked trap-setting record, taken from SetTrapGalleryData in
        /// OnNavigatedTo. It is stored as WorkDiaryId when a work diary is saved, and is Guid.Empty
        /// otherwise.
        /// </summary>
        public System.Guid LinkDiaryId
        {
            get;
            set;
        }

        private DiarySetTrapModel _DiarySetTrapData;
        public DiarySetTrapModel DiarySetTrapData
        {
            get => _DiarySetTrapData;
            set => SetProperty(ref _DiarySetTrapData, value);
        }

        private SetTrapGalleryModel _DiarySetTrapGalleryData;
        public SetTrapGalleryModel DiarySetTrapGalleryData
        {
            get => _DiarySetTrapGalleryData;
            set => SetProperty(ref _DiarySetTrapGalleryData, value);
        }

        private TrapWorkDiaryModel _TrapWorkDiaryData;
        public TrapWorkDiaryModel TrapWorkDiaryData
        {
            get => _TrapWorkDiaryData;
            set => SetProperty(ref _TrapWorkDiaryData, value);
        }

        private bool _ShowEntryDate;
        public bool ShowEntryDate
        {
            get => _ShowEntryDate;
            set => SetProperty(ref _ShowEntryDate, value);
        }

        private bool _ShowPatrolForm;
        public bool ShowPatrolForm
        {
            get => _ShowPatrolForm;
            set => SetProperty(ref _ShowPatrolForm, value);
        }

        private bool _ShowCatchForm;
        public bool ShowCatchForm
        {
            get => _ShowCatchForm;
            set => SetProperty(ref _ShowCatchForm, value);
        }

        private bool _ShowDiscoverForm;
        public bool ShowDiscoverForm
        {
            get => _ShowDiscoverForm;
            set => SetProperty(ref _ShowDiscoverForm, value);
        }

        private bool _ShowSetTrapForm;
        public bool ShowSetTrapForm
        {
            get => _ShowSetTrapForm;
            set => SetProperty(ref _ShowSetTrapForm, value);
        }

        private bool _WorkDiaryForm;
        public bool WorkDiaryForm
        {
            get => _WorkDiaryForm;
            set => SetProperty(ref _WorkDiaryForm, value);
        }

        private bool _ShowTrapForm;
        public bool ShowTrapForm
        {
            get => _ShowTrapForm;
            set => SetProperty(ref _ShowTrapForm, value);
        }

        private bool _IsNewtrap;
        public bool IsNewtrap
        {
            get => _IsNewtrap;
            set => SetProperty(ref _IsNewtrap, value);
        }

        private bool _IsTrapNameInput;
        public bool IsTrapNameInput
        {
            get => _IsTrapNameInput;
            set => SetProperty(ref _IsTrapNameInput, value);
        }

        private bool _IsTrap = true;
        public bool IsTrap
        {
            get => _IsTrap;
            set => SetProperty(ref _IsTrap, value);
        }

        private bool _IsSelectedTrapType;
        public bool IsSelectedTrapType
        {
            get => _IsSelectedTrapType;
            set => SetProperty(ref _IsSelectedTrapType, value);
        }

        private bool _ShowAnimalInput;
        public bool ShowAnimalInput
        {
            get => _ShowAnimalInput;
            set => SetProperty(ref _ShowAnimalInput, value);
        }

        private bool _SetTrapTypeInput;
        public bool SetTrapTypeInput
        {
            get => _SetTrapTypeInput;
            set => SetProperty(ref _SetTrapTypeInput, value);
        }

        private string _SetupLocationName;
        public string SetupLocationName
        {
            get => _SetupLocationName;
            set => SetProperty(ref _SetupLocationName, value);
        }

        private string _SetupLocationName_Link;
        public string SetupLocationName_Link
        {
            get => _SetupLocationName_Link;
            set => SetProperty(ref _SetupLocationName_Link, value);
        }

        private string _SetupLocationNameDefault;
        public string SetupLocationNameDefault
        {
            get => _SetupLocationNameDefault;
            set => SetProperty(ref _SetupLocationNameDefault, value);
        }

        private string _TrapOwnerName;
        public string TrapOwnerName
        {
            get => _TrapOwnerName;
            set => SetProperty(ref _TrapOwnerName, value);
        }

        private TrapType? _TrapType_BK;
        public TrapType? TrapType_BK
        {
            get => _TrapType_BK;
            set => SetProperty(ref _TrapType_BK, value);
        }

        private string _AnimalTypeDescription;
        public string AnimalTypeDescription
        {
            get => _AnimalTypeDescription;
            set => SetProperty(ref _AnimalTypeDescription, value);
        }

        private List<KeyValuePair<int, string>> _WeatherTypeList;
        public List<KeyValuePair<int, string>> WeatherTypeList
        {
            // Copied once from the constant weather labels and then reused.
            get => _WeatherTypeList = _WeatherTypeList ?? Constant.WeatherLabel.ToList();
        }

        private KeyValuePair<int, string> _SelectedWeatherType;
        public KeyValuePair<int, string> SelectedWeatherType
        {
            get => _SelectedWeatherType;
            set
            {
                // Writes through to the diary only after initialization. Key 0 is the empty choice
                // and clears the weather; any other key is converted to WeatherType.
                if (IsInited && DiaryData != null)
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

                SetProperty(ref _SelectedWeatherType, value);
            }
        }

        private List<KeyValuePair<int, string>> _ActionTypeList;
        public List<KeyValuePair<int, string>> ActionTypeList
        {
            // Built once. It keeps only positive keys and leaves out MstTrap, so trap registration
            // is not offered in the picker.
            get => _ActionTypeList = _ActionTypeList ?? Constant.ActionTypeLabel.Where(d =>
            {
                return (d.Key > 0 && d.Key != (int)ActionType.MstTrap);

            }).ToList();
        }

        private KeyValuePair<int, string> _SelectedActionType;
        public KeyValuePair<int, string> SelectedActionType
        {
            get => _SelectedActionType;
            set
            {
                // A real choice after initialization resets the form: SetActionType switches
                // visible sections and seeds defaults, the title follows the type, and the
                // trap-selection state is cleared. ShowAnimalInput is cleared first because the
                // animal setters run inside SetActionType may turn it back on.
                if (IsInited && !(string.IsNullOrEmpty(value.Value)))
                {
                    ShowAnimalInput = false;
                    SetActionType(value.Key);
                    SetActionTitle(value.Key);
                    ShowEntryDate = true;
                    SelectedTrapData = null;
                    IsTrapNameInput = false;
                    IsSelectedTrapType = false;
                    SetTrapTypeInput = false;
                }
                else
                {
                    // Covers the empty pick that Initialize makes with key 0 and an empty label,
                    // as well as any choice made before IsInited: only the generic title is set
                    // and the trap selection is dropped.
                    SelectedTrapData = null;
                    Title = "日誌";
                }

                SetProperty(ref _SelectedActionType, value);
            }
        }

        private string _TrapLabel;
        public string TrapLabel
        {
            get => _TrapLabel;
            set => SetProperty(ref _TrapLabel, value);
        }

        private List<KeyValuePair<int, string>> _CatchIntentList;
        public List<KeyValuePair<int, string>> CatchIntentList
        {
            get => _CatchIntentList = _CatchIntentList ?? Constant.CatchIntentLabel.ToList();
        }

        private KeyValuePair<int, string> _SelectedCatchIntent;
        public KeyValuePair<int, string> SelectedCatchIntent
        {
            get => _SelectedCatchIntent;
            set
            {
                // Falls back to 1 when not initialized or when the label is empty. The stored
                // selection is then read by list position, so the Nth entry of CatchIntentList is
                // chosen. ClearCatchData passes (0, "") and ends up with CatchIntent 1 and
                // CatchIntentList[1]. DiaryData.Catch must already exist.
                int No = 1;
                if (IsInited && !(string.IsNullOrEmpty(value.Value)))
                {
                    No = value.Key;
                }

                DiaryData.Catch.CatchIntent = ((CatchIntent)Enum.ToObject(typeof(CatchIntent), No));
                SetProperty(ref _SelectedCatchIntent, CatchIntentList[No]);
            }
        }

        private List<TrapModel> _TrapNameList;
        public List<TrapModel> TrapNameList
        {
            get => _TrapNameList;
            set => SetProperty(ref _TrapNameList, value);
        }

        private TrapModel _SelectedTrapData;
        public TrapModel SelectedTrapData
        {
            get => _SelectedTrapData;
            set
            {
                // Three cases for a real trap choice. An existing trap (non-empty id) shows its
                // own name, or the last trap-type label when it has no type. The gun entry,
                // matched by label text, clears the trap type. The placeholder starts a new trap
                // with a suggested name.
                if (IsInited && value != null)
                {
                    IsTrapNameInput = false;
                    if (value.TrapId != System.Guid.Empty)
                    {
                        IsNewtrap = false;
                        if (value.TrapEnum != null)
                        {
                            NewTrapName = value.TrapName;
                        }
                        else
                        {
                            NewTrapName = Constant.TrapTypeLabel.ToList().Last().Value;
                        }
                    }
                    else if (value.TrapName == Constant.GunTypeLabel.ToList().First().Value)
                    {
                        IsNewtrap = false;
                        // A null label makes the SelectedTrapType setter skip its filtering logic
                        // and only store the value.
                        SelectedTrapType = new KeyValuePair<int, string>(0, null);
                        NewTrapName = value.TrapName;
                    }
                    else
                    {
                        IsNewtrap = true;
                        // The suggested name is the trap-type label plus the JST date in "
                        // (yyyy.MM.dd)" form. IsTrapNameInput opens the text field so the name can
                        // be edited.
                        NewTrapName = SelectedTrapType.Value + TimeUtil.JstNow().ToString(" (yyyy.MM.dd)");
                        IsTrapNameInput = true;
                    }
                }
                SetProperty(ref _SelectedTrapData, value);
            }
        }

        private string _NewTrapName;
        public string NewTrapName
        {
            get => _NewTrapName;
            set => SetProperty(ref _NewTrapName, value);
        }

        private List<KeyValuePair<int, string>> _TrapTypeList;
        public List<KeyValuePair<int, string>> TrapTypeList
        {
            get
            {
                // Rebuilt on every read, leaving out the first two trap-type labels.
                var d = Constant.TrapTypeLabel.ToList().Skip(2).ToList();
                return _TrapTypeList = d;
            }
        }

        private List<KeyValuePair<int, string>> _CatchTrapTypeList;
        public List<KeyValuePair<int, string>> CatchTrapTypeList
        {
            get
            {
                // Rebuilt on every read. It drops the first trap-type label and inserts the first
                // gun label with key 0 at position 1. For labels [a, b, c] the result is [b, gun,
                // c].
                var d = Constant.TrapTypeLabel.ToList().Skip(1).ToList();

                d.Insert(1, new KeyValuePair<int, string>(0, Constant.GunTypeLabel.ToList().First().Value));

                return _CatchTrapTypeList = d;
            }
        }

        private List<KeyValuePair<int, string>> _TrapStatusTypeList;
        public List<KeyValuePair<int, string>> TrapStatusTypeList
        {
            get
            {
                // A fresh copy of all trap-status labels on every read.
                var d = Constant.TrapStatusTypeLabel.ToList().ToList();
                return _TrapStatusTypeList = d;
            }
        }

        private List<KeyValuePair<int, string>> _SetTrapTypeList;
        public List<KeyValuePair<int, string>> SetTrapTypeList
        {
            get
            {
                // Rebuilt on every read, dropping only the first trap-type label; OnNavigatedTo
                // and SetActionType pick default set-trap types from it.
                var d = Constant.TrapTypeLabel.ToList().Skip(1).ToList();
                return _SetTrapTypeList = d;
            }
        }

        private KeyValuePair<int, string> _SelectedCatchTrapType;
        public KeyValuePair<int, string> SelectedCatchTrapType
        {
            get => _SelectedCatchTrapType;
            set
            {
                // An empty label only stores the value. Otherwise a missing catch record is
                // created first through ClearCatchData, which also resets intent, animal,
                // disposal, age and gender.
                if (!(string.IsNullOrEmpty(value.Value)))
                {
                    if (_DiaryData.Catch == null)
                    {
                        ClearCatchData();
                    }

                    // The key decides the tool: ToolType.Other's number maps to Other, 0 (the gun
                    // entry added in CatchTrapTypeList) maps to Gun, and any other key maps to
                    // Trap. The label is copied into NewTrapName.
                    if (value.Key == (int)ToolType.Other)
                    {
                        DiaryData.Catch.ToolType = ToolType.Other;
                    }
                    else if (value.Key == 0)
                    {
                        DiaryData.Catch.ToolType = ToolType.Gun;
                    }
                    else
                    {
                        DiaryData.Catch.ToolType = ToolType.Trap;
                    }

                    NewTrapName = value.Value;
                }

                SetProperty(ref _SelectedCatchTrapType, value);
            }
        }

        private KeyValuePair<int, string> _SelectedTrapStatusType;
        public KeyValuePair<int, string> SelectedTrapStatusType
        {
            get => _SelectedTrapStatusType;
            set => SetProperty(ref _SelectedTrapStatusType, value);
        }

        private KeyValuePair<int, string> _SelectedSetTrapType;
        public KeyValuePair<int, string> SelectedSetTrapType
        {
            get => _SelectedSetTrapType;
            set => SetProperty(ref _SelectedSetTrapType, value);
        }

        private KeyValuePair<int, string> _SelectedTrapType;
        public KeyValuePair<int, string> SelectedTrapType
        {
            get => _SelectedTrapType;
            set
            {
                if (!(string.IsNullOrEmpty(value.Value)))
                {
                    SelectedTrapData = null;
                    // Narrows the trap list to traps of the chosen type plus the Guid.Empty
                    // placeholder, so a new trap can still be picked. The previous trap choice is
                    // cleared first.
                    TrapNameList = OrigTrapList.Where(d =>
                    {
                        return (int?)d.TrapEnum == value.Key || d.TrapId == System.Guid.Empty;

                    }).ToList();
                    IsTrapNameInput = false;
                    IsSelectedTrapType = true;
                    IsNewtrap = false;
                    // The gun option is recognised by comparing the label text with the first gun
                    // label, not by key. It hides trap-only inputs and sets the tool type when a
                    // catch record exists.
                    if (value.Value == Constant.GunTypeLabel.ToList().First().Value)
                    {
                        IsTrap = false;
                        if (DiaryData.Catch != null)
                        {
                            DiaryData.Catch.ToolType = ToolType.Gun;
                        }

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

                SetProperty(ref _SelectedTrapType, value);
            }
        }

        private List<KeyValuePair<int, string>> _CatchDisposalList;
        public List<KeyValuePair<int, string>> CatchDisposalList
        {
            // Cached once, without the first disposal label.
            get => _CatchDisposalList = _CatchDisposalList ?? Constant.CatchDisposalLabel.ToList().Skip(1).ToList();
        }

        private KeyValuePair<int, string> _SelectedCatchDisposal;
        public KeyValuePair<int, string> SelectedCatchDisposal
        {
            get => _SelectedCatchDisposal;
            set
            {
                if (IsInited && DiaryData.Catch != null)
                {
                    // The selected key is stored as the disposal value unchanged, and only after
                    // initialization when a catch record exists.
                    DiaryData.Catch.CatchDisposalEnum = value.Key;
                }

                SetProperty(ref _SelectedCatchDisposal, value);
            }
        }

        private string _IndividualNumber;
        public string IndividualNumber
        {
            get => _IndividualNumber;
            set
            {
                if (IsInited && DiaryData.Catch != null)
                {
                    // A null or empty entry is stored as an empty string, never as null.
                    DiaryData.Catch.IndividualNumber = string.IsNullOrEmpty(value) ? "" : value;
                }

                SetProperty(ref _IndividualNumber, value);
            }
        }

        private List<KeyValuePair<int, string>> _AnimalTypeList;
        public List<KeyValuePair<int, string>> AnimalTypeList
        {
            // Cached once, without the first animal label. It serves both the catch picker and the
            // diary-level animal picker.
            get => _AnimalTypeList = _AnimalTypeList ?? Constant.AnimalTypeLabel.ToList().Skip(1).ToList();
        }

        private KeyValuePair<int, string> _SelectedAnimalType;
        public KeyValuePair<int, string> SelectedAnimalType
        {
            get => _SelectedAnimalType;
            set
            {
                try
                {
                    // If writing the animal type throws, the catch branch resets both the catch's
                    // animal and the selection to the Other entry.
                    if (IsInited && !(string.IsNullOrEmpty(value.Value)))
                    {
                        DiaryData.Catch.AnimalType = (AnimalType)Enum.ToObject(typeof(AnimalType), value.Key);
                    }

                    SetProperty(ref _SelectedAnimalType, value);
                }
                catch
                {
                    DiaryData.Catch.AnimalType = (AnimalType)Enum.ToObject(typeof(AnimalType), (int)AnimalType.Other);
                    SetProperty(ref _SelectedAnimalType, AnimalTypeList.FirstOrDefault(d => d.Key == (int)AnimalType.Other));
                }

                // Read from the stored field after either branch, so the free-text animal name
                // input is shown only while UnKnown is selected.
                ShowAnimalInput = (_SelectedAnimalType.Key == (int)AnimalType.UnKnown) ? true : false;
            }
        }

        private KeyValuePair<int, string> _SelectedDiaryAnimalType;
        public KeyValuePair<int, string> SelectedDiaryAnimalType
        {
            get => _SelectedDiaryAnimalType;
            set
            {
                try
                {
                    // A real choice sets the diary-level animal and clears its free-text
                    // description. SetActionType writes the description again after calling this
                    // setter.
                    if (IsInited && !(string.IsNullOrEmpty(value.Value)))
                    {
                        DiaryData.AnimalTypeEnum = (AnimalType)Enum.ToObject(typeof(AnimalType), value.Key);
                        DiaryData.AnimalTypeDescription = "";
                    }

                    SetProperty(ref _SelectedDiaryAnimalType, value);
                }
                catch
                {
                    // On an exception the Other entry is selected, and the diary takes its key and
                    // an empty description.
                    SetProperty(ref _SelectedDiaryAnimalType, AnimalTypeList.FirstOrDefault(d => d.Key == (int)AnimalType.Other));
                    DiaryData.AnimalTypeEnum = (AnimalType)_SelectedDiaryAnimalType.Key;
                    DiaryData.AnimalTypeDescription = "";
                }

                // Mirrors the catch version: the free-text name input is visible only for UnKnown.
                ShowAnimalInput = (_SelectedDiaryAnimalType.Key == (int)AnimalType.UnKnown) ? true : false;
            }
        }

        private int? _IsAdultIndex;
        public int? IsAdultIndex
        {
            get => _IsAdultIndex;
            set
            {
                if (_DiaryData?.Catch != null)
                {
                    // Picker index to stored flag: 0 stores 0 (false), 1 stores 1 (true), and
                    // anything else stores null. ClearCatchData uses 2 to leave it unset.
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

                SetProperty(ref _IsAdultIndex, value);
            }
        }

        private int? _AnimalGender;
        public int? AnimalGender
        {
            get => _AnimalGender;
            set
            {
                if (_DiaryData?.Catch != null)
                {
                    if (_DiaryData != null && value != null)
                    {
                        // Index to Gender value: 0 gives 1, 1 gives 2, and 2 gives 0. Null or
                        // other indexes leave the catch's gender unchanged but are still stored as
                        // the picker value. ClearCatchData passes 2.
                        switch (value)
                        {
                            case 0:
                                _DiaryData.Catch.Gender = (Gender)Enum.ToObject(typeof(Gender), 1);
                                break;

                            case 1:
                                _DiaryData.Catch.Gender = (Gender)Enum.ToObject(typeof(Gender), 2);
                                break;

                            case 2:
                                _DiaryData.Catch.Gender = (Gender)Enum.ToObject(typeof(Gender), 0);
                                break;

                            default:
                                break;
                        }
                    }
                }

                SetProperty(ref _AnimalGender, value);
            }
        }

        private string _AnimalHeight;
        public string AnimalHeight
        {
            get => _AnimalHeight;
            set
            {
                // Empty text clears the catch height. Numeric text such as "12.5" stores 12.5.
                // Text that does not parse clears both the height and the displayed text (set to
                // null).
                if (string.IsNullOrEmpty(value))
                {
                    if (DiaryData?.Catch != null)
                    {
                        _DiaryData.Catch.Height = null;
                    }

                    SetProperty(ref _AnimalHeight, value);
                }
                else
                {
                    if (double.TryParse(value, out double d))
                    {
                        if (DiaryData?.Catch != null)
                        {
                            _DiaryData.Catch.Height = d;
                        }

                        SetProperty(ref _AnimalHeight, value);
                    }
                    else
                    {
                        if (DiaryData?.Catch != null)
                        {
                            _DiaryData.Catch.Height = null;
                        }

                        SetProperty(ref _AnimalHeight, null);
                    }
                }
            }
        }

        private string _AnimalWeight;
        public string AnimalWeight
        {
            get => _AnimalWeight;
            set
            {
                // Numeric text sets the catch weight. Unparseable text clears it and blanks the
                // field to "". Empty text only updates the field, so the catch's Weight keeps its
                // earlier value.
                if (!string.IsNullOrEmpty(value))
                {
                    if (double.TryParse(value, out double d))
                    {
                        if (DiaryData?.Catch != null)
                        {
                            DiaryData.Catch.Weight = d;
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
                    SetProperty(ref _AnimalWeight, value);
                }
            }
        }

        private string _Memo;
        public string Memo
        {
            get => _Memo;
            set => SetProperty(ref _Memo, value);
        }

        private ObservableCollection<ComplexPhotoId> _ImagePathList;
        public ObservableCollection<ComplexPhotoId> ImagePathList
        {
            // Created lazily so bindings never see null. OnNavigatedTo replaces it with the list
            // built by GetImagePathList.
            get => _ImagePathList = _ImagePathList ?? new ObservableCollection<ComplexPhotoId>();
            set => SetProperty(ref _ImagePathList, value);
        }

        private List<PhotoModel> _PhotoDataList;
        public List<PhotoModel> PhotoDataList
        {
            get => _PhotoDataList;
            set => SetProperty(ref _PhotoDataList, value);
        }

        /// <summary>
        /// Set by the view when a thumbnail is tapped. ImagePreview returns at once when it is the
        /// Guid.Empty placeholder.
        /// </summary>
        public ComplexPhotoId SelectedImage { get; set; }

        private bool _mapDispFlg = false;
        /// <summary>
        /// True when the diary has coordinates other than (0, 0). noMapLabeltDispFlg is kept as its
        /// opposite.
        /// </summary>
        public bool mapDispFlg
        {
            get => _mapDispFlg;
            set => SetProperty(ref _mapDispFlg, value);
        }

        private bool _noMapLabeltDispFlg = false;
        public bool noMapLabeltDispFlg
        {
            get => _noMapLabeltDispFlg;
            set => SetProperty(ref _noMapLabeltDispFlg, value);
        }

        bool _fakingFlg = false;
        // 成り済まし次は、チェック付
        public bool fakingFlg
        {
            get => _fakingFlg;
            set => SetProperty(ref _fakingFlg, value);
        }

        // GMap
        private MapSpan _region;
        /// <summary>
        /// Visible map area, computed by ShowPins around the diary position with a minimum size.
        /// </summary>
        public MapSpan Region
        {
            get => _region;
            set => SetProperty(ref _region, value);
        }

        /// <summary>
        /// Holds the single diary pin. ShowPins clears and refills this same collection so bound
        /// views receive change notifications.
        /// </summary>
        public ObservableCollection<Pin> PinList
        {
            get;
            set;
        }

        // GPSの現在位置
        public BraneNix.Lib.Core.Position nowPos { get; set; }

        //
        //  位置情報・成り澄まし防止
        //
        public Position _TapPos;
        // GMapタッチデータ
        public Position TapPos
        {
            // Write-only. TapPosExec is async void and is not awaited, so the tapped position is
            // stored before the user answers the confirmation.
            set
            {
                TapPosExec(value);
                SetProperty(ref _TapPos, value);
            }
        }

        public async void TapPosExec(Position pos)
        {
            // After confirmation only the first pin and the diary's Lat/Lng move;
            // LatOriginal/LngOriginal stay, so the edit remains detectable and fakingFlg is set.
            // Without a pin nothing changes and a failure alert is shown.
            if (await Dialog.DisplayAlertAsync("位置情報アラート", "位置情報を変更します。\r\nよろしいですか？\r\n\r\n位置情報の更新履歴は、保存されます。", "OK", "キャンセル"))
            {
                if (PinList.Any())
                {
                    PinList.First().Position = pos;
                    DiaryData.Lat = pos.Latitude;
                    DiaryData.Lng = pos.Longitude;
                    PinChanged?.Invoke(this, new EventArgs());
                    fakingFlg = true;
                }
                else
                {
                    await Dialog.DisplayAlertAsync("位置情報アラート", "位置情報を変更できませんでした。", "OK");
                }
            }
        }

        /// <summary>
        ///  map page parameter
        /// </summary>
        public DiaryMapViewModel.DiaryMapParams MapParam { get; set; }

        /// <summary>
        /// For trap setting the default place name is "場所" + entry date as "MM/dd_" + a two-digit
        /// counter; with 2 trap settings already today SetTrapCount gives 3 and the suffix is "03".
        /// </summary>
        public void EntryDateChanged()
        {
            if (DiaryData.ActionTypeEnum == ActionType.TrapSetting)
            {
                SetupLocationNameDefault = "場所" + DiaryData.EntryDate.ToString("MM/dd_") + SetTrapCount().ToString("0#");
            }
        }

        //
        // 前のページに戻る
        //
        private DelegateCommand _GoBack;
        public DelegateCommand GoBack =>
            _GoBack ?? (_GoBack = new DelegateCommand(async () => await GoBackExec()));

        /// <summary>
        /// Confirms discarding and returns to the caller. The parameters depend on FromView; an
        /// unrecognised caller gets only OutParamName.
        /// </summary>
        public async Task GoBackExec()
        {
            // Shared re-entry guard: while any command runs, a second tap returns at once. The
            // flag is cleared at the end even when an exception was swallowed.
            if (isNotOperation)
            {
                return;
            }

            isNotOperation = true;
            try
            {
                if (await Dialog.DisplayAlertAsync(
                            "保存アラート",
                            "編集中の内容が破棄されます。\r\nよろしいですか？",
                            "OK", "キャンセル")
                    )
                {
                    var param = new NavigationParameters();
                    param.Add(OutParamName, "NewDateLoad");

                    if (FromView.ToLower() == "diarylist")
                    {
                        param.Add("FromView", "DiaryCreate");
                        param.Add("GoBackTo", "DiaryList");
                    }

                    if (FromView.ToLower() == "diarysettrapselec")
                    {
                        param.Add("FromView", "DiaryCreate");
                        param.Add("GoBackTo", "DiarySetTrapSelec");
                    }

                    if (FromView.ToLower() == "workdiarylist")
                    {
                        param.Add("FromView", "DiaryCreate");
                        // Returning to the work-diary list hands the gallery record back so that
                        // list can rebuild its view.
                        param.Add("SetTrapGalleryData", DiarySetTrapGalleryData);
                        param.Add("GoBackTo", "WorkDiaryList");
                    }

                    if (FromView.ToLower() == "diarymap")
                    {
                        // The map caller gets its own map parameters back, when it supplied any.
                        if (MapParam != null)
                        {
                            param.Add("MapParam", MapParam);
                        }
                        param.Add("FromView", "DiaryCreate");
                        param.Add("GoBackTo", "DiaryMap");
                    }

                    await Nav.GoBackAsync(param, true, false);
                }
            }
            catch
            {
                ;
            }

            isNotOperation = false;

        }


        //
        // QRコード
        //
        string _qrcode;
        public string QRCode
        {
            get
            {
                return _qrcode;
            }
            set {
                // Codes of 17 or more characters yield a 12-character short form starting at index
                // 3. For a 20-character code that is characters 4 to 15. Shorter codes give "".
                // Initialize coalesces null to "" before the first read.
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
            get => _qrcode_s;
            set => SetProperty(ref _qrcode_s, value);
        }

        private DelegateCommand _QRCodeRead;
        /// <summary>
        /// Opens the scanner page. The scanned value comes back in OnNavigatedTo as the "QRCode"
        /// parameter and is written into the catch record.
        /// </summary>
        public DelegateCommand QRCodeRead =>
            _QRCodeRead ?? (_QRCodeRead = new DelegateCommand(async () => await QRCodeExec()));

        // QRコード読み取りコマンド
        // ページ遷移
        //
        private async Task QRCodeExec()
        {
            if (isNotOperation)
            {
                return;
            }

            isNotOperation = true;
            try
            {
                var Param = new NavigationParameters();
                await Nav.NavigateAsync("QRScanPage");
            }
            catch
            {
                ;
            }

            isNotOperation = false;
        }

        private DelegateCommand _QRClear;
        public DelegateCommand QRClear =>
            _QRClear ?? (_QRClear = new DelegateCommand(() => QRClearExec()));

        /// <summary>
        /// Clears the code in both the view model and the catch record (which must exist) and
        /// re-enables reading.
        /// </summary>
        private void QRClearExec()
        {
            QRCode = "";
            DiaryData.Catch.QRCode = "";
            QRReadFlg = true;
        }

        // QR読み取りチェック
        private bool _QRReadFlg = false;
        /// <summary>
        /// True while no code is stored; OnNavigatedTo recomputes it from QRCode after each
        /// navigation.
        /// </summary>
        public bool QRReadFlg
        {
            get => _QRReadFlg;
            set => SetProperty(ref _QRReadFlg, value);
        }

        
        private DelegateCommand _LocationCreate;
        public DelegateCommand LocationCreate =>
            _LocationCreate ?? (_LocationCreate = new DelegateCommand(async () => await LocationCreateExec()));

        // 現在位置取得
        private async Task LocationCreateExec()
        {
            if (isNotOperation)
            {
                return;
            }

            isNotOperation = true;
            {
                // Coordinates (0, 0) are treated as a failed GPS read. On success the diary
                // coordinates are replaced and the map is rebuilt; the originals stay untouched,
                // so the change is flagged. The first pin is moved before ShowPins rebuilds the
                // list, so a pin must exist.
                var location = await PhotoUtil.getGPS(Dialog, AcrDialog, false);
                if (location.Latitude == 0 && location.Longitude == 0)
                {
                    await Dialog.DisplayAlertAsync("アラート", "GPS情報が取得できませんでした。", "OK");
                }
                else
                {
                    PinList.First().Position = new Position(location.Latitude, location.Longitude);
                    DiaryData.Lat = location.Latitude;
                    DiaryData.Lng = location.Longitude;
                    ShowPins();
                    mapDispFlg = true;
                    noMapLabeltDispFlg = false;
                    fakingFlg = true;
                    await Dialog.DisplayAlertAsync("確認", "現在のGPS位置データをセットしました。", "OK");
                }
            }

            isNotOperation = false;
        }

        private DelegateCommand _Save;
        public DelegateCommand Save =>
            _Save ?? (_Save = new DelegateCommand(async () => await SaveExec()));

        //
        //  情報登録
        //
        private async Task SaveExec()
        {
            if (isNotOperation)
            {
                return;
            }

            isNotOperation = true;

            // The device usage check returning "CA" sends the user to the login page with a
            // "DeviceUsageCheck" = "NG" parameter, and nothing is saved.
            if (DeviceUtil.DeviceUsageCheck() == "CA")
            {
                var param = new NavigationParameters();
                param.Add("DeviceUsageCheck", "NG");
                await Nav.NavigateAsync("/NavigationPage/Login", param);

                isNotOperation = false;
                return;
            }

            // The action type is taken from the picker key; all later branching in the save uses
            // this value.
            var actionType = (ActionType)Enum.ToObject(typeof(ActionType), _SelectedActionType.Key);
            var param2 = new NavigationParameters();

            // The loading overlay stays up for validation, storage and upload, and is disposed
            // before the final navigation.
            using (AcrDialog.Loading("データ保存中...", null, null, true, MaskType.Clear))
            {
                DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
                var userId = dataUtil.CurrentLoggedInInfo.UserId;
                var imageManager = new ImageManager(Config.UserFilePath(userId));

                var nowTime = TimeUtil.JstNow();

                try
                {
                    // A failed validation has already shown its toast; return without saving or
                    // navigating.
                    if (!InputCheck())      // 入力チェック
                    {
                        isNotOperation = false;
                        return;
                    }

                    // Previous-input defaults are stored before any database write, so they
                    // persist even if a later step fails.
                    InputDataSave();

                    // ☆☆☆ 登録時、共通で使用されるもの
                    List<MstTrap> retTrapList = new TrapModel(DiaryData.UserId, System.Guid.Empty).AddDefault(dataUtil.ConnectionString);

                    // QRチェック(捕獲は必ず行う)
                    if (actionType == ActionType.Catch)
                    {
                        // Catches must pass the QR check; otherwise a toast explains that the code
                        // is already used and the save stops.
                        if (!DiaryData.CheckQR(dataUtil.ConnectionString))
                        {
                            // Toast styling is set through global defaults, so it affects later
                            // toasts too; InputCheck and the error path set the same values.
                            ToastConfig.DefaultPosition = ToastPosition.Top;
                            ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(0xe7, 0x4c, 0x3c);
                            ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;
                            string msg = "指定のQRコードは、既に使用されています。";
                            AcrDialog.Toast(msg, TimeSpan.FromSeconds(5));
                            isNotOperation = false;
                            return;
                        }
                    }

                    _DiaryData.Trap = null;
                    // Device-local time is used for the Created/LastUpdated/DataTimestamp fields
                    // of the set-trap and work-diary records, while nowTime (JST) is passed to the
                    // Add/AddOrUpdate calls.
                    var nowtime2 = System.DateTime.Now;
                    switch (actionType)
                    {
                        case ActionType.Patrol:
                            DiaryData.Catch = null;
                            break;

                        case ActionType.Catch:
                            // 子どもは、わなの場合だけ
                            DiaryData.Catch.HasBaby = null;
                            DiaryData.Catch.TrapTimestamp = nowTime;
                            // Gun and Other catches carry no trap. A trap catch takes the oldest
                            // trap row whose TrapEnum equals the picker key, or Guid.Empty when
                            // none exists. AddTrapTBL later assigns a derived trap id after the
                            // diary row has been written.
                            if (DiaryData.Catch.ToolType == ToolType.Gun)
                            {
                                DiaryData.Catch.TrapId = System.Guid.Empty;
                            }
                            else if (DiaryData.Catch.ToolType == ToolType.Other)
                            {
                                DiaryData.Catch.TrapId = System.Guid.Empty;
                            }
                            else
                            {
                                // 検索タイミングに注意
                                //   わな登録完了後である必要がある。
                                var TrapModelList = retTrapList
                                .Where(d => d.TrapEnum == SelectedCatchTrapType.Key)
                                .OrderBy(d => d.CreatedTime);

                                if (TrapModelList.Any())
                                {
                                    DiaryData.Catch.TrapId = TrapModelList.First().TrapId;
                                }
                                else
                                {
                                    // あり得ないことだけど・・・
                                    DiaryData.Catch.TrapId = System.Guid.Empty;
                                }
                            }
                            break;

                        case ActionType.Discover:
                            DiaryData.Catch = null;
                            break;

                        case ActionType.TrapSetting:
                            DiaryData.Catch = null;
                            DiaryData.Trap = null;
                            // Trap-setting records copy location, photos and weather from the
                            // diary. The owner is the trimmed nickname, or "？？？" when it is blank.
                            DiarySetTrapData = new DiarySetTrapModel()
                            {
                                UserId = userId,
                                DiaryId = DiaryData.DiaryId,
                                IsRemoved = false,
                                IsLink = false,
                                EntryDate = DiaryData.EntryDate,
                                PhotoIdList = DiaryData.PhotoIdList,
                                Lat = DiaryData.Lat,
                                LatOriginal = DiaryData.LatOriginal,
                                Lng = DiaryData.Lng,
                                LngOriginal = DiaryData.LngOriginal,
                                SetupLocationName = SetupLocationName,
                                OwnerName = string.IsNullOrEmpty(dataUtil.CurrentLoggedInInfo.Nickname.Trim()) ? "？？？" : dataUtil.CurrentLoggedInInfo.Nickname.Trim(),
                                TrapType = (TrapType)SelectedSetTrapType.Key,
                                WeatherType = DiaryData.WeatherTypeEnum,
                                TrapId = null,
                                SenserStatus = null,
                                Memo = DiaryData.Memo,
                                Json = "",
                                CreatedTime = nowtime2,
                                LastUpdatedTime = nowtime2,
                                DeletedTime = null,
                                DataTimestamp = nowtime2
                            };
                            // An empty place name falls back to the generated default computed in
                            // EntryDateChanged or OnNavigatedTo.
                            if (string.IsNullOrEmpty(SetupLocationName))
                            {
                                DiarySetTrapData.SetupLocationName = SetupLocationNameDefault;
                            }

                            UserDefault info = dataUtil.CurrentUserDefault;
                            // User-default slot 0 stores the last set-trap type; OnNavigatedTo
                            // reads it back to preselect the picker, accepting either Int32 or
                            // Int64.
                            if (info.Default.ContainsKey(0))
                            {
                                info.Default[0] = SelectedSetTrapType.Key;
                            }
                            else
                            {
                                info.Default.Add(0, SelectedSetTrapType.Key);
                            }
                            dataUtil.CurrentUserDefault = info;
                            break;

                        case ActionType.WorkDiary:
                            DiaryData.Catch = null;
                            DiaryData.Trap = null;
                            DiaryData.CreatedTime = DiaryData.CreatedTime;
                            // EntryDate joins the diary date with the picked time. For EntryTime
                            // 07:30 the string parsed is the date as "yyyy/MM/dd" followed by "
                            // 07:30:00". A missing linked trap type falls back to Other.
                            TrapWorkDiaryData = new TrapWorkDiaryModel()
                            {
                                UserId = userId,
                                DiaryId = DiaryData.DiaryId,
                                WorkDiaryId = LinkDiaryId,
                                EntryDate = DateTime.Parse(DiaryData.EntryDate.ToString("yyyy/MM/dd") + " " + EntryTime.ToString()),
                                PhotoIdList = DiaryData.PhotoIdList,
                                Lat = DiaryData.Lat,
                                LatOriginal = DiaryData.LatOriginal,
                                Lng = DiaryData.Lng,
                                LngOriginal = DiaryData.LngOriginal,
                                TrapStatus = (TrapStatusType)SelectedTrapStatusType.Key,
                                AnimalType = (AnimalType)SelectedDiaryAnimalType.Key,
                                AnimalTypeDescription = DiaryData.AnimalTypeDescription,
                                CreaterName = string.IsNullOrEmpty(dataUtil.CurrentLoggedInInfo.Nickname.Trim()) ? "？？？" : dataUtil.CurrentLoggedInInfo.Nickname.Trim(),
                                WeatherType = DiaryData.WeatherTypeEnum,
                                Memo = DiaryData.Memo,
                                Json = "",
                                CreatedTime = nowtime2,
                                LastUpdatedTime = nowtime2,
                                DeletedTime = null,
                                DataTimestamp = nowtime2,
                                SetupLocationName = SetupLocationName_Link,
                                TrapOwnerName = TrapOwnerName,
                                TrapType = TrapType_BK ?? TrapType.Other
                            };
                            break;

                        case ActionType.MstTrap:
                            DiaryData.Catch = null;

                            // 新規わな！
                            if (IsNewtrap)
                            {
                                // A new trap gets a fresh id here. AddTrapTBL later checks
                                // IsNewtrap again to choose Add over Update.
                                _SelectedTrapData.TrapId = System.Guid.NewGuid();
                            }

                            // わな種類
                            try
                            {
                                // If conversion of the type key throws, the trap falls back to the
                                // Nawa type.
                                SelectedTrapData.TrapEnum = (TrapType)Enum.ToObject(typeof(TrapType), _SelectedTrapType.Key);
                            }
                            catch
                            {
                                SelectedTrapData.TrapEnum = TrapType.Nawa;
                            }
                            break;

                        default:
                            break;
                    }

                    // ☆☆☆ 登録時、共通で使用されるもの
                    if (actionType == ActionType.WorkDiary)
                    {
                        TrapWorkDiaryData.Add(nowTime, dataUtil.ConnectionString);
                    }
                    if(actionType == ActionType.TrapSetting)
                    {
                        DiarySetTrapData.AddOrUpdate(nowTime, dataUtil.ConnectionString);
                    }
                    // Both work diaries and trap settings set user-default slot 1 to true after
                    // their records are written.
                    if (actionType == ActionType.WorkDiary || actionType == ActionType.TrapSetting)
                    {
                        UserDefault info = dataUtil.CurrentUserDefault;
                        if (info.Default.ContainsKey(1))
                        {
                            info.Default[1] = true;
                        }
                        else
                        {
                            info.Default.Add(1, true);
                        }
                        dataUtil.CurrentUserDefault = info;
                    }
                    // Storage order: type-specific record, diary row, trap tables (which need the
                    // diary id for their links), then photo assignment flags.
                    DiaryData.AddOrUpdate(nowTime, dataUtil.ConnectionString);

                    AddTrapTBL(nowTime, dataUtil);

                    PhotoUpdate(dataUtil);
                }
                catch (Exception e)
                {
                    ToastConfig.DefaultPosition = ToastPosition.Top;
                    ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(0xe7, 0x4c, 0x3c);
                    ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;

                    string msg = e.Message;
                    AcrDialog.Toast(msg, TimeSpan.FromSeconds(5));
                    isNotOperation = false;
                    return;
                }

                // 
                // わなターミナル通知
                //
                try
                {
                    // Role and unsent-queue state is changed locally and written back in one go at
                    // the end; the diary id is always added to the update list.
                    var trapStatus = dataUtil.CurrentUserRoleInInfo;

                    // わな日誌一覧用
                    trapStatus.DiaryUpdateList.Add(DiaryData.DiaryId);

                    if (SelectedActionType.Key == (int)ActionType.WorkDiary)
                    {
                        // わな巡回
                        if (trapStatus.UserRole >= 4)
                        {
                            // Queued before the upload is attempted, so a failed or skipped upload
                            // leaves the id pending for a later send.
                            if(!trapStatus.WorkDiaryUnsentList.Contains((DiaryData.DiaryId)))
                            {
                                trapStatus.WorkDiaryUnsentList.Add((DiaryData.DiaryId));
                            }

                            // 共有中はその場で送信必須
                            if (DiarySetTrapGalleryData.IsLink ?? false)
                            {
                                try
                                {
                                    if (DeviceUtil.IsConnectingNetwork)
                                    {
                                        if (DeviceUtil.CheckConnectingNetwork())
                                        {
                                            // WorkDiaryUnsentListにIDを貯めている。
                                            var diaryIdsList = trapStatus.WorkDiaryUnsentList;
                                            var workDiaryModel = TrapWorkDiaryData.GetByDiaryIDList(
                                                diaryIdsList,
                                                dataUtil.ConnectionString,
                                                imageManager.PhotoDirPath)
                                                ;
                                            var retData = await new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey)
                                                .LinkWorkDiaryUploadList(workDiaryModel);

                                            // Success is only the exact string "true"; any other
                                            // reply is raised as an error so the alert branch
                                            // runs.
                                            if (retData != "true")
                                            {
                                                throw new Exception();
                                            }
                                            else
                                            {
                                                // 送信できたときには、先ほど追加したものを消去する。
                                                trapStatus.WorkDiaryUnsentList.Remove(DiaryData.DiaryId);
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception();
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception();
                                    }
                                }
                                catch
                                {
                                    await Dialog.DisplayAlertAsync(
                                        "アラート", "共有中の巡回日誌が送信出来ませんでした。\r\nネット環境の良い所でハンターゴーを起動すれば送信されます。", "OK");
                                }
                            }
                            else
                            {
                                // 未送信分をまとめて送信
                                try
                                {
                                    if (DeviceUtil.IsConnectingNetwork)
                                    {
                                        if (DeviceUtil.CheckConnectingNetwork())
                                        {
                                            var diaryIdsList = trapStatus.WorkDiaryUnsentList;
                                            var trapAllWorkDiaryModel = new TrapWorkDiaryModel();
                                            var workDiaryModel = trapAllWorkDiaryModel.GetByDiaryIDList(
                                                diaryIdsList,
                                                dataUtil.ConnectionString,
                                                imageManager.PhotoDirPath)
                                                ;
                                            var retData = await new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey)
                                                .LinkWorkDiaryUploadList(workDiaryModel);

                                            if (retData != "true")
                                            {
                                                throw new Exception();
                                            }
                                            else
                                            {
                                                trapStatus.WorkDiaryUnsentList = new List<Guid>();
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception();
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception();
                                    }
                                }
                                catch
                                {
                                    ;
                                }
                            }
                        }
                    }
                    else if (SelectedActionType.Key == (int)ActionType.TrapSetting)
                    {
                        // わな設置情報登録
                        try
                        {
                            // Trap settings are queued for roles 4 and above and uploaded singly.
                            // The reply is compared case-insensitively, and the id is dequeued
                            // only on success.
                            if (trapStatus.UserRole >= 4)
                            {
                                if (!trapStatus.SetTrapUnsentList.Contains(DiaryData.DiaryId))
                                {
                                    trapStatus.SetTrapUnsentList.Add(DiaryData.DiaryId);
                                }

                                if (DeviceUtil.IsConnectingNetwork)
                                {
                                    // TrapTerminal同期通知
                                    if (DeviceUtil.CheckConnectingNetwork())
                                    {
                                        var workDiaryModel = DiarySetTrapData.GetByDiaryID(DiarySetTrapData.DiaryId, dataUtil.ConnectionString, imageManager.PhotoDirPath, false)
                                        ;

                                        var retData = await new DataSyncApi(Config.WebApiBaseUrl, Config.ApiKey)
                                            .LinkSetTrapUpload(workDiaryModel);

                                        if (retData.ToLower() != "true")
                                        {
                                            throw new Exception();
                                        }
                                        else
                                        {
                                            trapStatus.SetTrapUnsentList.Remove(DiarySetTrapData.DiaryId);
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception();
                                    }
                                }
                                else
                                {
                                    throw new Exception();
                                }
                            }
                        }
                        catch
                        {
                            await Dialog.DisplayAlertAsync(
                                "アラート", "わな設置情報が送信出来ませんでした。\r\nネット環境の良い所でハンターゴーを起動すれば送信されます。", "OK");
                        }
                    }

                    // Persists the updated queues and update list, then builds the return
                    // parameters.
                    dataUtil.CurrentUserRoleInInfo = trapStatus;
                    param2.Add(OutParamName, "NewDateLoad");
                    // Unlike GoBackExec, a save from the diary list or map returns to the preview
                    // of the saved diary, and a save from the trap-select page goes on to the
                    // diary list.
                    if (FromView.ToLower() == "diarylist")
                    {
                        param2.Add("FromView", "DiaryCreate");
                        param2.Add("GoBackTo", "DiaryPreview");
                        param2.Add("DiaryId", DiaryData.DiaryId);
                    }

                    if (FromView.ToLower() == "diarysettrapselec")
                    {
                        param2.Add("FromView", "DiaryCreate");
                        param2.Add("GoBackTo", "DiaryList");
                    }

                    if (FromView.ToLower() == "workdiarylist")
                    {
                        param2.Add("FromView", "DiaryCreate");
                        param2.Add("SetTrapGalleryData", DiarySetTrapGalleryData);
                        param2.Add("GoBackTo", "WorkDiaryList");
                    }

                    if (FromView.ToLower() == "diarymap")
                    {
                        if (MapParam != null)
                        {
                            param2.Add("MapParam", MapParam);
                        }
                        param2.Add("FromView", "DiaryCreate");
                        param2.Add("GoBackTo", "DiaryPreview");
                        param2.Add("DiaryId", DiaryData.DiaryId);
                    }
                    trapStatus = null;
                }
                catch
                {
                    // Failures while notifying or building parameters are swallowed; the save
                    // itself is already stored.
                    ;
                }

                isNotOperation = false;
            }

            // Runs after the loading overlay is disposed. It is reached even if the notification
            // block threw, in which case the parameters may be incomplete.
            await Nav.GoBackAsync(param2);
        }

        //
        // 入力値を次回の初期値として保存
        //
        private void InputDataSave()
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            new ImageManager(Config.UserFilePath(dataUtil.CurrentLoggedInInfo.UserId));
            UserDefaultSettings defaultSwitchPos = dataUtil.UserDefaultData;

            switch (_DiaryData.ActionTypeEnum)
            {
                case ActionType.Catch:
                    if (defaultSwitchPos.Catch == null)
                    {
                        defaultSwitchPos.Catch = new Dictionary<string, object>();
                    }

                    // The free-text animal name is stored only when the input is shown and filled;
                    // otherwise the earlier saved description is kept.
                    if (ShowAnimalInput && !string.IsNullOrEmpty(DiaryData.Catch.AnimalTypeDescription))
                    {
                        defaultSwitchPos.Catch["AnimalTypeDescription"] = DiaryData.Catch.AnimalTypeDescription ?? "";
                    }

                    defaultSwitchPos.Catch["SelectedAnimalType"] = SelectedAnimalType.Key;
                    defaultSwitchPos.Catch["SelectedCatchTrapType"] = SelectedCatchTrapType.Key;
                    defaultSwitchPos.Catch["SelectedCatchDisposal"] = SelectedCatchDisposal.Key;
                    break;

                case ActionType.Discover:
                    if (defaultSwitchPos.Discover == null)
                    {
                        defaultSwitchPos.Discover = new Dictionary<string, object>();
                    }

                    if (ShowAnimalInput && !string.IsNullOrEmpty(DiaryData.AnimalTypeDescription))
                    {
                        defaultSwitchPos.Discover["AnimalTypeDescription"] = DiaryData.AnimalTypeDescription ?? "";
                    }

                    defaultSwitchPos.Discover["SelectedAnimalType"] = SelectedDiaryAnimalType.Key;
                    break;

                case ActionType.TrapSetting:
                    if (defaultSwitchPos.TrapSet == null)
                    {
                        defaultSwitchPos.TrapSet = new Dictionary<string, object>();
                    }

                    defaultSwitchPos.TrapSet["SelectedSetTrapType"] = SelectedSetTrapType.Key;
                    break;

                case ActionType.WorkDiary:
                    if (defaultSwitchPos.WorkDiary == null)
                    {
                        defaultSwitchPos.WorkDiary = new Dictionary<string, object>();
                    }

                    defaultSwitchPos.WorkDiary["SelectedTrapStatusType"] = SelectedTrapStatusType.Key;

                    if (ShowAnimalInput && !string.IsNullOrEmpty(DiaryData.AnimalTypeDescription))
                    {
                        defaultSwitchPos.WorkDiary["AnimalTypeDescription"] = DiaryData.AnimalTypeDescription ?? "";
                    }

                    defaultSwitchPos.WorkDiary["SelectedDiaryAnimalType"] = SelectedDiaryAnimalType.Key;
                    break;

                case ActionType.Patrol:
                    break;
            }

            dataUtil.UserDefaultData = defaultSwitchPos;
        }

        /// <summary>
        /// Collects every missing field into one message, each line ending in "\r\n". Patrol, trap
        /// setting and work diary have no required fields here.
        /// </summary>
        private bool InputCheck()
        {
            string warnChk = "";
            if (string.IsNullOrEmpty(SelectedActionType.Value))
            {
                warnChk += "「日誌種別」が、未設定です。\r\n";
            }
            else
            {
                switch ((ActionType)Enum.ToObject(typeof(ActionType), _SelectedActionType.Key))
                {
                    case ActionType.Patrol:
                        break;

                    case ActionType.TrapSetting:
                        break;

                    case ActionType.Catch:
                        if (string.IsNullOrEmpty(_SelectedAnimalType.Value))
                        {
                            warnChk += "「鳥獣種類」が、未設定です。\r\n";
                        }

                        if (string.IsNullOrEmpty(SelectedCatchTrapType.Value))
                        {
                            warnChk += "「" + TrapLabel + "」が、未設定です。\r\n";
                        }

                        if (string.IsNullOrEmpty(SelectedCatchDisposal.Value))
                        {
                            warnChk += "「捕獲後処理方法」が、未設定です。\r\n";
                        }
                        break;

                    case ActionType.Discover:
                        if (string.IsNullOrEmpty(_SelectedDiaryAnimalType.Value))
                        {
                            warnChk += "「鳥獣種類」が、未設定です。\r\n";
                        }

                        // Discover entries with an UnKnown animal also need the free-text name.
                        if ((_SelectedDiaryAnimalType.Key == (int)AnimalType.UnKnown) && string.IsNullOrEmpty(_DiaryData.AnimalTypeDescription))
                        {
                            warnChk += "「鳥獣名」が、未設定です。\r\n";
                        }
                        break;

                    case ActionType.MstTrap:     // わな登録
                        if (string.IsNullOrEmpty(_SelectedTrapType.Value))
                        {
                            warnChk += "「" + TrapLabel + "」が、未設定です。\r\n";
                        }

                        // Trap registration needs a trap choice. For the placeholder entry the new
                        // name must be non-empty and must not equal any name in OrigTrapList,
                        // including the placeholder's own name.
                        if (_SelectedTrapData == null)
                        {
                            warnChk += "「わな名称」が、未設定です。\r\n";
                        }
                        else if (_SelectedTrapData.TrapId == System.Guid.Empty)
                        {
                            if (string.IsNullOrEmpty(_NewTrapName))
                            {
                                warnChk += "「新規わな名称」が、未設定です。\r\n";
                            }

                            if (TrapNameCheck(_NewTrapName))
                            {
                                warnChk += "「新規わな名称」が、既に使用されています。\r\n";
                            }
                        }
                        break;

                    default:
                        break;
                }
            }

            if (!(string.IsNullOrEmpty(warnChk)))
            {
                ToastConfig.DefaultPosition = ToastPosition.Top;
                ToastConfig.DefaultBackgroundColor = System.Drawing.Color.FromArgb(0xe7, 0x4c, 0x3c);
                ToastConfig.DefaultMessageTextColor = System.Drawing.Color.White;

                // Drops the final "\r\n"; with two missing fields the toast shows two lines and no
                // trailing break.
                warnChk = warnChk.Substring(0, warnChk.Length - 2);
                AcrDialog.Toast(warnChk, TimeSpan.FromSeconds(3));
                return false;
            }
            return true;
        }

        private void PhotoUpdate(DataUtil dataUtil)
        {
            // Photos now attached but not yet assigned are marked and written. For an original set
            // {A, B} and a final set {B, C}, C is marked assigned and A is released below.
            _PhotoDataList.Where(d => !d.IsAssinged)
            .ToList().ForEach(PhotoData =>
            {
                PhotoData.IsAssinged = true;
                PhotoData.Update(dataUtil.ConnectionString);
            });

            OrigPhotoDataList.ForEach(PhotoData =>
            {
                if (_PhotoDataList.Where(d => d.PhotoId == PhotoData.PhotoId).ToList().Count == 0)
                {
                    PhotoData.IsAssinged = false;
                    PhotoData.Update(dataUtil.ConnectionString);
                }
            });
        }

        private DelegateCommand<object> _GoMapDetailCommand;
        public DelegateCommand<object> GoMapDetailCommand =>
            _GoMapDetailCommand ?? (_GoMapDetailCommand = new DelegateCommand<object>(async (o) => await GoMapDetailExec()));

        private async Task GoMapDetailExec()
        {
            try
            {
                // showChild is set at the end of OnNavigatedTo, so the preview opens only after
                // the page has finished loading.
                if (showChild)
                {
                    if (isNotOperation)
                    {
                        return;
                    }

                    isNotOperation = true;

                    var args = new Control.MapPreviewDialog.DialogArgs
                    {
                        Lat = _DiaryData.Lat,
                        Lng = _DiaryData.Lng,
                        Dialog = Dialog
                    };

                    await AiDialog.ShowAsync<MapPreviewDialog>(args);
                }
            }
            catch
            {
                ;
            }

            isNotOperation = false;
        }

        //
        // マップ切り替え
        //
        private DelegateCommand _GoMapSelectCommand;
        /// <summary>
        /// Toggles between street and hybrid map and keeps MapTypeIcon in step for the button
        /// image.
        /// </summary>
        public DelegateCommand GoMapSelectCommand =>
            _GoMapSelectCommand ?? (_GoMapSelectCommand = new DelegateCommand(() =>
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

        public async Task ImagePreview()
        {
            // The Guid.Empty entry is the placeholder thumbnail GetImagePathList adds when there
            // are no photos, so there is nothing to preview.
            if (SelectedImage.PhotoId == Guid.Empty)
            {
                return;
            }

            if (isNotOperation)
            {
                return;
            }

            isNotOperation = true;

            try
            {
                var args = new Control.PhotoPinchDialog.DialogArgs
                {
                    ImageFilePath = SelectedImage,
                    Dialog = Dialog
                };

                await AiDialog.ShowAsync<PhotoPinchDialog>(args);
            }
            catch
            {
                ;
            }

            isNotOperation = false;
            return;
        }

        private DelegateCommand _PhotoPick;
        public DelegateCommand PhotoPick =>

            _PhotoPick ?? (_PhotoPick = new DelegateCommand(async () =>
            {
                if (isNotOperation)
                {
                    return;
                }

                isNotOperation = true;
                var photoList = new List<System.Guid>();

                try
                {
                    // Copies the current photo ids, so the picker starts with them selected. A
                    // null list leaves the copy empty.
                    DiaryData.PhotoIdList?.ToList().ForEach(item =>
                    {
                        photoList.Add(item);
                    });
                }
                catch
                {
                    ;
                }

                try
                {
                    var Param = new PhotoPickViewModel.Param()
                    {
                        SelectedPhotoIdList = photoList
                    };
                    var navigationParams = new NavigationParameters();
                    navigationParams.Add(PhotoPickViewModel.InParamName, Param);
                    // The gallery record is sent along, and OnNavigatedTo reads it back as
                    // "DiarySetTrapGalleryData" on return.
                    navigationParams.Add("DiarySetTrapGalleryData", DiarySetTrapGalleryData);
                    await Nav.NavigateAsync("PhotoPick", navigationParams);
                }
                catch
                {
                    ;
                }

                isNotOperation = false;
            }));

        // 初期読み込み処理
        public async void Initialize(INavigationParameters parameters)
        {
            using (AcrDialog.Loading("しばらくお待ち下さい...", null, null, true, MaskType.Clear))
            {
                try
                {
                    // Runs on every call, ensuring QRCode is non-null before OnNavigatedTo
                    // compares it with "".
                    QRCode = QRCode ?? "";
                    QRReadFlg = true;

                    // Everything else runs only on a New navigation; the "DiaryModel" parameter is
                    // required there.
                    if (parameters.GetNavigationMode() == NavigationMode.New)
                    {
                        var dataUtil = new DataUtil(Config.DatabaseFilePath);
                        var userId = dataUtil.CurrentLoggedInInfo.UserId;
                        PinList = new ObservableCollection<Pin>();

                        DiaryModel ParamDiaryData = (DiaryModel)parameters["DiaryModel"];

                        if (parameters.ContainsKey("MapParam"))
                        {
                            MapParam = (DiaryMapViewModel.DiaryMapParams)parameters["MapParam"];
                        }

                        var TrapList = await GetTrapList(userId, dataUtil);
                        // The Guid.Empty placeholder at index 0 is how the trap pickers offer "new
                        // trap".
                        TrapList.Insert(0, new TrapModel(userId, Guid.Empty, "（新規わな）"));
                        OrigTrapList = TrapList;

                        if (ParamDiaryData.PhotoIdList == null)
                        {
                            ParamDiaryData.PhotoIdList = new List<System.Guid>();
                        }

                        // Photos are loaded and put into the diary's PhotoIdList order; the copy
                        // kept in OrigPhotoDataList lets PhotoUpdate release removed photos later.
                        PhotoDataList = PhotoDataListSort(ParamDiaryData, new PhotoModel().SearchPhotoIdList(userId, ParamDiaryData.PhotoIdList.ToList(), dataUtil.ConnectionString).ToList());
                        OrigPhotoDataList = new List<PhotoModel>(PhotoDataList);

                        EntryTime = TimeSpan.Parse("00:00");

                        // The entry date comes from the first photo's creation date, or from the
                        // JST clock when there are no photos. Only work diaries also take its hour
                        // and minute; other types keep 00:00.
                        if (PhotoDataList.Count > 0)
                        {
                            if (ParamDiaryData.ActionTypeEnum == ActionType.WorkDiary)
                            {
                                ParamDiaryData.EntryDate = PhotoDataList.FirstOrDefault().CreatedTime.Date;
                                EntryTime = TimeSpan.Parse(PhotoDataList.FirstOrDefault().CreatedTime.ToString("HH:mm"));
                            }
                            else
                            {
                                ParamDiaryData.EntryDate = PhotoDataList.FirstOrDefault().CreatedTime.Date;
                            }
                        }
                        else
                        {
                            var now = TimeUtil.JstNow();
                            if (ParamDiaryData.ActionTypeEnum == ActionType.WorkDiary)
                            {
                                ParamDiaryData.EntryDate = now.Date;
                                EntryTime = TimeSpan.Parse(now.ToString("HH:mm"));
                            }
                            else
                            {
                                // わな巡回以外
                                ParamDiaryData.EntryDate = TimeUtil.JstNow().Date;
                            }
                        }

                        DiaryData = ParamDiaryData;

                        // Set only after DiaryData is assigned, because the setters gated by
                        // IsInited write into it.
                        IsInited = true;

                        // An empty label takes the setter's fallback branch, setting the generic
                        // title without seeding any form.
                        SelectedActionType = new KeyValuePair<int, string>(value: "", key: 0);

                        ShowCatchForm = ShowDiscoverForm = ShowTrapForm = ShowPatrolForm = false;
                    }
                }
                catch (Exception err)
                {
                    var msg = err.Message;
                }
            }
        }

        //
        // 画面遷移時に起動
        //
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                var dataUtil = new DataUtil(Config.DatabaseFilePath);
                Guid userId = dataUtil.CurrentLoggedInInfo.UserId;

                NavigationMode Mode = parameters.GetNavigationMode();
                var defaultSwitchPos = dataUtil.CurrentUserDefault.Default;
                // Start value for the set-trap type. If it, or the value saved in slot 0, matches
                // nothing in SetTrapTypeList, the first entry is used.
                var TrapTypeDefault = (TrapType)2000;
                CatchData = null;
                if (defaultSwitchPos.ContainsKey(0))
                {
                    // The stored default may come back as Int32 or Int64, so both are accepted.
                    if (defaultSwitchPos[0] is Int32)
                    {
                        TrapTypeDefault = (TrapType)((Int32)defaultSwitchPos[0]);
                    }
                    if (defaultSwitchPos[0] is Int64)
                    {
                        TrapTypeDefault = (TrapType)((Int64)defaultSwitchPos[0]);
                    }
                }

                using (AcrDialog.Loading("データ取得中...", null, null, true, MaskType.Clear))
                {
                    if (Mode == NavigationMode.New)
                    {
                        // A New navigation resets the linked-gallery state, map flags and place
                        // names before the optional parameters are applied.
                        DiarySetTrapGalleryData = new SetTrapGalleryModel();
                        DiarySetTrapGalleryData.SetupLocationName = "";
                        mapDispFlg = false;
                        noMapLabeltDispFlg = false;
                        this.fakingFlg = false;

                        this.SetupLocationName = "";
                        this.SetupLocationName_Link = "";
                        LinkDiaryId = System.Guid.Empty;
                        if (parameters.ContainsKey("SetTrapGalleryData"))
                        {
                            // A work diary opened for a trap setting inherits its diary id, place
                            // name, owner and trap type (Other when missing).
                            DiarySetTrapGalleryData = (SetTrapGalleryModel)parameters["SetTrapGalleryData"];
                            LinkDiaryId = DiarySetTrapGalleryData.DiaryId;
                            SetupLocationName_Link = DiarySetTrapGalleryData.SetupLocationName;
                            TrapOwnerName = DiarySetTrapGalleryData.OwnerName;
                            TrapType_BK = DiarySetTrapGalleryData.TrapType ?? TrapType.Other;
                        }

                        if (parameters.ContainsKey("CatchData"))
                        {
                            CatchData = (DiaryModel)parameters["CatchData"];
                        }

                        var SetTrapType = SetTrapTypeList.Where(d => d.Key == (int)TrapTypeDefault).ToList();
                        if (SetTrapType.Any())
                        {
                            SelectedSetTrapType = SetTrapType.First();
                        }
                        else
                        {
                            SelectedSetTrapType = SetTrapTypeList.First();
                        }

                        if (parameters.ContainsKey("FromView"))
                        {
                            FromView = (string)parameters["FromView"];
                        }

                        if (parameters.ContainsKey("GoBackTo"))
                        {
                            GoBackTo = (string)parameters["GoBackTo"];
                        }
                        // Applied last, because SetActionType's work-diary branch depends on
                        // FromView and CatchData being set first.
                        if (parameters.ContainsKey("SelectedActionType"))
                        {
                            SelectedActionType = (KeyValuePair<int, string>)parameters["SelectedActionType"];
                        }
                    }
                    else if (Mode == NavigationMode.Back)       // 下位ページからの復帰
                    {
                        if (parameters.ContainsKey("DiarySetTrapGalleryData"))
                        {
                            DiarySetTrapGalleryData = (SetTrapGalleryModel)parameters["DiarySetTrapGalleryData"];
                        }
                        // 写真返却
                        if (parameters.ContainsKey(PhotoPickViewModel.PhotoPickGoBackParam))
                        {
                            // Photos returned from the picker replace both lists in picked order.
                            // A photo with no stored row still gets a thumbnail but no
                            // PhotoDataList entry.
                            var RootTime = TimeUtil.JstNow();
                            var PickPhotoList = ((PhotoPickViewModel.Param)parameters[PhotoPickViewModel.PhotoPickGoBackParam]).SelectedPhotoIdList.ToList();

                            var imageManager = new ImageManager(Config.UserFilePath(userId));

                            int OrigDiarySize = DiaryData.PhotoIdList.Count();
                            PhotoDataList.Clear();
                            ImagePathList.Clear();

                            // 捕獲日誌の登録写真を更新する
                            DiaryData.PhotoIdList = PickPhotoList;
                            if (DiaryData.PhotoIdList.Any())
                            {
                                var photoModelList = new PhotoModel().Get(userId, DiaryData.PhotoIdList, dataUtil.ConnectionString);

                                DiaryData.PhotoIdList.ToList().ForEach(photoId =>
                                {
                                    var retPhotoModel = photoModelList.Where(d => d.PhotoId == photoId);
                                    if (retPhotoModel.Any())
                                    {
                                        PhotoDataList.Add(retPhotoModel.First());
                                    }
                                    ImagePathList.Add(new ComplexPhotoId(userId, photoId, PhotoSize.S));
                                });

                                var f_photoModel = new PhotoModel().Get(userId, DiaryData.PhotoIdList.First(), dataUtil.ConnectionString);

                                if (f_photoModel != null)
                                {
                                    // Pins are rebuilt here only when the diary had no photos
                                    // before this pick.
                                    if (OrigDiarySize == 0)
                                    {
                                        // ここは写真を取ってきて、0からの時だけ
                                        ShowPins();
                                    }

                                    // The entry date follows the first picked photo; only work
                                    // diaries take its hour and minute, otherwise the time is
                                    // 00:00. With no photos picked, the current JST date and time
                                    // are used instead.
                                    DiaryData.EntryDate = f_photoModel.CreatedTime.Date;
                                    EntryTime = TimeSpan.Parse("00:00");
                                    if (DiaryData.ActionTypeEnum == ActionType.WorkDiary)
                                    {
                                        EntryTime = TimeSpan.Parse(f_photoModel.CreatedTime.ToString("HH:mm"));
                                    }
                                }
                            }
                            else
                            {
                                DiaryData.EntryDate = RootTime.Date;
                                EntryTime = TimeSpan.Parse("00:00");
                                if (DiaryData.ActionTypeEnum == ActionType.WorkDiary)
                                {
                                    EntryTime = TimeSpan.Parse(RootTime.ToString("HH:mm"));
                                }
                            }
                        }
                        else if (parameters.ContainsKey("QRCode"))
                        {
                            // Scanner result; the catch record must already exist.
                            DiaryData.Catch.QRCode = (string)parameters["QRCode"];
                            QRCode = DiaryData.Catch.QRCode;
                        }
                    }

                    if (QRCode == "")
                    {
                        QRReadFlg = true;
                    }
                    else
                    {
                        QRReadFlg = false;
                    }
                }
                // Runs on every navigation, so coordinates are recomputed from the first photo,
                // from CatchData, or from a fresh GPS read when there are no photos.
                ImagePathList = await GetImagePathList(userId, PhotoDataList, CatchData);
                // (0, 0) counts as no location, which hides the map and shows the no-map label.
                mapDispFlg = (DiaryData.Lat == 0 && DiaryData.Lng==0 ) ? false : true;
                noMapLabeltDispFlg = !mapDispFlg;
                if (DiaryData.LatOriginal==null && DiaryData.LngOriginal==null)
                {
                    this.fakingFlg = false;
                }
                else
                { 
                    // Flags a location that differs from the recorded original; missing originals
                    // compare as 0. When both originals are null the flag stays off.
                    this.fakingFlg = (DiaryData.Lat != DiaryData.LatOriginal.GetValueOrDefault() || DiaryData.Lng != DiaryData.LngOriginal.GetValueOrDefault())  ? true : false;
                }
                base.OnNavigatedTo(parameters);
            }
            catch (Exception err)
            {
                var errmsg = err.Message;
            }

            // Runs even if loading failed, so a trap-setting diary always gets a generated default
            // place name.
            if (DiaryData.ActionTypeEnum == ActionType.TrapSetting)
            {
                SetupLocationNameDefault = "場所" + DiaryData.EntryDate.ToString("MM/dd_") + SetTrapCount().ToString("0#");
            }

            // Enables the map preview and releases the command guard once loading has ended.
            showChild = true;

            isNotOperation = false;
        }

        private int SetTrapCount()
        {
            try
            {
                DataUtil dataUtil = new DataUtil(Config.DatabaseFilePath);
                // The next number for today's trap settings; any database error gives 1.
                return DiaryData.GetToDayTrapCount(dataUtil.ConnectionString) + 1;
            }
            catch
            {
                return 1;
            }
        }

        private void SetActionTitle(int Key)
        {
            switch (Key)
            {
                case (int)ActionType.Patrol:
                    Title = "見廻り日誌";
                    break;

                case (int)ActionType.Discover:
                    Title = "目撃日誌";
                    break;

                case (int)ActionType.Catch:
                    Title = "捕獲日誌";
                    break;

                case (int)ActionType.TrapSetting:
                    Title = "わな設置日誌";
                    break;

                case (int)ActionType.WorkDiary:
                    Title = "巡回日誌";
                    // Linked work diaries get "(共有)" appended to the title.
                    if (DiarySetTrapGalleryData.IsLink ?? false)
                    {
                        Title += "(共有)";
                    }
                    break;

                case (int)ActionType.MstTrap:
                    Title = "わな情報";
                    break;
            }
        }

        //
        // 画面から離れるときに発動
        //
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Reorders the loaded photos into the diary's id order and drops ids with no row. Ids [C,
        /// A] with rows [A, C] give [C, A].
        /// </summary>
        private List<PhotoModel> PhotoDataListSort(DiaryModel DiaryData, List<PhotoModel> origPhotoDataList)
        {
            var retPhotoDataList = new List<PhotoModel>();
            DiaryData.PhotoIdList.ToList().ForEach(PhotoId =>
            {
                var Element = (origPhotoDataList.Where(d => d.PhotoId == PhotoId)).FirstOrDefault();
                if (Element != null)
                {
                    retPhotoDataList.Add(Element);
                }
            });

            return retPhotoDataList;
        }

        private void SetActionType(int valueKey)
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);

            var userId = dataUtil.CurrentLoggedInInfo.UserId;
            var defaultSwitchPos = dataUtil.UserDefaultData;

            var actionType = (ActionType)Enum.ToObject(typeof(ActionType), valueKey);

            // Records the chosen type on the diary, then resets the animal fields to Other before
            // the type-specific defaults are applied.
            if (_DiaryData != null)
            {
                _DiaryData.ActionTypeEnum = actionType;
            }

            // 初期化
            IsTrapNameInput = false;

            SelectedDiaryAnimalType = new KeyValuePair<int, string>(
                key: (int)AnimalType.Other,
                value: Constant.AnimalTypeLabel[(int)AnimalType.Other]);

            DiaryData.AnimalTypeEnum = AnimalType.Other;
            DiaryData.AnimalTypeDescription = "";

            // 前回入力値による初期値
            int TrapTypeNo = (int)TrapType.Other;
            int AnimalNo = (int)AnimalType.Other;
            string AnimalDescription = "";
            int DisposalNo = (int)CatchDisposal.その他;
            int SetTrapTypeNo = (int)TrapType.Other;
            int TrapStatusNo = (int)TrapStatusType.Other;

            // Fallback items for each picker. They are looked up by the "Other" keys and used when
            // no saved default matches.
            var trapTypeItem = CatchTrapTypeList.Where(d => d.Key == TrapTypeNo).First();
            var animalTypeItem = AnimalTypeList.Where(d => d.Key == AnimalNo).First();
            var disposalItem = CatchDisposalList.Where(d => d.Key == DisposalNo).First();
            var setTrapTypeItem = SetTrapTypeList.Where(d => d.Key == SetTrapTypeNo).First();
            var trapStatusTypeItem = TrapStatusTypeList.Where(d => d.Key == TrapStatusNo).First();
            string Memo = "";

            switch (actionType)
            {
                case ActionType.Patrol:
                    ShowPatrolForm = true;
                    ShowSetTrapForm = WorkDiaryForm = IsNewtrap = ShowDiscoverForm = ShowCatchForm = ShowTrapForm = false;
                    break;

                case ActionType.Catch:
                    TrapLabel = "捕獲方法";
                    ShowCatchForm = true;
                    ShowSetTrapForm = WorkDiaryForm = IsNewtrap = ShowTrapForm = ShowDiscoverForm = ShowPatrolForm = false;
                    // A fresh catch record must exist before the catch pickers are set, since
                    // their setters write into it.
                    ClearCatchData();

                    if (defaultSwitchPos.Catch != null)
                    {
                        if (defaultSwitchPos.Catch.ContainsKey("SelectedCatchTrapType"))
                        {
                            // A saved value is used only when it converts to int and that key
                            // still exists in the list; otherwise the fallback stays.
                            if (int.TryParse(((long)defaultSwitchPos.Catch["SelectedCatchTrapType"]).ToString(), out TrapTypeNo) && CatchTrapTypeList.Where(d => d.Key == TrapTypeNo).Any())
                            {
                                trapTypeItem = CatchTrapTypeList.Where(d => d.Key == TrapTypeNo).First();
                            }
                        }

                        if (defaultSwitchPos.Catch.ContainsKey("SelectedAnimalType"))
                        {
                            if (int.TryParse(((long)defaultSwitchPos.Catch["SelectedAnimalType"]).ToString(), out AnimalNo) && AnimalTypeList.Where(d => d.Key == AnimalNo).Any())
                            {
                                animalTypeItem = AnimalTypeList.Where(d => d.Key == AnimalNo).First();
                            }
                        }

                        if (defaultSwitchPos.Catch.ContainsKey("AnimalTypeDescription"))
                        {
                            AnimalDescription = (string)defaultSwitchPos.Catch["AnimalTypeDescription"] ?? "";
                        }

                        if (defaultSwitchPos.Catch.ContainsKey("SelectedCatchDisposal"))
                        {
                            if (int.TryParse(((long)defaultSwitchPos.Catch["SelectedCatchDisposal"]).ToString(), out DisposalNo) && CatchDisposalList.Where(d => d.Key == DisposalNo).Any())
                            {
                                disposalItem = CatchDisposalList.Where(d => d.Key == DisposalNo).First();
                            }
                        }
                    }

                    // The trap type is set before the animal, and the saved description is applied
                    // after SelectedAnimalType runs.
                    SelectedCatchTrapType = trapTypeItem;
                    SelectedAnimalType = animalTypeItem;
                    this.DiaryData.Catch.AnimalTypeDescription = AnimalDescription;
                    SelectedCatchDisposal = disposalItem;
                    break;

                case ActionType.Discover:
                    ShowDiscoverForm = true;
                    ShowSetTrapForm = WorkDiaryForm = IsNewtrap = ShowCatchForm = ShowPatrolForm = ShowTrapForm = false;

                    if (defaultSwitchPos.Discover != null)
                    {
                        if (defaultSwitchPos.Discover.ContainsKey("SelectedAnimalType"))
                        {
                            if (int.TryParse(((long)defaultSwitchPos.Discover["SelectedAnimalType"]).ToString(), out AnimalNo) && AnimalTypeList.Where(d => d.Key == AnimalNo).Any())
                            {
                                animalTypeItem = AnimalTypeList.Where(d => d.Key == AnimalNo).First();
                            }
                        }

                        if (defaultSwitchPos.Discover.ContainsKey("AnimalTypeDescription"))
                        {
                            AnimalDescription = (string)defaultSwitchPos.Discover["AnimalTypeDescription"] ?? "";
                        }
                    }

                    SelectedDiaryAnimalType = animalTypeItem;
                    DiaryData.AnimalTypeDescription = AnimalDescription;
                    break;

                case ActionType.TrapSetting:
                    TrapLabel = "わな設置";
                    ShowSetTrapForm = true;
                    IsNewtrap = false;
                    WorkDiaryForm = ShowCatchForm = ShowPatrolForm = ShowDiscoverForm = false;
                    ClearTrapData();
                    if (defaultSwitchPos.TrapSet != null && defaultSwitchPos.TrapSet.ContainsKey("SelectedSetTrapType"))
                    {
                        if (int.TryParse(((long)defaultSwitchPos.TrapSet["SelectedSetTrapType"]).ToString(), out SetTrapTypeNo) && SetTrapTypeList.Where(d => d.Key == SetTrapTypeNo).Any())
                        {
                            setTrapTypeItem = SetTrapTypeList.Where(d => d.Key == SetTrapTypeNo).First();
                        }
                    }
                    SelectedSetTrapType = setTrapTypeItem;
                    break;

                case ActionType.WorkDiary:
                    TrapLabel = "わな巡回日誌";
                    WorkDiaryForm = true;
                    IsNewtrap = false;
                    ShowSetTrapForm = ShowCatchForm = ShowPatrolForm = ShowDiscoverForm = false;
                    ClearTrapData();
                    // For work diaries trapTypeItem is reused to hold the trap-status selection,
                    // starting from the Other status.
                    trapTypeItem = trapStatusTypeItem;
                    // Work diaries not opened from the trap-select page restore the last status
                    // and animal. The saved free-text name is kept only when the restored animal
                    // is UnKnown.
                    if (FromView.ToLower() != "diarysettrapselec")
                    {
                        if (defaultSwitchPos.WorkDiary != null)
                        {
                            if (defaultSwitchPos.WorkDiary.ContainsKey("SelectedTrapStatusType"))
                            {
                                if (int.TryParse(((long)defaultSwitchPos.WorkDiary["SelectedTrapStatusType"]).ToString(), out TrapTypeNo) && TrapStatusTypeList.Where(d => d.Key == TrapTypeNo).Any())
                                {
                                    trapTypeItem = TrapStatusTypeList.Where(d => d.Key == TrapTypeNo).First();
                                }
                            }

                            if (defaultSwitchPos.WorkDiary.ContainsKey("SelectedDiaryAnimalType"))
                            {
                                if (int.TryParse(((long)defaultSwitchPos.WorkDiary["SelectedDiaryAnimalType"]).ToString(), out AnimalNo) && AnimalTypeList.Where(d => d.Key == AnimalNo).Any())
                                {
                                    animalTypeItem = AnimalTypeList.Where(d => d.Key == AnimalNo).First();
                                }
                            }

                            if (defaultSwitchPos.WorkDiary.ContainsKey("AnimalTypeDescription"))
                            {
                                if (defaultSwitchPos.WorkDiary["AnimalTypeDescription"] == null)
                                {
                                    AnimalDescription = "";
                                }
                                else if (AnimalNo == (int)AnimalType.UnKnown)
                                {
                                    AnimalDescription = (string)defaultSwitchPos.WorkDiary["AnimalTypeDescription"];
                                }
                                else
                                {
                                    AnimalDescription = "";
                                }
                            }
                        }
                    }
                    else
                    {
                        int TrapStatus_No = (int)TrapStatusType.Other;
                        int AnimalType_No = (int)AnimalType.Other;
                        int Weather_No = 0;
                        KeyValuePair<int, string> WeatherType_KV = new KeyValuePair<int, string>(value: "", key: 0);
                        // Opened from the trap-select page: a passed catch diary sets the Dangrous
                        // status, copies animal, weather and memo, and keeps the description only
                        // for UnKnown. Without one, Other status and animal and an empty weather
                        // are used.
                        if (CatchData != null)
                        {
                            if (CatchData.Catch != null)
                            {
                                TrapStatus_No = (int)TrapStatusType.Dangrous;
                                AnimalType_No = (int)CatchData.Catch.AnimalType;
                                if (AnimalType_No == (int)AnimalType.UnKnown)
                                {
                                    AnimalDescription = CatchData.Catch.AnimalTypeDescription ?? "";
                                }
                                else
                                {
                                    AnimalDescription = "";
                                }
                            }
                            if (CatchData.WeatherTypeEnum != null)
                            {
                                Weather_No = (int)CatchData.WeatherTypeEnum;
                            }

                            Memo = CatchData.Memo;
                        }

                        if (TrapStatusTypeList.Where(d => d.Key == TrapStatus_No).Any())
                        {
                            trapTypeItem = TrapStatusTypeList.Where(d => d.Key == TrapStatus_No).First();
                        }
                        if (AnimalTypeList.Where(d => d.Key == AnimalType_No).Any())
                        {
                            animalTypeItem = AnimalTypeList.Where(d => d.Key == AnimalType_No).First();
                        }
                        if (WeatherTypeList.Where(d => d.Key == Weather_No).Any())
                        {
                            WeatherType_KV = WeatherTypeList.Where(d => d.Key == Weather_No).First();
                        }
                        SelectedWeatherType = WeatherType_KV;
                    }

                    SelectedTrapStatusType = trapTypeItem;
                    SelectedDiaryAnimalType = animalTypeItem;
                    DiaryData.AnimalTypeDescription = AnimalDescription;
                    break;

                case ActionType.MstTrap:
                    TrapLabel = "わな登録";
                    IsNewtrap = ShowTrapForm = true;
                    WorkDiaryForm = ShowSetTrapForm = ShowCatchForm = ShowPatrolForm = ShowDiscoverForm = false;
                    ClearTrapData();
                    break;

                default:
                    break;
            }

            // Applied for every type; the memo is empty unless the work-diary branch copied one
            // from CatchData.
            DiaryData.Memo = Memo;
        }

        private void ClearCatchData()
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;

            // Replaces any existing catch data with a new record for the current user and this
            // diary, then mirrors its default animal and disposal in the pickers.
            DiaryData.Catch = new DiaryCatchModel(userId, _DiaryData.DiaryId);

            // Empty label, so the intent setter falls back to 1 (see SelectedCatchIntent).
            SelectedCatchIntent = new KeyValuePair<int, string>(value: "", key: 0);

            int No = (int)DiaryData.Catch.AnimalType;
            SelectedAnimalType = new KeyValuePair<int, string>(key: No, value: Constant.AnimalTypeLabel[No]);

            int No2 = (int)DiaryData.Catch.CatchDisposalEnum;
            SelectedCatchDisposal = new KeyValuePair<int, string>(key: No2, value: Constant.CatchDisposalLabel[No2]);

            // Index 2 leaves IsChild null and sets Gender value 0 (see IsAdultIndex and
            // AnimalGender).
            IsAdultIndex = 2;
            AnimalGender = 2;
        }

        private void ClearTrapData()
        {
            SelectedTrapData = null;
        }

        private async Task<List<TrapModel>> GetTrapList(Guid userId, DataUtil dataUtil)
        {
            return await new TrapModel().GetAll(userId, dataUtil.ConnectionString);
        }

        //  わな名称チェック　です。
        private bool TrapNameCheck(string NewTrapName)
        {
            // Exact, case-sensitive match on trap name against all known traps, including the
            // placeholder.
            if (OrigTrapList.Where(d => d.TrapName == NewTrapName).Any())
            {
                return true;
            }
            return false;
        }

        private async Task<ObservableCollection<ComplexPhotoId>> GetImagePathList(Guid userId, List<PhotoModel> PhotoList, DiaryModel CatchData_W)
        {
            var imageManager = new ImageManager(Config.UserFilePath(userId));

            ObservableCollection<ComplexPhotoId> list = new ObservableCollection<ComplexPhotoId>();

            PhotoModel Photo = new PhotoModel();
            // Without photos the list gets a Guid.Empty placeholder and the position comes from
            // GPS. Original and current coordinates are made equal, so the location is not flagged
            // as changed.
            if (!PhotoList.Any())
            {
                list.Add(new ComplexPhotoId(userId, Guid.Empty, PhotoSize.S));
                nowPos = await GetPosition(userId);

                DiaryData.Lat = nowPos.Lat;
                DiaryData.Lng = nowPos.Lng;
                DiaryData.LatOriginal = nowPos.Lat;
                DiaryData.LngOriginal = nowPos.Lng;

                Photo.Timestamp = TimeUtil.JstNow();
                Photo.PhotoId = Guid.Empty;
            }
            else
            {
                PhotoList.ForEach(PhotoData =>
                {
                    list.Add(new ComplexPhotoId(userId, PhotoData.PhotoId, PhotoSize.S));
                });

                if (list.Count > 0)
                {
                    Photo = PhotoList.First();

                    // With photos the coordinates come from CatchData when it was passed,
                    // otherwise from the first photo.
                    if (CatchData_W != null)
                    {// 共有わな情報で捕獲・目撃日誌から来た場合、わな情報を復元する
                        DiaryData.Lat = CatchData_W.Lat;
                        DiaryData.Lng = CatchData_W.Lng;
                        DiaryData.LatOriginal = CatchData_W.LatOriginal;
                        DiaryData.LngOriginal = CatchData_W.LngOriginal;
                    }
                    else
                    {
                        DiaryData.Lat = Photo.Lat;
                        DiaryData.Lng = Photo.Lng;
                        DiaryData.LatOriginal = (double)Photo.Lat;
                        DiaryData.LngOriginal = (double)Photo.Lng;
                    }
                }
            }

            // Pin表示用
            ShowPins();

            return list;
        }

        private void ShowPins()
        {
            var dataUtil = new DataUtil(Config.DatabaseFilePath);
            var userId = dataUtil.CurrentLoggedInInfo.UserId;

            Guid PhotoId = Guid.Empty;
            // The pin is tagged with the first photo id, or Guid.Empty when there are no photos.
            if (DiaryData.PhotoIdList != null && DiaryData.PhotoIdList.Any())
            {
                PhotoId = DiaryData.PhotoIdList.First();
            }

            PhotoModel _ImagePath = new PhotoModel(userId, PhotoId);

            _ImagePath.Lat = DiaryData.Lat;
            _ImagePath.Lng = DiaryData.Lng;

            var j = new ObservableCollection<BraneNix.Lib.Core.Position>();

            var Pins = new ObservableCollection<Pin>();

            Pins.Add(new Pin
            {
                Label = _ImagePath.Timestamp.ToString("yyyy.MM.dd HH:mm:ss"),
                Tag = _ImagePath.PhotoId,
                Position = new Position(_DiaryData.Lat, _DiaryData.Lng),
                Icon = MarkrIconBitmap[0]
            });
            j.Add(new BraneNix.Lib.Core.Position(_DiaryData.Lat, _DiaryData.Lng));

            //詳細投稿地点の表示用計算
            var point = MapUtil.CalcLimits(MapUtil.MergePoints(j, null)).ToList();

            var mapPosList = new ObservableCollection<Position>();
            point.ForEach(pos =>
            {
                mapPosList.Add(new Position(pos.Lat, pos.Lng));
            });

            var rr = MapSpan.FromBounds(Bounds.FromPositions(mapPosList));
            // Regions with a radius under 1 km are widened to 3 km around the same centre; a
            // single point gives zero-size bounds and so always ends at 3 km.
            if (rr.Radius.Meters < Distance.FromKilometers(1).Meters)
            {
                // 半径3km
                rr = MapSpan.FromCenterAndRadius(rr.Center, Distance.FromKilometers(3));
            }

            Region = rr;

            // The bound collection is cleared and refilled in place rather than replaced, so the
            // view's existing binding sees the new pin.
            PinList.Clear();
            Pins.ToList().ForEach(item =>
            {
                PinList.Add(item);
            });

            PinChanged?.Invoke(this, new EventArgs());
        }

        private void AddTrapTBL(DateTime nowTime, DataUtil dataUtil)
        {
            var actionType = (ActionType)Enum.ToObject(typeof(ActionType), _SelectedActionType.Key);

            // Only trap-based catches and trap registration touch the trap tables; gun and other
            // catches return without writes.
            if (actionType == ActionType.Catch)
            {
                int TrapTypeNo = SelectedCatchTrapType.Key;
                if (DiaryData.Catch.ToolType == ToolType.Gun || DiaryData.Catch.ToolType == ToolType.Other)
                {
                    return;
                }
                // わな情報
                var strId = Guid.Empty.ToString();

                // The trap id is derived from the type key by replacing the last digit of the
                // empty Guid string. Key 3 gives 00000000-0000-0000-0000-000000000003.
                DiaryData.Catch.TrapId = new Guid(strId.Substring(0, strId.Length - 1) + TrapTypeNo.ToString());
                var TrapModel = new TrapModel(DiaryData.Catch.UserId, DiaryData.Catch.TrapId.Value, SelectedCatchTrapType.Value)
                {
                    PhotoIdList = new List<Guid>()
                };

                // わな種類アイコン
                try
                {
                    // If converting the key to a trap type throws, the Nawa icon is used.
                    TrapModel.TrapEnum = (TrapType)Enum.ToObject(typeof(TrapType), TrapTypeNo);
                }
                catch
                {
                    TrapModel.TrapEnum = TrapType.Nawa;
                }

                TrapModel.Memo = "";
                TrapModel.SerialNo = "";

                // Written with a new empty history record, then linked to this diary.
                TrapModel.Update(new TrapHistoryModel(), nowTime, dataUtil.ConnectionString, false);

                TrapModel.AddDiaryTrap(_DiaryData.DiaryId, dataUtil.ConnectionString);
            }
            else if (actionType == ActionType.MstTrap)
            {
                // Registration copies the edited name and the diary photos. The history entry is
                // assigned from the selected trap and given the diary position before Add (new
                // trap, made visible) or Update.
                _SelectedTrapData.TrapName = NewTrapName;
                // わな情報
                _SelectedTrapData.PhotoIdList = _DiaryData.PhotoIdList.ToList();

                if (IsNewtrap)
                {
                    _SelectedTrapData.IsVisibled = true;

                    TrapHistoryModel trapHistory = _SelectedTrapData;
                    trapHistory.Lat = _DiaryData.Lat;
                    trapHistory.Lng = _DiaryData.Lng;
                    _SelectedTrapData.Add(trapHistory, nowTime, dataUtil.ConnectionString, true);
                }
                else
                {
                    TrapHistoryModel trapHistory = _SelectedTrapData;
                    trapHistory.Lat = _DiaryData.Lat;
                    trapHistory.Lng = _DiaryData.Lng;
                    _SelectedTrapData.Update(trapHistory, nowTime, dataUtil.ConnectionString, true);
                }

                _SelectedTrapData.AddDiaryTrap(_DiaryData.DiaryId, dataUtil.ConnectionString);
            }
        }

        // 現在位置を得る
        //
        // Xamarin.Essentials
        private async Task<BraneNix.Lib.Core.Position> GetPosition(Guid userId)
        {
            // Starts at (0, 0), which is returned when GPS is unavailable; callers treat (0, 0) as
            // no location.
            Location loc = new Location(0, 0, DateTime.Now);
            if (!await DeviceUtil.GpsDeviceStatus())
            {
                await Dialog.DisplayAlertAsync("アラート", "GPSにアクセスできません\r\n設定を見直してください。\r\n位置情報は、ダミーが設定されます", "OK");
            }
            else
            {
                // 位置情報取得
                loc = await PhotoUtil.getGPS(Dialog, AcrDialog, false);
                // A successful read that still yields (0, 0) is reported as a failed measurement
                // but returned unchanged.
                if (loc.Latitude == 0 && loc.Longitude == 0)
                {
                    await Dialog.DisplayAlertAsync("アラート", "位置を測定できませんでした。", "OK");
                }
            }

            return new BraneNix.Lib.Core.Position(
                loc.Latitude,
                loc.Longitude);
        }

        //
        // マーカー画像読み込み
        //
        private List<BitmapDescriptor> LoadBitmapDescriptors()
        {
            TypeInfo type = this.GetType().GetTypeInfo();
            Assembly assembly = type.Assembly;

            List<BitmapDescriptor> ret = new List<BitmapDescriptor>();
            // Each marker is read from an embedded resource stream in MarkerAssets order, so index
            // 0 is the first asset.
            ret.AddRange(MarkerAssets.Select(fileName => BitmapDescriptorFactory.FromStream(GetResourceStream(fileName), fileName)));
            return ret;
        }

        private Stream GetResourceStream(string fileName)
        {
            var assembly = this.GetType().GetTypeInfo().Assembly;

            // Resource names must be the full manifest names shown in MarkerAssets; a null name is
            // looked up as "".
            var stream = assembly.GetManifestResourceStream(fileName ?? "");

            return stream;
        }
    }
}
