using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace BraneNix.Lib.Client.Data.Extension
{
    /// <summary>
    /// Data access for the trap master (MST_TRAP), its state history (TBL_TRAP_HISTORY) and the
    /// link of a diary entry to a trap (TBL_DIARY_TRAP). A history row carries the same Timestamp
    /// as the diary history row written in the same save, which is how the trap list finds the
    /// state a diary entry gave its trap.
    /// </summary>
    public static class TrapModelExtensions
    {
        /// <summary>
        /// 全件取得: the user's traps that are not deleted and are shown (IsVisibled), oldest
        /// first. Hidden traps, such as the default traps, are left out.
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <param name="ConnectionString"></param>
        /// <returns></returns>
        public static async Task<List<TrapModel>> GetAll(this TrapModel Model, Guid UserId, string ConnectionString)
        {
            var result = new List<TrapModel>();
            using (var context = new HgContext(ConnectionString))
            {
                await context.MstTrap
                    .Where(_ => _.UserId == UserId && _.DeletedTime == null && _.IsVisibled)
                    .OrderBy(_ => _.CreatedTime)
                    .ForEachAsync(item => result.Add(item));
            }
            return result;
        }

        /// <summary>
        /// 指定IDのわなを取得: hidden traps included, with the history. Null when the trap is not
        /// stored or deleted.
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <param name="TrapId"></param>
        /// <param name="ConnectionString"></param>
        /// <returns></returns>
        public static async Task<TrapModel> Get(this TrapModel Model, Guid UserId, Guid TrapId, string ConnectionString)
        {
            using (var context = new HgContext(ConnectionString))
            {
                var trap = await context.MstTrap
                    .Include(_ => _.TblTrapHistory)
                    .FirstOrDefaultAsync(_ => _.UserId == UserId && _.TrapId == TrapId && _.DeletedTime == null);
                return trap == null ? null : (TrapModel)trap;
            }
        }

        /// <summary>
        /// 日誌のわなを取得: the trap the diary entry is linked to. Null when the entry has no
        /// trap or the trap is deleted.
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <param name="DiaryId"></param>
        /// <param name="ConnectionString"></param>
        /// <returns></returns>
        public static async Task<TrapModel> GetDiatyTrap(this TrapModel Model, Guid UserId, Guid DiaryId, string ConnectionString)
        {
            Guid? TrapId;
            using (var context = new HgContext(ConnectionString))
            {
                TrapId = (await context.TblDiaryTrap.FirstOrDefaultAsync(_ => _.UserId == UserId && _.DiaryId == DiaryId))?.TrapId;
            }
            return TrapId == null ? null : await Model.Get(UserId, TrapId.Value, ConnectionString);
        }

        /// <summary>
        /// True while the trap of the diary entry still exists; false when the entry has no trap
        /// or its trap is deleted or hidden (the screens delete a trap by hiding it).
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="DiaryId"></param>
        /// <param name="ConnectionString"></param>
        /// <returns></returns>
        public static async Task<bool> isDeleteTrap(Guid UserId, Guid DiaryId, string ConnectionString)
        {
            var trap = await new TrapModel().GetDiatyTrap(UserId, DiaryId, ConnectionString);
            return trap != null && trap.IsVisibled;
        }

        /// <summary>
        /// 既定わなの登録: one hidden trap per trap type (Unknown excepted), for catches whose trap
        /// was not registered. Its id is the empty Guid with the type number as last digit, e.g.
        /// type 3 gives 00000000-0000-0000-0000-000000000003. Missing ones are added; the user's
        /// default traps are returned.
        /// </summary>
        /// <param name="Model">UserId is the user</param>
        /// <param name="ConnectionString"></param>
        /// <returns></returns>
        public static List<MstTrap> AddDefault(this TrapModel Model, string ConnectionString)
        {
            var nowTime = TimeUtil.JstNow();
            var strId = Guid.Empty.ToString();
            var defaults = Enum.GetValues(typeof(TrapType)).Cast<TrapType>().Distinct()
                .Where(_ => _ != TrapType.Unknown)
                .ToDictionary(_ => new Guid(strId.Substring(0, strId.Length - 1) + ((int)_).ToString()), _ => _);
            var ids = defaults.Keys.ToList();

            using (var context = new HgContext(ConnectionString))
            using (var tran = context.Database.BeginTransaction())
            {
                var stored = context.MstTrap.Where(_ => _.UserId == Model.UserId && ids.Contains(_.TrapId)).Select(_ => _.TrapId).ToList();
                defaults.Where(_ => !stored.Contains(_.Key)).ToList().ForEach(item =>
                {
                    context.MstTrap.Add(new MstTrap(Model.UserId, nowTime, false)
                    {
                        TrapId = item.Key,
                        TrapName = Constant.TrapTypeLabel.ContainsKey((int)item.Value) ? Constant.TrapTypeLabel[(int)item.Value] : item.Value.ToString(),
                        TrapEnum = (int)item.Value
                    });
                });
                context.SaveChanges();
                tran.Commit();

                return context.MstTrap.Where(_ => _.UserId == Model.UserId && ids.Contains(_.TrapId)).ToList();
            }
        }

        /// <summary>
        /// 新規登録: the trap, and when AddHistory is set, History as its latest state at NowTime.
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="History">position and removed state of the trap</param>
        /// <param name="NowTime"></param>
        /// <param name="ConnectionString"></param>
        /// <param name="AddHistory"></param>
        public static void Add(this TrapModel Model, TrapHistoryModel History, DateTime NowTime, string ConnectionString, bool AddHistory)
        {
            using (var context = new HgContext(ConnectionString))
            using (var tran = context.Database.BeginTransaction())
            {
                var trap = new MstTrap(Model.UserId, NowTime, Model.IsVisibled) { TrapId = Model.TrapId };
                context.MstTrap.Add(trap);
                SetTrap(trap, Model, NowTime);
                if (AddHistory)
                {
                    AddHistoryRow(context, Model, History, NowTime, true);
                }
                context.SaveChanges();
                tran.Commit();
            }
        }

        /// <summary>
        /// 更新: the trap's fields (the trap is added when not stored yet), and when AddHistory is
        /// set, History as its latest state at NowTime. A catch updates the trap without history.
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="History">position and removed state of the trap</param>
        /// <param name="NowTime"></param>
        /// <param name="ConnectionString"></param>
        /// <param name="AddHistory"></param>
        public static void Update(this TrapModel Model, TrapHistoryModel History, DateTime NowTime, string ConnectionString, bool AddHistory)
        {
            using (var context = new HgContext(ConnectionString))
            using (var tran = context.Database.BeginTransaction())
            {
                var trap = context.MstTrap.FirstOrDefault(_ => _.UserId == Model.UserId && _.TrapId == Model.TrapId);
                if (trap == null)
                {
                    trap = new MstTrap(Model.UserId, NowTime, Model.IsVisibled) { TrapId = Model.TrapId };
                    context.MstTrap.Add(trap);
                }
                SetTrap(trap, Model, NowTime);
                if (AddHistory)
                {
                    AddHistoryRow(context, Model, History, NowTime, true);
                }
                context.SaveChanges();
                tran.Commit();
            }
        }

        /// <summary>
        /// 履歴のみ更新: History is kept as the trap's state at NowTime, leaving the trap and its
        /// latest state as they are.
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="NowTime"></param>
        /// <param name="History"></param>
        /// <param name="ConnectionString"></param>
        public static void HistoryUpdate(this TrapModel Model, DateTime NowTime, TrapHistoryModel History, string ConnectionString)
        {
            using (var context = new HgContext(ConnectionString))
            using (var tran = context.Database.BeginTransaction())
            {
                AddHistoryRow(context, Model, History, NowTime, false);
                context.SaveChanges();
                tran.Commit();
            }
        }

        /// <summary>
        /// 履歴を戻す: the trap's latest state is withdrawn (marked deleted) and the state before it
        /// becomes the latest again. Nothing happens when the trap has no latest state.
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="TrapId"></param>
        /// <param name="ConnectionString"></param>
        public static void HistoryRollBack(Guid UserId, Guid TrapId, string ConnectionString)
        {
            var nowTime = TimeUtil.JstNow();
            using (var context = new HgContext(ConnectionString))
            using (var tran = context.Database.BeginTransaction())
            {
                var latest = context.TblTrapHistory.FirstOrDefault(_ => _.UserId == UserId && _.TrapId == TrapId && _.IsLatest && _.DeletedTime == null);
                if (latest != null)
                {
                    latest.IsLatest = false;
                    latest.DeletedTime = nowTime;
                    latest.LastUpdatedTime = nowTime;
                    latest.DataTimestamp = nowTime;

                    var previous = context.TblTrapHistory
                        .Where(_ => _.UserId == UserId && _.TrapId == TrapId && _.DeletedTime == null && _.Timestamp < latest.Timestamp)
                        .OrderByDescending(_ => _.Timestamp).FirstOrDefault();
                    if (previous != null)
                    {
                        previous.IsLatest = true;
                        previous.LastUpdatedTime = nowTime;
                        previous.DataTimestamp = nowTime;
                    }
                    context.SaveChanges();
                }
                tran.Commit();
            }
        }

        /// <summary>
        /// 日誌にわなを紐付け: the diary entry (of the trap's user) is linked to this trap.
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="DiaryId"></param>
        /// <param name="ConnectionString"></param>
        public static void AddDiaryTrap(this TrapModel Model, Guid DiaryId, string ConnectionString)
        {
            SetDiaryTrap(Model, DiaryId, ConnectionString);
        }

        /// <summary>
        /// 日誌のわなを変更: the diary entry is linked to this trap instead of the one before.
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="DiaryId"></param>
        /// <param name="ConnectionString"></param>
        public static void UpdateDiaryTrap(this TrapModel Model, Guid DiaryId, string ConnectionString)
        {
            SetDiaryTrap(Model, DiaryId, ConnectionString);
        }

        static void SetDiaryTrap(TrapModel Model, Guid DiaryId, string ConnectionString)
        {
            var nowTime = TimeUtil.JstNow();
            using (var context = new HgContext(ConnectionString))
            using (var tran = context.Database.BeginTransaction())
            {
                var diaryTrap = context.TblDiaryTrap.FirstOrDefault(_ => _.UserId == Model.UserId && _.DiaryId == DiaryId);
                if (diaryTrap == null)
                {
                    diaryTrap = new TblDiaryTrap { UserId = Model.UserId, DiaryId = DiaryId, CreatedTime = nowTime };
                    context.TblDiaryTrap.Add(diaryTrap);
                }
                diaryTrap.TrapId = Model.TrapId;
                diaryTrap.DeletedTime = null;
                diaryTrap.LastUpdatedTime = nowTime;
                diaryTrap.DataTimestamp = nowTime;
                context.SaveChanges();
                tran.Commit();
            }
        }

        static void SetTrap(MstTrap trap, TrapModel Model, DateTime NowTime)
        {
            trap.TrapName = Model.TrapName ?? "";
            trap.PhotoIdList = JsonConvert.SerializeObject(Model.PhotoIdList ?? new List<Guid>());
            trap.TrapEnum = (int?)Model.TrapEnum;
            trap.SerialNo = Model.SerialNo ?? "";
            trap.Memo = Model.Memo ?? "";
            trap.IsVisibled = Model.IsVisibled;
            trap.SenserId = Model.SenserId ?? "";
            trap.DeletedTime = null;
            trap.LastUpdatedTime = NowTime;
            trap.DataTimestamp = NowTime;
        }

        /// <summary>
        /// A history row at NowTime with the trap's fields and History's position and removed
        /// state; without a position in History the last known one is kept. As the latest row it
        /// takes the IsLatest mark from the rows before it.
        /// </summary>
        static void AddHistoryRow(HgContext context, TrapModel Model, TrapHistoryModel History, DateTime NowTime, bool IsLatest)
        {
            var rows = context.TblTrapHistory.Where(_ => _.UserId == Model.UserId && _.TrapId == Model.TrapId && _.DeletedTime == null).ToList();
            var last = rows.OrderByDescending(_ => _.Timestamp).FirstOrDefault();
            if (IsLatest)
            {
                rows.Where(_ => _.IsLatest).ToList().ForEach(_ => { _.IsLatest = false; _.LastUpdatedTime = NowTime; _.DataTimestamp = NowTime; });
            }
            context.TblTrapHistory.Add(new TblTrapHistory
            {
                UserId = Model.UserId,
                TrapId = Model.TrapId,
                Timestamp = NowTime,
                PhotoIdList = JsonConvert.SerializeObject(History?.PhotoIdList ?? Model.PhotoIdList ?? new List<Guid>()),
                Lat = History?.Lat ?? last?.Lat ?? 0,
                Lng = History?.Lng ?? last?.Lng ?? 0,
                IsRemoved = History?.IsRemoved ?? false,
                IsLatest = IsLatest,
                TrapName = Model.TrapName ?? "",
                TrapEnum = (int?)Model.TrapEnum,
                SerialNo = Model.SerialNo ?? "",
                Memo = Model.Memo ?? "",
                IsVisibled = Model.IsVisibled,
                CreatedTime = NowTime,
                LastUpdatedTime = NowTime,
                DeletedTime = null,
                DataTimestamp = NowTime,
                SenserId = Model.SenserId ?? ""
            });
        }
    }
}
