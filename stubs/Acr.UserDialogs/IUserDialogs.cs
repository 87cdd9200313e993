// Stand-in for the Acr.UserDialogs library: the dialog service contract as the app calls it.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        void Toast(string message, TimeSpan? dueTime = null);

        void Toast(ToastConfig config);
    }

    // A loading overlay; disposing it hides it.
    public interface IProgressDialog : IDisposable
    {
    }

    public enum MaskType
    {
        None,
        Clear,
        Black,
        Gradient
    }

    public enum ToastPosition
    {
        Top,
        Bottom
    }
}
