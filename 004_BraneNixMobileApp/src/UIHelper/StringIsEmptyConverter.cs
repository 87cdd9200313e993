using System;
using System.Globalization;
using Xamarin.Forms;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// True when the bound value is null or shows as an empty string (a null number counts as
    /// empty). The parameter "Reverse" (any case) turns the answer round.
    /// </summary>
    public class StringIsEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isEmpty = string.IsNullOrEmpty(value?.ToString());
            if (parameter is string && ((string)parameter).ToLower() == "reverse")
                return !isEmpty;
            return isEmpty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The opposite of StringIsEmptyConverter: true when the value shows as a non-empty string.
    /// </summary>
    public class StringIsNotEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isNotEmpty = !string.IsNullOrEmpty(value?.ToString());
            if (parameter is string && ((string)parameter).ToLower() == "reverse")
                return !isNotEmpty;
            return isNotEmpty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
