/*
 * Reads trap work diary rows through HgContext and turns each one into a TrapWorkDiaryGalleryModel
 * whose photo file names sit under a given photo directory. SearchList returns the undeleted rows
 * of one work diary entered within the last year, newest first. GetByDiaryData returns one
 * undeleted row matched by diary ID, or an empty model. Both methods parse the row's JSON photo ID
 * list, put Guid.Empty in place of an empty list, build file names from the first ID only, and
 * cast nullable integer codes to enums; neither reads the Model receiver.
 */
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace BraneNix.Lib.Client.Data.Extension
{
    public static class TrapWorkDiaryGalleryExtentions
    {
        /// <summary>
        /// 日誌一覧取得
        /// </summary>
        /// <param name="Model">Model</param>
        /// <param name="MyUserId">認証ユーザ</param>
        /// <param name="DiaryId">日誌ID</param>
        /// <param name="ConnectionString">接続文字列</param>
        /// <param name="PhotoDir">写真ディレクトリ</param>
        /// <returns>日誌一覧</returns>
        public static IEnumerable<TrapWorkDiaryGalleryModel> SearchList(this TrapWorkDiaryGalleryModel Model, Guid MyUserId, Guid DiaryId, string ConnectionString, string PhotoDir)
        {
            var result = new List<TrapWorkDiaryGalleryModel>();

            using (var db = new HgContext(ConnectionString))
            {
                // Any exception from the query, the JSON parsing or the file name building lands
                // here and its message is thrown away. Rows added before the failure stay in
                // result, so the caller gets a partial or empty list instead of an error.
                try
                {
                    // The DiaryId parameter is matched against the WorkDiaryId column here. The
                    // date test is strict, so a row dated exactly one year before today's date is
                    // left out. ToList loads the rows first, so the conversion below runs in
                    // memory, not in the database.
                    db.TblTrapWorkDiary
                    .Where(_ => _.DeletedTime == null && _.EntryDate> DateTime.Now.Date.AddYears(-1) && _.WorkDiaryId == DiaryId)
                    .OrderByDescending(_ => _.EntryDate)
                    .ThenByDescending(_ => _.CreatedTime)
                    .ToList()
                    .ForEach(WorkDIaryItem =>
                    {
                        // Starts empty so that a null or empty PhotoIdList column leaves no IDs;
                        // the check below then adds the placeholder.
                        var ids = new List<Guid>();

                        if (!string.IsNullOrEmpty(WorkDIaryItem.PhotoIdList))
                        {
                            ids = JsonConvert.DeserializeObject<List<Guid>>(WorkDIaryItem.PhotoIdList);
                        }

                        // Guarantees at least one element, so ids.First() below cannot fail on an
                        // empty list.
                        if (ids.Count == 0)
                        {
                            ids.Add(Guid.Empty);//ダミー写真をいれる
                        }

                        // Only the first photo ID gets file names; any further IDs are kept in
                        // PhotoIdList and reported through HasMultiPhoto.
                        var files = PhotoFileName.Create(ids.First());
                        //写真のファイル名にディレクトリを追加する
                        files.ToList().ForEach(_ => _.FileName = Path.Combine(PhotoDir, _.FileName));

                        // Most fields are copied straight from the row, but MyUserId comes from
                        // the caller while UserId comes from the row. HasMultiPhoto is true for
                        // two or more IDs, so a JSON list of three IDs gives true, and an empty
                        // list, which becomes one Guid.Empty, gives false.
                        result.Add(new TrapWorkDiaryGalleryModel()
                        {
                            WorkDiaryId = WorkDIaryItem.WorkDiaryId,
                            DiaryId = WorkDIaryItem.DiaryId,
                            UserId = WorkDIaryItem.UserId,
                            EntryDate = WorkDIaryItem.EntryDate,
                            PhotoIdList = ids,
                            Files = files,
                            Lat = WorkDIaryItem.Lat,
                            LatOriginal = WorkDIaryItem.LatOriginal,
                            Lng = WorkDIaryItem.Lng,
                            LngOriginal = WorkDIaryItem.LngOriginal,
                            TrapType= WorkDIaryItem.TrapType == null ? null : (TrapType)WorkDIaryItem.TrapType,
                            HasMultiPhoto = ids.Count() >= 2,
                            TrapStatus= WorkDIaryItem.TrapStatus == null ? null : (TrapStatusType)WorkDIaryItem.TrapStatus,
                            AnimalType = WorkDIaryItem.AnimalType == null ? null : (AnimalType)WorkDIaryItem.AnimalType,
                            AnimalTypeDescription = WorkDIaryItem.AnimalTypeDescription,
                            CreaterName = WorkDIaryItem.CreaterName,
                            WeatherType = WorkDIaryItem.WeatherType == null ? null : (WeatherType)WorkDIaryItem.WeatherType,
                            Memo = WorkDIaryItem.Memo,
                            Json = WorkDIaryItem.Json,
                            SetupLocationName = WorkDIaryItem.SetupLocationName,
                            TrapOwnerName=WorkDIaryItem.TrapOwnerName,
                            CreatedTime = WorkDIaryItem.CreatedTime,
                            DeletedTime = WorkDIaryItem.DeletedTime,
                            LastUpdatedTime = WorkDIaryItem.LastUpdatedTime,
                            DataTimestamp = WorkDIaryItem.DataTimestamp,
                            MyUserId = MyUserId
                        });
                    });
                }
                catch (Exception Ex)
                {
                    _ = Ex.Message;
                }
            }

            // Sorts again by the same keys the query already used, so the order matches the
            // database order even if the loop is changed.
            return result.OrderByDescending(_ => _.EntryDate).ThenByDescending(_ => _.CreatedTime);
        }

        /// <summary>
        /// 指定IDの日誌を取得
        /// </summary>
        /// <param name="Model">Model</param>
        /// <param name="MyUserId">認証ユーザ</param>
        /// <param name="DiaryId">日誌ID</param>
        /// <param name="ConnectionString">接続文字列</param>
        /// <param name="PhotoDir">写真ディレクトリ</param>
        /// <returns>日誌</returns>
        public static TrapWorkDiaryGalleryModel GetByDiaryData(this TrapWorkDiaryGalleryModel Model, Guid MyUserId, Guid DiaryId, string ConnectionString, string PhotoDir)
        {
            var result = new List<TrapWorkDiaryGalleryModel>();

            // This method has no try block, so unlike SearchList any database or JSON exception
            // reaches the caller.
            using (var db = new HgContext(ConnectionString))
            {
                // Filters on the DiaryId column, not WorkDiaryId as SearchList does, and applies
                // no one-year cutoff. Every matching row is converted, even though only one is
                // returned.
                db.TblTrapWorkDiary
                .Where(_ => _.DiaryId == DiaryId && _.DeletedTime == null)
                .ToList()
                .ForEach(WorkDIaryItem =>
                {
                    // Same photo handling as SearchList: an empty or missing list becomes a single
                    // Guid.Empty, and file names come from the first ID.
                    var ids = new List<Guid>();

                    if (!string.IsNullOrEmpty(WorkDIaryItem.PhotoIdList))
                    {
                        ids = JsonConvert.DeserializeObject<List<Guid>>(WorkDIaryItem.PhotoIdList);
                    }

                    if (ids.Count == 0)
                    {
                        ids.Add(Guid.Empty);//ダミー写真をいれる
                    }

                    var files = PhotoFileName.Create(ids.First());
                    //写真のファイル名にディレクトリを追加する
                    files.ToList().ForEach(_ => _.FileName = Path.Combine(PhotoDir, _.FileName));

                    // Same mapping as SearchList, with TrapType set later in the initializer; the
                    // order of assignments does not change the result.
                    result.Add(new TrapWorkDiaryGalleryModel()
                    {
                        WorkDiaryId = WorkDIaryItem.WorkDiaryId,
                        DiaryId = WorkDIaryItem.DiaryId,
                        UserId = WorkDIaryItem.UserId,
                        EntryDate = WorkDIaryItem.EntryDate,
                        PhotoIdList = ids,
                        Files = files,
                        Lat = WorkDIaryItem.Lat,
                        LatOriginal = WorkDIaryItem.LatOriginal,
                        Lng = WorkDIaryItem.Lng,
                        LngOriginal = WorkDIaryItem.LngOriginal,
                        HasMultiPhoto = ids.Count() >= 2,
                        TrapStatus = WorkDIaryItem.TrapStatus == null ? null : (TrapStatusType)WorkDIaryItem.TrapStatus,
                        AnimalType = WorkDIaryItem.AnimalType == null ? null : (AnimalType)WorkDIaryItem.AnimalType,
                        AnimalTypeDescription = WorkDIaryItem.AnimalTypeDescription,
                        CreaterName = WorkDIaryItem.CreaterName,
                        WeatherType = WorkDIaryItem.WeatherType == null ? null : (WeatherType)WorkDIaryItem.WeatherType,
                        Memo = WorkDIaryItem.Memo,
                        Json = WorkDIaryItem.Json,
                        SetupLocationName = WorkDIaryItem.SetupLocationName,
                        TrapOwnerName = WorkDIaryItem.TrapOwnerName,
                        TrapType = WorkDIaryItem.TrapType == null ? null : (TrapType)WorkDIaryItem.TrapType,
                        CreatedTime = WorkDIaryItem.CreatedTime,
                        DeletedTime = WorkDIaryItem.DeletedTime,
                        LastUpdatedTime = WorkDIaryItem.LastUpdatedTime,
                        DataTimestamp = WorkDIaryItem.DataTimestamp,
                        MyUserId = MyUserId
                    });

                    result.Last().Files = files;
                });
            }

            // No ordering is applied, so when several rows match, the first one in query order is
            // returned. When none match, a new default model is returned instead of null, so
            // callers must check its fields instead of testing for null.
            return result.Any() ? result.First() : new TrapWorkDiaryGalleryModel();
        }
}
}
