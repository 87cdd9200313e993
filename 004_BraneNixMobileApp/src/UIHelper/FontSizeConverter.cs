using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// The platform's font size named by the parameter ("Medium", "Large", "EX15", ... : a
    /// FontSizeModel property), for bindings inside item templates where the page's FontSize is
    /// out of reach. The bound value is not used. No or an unknown name gives the Default size.
    /// </summary>
    public class FontSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var model = new FontSizeModel(DeviceUtil.GetPlatform());
            var property = parameter == null ? null : typeof(FontSizeModel).GetProperty(parameter.ToString());
            var size = property == null ? model.Default : (string)property.GetValue(model);
            return double.Parse(size, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
