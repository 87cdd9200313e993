using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Sex of a caught animal: "オス", "メス", and "不明" for Unknown, null or anything else.
    /// </summary>
    public class GenderTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as Gender?)
            {
                case Gender.Male: return "オス";
                case Gender.Female: return "メス";
            }
            return "不明";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
