/*
 * Holds one log entry of a diary's history, keyed by user and diary, with a timestamp, free text,
 * a latest-entry flag and bookkeeping times. Each setter writes its field only when the value
 * differs, yet raises PropertyChanged on every assignment. The class is marked serializable, and
 * Clone copies it through TypeUtil.DeepCopy. DiaryModel keeps a list of these entries in
 * HistoryList.
 */
#region using...

using System;
using System.ComponentModel;
using BraneNix.Lib.Core.Util;

#endregion

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// No constructor is declared, so a new instance has Guid.Empty ids, DateTime.MinValue times, a
    /// null Log and IsLatest false until they are set.
    /// </summary>
    [Serializable]
    public class DiaryHistoryModel : INotifyPropertyChanged
    {
        private Guid _UserId;
        private Guid _DiaryId;
        private DateTime _Timestamp;
        private string _Log;
        private bool _IsLatest;
        private DateTime _CreatedTime;
        private DateTime _LastUpdatedTime;
        private DateTime? _DeletedTime;
        private DateTime _DataTimestamp;

        public Guid UserId
        {
            get => _UserId;
            set
            {
                if (_UserId != value)
                {
                    _UserId = value;
                }

                OnPropertyChanged(nameof(UserId));
            }
        }
        public Guid DiaryId
        {
            get => _DiaryId;
            set
            {
                if (_DiaryId != value)
                {
                    _DiaryId = value;
                }

                OnPropertyChanged(nameof(DiaryId));
            }
        }
        public DateTime Timestamp
        {
            get => _Timestamp;
            set
            {
                if (_Timestamp != value)
                {
                    _Timestamp = value;
                }

                OnPropertyChanged(nameof(Timestamp));
            }
        }
        public string Log
        {
            get => _Log;
            set
            {
                // String != compares contents, so setting the same Log text leaves the field alone
                // but still notifies.
                if (_Log != value)
                {
                    _Log = value;
                }

                OnPropertyChanged(nameof(Log));
            }
        }
        public bool IsLatest
        {
            get => _IsLatest;
            set
            {
                // The flag lives on each entry separately, and nothing here clears it on other
                // entries of the same diary. Keeping at most one latest entry is left to the
                // caller.
                if (_IsLatest != value)
                {
                    _IsLatest = value;
                }

                OnPropertyChanged(nameof(IsLatest));
            }
        }
        public DateTime CreatedTime
        {
            get => _CreatedTime;
            set
            {
                if (_CreatedTime != value)
                {
                    _CreatedTime = value;
                }

                OnPropertyChanged(nameof(CreatedTime));
            }
        }
        public DateTime LastUpdatedTime
        {
            get => _LastUpdatedTime;
            set
            {
                if (_LastUpdatedTime != value)
                {
                    _LastUpdatedTime = value;
                }

                OnPropertyChanged(nameof(LastUpdatedTime));
            }
        }
        public DateTime? DeletedTime
        {
            get => _DeletedTime;
            set
            {
                // Lifted comparison: setting null over null is no change, while null against any
                // time counts as a change.
                if (_DeletedTime != value)
                {
                    _DeletedTime = value;
                }

                OnPropertyChanged(nameof(DeletedTime));
            }
        }
        public DateTime DataTimestamp
        {
            get => _DataTimestamp;
            set
            {
                if (_DataTimestamp != value)
                {
                    _DataTimestamp = value;
                }

                OnPropertyChanged(nameof(DataTimestamp));
            }
        }


        /// <summary>
        /// Delegates copying to TypeUtil.DeepCopy with this instance and returns its result.
        /// </summary>
        public DiaryHistoryModel Clone()
        {
            return TypeUtil.DeepCopy(this);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// While no handler is attached PropertyChanged is null and nothing is raised.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
