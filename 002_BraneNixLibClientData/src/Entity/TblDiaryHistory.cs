/*
 * Holds one logged change of a diary entry and copies it field by field into a
 * Model.DiaryHistoryModel, with no type conversion.
 */
using System;


namespace BraneNix.Lib.Client.Data.Entity
{
    public class TblDiaryHistory
    {
        public System.Guid UserId { get; set; }
        public System.Guid DiaryId { get; set; }
        public System.DateTime Timestamp { get; set; }
        public string Log { get; set; }
        /// <summary>
        /// The conversion copies IsLatest as stored, without looking at any other history row.
        /// </summary>
        public bool IsLatest { get; set; }
        public System.DateTime CreatedTime { get; set; }
        public System.DateTime LastUpdatedTime { get; set; }
        public Nullable<System.DateTime> DeletedTime { get; set; }
        public System.DateTime DataTimestamp { get; set; }
        public virtual TblDiary TblDiary { get; set; }
        public static implicit operator Model.DiaryHistoryModel(TblDiaryHistory Src) {

            // The back reference is left out of the model, so converting a history row never
            // touches the parent diary.
            var his = new Model.DiaryHistoryModel() {
                UserId = Src.UserId,
                DiaryId = Src.DiaryId,
                CreatedTime = Src.CreatedTime,
                LastUpdatedTime = Src.LastUpdatedTime,
                DeletedTime = Src.DeletedTime,
                DataTimestamp = Src.DataTimestamp,
                IsLatest = Src.IsLatest,
                Log = Src.Log,
                Timestamp = Src.Timestamp
            };
            return his;
        }
    }
}
