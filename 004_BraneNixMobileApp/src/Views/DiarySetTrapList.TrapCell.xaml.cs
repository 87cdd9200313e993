/*
 * Builds, in code, the list cell for one trap entry on the DiarySetTrapList page as a horizontal
 * row: a text column showing the location, owner, latest work diary and sensor status, and a
 * narrow column holding two tappable images. GetConverter resolves each value converter by key
 * from the page's resources, falling back to the application's resources, and every binding in
 * CreateTrapGalleryCell goes through it. Most bindings read paths under the row's own item; the
 * three tap commands instead read the list view's BindingContext and receive the row item as their
 * parameter.
 */
using AiForms.Effects;
using FFImageLoading.Forms;
using BraneNix.MobileApp.ViewModels;
using Plugin.Iconize;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class DiarySetTrapList : ContentPage
    {
        /// <summary>
        /// Resolves a converter by key, so the page's own Resources win over
        /// Application.Current.Resources when both define the same key.
        /// </summary>
        private IValueConverter GetConverter(string key)
        {
            // Resources can be null on a page with no local dictionary, so it is checked before
            // TryGetValue.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (IValueConverter)value;
            }
            // On the fallback path the indexer throws KeyNotFoundException for a missing key, and
            // the cast throws InvalidCastException for a resource that is not an IValueConverter,
            // so each key used below must exist in one of the two dictionaries.
            return (IValueConverter)Application.Current.Resources[key];
        }

        /// <summary>
        /// Each call builds a new, independent view tree and wraps it in a ViewCell, so no views
        /// are shared between rows; all displayed values come from bindings resolved against the
        /// cell's BindingContext.
        /// </summary>
        private ViewCell CreateTrapGalleryCell()
        {
            // The root row lays out the info column on the left and the pin column on the right,
            // and the whole row also acts as a tap target.
            var cellLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            // AddCommand.OnProperty switches the tap effect on for this element; without it the
            // command bindings on the next lines have nothing to drive them.
            cellLayout.SetValue(AddCommand.OnProperty, true);
            // The cell's BindingContext is the row item, so the command is read from the list
            // view's BindingContext by naming the list view as the binding source.
            cellLayout.SetBinding(AddCommand.CommandProperty, new Binding("BindingContext.GoWorkDiaryListCommand", source: TrapGalleryBlockListView));
            // The "." path passes the whole row item as the command parameter, so the command
            // learns which trap was tapped.
            cellLayout.SetBinding(AddCommand.CommandParameterProperty, new Binding("."));

            var infoLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(3, 3, 0, 3),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Binding to TrapGalleryItem itself hands the converter the whole object; this binding
            // re-evaluates only when TrapGalleryItem is replaced, not when one of its properties
            // changes.
            infoLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("TrapGalleryItem", converter: GetConverter("TrapLinkColor")));

            var locationLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineHeight = 0.9,
                Margin = new Thickness(0, 3, 0, 0)
            };
            // Font sizes throughout come from the FontSize converter, with the converter parameter
            // naming the size step, here "Medium", for that label.
            locationLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.SetupLocationName", stringFormat: "{0}"));
            locationLabel.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.SetupLocationName", converter: GetConverter("FontSize"), converterParameter: "Medium"));
            infoLayout.Children.Add(locationLabel);

            // The negative top margin pulls the owner row up against the location label to tighten
            // the vertical spacing.
            var ownerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5, -8, 0, 0)
            };
            var ownerLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, -4),
                Padding = new Thickness(0),
                LineHeight = 0.9,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // The TrapType2 converter gets the whole item and the "PlusOwner" parameter; the
            // creator label further down uses the same converter with "creater".
            ownerLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem", converter: GetConverter("TrapType2"), converterParameter: "PlusOwner"));
            ownerLabel.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.OwnerName", converter: GetConverter("FontSize"), converterParameter: "MediumSmall"));
            ownerLayout.Children.Add(ownerLabel);
            infoLayout.Children.Add(ownerLayout);

            // The bordered frame groups the diary block, the no-diary placeholder and the sensor
            // line.
            var diaryFrame = new Frame
            {
                BorderColor = Color.FromRgb(205, 205, 205),
                CornerRadius = 5f,
                Padding = new Thickness(2),
                BackgroundColor = Color.Transparent,
                HasShadow = false
            };
            var frameLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            // Holds everything about the latest work diary: the status line, the date and creator
            // grid, and the memo.
            var diaryLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(5, 0, 0, 2)
            };
            // The block's visibility comes from LastWorkDiary through the WorkDiaryVisible
            // converter with no parameter; the no-diary label and the spacer use the same path and
            // converter with the "reverse" parameter, so which of them appear depends on how that
            // converter treats the parameter.
            diaryLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary", converter: GetConverter("WorkDiaryVisible")));

            var statusLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            var patrolLabel = new Label
            {
                Text = "巡回",
                Margin = new Thickness(0),
                FontAttributes = FontAttributes.Bold
            };
            // The label text is fixed, so this binding only sets its font size.
            patrolLabel.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.LastWorkDiary.EntryDate", converter: GetConverter("FontSize"), converterParameter: "MediumSmall"));
            statusLayout.Children.Add(patrolLabel);

            var trapStatusLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                Margin = new Thickness(5, 0, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            // The trap status goes through the TarpStatusTypeString converter before the "{0}"
            // format is applied to the converted value.
            trapStatusLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.LastWorkDiary.TrapStatus", converter: GetConverter("TarpStatusTypeString"), stringFormat: "{0}"));
            trapStatusLabel.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.LastWorkDiary.TrapStatus", converter: GetConverter("FontSize"), converterParameter: "MediumSmall"));
            statusLayout.Children.Add(trapStatusLabel);

            var photoIcon = new IconLabel
            {
                TextColor = Color.Gray,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(3, 2, 0, 0)
            };
            // The photo icon uses the PhotoIcon converter twice on PhotoIdList: once for the glyph
            // text, and once with "IsVisible" to decide whether the icon shows. The weather icon
            // below follows the same pattern.
            photoIcon.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.LastWorkDiary.PhotoIdList", converter: GetConverter("PhotoIcon")));
            photoIcon.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.LastWorkDiary.PhotoIdList", converter: GetConverter("FontSize"), converterParameter: "Medium"));
            photoIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary.PhotoIdList", converter: GetConverter("PhotoIcon"), converterParameter: "IsVisible"));
            statusLayout.Children.Add(photoIcon);

            var weatherIcon = new IconLabel
            {
                TextColor = Color.Gray,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(3, 2, 0, 0)
            };
            weatherIcon.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.LastWorkDiary.WeatherType", converter: GetConverter("WeatherIcon")));
            weatherIcon.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.LastWorkDiary.WeatherType", converter: GetConverter("FontSize"), converterParameter: "MediumSmall"));
            weatherIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary.WeatherType", converter: GetConverter("WeatherIcon"), converterParameter: "IsVisible"));
            statusLayout.Children.Add(weatherIcon);
            diaryLayout.Children.Add(statusLayout);

            var entryLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            // Zero spacing and padding keep the date and the creator name packed on one line.
            var entryGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // The Auto column sizes to the date text, and the Star column gives the creator label
            // whatever width is left, so only the creator name truncates on narrow rows.
            entryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            entryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var entryDateLabel = new Label
            {
                Margin = new Thickness(0, -8, 5, 0),
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.None
            };
            Grid.SetColumn(entryDateLabel, 0);
            // The format gives a two-digit month and day, then a 24-hour time with two-digit hours
            // and minutes.
            entryDateLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.LastWorkDiary.EntryDate", stringFormat: "{0:MM/dd HH:mm}"));
            entryDateLabel.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.LastWorkDiary.EntryDate", converter: GetConverter("FontSize"), converterParameter: "MediumSmall"));
            entryGrid.Children.Add(entryDateLabel);

            // The negative top margin here and on the date label pulls the grid up under the
            // status line.
            var createrLabel = new Label
            {
                Margin = new Thickness(0, -8, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineHeight = 0.9,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetColumn(createrLabel, 1);
            // The "{0}" string format is applied to the string that TrapType2 returns for the
            // "creater" parameter.
            createrLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem", converter: GetConverter("TrapType2"), converterParameter: "creater", stringFormat: "{0}"));
            createrLabel.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.LastWorkDiary.CreaterName", converter: GetConverter("FontSize"), converterParameter: "MediumSmall"));
            entryGrid.Children.Add(createrLabel);
            entryLayout.Children.Add(entryGrid);
            diaryLayout.Children.Add(entryLayout);

            // With MaxLines 3 and TailTruncation, long memos stop at three lines and end with an
            // ellipsis.
            var memoLabel = new Label
            {
                Margin = new Thickness(8, -8, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineHeight = 0.9,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3
            };
            // The memo passes through the CanselCRLF converter for display, and the visibility
            // binding below uses the same converter with "IsVisible".
            memoLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.LastWorkDiary.Memo", converter: GetConverter("CanselCRLF"), stringFormat: "{0}"));
            memoLabel.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.LastWorkDiary.Memo", converter: GetConverter("FontSize"), converterParameter: "MediumSmall"));
            memoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary.Memo", converter: GetConverter("CanselCRLF"), converterParameter: "IsVisible"));
            diaryLayout.Children.Add(memoLabel);
            frameLayout.Children.Add(diaryLayout);

            // The label text is fixed; only its size and visibility are bound.
            var noDiaryLabel = new Label
            {
                Text = "巡回日誌なし",
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            noDiaryLabel.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.SetupLocationName", converter: GetConverter("FontSize"), converterParameter: "MediumSmall"));
            // Shares the "reverse" visibility binding with the spacer below, so the two show and
            // hide together.
            noDiaryLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary", converter: GetConverter("WorkDiaryVisible"), converterParameter: "reverse"));
            frameLayout.Children.Add(noDiaryLabel);

            // The text is U+3000, a full-width space. It renders as a blank line of the bound font
            // size, padding the frame whenever the placeholder shows.
            var spacerLabel = new Label
            {
                Text = "\u3000",
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            spacerLabel.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.SetupLocationName", converter: GetConverter("FontSize"), converterParameter: "MediumSmall"));
            spacerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary", converter: GetConverter("WorkDiaryVisible"), converterParameter: "reverse"));
            frameLayout.Children.Add(spacerLabel);

            // Sensor line, shown below the diary or the placeholder inside the same frame.
            var senserLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            // The converted SenserStatus is inserted after a fixed prefix by the string format.
            senserLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.SenserStatus", converter: GetConverter("SenserStatus"), stringFormat: "【センサー】{0}"));
            senserLabel.SetBinding(Label.FontSizeProperty, new Binding("TrapGalleryItem.SenserStatus", converter: GetConverter("FontSize"), converterParameter: "Medium"));
            // Visibility is keyed on SenserId rather than SenserStatus, reusing the
            // WorkDiaryVisible converter without a parameter.
            senserLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.SenserId", converter: GetConverter("WorkDiaryVisible")));
            frameLayout.Children.Add(senserLabel);

            diaryFrame.Content = frameLayout;
            infoLayout.Children.Add(diaryFrame);
            cellLayout.Children.Add(infoLayout);

            // Right-hand column stacking two AbsoluteLayouts, one per image, each filling and
            // expanding.
            var pinLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            // Wraps the detail image so it can be pinned to a corner with proportional
            // positioning.
            var detailLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var detailImage = new CachedImage
            {
                WidthRequest = 45,
                HeightRequest = 45,
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 0, 2)
            };
            detailImage.SetBinding(CachedImage.SourceProperty, new Binding("MapPinStatus", converter: GetConverter("MapPin"), converterParameter: "detail"));
            detailImage.SetValue(AddCommand.OnProperty, true);
            detailImage.SetBinding(AddCommand.CommandProperty, new Binding("BindingContext.GoDetailCommand", source: TrapGalleryBlockListView));
            detailImage.SetBinding(AddCommand.CommandParameterProperty, new Binding("."));
            // With PositionProportional, X=1 and Y=1 place the image's right and bottom edges at
            // the layout's right and bottom, and AutoSize keeps the 45x45 request.
            AbsoluteLayout.SetLayoutBounds(detailImage, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(detailImage, AbsoluteLayoutFlags.PositionProportional);
            detailLayout.Children.Add(detailImage);
            pinLayout.Children.Add(detailLayout);

            // Same construction as the detail image above, but this image sits at the top corner
            // and can be hidden.
            var mapPinLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var mapPinImage = new CachedImage
            {
                WidthRequest = 45,
                HeightRequest = 45,
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(0)
            };
            // The same MapPin converter as the detail image, without the "detail" parameter,
            // supplies the pin image.
            mapPinImage.SetBinding(CachedImage.SourceProperty, new Binding("MapPinStatus", converter: GetConverter("MapPin")));
            mapPinImage.SetValue(AddCommand.OnProperty, true);
            // Tapping the pin runs the list view context's ListPinTap command with the row item,
            // separate from the row-wide command on the root layout.
            mapPinImage.SetBinding(AddCommand.CommandProperty, new Binding("BindingContext.ListPinTap", source: TrapGalleryBlockListView));
            mapPinImage.SetBinding(AddCommand.CommandParameterProperty, new Binding("."));
            // Y=0 with PositionProportional anchors this image at the top-right, opposite the
            // bottom-right detail image.
            AbsoluteLayout.SetLayoutBounds(mapPinImage, new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(mapPinImage, AbsoluteLayoutFlags.PositionProportional);
            // The pin's visibility comes from the LocationIsVisibled converter given the whole
            // TrapGalleryItem.
            mapPinImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem", converter: GetConverter("LocationIsVisibled")));
            mapPinLayout.Children.Add(mapPinImage);
            pinLayout.Children.Add(mapPinLayout);

            cellLayout.Children.Add(pinLayout);

            // The finished row becomes the ViewCell's only View, so the root layout's tap command
            // covers the whole cell.
            return new ViewCell
            {
                View = cellLayout
            };
        }
    }
}
