/*
 * Builds the page in code: it registers converters as page resources, lays out a three-row grid of
 * header, scrolling details and bottom buttons, and binds them to view model properties. The
 * carousel item template is set last, once every ancestor exists.
 */
using BraneNix.MobileApp.UIHelper;
using PanCardView;
using PanCardView.Controls;
using Plugin.Iconize;
using Prism.Mvvm;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps.Bindings;
using XamEffects;

namespace BraneNix.MobileApp.Views
{
	public partial class MyRequestEdit : Xamarin.Forms.ContentPage
	{
		private PanCardView.CarouselView cv;
		private AbsoluteLayout MREMapAbs;
		private CustomMap MREMap;
		private Plugin.Iconize.IconButton btnMap;
		private Grid BottomButton;

		/// <summary>
		/// Loader of the photo carousel's item template. parentValues holds the template and its
		/// ancestors up to the page; each card is the page's photo template.
		/// </summary>
		private sealed class PhotoCardTemplate
		{
			internal object[] parentValues;
			internal MyRequestEdit root;

			internal object LoadDataTemplate()
			{
				// Each card's content comes from a template produced by CreatePhotoTemplate.
				return root.CreatePhotoTemplate().CreateContent();
			}
		}

		private void InitializeComponent()
		{
			var aspectConverter = new AspectRatioConverter();
			var actionTypeConverter = new ActionTypeConverter();
			var animalTypeConverter = new AnimalTypeConverter();
			var catchIntentConverter = new CatchIntentConverter();
			var genderTypeConverter = new GenderTypeConverter();
			var photoPathConverter = new PhotoFilePathConverter();
			var emptyConverter = new StringIsEmptyConverter();
			var notEmptyConverter = new StringIsNotEmptyConverter();
			var photoLoaderConverter = new PhotoFileLoaderConverter();
			var meshCodeConverter = new MeshCodeConverter();
			var trapTypeConverter = new TrapTypeConverter();
			var qrCodeFormatConverter = new QRCodeFormatConverter();
			var disposalTypeConverter = new CatchDisposalConverter();
			var weatherConverter = new WeatherTypeConverter();

			Resources = new ResourceDictionary
			{
				{ "Aspect", aspectConverter },
				{ "ActionType", actionTypeConverter },
				{ "AnimalType", animalTypeConverter },
				{ "CatchIntent", catchIntentConverter },
				{ "GenderType", genderTypeConverter },
				{ "PhotoPath", photoPathConverter },
				{ "Empty", emptyConverter },
				{ "NotEmpty", notEmptyConverter },
				{ "PhotoLoader", photoLoaderConverter },
				{ "MeshCode", meshCodeConverter },
				{ "TrapType", trapTypeConverter },
				{ "QRCodeFormat", qrCodeFormatConverter },
				{ "DisposalType", disposalTypeConverter },
				{ "Weather", weatherConverter }
			};

			SetValue(ViewModelLocator.AutowireViewModelProperty, true);
			Title = "申請対象";

			Label CreateLabel(BindingBase textBinding)
			{
				var label = new Label();
				label.SetBinding(Label.TextProperty, textBinding);
				label.SetBinding(Label.FontSizeProperty, "FontSize.Medium");
				return label;
			}

			// Header with the link to the map detail
			var mapLinkIcon = new IconLabel
			{
				Text = "fas-map-marker-alt",
				TextColor = Color.Tomato
			};
			mapLinkIcon.SetBinding(Label.FontSizeProperty, "FontSize.Large");

			var mapLinkLabel = new Label
			{
				Text = "地図",
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 0, 10, 0)
			};
			mapLinkLabel.SetBinding(Label.FontSizeProperty, "FontSize.Medium");

			var mapLink = new BorderView
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Content = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Children = { mapLinkIcon, mapLinkLabel }
				}
			};
			mapLink.SetValue(TouchEffect.ColorProperty, Color.Gray);
			mapLink.SetBinding(Commands.TapProperty, "GoMapDetailCommand");

			var header = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(10),
				Children = { mapLink }
			};
			Grid.SetRow(header, 0);
			Grid.SetColumn(header, 0);

			// Photo carousel
			cv = new PanCardView.CarouselView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.LightGray
			};
			cv.SetBinding(CardsView.ItemsSourceProperty, "ImagePathList");
			cv.SetValue(CardsView.SlideShowDurationProperty, 3500);
			cv.SetBinding(VisualElement.HeightRequestProperty, new Binding("Width", converter: aspectConverter, converterParameter: "0.5625", source: cv));
			cv.SetBinding(VisualElement.MinimumHeightRequestProperty, new Binding("Width", converter: aspectConverter, converterParameter: "0.5625", source: cv));
			cv.SetBinding(CardsView.SelectedItemProperty, "SelectedImage");

			var indicators = new IndicatorsControl();
			indicators.SetValue(IndicatorsControl.ToFadeDurationProperty, 1500);
			cv.Children.Add(indicators);
			var leftArrow = new LeftArrowControl();
			leftArrow.SetValue(ArrowControl.ToFadeDurationProperty, 2500);
			cv.Children.Add(leftArrow);
			var rightArrow = new RightArrowControl();
			rightArrow.SetValue(ArrowControl.ToFadeDurationProperty, 2500);
			cv.Children.Add(rightArrow);

			var entryDateLabel = CreateLabel(new Binding("DiaryData.EntryDate", stringFormat: " {0:yyyy.MM.dd} 登録"));
			entryDateLabel.HorizontalOptions = LayoutOptions.Center;

			// Location
			var manualLocationLabel = new Label
			{
				Margin = new Thickness(10, 0, 0, 0),
				Padding = new Thickness(0),
				TextColor = Color.Black,
				Text = "★位置情報を手動で設定"
			};
			manualLocationLabel.SetBinding(VisualElement.IsVisibleProperty, "fakingFlg");

			MREMapAbs = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(10, 0),
				Padding = new Thickness(0),
				BackgroundColor = Color.LightGray
			};

			MREMap = new CustomMap
			{
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			MREMap.SetBinding(VisualElement.IsVisibleProperty, "mapDispFlg");
			MREMap.SetBinding(VisualElement.HeightRequestProperty, new Binding("Width", converter: aspectConverter, converterParameter: "0.5625", source: MREMapAbs));
			MREMap.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width", converter: aspectConverter, converterParameter: "1", source: MREMapAbs));
			var regionBehavior = new UpdateRegionBehavior();
			regionBehavior.SetBinding(UpdateRegionBehavior.RegionProperty, "Region");
			regionBehavior.SetValue(UpdateRegionBehavior.AnimatedProperty, false);
			MREMap.Behaviors.Add(regionBehavior);
			MREMapAbs.Children.Add(MREMap);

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
			AbsoluteLayout.SetLayoutFlags(btnMap, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(btnMap, new Rectangle(0.99, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			btnMap.SetBinding(VisualElement.IsVisibleProperty, "mapDispFlg");
			btnMap.SetValue(AiForms.Effects.AddCommand.OnProperty, true);
			btnMap.SetBinding(AiForms.Effects.AddCommand.CommandProperty, "GoMapDetailCommand");
			MREMapAbs.Children.Add(btnMap);

			var noMapLabel = new Label
			{
				Margin = new Thickness(10, 10, 0, 0),
				Padding = new Thickness(0),
				BackgroundColor = Color.Tomato,
				TextColor = Color.Yellow,
				Text = "※位置情報が取得されていません。"
			};
			noMapLabel.SetBinding(Label.FontSizeProperty, "FontSize.Medium");
			noMapLabel.SetBinding(VisualElement.IsVisibleProperty, "noMapLabeltDispFlg");
			MREMapAbs.Children.Add(noMapLabel);

			// Catch identification
			var qrCodeLabel = CreateLabel(new Binding("DiaryData.Catch.QRCode", converter: qrCodeFormatConverter, stringFormat: "［QRコード］ {0}"));
			qrCodeLabel.Margin = new Thickness(0);
			var trapLabel = CreateLabel(new Binding("TrapName", stringFormat: "［捕獲方法］ {0}"));
			var meshCodeLabel = CreateLabel(new Binding("DiaryData", converter: meshCodeConverter, stringFormat: "［メッシュコード］ {0}"));

			var identificationPanel = new StackLayout
			{
				Margin = new Thickness(0, 0, 0, 5),
				Children = { qrCodeLabel, trapLabel, meshCodeLabel }
			};

			// Catch details
			var animalLabel = CreateLabel(new Binding("DiaryData.Catch", converter: animalTypeConverter, stringFormat: "［鳥獣種類］{0}"));
			animalLabel.FontAttributes = FontAttributes.Bold;
			var disposalLabel = CreateLabel(new Binding("DiaryData.Catch.CatchDisposalEnum", converter: disposalTypeConverter, stringFormat: "［捕獲後処理方法］ {0}"));
			disposalLabel.Margin = new Thickness(0, 0, 25, 0);
			var individualNumberLabel = CreateLabel(new Binding("DiaryData.Catch.IndividualNumber", stringFormat: "［個体番号］ {0}"));
			individualNumberLabel.Margin = new Thickness(0, 0, 25, 0);

			var ageLabel = CreateLabel(new Binding("DiaryData.Catch", converter: animalTypeConverter, converterParameter: "Child", stringFormat: "［成獣・幼獣］ {0}"));
			ageLabel.Margin = new Thickness(0, 0, 25, 0);
			var genderLabel = CreateLabel(new Binding("DiaryData.Catch.Gender", converter: genderTypeConverter, stringFormat: "［雌雄］ {0}"));
			genderLabel.Margin = new Thickness(0);
			var ageGenderPanel = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Children = { ageLabel, genderLabel }
			};

			var weightLabel = CreateLabel(new Binding("DiaryData.Catch.Weight", stringFormat: "［体重］ {0}kg"));
			weightLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiaryData.Catch.Weight", converter: notEmptyConverter));
			weightLabel.Margin = new Thickness(0);
			var noWeightLabel = CreateLabel(new Binding("DiaryData.Catch.Weight", stringFormat: "［体重］ ---kg"));
			noWeightLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiaryData.Catch.Weight", converter: emptyConverter));
			noWeightLabel.Margin = new Thickness(0);
			var heightLabel = CreateLabel(new Binding("DiaryData.Catch.Height", stringFormat: "［体長］ {0}cm"));
			heightLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiaryData.Catch.Height", converter: notEmptyConverter));
			heightLabel.Margin = new Thickness(0);
			var noHeightLabel = CreateLabel(new Binding("DiaryData.Catch.Height", stringFormat: "［体長］ ---cm"));
			noHeightLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiaryData.Catch.Height", converter: emptyConverter));
			noHeightLabel.Margin = new Thickness(0);
			var sizePanel = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Children = { weightLabel, noWeightLabel, heightLabel, noHeightLabel }
			};

			var catchPanel = new StackLayout
			{
				Margin = new Thickness(0, 0, 0, 5),
				Children = { animalLabel, disposalLabel, individualNumberLabel, ageGenderPanel, sizePanel }
			};

			// Weather and notes
			var weatherLabel = CreateLabel(new Binding("DiaryData.WeatherTypeEnum", converter: weatherConverter, stringFormat: "［天候］ {0}"));
			var memoLabel = CreateLabel(new Binding("DiaryData.Memo", stringFormat: "［備考］ {0}"));
			memoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiaryData.Memo", converter: notEmptyConverter));
			memoLabel.LineBreakMode = LineBreakMode.WordWrap;
			memoLabel.LineHeight = 1.1;
			var noMemoLabel = CreateLabel(new Binding("DiaryData.Memo", stringFormat: "［備考］ ---"));
			noMemoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiaryData.Memo", converter: emptyConverter));
			noMemoLabel.LineBreakMode = LineBreakMode.WordWrap;
			noMemoLabel.LineHeight = 1.1;
			var weatherMemoPanel = new StackLayout
			{
				Margin = new Thickness(0, 0, 0, 5),
				Children = { weatherLabel, memoLabel, noMemoLabel }
			};

			var detailPanel = new StackLayout
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				BackgroundColor = Color.Azure,
				Children = { manualLocationLabel, MREMapAbs, identificationPanel, catchPanel, weatherMemoPanel }
			};

			// Handover message
			var messageTitleLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.WordWrap,
				Text = "■申し送り事項"
			};
			messageTitleLabel.SetBinding(Label.FontSizeProperty, "FontSize.Medium");

			var messageEditor = new Editor
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				AutoSize = EditorAutoSizeOption.TextChanges,
				Placeholder = "",
				Margin = new Thickness(10, 0, 0, 10)
			};
			messageEditor.SetBinding(Editor.TextProperty, "Message");
			messageEditor.SetBinding(Editor.FontSizeProperty, "FontSize.Medium");

			var body = new StackLayout
			{
				BackgroundColor = Color.Azure,
				Children = { cv, entryDateLabel, detailPanel, messageTitleLabel, messageEditor }
			};
			var scroll = new ScrollView { Content = body };
			var bodyFrame = new StackLayout
			{
				Margin = new Thickness(0, 0, 0, 0),
				Children = { scroll }
			};
			var bodyPanel = new StackLayout { Children = { bodyFrame } };
			Grid.SetRow(bodyPanel, 1);
			Grid.SetColumn(bodyPanel, 0);

			// Bottom buttons
			var editButton = new Control.IconButton
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0),
				Padding = new Thickness(0)
			};
			editButton.SetValue(Control.IconButton.IconNameProperty, "fas-edit");
			editButton.SetValue(Control.IconButton.IsAddVisibleProperty, false);
			editButton.SetValue(Control.IconButton.TitleProperty, "編集");

			var editCell = new BorderView { Content = editButton };
			editCell.SetValue(TouchEffect.ColorProperty, Color.Gray);
			editCell.SetBinding(Commands.TapProperty, "GoEditCommand");
			Grid.SetRow(editCell, 0);
			Grid.SetColumn(editCell, 0);

			var requestButton = new Control.IconButton
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0),
				Padding = new Thickness(0)
			};
			requestButton.SetValue(Control.IconButton.IconNameProperty, "fas-paper-plane");
			requestButton.SetValue(Control.IconButton.IsAddVisibleProperty, false);
			requestButton.SetBinding(Control.IconButton.TitleProperty, "RequestLabel");

			var requestCell = new BorderView { Content = requestButton };
			requestCell.SetValue(TouchEffect.ColorProperty, Color.Gray);
			requestCell.SetBinding(Commands.TapProperty, "MyRequestList");
			Grid.SetRow(requestCell, 0);
			Grid.SetColumn(requestCell, 1);

			BottomButton = new Grid
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0,
				BackgroundColor = Color.FromRgb(195, 234, 209),
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				},
				Children = { editCell, requestCell }
			};
			Grid.SetRow(BottomButton, 2);
			Grid.SetColumn(BottomButton, 0);

			var pageGrid = new Grid
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(0, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(9, GridUnitType.Star) },
					new RowDefinition { Height = GridLength.Auto }
				},
				Children = { header, bodyPanel, BottomButton }
			};

			// Carousel item template
			var imageTemplateLoader = new PhotoCardTemplate { root = this };
			var imageTemplate = new DataTemplate(imageTemplateLoader.LoadDataTemplate);
			imageTemplateLoader.parentValues = new object[] { imageTemplate, cv, body, scroll, bodyFrame, bodyPanel, pageGrid, this };
			cv.SetValue(CardsView.ItemTemplateProperty, imageTemplate);

			Content = pageGrid;
		}
	}
}
