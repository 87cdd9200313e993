using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Shows the "not sent" mark: bound to a gallery item's UnSendList and DiaryId, true when the
    /// list holds that diary. A photo (no DiaryId) or no list gives false.
    /// </summary>
    public class UnSendVisebleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2)
                return false;
            var unSendList = values[0] as IEnumerable<Guid>;
            var diaryId = values[1] as Guid?;
            if (unSendList == null || diaryId == null)
                return false;
            return new List<Guid>(unSendList).Contains(diaryId.Value);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
