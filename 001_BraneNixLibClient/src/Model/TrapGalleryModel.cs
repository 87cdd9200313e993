/*
 * Holds a trap gallery item: removed and visible flags, photo files and ids, entry and change
 * times, trap and user ids, position with separate IoT coordinates, and attached trap and diary
 * models. ComplexPhotoIdList follows the same null-to-empty-list pattern as in
 * SetTrapGalleryModel.
 */
using BraneNix.Lib.Core;
using System;
using System.Collections.Generic;

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// トラップギャラリーモデルクラス
    /// </summary>
    public class TrapGalleryModel
    {
        /// <summary>
        /// TrapId here is a plain Guid, not nullable, so an item without a trap reads as
        /// Guid.Empty.
        /// </summary>
        public TrapGalleryModel()
        {

        }
        /// <summary>削除フラグ</summary>
        public bool IsRemoved { get; set; }
        /// <summary>表示フラグ</summary>
        public bool IsVisibled { get; set; }
        /// <summary>写真ファイル</summary>
        public IEnumerable<PhotoFileName> Files { get; set; }
        /// <summary>日付</summary>
        public DateTime EntryDate { get; set; }
        /// <summary>作成日時</summary>
        public DateTime CreatedTime { get; set; }
        /// <summary>更新日時</summary>
        public DateTime Timestamp { get; set; }
        /// <summary>複数写真の投稿か</summary>
        public bool HasMultiPhoto { get; set; }
        /// <summary>PhotoId</summary>
        public IEnumerable<Guid> PhotoIdList { get; set; }
        /// <summary>TrapId</summary>
        public Guid TrapId { get; set; }
        /// <summary>緯度</summary>
        public double Lat { get; set; }
        /// <summary>経度</summary>
        public double Lng { get; set; }
        /// <summary>IoTから取得した緯度</summary>
        public double? LatOriginal { get; set; }
        /// <summary>IoTから取得した経度</summary>
        public double? LngOriginal { get; set; }

        /// <summary>UserId</summary>
        public Guid UserId { get; set; }

        /// <summary>罠データ・モデル</summary>
        public TrapModel TrapData { get; set; }
        /// <summary>猟日誌データ・モデル</summary>
        public DiaryModel DiaryData { get; set; }

        /// <summary>
        /// The field is public, so direct reads can still see null.
        /// </summary>
        public IEnumerable<ComplexPhotoId> _ComplexPhotoIdList;

        /// <summary>旧フォーマット</summary>
        public IEnumerable<ComplexPhotoId> ComplexPhotoIdList
        {
            get
            {
                // The first read after null creates and keeps an empty list, so repeated reads
                // return one instance.
                return _ComplexPhotoIdList = _ComplexPhotoIdList ?? new List<ComplexPhotoId>();
            }
            set
            {
                // Stores the value as given, including null.
                _ComplexPhotoIdList = value;
            }
        }
    }
}
