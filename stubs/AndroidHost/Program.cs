// The start of the app on this machine: plays Android's part (see AndroidDevice) and reads the user's commands.
// Usage: AndroidHost [--data DIR] [--card PATH|none] [--location LAT,LON] [--relay URL] [--syncserver URL] [--signin URL] [--license URL]
//     [--sentry DSN] [--offline] [--camera PNG] [--file PATH]
using System;
using System.IO;
using System.Linq;
using Android.Hardware.Usb;
using CardTerminal;

namespace AndroidHost
{
    public static class Program
    {
        /// <summary>The stand-in card reader on the USB bus.</summary>
        private sealed class UsbCardReader : IUsbBulkDevice
        {
            private readonly CardReader _reader;

            public UsbCardReader(CardReader reader) => _reader = reader;

            public void WriteBulk(byte[] data) => _reader.WriteBulk(data);

            public byte[] ReadBulk(int maxLength, int timeoutMilliseconds) => _reader.ReadBulk(maxLength, timeoutMilliseconds);
        }

        public static int Main(string[] args)
        {
            string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();

            // The phone's language: German.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture
                = System.Globalization.CultureInfo.GetCultureInfo("de-DE");

            // The app's private storage: Android's data folder of the app.
            var data = Path.GetFullPath(Option("--data") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".melvemex-android"));
            // As on Android, the app's "Personal" folder is <data>/files; its database folder is beside it.
            Directory.CreateDirectory(Path.Combine(data, "files"));
            Directory.CreateDirectory(Path.Combine(data, ".config"));
            File.WriteAllText(Path.Combine(data, ".config", "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"$HOME/files\"\n");
            Environment.SetEnvironmentVariable("HOME", data);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(data, ".config"));

            if (Option("--relay") is string relay)
            {
                Xamarin.Essentials.Preferences.Set("UrlList", Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(
                    new { timestamp = DateTime.UtcNow.ToString("yyyyMMddHHmmss"), urls = new string[0], hosts = new[] { relay } })));
            }
            if (Option("--syncserver") is string syncServer)
            {
                Xamarin.Essentials.Preferences.Set("SyncServerBaseUrl", Newtonsoft.Json.JsonConvert.SerializeObject(syncServer));
            }
            if (Option("--signin") is string signIn)
            {
                Xamarin.Essentials.Preferences.Set("SsoAuthority", Newtonsoft.Json.JsonConvert.SerializeObject(signIn));
            }
            if (Option("--license") is string license)
            {
                Xamarin.Essentials.Preferences.Set("LicenseServiceBaseUri", Newtonsoft.Json.JsonConvert.SerializeObject(license));
            }
            if (Option("--sentry") is string sentryDsn)
            {
                Xamarin.Essentials.Preferences.Set("SentryDsn", Newtonsoft.Json.JsonConvert.SerializeObject(sentryDsn));
            }
            // The picture in front of the phone's camera.
            ZXing.Net.Mobile.Forms.ZXingScannerView.CameraPicture = Option("--camera");
            // The file that the phone's file picker offers.
            Xamarin.Essentials.FilePicker.File = Option("--file") is string file ? Path.GetFullPath(file) : null;
            if (args.Contains("--offline"))
            {
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
            }

            var usb = new UsbManager();
            if (Option("--card") is string card)
            {
                // "none": the reader is plugged in with no card in it
                var reader = new CardReader(card == "none" ? null : CardImage.Load(card));
                usb.DeviceList["/dev/bus/usb/001/002"] = new UsbDevice("/dev/bus/usb/001/002", 0x04E6, new UsbCardReader(reader));
            }
            // The phone's position, as its location provider gives it.
            var location = new Android.Locations.LocationManager();
            if (Option("--location")?.Split(',') is { Length: 2 } position)
            {
                location.Position = new Android.Locations.Location(double.Parse(position[0], System.Globalization.CultureInfo.InvariantCulture),
                    double.Parse(position[1], System.Globalization.CultureInfo.InvariantCulture));
            }
            Android.Content.Context.SystemServices = name => name == Android.Content.Context.UsbService ? usb
                : name == Android.Content.Context.LocationService ? location : null;

            var device = new AndroidDevice(typeof(CalmeTor.Droid.Setup).Assembly);
            device.Start();
            while (true)
            {
                Console.Write(device.Screen());
                Console.WriteLine("> ");
                var line = Console.ReadLine();
                if (line == null || line.Trim() == "quit")
                {
                    return 0;
                }
                try
                {
                    device.Input(line);
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidCastException || e is FormatException || e is InvalidOperationException)
                {
                    Console.WriteLine("? " + e.Message);
                }
            }
        }
    }
}
