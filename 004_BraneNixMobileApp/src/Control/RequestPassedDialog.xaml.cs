/*
 * Shows a modal dialog built on the AiForms DialogView. The constructor sizes five labels from the
 * platform's medium and large font sizes. SetUp points the close button at the dialog and sets the
 * dialog's width. The close command writes OK into the DialogArgs binding context, then completes
 * the notifier, so the caller reads Result from the DialogArgs it supplied.
 */
using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Client.Model;
using Prism.Commands;
using ScreenSize;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestPassedDialog : DialogView            
    {
        /// <summary>
        /// Created once on first access and cached in _DialogClose; the cast throws if the binding
        /// context is not a DialogArgs.
        /// </summary>
        public DelegateCommand DialogClose =>
            _DialogClose ?? (_DialogClose = new DelegateCommand(() => {
                ((DialogArgs)this.BindingContext).Result = DialogArgs.DialogActionResult.OK;                
                // Result is set before Complete, so it already holds OK when the dialog finishes.
                this.DialogNotifier.Complete();
            }));
        DelegateCommand _DialogClose;

        //////////////////////////////////////////////////////////////////////////
        public class DialogArgs : Prism.Mvvm.BindableBase
        {
            private Prism.Services.IPageDialogService _Dialog;
            public Prism.Services.IPageDialogService Dialog
            {
                get { return _Dialog; }
                set { SetProperty(ref _Dialog, value); }
            }
            private string _SerialNo;
            public string SerialNo
            {
                get { return _SerialNo; }
                set { SetProperty(ref _SerialNo, value); }
            }
            private bool _isNotQR;
            public bool isNotQR
            {
                get { return _isNotQR; }
                set { SetProperty(ref _isNotQR, value); }
            }
            public enum DialogActionResult { OK, Cancel }
            public DialogActionResult Result { get; set; }
            /// <summary>
            /// Builds a new FontSizeModel on every read.
            /// </summary>
            public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());
        }
        //////////////////////////////////////////////////////////////////////////
        public RequestPassedDialog()
        {            
            InitializeComponent();

            var size = new FontSizeModel(DeviceUtil.GetPlatform());
            // double.Parse uses the current culture and throws if the size string is not a number.
            var NormalSize = double.Parse(size.Medium);
            var BigSize = double.Parse(size.Large);
            Label1.FontSize = NormalSize;
            Label2.FontSize = NormalSize;
            Label3.FontSize = BigSize;
            Label4.FontSize = BigSize;
            Label5.FontSize = NormalSize;
        }
        public override void SetUp()
        {
            // Bindings on the button resolve against the dialog itself, where DialogClose is
            // defined, rather than against DialogArgs.
            this.btnClose.BindingContext = this;
            var screen = DependencyService.Get<IScreenSize>().GetScreenSize();
            // Width is 90 percent of the screen; for example, a width of 400 gives 360.
            WidthRequest = screen.Width * 0.9d;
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
