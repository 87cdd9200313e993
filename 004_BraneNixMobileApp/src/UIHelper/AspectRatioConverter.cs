using System;
using System.Globalization;
using Xamarin.Forms;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Multiplies a bound width by the ratio given as the parameter ("0.5625" for a 16:9 frame,
    /// "1" for a square). A width not yet laid out (-1 or 0) gives -1, which leaves the size unset.
    /// </summary>
    public class AspectRatioConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double) || (double)value <= 0)
                return -1d;

            var ratio = 1d;
            if (parameter != null)
                ratio = double.Parse(parameter.ToString(), CultureInfo.InvariantCulture);

            return (double)value * ratio;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
