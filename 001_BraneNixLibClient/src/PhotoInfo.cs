using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using System;
using System.Collections.Generic;

namespace BraneNix.Lib.Client
{
    /// <summary>
    /// A photo's id with the file names of each of its sizes, and the time and place it was taken.
    /// </summary>
    public class PhotoInfo
    {
        public Guid PhotoId { get; set; }
        public IEnumerable<PhotoFileName> Files { get; set; }
        public Position Position { get; set; }
        public DateTime Timestamp { get; set; }

        public PhotoInfo(Guid PhotoId)
        {
            this.PhotoId = PhotoId;
            Files = PhotoFileName.Create(PhotoId);
        }
    }
}
