/*
 * Value converters for XAML bindings that turn action types, animal types and diary models into
 * display text or color names. Each converter checks the runtime type of the bound value and
 * either switches on the enum or looks up its integer key in a label table in Constant. Most of
 * them fall back to a fixed default when the input is null, of another type, or fails in a lookup
 * or cast. Every ConvertBack throws NotImplementedException, so these converters only work in
 * one-way bindings.
 */
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Maps an action type to a color name: Fix gives "Purple", the other five listed values give
    /// "RoyalBlue", and null, a non-ActionType value or an unlisted enum value falls through to
    /// "DarkGoldenrod".
    /// </summary>
    public class ActionTypeColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value != null && (value is ActionType || value is ActionType?))
                {
                    // A boxed ActionType? with a value boxes as plain ActionType, so the "as
                    // ActionType?" conversion works for either declared type.
                    switch ((value as ActionType?).Value)
                    {
                        case ActionType.Get: return "RoyalBlue";
                        case ActionType.Kill: return "RoyalBlue";
                        case ActionType.Walk: return "RoyalBlue";
                        case ActionType.Watash: return "RoyalBlue";
                        case ActionType.Trap: return "RoyalBlue";
                        case ActionType.Fix: return "Purple";
                    }
                }
            }
            catch { }

            // This default is reached both when no case matches and when anything in the try block
            // throws.
            return "DarkGoldenrod";
        }

        /// <summary>
        /// Throwing here means a TwoWay binding that writes back through this converter fails at
        /// runtime.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Unlike the other converters, this one has no catch, so its exceptions reach the binding
    /// engine.
    /// </summary>
    public class ActionTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value is ActionType || value is ActionType?)
            {
                // Null is allowed here and gets its own label rather than a default color or mark.
                if (value == null)
                    return "(未登録)";
                // Fix gets a fixed label and never reaches the table. Any other value is looked up
                // by its integer key, and First throws InvalidOperationException if
                // Constant.ActionTypeLabel has no such key.
                if ((ActionType)value == ActionType.Fix)
                    return "巡回日誌";
                else
                    return Constant.ActionTypeLabel.First(d => d.Key == (int)(value as ActionType?).Value).Value;
            }
            else
            {
                // Any non-null value that is not an ActionType is rejected instead of being given
                // a default.
                throw new ArgumentException("value");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Both paths return "White", so the font color is the same whatever value is bound.
    /// </summary>
    public class ActionTypeFontColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value != null && (value is Boolean || value is Boolean?))
                {
                    if ((value as bool?).GetValueOrDefault() == true)
                    {
                        return "White";
                    }
                }
            }
            catch { }

            return "White";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Uses the same checks and switch as ActionTypeColorConverter but returns one-character marks,
    /// with "未" for null, unknown or failing input.
    /// </summary>
    public class ActionTypeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value != null && (value is ActionType || value is ActionType?))
                {
                    switch ((value as ActionType?).Value)
                    {
                        case ActionType.Get: return "獲";
                        case ActionType.Kill: return "目";
                        case ActionType.Walk: return "廻";
                        case ActionType.Watash: return "わ";
                        case ActionType.Trap: return "罠";
                        case ActionType.Fix: return "巡";
                    }
                }
            }
            catch { }

            return "未";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Produces an animal label from several model types. The integer value 1000 shows the model's
    /// own AnimalTypeDescription text, every other value is looked up in Constant.AnimalTypeLabel,
    /// and any failure falls back to the Unknown label.
    /// </summary>
    public class AnimalTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return Constant.AnimalTypeLabel.First(d => d.Key == (int)AnimalType.Unknown).Value;
                else if (value is DiaryCatchModel)
                {
                    // The parameter is compared case-insensitively with "child". A non-string
                    // parameter makes the cast throw, and the outer catch turns that into the
                    // Unknown label.
                    if (!string.IsNullOrEmpty((string)parameter) && ((string)parameter).ToLower() == "child")
                    {
                        return GetChild((DiaryCatchModel)value);
                    }
                    else if ((int)((DiaryCatchModel)value).AnimalType == 1000)
                    {
                        return ((DiaryCatchModel)value).AnimalTypeDescription;
                    }
                    else
                    {
                        return Constant.AnimalTypeLabel.First(d => d.Key == (int)((DiaryCatchModel)value).AnimalType).Value;
                    }
                }
                else if (value is DiaryModel)
                {
                    // GetValueOrDefault turns a null AnimalTypeEnum into 0 for this test only. The
                    // Value read on the table path then throws for null, and the catch returns the
                    // Unknown label.
                    if ((int)((DiaryModel)value).AnimalTypeEnum.GetValueOrDefault() == 1000)
                    {
                        return ((DiaryModel)value).AnimalTypeDescription;
                    }
                    else
                    {
                        return Constant.AnimalTypeLabel.First(d => d.Key == (int)((DiaryModel)value).AnimalTypeEnum.Value).Value;
                    }
                }
                else if (value is TrapWorkDiaryModel)
                {
                    TrapWorkDiaryModel WorkDiary = (TrapWorkDiaryModel)value;
                    // Unlike DiaryModel, a missing animal type is handled explicitly here and not
                    // through the catch.
                    if (!WorkDiary.AnimalType.HasValue)
                    {
                        return Constant.AnimalTypeLabel.First(d => d.Key == (int)AnimalType.Unknown).Value;
                    }
                    else
                    {
                        if ((int)WorkDiary.AnimalType.GetValueOrDefault() == 1000)
                        {
                            return WorkDiary.AnimalTypeDescription;
                        }
                        else
                        {
                            return Constant.AnimalTypeLabel.First(d => d.Key == (int)WorkDiary.AnimalType.Value).Value;
                        }
                    }
                }
                else if (value is TrapWorkDiaryGalleryModel)
                {
                    // Same rules as the TrapWorkDiaryModel branch, repeated for the gallery model.
                    TrapWorkDiaryGalleryModel WorkDiary = (TrapWorkDiaryGalleryModel)value;
                    if (!WorkDiary.AnimalType.HasValue)
                    {
                        return Constant.AnimalTypeLabel.First(d => d.Key == (int)AnimalType.Unknown).Value;
                    }
                    else
                    {
                        if ((int)WorkDiary.AnimalType.GetValueOrDefault() == 1000)
                        {
                            return WorkDiary.AnimalTypeDescription;
                        }
                        else
                        {
                            return Constant.AnimalTypeLabel.First(d => d.Key == (int)WorkDiary.AnimalType.Value).Value;
                        }
                    }
                }
                else if (value is AnimalType || value is AnimalType?)
                {
                    String Description = "";
                    // For a bare enum there is no model to take free text from, so a string
                    // converter parameter supplies the text for value 1000. Without one, the
                    // result is an empty string.
                    if (parameter != null && parameter is String)
                    {
                        Description = (string)parameter;
                    }
                    // Unboxing to AnimalType works for a boxed AnimalType? too, because a boxed
                    // nullable with a value is stored as the plain enum.
                    var Animal = (AnimalType)value;
                    if ((int)Animal == 1000)
                    {
                        return Description;
                    }
                    else
                    {
                        return Constant.AnimalTypeLabel.First(d => d.Key == (int)Animal).Value;

                    }
                }
                else
                {
                    return Constant.AnimalTypeLabel.First(d => d.Key == (int)AnimalType.Unknown).Value;
                }
            }
            catch
            {
                // Catches failed casts, null Value reads and First finding no matching key. This
                // call itself can still throw if the table has no Unknown key.
                return Constant.AnimalTypeLabel.First(d => d.Key == (int)AnimalType.Unknown).Value;
            }
        }

        /// <summary>
        /// Convert.ToInt32 gives 1 for true and 0 for false. For example, IsChild 1 gives "幼獣", 0
        /// gives "成獣", and null or 2 gives "不明".
        /// </summary>
        private string GetChild(DiaryCatchModel value)
        {
            if (!value.IsChild.HasValue)
            {
                return "不明";
            }
            else if (value.IsChild != null && (value.IsChild == 0 || value.IsChild == 1))
            {
                if (value.IsChild.Value == System.Convert.ToInt32(true))
                {
                    return "幼獣";
                }
                else if (value.IsChild.Value == System.Convert.ToInt32(false))
                {
                    return "成獣";
                }
            }
            return "不明";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
