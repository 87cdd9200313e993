using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Purpose of a catch from Constant.CatchIntentLabel; an unknown value gives "---".
    /// </summary>
    public class CatchIntentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value is CatchIntent || value is int) && Constant.CatchIntentLabel.ContainsKey(System.Convert.ToInt32(value)))
                return Constant.CatchIntentLabel[System.Convert.ToInt32(value)];
            return "---";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
