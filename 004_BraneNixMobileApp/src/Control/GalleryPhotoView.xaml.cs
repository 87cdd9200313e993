namespace BraneNix.MobileApp.Control
{
    using System.Linq;
    using BraneNix.Lib.Client.Model;
    using BraneNix.Lib.Core;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// One tile of GalleryView: the first photo of a gallery item (diary or photo), as
    /// TrapGalleryPhotoView shows a trap.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryPhotoView : ContentView
    {
        public GalleryPhotoView()
        {
            InitializeComponent();

            // The image binds to this view's ImageSource, not to the inherited item.
            PhotoImage.BindingContext = this;
        }

        public static readonly BindableProperty ImageFilesProperty =
            BindableProperty.Create(
                propertyName: "ImageFiles",
                returnType: typeof(GalleryModel),
                declaringType: typeof(GalleryPhotoView),
                defaultValue: default(GalleryModel),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ctrl = (GalleryPhotoView)bindable;
                    var item = (GalleryModel)newValue;
                    // An item without photos shows the Guid.Empty "no photo" file.
                    var photoId = item?.PhotoIdList != null && item.PhotoIdList.Any() ? item.PhotoIdList.First() : System.Guid.Empty;
                    ctrl.ImageSource = item == null ? null : new ComplexPhotoId(item.UserId, photoId, PhotoSize.S);
                });

        public GalleryModel ImageFiles
        {
            get => (GalleryModel)GetValue(ImageFilesProperty);
            set => SetValue(ImageFilesProperty, value);
        }

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(
                propertyName: "ImageSource",
                returnType: typeof(ComplexPhotoId),
                declaringType: typeof(GalleryPhotoView),
                defaultValue: default(ComplexPhotoId));

        public ComplexPhotoId ImageSource
        {
            get => (ComplexPhotoId)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
    }
}
