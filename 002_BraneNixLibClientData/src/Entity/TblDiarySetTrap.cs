/*
 * Holds a diary record with trap, removal, location, sensor and photo fields plus free-form Json
 * text, and converts it into a Model.DiarySetTrapModel. Nullable stored ints get fixed defaults
 * before enum conversion, so each of those model enum fields gets a value, while the sensor status
 * stays nullable. No navigation properties link this row to other entities.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneNix.Lib.Client.Data.Entity
{

    public class TblDiarySetTrap
    {
        public TblDiarySetTrap()
        {
        }
        public System.Guid UserId { get; set; }
        public System.Guid DiaryId { get; set; }
        public bool IsRemoved { get; set; }
        public Nullable<bool> IsLink { get; set; }
        public System.DateTime EntryDate { get; set; }
        public Nullable<System.DateTime> ReMoveDate { get; set; }
        public string PhotoIdList { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public Nullable<double> LatOriginal { get; set; }
        public Nullable<double> LngOriginal { get; set; }
        public string SetupLocationName { get; set; }
        public string OwnerName { get; set; }
        public Nullable<int> TrapType { get; set; }
        public Nullable<System.DateTime> SenserTime { get; set; }
        public string SenserId { get; set; }
        public Nullable<int> SenserStatus { get; set; }
        public Nullable<System.Guid> TrapId { get; set; }
        public Nullable<int> AnimalType { get; set; }
        public string AnimalTypeDescription { get; set; }
        public Nullable<int> WeatherType { get; set; }
        public string Memo { get; set; }
        /// <summary>
        /// Json is passed to the model as raw text; the conversion does not parse it.
        /// </summary>
        public string Json { get; set; }
        public System.DateTime CreatedTime { get; set; }
        public System.DateTime LastUpdatedTime { get; set; }
        public Nullable<System.DateTime> DeletedTime { get; set; }
        public System.DateTime DataTimestamp { get; set; }


        public static implicit operator Model.DiarySetTrapModel(TblDiarySetTrap Src) {
            // Missing values default differently: weather to 0, trap type and animal type to 2000.
            // A null TrapType therefore becomes (TrapType)2000, and Enum.ToObject keeps that
            // number whether or not a member defines it.
            var weatherType = Src.WeatherType.GetValueOrDefault();
            var trapType = Src.TrapType.GetValueOrDefault(2000);
            var animalType = Src.AnimalType.GetValueOrDefault(2000);
            // Unlike the other enums, SenserStatus maps a missing value to null rather than to a
            // default.
            Core.SenserStatusType? senserStatus = null;
            if (Src.SenserStatus.HasValue) {
                senserStatus = (Core.SenserStatusType)Enum.ToObject(typeof(Core.SenserStatusType), Src.SenserStatus);
            }

            // IsLink turns null into false. PhotoIdList must hold a JSON GUID array, and parse
            // errors reach the caller because nothing in this conversion catches them. A null
            // AnimalTypeDescription becomes an empty string, while Memo, Json and the name fields
            // keep null.
            var mst = new Model.DiarySetTrapModel() {
                UserId = Src.UserId,
                DiaryId = Src.DiaryId,
                IsRemoved = Src.IsRemoved,
                IsLink = Src.IsLink.GetValueOrDefault(),
                EntryDate = Src.EntryDate,
                ReMoveDate = Src.ReMoveDate,
                PhotoIdList = JsonConvert.DeserializeObject<List<Guid>>(Src.PhotoIdList),
                Lat = Src.Lat,
                Lng = Src.Lng,
                LatOriginal = Src.LatOriginal,
                LngOriginal = Src.LngOriginal,
                SetupLocationName = Src.SetupLocationName,
                OwnerName = Src.OwnerName,
                TrapType = (Core.TrapType)Enum.ToObject(typeof(Core.TrapType), trapType),
                TrapId = Src.TrapId,
                SenserTime = Src.SenserTime,
                SenserId = Src.SenserId,
                SenserStatus = senserStatus,
                WeatherType = (Core.WeatherType)Enum.ToObject(typeof(Core.WeatherType), weatherType),
                AnimalType = (Core.AnimalType)Enum.ToObject(typeof(Core.AnimalType), animalType),
                AnimalTypeDescription = Src.AnimalTypeDescription ?? string.Empty,
                Memo = Src.Memo,
                Json = Src.Json,
                CreatedTime = Src.CreatedTime,
                LastUpdatedTime = Src.LastUpdatedTime,
                DeletedTime = Src.DeletedTime,
                DataTimestamp = Src.DataTimestamp
            };
            return mst;
        }
    }
}
