/*
 * Builds the trap detail page in code, binding its status badges, photo carousel, map, detail
 * labels and footer buttons to the autowired view model.
 */
using BraneNix.MobileApp.Control;
using BraneNix.MobileApp.UIHelper;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Bindings;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    public partial class TrapPreview : ContentPage
    {
        private PanCardView.CarouselView cv;
        private AbsoluteLayout TPMapAbs;
        private CustomMap TPMap;
        private Plugin.Iconize.IconButton btnMap;
        private Grid BottomButton;

        /// <summary>
        /// Footer buttons are stacked in pairs in each column, and their visibility bindings decide
        /// which button of each pair shows.
        /// </summary>
        private void InitializeComponent()
        {
            var aspect = new AspectRatioConverter();
            var reverse = new ReverseBoolConverter();
            var empty = new StringIsEmptyConverter();
            var notEmpty = new StringIsNotEmptyConverter();
            var meshCode = new MeshCodeConverter();
            var locationIsVisibled = new LocationIsVisibledConverter();
            var locationIsChenge = new LocationIsChengeConverter();

            Resources = new ResourceDictionary
            {
                { "Aspect", aspect },
                { "Reverse", reverse },
                { "Empty", empty },
                { "NotEmpty", notEmpty },
                { "PhotoLoader", new PhotoFileLoaderConverter() },
                { "MeshCode", meshCode },
                { "LocationIsVisibled", locationIsVisibled },
                { "LocationIsChenge", locationIsChenge }
            };
            SetValue(Prism.Mvvm.ViewModelLocator.AutowireViewModelProperty, true);
            Title = "わな詳細";

            var rootGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Header: trap status and map link
            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10)
            };
            Grid.SetRow(header, 0);
            Grid.SetColumn(header, 0);

            var statusArea = new StackLayout();
            statusArea.SetBinding(VisualElement.IsVisibleProperty, "IsInited");

            var installedBadge = new StackLayout
            {
                Padding = new Thickness(10, 5),
                WidthRequest = 70,
                BackgroundColor = Color.Blue
            };
            installedBadge.SetValue(AiForms.Effects.Border.RadiusProperty, 6d);
            installedBadge.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRemoved", converter: reverse));
            installedBadge.Children.Add(new Label
            {
                Text = "設置中",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White
            });
            statusArea.Children.Add(installedBadge);

            var removedBadge = new StackLayout
            {
                Padding = new Thickness(10, 5),
                WidthRequest = 70,
                BackgroundColor = Color.LightGray
            };
            removedBadge.SetValue(AiForms.Effects.Border.RadiusProperty, 6d);
            removedBadge.SetBinding(VisualElement.IsVisibleProperty, "IsRemoved");
            removedBadge.Children.Add(new Label
            {
                Text = "撤去済み",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            });
            statusArea.Children.Add(removedBadge);
            header.Children.Add(statusArea);

            var mapLink = new XamEffects.BorderView
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            mapLink.SetValue(XamEffects.TouchEffect.ColorProperty, Color.Gray);
            mapLink.SetBinding(XamEffects.Commands.TapProperty, "GoMapDetailCommand");
            var mapLinkContent = new StackLayout { Orientation = StackOrientation.Horizontal };
            var mapIcon = new Plugin.Iconize.IconLabel
            {
                Text = "fas-map-marker-alt",
                TextColor = Color.Tomato
            };
            mapIcon.SetBinding(Label.FontSizeProperty, "FontSize.Large");
            mapLinkContent.Children.Add(mapIcon);
            var mapText = new Label
            {
                Text = "地図",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            mapText.SetBinding(Label.FontSizeProperty, "FontSize.Medium");
            mapLinkContent.Children.Add(mapText);
            mapLink.Content = mapLinkContent;
            header.Children.Add(mapLink);
            rootGrid.Children.Add(header);

            // Body: photos, map and trap details
            var body = new StackLayout();
            Grid.SetRow(body, 1);

            cv = new PanCardView.CarouselView { HorizontalOptions = LayoutOptions.FillAndExpand };
            cv.SetBinding(PanCardView.CardsView.ItemsSourceProperty, "ImagePathList");
            cv.SetValue(PanCardView.CardsView.SlideShowDurationProperty, 3500);
            cv.SetBinding(VisualElement.HeightRequestProperty, new Binding("Width", converter: aspect, converterParameter: "0.5625", source: cv));
            cv.SetBinding(VisualElement.MinimumHeightRequestProperty, new Binding("Width", converter: aspect, converterParameter: "0.5625", source: cv));
            cv.SetBinding(PanCardView.CardsView.SelectedItemProperty, "SelectedImage");
            cv.SetValue(PanCardView.CardsView.ItemTemplateProperty, CreatePhotoTemplate());
            var indicators = new PanCardView.Controls.IndicatorsControl();
            indicators.SetValue(PanCardView.Controls.IndicatorsControl.ToFadeDurationProperty, 1500);
            cv.Children.Add(indicators);
            var leftArrow = new PanCardView.Controls.LeftArrowControl();
            leftArrow.SetValue(PanCardView.Controls.ArrowControl.ToFadeDurationProperty, 2500);
            cv.Children.Add(leftArrow);
            var rightArrow = new PanCardView.Controls.RightArrowControl();
            rightArrow.SetValue(PanCardView.Controls.ArrowControl.ToFadeDurationProperty, 2500);
            cv.Children.Add(rightArrow);
            body.Children.Add(cv);

            var detailArea = new StackLayout { Margin = new Thickness(0, 0, 0, 0) };
            var scroll = new ScrollView();
            var details = new StackLayout
            {
                BackgroundColor = Color.Azure,
                Padding = new Thickness(0)
            };

            Label CreateDetailLabel(string path, string format)
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
                label.SetBinding(Label.FontSizeProperty, "FontSize.Medium");
                return label;
            }

            var locationArea = new StackLayout { Margin = new Thickness(0, 0, 0, 5) };

            var manualLocation = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                Padding = new Thickness(0),
                TextColor = Color.Black,
                Text = "★位置情報を手動で設定"
            };
            manualLocation.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiaryData", converter: locationIsChenge));
            locationArea.Children.Add(manualLocation);

            TPMapAbs = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0),
                Padding = new Thickness(0),
                BackgroundColor = Color.LightGray
            };

            TPMap = new CustomMap { HorizontalOptions = LayoutOptions.FillAndExpand };
            TPMap.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiaryData", converter: locationIsVisibled));
            TPMap.SetBinding(VisualElement.HeightRequestProperty, new Binding("Width", converter: aspect, converterParameter: "0.5625", source: TPMapAbs));
            TPMap.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width", converter: aspect, converterParameter: "1", source: TPMapAbs));
            var regionBehavior = new UpdateRegionBehavior();
            regionBehavior.SetBinding(UpdateRegionBehavior.RegionProperty, "Region");
            regionBehavior.SetValue(UpdateRegionBehavior.AnimatedProperty, false);
            TPMap.Behaviors.Add(regionBehavior);
            TPMapAbs.Children.Add(TPMap);

            btnMap = new Plugin.Iconize.IconButton
            {
                Text = "fas-expand",
                TextColor = Color.Gray,
                BackgroundColor = Color.White,
                BorderColor = Color.Gray,
                BorderWidth = 3,
                WidthRequest = 50,
                HeightRequest = 50,
                CornerRadius = 25,
                Padding = new Thickness(0)
            };
            btnMap.SetBinding(Button.FontSizeProperty, "FontSize.Large");
            btnMap.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiaryData", converter: locationIsVisibled));
            AbsoluteLayout.SetLayoutFlags(btnMap, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(btnMap, new Rectangle(0.99, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            btnMap.SetValue(AiForms.Effects.AddCommand.OnProperty, true);
            btnMap.SetBinding(AiForms.Effects.AddCommand.CommandProperty, "GoMapDetailCommand");
            TPMapAbs.Children.Add(btnMap);

            var noLocation = new Label
            {
                Margin = new Thickness(10, 10, 0, 0),
                Padding = new Thickness(0),
                BackgroundColor = Color.Tomato,
                TextColor = Color.Yellow,
                Text = "※位置情報が取得されていません。"
            };
            noLocation.SetBinding(Label.FontSizeProperty, "FontSize.Medium");
            noLocation.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiaryData", converter: locationIsVisibled, converterParameter: "Reverse"));
            TPMapAbs.Children.Add(noLocation);
            locationArea.Children.Add(TPMapAbs);

            var nameArea = new StackLayout { Orientation = StackOrientation.Horizontal };
            var trapName = CreateDetailLabel("TrapData.TrapName", " {0}");
            trapName.FontAttributes = FontAttributes.Bold;
            nameArea.Children.Add(trapName);
            locationArea.Children.Add(nameArea);

            locationArea.Children.Add(CreateDetailLabel("TrapTypeName", "［わな種類］ {0}"));

            var serialNo = CreateDetailLabel("TrapData.SerialNo", "［登録番号］ {0}");
            serialNo.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapData.SerialNo", converter: notEmpty));
            locationArea.Children.Add(serialNo);

            var noSerialNo = CreateDetailLabel("TrapData.SerialNo", "［登録番号］ ---");
            noSerialNo.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapData.SerialNo", converter: empty));
            locationArea.Children.Add(noSerialNo);
            details.Children.Add(locationArea);

            var dateArea = new StackLayout { Margin = new Thickness(0, 0, 0, 5) };
            dateArea.Children.Add(CreateDetailLabel("InstallationDate", "［設置日］ {0}"));

            var removedDate = CreateDetailLabel("RemovedDate", "［撤去日］ {0}");
            removedDate.SetBinding(VisualElement.IsVisibleProperty, "IsRemoved");
            dateArea.Children.Add(removedDate);

            var meshCodeLabel = new Label();
            meshCodeLabel.SetBinding(Label.TextProperty, new Binding("DiaryData", converter: meshCode, stringFormat: "［メッシュコード］ {0}"));
            meshCodeLabel.SetBinding(Label.FontSizeProperty, "FontSize.Medium");
            dateArea.Children.Add(meshCodeLabel);
            details.Children.Add(dateArea);

            var memoArea = new StackLayout { Margin = new Thickness(0, 0, 0, 5) };
            AbsoluteLayout.SetLayoutFlags(memoArea, AbsoluteLayoutFlags.All);

            var memo = CreateDetailLabel("TrapData.Memo", "［メモ］ {0}");
            memo.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapData.Memo", converter: notEmpty));
            memo.LineBreakMode = LineBreakMode.WordWrap;
            memo.LineHeight = 1.1;
            memoArea.Children.Add(memo);

            var noMemo = CreateDetailLabel("TrapData.Memo", "［メモ］ ---");
            noMemo.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrapData.Memo", converter: empty));
            noMemo.LineBreakMode = LineBreakMode.WordWrap;
            noMemo.LineHeight = 1.1;
            memoArea.Children.Add(noMemo);
            details.Children.Add(memoArea);

            scroll.Content = details;
            detailArea.Children.Add(scroll);
            body.Children.Add(detailArea);
            rootGrid.Children.Add(body);

            // Footer: action buttons
            var footerColor = Color.FromHex("#C3EAD1");
            BottomButton = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = footerColor
            };
            Grid.SetRow(BottomButton, 2);
            BottomButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            BottomButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            XamEffects.BorderView CreateBottomButton(string tapPath, int column, string visiblePath, string iconName, string title)
            {
                var button = new XamEffects.BorderView();
                button.SetValue(XamEffects.TouchEffect.ColorProperty, Color.Gray);
                button.SetBinding(XamEffects.Commands.TapProperty, tapPath);
                Grid.SetRow(button, 0);
                Grid.SetColumn(button, column);
                button.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
                if (iconName != null)
                {
                    var icon = new IconButton
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0)
                    };
                    icon.SetValue(IconButton.IconNameProperty, iconName);
                    icon.SetValue(IconButton.IsAddVisibleProperty, false);
                    icon.SetValue(IconButton.TitleProperty, title);
                    icon.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
                    button.Content = icon;
                }
                return button;
            }

            var editBackground = CreateBottomButton("TrapEdit", 0, "ShowEyeSlash", null, null);
            editBackground.BackgroundColor = footerColor;
            BottomButton.Children.Add(editBackground);
            BottomButton.Children.Add(CreateBottomButton("TrapEdit", 0, "ShowRemoveTrap", "fas-edit", "編集"));
            BottomButton.Children.Add(CreateBottomButton("SetRemoveTrap", 1, "ShowRemoveTrap", "fas-minus-circle", "撤去"));
            BottomButton.Children.Add(CreateBottomButton("SetTrapVisible", 1, "ShowEye", "fas-eye", "表示"));
            BottomButton.Children.Add(CreateBottomButton("SetTrapInVisible", 1, "ShowEyeSlash", "fas-eye-slash", "わな削除"));
            rootGrid.Children.Add(BottomButton);

            Content = rootGrid;
        }
    }
}
