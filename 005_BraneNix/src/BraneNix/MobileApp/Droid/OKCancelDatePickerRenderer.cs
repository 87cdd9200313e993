/*
 * Renderer for Forms date pickers whose dialog gets explicit OK and Cancel buttons and whose
 * results go to a Control.ExtendedDatePicker. OnElementChanged keeps the typed element in
 * _element, and the dialog handlers write to it. OK stores the picked date in both Date and
 * NullableDate. Cancel resets Date to MinimumDate and clears NullableDate. Both buttons then
 * unfocus the element.
 */
using System;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BraneNix.MobileApp.Droid
{
    /// <summary>
    /// Platform specific DatePickerRenderer.
    /// </summary>
    public class OKCancelDatePickerRenderer : DatePickerRenderer
    {
        /// <summary>
        /// The element.
        /// </summary>
        protected Control.ExtendedDatePicker _element;

        public OKCancelDatePickerRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// _element is cleared on detach and set by an "as" cast on attach. The dialog handlers
        /// expect the attached picker to be an ExtendedDatePicker.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
                _element = null;
            if (e.NewElement == null)
                return;
            _element = e.NewElement as Control.ExtendedDatePicker;
        }

        /// <summary>
        /// Create the dialog.
        /// </summary>
        /// <returns>The dialog.</returns>
        /// <param name="year">Year.</param>
        /// <param name="month">Month.</param>
        /// <param name="day">Day.</param>
        protected override Android.App.DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
        {
            // The date-set callback writes the date and clears IsFocused through the renderer-only
            // property key.
            var dlg = new Android.App.DatePickerDialog(Context, (o, e) => {
                _element.Date = e.Date;
                ((IElementController)this._element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }, year, month, day);
            // -1 and -2 are Android's positive and negative dialog button ids, and the handlers
            // set here are used for those two buttons.
            dlg.SetButton(-1, Context.Resources.GetString(Android.Resource.String.Ok), OnOk);
            dlg.SetButton(-2, Context.Resources.GetString(Android.Resource.String.Cancel), OnCancel);
            return dlg;

        }

        void OnCancel(object sender, Android.Content.DialogClickEventArgs e)
        {
            // Date cannot be null, so it falls back to MinimumDate, and the null NullableDate
            // stands for "no date chosen".
            _element.Date = _element.MinimumDate;
            _element.NullableDate = null;//NullableDate
            _element.Unfocus();
        }

        void OnOk(object sender, Android.Content.DialogClickEventArgs e)
        {
            // The date is read from the dialog's own DatePicker, the one the user just changed.
            var dp = (Android.App.DatePickerDialog)sender;
            var date = dp.DatePicker.DateTime;
            _element.Date = date;
            _element.NullableDate = date;

            _element.Unfocus();
        }

    }
}
