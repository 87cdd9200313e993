/*
 * Links a diary entry to a trap and copies the row into a Model.DiaryTrapModel.
 */
using System;

namespace BraneNix.Lib.Client.Data.Entity
{
    public class TblDiaryTrap
    {
        public System.Guid UserId { get; set; }
        public System.Guid DiaryId { get; set; }
        /// <summary>
        /// Null means the diary entry is linked to no trap; the null is passed to the model
        /// unchanged.
        /// </summary>
        public Nullable<System.Guid> TrapId { get; set; }
        public System.DateTime CreatedTime { get; set; }
        public System.DateTime LastUpdatedTime { get; set; }
        public Nullable<System.DateTime> DeletedTime { get; set; }
        public System.DateTime DataTimestamp { get; set; }
        public virtual TblDiary TblDiary { get; set; }
        public static implicit operator Model.DiaryTrapModel(TblDiaryTrap Src) {
            // The conversion copies ids and timestamps only; the TblDiary back reference is not
            // carried into the model.
            Model.DiaryTrapModel dt = new Model.DiaryTrapModel() {
                UserId = Src.UserId,
                DiaryId = Src.DiaryId,
                TrapId=Src.TrapId,
                CreatedTime = Src.CreatedTime,
                DataTimestamp = Src.DataTimestamp,
                DeletedTime = Src.DeletedTime,
                LastUpdatedTime = Src.LastUpdatedTime
            };
            return dt;
        }
    }
}
