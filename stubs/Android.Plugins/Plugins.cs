// Stand-in for the plugins' Android entry points that the Android head calls: nothing native to set up on the host, so they only keep what they are given.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        // Every permission is granted here: no request waits for this answer.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
            }
        }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        // The camera permission is granted here: no request waits for this answer.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace AiForms.Dialogs
{
    public static class Dialogs
    {
        public static void Init(Activity activity)
        {
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Activity activity)
        {
        }
    }
}

// In Android.App, which the activity imports, so that UserDialogs.Init(activity) is found there.
namespace Android.App
{
    public static class AcrUserDialogsAndroid
    {
        extension(Acr.UserDialogs.UserDialogs)
        {
            public static void Init(Activity activity)
            {
            }
        }
    }
}

namespace Xamarin
{
    public static class FormsGoogleMaps
    {
        public static Xamarin.Forms.GoogleMaps.Android.PlatformConfig Config { get; private set; }

        public static void Init(Activity activity, Bundle bundle, Xamarin.Forms.GoogleMaps.Android.PlatformConfig config)
        {
            Config = config;
        }
    }
}

namespace Plugin.InputKit.Platforms.Droid
{
    public static class Config
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
