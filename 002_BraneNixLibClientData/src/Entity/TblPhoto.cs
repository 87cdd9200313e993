/*
 * Holds one photo's stored row and converts it into a Model.PhotoModel by copying fields.
 * IsAssigned is copied into the model's IsAssinged.
 */
using System;

namespace BraneNix.Lib.Client.Data.Entity
{
    public class TblPhoto
    {
        public System.Guid UserId { get; set; }
        public System.Guid PhotoId { get; set; }
        public System.DateTime Timestamp { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string FileName { get; set; }
        public bool IsAssigned { get; set; }
        public System.DateTime CreatedTime { get; set; }
        public System.DateTime LastUpdatedTime { get; set; }
        public Nullable<System.DateTime> DeletedTime { get; set; }
        public System.DateTime DataTimestamp { get; set; }
        public virtual MstUser User { get; set; }
        public static implicit operator Model.PhotoModel(TblPhoto Src) {
            // FileName is not copied, so the model carries no file name, and the User navigation
            // is also left out.
            Model.PhotoModel res = new Model.PhotoModel() {
                UserId = Src.UserId,
                CreatedTime = Src.CreatedTime,
                DataTimestamp = Src.DataTimestamp,
                DeletedTime = Src.DeletedTime,
                IsAssinged = Src.IsAssigned,
                LastUpdatedTime = Src.LastUpdatedTime,
                Lat = Src.Lat,
                Lng = Src.Lng,
                PhotoId = Src.PhotoId,
                Timestamp = Src.Timestamp,
            };
            return res;
        }
    }
}
