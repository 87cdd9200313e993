/*
 * Holds a serial text attached to one diary entry, stamped with a time when the row is created.
 */
using System;

namespace BraneNix.Lib.Client.Data.Entity
{
    public class TblRequestserial
    {
        public TblRequestserial() {
            Serial = "";
            // DateTime.Now is local time, so a new row is stamped with the local clock of the
            // machine that creates it.
            DataTimestamp = DateTime.Now;
        }
        public System.Guid UserId { get; set; }
        public System.Guid DiaryId { get; set; }
        public string Serial { get; set; }
        public System.DateTime DataTimestamp { get; set; }
        public virtual TblDiary TblDiary { get; set; }
    }
}
