using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// True when a diary (or a trap list item) has a position. Exactly 0,0 counts as no position,
    /// as on the edit screens. The parameter "Reverse" (any case) gives the opposite, for the
    /// "no position" notice.
    /// </summary>
    public class LocationIsVisibledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var hasLocation = false;
            if (value is DiaryModel)
            {
                var diary = (DiaryModel)value;
                hasLocation = diary.Lat != 0 || diary.Lng != 0;
            }
            else if (value is TrapGalleryModel)
            {
                var trap = (TrapGalleryModel)value;
                hasLocation = trap.Lat != 0 || trap.Lng != 0;
            }

            if (parameter is string && ((string)parameter).ToLower() == "reverse")
                return !hasLocation;
            return hasLocation;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
