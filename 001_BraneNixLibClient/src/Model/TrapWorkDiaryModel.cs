/*
 * Holds one trap work-diary entry on the client: its IDs, date, position, trap status, captured
 * animal, weather, names, photo references and record times, each exposed through a setter that
 * calls OnPropertyChanged. Create builds a new entry with a fresh WorkDiaryId, UTC times and empty
 * strings, and Clone delegates to TypeUtil.DeepCopy. FillComplexPhotoIdList turns the plain
 * PhotoIdList into ComplexPhotoId values keyed by UserId and a requested PhotoSize, then stores
 * them in ComplexPhotoIdList, which never reads back as null. An explicit cast copies the entry
 * into a TrapWorkDiaryGalleryModel and falls back to an empty one if building it throws.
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
    /// Most properties write their field only when the value differs but raise PropertyChanged on
    /// every assignment, using a string literal that must stay in step with the property name.
    /// </summary>
    [Serializable]
    public class TrapWorkDiaryModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 設置者
        /// </summary>
        private Guid _UserId;
        public Guid UserId
        {
            get { return _UserId; }
            set
            {
                if (_UserId != value)
                {
                    _UserId = value;
                }
                OnPropertyChanged("UserId");
            }
        }
        /// <summary>
        /// わなのID
        /// </summary>
        private Guid _DiaryId;
        public Guid DiaryId
        {
            get { return _DiaryId; }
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
        /// 作業記録簿のID
        /// </summary>
        private Guid _WorkDiaryId;
        public Guid WorkDiaryId
        {
            get { return _WorkDiaryId; }
            set
            {
                if (_WorkDiaryId != value)
                {
                    _WorkDiaryId = value;
                }
                OnPropertyChanged("WorkDiaryId");
            }
        }
        /// <summary>
        /// 作業日
        /// </summary>
        private DateTime _EntryDate;
        public DateTime EntryDate
        {
            get { return _EntryDate; }
            set
            {
                if (_EntryDate != value)
                {
                    _EntryDate = value;
                }
                OnPropertyChanged("EntryDate");
            }
        }
        /// <summary>
        /// わなの画像一覧
        /// </summary>
        private IEnumerable<Guid>? _PhotoIdList;
        /// <summary>
        /// Being an IEnumerable, this can hold a lazy sequence; the != compares references, so a
        /// new sequence with the same IDs still replaces the field.
        /// </summary>
        public IEnumerable<Guid>? PhotoIdList
        {
            get { return _PhotoIdList; }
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
        /// わなの画像一覧
        /// </summary>
        private IEnumerable<PhotoFileName>? _Files;
        /// <summary>
        /// Create leaves Files null, and the cast to TrapWorkDiaryGalleryModel does not copy it.
        /// </summary>
        public IEnumerable<PhotoFileName>? Files
        {
            get { return _Files; }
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
        /// わなの複合キーの画像一覧
        /// </summary>
        private IEnumerable<ComplexPhotoId>? _ComplexPhotoIdList;
        public IEnumerable<ComplexPhotoId> ComplexPhotoIdList
        {
            // The getter creates and stores an empty List on first read, so callers can enumerate
            // without a null check even when nothing was ever assigned.
            get { return _ComplexPhotoIdList ?? (_ComplexPhotoIdList = new List<ComplexPhotoId>()); }
            set
            {
                // Unlike the other setters there is no comparison, so every assignment writes and
                // notifies; assigning null is accepted, and the next read replaces it with a new
                // empty list.
                _ComplexPhotoIdList = value;
                OnPropertyChanged("ComplexPhotoIdList");
            }
        }
        /// <summary>
        /// 緯度
        /// </summary>
        private double _Lat;
        public double Lat
        {
            get { return _Lat; }
            set
            {
                if (_Lat != value)
                {
                    _Lat = value;
                }
                OnPropertyChanged("Lat");
            }
        }
        /// <summary>
        /// 経度
        /// </summary>
        private double _Lng;
        public double Lng
        {
            get { return _Lng; }
            set
            {
                if (_Lng != value)
                {
                    _Lng = value;
                }
                OnPropertyChanged("Lng");
            }
        }
        /// <summary>
        /// 緯度
        /// </summary>
        private double? _LatOriginal;
        /// <summary>
        /// Create sets these to null while Lat and Lng start at 0, so the nullable pair is the one
        /// that can show that no value was supplied.
        /// </summary>
        public double? LatOriginal
        {
            get { return _LatOriginal; }
            set
            {
                if (_LatOriginal != value)
                {
                    _LatOriginal = value;
                }
                OnPropertyChanged("LatOriginal");
            }
        }
        /// <summary>
        /// 経度
        /// </summary>
        private double? _LngOriginal;
        public double? LngOriginal
        {
            get { return _LngOriginal; }
            set
            {
                if (_LngOriginal != value)
                {
                    _LngOriginal = value;
                }
                OnPropertyChanged("LngOriginal");
            }
        }
        /// <summary>
        /// わなの状態
        /// </summary>
        private TrapStatusType? _TrapStatus;
        public TrapStatusType? TrapStatus
        {
            get { return _TrapStatus; }
            set
            {
                if (_TrapStatus != value)
                {
                    _TrapStatus = value;
                }
                OnPropertyChanged("TrapStatus");
            }
        }
        /// <summary>
        /// 捕獲した動物の種類
        /// </summary>
        private AnimalType? _AnimalType;
        public AnimalType? AnimalType
        {
            get { return _AnimalType; }
            set
            {
                if (_AnimalType != value)
                {
                    _AnimalType = value;
                }
                OnPropertyChanged("AnimalType");
            }
        }
        /// <summary>
        /// 動物の種類説明
        /// </summary>
        private string _AnimalTypeDescription;
        public string AnimalTypeDescription
        {
            get { return _AnimalTypeDescription; }
            set
            {
                if (_AnimalTypeDescription != value)
                {
                    _AnimalTypeDescription = value;
                }
                OnPropertyChanged("AnimalTypeDescription");
            }
        }
        /// <summary>
        /// 天気の種類
        /// </summary>
        private WeatherType ?_WeatherType;
        public WeatherType? WeatherType
        {
            get { return _WeatherType; }
            set
            {
                if (_WeatherType != value)
                {
                    _WeatherType = value;
                }
                OnPropertyChanged("WeatherType");
            }
        }
        /// <summary>
        /// メモ
        /// </summary>
        private string _Memo;
        public string Memo
        {
            get { return _Memo; }
            set
            {
                if (_Memo != value)
                {
                    _Memo = value;
                }
                OnPropertyChanged("Memo");
            }
        }
        /// <summary>
        /// 作業記録創作者
        /// </summary>
        private string _CreaterName;
        public string CreaterName
        {
            get { return _CreaterName; }
            set
            {
                if (_CreaterName != value)
                {
                    _CreaterName = value;
                }
                OnPropertyChanged("CreaterName");
            }
        }
        /// <summary>
        /// 画像データのJSON
        /// </summary>
        private string _Json;
        public string Json
        {
            get { return _Json; }
            set
            {
                if (_Json != value)
                {
                    _Json = value;
                }
                OnPropertyChanged("Json");
            }
        }
        /// <summary>
        /// 設置場所の名前
        /// </summary>
        private string _SetupLocationName;
        public string SetupLocationName
        {
            get { return _SetupLocationName; }
            set
            {
                if (_SetupLocationName != value)
                {
                    _SetupLocationName = value;
                }
                OnPropertyChanged("SetupLocationName");
            }
        }
        /// <summary>
        /// わなの所有者の名前
        /// </summary>
        private string _TrapOwnerName;
        public string TrapOwnerName
        {
            get { return _TrapOwnerName; }
            set
            {
                if (_TrapOwnerName != value)
                {
                    _TrapOwnerName = value;
                }
                OnPropertyChanged("TrapOwnerName");
            }
        }
        /// <summary>
        /// わなの種類
        /// </summary>
        private TrapType? _TrapType;
        public TrapType? TrapType
        {
            get { return _TrapType; }
            set
            {
                if (_TrapType != value)
                {
                    _TrapType = value;
                }
                OnPropertyChanged("TrapType");
            }
        }
        /// <summary>
        /// わなのデータが最初に作られた時間
        /// </summary>
        private DateTime _CreatedTime;
        public DateTime CreatedTime
        {
            get { return _CreatedTime; }
            set
            {
                if (_CreatedTime != value)
                {
                    _CreatedTime = value;
                }
                OnPropertyChanged("CreatedTime");
            }
        }
        /// <summary>
        /// わなのデータが最後に作られた時間
        /// </summary>
        private DateTime _LastUpdatedTime;
        public DateTime LastUpdatedTime
        {
            get { return _LastUpdatedTime; }
            set
            {
                if (_LastUpdatedTime != value)
                {
                    _LastUpdatedTime = value;
                }
                OnPropertyChanged("LastUpdatedTime");
            }
        }
        /// <summary>
        /// わなが削除された時間
        /// </summary>
        private DateTime? _DeletedTime;
        public DateTime? DeletedTime
        {
            get { return _DeletedTime; }
            set
            {
                if (_DeletedTime != value)
                {
                    _DeletedTime = value;
                }
                OnPropertyChanged("DeletedTime");
            }
        }
        /// <summary>
        /// タイムスタンプ 検索の時にはこれで検索　わな情報の最終更新時間
        /// </summary>
        private DateTime _DataTimestamp;
        public DateTime DataTimestamp
        {
            get { return _DataTimestamp; }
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
        /// 既定のコンストラクタ
        /// </summary>
        public TrapWorkDiaryModel() { }


        /// <summary>
        /// ユーザーIdを持って初期化
        /// </summary>
        /// <param name="userId">ユーザーId</param>
        public TrapWorkDiaryModel(Guid userId)
        {
            // Only UserId is set; WorkDiaryId stays Guid.Empty here, unlike Create, which
            // generates one.
            UserId = userId;
        }
        /// <summary>
        /// ユーザーId、わなId、作業記録簿Idを持って初期化
        /// </summary>
        /// <param name="UserId">ユーザーId</param>
        /// <param name="DiaryId">わなId</param>
        /// <param name="WorkDiaryId">作業記録簿Id</param>
        public TrapWorkDiaryModel(Guid UserId, Guid DiaryId, Guid WorkDiaryId)
        {
            // PhotoIdList and Files stay null after this constructor; FillComplexPhotoIdList
            // tolerates that and produces an empty list.
            this.UserId = UserId;
            this.DiaryId = DiaryId;
            this.WorkDiaryId = WorkDiaryId;
        }

        /// <summary>
        /// 新しいわなを作る時のデータを取得
        /// </summary>
        /// <param name="UserId">ユーザーId</param>
        /// <param name="DiaryId">わなId</param>
        public static TrapWorkDiaryModel Create(Guid UserId,Guid DiaryId)
        {
            // DateTime.UtcNow is read separately for each time field, so EntryDate, CreatedTime,
            // LastUpdatedTime and DataTimestamp can differ by a few ticks. Files is left null and
            // ComplexPhotoIdList is not assigned, so it reads back as an empty list. PhotoIdList
            // starts as an empty List, so calling FillComplexPhotoIdList on a fresh entry yields
            // no entries.
            return new TrapWorkDiaryModel()
            {
                UserId = UserId,
                DiaryId = DiaryId,
                WorkDiaryId = Guid.NewGuid(),
                EntryDate = DateTime.UtcNow,
                PhotoIdList = new List<Guid>(),
                Lat = 0,
                Lng = 0,
                LatOriginal = null,
                LngOriginal = null,
                TrapStatus = null,
                AnimalType = null,
                AnimalTypeDescription = string.Empty,
                WeatherType = null,
                CreaterName = string.Empty,
                Memo = string.Empty,
                Json = string.Empty,
                SetupLocationName = string.Empty,
                TrapOwnerName = string.Empty,
                TrapType = null,
                CreatedTime = DateTime.UtcNow,
                LastUpdatedTime = DateTime.UtcNow,
                DeletedTime = null,
                DataTimestamp = DateTime.UtcNow,
            };

        }
        /// <summary>
        /// クローンを作る
        /// </summary>
        public TrapWorkDiaryModel Clone()
        {
            // Returns what TypeUtil.DeepCopy produces for this instance.
            return TypeUtil.DeepCopy(this);
        }
        /// <summary>
        /// 複合写真IDリストを作る
        /// </summary>
        public void FillComplexPhotoIdList(PhotoSize Size)
        {
            // A new list is built on every call, so the method replaces whatever
            // ComplexPhotoIdList held instead of appending to it.
            var result = new List<ComplexPhotoId>();
            // A null or empty PhotoIdList skips the loop and leaves ComplexPhotoIdList empty;
            // otherwise the sequence is enumerated by Any and again by ToList.
            if (PhotoIdList != null && PhotoIdList.Any())
            {
                PhotoIdList.ToList().ForEach(photoId =>
                {
                    // UserId and Size are read at call time, so UserId has to be set before
                    // calling; for example, the two IDs a and b give the two entries (UserId, a,
                    // Size) and (UserId, b, Size), in PhotoIdList order.
                    result.Add(new ComplexPhotoId(UserId, photoId, Size));

                });
            }
            // Going through the property setter means listeners receive a ComplexPhotoIdList
            // notification even when the result is empty.
            ComplexPhotoIdList = result;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no handler attached, which includes every setter call made inside a constructor
            // or Create's object initializer, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region カスタムキャスト


        /// <summary>
        /// 明示的キャスト処理
        /// </summary>
        /// <param name="Src">キャスト元</param>
        /// <returns>わなギャラリー用モデル</returns>
        public static explicit operator TrapWorkDiaryGalleryModel(TrapWorkDiaryModel Src)
        {
            // A null Src makes the first property read throw NullReferenceException, which the
            // catch below absorbs instead of passing it to the caller.
            try
            {


                // Files and ComplexPhotoIdList are not carried over, and PhotoIdList passes the
                // source's own sequence reference to the gallery model's property.
                return new TrapWorkDiaryGalleryModel()
                {
                    CreatedTime = Src.CreatedTime,
                    DataTimestamp = Src.DataTimestamp,
                    DeletedTime = Src.DeletedTime,
                    LastUpdatedTime = Src.LastUpdatedTime,
                    UserId = Src.UserId,
                    DiaryId = Src.DiaryId,
                    WorkDiaryId = Src.WorkDiaryId,
                    EntryDate = Src.EntryDate,
                    PhotoIdList = Src.PhotoIdList,
                    Lat = Src.Lat,
                    Lng = Src.Lng,
                    LatOriginal = Src.LatOriginal,
                    LngOriginal = Src.LngOriginal,
                    TrapStatus = Src.TrapStatus,
                    AnimalType = Src.AnimalType,
                    AnimalTypeDescription = Src.AnimalTypeDescription,
                    WeatherType = Src.WeatherType,
                    CreaterName = Src.CreaterName,
                    Memo = Src.Memo,
                    Json = Src.Json,
                    SetupLocationName = Src.SetupLocationName,
                    TrapOwnerName = Src.TrapOwnerName,
                    TrapType = Src.TrapType
    
                };
            }catch (Exception e)
            {
                _ = e.Message;
            }
            // Reached only when building the copy threw; the caller then gets a default
            // TrapWorkDiaryGalleryModel and no exception.
            return new TrapWorkDiaryGalleryModel();
        }
    }

    #endregion カスタムキャスト
}
