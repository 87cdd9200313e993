using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Type label of a registered trap (TrapModel.TrapEnum), with the same table and rule as
    /// TrapTypeConverter.
    /// </summary>
    public class MstTrapTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TrapTypeConverter.Label(value as TrapType?);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
