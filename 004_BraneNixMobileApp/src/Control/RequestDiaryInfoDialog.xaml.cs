using ExifLib;
using BraneNix.Lib.Client.Model;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using System;
using System.Globalization;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BraneNix.MobileApp.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestDiaryInfoDialog : AiForms.Dialogs.Abstractions.DialogView
    {
        //共通データ
        public class DialogArgs : BindableBase
        {
            public enum DialogActionResult
            {
                OK,
                Cancel
            }
            //親画面
            private IPageDialogService _Dialog;
            public IPageDialogService Dialog
            {
                get => _Dialog;
                set => SetProperty(ref _Dialog, value);
            }

            private string _OtherEmail;
            public string OtherEmail
            {
                // The getter never returns null; the first read stores an empty string.
                get { return _OtherEmail ?? (_OtherEmail = string.Empty); }
                set
                {
                    // Any edit clears the error flag, which re-enables the OK button through the
                    // Reverse converter before the address is checked again.
                    this.isError = false;
                    SetProperty(ref _OtherEmail, value);
                }
            }


            private bool _isError;
            //こちらの結果
            public bool isError
            {
                get => _isError;
                set => SetProperty(ref _isError, value);
            }

            //こちらの結果
            public string Result { get; set; }

            public FontSizeModel FontSize
            {
                // A new model is built on every read, so it follows the current platform.
                get { return new FontSizeModel(DeviceUtil.GetPlatform()); }
            }
        }


        // コマンドで使う
        private DelegateCommand _DialogCloseOK;
        public DelegateCommand DialogCloseOK =>
            _DialogCloseOK ?? (_DialogCloseOK = new DelegateCommand(
            () =>
            {
                var dat = this.BindingContext as DialogArgs;

                // Clear Result first so a failed OK press never leaves an earlier value behind.
                dat.Result = "";

                //メールアドレスが存在する場合はチェックする
                if (!string.IsNullOrEmpty(dat.OtherEmail))
                {
                    dat.isError = !IsValidEmail(dat.OtherEmail);
                }
                else
                {
                    dat.isError = false;
                }


                // When the check fails, the dialog stays open, Result stays empty and the red
                // message shows until the address is edited.
                if (!dat.isError)
                {
                    //終了
                    dat.Result = "OK";
                    // Completion reports OK to the caller. Cancel below reports cancel with Result
                    // "Cancel".
                    DialogNotifier.Complete();
                }
            }));

        // コマンドで使う
        private DelegateCommand _DialogCloseCancel;
        public DelegateCommand DialogCloseCancel =>
            _DialogCloseCancel ?? (_DialogCloseCancel = new DelegateCommand(
            () =>
            {
                var dat = this.BindingContext as DialogArgs;

                dat.Result = "Cancel";
                DialogNotifier.Cancel();
            }));

        /// <summary>
        /// //コンストラクタ
        /// </summary>
        public RequestDiaryInfoDialog()
        {

            InitializeComponent();

            //フォント設定
            var fsm = new FontSizeModel(DeviceUtil.GetPlatform());
            Double label2 = Double.Parse(fsm.Medium);
            Double.Parse(fsm.Body);

            // All texts and buttons use the platform's Medium size.
            Label1.FontSize =
            Label2.FontSize =
            Label3.FontSize =
            Label4.FontSize =
            btnCloseCancel.FontSize =
            btnCloseOK.FontSize =
            label2;
        }



        /// <summary>
        /// 初期値設定など
        /// </summary>
        public override void SetUp()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;

            //コマンド設定
            this.btnCloseOK.BindingContext = this;
            this.btnCloseCancel.BindingContext = this;

            //スクリーンサイズ取得
            Size scrSize = DependencyService.Get<ScreenSize.IScreenSize>().GetScreenSize();

            // For example, a screen 1000 high gives 1000 × 1.04 × 0.75 = 780.
            this.WidthRequest = scrSize.Width * 0.95;
            this.HeightRequest = scrSize.Height * 1.04 * 0.75;

            var dat = this.BindingContext as DialogArgs;
        }

        public override void TearDown()
        {
            //何もしない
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

        /// <summary>
        /// メールアドレスのチェック
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        private bool IsValidEmail(string email)
        {
            if (String.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                // Normalize the domain
                email = Regex.Replace(email, @"(@)(.+)$", DomainMapper,
                                      RegexOptions.None, TimeSpan.FromMilliseconds(200));

                string DomainMapper(Match match)
                {
                    // Use IdnMapping class to convert Unicode domain names.
                    var idn = new IdnMapping();

                    // Pull out and process domain name (throws ArgumentException on invalid)
                    var domainName = idn.GetAscii(match.Groups[2].Value);

                    return match.Groups[1].Value + domainName;
                }
            }
            catch (RegexMatchTimeoutException e)
            {
                return false;
            }
            catch (ArgumentException e)
            {
                return false;
            }

            try
            {
                return Regex.IsMatch(email,
                    @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

    }

}
