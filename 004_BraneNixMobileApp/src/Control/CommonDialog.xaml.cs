using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Model;
using Plugin.Iconize;
using Prism.Commands;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using BraneNix.MobileApp.UIHelper;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Animations;

namespace BraneNix.MobileApp.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommonDialog : PopupPage
    {
        public TaskCompletionSource<bool> _tcs;

        /// <summary>
        /// Popup with a title, three message slots, two optional links and one or two answer
        /// buttons. Message needs at least three entries and URL at least two, or indexing throws.
        /// Label3 is never hidden, even when its text is empty.
        /// </summary>
        public CommonDialog(string Title , List<string> Message , List<string> URL , string ButtonName1 ,string ButtonName2 = ""  )
        {
            InitializeComponent();

            Image1.Source = ImageSource.FromResource("BraneNix.MobileApp.Asset.logo.png");
            FontSizeModel tFontSize = new FontSizeModel(DeviceUtil.GetPlatform());
            // The size strings are parsed with the current culture, so a value written with a
            // different decimal separator than the device uses throws or reads wrong.
            double dMedium = double.Parse(tFontSize.Medium);
            double dLarge = double.Parse(tFontSize.Large);
            Title1.FontSize = dLarge;
            Label1.FontSize = dMedium;
            Label2.FontSize = dMedium;
            Label3.FontSize = dMedium;
            Link1.FontSize = dMedium;
            Link2.FontSize = dMedium;
            Button1Text.FontSize = dLarge;
            Button2Text.FontSize = dLarge;

            // The tap commands live on this page rather than on a view model, so these controls
            // bind to the page itself for the XAML command bindings to resolve.
            btnOK.BindingContext = this;
            btnNG.BindingContext = this;
            Link1.BindingContext = this;
            Link2.BindingContext = this;
            Title1.Text = Title;
            Label1.Text = Message[0];
            Label2.Text = Message[1];
            Label3.Text = Message[2];
            Button1Text.Text = ButtonName1;
            Button2Text.Text = ButtonName2;

            // Only the second button can be dropped. Passing an empty ButtonName2 leaves a single
            // button that resolves to true.
            if (string.IsNullOrEmpty(ButtonName2))
            {
                Button2.IsVisible = false;
            }
            if (string.IsNullOrEmpty(Message[0]))
            {
                Label1.IsVisible = false;
            }
            if (string.IsNullOrEmpty(Message[1]))
            {
                Label2.IsVisible = false;
            }
            // An empty URL hides the whole link label, so the command below never sees an empty
            // string.
            if (string.IsNullOrEmpty(URL[0]))
            {
                LinkP1.IsVisible = false;
            }
            if (string.IsNullOrEmpty(URL[1]))
            {
                LinkP2.IsVisible = false;
            }
            UriStr1 = URL[0];
            UriStr2 = URL[1];





        }

        public string UriStr1 { get; set; }
        public string UriStr2 { get; set; }


        private DelegateCommand _LinkUrl1;
        public DelegateCommand LinkUrl1 =>
            _LinkUrl1 ?? (_LinkUrl1 = new DelegateCommand(() =>
            {

                // Throws UriFormatException when the stored text is not an absolute URI.
                var uri = new Uri(UriStr1);
                DependencyService.Get<WebBrowserService.IWebBrowserService>().Open(uri);

            }));

        private DelegateCommand _LinkUrl2;
        public DelegateCommand LinkUrl2 =>
            _LinkUrl2 ?? (_LinkUrl2 = new DelegateCommand(() =>
            {

                var uri = new Uri(UriStr2);
                DependencyService.Get<WebBrowserService.IWebBrowserService>().Open(uri);

            }));


        /// <summary>
        /// Builds a new model on every read rather than caching one.
        /// </summary>
        public FontSizeModel FontSize
        {
            get
            {
                return new FontSizeModel(DeviceUtil.GetPlatform());
            }
        }


        private DelegateCommand _OKTap;
        public DelegateCommand OKTap =>
            _OKTap ?? (_OKTap = new DelegateCommand(() =>
            {
                // A second tap that lands before the pop finishes finds the task already completed
                // and returns without popping again. The null check covers a tap when the
                // page was pushed without Show.
                if (_tcs != null && !_tcs.TrySetResult(true)) return;
                // The pop is not awaited, so the caller resumes once the result is set, possibly
                // while the closing animation is still running.
                _ = PopupNavigation.Instance.PopAsync(true);
            }));

        private DelegateCommand _NGTap;
        public DelegateCommand NGTap =>
            _NGTap ?? (_NGTap = new DelegateCommand(() =>
            {
                if (_tcs != null && !_tcs.TrySetResult(false)) return;
                _ = PopupNavigation.Instance.PopAsync(true);
            }));
        /// <summary>
        /// Pushes this page and completes with true for the first button and false for the second.
        /// The task only finishes after a button tap, because back is swallowed and background taps
        /// do not close the popup.
        /// </summary>
        public async Task<bool> Show()
        {
            _tcs = new TaskCompletionSource<bool>();
            await Navigation.PushPopupAsync(this, true);
            return await _tcs.Task;
        }

        protected override void OnAppearing()
        {
            // You can use this method instead of 'Appearing' event handler
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // You can use this method instead of 'Disappearing' event handler
            base.OnDisappearing();
        }

        protected override void OnAppearingAnimationBegin()
        {
            // You can use this method instead of 'Appearing' event handler
            base.OnAppearingAnimationBegin();
        }
        protected override void OnAppearingAnimationEnd()
        {
            // You can use this method instead of 'Appearing' event handler
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin()
        {
            // You can use this method instead of 'Disappearing' event handler
            base.OnDisappearingAnimationBegin();
        }
        protected override void OnDisappearingAnimationEnd()
        {
            // You can use this method instead of 'Disappearing' event handler
            base.OnDisappearingAnimationEnd();
        }

        // ### Async methods can be used here ###
        protected override Task OnAppearingAnimationBeginAsync()
        {
            // You can use this method instead of 'Appearing' event handler for async methods
            return base.OnAppearingAnimationBeginAsync();
        }
        protected override Task OnAppearingAnimationEndAsync()
        {
            // You can use this method instead of 'Appearing' event handler for async methods
            return base.OnAppearingAnimationEndAsync();
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            // You can use this method instead of 'Disappearing' event handler for async methods
            return base.OnDisappearingAnimationBeginAsync();
        }
        protected override Task OnDisappearingAnimationEndAsync()
        {
            // You can use this method instead of 'Disappearing' event handler for async methods
            return base.OnDisappearingAnimationEndAsync();
        }

        /// <summary>
        /// Returning true swallows the hardware back button so the dialog cannot be left without an
        /// answer.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
