/*
 * Holds one diary entry's stored row, with its optional catch record, trap link, history rows and
 * serial requests, and converts it into a Model.DiaryModel. The conversion maps stored ints to the
 * core enums and parses the JSON photo list. It then fills Catch, Trap and HistoryList from the
 * related rows, using those classes' own conversions. Serial request rows are not carried into the
 * model.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneNix.Lib.Client.Data.Entity
{

    public class TblDiary
    {
        public TblDiary()
        {
            // Both collections start empty for a newly built diary.
            this.TblDiaryHistory = new HashSet<TblDiaryHistory>();
            this.TblRequestserial = new HashSet<TblRequestserial>();
        }
    
        public System.Guid UserId { get; set; }
        public System.Guid DiaryId { get; set; }
        public int ActionTypeEnum { get; set; }
        public string PhotoIdList { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public Nullable<double> LatOriginal { get; set; }
        public Nullable<double> LngOriginal { get; set; }
        public System.DateTime EntryDate { get; set; }
        public string Memo { get; set; }
        public Nullable<int> WeatherTypeEnum { get; set; }
        public Nullable<int> AnimalTypeEnum { get; set; }
        public string AnimalTypeDescription { get; set; }
        public System.DateTime CreatedTime { get; set; }
        public System.DateTime LastUpdatedTime { get; set; }
        public Nullable<System.DateTime> DeletedTime { get; set; }
        public System.DateTime DataTimestamp { get; set; }

        public virtual MstUser User { get; set; }
        public virtual TblDiaryCatch TblDiaryCatch { get; set; }
        public virtual TblDiaryTrap TblDiaryTrap { get; set; }
        public virtual ICollection<TblDiaryHistory> TblDiaryHistory { get; set; }
        public virtual ICollection<TblRequestserial> TblRequestserial { get; set; }
        public static implicit operator Model.DiaryModel(TblDiary Src) {
            // A missing weather or animal value becomes 0, so the model always gets an enum value;
            // for example, a null WeatherTypeEnum gives (WeatherType)0.
            var weatherType = Src.WeatherTypeEnum.GetValueOrDefault();
            var animalType = Src.AnimalTypeEnum.GetValueOrDefault();
            // The scalar fields and the photo list are mapped outside the try below, so an
            // exception from parsing PhotoIdList or converting a stored value reaches the caller.
            var res = new Model.DiaryModel() {
                UserId = Src.UserId,
                DiaryId = Src.DiaryId,
                CreatedTime = Src.CreatedTime,
                LastUpdatedTime = Src.LastUpdatedTime,
                DeletedTime = Src.DeletedTime,
                DataTimestamp = Src.DataTimestamp,
                ActionTypeEnum = (Core.ActionType)Enum.ToObject(typeof(Core.ActionType), Src.ActionTypeEnum),
                WeatherTypeEnum = (Core.WeatherType)Enum.ToObject(typeof(Core.WeatherType), weatherType),
                AnimalTypeEnum = (Core.AnimalType)Enum.ToObject(typeof(Core.AnimalType), animalType),
                AnimalTypeDescription = Src.AnimalTypeDescription,
                EntryDate = Src.EntryDate,
                Lat = Src.Lat,
                Lng = Src.Lng,
                LatOriginal = Src.LatOriginal,
                LngOriginal = Src.LngOriginal,
                Memo = Src.Memo,
                Catch = null,
                HistoryList = null,
                PhotoIdList = JsonConvert.DeserializeObject<List<Guid>>(Src.PhotoIdList)
            };
            // Related rows are converted inside the try. If one throws, the steps after it are
            // skipped and the partly filled model is still returned; for example, Catch may be set
            // while HistoryList is left null or incomplete.
            try {
                if (Src.TblDiaryCatch != null) {
                    res.Catch = (Model.DiaryCatchModel)Src.TblDiaryCatch;
                }
                if (Src.TblDiaryTrap != null) {
                    res.Trap = (Model.DiaryTrapModel)Src.TblDiaryTrap;
                }
                // HistoryList stays null when the history collection is null, while an empty
                // collection gives an empty list.
                if (Src.TblDiaryHistory != null) {
                    res.HistoryList = new List<Model.DiaryHistoryModel>();
                    foreach (var hist in Src.TblDiaryHistory) {
                        res.HistoryList.Add((Model.DiaryHistoryModel)hist);
                    }
                }
            } catch (Exception e) {
                var s = e.Message;
            }
            return res;
        }
    }
}
