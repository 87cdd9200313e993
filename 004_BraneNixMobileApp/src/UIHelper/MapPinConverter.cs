using System;
using System.Globalization;
using Xamarin.Forms;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Marker image beside a list item: the active marker for the item whose pin was tapped
    /// (MapPinStatus true), the default marker otherwise; the same embedded images as the map pins.
    /// </summary>
    public class MapPinConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value)
                return ImageSource.FromResource("BraneNix.MobileApp.Asset.marker-active.png");
            return ImageSource.FromResource("BraneNix.MobileApp.Asset.marker-default.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
