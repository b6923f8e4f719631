/*
 * Tests the settings screen through Phone: its values, options that survive a restart, the PIN
 * reset, offline behaviour, licence texts, and sync registration, backup and error reports
 * reaching local servers. A second phone then takes over backup access from a QR code built with
 * BarcodeService from the first phone's stored credentials. QrCodeTests runs ShowQrCodeViewModel
 * directly with stub path and sharing services, decodes the PNG it writes with ZXing and compares
 * the JSON inside with the stored credentials. LicenceStatusTests checks how licence-server
 * strings map to GarleLixLicenseType and to its descriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.Services;
using CalmeTor.Core.Util;
using CalmeTor.Core.ViewModels;
using MvvmCross;
using Newtonsoft.Json;
using SyncServer.Contracts.Entities;

namespace CalmeTor.App.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// With a new data directory, AtMainMenu enters this PIN twice when the app asks for it to
        /// be repeated.
        /// </summary>
        private const string Pin = "4711";

        /// <summary>
        /// Tapping "] Einstellungen" matches only a line where the word directly follows a control
        /// number such as "[7]", not other lines that mention settings.
        /// </summary>
        private static string Settings(Phone phone)
        {
            phone.Do("menu");
            return phone.Tap("] Einstellungen");
        }

        [Fact]
        public void SettingsShowTheirValuesKeepTheOptionsAcrossARestartAndResetThePin()
        {
            var data = Phone.NewDataDirectory();
            // Kept from the first run to show, after the restart, that the regenerated ID was
            // stored.
            string telemetryId;
            using (var phone = Phone.AtMainMenu(data, Pin))
            {
                var settings = Settings(phone);
                Assert.Contains("Version · 1.2.0 für Android", settings);
                Assert.Contains("Nicht angemeldet", settings);
                Assert.Contains("Auswahl Radius: 10", settings);
                Assert.Contains("Hinweis auf die Schweigepflicht bei E-Mails: an", settings);
                Assert.Contains("Plattform · Android, 13", settings);
                Assert.Contains("Internet verfügbar", settings);
                // Takes the line with the telemetry ID, skipping the device ID line that also
                // contains "ID · ".
                telemetryId = settings.Split('\n').Single(l => l.Contains("ID · ") && !l.Contains("Geräte")).Trim();
                Assert.DoesNotContain(telemetryId, phone.Tap("Neue ID erzeugen"));
                // The radius and the e-mail notice are changed here and must read back as changed
                // after the restart.
                phone.Do($"pick {phone.Number("Auswahl Radius")} 5");
                Assert.Contains("Schweigepflicht bei E-Mails: aus", phone.Tap("Schweigepflicht"));
                // A new PIN must be typed twice. The second entry leads to the welcome screen.
                Assert.Contains("Bitte legen Sie eine PIN mit 4 Ziffern fest.", phone.Tap("PIN festlegen"));
                phone.Do("type 1 9753");
                Assert.Contains("Willkommen!", phone.Do("type 1 9753"));
            }
            // Built directly rather than through AtMainMenu, so the old PIN can be typed and must
            // be refused.
            using (var phone = new Phone(data))
            {
                Assert.Contains("Falsche PIN", phone.Do("type 1 " + Pin));
                phone.Do("type 1 9753");
                phone.Tap("MelveMex App öffnen");
                var settings = Settings(phone);
                Assert.Contains("Auswahl Radius: 5", settings);
                Assert.Contains("Schweigepflicht bei E-Mails: aus", settings);
                // The ID shown before "Neue ID erzeugen" must be gone, so the new one was
                // persisted.
                Assert.DoesNotContain(telemetryId, settings);
            }
        }

        [Fact]
        public void LicencesReleaseNotesAndTheDemoLimitsWithoutInternet()
        {
            using var phone = Phone.AtMainMenu(Phone.NewDataDirectory(), Pin, "--offline");
            var settings = Settings(phone);
            Assert.Contains("Keine Internetverbindung", settings);
            var notes = phone.Tap("Änderungen anzeigen");
            Assert.Contains("Version 1.2.0:", notes);
            Assert.Contains("Version 1.0.0:", notes);
            phone.Do("back");
            var licences = phone.Tap("Lizenzen anzeigen");
            // Each licence name is tapped in turn and its text must contain the given marker.
            // "back" returns to the list before the next one.
            foreach (var (name, published) in new[]
                     {
                         ("Apache License 2.0", "apache.org"), ("Microsoft Public License", "MS-PL"), ("MIT License (Newtonsoft.Json)", "JamesNK"),
                         ("MIT License (sqlite-net)", "praeclarum"), ("OpenSSL License", "openssl.org"), ("SQLCipher License", "zetetic.net"),
                     })
            {
                Assert.Contains(published, phone.Tap(name));
                phone.Do("back");
            }
            phone.Do("back");
            phone.Do("back");

            phone.Do("menu");
            // Without the full version, creating the backup QR code is refused. "1" closes the
            // message.
            Assert.Contains("Ein QR-Code kann nur mit einer GarleLix-Vollversion erstellt werden.", phone.Tap("Zugang zur Datensicherung"));
            phone.Do("1");
            phone.Do("menu");
            var dialog = phone.Tap("Zur Vollversion wechseln");
            Assert.Contains("Wechsel zur GarleLix Vollversion", dialog);
            Assert.Contains("Zurück", dialog);
            // Switching to the full version offline stops at a no-internet message, and the
            // licence stays at "Nicht angemeldet".
            Assert.Contains("Keine Internetverbindung", phone.Do("1"));
            phone.Do("1");
            Assert.Contains("Nicht angemeldet", Settings(phone));
        }

        [Fact]
        public async Task SyncServerRegistrationSignInAndReportsReachTheirServers()
        {
            var syncServer = global::SyncServer.Program.Build(0);
            var sentry = SentryServer.Program.Build(0);
            await syncServer.StartAsync();
            await sentry.StartAsync();
            // The finally block stops both servers even when an assertion fails.
            try
            {
                var dsn = "http://key@" + sentry.Urls.First().Substring("http://".Length) + "/1";
                var data = Phone.NewDataDirectory();
                using (var phone = Phone.AtMainMenu(data, Pin, $"--syncserver {syncServer.Urls.First()}/ --sentry {dsn}"))
                {
                    Assert.Contains(syncServer.Urls.First() + "/", Settings(phone));
                    Assert.Contains("Nicht registriert", phone.Tap("Status anzeigen"));
                    phone.Do("back");
                    phone.Tap("Registrieren");
                    phone.Do("1");
                    // Registration waits on the sync server, so the result is polled with WaitFor.
                    Assert.Contains("Das Gerät ist registriert (Benutzer ", phone.WaitFor("registriert"));
                    phone.Do("1");
                    phone.Tap("Registrieren");
                    // A second registration reports that the device is already registered.
                    Assert.Contains("Dieses Gerät ist bereits registriert.", phone.WaitFor("registriert"));
                    phone.Do("1");
                    phone.Tap("Status anzeigen");
                    Assert.Contains("Anmeldung am SyncServer · Angemeldet (Benutzer ", phone.WaitFor("Angemeldet (Benutzer"));
                    phone.Do("back");
                    phone.Do("back");

                    phone.Do("menu");
                    phone.Tap("Zur Vollversion wechseln");
                    phone.Do("1");
                    // With only the sync and Sentry servers given as options, the sign-in for the
                    // full version reports failure.
                    Assert.Contains("Die Anmeldung bei GarleLix ist fehlgeschlagen.", phone.WaitFor("fehlgeschlagen"));
                    phone.Do("1");

                    phone.Do("menu");
                    phone.Tap("Datensicherung an MelveMex senden");
                    phone.Do("1");
                    // Sending the backup ends up on the Sentry server as an event with the
                    // database file attached (checked below).
                    Assert.Contains("Datensicherung wurde erzeugt!", phone.WaitFor("Datensicherung wurde erzeugt!"));
                    phone.Do("menu");
                    phone.Tap("Fehlerbericht an MelveMex senden");
                    phone.Do("1");
                    Assert.Contains("(Was ist passiert?)", phone.WaitFor("(Was ist passiert?)"));
                    // Control 1 of the report dialog takes the e-mail address and control 2 the
                    // description; both appear together in the feedback entry.
                    phone.Do("type 1 anna@example.org");
                    phone.Do("type 2 Die App hing beim Speichern.");
                    phone.Tap("(OK)");
                    // The feedback arrives asynchronously, so the loop polls up to 50 times at 200
                    // ms, about 10 seconds, before checking.
                    for (var i = 0; i < 50 && !SentryServer.Program.Received.Any(r => r.StartsWith("feedback:")); i++)
                    {
                        await Task.Delay(200);
                    }
                    // ToList takes a snapshot, so the checks below all see the same list.
                    var received = SentryServer.Program.Received.ToList();
                    Assert.Contains("event: Datensicherung an MelveMex", received);
                    Assert.Contains("attachment: calmetor.db", received);
                    Assert.Contains("event: Fehlerbericht an MelveMex", received);
                    Assert.Contains("feedback: Die App hing beim Speichern. (anna@example.org)", received);
                }

                // a new phone takes the access over from the QR code of the first one
                var credentials = Assert.Single(Phone.Rows<SyncCredentialsEntity>(data, Pin));
                var qrCode = Path.Combine(data, "qrcode.png");
                // Writes the QR code that the second phone receives through --camera, holding the
                // JSON of the user ID and registration token.
                new BarcodeService().CreateQrCode(JsonConvert.SerializeObject(new BackupAccess { UserId = credentials.UserId, RegistrationToken = credentials.RegistrationToken }), qrCode);
                using (var phone = Phone.AtMainMenu(Phone.NewDataDirectory(), Pin, $"--syncserver {syncServer.Urls.First()}/ --camera {qrCode}"))
                {
                    Settings(phone);
                    phone.Tap("Registrieren");
                    phone.Do("2");
                    // The new data directory gets access to the first device's user without
                    // registering anew.
                    Assert.Contains($"Der Zugang zur Datensicherung ist eingerichtet (Benutzer {credentials.UserId}).", phone.WaitFor("eingerichtet"));
                }
            }
            finally
            {
                await sentry.StopAsync();
                await syncServer.StopAsync();
            }
        }
    }
}

namespace CalmeTor.App.Tests
{
    /// <summary>The backup-access QR code behind the licence check: the test opens it as the full version would.</summary>
    public class QrCodeTests
    {
        /// <summary>
        /// Puts every path under one fresh temporary folder. GarleLixQrCodePath is where the view
        /// model must write and share the PNG.
        /// </summary>
        internal sealed class Paths : IPathsService
        {
            public string Folder { get; } = Phone.NewDataDirectory();
            public string GetDatabasePath(string databaseName) => Path.Combine(Folder, databaseName);
            public string GetFailedLoginAttemptsPath() => Path.Combine(Folder, "failed");
            public string GetTelemetryIdPath() => Path.Combine(Folder, "telemetry");
            public string SentryEventsPath => Path.Combine(Folder, "SentryEvent.json");
            public string GarleLixQrCodePath => Path.Combine(Folder, "qrcode.png");
        }

        /// <summary>
        /// Records shared paths. Every other member throws, so an unexpected call fails the test.
        /// </summary>
        private sealed class Sharing : IExternalApplicationsService
        {
            public List<string> Shared { get; } = new List<string>();
            public Task<bool> ShareFile(string path, string title, string contentType = null)
            {
                Shared.Add(path);
                return Task.FromResult(true);
            }

            public Task<bool> DialAsync(string phoneNumber) => throw new NotSupportedException();
            public Task<bool> SendMailToAsync(string emailAddress) => throw new NotSupportedException();
            public Task<bool> ShowOnMapTaskAsync(Patient patient) => throw new NotSupportedException();
            public Task<bool> OpenFileAsync(string path) => throw new NotSupportedException();
            public Task<bool> OpenUriAsync(Uri uri) => throw new NotSupportedException();
        }

        /// <summary>The grey values of the PNG that the app writes (8-bit grey, rows without filter).</summary>
        private static (int Width, int Height, byte[] Pixels) ReadPng(string path)
        {
            var png = File.ReadAllBytes(path);
            // The PNG width is read big-endian from IHDR bytes 16 to 19, after the 8-byte
            // signature and the chunk's length and type fields.
            var width = png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19];
            var height = png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23];
            // Offset 33 is 8 signature bytes plus the 25-byte IHDR chunk (4 length, 4 type, 13
            // data, 4 CRC). Adding 8 skips the IDAT length and type.
            var idat = png.AsSpan(33 + 8).ToArray();
            // Only the first IDAT chunk's data is decompressed, so the image data must sit in that
            // one chunk directly after IHDR.
            var length = png[33] << 24 | png[34] << 16 | png[35] << 8 | png[36];
            using var rows = new ZLibStream(new MemoryStream(idat, 0, length), CompressionMode.Decompress);
            var raw = new MemoryStream();
            rows.CopyTo(raw);
            // Each row begins with a filter byte. With a width of 21, rows are 22 bytes long and
            // indices 0, 22, 44 and so on are dropped.
            var pixels = raw.ToArray().Where((_, i) => i % (width + 1) != 0).ToArray();
            return (width, height, pixels);
        }

        [Fact]
        public async Task QrCodeHoldsTheSyncServerRegistrationAndIsShared()
        {
            var paths = new Paths();
            var credentials = new SyncCredentialsEntity { Id = Guid.NewGuid(), UserId = Guid.NewGuid(), RegistrationToken = Guid.NewGuid().ToString() };
            // SetPin creates the encrypted database; the finally block logs out the shared login
            // state again.
            using var database = new DatabaseContext(paths.GetDatabasePath(DatabaseContext.DatabaseName));
            database.SetPin("1111");
            try
            {
                await new SqliteUnitOfWork(database.Connection).Repository<SyncCredentialsEntity>().InsertAsync(credentials);
                var sharing = new Sharing();
                // The view model gets a factory that opens its own context on the same database
                // file.
                var qrCode = new ShowQrCodeViewModel(paths, new BarcodeService(), () => new DatabaseContext(paths.GetDatabasePath(DatabaseContext.DatabaseName)), sharing, null);

                // Initialize runs before the share command; QrCodePath is read only after both.
                await qrCode.Initialize();
                await qrCode.ShareQrCodeCommand.ExecuteAsync();

                // Exactly one file was shared, and it is the configured QR code path.
                Assert.Equal(paths.GarleLixQrCodePath, Assert.Single(sharing.Shared));
                var (width, height, pixels) = ReadPng(qrCode.QrCodePath);
                // The grey pixels are fed to ZXing as a Gray8 luminance source, then binarized and
                // decoded as a QR code.
                var text = new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(
                    new ZXing.RGBLuminanceSource(pixels, width, height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8)))).Text;
                var access = JsonConvert.DeserializeObject<BackupAccess>(text);
                // Compares user ID and token together as a tuple.
                Assert.Equal((credentials.UserId, credentials.RegistrationToken), (access.UserId, access.RegistrationToken));
            }
            finally
            {
                DatabaseContext.Logout();
            }
        }
    }
}

namespace CalmeTor.App.Tests
{
    public class LicenceStatusTests
    {
        [Fact]
        public void LicenceServerValuesMapToTheirStatusAndDescriptionsAndUnknownOnesToNotSignedIn()
        {
            // The mapping ignores letter case, as "demo" and "SUBSCRIBED" show, and an unknown
            // value such as "gold" becomes Undefined.
            Assert.Equal(GarleLixLicenseType.Demo, GarleLixLicenseTypeHelper.GetEnumValue("demo"));
            Assert.Equal(GarleLixLicenseType.Subscribed, GarleLixLicenseTypeHelper.GetEnumValue("SUBSCRIBED"));
            Assert.Equal(GarleLixLicenseType.Undefined, GarleLixLicenseTypeHelper.GetEnumValue("gold"));
            Assert.Equal("Nicht angemeldet", GarleLixLicenseTypeHelper.GetDescription(GarleLixLicenseType.Undefined));
            Assert.Equal("Vollversion (Abonnement)", GarleLixLicenseTypeHelper.GetDescription(GarleLixLicenseType.Subscribed));
            // Every enum value must have its own description, with no two the same.
            Assert.Equal(Enum.GetValues<GarleLixLicenseType>().Length,
                Enum.GetValues<GarleLixLicenseType>().Select(GarleLixLicenseTypeHelper.GetDescription).Distinct().Count());
        }
    }
}
