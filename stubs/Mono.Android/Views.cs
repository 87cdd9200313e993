// Stand-in for Mono.Android's Android.Views, AndroidX.Core (View, Graphics) and Java.Lang: the window, its views and window insets.
using System.Collections.Generic;

namespace Android.Views
{
    public class View
    {
        private readonly List<View> children = new List<View>();

        public View(int id = 0)
        {
            Id = id;
        }

        public int Id { get; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        internal AndroidX.Core.View.IOnApplyWindowInsetsListener InsetsListener { get; set; }

        internal void AddView(View child) => children.Add(child);

        /// <summary>This view or the first descendant with the id, or null.</summary>
        public View FindViewById(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (View child in children)
            {
                View found = child.FindViewById(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }
    }

    /// <summary>An activity's window: a decor view holding the content view (android.R.id.content).</summary>
    public class Window
    {
        public Window()
        {
            DecorView.AddView(new View(Android.Resource.Id.Content));
        }

        public View DecorView { get; } = new View();

        public bool DecorFitsSystemWindows { get; private set; } = true;

        public void SetDecorFitsSystemWindows(bool decorFitsSystemWindows)
        {
            DecorFitsSystemWindows = decorFitsSystemWindows;
        }
    }
}

namespace AndroidX.Core.Graphics
{
    public sealed class Insets
    {
        private Insets(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }

        public static Insets Of(int left, int top, int right, int bottom) => new Insets(left, top, right, bottom);
    }
}

namespace AndroidX.Core.View
{
    using AndroidX.Core.Graphics;

    public interface IOnApplyWindowInsetsListener
    {
        WindowInsetsCompat OnApplyWindowInsets(global::Android.Views.View v, WindowInsetsCompat insets);
    }

    public class WindowInsetsCompat
    {
        // The phone's status bar (24 dp) and navigation bar (48 dp) at density 3.0.
        private static readonly Insets SystemBarInsets = Insets.Of(0, 72, 0, 144);

        public Insets GetInsets(int typeMask) =>
            (typeMask & Type.SystemBars()) != 0 ? SystemBarInsets : Insets.Of(0, 0, 0, 0);

        public static class Type
        {
            public static int SystemBars() => 0x7;
        }
    }

    public static class ViewCompat
    {
        /// <summary>Sets the listener and, the window being shown already, dispatches the window's insets to it.</summary>
        public static void SetOnApplyWindowInsetsListener(global::Android.Views.View v, IOnApplyWindowInsetsListener listener)
        {
            v.InsetsListener = listener;
            listener?.OnApplyWindowInsets(v, new WindowInsetsCompat());
        }
    }
}

namespace Java.Lang
{
    public class Object
    {
    }
}
