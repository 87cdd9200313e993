using System;
using System.Globalization;
using Xamarin.Forms;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Puts a text on one line by taking out its CR and LF characters ("a\r\nb" gives "ab").
    /// </summary>
    public class CanselCRLFConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value?.ToString() ?? "").Replace("\r", "").Replace("\n", "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
