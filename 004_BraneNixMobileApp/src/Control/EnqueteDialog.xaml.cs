/*
 * Shows a popup that loads a question list from the web API for one organization and route
 * pattern, and builds one EnqueteItem control per section. It keeps OK disabled until every
 * required item has an answer. SetUp sizes the dialog to the screen and fills the content. While
 * the user answers, each item's PropertyChanging event comes back to Enquete_PropertyChanging,
 * which unfocuses items or re-runs the required check. The OK command copies the answers into
 * their sections and completes the dialog, while Cancel clears Result. DialogArgs, the dialog's
 * BindingContext, carries the ids in and the isError and isOK flags out.
 */
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Essentials;
using Prism.Services;
using AiForms.Dialogs.Abstractions;

namespace BraneNix.MobileApp.Control
{
    public partial class EnqueteDialog : DialogView
    {
        private DelegateCommand _DialogCloseOK; //コマンドの公開用
        private DelegateCommand _DialogCloseCancel; //コマンドの公開用

        /// <summary>
        /// Items in section order, filled by SetUp and read by the required check and the OK
        /// command.
        /// </summary>
        public List<EnqueteItem> EnqList = new List<EnqueteItem>();
        public EnqueteDialog()
        {
            InitializeComponent();
            // double.Parse throws if a FontSizeModel size string is not numeric, so the dialog
            // would not be constructed.
            var FontSize = new FontSizeModel(DeviceUtil.GetPlatform());
            var FSmall = double.Parse(FontSize.Small);
            var FMedium = double.Parse(FontSize.Medium);
            var FBody = double.Parse(FontSize.Body);

            btnCloseCancel.FontSize = FMedium;
            btnCloseOK.FontSize = FMedium;
            EnqueteLabel1.FontSize = FMedium;
            EnqueteLabel2.FontSize = FSmall;

            ErrLabel.FontSize = FSmall;

            // OK starts disabled and is only enabled later by a RequiredCheck change.
            btnCloseOK.IsEnabled = false;
        }
        public override async void SetUp()
        {
            var DisplaySizeXaml = DeviceDisplay.MainDisplayInfo;

            // Without this, the buttons would inherit the DialogArgs BindingContext and could not
            // reach the command properties on this dialog.
            btnCloseOK.BindingContext = this;
            btnCloseCancel.BindingContext = this;

            var ScreenSizeA = DependencyService.Get<ScreenSize.IScreenSize>().GetScreenSize();

            // For example, a screen 400 wide gives a dialog 380 wide.
            this.WidthRequest = ScreenSizeA.Width * 0.95;

            // The two factors give 93.6% of the screen height, so 800 becomes 748.8.
            this.HeightRequest = ScreenSizeA.Height * 1.04 * 0.9;

            var sitem = (this.BindingContext as DialogArgs);
            // The caller sees an error unless the whole load-and-build block below succeeds.
            sitem.isError = true;
            sitem.isOK = false;

            var result = new RequestExtentionScheme();

            try
            {
                var _api = new RequestApi(Config.WebApiBaseUrl, Config.ApiKey);
                result = await _api.GetEnqueteList(sitem.OrganizationId, sitem.RoutePatternId);
                if (result != null)
                {
                    try
                    {
                        // A single layout receives every item and is added to EnqueteStack once,
                        // after the loop.
                        var staticItem = new StackLayout();
                        result.SectionList.ForEach(item => {

                            staticItem.Orientation = StackOrientation.Vertical;
                            staticItem.VerticalOptions = LayoutOptions.FillAndExpand;
                            staticItem.HorizontalOptions = LayoutOptions.FillAndExpand;
                            staticItem.Margin = new Thickness(0, 0, 0, 0);

                            // A Type 9999 section is not turned into an input. Its Label and first
                            // SelectValue fill the two header labels instead, and it never enters
                            // EnqList.
                            if (item.Type == 9999)
                            {
                                EnqueteLabel1.Text = item.Label;
                                if (item.SelectValue != null && item.SelectValue.Count > 0)
                                    EnqueteLabel2.Text = item.SelectValue[0];

                            }
                            else
                            {
                                var build = new EnqueteItem();
                                build.InputSection = item;
                                // Subscribing here is how each item's changes reach the focus and
                                // required-check logic below.
                                build.PropertyChanging += Enquete_PropertyChanging;
                                EnqList.Add(build);
                                staticItem.Children.Add(build);
                            }
                        });

                        EnqueteStack.Children.Add(staticItem);
                        // This is reached only if the API call returned a result and every section
                        // was built. Any exception, or a null result, leaves isError true and the
                        // dialog shows without inputs.
                        sitem.isError = false;
                    }
                    catch (Exception err)
                    {
                        var AA = err.Message;
                    }
                }
            }
            catch (Exception)
            {
            }

            // This stays false even after a successful load, so a form with no required items
            // still needs one RequiredCheck event before OK is enabled.
            btnCloseOK.IsEnabled = false;
        }

        private void Enquete_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == "InputSelect")
            {
                // Every item is flagged, including the sender.
                EnqList.ForEach(item => item.UnfocusCom = true);
            }
            if (e.PropertyName == "RequiredCheck")
            {
                bool Flg = false;
                // Flg is true if any required item has an empty answer. For example, with two
                // required items and only one answered, the error label shows and OK stays
                // disabled.
                EnqList.ForEach(item => { if(String.IsNullOrEmpty(item.AnsText) && item.InputSection.Required) { Flg = true; } });
                ErrLabel.IsVisible = Flg;

                btnCloseOK.IsEnabled = !Flg;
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

        //コマンドの公開用　OKボタン
        public DelegateCommand DialogCloseOK
        {
            get
            {
                // The command is created on first access and then reused.
                return _DialogCloseOK ?? (_DialogCloseOK = new DelegateCommand(() =>
                {
                    EnqList.ForEach(item => 
                    {
                        // Answers are written back to their sections only here, so Cancel leaves
                        // them untouched.
                        item.InputSection.AnswerInput = item.AnsText;
                    });
                    var sitem = (this.BindingContext as DialogArgs);
                    sitem.isOK = true;
                    // The caller reads isOK and the updated sections after Complete returns
                    // control to it.
                    this.DialogNotifier.Complete();
                }));
            }
        }

        //コマンドの公開用 キャンセルボタン
        public DelegateCommand DialogCloseCancel
        {
            get
            {
                return _DialogCloseCancel ?? (_DialogCloseCancel = new DelegateCommand(() =>
                {
                    var sitem = (this.BindingContext as DialogArgs);
                    // Result is cleared so the caller gets no route model from a cancelled dialog.
                    sitem.Result = null;
                    //ダイアログの更新処理をキャンセルする
                    this.DialogNotifier.Cancel();
                }));
            }
        }

        private async void btnTop_Clicked(object sender, EventArgs e)
        {
        }
        private async void btnTop_Focused(object sender, FocusEventArgs e)
        {
        }
        private async void ScrollViewItem_SizeChanged(object sender, EventArgs e)
        {
        }

        public class DialogArgs : BindableBase
        {
            private IPageDialogService _Dialog;
            private IUserDialogs _AcrDialog;
            private Guid _OrganizationId;
            private Guid _RoutePatternId;
            /// <summary>
            /// Starts true so that a dialog which never finishes loading reports an error.
            /// </summary>
            private bool _isError = true;
            private bool _isOK;

            public IPageDialogService Dialog
            {
                get { return _Dialog; }
                set { SetProperty(ref _Dialog, value); }
            }

            public IUserDialogs AcrDialog
            {
                get { return _AcrDialog; }
                set { SetProperty(ref _AcrDialog, value); }
            }

            public Guid OrganizationId
            {
                get { return _OrganizationId; }
                set { SetProperty(ref _OrganizationId, value); }
            }

            public Guid RoutePatternId
            {
                get { return _RoutePatternId; }
                set { SetProperty(ref _RoutePatternId, value); }
            }

            public bool isError
            {
                get { return _isError; }
                set { SetProperty(ref _isError, value); }
            }

            public bool isOK
            {
                get { return _isOK; }
                set { SetProperty(ref _isOK, value); }
            }

            public RequestRouteModel Result { get; set; }

            public FontSizeModel FontSize
            {
                // Each read builds a new FontSizeModel for the current platform.
                get { return new FontSizeModel(DeviceUtil.GetPlatform()); }
            }

            public DialogArgs()
            {
            }

            public enum DialogActionResult : int
            {
                OK = 0,
                Cancel = 1,
            }
        }
    }
}
