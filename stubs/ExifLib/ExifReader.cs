// Stand-in for the ExifLib library: the EXIF tags of an image file, read with MetadataExtractor.
using System;
using System.Collections.Generic;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLib
{
    // Values are the EXIF tag numbers.
    public enum ExifTags
    {
        GPSLatitudeRef = 0x0001,
        GPSLatitude = 0x0002,
        GPSLongitudeRef = 0x0003,
        GPSLongitude = 0x0004,
        DateTimeDigitized = 0x9004
    }

    public class ExifReader : IDisposable
    {
        private readonly IReadOnlyList<Directory> directories;

        public ExifReader(string fileName)
        {
            directories = ImageMetadataReader.ReadMetadata(fileName);
        }

        // False (and the default value) when the file has no such tag or it can't be read as T.
        public bool GetTagValue<T>(ExifTags tag, out T result)
        {
            result = default;
            var tagType = (int)tag;
            var directory = tag == ExifTags.DateTimeDigitized
                ? directories.OfType<ExifSubIfdDirectory>().FirstOrDefault(d => d.ContainsTag(tagType))
                : (Directory)directories.OfType<GpsDirectory>().FirstOrDefault(d => d.ContainsTag(tagType));
            if (directory == null)
            {
                return false;
            }

            object value = null;
            if (typeof(T) == typeof(DateTime))
            {
                if (directory.TryGetDateTime(tagType, out var time))
                {
                    value = time;
                }
            }
            else if (typeof(T) == typeof(double[]))
            {
                value = directory.GetRationalArray(tagType)?.Select(r => r.ToDouble()).ToArray();
            }
            else if (typeof(T) == typeof(string))
            {
                value = directory.GetString(tagType);
            }

            if (value is T typed)
            {
                result = typed;
                return true;
            }
            return false;
        }

        public void Dispose()
        {
        }
    }
}
