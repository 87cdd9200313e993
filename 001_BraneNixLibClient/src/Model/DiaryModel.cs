/*
 * Holds one diary entry: its owner and id, weather, animal and action choices, location, photos,
 * memo, timestamps, nested catch, trap and trap-info objects, and a history list. Setters follow
 * the same pattern of writing the field only when it differs while always notifying.
 * ComplexPhotoIdList is the exception: it skips the comparison and creates an empty list on first
 * read. Create builds a new entry with a fresh DiaryId, UTC timestamps and empty collections and
 * nested models. FillComplexPhotoIdList later derives ComplexPhotoIdList from PhotoIdList and
 * UserId for a chosen photo size. Changes made inside nested models or collections raise no
 * notification on this object.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BraneNix.Lib.Core;
using BraneNix.Lib.Core.Util;

#endregion

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// Nested models are not tied to this entry: their own UserId and DiaryId are never set from
    /// this object's ids.
    /// </summary>
    [Serializable]
    public class DiaryModel : INotifyPropertyChanged
    {
        /// <summary>
        /// All fields keep their defaults, and collections start null, except that reading
        /// ComplexPhotoIdList returns a new empty list.
        /// </summary>
        public DiaryModel()
        {
        }

        /// <summary>
        /// Sets only the two ids. Everything else, including PhotoIdList, Files and HistoryList,
        /// stays null, unlike the entries built by Create.
        /// </summary>
        public DiaryModel(Guid UserId, Guid DiaryId)
        {
            this.UserId = UserId;
            this.DiaryId = DiaryId;
        }

        private Guid _UserId;
        private Guid _DiaryId;
        private WeatherType? _WeatherTypeEnum;
        private AnimalType? _AnimalTypeEnum;
        private string _AnimalTypeDescription;
        private ActionType _ActionTypeEnum;
        /// <summary>
        /// FillComplexPhotoIdList reads these ids; ComplexPhotoIdList is not rebuilt automatically
        /// when this list changes.
        /// </summary>
        private IEnumerable<Guid> _PhotoIdList;
        private IEnumerable<PhotoFileName> _Files;
        private IEnumerable<ComplexPhotoId> _ComplexPhotoIdList;
        private double _Lat;
        private double _Lng;
        private double? _LatOriginal;
        private double? _LngOriginal;
        private DateTime _EntryDate;
        private string _Memo;
        private DateTime _CreatedTime;
        private DateTime _LastUpdatedTime;
        private DateTime? _DeletedTime;
        private DateTime _DataTimestamp;
        private List<DiaryHistoryModel> _HistoryList;
        private DiaryCatchModel _Catch;
        private DiaryTrapModel _Trap;
        private TrapHistoryModel _TrapInfo;

        public Guid UserId
        {
            get => _UserId;
            set
            {
                if (_UserId != value)
                {
                    _UserId = value;
                }

                OnPropertyChanged(nameof(UserId));
            }
        }
        public Guid DiaryId
        {
            get => _DiaryId;
            set
            {
                if (_DiaryId != value)
                {
                    _DiaryId = value;
                }

                OnPropertyChanged(nameof(DiaryId));
            }
        }
        public WeatherType? WeatherTypeEnum
        {
            get => _WeatherTypeEnum;
            set
            {
                if (!((_WeatherTypeEnum == value)))
                {
                    _WeatherTypeEnum = value;
                }

                OnPropertyChanged(nameof(WeatherTypeEnum));
            }
        }
        public AnimalType? AnimalTypeEnum
        {
            get => _AnimalTypeEnum;
            set
            {
                if (!((_AnimalTypeEnum == value)))
                {
                    _AnimalTypeEnum = value;
                }

                OnPropertyChanged(nameof(AnimalTypeEnum));
            }
        }
        public string AnimalTypeDescription
        {
            get => _AnimalTypeDescription;
            set
            {
                if (_AnimalTypeDescription != value)
                {
                    _AnimalTypeDescription = value;
                }

                OnPropertyChanged(nameof(AnimalTypeDescription));
            }
        }
        public ActionType ActionTypeEnum
        {
            get => _ActionTypeEnum;
            set
            {
                if (_ActionTypeEnum != value)
                {
                    _ActionTypeEnum = value;
                }

                OnPropertyChanged(nameof(ActionTypeEnum));
            }
        }
        public IEnumerable<Guid> PhotoIdList
        {
            get => _PhotoIdList;
            set
            {
                // Collections are compared by reference, so reassigning the same list instance
                // after mutating it counts as unchanged. Adding items to the list raises no
                // notification at all.
                if (_PhotoIdList != value)
                {
                    _PhotoIdList = value;
                }

                OnPropertyChanged(nameof(PhotoIdList));
            }
        }
        public IEnumerable<PhotoFileName> Files
        {
            get => _Files;
            set
            {
                if (_Files != value)
                {
                    _Files = value;
                }

                OnPropertyChanged(nameof(Files));
            }
        }
        public IEnumerable<ComplexPhotoId> ComplexPhotoIdList
        {
            // Lazily replaces a null field with a new empty list, so readers never see null.
            // Setting null is allowed, and the next read creates a fresh list without raising a
            // notification.
            get => _ComplexPhotoIdList ?? (_ComplexPhotoIdList = new List<ComplexPhotoId>());
            set
            {
                // No equality check here, unlike the other setters: the value is always written
                // and then announced.
                _ComplexPhotoIdList = value;
                OnPropertyChanged(nameof(ComplexPhotoIdList));
            }
        }
        public double Lat
        {
            get => _Lat;
            set
            {
                // Double comparison: 0 and -0 compare equal, so switching between them keeps the
                // old field. NaN never compares equal, so it is always written.
                if (_Lat != value)
                {
                    _Lat = value;
                }

                OnPropertyChanged(nameof(Lat));
            }
        }
        public double Lng
        {
            get => _Lng;
            set
            {
                if (_Lng != value)
                {
                    _Lng = value;
                }

                OnPropertyChanged(nameof(Lng));
            }
        }
        public double? LatOriginal
        {
            get => _LatOriginal;
            set
            {
                // LatOriginal and LngOriginal are nullable while Lat and Lng are not, so null here
                // can be told apart from a coordinate of 0.
                if (!((_LatOriginal == value)))
                {
                    _LatOriginal = value;
                }

                OnPropertyChanged(nameof(LatOriginal));
            }
        }
        public double? LngOriginal
        {
            get => _LngOriginal;
            set
            {
                if (!((_LngOriginal == value)))
                {
                    _LngOriginal = value;
                }

                OnPropertyChanged(nameof(LngOriginal));
            }
        }
        public DateTime EntryDate
        {
            get => _EntryDate;
            set
            {
                if (_EntryDate != value)
                {
                    _EntryDate = value;
                }

                OnPropertyChanged(nameof(EntryDate));
            }
        }
        public string Memo
        {
            get => _Memo;
            set
            {
                if (_Memo != value)
                {
                    _Memo = value;
                }

                OnPropertyChanged(nameof(Memo));
            }
        }
        public DateTime CreatedTime
        {
            get => _CreatedTime;
            set
            {
                if (_CreatedTime != value)
                {
                    _CreatedTime = value;
                }

                OnPropertyChanged(nameof(CreatedTime));
            }
        }
        public DateTime LastUpdatedTime
        {
            get => _LastUpdatedTime;
            set
            {
                if (_LastUpdatedTime != value)
                {
                    _LastUpdatedTime = value;
                }

                OnPropertyChanged(nameof(LastUpdatedTime));
            }
        }
        public DateTime? DeletedTime
        {
            get => _DeletedTime;
            set
            {
                if (_DeletedTime != value)
                {
                    _DeletedTime = value;
                }

                OnPropertyChanged(nameof(DeletedTime));
            }
        }
        public DateTime DataTimestamp
        {
            get => _DataTimestamp;
            set
            {
                if (_DataTimestamp != value)
                {
                    _DataTimestamp = value;
                }

                OnPropertyChanged(nameof(DataTimestamp));
            }
        }
        public List<DiaryHistoryModel> HistoryList
        {
            get => _HistoryList;
            set
            {
                if (_HistoryList != value)
                {
                    _HistoryList = value;
                }

                OnPropertyChanged(nameof(HistoryList));
            }
        }
        public DiaryCatchModel Catch
        {
            get => _Catch;
            set
            {
                // Reference comparison: a different DiaryCatchModel instance holding identical
                // values still replaces the field.
                if (_Catch != value)
                {
                    _Catch = value;
                }

                OnPropertyChanged(nameof(Catch));
            }
        }
        public DiaryTrapModel Trap
        {
            get => _Trap;
            set
            {
                if (_Trap != value)
                {
                    _Trap = value;
                }

                OnPropertyChanged(nameof(Trap));
            }
        }

        public TrapHistoryModel TrapInfo
        {
            get => _TrapInfo;
            set
            {
                if (_TrapInfo != value)
                {
                    _TrapInfo = value;
                }

                OnPropertyChanged(nameof(TrapInfo));
            }
        }

        /// <summary>
        /// New entries get a fresh DiaryId from Guid.NewGuid and four UTC times from separate
        /// DateTime.UtcNow calls, which may differ by ticks. They also get zero coordinates, empty
        /// lists and nested models, ActionType.Unknown, AnimalType.Unknown and no weather. The
        /// nested Catch comes from the parameterless constructor, so it has empty ids and null
        /// strings rather than the defaults that DiaryCatchModel.Create or its two-argument
        /// constructor set.
        /// </summary>
        public static DiaryModel Create(System.Guid UserId)
        {
            return new DiaryModel()
            {
                UserId = UserId,
                DiaryId = Guid.NewGuid(),
                CreatedTime = DateTime.UtcNow,
                LastUpdatedTime = DateTime.UtcNow,
                DeletedTime = null,
                DataTimestamp = DateTime.UtcNow,
                EntryDate = DateTime.UtcNow,
                PhotoIdList = new List<Guid>(),
                Lat = 0,
                Lng = 0,
                Files = new List<PhotoFileName>(),
                ComplexPhotoIdList = new List<ComplexPhotoId>(),
                Memo = string.Empty,
                HistoryList = new List<DiaryHistoryModel>(),
                Catch = new DiaryCatchModel(),
                Trap = new DiaryTrapModel(),
                TrapInfo = new TrapHistoryModel(),
                ActionTypeEnum = ActionType.Unknown,
                WeatherTypeEnum = null,
                AnimalTypeEnum = AnimalType.Unknown,
                AnimalTypeDescription = string.Empty
            };


        }

        /// <summary>
        /// Delegates copying to TypeUtil.DeepCopy with this instance and returns the result as is.
        /// </summary>
        public DiaryModel Clone()
        {
            var obj = TypeUtil.DeepCopy(this);
            return obj;
        }

        /// <summary>
        /// Rebuilds ComplexPhotoIdList from PhotoIdList, pairing each photo id with this entry's
        /// UserId and the given size, in enumeration order and keeping duplicates. For example, two
        /// ids and one size yield two ComplexPhotoId values that share the same UserId and size. A
        /// null or empty PhotoIdList yields an empty list. The old list is always replaced, raising
        /// one notification.
        /// </summary>
        public void FillComplexPhotoIdList(PhotoSize Size)
        {
            var list = new List<ComplexPhotoId>();
            if (PhotoIdList != null && PhotoIdList.Any())
            {
                // PhotoIdList is enumerated a second time here after Any(); ToList materializes it
                // so that ForEach can run over the items.
                PhotoIdList.ToList().ForEach(photoId => list.Add(new ComplexPhotoId(UserId, photoId, Size)));
            }

            ComplexPhotoIdList = list;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing while no handler is attached, which is always the case during the object
        /// initializers in Create.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
