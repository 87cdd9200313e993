using System;
using System.Collections.Generic;
using BraneNix.Lib.Core;

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// One gallery list entry, either a diary or a photo, as given by Type.
    /// </summary>
    public class GalleryModel
    {

        public enum RecordType
        {
            Diary,
            Photo,
            photo = Photo,
        }
        /// <summary>
        /// Search filter; All has no counterpart in RecordType, so it cannot be stored in Type.
        /// </summary>
        public enum SearchRecordType
        {
            All,
            Diary,
            Photo,

            // The lists name the same filters in other words: every record (diaries and photos)
            // in date order, or diaries only, filtered by action type afterwards.
            TimeStamp = All,
            AllRecords = All,
            ActionType = Diary,
            AllDiary = Diary,
        }

        /// <summary>
        /// 一覧データタイプ
        /// </summary>
        public GalleryModel.RecordType Type { get; set; }

        /// <summary>
        /// 写真ファイル名
        /// </summary>
        public IEnumerable<PhotoFileName> Files { get; set; }
        /// <summary>
        /// 日時(表示用)
        /// </summary>
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// 登録日付
        /// </summary>
        public DateTime PhotoTimestamp { get; set; }
        /// <summary>
        /// 行動タイプ　日報写真詳細ボタンタイプの設定
        /// </summary>
        public ActionType? ActionType { get; set; }
        /// <summary>
        /// 行動タイプで複数写真全体表示の件で、追加
        /// </summary>
        public bool HasMultiPhoto { get; set; }
        /// <summary>
        /// 日報ID
        /// </summary>
        public Guid? DiaryId { get; set; }
        /// <summary>
        /// 写真ID
        /// </summary>
        public IEnumerable<Guid> PhotoIdList { get; set; }
        /// <summary>
        /// Backing field stays null until the getter or setter first touches it.
        /// </summary>
        IEnumerable<ComplexPhotoId> _ComplexPhotoIdList = null;
        /// <summary>
        /// The getter never returns null: it creates and keeps an empty list on first read, so
        /// setting null is undone by the next read.
        /// </summary>
        public IEnumerable<ComplexPhotoId> ComplexPhotoIdList { get { return _ComplexPhotoIdList = _ComplexPhotoIdList ?? new List<ComplexPhotoId>(); } set { _ComplexPhotoIdList = value; } }
        /// <summary>
        /// 写真ID
        /// </summary>
        public Guid? PhotoId { get; set; }
        /// <summary>
        /// ユーザID
        /// </summary>
        public Guid UserId { get; set; }
        /// <summary>
        /// 備考
        /// </summary>
        public string Memo { get; set; }  // 作業内容
        /// <summary>
        /// 作業記録
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// 画像NONEフラグ
        /// </summary>
        public bool IsNoImage { get; set; }


        //見つかった場所
        public bool IsLocation { get; set; }

        /// <summary>
        /// 採用
        /// </summary>
        public bool IsApplied { get; set; }

        /// <summary>
        /// 未送信リスト
        /// </summary>
        public List<Guid> UnSendList { get; set; }
    }
}
