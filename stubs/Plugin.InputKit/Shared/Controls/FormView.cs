// Stand-in for the Plugin.InputKit library: a form whose IsValidated tells (to its binding source) whether every AdvancedEntry inside it is valid.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class FormView : StackLayout
    {
        public static readonly BindableProperty IsValidatedProperty =
            BindableProperty.Create(nameof(IsValidated), typeof(bool), typeof(FormView), false, BindingMode.OneWayToSource);

        public FormView()
        {
            DescendantAdded += (s, e) => Revalidate();
            DescendantRemoved += (s, e) => Revalidate();
        }

        public bool IsValidated
        {
            get => (bool)GetValue(IsValidatedProperty);
            set => SetValue(IsValidatedProperty, value);
        }

        public void Revalidate()
        {
            IsValidated = Entries(this).All(entry => entry.IsValidated);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Revalidate();
        }

        // Called by an entry when one of its values changes: the nearest enclosing form checks again.
        internal static void RevalidateAround(Element element)
        {
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is FormView form)
                {
                    form.Revalidate();
                    return;
                }
            }
        }

        static IEnumerable<AdvancedEntry> Entries(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is AdvancedEntry entry)
                    yield return entry;
                foreach (var inner in Entries(child))
                    yield return inner;
            }
        }
    }
}
