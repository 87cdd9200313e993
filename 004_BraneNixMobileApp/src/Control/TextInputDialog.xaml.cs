/*
 * Shows an input dialog whose fields come from the web API. SetUp reads the DialogArgs in
 * BindingContext and fetches a section list for its organization and route pattern. It then builds
 * one EnqueteItem per section into a stack at the top of Input_02, and keeps those items in
 * EnqList for the focus handler and the OK command. OK copies each item's text into its section's
 * AnswerInput, sets isOK and completes the dialog. Cancel clears Result and cancels the dialog.
 */
using AiForms.Dialogs.Abstractions;

using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Mvvm;
using Prism.Services;
using Prism.Commands;
using BraneNix.MobileApp.UIHelper;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;

namespace BraneNix.MobileApp.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextInputDialog : DialogView
    {
        public TextInputDialog()
        {
            InitializeComponent();
            FontSizeModel fsm = new FontSizeModel(DeviceUtil.GetPlatform());
            double fs18 = double.Parse(fsm.Small);
            double fs20 = double.Parse(fsm.Medium);
            double fs22 = double.Parse(fsm.Body);
        }

        /// <summary>
        /// Carries the dialog's inputs and outcome. SetUp reads OrganizationId and RoutePatternId
        /// from it, and each setter goes through SetProperty so bound views see the change.
        /// </summary>
        public class DialogArgs : BindableBase
        {
            private IPageDialogService _Dialog;
            public IPageDialogService Dialog
            {
                get { return _Dialog; }
                set { SetProperty(ref _Dialog, value); }
            }
            private Guid _OrganizationId;
            public Guid OrganizationId
            {
                get { return _OrganizationId; }
                set { SetProperty(ref _OrganizationId, value); }
            }
            private Guid _RoutePatternId;
            public Guid RoutePatternId
            {
                get { return _RoutePatternId; }
                set { SetProperty(ref _RoutePatternId, value); }
            }
            /// <summary>
            /// Starts true, and SetUp sets it to true again on every opening.
            /// </summary>
            private bool _isError =true;
            public bool isError
            {
                get { return _isError; }
                set { SetProperty(ref _isError, value); }
            }
            /// <summary>
            /// Stays false unless the OK command runs, so a caller can use it to tell OK apart from
            /// cancel.
            /// </summary>
            private bool _isOK;
            public bool isOK
            {
                get { return _isOK; }
                set { SetProperty(ref _isOK, value); }
            }


            public enum DialogActionResult
            {
                OK,
                Cancel
            }

            public RequestRouteModel Result { get; set; }

            /// <summary>
            /// Builds a new FontSizeModel for the current platform on each read.
            /// </summary>
            public FontSizeModel FontSize { get { return new FontSizeModel(DeviceUtil.GetPlatform()); } }
        }

        /// <summary>
        /// Filled by SetUp in section order. A section with Type 9999 gets no field, never appears
        /// here, and so gets no AnswerInput on OK.
        /// </summary>
        public List<EnqueteItem> EnqList = new List<EnqueteItem>();
        public override async void SetUp()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

            // Gives these buttons the dialog itself as context, so their bindings resolve against
            // this class rather than against the DialogArgs.
            btnClose.BindingContext = this;
            btnClear.BindingContext = this;
          
            var screenSize = DependencyService.Get<ScreenSize.IScreenSize>().GetScreenSize();
            // For example, a 400 by 800 screen gives a dialog 380 wide and 748.8 high, because
            // 1.04 times 0.9 is 0.936 of the height.
            WidthRequest = screenSize.Width * 0.95;
            HeightRequest = screenSize.Height * 1.04 * 0.9;
            // BindingContext must already be a DialogArgs before SetUp runs; otherwise da is null
            // and the next line throws.
            DialogArgs da = BindingContext as DialogArgs;
            da.isError = true;
            da.isOK = false;

            var resultSchema = new RequestExtentionScheme();
            resultSchema = await new RequestApi(Config.WebApiBaseUrl, Config.ApiKey).GetEnqueteList(da.OrganizationId, da.RoutePatternId);

            try
            {
                StackLayout dynamicItem = new StackLayout();
                // The layout properties are set inside the loop, so an empty SectionList still
                // inserts the stack but leaves it with default layout.
                resultSchema.SectionList.ForEach((item) =>
                {
                    dynamicItem.Orientation = StackOrientation.Vertical;
                    dynamicItem.VerticalOptions = LayoutOptions.FillAndExpand;
                    dynamicItem.HorizontalOptions = LayoutOptions.FillAndExpand;
                    dynamicItem.Margin = new Thickness(0, 0, 0, 0);
                    if (item.Type != 9999)
                    {
                        EnqueteItem dynamicEnq = new EnqueteItem();
                        dynamicEnq.InputSection = item;
                        // All fields report to one handler, which unfocuses every field.
                        dynamicEnq.PropertyChanging += Enquete_PropertyChanging;
                        EnqList.Add(dynamicEnq);
                        dynamicItem.Children.Add(dynamicEnq);
                    }
                });
                // The fields go above the editor and its buttons.
                Input_02.Children.Insert(0, dynamicItem);
            }
            catch (Exception ex)
            {
                var test = ex.Message;
            }
        }

        private void Enquete_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // When any field's InputSelect is about to change, every field in EnqList is
            // unfocused, the sender included.
            if (e.PropertyName == "InputSelect")
            {
                EnqList.ForEach((item) =>
                {
                    item.Unfocus();

                });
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

        DelegateCommand _DialogCloseOK;
        /// <summary>
        /// The command is created on first read and then cached, so every read returns the same
        /// instance.
        /// </summary>
        public DelegateCommand DialogCloseOK =>_DialogCloseOK ?? (_DialogCloseOK = new DelegateCommand(() =>
        {
            var da = BindingContext as DialogArgs;
            EnqList.ForEach((item) =>
            {
                // Answers are copied only here, so cancelling leaves each section's AnswerInput
                // unchanged.
                item.InputSection.AnswerInput = item.InputValueText;
            });
            da.isOK = true;
            DialogNotifier.Complete();
        }));

        DelegateCommand _DialogCloseCancel;
        public DelegateCommand DialogCloseCancel => _DialogCloseCancel ?? (_DialogCloseCancel = new DelegateCommand(() =>
        {
            (BindingContext as DialogArgs).Result = null;
            // isOK stays false, as SetUp left it.
            DialogNotifier.Cancel();
        }));

        async void btnTop_Clicked(object sender, System.EventArgs e)
        {
        }

    }
}
