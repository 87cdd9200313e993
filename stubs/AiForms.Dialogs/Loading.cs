// Stand-in for the AiForms.Dialogs library: the loading overlay is printed on the console while the work runs.
using System;
using System.Threading.Tasks;
using AiForms.Dialogs.Abstractions;
using Xamarin.Forms;

namespace AiForms.Dialogs
{
    public class Loading : ILoading
    {
        public static ILoading Instance { get; } = new Loading();

        public async Task StartAsync(Func<IProgress<double>, Task> action, string message = null, bool isCurrentScope = false)
        {
            var text = message ?? Configurations.LoadingConfig.DefaultMessage;
            Console.Out.WriteLine($"[Loading] {text}");
            Console.Out.Flush();
            var progress = new LoadingProgress();
            try
            {
                await action(progress);
            }
            finally
            {
                Console.Out.WriteLine($"[Loading] {text} done");
                Console.Out.Flush();
            }
        }

        // Keeps the last value reported by the work.
        private class LoadingProgress : IProgress<double>
        {
            public double Value { get; private set; }

            public void Report(double value) => Value = value;
        }
    }

    // Process-wide look of the loading overlay.
    public static class Configurations
    {
        public static LoadingConfig LoadingConfig { get; set; } = new LoadingConfig();
    }

    public class LoadingConfig
    {
        public Color IndicatorColor { get; set; } = Color.Default;
        public Color OverlayColor { get; set; } = Color.Default;
        public double Opacity { get; set; } = 0.6;
        public string DefaultMessage { get; set; } = "Loading...";
    }
}
