// Stand-in for the PanCardView library: a cards view that keeps its items and selection (the selection always names an item while there are items) and shows the selected item's view built from ItemTemplate.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CardsView), null,
                propertyChanged: (b, o, n) => ((CardsView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView), null,
                propertyChanged: (b, o, n) => ((CardsView)b).ShowCurrent());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CardsView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CardsView)b).OnSelectedItemChanged());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CardsView)b).OnSelectedIndexChanged());

        public static readonly BindableProperty SlideShowDurationProperty =
            BindableProperty.Create(nameof(SlideShowDuration), typeof(int), typeof(CardsView), 0);

        bool _syncing;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public int SlideShowDuration
        {
            get => (int)GetValue(SlideShowDurationProperty);
            set => SetValue(SlideShowDurationProperty, value);
        }

        // The view built from ItemTemplate for the selected item (first child), or null.
        public View CurrentView { get; private set; }

        List<object> Items => ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            Select(SelectedItem, SelectedIndex);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Select(SelectedItem, SelectedIndex);

        void OnSelectedItemChanged()
        {
            if (!_syncing)
                Select(SelectedItem, SelectedIndex);
        }

        void OnSelectedIndexChanged()
        {
            if (!_syncing)
                Select(null, SelectedIndex);
        }

        // Selects the item when it is in the list, else the item at the index (kept within the list).
        void Select(object item, int index)
        {
            var items = Items;
            var found = item == null ? -1 : items.IndexOf(item);
            if (found < 0)
                found = items.Count == 0 ? -1 : System.Math.Min(System.Math.Max(index, 0), items.Count - 1);
            _syncing = true;
            try
            {
                SelectedIndex = found;
                SelectedItem = found < 0 ? null : items[found];
            }
            finally
            {
                _syncing = false;
            }
            ShowCurrent();
        }

        void ShowCurrent()
        {
            if (CurrentView != null)
                Children.Remove(CurrentView);
            CurrentView = null;
            var item = SelectedItem;
            if (item == null || ItemTemplate == null)
                return;
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template.CreateContent();
            CurrentView = content as View ?? (content as ViewCell)?.View;
            if (CurrentView == null)
                return;
            CurrentView.BindingContext = item;
            SetLayoutFlags(CurrentView, AbsoluteLayoutFlags.All);
            SetLayoutBounds(CurrentView, new Rectangle(0, 0, 1, 1));
            Children.Insert(0, CurrentView);
        }
    }

    public class CarouselView : CardsView
    {
    }
}
