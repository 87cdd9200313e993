/*
 * Reads, checks, inserts, updates and soft-deletes trap diary rows in TblTrapWorkDiary through
 * HgContext. Each query or write opens its own HgContext from the connection string and disposes
 * it before returning, so the models handed back are not tracked. Some readers skip rows whose
 * DeletedTime is set, and Delete is what sets it. Readers that return photos decode each row's
 * JSON PhotoIdList, build file entries from its first ID only, and prefix every file name with
 * PhotoDir. Update, Add and Delete each run inside a transaction that commits after SaveChanges.
 */
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BraneNix.Lib.Client.Data.Extension
{
    /// <summary>
    /// Several methods ignore the Model they extend and take their keys from parameters, while
    /// GetByWorkDiaryID(string, string), CheckBySetTrapID, Update, Add and Delete read their keys
    /// from Model.
    /// </summary>
    public static class TrapWorkDiaryModelExtensions
    {

        /// <summary>
        /// Returns the user's non-deleted diaries, newest day first. Within one day they are
        /// ordered by CreatedTime, newest first. For example, entries made on the same date at
        /// 08:00 and 17:00 are ordered by when they were created, not by their EntryDate time of
        /// day.
        /// </summary>
        public static IEnumerable<TrapWorkDiaryModel> GetByUserID(this TrapWorkDiaryModel Model,
            Guid UserId, string ConnectionString)
        {
            var result = new List<TrapWorkDiaryModel>();

            using (var db = new HgContext(ConnectionString))
            {
                // ToList runs the query once and materializes the rows while the context is still
                // open.
                db.TblTrapWorkDiary.Where(
                _ => _.UserId == UserId &&
                _.DeletedTime == null
                ).OrderByDescending(_ => _.EntryDate.Date).ThenByDescending(_ => _.CreatedTime)
                .ToList().ForEach(d => result.Add(d));
            }
            // An empty list is returned when nothing matches, not null.
            return result;
        }

        /// <summary>
        /// 日誌を一件取得
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="DiaryId"></param>
        /// <param name="ConnectionString"></param>
        /// <param name="PhotoDir"></param>
        /// <returns></returns>
        public static TrapWorkDiaryModel GetByDiaryID(this TrapWorkDiaryModel Model,
            Guid DiaryId, string ConnectionString, string PhotoDir)
        {
            // The query can yield several rows, and only the first is returned below. No
            // DeletedTime filter is applied, so a soft-deleted row is returned as well.
            var result = new List<TrapWorkDiaryModel>();

            using (var db = new HgContext(ConnectionString))
            {
                db.TblTrapWorkDiary.Where(
                _ => _.DiaryId == DiaryId
                ).ToList().ForEach(item =>
                {
                    //写真ID一覧
                    var photoIdList = JsonConvert.DeserializeObject<List<Guid>>(item.PhotoIdList);
                    //ファイルが存在しない場合Emptyを設定する
                    if (photoIdList.Count == 0)
                    {
                        // The Guid.Empty placeholder gives First() an element, so a diary with no
                        // photos still gets file entries built from Guid.Empty rather than an
                        // empty Files.
                        photoIdList.Add(Guid.Empty);
                    }
                    // Only the first photo ID is turned into file names; any further IDs in the
                    // list are not used here.
                    var photoFiles = PhotoFileName.Create(photoIdList.First());
                    photoFiles.ToList().ForEach(d =>
                    {
                        // With PhotoDir "Photos" and a file name "x.jpg", Path.Combine gives
                        // "Photos" joined to "x.jpg" with the platform separator. A rooted file
                        // name is returned unchanged.
                        d.FileName = Path.Combine(PhotoDir, d.FileName);
                    });

                    result.Add(item);
                    // Files is assigned through the list's element, so it lands on the object the
                    // caller receives.
                    result.Last().Files = photoFiles;
                });
            }

            if (result.Any())
            {
                return result.First();
            }
            else
            {
                // The caller gets null when no row has this DiaryId.
                return null;
            }
        }


        /// <summary>
        /// 日誌一覧を取得
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="DiaryIdList"></param>
        /// <param name="ConnectionString"></param>
        /// <param name="PhotoDir"></param>
        /// <returns></returns>
        public static List<TrapWorkDiaryModel> GetByDiaryIDList(this TrapWorkDiaryModel Model,
            List<Guid> DiaryIdList, string ConnectionString, string PhotoDir)
        {
            var result = new List<TrapWorkDiaryModel>();

            using (var db = new HgContext(ConnectionString))
            {
                // Contains is translated into a SQL IN list, and an empty DiaryIdList yields no
                // rows. No ordering is applied, so results follow the database rather than
                // DiaryIdList, and soft-deleted rows are included.
                db.TblTrapWorkDiary.Where(
                _ => DiaryIdList.Contains(_.DiaryId)
                ).ToList().ForEach(item =>
                {
                    //写真ID一覧
                    var photoIdList = JsonConvert.DeserializeObject<List<Guid>>(item.PhotoIdList);
                    //ファイルが存在しない場合Emptyを設定する
                    if (photoIdList.Count == 0)
                    {
                        photoIdList.Add(Guid.Empty);
                    }
                    var photoFiles = PhotoFileName.Create(photoIdList.First());
                    photoFiles.ToList().ForEach(d =>
                    {
                        d.FileName = Path.Combine(PhotoDir, d.FileName);
                    });

                    result.Add(item);
                    result.Last().Files = photoFiles;
                });
            }

            // An empty list is returned when no IDs match.
            return result;
        }


        /// <summary>
        /// 作業日誌一覧を取得
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="ConnectionString"></param>
        /// <param name="PhotoDir"></param>
        /// <returns></returns>
        public static List<TrapWorkDiaryModel> GetByWorkDiaryID(this TrapWorkDiaryModel Model,
            string ConnectionString, string PhotoDir)
        {
            var result = new List<TrapWorkDiaryModel>();

            using (var db = new HgContext(ConnectionString))
            {
                // Model.DiaryId is compared with the WorkDiaryId column and combined with
                // Model.UserId. Deleted rows are not filtered out here.
                db.TblTrapWorkDiary.Where(
                _=>_.UserId == Model.UserId && _.WorkDiaryId == Model.DiaryId
                ).ToList().ForEach(item =>
                {
                    //写真ID一覧
                    var photoIdList = JsonConvert.DeserializeObject<List<Guid>>(item.PhotoIdList);
                    //ファイルが存在しない場合Emptyを設定する
                    if (photoIdList.Count == 0)
                    {
                        photoIdList.Add(Guid.Empty);
                    }
                    var photoFiles = PhotoFileName.Create(photoIdList.First());
                    photoFiles.ToList().ForEach(d =>
                    {
                        d.FileName = Path.Combine(PhotoDir, d.FileName);
                    });

                    result.Add(item);
                    result.Last().Files = photoFiles;
                });
            }

            return result;
        }


        /// <summary>
        /// 罠日誌を取得する
        /// </summary>
        /// <param name="DiaryData"></param>
        /// <param name="ConnectionString"></param>
        /// <param name="PhotoDir"></param>
        /// <returns></returns>
        public static async Task<TrapWorkDiaryModel> GetByDiaryData(this TrapWorkDiaryModel Model,
            DiaryModel DiaryData, string ConnectionString, string PhotoDir)
        {
            var result = new List<TrapWorkDiaryModel>();

            using (var db = new HgContext(ConnectionString))
            {
                // ForEachAsync streams rows and is awaited inside the using, so the context stays
                // open until every row has been handled.
                await db.TblTrapWorkDiary.Where(
                _ => _.DiaryId == DiaryData.DiaryId &&
                _.DeletedTime == null
                ).ForEachAsync(item =>
                {
                    //写真ID一覧
                    var photoIdList = JsonConvert.DeserializeObject<List<Guid>>(item.PhotoIdList);
                    //ファイルが存在しない場合Emptyを設定する
                    if (photoIdList.Count == 0)
                    {
                        photoIdList.Add(Guid.Empty);
                    }
                    var photoFiles = PhotoFileName.Create(photoIdList.First());
                    photoFiles.ToList().ForEach(d =>
                    {
                        d.FileName = Path.Combine(PhotoDir, d.FileName);
                    });
                    result.Add(item);
                    result.Last().Files = photoFiles;
                });
            }

            if (result.Any())
            {
                return result.First();

            }
            else
            {
                // With no live match a blank model is returned instead of null, so callers must
                // tell "not found" apart by its fields.
                return new TrapWorkDiaryModel();

            }
        }

        /// <summary>
        /// 作業日誌を取得
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="WorkDiaryId"></param>
        /// <param name="ConnectionString"></param>
        /// <param name="PhotoDir"></param>
        /// <returns></returns>
        public static ObservableCollection<TrapWorkDiaryModel> GetByWorkDiaryID(this TrapWorkDiaryModel Model,
            Guid WorkDiaryId, string ConnectionString, string PhotoDir)
        {
            var result = new ObservableCollection<TrapWorkDiaryModel>();

            using (var db = new HgContext(ConnectionString))
            {
                // Sorting uses the full EntryDate including time of day, unlike GetByUserID, which
                // sorts by the date part only.
                db.TblTrapWorkDiary.Where(
                _ => _.WorkDiaryId == WorkDiaryId &&
                _.DeletedTime == null
                ).OrderByDescending(_ => _.EntryDate).ThenByDescending(_ => _.CreatedTime)
                .ToList().ForEach(item =>
                {
                    //写真ID一覧
                    var photoIdList = JsonConvert.DeserializeObject<List<Guid>>(item.PhotoIdList);
                    //ファイルが存在しない場合Emptyを設定する
                    if (photoIdList.Count == 0)
                    {
                        photoIdList.Add(Guid.Empty);
                    }
                    var photoFiles = PhotoFileName.Create(photoIdList.First());
                    photoFiles.ToList().ForEach(d =>
                    {
                        d.FileName = Path.Combine(PhotoDir, d.FileName);
                    });
                    result.Add(item);
                    result.Last().Files = photoFiles;
                });
            }

            if (result.Any())
            {
                return result;
            }
            else
            {
                // No matches give null rather than an empty collection.
                return null;
            }
        }

        /// <summary>
        /// 作業日誌があるか確認する
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="DiaryId"></param>
        /// <param name="ConnectionString"></param>
        /// <returns></returns>
        public static bool CheckByWorkDiaryID(this TrapWorkDiaryModel Model,
            Guid DiaryId, string ConnectionString)
        {

            var result = false;

            using (var db = new HgContext(ConnectionString))
            {
                // Any is translated into an existence query. The DiaryId parameter is matched
                // against the WorkDiaryId column of live rows.
                if (db.TblTrapWorkDiary.Where(
                _ => _.WorkDiaryId == DiaryId &&
                _.DeletedTime == null
                ).Any())
                {
                    result = true;
                }
            }

            return result;
        }


        /// <summary>
        /// 設置作業日を指定して罠日誌があるか判定する
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="ConnectionString"></param>
        /// <returns></returns>
        public static bool CheckBySetTrapID(this TrapWorkDiaryModel Model,
            string ConnectionString)
        {

            var result = false;



            using (var db = new HgContext(ConnectionString))
            {
                // The query is deferred; it is sent to the database separately by Any and then by
                // First.
                var SetTrapDiarys = db.TblDiarySetTrap.Where(
                _ => _.DiaryId == Model.WorkDiaryId &&
                _.DeletedTime == null
                );


                if (SetTrapDiarys.Any())
                {

                    // First has no ordering, so if several live set-trap rows share this DiaryId,
                    // which one is taken is up to the database.
                    var Diary = SetTrapDiarys.First();
                    if (db.TblDiary.Where(
                        _ => _.DiaryId == Diary.DiaryId &&
                        _.DeletedTime == null).Any())
                    {
                        // Diary.DiaryId equals Model.WorkDiaryId by the filter above, so this
                        // rejects an empty WorkDiaryId. For example, WorkDiaryId = Guid.Empty
                        // returns false even when matching rows exist in both tables.
                        if (Diary.DiaryId != Guid.Empty)
                        {
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        public static void Update(this TrapWorkDiaryModel Model, DateTime nowTime, string ConnectionString)
        {

            // nowTime is written as LastUpdatedTime; the other timestamps come from the model as given.
            try
            {
                using (var db = new HgContext(ConnectionString))
                using (IDbContextTransaction transaction = db.Database.BeginTransaction())

                {

                    // A fresh detached entity is built, and Update marks every column as modified.
                    // Any field left out here is written as its default.
                    var item = new TblTrapWorkDiary
                    {
                        UserId = Model.UserId,
                        DiaryId = Model.DiaryId,
                        WorkDiaryId = Model.WorkDiaryId,
                        EntryDate = Model.EntryDate,
                        PhotoIdList = JsonConvert.SerializeObject(Model.PhotoIdList),
                        Lat = Model.Lat,
                        Lng = Model.Lng,
                        LatOriginal = Model.LatOriginal,
                        LngOriginal = Model.LngOriginal,
                        TrapStatus = (int?)Model.TrapStatus,
                        AnimalType = (int?)Model.AnimalType,
                        AnimalTypeDescription = Model.AnimalTypeDescription,
                        CreaterName = Model.CreaterName,
                        WeatherType = (int?)Model.WeatherType,
                        Memo = Model.Memo,
                        Json = Model.Json,
                        SetupLocationName = Model.SetupLocationName,
                        TrapOwnerName = Model.TrapOwnerName,
                        TrapType = (int?)Model.TrapType,

                        DataTimestamp = Model.DataTimestamp,
                        CreatedTime = Model.CreatedTime,
                        LastUpdatedTime = nowTime,
                        DeletedTime = Model.DeletedTime

                    };
                    // If no row with this key exists, SaveChanges affects zero rows and EF Core
                    // throws a concurrency exception.
                    db.TblTrapWorkDiary.Update(item);
                    db.SaveChanges();
                    transaction.Commit();

                }
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                // The exception propagates. Because Commit was not reached, disposing the
                // transaction rolls it back.
                throw ex;
            }
        }



        /// <summary>
        /// Inserts a new row built from the model. All timestamps, including LastUpdatedTime, are
        /// taken from the model as given.
        /// </summary>
        public static void Add(this TrapWorkDiaryModel Model, DateTime nowTime, string ConnectionString)
        {

            try
            {

                using (var db = new HgContext(ConnectionString))
                using (IDbContextTransaction transaction = db.Database.BeginTransaction())

                {


                    var item = new TblTrapWorkDiary
                    {
                        UserId = Model.UserId,
                        DiaryId = Model.DiaryId,
                        WorkDiaryId = Model.WorkDiaryId,
                        EntryDate = Model.EntryDate,
                        PhotoIdList = JsonConvert.SerializeObject(Model.PhotoIdList),
                        Lat = Model.Lat,
                        Lng = Model.Lng,
                        LatOriginal = Model.LatOriginal,
                        LngOriginal = Model.LngOriginal,
                        TrapStatus = (int?)Model.TrapStatus,
                        AnimalType = (int?)Model.AnimalType,
                        AnimalTypeDescription = Model.AnimalTypeDescription,
                        CreaterName = Model.CreaterName,
                        WeatherType = (int?)Model.WeatherType,
                        Memo = Model.Memo,
                        SetupLocationName = Model.SetupLocationName,
                        TrapOwnerName = Model.TrapOwnerName,
                        TrapType = (int?)Model.TrapType,

                        Json = Model.Json,

                        CreatedTime = Model.CreatedTime,
                        LastUpdatedTime = Model.LastUpdatedTime,
                        DeletedTime = Model.DeletedTime,
                        DataTimestamp = Model.DataTimestamp

                    };

                    // Add marks the entity as Added, so SaveChanges issues an INSERT. A row whose
                    // key already exists fails there and the exception is rethrown below.
                    db.TblTrapWorkDiary.Add(item);
                    db.SaveChanges();
                    transaction.Commit();

                }
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                throw ex;
            }
        }

        /// <summary>
        /// 日誌を削除する
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="ConnectionString"></param>
        public static void Delete(this TrapWorkDiaryModel Model, string ConnectionString)
        {
            // One JST timestamp is taken up front so that DeletedTime and DataTimestamp get the
            // same value.
            var DataTimestamp = TimeUtil.JstNow();

            using (var db = new HgContext(ConnectionString))
            using (IDbContextTransaction transaction = db.Database.BeginTransaction()) {

                // Matching on both UserId and DiaryId means a row owned by another user is never
                // marked deleted. The row stays in the table; only its timestamps change.
                var item = db.TblTrapWorkDiary.FirstOrDefault(_ => _.UserId == Model.UserId && _.DiaryId == Model.DiaryId);
                if (item != null)
                {
                    item.DeletedTime = DataTimestamp;
                    item.DataTimestamp = DataTimestamp;

                    db.TblTrapWorkDiary.Update(item);
                    db.SaveChanges();
                }


                // When no row matched, the transaction commits with nothing written.
                transaction.Commit();

            }
        }

        public static void FillHistory(this TrapWorkDiaryModel Model, string ConnectionString)
        {
        }
    }
}
