/*
 * Inverts a bool for display and applies the same inversion when writing back, so a two-way
 * binding returns the source to its original value. The parameter only matters for null or
 * non-bool input: a string equal to "true", ignoring case, makes that fallback true, while any
 * other string, a non-string parameter or no parameter makes it false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace BraneNix.MobileApp.UIHelper
{
    public class ReverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strParam = "";
            // A non-string parameter is handled exactly as if none were given.
            if (parameter != null && parameter is string)
            {
                strParam = (string)parameter;
                if (value == null)
                {
                    if(strParam.ToLower() == "true")
                        return true;
                    else
                        return false;
                }
                // A real bool is inverted regardless of the parameter.
                if (value is bool)
                    return !((bool)value);
                else
                {
                    //nullの場合も考慮してどっちか一方だが、本体となる値を反転させない形にしとく。
                    if (strParam.ToLower() == "true")
                        return true;
                    else
                        return false;
                }
            }
            else
            {
                // Without a string parameter, null and non-bool inputs both give false.
                if (value == null)
                    return false;
                if (value is bool)
                    return !((bool)value);
                else
                    return false;
            }
        }
    
        /// <summary>
        /// Mirrors Convert step for step: a source true is shown as false, and false written back
        /// from the control becomes true again.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strParam = "";
            if (parameter != null && parameter is string)
            {
                strParam = (string)parameter;
                if (value == null)
                {
                    if (strParam.ToLower() == "true")
                        return true;
                    else
                        return false;
                }
                if (value is bool)
                    return !((bool)value);
                else
                {
                    //nullの場合も考慮してどっちか一方だが、本体となる値を反転させない形にしとく。
                    if (strParam.ToLower() == "true")
                        return true;
                    else
                        return false;
                }
            }
            else
            {
                if (value == null)
                    return false;
                if (value is bool)
                    return !((bool)value);
                else
                    return false;
            }
           
        }
    }
}
