// Stand-in for Android's launcher, part of the Xamarin.Forms.Platform.Android stand-in: starts an activity as a tap on the app's icon (or a link) would.
using System;
using System.Threading;
using global::Android.App;
using global::Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public static class AndroidHostRunner
    {
        /// <summary>
        /// Builds the launch Intent (with the extra "data" when given, e.g. "/reguser/key=..."),
        /// creates the activity on the main loop and runs its OnCreate (no saved state) and
        /// OnResume there. Standard input is put behind ConsoleInput first.
        /// </summary>
        public static TActivity Start<TActivity>(Func<TActivity> create, string data = null) where TActivity : Activity
        {
            ConsoleInput.Install();
            var intent = new Intent(Intent.ActionMain);
            if (data != null)
            {
                intent.PutExtra("data", data);
            }
            var instrumentation = new Instrumentation();
            return MainLoop.Invoke(() =>
            {
                TActivity activity = create();
                activity.Intent = intent;
                instrumentation.CallActivityOnCreate(activity, null);
                instrumentation.CallActivityOnResume(activity);
                return activity;
            });
        }

        /// <summary>
        /// Returns once standard input has ended and the main loop is idle with no line left
        /// for a reader, or left unread for a while (no one asked for it).
        /// </summary>
        public static void RunUntilInputEnds()
        {
            int unreadChecks = 0;
            while (true)
            {
                if (MainLoop.TryWaitIdle(1000) && ConsoleInput.Ended)
                {
                    if (ConsoleInput.Unread == 0 || ++unreadChecks > 5)
                    {
                        return;
                    }
                }
                Thread.Sleep(200);
            }
        }
    }
}
