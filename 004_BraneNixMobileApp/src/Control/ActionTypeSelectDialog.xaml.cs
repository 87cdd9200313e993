using System.Collections.Generic;
using System.Linq;
using AiForms.Dialogs.Abstractions;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using ScreenSize;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Control
{
    /// <summary>
    /// Asks which kind of diary to create before DiaryCreate opens. One button per action type
    /// (those DiaryCreate's picker offers); a tap stores the choice in DialogArgs.Result, the
    /// value handed on as "SelectedActionType", and completes. Cancel leaves Result unset.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionTypeSelectDialog : DialogView
    {
        public class DialogArgs : BindableBase
        {
            private IPageDialogService _Dialog;
            public IPageDialogService Dialog
            {
                get => _Dialog;
                set => SetProperty(ref _Dialog, value);
            }

            /// <summary>
            /// Trap registration (MstTrap) and "not set" are left out, as in DiaryCreate.
            /// </summary>
            public List<KeyValuePair<int, string>> ActionTypeList { get; } =
                Constant.ActionTypeLabel.Where(d => d.Key > 0 && d.Key != (int)ActionType.MstTrap).ToList();

            public KeyValuePair<int, string> Result { get; set; }

            public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());
        }

        /// <summary>
        /// The parameter is the chosen KeyValuePair of ActionTypeList.
        /// </summary>
        public DelegateCommand<object> SelectActionType =>
            _SelectActionType ?? (_SelectActionType = new DelegateCommand<object>(o =>
            {
                ((DialogArgs)BindingContext).Result = (KeyValuePair<int, string>)o;
                DialogNotifier.Complete();
            }));
        private DelegateCommand<object> _SelectActionType;

        public DelegateCommand DialogCancel =>
            _DialogCancel ?? (_DialogCancel = new DelegateCommand(() =>
            {
                DialogNotifier.Cancel();
            }));
        private DelegateCommand _DialogCancel;

        public ActionTypeSelectDialog()
        {
            InitializeComponent();

            var size = new FontSizeModel(DeviceUtil.GetPlatform());
            Label1.FontSize = double.Parse(size.Large);
            btnCancel.FontSize = double.Parse(size.Medium);
        }

        public override void SetUp()
        {
            btnCancel.BindingContext = this;

            var screen = DependencyService.Get<IScreenSize>().GetScreenSize();
            WidthRequest = screen.Width * 0.9;

            var args = BindingContext as DialogArgs;
            var size = double.Parse(args.FontSize.Large);
            ActionTypeButtons.Children.Clear();
            args.ActionTypeList.ForEach(item =>
            {
                ActionTypeButtons.Children.Add(new Button
                {
                    Text = item.Value,
                    FontSize = size,
                    BackgroundColor = Color.FromHex("#C3EAD1"),
                    TextColor = Color.Black,
                    Command = SelectActionType,
                    CommandParameter = item
                });
            });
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
