using BraneNix.Lib.Client.Model;
using Plugin.Iconize;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Control
{
    /// <summary>
    /// A footer button face: an icon (Iconize key in IconName) over its title, with a small plus
    /// mark at the icon's corner when IsAddVisible is set. It only draws; the tap is handled by the
    /// view around it (a BorderView with a tap command).
    /// </summary>
    public class IconButton : ContentView
    {
        public static readonly BindableProperty IconNameProperty =
            BindableProperty.Create(nameof(IconName), typeof(string), typeof(IconButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((IconButton)bindable).icon.Text = (string)newValue);

        public static readonly BindableProperty IsAddVisibleProperty =
            BindableProperty.Create(nameof(IsAddVisible), typeof(bool), typeof(IconButton), false,
                propertyChanged: (bindable, oldValue, newValue) => ((IconButton)bindable).addMark.IsVisible = (bool)newValue);

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(IconButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((IconButton)bindable).title.Text = (string)newValue);

        public string IconName
        {
            get => (string)GetValue(IconNameProperty);
            set => SetValue(IconNameProperty, value);
        }

        public bool IsAddVisible
        {
            get => (bool)GetValue(IsAddVisibleProperty);
            set => SetValue(IsAddVisibleProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        private readonly IconLabel icon;
        private readonly IconLabel addMark;
        private readonly Label title;

        public IconButton()
        {
            var size = new FontSizeModel(DeviceUtil.GetPlatform());

            icon = new IconLabel
            {
                TextColor = Color.DimGray,
                FontSize = double.Parse(size.Large) * 1.5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            addMark = new IconLabel
            {
                Text = "fas-plus-circle",
                TextColor = Color.Green,
                FontSize = double.Parse(size.Small),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false
            };
            title = new Label
            {
                TextColor = Color.DimGray,
                FontSize = double.Parse(size.Small),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var iconArea = new Grid { HorizontalOptions = LayoutOptions.Center };
            iconArea.Children.Add(icon);
            iconArea.Children.Add(addMark);

            Content = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 5),
                VerticalOptions = LayoutOptions.Center,
                Children = { iconArea, title }
            };
        }
    }
}
