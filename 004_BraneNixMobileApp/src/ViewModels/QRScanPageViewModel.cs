/*
 * Holds the state of a QR scanning page and sends the decoded text back to the previous page. A
 * binding writes the text into QRCode. The first non-empty value while IsAnalyzing is true turns
 * analysis off and starts GoBackObserved, which calls GoBackExec to go back with the text under
 * the "QRCode" key. If that navigation throws, analysis is turned back on so a later scan can
 * retry, and OnNavigatedTo re-arms analysis and scanning whenever the page is shown.
 */
using Prism.Navigation;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
#nullable enable

namespace BraneNix.MobileApp.ViewModels
{
    public class QRScanPageViewModel : ViewModelBase, INotifyPropertyChanged
    {
        readonly INavigationService Nav;
        private string _QRCode;
        /// <summary>
        /// Starts true, so the first code read after construction is accepted.
        /// </summary>
        private bool isAnalyzing = true;
        private bool isScanning;
        private string? scannedCode;
        private bool frameVisible;
        public event PropertyChangedEventHandler? PropertyChanged;

        public QRScanPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            Nav = navigationService;
            IsAnalyzing = true;
        }

        public string QRCode
        {
            get => _QRCode;
            set
            {
                _QRCode = value;
                // A non-empty value starts navigation back once; analysis stays off until the page
                // is shown again. The setter returns before that navigation finishes.
                if (!string.IsNullOrEmpty(_QRCode) && IsAnalyzing)
                {
                    IsAnalyzing = false;
                    GoBackObserved();
                }
            }
        }

        /// <summary>
        /// Lets the synchronous setter start async navigation. It catches any exception from
        /// GoBackExec, so nothing escapes this async void method, and turns IsAnalyzing back on so
        /// the next QRCode value can trigger another attempt.
        /// </summary>
        private async void GoBackObserved()
        {
            try
            {
                await GoBackExec();
            }
            catch (System.Exception)
            {
                IsAnalyzing = true;
            }
        }

        public async Task GoBackExec()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            // Reads _QRCode when this line runs, so a value the setter stores before then replaces
            // the one that started the navigation.
            navigationParameters.Add("QRCode", _QRCode);
            await Nav.GoBackAsync(navigationParameters);
        }

        public bool IsAnalyzing
        {
            get => isAnalyzing;
            set
            {
                // Notifies only on a real change, so assigning the same value twice raises
                // PropertyChanged once.
                if (isAnalyzing != value)
                {
                    isAnalyzing = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAnalyzing)));
                }
            }
        }

        public bool IsScanning
        {
            get => isScanning;
            set
            {
                if (isScanning != value)
                {
                    isScanning = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsScanning)));
                }
            }
        }

        public string? ScannedCode
        {
            get => scannedCode;
            set
            {
                if (scannedCode != value)
                {
                    scannedCode = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ScannedCode)));
                }
            }
        }

        public bool FrameVisible
        {
            get => frameVisible;
            set
            {
                if (frameVisible != value)
                {
                    frameVisible = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FrameVisible)));
                }
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Runs on every arrival at the page, re-enabling analysis that an earlier scan
                // turned off. Any exception in this block is caught and discarded.
                IsAnalyzing = true;
                IsScanning = true;
                base.OnNavigatedTo(parameters);
            }
            catch (System.Exception e)
            {
                string message = e.Message;
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }
    }
}
