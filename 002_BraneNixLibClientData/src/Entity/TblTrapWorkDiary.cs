/*
 * Holds one work-diary record tied to a diary entry and converts it into a TrapWorkDiaryModel.
 * Stored nullable ints for trap status, animal, weather and trap type get fixed defaults before
 * enum conversion. The JSON photo list is parsed leniently, so a bad value does not stop the
 * conversion.
 */
using System;
using System.Collections.Generic;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Newtonsoft.Json;

namespace BraneNix.Lib.Client.Data.Entity
{
    public class TblTrapWorkDiary
    {
        public TblTrapWorkDiary()
        {
        }
        public System.Guid DiaryId { get; set; }
        public System.Guid WorkDiaryId { get; set; }
        public System.Guid UserId { get; set; }
        public System.DateTime EntryDate { get; set; }
        public string PhotoIdList { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public Nullable<double> LatOriginal { get; set; }
        public Nullable<double> LngOriginal { get; set; }
        public Nullable<int> TrapStatus { get; set; }
        public Nullable<int> AnimalType { get; set; }
        public string AnimalTypeDescription { get; set; }
        public Nullable<int> WeatherType { get; set; }
        public string CreaterName { get; set; }
        public string Memo { get; set; }
        public string Json { get; set; }
        public string SetupLocationName { get; set; }
        public string TrapOwnerName { get; set; }
        public Nullable<int> TrapType { get; set; }
        public System.DateTime CreatedTime { get; set; }
        public System.DateTime LastUpdatedTime { get; set; }
        public Nullable<System.DateTime> DeletedTime { get; set; }
        public System.DateTime DataTimestamp { get; set; }
        public static implicit operator TrapWorkDiaryModel(TblTrapWorkDiary Src) {
            // Weather defaults to 0, while animal type, trap status and trap type default to 2000.
            // For example, a row with every one of these ints null converts to WeatherType 0 and
            // to the value 2000 in the other three enums, since Enum.ToObject does not require a
            // defined member.
            var weatherType = Src.WeatherType.GetValueOrDefault();
            var animalType = Src.AnimalType.GetValueOrDefault(2000);
            var trapStatus = Src.TrapStatus.GetValueOrDefault(2000);
            var trapType = Src.TrapType.GetValueOrDefault(2000);

            // Starts as an empty list, which remains when PhotoIdList is null or empty or fails to
            // parse.
            var photoList = new List<Guid>();

            if (!string.IsNullOrEmpty(Src.PhotoIdList)) {
                try {
                    // Any exception from the parse is swallowed by the empty catch, leaving
                    // photoList as the empty list.
                    photoList = JsonConvert.DeserializeObject<List<Guid>>(Src.PhotoIdList);
                } catch{ }
            }

            // Unlike the enum fields, the string fields such as AnimalTypeDescription, CreaterName
            // and Json are copied with nulls kept.
            var hunt = new TrapWorkDiaryModel() {
                UserId = Src.UserId,
                DiaryId = Src.DiaryId,
                WorkDiaryId = Src.WorkDiaryId,
                EntryDate = Src.EntryDate,
                PhotoIdList = photoList,
                Lat = Src.Lat,
                Lng = Src.Lng,
                LatOriginal = Src.LatOriginal,
                LngOriginal = Src.LngOriginal,
                TrapStatus = (TrapStatusType)Enum.ToObject(typeof(TrapStatusType), trapStatus),
                AnimalType = (AnimalType)Enum.ToObject(typeof(AnimalType), animalType),
                AnimalTypeDescription = Src.AnimalTypeDescription,
                WeatherType = (WeatherType)Enum.ToObject(typeof(WeatherType), weatherType),
                CreaterName = Src.CreaterName,
                Memo = Src.Memo,
                Json = Src.Json,
                SetupLocationName = Src.SetupLocationName,
                TrapOwnerName = Src.TrapOwnerName,
                TrapType = (TrapType)Enum.ToObject(typeof(TrapType), trapType),
                CreatedTime = Src.CreatedTime,
                LastUpdatedTime = Src.LastUpdatedTime,
                DeletedTime = Src.DeletedTime,
                DataTimestamp = Src.DataTimestamp
            };
            return hunt;
        }
    }
}
