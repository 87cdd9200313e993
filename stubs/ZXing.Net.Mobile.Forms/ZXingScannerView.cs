// Stand-in for the ZXing.Net.Mobile.Forms scanner view: while it is scanning and analyzing, the
// person holding the phone "points the camera" by typing the path of an image file on standard
// input; the image (loaded by SixLabors.ImageSharp) is decoded by ZXing.Net and OnScanResult is
// raised on the main loop with the ZXing result. An image without a code is skipped and the next
// line read; an empty line or the end of input stops reading until scanning starts again.
using System;
using System.Threading.Tasks;
using SixLabors.ImageSharp.PixelFormats;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
                propertyChanged: (b, o, n) => ((ZXingScannerView)b).OnStateChanged());

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true,
                propertyChanged: (b, o, n) => ((ZXingScannerView)b).OnStateChanged());

        private bool reading;

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        private void OnStateChanged()
        {
            if (IsScanning && IsAnalyzing)
            {
                // Looked at again on the main loop, so that state changes made in the same turn
                // (e.g. the page leaving) are seen first.
                Device.BeginInvokeOnMainThread(ReadNext);
            }
        }

        private void ReadNext()
        {
            if (reading || !IsScanning || !IsAnalyzing)
            {
                return;
            }
            reading = true;
            Task.Run(() =>
            {
                Console.WriteLine("QR scanner: path of an image to scan (empty line stops)?");
                return Console.In.ReadLine();
            }).ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
            {
                reading = false;
                var line = t.IsFaulted ? null : t.Result?.Trim();
                if (string.IsNullOrEmpty(line) || !IsScanning)
                {
                    return;
                }
                var result = Decode(line);
                if (result == null)
                {
                    Console.WriteLine("QR scanner: no code found in " + line);
                }
                else if (IsAnalyzing)
                {
                    OnScanResult?.Invoke(result);
                }
                // The next frame: read again if the page still scans and analyzes.
                Device.BeginInvokeOnMainThread(ReadNext);
            }));
        }

        private static Result Decode(string path)
        {
            try
            {
                using (var image = SixLabors.ImageSharp.Image.Load<Rgb24>(path))
                {
                    var pixels = new byte[image.Width * image.Height * 3];
                    image.CopyPixelDataTo(pixels);
                    var source = new RGBLuminanceSource(pixels, image.Width, image.Height);
                    var reader = new BarcodeReaderGeneric { AutoRotate = true };
                    reader.Options.TryHarder = true;
                    return reader.Decode(source);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("QR scanner: cannot read " + path + ": " + e.Message);
                return null;
            }
        }
    }
}
