/*
 * Picks a color name for a trap gallery item from whether its UserId differs from the UserId of
 * its LastWorkDiary, with the binding parameter, or "White" if none, as the fallback. A true bool
 * gives the same "#FFFCEFE5" color as a differing owner; null, false, other types and any
 * exception caught during the checks return the fallback.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;

namespace BraneNix.MobileApp.UIHelper
{
    public class TrapLinkOwnerColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strColor = "White";
            try
            {
                if (parameter != null && parameter is string)
                    strColor = (string)parameter;

                if (value == null || value is SetTrapGalleryModel)
                {
                    if (value != null)
                    {
                        var item = (SetTrapGalleryModel)value;
                        if (item.UserId != item.LastWorkDiary.UserId)
                        {
                            return "#FFFCEFE5";
                        }
                        // Returned when both ids are equal.
                        return "Azure";
                    }
                }
                if (value == null || value is bool)
                {
                    if (value != null)
                    {
                        if ((bool)value)
                        {
                            return "#FFFCEFE5";
                        }
                    }
                }
            }
            catch { }
            // The fallback for every case the branches above do not return from.
            return strColor;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
