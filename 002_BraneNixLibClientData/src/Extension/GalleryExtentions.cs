/*
 * Counts or lists one user's gallery entries within a time window, drawn from diary records,
 * unassigned photos, or both, depending on the search type. SearchCount runs the same filters as
 * SearchRecord but only counts rows. SearchRecord turns each matching row into a GalleryModel with
 * full file paths under the photo directory, then merges both kinds into one list. Each call opens
 * and disposes its own HgContext from the connection string, so no state is shared between calls.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Model;
using Newtonsoft.Json;
using BraneNix.Lib.Core;
using System.IO;

namespace BraneNix.Lib.Client.Data.Extension
{
    /// <summary>
    /// Extension methods on GalleryModel; the Model argument is never read, so any instance works
    /// as the receiver.
    /// </summary>
    public static class GalleryExtentions
    {
        /// <summary>
        /// Counts what SearchRecord would return for the same arguments; photos already assigned
        /// to an entry are left out, as in SearchRecord.
        /// </summary>
        public static async Task<int> SearchCount(this GalleryModel Model, Guid UserId, GalleryModel.SearchRecordType Type, DateTime Start, DateTime End, string ConnectionString)
        {
            // Running sum; with Type All it is diary count plus photo count, and stays 0 for any
            // other Type value.
            int Total = 0;
            using (var dataBase = new HgContext(ConnectionString))
            {            
                //記録のみ
                if (Type == GalleryModel.SearchRecordType.Diary || Type == GalleryModel.SearchRecordType.All)
                {                
                    // Start is inclusive and End exclusive, so back-to-back windows never count a
                    // record twice; soft-deleted rows (DeletedTime set) are skipped.
                    var nowTotal = await dataBase.TblDiary.CountAsync(_ => _.UserId == UserId
                        && _.EntryDate >= Start && _.EntryDate < End
                        && _.DeletedTime == null);

                    Total = Total + nowTotal;
                }

                //毎日の写真
                if (Type == GalleryModel.SearchRecordType.Photo || Type == GalleryModel.SearchRecordType.All)
                {         
                    // Only photos not yet attached to a diary are counted, matching the photo
                    // branch of SearchRecord.
                    var nowTotal = await dataBase.TblPhoto.CountAsync(_ => _.UserId == UserId 
                        && _.CreatedTime >= Start && _.CreatedTime < End
                        && _.IsAssigned == false
                        && _.DeletedTime == null);
                    Total = Total + nowTotal;
                }
                return Total;
            }
        }

        #region 記録
        /// <summary>
        /// Returns diary entries and loose photos for the window, newest first; PhotoDir is
        /// prefixed to every file name.
        /// </summary>
        public static async Task<IEnumerable<GalleryModel>> SearchRecord(this GalleryModel Model, Guid UserId, GalleryModel.SearchRecordType Type, DateTime Start, DateTime End, string ConnectionString, string PhotoDir)
        {
            //検索結果
            var result = new List<GalleryModel>();
            //データベース
            using (var dataBase = new HgContext(ConnectionString))
            {
                //記録検索
                if (Type == GalleryModel.SearchRecordType.Diary || Type == GalleryModel.SearchRecordType.All)
                {
                    // Any exception in the diary branch is absorbed, leaving the diary entries
                    // added so far in the result, and the photo branch still runs.
                    try
                    {
                        var record = dataBase.TblDiary
                                        .Where(_ => _.UserId == UserId
                                                && _.EntryDate >= Start && _.EntryDate < End
                                                && _.DeletedTime == null);

                        // Loads the request serial rows with each diary so TblRequestserial can be
                        // read below without extra queries.
                        var forEachObj = record.Include(_ => _.TblRequestserial);
                        if (forEachObj.Any())
                        {
                            await forEachObj
                              .ForEachAsync(item =>
                              {
                                  // PhotoTimestamp comes from the row's CreatedTime, while
                                  // Timestamp below uses EntryDate, so the two can differ.
                                  var photoDate = item.CreatedTime;
                                  var hasNotPhoto = false;
                                  var photoIdList = JsonConvert.DeserializeObject<List<Guid>>(item.PhotoIdList);
                                  // A diary with an empty photo list gets Guid.Empty so file names
                                  // can still be built, and is flagged as having no image.
                                  if (photoIdList.Count == 0)
                                  {
                                      photoIdList.Add(Guid.Empty);
                                      hasNotPhoto = true;
                                  }
                                  // File names are built only from the first photo id, even when
                                  // the diary has several.
                                  var filesname = PhotoFileName.Create(photoIdList.First());
                                  filesname.ToList().ForEach(d => d.FileName = Path.Combine(PhotoDir, d.FileName));

                                  // Serial stays null when there are no serial rows or the first
                                  // serial is filled in; it becomes "" only when a row exists with
                                  // an empty serial. IsApplied is true only in the filled-in case.
                                  var hasSerial = false;
                                  string serial = null;
                                  if (item.TblRequestserial.Any())
                                  {
                                      if (!string.IsNullOrEmpty(item.TblRequestserial.First().Serial))
                                      {
                                          hasSerial = true;
                                      }
                                      else
                                      {
                                          serial = "";
                                      }
                                  }

                                  // HasMultiPhoto uses the padded list, so an empty list (padded
                                  // to one Guid.Empty) gives false. PhotoIdList is parsed again
                                  // from the raw JSON, so it stays empty in that case. IsLocation
                                  // is true when either coordinate is non-zero.
                                  var model = new GalleryModel
                                  {
                                      Type = GalleryModel.RecordType.Diary,
                                      Files = filesname,
                                      Timestamp = item.EntryDate,
                                      PhotoTimestamp = photoDate,
                                      ActionType = (ActionType)Enum.ToObject(typeof(ActionType), item.ActionTypeEnum),
                                      HasMultiPhoto = photoIdList.Count() >= 2,
                                      DiaryId = item.DiaryId,
                                      PhotoIdList = JsonConvert.DeserializeObject<IEnumerable<Guid>>(item.PhotoIdList),
                                      UserId = UserId,
                                      Memo = string.IsNullOrEmpty(item.Memo) ? "" : item.Memo,
                                      IsNoImage = hasNotPhoto,
                                      IsLocation = item.Lat != 0 || item.Lng != 0,
                                      IsApplied = hasSerial,
                                      Serial = serial
                                  };

                                  // One medium-size ComplexPhotoId per photo id. For a diary with
                                  // no photos this list is empty, because PhotoIdList was not
                                  // padded.
                                  var list = new List<ComplexPhotoId>();
                                  model.PhotoIdList?.ToList().ForEach(
                                      photoId => list.Add(new ComplexPhotoId(model.UserId, photoId, PhotoSize.M)));

                                  model.ComplexPhotoIdList = list;
                                  result.Add(model);
                              });
                        }
                    }
                    catch (Exception e)
                    {
                        var catchle = e.Message;
                    }
                }

                //撮影のみ
                if (Type == GalleryModel.SearchRecordType.Photo || Type == GalleryModel.SearchRecordType.All)
                {
                    // Same filter as the photo count: the half-open window, unassigned photos
                    // only, and soft-deleted rows skipped.
                    var record = dataBase.TblPhoto
                                    .Where(_ => _.UserId == UserId
                                            && _.CreatedTime >= Start && _.CreatedTime < End
                                            && _.IsAssigned == false
                                            && _.DeletedTime == null);
                    if (record.Any())
                    {
                        await record.ForEachAsync(item =>
                         {
                             var filesname = PhotoFileName.Create(item.PhotoId);
                             filesname.ToList().ForEach(d => d.FileName = Path.Combine(PhotoDir, d.FileName));

                             // A loose photo has no diary, action type, memo or serial, and its
                             // single id serves as both PhotoId and the one-item PhotoIdList.
                             var model = new GalleryModel
                             {
                                 Type = GalleryModel.RecordType.Photo,
                                 Files = filesname,
                                 Timestamp = item.CreatedTime,
                                 PhotoTimestamp = item.CreatedTime,
                                 ActionType = null,
                                 HasMultiPhoto = false,
                                 DiaryId = null,
                                 PhotoIdList = new List<Guid> { item.PhotoId },
                                 UserId = UserId,
                                 Memo = "",
                                 IsNoImage = false,
                                 IsLocation = item.Lat != 0 || item.Lng != 0,
                                 IsApplied = false,
                                 PhotoId = item.PhotoId
                             };

                             var list = new List<ComplexPhotoId>();
                             model.PhotoIdList?.ToList().ForEach(
                                 photoId => list.Add(new ComplexPhotoId(model.UserId, photoId, PhotoSize.M)));

                             model.ComplexPhotoIdList = list;
                             result.Add(model);
                         });
                    }
                }
            }
            // Diary Timestamp is EntryDate and photo Timestamp is CreatedTime, so both kinds are
            // sorted on one timeline. The sort is stable, so on equal timestamps diaries stay
            // ahead of photos.
            return result.OrderByDescending(d => d.Timestamp);
        }
        #endregion
    }
}
