/*
 * Builds, in code, the view for each row of this page's ListView: the setup location, an owner
 * line, a framed summary of the last work diary, a sensor line and two map pin images on the
 * right. LoadDataTemplate assembles the view tree and binds its labels, icons and images to paths
 * under the row item. Converters come by key from GetConverter, which looks in the owning page's
 * resources first and then in the application's. Every font size goes through FontSizeBinding,
 * which pairs a bound value with a named size for the shared FontSize converter. Tap commands bind
 * against the page's named ListView, so they reach the list's binding context rather than the row
 * item, and the row item itself travels as the command parameter.
 */
using AiForms.Effects;
using FFImageLoading.Forms;
using Plugin.Iconize;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Views
{
    public partial class DiarySetTrapSelect : ContentPage
    {
        private sealed class TrapCellTemplate
        {
            /// <summary>
            /// Kept so the template can reach the page's named ListView and its resource
            /// dictionary. The class holds no other state, so one instance can produce any number
            /// of cells.
            /// </summary>
            private readonly DiarySetTrapSelect page;

            public TrapCellTemplate(DiarySetTrapSelect page)
            {
                this.page = page;
            }

            /// <summary>
            /// Each call builds a complete, separate view tree. Returning object matches the
            /// Func&lt;object&gt; factory that a Xamarin.Forms DataTemplate takes. The row is
            /// horizontal: a text block on the left that fills the width, and a pin column on the
            /// right.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Looked up by name so that commands can bind to the ListView's BindingContext
                // instead of the row item. The name has to resolve in the page's name scope when
                // this runs, or the command bindings below have no source to read from.
                var listView = page.FindByName<ListView>("TrapGalleryBlockListView");

                var root = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Enabling the AiForms.Effects AddCommand effect makes the whole row a tap target.
                // The command and its parameter are bound on the next two lines.
                root.SetValue(AddCommand.OnProperty, (bool?)true);
                // The path starts at the ListView and goes through its BindingContext, so a tap on
                // the row runs that context's GoWorkDiaryListCommand. The "." binding passes the
                // row item itself as the parameter.
                root.SetBinding(AddCommand.CommandProperty, new Binding("BindingContext.GoWorkDiaryListCommand", source: listView));
                root.SetBinding(AddCommand.CommandParameterProperty, new Binding("."));

                var trapBlock = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(3.0, 3.0, 0.0, 3.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The TrapLinkColor converter receives the whole TrapGalleryItem, not a single
                // property, so it can choose the background from any of the item's fields.
                trapBlock.SetBinding(VisualElement.BackgroundColorProperty, new Binding("TrapGalleryItem", converter: GetConverter("TrapLinkColor")));

                var locationLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineHeight = 0.9,
                    Margin = new Thickness(0.0, 3.0, 0.0, 0.0)
                };
                // The "{0}" format turns a non-string value into text through its ToString.
                locationLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.SetupLocationName", stringFormat: "{0}"));
                // The location name is only the input to the FontSize converter. The size name
                // "Medium" arrives as the converter parameter.
                locationLabel.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.SetupLocationName", "Medium"));
                trapBlock.Children.Add(locationLabel);

                // The -8 top margin pulls the owner row up under the location label.
                var ownerRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(5.0, -8.0, 0.0, 0.0)
                };
                var ownerLabel = new Label
                {
                    Margin = new Thickness(0.0, 0.0, 0.0, -4.0),
                    Padding = new Thickness(0.0),
                    LineHeight = 0.9,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // The converter receives the whole item, and "PlusOwner" selects its output. The
                // creator label further down uses the same TrapType2 converter with "creater".
                ownerLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem", converter: GetConverter("TrapType2"), converterParameter: "PlusOwner"));
                ownerLabel.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.OwnerName", "MediumSmall"));
                ownerRow.Children.Add(ownerLabel);
                trapBlock.Children.Add(ownerRow);

                // Framed box that stacks three things vertically in diaryArea: the diary summary,
                // the no-diary labels and the sensor line.
                var diaryFrame = new Frame
                {
                    BorderColor = new Color(
                        0.8039215803146362,
                        0.8039215803146362,
                        0.8039215803146362,
                        1.0),
                    CornerRadius = 5.0f,
                    Padding = new Thickness(2.0),
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                var diaryArea = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(0.0),
                    Padding = new Thickness(0.0)
                };

                var lastDiary = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(5.0, 0.0, 0.0, 2.0)
                };
                // Visibility comes from the WorkDiaryVisible converter applied to LastWorkDiary.
                // The no-diary label and the spacer bind the same path and converter with
                // "reverse", so both groups switch on one value.
                lastDiary.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary", converter: GetConverter("WorkDiaryVisible")));

                var statusRow = new StackLayout { Orientation = StackOrientation.Horizontal };

                // Fixed caption. Only its font size is bound, and that binding is keyed on the
                // diary's EntryDate.
                var patrolLabel = new Label
                {
                    Text = "巡回",
                    Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
                    FontAttributes = FontAttributes.Bold
                };
                patrolLabel.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.LastWorkDiary.EntryDate", "MediumSmall"));
                statusRow.Children.Add(patrolLabel);

                var trapStatusLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    Margin = new Thickness(5.0, 0.0, 0.0, 0.0),
                    FontAttributes = FontAttributes.Bold
                };
                // The converter key TarpStatusTypeString is used as it stands. Its result fills
                // the label, which does not wrap.
                trapStatusLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.LastWorkDiary.TrapStatus", converter: GetConverter("TarpStatusTypeString"), stringFormat: "{0}"));
                trapStatusLabel.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.LastWorkDiary.TrapStatus", "MediumSmall"));
                statusRow.Children.Add(trapStatusLabel);

                var photoIcon = new IconLabel
                {
                    TextColor = Color.Gray,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0.0),
                    Margin = new Thickness(3.0, 2.0, 0.0, 0.0)
                };
                // PhotoIcon is bound twice on PhotoIdList. With no parameter it supplies the icon
                // text, and with "IsVisible" it decides whether the icon shows at all. The weather
                // icon below follows the same two-binding pattern on WeatherType.
                photoIcon.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.LastWorkDiary.PhotoIdList", converter: GetConverter("PhotoIcon")));
                photoIcon.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.LastWorkDiary.PhotoIdList", "Medium"));
                photoIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary.PhotoIdList", converter: GetConverter("PhotoIcon"), converterParameter: "IsVisible"));
                statusRow.Children.Add(photoIcon);

                var weatherIcon = new IconLabel
                {
                    TextColor = Color.Gray,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0.0),
                    Margin = new Thickness(3.0, 2.0, 0.0, 0.0)
                };
                weatherIcon.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.LastWorkDiary.WeatherType", converter: GetConverter("WeatherIcon")));
                weatherIcon.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.LastWorkDiary.WeatherType", "MediumSmall"));
                weatherIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary.WeatherType", converter: GetConverter("WeatherIcon"), converterParameter: "IsVisible"));
                statusRow.Children.Add(weatherIcon);

                lastDiary.Children.Add(statusRow);

                var dateRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Column 0 sizes itself to the date, and column 1 takes the rest of the width as a
                // star column. The date therefore stays whole, while the creator name truncates at
                // its tail in the space that is left.
                var dateGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) }
                    },
                    RowSpacing = 0.0,
                    ColumnSpacing = 0.0,
                    Margin = new Thickness(0.0),
                    Padding = new Thickness(0.0)
                };

                var entryDateLabel = new Label
                {
                    Margin = new Thickness(0.0, -8.0, 5.0, 0.0),
                    LineBreakMode = LineBreakMode.NoWrap,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontAttributes = FontAttributes.None
                };
                Grid.SetColumn(entryDateLabel, 0);
                // The custom format gives a two-digit month and day joined by a slash, then hours
                // on a 24-hour clock and minutes. The year and the seconds are dropped.
                entryDateLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.LastWorkDiary.EntryDate", stringFormat: "{0:MM/dd HH:mm}"));
                entryDateLabel.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.LastWorkDiary.EntryDate", "MediumSmall"));
                dateGrid.Children.Add(entryDateLabel);

                var createrLabel = new Label
                {
                    Margin = new Thickness(0.0, -8.0, 0.0, 0.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineHeight = 0.9,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                Grid.SetColumn(createrLabel, 1);
                // Like the owner label, the whole item goes to TrapType2, here with the "creater"
                // parameter. The font size, however, is keyed on LastWorkDiary.CreaterName.
                createrLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem", converter: GetConverter("TrapType2"), converterParameter: "creater", stringFormat: "{0}"));
                createrLabel.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.LastWorkDiary.CreaterName", "MediumSmall"));
                dateGrid.Children.Add(createrLabel);

                dateRow.Children.Add(dateGrid);
                lastDiary.Children.Add(dateRow);

                // MaxLines 3 with TailTruncation caps the memo at three lines and cuts the last
                // one off at its tail.
                var memoLabel = new Label
                {
                    Margin = new Thickness(8.0, -8.0, 0.0, 0.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineHeight = 0.9,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 3
                };
                // CanselCRLF is applied to the memo text here. With "IsVisible", the same
                // converter also drives the label's visibility two lines below.
                memoLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.LastWorkDiary.Memo", converter: GetConverter("CanselCRLF"), stringFormat: "{0}"));
                memoLabel.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.LastWorkDiary.Memo", "MediumSmall"));
                memoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary.Memo", converter: GetConverter("CanselCRLF"), converterParameter: "IsVisible"));
                lastDiary.Children.Add(memoLabel);

                diaryArea.Children.Add(lastDiary);

                var noDiaryLabel = new Label
                {
                    Text = "巡回日誌なし",
                    LineBreakMode = LineBreakMode.WordWrap,
                    Margin = new Thickness(5.0, 0.0, 0.0, 0.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontAttributes = FontAttributes.Bold
                };
                // The text is fixed, but the FontSize converter still needs a bound input, so this
                // label binds SetupLocationName. The spacer below does the same.
                noDiaryLabel.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.SetupLocationName", "MediumSmall"));
                noDiaryLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary", converter: GetConverter("WorkDiaryVisible"), converterParameter: "reverse"));
                diaryArea.Children.Add(noDiaryLabel);

                // A single ideographic space, U+3000, gives the label one line of height without
                // visible text. It shares the no-diary label's visibility binding, so both labels
                // appear together.
                var spacerLabel = new Label
                {
                    Text = "\u3000",
                    LineBreakMode = LineBreakMode.WordWrap,
                    Margin = new Thickness(5.0, 0.0, 0.0, 0.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontAttributes = FontAttributes.Bold
                };
                spacerLabel.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.SetupLocationName", "MediumSmall"));
                spacerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.LastWorkDiary", converter: GetConverter("WorkDiaryVisible"), converterParameter: "reverse"));
                diaryArea.Children.Add(spacerLabel);

                var senserLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontAttributes = FontAttributes.Bold
                };
                // The format string puts a fixed bracketed caption in front of the converted
                // status. Visibility is keyed on SenserId through WorkDiaryVisible, not on the
                // status itself.
                senserLabel.SetBinding(Label.TextProperty, new Binding("TrapGalleryItem.SenserStatus", converter: GetConverter("SenserStatus"), stringFormat: "【センサー】{0}"));
                senserLabel.SetBinding(Label.FontSizeProperty, FontSizeBinding("TrapGalleryItem.SenserStatus", "Medium"));
                senserLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem.SenserId", converter: GetConverter("WorkDiaryVisible")));
                diaryArea.Children.Add(senserLabel);

                diaryFrame.Content = diaryArea;
                trapBlock.Children.Add(diaryFrame);
                root.Children.Add(trapBlock);

                // Right-hand column. It holds two pin images, each inside its own AbsoluteLayout.
                var pinArea = new StackLayout
                {
                    Margin = new Thickness(0.0),
                    Padding = new Thickness(0.0)
                };

                var detailPinLayout = new AbsoluteLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = false
                };
                var detailPin = new CachedImage
                {
                    WidthRequest = 45.0,
                    HeightRequest = 45.0,
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0.0, 0.0, 0.0, 2.0)
                };
                // The detail pin binds MapPinStatus on the row item itself, not under
                // TrapGalleryItem. It uses the same MapPin converter as the location pin, with the
                // "detail" parameter.
                detailPin.SetBinding(CachedImage.SourceProperty, new Binding("MapPinStatus", converter: GetConverter("MapPin"), converterParameter: "detail"));
                detailPin.SetValue(AddCommand.OnProperty, (bool?)true);
                // A tap runs the list context's GoDetailCommand, with the row item as the
                // parameter.
                detailPin.SetBinding(AddCommand.CommandProperty, new Binding("BindingContext.GoDetailCommand", source: listView));
                detailPin.SetBinding(AddCommand.CommandParameterProperty, new Binding("."));
                // With PositionProportional, x and y of 1.0 put the image's right and bottom edges
                // on the layout's right and bottom. A width and height of -1 are
                // AbsoluteLayout.AutoSize, so the image keeps its requested 45 by 45.
                AbsoluteLayout.SetLayoutBounds(detailPin, new Rectangle(1.0, 1.0, -1.0, -1.0));
                AbsoluteLayout.SetLayoutFlags(detailPin, AbsoluteLayoutFlags.PositionProportional);
                detailPinLayout.Children.Add(detailPin);
                pinArea.Children.Add(detailPinLayout);

                var locationPinLayout = new AbsoluteLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                var locationPin = new CachedImage
                {
                    WidthRequest = 45.0,
                    HeightRequest = 45.0,
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFill,
                    Margin = new Thickness(0.0, 0.0, 0.0, 0.0)
                };
                // No converter parameter is passed here, so the MapPin converter gets only
                // MapPinStatus. The detail pin adds "detail".
                locationPin.SetBinding(CachedImage.SourceProperty, new Binding("MapPinStatus", converter: GetConverter("MapPin")));
                locationPin.SetValue(AddCommand.OnProperty, (bool?)true);
                // A tap runs the list context's ListPinTap, with the row item as the parameter.
                locationPin.SetBinding(AddCommand.CommandProperty, new Binding("BindingContext.ListPinTap", source: listView));
                locationPin.SetBinding(AddCommand.CommandParameterProperty, new Binding("."));
                // x 1.0 and y 0.0 anchor this pin at the top-right of its layout, whereas the
                // detail pin sits bottom-right.
                AbsoluteLayout.SetLayoutBounds(locationPin, new Rectangle(1.0, 0.0, -1.0, -1.0));
                AbsoluteLayout.SetLayoutFlags(locationPin, AbsoluteLayoutFlags.PositionProportional);
                // The LocationIsVisibled converter receives the whole item to decide whether this
                // pin shows.
                locationPin.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapGalleryItem", converter: GetConverter("LocationIsVisibled")));
                locationPinLayout.Children.Add(locationPin);
                pinArea.Children.Add(locationPinLayout);

                root.Children.Add(pinArea);

                // Wrapping root in a ViewCell makes the tree usable as a ListView row.
                return new ViewCell { View = root };
            }

            /// <summary>
            /// Shared by every font size binding here. The value at path is the converter's input,
            /// and size, such as "Medium" or "MediumSmall", is its parameter. For example,
            /// ("TrapGalleryItem.SenserStatus", "Medium") yields a binding on that path through the
            /// FontSize converter with parameter "Medium".
            /// </summary>
            private Binding FontSizeBinding(string path, string size)
            {
                return new Binding(path, converter: GetConverter("FontSize"), converterParameter: size);
            }

            /// <summary>
            /// Page resources are checked first, so a page-level converter takes precedence over an
            /// application one with the same key. The null check covers a page that has no
            /// dictionary. If neither dictionary has the key, the application indexer throws, and a
            /// resource that is not an IValueConverter fails the cast.
            /// </summary>
            private IValueConverter GetConverter(string key)
            {
                object value;
                if (page.Resources != null && page.Resources.TryGetValue(key, out value))
                {
                    return (IValueConverter)value;
                }
                return (IValueConverter)Application.Current.Resources[key];
            }
        }
    }
}
