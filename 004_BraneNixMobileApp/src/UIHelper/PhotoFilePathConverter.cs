/*
 * Looks up one file name in a collection of PhotoFileName entries, using the binding parameter as
 * the name of the PhotoSize to pick; only one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using BraneNix.Lib.Core;
using System.Collections.Generic;
using BraneNix.Lib.Core.Util;

namespace BraneNix.MobileApp.UIHelper
{
    public class PhotoFilePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            if (parameter == null)
                throw new ArgumentNullException("parameter");

            if (!(value is IEnumerable<PhotoFileName>))
                throw new ArgumentException("value");

            if (!(parameter is string))
                throw new ArgumentException("parameter");

            // Enum.Parse matches the string against PhotoSize member names case-sensitively and
            // throws ArgumentException for a name that is not a member.
            var photoSize = (PhotoSize)Enum.Parse(typeof(PhotoSize), parameter.ToString());

            // The first entry with that size wins; with no match FirstOrDefault gives null, so
            // null is returned instead of an exception.
            return (value as IEnumerable<PhotoFileName>)?
                .ToList()
                .FirstOrDefault(d => d.PhotoSize == photoSize)?.FileName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
