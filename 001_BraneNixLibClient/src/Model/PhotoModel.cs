/*
 * Describes one stored photo: its owner, id, capture timestamp, coordinates, assignment flag and
 * record timestamps. Setters write only on change but raise PropertyChanged on every assignment.
 * FileName is computed from PhotoId on every read and gives the names of four size variants.
 * Create generates a new PhotoId, while the two-argument constructor takes one from the caller,
 * and Clone hands copying to TypeUtil.DeepCopy.
 */
using BraneNix.Lib.Core;
using BraneNix.Lib.Core.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BraneNix.Lib.Client.Model
{

    [Serializable]
    public class PhotoModel : INotifyPropertyChanged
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

        private Guid _PhotoId;
        public Guid PhotoId
        {
            get
            {
                return _PhotoId;
            }
            set
            {
                if (_PhotoId != value)
                {
                    _PhotoId = value;
                }
                OnPropertyChanged("PhotoId");
            }
        }

        /// <summary>
        /// Timestamp is separate from CreatedTime and DataTimestamp, although Create fills all
        /// three from separate DateTime.UtcNow calls.
        /// </summary>
        private DateTime _Timestamp;
        public DateTime Timestamp
        {
            get
            {
                return _Timestamp;
            }
            set
            {
                if (_Timestamp != value)
                {
                    _Timestamp = value;
                }
                OnPropertyChanged("Timestamp");
            }
        }

        /// <summary>
        /// Lat and Lng are non-nullable, so a photo without a position cannot be told apart from
        /// one at 0,0. Create sets both to 0.
        /// </summary>
        private Double _Lat;
        public Double Lat
        {
            get
            {
                return _Lat;
            }
            set
            {
                if (_Lat != value)
                {
                    _Lat = value;
                }
                OnPropertyChanged("Lat");
            }
        }

        private Double _Lng;
        public Double Lng
        {
            get
            {
                return _Lng;
            }
            set
            {
                if (_Lng != value)
                {
                    _Lng = value;
                }
                OnPropertyChanged("Lng");
            }
        }

        /// <summary>
        /// This property has no backing field. Each read builds a new four-entry list, so edits to
        /// the returned list are lost, and a PhotoId change shows up on the next read without a
        /// FileName notification. Example: PhotoId ABCDEF01-2345-6789-ABCD-EF0123456789 gives
        /// "abcdef01-2345-6789-abcd-ef0123456789.jpg" for Raw and the same stem followed by
        /// ".m.jpg" for M.
        /// </summary>
        public List<PhotoFileName> FileName
        {
            get
            {
                return new List<PhotoFileName>
                {
                    new PhotoFileName
                    {
                        // Raw gets no size infix, while L, M and S insert ".l", ".m" and ".s"
                        // before ".jpg". The stem is the lowercased Guid in its default hyphenated
                        // form.
                        PhotoSize = PhotoSize.Raw,
                        FileName = PhotoId.ToString().ToLower() + ".jpg"
                    },
                    new PhotoFileName
                    {
                        PhotoSize = PhotoSize.L,
                        FileName = PhotoId.ToString().ToLower() + ".l.jpg"
                    },
                    new PhotoFileName
                    {
                        PhotoSize = PhotoSize.M,
                        FileName = PhotoId.ToString().ToLower() + ".m.jpg"
                    },
                    new PhotoFileName
                    {
                        PhotoSize = PhotoSize.S,
                        FileName = PhotoId.ToString().ToLower() + ".s.jpg"
                    },
                };
            }
        }

        /// <summary>
        /// The notification string uses the same spelling as the property, so bindings must match
        /// it exactly. Create starts the flag at false.
        /// </summary>
        private bool _IsAssinged;
        public bool IsAssinged
        {
            get
            {
                return _IsAssinged;
            }
            set
            {
                if (_IsAssinged != value)
                {
                    _IsAssinged = value;
                }
                OnPropertyChanged("IsAssinged");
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

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sends the property name to each subscriber, and does nothing when none is attached. It
        /// is virtual, so a subclass can intercept every notification.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public PhotoModel()
        {
        }

        /// <summary>
        /// Takes PhotoId from the caller, whereas Create always generates one. All other properties
        /// keep their type defaults, such as DateTime.MinValue for the dates.
        /// </summary>
        public PhotoModel(Guid UserId, Guid PhotoId)
        {
            this.UserId = UserId;
            this.PhotoId = PhotoId;
        }

        /// <summary>
        /// Each call gets a new PhotoId from Guid.NewGuid, so repeated calls with the same
        /// arguments produce distinct photos. Timestamp and the three record stamps come from
        /// separate UtcNow reads.
        /// </summary>
        public static PhotoModel Create(Guid UserId, Guid DiaryId)
        {
            return new PhotoModel
            {
                UserId = UserId,
                PhotoId = System.Guid.NewGuid(),
                CreatedTime = DateTime.UtcNow,
                LastUpdatedTime = DateTime.UtcNow,
                DeletedTime = null,
                DataTimestamp = DateTime.UtcNow,
                IsAssinged = false,
                Lat = 0d,
                Lng = 0d,
                Timestamp = DateTime.UtcNow,
            };
        }

        /// <summary>
        /// What the copy shares with this instance, including any event subscribers, is decided
        /// entirely by TypeUtil.DeepCopy.
        /// </summary>
        public PhotoModel Clone()
        {
            return TypeUtil.DeepCopy(this);
        }

    }
}
