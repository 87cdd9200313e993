/*
 * Links a diary entry to a trap through a user id, a diary id and an optional trap id, along with
 * creation, update, deletion and data timestamps. Its setters write only on change but raise
 * PropertyChanged on every assignment. The class does not implement INotifyPropertyChanged, so
 * code that subscribes through that interface cannot reach this event.
 */
using BraneNix.Lib.Core.Util;
using System;
using System.ComponentModel;

namespace BraneNix.Lib.Client.Model
{
    public class DiaryTrapModel
    {
        private Guid _UserId;
        public Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                if (_UserId != value)
                {
                    _UserId = value;
                }
                OnPropertyChanged("UserId");
            }
        }

        private Guid _DiaryId;
        public Guid DiaryId
        {
            get
            {
                return _DiaryId;
            }
            set
            {
                if (_DiaryId != value)
                {
                    _DiaryId = value;
                }
                OnPropertyChanged("DiaryId");
            }
        }

        /// <summary>
        /// TrapId is nullable and Create starts it at null. The setter writes only on change but
        /// notifies either way.
        /// </summary>
        private Guid? _TrapId;
        public Guid? TrapId
        {
            get
            {
                return _TrapId;
            }
            set
            {
                if (_TrapId != value)
                {
                    _TrapId = value;
                }
                OnPropertyChanged("TrapId");
            }
        }

        private DateTime _CreatedTime;
        public DateTime CreatedTime
        {
            get
            {
                return _CreatedTime;
            }
            set
            {
                if (_CreatedTime != value)
                {
                    _CreatedTime = value;
                }
                OnPropertyChanged("CreatedTime");
            }
        }

        private DateTime _LastUpdatedTime;
        public DateTime LastUpdatedTime
        {
            get
            {
                return _LastUpdatedTime;
            }
            set
            {
                if (_LastUpdatedTime != value)
                {
                    _LastUpdatedTime = value;
                }
                OnPropertyChanged("LastUpdatedTime");
            }
        }

        private DateTime? _DeletedTime;
        public DateTime? DeletedTime
        {
            get
            {
                return _DeletedTime;
            }
            set
            {
                if (_DeletedTime != value)
                {
                    _DeletedTime = value;
                }
                OnPropertyChanged("DeletedTime");
            }
        }

        private DateTime _DataTimestamp;
        public DateTime DataTimestamp
        {
            get
            {
                return _DataTimestamp;
            }
            set
            {
                if (_DataTimestamp != value)
                {
                    _DataTimestamp = value;
                }
                OnPropertyChanged("DataTimestamp");
            }
        }

        /// <summary>
        /// Subscribers must attach directly to this class, because the event does not implement any
        /// interface.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sends the property name to each subscriber, and does nothing when none is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public DiaryTrapModel()
        {
        }

        /// <summary>
        /// Sets the two ids through their properties, which raises no event because nothing can be
        /// subscribed yet. TrapId stays null and the non-nullable dates stay DateTime.MinValue,
        /// unlike Create.
        /// </summary>
        public DiaryTrapModel(Guid UserId, Guid DiaryId)
        {
            this.UserId = UserId;
            this.DiaryId = DiaryId;
        }

        /// <summary>
        /// CreatedTime, DataTimestamp and LastUpdatedTime each come from a separate DateTime.UtcNow
        /// call, so they can differ by a few ticks. DeletedTime starts null.
        /// </summary>
        public static DiaryTrapModel Create(Guid UserId, Guid DiaryId)
        {
            return new DiaryTrapModel
            {
                UserId = UserId,
                DiaryId = DiaryId,
                TrapId = null,
                CreatedTime = DateTime.UtcNow,
                DataTimestamp = DateTime.UtcNow,
                DeletedTime = null,
                LastUpdatedTime = DateTime.UtcNow,
            };
        }

        /// <summary>
        /// What the copy shares with this instance is decided entirely by TypeUtil.DeepCopy.
        /// </summary>
        public DiaryTrapModel Clone()
        {
            return TypeUtil.DeepCopy(this);
        }

    }
}
