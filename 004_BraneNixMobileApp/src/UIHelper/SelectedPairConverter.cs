using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// A picker's selected pair. The empty pair a view model holds before its entry is loaded shows
    /// as no selection, so binding the picker leaves it as it is instead of writing it back.
    /// </summary>
    public class SelectedPairConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is KeyValuePair<int, string> pair && pair.Value == null)
                return null;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
