/*
 * Describes one work-diary gallery entry: its identifiers, photo ids and file names, a location
 * with optional original coordinates, trap, animal and weather fields, memo and JSON text, and
 * creation, update, deletion and data timestamps. Nullable enum, coordinate and DeletedTime
 * properties let an entry leave those values unset.
 */
using System;
using System.Collections.Generic;
using BraneNix.Lib.Core;

namespace BraneNix.Lib.Client.Model
{
    public class TrapWorkDiaryGalleryModel
    {
        public Guid DiaryId { get; set; }
        public Guid WorkDiaryId { get; set; }
        public Guid UserId { get; set; }
        public DateTime EntryDate { get; set; }
        public IEnumerable<Guid> PhotoIdList { get; set; }
        public IEnumerable<PhotoFileName> Files { get; set; }

        public bool HasMultiPhoto { get; set; }

        public double Lat { get; set; }
        public double Lng { get; set; }
        public double? LatOriginal { get; set; }
        public double? LngOriginal { get; set; }
        public TrapStatusType? TrapStatus { get; set; }
        public AnimalType? AnimalType { get; set; }
        public string AnimalTypeDescription { get; set; }
        public string CreaterName { get; set; }
        public WeatherType? WeatherType { get; set; }
        public string Memo { get; set; }
        public string Json { get; set; }
        public string SetupLocationName { get; set; }
        public string TrapOwnerName { get; set; }
        public TrapType? TrapType { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public DateTime? DeletedTime { get; set; }
        public DateTime DataTimestamp { get; set; }

        public IEnumerable<ComplexPhotoId> _ComplexPhotoIdList;
        public IEnumerable<ComplexPhotoId> ComplexPhotoIdList
        {
            get
            {
                // Replaces a null backing field with an empty list and stores it. Reads therefore
                // never return null, and later reads return that same list. Setting the property
                // to null is undone on the next read.
                return _ComplexPhotoIdList = _ComplexPhotoIdList ?? new List<ComplexPhotoId>();
            }
            set
            {
                _ComplexPhotoIdList = value;
            }
        }
        public Guid MyUserId { get; set; }
    }
}
