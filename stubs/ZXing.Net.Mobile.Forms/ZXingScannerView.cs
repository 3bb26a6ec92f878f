// Stand-in for ZXing.Net.Mobile.Forms: there is no camera, so the scanner's frame is a picture file. The
// scanner view shows an entry where the user types the path of the picture (PNG, JPEG, BMP...); when the
// scanner starts analysing it also reads the file named by env CONFIGR_CAMERA_IMAGE, if set. The picture
// is decoded with ZXing.Net and OnScanResult is raised with the code found in it.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool UseFrontCameraIfAvailable { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
        public bool TryHarder { get; set; }
        public bool AutoRotate { get; set; }
        public bool TryInverted { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    using ZXing.Mobile;

    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : ContentView
    {
        readonly Label _status = new Label { Text = "Camera: type the path of a picture to scan" };
        readonly Entry _frame = new Entry { Placeholder = "picture file" };
        bool _isAnalyzing;

        public ZXingScannerView()
        {
            Content = new StackLayout { Children = { _status, _frame } };
            _frame.TextChanged += (s, e) => ScanTypedPath(false);
            _frame.Completed += (s, e) => ScanTypedPath(true);
        }

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();
        public bool IsScanning { get; set; }
        public bool IsTorchOn { get; private set; }

        public bool IsAnalyzing
        {
            get => _isAnalyzing;
            set
            {
                bool started = value && !_isAnalyzing;
                _isAnalyzing = value;
                string cameraImage = Environment.GetEnvironmentVariable("CONFIGR_CAMERA_IMAGE");
                if (started && !string.IsNullOrEmpty(cameraImage))
                    Scan(cameraImage);
            }
        }

        public void AutoFocus()
        {
        }

        public void ToggleTorch()
        {
            IsTorchOn = !IsTorchOn;
        }

        // A path is read as soon as it names a file, or when the entry is completed; the entry is then
        // emptied, so typing the same path again scans it again.
        void ScanTypedPath(bool completed)
        {
            string path = _frame.Text?.Trim();
            if (string.IsNullOrEmpty(path) || !completed && !File.Exists(path))
                return;
            _frame.Text = string.Empty;
            Scan(path);
        }

        void Scan(string path)
        {
            if (!IsScanning || !IsAnalyzing)
            {
                _status.Text = "Camera: not scanning";
                return;
            }

            Result result = null;
            try
            {
                ImageResult image;
                using (var stream = File.OpenRead(path))
                    image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
                var reader = new BarcodeReaderGeneric { AutoRotate = Options.AutoRotate, TryInverted = Options.TryInverted };
                reader.Options.TryHarder = Options.TryHarder;
                reader.Options.PossibleFormats = Options.PossibleFormats;
                result = reader.Decode(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                _status.Text = result == null ? $"Camera: no code found in {path}" : $"Camera: read {path}";
            }
            catch (Exception ex)
            {
                _status.Text = $"Camera: cannot read {path}: {ex.Message}";
            }

            if (result != null)
                OnScanResult?.Invoke(result);
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
    }
}
