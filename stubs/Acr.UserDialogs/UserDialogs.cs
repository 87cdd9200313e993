// Stand-in for the Acr.UserDialogs library: toasts and loading overlays are printed on the console.
using System;

namespace Acr.UserDialogs
{
    // The shared service. Init(activity) is Android's part and lives with the Android host stand-in.
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();
    }

    public class UserDialogsImpl : IUserDialogs
    {
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ConsoleProgressDialog(title);
            if (show)
            {
                dialog.Show();
            }
            return dialog;
        }

        public void Toast(string message, TimeSpan? dueTime = null)
        {
            var config = new ToastConfig(message);
            if (dueTime.HasValue)
            {
                config.SetDuration(dueTime.Value);
            }
            Toast(config);
        }

        public void Toast(ToastConfig config)
        {
            Console.Out.WriteLine($"[Toast] {config.Message} ({config.Duration.TotalSeconds:0.#}s, {config.Position})");
            Console.Out.Flush();
        }

        private class ConsoleProgressDialog : IProgressDialog
        {
            private readonly string title;
            private bool showing;

            public ConsoleProgressDialog(string title)
            {
                this.title = title;
            }

            public void Show()
            {
                showing = true;
                Console.Out.WriteLine($"[Loading] {title}");
                Console.Out.Flush();
            }

            public void Dispose()
            {
                if (!showing)
                {
                    return;
                }
                showing = false;
                Console.Out.WriteLine($"[Loading] {title} done");
                Console.Out.Flush();
            }
        }
    }
}
