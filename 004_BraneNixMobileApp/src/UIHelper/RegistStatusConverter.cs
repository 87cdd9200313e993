/*
 * Converts a bonus request status, bound as an int, into display text or a color name. The binding
 * parameter chooses the output: one of seven case-insensitive keys picks a fixed label or color
 * table, while no parameter or an unrecognized key falls through to
 * TypeUtil.ParseRequestStatusLabel, with a fixed default label for an empty result. Non-null
 * values that are not int throw ArgumentException, and a non-string parameter fails at the string
 * casts. Every status number is first turned into BonusRequestStatus, so the tables and the
 * TypeUtil path all switch on the same enum.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Core;
using BraneNix.Lib.Core.Util;

namespace BraneNix.MobileApp.UIHelper
{
    public class RegistStatusConverter : IValueConverter
    {
        /// <summary>
        /// Every return is a string label or color name, except null for a null value given with a
        /// parameter.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives the "未承認" label, or null when a parameter is given; other
            // values must be int.
            if (value == null || value is int)
            {
                if (value == null)
                    return string.IsNullOrEmpty((string)parameter) ? "未承認" : null;
                // A non-empty parameter selects one of the tables below; an empty string is
                // treated like no parameter and goes straight to the TypeUtil label.
                if (!string.IsNullOrEmpty((string)parameter))
                {
                    // Enum.ToObject accepts any int without checking membership, so a value such
                    // as 99 reaches the default case of whichever table is selected.
                    var eKbn = (BonusRequestStatus)System.Enum.ToObject(typeof(BonusRequestStatus), (int)value);
                    // The key is lower-cased before matching; a key not listed here leaves the
                    // switch and ends up at the TypeUtil label below.
                    switch (((string)parameter).ToLower())
                    {
                        // Labels on this path come from this switch alone, not from TypeUtil, so
                        // changing TypeUtil's labels does not change them.
                        case "text":
                            switch (eKbn)
                            {
                                case BonusRequestStatus.FirstPhaseRequested:
                                    return "一次承認待ち";
                                case BonusRequestStatus.Requested:
                                    return "承認待ち";
                                case BonusRequestStatus.Approvaled:
                                    return "承認済み";
                                case BonusRequestStatus.AllApproved:
                                    return "全て承認済み";
                                case BonusRequestStatus.Paid:
                                    return "支払い済";
                                case BonusRequestStatus.Returned:
                                    return "差し戻し";
                                case BonusRequestStatus.Rejected:
                                    return "棄却";
                                default:
                                    // Unnamed status values get an empty string here, whereas the
                                    // no-parameter path substitutes the default label.
                                    return "";
                            }
                        // Requested and Approvaled both give Green, and AllApproved and Paid both
                        // give Blue; an unnamed value gives Yellow.
                        case "mycolor":
                            switch (eKbn)
                            {
                                case BonusRequestStatus.FirstPhaseRequested:
                                    return "Orange";
                                case BonusRequestStatus.Requested:
                                    return "Green";
                                case BonusRequestStatus.Approvaled:
                                    return "Green";
                                case BonusRequestStatus.AllApproved:
                                    return "Blue";
                                case BonusRequestStatus.Paid:
                                    return "Blue";
                                case BonusRequestStatus.Returned:
                                    return "Red";
                                case BonusRequestStatus.Rejected:
                                    return "Black";
                                default:
                                    return "Yellow";
                            }
                        // Differs from mycolor only for Requested, Blue instead of Green, and
                        // Rejected, LightGray instead of Black.
                        case "mybackcolor":
                            switch (eKbn)
                            {
                                case BonusRequestStatus.FirstPhaseRequested:
                                    return "Orange";
                                case BonusRequestStatus.Requested:
                                    return "Blue";
                                case BonusRequestStatus.Approvaled:
                                    return "Green";
                                case BonusRequestStatus.AllApproved:
                                    return "Blue";
                                case BonusRequestStatus.Paid:
                                    return "Blue";
                                case BonusRequestStatus.Returned:
                                    return "Red";
                                case BonusRequestStatus.Rejected:
                                    return "LightGray";
                                default:
                                    return "Yellow";
                            }
                        // Every named status gets White except Rejected, which, like unnamed
                        // values, gets Black.
                        case "mytextcolor":
                            switch (eKbn)
                            {
                                case BonusRequestStatus.FirstPhaseRequested:
                                    return "White";
                                case BonusRequestStatus.Requested:
                                    return "White";
                                case BonusRequestStatus.Approvaled:
                                    return "White";
                                case BonusRequestStatus.AllApproved:
                                    return "White";
                                case BonusRequestStatus.Paid:
                                    return "White";
                                case BonusRequestStatus.Returned:
                                    return "White";
                                case BonusRequestStatus.Rejected:
                                    return "Black";
                                default:
                                    return "Black";
                            }
                        // Same as mybackcolor except that Rejected gives Black instead of
                        // LightGray and unnamed values give Black instead of Yellow.
                        case "leadercolor":
                            switch (eKbn)
                            {
                                case BonusRequestStatus.FirstPhaseRequested:
                                    return "Orange";
                                case BonusRequestStatus.Requested:
                                    return "Blue";
                                case BonusRequestStatus.Approvaled:
                                    return "Green";
                                case BonusRequestStatus.AllApproved:
                                    return "Blue";
                                case BonusRequestStatus.Paid:
                                    return "Blue";
                                case BonusRequestStatus.Returned:
                                    return "Red";
                                case BonusRequestStatus.Rejected:
                                    return "Black";
                                default:
                                    return "Black";
                            }
                        // Same as mybackcolor except that unnamed values give White instead of
                        // Yellow, so Rejected is the only LightGray case.
                        case "leaderbackcolor":
                            switch (eKbn)
                            {
                                case BonusRequestStatus.FirstPhaseRequested:
                                    return "Orange";
                                case BonusRequestStatus.Requested:
                                    return "Blue";
                                case BonusRequestStatus.Approvaled:
                                    return "Green";
                                case BonusRequestStatus.AllApproved:
                                    return "Blue";
                                case BonusRequestStatus.Paid:
                                    return "Blue";
                                case BonusRequestStatus.Returned:
                                    return "Red";
                                case BonusRequestStatus.Rejected:
                                    return "LightGray";
                                default:
                                    return "White";
                            }
                        // Identical to mytextcolor: White for every named status except Rejected.
                        case "leadertextcolor":
                            switch (eKbn)
                            {
                                case BonusRequestStatus.FirstPhaseRequested:
                                    return "White";
                                case BonusRequestStatus.Requested:
                                    return "White";
                                case BonusRequestStatus.Approvaled:
                                    return "White";
                                case BonusRequestStatus.AllApproved:
                                    return "White";
                                case BonusRequestStatus.Paid:
                                    return "White";
                                case BonusRequestStatus.Returned:
                                    return "White";
                                case BonusRequestStatus.Rejected:
                                    return "Black";
                                default:
                                    return "Black";
                            }
                    }
                }
                // Reached when the parameter is empty or not one of the keys above; the label
                // comes from TypeUtil instead of from a table in this class.
                var res = TypeUtil.ParseRequestStatusLabel((BonusRequestStatus)System.Enum.ToObject(typeof(BonusRequestStatus), (int)value));
                // A null or empty label is replaced by the same fixed text used for a null value.
                if (string.IsNullOrEmpty(res))
                    res = "未承認";
                return res;
            }
            else
            {
                // For example a boxed long or the string "1" is rejected here even though it holds
                // a status number.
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
