/*
 * Holds one trap gallery entry: poster, diary, photos and files, position with separate IoT
 * coordinates, trap and sensor details, weather, animal, memo, raw JSON payload and timestamps,
 * plus related trap and work diary models. An explicit cast copies the entry-level fields into a
 * DiarySetTrapModel and gives two nullable inputs defaults. ComplexPhotoIdList wraps a public
 * field and turns a null value into an empty list when read.
 */
using System;
using System.Collections.Generic;
using BraneNix.Lib.Core;

namespace BraneNix.Lib.Client.Model
{
    public class SetTrapGalleryModel
    {
        public SetTrapGalleryModel()
        {

        }

        /// <summary>
        /// The field is public, so code that uses it directly can still see null or set it without
        /// going through the property.
        /// </summary>
        public IEnumerable<ComplexPhotoId> _ComplexPhotoIdList;

        /// <summary>ユーザーID</summary>
        public Guid UserId { get; set; }
        /// <summary>日誌ID</summary>
        public Guid DiaryId { get; set; }
        /// <summary>削除フラグ</summary>
        public bool IsRemoved { get; set; }
        /// <summary>リンク投稿</summary>
        public bool? IsLink { get; set; }
        /// <summary>日付</summary>
        public DateTime EntryDate { get; set; }
        /// <summary>削除日</summary>
        public DateTime? ReMoveDate { get; set; }
        /// <summary>PhotoId</summary>
        public IEnumerable<Guid> PhotoIdList { get; set; }
        /// <summary>Files</summary>
        public IEnumerable<PhotoFileName> Files { get; set; }
        /// <summary>複数写真の投稿か</summary>
        public bool HasMultiPhoto { get; set; }
        /// <summary>緯度</summary>
        public double Lat { get; set; }
        /// <summary>経度</summary>
        public double Lng { get; set; }
        /// <summary>IoTから取得した緯度</summary>
        public double? LatOriginal { get; set; }
        /// <summary>IoTから取得した経度</summary>
        public double? LngOriginal { get; set; }

        /// <summary>設置場所</summary>
        public string SetupLocationName { get; set; }
        /// <summary>所有者</summary>
        public string OwnerName { get; set; }
        /// <summary>罠の種類</summary>
        public TrapType? TrapType { get; set; }
        /// <summary>起動時刻</summary>
        public DateTime? SenserTime { get; set; }
        /// <summary>SenserId</summary>
        public string SenserId { get; set; }
        /// <summary>罠の稼働状況</summary>
        public SenserStatusType? SenserStatus { get; set; }
        /// <summary>ワナID</summary>
        public Guid? TrapId { get; set; }
        /// <summary>天気</summary>
        public WeatherType? WeatherType { get; set; }
        /// <summary>捕獲動物の種類</summary>
        public AnimalType? AnimalType { get; set; }
        /// <summary>捕獲動物の種類</summary>
        public string AnimalTypeDescription { get; set; }
        /// <summary>メモ</summary>
        public string Memo { get; set; }
        /// <summary>ペイロードjsonデータ</summary>
        public string Json { get; set; }

        /// <summary>作成日時</summary>
        public DateTime CreatedTime { get; set; }
        /// <summary>更新日時</summary>
        public DateTime LastUpdatedTime { get; set; }
        /// <summary>削除日時</summary>
        public DateTime? DeletedTime { get; set; }
        /// <summary>更新日時</summary>
        public DateTime DataTimestamp { get; set; }

        /// <summary>罠モデルデータ</summary>
        public TrapModel TrapData { get; set; }
        /// <summary>作業日誌リスト</summary>
        public List<TrapWorkDiaryModel> WorkDiaryList { get; set; }
        /// <summary>最終作業日誌</summary>
        public TrapWorkDiaryModel LastWorkDiary { get; set; }
        /// <summary>旧フォーマット</summary>
        public IEnumerable<ComplexPhotoId> ComplexPhotoIdList
        {
            get
            {
                // A read that finds null stores a new empty list in the field, so later reads
                // return that same instance and the field is no longer null.
                return _ComplexPhotoIdList = _ComplexPhotoIdList ?? new List<ComplexPhotoId>();
            }
            set
            {
                // Stores the value as given, including null; the next read then replaces null with
                // an empty list.
                _ComplexPhotoIdList = value;
            }
        }
        /// <summary>
        /// Kept apart from UserId, and the cast below does not copy it.
        /// </summary>
        public Guid MyUserId { get; set; }

        /// <summary>
        /// Explicit conversion, written (DiarySetTrapModel)model. A null Src throws on its first
        /// read. Files, HasMultiPhoto, ComplexPhotoIdList, TrapData, WorkDiaryList, LastWorkDiary
        /// and MyUserId are not copied.
        /// </summary>
        public static explicit operator DiarySetTrapModel(SetTrapGalleryModel Src)
        {
            var rt = new DiarySetTrapModel();
            rt.UserId = Src.UserId;
            rt.DiaryId = Src.DiaryId;
            rt.IsRemoved = Src.IsRemoved;
            // A null IsLink becomes false, so the value assigned is never null.
            rt.IsLink = Src.IsLink ?? false;
            rt.EntryDate = Src.EntryDate;
            rt.ReMoveDate = Src.ReMoveDate;
            rt.PhotoIdList = Src.PhotoIdList;
            rt.Lat = Src.Lat;
            rt.Lng = Src.Lng;
            rt.LatOriginal = Src.LatOriginal;
            rt.LngOriginal = Src.LngOriginal;
            rt.SetupLocationName = Src.SetupLocationName;
            rt.OwnerName = Src.OwnerName;
            rt.TrapType = Src.TrapType;
            rt.TrapId = Src.TrapId;
            rt.SenserTime = Src.SenserTime;
            rt.SenserId = Src.SenserId;
            rt.SenserStatus = Src.SenserStatus;
            rt.WeatherType = Src.WeatherType;
            rt.AnimalType = Src.AnimalType;
            // A null description becomes an empty string; Memo and Json get no such default.
            rt.AnimalTypeDescription = Src.AnimalTypeDescription ?? string.Empty;
            rt.Memo = Src.Memo;
            rt.Json = Src.Json;
            rt.CreatedTime = Src.CreatedTime;
            rt.LastUpdatedTime = Src.LastUpdatedTime;
            rt.DeletedTime = Src.DeletedTime;
            rt.DataTimestamp = Src.DataTimestamp;
            return rt;
        }
    }
}
