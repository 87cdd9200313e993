// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Net: contexts, intents, content resolver and the manifest enums.
using System;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        private static readonly Resources SharedResources = new Resources();

        public virtual Resources Resources => SharedResources;

        /// <summary>No other app runs here: an ACTION_VIEW of an address prints it, as the browser would open it.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionView && intent.Data != null)
            {
                Console.Out.WriteLine($"[Browser] {intent.Data}");
            }
            else
            {
                Console.Out.WriteLine($"[Intent] {intent.Action}");
            }
            Console.Out.Flush();
        }
    }

    public class ContentResolver
    {
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        /// <summary>The extras put on the intent, or null when there are none.</summary>
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            Extras ??= new Bundle();
            Extras.PutString(name, value);
            return this;
        }
    }

    public interface IDialogInterface
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}
