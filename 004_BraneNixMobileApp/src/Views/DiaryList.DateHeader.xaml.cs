/*
 * Builds, in code, the date-header cell template for the diary list: a thin separator above a row
 * with a bold time label and a tappable map button. Each created cell looks up the font-size
 * converter again, and the map button's tap goes to a command on the list view's binding context,
 * passing the header's own item.
 */
using AiForms.Renderers;
using HotTotem.RoundedContentView;
using BraneNix.MobileApp.Control;
using BraneNix.MobileApp.UIHelper;
using Plugin.Iconize;
using Plugin.InputKit.Shared.Controls;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using XamEffects;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class DiaryList : ContentPage
    {
        /// <summary>
        /// Checks the page's resources for "FontSize" first and falls back to the application's
        /// resources only when the page lacks that key. A page entry that isn't an IValueConverter
        /// yields null without trying the fallback. If neither holds the key, null is returned and
        /// the bindings below run with no converter.
        /// </summary>
        private IValueConverter FindFontSizeConverter()
        {
            object value = null;
            if (Resources != null && Resources.TryGetValue("FontSize", out value))
            {
                return value as IValueConverter;
            }
            if (Application.Current != null && Application.Current.Resources != null)
            {
                Application.Current.Resources.TryGetValue("FontSize", out value);
            }
            return value as IValueConverter;
        }

        private DataTemplate CreateDateHeaderTemplate()
        {
            // The factory lambda runs for each cell the list creates, so every cell gets its own
            // view tree and its own converter lookup.
            return new DataTemplate(() =>
            {
                var fontSizeConverter = FindFontSizeConverter();

                var separator = new BoxView
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.LightGray
                };

                var timeLabel = new Label
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    Padding = new Thickness(0),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The font size comes from TimeString passed through the converter, with "Large"
                // as its parameter.
                timeLabel.SetBinding(Label.FontSizeProperty, new Binding("TimeString", converter: fontSizeConverter, converterParameter: "Large"));
                timeLabel.SetBinding(Label.TextProperty, new Binding("TimeString"));

                var mapIcon = new IconLabel
                {
                    StyleId = "MapIcon",
                    FontSize = 23,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Text = "fas-map-marker-alt",
                    TextColor = Color.Tomato,
                    VerticalOptions = LayoutOptions.Center
                };

                var mapLabel = new Label
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    Text = "地図",
                    VerticalOptions = LayoutOptions.Center
                };
                // Uses the same TimeString source as the time label, but passes "Medium" to the
                // converter.
                mapLabel.SetBinding(Label.FontSizeProperty, new Binding("TimeString", converter: fontSizeConverter, converterParameter: "Medium"));

                var mapContent = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Orientation = StackOrientation.Horizontal
                };
                mapContent.Children.Add(mapIcon);
                mapContent.Children.Add(mapLabel);

                // EndAndExpand pushes the button to the far end of the row, after the time label.
                var mapButton = new BorderView
                {
                    StyleId = "touchMap",
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Content = mapContent
                };
                // With GalleryBlockListView as the source, the command is read from the list
                // view's BindingContext rather than from the cell's item. The item itself becomes
                // the command parameter on the next line.
                mapButton.SetBinding(Commands.TapProperty, new Binding("BindingContext.Map", source: GalleryBlockListView));
                mapButton.SetBinding(Commands.TapParameterProperty, new Binding("."));
                // Gives the button gray touch feedback through XamEffects' TouchEffect.
                mapButton.SetValue(TouchEffect.ColorProperty, Color.Gray);

                var headerRow = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0),
                    Orientation = StackOrientation.Horizontal
                };
                headerRow.Children.Add(timeLabel);
                headerRow.Children.Add(mapButton);

                // Spacing 0 keeps the separator directly against the header row.
                var container = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0
                };
                container.Children.Add(separator);
                container.Children.Add(headerRow);

                return new ContentCell
                {
                    View = container
                };
            });
        }
    }
}
