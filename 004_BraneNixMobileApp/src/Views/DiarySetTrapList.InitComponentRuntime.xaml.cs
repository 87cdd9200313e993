/*
 * Builds the page's visual tree from its XAML at runtime, then fills each element field by looking
 * up the element's name in the page's name scope.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;
namespace BraneNix.MobileApp.Views {
    public partial class DiarySetTrapList : global::Xamarin.Forms.ContentPage {
        private void __InitComponentRuntime() {
            // This must run first, because the name lookups below only find elements after the
            // XAML has created them.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::BraneNix.MobileApp.Views.DiarySetTrapList));
            iconImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconLabel>(this, "iconImage");
            DEMapAbs = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.AbsoluteLayout>(this, "DEMapAbs");
            gmap = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.GoogleMaps.Map>(this, "gmap");
            // This map behavior is looked up by name just like the visual elements.
            mapBehavior = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.GoogleMaps.Bindings.UpdateRegionBehavior>(this, "mapBehavior");
            btnMapSelect1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "btnMapSelect1");
            btnMapSelect2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Iconize.IconButton>(this, "btnMapSelect2");
            // Each name string must match the element's name in the XAML exactly.
            TrapGalleryBlockListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "TrapGalleryBlockListView");
        }
    }
}
