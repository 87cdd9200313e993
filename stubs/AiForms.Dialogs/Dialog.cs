// Stand-in for the AiForms.Dialogs library: shows a dialog view for real (its own code runs) and waits for its notifier.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AiForms.Dialogs.Abstractions;

namespace AiForms.Dialogs
{
    public class Dialog : IDialog
    {
        private static readonly List<DialogView> openDialogs = new List<DialogView>();

        public static IDialog Instance { get; } = new Dialog();

        // The dialogs open now, oldest first, so a test can find one and press its buttons.
        public static IReadOnlyList<DialogView> OpenDialogs
        {
            get
            {
                lock (openDialogs)
                {
                    return openDialogs.ToArray();
                }
            }
        }

        // The dialog opened last, or null.
        public static DialogView Current
        {
            get
            {
                lock (openDialogs)
                {
                    return openDialogs.Count == 0 ? null : openDialogs[openDialogs.Count - 1];
                }
            }
        }

        public async Task<bool> ShowAsync<TView>(object viewModel = null) where TView : DialogView
        {
            var view = Activator.CreateInstance<TView>();
            if (viewModel != null)
            {
                view.BindingContext = viewModel;
            }
            var notifier = new TaskDialogNotifier();
            view.DialogNotifier = notifier;
            var name = view.GetType().Name;

            lock (openDialogs)
            {
                openDialogs.Add(view);
            }
            bool result;
            try
            {
                Console.Out.WriteLine($"[Dialog] {name}");
                Console.Out.Flush();
                view.SetUp();
                view.RunPresentationAnimation();

                result = await notifier.Task;

                view.RunDismissalAnimation();
                view.TearDown();
            }
            finally
            {
                lock (openDialogs)
                {
                    openDialogs.Remove(view);
                }
            }
            Console.Out.WriteLine($"[Dialog] {name} closed: {(result ? "OK" : "Cancel")}");
            Console.Out.Flush();
            view.DialogNotifier = null;
            view.Destroy();
            return result;
        }

        private class TaskDialogNotifier : IDialogNotifier
        {
            private readonly TaskCompletionSource<bool> tcs =
                new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            public Task<bool> Task => tcs.Task;

            public void Complete() => tcs.TrySetResult(true);

            public void Cancel() => tcs.TrySetResult(false);
        }
    }
}
