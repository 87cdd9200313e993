// Stand-in for Mono.Android's Android.App: the activity and its lifecycle, the application context and the picker dialogs.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Context
    {
        private ContentResolver contentResolver;

        /// <summary>The Intent that started the activity (set by whoever launches it).</summary>
        public Intent Intent { get; set; } = new Intent();

        public ContentResolver ContentResolver => contentResolver ??= new ContentResolver();

        public Window Window { get; } = new Window();

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    /// <summary>Drives an activity through its lifecycle, as the system does.</summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);

        public void CallActivityOnResume(Activity activity) => activity.OnResume();
    }

    public class Application : Context
    {
        /// <summary>The application's context, shared by the whole process.</summary>
        public static Context Context { get; } = new Application();
    }

    public class AlertDialog : IDialogInterface
    {
        private readonly System.Collections.Generic.Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new();

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttons[whichButton] = (text, handler);
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        private readonly EventHandler<DateSetEventArgs> callBack;

        // month is 0-based, as on Android.
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
        {
            this.callBack = callBack;
            DatePicker = new Android.Widget.DatePicker { DateTime = new DateTime(year, monthOfYear + 1, dayOfMonth) };
        }

        public Android.Widget.DatePicker DatePicker { get; }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        private readonly EventHandler<TimeSetEventArgs> callBack;
        private readonly int hourOfDay;
        private readonly int minute;

        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView)
        {
            this.callBack = callBack;
            this.hourOfDay = hourOfDay;
            this.minute = minute;
        }

        /// <summary>The dialog's own button handling: the positive button (-1) reports the time shown.</summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            if (which == -1)
            {
                callBack?.Invoke(this, new TimeSetEventArgs(hourOfDay, minute));
            }
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }
}

namespace Android.Widget
{
    public class DatePicker
    {
        public DateTime DateTime { get; set; }
    }
}
