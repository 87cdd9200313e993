/*
 * Shows one trap gallery entry as a small photo with a remove marker whose visibility follows the
 * entry. Assigning ImageFiles derives ImageSource at size S from the entry's user and first photo
 * id, and sets the marker from the entry's removed flag. Both property-changed callbacks send the
 * new value back through the CLR setter, so bound values get the same derivation as values set in
 * code.
 */
namespace BraneNix.MobileApp.Control
{
    using System.Linq;
    using BraneNix.Lib.Client.Model;
    using BraneNix.Lib.Core;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrapGalleryPhotoView : ContentView
    {
        public TrapGalleryPhotoView()
        {
            InitializeComponent();

            // Bindings on PhotoImage resolve against this view's own properties, such as
            // ImageSource, not the inherited context.
            PhotoImage.BindingContext = this;


            // The platform's font sizes arrive as strings and are parsed with double.Parse, which
            // throws if a value is not numeric.
            var dict = new FontSizeModel(DeviceUtil.GetPlatform());
            var mediumFontSize = double.Parse(dict.Medium);
            var largeFontSize = double.Parse(dict.Large);
            removeImage.FontSize = mediumFontSize;

        }

        public static readonly BindableProperty ImageFilesProperty =
            BindableProperty.Create(
                propertyName: "ImageFiles",
                returnType: typeof(TrapGalleryModel),
                declaringType: typeof(TrapGalleryPhotoView),
                defaultValue: default(TrapGalleryModel),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // Values set by a binding reach SetValue directly and skip the CLR setter, so
                    // they are routed through it here.
                    var ctrl = (bindable as TrapGalleryPhotoView);
                    ctrl.ImageFiles = (TrapGalleryModel)newValue;
                });

        public TrapGalleryModel ImageFiles
        {
            get => (TrapGalleryModel)GetValue(ImageFilesProperty);
            set
            {
                SetValue(ImageFilesProperty, value);
                if (value == null)
                {
                    // A null entry clears the image and hides the remove marker.
                    ImageSource = default(ComplexPhotoId);
                    removeImage.IsVisible = false;
                    return;
                }
                if (value.PhotoIdList.Any())
                {
                    ImageSource = new ComplexPhotoId(value.UserId, value.PhotoIdList.First(), PhotoSize.S);
                }
                else
                {
                    // An entry with no photos still yields an id with the user but Guid.Empty as
                    // the photo.
                    ImageSource = new ComplexPhotoId(value.UserId, System.Guid.Empty, PhotoSize.S);
                }
                removeImage.IsVisible = value.IsRemoved;
            }
        }

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(
                propertyName: "ImageSource",
                returnType: typeof(ComplexPhotoId),
                declaringType: typeof(TrapGalleryPhotoView),
                defaultValue: default(ComplexPhotoId),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ctrl = (bindable as TrapGalleryPhotoView);
                    ctrl.ImageSource = (ComplexPhotoId)newValue;
                });

        public ComplexPhotoId ImageSource
        {
            get => (ComplexPhotoId)GetValue(ImageSourceProperty);
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }
        public FontSizeModel FontSize
        {
            get
            {
                // Each read builds a new model for the current platform.
                return new FontSizeModel(DeviceUtil.GetPlatform());
            }
        }
    }
}
