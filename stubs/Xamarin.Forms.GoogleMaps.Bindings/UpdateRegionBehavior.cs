// Stand-in for the Xamarin.Forms.GoogleMaps.Bindings library: a behaviour that moves its map to the bound Region; it shares the map's BindingContext.
using Xamarin.Forms;

namespace Xamarin.Forms.GoogleMaps.Bindings
{
    public class UpdateRegionBehavior : Behavior<Map>
    {
        public static readonly BindableProperty RegionProperty =
            BindableProperty.Create(nameof(Region), typeof(MapSpan), typeof(UpdateRegionBehavior), null,
                propertyChanged: (b, o, n) => ((UpdateRegionBehavior)b).Move());

        public static readonly BindableProperty AnimatedProperty =
            BindableProperty.Create(nameof(Animated), typeof(bool), typeof(UpdateRegionBehavior), false);

        public MapSpan Region
        {
            get => (MapSpan)GetValue(RegionProperty);
            set => SetValue(RegionProperty, value);
        }

        public bool Animated
        {
            get => (bool)GetValue(AnimatedProperty);
            set => SetValue(AnimatedProperty, value);
        }

        // The map this behaviour is attached to, or null.
        public Map AssociatedObject { get; private set; }

        protected override void OnAttachedTo(Map map)
        {
            base.OnAttachedTo(map);
            AssociatedObject = map;
            BindingContext = map.BindingContext;
            map.BindingContextChanged += OnMapBindingContextChanged;
            Move();
        }

        protected override void OnDetachingFrom(Map map)
        {
            map.BindingContextChanged -= OnMapBindingContextChanged;
            AssociatedObject = null;
            BindingContext = null;
            base.OnDetachingFrom(map);
        }

        void OnMapBindingContextChanged(object sender, System.EventArgs e) => BindingContext = AssociatedObject?.BindingContext;

        void Move()
        {
            if (AssociatedObject != null && Region != null)
                AssociatedObject.MoveToRegion(Region, Animated);
        }
    }
}
