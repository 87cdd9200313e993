using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// True when a trap has work diary entries: a non-empty list, or any other non-null entry.
    /// </summary>
    public class WorkDiaryVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IEnumerable && !(value is string))
                return ((IEnumerable)value).GetEnumerator().MoveNext();
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
