/*
 * Small services that the core uses through their interfaces: an installation id kept in a file,
 * the relay URL list kept as an option, QR codes written as PNG files, fixed release notes,
 * sign-in followed by a licence check, and backups, error reports and feedback sent through
 * Sentry. None of them keeps state in fields beyond what its constructor receives; anything that
 * lasts lives in files or options. An error report runs in a fixed order: the event is captured
 * and flushed, then the feedback view opens with the event id, and SendFeedback later ties the
 * user's text to that id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalmeTor.Core.Database;
using CalmeTor.Core.ViewModels.Sentry;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using CalmeTor.Core.Models;
using MelveMex.Sync.Client.Services;
using Sentry;

namespace CalmeTor.Core.Services
{
    /// <summary>A random id that identifies this installation in error reports, kept in its own file.</summary>
    public class TelemetryIdService : ITelemetryIdService
    {
        private readonly IPathsService _pathsService;

        public TelemetryIdService(IPathsService pathsService)
        {
            _pathsService = pathsService;
        }

        public string TelemetryId
        {
            // The id is created lazily on first read, so after a reset the next read writes a
            // fresh GUID.
            get
            {
                var path = _pathsService.GetTelemetryIdPath();
                if (!File.Exists(path))
                {
                    // The directory may not exist yet on a new install; CreateDirectory does
                    // nothing when it already does.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, Guid.NewGuid().ToString());
                }
                // Trim drops whitespace such as a trailing newline in the file, so the id compares
                // equal across reads.
                return File.ReadAllText(path).Trim();
            }
        }

        /// <summary>A new id: the next report no longer links to the earlier ones.</summary>
        public void ResetTelemetryId() => File.Delete(_pathsService.GetTelemetryIdPath());
    }

    /// <summary>The relay URL list of the sync client, kept in the app's options.</summary>
    public class UrlListService : IUrlListService
    {
        private readonly IOptionsService _optionsService;

        public UrlListService(IOptionsService optionsService)
        {
            _optionsService = optionsService;
        }

        public string UrlList
        {
            // Reads and writes the same UrlList option key, so a value set here comes back on the
            // next get.
            get => _optionsService.GetOption(OptionIdentifiers.UrlList, false);
            set => _optionsService.SetOption(OptionIdentifiers.UrlList, value);
        }
    }

    public class LocalisationService : ILocalisationService
    {
        public bool IsLanguageChoiceAvailable => false;
    }

    /// <summary>QR codes made with ZXing.Net, written as grey-scale PNG pictures.</summary>
    public class BarcodeService : IBarcodeService
    {
        public void CreateQrCode(string text, string path)
        {
            // The writer returns a bit matrix in which true marks a dark module; its width and
            // height, not the 300 requested, set the picture size below.
            var matrix = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 300, 300);
            var rows = new MemoryStream();
            // leaveOpen is true so that rows can still be read after the zlib stream is disposed.
            // Disposing it at the end of the block flushes the last compressed bytes, so ToArray
            // must come after the block.
            using (var zlib = new System.IO.Compression.ZLibStream(rows, System.IO.Compression.CompressionLevel.Optimal, true))
            {
                for (var y = 0; y < matrix.Height; y++)
                {
                    // Each scanline starts with PNG filter type 0 (none), so a 300-pixel row takes
                    // 301 bytes before compression.
                    zlib.WriteByte(0);
                    for (var x = 0; x < matrix.Width; x++)
                    {
                        // A dark module becomes 0 (black) and a light one 255 (white), one byte
                        // per pixel.
                        zlib.WriteByte(matrix[x, y] ? (byte)0 : (byte)255);
                    }
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var png = File.Create(path);
            // The fixed eight-byte PNG file signature, which must come before the first chunk.
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, matrix.Width);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), matrix.Height);
            // Bytes 9 to 12 stay 0: colour type grey scale, compression 0, filter method 0, no
            // interlacing.
            header[8] = 8; // 8 bits a pixel, grey scale
            // PNG requires the chunks in this order: IHDR first, then the image data, then the
            // empty IEND.
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", rows.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            // The CRC covers the type and the data but not the length, so both are joined into one
            // array for Crc32.
            var chunk = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var length = new byte[4];
            // The length counts only the data bytes; for IEND it is 0 and the CRC is taken over
            // the 4 type bytes alone.
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
            png.Write(length);
            png.Write(chunk);
            var crc = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(crc, Crc32(chunk));
            png.Write(crc);
        }

        private static uint Crc32(byte[] bytes)
        {
            // CRC-32 as PNG uses it: the register starts with all bits set, each byte is shifted
            // through bit by bit with the reflected polynomial, and the result is inverted at the
            // end.
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            return ~crc;
        }
    }

    public class ReleaseNotesService : IReleaseNotesService
    {
        public ReleaseNotesService(IOptionsService optionsService, string platform)
        {
            OptionsService = optionsService;
            Platform = platform;
        }

        protected IOptionsService OptionsService { get; }
        public string Platform { get; }

        /// <summary>The versions of the app and what each changed, newest first.</summary>
        public IList<ReleaseNote> GetReleaseNotes() => new[]
        {
            new ReleaseNote("1.2.0", "Kontakte mit Versichertenkarte, Touren mit Besuchen, Leistungen und Arzneimitteln, Telefonberatung, Datenübertragung mit MelveMex PC."),
            new ReleaseNote("1.1.0", "GarleLix-Dokumentation, Cloud-Synchronisierung und Zugang zur Datensicherung per QR-Code."),
            new ReleaseNote("1.0.0", "Erste Version: Anmeldung mit PIN, verschlüsselte Datenbank."),
        };
    }

    /// <summary>GarleLix functions beyond the demo need a licence: the user signs in and the licence is checked.</summary>
    public class GarleLixAuthenticationService : IGarleLixAuthenticationService
    {
        private readonly ILicenseSystemService _licenseSystemService;
        private readonly ILoginSsoService _loginSsoService;
        private readonly IAlertsService _alertsService;

        public GarleLixAuthenticationService(ILicenseSystemService licenseSystemService, ILoginSsoService loginSsoService, IAlertsService alertsService)
        {
            _licenseSystemService = licenseSystemService;
            _loginSsoService = loginSsoService;
            _alertsService = alertsService;
        }

        /// <summary>
        /// The result comes only from the licence service telling whether a licence other than the
        /// demo is held, whatever operation is passed.
        /// </summary>
        public bool CheckUserAuthentication(GarleLixOperationType operationType) => _licenseSystemService.IsUserHaveingNonDemoLicense();

        /// <summary>Signs in, then checks the licence; a sign-in that fails, or cannot reach the sign-in service, and a licence
        /// that is not confirmed are reported to the user.</summary>
        public async Task Authenticate()
        {
            bool signedIn;
            try
            {
                // An exception from the sign-in, for example when the service cannot be reached,
                // is recorded as a warning breadcrumb and handled like a refused sign-in.
                signedIn = await _loginSsoService.LoginAsync();
            }
            catch (Exception e)
            {
                SentrySdk.AddBreadcrumb("Anmeldung fehlgeschlagen: " + e.Message, "Authenticate", level: BreadcrumbLevel.Warning);
                signedIn = false;
            }
            // The licence is requested only after a successful sign-in, so at most one alert is
            // shown per call.
            if (!signedIn)
            {
                await _alertsService.DisplayAlertAsync("Loginfehler", "Die Anmeldung bei GarleLix ist fehlgeschlagen.", "Ok");
            }
            else if (!await _licenseSystemService.RequestLicenseUpdateAsync())
            {
                await _alertsService.DisplayAlertAsync("Lizenzfehler", "Die GarleLix-Lizenz wurde nicht bestätigt. Sie nutzen weiter die Demoversion.", "Ok");
            }
        }
    }

    /// <summary>Sends to MelveMex through Sentry: the backup of the database, error reports with the user's feedback.</summary>
    public class SentryService : ISentryService
    {
        /// <summary>
        /// Bounds each wait for queued events to be sent to 10 seconds.
        /// </summary>
        private static readonly TimeSpan FlushTimeout = TimeSpan.FromSeconds(10);

        private readonly IPathsService _pathsService;
        private readonly IMvxNavigationService _navigationService;

        public SentryService(IPathsService pathsService, IMvxNavigationService navigationService)
        {
            _pathsService = pathsService;
            _navigationService = navigationService;
        }

        /// <summary>The encrypted database goes to MelveMex as the backup.</summary>
        public Task ShareDataWithMelveMex()
        {
            SentrySdk.AddBreadcrumb("Datensicherung für MelveMex erzeugt", "Sentry");
            // The database file goes as an attachment of this one message; the returned flush task
            // lets the caller wait until it has been sent or the timeout has passed.
            SentrySdk.CaptureMessage("Datensicherung an MelveMex", scope => scope.AddAttachment(_pathsService.GetDatabasePath(DatabaseContext.DatabaseName)));
            return SentrySdk.FlushAsync(FlushTimeout);
        }

        /// <summary>The report, with the last crash record; then the user tells what happened.</summary>
        public void SendMelvemexDataToSentry()
        {
            var eventId = SentrySdk.CaptureMessage("Fehlerbericht an MelveMex", scope =>
            {
                // The crash record is attached only if the file exists, so a report can also go
                // without it.
                if (File.Exists(_pathsService.SentryEventsPath))
                {
                    scope.AddAttachment(_pathsService.SentryEventsPath);
                }
            });
            // Flush blocks the caller for up to the timeout, so the event is sent before the
            // feedback view opens.
            SentrySdk.Flush(FlushTimeout);
            // The event id goes to the feedback view so that the feedback can later be tied to
            // this report; the navigation task is discarded and not awaited.
            _ = _navigationService.Navigate<UserFeedbackViewModel, SentryId>(eventId, new MvxBundle(new Dictionary<string, string> { { "mode", "popover" } }));
        }

        public void SendFeedback(SentryId eventId, string email, string description)
        {
            // A null description is sent as an empty text, and associatedEventId links the
            // feedback to the report captured earlier.
            SentrySdk.CaptureFeedback(new SentryFeedback(description ?? string.Empty, email, associatedEventId: eventId));
            SentrySdk.Flush(FlushTimeout);
        }
    }
}
