using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Client.Model;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// The standard grid square code (基準地域メッシュ, the 1 km third-level mesh of JIS X 0410) of
    /// a diary's position, as 8 digits: e.g. 35.6895, 139.6917 gives "53394525". A diary without a
    /// position (0,0), a position outside the mesh range or any other value gives "---".
    /// </summary>
    public class MeshCodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var diary = value as DiaryModel;
            if (diary == null || (diary.Lat == 0 && diary.Lng == 0))
                return "---";

            // Worked in seconds of arc: a first-level square is 40' x 1°, the second divides it
            // 8 x 8 (5' x 7'30"), the third divides that 10 x 10 (30" x 45").
            var latSec = diary.Lat * 3600;
            var lngSec = (diary.Lng - 100) * 3600;
            if (latSec < 0 || lngSec < 0)
                return "---";

            var p = (int)Math.Floor(latSec / 2400);
            var u = (int)Math.Floor(lngSec / 3600);
            if (p > 99 || u > 99)
                return "---";
            var q = (int)Math.Floor((latSec - p * 2400) / 300);
            var v = (int)Math.Floor((lngSec - u * 3600) / 450);
            var r = (int)Math.Floor((latSec - p * 2400 - q * 300) / 30);
            var w = (int)Math.Floor((lngSec - u * 3600 - v * 450) / 45);

            return $"{p:D2}{u:D2}{q}{v}{r}{w}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
