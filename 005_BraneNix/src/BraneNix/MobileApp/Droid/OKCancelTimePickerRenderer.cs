/*
 * Renderer for Forms time pickers whose dialog gets OK and Cancel buttons and whose results go to
 * a Control.ExtendedTimePicker. OnElementChanged keeps the typed element in _element. _is24H is
 * passed to the dialog as its 24-hour flag. OK runs the dialog's own time-set path and then copies
 * Time into NullableTime. Cancel clears NullableTime and nudges Time, and both buttons unfocus the
 * element.
 */
using System;
using Android.Content;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BraneNix.MobileApp.Droid
{
    /// <summary>
    /// Platform specific TimePickerRenderer.
    /// </summary>
    public class OKCancelTimePickerRenderer : TimePickerRenderer
    {
        /// <summary>
        /// The element.
        /// </summary>
        protected Control.ExtendedTimePicker _element;
        /// <summary>
        /// The is24 h.
        /// </summary>
        protected bool _is24H;

        public OKCancelTimePickerRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// _element is cleared when the renderer detaches and, on attach, gets the new element only
        /// if it is an ExtendedTimePicker.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
                this._element = null;
            if (e.NewElement == null)
                return;
            this._element = e.NewElement as Control.ExtendedTimePicker;
        }

        /// <summary>
        /// Create the dialog.
        /// </summary>
        /// <returns>The dialog.</returns>
        /// <param name="Hour">Hour.</param>
        /// <param name="Minute">Minute.</param>
        protected override Android.App.TimePickerDialog CreateTimePickerDialog(int Hour, int Minute)
        {
            // The picked time is stored with zero seconds, for example 14:05 becomes 14:05:00.
            // NullableTime is set to 00:00:00 here, and OnOk then overwrites it with the real
            // time.
            var dlg = new Android.App.TimePickerDialog(Context, (o, e) => {
                var newTime = new TimeSpan(e.HourOfDay, e.Minute, 0);
                _element.Time = newTime;
                _element.NullableTime = new TimeSpan(0, 0, 0);//NullableTime

                ((IElementController)this._element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }, Hour, Minute, _is24H);
            // -1 and -2 are Android's positive and negative dialog button ids.
            dlg.SetButton(-1, Context.Resources.GetString(Android.Resource.String.Ok), OnOk);
            dlg.SetButton(-2, Context.Resources.GetString(Android.Resource.String.Cancel), OnCancel);
            return dlg;
        }

        void OnCancel(object sender, Android.Content.DialogClickEventArgs e)
        {
            //NullableTime is null
            _element.NullableTime = null;
            // Keeps hour and minute and sets seconds to 30, for example 09:15:00 becomes 09:15:30.
            // OK always stores zero seconds, so Time gets a new value even when the hour and
            // minute are unchanged.
            var time = new TimeSpan(_element.Time.Hours, _element.Time.Minutes, 30);
            _element.Time = time;

            _element.Unfocus();
        }

        void OnOk(object sender, Android.Content.DialogClickEventArgs e)
        {
            // On a TimePickerDialog, OnClick with the positive id runs the time-set callback
            // above. Time is therefore updated before NullableTime copies it.
            var dlg = sender as Android.App.TimePickerDialog;
            dlg?.OnClick(dlg, -1);
            _element.NullableTime = _element.Time;
            _element.Unfocus();
        }


    }
}
