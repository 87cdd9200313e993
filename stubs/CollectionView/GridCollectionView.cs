// Stand-in for the AiForms CollectionView library (AiForms.Renderers): a grid list that keeps its bindable properties; SendItemTapped runs ItemTapCommand as a tap on a cell would.
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public enum GridType
    {
        UniformGrid,
    }

    public class GridCollectionView : View
    {
        static BindableProperty Create<T>(string name, T defaultValue) =>
            BindableProperty.Create(name, typeof(T), typeof(GridCollectionView), defaultValue);

        public static readonly BindableProperty ItemsSourceProperty = Create<IEnumerable>(nameof(ItemsSource), null);
        public static readonly BindableProperty ItemTemplateProperty = Create<DataTemplate>(nameof(ItemTemplate), null);
        public static readonly BindableProperty GroupHeaderTemplateProperty = Create<DataTemplate>(nameof(GroupHeaderTemplate), null);
        public static readonly BindableProperty IsGroupingEnabledProperty = Create(nameof(IsGroupingEnabled), false);
        public static readonly BindableProperty ItemTapCommandProperty = Create<ICommand>(nameof(ItemTapCommand), null);
        public static readonly BindableProperty SelectionModeProperty = Create(nameof(SelectionMode), ListViewSelectionMode.Single);
        public static readonly BindableProperty SeparatorColorProperty = Create(nameof(SeparatorColor), Color.Default);
        public static readonly BindableProperty SeparatorVisibilityProperty = Create(nameof(SeparatorVisibility), SeparatorVisibility.Default);
        public static readonly BindableProperty TouchFeedbackColorProperty = Create(nameof(TouchFeedbackColor), Color.Default);
        public static readonly BindableProperty GridTypeProperty = Create(nameof(GridType), GridType.UniformGrid);
        public static readonly BindableProperty PortraitColumnsProperty = Create(nameof(PortraitColumns), 2);
        public static readonly BindableProperty LandscapeColumnsProperty = Create(nameof(LandscapeColumns), 4);
        public static readonly BindableProperty ColumnHeightProperty = Create(nameof(ColumnHeight), 1d);
        public static readonly BindableProperty ColumnSpacingProperty = Create(nameof(ColumnSpacing), 0d);
        public static readonly BindableProperty RowSpacingProperty = Create(nameof(RowSpacing), 0d);
        public static readonly BindableProperty GroupHeaderHeightProperty = Create(nameof(GroupHeaderHeight), 36d);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public ICommand ItemTapCommand { get => (ICommand)GetValue(ItemTapCommandProperty); set => SetValue(ItemTapCommandProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color TouchFeedbackColor { get => (Color)GetValue(TouchFeedbackColorProperty); set => SetValue(TouchFeedbackColorProperty, value); }
        public GridType GridType { get => (GridType)GetValue(GridTypeProperty); set => SetValue(GridTypeProperty, value); }
        public int PortraitColumns { get => (int)GetValue(PortraitColumnsProperty); set => SetValue(PortraitColumnsProperty, value); }
        public int LandscapeColumns { get => (int)GetValue(LandscapeColumnsProperty); set => SetValue(LandscapeColumnsProperty, value); }
        public double ColumnHeight { get => (double)GetValue(ColumnHeightProperty); set => SetValue(ColumnHeightProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double GroupHeaderHeight { get => (double)GetValue(GroupHeaderHeightProperty); set => SetValue(GroupHeaderHeightProperty, value); }

        // Runs ItemTapCommand for the item as a tap on its cell would.
        public void SendItemTapped(object item)
        {
            var command = ItemTapCommand;
            if (command != null && command.CanExecute(item))
                command.Execute(item);
        }
    }
}
