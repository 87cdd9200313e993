using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// True for an organization member whose role (MemberRoleType as a byte) is Leader or above.
    /// </summary>
    public class IsLeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;
            return System.Convert.ToInt32(value) >= (int)MemberRoleType.Leader;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// True for an organization member below Leader, the opposite of IsLeaderConverter.
    /// </summary>
    public class IsMemberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;
            return System.Convert.ToInt32(value) < (int)MemberRoleType.Leader;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
