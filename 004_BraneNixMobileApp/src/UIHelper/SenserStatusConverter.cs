using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// The trap sensor's reading (SenserStatusType, or null when nothing was measured). The
    /// parameter "Reverse" gives true when there is a reading, "Txt" its label; with any other or
    /// no parameter, true when there is none.
    /// </summary>
    public class SenserStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SenserStatusType? status = null;
            if (value is SenserStatusType || value is int)
                status = (SenserStatusType)System.Convert.ToInt32(value);

            var mode = (parameter as string ?? "").ToLower();
            if (mode == "txt")
            {
                switch (status)
                {
                    case SenserStatusType.StandBy: return "待機中";
                    case SenserStatusType.Worked: return "作動";
                    case SenserStatusType.Error: return "エラー";
                    case SenserStatusType.Others: return "その他";
                }
                return "";
            }
            if (mode == "reverse")
                return status != null;
            return status == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
