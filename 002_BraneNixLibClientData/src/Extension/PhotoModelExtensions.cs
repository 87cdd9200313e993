/*
 * Reads and writes one user's photo records through an HgContext opened from a connection string,
 * and returns rows as PhotoModel values. Every method opens its own context and disposes it before
 * returning, so no state is shared between calls. Deletion happens in two steps: Delete stamps
 * DeletedTime, and only rows already stamped are physically removed by Flush. Most lookups skip
 * stamped rows, but SearchPhotoId, SearchPhotoIdList and SearchPhotoLatest do not filter on
 * DeletedTime.
 */
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraneNix.Lib.Client.Data.Extension
{
    public static class PhotoModelExtensions
    {
        /// <summary>
        /// Returns one page of a user's live photos, newest Timestamp first, within the half-open
        /// window [SearchSpanStart, SearchSpanEnd). A photo stamped exactly at SearchSpanEnd is
        /// left out. When IsAssigned is null, the assignment flag is not filtered on. Otherwise
        /// only rows whose flag equals IsAssigned.Value are kept.
        /// </summary>
        public static IEnumerable<PhotoModel> Search(
            this PhotoModel Model,
            Guid UserId,
            bool? IsAssigned,
            DateTime SearchSpanStart,
            DateTime SearchSpanEnd,
            int Count,
            int Skip,
            string ConnectionString)
        {
            if (IsAssigned != null)
            {
                using (var entity = new HgContext(ConnectionString))
                {
                    var result = new List<PhotoModel>();
                    // Ordering happens before Skip and Take so that pages stay stable. For
                    // example, Skip = 20 and Count = 10 yields the 21st to 30th newest matching
                    // photos, and a Skip beyond the total yields an empty list.
                    entity.TblPhoto
                    .Where(_ =>
                        _.UserId == UserId
                        && _.Timestamp >= SearchSpanStart
                        && _.Timestamp < SearchSpanEnd
                        && _.IsAssigned == IsAssigned.Value
                        && _.DeletedTime == null)
                    .OrderByDescending(_ => _.Timestamp)
                    .Skip(Skip)
                    .Take(Count)
                    .ToList()
                    .ForEach(d => { result.Add(d); });
                    return result;
                }
            }
            else
            {
                using (var entity = new HgContext(ConnectionString))
                {
                    var result = new List<PhotoModel>();
                    entity.TblPhoto
                    .Where(_ => _.UserId == UserId
                        && _.Timestamp >= SearchSpanStart
                        && _.Timestamp < SearchSpanEnd
                        && _.DeletedTime == null)
                    .OrderByDescending(_ => _.Timestamp)
                    .Skip(Skip)
                    .Take(Count)
                    .ToList()
                    .ForEach(d => { result.Add(d); });
                    return result;
                }
            }
        }

        /// <summary>
        /// Same filters and ordering as the paged overload, but every matching row is returned in
        /// one list.
        /// </summary>
        public static IEnumerable<PhotoModel> Search(
            this PhotoModel Model,
            Guid UserId,
            bool? IsAssigned,
            DateTime SearchSpanStart,
            DateTime SearchSpanEnd,
            string ConnectionString)
        {
            if (IsAssigned != null)
            {
                using (var entity = new HgContext(ConnectionString))
                {
                    var result = new List<PhotoModel>();
                    entity.TblPhoto
                    .Where(_ =>
                        _.UserId == UserId
                        && _.Timestamp >= SearchSpanStart
                        && _.Timestamp < SearchSpanEnd
                        && _.IsAssigned == IsAssigned.Value
                        && _.DeletedTime == null)
                    .OrderByDescending(_ => _.Timestamp)
                    .ToList()
                    .ForEach(d => { result.Add(d); });
                    return result;
                }
            }
            else
            {
                using (var entity = new HgContext(ConnectionString))
                {
                    var result = new List<PhotoModel>();
                    entity.TblPhoto
                    .Where(_ => _.UserId == UserId
                        && _.Timestamp >= SearchSpanStart
                        && _.Timestamp < SearchSpanEnd
                        && _.DeletedTime == null)
                    .OrderByDescending(_ => _.Timestamp)
                    .ToList()
                    .ForEach(d => { result.Add(d); });
                    return result;
                }
            }
        }


        /// <summary>
        /// Matches on user and photo id only, so a soft-deleted photo is still returned. Any
        /// duplicates come back newest first.
        /// </summary>
        public static IEnumerable<PhotoModel> SearchPhotoId(
            this PhotoModel Model,
            Guid UserId,
            Guid PhotoId,
            string ConnectionString)
        {
            using (var entity = new HgContext(ConnectionString))
            {
                var result = new List<PhotoModel>();
                entity.TblPhoto
                .Where(_ =>
                    _.UserId == UserId
                    && _.PhotoId == PhotoId)
                .OrderByDescending(_ => _.Timestamp)
                .ToList()
                .ForEach(d => { result.Add(d); });
                return result;
            }
        }

        /// <summary>
        /// Picks the user's most recent location, from either the newest photo or the newest diary
        /// entry, comparing CreatedTime. Neither query filters on DeletedTime.
        /// </summary>
        public static PhotoModel SearchPhotoLatest(
            this PhotoModel Model,
            Guid UserId,
            string ConnectionString)
        {
            // Any exception raised while querying ends in the shared null return below instead of
            // reaching the caller.
            try {
                var diary = new PhotoModel();
                using (var entity = new HgContext(ConnectionString))
                {
                    var photo = entity.TblPhoto.Where(_ => _.UserId == UserId)
                    .OrderByDescending(_ => _.CreatedTime)
                    .Take(1);
                    var uevent = entity.TblDiary.Where(_ => _.UserId == UserId)
                    .OrderByDescending(_ => _.CreatedTime)
                    .Take(1);
                    // The photo wins ties. For example, if both were created at 10:00 the photo is
                    // returned, but a diary entry at 10:05 against a photo at 10:00 returns the
                    // diary position.
                    if (photo.Any() && uevent.Any())
                    {
                        if (photo.First().CreatedTime >= uevent.First().CreatedTime)
                        {
                            return photo.First();
                        }
                        else
                        {
                            // A diary-derived result is a fresh PhotoModel that carries only Lat
                            // and Lng, with no photo id or user set.
                            diary.Lat = uevent.First().Lat;
                            diary.Lng = uevent.First().Lng;
                            return diary;
                        }
                    }
                    else if(photo.Any() && !uevent.Any()){
                        return photo.First();
                    }
                    else if(!photo.Any() && uevent.Any()){
                        diary.Lat = uevent.First().Lat;
                        diary.Lng = uevent.First().Lng;
                        return diary;
                    }
                }
            }
            catch {
            }
            // Reached when the user has neither photos nor diary entries, or after a caught
            // exception.
            return null;
        }

        /// <summary>
        /// The id list is applied inside the query. An empty list matches nothing, and ids that
        /// belong to other users are dropped by the UserId condition.
        /// </summary>
        public static IEnumerable<PhotoModel> SearchPhotoIdList(
            this PhotoModel Model,
            Guid UserId,
            List<Guid> PhotoIdList,
            string ConnectionString)
        {
            using (var entity = new HgContext(ConnectionString))
            {
                var result = new List<PhotoModel>();
                entity.TblPhoto
                .Where(_ =>
                    _.UserId == UserId
                    && PhotoIdList.Contains(_.PhotoId))
                .OrderByDescending(_ => _.Timestamp)
                .ToList()
                .ForEach(d => { result.Add(d); });
                return result;
            }
        }

        public static int SearchCount(
            this PhotoModel Model,
            Guid UserId,
            bool? IsAssigned,
            DateTime SearchSpanStart,
            DateTime SearchSpanEnd,
            int Count,
            int Skip,
            string ConnectionString)
        {
            // Both branches count every matching row and ignore Count and Skip, so the result is
            // the total that paging works from.
            if (IsAssigned != null)
            {
                var result = 0;
                using (var entity = new HgContext(ConnectionString))
                {
                    // Uses the same filter as the matching Search branch, so the count and the
                    // pages agree on which rows exist.
                    result = entity.TblPhoto
                    .Where(_ =>
                        _.UserId == UserId
                        && _.Timestamp >= SearchSpanStart
                        && _.Timestamp < SearchSpanEnd
                        && _.IsAssigned == IsAssigned.Value
                        && _.DeletedTime == null)
                    .Count();
                    return result;
                }
            }
            else
            {
                var result = 0;
                using (var entity = new HgContext(ConnectionString))
                {
                    result = entity.TblPhoto
                    .Where(_ => _.UserId == UserId
                        && _.Timestamp >= SearchSpanStart
                        && _.Timestamp < SearchSpanEnd
                        && _.DeletedTime == null)
                    .Count();
                    return result;
                }
            }
        }

        /// <summary>
        /// Inserts a new photo row as unassigned and live, stamping DataTimestamp and
        /// LastUpdatedTime with the current JST time.
        /// </summary>
        public static void Add(
           this PhotoModel Model,
           DataUtil dataUtil)
        {
            var connectionString = dataUtil.ConnectionString;
            var now = TimeUtil.JstNow();
            using (var entity = new HgContext(connectionString))
            {
                entity.Add(new TblPhoto
                { 
                    UserId = Model.UserId,
                    DeletedTime = null,
                    DataTimestamp = now,
                    CreatedTime = Model.Timestamp,   
                    IsAssigned = false,
                    LastUpdatedTime = now,
                    Lat = Model.Lat,
                    Lng = Model.Lng,
                    PhotoId = Model.PhotoId,
                    Timestamp = Model.Timestamp,
                    FileName = JsonConvert.SerializeObject(Model.FileName) });

                entity.SaveChanges();
            }
        }

        /// <summary>
        /// Soft-deletes the first row matching the model's user and photo id by stamping
        /// DeletedTime and DataTimestamp. If no row matches, nothing is written. The row stays in
        /// the table until Flush removes it.
        /// </summary>
        public static void Delete(
            this PhotoModel Model,
            string ConnectionString)
        {
            var now = TimeUtil.JstNow();
            using (var entity = new HgContext(ConnectionString))
            {
                var photo = entity.TblPhoto.Where(_ => _.UserId == Model.UserId && _.PhotoId == Model.PhotoId);
                if (photo.Any())
                {
                    var item = photo.First();
                    item.DataTimestamp = now;
                    item.DeletedTime = now;
                    entity.TblPhoto.Update(item);
                    entity.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Overwrites only the assignment flag and the coordinates of the first matching row, and
        /// refreshes both timestamps. The match does not check DeletedTime, so a soft-deleted row
        /// is updated too. Other columns, such as Timestamp and FileName, keep their stored values.
        /// </summary>
        public static void Update(
            this PhotoModel Model,
            string ConnectionString)
        {
            var now = TimeUtil.JstNow();
            using (var entity = new HgContext(ConnectionString))
            {
                var photo = entity.TblPhoto.Where(_ => _.UserId == Model.UserId && _.PhotoId == Model.PhotoId);
                if (photo.Any())
                {
                    var item = photo.First();
                    item.DataTimestamp = now;
                    // The flag comes from the model's IsAssinged member.
                    item.IsAssigned = Model.IsAssinged;
                    item.LastUpdatedTime = now;
                    item.Lat = Model.Lat;
                    item.Lng = Model.Lng;
                    entity.TblPhoto.Update(item);
                    entity.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Permanently removes every soft-deleted photo of the model's user. Rows that Delete has
        /// not stamped are kept.
        /// </summary>
        public static void Flush(
            this PhotoModel Model,
            string ConnectionString)
        {
            using (var entity = new HgContext(ConnectionString))
            {
                var photo = entity.TblPhoto
                    .Where(_ => _.UserId == Model.UserId && _.DeletedTime != null)?
                    .ToList();
                // Each removal is saved on its own, so a failure partway through leaves the rows
                // already removed gone.
                photo.ForEach(item =>
                {
                    entity.TblPhoto.Remove(item);
                    entity.SaveChanges();
                });
            }
        }

        /// <summary>
        /// Returns the live photo with this user and id, or null when it is missing or
        /// soft-deleted.
        /// </summary>
        public static PhotoModel Get(
            this PhotoModel Model,
            Guid UserId,
            Guid PhotoId,
            string ConnectionString)
        {
            using (var entity = new HgContext(ConnectionString))
            {
                var item = entity.TblPhoto.FirstOrDefault(_ =>
                _.UserId == UserId
                && _.PhotoId == PhotoId
                && _.DeletedTime == null);
                if (item is null)
                {
                    return null;
                }
                else
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// Fetches the user's live photos whose ids appear in PhotoIdList. No ordering is applied,
        /// so rows come back in whatever order the database returns them. Unknown ids are simply
        /// absent from the result.
        /// </summary>
        public static IEnumerable<PhotoModel> Get(
           this PhotoModel Model,
           Guid UserId,
           IEnumerable<Guid> PhotoIdList,
           string ConnectionString)
        {
            using (var entity = new HgContext(ConnectionString))
            {
                var raw = entity.TblPhoto
                    .Where(_ => _.UserId == UserId && PhotoIdList.Contains(_.PhotoId) && _.DeletedTime == null)?
                    .ToList();
                var result = new List<PhotoModel>();
                raw.ForEach(item =>
                {
                    result.Add(item);
                });
                return result;
            }
        }
    }
}
