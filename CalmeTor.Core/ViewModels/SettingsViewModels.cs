/*
 * Holds the settings screen, the screens reached from it, and the sync-server setup they share.
 * SettingsViewModel mostly passes values through from the options, device, telemetry and licence
 * services, and it opens the other screens by navigation. SyncServerClient.Create sets the static
 * base address and timeout on RestClientBase and builds the registration and rights clients.
 * Registration from settings, the login check and the QR-code takeover each call it before
 * contacting the server. The backup-access QR code carries a BackupAccess object as JSON:
 * ShowQrCodeViewModel writes it from the stored sync credentials, and ScanQrCodeViewModel reads it
 * to register this device under the same user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.Resources;
using CalmeTor.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Sentry;
using SyncServer.Contracts.Entities;
using SyncServer.Contracts.Rest;
using SyncServer.Contracts.Services;
using SyncServer.Contracts.Services.Streams;

namespace CalmeTor.Core.ViewModels
{
    /// <summary>The app's settings: version and changes, GarleLix licence, options, telemetry, PIN, registrations, device, licences.</summary>
    public class SettingsViewModel : MvxViewModel
    {
        private readonly IOptionsService _optionsService;
        private readonly ITelemetryIdService _telemetryIdService;
        private readonly IAlertsService _alertsService;
        private readonly ILicenseSystemService _licenseSystemService;
        private readonly IDeviceService _deviceService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly IMvxNavigationService _navigationService;

        public SettingsViewModel(IMvxNavigationService navigationService, IOptionsService optionsService, ITelemetryIdService telemetryIdService,
            IAlertsService alertsService, ILicenseSystemService licenseSystemService, IDeviceService deviceService, IVersionService versionService,
            Func<DatabaseContext> databaseFactory)
        {
            _optionsService = optionsService;
            _telemetryIdService = telemetryIdService;
            _alertsService = alertsService;
            _licenseSystemService = licenseSystemService;
            _deviceService = deviceService;
            _databaseFactory = databaseFactory;
            _navigationService = navigationService;
            // The version text is read once, when the screen is built.
            AppVersion = versionService.VersionString;
            ShowReleaseNotesCommand = new MvxAsyncCommand(() => navigationService.Navigate<ReleaseNotesViewModel>());
            ShowLicenseListCommand = new MvxAsyncCommand(() => navigationService.Navigate<LicenseListViewModel>());
            ShowLoginStatusCommand = new MvxAsyncCommand(() => navigationService.Navigate<LoginStatusViewModel>());
            ResetPinCommand = new MvxAsyncCommand(() => navigationService.Navigate<PinResetViewModel>());
            // The reset changes the id only inside the service. TelemetryId has no backing field,
            // so the view rereads it only because of the explicit RaisePropertyChanged.
            ResetTelemetryIdCommand = new MvxCommand(() =>
            {
                _telemetryIdService.ResetTelemetryId();
                RaisePropertyChanged(nameof(TelemetryId));
            });
            // When no pairing is stored, the user only gets an information alert. An existing
            // pairing is removed by writing null to the option, and only after the user confirms
            // with Yes.
            UnpairCommand = new MvxAsyncCommand(async () =>
            {
                if (_optionsService.GetOption(OptionIdentifiers.PcPairing) == null)
                {
                    await _alertsService.DisplayAlertAsync(LabelDeleteRegistration, "Die App ist mit keinem PC gekoppelt.", General.Ok);
                }
                else if (await _alertsService.DisplayAlertAsync(LabelDeleteRegistration, "Die Kopplung mit MelveMex PC löschen?", General.Yes, General.No))
                {
                    _optionsService.SetOption<PcPairing>(OptionIdentifiers.PcPairing, null);
                    _alertsService.DisplayToast("Die Registrierung wurde gelöscht.");
                }
            });
            RegisterDeviceBySyncServerCommand = new MvxAsyncCommand(RegisterAsync);
        }

        public string Title => General.Settings;
        public string LabelMelveMexApp => "MelveMex App";
        public string LabelVersion => "Version";
        public string AppVersion { get; }
        public string LabelDisplayChangelog => "Änderungen anzeigen";
        public string LabelGarleLixLicenseInfo => "GarleLix-Lizenz";
        /// <summary>
        /// The licence block is shown only when the licence service holds a non-empty licence code.
        /// </summary>
        public bool ShowLicenseInfo => !string.IsNullOrEmpty(GarleLixLicenseCode);
        public string LabelEmailAddress => "E-Mail";
        public string EmailAddress => _licenseSystemService.EmailAddress;
        public string LabelLastName => General.LabelLastName;
        public string LastName => _licenseSystemService.LastName;
        public string LabelFirstName => General.LabelFirstName;
        public string FirstName => _licenseSystemService.FirstName;
        public string LabelGarleLixLicenseCode => General.GarleLix_LabelLicenseCode;
        public string GarleLixLicenseCode => _licenseSystemService.GarleLixLicenseCode;
        public string LabelGarleLixLicenseStatus => "Status";
        public string GarleLixLicenseStatusDesc => _licenseSystemService.GetCurrentStatusDescription();
        public string LabelOptions => "Optionen";
        public string LabelSearchRadius => "Suchradius in km";
        /// <summary>
        /// These are fixed choices for the radius picker. GpsRadius stores whatever value it is
        /// given without checking it against this list.
        /// </summary>
        public IList<int> GpsItems { get; } = new[] { 1, 2, 5, 10, 20, 50 };

        public int GpsRadius
        {
            // The getter rereads the option on each call and the setter writes straight through.
            // No PropertyChanged is raised here, so the view learns of a change only through its
            // own binding.
            get => _optionsService.GetOption(OptionIdentifiers.GpsRadius);
            set => _optionsService.SetOption(OptionIdentifiers.GpsRadius, value);
        }

        public string LabelDutyOfConfidentiality => "Hinweis auf die Schweigepflicht bei E-Mails";

        public bool ShowEmailConfidentialityHint
        {
            get => _optionsService.GetOption(OptionIdentifiers.ShowEmailConfidentialityHint);
            set => _optionsService.SetOption(OptionIdentifiers.ShowEmailConfidentialityHint, value);
        }

        public string LabelTelemetry => "Telemetrie";
        public string LabelId => "ID";
        public string TelemetryId => _telemetryIdService.TelemetryId;
        public string LabelGenerateNewId => "Neue ID erzeugen";
        public string LabelAdvanced => "Erweitert";
        public string LabelResetPin => General.ResetPin;
        public string LabelDeleteRegistration => "Registrierung beim PC löschen";
        public string LabelDeviceData => "Gerätedaten";
        public string LabelDeviceName => "Gerätename";
        public string DeviceName => _deviceService.GetDeviceName();
        public string LabelDeviceUUID => "Geräte-ID";
        public string DeviceUuid => _deviceService.GetDeviceId().Result.ToString();
        public string LabelPlatform => "Plattform";
        public string Platform => _deviceService.GetOSInfo();
        public string LabelLicenses => General.Licenses;
        public string LabelDisplayLicenses => "Lizenzen anzeigen";
        public string SyncServerBaseUrl => _optionsService.GetOption(OptionIdentifiers.SyncServerBaseUrl);
        /// <summary>
        /// Only NetworkAccess.Internet counts as connected; any other value shows the no-connection
        /// text.
        /// </summary>
        public string InternetState => _deviceService.NetworkAccess == NetworkAccess.Internet ? "Internet verfügbar" : "Keine Internetverbindung";
        public string LabelLanguage => "Sprache";
        public IList<string> Languages { get; } = new[] { "Deutsch" };
        public string SelectedLanguage { get; set; } = "Deutsch";

        public IMvxAsyncCommand ShowReleaseNotesCommand { get; }
        public IMvxCommand ResetTelemetryIdCommand { get; }
        public IMvxAsyncCommand ResetPinCommand { get; }
        public IMvxAsyncCommand UnpairCommand { get; }
        public IMvxAsyncCommand RegisterDeviceBySyncServerCommand { get; }
        public IMvxAsyncCommand ShowLicenseListCommand { get; }
        public IMvxAsyncCommand ShowLoginStatusCommand { get; }

        /// <summary>Registers the user and this device with the SyncServer; the credentials are kept in the database.</summary>
        private async Task RegisterAsync()
        {
            try
            {
                // Create also sets the static base address that the REST clients use, so it has to
                // run before any server call below.
                var (registration, rights) = SyncServerClient.Create(SyncServerBaseUrl);
                // The unit of work wraps this connection, and the registration service works
                // through it for the check and both registration calls.
                using var database = _databaseFactory();
                var unitOfWork = new SqliteUnitOfWork(database.Connection);
                // A device that is already registered stops here, so tapping the command again
                // does not create another user.
                if (await registration.IsDeviceRegisteredBySyncServer(unitOfWork))
                {
                    await _alertsService.DisplayAlertAsync("Cloud-Synchronisierung", "Dieses Gerät ist bereits registriert.", General.Ok);
                    return;
                }
                // Display returns the text of the pressed button, and the branches below compare
                // against these exact strings, so a changed label needs a matching change there.
                // Cancel, or any other result, ends without a server call.
                var choice = await _alertsService.Display("Cloud-Synchronisierung", "Neu registrieren, oder mit dem QR-Code Ihrer Datensicherung den Zugang übernehmen?",
                    "Neu registrieren", "QR-Code scannen", General.Cancel);
                if (choice == "QR-Code scannen")
                {
                    await _navigationService.Navigate<ScanQrCodeViewModel>();
                    return;
                }
                if (choice != "Neu registrieren")
                {
                    return;
                }
                // A new user is created first, with a fresh random Guid and an empty string. The
                // token it returns is then passed to the device registration, together with the
                // device id, name, type and a newly generated RSA key pair.
                var token = await registration.RegisterUserBySyncServerAsync(unitOfWork, Guid.NewGuid(), string.Empty);
                var userId = await registration.RegisterDeviceBySyncServerAsync(unitOfWork, await _deviceService.GetDeviceId(), DeviceName, _deviceService.GetDeviceType(),
                    token, new RsaEncryptionService().GenerateRsaKeys());
                await _alertsService.DisplayAlertAsync("Cloud-Synchronisierung", $"Das Gerät ist registriert (Benutzer {userId}).", General.Ok);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UnauthorizedAccessException)
            {
                // Only network errors, timeouts and unauthorised access reach this alert; other
                // exception types leave the method. The database opened above is already disposed
                // by then, because its using scope is the try block.
                await _alertsService.DisplayAlertAsync("Cloud-Synchronisierung", "Die Registrierung ist fehlgeschlagen: " + e.Message, General.Ok);
            }
        }
    }

    /// <summary>The clients of the SyncServer at the app's address.</summary>
    public static class SyncServerClient
    {
        /// <summary>
        /// Each call changes static state on RestClientBase, so the most recent caller's address
        /// applies to later requests. Trailing slashes are trimmed and exactly one is added:
        /// "host/api//" and "host/api" both become "host/api/". A null address throws at TrimEnd. A
        /// new service provider is built on every call just to get an IHttpClientFactory. The
        /// registration service is given the same rights client that is returned.
        /// </summary>
        public static (StreamRegistrationService Registration, RightsRestClient Rights) Create(string baseUrl)
        {
            RestClientBase.BaseUrl = baseUrl.TrimEnd('/') + "/";
            RestClientBase.RequestTimeoutInSeconds = 30;
            var http = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
            var rights = new RightsRestClient(NullLogger<RestClientBase>.Instance, http);
            var serialization = new SerializationService();
            return (new StreamRegistrationService(NullLogger<StreamRegistrationService>.Instance, rights, serialization, new AesEncryptionService(serialization),
                new SimpleEncryptionService(), new RsaEncryptionService()), rights);
        }
    }

    /// <summary>The sign-in, the backup-access QR code and the SyncServer login, as they stand.</summary>
    public class LoginStatusViewModel : MvxViewModel
    {
        private readonly IOptionsService _optionsService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly IPathsService _pathsService;
        private string _statusSyncServerLogin;

        public LoginStatusViewModel(IOptionsService optionsService, Func<DatabaseContext> databaseFactory, IPathsService pathsService)
        {
            _optionsService = optionsService;
            _databaseFactory = databaseFactory;
            _pathsService = pathsService;
        }

        /// <summary>
        /// The access-token option is read with an extra false argument. A null or empty token
        /// means the user is not signed in; otherwise, the stored expiry is shown as day.month.year
        /// with 24-hour time.
        /// </summary>
        public string StatusToken => string.IsNullOrEmpty(_optionsService.GetOption(OptionIdentifiers.AccessToken, false))
            ? "Nicht angemeldet"
            : $"Angemeldet bis {_optionsService.GetOption(OptionIdentifiers.AccessTokenExpiration):dd.MM.yyyy HH:mm}";

        /// <summary>
        /// Only checks whether a file exists at the QR-code path. ShowQrCodeViewModel writes to
        /// that path, so the status reads as created once that screen has produced a code.
        /// </summary>
        public string StatusQrCode => System.IO.File.Exists(_pathsService.GarleLixQrCodePath) ? "Erstellt" : "Nicht erstellt";

        public string StatusSyncServerLogin
        {
            get => _statusSyncServerLogin;
            set => SetProperty(ref _statusSyncServerLogin, value);
        }

        public string Note => "Die Anmeldung bei GarleLix ist für die Vollversion nötig.";

        /// <summary>Logs in at the SyncServer with the device's registration.</summary>
        public override async Task Initialize()
        {
            try
            {
                // MvvmCross calls this after navigation. Until it finishes, StatusSyncServerLogin
                // stays null.
                using var database = _databaseFactory();
                var credentials = await new SqliteUnitOfWork(database.Connection).Repository<SyncCredentialsEntity>().GetSingleOrDefaultAsync();
                // No stored credentials row means the device was never registered, so no server
                // call is made.
                if (credentials == null)
                {
                    StatusSyncServerLogin = "Nicht registriert";
                    return;
                }
                // Create runs first because it sets the static base address that the login call
                // below uses.
                var (_, rights) = SyncServerClient.Create(_optionsService.GetOption(OptionIdentifiers.SyncServerBaseUrl));
                RestClientBase.ResetAuthentication();
                await rights.LoginAsync(credentials.UserId, credentials.RegistrationToken);
                // Whether the login worked is judged afterwards by IsAuthenticated, not by a value
                // returned from the login call.
                StatusSyncServerLogin = rights.IsAuthenticated() ? $"Angemeldet (Benutzer {credentials.UserId})" : "Nicht angemeldet";
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UnauthorizedAccessException)
            {
                // Failures of these kinds become the status text with the exception message; other
                // exceptions propagate out of Initialize.
                StatusSyncServerLogin = "Anmeldung fehlgeschlagen: " + e.Message;
            }
        }
    }

    /// <summary>A licence of a library the app uses.</summary>
    public class LicenseInfo
    {
        public LicenseInfo(string name, string filename)
        {
            LicenseName = name;
            LicenseFilename = filename;
        }

        public string LicenseName { get; }
        public string LicenseFilename { get; }
    }

    public class LicenseListViewModel : MvxViewModel
    {
        public LicenseListViewModel(IMvxNavigationService navigationService)
        {
            // The local Show function captures its own name and file for each command, so every
            // command navigates with a separate LicenseInfo. The file name is passed on for the
            // licence screen to show.
            IMvxAsyncCommand Show(string name, string file) => new MvxAsyncCommand(() => navigationService.Navigate<LicenseViewModel, LicenseInfo>(new LicenseInfo(name, file)));
            ApacheLicenseCommand = Show("Apache License 2.0", "apache-2.0.html");
            MicrosoftPublicLicenseCommand = Show("Microsoft Public License", "ms-pl.html");
            NewtonsoftJsonLicenseCommand = Show("MIT License (Newtonsoft.Json)", "mit-newtonsoft-json.html");
            SqliteNetLicenseCommand = Show("MIT License (sqlite-net)", "mit-sqlite-net.html");
            OpenSslLicenseCommand = Show("OpenSSL License", "openssl.html");
            SqlCipherLicenseCommand = Show("SQLCipher License", "sqlcipher.html");
        }

        public IMvxAsyncCommand ApacheLicenseCommand { get; }
        public IMvxAsyncCommand MicrosoftPublicLicenseCommand { get; }
        public IMvxAsyncCommand NewtonsoftJsonLicenseCommand { get; }
        public IMvxAsyncCommand SqliteNetLicenseCommand { get; }
        public IMvxAsyncCommand OpenSslLicenseCommand { get; }
        public IMvxAsyncCommand SqlCipherLicenseCommand { get; }
    }

    public class LicenseViewModel : MvxViewModel<LicenseInfo>
    {
        public string LicenseName { get; private set; }
        public string LicenseFilename { get; private set; }

        /// <summary>
        /// MvvmCross calls Prepare with the navigation parameter before the screen is initialised;
        /// it is the only place that sets these two properties.
        /// </summary>
        public override void Prepare(LicenseInfo parameter)
        {
            LicenseName = parameter.LicenseName;
            LicenseFilename = parameter.LicenseFilename;
        }
    }

    public class ReleaseNotesViewModel : MvxViewModel
    {
        public ReleaseNotesViewModel(IReleaseNotesService releaseNotesService)
        {
            // The release notes are fetched once, at construction, so the list does not refresh
            // while the screen is open.
            ReleaseNotes = releaseNotesService.GetReleaseNotes();
        }

        public IList<ReleaseNote> ReleaseNotes { get; }
    }

    /// <summary>The backup-access QR code: the SyncServer registration that a new device needs to reach the backup.</summary>
    public class ShowQrCodeViewModel : MvxViewModel
    {
        private readonly IPathsService _pathsService;
        private readonly IBarcodeService _barcodeService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly IAlertsService _alertsService;
        private string _qrCodePath;

        public ShowQrCodeViewModel(IPathsService pathsService, IBarcodeService barcodeService, Func<DatabaseContext> databaseFactory,
            IExternalApplicationsService externalApplicationsService, IAlertsService alertsService)
        {
            _pathsService = pathsService;
            _barcodeService = barcodeService;
            _databaseFactory = databaseFactory;
            _alertsService = alertsService;
            // The share command can run only after QrCodePath is set, so it stays disabled until
            // Initialize has written a code.
            ShareQrCodeCommand = new MvxAsyncCommand(() => externalApplicationsService.ShareFile(QrCodePath, "Zugang zur GarleLix Datensicherung", "image/png"),
                () => QrCodePath != null);
        }

        public string QrCodePath
        {
            get => _qrCodePath;
            set
            {
                SetProperty(ref _qrCodePath, value);
                // This makes the share command re-evaluate its condition; without it, the button
                // would stay disabled after the path is assigned.
                ShareQrCodeCommand.RaiseCanExecuteChanged();
            }
        }

        public IMvxAsyncCommand ShareQrCodeCommand { get; }

        public override async Task Initialize()
        {
            // The database stays open until Initialize returns, including while the alert is
            // awaited.
            using var database = _databaseFactory();
            var credentials = await new SqliteUnitOfWork(database.Connection).Repository<SyncCredentialsEntity>().GetSingleOrDefaultAsync();
            if (credentials == null)
            {
                // Without stored credentials there is nothing to encode: the user is told to
                // register first, and QrCodePath stays null.
                await _alertsService.DisplayAlertAsync("QR-Code", "Bitte registrieren Sie das Gerät zuerst für die Cloud-Synchronisierung (Einstellungen).", General.Ok);
                return;
            }
            var path = _pathsService.GarleLixQrCodePath;
            // The code holds the user id and registration token as JSON. It is written to the
            // fixed path that LoginStatusViewModel checks, and the path is assigned only after the
            // write.
            _barcodeService.CreateQrCode(Newtonsoft.Json.JsonConvert.SerializeObject(new BackupAccess { UserId = credentials.UserId, RegistrationToken = credentials.RegistrationToken }), path);
            QrCodePath = path;
        }
    }

    /// <summary>Takes over the access to the backup from its QR code: this device joins the user of the code at the SyncServer.</summary>
    public class ScanQrCodeViewModel : MvxViewModel
    {
        private bool _isScanning = true;

        public ScanQrCodeViewModel(IMvxNavigationService navigationService, IOptionsService optionsService, IDeviceService deviceService,
            Func<DatabaseContext> databaseFactory, IAlertsService alertsService)
        {
            ScanResultCommand = new MvxAsyncCommand<ZXing.Result>(async result =>
            {
                // Scanning is switched off first, so no further results are handled while this one
                // is processed. It is switched back on only after a failure; on success, the
                // screen closes.
                IsScanning = false;
                try
                {
                    // The scanned text has to be the JSON written by ShowQrCodeViewModel;
                    // malformed text throws a JsonException, which is caught below.
                    var access = Newtonsoft.Json.JsonConvert.DeserializeObject<BackupAccess>(result.Text);
                    var (registration, _) = SyncServerClient.Create(optionsService.GetOption(OptionIdentifiers.SyncServerBaseUrl));
                    using var database = databaseFactory();
                    // Unlike registration from settings, no new user is created here. The token
                    // from the code registers this device directly, with its id, name, type and a
                    // fresh RSA key pair, and the returned user id is shown.
                    var userId = await registration.RegisterDeviceBySyncServerAsync(new SqliteUnitOfWork(database.Connection), await deviceService.GetDeviceId(),
                        deviceService.GetDeviceName(), deviceService.GetDeviceType(), access.RegistrationToken, new RsaEncryptionService().GenerateRsaKeys());
                    await alertsService.DisplayAlertAsync("QR-Code", $"Der Zugang zur Datensicherung ist eingerichtet (Benutzer {userId}).", General.Ok);
                    await navigationService.Close(this);
                }
                catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is HttpRequestException || e is TaskCanceledException || e is UnauthorizedAccessException)
                {
                    // The alert includes the exception message, and scanning then resumes so that
                    // another code can be tried.
                    await alertsService.DisplayAlertAsync("QR-Code", "Der QR-Code gibt keinen Zugang: " + e.Message, General.Ok);
                    IsScanning = true;
                }
            });
        }

        public string PleaseScanQrCode => "Bitte scannen Sie den QR-Code Ihrer GarleLix Datensicherung.";
        public string NoteForScanQrCode => "Den QR-Code finden Sie auf dem Gerät, mit dem Sie bisher dokumentiert haben: Menü > Zugang zur Datensicherung.";
        public bool IsScannerVisible => true;

        public bool IsScanning
        {
            get => _isScanning;
            set => SetProperty(ref _isScanning, value);
        }

        public IMvxAsyncCommand ScanResultCommand { get; }
    }

    /// <summary>What the backup-access QR code holds.</summary>
    public class BackupAccess
    {
        /// <summary>
        /// ShowQrCodeViewModel serialises these properties by name and ScanQrCodeViewModel reads
        /// them back by name, so both sides depend on the same property names.
        /// </summary>
        public Guid UserId { get; set; }
        public string RegistrationToken { get; set; }
    }

    /// <summary>The licence data for GarleLix, asked for when the licence server does not know the licence code.</summary>
    public class LicenseInfoViewModel : MvxViewModel<LicenseInfoRequestFields, LicenseInfoRequestFields>
    {
        public LicenseInfoViewModel(IMvxNavigationService navigationService)
        {
            // Validate closes with the fields as they are currently entered, while Close returns
            // null, so the caller can tell a cancel from a submission.
            ValidateCommand = new MvxAsyncCommand(() => navigationService.Close(this,
                new LicenseInfoRequestFields { FirstName = FirstName, LastName = LastName, LicenseCode = GarleLixLicenseCode }));
            CloseCommand = new MvxAsyncCommand(() => navigationService.Close(this, null));
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string GarleLixLicenseCode { get; set; }

        public IMvxAsyncCommand ValidateCommand { get; }
        public IMvxAsyncCommand CloseCommand { get; }

        public override void Prepare(LicenseInfoRequestFields parameter)
        {
            // Prefills the form from the caller's fields. Validate later returns a new object
            // built from the edited properties, not this parameter.
            FirstName = parameter.FirstName;
            LastName = parameter.LastName;
            GarleLixLicenseCode = parameter.LicenseCode;
        }
    }
}

namespace CalmeTor.Core.ViewModels.Sentry
{
    /// <summary>The user's account of what happened, sent with an error report.</summary>
    public class UserFeedbackViewModel : MvxViewModel<SentryId>
    {
        private SentryId _eventId;

        public UserFeedbackViewModel(IMvxNavigationService navigationService, ISentryService sentryService)
        {
            // Sending passes the event id stored by Prepare, together with the entered e-mail and
            // description, then closes the screen. CloseCommand leaves without sending.
            SendFeedbackCmd = new MvxAsyncCommand(async () =>
            {
                sentryService.SendFeedback(_eventId, Email, Description);
                await navigationService.Close(this);
            });
            CloseCommand = new MvxAsyncCommand(() => navigationService.Close(this));
        }

        public string Email { get; set; }
        public string Description { get; set; }

        public IMvxAsyncCommand SendFeedbackCmd { get; }
        public IMvxAsyncCommand CloseCommand { get; }

        /// <summary>
        /// MvvmCross supplies the id of the reported event here, before either command can run.
        /// </summary>
        public override void Prepare(SentryId parameter) => _eventId = parameter;
    }
}
