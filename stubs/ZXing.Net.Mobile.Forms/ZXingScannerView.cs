// Stand-in for ZXing.Net.Mobile.Forms' scanner view. The phone's camera is a picture file that the host names
// (its option --camera); while the view scans, ZXing.Net decodes the QR code in it and hands the result to the command.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (b, o, n) => ((ZXingScannerView)b).ScanWhenReady());
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (b, o, n) => ((ZXingScannerView)b).ScanWhenReady());
        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView),
            propertyChanged: (b, o, n) => ((ZXingScannerView)b).ScanWhenReady());

        /// <summary>The picture in front of the camera (set by the host).</summary>
        public static string CameraPicture { get; set; }

        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }
        public ICommand ScanResultCommand { get => (ICommand)GetValue(ScanResultCommandProperty); set => SetValue(ScanResultCommandProperty, value); }

        /// <summary>
        /// Decodes the picture once, on a worker thread, each time IsScanning, IsAnalyzing or
        /// ScanResultCommand changes, and only if all three are set and the host has named a
        /// picture; the library's view instead keeps analyzing live camera frames while IsAnalyzing
        /// is true. Setting the same picture again later, or changing CameraPicture, does not
        /// trigger a new scan by itself.
        /// </summary>
        private void ScanWhenReady()
        {
            if (!IsScanning || !IsAnalyzing || ScanResultCommand == null || CameraPicture == null)
            {
                return;
            }
            var command = ScanResultCommand;
            Task.Run(() =>
            {
                var (width, height, pixels, format) = ReadPng(File.ReadAllBytes(CameraPicture));
                var result = new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(pixels, width, height, format));
                if (result != null)
                {
                    Device.BeginInvokeOnMainThread(() => command.Execute(result));
                }
            });
        }

        /// <summary>The pixels of an 8-bit grey, RGB or RGBA PNG picture.</summary>
        private static (int, int, byte[], RGBLuminanceSource.BitmapFormat) ReadPng(byte[] png)
        {
            int Int(int at) => png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
            var width = Int(16);
            var height = Int(20);
            var (bytesPerPixel, format) = png[25] switch
            {
                0 => (1, RGBLuminanceSource.BitmapFormat.Gray8),
                2 => (3, RGBLuminanceSource.BitmapFormat.RGB24),
                6 => (4, RGBLuminanceSource.BitmapFormat.RGBA32),
                _ => throw new NotSupportedException("Nur 8-Bit-Graustufen-, RGB- und RGBA-PNG."),
            };
            var data = new MemoryStream();
            for (var at = 8; at < png.Length; at += Int(at) + 12)
            {
                if (png[at + 4] == 'I' && png[at + 5] == 'D' && png[at + 6] == 'A' && png[at + 7] == 'T')
                {
                    data.Write(png, at + 8, Int(at));
                }
            }
            data.Position = 0;
            var raw = new MemoryStream();
            using (var zlib = new ZLibStream(data, CompressionMode.Decompress))
            {
                zlib.CopyTo(raw);
            }
            var rows = raw.ToArray();
            var stride = width * bytesPerPixel;
            var pixels = new byte[height * stride];
            for (var y = 0; y < height; y++)
            {
                var filter = rows[y * (stride + 1)];
                for (var x = 0; x < stride; x++)
                {
                    int a = x >= bytesPerPixel ? pixels[y * stride + x - bytesPerPixel] : 0;
                    int b = y > 0 ? pixels[(y - 1) * stride + x] : 0;
                    int c = x >= bytesPerPixel && y > 0 ? pixels[(y - 1) * stride + x - bytesPerPixel] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    var predictor = filter switch
                    {
                        1 => a,
                        2 => b,
                        3 => (a + b) / 2,
                        4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c,
                        _ => 0,
                    };
                    pixels[y * stride + x] = (byte)(rows[y * (stride + 1) + 1 + x] + predictor);
                }
            }
            return (width, height, pixels, format);
        }
    }
}
