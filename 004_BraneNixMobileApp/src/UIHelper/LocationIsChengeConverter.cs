using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// True when a diary's position was set by hand: it has an original (device) position and the
    /// stored one differs from it, the same rule as the edit screens' fakingFlg. A missing single
    /// original value is compared as 0; with neither stored the answer is false.
    /// </summary>
    public class LocationIsChengeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var diary = value as DiaryModel;
            if (diary == null || (diary.LatOriginal == null && diary.LngOriginal == null))
                return false;

            return diary.Lat != diary.LatOriginal.GetValueOrDefault() || diary.Lng != diary.LngOriginal.GetValueOrDefault();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
