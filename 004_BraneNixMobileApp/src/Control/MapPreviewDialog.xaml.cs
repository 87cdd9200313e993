using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Client.Model;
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
    /// A large map with one pin at the given position, opened from the preview and edit screens'
    /// small maps. Closing completes the dialog; a tap outside cancels it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPreviewDialog : DialogView
    {
        public class DialogArgs : BindableBase
        {
            private IPageDialogService _Dialog;
            public IPageDialogService Dialog
            {
                get => _Dialog;
                set => SetProperty(ref _Dialog, value);
            }

            public double Lat { get; set; }
            public double Lng { get; set; }

            public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());
        }

        public DelegateCommand DialogClose =>
            _DialogClose ?? (_DialogClose = new DelegateCommand(() =>
            {
                DialogNotifier.Complete();
            }));
        private DelegateCommand _DialogClose;

        public MapPreviewDialog()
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
            var position = new Position(args.Lat, args.Lng);
            PreviewMap.Pins.Clear();
            PreviewMap.Pins.Add(new Pin
            {
                Label = string.Format("{0:F6}, {1:F6}", args.Lat, args.Lng),
                Position = position
            });
            PreviewMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(1)), false);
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
