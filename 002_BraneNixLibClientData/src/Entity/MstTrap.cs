/*
 * Holds one trap's stored row and turns it into a Model.TrapModel through an implicit conversion.
 * The photo list is kept as JSON text of GUIDs and the trap type as a nullable int, and the
 * conversion parses both. It also converts each attached TblTrapHistory row with that class's own
 * conversion. The parameterized constructor fills the defaults a new trap needs, so a trap built
 * with it converts without further setup.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
namespace BraneNix.Lib.Client.Data.Entity
{

    public class MstTrap
    {
        public MstTrap() {
            // Starts with an empty set so the conversion below, and any code that adds history
            // rows, never meets a null collection.
            this.TblTrapHistory = new HashSet<TblTrapHistory>();
        }
        /// <summary>
        /// 新規作成
        /// </summary>
        /// <param name="UserId">ユーザーID</param>
        /// <param name="nowTime">現在時刻(統一したほうが良いのでデバイスから時刻を取得してください)</param>
        /// <param name="IsVisibled">表示:公開、非表示:非公開</param>
        public MstTrap(Guid UserId, DateTime nowTime,bool IsVisibled=true) {
            this.UserId = UserId;
            this.SerialNo = "";
            this.Memo = "";
            this.IsVisibled = IsVisibled;
            // Stores the JSON text of an empty GUID list, so the conversion's parse gets a valid
            // array and yields an empty list.
            this.PhotoIdList = JsonConvert.SerializeObject(new List<Guid>());
            // CreatedTime, DataTimestamp and LastUpdatedTime all take the same nowTime, so a new
            // row shows no gap between creation and last change.
            this.CreatedTime = nowTime;
            this.DataTimestamp = nowTime;
            this.DeletedTime = null;
            this.LastUpdatedTime = nowTime;
            this.SenserId = string.Empty;
        }
        public System.Guid UserId { get; set; }
        public System.Guid TrapId { get; set; }
        public string TrapName { get; set; }
        public string PhotoIdList { get; set; }
        public Nullable<int> TrapEnum { get; set; }
        public string SerialNo { get; set; }
        public string Memo { get; set; }
        public bool IsVisibled { get; set; }
        public System.DateTime CreatedTime { get; set; }
        public System.DateTime LastUpdatedTime { get; set; }
        public Nullable<System.DateTime> DeletedTime { get; set; }
        public System.DateTime DataTimestamp { get; set; }
        public string SenserId { get; set; }
        public virtual MstUser User { get; set; }
        public virtual ICollection<TblTrapHistory> TblTrapHistory { get; set; }
        /// <summary>
        /// Any exception during conversion is passed on to the caller.
        /// </summary>
        public static implicit operator Model.TrapModel(MstTrap Src) {
            try {
                Core.TrapType? trapEnum = null;
                if (Src.TrapEnum.HasValue) {
                    // Enum.ToObject does not check the number against the defined members, so an
                    // unknown stored value still yields a TrapType carrying that number.
                    trapEnum = (Core.TrapType)Enum.ToObject(typeof(Core.TrapType), Src.TrapEnum);
                }

                var newTrap = new Model.TrapModel() {
                    CreatedTime = Src.CreatedTime,
                    DataTimestamp = Src.DataTimestamp,
                    DeletedTime = Src.DeletedTime,
                    HistoryList = new List<Model.TrapHistoryModel>(),
                    IsVisibled = Src.IsVisibled,
                    LastUpdatedTime = Src.LastUpdatedTime,
                    PhotoIdList = JsonConvert.DeserializeObject<List<Guid>>(Src.PhotoIdList),
                    SerialNo = Src.SerialNo,
                    TrapEnum = trapEnum,
                    TrapId = Src.TrapId,
                    TrapName = Src.TrapName,
                    UserId = Src.UserId,
                    Memo=Src.Memo,
                    SenserId=Src.SenserId
                };
                //罠設置履歴の反映
                if (Src.TblTrapHistory != null) {
                    // When the collection is null or has no items, HistoryList stays the empty
                    // list set in the initializer above, so callers get an empty list rather than
                    // null.
                    if (Src.TblTrapHistory.Any()) {
                        var histList = new List<Model.TrapHistoryModel>();
                        // Each row goes through TblTrapHistory's implicit conversion, and the list
                        // keeps the collection's enumeration order.
                        Src.TblTrapHistory.ToList().ForEach(item => {
                            histList.Add((Model.TrapHistoryModel)item);
                        });
                        newTrap.HistoryList = histList;
                    }
                }
                return newTrap;
            } catch (Exception e) {
                var s = e.Message;
                // A bare throw rethrows the same exception and keeps the stack trace from where it
                // was first thrown.
                throw;
            }
        }
    }
}
