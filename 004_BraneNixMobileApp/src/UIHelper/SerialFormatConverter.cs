using System;
using System.Globalization;
using Xamarin.Forms;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// A request's serial number as the server issued it; a request without one (e.g. rejected,
    /// whose serial is emptied) shows "---".
    /// </summary>
    public class SerialFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var serial = value as string;
            return string.IsNullOrEmpty(serial) ? "---" : serial;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
