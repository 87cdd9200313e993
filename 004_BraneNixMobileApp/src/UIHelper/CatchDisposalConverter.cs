using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// How a catch was disposed of, from Constant.CatchDisposalLabel. Takes the stored int
    /// (DiaryCatchModel.CatchDisposalEnum) or a CatchDisposal; null or an unknown value gives the
    /// "未設定" label.
    /// </summary>
    public class CatchDisposalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value is CatchDisposal || value is int) && Constant.CatchDisposalLabel.ContainsKey(System.Convert.ToInt32(value)))
                return Constant.CatchDisposalLabel[System.Convert.ToInt32(value)];
            return Constant.CatchDisposalLabel[(int)CatchDisposal.未設定];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
