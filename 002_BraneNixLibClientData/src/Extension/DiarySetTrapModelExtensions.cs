/*
 * Reads and writes TblDiarySetTrap rows through an HgContext that each method opens from the given
 * connection string and disposes before returning. Rows are matched by UserId, by DiaryId, or by
 * the pair of both. Reads leave out rows whose DeletedTime is set, except GetByDiaryID when
 * orDelete is true, and turn each entity into a model through its explicit cast. Writes run inside
 * a transaction that is committed after SaveChanges. Delete does not remove the row; it stamps
 * DeletedTime and DataTimestamp instead. The query methods use their parameters only, never the
 * receiver Model.
 */
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BraneNix.Lib.Client.Data.Extension
{
	public static class DiarySetTrapModelExtensions
	{
        /// <summary>
        /// ユーザーIDで検索する
        /// </summary>
        /// <param name="UserId">ユーザーID</param>
        /// <returns></returns>
        public static IEnumerable<DiarySetTrapModel> GetByUserID(this DiarySetTrapModel Model,Guid UserId, string ConnectionString)
        {
            var result = new List<DiarySetTrapModel>();

            using (var entities = new HgContext(ConnectionString))
            {

                // Newest entry day comes first. Because .Date drops the time of day, entries on
                // the same day tie and are ordered by CreatedTime, newest first. Rows are fetched
                // with ToList before each one is cast to a model.
                entities.TblDiarySetTrap
                    .Where(_ => _.UserId == UserId && _.DeletedTime == null)
                    .OrderByDescending(_ => _.EntryDate.Date)
                    .ThenByDescending(_ => _.CreatedTime)
                    .ToList()
                    .ForEach(_ => { result.Add((DiarySetTrapModel)_); });
            }
            return result;
        }

        /// <summary>
        /// 日記IDで検索する
        /// </summary>
        /// <param name="DiaryId">日記ID</param>
        /// <returns></returns>
        public static DiarySetTrapModel GetByDiaryID(this DiarySetTrapModel Model, Guid DiaryId, string ConnectionString, string PhotoDir, bool orDelete = false)
        {
            // When no row matches, or an exception is caught, the caller gets this empty model,
            // never null.
            var result = new DiarySetTrapModel();
            try
            {
                using (var entities = new HgContext(ConnectionString))
                {
                    List<TblDiarySetTrap> list;
                    // With orDelete true, soft-deleted rows are included as well.
                    if (orDelete)
                    {
                        list = entities.TblDiarySetTrap.Where(_ => _.DiaryId == DiaryId).ToList();
                    }
                    else
                    {
                        list = entities.TblDiarySetTrap.Where(_ => _.DiaryId == DiaryId && _.DeletedTime == null).ToList();
                    }

                    if (list.Any())
                    {
                        // No ordering is applied, so if several rows share the DiaryId, which one
                        // comes first is up to the database.
                        var Sql = list.First();

                        // PhotoIdList holds a JSON array of Guids. A stored "null" deserializes to
                        // null and becomes an empty list here.
                        var PhotoIds = JsonConvert.DeserializeObject<List<Guid>>(Sql.PhotoIdList) ?? new List<Guid>();
                        // Adding Guid.Empty keeps First() below from throwing on an empty list.
                        // Only the first photo id is passed to PhotoFileName.Create.
                        if (PhotoIds.Count == 0) PhotoIds.Add(Guid.Empty);
                        IEnumerable<PhotoFileName> Files = PhotoFileName.Create(PhotoIds.First());
                        Files.ToList().ForEach(_ =>
                        {
                            // Each name is prefixed with PhotoDir: a name a.jpg with PhotoDir /p
                            // becomes /p/a.jpg.
                            _.FileName = Path.Combine(PhotoDir, _.FileName);
                        });
                        result = (DiarySetTrapModel)Sql;
                        result.Files = Files;
                    }
                }

                // Runs for the empty model too, so callers of this method never see a null
                // SetupLocationName.
                if (result.SetupLocationName == null) result.SetupLocationName = "";
                return result;
            }
            catch (Exception Ex)
            {
                // The exception is not rethrown; the method falls through and returns whatever
                // result holds at that point.
                var Message = Ex.Message;
            }
            return result;
        }

        /// <summary>
        /// リンクを追加する
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="ConnectionString"></param>
        public static void AddLink(this DiarySetTrapModel Model, string ConnectionString)
        {
            try
            {
                using (var entities = new HgContext(ConnectionString))
                {
                    using (var Trans = entities.Database.BeginTransaction())
                    {
                        // Always inserts a new row without checking for an existing user and diary
                        // pair. Timestamps are copied from the model rather than set to the
                        // current time.
                        var MdlDiarySetTrap = new TblDiarySetTrap()
                        {
                            UserId = Model.UserId,
                            DiaryId = Model.DiaryId,
                            IsRemoved = Model.IsRemoved,
                            IsLink = Model.IsLink
                        };
                        MdlDiarySetTrap.EntryDate = Model.EntryDate.Date;
                        MdlDiarySetTrap.ReMoveDate = Model.ReMoveDate;
                        // A null PhotoIdList serializes to the JSON text "null", which
                        // GetByDiaryID later reads back as an empty list.
                        MdlDiarySetTrap.PhotoIdList = JsonConvert.SerializeObject(Model.PhotoIdList);
                        MdlDiarySetTrap.Lat = Model.Lat;
                        MdlDiarySetTrap.Lng = Model.Lng;
                        MdlDiarySetTrap.LatOriginal = Model.LatOriginal;
                        MdlDiarySetTrap.LngOriginal = Model.LngOriginal;
                        MdlDiarySetTrap.SetupLocationName = Model.SetupLocationName;
                        MdlDiarySetTrap.OwnerName = Model.OwnerName;
                        MdlDiarySetTrap.TrapType = (int?)Model.TrapType;
                        MdlDiarySetTrap.WeatherType = (int?)Model.WeatherType;
                        MdlDiarySetTrap.TrapId = Model.TrapId;
                        MdlDiarySetTrap.SenserTime = Model.SenserTime;
                        // A null SenserId is stored as an empty string.
                        MdlDiarySetTrap.SenserId = Model.SenserId ?? "";
                        MdlDiarySetTrap.SenserStatus = (int?)Model.SenserStatus;
                        MdlDiarySetTrap.Memo = Model.Memo;
                        MdlDiarySetTrap.Json = Model.Json;
                        MdlDiarySetTrap.CreatedTime = Model.CreatedTime;
                        MdlDiarySetTrap.LastUpdatedTime = Model.LastUpdatedTime;
                        MdlDiarySetTrap.DeletedTime = Model.DeletedTime;
                        MdlDiarySetTrap.DataTimestamp = Model.DataTimestamp;

                        entities.TblDiarySetTrap.Add(MdlDiarySetTrap);
                        entities.SaveChanges();
                        Trans.Commit();
                    }
                }
            }
            catch (Exception Ex)
            {
                var Message = Ex.Message;
                // Rethrows to the caller. The transaction is disposed without Commit, so the
                // insert is rolled back.
                throw Ex;
            }
        }

        /// <summary>
        /// 登録・更新: the row of the model's diary is added when missing, otherwise overwritten
        /// with the model's fields.
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="NowTime"></param>
        /// <param name="ConnectionString"></param>
        public static void AddOrUpdate(this DiarySetTrapModel Model, DateTime NowTime, string ConnectionString)
        {
            using (var entities = new HgContext(ConnectionString))
            using (var Trans = entities.Database.BeginTransaction())
            {
                // The match ignores DeletedTime, so a soft-deleted row is reused. It takes the
                // model's DeletedTime below, which can be null and so restore the row.
                var MdlDiarySetTrap = entities.TblDiarySetTrap.FirstOrDefault(_ => _.UserId == Model.UserId && _.DiaryId == Model.DiaryId);
                if (MdlDiarySetTrap == null)
                {
                    // CreatedTime is set only when a row is inserted; updates keep the row's
                    // original value.
                    MdlDiarySetTrap = new TblDiarySetTrap() { UserId = Model.UserId, DiaryId = Model.DiaryId, CreatedTime = NowTime };
                    entities.TblDiarySetTrap.Add(MdlDiarySetTrap);
                }
                MdlDiarySetTrap.IsRemoved = Model.IsRemoved;
                MdlDiarySetTrap.IsLink = Model.IsLink;
                // The day only, as AddLink stores it.
                MdlDiarySetTrap.EntryDate = Model.EntryDate.Date;
                MdlDiarySetTrap.ReMoveDate = Model.ReMoveDate;
                // A null list is stored as "[]" here, unlike AddLink, which stores "null".
                MdlDiarySetTrap.PhotoIdList = JsonConvert.SerializeObject(Model.PhotoIdList ?? new List<Guid>());
                MdlDiarySetTrap.Lat = Model.Lat;
                MdlDiarySetTrap.Lng = Model.Lng;
                MdlDiarySetTrap.LatOriginal = Model.LatOriginal;
                MdlDiarySetTrap.LngOriginal = Model.LngOriginal;
                MdlDiarySetTrap.SetupLocationName = Model.SetupLocationName;
                MdlDiarySetTrap.OwnerName = Model.OwnerName;
                MdlDiarySetTrap.TrapType = (int?)Model.TrapType;
                MdlDiarySetTrap.WeatherType = (int?)Model.WeatherType;
                MdlDiarySetTrap.AnimalType = (int?)Model.AnimalType;
                MdlDiarySetTrap.AnimalTypeDescription = Model.AnimalTypeDescription;
                MdlDiarySetTrap.TrapId = Model.TrapId;
                MdlDiarySetTrap.SenserTime = Model.SenserTime;
                MdlDiarySetTrap.SenserId = Model.SenserId ?? "";
                MdlDiarySetTrap.SenserStatus = (int?)Model.SenserStatus;
                MdlDiarySetTrap.Memo = Model.Memo;
                MdlDiarySetTrap.Json = Model.Json;
                MdlDiarySetTrap.DeletedTime = Model.DeletedTime;
                // Both timestamps come from NowTime rather than from the model.
                MdlDiarySetTrap.LastUpdatedTime = NowTime;
                MdlDiarySetTrap.DataTimestamp = NowTime;
                entities.SaveChanges();
                Trans.Commit();
            }
        }

        /// <summary>
        /// DBを削除
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="ConnectionString"></param>
        public static void Delete(this DiarySetTrapModel Model, string ConnectionString)
        {
            // One value is read so that DeletedTime and DataTimestamp match exactly.
            var Timestamp = TimeUtil.JstNow();
            using (var entities = new HgContext(ConnectionString))
            {
                using (var Trans = entities.Database.BeginTransaction()) 
                {
                    var DiarySetTrap = entities.TblDiarySetTrap.FirstOrDefault(_ => _.UserId == Model.UserId && _.DiaryId == Model.DiaryId);
                    // When no row matches, nothing changes and the empty transaction still commits
                    // without error.
                    if(DiarySetTrap != null) 
                    {
                        DiarySetTrap.DeletedTime = Timestamp;
                        DiarySetTrap.DataTimestamp = Timestamp;
                        entities.TblDiarySetTrap.Update(DiarySetTrap);
                        entities.SaveChanges();
                    }
                    Trans.Commit();
                }
            }
        }

        /// <summary>
        /// ユーザーIDで検索する
        /// </summary>
        /// <param name="UserId">ユーザーID</param>
        /// <returns></returns>
        public static IEnumerable<DiarySetTrapModel> Load(this DiarySetTrapModel Model, Guid UserId, IEnumerable<Guid> DiaryIds, string ConnectionString)
        {
            var result = new List<DiarySetTrapModel>();

            using (var entities = new HgContext(ConnectionString))
            {
                // Contains is turned into a set test against DiaryIds. An empty DiaryIds gives an
                // empty result, and repeated ids do not repeat rows. No ordering is applied.
                entities.TblDiarySetTrap.Where(_ => _.UserId == UserId && DiaryIds.Contains(_.DiaryId) && _.DeletedTime == null)
                    .ToList()
                    .ForEach(_ => { result.Add((DiarySetTrapModel)_); });
            }
            return result;
        }

        public static void FillHistory(this DiarySetTrapModel Model, string ConnectionString)
        {
        }


    }
}
