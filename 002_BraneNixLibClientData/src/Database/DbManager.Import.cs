using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Core;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace BraneNix.Lib.Client.Data.Database
{
    public partial class DbManager
    {
        /// <summary>
        /// Copies one user's rows of one table from the source database into the target: a row
        /// the target holds under the same key is overwritten, any other row is added.
        /// </summary>
        private static void Upsert<T>(Guid UserId, HgContext TargetContext, HgContext SrcContext, Func<T, Guid> User) where T : class
        {
            var key = TargetContext.Model.FindEntityType(typeof(T)).FindPrimaryKey().Properties;
            foreach (var row in SrcContext.Set<T>().AsNoTracking().AsEnumerable().Where(_ => User(_) == UserId).ToList())
            {
                var existing = TargetContext.Set<T>().Find(key.Select(p => p.PropertyInfo.GetValue(row)).ToArray());
                if (existing == null)
                {
                    TargetContext.Set<T>().Add(row);
                }
                else
                {
                    TargetContext.Entry(existing).CurrentValues.SetValues(row);
                }
            }
            TargetContext.SaveChanges();
        }

        private void insertData0(Guid UserId, HgContext T, HgContext S) => Upsert<MstUser>(UserId, T, S, _ => _.UserId);
        private void insertData1(Guid UserId, HgContext T, HgContext S) => Upsert<MstTrap>(UserId, T, S, _ => _.UserId);
        private void insertData2(Guid UserId, HgContext T, HgContext S) => Upsert<TblDiary>(UserId, T, S, _ => _.UserId);
        private void insertData3(Guid UserId, HgContext T, HgContext S) => Upsert<TblDiaryCatch>(UserId, T, S, _ => _.UserId);
        private void insertData4(Guid UserId, HgContext T, HgContext S) => Upsert<TblDiaryTrap>(UserId, T, S, _ => _.UserId);
        private void insertData5(Guid UserId, HgContext T, HgContext S) => Upsert<TblDiaryHistory>(UserId, T, S, _ => _.UserId);
        private void insertData6(Guid UserId, HgContext T, HgContext S) => Upsert<TblPhoto>(UserId, T, S, _ => _.UserId);
        private void insertData7(Guid UserId, HgContext T, HgContext S) => Upsert<TblTrapHistory>(UserId, T, S, _ => _.UserId);
        private void insertData8(Guid UserId, HgContext T, HgContext S) => Upsert<TblDiarySetTrap>(UserId, T, S, _ => _.UserId);
        private void insertData9(Guid UserId, HgContext T, HgContext S) => Upsert<TblTrapWorkDiary>(UserId, T, S, _ => _.UserId);
        private void insertData10(Guid UserId, HgContext T, HgContext S) => Upsert<TblRequestserial>(UserId, T, S, _ => _.UserId);

        /// <summary>
        /// Gives each trap-setting diary that predates TBL_DIARY_SETTRAP its set-trap row; a diary
        /// that already has one is left alone, so running this again changes nothing.
        /// </summary>
        private void TransferDb(string ConnectionString)
        {
            using (var context = new HgContext(ConnectionString))
            {
                var setTrap = (int)ActionType.SetTrap;
                var missing = context.TblDiary
                    .Where(d => d.ActionTypeEnum == setTrap && !context.TblDiarySetTrap.Any(s => s.UserId == d.UserId && s.DiaryId == d.DiaryId))
                    .Include(d => d.TblDiaryTrap)
                    .ToList();
                foreach (var d in missing)
                {
                    context.TblDiarySetTrap.Add(new TblDiarySetTrap
                    {
                        UserId = d.UserId,
                        DiaryId = d.DiaryId,
                        IsRemoved = false,
                        EntryDate = d.EntryDate,
                        PhotoIdList = d.PhotoIdList,
                        Lat = d.Lat,
                        Lng = d.Lng,
                        LatOriginal = d.LatOriginal,
                        LngOriginal = d.LngOriginal,
                        TrapId = d.TblDiaryTrap?.TrapId,
                        WeatherType = d.WeatherTypeEnum,
                        AnimalType = d.AnimalTypeEnum,
                        AnimalTypeDescription = d.AnimalTypeDescription,
                        Memo = d.Memo,
                        CreatedTime = d.CreatedTime,
                        LastUpdatedTime = d.LastUpdatedTime,
                        DeletedTime = d.DeletedTime,
                        DataTimestamp = d.DataTimestamp
                    });
                }
                context.SaveChanges();
            }
        }
    }
}
