/*
 * Runs a ZXing camera scanner page whose scanning starts in the constructor and OnAppearing and
 * stops in OnDisappearing. Each scan result is checked on the main thread. A valid code asks the
 * user to confirm its middle twelve characters and, if accepted, is stored in the view model's
 * QRCode. Any other code is shown in a frame for one second.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRScanPage
    {
        public QRScanPage()
        {
            // XAMLファイルで宣言したオブジェクトを初期化し、
            // サブビューの生成と配置を行います
            InitializeComponent();

            zxing.IsAnalyzing = true;
            zxing.IsScanning = true;
            (BindingContext as ViewModels.QRScanPageViewModel).IsAnalyzing = true;
        }

        public void Handle_OnScanResult(Result result)
        {
            var data = BindingContext as ViewModels.QRScanPageViewModel;

            data.QRCode = "";
            data.FrameVisible = false;
            zxing.IsScanning = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Analysis is paused while this result is handled and turned back on at the end of
                // this block.
                zxing.IsAnalyzing = false;

                var codeSuccess = false;
                var codeCheck = false;
                if (result.Text.Length == 17)
                {
                    codeSuccess = true;
                    // The code is "HNT", a 12-character payload at indices 3 to 14, then "GO" at
                    // indices 15 and 16.
                    if(result.Text.Substring(0,3) == "HNT" && result.Text.Substring(15, 2) == "GO")
                    {
                        codeCheck = true;
                    }

                }
                if (codeSuccess && codeCheck)
                {
                    bool answer = await DisplayAlert("通知", "次の値を読み取りました：" + result.Text.Substring(3,12), "OK", "キャンセル");
                    if (answer)
                    {
                        data.QRCode = result.Text;
                    }
                }
                else
                {
                    // This branch covers a wrong length, prefix or suffix: the raw text shows for
                    // 1000 ms, then the frame hides.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        data.FrameVisible = true;
                        data.ScannedCode = result.Text;

                        await Task.Delay(1000);
                        data.FrameVisible = false;
                    });
                }

                zxing.IsAnalyzing = true;
            });
            // This runs as soon as the main-thread work is queued, not after it finishes.
            data.FrameVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            zxing.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            zxing.IsScanning = false;

            base.OnDisappearing();
        }
    }
}
