/*
 * Holds the catch details attached to one diary entry and converts them into a
 * Model.DiaryCatchModel. The stored ints for animal type, catch intent, tool type and gender
 * become core enums, and the other fields pass through.
 */
using System;

namespace BraneNix.Lib.Client.Data.Entity
{
    public class TblDiaryCatch
    {
        public System.Guid UserId { get; set; }
        public System.Guid DiaryId { get; set; }
        public int CatchIntentEnum { get; set; }
        public int ToolTypeEnum { get; set; }
        public Nullable<System.Guid> TrapId { get; set; }
        public Nullable<System.DateTime> TrapTimestamp { get; set; }
        public int AnimalTypeEnum { get; set; }
        public string AnimalTypeDescription { get; set; }
        public Nullable<int> IsChild { get; set; }
        public Nullable<int> Gender { get; set; }
        public Nullable<int> HasBaby { get; set; }
        public Nullable<double> Height { get; set; }
        public Nullable<double> Weight { get; set; }
        public System.DateTime CreatedTime { get; set; }
        public System.DateTime LastUpdatedTime { get; set; }
        public Nullable<System.DateTime> DeletedTime { get; set; }
        public System.DateTime DataTimestamp { get; set; }
        public string QRCode { get; set; }
        public Nullable<int> CatchDisposalEnum { get; set; }
        public string IndividualNumber { get; set; }
        public string Serial { get; set; }
        /// <summary>
        /// Back reference to the owning diary; the conversion does not read it.
        /// </summary>
        public virtual TblDiary TblDiary { get; set; }
        public static implicit operator Model.DiaryCatchModel(TblDiaryCatch Src) {
            // Required ints go straight through Enum.ToObject, which accepts numbers outside the
            // defined members, so a stored 0 or an unknown value still converts. Gender is
            // converted only when present and otherwise stays null. IsChild, HasBaby and
            // CatchDisposalEnum are copied as nullable ints without enum conversion. A null QRCode
            // becomes an empty string, while IndividualNumber and Serial keep null.
            var diaryCatch = new Model.DiaryCatchModel() {
                UserId = Src.UserId,
                DiaryId = Src.DiaryId,
                AnimalType = (Core.AnimalType)Enum.ToObject(typeof(Core.AnimalType), Src.AnimalTypeEnum),
                AnimalTypeDescription = Src.AnimalTypeDescription,
                CatchIntent = (Core.CatchIntent)Enum.ToObject(typeof(Core.CatchIntent), Src.CatchIntentEnum),
                CreatedTime = Src.CreatedTime,
                DataTimestamp = Src.DataTimestamp,
                DeletedTime = Src.DeletedTime,
                Gender = Src.Gender.HasValue ? (Core.Gender?)Enum.ToObject(typeof(Core.Gender), Src.Gender.Value) : null,
                HasBaby = Src.HasBaby,
                Height = Src.Height,
                IsChild = Src.IsChild,
                LastUpdatedTime = Src.LastUpdatedTime,
                ToolType = (Core.ToolType)Enum.ToObject(typeof(Core.ToolType), Src.ToolTypeEnum),
                TrapTimestamp = Src.TrapTimestamp,
                TrapId = Src.TrapId,
                Weight = Src.Weight,
                QRCode = Src.QRCode??"",
                CatchDisposalEnum=Src.CatchDisposalEnum,
                IndividualNumber=Src.IndividualNumber,
                Serial=Src.Serial
            };
            return diaryCatch;
        }
    }
}
