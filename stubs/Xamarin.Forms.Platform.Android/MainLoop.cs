// Stand-in for the Android main (UI) thread of Xamarin.Forms.Platform.Android: one dedicated thread that runs posted work in order.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The main loop: Device.BeginInvokeOnMainThread, timers, awaits started on it and the
    /// activity's lifecycle all run here, one at a time. Tests use Invoke and WaitIdle.
    /// </summary>
    public static class MainLoop
    {
        private const int QuietMs = 300;
        private const int StallMs = 3000;

        private static readonly BlockingCollection<(SendOrPostCallback Callback, object State)> Queue =
            new BlockingCollection<(SendOrPostCallback, object)>();
        private static readonly LoopContext Context = new LoopContext();
        private static readonly Thread Thread;
        private static int queued;
        private static int asyncVoids;
        private static long lastActivity = Environment.TickCount64;

        static MainLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public static SynchronizationContext SynchronizationContext => Context;

        public static bool IsMainThread => Thread.CurrentThread == Thread;

        /// <summary>Runs the action on the main loop later, after the work posted before it.</summary>
        public static void Post(Action action) => Context.Post(_ => action(), null);

        /// <summary>Runs the action on the main loop and waits for it.</summary>
        public static void Invoke(Action action) => RunAndWait<object>(() =>
        {
            action();
            return null;
        });

        /// <summary>Runs the function on the main loop and waits for its result.</summary>
        public static T Invoke<T>(Func<T> function) => RunAndWait(function);

        /// <summary>Starts the asynchronous function on the main loop and waits until its task ends.</summary>
        public static void Invoke(Func<Task> function) => Wait(RunAndWait(function));

        /// <summary>Starts the asynchronous function on the main loop and waits for its result.</summary>
        public static T Invoke<T>(Func<Task<T>> function) => Wait(RunAndWait(function));

        private static T RunAndWait<T>(Func<T> function)
        {
            if (IsMainThread)
            {
                return function();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return Wait(done.Task);
        }

        private static void Wait(Task task)
        {
            if (IsMainThread && !task.IsCompleted)
            {
                throw new InvalidOperationException("Waiting on the main loop for work that runs on it would never end.");
            }
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until the main loop is idle: nothing queued, nothing run for a short quiet time,
        /// and no async void method started on it (an event handler, a command, OnResume) still
        /// running, unless it waits for the user (standard input) or has made no progress for a
        /// few seconds. Throws TimeoutException when that does not happen in time.
        /// </summary>
        public static void WaitIdle(int timeoutMs = 10000)
        {
            if (!TryWaitIdle(timeoutMs))
            {
                throw new TimeoutException($"The main loop did not become idle within {timeoutMs} ms ({Volatile.Read(ref queued)} queued, {Volatile.Read(ref asyncVoids)} async methods running).");
            }
        }

        public static bool TryWaitIdle(int timeoutMs)
        {
            if (IsMainThread)
            {
                throw new InvalidOperationException("WaitIdle cannot be called on the main loop.");
            }
            long deadline = Environment.TickCount64 + timeoutMs;
            while (!IsIdle())
            {
                if (Environment.TickCount64 > deadline)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        private static bool IsIdle()
        {
            if (Volatile.Read(ref queued) > 0)
            {
                return false;
            }
            long quiet = Environment.TickCount64 - Interlocked.Read(ref lastActivity);
            return quiet >= QuietMs
                && (Volatile.Read(ref asyncVoids) == 0 || ConsoleInput.Waiting > 0 || quiet >= StallMs);
        }

        private static T Wait<T>(Task<T> task)
        {
            Wait((Task)task);
            return task.Result;
        }

        private static void Run()
        {
            foreach (var (callback, state) in Queue.GetConsumingEnumerable())
            {
                SynchronizationContext.SetSynchronizationContext(Context);
                Interlocked.Exchange(ref lastActivity, Environment.TickCount64);
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    // As an unhandled exception on Android's main thread would be reported.
                    Console.Error.WriteLine("[Error] " + ex);
                }
                finally
                {
                    Interlocked.Exchange(ref lastActivity, Environment.TickCount64);
                    Interlocked.Decrement(ref queued);
                }
            }
        }

        private sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref queued);
                Queue.Add((d, state));
            }

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;

            // Called by async void methods started on the loop, when they start and when they end.
            public override void OperationStarted() => Interlocked.Increment(ref asyncVoids);

            public override void OperationCompleted() => Interlocked.Decrement(ref asyncVoids);
        }
    }
}
