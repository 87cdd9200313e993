// Stand-in for the PanCardView library: the previous/next arrows shown over a cards view; a tap moves the selection of the cards view that holds them.
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public abstract class ArrowControl : ContentView
    {
        public static readonly BindableProperty ToFadeDurationProperty =
            BindableProperty.Create(nameof(ToFadeDuration), typeof(int), typeof(ArrowControl), 0);

        readonly int _step;

        protected ArrowControl(int step)
        {
            _step = step;
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Move) });
        }

        public int ToFadeDuration
        {
            get => (int)GetValue(ToFadeDurationProperty);
            set => SetValue(ToFadeDurationProperty, value);
        }

        void Move()
        {
            if (Parent is CardsView cards && cards.SelectedIndex >= 0)
                cards.SelectedIndex += _step;
        }
    }

    public class LeftArrowControl : ArrowControl
    {
        public LeftArrowControl() : base(-1) { }
    }

    public class RightArrowControl : ArrowControl
    {
        public RightArrowControl() : base(1) { }
    }
}
