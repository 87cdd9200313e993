/*
 * Holds the editable fields of one catch record and reports each assignment through
 * INotifyPropertyChanged so bound views can refresh. Every property setter writes its field only
 * when the new value differs from the current one. It still raises PropertyChanged on every call,
 * even when the value is unchanged. There are two ways to get a prepared instance. The
 * two-argument constructor ties the record to a user and diary and fills default values. The
 * static Create factory fills a slightly different set of defaults plus UTC timestamps, but leaves
 * both ids empty. Clone hands the whole object to TypeUtil.DeepCopy.
 */
#region

using System;
using System.ComponentModel;
using BraneNix.Lib.Core;
using BraneNix.Lib.Core.Util;

#endregion

namespace BraneNix.Lib.Client.Model
{
    /// <summary>
    /// Plain mutable model with no rules across properties, so any mix of values can be set,
    /// including nulls in the string and nullable fields.
    /// </summary>
    public class DiaryCatchModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Leaves every field at its default: ids are Guid.Empty, timestamps DateTime.MinValue,
        /// strings and nullable fields null, and enums their zero value. Create uses this
        /// constructor and then fills the properties.
        /// </summary>
        public DiaryCatchModel()
        {
        }

        /// <summary>
        /// Ties the record to its user and diary and fills defaults through the property setters.
        /// No handler can be attached yet, so these assignments raise no notifications.
        /// CatchIntent, Serial and all timestamps keep their type defaults on this path.
        /// </summary>
        public DiaryCatchModel(Guid UserId, Guid DiaryId)
        {
            this.UserId = UserId;
            this.DiaryId = DiaryId;
            AnimalType = AnimalType.Unknown;
            AnimalTypeDescription = string.Empty;
            ToolType = ToolType.Unknown;
            // The disposal code starts at 2000 and IsChild at 2 here, whereas Create sets IsChild
            // to null, so the starting IsChild value depends on which path built the instance.
            CatchDisposalEnum = 2000;
            Gender = BraneNix.Lib.Core.Gender.Unknown;
            IsChild = 2;
            // HasBaby, Height and Weight start null, and the nullable setters treat null and 0 as
            // different values.
            HasBaby = null;
            Height = null;
            Weight = null;
            QRCode = "";
            IndividualNumber = "";
        }

        /// <summary>
        /// Backing fields, written only through their properties so that a change notification
        /// follows each assignment.
        /// </summary>
        private Guid _UserId;
        private Guid _DiaryId;
        private CatchIntent _CatchIntent;
        private ToolType _ToolType;
        private Guid? _TrapId;
        private DateTime? _TrapTimestamp;
        private AnimalType _AnimalType;
        private string _AnimalTypeDescription;
        private int? _IsChild;
        private Gender? _Gender;
        private int? _HasBaby;
        private double? _Height;
        private double? _Weight;
        private DateTime _CreatedTime;
        private DateTime _LastUpdatedTime;
        private DateTime? _DeletedTime;
        private DateTime _DataTimestamp;
        private string _QRCode;
        private int? _CatchDisposalEnum;
        private string _IndividualNumber;
        private string _Serial;

        public Guid UserId
        {
            get => _UserId;
            // Pattern shared by every setter below: the field is written only when the new value
            // differs, but OnPropertyChanged runs unconditionally. Assigning the current value
            // therefore still notifies listeners.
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
        public CatchIntent CatchIntent
        {
            get => _CatchIntent;
            set
            {
                if (_CatchIntent != value)
                {
                    _CatchIntent = value;
                }

                OnPropertyChanged(nameof(CatchIntent));
            }
        }
        public ToolType ToolType
        {
            get => _ToolType;
            set
            {
                if (_ToolType != value)
                {
                    _ToolType = value;
                }

                OnPropertyChanged(nameof(ToolType));
            }
        }
        public Guid? TrapId
        {
            get => _TrapId;
            set
            {
                if (_TrapId != value)
                {
                    _TrapId = value;
                }

                OnPropertyChanged(nameof(TrapId));
            }
        }
        public DateTime? TrapTimestamp
        {
            get => _TrapTimestamp;
            set
            {
                if (_TrapTimestamp != value)
                {
                    _TrapTimestamp = value;
                }

                OnPropertyChanged(nameof(TrapTimestamp));
            }
        }
        public AnimalType AnimalType
        {
            get => _AnimalType;
            set
            {
                if (_AnimalType != value)
                {
                    _AnimalType = value;
                }

                OnPropertyChanged(nameof(AnimalType));
            }
        }
        public string AnimalTypeDescription
        {
            get => _AnimalTypeDescription;
            set
            {
                // String != compares contents, so assigning an equal but separate string instance
                // leaves the field untouched; the notification is still raised.
                if (_AnimalTypeDescription != value)
                {
                    _AnimalTypeDescription = value;
                }

                OnPropertyChanged(nameof(AnimalTypeDescription));
            }
        }
        public int? IsChild
        {
            get => _IsChild;
            set
            {
                // Lifted nullable comparison: null == null is true, null == 2 is false and 2 == 2
                // is true. Moving between null and a number therefore counts as a change and
                // writes the field.
                if (!((_IsChild == value)))
                {
                    _IsChild = value;
                }

                OnPropertyChanged(nameof(IsChild));
            }
        }
        public Gender? Gender
        {
            get => _Gender;
            set
            {
                if (!((_Gender == value)))
                {
                    _Gender = value;
                }

                OnPropertyChanged(nameof(Gender));
            }
        }
        public int? HasBaby
        {
            get => _HasBaby;
            set
            {
                if (!((_HasBaby == value)))
                {
                    _HasBaby = value;
                }

                OnPropertyChanged(nameof(HasBaby));
            }
        }
        public double? Height
        {
            get => _Height;
            set
            {
                // For double?, NaN never equals itself, so setting NaN over NaN still writes the
                // field; the notification fires either way.
                if (!((_Height == value)))
                {
                    _Height = value;
                }

                OnPropertyChanged(nameof(Height));
            }
        }
        public double? Weight
        {
            get => _Weight;
            set
            {
                if (!((_Weight == value)))
                {
                    _Weight = value;
                }

                OnPropertyChanged(nameof(Weight));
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
        public string QRCode
        {
            get => _QRCode;
            set
            {
                if (_QRCode != value)
                {
                    _QRCode = value;
                }

                OnPropertyChanged(nameof(QRCode));
            }
        }
        public int? CatchDisposalEnum
        {
            get => _CatchDisposalEnum;
            set
            {
                if (!((_CatchDisposalEnum == value)))
                {
                    _CatchDisposalEnum = value;
                }

                OnPropertyChanged(nameof(CatchDisposalEnum));
            }
        }
        public string IndividualNumber
        {
            get => _IndividualNumber;
            set
            {
                if (_IndividualNumber != value)
                {
                    _IndividualNumber = value;
                }

                OnPropertyChanged(nameof(IndividualNumber));
            }
        }
        public string Serial
        {
            get => _Serial;
            set
            {
                if (_Serial != value)
                {
                    _Serial = value;
                }

                OnPropertyChanged(nameof(Serial));
            }
        }


        /// <summary>
        /// Factory for a fresh catch with UTC timestamps. Unlike the two-argument constructor, it
        /// leaves UserId and DiaryId as Guid.Empty, sets IsChild to null, Serial to an empty string
        /// and CatchIntent to Hunt. The three UTC timestamps come from separate DateTime.UtcNow
        /// calls, so they can differ by a few ticks.
        /// </summary>
        public static DiaryCatchModel Create()
        {
            return new DiaryCatchModel()
            {
                AnimalType = AnimalType.Unknown,
                AnimalTypeDescription = string.Empty,
                ToolType = ToolType.Unknown,
                CatchDisposalEnum = 2000,
                IsChild = null,
                HasBaby = null,
                Height = null,
                Weight = null,
                QRCode = "",
                Serial = "",
                IndividualNumber = "",
                CatchIntent = CatchIntent.Hunt,
                CreatedTime = DateTime.UtcNow,
                DataTimestamp = DateTime.UtcNow,
                DeletedTime = null,
                LastUpdatedTime = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Delegates the copy to TypeUtil.DeepCopy, passing this instance; no fields are copied in
        /// this class itself.
        /// </summary>
        public DiaryCatchModel Clone()
        {
            return TypeUtil.DeepCopy(this);
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Handlers receive this model as sender and the property name produced by nameof, so
        /// renaming a property changes the name that bound views receive.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers PropertyChanged is null and the call does nothing. Derived classes
        /// can override this method to intercept every property notification.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
