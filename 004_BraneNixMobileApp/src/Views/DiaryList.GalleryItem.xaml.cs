/*
 * Builds in code the visual tree for one cell of the diary gallery. The tree is a ContentCell
 * wrapping an AbsoluteLayout that stacks a photo, memo text, a multi-photo badge, an action
 * indicator and an unsent marker. Each control's visibility, text, size or color comes from
 * bindings on the cell's binding context, passed through converters looked up by key. The lookup
 * searches parentValues nearest first and falls back to the application's resources, so
 * parentValues must be assigned before LoadDataTemplate runs, or the foreach over it throws.
 */
using AiForms.Renderers;
using FFImageLoading.Forms;
using BraneNix.MobileApp.UIHelper;
using Plugin.Iconize;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BraneNix.MobileApp.Views {
    public partial class DiaryList : ContentPage {

        private sealed partial class GalleryItemTemplate {

            // The template's ancestors, nearest first, up to the page; resources are looked up in
            // them.
            internal object[] parentValues;

            /// <summary>
            /// Each call creates new controls, so no two cells share instances. Controls are
            /// created first, then named, then positioned and bound, and the finished layout
            /// becomes the cell's View last.
            /// </summary>
            internal object LoadDataTemplate() {
                var contentCell = new ContentCell();
                var galleryPhoto = new AbsoluteLayout {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.LightGray,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = true,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Each placeholder gets its own call to LoadPlaceholder, so error and loading
                // states each hold a separate ImageSource.
                var photoImage = new CachedImage {
                    Margin = new Thickness(0),
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = LoadPlaceholder(),
                    LoadingPlaceholder = LoadPlaceholder()
                };
                // Back layer of the memo: its text is transparent and only its bound background
                // color shows. memoLabel is added after it at the same spot, so the white memo
                // text is drawn on top of this colored box.
                var memoBackLabel = new Label {
                    FontAttributes = FontAttributes.Bold,
                    LineHeight = 0.8,
                    Opacity = 0.7,
                    TextColor = Color.Transparent
                };
                var memoLabel = new Label {
                    BackgroundColor = Color.Transparent,
                    FontAttributes = FontAttributes.Bold,
                    LineHeight = 0.8,
                    Opacity = 1,
                    TextColor = Color.White
                };
                // The text is an Iconize icon key, rendered as a glyph by IconLabel.
                var groupImage = new IconLabel {
                    BackgroundColor = Color.Gray,
                    Text = "fas-layer-group",
                    TextColor = Color.White
                };
                var actionGrid = new Grid {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // iconImage and iconImage2 get no row or column, so both sit in cell 0,0 of
                // actionGrid. Their visibility bindings are IsApplied and its Reverse-converted
                // form, so they alternate in one spot, with actionLabel centered over them.
                var iconImage = new IconLabel {
                    Margin = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    Text = "fas-circle",
                    TextColor = Color.Red
                };
                var iconImage2 = new IconLabel {
                    Margin = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    Text = "fas-circle"
                };
                var actionLabel = new Label {
                    Margin = new Thickness(0),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                var unSendGrid = new Grid {
                    Margin = new Thickness(0),
                    Padding = new Thickness(2),
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                var unSendIcon = new IconLabel {
                    Margin = new Thickness(0),
                    BackgroundColor = Color.White,
                    FontSize = 26,
                    Text = "fas-comment-alt-exclamation",
                    TextColor = Color.Red
                };

                // The scope is attached to the cell. Only the elements passed to RegisterName can
                // be found by name; memoBackLabel, memoLabel, actionGrid, unSendGrid and
                // unSendIcon cannot.
                var nameScope = new NameScope();
                NameScope.SetNameScope(contentCell, nameScope);
                RegisterName(nameScope, "ContentCell", contentCell);
                RegisterName(nameScope, "GalleryPhoto", galleryPhoto);
                RegisterName(nameScope, "PhotoImage", photoImage);
                RegisterName(nameScope, "groupImage", groupImage);
                RegisterName(nameScope, "iconImage", iconImage);
                RegisterName(nameScope, "iconImage2", iconImage2);
                RegisterName(nameScope, "ActionLabel", actionLabel);

                // With all flags proportional, a size of 1,1 fills the layout and the 0.5,0.5
                // position centers it, so the photo covers the whole cell.
                AbsoluteLayout.SetLayoutBounds(photoImage, new Rectangle(0.5, 0.5, 1, 1));
                AbsoluteLayout.SetLayoutFlags(photoImage, AbsoluteLayoutFlags.All);
                // The image source is derived from ComplexPhotoIdList by the PhotoLoader
                // converter, so a cell shows whatever that converter returns for the item's id
                // list.
                photoImage.SetBinding(CachedImage.SourceProperty, new Binding("ComplexPhotoIdList", converter: GetConverter("PhotoLoader")));
                galleryPhoto.Children.Add(photoImage);

                // A width and height of -1 mean autosize. With only the position proportional, 0,0
                // pins the label to the top-left corner.
                AbsoluteLayout.SetLayoutBounds(memoBackLabel, new Rectangle(0, 0, -1, -1));
                AbsoluteLayout.SetLayoutFlags(memoBackLabel, AbsoluteLayoutFlags.PositionProportional);
                // The source is the string "GalleryList" and the path is the source itself. The
                // converter therefore receives that string rather than any property of the item.
                memoBackLabel.SetBinding(VisualElement.BackgroundColorProperty, new Binding(Binding.SelfPath, converter: GetConverter("ActionTypeColor"), source: "GalleryList"));
                memoBackLabel.SetBinding(Label.FontSizeProperty, new Binding("ActionType", converter: GetConverter("FontSize"), converterParameter: "Small"));
                memoBackLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNoImage"));
                memoBackLabel.SetBinding(Label.TextProperty, new Binding("Memo"));
                galleryPhoto.Children.Add(memoBackLabel);

                AbsoluteLayout.SetLayoutBounds(memoLabel, new Rectangle(0, 0, -1, -1));
                AbsoluteLayout.SetLayoutFlags(memoLabel, AbsoluteLayoutFlags.PositionProportional);
                memoLabel.SetBinding(Label.FontSizeProperty, new Binding("ActionType", converter: GetConverter("FontSize"), converterParameter: "Small"));
                memoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNoImage"));
                memoLabel.SetBinding(Label.TextProperty, new Binding("Memo"));
                galleryPhoto.Children.Add(memoLabel);

                // Position 1,0 puts the badge's right edge against the layout's right edge, at the
                // top-right corner.
                AbsoluteLayout.SetLayoutBounds(groupImage, new Rectangle(1, 0, -1, -1));
                AbsoluteLayout.SetLayoutFlags(groupImage, AbsoluteLayoutFlags.PositionProportional);
                groupImage.SetBinding(Label.FontSizeProperty, new Binding("HasMultiPhoto", converter: GetConverter("FontSize"), converterParameter: "Medium"));
                groupImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasMultiPhoto"));
                galleryPhoto.Children.Add(groupImage);

                // Position 0,1 anchors the action grid to the bottom-left corner.
                AbsoluteLayout.SetLayoutBounds(actionGrid, new Rectangle(0, 1, -1, -1));
                AbsoluteLayout.SetLayoutFlags(actionGrid, AbsoluteLayoutFlags.PositionProportional);

                iconImage.SetBinding(Label.FontSizeProperty, new Binding("ActionType", converter: GetConverter("FontSize"), converterParameter: "Large"));
                iconImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsApplied"));
                actionGrid.Children.Add(iconImage);

                iconImage2.SetBinding(Label.FontSizeProperty, new Binding("ActionType", converter: GetConverter("FontSize"), converterParameter: "Large"));
                iconImage2.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsApplied", converter: GetConverter("Reverse")));
                iconImage2.SetBinding(Label.TextColorProperty, new Binding("ActionType", converter: GetConverter("ActionTypeColor")));
                actionGrid.Children.Add(iconImage2);

                actionLabel.SetBinding(Label.FontSizeProperty, new Binding("ActionType", converter: GetConverter("FontSize"), converterParameter: "Body"));
                // ConverterParameter is not evaluated as a binding. The converter receives this
                // Binding object itself as its parameter.
                actionLabel.SetBinding(Label.TextProperty, new Binding("ActionType", converter: GetConverter("ActionTypeString"), converterParameter: new Binding("ActionType")));
                // The label's color depends only on IsApplied, while its text and size follow
                // ActionType.
                actionLabel.SetBinding(Label.TextColorProperty, new Binding("IsApplied", converter: GetConverter("ActionTypeFontColor")));
                actionGrid.Children.Add(actionLabel);
                galleryPhoto.Children.Add(actionGrid);

                // Position 1,1 anchors the unsent marker to the bottom-right corner.
                AbsoluteLayout.SetLayoutBounds(unSendGrid, new Rectangle(1, 1, -1, -1));
                AbsoluteLayout.SetLayoutFlags(unSendGrid, AbsoluteLayoutFlags.PositionProportional);
                // Visibility is decided by a new UnSendVisebleConverter instance, not a resource,
                // which gets both the unsent list and this item's DiaryId. It updates when either
                // value changes.
                unSendGrid.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding {
                    Converter = new UnSendVisebleConverter(),
                    Bindings = {
                        new Binding("UnSendList"),
                        new Binding("DiaryId")
                    }
                });
                unSendGrid.Children.Add(unSendIcon);
                galleryPhoto.Children.Add(unSendGrid);

                contentCell.View = galleryPhoto;
                return contentCell;
            }

            /// <summary>
            /// The name is registered in the scope first. StyleId is set to the same name only when
            /// it is still null, so an existing StyleId is kept.
            /// </summary>
            private static void RegisterName(INameScope nameScope, string name, Element element) {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null) {
                    element.StyleId = name;
                }
            }

            /// <summary>
            /// The string "photo_loading" is turned into an ImageSource by FFImageLoading's own
            /// converter, which resolves the name the same way XAML would.
            /// </summary>
            private static ImageSource LoadPlaceholder() {
                return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("photo_loading");
            }

            /// <summary>
            /// The cast throws InvalidCastException if the resource under this key is not an
            /// IValueConverter. A null result passes through as null.
            /// </summary>
            private IValueConverter GetConverter(string key) {
                return (IValueConverter)FindResource(key);
            }

            /// <summary>
            /// The first VisualElement ancestor whose Resources contains the key wins, so a
            /// page-level converter overrides an application one. Ancestors that are not
            /// VisualElements are skipped. If no ancestor has the key, the application dictionary's
            /// indexer decides the result.
            /// </summary>
            private object FindResource(string key) {
                foreach (var parent in parentValues) {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value)) {
                        return value;
                    }
                }
                return Application.Current.Resources[key];
            }
        }
    }
}
