// Stand-in for the Acr.UserDialogs library: a toast's text, time and look (defaults are shared).
using System;
using System.Drawing;

namespace Acr.UserDialogs
{
    public class ToastConfig
    {
        public static ToastPosition DefaultPosition { get; set; } = ToastPosition.Bottom;
        public static Color? DefaultBackgroundColor { get; set; }
        public static Color? DefaultMessageTextColor { get; set; }

        public string Message { get; set; }
        public TimeSpan Duration { get; set; }
        public ToastPosition Position { get; set; }
        public Color? BackgroundColor { get; set; }
        public Color? MessageTextColor { get; set; }

        public ToastConfig(string message)
        {
            Message = message;
            Duration = TimeSpan.FromSeconds(2.5);
            Position = DefaultPosition;
            BackgroundColor = DefaultBackgroundColor;
            MessageTextColor = DefaultMessageTextColor;
        }

        public ToastConfig SetDuration(TimeSpan duration)
        {
            Duration = duration;
            return this;
        }
    }
}
