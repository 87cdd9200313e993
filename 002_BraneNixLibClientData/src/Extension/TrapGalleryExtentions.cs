/*
 * Builds a user's trap gallery, one entry per diary record, from the past year's diaries of action
 * type 4 and the user's visible traps. Each diary linked to a loaded trap gets a removed flag and
 * timestamp from the trap's history: either the history row matching the diary's newest history
 * timestamp, or the trap's IsLatest row. BK_TrapId is shared across the loop so that the IsLatest
 * fallback is taken once per trap. Entries whose removed flag equals the requested status are
 * returned, newest entry day first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Microsoft.EntityFrameworkCore;

using Newtonsoft.Json;
namespace BraneNix.Lib.Client.Data.Extension
{
    public static class TrapGalleryExtentions
    {
        /// <summary>
        /// 取得陷阱集相簿最新的狀態
        /// </summary>
        public static IEnumerable<TrapGalleryModel> SearchRecord(this TrapGalleryModel Model,
            Guid UserId,
            String ConnectionString,
            String PhotoDir,
            int TrapStatus)
        {
            // Status is the removed flag an entry must have to be returned: a TrapStatus of 2 asks
            // for removed traps, and any other value asks for traps not removed.
            bool Status = false;
            List<TrapGalleryModel> result = new List<TrapGalleryModel>();
            if (TrapStatus == 2)
            {
                Status = true;
            }
            List<TblDiary> DiaryInfos;
            List<MstTrap> TrapInfos;
            // Holds the traps whose IsLatest fallback has already been checked. Diaries are walked
            // newest first, so only the newest qualifying diary of each trap can take that
            // fallback. Older diaries of the same trap keep the default removed state.
            List<Guid> BK_TrapId = new List<Guid>();

            using (BraneNix.Lib.Client.Data.Entity.HgContext context = new HgContext(ConnectionString))
            {
                // Only diaries with an entry date strictly later than one year before today are
                // loaded, together with their history rows and their trap link.
                DiaryInfos = (from d in context.TblDiary
                              where d.UserId == UserId
                                     && d.DeletedTime == null
                                     && d.ActionTypeEnum == 4
                  && d.EntryDate > DateTime.Now.Date.AddYears(-1)
                              select d)
                             .Include(d => d.TblDiaryHistory)
                             .Include(d => d.TblDiaryTrap)
                             .ToList();
                // Sorting in memory, newest entry date and then newest creation time first, is
                // what makes BK_TrapId favour each trap's newest diary.
                DiaryInfos = DiaryInfos.OrderByDescending(d => d.EntryDate).ThenByDescending(d => d.CreatedTime).ToList();
                // Only undeleted, visible traps with their history are loaded, so a diary whose
                // trap is missing from this list is skipped at the Any check below.
                TrapInfos = (from m in context.MstTrap
                             where m.UserId == UserId
                             && m.DeletedTime == null
                             && m.IsVisibled == true
                             select m)
                            .Include(m => m.TblTrapHistory)
                            .ToList();

                foreach (TblDiary diaryItem in DiaryInfos)
                {
                    if (diaryItem.TblDiaryTrap != null && diaryItem.TblDiaryTrap.TrapId != null)
                    {
                        Guid TrapId = (Guid)diaryItem.TblDiaryTrap.TrapId;
                        List<MstTrap> TrapInfoFirstOrdefault = TrapInfos.Where(d => d.TrapId == TrapId).ToList();
                        if (TrapInfoFirstOrdefault.Any())
                        {
                            MstTrap trapItem = TrapInfoFirstOrdefault.First();
                            // An empty JSON array gets Guid.Empty added so that First() has an
                            // element. For example, "[]" becomes [Guid.Empty], giving a count of 1
                            // and HasMultiPhoto false.
                            List<Guid> PhotoIdList = JsonConvert.DeserializeObject<List<Guid>>(diaryItem.PhotoIdList);
                            if (PhotoIdList.Count == 0)
                            { PhotoIdList.Add(Guid.Empty); }
                            // Only the first photo id produces the file names, and each name is
                            // then prefixed with PhotoDir.
                            IEnumerable<PhotoFileName> fileCollection = PhotoFileName.Create(PhotoIdList.First());
                            List<PhotoFileName> photoPath = fileCollection.ToList();
                            photoPath.ForEach(d => d.FileName = Path.Combine(PhotoDir, d.FileName));
                            #region TrapHistory
                            // IsRemoved starts as true. It stays true when the trap has no
                            // history, when no history row matches, or when the fallback was
                            // already used for this trap. Such entries are returned only when
                            // removed traps are requested.
                            bool IsRemoved = true;
                            DateTime DataTimestamp = diaryItem.DataTimestamp;
                            if (trapItem.TblTrapHistory.Any())
                            {
                                // The diary's newest history timestamp is the key used to find the
                                // trap history row written for the same change.
                                IOrderedEnumerable<TblDiaryHistory> TimeIDList = diaryItem.TblDiaryHistory.OrderByDescending(d => d.Timestamp);
                                if (TimeIDList.Any())
                                {
                                    IEnumerable<TblTrapHistory> TrapHistory = trapItem.TblTrapHistory.Where(d => d.Timestamp == TimeIDList.First().Timestamp);
                                    if (TrapHistory.Any())
                                    {
                                        // Diaries last updated before a fixed cutoff ignore the
                                        // matched row and use the trap's IsLatest row instead,
                                        // once per trap, as the note below explains.
                                        if (diaryItem.LastUpdatedTime < new DateTime(2019, 9, 23))
                                        {
                                            //備註 9 / 23
                                            //這行判斷式是以目前探索日記中如果探索結果一樣兩次，曾經發生過的狀況
                                            // 情況是這樣的
                                            // 使用者3 第一次紫錄所設置日期是 【9/19 】
                                            //3-1 他把原始資料紀錄時間 修改成9月20日， 但是這個行為被紀錄到 9/21
                                            //3-2 他把時間往後拉，他的記錄是9/22日，但是在日誌中紀錄的時間點，是 【9/23】
                                            //第二次資料的時間這筆資料就會變成 【9/22】 這時候TimeIDList.First() 就是錯誤的
                                            //須從TrapHistory找IsLatest為true的 ，
                                            if (!BK_TrapId.Contains(TrapId))
                                            {
                                                BK_TrapId.Add(TrapId);
                                                IEnumerable<TblTrapHistory> TrapHistory2 = trapItem.TblTrapHistory.Where(d => d.IsLatest);
                                                if (TrapHistory2.Any())
                                                {
                                                    var TrapData = TrapHistory2.First();
                                                    //這段是為了即時改變當前陷阱狀態
                                                    IsRemoved = TrapData.IsRemoved;
                                                    DataTimestamp = TrapData.DataTimestamp;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Diaries updated on or after the cutoff take the
                                            // removed flag and data timestamp straight from the
                                            // row that matches the timestamp.
                                            var TrapData = TrapHistory.First();
                                            //這段是為了即時改變當前陷阱狀態
                                            IsRemoved = TrapData.IsRemoved;
                                            DataTimestamp = TrapData.DataTimestamp;
                                        }
                                    }
                                }
                                else
                                {
                                    // A diary without history rows falls back to the trap's
                                    // IsLatest row, again only for the first, newest such diary of
                                    // each trap.
                                    if (!BK_TrapId.Contains(TrapId))
                                    {
                                        IEnumerable<TblTrapHistory> TrapHistory2 = trapItem.TblTrapHistory.Where(d => d.IsLatest);
                                        if (TrapHistory2.Any())
                                        {
                                            var TrapData = TrapHistory2.First();
                                            //這段是為了即時改變當前陷阱狀態
                                            IsRemoved = TrapData.IsRemoved;
                                            DataTimestamp = TrapData.DataTimestamp;
                                        }
                                        BK_TrapId.Add(TrapId);
                                    }
                                }
                                if (PhotoIdList.Count == 0)
                                { PhotoIdList.Add(Guid.Empty); }
                                fileCollection = PhotoFileName.Create(PhotoIdList.First());
                                List<PhotoFileName> photoPath2 = fileCollection.ToList();
                                photoPath2.ForEach(d => d.FileName = Path.Combine(PhotoDir, d.FileName));
                            }
                            #endregion
                            // Relies on an explicit conversion from TblDiary to DiaryModel.
                            DiaryModel diaryM = (DiaryModel)diaryItem;
                            // This filter keeps only entries whose derived removed state equals
                            // the requested one. For example, TrapStatus 2 gives Status true, so
                            // only entries with IsRemoved true are added.
                            if (Status == IsRemoved)
                            {
                                result.Add(new TrapGalleryModel
                                {
                                    IsRemoved = IsRemoved,
                                    IsVisibled = trapItem.IsVisibled,
                                    TrapId = trapItem.TrapId,
                                    TrapData = new TrapModel(trapItem.TrapName, (TrapType?)trapItem.TrapEnum, trapItem.SerialNo, trapItem.Memo),
                                    Files = fileCollection,
                                    EntryDate = diaryItem.EntryDate,
                                    CreatedTime = diaryItem.CreatedTime,
                                    Timestamp = DataTimestamp,
                                    Lat = diaryItem.Lat,
                                    LatOriginal = diaryItem.LatOriginal,
                                    Lng = diaryItem.Lng,
                                    LngOriginal = diaryItem.LngOriginal,
                                    HasMultiPhoto = PhotoIdList.Count() >= 2,
                                    PhotoIdList = JsonConvert.DeserializeObject<IEnumerable<Guid>>(diaryItem.PhotoIdList),
                                    UserId = UserId,
                                    DiaryData = diaryM,
                                });
                            }
                        }
                    }
                }
            }

            // The final order compares only the date part of EntryDate, so entries on the same day
            // are ordered by CreatedTime alone. For example, an entry at 08:00 created later sorts
            // before one at 20:00 created earlier.
            return result.OrderByDescending(d => d.EntryDate.Date).ThenByDescending(d => d.CreatedTime);
        }

    }
}
