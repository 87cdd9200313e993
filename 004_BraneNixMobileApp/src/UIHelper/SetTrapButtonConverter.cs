/*
 * Decides whether a trap-related button is shown, from several bound values plus a parameter
 * naming the button. Every value is scanned by runtime type: an ActionType sets the action flag, a
 * DiarySetTrapModel supplies IsRemoved or IsLink, and a byte of 4 or more sets the owner flag.
 * Each of the five parameter keys combines these into one rule; an unknown key, an empty parameter
 * or null values give false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using BraneNix.Lib.Core;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core.Util;

namespace BraneNix.MobileApp.UIHelper
{
    public class SetTrapButtonConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var ch_param = "";
            // The parameter is lower-cased, so "RemoveButton" matches; a non-string parameter
            // throws InvalidCastException at the cast.
            if (parameter != null)
                ch_param = ((string)parameter).ToLower();

            var actFlg = false;
            var removeFlg = false;
            var removeFlg2 = false;
            var removedKbn = false;
            var linkedKbn = false;
            var ownerFlg = false;
            if (values != null)
            {
                // True when an ActionType.Setofb is present and the trap is not removed.
                if (ch_param == "removebutton")
                {
                    foreach (var value in values)
                    {
                        // Type tests use the boxed runtime type, so an int holding the same number
                        // as an ActionType member does not match.
                        if (value is ActionType)
                        {
                            var act = (ActionType)value;
                            if (act == ActionType.Setofb)
                            {
                                actFlg = true;
                            }
                        }
                        var setTrap = value as DiarySetTrapModel;
                        if (setTrap != null)
                        {
                            // With several models in values, the last one scanned decides, since
                            // each overwrites the flag.
                            removeFlg = !setTrap.IsRemoved;
                        }
                    }
                    if (actFlg && removeFlg)
                        return true;
                }
                // The mirror of removebutton: true when Setofb is present and the trap is removed.
                if (ch_param == "setbutton")
                {
                    foreach (var value in values)
                    {
                        if (value is ActionType)
                        {
                            var act = (ActionType)value;
                            if (act == ActionType.Setofb)
                            {
                                actFlg = true;
                            }
                        }
                        var setTrap = value as DiarySetTrapModel;
                        if (setTrap != null)
                        {
                            removeFlg2 = setTrap.IsRemoved;
                        }
                    }
                    if (actFlg && removeFlg2)
                        return true;
                }
                //Editのcopy表示判定
                if (ch_param == "copy")
                {
                    // Only the action matters here: Move or Add gives true, and no model or status
                    // is needed.
                    foreach (var value in values)
                    {
                        if (value is ActionType)
                        {
                            var act = (ActionType)value;
                            if (act == ActionType.Move)
                            {
                                actFlg = true;
                            }
                            if (act == ActionType.Add)
                            {
                                actFlg = true;
                            }
                        }
                    }
                    if (actFlg)
                        return true;
                }
                // Requires Setofb, a trap not yet linked, and a status byte of at least 4.
                if (ch_param == "link")
                {
                    foreach (var value in values)
                    {
                        if (value is ActionType)
                        {
                            var act = (ActionType)value;
                            if (act == ActionType.Setofb)
                            {
                                actFlg = true;
                            }
                        }
                        var setTrap = value as DiarySetTrapModel;
                        if (setTrap != null)
                        {
                            // A null IsLink counts as not linked, so the link rule can apply to
                            // it.
                            linkedKbn = !(setTrap.IsLink ?? false);
                        }
                        if (value is byte)
                        {
                            var status = (byte)value;
                            // A boxed byte 3 fails and 4 passes; a status bound as int never
                            // matches the byte test.
                            if (status >= 4)
                            {
                                ownerFlg = true;
                            }
                        }
                    }
                    if (actFlg && linkedKbn && ownerFlg)
                        return true;
                }

                //workFm＿紐づけ解除
                if (ch_param == "unlink")
                {
                    // Same inputs as link, but the trap must have IsLink set to true.
                    foreach (var value in values)
                    {
                        if (value is ActionType)
                        {
                            var act = (ActionType)value;
                            if (act == ActionType.Setofb)
                            {
                                actFlg = true;
                            }
                        }
                        var setTrap = value as DiarySetTrapModel;
                        if (setTrap != null)
                        {
                            // Null IsLink is treated as not linked, which blocks this rule.
                            removedKbn = setTrap.IsLink ?? false;
                        }
                        if (value is byte)
                        {
                            var status = (byte)value;
                            if (status >= 4)
                            {
                                ownerFlg = true;
                            }
                        }
                    }
                    if (actFlg && removedKbn && ownerFlg)
                        return true;
                }
            }
            // Reached when no rule matched or its conditions failed.
            return false;
        }

        public object[] ConvertBack(object values, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
