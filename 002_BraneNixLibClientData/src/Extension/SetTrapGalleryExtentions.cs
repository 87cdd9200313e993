/*
 * Reads and writes trap placement diaries and their work logs in the local database through
 * HgContext. SearchList and SearchItem turn TblDiarySetTrap rows from the past year into
 * SetTrapGalleryModel objects. Each carries photo file paths under PhotoDir, the newest matching
 * TblTrapWorkDiary row and the MstTrap master entry. GetLinkLastDate and AddLinkData work as a
 * pair: the first gives the newest timestamp of linked rows held here, and the second stores the
 * rows sent back after it. The four private mappers copy model fields into new or existing entity
 * rows and fill defaults for unset enums and strings.
 */
namespace BraneNix.Lib.Client.Data.Extension
{
    using Entity;
    using BraneNix.Lib.Client.Model;
    using BraneNix.Lib.Core;
    using Newtonsoft.Json;
    using Plugin.Settings;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class SetTrapGalleryExtentions
    {


        #region SearchList
        /// <summary>
        /// Builds the gallery list for the caller and the group users. It takes placements that are
        /// not deleted and were entered within the past year, newest first. When isRemove is set,
        /// only removed (true) or only not-removed (false) placements are taken. Returns an empty
        /// sequence when none match; any exception is rethrown.
        /// </summary>
        public static IEnumerable<SetTrapGalleryModel> SearchList(this SetTrapGalleryModel Model, Guid MyUserId, List<Guid> GroupUserIDList, string ConnectionString, string PhotoDir, bool? isRemove = null)
        {

            List<SetTrapGalleryModel> result = new List<SetTrapGalleryModel>();

            List<Guid> userList = new List<Guid>();

            // Adds MyUserId to the list passed in, so the caller's own list changes too; the
            // Contains check keeps it from being added twice.
            if (!GroupUserIDList.Contains(MyUserId)) GroupUserIDList.Add(MyUserId);


            // One context serves every query of this call and is disposed when the method leaves,
            // whether by return or by throw.
            using (var entity = new HgContext(ConnectionString))
            {
                try
                {
                    List<TblDiarySetTrap> setTrapList = new List<TblDiarySetTrap>();

                    // A null isRemove skips the IsRemoved filter; otherwise both branches use the
                    // same conditions and order. EntryDate must be later than midnight of the same
                    // calendar day one year ago, so an entry at exactly that midnight is left out.
                    if (isRemove is null)
                    {
                        setTrapList = entity.TblDiarySetTrap
                                            .Where(x => x.DeletedTime == null
                                                    && GroupUserIDList.Contains(x.UserId)
                                                    && x.EntryDate > DateTime.Now.Date.AddYears(-1)
                                        )
                                            .OrderByDescending(x => x.EntryDate)
                                            .ThenByDescending(x => x.CreatedTime)
                                            .ToList();
                    }
                    else
                    {
                        //除去済み判定する場合
                        setTrapList = entity.TblDiarySetTrap
                                           .Where(x => x.DeletedTime == null
                                                   && GroupUserIDList.Contains(x.UserId)
                                                   && x.EntryDate > DateTime.Now.Date.AddYears(-1)
                                                   && x.IsRemoved == isRemove
                                       )
                                           .OrderByDescending(x => x.EntryDate)
                                           .ThenByDescending(x => x.CreatedTime)
                                           .ToList();
                    }

                    // Work logs of the same users and period are loaded once, newest first, so the
                    // lookup for each placement below can take First() as the latest log.
                    var workTrapList = entity.TblTrapWorkDiary.Where(x => x.DeletedTime == null
                                                                 && GroupUserIDList.Contains(x.UserId)
                                                                 && x.EntryDate > DateTime.Now.Date.AddYears(-1)

                        )
                        .OrderByDescending(x => x.EntryDate)
                        .ThenByDescending(x => x.CreatedTime)
                        .ToList();

                    // This stays a query, not a list, so each Any() and Where() on it inside the
                    // loop runs against the database again for every placement. Only visible,
                    // undeleted traps count.
                    var MstTrapList = entity.MstTrap.Where(x => x.DeletedTime == null
                                                                  && x.IsVisibled == true
                        );

                    if (setTrapList.Any())
                    {
                        setTrapList.ForEach(setTrapItem =>
                        {
                            List<Guid> PhotoIdList = new List<Guid>();
                            // PhotoIdList is stored as JSON text; a stored JSON null deserializes
                            // to null and falls back to an empty list.
                            if (!String.IsNullOrEmpty(setTrapItem.PhotoIdList))
                            {
                                PhotoIdList = JsonConvert.DeserializeObject<List<Guid>>(setTrapItem.PhotoIdList) ?? new List<Guid>();
                            }
                            // A placeholder id is added to an empty list so First() below always
                            // has an element; HasMultiPhoto still comes out false because the
                            // count is 1.
                            if (PhotoIdList.Count == 0)
                            {
                                PhotoIdList.Add(new Guid());
                            }

                            // Only the first photo id is turned into file entries; the other ids
                            // stay only in PhotoIdList.
                            IEnumerable<PhotoFileName> PhotoFileItem =
                                PhotoFileName.Create(PhotoIdList.First());

                            PhotoFileItem.ToList().ForEach(d =>
                            {
                                // Each file name becomes a full path under PhotoDir.
                                d.FileName = System.IO.Path.Combine(PhotoDir, d.FileName);
                            });


                            // An empty model stands in when the placement has no work log, so
                            // LastWorkDiary is never null in this list.
                            TrapWorkDiaryModel LastWorkDiaryModel = new TrapWorkDiaryModel();
                            if (workTrapList != null && workTrapList.Any())
                            {
                                // A work log points at its placement through WorkDiaryId matching
                                // the placement's DiaryId. Because workTrapList is sorted newest
                                // first, First() is the latest log: logs entered on days 3 and 5
                                // give the day-5 one.
                                var WorkItem = workTrapList.Where(d => d.WorkDiaryId == setTrapItem.DiaryId);

                                if (WorkItem.Any())
                                {
                                    LastWorkDiaryModel = WorkItem.First();
                                }
                            }


                            // TrapData has three outcomes. It is an empty TrapModel when the
                            // placement has no TrapId, and the master row when a visible,
                            // undeleted trap matches. It is null when the TrapId matches none of
                            // them, as for a deleted trap.
                            TrapModel setTrap = new TrapModel();
                            if (setTrapItem.TrapId != null)
                            {
                                if (MstTrapList.Any())
                                {
                                    var item2 = MstTrapList.Where(x => (Guid?)x.TrapId == setTrapItem.TrapId);

                                    if (item2.Any())
                                    {
                                        setTrap = item2.First();
                                    }
                                    else
                                    {
                                        //削除したワナ
                                        setTrap = null;
                                    }
                                }
                                else
                                {
                                    setTrap = null;
                                }
                            }




                            // Nullable int columns are cast to their enums only when set; IsLink
                            // and SenserId fall back to false and an empty string.
                            result.Add(new SetTrapGalleryModel()
                            {
                                DiaryId = setTrapItem.DiaryId,
                                UserId = setTrapItem.UserId,
                                TrapId = setTrapItem.TrapId,
                                IsRemoved = setTrapItem.IsRemoved,
                                IsLink = setTrapItem.IsLink ?? false,
                                EntryDate = setTrapItem.EntryDate,
                                ReMoveDate = setTrapItem.ReMoveDate,

                                Files = PhotoFileItem,
                                Lat = setTrapItem.Lat,
                                LatOriginal = setTrapItem.LatOriginal,
                                Lng = setTrapItem.Lng,
                                LngOriginal = setTrapItem.LngOriginal,
                                HasMultiPhoto = PhotoIdList.Count() < 2 ? false : true,
                                PhotoIdList = PhotoIdList,
                                OwnerName = setTrapItem.OwnerName,
                                SenserTime = setTrapItem.SenserTime,
                                SenserId = setTrapItem.SenserId ?? string.Empty,
                                SenserStatus = setTrapItem.SenserStatus == null ? null : (SenserStatusType)setTrapItem.SenserStatus,

                                SetupLocationName = setTrapItem.SetupLocationName,
                                TrapType = setTrapItem.TrapType == null ? null : (TrapType)setTrapItem.TrapType,
                                WeatherType = setTrapItem.WeatherType == null ? null : (WeatherType)setTrapItem.WeatherType,
                                AnimalType = (AnimalType?)setTrapItem.AnimalType ?? null,
                                AnimalTypeDescription = setTrapItem.AnimalTypeDescription ?? string.Empty,
                                Memo = setTrapItem.Memo,
                                Json = setTrapItem.Json,
                                LastWorkDiary = LastWorkDiaryModel,
                                TrapData = setTrap,
                                CreatedTime = setTrapItem.CreatedTime,
                                DeletedTime = setTrapItem.DeletedTime,
                                LastUpdatedTime = setTrapItem.LastUpdatedTime,
                                DataTimestamp = setTrapItem.DataTimestamp,

                            });
                        });
                    }
                    else
                    {
                        // With no placements, the empty list returns here without the final sort.
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends processing and goes on to the caller, which shows it.
                    string a = ex.Message;
                    // throw; passes the exception on with its original stack trace.
                    throw;
                }
            }


            // Sorts again by the calendar date of EntryDate, then by CreatedTime, so entries on
            // the same day are ordered by creation time alone. Two placements entered on one day
            // at 08:00 and 15:00 but created at 16:00 and 09:00 list the one created at 16:00
            // first.
            return result.OrderByDescending(d => d.EntryDate.Date).ThenByDescending(d => d.CreatedTime);

        }
        #endregion

        #region SetTrapAddItem
        /// <summary>
        /// Builds a new TblDiarySetTrap row from a model for AddLinkData. Unset TrapType and
        /// AnimalType become Unknown and Unanswered, and unset strings become empty. PhotoIdList is
        /// saved as JSON text; a null list becomes the JSON text null, which SearchList and
        /// SearchItem read back as an empty list.
        /// </summary>
        static TblDiarySetTrap SetTrapAddItem(SetTrapGalleryModel item)
        {

            TblDiarySetTrap setTrap = new TblDiarySetTrap()
            {
                UserId = item.UserId,
                DiaryId = item.DiaryId,
                IsRemoved = item.IsRemoved,
                IsLink = item.IsLink ?? false,
                EntryDate = item.EntryDate,
                ReMoveDate = item.ReMoveDate ?? null,
                PhotoIdList = JsonConvert.SerializeObject(item.PhotoIdList),
                Lat = item.Lat,
                Lng = item.Lng,
                LatOriginal = item.LatOriginal ?? null,
                LngOriginal = item.LngOriginal ?? null,
                SetupLocationName = item.SetupLocationName ?? string.Empty,
                OwnerName = item.OwnerName ?? string.Empty,
                TrapType = (int?)item.TrapType ?? (int)TrapType.Unknown,
                WeatherType = (int?)item.WeatherType ?? null,
                AnimalType = (int?)item.AnimalType ?? (int)AnimalType.Unanswered,
                AnimalTypeDescription = item.AnimalTypeDescription ?? string.Empty,
                TrapId = item.TrapId ?? null,
                SenserTime  = item.SenserTime ?? null,
                SenserId = item.SenserId ?? string.Empty,
                SenserStatus = (int?)item.SenserStatus ?? null,
                Memo = item.Memo ?? string.Empty,
                Json = item.Json ?? string.Empty,
                CreatedTime = item.CreatedTime,
                LastUpdatedTime = item.LastUpdatedTime,
                DeletedTime = item.DeletedTime ?? null,
                DataTimestamp = item.DataTimestamp,

            };
            return setTrap;
        }
        #endregion

        #region SetTrapUpdateItem
        /// <summary>
        /// Overwrites an existing row with the model's values, using the same defaults as
        /// SetTrapAddItem. UserId and DiaryId are not touched, because AddLinkData found the row by
        /// them. Returns the instance it was given; AddLinkData relies on the change made in place.
        /// </summary>
        static TblDiarySetTrap SetTrapUpdateItem(TblDiarySetTrap editTarget, SetTrapGalleryModel item)
        {
            editTarget.IsRemoved = item.IsRemoved;
            editTarget.IsLink = item.IsLink ?? false;
            editTarget.EntryDate = item.EntryDate;
            editTarget.ReMoveDate = item.ReMoveDate ?? null;
            editTarget.PhotoIdList = JsonConvert.SerializeObject(item.PhotoIdList);
            editTarget.Lat = item.Lat;
            editTarget.Lng = item.Lng;
            editTarget.LatOriginal = item.LatOriginal ?? null;
            editTarget.LngOriginal = item.LngOriginal ?? null;
            editTarget.SetupLocationName = item.SetupLocationName ?? string.Empty;
            editTarget.OwnerName = item.OwnerName ?? string.Empty;
            editTarget.TrapType = (int?)item.TrapType ?? (int)TrapType.Unknown;
            editTarget.WeatherType = (int?)item.WeatherType ?? null;
            editTarget.TrapId = item.TrapId ?? null;
            editTarget.SenserTime = item.SenserTime ?? null;
            editTarget.SenserId = item.SenserId ?? string.Empty;
            editTarget.SenserStatus = (int?)item.SenserStatus ?? null;
            editTarget.AnimalType = (int?)item.AnimalType ?? (int)AnimalType.Unanswered;
            editTarget.AnimalTypeDescription = item.AnimalTypeDescription ?? string.Empty;
            editTarget.Memo = item.Memo ?? string.Empty;
            editTarget.Json = item.Json ?? string.Empty;
            editTarget.CreatedTime = item.CreatedTime;
            editTarget.DataTimestamp = item.DataTimestamp;
            editTarget.DeletedTime = item.DeletedTime ?? null;
            editTarget.DataTimestamp = item.DataTimestamp;
            return editTarget;
        }
        #endregion

        #region WorkDiaryAddItem
        /// <summary>
        /// Builds a new TblTrapWorkDiary row for AddLinkData. Unset TrapStatus, TrapType and
        /// AnimalType become Unknown, Unknown and Unanswered, unset strings become empty, and
        /// PhotoIdList is stored as JSON text.
        /// </summary>
        static TblTrapWorkDiary WorkDiaryAddItem(TrapWorkDiaryModel WorkItem)
        {

            TblTrapWorkDiary Model = new TblTrapWorkDiary()
            {
                UserId = WorkItem.UserId,
                DiaryId = WorkItem.DiaryId,
                WorkDiaryId = WorkItem.WorkDiaryId,
                EntryDate = WorkItem.EntryDate,
                PhotoIdList = JsonConvert.SerializeObject(WorkItem.PhotoIdList),
                Lat = WorkItem.Lat,
                Lng = WorkItem.Lng,
                LatOriginal = WorkItem.LatOriginal ?? null,
                LngOriginal = WorkItem.LngOriginal ?? null,
                TrapStatus = (int?)WorkItem.TrapStatus ?? (int)TrapStatusType.Unknown,
                AnimalType = (int?)WorkItem.AnimalType ?? (int)AnimalType.Unanswered,
                AnimalTypeDescription = WorkItem.AnimalTypeDescription ?? string.Empty,
                CreaterName = WorkItem.CreaterName ?? string.Empty,
                WeatherType = (int?)WorkItem.WeatherType ?? null,
                Memo = WorkItem.Memo ?? string.Empty,
                SetupLocationName = WorkItem.SetupLocationName ?? string.Empty,
                TrapOwnerName = WorkItem.TrapOwnerName ?? string.Empty,
                TrapType = (int?)WorkItem.TrapType ?? (int)TrapType.Unknown,
                Json = WorkItem.Json ?? string.Empty,
                CreatedTime = WorkItem.CreatedTime,
                LastUpdatedTime = WorkItem.LastUpdatedTime,
                DeletedTime = WorkItem.DeletedTime ?? null,
                DataTimestamp = WorkItem.DataTimestamp,
            };
            return Model;

        }
        #endregion

        #region WorkDiaryUpdateItem
        /// <summary>
        /// Overwrites an existing work log row in place, with the defaults of WorkDiaryAddItem.
        /// UserId, DiaryId and WorkDiaryId stay as they are, because AddLinkData matched the row on
        /// all three.
        /// </summary>
        static TblTrapWorkDiary WorkDiaryUpdateItem(TblTrapWorkDiary editTarget, TrapWorkDiaryModel WorkItem)
        {
            editTarget.EntryDate = WorkItem.EntryDate;
            editTarget.PhotoIdList = JsonConvert.SerializeObject(WorkItem.PhotoIdList);
            editTarget.Lat = WorkItem.Lat;
            editTarget.Lng = WorkItem.Lng;
            editTarget.LatOriginal = WorkItem.LatOriginal ?? null;
            editTarget.LngOriginal = WorkItem.LngOriginal ?? null;
            editTarget.SetupLocationName = WorkItem.SetupLocationName ?? string.Empty;
            editTarget.TrapOwnerName = WorkItem.TrapOwnerName ?? string.Empty;
            editTarget.TrapStatus = (int?)WorkItem.TrapStatus ?? (int)TrapStatusType.Unknown;
            editTarget.TrapType = (int?)WorkItem.TrapType ?? (int)TrapType.Unknown;
            editTarget.AnimalType = (int?)WorkItem.AnimalType ?? (int)AnimalType.Unanswered;
            editTarget.AnimalTypeDescription = WorkItem.AnimalTypeDescription ?? string.Empty;
            editTarget.CreaterName = WorkItem.CreaterName ?? string.Empty;
            editTarget.WeatherType = (int?)WorkItem.WeatherType ?? null;
            editTarget.Memo = WorkItem.Memo ?? string.Empty;
            editTarget.Json = WorkItem.Json ?? string.Empty;
            editTarget.CreatedTime = WorkItem.CreatedTime;
            editTarget.LastUpdatedTime = WorkItem.LastUpdatedTime;
            editTarget.DeletedTime = WorkItem.DeletedTime ?? null;
            editTarget.DataTimestamp = WorkItem.DataTimestamp;

            return editTarget;
        }
        #endregion


        #region LinkData
        /// <summary>
        /// The newest timestamp of the linked users' placements and their work logs kept here, so
        /// the server sends only what changed after it. Rows of users who signed in on this device
        /// (MstUser) are not linked data. DateTime.MinValue when there is none yet.
        /// </summary>
        public static DateTime GetLinkLastDate(this SetTrapGalleryModel Model, string ConnectionString)
        {
            using (var entity = new HgContext(ConnectionString))
            {
                // User ids are loaded first, so the Contains filters below check against a plain
                // list of values.
                var localUsers = entity.MstUser.Select(x => x.UserId).ToList();
                // Deleted rows are not filtered out, so a placement marked deleted still counts
                // with its timestamp.
                var linkTraps = entity.TblDiarySetTrap.Where(x => !localUsers.Contains(x.UserId)).Select(x => new { x.DiaryId, x.DataTimestamp }).ToList();
                var linkIds = linkTraps.Select(x => x.DiaryId).ToList();
                // A linked work log counts only if its WorkDiaryId matches the DiaryId of a linked
                // placement held here.
                var workDates = entity.TblTrapWorkDiary.Where(x => !localUsers.Contains(x.UserId) && linkIds.Contains(x.WorkDiaryId)).Select(x => x.DataTimestamp).ToList();
                // DefaultIfEmpty keeps Max() from throwing on an empty sequence. Placements at
                // 10:00 and 11:00 and a work log at 12:00 give 12:00; no rows at all give
                // DateTime.MinValue.
                return linkTraps.Select(x => x.DataTimestamp).Concat(workDates).DefaultIfEmpty(DateTime.MinValue).Max();
            }
        }

        /// <summary>
        /// Stores the linked placements and their work logs sent by the server: new rows are
        /// added, known rows overwritten. Rows of the signed-in user and of the other users in
        /// UserIdList (those of this device) are kept as they are here. A placement no longer
        /// shared is marked deleted so the lists drop it. Any failure is thrown to the caller.
        /// </summary>
        public static void AddLinkData(this SetTrapGalleryModel Model, List<SetTrapGalleryModel> LinkList, Guid MyUserId, List<Guid> UserIdList, DataUtil dataUtil)
        {
            // All writes run inside one transaction. If anything throws before Commit, the
            // transaction is disposed uncommitted and none of the rows are stored.
            using (var entity = new HgContext(dataUtil.ConnectionString))
            using (var Trans = entity.Database.BeginTransaction())
            {
                // Rows of MyUserId and of UserIdList are skipped, so data made on this device is
                // never overwritten by the server copy.
                foreach (var item in LinkList.Where(x => x.UserId != MyUserId && !UserIdList.Contains(x.UserId)))
                {
                    // A placement is identified by UserId and DiaryId together.
                    var setTrap = entity.TblDiarySetTrap.FirstOrDefault(x => x.UserId == item.UserId && x.DiaryId == item.DiaryId);
                    if (setTrap == null)
                    {
                        setTrap = SetTrapAddItem(item);
                        entity.TblDiarySetTrap.Add(setTrap);
                    }
                    else
                    {
                        SetTrapUpdateItem(setTrap, item);
                    }
                    // IsLink false or null marks the row deleted. A DeletedTime the server row
                    // already carries, set by the mapping above, is kept; only when none is set
                    // does item.DataTimestamp become the deletion time.
                    if (item.IsLink != true)
                    {
                        setTrap.DeletedTime = setTrap.DeletedTime ?? item.DataTimestamp;
                    }

                    (item.WorkDiaryList ?? new List<TrapWorkDiaryModel>())
                        .Where(x => x.UserId != MyUserId && !UserIdList.Contains(x.UserId)).ToList()
                        .ForEach(work =>
                        {
                            // A null WorkDiaryList is read as empty, and work logs of this
                            // device's users are skipped as for placements. The remaining logs are
                            // matched on UserId, DiaryId and WorkDiaryId and then added or
                            // overwritten.
                            var workDiary = entity.TblTrapWorkDiary.FirstOrDefault(x => x.UserId == work.UserId && x.DiaryId == work.DiaryId && x.WorkDiaryId == work.WorkDiaryId);
                            if (workDiary == null)
                            {
                                entity.TblTrapWorkDiary.Add(WorkDiaryAddItem(work));
                            }
                            else
                            {
                                WorkDiaryUpdateItem(workDiary, work);
                            }
                        });
                }
                // One SaveChanges writes every added and changed row, and Commit follows it, so
                // both tables change together or not at all.
                entity.SaveChanges();
                Trans.Commit();
            }
        }
        #endregion

        #region SearchItem
        /// <summary>
        /// Loads one placement by DiaryId together with all its work logs from the past year.
        /// Unlike SearchList, it does not filter by user, keeps TrapData as an empty TrapModel when
        /// no trap matches, and swallows exceptions. With no match or on any failure it returns an
        /// empty SetTrapGalleryModel rather than null.
        /// </summary>
        public static SetTrapGalleryModel SearchItem(this SetTrapGalleryModel Model, Guid MyUserId, Guid DiaryId, string ConnectionString, string PhotoDir)
        {

            List<Guid> userList = new List<Guid>();

            SetTrapGalleryModel result = new SetTrapGalleryModel();

            using (var entity = new HgContext(ConnectionString))
            {
                try
                {
                    // Uses the same one-year cut-off as SearchList; if several rows share the
                    // DiaryId, the one with the newest entry is taken below.
                    var setTrapList = entity.TblDiarySetTrap
                                            .Where(x => x.DiaryId == DiaryId
                                                    && x.DeletedTime == null
                                                    && x.EntryDate > DateTime.Now.Date.AddYears(-1)
                                        )
                                            .OrderByDescending(x => x.EntryDate)
                                            .ThenByDescending(x => x.CreatedTime)
                                            .ToList();

                    if (setTrapList.Any())
                    {

                        TblDiarySetTrap setTrapItem = setTrapList.First();

                        TrapWorkDiaryModel LastWorkDiaryModel = new TrapWorkDiaryModel();

                        List<TrapWorkDiaryModel> WorkList = new List<TrapWorkDiaryModel>();
                        // Every work log of this placement goes into WorkDiaryList, newest first,
                        // and the first of them also becomes LastWorkDiary.
                        var WorkItem = entity.TblTrapWorkDiary
                                             .Where(x => x.DeletedTime == null && x.WorkDiaryId == DiaryId && x.EntryDate > DateTime.Now.Date.AddYears(-1))
                                             .OrderByDescending(x => x.EntryDate)
                                             .ThenByDescending(x => x.CreatedTime)
                                             .ToList();
                        if (WorkItem.Any())
                        {
                            WorkItem.ForEach(item => WorkList.Add(item));

                            LastWorkDiaryModel = WorkItem.First();
                        }

                        // Stays an empty TrapModel when TrapId is null or no visible, undeleted
                        // trap matches.
                        TrapModel setTrap = new TrapModel();
                        if (setTrapItem.TrapId != null)
                        {
                            var item2 = entity
                                .MstTrap
                                .Where(x =>
                                        x.DeletedTime == null
                                        && x.TrapId == (Guid?)setTrapItem.TrapId
                                        && x.IsVisibled == true
                                    );


                            if (item2.Any())
                            {
                                setTrap = item2.First();
                            }


                        }
                        List<Guid> PhotoIdList = new List<Guid>();
                        if (!String.IsNullOrEmpty(setTrapItem.PhotoIdList))
                        {
                            PhotoIdList = JsonConvert.DeserializeObject<List<Guid>>(setTrapItem.PhotoIdList) ?? new List<Guid>();
                        }
                        // Adds the same placeholder as in SearchList, so First() has an element
                        // and HasMultiPhoto stays false.
                        if (PhotoIdList.Count == 0)
                        {
                            PhotoIdList.Add(new Guid());
                        }

                        IEnumerable<PhotoFileName> PhotoFileItem =
                                PhotoFileName.Create(PhotoIdList.First());

                        PhotoFileItem.ToList().ForEach(d =>
                        {
                            d.FileName = System.IO.Path.Combine(PhotoDir, d.FileName);
                        });


                        // MyUserId is copied into the model, which SearchList does not do.
                        // AnimalTypeDescription is copied as stored, without the empty-string
                        // fallback.
                        result = new SetTrapGalleryModel()
                        {
                            DiaryId = setTrapItem.DiaryId,
                            UserId = setTrapItem.UserId,
                            TrapId = setTrapItem.TrapId,
                            IsRemoved = setTrapItem.IsRemoved,
                            IsLink = setTrapItem.IsLink ?? false,
                            EntryDate = setTrapItem.EntryDate,
                            ReMoveDate = setTrapItem.ReMoveDate,

                            Files = PhotoFileItem,
                            Lat = setTrapItem.Lat,
                            LatOriginal = setTrapItem.LatOriginal,
                            Lng = setTrapItem.Lng,
                            LngOriginal = setTrapItem.LngOriginal,
                            HasMultiPhoto = PhotoIdList.Count() < 2 ? false : true,
                            PhotoIdList = PhotoIdList,
                            OwnerName = setTrapItem.OwnerName,
                            SenserTime = setTrapItem.SenserTime,
                            SenserId = setTrapItem.SenserId ?? string.Empty,
                            SenserStatus = setTrapItem.SenserStatus == null ? null : (SenserStatusType)setTrapItem.SenserStatus,
                            SetupLocationName = setTrapItem.SetupLocationName,
                            TrapType = setTrapItem.TrapType == null ? null : (TrapType)setTrapItem.TrapType,
                            WeatherType = setTrapItem.WeatherType == null ? null : (WeatherType)setTrapItem.WeatherType,
                            AnimalType = setTrapItem.AnimalType == null ? null : (AnimalType)setTrapItem.AnimalType,
                            AnimalTypeDescription = setTrapItem.AnimalTypeDescription,
                            Memo = setTrapItem.Memo,
                            Json = setTrapItem.Json,
                            WorkDiaryList = WorkList,
                            LastWorkDiary = LastWorkDiaryModel,
                            TrapData = setTrap,
                            CreatedTime = setTrapItem.CreatedTime,
                            DeletedTime = setTrapItem.DeletedTime,
                            LastUpdatedTime = setTrapItem.LastUpdatedTime,
                            DataTimestamp = setTrapItem.DataTimestamp,
                            MyUserId = MyUserId,
                        };
                    }
                }
                catch (Exception ex)
                {
                    // The exception is dropped. Because result is assigned only after every step
                    // has run, the caller gets the empty model created at the start.
                    string a = ex.Message;
                }
            }

            return result;

        }
        #endregion


    }
}
