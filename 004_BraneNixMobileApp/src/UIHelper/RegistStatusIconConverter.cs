/*
 * Maps a bonus request status, bound as an int, to an ImageSource loaded from an embedded
 * resource. Each named status has its own resource id except Requested, Approvaled and Paid, which
 * share end.png; null and unnamed values get default.png. Any other value type throws
 * ArgumentException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Core;
using BraneNix.Lib.Core.Util;

namespace BraneNix.MobileApp.UIHelper
{
    public class RegistStatusIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gets past this check and is shown with the default icon.
            if (value == null || value is int)
            {
                if (value == null)
                {
                    return ImageSource.FromResource("BraneNix.MobileApp.Asset.default.png");
                }

                // Enum.ToObject does not check that the int names a status, so a value like 99
                // reaches the default case.
                var eKbn = (BonusRequestStatus)System.Enum.ToObject(typeof(BonusRequestStatus), (int)value);

                // Each call builds a new ImageSource from the resource id; this converter keeps no
                // cache between bindings.
                switch (eKbn)
                {
                    case BonusRequestStatus.FirstPhaseRequested:
                        {
                            return ImageSource.FromResource("BraneNix.MobileApp.Asset.wait.png");
                        }
                    case BonusRequestStatus.Requested:
                        {
                            return ImageSource.FromResource("BraneNix.MobileApp.Asset.end.png");
                        }
                    case BonusRequestStatus.Approvaled:
                        {
                            return ImageSource.FromResource("BraneNix.MobileApp.Asset.end.png");
                        }
                    // AllApproved is the only status shown with end2.png.
                    case BonusRequestStatus.AllApproved:
                        {
                            return ImageSource.FromResource("BraneNix.MobileApp.Asset.end2.png");
                        }
                    case BonusRequestStatus.Paid:
                        {
                            return ImageSource.FromResource("BraneNix.MobileApp.Asset.end.png");
                        }
                    case BonusRequestStatus.Returned:
                        {
                            return ImageSource.FromResource("BraneNix.MobileApp.Asset.rerurn.png");
                        }
                    case BonusRequestStatus.Rejected:
                        {
                            return ImageSource.FromResource("BraneNix.MobileApp.Asset.reject.png");
                        }
                    default:
                        {
                            // Covers status numbers with no named member.
                            return ImageSource.FromResource("BraneNix.MobileApp.Asset.default.png");
                        }
                }
            }
            else
            {
                // A boxed long or a string holding the status number is rejected here too.
                throw new ArgumentException("value");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotImplementedException();
        }
    }
}
