using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Weather label from Constant.WeatherLabel. The values are flags, so a mixed value lists each
    /// of its labels (Cloudy | Rain gives "曇り・雨"). Null or a value with no known flag gives
    /// "---".
    /// </summary>
    public class WeatherTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is WeatherType || value is int))
                return "---";

            var weather = System.Convert.ToInt32(value);
            var labels = Constant.WeatherLabel.Where(d => (weather & d.Key) == d.Key).Select(d => d.Value).ToList();
            return labels.Any() ? string.Join("・", labels) : "---";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
