/*
 * Extension methods on DiaryModel that read and write diary entries through HgContext, an Entity
 * Framework Core context created for each call from the given connection string and disposed
 * before the call returns. Reads filter by user and leave out soft-deleted rows, meaning rows with
 * DeletedTime set. Several reads attach photo file paths built from the first ID in the row's JSON
 * photo list, joined to PhotoDir. AddOrUpdate upserts an entry with its catch and trap rows and
 * moves the latest-history flag, and Delete soft-deletes an entry and its child rows, each inside
 * one transaction. GetDuplicationPhotoID builds a photo usage dictionary of the same shape that
 * SaveNew takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace BraneNix.Lib.Client.Data.Extension
{
    public static class DiaryModelExtensions
    {
        /// <summary>
        /// ログリストに登録されている画像IDの詳細リスト
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <param name="Start"></param>
        /// <param name="ConnectionString"></param>
        /// <returns></returns>
        public static async Task<Dictionary<Guid, int>> GetDuplicationPhotoID(
            this DiaryModel Model,
            Guid UserId,
            DateTime Start,
            string ConnectionString)
        {
            // Maps each photo ID to the number of photo-list slots that reference it across the
            // user's live diaries after Start. For example, lists [A,B], [A] and [] give {A: 2, B:
            // 1}.
            var result = new Dictionary<Guid, int>();

            using (var _db = new HgContext(ConnectionString))
            {
                // EntryDate > Start is strict, so an entry stamped exactly at Start is not
                // counted. Rows stream through ForEachAsync and fill the dictionary as each one
                // arrives, with no ordering needed.
                await _db.TblDiary.Where(_ => _.UserId == UserId && _.DeletedTime == null && _.EntryDate > Start).ForEachAsync(d =>
                {
                    var PhotoList = JsonConvert.DeserializeObject<List<Guid>>(d.PhotoIdList);
                    if (PhotoList.Count > 0)
                    {
                        PhotoList.ForEach(item =>
                        {
                            // An ID repeated inside one list is counted each time it appears, so a
                            // single list [A, A] gives A: 2.
                            if (result.ContainsKey(item))
                            {
                                result[item] = result[item] + 1;
                            }
                            else
                            {
                                result.Add(item, 1);
                            }
                        });
                    }


                });
            }
            return result;
        }

        /// <summary>
        /// 捕獲ログを取得（2行表示）
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <param name="Start"></param>
        /// <param name="End"></param>
        /// <param name="ConnectionString"></param>
        /// <param name="PhotoDir"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<DiaryModel>> GetCatchRecord(
            this DiaryModel Model,
            Guid UserId,
            DateTime Start,
            DateTime End,
            string ConnectionString,
            string PhotoDir)
        {
            // Rows come from TblDiary and are stored directly in this DiaryModel list, in the
            // query's order.
            var result = new List<DiaryModel>();
            using (var _db = new HgContext(ConnectionString))
            {
                // Only ActionType.CateringRecord entries are returned. Dates compare by calendar
                // day, with Start inclusive and End exclusive, so Start at day D and End at D+1
                // select exactly day D. Results come newest day first and, within a day, latest
                // created first.
                await _db.TblDiary
                    .Where(_ =>
                        _.UserId == UserId && _.DeletedTime == null
                                           && _.ActionTypeEnum == (int)ActionType.CateringRecord
                                           && _.EntryDate.Date >= Start && _.EntryDate.Date < End)
                    .OrderByDescending(_ => _.EntryDate.Date).ThenByDescending(_ => _.CreatedTime)
                    .Include(_ => _.TblDiaryCatch)
                    .ForEachAsync(item =>
                    {
                        // The column holds a JSON array of GUIDs, as written by AddOrUpdate, which
                        // stores "[]" for a missing list.
                        var PhotoIdList = JsonConvert.DeserializeObject<List<Guid>>(item.PhotoIdList);
                        if (PhotoIdList.Count == 0)
                        {
                            // スキップ対応するために空のデータを追加する
                            PhotoIdList.Add(Guid.Empty);
                        }
                        // Only the first photo ID feeds PhotoFileName.Create. Because Guid.Empty
                        // is added above for an empty list, First() always has an element and
                        // every entry gets a Files value.
                        var Files = PhotoFileName.Create(PhotoIdList.First());
                        // Each FileName is turned into a path under PhotoDir with Path.Combine. By
                        // Path.Combine's rules, a rooted FileName would replace PhotoDir entirely.
                        Files.ToList().ForEach(d => d.FileName = Path.Combine(PhotoDir, d.FileName));
                        result.Add(item);
                        // Files is assigned on the DiaryModel entry just stored in the list, so it
                        // travels with the returned result.
                        result.Last().Files = Files;
                    });
            }
            return result;
        }

        /// <summary>
        /// 今日の実績回数
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="ConnectionString"></param>
        /// <returns></returns>
        public static int GetToDayTrapCount(this DiaryModel Model, string ConnectionString)
        {
            // Counts set-trap rows, not diary rows, for the model's own UserId and EntryDate.
            var result = 0;
            using (var _db = new HgContext(ConnectionString))
            {
                // The row's EntryDate is cut to its date part and compared with Model.EntryDate as
                // given. A row therefore matches only when Model.EntryDate equals that date at
                // midnight.
                result = _db.TblDiarySetTrap.Where(_ => _.UserId == Model.UserId && _.DeletedTime == null && _.EntryDate.Date == Model.EntryDate)
                    .Count();
            }

            return result;
        }

        /// <summary>
        /// 捕獲情報を取得（共有用IDリストから取得） するとき
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <param name="DiaryIdList"></param>
        /// <param name="ConnectionString"></param>
        /// <param name="PhotoDir"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<DiaryModel>> GetCatchDiaryIdList(
            this DiaryModel Model,
            Guid UserId,
            List<Guid> DiaryIdList,
            string ConnectionString,
            string PhotoDir)
        {
            // Shapes results the same way as GetCatchRecord, including the empty-photo handling
            // and the PhotoDir paths.
            var result = new List<DiaryModel>();
            using (var _db = new HgContext(ConnectionString))
            {
                // Rows are chosen by membership in DiaryIdList, which EF Core turns into an IN
                // condition, instead of by a date range. IDs owned by another user, deleted, or of
                // another action type are dropped without notice, so the result can be shorter
                // than the list.
                await _db.TblDiary
                    .Where(_ =>
                        _.UserId == UserId && DiaryIdList.Contains(_.DiaryId) && _.DeletedTime == null
                                           && _.ActionTypeEnum == (int)ActionType.CateringRecord)
                    .OrderByDescending(_ => _.EntryDate.Date).ThenByDescending(_ => _.CreatedTime)
                    .Include(_ => _.TblDiaryCatch)
                    .ForEachAsync(item =>
                    {
                        var PhotoIdList = JsonConvert.DeserializeObject<List<Guid>>(item.PhotoIdList);
                        if (PhotoIdList.Count == 0)
                        {
                            // スキップ対応するために空のデータを追加する
                            PhotoIdList.Add(Guid.Empty);
                        }
                        var Files = PhotoFileName.Create(PhotoIdList.First());
                        Files.ToList().ForEach(d => d.FileName = Path.Combine(PhotoDir, d.FileName));
                        result.Add(item);
                        result.Last().Files = Files;
                    });
            }
            return result;
        }

        /// <summary>
        /// 全件取得
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public static IEnumerable<DiaryModel> GetAll(
            this DiaryModel Model,
            Guid UserId,
            string ConnectionString)
        {
            // Unlike the other readers, this one attaches no photo files, so Files is left as the
            // conversion produced it.
            var result = new List<DiaryModel>();
            using (var _db = new HgContext(ConnectionString))
            {
                // Loads every live entry of the user with its catch rows, newest day first. ToList
                // runs the query in full before the context is disposed, so the returned entries
                // need no open connection.
                _db.TblDiary
                    .Where(_ => _.UserId == UserId && _.DeletedTime == null)
                    .OrderByDescending(_ => _.EntryDate.Date).ThenByDescending(_ => _.CreatedTime)
                    .Include(_ => _.TblDiaryCatch)
                    .ToList().ForEach(d => result.Add(d));
            }
            return result;
        }

        /// <summary>
        /// 指定IDのデータを取得
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <param name="DiaryId"></param>
        /// <param name="PhotoDir"></param>
        /// <returns></returns>
        public static async Task<DiaryModel> GetId(
            this DiaryModel Model,
            Guid UserId,
            Guid DiaryId,
            string ConnectionString,
            string PhotoDir)
        {
            // The try covers both the query and the photo-list parsing inside the loop.
            try
            {
                var result = new List<DiaryModel>();

                using (var _db = new HgContext(ConnectionString))
                {
                    // Catch, trap and history rows are loaded together with the entry. If more
                    // than one row matched the user and diary IDs, only the first one streamed is
                    // returned, and the query sets no order among them.
                    await _db.TblDiary
                        .Where(_ => _.UserId == UserId && _.DiaryId == DiaryId && _.DeletedTime == null)
                        .Include(_ => _.TblDiaryCatch)
                        .Include(_ => _.TblDiaryTrap)
                        .Include(_ => _.TblDiaryHistory)
                        .ForEachAsync(item =>
                        {
                            var PhotoIdList = JsonConvert.DeserializeObject<List<Guid>>(item.PhotoIdList);
                            if (PhotoIdList.Count == 0)
                            {
                                // スキップ対応するために空のデータを追加する
                                PhotoIdList.Add(Guid.Empty);
                            }
                            var Files = PhotoFileName.Create(PhotoIdList.First());
                            Files.ToList().ForEach(d => d.FileName = Path.Combine(PhotoDir, d.FileName));
                            result.Add(item);
                            result.Last().Files = Files;
                        });
                }
                // Null means the user has no live entry with that ID.
                return result.Any() ? result.First() : null;
            }
            catch (Exception ex)
            {
                // Any exception ends in null here, so a caller cannot tell a failed read from a
                // missing entry.
                _ = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 指定IDのデータを取得してくるが、編集履歴取得しない
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <param name="DiaryId"></param>
        /// <param name="PhotoDir"></param>
        /// <returns></returns>
        public static async Task<DiaryModel> GetIdNoHistory(
            this DiaryModel Model,
            Guid UserId,
            Guid DiaryId,
            string ConnectionString,
            string PhotoDir)
        {
            // Works like GetId but skips the history join. Exceptions are not caught here and
            // reach the caller.
            var result = new List<DiaryModel>();

            using (var _db = new HgContext(ConnectionString))
            {
                // The key filter and empty-photo handling match GetId, so the two methods return
                // the same entry and Files for the same arguments.
                await _db.TblDiary
                    .Where(_ => _.UserId == UserId && _.DiaryId == DiaryId && _.DeletedTime == null)
                    .Include(_ => _.TblDiaryCatch)
                    .Include(_ => _.TblDiaryTrap)
                    .ForEachAsync(item =>
                    {
                        var PhotoIdList = JsonConvert.DeserializeObject<List<Guid>>(item.PhotoIdList);
                        if (PhotoIdList.Count == 0)
                        {
                            // スキップ対応するために空のデータを追加する
                            PhotoIdList.Add(Guid.Empty);
                        }
                        var Files = PhotoFileName.Create(PhotoIdList.First());
                        Files.ToList().ForEach(d => d.FileName = Path.Combine(PhotoDir, d.FileName));

                        // 編集履歴は取らないため空のリストを入れておく
                        item.TblDiaryHistory = new List<TblDiaryHistory>();
                        result.Add(item);
                        result.Last().Files = Files;
                    });
            }
            return result.Any() ? result.First() : null;
        }

        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public static IEnumerable<DiaryModel> Search(
            this DiaryModel Model,
            Guid UserId,
            ActionType? ActionType,
            int Count,
            int Skip,
            string ConnectionString)
        {
            // The two branches build the same query, and the second adds only the action type
            // filter. Both return the requested page of matching rows in the same newest-first order.
            if (ActionType == null)
                using (var _db = new HgContext(ConnectionString))
                {
                    // Skip and Take run in the database after the ordering. For example, Count 20
                    // and Skip 40 return rows 41 to 60 of the sorted set, and Count 0 returns an
                    // empty list.
                    IQueryable<TblDiary> qu = _db.TblDiary
                        .Include(_ => _.TblDiaryCatch)
                        .Where(_ => _.UserId == UserId && _.DeletedTime == null)
                        .OrderByDescending(_ => _.EntryDate.Date).ThenByDescending(_ => _.CreatedTime);

                    var result = new List<DiaryModel>();
                    qu.Skip(Skip).Take(Count).ToList().ForEach(d => result.Add(d));
                    return result;
                }
            else
                using (var _db = new HgContext(ConnectionString))
                {
                    // The query is built in steps as an IQueryable, so the extra Where and the
                    // ordering are still translated into one SQL statement.
                    IQueryable<TblDiary> qu = _db.TblDiary
                        .Include(_ => _.TblDiaryCatch)
                        .Where(_ => _.UserId == UserId && _.DeletedTime == null);
                    // ActionType here is the nullable parameter, which hides the enum type of the
                    // same name. This branch runs only when the parameter has a value, so the cast
                    // always has one to read.
                    qu = qu.Where(_ => _.ActionTypeEnum == ((int)ActionType));

                    qu = qu.OrderByDescending(_ => _.EntryDate.Date).ThenByDescending(_ => _.CreatedTime);

                    var result = new List<DiaryModel>();
                    qu.Skip(Skip).Take(Count).ToList().ForEach(d => result.Add(d));
                    return result;
                }
        }

        /// <summary>
        /// QRの重複チェック
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="ConnectionString"></param>
        /// <returns></returns>
        public static bool CheckQR(
            this DiaryModel Model,
            string ConnectionString)
        {
            try
            {
                // The transaction only wraps reads. Nothing is committed, and disposing it ends
                // it.
                using (var _db = new HgContext(ConnectionString))
                using (var tran = _db.Database.BeginTransaction())
                {
                    // Maps each QR code to the first DiaryId seen for it among the user's live
                    // catch rows. Later rows with the same code are ignored, and empty codes never
                    // enter the map.
                    var QRList = new Dictionary<string, Guid>();
                    // QR登録リストの取得
                    _db.TblDiaryCatch.Where(_ => _.UserId == Model.UserId && _.DeletedTime == null).ToList().ForEach(
                        item =>
                        {
                            if (!string.IsNullOrEmpty(item.QRCode) && !QRList.ContainsKey(item.QRCode))
                            {
                                QRList.Add(item.QRCode, item.DiaryId);
                            }
                        });

                    // QR登録時 QRの重複チェック
                    if (Model.ActionTypeEnum == ActionType.CateringRecord)
                    {
                        if (!string.IsNullOrEmpty(Model.Catch.QRCode) && QRList.ContainsKey(Model.Catch.QRCode))
                        {
                            // A code already held by this same diary passes, so re-saving an
                            // edited entry with its own code is allowed. For example, with map {X:
                            // D1}, diary D2 using X gives false, D1 using X gives true, and D2
                            // with an empty code gives true.
                            if (QRList[Model.Catch.QRCode] != Model.DiaryId)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error during the check returns false, so the code is not taken as unique.
                _ = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 新規保存
        /// </summary>
        /// <param name="Model"></param>
        public static void SaveNew(
            this DiaryModel Model,
            Dictionary<Guid, int> PhotoIDList,
            string ConnectionString)
        {
            // A null photo list returns before any lookup. The method only updates photo rows and
            // never writes the diary itself.
            if (Model.PhotoIdList == null)
            {
                return;
            }
            // PhotoIDからIsAssingedを変更
            if (Model.PhotoIdList.Any())
            {
                // Loads the photo records for the entry's IDs through PhotoModelExtensions.Get,
                // then decides for each photo whether to clear its assignment flag.
                PhotoModelExtensions.Get(new PhotoModel(), Model.UserId, Model.PhotoIdList, ConnectionString).ToList()
                    .ForEach(item =>
                    {
                        bool isDuplication = false;

                        // 一覧から写真IDに相当する使われている数が2以上の場合は、最終アップロードのIsAssingedのUpdateはしない
                        if (PhotoIDList.ContainsKey(item.PhotoId))
                        {
                            if (PhotoIDList[item.PhotoId] > 1)
                            {
                                isDuplication = true;
                            }
                        }

                        // Guid.Empty, which the readers use for an entry without photos, is never
                        // written back.
                        if (item.PhotoId != Guid.Empty && isDuplication == false)
                        {
                            item.IsAssinged = false;
                            // Each photo is saved by its own Update call with its own connection.
                            // These writes are outside any diary transaction and are not undone if
                            // a later photo fails.
                            item.Update(ConnectionString);
                        }
                    });
            }
        }

        /// <summary>
        /// 登録・更新: the entry with its catch and trap rows, and its state kept as the latest
        /// history line.
        /// </summary>
        public static void AddOrUpdate(this DiaryModel Model, DateTime NowTime, string ConnectionString)
        {
            using (var context = new HgContext(ConnectionString))
            using (var tran = context.Database.BeginTransaction())
            {
                // The lookup has no DeletedTime filter, so a soft-deleted entry with the same IDs
                // is reused and revived by clearing DeletedTime below, rather than added twice.
                var diary = context.TblDiary.FirstOrDefault(_ => _.UserId == Model.UserId && _.DiaryId == Model.DiaryId);
                if (diary == null)
                {
                    // CreatedTime is set only when the row is first created. Later saves change
                    // only LastUpdatedTime and DataTimestamp.
                    diary = new TblDiary { UserId = Model.UserId, DiaryId = Model.DiaryId, CreatedTime = NowTime };
                    context.TblDiary.Add(diary);
                }
                diary.ActionTypeEnum = (int)Model.ActionTypeEnum;
                // A null photo list is stored as "[]", so the readers that deserialize this column
                // always get a list.
                diary.PhotoIdList = JsonConvert.SerializeObject(Model.PhotoIdList ?? new List<Guid>());
                diary.Lat = Model.Lat;
                diary.Lng = Model.Lng;
                diary.LatOriginal = Model.LatOriginal;
                diary.LngOriginal = Model.LngOriginal;
                diary.EntryDate = Model.EntryDate;
                diary.Memo = Model.Memo;
                diary.WeatherTypeEnum = (int?)Model.WeatherTypeEnum;
                diary.AnimalTypeEnum = (int?)Model.AnimalTypeEnum;
                diary.AnimalTypeDescription = Model.AnimalTypeDescription;
                diary.DeletedTime = null;
                diary.LastUpdatedTime = NowTime;
                diary.DataTimestamp = NowTime;

                // Catch and trap rows are upserted only when the model carries them. A null Catch
                // or Trap leaves any existing row untouched and does not delete it.
                if (Model.Catch != null)
                {
                    var c = context.TblDiaryCatch.FirstOrDefault(_ => _.UserId == Model.UserId && _.DiaryId == Model.DiaryId);
                    if (c == null)
                    {
                        c = new TblDiaryCatch { UserId = Model.UserId, DiaryId = Model.DiaryId, CreatedTime = NowTime };
                        context.TblDiaryCatch.Add(c);
                    }
                    c.CatchIntentEnum = (int)Model.Catch.CatchIntent;
                    c.ToolTypeEnum = (int)Model.Catch.ToolType;
                    c.TrapId = Model.Catch.TrapId;
                    c.TrapTimestamp = Model.Catch.TrapTimestamp;
                    c.AnimalTypeEnum = (int)Model.Catch.AnimalType;
                    c.AnimalTypeDescription = Model.Catch.AnimalTypeDescription;
                    c.IsChild = Model.Catch.IsChild;
                    c.Gender = (int?)Model.Catch.Gender;
                    c.HasBaby = Model.Catch.HasBaby;
                    c.Height = Model.Catch.Height;
                    c.Weight = Model.Catch.Weight;
                    c.QRCode = Model.Catch.QRCode;
                    c.CatchDisposalEnum = Model.Catch.CatchDisposalEnum;
                    c.IndividualNumber = Model.Catch.IndividualNumber;
                    c.Serial = Model.Catch.Serial;
                    c.DeletedTime = null;
                    c.LastUpdatedTime = NowTime;
                    c.DataTimestamp = NowTime;
                }

                if (Model.Trap != null)
                {
                    var t = context.TblDiaryTrap.FirstOrDefault(_ => _.UserId == Model.UserId && _.DiaryId == Model.DiaryId);
                    if (t == null)
                    {
                        t = new TblDiaryTrap { UserId = Model.UserId, DiaryId = Model.DiaryId, CreatedTime = NowTime };
                        context.TblDiaryTrap.Add(t);
                    }
                    t.TrapId = Model.Trap.TrapId;
                    t.DeletedTime = null;
                    t.LastUpdatedTime = NowTime;
                    t.DataTimestamp = NowTime;
                }

                // Every history line currently flagged latest for this diary is cleared before the
                // new one is added. After SaveChanges, exactly one line for the diary has IsLatest
                // set.
                context.TblDiaryHistory.Where(_ => _.UserId == Model.UserId && _.DiaryId == Model.DiaryId && _.IsLatest)
                    .ToList().ForEach(_ => { _.IsLatest = false; _.LastUpdatedTime = NowTime; _.DataTimestamp = NowTime; });
                context.TblDiaryHistory.Add(new TblDiaryHistory
                {
                    UserId = Model.UserId,
                    DiaryId = Model.DiaryId,
                    Timestamp = NowTime,
                    Log = JsonConvert.SerializeObject(new { Model.ActionTypeEnum, Model.EntryDate, Model.Lat, Model.Lng, Model.Memo, Model.PhotoIdList, Model.Catch }),
                    IsLatest = true,
                    CreatedTime = NowTime,
                    LastUpdatedTime = NowTime,
                    DataTimestamp = NowTime
                });
                // A single SaveChanges writes the entry, child rows and history together. Commit
                // then makes them visible, and an exception before Commit leaves none of them
                // stored, because the transaction is disposed uncommitted.
                context.SaveChanges();
                tran.Commit();
            }
        }

        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="Model"></param>
        public static void Delete(this DiaryModel Model, string ConnectionString)
        {
            // All soft-deleted rows share this one time value for DeletedTime and DataTimestamp.
            // LastUpdatedTime is left unchanged.
            var UpDateTime = TimeUtil.JstNow();

            using (var context = new HgContext(ConnectionString))
            using (var tran = context.Database.BeginTransaction())
            {
                // 日誌	Tbl_Diary
                var diary = context.TblDiary.FirstOrDefault(_ =>
                    _.UserId == Model.UserId && _.DiaryId == Model.DiaryId);
                // Child rows are soft-deleted only when the diary row exists. An unknown ID
                // commits an empty transaction and changes nothing.
                if (diary != null)
                {
                    diary.DeletedTime = UpDateTime;
                    diary.DataTimestamp = UpDateTime;
                    context.TblDiary.Update(diary);
                    // Each SaveChanges runs inside the same transaction, so none of the four
                    // updates is visible until Commit.
                    context.SaveChanges();

                    // 取り扱い実績	Tbl_DiaryTrap
                    var trap = context.TblDiaryTrap.FirstOrDefault(_ =>
                        _.UserId == Model.UserId && _.DiaryId == Model.DiaryId);
                    if (trap != null)
                    {
                        trap.DeletedTime = UpDateTime;
                        trap.DataTimestamp = UpDateTime;
                        context.TblDiaryTrap.Update(trap);
                        context.SaveChanges();
                    }
                    // 捕獲したとき	Tbl_DiaryCatch
                    var diarycatch = context.TblDiaryCatch.FirstOrDefault(_ =>
                        _.UserId == Model.UserId && _.DiaryId == Model.DiaryId);
                    if (diarycatch != null)
                    {
                        diarycatch.DeletedTime = UpDateTime;
                        diarycatch.DataTimestamp = UpDateTime;
                        context.TblDiaryCatch.Update(diarycatch);
                        context.SaveChanges();
                    }
                    // 仕掛けた時	Tbl_DiarySetTrap
                    var diarysettrap = context.TblDiarySetTrap.FirstOrDefault(_ =>
                        _.UserId == Model.UserId && _.DiaryId == Model.DiaryId);
                    if (diarysettrap != null)
                    {
                        diarysettrap.DeletedTime = UpDateTime;
                        diarysettrap.DataTimestamp = UpDateTime;
                        context.TblDiarySetTrap.Update(diarysettrap);
                        context.SaveChanges();
                    }
                }

                tran.Commit();
            }
        }

        /// <summary>
        /// 指定IDのデータを取得
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <param name="DiaryIds"></param>
        /// <returns></returns>
        public static IEnumerable<DiaryModel> Load(
            this DiaryModel Model,
            Guid UserId,
            IEnumerable<Guid> DiaryIds,
            string ConnectionString)
        {
            // Attaches no photo files and applies no ordering, so entries come back in whatever
            // order the database returns them.
            var result = new List<DiaryModel>();
            using (var _db = new HgContext(ConnectionString))
            {
                // DiaryIds is translated into an IN condition. IDs that are missing, deleted or
                // owned by another user are left out, and an empty DiaryIds gives an empty list.
                _db.TblDiary
                    .Include(_ => _.TblDiaryCatch)
                    .Where(_ => _.UserId == UserId && DiaryIds.Contains(_.DiaryId) && _.DeletedTime == null)
                    .ToList().ForEach(d => result.Add(d));
            }
            return result;
        }

        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public static DiaryModel LoadByDiaryId(
            this DiaryModel Model,
            Guid UserId,
            Guid DiaryId,
            string ConnectionString)
        {
            // Starts from a new empty DiaryModel, so a miss returns that blank model rather than
            // null, unlike GetId.
            var result = new DiaryModel();
            using (var _db = new HgContext(ConnectionString))
            {
                // Each matching row overwrites result. If several rows matched, the last one read
                // is kept.
                _db.TblDiary
                    .Include(_ => _.TblDiaryCatch)
                    .Where(_ => _.UserId == UserId && _.DiaryId == DiaryId && _.DeletedTime == null)
                    .ToList().ForEach(d => result = d);
            }
            return result;
        }

        /// <summary>
        /// 履歴一覧
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="ConnectionString"></param>
        public static void FillHistory(this DiaryModel Model, string ConnectionString)
        {
        }

        /// <summary>
        /// 捕獲ログ変換
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static DiaryCatchModel CatchConv(TblDiaryCatch src)
        {
            // Stored integers are cast straight to their enums without range checks. Null QRCode,
            // IndividualNumber and Serial become empty strings, while a null Gender stays null.
            return new DiaryCatchModel
            {
                UserId = src.UserId,
                DiaryId = src.DiaryId,
                AnimalType = (AnimalType)src.AnimalTypeEnum,
                AnimalTypeDescription = src.AnimalTypeDescription,
                IsChild = src.IsChild,
                Gender = src.Gender == null ? null : (Gender?)src.Gender,
                HasBaby = src.HasBaby,
                Height = src.Height,
                Weight = src.Weight,
                QRCode = src.QRCode ?? "",
                CatchDisposalEnum = src.CatchDisposalEnum,
                IndividualNumber = src.IndividualNumber ?? "",
                CatchIntent = (CatchIntent)src.CatchIntentEnum,
                ToolType = (ToolType)src.ToolTypeEnum,
                TrapId = src.TrapId,
                TrapTimestamp = src.TrapTimestamp,
                CreatedTime = src.CreatedTime,
                DataTimestamp = src.DataTimestamp,
                DeletedTime = src.DeletedTime,
                LastUpdatedTime = src.LastUpdatedTime,
                Serial = src.Serial ?? ""
            };
        }
    }
}
