// Stand-in for the AiForms.Dialogs library: the base of the app's dialog views, with the look set in XAML and its lifecycle hooks.
using Xamarin.Forms;

namespace AiForms.Dialogs.Abstractions
{
    public class DialogView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(DialogView), 0f);
        public static readonly BindableProperty OffsetXProperty =
            BindableProperty.Create(nameof(OffsetX), typeof(int), typeof(DialogView), 0);
        public static readonly BindableProperty OffsetYProperty =
            BindableProperty.Create(nameof(OffsetY), typeof(int), typeof(DialogView), 0);
        public static readonly BindableProperty UseCurrentPageLocationProperty =
            BindableProperty.Create(nameof(UseCurrentPageLocation), typeof(bool), typeof(DialogView), false);
        public static readonly BindableProperty VerticalLayoutAlignmentProperty =
            BindableProperty.Create(nameof(VerticalLayoutAlignment), typeof(LayoutAlignment), typeof(DialogView), LayoutAlignment.Center);
        public static readonly BindableProperty HorizontalLayoutAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalLayoutAlignment), typeof(LayoutAlignment), typeof(DialogView), LayoutAlignment.Center);
        public static readonly BindableProperty IsCanceledOnTouchOutsideProperty =
            BindableProperty.Create(nameof(IsCanceledOnTouchOutside), typeof(bool), typeof(DialogView), true);
        public static readonly BindableProperty OverlayColorProperty =
            BindableProperty.Create(nameof(OverlayColor), typeof(Color), typeof(DialogView), Color.FromRgba(0, 0, 0, 0.5));

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public int OffsetX
        {
            get => (int)GetValue(OffsetXProperty);
            set => SetValue(OffsetXProperty, value);
        }

        public int OffsetY
        {
            get => (int)GetValue(OffsetYProperty);
            set => SetValue(OffsetYProperty, value);
        }

        public bool UseCurrentPageLocation
        {
            get => (bool)GetValue(UseCurrentPageLocationProperty);
            set => SetValue(UseCurrentPageLocationProperty, value);
        }

        public LayoutAlignment VerticalLayoutAlignment
        {
            get => (LayoutAlignment)GetValue(VerticalLayoutAlignmentProperty);
            set => SetValue(VerticalLayoutAlignmentProperty, value);
        }

        public LayoutAlignment HorizontalLayoutAlignment
        {
            get => (LayoutAlignment)GetValue(HorizontalLayoutAlignmentProperty);
            set => SetValue(HorizontalLayoutAlignmentProperty, value);
        }

        public bool IsCanceledOnTouchOutside
        {
            get => (bool)GetValue(IsCanceledOnTouchOutsideProperty);
            set => SetValue(IsCanceledOnTouchOutsideProperty, value);
        }

        public Color OverlayColor
        {
            get => (Color)GetValue(OverlayColorProperty);
            set => SetValue(OverlayColorProperty, value);
        }

        // Set by Dialog.ShowAsync while the dialog is open; Complete answers true, Cancel false.
        public IDialogNotifier DialogNotifier { get; internal set; }

        // Called before the dialog is shown (BindingContext is already set).
        public virtual void SetUp() { }

        // Called after the dialog has closed.
        public virtual void TearDown() { }

        public virtual void RunPresentationAnimation() { }

        public virtual void RunDismissalAnimation() { }

        // Called last, when the dialog is thrown away.
        public virtual void Destroy() { }
    }

    public interface IDialogNotifier
    {
        void Complete();

        void Cancel();
    }

    public interface IDialog
    {
        System.Threading.Tasks.Task<bool> ShowAsync<TView>(object viewModel = null) where TView : DialogView;
    }

    public interface ILoading
    {
        System.Threading.Tasks.Task StartAsync(System.Func<System.IProgress<double>, System.Threading.Tasks.Task> action, string message = null, bool isCurrentScope = false);
    }
}
