using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Icon (Iconize key) for a work diary's weather; for a mixed value the first listed weather
    /// wins. Null gives "", so the icon label stays empty.
    /// </summary>
    public class WeatherIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is WeatherType || value is int))
                return "";

            var weather = (WeatherType)System.Convert.ToInt32(value);
            if (weather.HasFlag(WeatherType.Sunny)) return "fas-sun";
            if (weather.HasFlag(WeatherType.Cloudy)) return "fas-cloud";
            if (weather.HasFlag(WeatherType.Fog)) return "fas-smog";
            if (weather.HasFlag(WeatherType.Rain)) return "fas-umbrella";
            if (weather.HasFlag(WeatherType.Snow)) return "fas-snowflake";
            return "fas-question";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
