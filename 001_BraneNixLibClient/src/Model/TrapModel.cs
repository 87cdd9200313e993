/*
 * Holds one trap record on the client as a set of properties that raise INotifyPropertyChanged
 * notifications, so a bound view can follow edits to it. Each setter writes its backing field only
 * when the new value differs, yet calls OnPropertyChanged on every assignment, including a repeat
 * of the same value. The constructors assign through these same setters, and Clone hands the whole
 * instance to TypeUtil.DeepCopy. Photo IDs and history entries are held as lists that the setters
 * replace by reference.
 */
using BraneNix.Lib.Core;
using BraneNix.Lib.Core.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// Every property below has the same shape: a private backing field, a compare-then-assign
    /// setter, and a notification whose name is a string literal that has to match the property
    /// name.
    /// </summary>
    [Serializable]
    public class TrapModel : INotifyPropertyChanged
    {
        /// <summary>
        /// このデバイスを所有しているユーザーのID
        /// </summary>
        private Guid _UserId;
        public Guid UserId
        {
            get { return _UserId; }
            set
            {
                // The inequality check only guards the write; listeners still get a UserId
                // notification when the same Guid is assigned again.
                if (_UserId != value)
                {
                    _UserId = value;
                }
                // The name is passed as a literal, so renaming the property without changing this
                // string leaves listeners watching the old name.
                OnPropertyChanged("UserId");
            }
        }
        /// <summary>
        /// デバイスのID
        /// </summary>
        private Guid _TrapId;
        public Guid TrapId
        {
            get { return _TrapId; }
            set
            {
                if (_TrapId != value)
                {
                    _TrapId = value;
                }
                OnPropertyChanged("TrapId");
            }
        }
        /// <summary>
        /// わな名
        /// </summary>
        private string _TrapName;
        public string TrapName
        {
            get { return _TrapName; }
            set
            {
                if (_TrapName != value)
                {
                    _TrapName = value;
                }
                OnPropertyChanged("TrapName");
            }
        }
        /// <summary>
        /// わなの画像一覧
        /// </summary>
        private List<Guid> _PhotoIdList;
        public List<Guid> PhotoIdList
        {
            get { return _PhotoIdList; }
            set
            {
                // For a List<Guid> the != compares references, so a different list holding the
                // same IDs still replaces the field, while adding or removing items inside the
                // current list raises no notification at all.
                if (_PhotoIdList != value)
                {
                    _PhotoIdList = value;
                }
                OnPropertyChanged("PhotoIdList");
            }
        }
        /// <summary>
        /// わな種別
        /// </summary>
        private TrapType? _TrapEnum;
        public TrapType? TrapEnum
        {
            get { return _TrapEnum; }
            set
            {
                // Nullable comparison: null against a value counts as different, null against null
                // as equal, so clearing an already empty TrapEnum does not write but still
                // notifies.
                if (_TrapEnum != value)
                {
                    _TrapEnum = value;
                }
                OnPropertyChanged("TrapEnum");
            }
        }
        /// <summary>
        /// シリアルNo
        /// </summary>
        private string _SerialNo;
        public string SerialNo
        {
            get { return _SerialNo; }
            set
            {
                if (_SerialNo != value)
                {
                    _SerialNo = value;
                }
                OnPropertyChanged("SerialNo");
            }
        }
        /// <summary>
        /// メモ
        /// </summary>
        private string _Memo;
        public string Memo
        {
            get { return _Memo; }
            set
            {
                if (_Memo != value)
                {
                    _Memo = value;
                }
                OnPropertyChanged("Memo");
            }
        }
        /// <summary>
        /// 表示・非表示フラグ
        /// </summary>
        private bool _IsVisibled;
        public bool IsVisibled
        {
            get { return _IsVisibled; }
            set
            {
                if (_IsVisibled != value)
                {
                    _IsVisibled = value;
                }
                OnPropertyChanged("IsVisibled");
            }
        }
        /// <summary>
        /// レコードの作成日時
        /// </summary>
        private DateTime _CreatedTime;
        public DateTime CreatedTime
        {
            get { return _CreatedTime; }
            set
            {
                if (_CreatedTime != value)
                {
                    _CreatedTime = value;
                }
                OnPropertyChanged("CreatedTime");
            }
        }
        /// <summary>
        /// レコードの最終更新日時(保存時発行)
        /// </summary>
        private DateTime _LastUpdatedTime;
        public DateTime LastUpdatedTime
        {
            get { return _LastUpdatedTime; }
            set
            {
                if (_LastUpdatedTime != value)
                {
                    _LastUpdatedTime = value;
                }
                OnPropertyChanged("LastUpdatedTime");
            }
        }
        /// <summary>
        /// 削除日
        /// </summary>
        private DateTime? _DeletedTime;
        public DateTime? DeletedTime
        {
            get { return _DeletedTime; }
            set
            {
                if (_DeletedTime != value)
                {
                    _DeletedTime = value;
                }
                OnPropertyChanged("DeletedTime");
            }
        }
        /// <summary>
        /// レコードのタイムスタンプ(保存時発行)
        /// </summary>
        private DateTime _DataTimestamp;
        public DateTime DataTimestamp
        {
            get { return _DataTimestamp; }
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
        /// センサーID
        /// </summary>
        private string _SenserId;
        public string SenserId
        {
            get { return _SenserId; }
            set
            {
                // SenserId is set to an empty string only by the four-argument constructor; the
                // other constructors leave it null, so readers see both null and empty.
                if (_SenserId != value)
                {
                    _SenserId = value;
                }
                OnPropertyChanged("SenserId");
            }
        }
        /// <summary>
        /// わなの履歴一覧
        /// </summary>
        private List<TrapHistoryModel> _HistoryList;
        public List<TrapHistoryModel> HistoryList
        {
            get { return _HistoryList; }
            set
            {
                // Like PhotoIdList, this is a reference comparison, and edits made to the history
                // list in place are not reported through PropertyChanged.
                if (_HistoryList != value)
                {
                    _HistoryList = value;
                }
                OnPropertyChanged("HistoryList");
            }
        }
        /// <summary>
        /// Leaves every reference null, both Guids at Guid.Empty, the DateTime fields at
        /// DateTime.MinValue and IsVisibled false.
        /// </summary>
        public TrapModel()
        {
        }
        public TrapModel(Guid UserId, Guid TrapId)
        {
            // Setters run here, but no handler can be attached while the constructor is still
            // running, so OnPropertyChanged finds PropertyChanged null and raises nothing.
            this.UserId = UserId;
            this.TrapId = TrapId;
        }
        public TrapModel(string TrapName, TrapType? TrapEnum, string SerialNo, string Memo)
        {
            this.TrapName = TrapName;
            this.TrapEnum = TrapEnum;
            this.SerialNo = SerialNo;
            this.Memo = Memo;
            // This is the only constructor that gives SenserId a value; UserId and TrapId stay
            // Guid.Empty until they are assigned later.
            this.SenserId = string.Empty;
        }
        public TrapModel(Guid UserId, Guid TrapId, string TrapName)
        {
            // PhotoIdList and HistoryList stay null after this constructor, so callers have to
            // check them before enumerating.
            this.UserId = UserId;
            this.TrapId = TrapId;
            this.TrapName = TrapName;
        }
        public TrapModel Clone()
        {
            return TypeUtil.DeepCopy(this);
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null check skips raising when no handler is attached, which is the case for
            // every setter call made from a constructor.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
