using System;
using System.IO;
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
            get
            {
                var path = _pathsService.GetTelemetryIdPath();
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, Guid.NewGuid().ToString());
                }
                return File.ReadAllText(path).Trim();
            }
        }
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
            get => _optionsService.GetOption(OptionIdentifiers.UrlList, false);
            set => _optionsService.SetOption(OptionIdentifiers.UrlList, value);
        }
    }

    public class LocalisationService : ILocalisationService
    {
        public bool IsLanguageChoiceAvailable => false;
    }

    public class BarcodeService : IBarcodeService
    {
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
    }

    /// <summary>GarleLix functions beyond the demo need a licence: the user signs in and the licence is checked.</summary>
    public class GarleLixAuthenticationService : IGarleLixAuthenticationService
    {
        private readonly ILicenseSystemService _licenseSystemService;
        private readonly ILoginSsoService _loginSsoService;

        public GarleLixAuthenticationService(ILicenseSystemService licenseSystemService, ILoginSsoService loginSsoService)
        {
            _licenseSystemService = licenseSystemService;
            _loginSsoService = loginSsoService;
        }

        public bool CheckUserAuthentication(GarleLixOperationType operationType) => _licenseSystemService.IsUserHaveingNonDemoLicense();

        public Task Authenticate() => _loginSsoService.LoginAsync();
    }

    public class SentryService : ISentryService
    {
        public Task ShareDataWithMelveMex()
        {
            SentrySdk.AddBreadcrumb("Datensicherung für MelveMex erzeugt", "Sentry");
            return Task.CompletedTask;
        }

        public void SendMelvemexDataToSentry()
        {
            SentrySdk.CaptureMessage("Fehlerbericht an MelveMex");
        }
    }
}
