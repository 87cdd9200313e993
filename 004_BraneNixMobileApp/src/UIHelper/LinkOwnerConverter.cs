using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Whether a set trap (or a work diary entry) is the current user's, by its MyUserId as
    /// TrapLinkColorConverter reads it. The parameter "owner" asks "is it mine"; any other
    /// parameter asks "is it someone else's (shared through a link)".
    /// </summary>
    public class LinkOwnerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isMine;
            if (value is SetTrapGalleryModel)
                isMine = ((SetTrapGalleryModel)value).MyUserId == ((SetTrapGalleryModel)value).UserId;
            else if (value is TrapWorkDiaryGalleryModel)
                isMine = ((TrapWorkDiaryGalleryModel)value).MyUserId == ((TrapWorkDiaryGalleryModel)value).UserId;
            else
                return false;

            if (parameter is string && ((string)parameter).ToLower() == "owner")
                return isMine;
            return !isMine;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
