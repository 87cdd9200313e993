/*
 * Turns a collection of Guids into either an icon name or a visibility flag, depending on the
 * binding parameter. With no parameter it returns an icon name chosen by the element count; with
 * "isvisible" it returns a bool that is true only when the first Guid is set; any other parameter
 * yields null. A null value, or a value that is not a Guid sequence, is treated as having no
 * photos.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using BraneNix.Lib.Core;
using System.Collections.Generic;
using BraneNix.Lib.Core.Util;

namespace BraneNix.MobileApp.UIHelper
{
    public class PhotoIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string cnvParam = string.Empty;

            if (parameter != null)
            {
                // The direct cast throws InvalidCastException when a non-string parameter is
                // bound.
                cnvParam = (string)parameter;
            }

            if (string.IsNullOrEmpty(cnvParam))
            {
                if (value == null ||
                    value is IEnumerable<Guid> ||
                    value is List<Guid>)
                {

                    if (value == null)
                    {
                        return "fas-eye-slash";
                    }
                    if (value is IEnumerable<Guid>)
                    {
                        var valueAsGuids = (IEnumerable<Guid>)value;
                        // Worked cases: an empty list gives "fas-eye-slash", { g } gives
                        // "fas-image", and any two or more entries give "fas-images" without their
                        // values being checked, so { Guid.Empty, Guid.Empty } still shows the
                        // multi-photo icon.
                        switch (valueAsGuids.ToList().Count)
                        {
                            case 0:
                                {
                                    return "fas-eye-slash";
                                }
                            case 1:
                                {
                                    // A single Guid.Empty entry is treated as no photo at all.
                                    if (valueAsGuids.ToArray()[0] == Guid.Empty)
                                        return "fas-eye-slash";
                                    else
                                        return "fas-image";
                                }
                            default:
                                {
                                    return "fas-images";
                                }
                        }
                    }
                    if (value is List<Guid>)
                    {
                        var valueAsList = (List<Guid>)value;
                        switch (valueAsList.Count)
                        {
                            case 0:
                                {
                                    return "fas-eye-slash";
                                }
                            case 1:
                                {
                                    if (valueAsList.ToArray()[0] == Guid.Empty)
                                        return "fas-eye-slash";
                                    else
                                        return "fas-image";
                                }
                            default:
                                {
                                    return "fas-images";
                                }
                        }
                    }
                }
                // Reached for any non-null value that is not an IEnumerable<Guid>, such as a
                // single Guid.
                return "fas-eye-slash";
            }
            // The parameter is lower-cased before the comparison, so "IsVisible" and "ISVISIBLE"
            // also select this branch.
            if (cnvParam.ToLower() == "isvisible")
            {
                if (value == null ||
                    value is IEnumerable<Guid> ||
                    value is List<Guid>)
                {
                    if (value == null)
                    {
                        return false;
                    }
                    if (value is IEnumerable<Guid>)
                    {
                        var valueAsGuids = (IEnumerable<Guid>)value;
                        if (valueAsGuids.ToList().Count == 0)
                            return false;
                        // Only the first element decides: { x, Guid.Empty } is visible while {
                        // Guid.Empty, x } is not.
                        if (valueAsGuids.ToArray()[0] == Guid.Empty)
                            return false;
                        return true;
                    }
                    if (value is List<Guid>)
                    {
                        var valueAsList = (List<Guid>)value;
                        if (valueAsList.Count == 0)
                            return false;
                        if (valueAsList.ToArray()[0] == Guid.Empty)
                            return false;
                        return true;
                    }
                }
                // Values that are not Guid sequences are reported as not visible.
                return false;
            }
            // Any non-empty parameter other than "isvisible" returns null instead of an icon name
            // or flag.
            return null;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; a write-back throws.
            throw new NotImplementedException();
        }
    }
}
