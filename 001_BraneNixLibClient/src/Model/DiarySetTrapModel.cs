/*
 * Holds one trap-setting diary entry as a bindable object. Each property keeps its value in a
 * backing field and reports the assignment through PropertyChanged, so a bound view can refresh.
 * Create fills a new entry with empty strings, zero coordinates, an empty Guid list and UtcNow
 * stamps, while the constructors set only the two ids. FillComplexPhotoIdList derives
 * ComplexPhotoIdList from PhotoIdList and UserId, so it has to run after both are set and again
 * whenever either changes. Clone hands copying to TypeUtil.DeepCopy, and DeserializeList parses a
 * JSON array into SetTrapGalleryModel items rather than into instances of this class.
 */
using BraneNix.Lib.Core;
using BraneNix.Lib.Core.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BraneNix.Lib.Client.Model
{

    /// <summary>
    /// Every property below follows one pattern. The field is written only when the new value
    /// differs, but OnPropertyChanged runs on every set, so listeners are told about assignments of
    /// an equal value too.
    /// </summary>
    [Serializable]
    public class DiarySetTrapModel : INotifyPropertyChanged
    {
        /// <summary>
        /// UserId is also stamped into each ComplexPhotoId by FillComplexPhotoIdList. Changing it
        /// later leaves the existing ComplexPhotoIdList holding the old id until that method runs
        /// again.
        /// </summary>
        private Guid _UserId;
        public Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                if (_UserId != value)
                {
                    _UserId = value;
                }
                OnPropertyChanged("UserId");
            }
        }

        private Guid _DiaryId;
        public Guid DiaryId
        {
            get
            {
                return _DiaryId;
            }
            set
            {
                if (_DiaryId != value)
                {
                    _DiaryId = value;
                }
                OnPropertyChanged("DiaryId");
            }
        }

        /// <summary>
        /// IsRemoved and ReMoveDate are set independently, and nothing in this class clears or
        /// fills one when the other changes.
        /// </summary>
        private bool _IsRemoved;
        public bool IsRemoved
        {
            get
            {
                return _IsRemoved;
            }
            set
            {
                if (_IsRemoved != value)
                {
                    _IsRemoved = value;
                }
                OnPropertyChanged("IsRemoved");
            }
        }

        /// <summary>
        /// Because IsLink is nullable it has three states. Create sets it to false, while either
        /// constructor leaves it null.
        /// </summary>
        private Boolean? _IsLink;
        public Boolean? IsLink
        {
            get
            {
                return _IsLink;
            }
            set
            {
                if (_IsLink != value)
                {
                    _IsLink = value;
                }
                OnPropertyChanged("IsLink");
            }
        }

        /// <summary>
        /// Create fills EntryDate, CreatedTime, LastUpdatedTime and DataTimestamp from separate
        /// DateTime.UtcNow calls, so the four values can differ by a few ticks instead of sharing
        /// one instant.
        /// </summary>
        private DateTime _EntryDate;
        public DateTime EntryDate
        {
            get
            {
                return _EntryDate;
            }
            set
            {
                if (_EntryDate != value)
                {
                    _EntryDate = value;
                }
                OnPropertyChanged("EntryDate");
            }
        }

        private DateTime? _ReMoveDate;
        public DateTime? ReMoveDate
        {
            get
            {
                return _ReMoveDate;
            }
            set
            {
                if (_ReMoveDate != value)
                {
                    _ReMoveDate = value;
                }
                OnPropertyChanged("ReMoveDate");
            }
        }

        /// <summary>
        /// The setter compares by reference. Assigning a different collection that holds the same
        /// ids still writes the field and notifies, while adding to or removing from the current
        /// list raises no event. This is the input that FillComplexPhotoIdList reads.
        /// </summary>
        private IEnumerable<Guid> _PhotoIdList;
        public IEnumerable<Guid> PhotoIdList
        {
            get
            {
                return _PhotoIdList;
            }
            set
            {
                if (_PhotoIdList != value)
                {
                    _PhotoIdList = value;
                }
                OnPropertyChanged("PhotoIdList");
            }
        }

        /// <summary>
        /// Create does not assign Files, so an entry built by Create or by either constructor has a
        /// null Files until a caller sets it.
        /// </summary>
        private IEnumerable<PhotoFileName> _Files;
        public IEnumerable<PhotoFileName> Files
        {
            get
            {
                return _Files;
            }
            set
            {
                if (_Files != value)
                {
                    _Files = value;
                }
                OnPropertyChanged("Files");
            }
        }

        /// <summary>
        /// The getter never returns null. On the first read of a null field it stores a new empty
        /// list, so assigning null turns into an empty list at the next read. Unlike the other
        /// setters, this one writes without an equality check.
        /// </summary>
        private IEnumerable<ComplexPhotoId> _ComplexPhotoIdList;
        public IEnumerable<ComplexPhotoId> ComplexPhotoIdList
        {
            get
            {
                return _ComplexPhotoIdList = _ComplexPhotoIdList ?? new List<ComplexPhotoId>();
            }
            set
            {
                _ComplexPhotoIdList = value;
                OnPropertyChanged("ComplexPhotoIdList");
            }
        }

        /// <summary>
        /// Lat and Lng are plain doubles that start at 0. LatOriginal and LngOriginal are nullable
        /// and start as null in Create, so an unset original stays distinct from a recorded 0.
        /// Because NaN is unequal to itself, assigning NaN always rewrites the field.
        /// </summary>
        private Double _Lat;
        public Double Lat
        {
            get
            {
                return _Lat;
            }
            set
            {
                if (_Lat != value)
                {
                    _Lat = value;
                }
                OnPropertyChanged("Lat");
            }
        }

        private Double _Lng;
        public Double Lng
        {
            get
            {
                return _Lng;
            }
            set
            {
                if (_Lng != value)
                {
                    _Lng = value;
                }
                OnPropertyChanged("Lng");
            }
        }

        private Double? _LatOriginal;
        public Double? LatOriginal
        {
            get
            {
                return _LatOriginal;
            }
            set
            {
                if (_LatOriginal != value)
                {
                    _LatOriginal = value;
                }
                OnPropertyChanged("LatOriginal");
            }
        }

        private Double? _LngOriginal;
        public Double? LngOriginal
        {
            get
            {
                return _LngOriginal;
            }
            set
            {
                if (_LngOriginal != value)
                {
                    _LngOriginal = value;
                }
                OnPropertyChanged("LngOriginal");
            }
        }

        private string _SetupLocationName;
        public string SetupLocationName
        {
            get
            {
                return _SetupLocationName;
            }
            set
            {
                if (_SetupLocationName != value)
                {
                    _SetupLocationName = value;
                }
                OnPropertyChanged("SetupLocationName");
            }
        }

        private string _OwnerName;
        public string OwnerName
        {
            get
            {
                return _OwnerName;
            }
            set
            {
                if (_OwnerName != value)
                {
                    _OwnerName = value;
                }
                OnPropertyChanged("OwnerName");
            }
        }

        /// <summary>
        /// TrapType and TrapId are both nullable and Create leaves them null. Nothing here keeps
        /// them consistent with the Trap object further down.
        /// </summary>
        private TrapType? _TrapType;
        public TrapType? TrapType
        {
            get
            {
                return _TrapType;
            }
            set
            {
                if (_TrapType != value)
                {
                    _TrapType = value;
                }
                OnPropertyChanged("TrapType");
            }
        }

        private Guid? _TrapId;
        public Guid? TrapId
        {
            get
            {
                return _TrapId;
            }
            set
            {
                if (_TrapId != value)
                {
                    _TrapId = value;
                }
                OnPropertyChanged("TrapId");
            }
        }

        private DateTime? _SenserTime;
        public DateTime? SenserTime
        {
            get
            {
                return _SenserTime;
            }
            set
            {
                if (_SenserTime != value)
                {
                    _SenserTime = value;
                }
                OnPropertyChanged("SenserTime");
            }
        }

        /// <summary>
        /// SenserId starts as an empty string in Create but as null from either constructor, so
        /// code that reads it must handle both.
        /// </summary>
        private string _SenserId;
        public string SenserId
        {
            get
            {
                return _SenserId;
            }
            set
            {
                if (_SenserId != value)
                {
                    _SenserId = value;
                }
                OnPropertyChanged("SenserId");
            }
        }

        private WeatherType? _WeatherType;
        public WeatherType? WeatherType
        {
            get
            {
                return _WeatherType;
            }
            set
            {
                if (_WeatherType != value)
                {
                    _WeatherType = value;
                }
                OnPropertyChanged("WeatherType");
            }
        }

        private AnimalType? _AnimalType;
        public AnimalType? AnimalType
        {
            get
            {
                return _AnimalType;
            }
            set
            {
                if (_AnimalType != value)
                {
                    _AnimalType = value;
                }
                OnPropertyChanged("AnimalType");
            }
        }

        private string _AnimalTypeDescription;
        public string AnimalTypeDescription
        {
            get
            {
                return _AnimalTypeDescription;
            }
            set
            {
                if (_AnimalTypeDescription != value)
                {
                    _AnimalTypeDescription = value;
                }
                OnPropertyChanged("AnimalTypeDescription");
            }
        }

        private string _Memo;
        public string Memo
        {
            get
            {
                return _Memo;
            }
            set
            {
                if (_Memo != value)
                {
                    _Memo = value;
                }
                OnPropertyChanged("Memo");
            }
        }

        private string _Json;
        public string Json
        {
            get
            {
                return _Json;
            }
            set
            {
                if (_Json != value)
                {
                    _Json = value;
                }
                OnPropertyChanged("Json");
            }
        }

        private DateTime _CreatedTime;
        public DateTime CreatedTime
        {
            get
            {
                return _CreatedTime;
            }
            set
            {
                if (_CreatedTime != value)
                {
                    _CreatedTime = value;
                }
                OnPropertyChanged("CreatedTime");
            }
        }

        private DateTime _LastUpdatedTime;
        public DateTime LastUpdatedTime
        {
            get
            {
                return _LastUpdatedTime;
            }
            set
            {
                if (_LastUpdatedTime != value)
                {
                    _LastUpdatedTime = value;
                }
                OnPropertyChanged("LastUpdatedTime");
            }
        }

        private DateTime? _DeletedTime;
        public DateTime? DeletedTime
        {
            get
            {
                return _DeletedTime;
            }
            set
            {
                if (_DeletedTime != value)
                {
                    _DeletedTime = value;
                }
                OnPropertyChanged("DeletedTime");
            }
        }

        private DateTime _DataTimestamp;
        public DateTime DataTimestamp
        {
            get
            {
                return _DataTimestamp;
            }
            set
            {
                if (_DataTimestamp != value)
                {
                    _DataTimestamp = value;
                }
                OnPropertyChanged("DataTimestamp");
            }
        }

        /// <summary>
        /// Create does not touch Trap or SenserStatus, so they start null on every construction
        /// path. The setter compares Trap by reference.
        /// </summary>
        private TrapModel _Trap;
        public TrapModel Trap
        {
            get
            {
                return _Trap;
            }
            set
            {
                if (_Trap != value)
                {
                    _Trap = value;
                }
                OnPropertyChanged("Trap");
            }
        }

        private SenserStatusType? _SenserStatus;
        public SenserStatusType? SenserStatus
        {
            get
            {
                return _SenserStatus;
            }
            set
            {
                if (_SenserStatus != value)
                {
                    _SenserStatus = value;
                }
                OnPropertyChanged("SenserStatus");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sends the given name to each subscriber. With no subscribers the call does nothing. It
        /// is virtual, so a subclass can intercept every notification the setters send.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public DiarySetTrapModel()
        {
        }

        /// <summary>
        /// Sets both ids through their properties. A new object has no subscribers yet, so these
        /// assignments raise no event. Every other property keeps its type default, such as null
        /// for strings and collections and DateTime.MinValue for the non-nullable dates, unlike
        /// Create.
        /// </summary>
        public DiarySetTrapModel(Guid UserId, Guid DiaryId)
        {
            this.UserId = UserId;
            this.DiaryId = DiaryId;
        }

        /// <summary>
        /// Returns an entry ready to edit: strings are empty rather than null, PhotoIdList is a new
        /// empty list, coordinates are 0 and optional values are null. The object initializer runs
        /// before anyone can subscribe, so no notifications are seen.
        /// </summary>
        public static DiarySetTrapModel Create(Guid UserId, Guid DiaryId)
        {
            return new DiarySetTrapModel
            {
                UserId = UserId,
                DiaryId = DiaryId,
                IsRemoved = false,
                IsLink = false,
                EntryDate = DateTime.UtcNow,
                ReMoveDate = null,
                PhotoIdList = new List<Guid>(),
                Lat = 0d,
                Lng = 0d,
                LatOriginal = null,
                LngOriginal = null,
                SetupLocationName = string.Empty,
                OwnerName = string.Empty,
                TrapType = null,
                TrapId = null,
                SenserTime = null,
                SenserId = string.Empty,
                WeatherType = null,
                AnimalType = null,
                AnimalTypeDescription = string.Empty,
                Memo = string.Empty,
                Json = string.Empty,
                CreatedTime = DateTime.UtcNow,
                LastUpdatedTime = DateTime.UtcNow,
                DeletedTime = null,
                DataTimestamp = DateTime.UtcNow,
            };
        }

        /// <summary>
        /// Copying is left entirely to TypeUtil.DeepCopy. That helper decides what the result
        /// shares with this instance, including the Trap reference and any event subscribers.
        /// </summary>
        public DiarySetTrapModel Clone()
        {
            return TypeUtil.DeepCopy(this);
        }

        /// <summary>
        /// Rebuilds ComplexPhotoIdList from PhotoIdList with one entry per id, in the same order.
        /// Every entry uses this UserId and the given Size, and duplicate ids give duplicate
        /// entries. Example: three ids with PhotoSize.S give three entries, each pairing UserId
        /// with one id and Small.
        /// </summary>
        public void FillComplexPhotoIdList(PhotoSize Size)
        {
            var list = new List<ComplexPhotoId>();

            // A null or empty PhotoIdList yields an empty list, so any earlier ComplexPhotoIdList
            // contents are discarded rather than kept.
            if (PhotoIdList != null && PhotoIdList.Any())
            {
                // ToList takes a snapshot before ForEach. A lazily built PhotoIdList is therefore
                // enumerated twice in all, once by Any above and once here.
                PhotoIdList.ToList().ForEach(photoId =>
                {
                    list.Add(new ComplexPhotoId(UserId, photoId, Size));
                });
            }

            // The result is assigned through the property, so subscribers receive a single
            // ComplexPhotoIdList notification for the whole rebuild instead of one per entry.
            ComplexPhotoIdList = list;
        }
        /// <summary>
        /// Expects a JSON array of SetTrapGalleryModel objects. Json.NET returns null for the
        /// literal null and throws JsonReaderException on malformed text, and that exception is not
        /// caught here.
        /// </summary>
        public static IEnumerable<SetTrapGalleryModel> DeserializeList(string Src)
        {
            return JsonConvert.DeserializeObject<IEnumerable<SetTrapGalleryModel>>(Src);
        }

    }
}
