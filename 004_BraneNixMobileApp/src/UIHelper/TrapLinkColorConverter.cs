/*
 * Picks a color name from a gallery item or a bool, with the binding parameter as the fallback
 * color, "Azure" when none is given. Gallery items whose UserId matches MyUserId get "Azure" and
 * others "White"; a true bool gives "White"; everything else, and any exception thrown during the
 * checks, returns the fallback.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;

namespace BraneNix.MobileApp.UIHelper
{
    public class TrapLinkColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strColor = "Azure";
            try
            {
                if (parameter != null && parameter is string)
                    strColor = (string)parameter;

                if (value == null)
                    return strColor;
                if (value is SetTrapGalleryModel)
                {
                    var item = (SetTrapGalleryModel)value;
                    // No Guid.Empty check is made here, unlike the TrapWorkDiaryGalleryModel
                    // branch.
                    if (item.MyUserId == item.UserId)
                    {
                        return "Azure";
                    }
                    return "White";
                }
                if (value == null || value is bool)
                {
                    if (value != null)
                    {
                        // A false bool falls through the remaining checks and ends at the fallback
                        // color.
                        if ((bool)value)
                        {
                            return "White";
                        }
                    }
                }
                if (value is TrapWorkDiaryGalleryModel)
                {
                    var item = (TrapWorkDiaryGalleryModel)value;
                    // An unset id on either side gives "Azure", the same as a match.
                    if (item.MyUserId == Guid.Empty) return "Azure";
                    if (item.UserId == Guid.Empty) return "Azure";
                    if (item.MyUserId == item.UserId)
                    {
                        return "Azure";
                    }
                    return "White";
                }
                if (value == null || value is bool)
                {
                    if (value != null)
                    {
                        if ((bool)value)
                        {
                            return "White";
                        }
                    }
                }
            }
            catch { }
            // Also the result for values of any other type.
            return strColor;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
