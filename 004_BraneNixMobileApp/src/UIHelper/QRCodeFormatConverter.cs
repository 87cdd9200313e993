using System;
using System.Globalization;
using Xamarin.Forms;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Shows a QR code as the request questionnaire labels it: upper-cased, with "HNT" and "GO"
    /// taken out. No code gives "---".
    /// </summary>
    public class QRCodeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var code = value as string;
            if (string.IsNullOrEmpty(code))
                return "---";
            return code.ToUpper().Replace("HNT", "").Replace("GO", "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
