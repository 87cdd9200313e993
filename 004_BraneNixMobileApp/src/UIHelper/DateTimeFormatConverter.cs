using System;
using System.Globalization;
using Xamarin.Forms;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Formats a date with the format given as the parameter (e.g. "MM/dd_HH:mm"); without one the
    /// date's default text. A value that is not a date gives "".
    /// </summary>
    public class DateTimeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime))
                return "";
            if (parameter is string)
                return ((DateTime)value).ToString((string)parameter);
            return ((DateTime)value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
