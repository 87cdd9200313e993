/*
 * Holds one history record of a trap as a bindable model: each property setter stores its value in
 * a backing field and then raises PropertyChanged through OnPropertyChanged, so a bound listener
 * hears of each assignment. Records can be built empty, from a user, trap and timestamp, or by
 * implicit conversion from a TrapModel. The conversion marks the result as the latest, not-removed
 * entry with no coordinates. Clone hands the whole object to TypeUtil.DeepCopy.
 */
using BraneNix.Lib.Core;
using BraneNix.Lib.Core.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BraneNix.Lib.Client.Model
{
    [Serializable]
    public class TrapHistoryModel : INotifyPropertyChanged
    {
        private Guid _UserId;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the new value equals
        /// the current one; only the field write is skipped. Every property below follows this same
        /// pattern.
        /// </summary>
        public Guid UserId
        {
            get => _UserId; set
            {
                if (_UserId != value)
                {
                    _UserId = value;
                }
                OnPropertyChanged(nameof(UserId));
            }
        }

        private Guid _TrapId;

        public Guid TrapId
        {
            get => _TrapId; set
            {
                if (_TrapId != value)
                {
                    _TrapId = value;
                }
                OnPropertyChanged(nameof(TrapId));
            }
        }

        private DateTime _Timestamp;

        public DateTime Timestamp
        {
            get => _Timestamp; set
            {
                if (_Timestamp != value)
                {
                    _Timestamp = value;
                }
                OnPropertyChanged(nameof(Timestamp));
            }
        }

        private List<Guid> _PhotoIdList;

        /// <summary>
        /// The setter compares list references, not contents, so a different list holding the same
        /// Guids still replaces the field. Adding to or removing from the held list raises no event
        /// from this class.
        /// </summary>
        public List<Guid> PhotoIdList
        {
            get => _PhotoIdList; set
            {
                if (_PhotoIdList != value)
                {
                    _PhotoIdList = value;
                }
                OnPropertyChanged(nameof(PhotoIdList));
            }
        }

        private double? _Lat;

        /// <summary>
        /// Nullable; the TrapModel conversion always leaves it null, as it does Lng.
        /// </summary>
        public double? Lat
        {
            get => _Lat; set
            {
                if (_Lat != value)
                {
                    _Lat = value;
                }
                OnPropertyChanged(nameof(Lat));
            }
        }

        private double? _Lng;

        public double? Lng
        {
            get => _Lng; set
            {
                if (_Lng != value)
                {
                    _Lng = value;
                }
                OnPropertyChanged(nameof(Lng));
            }
        }

        private bool _IsRemoved;

        public bool IsRemoved
        {
            get => _IsRemoved; set
            {
                if (_IsRemoved != value)
                {
                    _IsRemoved = value;
                }
                OnPropertyChanged(nameof(IsRemoved));
            }
        }

        private bool _IsLatest;

        public bool IsLatest
        {
            get => _IsLatest; set
            {
                if (_IsLatest != value)
                {
                    _IsLatest = value;
                }
                OnPropertyChanged(nameof(IsLatest));
            }
        }

        private DateTime _CreatedTime;

        public DateTime CreatedTime
        {
            get => _CreatedTime; set
            {
                if (_CreatedTime != value)
                {
                    _CreatedTime = value;
                }
                OnPropertyChanged(nameof(CreatedTime));
            }
        }
        private DateTime _LastUpdatedTime;

        public DateTime LastUpdatedTime
        {
            get => _LastUpdatedTime; set
            {
                if (_LastUpdatedTime != value)
                {
                    _LastUpdatedTime = value;
                }
                OnPropertyChanged(nameof(LastUpdatedTime));
            }
        }

        private DateTime? _DeletedTime;

        public DateTime? DeletedTime
        {
            get => _DeletedTime; set
            {
                if (_DeletedTime != value)
                {
                    _DeletedTime = value;
                }
                OnPropertyChanged(nameof(DeletedTime));
            }
        }

        private DateTime _DataTimestamp;

        public DateTime DataTimestamp
        {
            get => _DataTimestamp; set
            {
                if (_DataTimestamp != value)
                {
                    _DataTimestamp = value;
                }
                OnPropertyChanged(nameof(DataTimestamp));
            }
        }

        private string _TrapName;
        public string TrapName
        {
            get => _TrapName; set
            {
                // String != compares by value, so setting the same text again leaves the field as
                // it is but still raises the event.
                if (_TrapName != value)
                {
                    _TrapName = value;
                }
                OnPropertyChanged(nameof(TrapName));
            }
        }

        private TrapType? _TrapEnum;
        public TrapType? TrapEnum
        {
            get => _TrapEnum; set
            {
                // For a nullable enum, != is false when both sides are null and true when only one
                // is.
                if (_TrapEnum != value)
                {
                    _TrapEnum = value;
                }
                OnPropertyChanged(nameof(TrapEnum));
            }
        }

        private string _SerialNo;
        public string SerialNo
        {
            get => _SerialNo; set
            {
                if (_SerialNo != value)
                {
                    _SerialNo = value;
                }
                OnPropertyChanged(nameof(SerialNo));
            }
        }

        private string _Memo;
        public string Memo
        {
            get => _Memo; set
            {
                if (_Memo != value)
                {
                    _Memo = value;
                }
                OnPropertyChanged(nameof(Memo));
            }
        }

        private bool _IsVisibled;
        public bool IsVisibled
        {
            get => _IsVisibled; set
            {
                if (_IsVisibled != value)
                {
                    _IsVisibled = value;
                }
                OnPropertyChanged(nameof(IsVisibled));
            }
        }

        private string _SenserId;
        /// <summary>
        /// The TrapModel conversion turns a null source value into an empty string, so a converted
        /// record never holds null here; a value set directly still can.
        /// </summary>
        public string SenserId
        {
            get => _SenserId; set
            {
                if (_SenserId != value)
                {
                    _SenserId = value;
                }
                OnPropertyChanged(nameof(SenserId));
            }
        }

        /// <summary>
        /// Every field keeps its default: Guid.Empty ids, DateTime.MinValue times, null strings,
        /// list and nullable values, and false flags.
        /// </summary>
        public TrapHistoryModel()
        {

        }

        /// <summary>
        /// Values go through the property setters, which call OnPropertyChanged. No handler can be
        /// attached yet, so those calls do nothing.
        /// </summary>
        public TrapHistoryModel(Guid UserId, Guid TrapId, DateTime Timestamp)
        {
            this.UserId = UserId;
            this.TrapId = TrapId;
            this.Timestamp = Timestamp;
        }

        /// <summary>
        /// Maps a TrapModel field by field. Timestamp is taken from Src.DataTimestamp, so Timestamp
        /// and DataTimestamp end up equal. IsLatest is always true and IsRemoved always false,
        /// whatever the source holds. PhotoIdList receives whatever list Src.PhotoIdList returns,
        /// with no copy made here. A null Src throws NullReferenceException on the first member
        /// read.
        /// </summary>
        public static implicit operator TrapHistoryModel(TrapModel Src)
        {
            return new TrapHistoryModel
            {
                UserId = Src.UserId,
                TrapId = Src.TrapId,
                Timestamp = Src.DataTimestamp,
                TrapName = Src.TrapName,
                TrapEnum = Src.TrapEnum,
                SerialNo = Src.SerialNo,
                SenserId = Src.SenserId ?? "",
                Memo = Src.Memo,
                PhotoIdList = Src.PhotoIdList,
                Lat = null,
                Lng = null,
                IsLatest = true,
                IsRemoved = false,
                IsVisibled = Src.IsVisibled,
                CreatedTime = Src.CreatedTime,
                DataTimestamp = Src.DataTimestamp,
                LastUpdatedTime = Src.LastUpdatedTime,
                DeletedTime = Src.DeletedTime
            };
        }

        public TrapHistoryModel Clone()
        {
            // How the copy is made, and how deep it goes, is decided entirely inside
            // TypeUtil.DeepCopy.
            return TypeUtil.DeepCopy<TrapHistoryModel>(this);
        }

        // INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for this instance with the given name; when no handler is
        /// attached, nothing happens. It is virtual, so a subclass can change or extend the
        /// notification.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
