// Stand-in for the phone's user, part of Xamarin.Forms.Platform.Android: the answers come from standard input, one line each.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Standard input as every reader here sees it (Console.In): a pump reads the lines ahead, so
    /// it is known when input has ended, and so that a reader waiting for a line (the user being
    /// asked) can be told from work still running.
    /// </summary>
    public sealed class ConsoleInput : TextReader
    {
        private static readonly object InstallLock = new object();
        private static ConsoleInput current;
        private static TextReader installedIn;
        private static int waiting;

        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        private ConsoleInput(TextReader source)
        {
            new Thread(() =>
            {
                string line;
                while ((line = source.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true, Name = "stdin" }.Start();
        }

        /// <summary>Readers now waiting for a line.</summary>
        public static int Waiting => Volatile.Read(ref waiting);

        /// <summary>True once standard input has ended.</summary>
        public static bool Ended => current?.lines.IsAddingCompleted == true;

        /// <summary>Lines read ahead that no one has taken yet.</summary>
        public static int Unread => current?.lines.Count ?? 0;

        /// <summary>Puts the broker in front of the present Console.In (again, after Console.SetIn).</summary>
        public static void Install()
        {
            lock (InstallLock)
            {
                if (ReferenceEquals(Console.In, installedIn))
                {
                    return;
                }
                current = new ConsoleInput(Console.In);
                Console.SetIn(current);
                installedIn = Console.In;
            }
        }

        /// <summary>The next line, or null when input has ended.</summary>
        public override string ReadLine()
        {
            Interlocked.Increment(ref waiting);
            try
            {
                return lines.TryTake(out string line, Timeout.Infinite) ? line : null;
            }
            finally
            {
                Interlocked.Decrement(ref waiting);
            }
        }
    }
}
