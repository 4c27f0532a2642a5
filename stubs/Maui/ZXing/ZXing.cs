// Stand-in for ZXing.Net.Maui: the barcode camera view (the camera: the code it "sees" comes from the
// environment variable OBLEVEX_BARCODE_TEXT, read when detection starts), the barcode generator view,
// reader options, formats and the detection results, and UseBarcodeReader.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui
{
    [Flags]
    public enum BarcodeFormat
    {
        Itf = 256, MaxiCode = 512, Pdf417 = 1024, QrCode = 2048, Rss14 = 4096, RssExpanded = 8192, UpcA = 16384, UpcE = 32768,
    }

    public partial class BarcodeReaderOptions
    {
        public bool AutoRotate { get; init; }
        public BarcodeFormat Formats { get; init; }
        public bool Multiple { get; init; }
    }

    public partial record BarcodeResult(string Value, BarcodeFormat Format);

    public partial class BarcodeDetectionEventArgs : EventArgs
    {
        public BarcodeDetectionEventArgs(BarcodeResult[] results) => Results = results;
        public BarcodeResult[] Results { get; }
    }

    /// <summary>
    /// The camera view: when detection is on (at start, or when IsDetecting turns true) it "sees" the code in
    /// OBLEVEX_BARCODE_TEXT, if any, and raises BarcodesDetected once for it, shortly after, as a camera would.
    /// </summary>
    public partial class CameraBarcodeReaderView : View
    {
        public static readonly BindableProperty IsDetectingProperty = BindableProperty.Create(nameof(IsDetecting), typeof(bool), typeof(CameraBarcodeReaderView), true,
            propertyChanged: (b, o, n) => ((CameraBarcodeReaderView)b).OnDetectingChanged((bool)n));

        bool _seen;

        public CameraBarcodeReaderView() => Loaded += (s, e) => OnDetectingChanged(IsDetecting);

        public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

        public BarcodeReaderOptions Options { get; set; } = new BarcodeReaderOptions();
        public bool IsDetecting { get => (bool)GetValue(IsDetectingProperty); set => SetValue(IsDetectingProperty, value); }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
                OnDetectingChanged(IsDetecting);
        }

        void OnDetectingChanged(bool detecting)
        {
            if (!detecting)
            {
                _seen = false;
                return;
            }
            if (_seen)
                return;
            var code = Environment.GetEnvironmentVariable("OBLEVEX_BARCODE_TEXT");
            if (string.IsNullOrEmpty(code))
                return;
            _seen = true;
            var format = Options?.Formats is BarcodeFormat f && f != 0 ? f : BarcodeFormat.QrCode;
            _ = Task.Delay(200).ContinueWith(_ =>
            {
                if (IsDetecting)
                {
                    Console.WriteLine($"[camera] barcode {code}");
                    BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(new[] { new BarcodeResult(code, format) }));
                }
            }, TaskScheduler.Default);
        }
    }
}

namespace ZXing.Net.Maui.Controls
{
    public partial class BarcodeGeneratorView : View { }

    public static partial class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }
}
