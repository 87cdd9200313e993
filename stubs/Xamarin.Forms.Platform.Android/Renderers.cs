// Stand-in for Xamarin.Forms.Platform.Android's date and time picker renderers: the element they render and the dialog they open.
using System;
using global::Android.App;
using global::Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class DatePickerRenderer
    {
        private Xamarin.Forms.DatePicker element;

        public DatePickerRenderer(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public void SetElement(Xamarin.Forms.DatePicker newElement)
        {
            var oldElement = element;
            element = newElement;
            OnElementChanged(new ElementChangedEventArgs<Xamarin.Forms.DatePicker>(oldElement, newElement));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
        }

        // month is 0-based, as on Android.
        protected virtual DatePickerDialog CreateDatePickerDialog(int year, int month, int day) =>
            new DatePickerDialog(Context, (o, e) => element.Date = e.Date, year, month, day);
    }

    public class TimePickerRenderer
    {
        private Xamarin.Forms.TimePicker element;

        public TimePickerRenderer(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public void SetElement(Xamarin.Forms.TimePicker newElement)
        {
            var oldElement = element;
            element = newElement;
            OnElementChanged(new ElementChangedEventArgs<Xamarin.Forms.TimePicker>(oldElement, newElement));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
        }

        protected virtual TimePickerDialog CreateTimePickerDialog(int hours, int minutes) =>
            new TimePickerDialog(Context, (o, e) => element.Time = new TimeSpan(e.HourOfDay, e.Minute, 0), hours, minutes, false);
    }
}
