using System;
using System.Collections.Generic;

namespace BraneNix.Lib.Core
{
    /// <summary>
    /// The file name of one size of a photo: the lowercased id, then ".l", ".m" or ".s" before
    /// ".jpg" for the sized copies.
    /// </summary>
    public class PhotoFileName
    {
        public PhotoSize PhotoSize { get; set; }
        public string FileName { get; set; }

        public static string Suffix(PhotoSize Size)
        {
            switch (Size)
            {
                case PhotoSize.L: return ".l.jpg";
                case PhotoSize.M: return ".m.jpg";
                case PhotoSize.S: return ".s.jpg";
                default: return ".jpg";
            }
        }

        public static IEnumerable<PhotoFileName> Create(Guid PhotoId)
        {
            var list = new List<PhotoFileName>();
            foreach (var size in new[] { PhotoSize.Raw, PhotoSize.L, PhotoSize.M, PhotoSize.S })
            {
                list.Add(new PhotoFileName { PhotoSize = size, FileName = PhotoId.ToString().ToLower() + Suffix(size) });
            }
            return list;
        }
    }

    /// <summary>
    /// Names one size of one user's photo; an empty PhotoId stands for "no photo".
    /// </summary>
    public class ComplexPhotoId
    {
        public Guid UserId { get; set; }
        public Guid PhotoId { get; set; }
        public PhotoSize Size { get; set; }

        public ComplexPhotoId()
        {
        }

        public ComplexPhotoId(Guid UserId, Guid PhotoId, PhotoSize Size)
        {
            this.UserId = UserId;
            this.PhotoId = PhotoId;
            this.Size = Size;
        }

        public string FileName => PhotoId.ToString().ToLower() + PhotoFileName.Suffix(Size);
    }
}
