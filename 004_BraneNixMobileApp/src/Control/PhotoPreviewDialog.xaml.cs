using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using BraneNix.MobileApp.UIHelper;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using ScreenSize;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Control
{
    /// <summary>
    /// A photo of the gallery (not yet part of a diary) with the place it was taken. The user
    /// makes a diary from it or deletes it (after confirming): both set DialogArgs.Result and
    /// complete, and the caller does the work. Closing, or a tap outside, cancels.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPreviewDialog : DialogView
    {
        public class DialogArgs : BindableBase
        {
            /// <summary>
            /// The callers read the number too: 1 makes a diary, 2 deletes the photo.
            /// </summary>
            public enum DialogActionResult
            {
                Close = 0,
                DiaryCreate = 1,
                PhotoDelete = 2,
            }

            private IPageDialogService _Dialog;
            public IPageDialogService Dialog
            {
                get => _Dialog;
                set => SetProperty(ref _Dialog, value);
            }

            public GalleryModel Gallery { get; set; }

            public ComplexPhotoId ImageFilePath { get; set; }

            public double Lat { get; set; }
            public double Lng { get; set; }

            private bool _mapDispFlg;
            /// <summary>
            /// The photo has a position: the map shows it, otherwise a notice.
            /// </summary>
            public bool mapDispFlg
            {
                get => _mapDispFlg;
                set => SetProperty(ref _mapDispFlg, value);
            }

            private bool _fakingFlg;
            /// <summary>
            /// The position was set by hand.
            /// </summary>
            public bool fakingFlg
            {
                get => _fakingFlg;
                set => SetProperty(ref _fakingFlg, value);
            }

            public DialogActionResult Result { get; set; }

            public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());
        }

        public DelegateCommand DiaryCreate =>
            _DiaryCreate ?? (_DiaryCreate = new DelegateCommand(() =>
            {
                ((DialogArgs)BindingContext).Result = DialogArgs.DialogActionResult.DiaryCreate;
                DialogNotifier.Complete();
            }));
        private DelegateCommand _DiaryCreate;

        public DelegateCommand PhotoDelete =>
            _PhotoDelete ?? (_PhotoDelete = new DelegateCommand(async () =>
            {
                var args = (DialogArgs)BindingContext;
                if (await args.Dialog.DisplayAlertAsync("削除確認", "この写真を削除しますか？", "OK", "キャンセル"))
                {
                    args.Result = DialogArgs.DialogActionResult.PhotoDelete;
                    DialogNotifier.Complete();
                }
            }));
        private DelegateCommand _PhotoDelete;

        public DelegateCommand DialogClose =>
            _DialogClose ?? (_DialogClose = new DelegateCommand(() =>
            {
                ((DialogArgs)BindingContext).Result = DialogArgs.DialogActionResult.Close;
                DialogNotifier.Cancel();
            }));
        private DelegateCommand _DialogClose;

        public PhotoPreviewDialog()
        {
            InitializeComponent();

            var size = new FontSizeModel(DeviceUtil.GetPlatform());
            var medium = double.Parse(size.Medium);
            Label1.FontSize = medium;
            Label2.FontSize = medium;
            btnDelete.FontSize = medium;
            btnDiaryCreate.FontSize = medium;
            btnClose.FontSize = medium;
        }

        public override void SetUp()
        {
            btnDelete.BindingContext = this;
            btnDiaryCreate.BindingContext = this;
            btnClose.BindingContext = this;

            var screen = DependencyService.Get<IScreenSize>().GetScreenSize();
            WidthRequest = screen.Width * 0.95;
            HeightRequest = screen.Height * 0.8;

            var args = BindingContext as DialogArgs;
            PreviewImage.Source = (ImageSource)new PhotoFileLoaderConverter().Convert(args.ImageFilePath, typeof(ImageSource), null, null);

            PreviewMap.Pins.Clear();
            if (args.mapDispFlg)
            {
                var position = new Xamarin.Forms.GoogleMaps.Position(args.Lat, args.Lng);
                PreviewMap.Pins.Add(new Pin
                {
                    Label = string.Format("{0:F6}, {1:F6}", args.Lat, args.Lng),
                    Position = position
                });
                PreviewMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(1)), false);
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
