using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using BraneNix.MobileApp.UIHelper;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using ScreenSize;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Control
{
    /// <summary>
    /// One photo filling the dialog, to be pinch-zoomed and panned. The photo is a stored photo id
    /// (ImageFilePath), or, with PhotoIdFlg false, an image source as is (ImageSourcePath). Closing
    /// completes the dialog; a tap outside cancels it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPinchDialog : DialogView
    {
        public class DialogArgs : BindableBase
        {
            private IPageDialogService _Dialog;
            public IPageDialogService Dialog
            {
                get => _Dialog;
                set => SetProperty(ref _Dialog, value);
            }

            public ComplexPhotoId ImageFilePath { get; set; }

            public ImageSource ImageSourcePath { get; set; }

            /// <summary>
            /// True: show ImageFilePath; false: show ImageSourcePath.
            /// </summary>
            public bool PhotoIdFlg { get; set; } = true;

            public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());
        }

        public DelegateCommand DialogClose =>
            _DialogClose ?? (_DialogClose = new DelegateCommand(() =>
            {
                DialogNotifier.Complete();
            }));
        private DelegateCommand _DialogClose;

        public PhotoPinchDialog()
        {
            InitializeComponent();

            btnClose.FontSize = double.Parse(new FontSizeModel(DeviceUtil.GetPlatform()).Medium);
        }

        public override void SetUp()
        {
            btnClose.BindingContext = this;

            var screen = DependencyService.Get<IScreenSize>().GetScreenSize();
            WidthRequest = screen.Width * 0.95;
            HeightRequest = screen.Height * 0.75;

            var args = BindingContext as DialogArgs;
            if (args.PhotoIdFlg)
            {
                PreviewImage.Source = (ImageSource)new PhotoFileLoaderConverter().Convert(args.ImageFilePath, typeof(ImageSource), null, null);
            }
            else
            {
                PreviewImage.Source = args.ImageSourcePath;
            }
        }

        public override void TearDown()
        {
        }

        public override void RunPresentationAnimation()
        {
        }

        public override void RunDismissalAnimation()
        {
        }

        public override void Destroy()
        {
        }
    }
}
