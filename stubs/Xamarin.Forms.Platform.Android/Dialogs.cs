// Stand-in for Xamarin.Forms.Platform.Android's alert and action sheet dialogs: printed on standard output, answered on standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal static class Dialogs
    {
        private static readonly object Subscriber = new object();
        private static readonly object ChainLock = new object();
        private static Task chain = Task.CompletedTask;
        private static bool subscribed;

        /// <summary>Listens for the alerts and action sheets pages send (once per process).</summary>
        public static void Subscribe()
        {
            if (subscribed)
            {
                return;
            }
            subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) => Ask(() => Alert(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) => Ask(() => ActionSheet(args)));
        }

        // One dialog at a time, in the order they were opened, read off the main loop; the answer
        // is given on the main loop, as a tap would be.
        private static void Ask(Func<Action> askAndRead)
        {
            lock (ChainLock)
            {
                chain = chain.ContinueWith(_ =>
                {
                    Action answer;
                    try
                    {
                        answer = askAndRead();
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("[Error] " + ex);
                        return;
                    }
                    MainLoop.Post(answer);
                }, TaskScheduler.Default);
            }
        }

        /// <summary>Accepts on the accept text, y, yes, ok or 1, or when input has ended; cancels otherwise.</summary>
        private static Action Alert(AlertArguments args)
        {
            string buttons = args.Accept == null ? args.Cancel : $"{args.Accept}/{args.Cancel}";
            Console.Out.WriteLine($"[Alert] {args.Title}: {args.Message} [{buttons}]");
            Console.Out.Flush();
            string line = Console.In.ReadLine()?.Trim();
            bool accept = line == null
                || (args.Accept != null && string.Equals(line, args.Accept, StringComparison.OrdinalIgnoreCase))
                || new[] { "y", "yes", "ok", "1" }.Contains(line.ToLowerInvariant());
            bool result = accept && args.Accept != null;
            Console.Out.WriteLine($"[Alert] -> {(result ? args.Accept : args.Cancel)}");
            Console.Out.Flush();
            return () => args.SetResult(result);
        }

        /// <summary>Takes an option by its number or its text; anything else, or the end of input, cancels.</summary>
        private static Action ActionSheet(ActionSheetArguments args)
        {
            var options = new List<string>(args.Buttons?.Where(b => b != null) ?? Enumerable.Empty<string>());
            if (args.Destruction != null)
            {
                options.Add(args.Destruction);
            }
            if (args.Cancel != null)
            {
                options.Add(args.Cancel);
            }
            Console.Out.WriteLine($"[ActionSheet] {args.Title}");
            for (int i = 0; i < options.Count; i++)
            {
                Console.Out.WriteLine($"  {i + 1}) {options[i]}");
            }
            Console.Out.Flush();
            string line = Console.In.ReadLine()?.Trim();
            string choice = args.Cancel;
            if (line != null)
            {
                choice = int.TryParse(line, out int number) && number >= 1 && number <= options.Count
                    ? options[number - 1]
                    : options.FirstOrDefault(o => string.Equals(o, line, StringComparison.OrdinalIgnoreCase)) ?? args.Cancel;
            }
            Console.Out.WriteLine($"[ActionSheet] -> {choice}");
            Console.Out.Flush();
            return () => args.SetResult(choice);
        }
    }
}
