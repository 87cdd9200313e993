using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Trap type label of a set trap from Constant.TrapTypeLabel. Takes a TrapType, a
    /// SetTrapGalleryModel or a TrapWorkDiaryGalleryModel. A parameter starting with "PlusOwner"
    /// adds the person: the trap's owner after the type for a set trap ("箱わな（山田）"), the
    /// writer of a work diary entry for a work diary.
    /// </summary>
    public class TrapTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var plusOwner = parameter is string && ((string)parameter).StartsWith("PlusOwner");

            if (value is SetTrapGalleryModel)
            {
                var trap = (SetTrapGalleryModel)value;
                var label = Label(trap.TrapType);
                if (plusOwner && !string.IsNullOrEmpty(trap.OwnerName))
                    return label + "（" + trap.OwnerName + "）";
                return label;
            }
            if (value is TrapWorkDiaryGalleryModel)
            {
                var workDiary = (TrapWorkDiaryGalleryModel)value;
                if (plusOwner)
                    return workDiary.CreaterName ?? "";
                return Label(workDiary.TrapType);
            }
            if (value is TrapType)
                return Label((TrapType)value);
            return Label(null);
        }

        /// <summary>
        /// A trap with no type shows the last label, as the trap edit picker does.
        /// </summary>
        public static string Label(TrapType? trapType)
        {
            if (trapType == null || !Constant.TrapTypeLabel.ContainsKey((int)trapType))
                return Constant.TrapTypeLabel.Last().Value;
            return Constant.TrapTypeLabel[(int)trapType];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
