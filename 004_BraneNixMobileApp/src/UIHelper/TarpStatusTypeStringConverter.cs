using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// A work diary's trap state from Constant.TrapStatusTypeLabel; null or an unknown value gives
    /// the "未設定" label.
    /// </summary>
    public class TarpStatusTypeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value is TrapStatusType || value is int) && Constant.TrapStatusTypeLabel.ContainsKey(System.Convert.ToInt32(value)))
                return Constant.TrapStatusTypeLabel[System.Convert.ToInt32(value)];
            return Constant.TrapStatusTypeLabel[(int)TrapStatusType.Unknown];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
