/*
 * Holds one stored snapshot of a trap's fields and converts it into a Model.TrapHistoryModel.
 * MstTrap's conversion calls this for each history row it carries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace BraneNix.Lib.Client.Data.Entity
{
    public class TblTrapHistory
    {
        public System.Guid UserId { get; set; }
        public System.Guid TrapId { get; set; }
        public System.DateTime Timestamp { get; set; }
        public string PhotoIdList { get; set; }
        public Nullable<double> Lat { get; set; }
        public Nullable<double> Lng { get; set; }
        public bool IsRemoved { get; set; }
        public bool IsLatest { get; set; }
        public string TrapName { get; set; }
        public Nullable<int> TrapEnum { get; set; }
        public string SerialNo { get; set; }
        public string Memo { get; set; }
        public bool IsVisibled { get; set; }
        public System.DateTime CreatedTime { get; set; }
        public System.DateTime LastUpdatedTime { get; set; }
        public Nullable<System.DateTime> DeletedTime { get; set; }
        public System.DateTime DataTimestamp { get; set; }
        public string SenserId { get; set; }

        /// <summary>
        /// Back reference to the trap; the conversion does not read it, so converting a history row
        /// never walks back to the trap.
        /// </summary>
        public virtual MstTrap MstTrap { get; set; }
        public static implicit operator Lib.Client.Model.TrapHistoryModel(TblTrapHistory Src) {
            // Nulls are handled field by field. A null PhotoIdList gives a null list instead of
            // being parsed, a null TrapEnum stays null, and a null SenserId becomes an empty
            // string. Memo, SerialNo and TrapName keep null. Lat and Lng stay nullable, so a
            // history row without a position passes that through.
            var item = new Model.TrapHistoryModel() {
                CreatedTime = Src.CreatedTime,
                DataTimestamp = Src.DataTimestamp,
                DeletedTime = Src.DeletedTime,
                IsLatest = Src.IsLatest,
                IsRemoved = Src.IsRemoved,
                LastUpdatedTime = Src.LastUpdatedTime,
                Lat = Src.Lat,
                Lng = Src.Lng,
                PhotoIdList = Src.PhotoIdList == null ? null : JsonConvert.DeserializeObject<List<Guid>>(Src.PhotoIdList),
                TrapId = Src.TrapId,
                UserId = Src.UserId,
                Timestamp = Src.Timestamp,
                IsVisibled = Src.IsVisibled,
                Memo = Src.Memo,
                SerialNo = Src.SerialNo,
                TrapEnum = Src.TrapEnum == null ? null : (Core.TrapType?)Enum.ToObject(typeof(Core.TrapType), Src.TrapEnum.Value),
                TrapName = Src.TrapName,
                SenserId = Src.SenserId ?? ""
            };
            return item;
        }
    }
}
