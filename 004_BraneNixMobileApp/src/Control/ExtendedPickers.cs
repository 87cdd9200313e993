using System;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Control
{
    /// <summary>
    /// A date picker that can be empty: NullableDate is null until a date is chosen, and the
    /// Android renderer sets it on OK and clears it on Cancel.
    /// </summary>
    public class ExtendedDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(ExtendedDatePicker), null, BindingMode.TwoWay);

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }
    }

    /// <summary>
    /// A time picker that can be empty, as ExtendedDatePicker.
    /// </summary>
    public class ExtendedTimePicker : TimePicker
    {
        public static readonly BindableProperty NullableTimeProperty =
            BindableProperty.Create(nameof(NullableTime), typeof(TimeSpan?), typeof(ExtendedTimePicker), null, BindingMode.TwoWay);

        public TimeSpan? NullableTime
        {
            get => (TimeSpan?)GetValue(NullableTimeProperty);
            set => SetValue(NullableTimeProperty, value);
        }
    }
}
